/*
 * Runs a stored delegate as a SocketHandler with the SocketInfo it is handed. Whether the call
 * happens depends on the socket event type fixed at construction.
 */
using System;

namespace Crestron.Logos.SplusObjects
{
    /// <summary>
    /// Runs a socket delegate together with the
    /// event type it was started for.
    /// </summary>
    public class ThreadWithSocketInfoDelegate
    {
        /// <summary>
        /// Delegate being called.
        /// </summary>
        private object localDelagate;
        public SocketEvent m_EventType;

        public ThreadWithSocketInfoDelegate(object functionToRun, SocketEvent EventType)
        {
            localDelagate = functionToRun;
            m_EventType = EventType;
        }

        public object ThreadProcedure(object info)
        {
            if (localDelagate != null)
            {
                SocketInfo sock = (SocketInfo)info;                
                // All four known event types invoke the delegate in the same way, and any other
                // value does nothing. If info is not a SocketInfo, or the delegate is not a
                // SocketHandler, the cast throws InvalidCastException.
                switch (m_EventType)
                {
                    case SocketEvent.SOCKET_RECEIVE:
                        ((SocketHandler)localDelagate).Invoke(sock);
                        break;
                    case SocketEvent.SOCKET_CONNECT:
                        ((SocketHandler)localDelagate).Invoke(sock); 
                        break;
                    case SocketEvent.SOCKET_DISCONNECT:
                        ((SocketHandler)localDelagate).Invoke(sock); 
                        break;
                    case SocketEvent.SOCKET_STATUS:
                        ((SocketHandler)localDelagate).Invoke(sock); 
                        break;
                    default:
                        break;

                }
            }
            // Returns this object whether or not the delegate ran. A null delegate skips both the
            // cast of info and the call.
            return this;
        }
    }
}
