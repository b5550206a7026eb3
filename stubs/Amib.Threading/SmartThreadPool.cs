// Stand-in for Amib.Threading.SmartThreadPool of the SmartThreadPool library: runs queued S+
// work items on its own background threads (named "CSTP#n", the name S+ code checks for), at
// most MaxThreads at once, and keeps the counts and per-thread timings the manager prints.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Amib.Threading.Internal;

namespace Amib.Threading
{
    public class SmartThreadPool : WorkItemsGroupBase, IDisposable
    {
        private sealed class WorkItem
        {
            public SmartThreadSPLUSGLobalEventHandler Callback;
            public object State;
        }

        private sealed class ProcessTime
        {
            public long Count;
            public double TotalMs;
            public double MaxMs;
            public string LastWorkItem;
        }

        private readonly object m_lock = new object();
        private readonly Queue<WorkItem> m_queue = new Queue<WorkItem>();
        private readonly Dictionary<int, ProcessTime> m_processTimes = new Dictionary<int, ProcessTime>();
        private int m_maxThreads;
        private int m_threadCount;
        private int m_idleThreads;
        private int m_inUseThreads;
        private int m_maxConcurrent;
        private DateTime m_maxConcurrentTime;
        private int m_threadNumber;
        private bool m_disposed;
        private volatile bool m_showErrors;

        public SmartThreadPool(int maxThreads)
        {
            m_maxThreads = Math.Max(1, maxThreads);
        }

        public int MaxThreads
        {
            get { lock (m_lock) return m_maxThreads; }
            set
            {
                lock (m_lock)
                {
                    m_maxThreads = Math.Max(1, value);
                    while (m_queue.Count > m_idleThreads && m_threadCount < m_maxThreads)
                    {
                        StartThread();
                    }
                    // Idle threads above a lowered maximum end.
                    Monitor.PulseAll(m_lock);
                }
            }
        }

        /// <summary>
        /// Threads the pool has, busy or idle.
        /// </summary>
        public int ActiveThreads
        {
            get { lock (m_lock) return m_threadCount; }
        }

        /// <summary>
        /// Threads running a work item now.
        /// </summary>
        public int InUseThreads
        {
            get { lock (m_lock) return m_inUseThreads; }
        }

        public override int WaitingCallbacks
        {
            get { lock (m_lock) return m_queue.Count; }
        }

        public int MaxNumThreadsConcurrentlyExecuted
        {
            get { lock (m_lock) return m_maxConcurrent; }
        }

        public DateTime DateTimeStampForMaxNumThreadsConcurrentlyExecuted
        {
            get { lock (m_lock) return m_maxConcurrentTime; }
        }

        /// <summary>
        /// When set, an exception a work item throws is printed to standard output.
        /// </summary>
        public bool EnableDisableSetShowThreadPoolErrors
        {
            get { return m_showErrors; }
            set { m_showErrors = value; }
        }

        public void QueueWorkItem(SmartThreadSPLUSGLobalEventHandler callback, object state)
        {
            lock (m_lock)
            {
                if (m_disposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }
                m_queue.Enqueue(new WorkItem { Callback = callback, State = state });
                if (m_queue.Count > m_idleThreads && m_threadCount < m_maxThreads)
                {
                    StartThread();
                }
                Monitor.Pulse(m_lock);
            }
        }

        /// <summary>
        /// One header line, then one line a pool thread, each ending in CR LF: "0x" and its managed thread id in 8 hex
        /// digits, the number of work items it ran, their average and longest time in ms, and the
        /// last one's method.
        /// </summary>
        public List<string> SummaryWorkItemsProcessTime()
        {
            lock (m_lock)
            {
                List<string> summary = new List<string>();
                summary.Add(string.Format("{0,-10} {1,8} {2,10} {3,10} {4}\r\n", "ThreadId", "Items", "Avg(ms)", "Max(ms)", "Last work item"));
                foreach (KeyValuePair<int, ProcessTime> entry in m_processTimes)
                {
                    ProcessTime time = entry.Value;
                    summary.Add(string.Format("0x{0:X8} {1,8} {2,10:F2} {3,10:F2} {4}\r\n",
                        entry.Key, time.Count, time.TotalMs / time.Count, time.MaxMs, time.LastWorkItem));
                }
                return summary;
            }
        }

        /// <summary>
        /// Drops the work items not started yet and lets the threads end after their current one.
        /// </summary>
        public void Dispose()
        {
            lock (m_lock)
            {
                m_disposed = true;
                m_queue.Clear();
                Monitor.PulseAll(m_lock);
            }
        }

        private void StartThread()
        {
            m_threadCount++;
            Thread thread = new Thread(WorkerLoop);
            thread.IsBackground = true;
            thread.Name = "CSTP#" + (++m_threadNumber);
            thread.Start();
        }

        private void WorkerLoop()
        {
            bool counted = true;
            try
            {
                while (true)
                {
                    WorkItem item;
                    lock (m_lock)
                    {
                        while (m_queue.Count == 0 && !m_disposed && m_threadCount <= m_maxThreads)
                        {
                            m_idleThreads++;
                            Monitor.Wait(m_lock);
                            m_idleThreads--;
                        }
                        if (m_disposed || m_threadCount > m_maxThreads)
                        {
                            m_threadCount--;
                            counted = false;
                            return;
                        }
                        item = m_queue.Dequeue();
                        m_inUseThreads++;
                        if (m_inUseThreads > m_maxConcurrent)
                        {
                            m_maxConcurrent = m_inUseThreads;
                            m_maxConcurrentTime = DateTime.Now;
                        }
                    }
                    Run(item);
                }
            }
            finally
            {
                // Also reached when a work item's thread is aborted.
                if (counted)
                {
                    lock (m_lock)
                    {
                        m_threadCount--;
                    }
                }
            }
        }

        private void Run(WorkItem item)
        {
            Stopwatch watch = Stopwatch.StartNew();
            string name = item.Callback.Method.DeclaringType.Name + "." + item.Callback.Method.Name;
            try
            {
                item.Callback(item.State);
            }
            catch (Exception e)
            {
                if (m_showErrors && !(e is ThreadAbortException))
                {
                    System.Console.Out.WriteLine("SmartThreadPool: work item {0} threw: {1}", name, e);
                }
            }
            finally
            {
                watch.Stop();
                lock (m_lock)
                {
                    m_inUseThreads--;
                    ProcessTime time;
                    if (!m_processTimes.TryGetValue(Thread.CurrentThread.ManagedThreadId, out time))
                    {
                        time = new ProcessTime();
                        m_processTimes.Add(Thread.CurrentThread.ManagedThreadId, time);
                    }
                    time.Count++;
                    time.TotalMs += watch.Elapsed.TotalMilliseconds;
                    time.MaxMs = Math.Max(time.MaxMs, watch.Elapsed.TotalMilliseconds);
                    time.LastWorkItem = name;
                }
            }
        }
    }
}
