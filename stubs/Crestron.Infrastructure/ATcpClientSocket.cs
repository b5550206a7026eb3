// Stand-in for Crestron.Infrastructure.ATcpClientSocket of the platform SDK: the base of the
// library's TCP client, with its receive buffer and its data, close and error callbacks. The
// callback delegate names are this stand-in's own. Connecting and sending come in a later issue.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Crestron.Infrastructure
{
    public delegate void TcpClientDataCallback(ATcpClientSocket socket, int incomingMessageLength);

    public delegate void TcpClientCloseCallback(ATcpClientSocket socket);

    public delegate void TcpClientErrorCallback(ATcpClientSocket socket, Exception exception);

    public class ATcpClientSocket
    {
        private readonly byte[] m_rawBuffer;
        private readonly object m_state;
        private TcpClientDataCallback m_dataCallback;
        private TcpClientCloseCallback m_closeCallback;
        private TcpClientErrorCallback m_errorCallback;
        private Socket m_socket;

        /// <summary>
        /// The library passes null for the last argument; its use is not known from the callers.
        /// </summary>
        public ATcpClientSocket(int bufferSize, TcpClientDataCallback dataCallback, TcpClientCloseCallback closeCallback, TcpClientErrorCallback errorCallback, object state)
        {
            m_rawBuffer = new byte[bufferSize];
            m_state = state;
            SetCallbackFunctions(dataCallback, closeCallback, errorCallback);
        }

        /// <summary>
        /// The buffer the data callback's received bytes are in.
        /// </summary>
        public byte[] GetRawBuffer
        {
            get { return m_rawBuffer; }
        }

        /// <summary>
        /// The connected socket, or null.
        /// </summary>
        public Socket TCPClientSocket
        {
            get { return m_socket; }
        }

        public void SetCallbackFunctions(TcpClientDataCallback dataCallback, TcpClientCloseCallback closeCallback, TcpClientErrorCallback errorCallback)
        {
            m_dataCallback = dataCallback;
            m_closeCallback = closeCallback;
            m_errorCallback = errorCallback;
        }

        public bool ConnectTcpServer(IPAddress address, int port)
        {
            throw new NotImplementedException("sockets: later issue");
        }

        public void Send(byte[] buffer, int offset, int count)
        {
            throw new NotImplementedException("sockets: later issue");
        }

        /// <summary>
        /// Closes the connection, if there is one.
        /// </summary>
        public void Disconnect()
        {
            Socket socket = Interlocked.Exchange(ref m_socket, null);
            if (socket != null)
            {
                socket.Close();
            }
        }

        public void Dispose()
        {
            Disconnect();
        }
    }
}
