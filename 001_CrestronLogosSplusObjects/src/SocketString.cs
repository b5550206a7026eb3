/*
 * Keeps a socket's receive buffer as a StringInput whose writes and removals are each serialized
 * by socketStringCriticalSection. A socket change either wakes a thread waiting for input or
 * dispatches the registered receive handlers on spawned threads. The operations that consume data
 * are ClearBuffer, GetC and both Remove overloads. Each of them also checks
 * m_bWaitingOnSocketClear and, when it is set, clears it and signals m_BufferReadyEvent so the
 * waiting party can continue. SocketEventInfo bundles what each handler thread receives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharp;
using Crestron.Logos.SplusObjects;


namespace Crestron.Logos.SplusObjects
{
    public class SocketString:StringInput
    {
        /// <summary>
        /// This lock is taken by every override here and by GetC and both Remove methods, so
        /// appends, updates and removals do not interleave with each other.
        /// </summary>
        public Crestron.Infrastructure.CCriticalSection socketStringCriticalSection;
        public SocketString(int maxCapacity, SplusObject owner):base(0,0,maxCapacity,owner)
        {
            socketStringCriticalSection = new Crestron.Infrastructure.CCriticalSection();
        }

        public short BUFFER_FULL_PERCENT_LIMIT
        {
            get
            {
                return 80;
                
            }
        }
        /// <summary>
        /// When a reader has set m_bWaitingForInput, the change only signals m_NewInputEvent and no
        /// handler runs. Otherwise each wrapper in OnSocketReceive gets its own SocketEventInfo and
        /// its own thread. An empty list means nothing happens.
        /// </summary>
        public void HandleSocketChange(List<SocketHandlerWrapper> OnSocketReceive,SocketInfo info)
        {
            if (m_bWaitingForInput)
            {
                if (this.m_NewInputEvent != null)
                    m_NewInputEvent.Set();
            }
            else
            {
                if (OnSocketReceive.Count > 0)
                {
                    SocketEventInfo Event;
							foreach (SocketHandlerWrapper SocketInfoDelegate in OnSocketReceive)
							{
								Event = new SocketEventInfo(info.SocketStatus,info.SocketRxBuf,SocketInfoDelegate);
								// CheckForReentry returns true for wrappers built without
								// threadSafe. A thread-safe wrapper whose busy flag is already 1
								// is skipped for this change.
								if (SocketInfoDelegate.CheckForReentry())
									m_Owner.SpawnSocketThread(SocketInfoDelegate.m_localDelegate, SocketEvent.SOCKET_RECEIVE, Event);
							}

                }
            }
        }

        /// <summary>
        /// Appends string to the current buffer and resets the OFFSET to zero.
        /// </summary>
        /// <param name="newString"></param>
        public override void AppendValue(string newString)
        {
            // Any exception from the base append is swallowed, so the caller sees no error either
            // way.
            try
            {
                socketStringCriticalSection.Enter();
                base.AppendValue(newString);
            }
            catch
            {
            }
            finally
            {
                socketStringCriticalSection.Leave();
            }
           
        }

        /// <summary>
        /// Updates the current buffer with the new string.
        /// </summary>
        public override void UpdateValue(string newString, CrestronStringEncoding enc, SplusStructureBase s)
        {
            try
            {
                socketStringCriticalSection.Enter();
                base.UpdateValue(newString, enc, s);
            }
            catch
            {
            }
            finally
            {
                socketStringCriticalSection.Leave();
            }
        }

        /// <summary>
        /// Clears all data in the buffer.  This was used to eliminate
        /// data in the buffer.
        /// </summary>
        public override void ClearBuffer()
        {
            try
            {
                socketStringCriticalSection.Enter();
                base.ClearBuffer();
                // Emptying the buffer makes room, so a party flagged by m_bWaitingOnSocketClear is
                // released. The flag is cleared before the event is set, so the event fires once
                // per wait.
                if (m_bWaitingOnSocketClear)
                {
                    m_bWaitingOnSocketClear = false;
                    m_BufferReadyEvent.Set();
                }
            }
            catch
            {
            }
            finally
            {
                socketStringCriticalSection.Leave();
            }
        }

        /// <summary>
        /// Gets a character from the buffer.
        /// </summary>
        public ushort GetC()
        {
            // 65535 is returned when CrestronStringExtentions.GetC throws, because the catch
            // leaves this preset value in place.
            ushort returnValue =  65535;
            try
            {
                socketStringCriticalSection.Enter();
                returnValue = CrestronStringExtentions.GetC(this);
                if (m_bWaitingOnSocketClear)
                {
                    m_bWaitingOnSocketClear = false;
                    m_BufferReadyEvent.Set();
                }
            }
            catch
            {
            }
            finally
            {
                socketStringCriticalSection.Leave();
            }
            return returnValue;
        }

        /// <summary>
        ///      Removes the first X number of characters from the buffer and moves the contents
        ///      of the buffer to the left X spaces.  
        /// </summary>
        /// <param name="length">Number of character to remove from the buffer.</param>
            /// <returns>CrestronString containing the removed data.</returns> 
		public override CrestronString Remove(int length, bool needLock)
        {
            CrestronString removedString = null;
            try
            {
                socketStringCriticalSection.Enter();
                // Starting from an empty string means that if base.Remove throws, the method still
                // returns an empty, non-null result, and the exception text goes to
                // ErrorLog.Notice.
                removedString = new CrestronString(string.Empty, Owner.InheritedStringEncoding, 10, Owner);
                if (m_bWaitingOnSocketClear)
                {
                    // In this branch needLock is passed as false, whatever the caller asked for.
                    removedString = base.Remove(length, false);
                    m_bWaitingOnSocketClear = false;
                    m_BufferReadyEvent.Set();
                }
                else
                {
                    removedString = base.Remove(length, needLock);
                }
            }
            catch (Exception e)
            {
                ErrorLog.Notice("got exception {0}\r\n", e.ToString());

            }
            finally
            {
                socketStringCriticalSection.Leave();
            }
            return removedString;
        }

        /// <summary>
        /// Removes till match string and returns removed characters.
        /// </summary>
        /// <param name="matchStr">String for which buffer is searched for</param> 
        /// <param name="startPos">where to strt the match</param> 
        /// <returns>CrestronString containing the removed data</returns>
        public CrestronString Remove(string matchStr, int startPos)
        {
            // Starts empty, so the method returns an empty string if the match removal throws.
            CrestronString RemovedString = new CrestronString((CrestronString)string.Empty);
            try
            {
                socketStringCriticalSection.Enter();
                if (m_bWaitingOnSocketClear)
                {
					// As in the other Remove, the waiting branch passes false explicitly, while
					// the other branch leaves that argument at its default.
					RemovedString = CrestronStringExtentions.Remove(this, matchStr, startPos, false);
					m_bWaitingOnSocketClear = false;
					m_BufferReadyEvent.Set();
                }
                else
					RemovedString = CrestronStringExtentions.Remove(this, matchStr, startPos);          
            }
            catch
            {
            }
            finally
            {
				socketStringCriticalSection.Leave();
            }

            return RemovedString;
        }
    }

    /// <summary>
    /// HandleSocketChange builds one of these per wrapper and passes it to SpawnSocketThread. It
    /// holds the status, the receive buffer to read and the wrapper itself.
    /// </summary>
    public class SocketEventInfo
    {
        public short SocketStatus;
        public SocketString SocketRxBuf;
        public SocketHandlerWrapper Wrapper;

        public SocketEventInfo(short status, SocketString rxBuffer, SocketHandlerWrapper wrapper)
        {
            SocketStatus =status;
            SocketRxBuf =rxBuffer;
            Wrapper =wrapper;
         }
    }
}
