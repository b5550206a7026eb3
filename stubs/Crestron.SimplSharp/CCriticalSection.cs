// Stand-in for Crestron.SimplSharp.CCriticalSection of the platform SDK: a re-entrant lock
// on System.Threading.Monitor.
using System.Threading;

namespace Crestron.SimplSharp
{
    public class CCriticalSection
    {
        private readonly object m_lock = new object();

        public void Enter()
        {
            Monitor.Enter(m_lock);
        }

        public void Leave()
        {
            Monitor.Exit(m_lock);
        }
    }
}
