// Stand-in for Crestron.Infrastructure.ASocketTcpServer of the platform SDK: the TCP listener
// behind the library's TCP server, reporting each client's data, connect, disconnect and errors
// through callbacks. The callback delegate names are this stand-in's own. Listening comes in a
// later issue.
using System;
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
        /// The library passes (address, port, 1, 1600, null, callbacks, 0); the meaning of the
        /// numbered arguments is not known from the callers.
        /// </summary>
        public void AsyTcpServerStart(string address, int port, int arg3, int arg4, object arg5, TcpServerDataCallback dataCallback, TcpServerConnectCallback connectCallback, TcpServerDisconnectCallback disconnectCallback, TcpServerErrorCallback errorCallback, int arg10)
        {
            throw new NotImplementedException("sockets: later issue");
        }

        public void AsyTcpServerStop()
        {
            throw new NotImplementedException("sockets: later issue");
        }

        public void CloseAllSockets(ETHERNET_ADAPTERS adapter)
        {
            throw new NotImplementedException("sockets: later issue");
        }

        public void CloseSpecificSocket(SocketContainerClass socket)
        {
            throw new NotImplementedException("sockets: later issue");
        }

        /// <summary>
        /// A finalizer calls this, so it must not throw. Nothing is held until AsyTcpServerStart
        /// opens a listener.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
