using Amib.Threading.Internal;
using System.Threading;
using System.Runtime.CompilerServices;

namespace Crestron.Logos.SplusObjects
{
    /// <summary>
    /// Wraps one user handler. With thread safety on, at most one run of it is let through at a
    /// time.
    /// </summary>
    public class InputChangeHandlerWrapper
    {
        public SmartThreadSPLUSGLobalEventHandler m_localDelegate ;
        /// <summary>
        /// 1 while a guarded handler run is in progress, 0 otherwise. Changed only through
        /// Interlocked.
        /// </summary>
        private int threadBusy;
        
        //If it is thread safe, then it will check the value of it to be safe from 
        //any re-entry.
        private bool m_bThreadSafe;

        public InputChangeHandlerWrapper(SmartThreadSPLUSGLobalEventHandler function, bool threadSafe)
        {
            m_localDelegate = function;
            m_bThreadSafe = threadSafe;
        }

        public InputChangeHandlerWrapper(SmartThreadSPLUSGLobalEventHandler function)
            : this(function, false)
        {
        }

        /// <summary>
        /// Returns false when a thread-safe handler is already busy, so the caller skips this
        /// event. Otherwise it claims the busy flag atomically. Handlers without thread safety
        /// always return true and never set the flag.
        /// </summary>
        public bool CheckForReentry()
        {
            if (m_bThreadSafe)
            {
                //retrurn if already in SmartThreadSPLUSGLobalEventHandler
                if (Interlocked.CompareExchange(ref threadBusy, 1, 0) == 1)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Clears the busy flag. The caller must do this once the handler finishes, or a
        /// thread-safe handler is never run again.
        /// </summary>
        public void ClearThreadBusy()
        {
            Interlocked.CompareExchange(ref threadBusy, 0, 1);
        }
    }
}
