/*
 * Wraps one digital output join of an SplusObject. Setting Value turns any number into 0 or 1 and
 * reports it to the owner through SetOutputValue. Pulse drives the output high and then low,
 * either at once or after a one-shot timer. Instances order by join number.
 */
using System;
using System.Threading;

namespace Crestron.Logos.SplusObjects
{
    public class DigitalOutput : IComparable<DigitalOutput>
    {
        private UInt32 m_uiJoin;
        private bool m_bValue;
        SplusObject m_Owner;

        private Timer m_PulseTimer;

        IsSignalDefined_e m_IsSignalDefined;

        public IsSignalDefined_e IsSignalDefined
        {
            get { return m_IsSignalDefined; }
            set { m_IsSignalDefined = value; }
        }


        public DigitalOutput(UInt32 join, SplusObject owner )
        {
            m_uiJoin = join;
            m_Owner = owner;
            m_IsSignalDefined = IsSignalDefined_e.e_SIGNAL_DEFINTION_UNKNOWN;
        }

        public int Value
        {
            get
            {
                return m_bValue ? 1 : 0;
            }
            set
            {
                // Any nonzero input counts as 1, and the owner is notified on every assignment,
                // even when the value does not change.
                m_bValue = (value == 0) ? false : true;
                SignalEventArgs args = new SignalEventArgs(m_uiJoin, m_bValue, m_Owner);
                m_Owner.SetOutputValue(args);
            }
        }

        public UInt32 JoinNumber
        {
            get
            {
                return m_uiJoin;
            }
        }

        /// <summary>
        /// pulseTime is in tens of milliseconds. Zero or negative gives an immediate 1 then 0,
        /// which reaches the owner as two separate updates.
        /// </summary>
        public void Pulse(int pulseTime)
        {

            if (pulseTime <= 0)
            {
                Value = 1;
                Value = 0;
            }

            else
            {
                Value = 1;

                // An Infinite period makes this a one-shot timer, so PulseCallback runs once. For
                // example, pulseTime 50 fires after 500 ms and sets the output back to 0.
                m_PulseTimer = new Timer(PulseCallback, this, pulseTime * 10, System.Threading.Timeout.Infinite);

            }
        }

        public void PulseCallback(object obj)
        {
            DigitalOutput dso = (DigitalOutput)obj;
            dso.Value = 0;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        /// <summary>
        /// Compares the 0/1 state with an integer, so out == 1 tests whether the output is high.
        /// Passing a null output throws on a.Value.
        /// </summary>
        public static bool operator ==( DigitalOutput a, int b)
        {

            return a.Value == b;
        }

        public static bool operator !=(DigitalOutput a, int b)
        {

            return a.Value != b;
        }

        #region IComparable<DigitalOutput> Members

        public int CompareTo(DigitalOutput other)
        {
            return this.m_uiJoin.CompareTo(other.m_uiJoin);
        }

        #endregion
    }
}
