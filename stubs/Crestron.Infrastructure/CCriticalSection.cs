// Stand-in for Crestron.Infrastructure.CCriticalSection of the platform SDK: a re-entrant lock
// on System.Threading.Monitor, like a Win32 critical section.
using System.Threading;

namespace Crestron.Infrastructure
{
    public class CCriticalSection
    {
        private readonly object m_lock = new object();

        /// <summary>
        /// Nothing in the code disposes a section, so a section is never disposed.
        /// </summary>
        public bool Disposed
        {
            get { return false; }
        }

        public void Enter()
        {
            Monitor.Enter(m_lock);
        }

        /// <summary>
        /// A Leave by a thread that does not hold the section does nothing, as callers leave in
        /// finally blocks that also run when Enter was never reached.
        /// </summary>
        public void Leave()
        {
            if (Monitor.IsEntered(m_lock))
            {
                Monitor.Exit(m_lock);
            }
        }
    }
}
