/*
 * Holds one analog input of an SplusObject: its join number, its current 16-bit value and the
 * handlers to run when a new value arrives. UpdateInputValue is where a value comes in. It stores
 * the value from the incoming SignalEventArgs and records the element position when the input
 * belongs to an array. It then passes each handler its own copy of the arguments through the
 * owner's SpawnThread. The == and != operators compare values, while CompareTo orders inputs by
 * join number.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Amib.Threading.Internal;

namespace Crestron.Logos.SplusObjects
{
    public class AnalogInput : IComparable<AnalogInput>
    {
        public delegate void AnalogChangeHandler(Object SigInfo);


        private uint m_uiJoin;
        private uint m_uiStartIndex;
        private UInt16 m_usValue;
        private bool m_bIsArray;
        private SplusObject m_Owner;
        private IsSignalDefined_e m_IsSignalDefined;

        public AutoResetEvent m_RampInfoReceivedEvent;

        public RAMP_INFO m_rampInfo;

        public List<InputChangeHandlerWrapper> OnAnalogChange;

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

        /// <summary>
        /// Chains to the array constructor with start index 0, then clears the array flag that
        /// constructor set, so UpdateInputValue leaves LastModified alone for a single input.
        /// </summary>
        public AnalogInput(uint join, SplusObject owner)
            : this(join, 0, owner)
        {
            m_bIsArray = false;
        }

        public AnalogInput(uint join, uint startIndex, SplusObject owner)
        {
            m_uiJoin = join;
            m_usValue = 0;
            m_uiStartIndex = startIndex;
            m_bIsArray = true;
            m_IsSignalDefined = IsSignalDefined_e.e_SIGNAL_DEFINTION_UNKNOWN;
            m_Owner = owner;

            m_rampInfo = new RAMP_INFO();
            m_rampInfo.PopulateDefaults();

            OnAnalogChange = new List<InputChangeHandlerWrapper>();
        }

        public UInt16 Value
        {
            get
            {
                return m_usValue;
            }
            set
            {
                m_usValue = value;
            }
        }
            

        public uint JoinNumber
        {
            get
            {
                return m_uiJoin;
            }
        }

        public UInt16 UshortValue
        {
            get
            {
                return m_usValue;
            }
        }

        /// <summary>
        /// Reinterprets the stored bits as signed: 65535 reads as -1 and 32768 as -32768, while
        /// UshortValue and UintValue give 65535 and 32768; IntValue does the same reinterpretation,
        /// widened to int.
        /// </summary>
        public Int16 ShortValue
        {
            get
            {
                return (Int16)m_usValue;
            }
        }

        public uint UintValue
        {
            get
            {
                return m_usValue;
            }
        }

        public int IntValue
        {
            get
            {
                return (Int16)m_usValue;
            }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Keeps object reference equality, whereas the == operators compare Value, so two distinct
        /// inputs both holding 5 are == but not Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        /// <summary>
        /// The same reference, including both null, is equal; otherwise both must be non-null and
        /// hold the same Value, and join numbers are not compared.
        /// </summary>
        public static bool operator ==(AnalogInput a, AnalogInput b)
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

        public static bool operator ==(AnalogInput a, int b)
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

        public static bool operator ==(int a, AnalogInput b)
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

        public static bool operator !=(AnalogInput a, AnalogInput b)
        {
            return !(a == b);
        }

        public static bool operator !=(AnalogInput a, int b)
        {
            return !(a == b);
        }

        public static bool operator !=(int a, AnalogInput b)
        {
            return !(a == b);
        }

        public void UpdateInputValue(SignalEventArgs SigInfo)
        {
            if (m_bIsArray)
            {
                // Writes the zero-based position into the caller's SigInfo, and LastModified reads
                // it back one-based: join 12 with start index 10 stores 2 and reads 3.
                SigInfo.LastModified = (UInt16)(m_uiJoin - m_uiStartIndex);
            }
            Value = SigInfo.m_usAnalogValue;

            if (OnAnalogChange.Count > 0)
            {
                //call the handlers
                foreach (InputChangeHandlerWrapper func in OnAnalogChange)
                {
                    // For a thread-safe wrapper already marked busy this returns false, and that
                    // handler misses this update; otherwise the handler runs, and a thread-safe
                    // wrapper stays marked busy until ClearThreadBusy resets it.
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
        /// Orders by join number alone and ignores the value; other must not be null.
        /// </summary>
        public int CompareTo(AnalogInput other)
        {
            return (m_uiJoin.CompareTo(other.m_uiJoin));
        }

    }
}
