// Stand-in for Crestron.Infrastructure.SocketContainerClass of the platform SDK: one client
// connection accepted by ASocketTcpServer, with its receive buffer.
using System.Net;
using System.Net.Sockets;

namespace Crestron.Infrastructure
{
    public class SocketContainerClass
    {
        private readonly Socket m_socket;
        private readonly byte[] m_rawBuffer;
        private readonly string m_ipAddress;

        /// <summary>
        /// The peer's address is kept now, as the library still reads it after the socket closed.
        /// </summary>
        internal SocketContainerClass(Socket socket, int bufferSize)
        {
            m_socket = socket;
            m_rawBuffer = new byte[bufferSize];
            m_ipAddress = ((IPEndPoint)socket.RemoteEndPoint).Address.ToString();
        }

        public string GetIpAddress
        {
            get { return m_ipAddress; }
        }

        public byte[] GetRawBuffer
        {
            get { return m_rawBuffer; }
        }

        /// <summary>
        /// The connection's System.Net.Sockets.Socket.
        /// </summary>
        public object ActiveSocket
        {
            get { return m_socket; }
        }

        public void SetKeepAliveOption()
        {
            m_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
        }
    }
}
