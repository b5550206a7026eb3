// Stand-in for Crestron.SimplSharp.CrestronThreadPool of the platform SDK, on
// System.Threading.ThreadPool. Each Increment reserves one more ready worker thread (a socket
// client's connect task blocks one); Decrement gives it back.
using System.Threading;

namespace Crestron.SimplSharp
{
    public static class CrestronThreadPool
    {
        private static readonly object s_lock = new object();

        public static void IncrementThreadPool()
        {
            AdjustMinWorkerThreads(1);
        }

        public static void DecrementThreadPool()
        {
            AdjustMinWorkerThreads(-1);
        }

        public static bool QueueUserWorkItem(WaitCallback callback, object state)
        {
            return ThreadPool.QueueUserWorkItem(callback, state);
        }

        private static void AdjustMinWorkerThreads(int delta)
        {
            lock (s_lock)
            {
                int workers, ports;
                ThreadPool.GetMinThreads(out workers, out ports);
                if (workers + delta >= 1)
                {
                    ThreadPool.SetMinThreads(workers + delta, ports);
                }
            }
        }
    }
}
