// Stand-in for Crestron.SimplSharp.MatchCriteria of the platform SDK: the criteria of one
// asynchronous gather on a buffer input (a delimiter or a character count), with its timeout
// timer and the gate that lets one gather callback be spawned at a time.
using System;
using System.Text;
using System.Threading;

namespace Crestron.SimplSharp
{
    public class MatchCriteria
    {
        public delegate void MatchCriteriaTimeoutHandler();

        /// <summary>
        /// Called on a timer thread when the timeout runs out before a match.
        /// </summary>
        public MatchCriteriaTimeoutHandler GatherAsyncTimeout;

        private readonly string m_delimiter;
        private readonly int m_numberOfCharacters;
        private readonly int m_timeoutMs;
        private readonly object m_lock = new object();
        private readonly AutoResetEvent m_canSpawn = new AutoResetEvent(true);
        private Timer m_timer;
        private int m_timerGeneration;

        public MatchCriteria(string delimiter, int timeout)
            : this(timeout)
        {
            m_delimiter = delimiter;
        }

        public MatchCriteria(int numberOfCharacters, int timeout)
            : this(timeout)
        {
            m_numberOfCharacters = numberOfCharacters;
        }

        /// <summary>
        /// The timeout is in hundredths of a second like the buffer's synchronous Gather: 50 is
        /// 500 ms, at least 10 ms, and a negative value means no timeout. The timer starts here.
        /// </summary>
        private MatchCriteria(int timeout)
        {
            m_timeoutMs = timeout < 0 ? Timeout.Infinite : Math.Max(10, timeout * 10);
            RetriggerTimeout();
        }

        /// <summary>
        /// On a match, removes the matched text (up to and including the delimiter, or the first
        /// numberOfCharacters characters) from data and returns it in matchedData. The timeout
        /// keeps running: the caller stops or restarts it.
        /// </summary>
        public bool CheckForMatch(StringBuilder data, out StringBuilder matchedData)
        {
            int count = -1;
            if (m_delimiter != null)
            {
                if (m_delimiter.Length > 0)
                {
                    int index = data.ToString().IndexOf(m_delimiter, StringComparison.Ordinal);
                    if (index >= 0)
                    {
                        count = index + m_delimiter.Length;
                    }
                }
            }
            else if (m_numberOfCharacters > 0 && data.Length >= m_numberOfCharacters)
            {
                count = m_numberOfCharacters;
            }

            if (count < 0)
            {
                matchedData = new StringBuilder();
                return false;
            }
            matchedData = new StringBuilder(data.ToString(0, count));
            data.Remove(0, count);
            return true;
        }

        public void PauseTimeoutTimer()
        {
            lock (m_lock)
            {
                m_timerGeneration++;
                if (m_timer != null)
                {
                    m_timer.Dispose();
                    m_timer = null;
                }
            }
        }

        /// <summary>
        /// Starts the timeout again from its full length.
        /// </summary>
        public void RetriggerTimeout()
        {
            lock (m_lock)
            {
                PauseTimeoutTimer();
                if (m_timeoutMs != Timeout.Infinite)
                {
                    m_timer = new Timer(OnTimeout, m_timerGeneration, m_timeoutMs, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Blocks until a gather callback may be spawned, and takes that permission.
        /// </summary>
        public void WaitForSpawnEvent()
        {
            m_canSpawn.WaitOne();
        }

        /// <summary>
        /// Gives the permission back once the previous callback has finished.
        /// </summary>
        public void SetCanSpawnEvent()
        {
            m_canSpawn.Set();
        }

        private void OnTimeout(object generation)
        {
            lock (m_lock)
            {
                // A timer that was paused or restarted after it fired is stale.
                if ((int)generation != m_timerGeneration)
                {
                    return;
                }
                PauseTimeoutTimer();
            }
            MatchCriteriaTimeoutHandler handler = GatherAsyncTimeout;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
