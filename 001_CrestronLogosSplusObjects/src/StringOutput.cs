using System;
using System.Linq;
using System.Text;
using Crestron.SimplSharp;

namespace Crestron.Logos.SplusObjects
{
    /// <summary>
    ///      Class for string outputs.
    /// </summary>
    public class StringOutput : CrestronString, IComparable<StringOutput>
    {
        private uint m_uiJoin;
        private IsSignalDefined_e m_IsSignalDefined;
        public Crestron.Infrastructure.CCriticalSection stringOutputCriticalSection;

        /// <summary>
        ///      Property which sets the isSignalDefined value;.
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
        /// A new output starts empty with zero capacity and an unknown signal definition.
        /// </summary>
        public StringOutput(uint join, SplusObject owner)
            : base(string.Empty, 0, owner)
        {
            m_uiJoin = join;
            m_Owner = owner;
            m_IsSignalDefined = IsSignalDefined_e.e_SIGNAL_DEFINTION_UNKNOWN;
            stringOutputCriticalSection = new Crestron.Infrastructure.CCriticalSection();
            
        }

        /// <summary>
        ///      Value of the string output.  Also sends value
        ///      back to Digital Analog.
        /// </summary>
        public override StringBuilder Value
        {
            get
            {
                return m_sValue;
            }
            // The setter replaces the buffer reference and sends it under this output's lock, so
            // concurrent setters and UpdateValue calls each send one whole value. Exceptions are
            // swallowed.
            set
            {
                try
                {
                    stringOutputCriticalSection.Enter();
                    m_sValue = value;
                    this.SendValueToLogic();
                }
                catch
                {
                }
                finally
                {                    
                    stringOutputCriticalSection.Leave();
                }
            }
        }

        /// <summary>
        ///      Sends the current value of the string output back to the logic.
        /// </summary>
        public override void SendValueToLogic()
        {
            // The logic receives a value on every call; the callers inside the lock send the value
            // they just wrote.
            SignalEventArgs args = new SignalEventArgs(m_uiJoin, this, m_Owner);
            m_Owner.SetOutputValue(args);
        }

        /// <summary>
        ///      Join number of the string output.
        /// </summary>
        public uint JoinNumber
        {
            get
            {
                return m_uiJoin;
            }
        }

        /// <summary>
        ///      Override for GetHash Code.  Needed to
        ///      remove overriding warning this is just using the 
        ///      default behavior.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        ///      Override for Equals.  Needed to
        ///      remove overriding warning this is just using the 
        ///      default behavior.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }


        /// <summary>
        ///      Compares if the string inputs are equal.
        /// </summary>
        /// <param name="a">CrestronString to compare.</param>
        /// <param name="b">CrestronString to compare against</param>
        /// <returns>true if the string values are equal and false if it isnot.</returns>
        public static bool operator ==(StringOutput a, CrestronString b)
        {
            return (CrestronString)a == b;
        }

        /// <summary>
        ///      Compares if the string outputs are not equal.
        /// </summary>
        /// <param name="a">String value to compare.</param>
        /// <param name="b">Data to compare against</param>
        /// <returns>true if the string value is not equal to the b value and false if it isnot.</returns>
        public static bool operator !=(StringOutput a, CrestronString b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Clearing first makes this a replace, not an append. The text and its encoding both come
        /// from newString, and the result is sent.
        /// </summary>
        public override void UpdateValue(CrestronString newString)
        {
            try
            {
                stringOutputCriticalSection.Enter();
                ClearBuffer();
                m_uiEncoding = newString.StringEncoding;
                Value.Append(newString.Value);
                SendValueToLogic();
            }
            catch
            {
            }
            finally
            {
                stringOutputCriticalSection.Leave();
            }
        }

        /// <summary>
        /// The base update and the send share one lock hold, so the logic never sees a value
        /// another thread is half way through writing.
        /// </summary>
        public override void UpdateValue(string newString, CrestronStringEncoding enc, SplusStructureBase s)
        {
            try
            {
                stringOutputCriticalSection.Enter();
                base.UpdateValue(newString, enc, s);
                SendValueToLogic();
            }
            catch
            {
            }
            finally
            {
                stringOutputCriticalSection.Leave();
            }
        }
        /// <summary>
        /// A plain string takes the owner's inherited encoding.
        /// </summary>
        public override void UpdateValue(string newString)
        {
            try
            {
                stringOutputCriticalSection.Enter();
                ClearBuffer();
                m_uiEncoding = m_Owner.InheritedStringEncoding;
                Value.Append(newString);
                SendValueToLogic();
            }
            catch
            {
            }
            finally
            {
                stringOutputCriticalSection.Leave();
            }
        }

        #region IComparable<StringOutput> Members

        /// <summary>
        ///      Compares the string output to other string outputs.
        /// </summary>
        /// <param name="other">String output to compare against</param>
        /// <returns>1 if this join number is greater than the join number of other
        ///          -1 if this join number is less than the join number of other and 
        ///          0 is they are equal.
        /// </returns>
        public int CompareTo(StringOutput other)
        {
            // Ordering uses the join number only.
            return this.m_uiJoin.CompareTo(other.m_uiJoin);
        }

        #endregion
    }
}
