/*
 * Holds one digital input of an SplusObject as a bool exposed as 0 or 1, plus three handler lists.
 * UpdateInputValue stores the incoming value and records the element position for array inputs. It
 * then dispatches the push handlers for a true value or the release handlers for a false one, and
 * afterwards the change handlers for either. Each handler gets its own copy of the arguments and
 * runs through the owner's SpawnThread. The equality operators compare the 0 or 1 value.
 */
using System;
using System.Collections.Generic;
using Amib.Threading.Internal;

namespace Crestron.Logos.SplusObjects
{
    public class DigitalInput : IComparable<DigitalInput>
    {
        public delegate void DigitalChangeHandler(Object SigInfo);

        private uint m_uiJoin;
        private uint m_uiStartIndex;
        private bool m_bValue;
        private bool m_bIsArray;
        private IsSignalDefined_e m_IsSignalDefined;
        private SplusObject m_Owner;

        public List<InputChangeHandlerWrapper> OnDigitalPush;
        public List<InputChangeHandlerWrapper> OnDigitalRelease;
        public List<InputChangeHandlerWrapper> OnDigitalChange;

        public IsSignalDefined_e IsSignalDefined
        {
            get
            {
                return m_IsSignalDefined;
            }
            set
            {
                m_IsSignalDefined = value;
            }
        }

        public DigitalInput(uint join, SplusObject owner)
            : this(join, 0, owner)
        {
            // The chained constructor sets the array flag; clearing it here keeps UpdateInputValue
            // from writing LastModified for a single input.
            m_bIsArray = false;
        }

        public DigitalInput(uint join, uint startIndex, SplusObject owner)
        {
            m_uiJoin = join;
            m_bValue = false;
            m_uiStartIndex = startIndex;
            m_bIsArray = true;
            m_IsSignalDefined = IsSignalDefined_e.e_SIGNAL_DEFINTION_UNKNOWN;
            m_Owner = owner;

            OnDigitalPush = new List<InputChangeHandlerWrapper>();
            OnDigitalRelease = new List<InputChangeHandlerWrapper>();
            OnDigitalChange = new List<InputChangeHandlerWrapper>();
        }
            
        /// <summary>
        /// Any nonzero value sets the input, so assigning 5 and then reading gives 1; the getter
        /// returns only 0 or 1.
        /// </summary>
        public int Value
        {
            get
            {
                return m_bValue == false ? 0 : 1;
            }
            set
            {
                m_bValue = value == 0 ? false : true;
            }
        }

        public uint JoinNumber
        {
            get
            {
                return m_uiJoin;
            }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// True only for the very same DigitalInput instance; the == operators compare Value
        /// instead, so two distinct high inputs are == but not Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (null != (obj as DigitalInput))
                && base.Equals(obj);
        }

        public static bool operator ==(DigitalInput a, DigitalInput b)
        {
            if (object.ReferenceEquals(a, b))
            {
                return true;
            }
            if ((null == a) || (null == b))
            {
                return false;
            }
            return (a.Value == b.Value);
        }

        /// <summary>
        /// Compares the 0 or 1 Value with b, so only a b of 0 or 1 can match; a high input compared
        /// with 5 is not equal.
        /// </summary>
        public static bool operator ==(DigitalInput a, int b)
        {
            if (object.ReferenceEquals(a, b))
            {
                return true;
            }
            if ((null == a) || (null == b))
            {
                return false;
            }
            return (a.Value == b);
        }

        public static bool operator ==(int a, DigitalInput b)
        {
            if (object.ReferenceEquals(a, b))
            {
                return true;
            }
            if ((null == a) || (null == b))
            {
                return false;
            }
            return (a == b.Value);
        }

        public static bool operator !=(DigitalInput a, DigitalInput b)
        {
            return !(a == b);
        }

        public static bool operator !=(DigitalInput a, int b)
        {
            return !(a == b);
        }

        public static bool operator !=(int a, DigitalInput b)
        {
            return !(a == b);
        }

        public void UpdateInputValue(SignalEventArgs SigInfo)
        {
            if (m_bIsArray == true)
            {
                // Writes the zero-based position into the caller's SigInfo, and LastModified reads
                // it back plus one: join 7 with start index 5 stores 2 and reads 3.
                SigInfo.LastModified = (UInt16)(m_uiJoin - m_uiStartIndex);
            }
            m_bValue = SigInfo.m_bDigitalValue;
            // Push and release are exclusive for each update; the change list below is dispatched
            // afterwards in both cases.
            if (( m_bValue == true )  && (OnDigitalPush.Count > 0) )
            {
                //call the handlers
                foreach (InputChangeHandlerWrapper funcusr in OnDigitalPush)
                {
                    // A thread-safe wrapper already marked busy returns false and that handler
                    // misses this update; otherwise the handler runs, and a thread-safe wrapper
                    // stays busy until ClearThreadBusy resets it.
                    if (funcusr.CheckForReentry())
                    {
                        SignalEventArgs args = new SignalEventArgs(SigInfo, funcusr);

                        //call the user event handler in a new thread.
                        SigInfo.m_owner.SpawnThread.Invoke(funcusr.m_localDelegate, args);
                    }
                }
            }
            else if ((m_bValue == false) && (OnDigitalRelease.Count > 0))
            {
                //call the handlers
                foreach (InputChangeHandlerWrapper func in OnDigitalRelease)
                {
                    if (func.CheckForReentry())
                    {
                        SignalEventArgs args = new SignalEventArgs(SigInfo, func);

                        //call the user event handler in a new thread.
                        SigInfo.m_owner.SpawnThread.Invoke(func.m_localDelegate, args);
                    }
                }
            }

            if(OnDigitalChange.Count > 0)
            {
                //call the handlers
                foreach (InputChangeHandlerWrapper func in OnDigitalChange)
                {
                    if (func.CheckForReentry())
                    {
                        SignalEventArgs args = new SignalEventArgs(SigInfo, func);

                        //call the user event handler in a new thread.
                        SigInfo.m_owner.SpawnThread.Invoke(func.m_localDelegate, args);
                    }
                }
            }
        }

        /// <summary>
        /// Orders by current value, false before true, not by join number; other must not be null.
        /// </summary>
        public int CompareTo(DigitalInput other)
        {
            return m_bValue.CompareTo(other.m_bValue);
        }

    }
}
