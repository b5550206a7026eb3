/*
 * Runs a named, one-shot delay that fires a TimerCallback and hands this Wait to the callback as
 * its state. Times are given in hundredths of a second and kept in milliseconds. A Stopwatch
 * measures the running time so that Pause can keep the remaining part for Resume. m_eWaitStatus
 * moves between running and paused, or to deleted through Cancel, or to task running through
 * RemoveFromList. Every public operation takes m_WaitCriticalSection, and Retime, Pause and Resume
 * check the status before touching the timer.
 */
using System.Linq;
using System.Threading;
using System.Diagnostics;
using Crestron.SimplSharp;

namespace Crestron.Logos.SplusObjects
{
    /// <summary>
    ///      Wait object.
    /// </summary>
    public class Wait
    {
        private string m_sWaitName;
        /// <summary>
        /// Milliseconds: the full delay after the constructor or Retime, and the remaining delay
        /// after Pause.
        /// </summary>
        private int m_iWaitTime;
        private WaitStatusEnum m_eWaitStatus;
        private Timer m_Timer;
        private SplusObject m_Owner;
        private Crestron.Infrastructure.CCriticalSection m_WaitCriticalSection  = new Crestron.Infrastructure.CCriticalSection();
        private Stopwatch st;

        /// <summary>
        ///      Ctor for wait object.
        /// </summary>
        /// <param name="owner">SplusObject who owns the wait.</param>
        /// <param name="WaitName">Name of the wait.</param>
        /// <param name="WaitTime">WaitTime</param>
        /// <param name="Callback">Timer callback.</param>
        public Wait(SplusObject owner, string WaitName, int WaitTime, TimerCallback Callback)
        {
            this.m_sWaitName = WaitName;
            // WaitTime is in hundredths of a second and the timer takes milliseconds, so 150
            // becomes 1500 ms.
            m_iWaitTime = WaitTime * 10;
            m_eWaitStatus = WaitStatusEnum.WAIT_INITIAL_STATE;
            m_Owner = owner;
            m_eWaitStatus = WaitStatusEnum.WAIT_TIMER_RUNNING;
            st = Stopwatch.StartNew();
            // The timer is due after m_iWaitTime with a period of Timeout.Infinite, so the
            // callback fires once and receives this Wait as its state.
            m_Timer = new Timer(Callback, this, m_iWaitTime, Timeout.Infinite);            

        }

        /// <summary>
        /// Stops the stopwatch and disposes the timer only if Cancel or RemoveFromList has not
        /// already disposed and cleared it.
        /// </summary>
        ~Wait()
        {

            if (m_Timer != null)
            {
                if (st != null)
                {
                    if(st.IsRunning)
                        st.Stop();
                    st = null;
                }
                m_Timer.Dispose();
            }
        }
       
        /// <summary>
        ///      Name of the Wait
        /// </summary>
        public string WaitName
        {
            get
            {
                return m_sWaitName;
            }
        }

        /// <summary>
        ///      Reset the wait timer.
        /// </summary>
        /// <param name="NewWaitTime">New waittime in hundredths of a second</param>
        public void Retime(int NewWaitTime)
        {
            try
            {
                m_WaitCriticalSection.Enter();
                if (st != null)
                {
                    if (st.IsRunning)
                        st.Stop();
                    st.Reset();
                }
                m_iWaitTime = NewWaitTime * 10; 
               
                    

                // Only a running timer is re-armed, and it gets the full new time: Retime(200)
                // restarts a 2000 ms delay. While paused, the new time is kept for Resume, which
                // then arms 2000 ms rather than whatever was left.
                if (m_eWaitStatus == WaitStatusEnum.WAIT_TIMER_RUNNING)
                {
                    // The timer is stopped, the stopwatch restarts from zero, and then the timer
                    // is armed again, so both count from about the same point.
                    m_Timer.Change(Timeout.Infinite, Timeout.Infinite);
                    if (st != null)
                    {
                        st.Start();
                    }
                    m_Timer.Change(m_iWaitTime, Timeout.Infinite);
                }
            }
            catch
            {
            }
            finally
            {
                m_WaitCriticalSection.Leave();
            }
            
        }

        /// <summary>
        ///      Restart a paused timer.
        /// </summary>
        public void Resume()
        {
            try
            {
                m_WaitCriticalSection.Enter();
                // Acts only on a paused wait. After Cancel or RemoveFromList the status rules this
                // out, so the cleared timer is not touched.
                if (m_eWaitStatus == WaitStatusEnum.WAIT_TIMER_PAUSED)
                {
                    // A remaining time of 0 makes the timer fire at once. Pause reset the
                    // stopwatch, so it counts only this run.
                    m_Timer.Change(m_iWaitTime, Timeout.Infinite);
                    if (st != null)
                    {
                        st.Start();
                    }
                    m_eWaitStatus = WaitStatusEnum.WAIT_TIMER_RUNNING;
                }
            }
            catch
            {      
            }
            finally
            {
                m_WaitCriticalSection.Leave();
            }
        }

        /// <summary>
        ///      Pause a currently running timer.
        /// </summary>
        public void Pause()
        {
            try
            {
                m_WaitCriticalSection.Enter();
                // The stopwatch is stopped whatever the status, but only a running wait updates
                // its remaining time.
                if (st != null)
                {
                    if (st.IsRunning)                        
                        st.Stop();    
                }
                
           if (m_eWaitStatus == WaitStatusEnum.WAIT_TIMER_RUNNING)
                {
                    // With no stopwatch the remaining time becomes 0, so a later Resume fires at
                    // once.
                    if (st != null)
                    {
                        // The remaining time shrinks by the running time: 1500 ms with 400 ms
                        // elapsed leaves 1100 ms for Resume, and never goes below 0.
                        m_iWaitTime = System.Math.Max(0, m_iWaitTime - (int)st.ElapsedMilliseconds);
                        // The reset makes the next Pause subtract only the time since Resume: with
                        // 1100 ms left, pausing again after 300 ms leaves 800 ms.
                        st.Reset();
                    }
                    else
                        m_iWaitTime = 0;
                    m_eWaitStatus = WaitStatusEnum.WAIT_TIMER_PAUSED;
                    m_Timer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
            catch
            {
                
            }
            finally
            {
                m_WaitCriticalSection.Leave();
            }
            
        }

        /// <summary>
        ///      Cancel the wait.
        /// </summary>
        public void Cancel()
        {
            try
            {
                m_WaitCriticalSection.Enter();
                if (st != null)
                {
                    if (st.IsRunning)
                        st.Stop();
                    st = null;
                }
                
                // The timer is stopped only when running, since a paused one is already stopped.
                // It is disposed in either case and the status becomes WAIT_DELETED, so Pause,
                // Resume and Retime no longer touch it.
                if (m_eWaitStatus == WaitStatusEnum.WAIT_TIMER_RUNNING)
                {
                    m_Timer.Change(Timeout.Infinite, Timeout.Infinite);
                }
                if (m_Timer != null)
                {
                    m_Timer.Dispose();
                    m_Timer = null;
                }
                m_eWaitStatus = WaitStatusEnum.WAIT_DELETED;
            }
            catch
            {
            }
      
            finally
            {

           
                m_WaitCriticalSection.Leave();
            }
           
        }

        /// <summary>
        ///      Remove the wait from the linked list.
        /// </summary>
        public void RemoveFromList()
        {
            try
            {
                m_WaitCriticalSection.Enter();

                if (st != null)
                {
                    st.Stop();
                    st = null;
                }
            }
            catch
            {
            }
            finally
            {
                m_WaitCriticalSection.Leave();
            }   
            // This call sits between two separate lock periods, so m_WaitCriticalSection is not
            // held while the owner removes the wait by name.
            m_Owner.RemoveWaitFromList(m_sWaitName);
            try
            {
                m_WaitCriticalSection.Enter();

                // WAIT_TASK_RUNNING is neither running nor paused, so from here on Pause, Resume
                // and Retime leave the timer alone, and it is disposed and cleared.
                m_eWaitStatus = WaitStatusEnum.WAIT_TASK_RUNNING;
                if (m_Timer != null)
                {
                    m_Timer.Dispose();
                    m_Timer = null;
                }
            }
            catch
            {
            }
            finally
            {
                
            m_WaitCriticalSection.Leave();
            }
          
        } 
        
    }
}
