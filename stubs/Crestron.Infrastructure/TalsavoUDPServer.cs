// Stand-in for Crestron.Infrastructure.TalsavoUDPServer of the platform SDK: the base of the
// library's UDP server: its port, address, socket and the address checks it offers. A derived
// server supplies the socket (GetSocket) and takes the datagrams it receives.
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Crestron.Infrastructure
{
    public abstract class TalsavoUDPServer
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

        /// <summary>
        /// This host's own addresses; IPv6 ones only for a caller that supports IPv6.
        /// </summary>
        public List<IPAddress> CurrentIPAddresses
        {
            get
            {
                List<IPAddress> addresses = new List<IPAddress>();
                foreach (UnicastIPAddressInformation unicast in Unicasts())
                {
                    if (m_supportsIPv6 || unicast.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        addresses.Add(unicast.Address);
                    }
                }
                return addresses;
            }
        }

        public bool IsAddressOnSameNetwork(IPAddress address)
        {
            foreach (UnicastIPAddressInformation unicast in Unicasts())
            {
                if (HostAdapters.IsOnNetworkOf(address, unicast))
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsIPAddressMulticast(IPAddress address)
        {
            if (address.AddressFamily == AddressFamily.InterNetworkV6)
            {
                return address.IsIPv6Multicast;
            }
            return (address.GetAddressBytes()[0] & 0xF0) == 224;
        }

        /// <summary>
        /// The limited broadcast address, or the broadcast address of one of this host's IPv4
        /// networks.
        /// </summary>
        public bool IsIPAddressBroadcast(IPAddress address)
        {
            if (address.Equals(IPAddress.Broadcast))
            {
                return true;
            }
            foreach (UnicastIPAddressInformation unicast in Unicasts())
            {
                if (unicast.Address.AddressFamily != AddressFamily.InterNetwork || address.AddressFamily != AddressFamily.InterNetwork)
                {
                    continue;
                }
                byte[] own = unicast.Address.GetAddressBytes();
                byte[] mask = unicast.IPv4Mask.GetAddressBytes();
                byte[] given = address.GetAddressBytes();
                bool broadcast = true;
                for (int i = 0; i < 4; i++)
                {
                    broadcast &= given[i] == (byte)(own[i] | ~mask[i]);
                }
                if (broadcast && !unicast.IPv4Mask.Equals(IPAddress.Broadcast))
                {
                    return true;
                }
            }
            return false;
        }

        public void CallerSupportsIPv6()
        {
            m_supportsIPv6 = true;
        }

        public void CallerDoesNotSupportsIPv6()
        {
            m_supportsIPv6 = false;
        }

        /// <summary>
        /// Takes the socket GetSocket gives for the address, with the kind set first; false when
        /// there is none.
        /// </summary>
        public bool EnableServerConnection(IPAddress address, bool isMulticast, bool isBroadcast)
        {
            m_isMulticast = isMulticast;
            m_isBroadcast = isBroadcast;
            m_activeSocket = GetSocket(address);
            return m_activeSocket != null;
        }

        /// <summary>
        /// Closes the socket and forgets it.
        /// </summary>
        public virtual bool DisableServerConnection()
        {
            if (m_activeSocket != null)
            {
                m_activeSocket.Close();
            }
            m_activeSocket = null;
            return true;
        }

        public abstract void ProcessIncomingData(byte[] incomingBuffer, int incomingMessageLength);

        public abstract Socket GetSocket(IPAddress ipAddress);

        /// <summary>
        /// Sends one datagram to m_RemoteEndPoint; a failure throws a SocketException.
        /// </summary>
        public void SendTo(byte[] data)
        {
            m_activeSocket.SendTo(data, m_RemoteEndPoint);
        }

        private static List<UnicastIPAddressInformation> Unicasts()
        {
            List<UnicastIPAddressInformation> unicasts = new List<UnicastIPAddressInformation>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                unicasts.AddRange(nic.GetIPProperties().UnicastAddresses);
            }
            return unicasts;
        }
    }
}
