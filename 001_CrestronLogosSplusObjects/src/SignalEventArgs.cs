/*
 * Describes one signal event for handlers: the signal type, the join or parameter number, the
 * value in the field for that type, an array position and the owning SplusObject. Each typed
 * constructor sets the type and its own value, and the serial ones also put the text length in the
 * analog field. AnalogInput and DigitalInput copy an incoming instance once per handler with the
 * copy constructor and attach that handler's wrapper. GatherEventArgs separately reports the
 * outcome of a gather on a BufferInput: a timeout with empty text, or a success with the received
 * text.
 */
using System;
using Amib.Threading.Internal;

namespace Crestron.Logos.SplusObjects
{
    /// <summary>
    /// Wrapper classing for user callbacks
    /// </summary>
    public class SignalEventArgs : EventArgs
    {
        public SignalType_e m_eSignalType;
        public uint m_uiJoinNumber;
        public bool m_bDigitalValue;
        public ushort m_usAnalogValue;
        public uint m_uiParamValue;
        public CrestronString m_sStringValue;
        /// <summary>
        /// Stored zero-based; read through LastModified, which adds one.
        /// </summary>
        public uint m_uiLastModified;
        public uint m_uiSymbolNumber;
        public SplusObject m_owner;
        public RAMP_INFO m_rampInfo;
        public InputChangeHandlerWrapper m_HandlerWrapper;

        /// <summary>
        /// Leaves every field at its type's default value.
        /// </summary>
        public SignalEventArgs()
        {
        }


        /// <summary>
        /// Digital event carrying an array position; the analog value is zeroed and the string is
        /// null.
        /// </summary>
        public SignalEventArgs(uint join, bool joinvalue, uint LastModified, SplusObject owner)
        {
            m_eSignalType = SignalType_e.e_SIGNAL_TYPE_DIGITAL;
            m_uiJoinNumber = join;
            m_bDigitalValue = joinvalue;
            m_uiLastModified = LastModified;
            m_usAnalogValue = 0;
            m_sStringValue = null;
            m_owner = owner;
        }

        public SignalEventArgs(uint join, bool joinvalue, SplusObject owner)
        {
            m_eSignalType = SignalType_e.e_SIGNAL_TYPE_DIGITAL;
            m_uiJoinNumber = join;
            m_bDigitalValue = joinvalue;
            m_uiLastModified = 0;
            m_usAnalogValue = 0;
            m_sStringValue = null;
            m_owner = owner;
        }

        public SignalEventArgs(uint join, ushort joinvalue, uint LastModified, SplusObject owner)
        {
            m_eSignalType = SignalType_e.e_SIGNAL_TYPE_ANALOG;
            m_uiJoinNumber = join;
            m_usAnalogValue = joinvalue;
            m_uiLastModified = LastModified;
            m_bDigitalValue = false;
            m_sStringValue = null;
            m_owner = owner;
        }

        public SignalEventArgs(uint join, ushort joinvalue, SplusObject owner)
        {
            m_eSignalType = SignalType_e.e_SIGNAL_TYPE_ANALOG;
            m_uiJoinNumber = join;
            m_usAnalogValue = joinvalue;
            m_uiLastModified = 0;
            m_bDigitalValue = false;
            m_sStringValue = null;
            m_owner = owner;
        }

        /// <summary>
        /// The analog field receives the text length, so a 5-character value gives 5; joinvalue and
        /// its Value must be non-null.
        /// </summary>
        public SignalEventArgs(uint join, CrestronString joinvalue, uint LastModified, SplusObject owner)
        {
            m_eSignalType = SignalType_e.e_SIGNAL_TYPE_STRING;
            m_uiJoinNumber = join;
            m_sStringValue = joinvalue;
            m_uiLastModified = LastModified;
            m_bDigitalValue = false;
            m_usAnalogValue = (UInt16)joinvalue.Value.Length;
            m_owner = owner;
        }

        public SignalEventArgs(uint join, CrestronString joinvalue, SplusObject owner)
        {
            m_eSignalType = SignalType_e.e_SIGNAL_TYPE_STRING;
            m_uiJoinNumber = join;
            m_sStringValue = joinvalue;
            m_uiLastModified = 0;
            m_bDigitalValue = false;
            m_usAnalogValue = (UInt16)joinvalue.Value.Length;
            m_owner = owner;
        }

        /// <summary>
        /// Wraps paramvalue in a new CrestronString using the encoding number cast to
        /// CrestronStringEncoding and the text's own length, and stores that length in the analog
        /// field too; paramvalue must not be null.
        /// </summary>
        public SignalEventArgs(uint parameter, string paramvalue, uint encoding, SplusObject owner)
        {
            m_owner = owner;
            m_eSignalType = SignalType_e.e_SIGNAL_TYPE_STRING_PARAMETER;
            m_uiJoinNumber = parameter;
            m_sStringValue = new CrestronString(paramvalue, (CrestronStringEncoding)encoding, paramvalue.Length, owner);
            m_uiLastModified = 0;
            m_bDigitalValue = false;
            m_usAnalogValue = (UInt16)paramvalue.Length;
        }

        /// <summary>
        /// Integer parameters keep their value in m_uiParamValue, not the analog field, which stays
        /// 0.
        /// </summary>
        public SignalEventArgs(uint parameter, uint paramvalue, SplusObject owner)
        {
            m_eSignalType = SignalType_e.e_SIGNAL_TYPE_INTEGER_PARAMETER;
            m_uiJoinNumber = parameter;
            m_uiParamValue = paramvalue;
            m_uiLastModified = 0;
            m_bDigitalValue = false;
            m_sStringValue = null;
            m_owner = owner;
        }

        /// <summary>
        /// Ramp events set only type, join, ramp data and owner; every other field keeps its
        /// default.
        /// </summary>
        public SignalEventArgs(uint join, RAMP_INFO ramp, SplusObject owner)
        {
            m_eSignalType = SignalType_e.e_SIGNAL_TYPE_RAMP;
            m_uiJoinNumber = join;
            m_rampInfo = ramp;
            m_owner = owner;
        }

        /// <summary>
        /// Copies each field of args and attaches the given wrapper; AnalogInput and DigitalInput
        /// call this once per handler, so each handler receives its own instance.
        /// </summary>
        public SignalEventArgs(SignalEventArgs args, InputChangeHandlerWrapper wrapper)
        {
            m_eSignalType = args.m_eSignalType;
            m_uiJoinNumber = args.m_uiJoinNumber;
            m_bDigitalValue = args.m_bDigitalValue;
            m_usAnalogValue = args.m_usAnalogValue;
            m_uiParamValue = args.m_uiParamValue;
            m_sStringValue = args.m_sStringValue;
            m_uiLastModified = args.m_uiLastModified;
            m_uiSymbolNumber = args.m_uiSymbolNumber;
            m_owner = args.m_owner;
            m_rampInfo = args.m_rampInfo;
            m_HandlerWrapper = wrapper;
        }

        /// <summary>
        /// The getter adds one to the stored position and the setter stores the value as given, so
        /// setting 0 reads back 1, and an instance with no position set also reads 1.
        /// </summary>
        public UInt16 LastModified
        {
            get
            {
                return (UInt16)(m_uiLastModified + 1);
            }
            set
            {
                m_uiLastModified = value;
            }
        }

        /// <summary>
        /// Parameter, ramp and any other types fall to the default branch; the serial branch needs
        /// m_sStringValue to be non-null.
        /// </summary>
        public override string ToString()
        {
            string returnValue;
            switch (m_eSignalType)
            {
                case SignalType_e.e_SIGNAL_TYPE_DIGITAL:
                    returnValue = "Digital Join " + m_uiJoinNumber + " = " + m_bDigitalValue;
                    break;
                case SignalType_e.e_SIGNAL_TYPE_ANALOG:
                    returnValue = "Analog Join " + m_uiJoinNumber + " = " + m_usAnalogValue;
                    break;
                case SignalType_e.e_SIGNAL_TYPE_STRING:
                    returnValue = "Serial Join " + m_uiJoinNumber + " = " + m_sStringValue.ToString();
                    break;
                default:
                    returnValue = "Unknown signal type " + m_eSignalType;
                    break;
            }
            return returnValue;
        }
    }

   /// <summary>
   /// Result of gathering text from a BufferInput: Results gives the outcome, and RxString gives
   /// the gathered text.
   /// </summary>
   public class GatherEventArgs : EventArgs
    {
        CrestronString m_sStringValue;
        GatherResults m_Results;
        BufferInput m_BufferInput;

        /// <summary>
        /// Timeout form: the text is an empty CrestronString with no owner, so RxString is not null
        /// after this constructor.
        /// </summary>
        public GatherEventArgs(BufferInput input)
        {
            m_Results = GatherResults.Timeout;
            m_BufferInput = input;
            m_sStringValue = new CrestronString(string.Empty, (SplusObject)null);
        }

        public GatherEventArgs(CrestronString value, BufferInput input)
            : base()
        {
            m_sStringValue = value;
            m_Results = GatherResults.Success;
            m_BufferInput = input;
        }

        /// <summary>
        /// Builds the text from a plain string with the given encoding number and the string's own
        /// length; value must not be null.
        /// </summary>
        public GatherEventArgs(string value, uint encoding, BufferInput input)
            : base()
        {
            m_sStringValue = new CrestronString(value, (CrestronStringEncoding)encoding, value.Length, (SplusObject)null);
            m_Results = GatherResults.Success;
            m_BufferInput = input;
        }

        /// <summary>
        /// Returns the numeric value of the GatherResults member, narrowed to Int16.
        /// </summary>
        public Int16 Results
        {
            get
            {
                return (Int16)m_Results;
            }
        }

        public CrestronString RxString
        {
            get
            {
                return m_sStringValue;
            }
            set
            {
                m_sStringValue = value;
            }
        }

        public BufferInput Input
        {
            get
            {
                return m_BufferInput;
            }
        }

        /// <summary>
        /// Returns the gathered text, so RxString must not have been set to null.
        /// </summary>
        public override string ToString()
        {
            return RxString.ToString();
        }
    }
}
