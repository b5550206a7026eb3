using System;
using System.Linq;
using System.Threading;
using Crestron.SimplSharp;

namespace Crestron.Logos.SplusObjects
{
    /// <summary>
    ///      Class for analog output
    /// </summary>
    public class AnalogOutput : IComparable<AnalogOutput>
    {
        private uint m_uiJoin;
        private ushort m_usValue;
        private SplusObject m_Owner;
        private IsSignalDefined_e m_IsSignalDefined;
        public AutoResetEvent m_RampInfoReceivedEvent;
        public RAMP_INFO m_rampInfo;

        /// <summary>
        ///      Property which containst the signal info.
        /// </summary>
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
        /// The owner's query-response event is shared by all analog outputs of that owner; only the
        /// first output constructed allocates it.
        /// </summary>
        public AnalogOutput(uint join, SplusObject owner)
        {
            m_uiJoin = join;
            m_Owner = owner;
            m_IsSignalDefined = IsSignalDefined_e.e_SIGNAL_DEFINTION_UNKNOWN;
            if (m_Owner.m_AnalogOutputWaitForQueryResponseEvent == null)
                m_Owner.m_AnalogOutputWaitForQueryResponseEvent = new AutoResetEvent(false);
            m_rampInfo = new RAMP_INFO();
            m_rampInfo.PopulateDefaults();

        }

        /// <summary>
        ///      Property for analog output value.  Gets current value from DIGITAL ANALOG
        ///      if get property is called.
        /// </summary>
        public ushort Value
        {
            // Reading asks the logic for the current value and blocks until UpdateOutputValue sets
            // the owner's shared event. The owner's critical section keeps one query outstanding
            // at a time, so one reader cannot take another reader's response.
            get
            {
                try
                {
                    this.m_Owner.m_AnalogOutputOrIsSignalDefinedCanSendQuery.Enter();
                    m_Owner.SendLogicQuery(this.m_Owner.SymbolNumber, SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_GET_CURRENT_VALUE_QUERY, SignalType_e.e_SIGNAL_TYPE_ANALOG_OUTPUT, m_uiJoin);
                    // This wait has no timeout. Any exception is swallowed, and the getter then
                    // returns the last cached value.
                    m_Owner.m_AnalogOutputWaitForQueryResponseEvent.WaitOne();
                }
                catch
                {
                }
                finally
                {
                    // Leave is skipped once the section is disposed, so a getter released during
                    // teardown does not throw from finally.
                    if (!this.m_Owner.m_AnalogOutputOrIsSignalDefinedCanSendQuery.Disposed)
                    {
                        this.m_Owner.m_AnalogOutputOrIsSignalDefinedCanSendQuery.Leave();
                    }
                }
                return m_usValue;
            }
            set
            {
                // The cached value is stored before sending, so a later UpdateOutputValue can
                // overwrite it with what the logic reports.
                m_usValue = value;
                SignalEventArgs SigInfo = new SignalEventArgs(m_uiJoin, value, m_Owner);
                m_Owner.SetOutputValue(SigInfo); 
            
            }
        }

        /// <summary>
        ///      Property for analog output join number.
        /// </summary>
        public uint JoinNumber
        {
            get
            {
                return m_uiJoin;
            }
        }

        /// <summary>
        ///      Updates the current value of the analog output.
        /// </summary>
        /// <param name="SigInfo">Signal event arg structure.</param>
        public void UpdateOutputValue(SignalEventArgs SigInfo)
        {
            // The value is stored before Set, so the woken getter returns the new value.
            m_usValue = SigInfo.m_usAnalogValue;
            m_Owner.m_AnalogOutputWaitForQueryResponseEvent.Set();
        }

        /// <summary>
        ///      Override of get hash code.  Needed to remove
        ///      warning since we are implementing this operator.
        /// </summary>
        /// <returns>default is hash code of AnalogOutput</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        ///      Override of equals.  Needed to remove
        ///      warning since we are implementing this operator.
        /// </summary>
        /// <param name="obj">Object to compare.</param>
        /// <returns>true if AnalogOutput is equal and false if it isnot.</returns>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        /// <summary>
        ///      Compares if the AnalogOutput is equal to a analog value.
        /// </summary>
        /// <param name="a">AnalogOutput Value to compare.</param>
        /// <param name="b">Analog value to compare against</param>
        /// <returns>true if the AnalogOutput value is equal to b and false if it isnot.</returns>
        public static bool operator ==(AnalogOutput a, int b)
        {
            // Each comparison reads Value, which makes a blocking query to the logic.
            return ((int)a.Value) == b;
        }

        /// <summary>
        ///      Compares if the Analog input is not equal to a Analog value.
        /// </summary>
        /// <param name="a">AnalogOutput Value to compare.</param>
        /// <param name="b">Analog value to compare against</param>
        /// <returns>true if the analog input value is not equal to the b value and false if it isnot.</returns>
        public static bool operator !=(AnalogOutput a, int b)
        {
            return a.Value != b;
        }

        #region IComparable<AnalogOutput> Members

        /// <summary>
        ///      Compares 2 AnalogOutputs together.
        /// </summary>
        /// <param name="other">AnalogOutput to compare against.</param>
        /// <returns>returns 1 if this.joinNumber is greater than the join number of the other value
        ///          -1 of less than and 0 if they are equal.
        /// </returns>
        public int CompareTo(AnalogOutput other)
        {
            // Ordering uses the join number only, never the current value.
            return this.m_uiJoin.CompareTo(other.m_uiJoin);
        }

        #endregion
    }
}
