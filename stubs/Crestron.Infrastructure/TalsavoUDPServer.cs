// Stand-in for Crestron.Infrastructure.TalsavoUDPServer of the platform SDK: the base of the
// library's UDP server: its port, address, socket and the address checks it offers. Opening,
// receiving and sending come in a later issue.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Crestron.Infrastructure
{
    public class TalsavoUDPServer
    {
        protected int m_iPortNumber;
        protected EndPoint m_RemoteEndPoint;
        public string m_sIPAddressString;
        private readonly int m_bufferSize;
        private string m_udpServerAddress;
        private Socket m_activeSocket;
        private bool m_isMulticast;
        private bool m_isBroadcast;
        private bool m_supportsIPv6;

        public TalsavoUDPServer(string addressToAcceptConnectionFrom, int bufferSize)
        {
            m_sIPAddressString = addressToAcceptConnectionFrom;
            m_bufferSize = bufferSize;
        }

        public int PortNumber
        {
            get { return m_iPortNumber; }
            set { m_iPortNumber = value; }
        }

        public string UDPServerAddress
        {
            get { return m_udpServerAddress; }
            set { m_udpServerAddress = value; }
        }

        /// <summary>
        /// The socket of an enabled server, or null.
        /// </summary>
        public Socket ActiveSocket
        {
            get { return m_activeSocket; }
        }

        public bool IsMulticastSocket
        {
            get { return m_isMulticast; }
        }

        public bool IsBroadcastSocket
        {
            get { return m_isBroadcast; }
        }

        public List<IPAddress> CurrentIPAddresses
        {
            get { throw new NotImplementedException("sockets: later issue"); }
        }

        public bool IsAddressOnSameNetwork(IPAddress address)
        {
            throw new NotImplementedException("sockets: later issue");
        }

        public bool IsIPAddressMulticast(IPAddress address)
        {
            if (address.AddressFamily == AddressFamily.InterNetworkV6)
            {
                return address.IsIPv6Multicast;
            }
            return (address.GetAddressBytes()[0] & 0xF0) == 224;
        }

        public bool IsIPAddressBroadcast(IPAddress address)
        {
            throw new NotImplementedException("sockets: later issue");
        }

        public void CallerSupportsIPv6()
        {
            m_supportsIPv6 = true;
        }

        public void CallerDoesNotSupportsIPv6()
        {
            m_supportsIPv6 = false;
        }

        public bool EnableServerConnection(IPAddress address, bool isMulticast, bool isBroadcast)
        {
            throw new NotImplementedException("sockets: later issue");
        }

        public virtual bool DisableServerConnection()
        {
            throw new NotImplementedException("sockets: later issue");
        }

        public virtual void ProcessIncomingData(byte[] incomingBuffer, int incomingMessageLength)
        {
            throw new NotImplementedException("sockets: later issue");
        }

        public virtual Socket GetSocket(IPAddress ipAddress)
        {
            throw new NotImplementedException("sockets: later issue");
        }

        public void SendTo(byte[] data)
        {
            throw new NotImplementedException("sockets: later issue");
        }
    }
}
