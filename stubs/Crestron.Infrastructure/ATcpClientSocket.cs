// Stand-in for Crestron.Infrastructure.ATcpClientSocket of the platform SDK: the base of the
// library's TCP client, with its receive buffer and its data, close and error callbacks. The
// callback delegate names are this stand-in's own.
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

        /// <summary>
        /// Connects, blocking; false when the server cannot be reached. Once connected, a thread
        /// hands each received chunk to the data callback, and when the connection ends, by
        /// either side, calls the close callback once.
        /// </summary>
        public bool ConnectTcpServer(IPAddress address, int port)
        {
            Socket socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Connect(address, port);
            }
            catch (SocketException)
            {
                socket.Close();
                return false;
            }
            m_socket = socket;
            new Thread(() => Receive(socket)) { IsBackground = true, Name = "TcpClientRcv" }.Start();
            return true;
        }

        /// <summary>
        /// Throws a SocketException when not connected or when the send fails.
        /// </summary>
        public void Send(byte[] buffer, int offset, int count)
        {
            Socket socket = m_socket;
            if (socket == null)
            {
                throw new SocketException((int)SocketError.NotConnected);
            }
            socket.Send(buffer, offset, count, SocketFlags.None);
        }

        /// <summary>
        /// Closes the connection, if there is one; its receive thread then calls the close
        /// callback.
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

        private void Receive(Socket socket)
        {
            try
            {
                int count;
                while ((count = socket.Receive(m_rawBuffer)) > 0)
                {
                    m_dataCallback(this, count);
                }
            }
            catch (Exception e)
            {
                // A socket closed here or by the peer ends the loop; anything else is reported.
                if (!(e is SocketException || e is ObjectDisposedException))
                {
                    m_errorCallback(this, e);
                }
            }
            Interlocked.CompareExchange(ref m_socket, null, socket);
            socket.Close();
            try
            {
                m_closeCallback(this);
            }
            catch (Exception e)
            {
                m_errorCallback(this, e);
            }
        }
    }
}
