/*
 * Holds the text received on a serial input join and lets callers block until a delimiter or a
 * character count has arrived. UpdateInputValue stores each arrival while holding
 * m_BufferReadyEvent, which serves as a lock over the buffer. HandleSerialChange then either wakes
 * a blocked Gather through m_NewInputEvent or spawns the registered change handlers. Each Gather
 * holds the lock while checking the buffer, releases it inside WaitForInput while blocked, and
 * retakes it before checking again. BufferInput appends each arrival, caps the held text, and adds
 * gathers that report to a handler through a MatchCriteria and an atomic state flag.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;
using Crestron.SimplSharp.CrestronLogger;
using System.Diagnostics;
using Crestron.Logos.SplusObjects;

namespace Crestron.Logos.SplusObjects
{
    public class StringInput : CrestronString, IComparable<StringInput>
    {
        protected uint m_uiJoin;
        /// <summary>
        /// Subtracted from the join in UpdateInputValue to give the element's index within an input
        /// array.
        /// </summary>
        protected uint m_uiStartIndex;
        /// <summary>
        /// True only for inputs built directly with the four-argument constructor. The
        /// three-argument constructor resets it after chaining.
        /// </summary>
        protected bool m_bIsArray;
        /// <summary>
        /// Set by WaitForInput and cleared in each Gather's finally block. While true,
        /// HandleSerialChange only wakes the waiting gather and runs no change handlers.
        /// </summary>
        public bool m_bWaitingForInput;
        /// <summary>
        /// Created on first use in WaitForInput, so it stays null for an input that never waits.
        /// </summary>
        protected AutoResetEvent m_NewInputEvent;
        /// <summary>
        /// Handlers spawned on each update when no gather is waiting. A handler is skipped for an
        /// update when its CheckForReentry returns false.
        /// </summary>
        public List<InputChangeHandlerWrapper> OnSerialChange; 
        public delegate void SerialChangeHandler(object SigInfo);
        protected IsSignalDefined_e m_IsSignalDefined;
        public bool m_bWaitingOnSocketClear;
        /// <summary>
        /// Delimiter of the last string gather. A different delimiter resets the search start to 1,
        /// while the same one keeps the start where the last wait left it.
        /// </summary>
        string m_sPreviousMatchStringForGather = null;
        public IsSignalDefined_e IsSignalDefined
        {
            get { return m_IsSignalDefined; }
            set { m_IsSignalDefined = value; }
        }

        public StringInput( uint join, int maxCapacity, SplusObject owner ) 
            : this( join, 0, maxCapacity, owner )
        {
            // Runs after the chained constructor has set this to true, so single inputs end up
            // false.
            m_bIsArray = false;
        }

        public StringInput( uint join, uint startIndex, int maxCapacity, SplusObject owner ) : 
            base(maxCapacity, owner)
        {
            m_uiJoin = join;
            m_bWaitingForInput = false;
            // Starts signaled, so the first WaitOne on it succeeds. WaitOne takes the buffer and
            // Set releases it.
            m_BufferReadyEvent = new AutoResetEvent(true);
            m_uiStartIndex = startIndex;
            m_bIsArray = true;
            m_IsSignalDefined = IsSignalDefined_e.e_SIGNAL_DEFINTION_UNKNOWN;
            OnSerialChange = new List<InputChangeHandlerWrapper>(); 
        }

        virtual public bool IsWaiting
        {
            get { return this.m_bWaitingForInput; }
            protected set { this.m_bWaitingForInput = value; }
        }
		
		public uint JoinNumber
		{
			get
			{
				return m_uiJoin;
			}
		}

        /// <summary>
        /// Blocks until HandleSerialChange reports new data or the timeout in milliseconds passes;
        /// -1 waits without limit. The caller is expected to hold m_BufferReadyEvent, which this
        /// releases. The caller must take it again before reading the buffer.
        /// </summary>
        virtual public bool WaitForInput(int timeout)
        {
            if (m_NewInputEvent == null)
            {
                try
                {
                    m_NewInputEvent = new AutoResetEvent(false);
                }

                catch (Exception e)
                {
                    if (e is OutOfMemoryException)
                        Crestron.Infrastructure.Logger.Error("System out of memory. Unable to generate gather event.");
                    else
                        Crestron.Infrastructure.Logger.Error("Unknown error while attempting to create gather event.");

                    if (m_Owner.IsShowExtraEnabled)
                        Crestron.Infrastructure.Logger.Exception("Unable to create m_NewInputEvent", e);
                }
            }

            // Raised before the buffer is released, so an update that lands right afterwards is
            // routed to m_NewInputEvent instead of the change handlers.
            m_bWaitingForInput = true;
            m_BufferReadyEvent.Set();
            bool ret = false;
            // If the event could not be created, the method returns false without waiting, though
            // the buffer has already been released.
            if (m_NewInputEvent != null)
            {

                if (timeout != -1)
                    ret = m_NewInputEvent.WaitOne(timeout, false);

                else
                    ret = m_NewInputEvent.WaitOne();
            }
            return ret;
        }


        /// <summary>
        /// Builds a readable excerpt for log messages. It takes the first 20 characters and encodes
        /// them with SplusInterfaceConstants.CODE_PAGE_TO_USE. Bytes 33 to 126 stay as text, and
        /// every other byte, space included, appears as bracketed hex. "..." is appended when the
        /// data was cut. For example, "A B\r" becomes "A[20]B[0D]". If an exception occurs, a
        /// warning is logged and the excerpt built so far is returned.
        /// </summary>
        public string GetStringFragmentForError(string data)
        {
            string dataStr = "";
            string str;
            Boolean add = false;

            try
            {

                //Get first 20 chars
                if (data.Length > 20)
                {
                    str = data.Substring(0, 20);
                    add = true;
                }
                else { str = data; }
                //Convert to ascii and for non-printable chars, put hex code in brackets
                Byte[] bytes = System.Text.Encoding.GetEncoding(SplusInterfaceConstants.CODE_PAGE_TO_USE).GetBytes(str);
                foreach (Byte bite in bytes)
                {
                    if ((bite > 32) && (bite < 127))
                    {
                        dataStr += String.Format("{0}", ((char)bite).ToString());
                    }
                    else
                    {
                        dataStr += String.Format("[{0:X2}]", bite);
                    }
                }
                if (add) { dataStr += "..."; }
            }
            catch (Exception e)
            {
                this.m_Owner.Error(Crestron.Infrastructure.ErrorLogger.ECrestronErrorLevels.e_CRESTRON_ERROR_WARNING, "Exception in GetStringFragmentForError():{0}", e);
            }

            return dataStr;
        }

        /// <summary>
        /// Stores one arrival and then notifies. The buffer lock is awaited for the owner's long
        /// timeout; if it cannot be had, the data is dropped after logging and nothing is notified.
        /// A store that throws is logged and also skips notification.
        /// </summary>
        public virtual void UpdateInputValue( SignalEventArgs SigInfo) 
        {
            if ( m_bIsArray ) 
                SigInfo.LastModified = (ushort)(m_uiJoin - m_uiStartIndex);
			string dataStr;
            bool updateFailed = false;

            if ( !m_BufferReadyEvent.WaitOne( m_Owner.BufferReadyEventLongTimeOut,false ) )
            {
                if ( m_Owner.IsShowExtraEnabled )
	            {
                    dataStr = this.GetStringFragmentForError(SigInfo.m_sStringValue.Value.ToString());
		          m_Owner.Error( Crestron.Infrastructure.ErrorLogger.ECrestronErrorLevels.e_CRESTRON_ERROR_ERROR, "UpdateInputValue: Could not get m_BufferReadyEvent, data: {0}" , dataStr); 
	            }
                else m_Owner.Error(Crestron.Infrastructure.ErrorLogger.ECrestronErrorLevels.e_CRESTRON_ERROR_ERROR, "UpdateInputValue: Could not get m_BufferReadyEvent");
                    
                return;           
            }

            try
            {
                Value = SigInfo.m_sStringValue.Value;
                this.m_uiEncoding = SigInfo.m_sStringValue.StringEncoding;
            }
            catch (Exception e)
            {
                updateFailed = true;
                dataStr = this.GetStringFragmentForError(SigInfo.m_sStringValue.Value.ToString());
                m_Owner.Error(Crestron.Infrastructure.ErrorLogger.ECrestronErrorLevels.e_CRESTRON_ERROR_WARNING, "Exception updating buffer input data {0}: {1}", dataStr, e);
            }
            finally
            {
                // Released before HandleSerialChange, so a woken Gather or a spawned handler can
                // take the buffer.
                m_BufferReadyEvent.Set();
                if (!updateFailed)
                {
                    HandleSerialChange(SigInfo);
                }
            }
        }

        /// <summary>
        /// A blocked Gather takes priority and is the only thing woken. Otherwise, when handlers
        /// are registered, the event is also set; if nobody waits it stays signaled, and the next
        /// WaitForInput returns at once. Each handler then gets its own arguments and runs through
        /// the owner's SpawnThread.
        /// </summary>
        virtual protected void HandleSerialChange(SignalEventArgs sigInfo)
        {
            if (m_bWaitingForInput == true)
            {
                if (m_NewInputEvent != null)
                    m_NewInputEvent.Set();
            }
            else
            {
                if (OnSerialChange.Count > 0)
                {
                    if (m_NewInputEvent != null)
                        m_NewInputEvent.Set();

                    foreach (InputChangeHandlerWrapper del in OnSerialChange)
                    {
                        if (del.CheckForReentry())
                        {
                            SignalEventArgs args = new SignalEventArgs(sigInfo, del);
                            sigInfo.m_owner.SpawnThread(del.m_localDelegate, args);
                        }
                    }

                }
            }
        }

        
        /// <summary>
        /// The gather search start is 1-based, so 1 means the beginning of the buffer.
        /// </summary>
        public override void ClearBuffer()
        {
            this.m_sValue.Remove( 0, m_sValue.Length );
            this.m_iWhereToStartFindInGather = 1;
        }
        

        /// <summary>
        /// Blocks until matchStr is found in the buffer. It then returns what Remove gives for the
        /// count of characters through the end of the delimiter. Any timeout or lock failure
        /// returns an empty string. The timeout is in tens of milliseconds, and -1 waits without
        /// limit.
        /// </summary>
        public CrestronString Gather(string matchStr, int timeout)
        {
            Stopwatch sw = null;

            bool ret = true;
            int oldPriority = 0;
            try
            {

                // Fix #3388, input buffer's role was resetting at every retriggering at the same time with adaptor gather_m routine
                if (m_sPreviousMatchStringForGather == null)
                {
                    m_sPreviousMatchStringForGather = matchStr;
                }
                else if (string.Compare(matchStr, m_sPreviousMatchStringForGather, false) != 0)
                {
                    // The comparison is case-sensitive, so a change only in letter case also
                    // resets the search start.
                    m_sPreviousMatchStringForGather = matchStr;
                    m_iWhereToStartFindInGather = 1;
                }

                #region Set Thread Attributes
                ret = AdjustThreadPriorityForStartOfGather(ref oldPriority);
                #endregion

                // Converts tens of milliseconds to milliseconds with a 10 ms floor: 25 becomes 250
                // ms, and 0 becomes 10 ms.
                if (timeout != -1)
                    timeout *= 10; 

                if ((timeout < 10) && (timeout != -1))
                    timeout = 10;

                // The stopwatch tracks the remaining budget, which is reduced after each wait. The
                // waits therefore share one timeout instead of each getting the full amount.
                if (timeout != -1)
                {
                    sw = new Stopwatch();
                    sw.Start();
                }

                if (!m_BufferReadyEvent.WaitOne(timeout, false))
                {
                    m_Owner.Error("Gather_String: Could not get m_BufferReadyEvent 1. timeout = {0}\r\n", timeout);

                    return new CrestronString("", this.StringEncoding, 0, m_Owner);
                }
                // IndexOf is 0-based and starts one before the 1-based search start. Adding 1
                // turns a miss (-1) into 0 and a hit at index 4 into 5.
                int indx = this.IndexOf(matchStr, m_iWhereToStartFindInGather - 1) + 1;
                while (indx == 0)
                {

                    if (sw != null)
                    {
                        timeout -= (int)sw.ElapsedMilliseconds;

                        if (timeout < 0)
                        {
                            return new CrestronString("", this.StringEncoding, 0, m_Owner);
                        }

                        sw.Restart();
                    }

                    // Moves the next search near the tail, so a delimiter split across arrivals is
                    // still found without rescanning. With 10 characters held and a 2-character
                    // delimiter, the start becomes 8, and IndexOf begins at index 7.
                    if (Length() > matchStr.Length)
                        m_iWhereToStartFindInGather = Length() - matchStr.Length;

                     // Releases the buffer while blocked. False means the remaining time ran out
                     // or the wait event could not be created.
                     if (!WaitForInput(timeout))
                     {
                         return new CrestronString("", this.StringEncoding, 0, m_Owner);
                     }

                    if (sw != null)
                    {
                        timeout -= (int)sw.ElapsedMilliseconds;

                        if (timeout < 0)
                        {
                            return new CrestronString("", this.StringEncoding, 0, m_Owner);
                        }

                        sw.Restart();
                    }

                    // Retakes the buffer before searching again. The lock is still held when the
                    // loop exits and is released in finally.
                    if (!m_BufferReadyEvent.WaitOne(timeout, false))
                    {
                        m_Owner.Error("Gather_String: Could not get m_BufferReadyEvent 2. timeout = {0}\r\n", timeout);
                        return new CrestronString("", this.StringEncoding, 0, m_Owner);
                    }

                    indx = this.IndexOf(matchStr, m_iWhereToStartFindInGather - 1) + 1;
                }

                // Converts back to a 0-based index. For example, a 2-character delimiter at index
                // 4 hands a count of 6 to Remove.
                indx -= 1;
                return new CrestronString(this.Remove(indx + matchStr.Length, false), this.StringEncoding, 0, m_Owner);
            }
            finally
            {

                // Runs on every exit, including early failures. It clears the waiting flag, sets
                // the buffer event, and undoes the priority change in the same way
                // AdjustThreadPriorityForStartOfGather made it.
                if (sw != null) sw.Stop();

                this.m_bWaitingForInput = false;
                m_BufferReadyEvent.Set();
                
                if (ret == true)
                {
                    m_Owner.IncrementOrDecrementSmartThreadPool(false);
                    m_Owner.DecreaseThreadPriority();
                }
                else
                {
                    ReturnGatherThreadToPriority(oldPriority);
                }
            }
        }

        /// <summary>
        /// On Mono or .NET, the saved value is cast back to ThreadPriority. On the native path, a
        /// saved value of 0 leaves the thread's priority untouched.
        /// </summary>
        private static void ReturnGatherThreadToPriority(int currentPriority)
        {
            if (InitialParametersClass.IsRunningOnMonoOrDotNet())
            {
                Thread.CurrentThread.Priority = (ThreadPriority)currentPriority;
            }
            else
            {
                if (currentPriority != 0)
                    NativeInterop.CoreDLL.SetThreadPriority(Thread.CurrentThread, currentPriority);
            }
        }

        /// <summary>
        /// Works like the string-returning overload but writes the match into dest and reports a
        /// code. It returns 0 on success, -1 when the buffer lock could not be taken, and -2 when
        /// time ran out. dest is cleared on every failure.
        /// </summary>
        public int Gather(string matchStr, CrestronString dest, int timeout)
        {

            Stopwatch sw = null;            

            bool ret = true;
            int oldPriority = 0;
            try
            {
                // Fix #3388, input buffer's role was resetting at every retriggering at the same time with adaptor gather_m routine
                if (m_sPreviousMatchStringForGather == null)
                {
                    m_sPreviousMatchStringForGather = matchStr;
                }
                else if (string.Compare(matchStr, m_sPreviousMatchStringForGather, false) != 0)
                {
                    m_sPreviousMatchStringForGather = matchStr;
                    m_iWhereToStartFindInGather = 1;
                }

                #region Set Thread Attributes
                ret = AdjustThreadPriorityForStartOfGather(ref oldPriority);
                #endregion

                if (timeout != -1)
                    timeout *= 10;

                if ((timeout < 10) && (timeout != -1))
                    timeout = 10;

                if (timeout != -1)
                {
                    sw = new Stopwatch();
                    sw.Start();
                }

                if (!m_BufferReadyEvent.WaitOne(timeout, false))
                {
                    m_Owner.Error("Gather_String: Could not get m_BufferReadyEvent 1. timeout = {0}\r\n", timeout);

                    dest.ClearBuffer();
                    return -1; 
                }
                int indx = this.IndexOf(matchStr, m_iWhereToStartFindInGather - 1) + 1;
                while (indx == 0)
                {

                    if (sw != null)
                    {
                        timeout -= (int)sw.ElapsedMilliseconds;

                        if (timeout < 0)
                        {
                            dest.ClearBuffer();
                            return -2;
                        }

                        sw.Restart();
                    }

                    if (Length() > matchStr.Length)
                        m_iWhereToStartFindInGather = Length() - matchStr.Length;

                    if (!WaitForInput(timeout))
                    {
                        dest.ClearBuffer();
                        return -2; 
                    }

                    if (sw != null)
                    {
                        timeout -= (int)sw.ElapsedMilliseconds;

                        if (timeout < 0)
                        {
                            dest.ClearBuffer();
                            return -2;
                        }

                        sw.Restart();
                    }

                    if (!m_BufferReadyEvent.WaitOne(timeout, false))
                    {
                        m_Owner.Error("Gather_String: Could not get m_BufferReadyEvent 2. timeout = {0}\r\n", timeout);
                        dest.ClearBuffer();
                        return -1; 
                    }


                    indx = this.IndexOf(matchStr, m_iWhereToStartFindInGather - 1) + 1;
                }

                indx -= 1;
                dest.UpdateValue(this.Remove(indx + matchStr.Length, false));

                return 0; 
            }
            finally
            {

                if (sw != null)
                    sw.Stop();

                this.m_bWaitingForInput = false;
                m_BufferReadyEvent.Set();

                if (ret == true)
                {
                    m_Owner.IncrementOrDecrementSmartThreadPool(false);
                    m_Owner.DecreaseThreadPriority();
                }
                else
                {
                    ReturnGatherThreadToPriority(oldPriority);
                }
            }
        }

        /// <summary>
        /// Threads whose name starts with CSTP get the owner's priority raise and pool counter
        /// increment, and the method returns true so finally reverses both. Any other thread has
        /// its current priority saved into currentPriority. It is then set to Normal, or on the
        /// native path to SplusObject.SPLUS_INITIAL_PRIORITY. False is returned so finally restores
        /// the saved value.
        /// </summary>
        private bool AdjustThreadPriorityForStartOfGather(ref int currentPriority)
        {
            bool changedWhileWaiting = true;
            // The null check comes first because an unnamed thread has a null Name.
            if ((System.Threading.Thread.CurrentThread.Name != null) && (System.Threading.Thread.CurrentThread.Name.StartsWith("CSTP")))
            {
                m_Owner.IncreaseThreadPriority();
                m_Owner.IncrementOrDecrementSmartThreadPool(true);
            }
            else
            {
                changedWhileWaiting = false;

                if (InitialParametersClass.IsRunningOnMonoOrDotNet())
                {
                    currentPriority = (int)Thread.CurrentThread.Priority;
                    Thread.CurrentThread.Priority = ThreadPriority.Normal;
                }
                else
                {
                    currentPriority = NativeInterop.CoreDLL.GetCurrentThreadPriority();
                    NativeInterop.CoreDLL.SetThreadPriority(Thread.CurrentThread, SplusObject.SPLUS_INITIAL_PRIORITY);
                }
            }
            return changedWhileWaiting;
        }
        /// <summary>
        /// No timeout: waits as long as needed for length characters.
        /// </summary>
        public CrestronString Gather(int length)
        {
            return Gather(length, -1);
        }

        /// <summary>
        /// Blocks until the buffer holds at least length characters, then returns what Remove gives
        /// for that count. Timing, locking and the empty result on failure match the delimiter
        /// overload. For example, with length 5 and 3 held it waits; if 4 more arrive, 7 are held
        /// and the loop ends.
        /// </summary>
        public CrestronString Gather(int length, int timeout)
        {
            Stopwatch sw = null;            
            bool ret = true;
            int oldPriority = 0;
            try
            {

                #region Set Thread Attributes

                ret = AdjustThreadPriorityForStartOfGather(ref oldPriority);
                #endregion

                if (timeout != -1)
                    timeout *= 10;

                if ((timeout < 10) && (timeout != -1))
                    timeout = 10;

                if (timeout != -1)
                {
                    sw = new Stopwatch();
                    sw.Start();
                }

                if (!m_BufferReadyEvent.WaitOne(timeout, false))
                {
                    m_Owner.Error("Gather_Length:Could not get m_BufferReadyEvent 1. timeout = {0}\r\n", timeout);
                    return new CrestronString("", this.StringEncoding, 0, m_Owner);
                }

                // Checked while the buffer lock is held, taken either by the first WaitOne or by
                // the retake at the end of the loop.
                while (Value.Length < length)
                {
                    if (sw != null)
                    {
                        timeout -= (int)sw.ElapsedMilliseconds;

                        if (timeout < 0)
                        {
                            return new CrestronString("", this.StringEncoding, 0, m_Owner);
                        }

                        sw.Restart();
                    }

                    if (!WaitForInput(timeout))
                    {
                        return new CrestronString("", this.StringEncoding, 0, m_Owner);   
                    }


                    if (sw != null)
                    {
                        timeout -= (int)sw.ElapsedMilliseconds;

                        if (timeout < 0)
                        {
                            return new CrestronString("", this.StringEncoding, 0, m_Owner);
                        }

                        sw.Restart();
                    }

                    if (!m_BufferReadyEvent.WaitOne(timeout, false))
                    {
                        m_Owner.Error("Gather_Length: Could not get m_BufferReadyEvent 2. timeout = {0}\r\n", timeout);
                        return new CrestronString("", this.StringEncoding, 0, m_Owner);
                    }

                }

                return new CrestronString(Remove(length, false), this.StringEncoding, 0, m_Owner);
            }
            finally
            {

                if (sw != null)
                    sw.Stop();

                this.m_bWaitingForInput = false;
                m_BufferReadyEvent.Set();

                if (ret == true)
                {
                    m_Owner.IncrementOrDecrementSmartThreadPool(false);
                    m_Owner.DecreaseThreadPriority();
                }
                else
                {
                    ReturnGatherThreadToPriority(oldPriority);
                }
            }
        }
         
        /// <summary>
        /// No timeout: waits as long as needed, then fills dest.
        /// </summary>
        public int Gather(int length, CrestronString dest)
        {
            return Gather(length, dest, -1);
        }

        /// <summary>
        /// Return codes match the delimiter overload with dest: 0 for success, -1 for a lock
        /// failure and -2 for a timeout. dest is cleared on failure.
        /// </summary>
        public int Gather(int length, CrestronString dest, int timeout)
        {
            Stopwatch sw = null;
            bool ret = true;
            int oldPriority = 0;
            try
            {
                #region Set Thread Attributes
                ret = AdjustThreadPriorityForStartOfGather(ref oldPriority);
                #endregion

                if (timeout != -1)
                    timeout *= 10;

                if ((timeout < 10) && (timeout != -1))
                    timeout = 10;

                if (timeout != -1)
                {
                    sw = new Stopwatch();
                    sw.Start();
                }

                if (!m_BufferReadyEvent.WaitOne(timeout, false))
                {
                    m_Owner.Error("Gather_Length:Could not get m_BufferReadyEvent 1. timeout = {0}\r\n", timeout);
                    dest.ClearBuffer();
                    return -1; 
                }

                while (Value.Length < length)
                {
                    if (sw != null)
                    {

                        timeout -= (int)sw.ElapsedMilliseconds;

                        if (timeout < 0)
                        {
                            dest.ClearBuffer();
                            return -2; 
                        }

                        sw.Restart();
                    }

                    if (!WaitForInput(timeout))
                    {
                        dest.ClearBuffer();
                        return -2; 
                    }

                    if (sw != null)
                    {

                        timeout -= (int)sw.ElapsedMilliseconds;

                        if (timeout < 0)
                        {
                            dest.ClearBuffer();
                            return -2; 
                        }

                        sw.Restart();
                    }

                    if (!m_BufferReadyEvent.WaitOne(timeout, false))
                    {
                        m_Owner.Error("Gather_Length: Could not get m_BufferReadyEvent 2. timeout = {0}\r\n", timeout);
                        dest.ClearBuffer();
                        return - 1; 
                    }

                }

                dest.UpdateValue(Remove(length, false));

                return 0; 
            }
            finally
            {

                if (sw != null)
                    sw.Stop();

                this.m_bWaitingForInput = false;
                m_BufferReadyEvent.Set();

                if (ret == true)
                {
                    m_Owner.IncrementOrDecrementSmartThreadPool(false);
                    m_Owner.DecreaseThreadPriority();
                }
                else
                {
                    ReturnGatherThreadToPriority(oldPriority);
                }
            }
        }

        #region IComparable<StringInput> Members

        /// <summary>
        /// Orders inputs by join number only.
        /// </summary>
        public int CompareTo(StringInput other)
        {
            return this.m_uiJoin.CompareTo(other.m_uiJoin);
        }

        #endregion
    }


    /// <summary>
    /// Adds capped, appending storage and gathers that report to a handler instead of blocking the
    /// caller. The flag is 1 while a gather is armed and waiting for data.
    /// _gatherAsyncMatchCriteria stays set after a gather completes, so RearmGather can reuse it
    /// until RemoveGather clears it.
    /// </summary>
    public class BufferInput : StringInput
    {
        // States used to coordinate
        // asynchronous gather operations
        const int AsyncGatherSet = 1;
        const int AsyncGatherNotSet = 0;

        // Return codes
        const int gatherSuccess = 0;
        const int gatherReplace = 1;
        const int gatherError = -1;

        /// <summary>
        /// Handler passed to the owner's SpawnGatherAsync for a match or a timeout; each
        /// GatherAsync call replaces it.
        /// </summary>
        public Amib.Threading.Internal.SmartThreadSPLUSGLobalEventHandler matchHandler;

        // Holds the criteria used for gather operations.
        MatchCriteria _gatherAsyncMatchCriteria;

        // Holds the state of asynchronous gather operations.
        int _gatherAsyncStateFlag = 0;
        /// <summary>
        /// A match found by RearmGather, held until SetCanSpawnEvent spawns it.
        /// </summary>
        public GatherEventArgs retriggerArgs;


        public BufferInput(uint join, int maxCapacity, SplusObject owner) :
            base(join, maxCapacity, owner)
        {
            retriggerArgs = null;
        }

        public BufferInput(uint join, uint length, int maxCapacity, SplusObject owner) :
            base(join, length, maxCapacity, owner)
        {
            retriggerArgs = null;
        }


        /// <summary>
        /// Atomically sets the flag indicating that an async gather is using the buffer and
        /// returns the flag's previous value.
        /// </summary>
        /// <returns>The previous value of the async gather state flag. The previous value was 
        /// 1 (AsyncGatherSet) if an async gather operation is using the buffer or 
        /// 0 (AsyncGatherNotSet) if buffer is available.</returns>
        private bool CheckOrSetGatherAsyncState()
        {
            // Returns true only if the flag was already 1; either way the flag is 1 afterwards.
            return (Interlocked.CompareExchange(ref _gatherAsyncStateFlag, AsyncGatherSet, AsyncGatherNotSet) == AsyncGatherSet);
        }


        /// <summary>
        /// Atomically checks the flag indicating that an async gather is using the buffer.
        /// This function makes no changes to the value of the flag.
        /// </summary>
        /// <returns>True if flag's current value is 1 (AsyncGatherSet) or false 
        /// if flag's current value is 0 (AsyncGatherNotSet) .</returns>
        private bool CheckGatherAsyncState()
        {
            // Exchanging 1 for 1 turns the compare-exchange into an atomic read of the flag.
            return (Interlocked.CompareExchange(ref _gatherAsyncStateFlag, AsyncGatherSet, AsyncGatherSet) == AsyncGatherSet);
        }


        /// <summary>
        /// Atomically sets the flag indicating that an async gather is using the buffer to 0 (AsyncGatherNotSet).
        /// </summary>
        private void ResetGatherAsyncState()
        {
            Interlocked.Exchange(ref _gatherAsyncStateFlag, AsyncGatherNotSet);
        }


        /// <summary>
        /// Monitors the buffer for a string specified by the delimiter.
        /// </summary>
        /// <param name="delimiter">The string to find in the buffer.</param>
        /// <param name="handler">The delegate to be called when the delimiter is found or in the event of a timeout.</param>
        /// <param name="timeout">The amount of time to wait for the string to arrive in the buffer.</param>
        /// <returns>1 if a previous gather operation was replaced, 0 otherwise.</returns>
        public int GatherAsync(string delimiter, Amib.Threading.Internal.SmartThreadSPLUSGLobalEventHandler handler, int timeout)
        {
            // Assume success.
            int returnFlag = gatherSuccess;

            // If a gather operation is currently in progress,
            // cancel the current operation and start a new one. 
            if (CheckGatherAsyncState())
            {
                ResetGatherAsyncState();
                returnFlag = gatherReplace;
            }

            // If we were already performing a gather operation,
            // cancel the current operation and start a new one. 
            else if (_gatherAsyncMatchCriteria != null)
            {
                // A criteria left over from a completed gather also counts as a replacement, even
                // though the flag is clear.
                returnFlag = gatherReplace;
            }


            // Starting a new criteria replaces any earlier gather, and the earlier one's callback
            // is not called: its timeout is stopped.
            if (_gatherAsyncMatchCriteria != null)
                _gatherAsyncMatchCriteria.PauseTimeoutTimer();
            // The criteria calls GatherAsyncTimeout when its timer expires.
            _gatherAsyncMatchCriteria = new MatchCriteria(delimiter, timeout);
            _gatherAsyncMatchCriteria.GatherAsyncTimeout = GatherAsyncTimeout;
            matchHandler = handler;
            StringBuilder outBufferData;
            // Check if there is any data currently in the buffer.
            if (_gatherAsyncMatchCriteria.CheckForMatch(this.Value, out outBufferData))
            {
                // The buffer already satisfies the criteria, so the handler is spawned at once and
                // the flag stays clear. HandleSerialChange will not complete this gather again
                // until RearmGather arms it.
                GatherEventArgs gatherInfo;
                gatherInfo = new GatherEventArgs(outBufferData.ToString(), 1u, this);

                _gatherAsyncMatchCriteria.PauseTimeoutTimer();
                _gatherAsyncMatchCriteria.WaitForSpawnEvent();

                
                m_Owner.SpawnGatherAsync(matchHandler, gatherInfo);
            }
            else
            {
                // Take control of the buffer.
                CheckOrSetGatherAsyncState();
            }

            return returnFlag;
        }

        /// <summary>
        /// Starts an asynchronous gather operation.
        /// </summary>
        /// <param name="numOfCharacters">The number of characters to get from the buffer.</param>
        /// <param name="handler">The delegate to call when the the number of characters is buffered or in the event of a timeout.</param>
        /// <param name="timeout">The amount of time to wait for <paramref name="numOfCharacters"/> to arrive in the buffer.</param>
        /// <returns>1 if a previous gather operation was replaced, -1 if more characters are
        /// requested than the buffer can hold, 0 otherwise.</returns>
        public int GatherAsync(int numOfCharacters, Amib.Threading.Internal.SmartThreadSPLUSGLobalEventHandler handler, int timeout)
        {
            // Assume success.
            int returnFlag = gatherSuccess;
            
            // If a gather operation is currently in progress,
            // cancel the current operation and start a new one. 
            if (CheckGatherAsyncState())
            {
                ResetGatherAsyncState();
                returnFlag = gatherReplace;
            }

            // If we were already performing a gather operation,
            // cancel the current operation and start a new one. 
            else if (_gatherAsyncMatchCriteria != null)
            {
                returnFlag = gatherReplace;
            }

            // An earlier gather's timeout is stopped: it is replaced or, below, removed.
            if (_gatherAsyncMatchCriteria != null)
                _gatherAsyncMatchCriteria.PauseTimeoutTimer();

            // A count above capacity could never be buffered, so the request fails and any earlier
            // gather is removed along with it. For example, 300 with a capacity of 256 returns -1.
            if (numOfCharacters > MaxCapacity)
            {
                ResetGatherAsyncState();
                _gatherAsyncMatchCriteria = null;
                return gatherError;
            }
            


            _gatherAsyncMatchCriteria = new MatchCriteria(numOfCharacters, timeout);
            _gatherAsyncMatchCriteria.GatherAsyncTimeout = GatherAsyncTimeout;
            matchHandler = handler;
            StringBuilder outBufferData;
             // Check if there is any data currently in the buffer.

            if (_gatherAsyncMatchCriteria.CheckForMatch(this.Value, out outBufferData))
            {
                // Same immediate path as the delimiter overload: the handler is spawned now and
                // the flag is left clear.
                GatherEventArgs gatherInfo = new GatherEventArgs(outBufferData.ToString(), 1u, this);
                _gatherAsyncMatchCriteria.PauseTimeoutTimer();
                _gatherAsyncMatchCriteria.WaitForSpawnEvent();
                m_Owner.SpawnGatherAsync(matchHandler, gatherInfo);
            }
            else
            {
                // Take control of the buffer
                CheckOrSetGatherAsyncState();
            }

            return returnFlag;
        }


        /// <summary>
        /// Removes outstanding asynchronous gather operations from the buffer.
        /// </summary>
        /// <returns>-1 if no async gathers were outstanding, 0 otherwise.</returns>
        public int RemoveGather()
        {

            // Returns -1 only when nothing is armed and no criteria is kept.
            if (!CheckGatherAsyncState() && _gatherAsyncMatchCriteria == null)
            {
                return gatherError; // nothing to remove
            }

            if (_gatherAsyncMatchCriteria != null)
                _gatherAsyncMatchCriteria.PauseTimeoutTimer();
            ResetGatherAsyncState();
            _gatherAsyncMatchCriteria = null;
            // Also drops a match stored by RearmGather, so it is never spawned.
            retriggerArgs = null;
            return gatherSuccess;
        }


        /// <summary>
        /// A match stored by RearmGather is spawned now, after stopping the timer and clearing the
        /// flag. retriggerArgs is cleared before spawning, so it is used once. Without a stored
        /// match, an armed gather passes the permission on to its criteria.
        /// </summary>
        public void SetCanSpawnEvent()
        {
            if (retriggerArgs != null)
            {
                GatherEventArgs pendingArgs = this.retriggerArgs;
                this.retriggerArgs = null;
                _gatherAsyncMatchCriteria.PauseTimeoutTimer();
                this.ResetGatherAsyncState();
                m_Owner.SpawnGatherAsync(matchHandler, pendingArgs);
            }
            else
            {
                if (CheckGatherAsyncState() && (_gatherAsyncMatchCriteria != null))
                {
                    _gatherAsyncMatchCriteria.SetCanSpawnEvent();
                }
           }
        }

        /// <summary>
        /// Arms the kept criteria again and restarts its timeout; returns -1 if nothing is kept. If
        /// the buffer already matches, the result is stored in retriggerArgs and waits for
        /// SetCanSpawnEvent rather than being spawned here.
        /// </summary>
        public int RearmGather()
        {
            if (!CheckGatherAsyncState() && _gatherAsyncMatchCriteria == null)
                return gatherError;
            
            StringBuilder outBufferData;
            if (_gatherAsyncMatchCriteria.CheckForMatch(this.Value, out outBufferData))
            {
                
                this.retriggerArgs = new GatherEventArgs(outBufferData.ToString(), 1u, this);
            }

            CheckOrSetGatherAsyncState();
            _gatherAsyncMatchCriteria.RetriggerTimeout();
 
            return gatherSuccess;
        }


        /// <summary>
        /// Completes an asynchronous gather in progress when the buffer satisfies its criteria;
        /// otherwise notifies the serial change handlers.
        /// </summary>
        /// <param name="sigInfo">The signal information of the change</param>
        protected override void HandleSerialChange(SignalEventArgs sigInfo)
        {
            // A blocked Gather takes precedence over both async gathers and change handlers.
            if (m_bWaitingForInput)
            {
                if (m_NewInputEvent != null)
                    m_NewInputEvent.Set();
                return;
            }


            // While an async gather is armed, change handlers are not run for this buffer.
            if (CheckGatherAsyncState())
            {
                StringBuilder outBufferData;

                // Check if the current contents of the buffer satisfy the criteria
                // for the gather operation.
                if (_gatherAsyncMatchCriteria.CheckForMatch(this.Value, out outBufferData))
                {

                    GatherEventArgs gatherInfo = new GatherEventArgs(outBufferData.ToString(), 1u, this);

                    // Stops the timeout and waits until spawning is allowed, then clears the flag
                    // before spawning, so neither the timer nor a later arrival can report the
                    // same gather twice.
                    _gatherAsyncMatchCriteria.PauseTimeoutTimer();
                    _gatherAsyncMatchCriteria.WaitForSpawnEvent();
                    ResetGatherAsyncState();
                    m_Owner.SpawnGatherAsync(matchHandler, gatherInfo);


                }
            }
            else  //No Async gather
            {
                // Same as the base handling, except each handler's arguments are built before the
                // reentry check.
                if (OnSerialChange.Count > 0)
                {
                    if (m_NewInputEvent != null)
                        m_NewInputEvent.Set();

                    foreach (InputChangeHandlerWrapper del in OnSerialChange)
                    {
                        SignalEventArgs args = new SignalEventArgs(sigInfo, del);

                        if (del.CheckForReentry())
                        {
                            sigInfo.m_owner.SpawnThread(del.m_localDelegate, args);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Called through the criteria's timer. The arguments are built from the buffer alone,
        /// unlike the match path, which passes gathered text. The flag is cleared before spawning,
        /// so a later arrival cannot also complete this gather.
        /// </summary>
        internal void GatherAsyncTimeout()
        {
            GatherEventArgs gatherInfo = new GatherEventArgs(this);
            ResetGatherAsyncState();

            m_Owner.SpawnGatherAsync(matchHandler, gatherInfo);
        }

        public override StringBuilder Value
        {
            // Returns the live builder itself, so CheckForMatch and gathers see the current
            // contents.
            get
            {
                return this.m_sValue;
            }
            // Each assignment appends to the held text rather than replacing it.
            set
            {
                // On overflow the oldest characters are dropped so the total fits. With 90 held,
                // 20 arriving and a maximum of 100, the first 10 are removed. A value longer than
                // the maximum keeps only its newest characters.
                if (this.m_sValue.Length + value.Length > MaxCapacity)
                {
                    int iLength = this.m_sValue.Length + value.Length;
                    if (m_Owner != null)
                    {
                        m_Owner.Error("Buffer Input overflow. New = {0}, Max = {1}\r\n", iLength, MaxCapacity);
                    }


                    // Math.Min caps the removal at what is held, for when the new value alone
                    // exceeds the maximum.
                    this.m_sValue.Remove( 0, Math.Min(iLength - MaxCapacity, this.m_sValue.Length));
                }

                this.m_sValue.Append(value);
                // With a maximum of 100, 90 held and 150 arriving: all 90 are removed and 150
                // appended. The first 50 are then dropped, leaving the newest 100.
                if (this.m_sValue.Length > MaxCapacity)
                    this.m_sValue.Remove(0, this.m_sValue.Length - MaxCapacity);
            }
        }
    }     
}
