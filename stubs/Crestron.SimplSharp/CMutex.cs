// Stand-in for Crestron.SimplSharp.CMutex of the platform SDK: an unnamed, initially unowned
// System.Threading.Mutex.
using System.Threading;

namespace Crestron.SimplSharp
{
    public class CMutex
    {
        private readonly Mutex m_mutex = new Mutex(false);

        public void Close()
        {
            m_mutex.Close();
        }

        public void ReleaseMutex()
        {
            m_mutex.ReleaseMutex();
        }

        /// <summary>
        /// Blocks until the calling thread owns the mutex. A mutex left by a thread that ended
        /// without releasing it is taken over, and that counts as success too.
        /// </summary>
        public bool WaitForMutex()
        {
            try
            {
                return m_mutex.WaitOne();
            }
            catch (AbandonedMutexException)
            {
                return true;
            }
        }
    }
}
