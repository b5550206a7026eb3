// Stand-in for Crestron.SimplSharp.CEvent of the platform SDK: an auto-reset event, initially
// not signalled, on System.Threading.AutoResetEvent.
using System.Threading;

namespace Crestron.SimplSharp
{
    public class CEvent
    {
        private readonly AutoResetEvent m_event = new AutoResetEvent(false);

        public void Close()
        {
            m_event.Close();
        }

        public bool Reset()
        {
            return m_event.Reset();
        }

        public bool Set()
        {
            return m_event.Set();
        }

        /// <summary>
        /// Waits up to timeOutInMs milliseconds (a negative value waits forever); true when the
        /// event was signalled.
        /// </summary>
        public bool Wait(int timeOutInMs)
        {
            return m_event.WaitOne(timeOutInMs < 0 ? Timeout.Infinite : timeOutInMs, false);
        }
    }
}
