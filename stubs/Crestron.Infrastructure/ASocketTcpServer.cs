// Stand-in for Crestron.Infrastructure.ASocketTcpServer of the platform SDK: the TCP listener
// behind the library's TCP server, reporting each client's data, connect, disconnect and errors
// through callbacks. The callback delegate names are this stand-in's own.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ETHERNET_ADAPTERS = Crestron.Infrastructure.EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS;

namespace Crestron.Infrastructure
{
    public delegate void TcpServerDataCallback(SocketContainerClass socket, int incomingMessageLength);

    public delegate void TcpServerConnectCallback(SocketContainerClass socket);

    public delegate void TcpServerDisconnectCallback(SocketContainerClass socket);

    public delegate void TcpServerErrorCallback(SocketContainerClass socket, Exception exception);

    public class ASocketTcpServer
    {
        private readonly bool m_flag;
        private readonly int m_receiveThreadPriority;
        private bool m_supportsIPv6;
        private readonly List<SocketContainerClass> m_clients = new List<SocketContainerClass>();
        private Socket m_listener;
        private TcpServerDataCallback m_dataCallback;
        private TcpServerConnectCallback m_connectCallback;
        private TcpServerDisconnectCallback m_disconnectCallback;
        private TcpServerErrorCallback m_errorCallback;

        /// <summary>
        /// The library passes false for the first argument; its use is not known from the callers.
        /// </summary>
        public ASocketTcpServer(bool flag, int receiveThreadPriority)
        {
            m_flag = flag;
            m_receiveThreadPriority = receiveThreadPriority;
        }

        public int GetPort { get; set; }

        public int GetMaxClientConnections { get; set; }

        public int GetSizeOfRawBuffer { get; set; }

        public void CallerSupportsIPv6()
        {
            m_supportsIPv6 = true;
        }

        /// <summary>
        /// Listens on address and port, replacing a listener started before; a failure to bind
        /// goes to the error callback before this returns. Each client accepted while fewer than
        /// GetMaxClientConnections are connected goes to the connect callback, then its data to
        /// the data callback, and a close by the client to the disconnect callback; further
        /// clients are closed at once. The library passes (address, port, 1, 1600, null,
        /// callbacks, 0); the meaning of the numbered arguments is not known from the callers.
        /// </summary>
        public void AsyTcpServerStart(string address, int port, int arg3, int arg4, object arg5, TcpServerDataCallback dataCallback, TcpServerConnectCallback connectCallback, TcpServerDisconnectCallback disconnectCallback, TcpServerErrorCallback errorCallback, int arg10)
        {
            m_dataCallback = dataCallback;
            m_connectCallback = connectCallback;
            m_disconnectCallback = disconnectCallback;
            m_errorCallback = errorCallback;
            CloseListener();
            IPAddress ip = IPAddress.Parse(address);
            Socket listener = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                if (ip.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    listener.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, !m_supportsIPv6);
                }
                listener.Bind(new IPEndPoint(ip, port));
                listener.Listen(Math.Max(1, GetMaxClientConnections));
            }
            catch (SocketException e)
            {
                listener.Close();
                m_errorCallback(null, e);
                return;
            }
            m_listener = listener;
            new Thread(() => Accept(listener)) { IsBackground = true, Name = "TcpServerAccept" }.Start();
        }

        /// <summary>
        /// Stops listening and closes every client connection.
        /// </summary>
        public void AsyTcpServerStop()
        {
            CloseListener();
            CloseAllSockets(ETHERNET_ADAPTERS.ETHERNET_INVALID);
        }

        /// <summary>
        /// Closes the client connections on the adapter; ETHERNET_INVALID names every adapter.
        /// </summary>
        public void CloseAllSockets(ETHERNET_ADAPTERS adapter)
        {
            List<SocketContainerClass> clients;
            lock (m_clients)
            {
                clients = new List<SocketContainerClass>(m_clients);
            }
            foreach (SocketContainerClass client in clients)
            {
                string name;
                IPEndPoint local = (IPEndPoint)((Socket)client.ActiveSocket).LocalEndPoint;
                if (adapter == ETHERNET_ADAPTERS.ETHERNET_INVALID || EthernetAdapterFiguringOutClass.GetExternalOrUsbAdapterBasedOnAddress(local.Address.ToString(), out name) == adapter)
                {
                    CloseSpecificSocket(client);
                }
            }
        }

        /// <summary>
        /// Closes one client connection; the disconnect callback is only for closes by the client.
        /// </summary>
        public void CloseSpecificSocket(SocketContainerClass socket)
        {
            if (socket == null)
            {
                return;
            }
            lock (m_clients)
            {
                m_clients.Remove(socket);
            }
            ((Socket)socket.ActiveSocket).Close();
        }

        /// <summary>
        /// A finalizer calls this, so it must not throw.
        /// </summary>
        public void Dispose()
        {
            try
            {
                AsyTcpServerStop();
            }
            catch (Exception)
            {
            }
        }

        private void CloseListener()
        {
            Socket listener = Interlocked.Exchange(ref m_listener, null);
            if (listener != null)
            {
                listener.Close();
            }
        }

        private void Accept(Socket listener)
        {
            while (true)
            {
                SocketContainerClass client;
                try
                {
                    client = new SocketContainerClass(listener.Accept(), GetSizeOfRawBuffer);
                }
                catch (Exception)
                {
                    return; // the listener was closed
                }
                lock (m_clients)
                {
                    if (m_clients.Count >= GetMaxClientConnections)
                    {
                        ((Socket)client.ActiveSocket).Close();
                        continue;
                    }
                    m_clients.Add(client);
                }
                try
                {
                    m_connectCallback(client);
                    new Thread(() => Receive(client)) { IsBackground = true, Name = "TcpServerRcv", Priority = (ThreadPriority)m_receiveThreadPriority }.Start();
                }
                catch (Exception e)
                {
                    m_errorCallback(client, e);
                }
            }
        }

        private void Receive(SocketContainerClass client)
        {
            Socket socket = (Socket)client.ActiveSocket;
            try
            {
                int count;
                while ((count = socket.Receive(client.GetRawBuffer)) > 0)
                {
                    m_dataCallback(client, count);
                }
            }
            catch (Exception e)
            {
                if (!(e is SocketException || e is ObjectDisposedException))
                {
                    m_errorCallback(client, e);
                }
            }
            socket.Close();
            bool byClient;
            lock (m_clients)
            {
                byClient = m_clients.Remove(client);
            }
            try
            {
                if (byClient)
                {
                    m_disconnectCallback(client);
                }
            }
            catch (Exception e)
            {
                m_errorCallback(client, e);
            }
        }
    }
}
