/*
 * Wraps numbered integer parameters of an SplusObject in four near-identical classes that differ
 * mainly in the stored value type: ushort, short, uint and int. Each instance asks its owner for
 * the current value through GetParameterValue, which sends a get-current-value query tagged with
 * its parameter number. The answer comes back later through one of the UpdateValue overloads, and
 * failures through HandleQueryError, which reports through the owner's Error method. Reads of
 * Value block on the owner's m_InitialQueryComplete handle, so a value is returned only after the
 * owner signals its initial query round as done. The equality operators compare those blocking
 * values, while CompareTo orders instances by parameter number.
 */
using System;
using Crestron.SimplSharp;
using Crestron.Logos.SplusObjects;

namespace Crestron.Logos.SplusObjects
{
    /// <summary>
    /// UShortParameter
    /// </summary>
    public class UShortParameter : ISplusParameter, System.IComparable<UShortParameter>
	{
		/// <summary>
		/// Number of this parameter on the owning symbol; it is sent with every query and is the
		/// only key CompareTo uses.
		/// </summary>
		private uint m_uiParameterNumber;
		/// <summary>
		/// Last value received; it stays 0 until an UpdateValue overload runs.
		/// </summary>
		private ushort m_usValue;
		/// <summary>
		/// Object that sends the queries, reports errors and owns the wait handle that Value blocks
		/// on.
		/// </summary>
		private SplusObject m_Owner;

		/// <summary>
		/// True only for instances built by calling the three-argument constructor directly; it
		/// selects the error message form that also shows the array index.
		/// </summary>
		private bool m_bIsArray;
		/// <summary>
		/// Parameter number of the first array element, subtracted from m_uiParameterNumber to get
		/// the array index shown in error messages.
		/// </summary>
		private uint m_uiStartIndex;

        /// <summary>
        /// Starts as unknown and becomes defined when a parameterDataFound update arrives; the
        /// public setter lets other code change it as well.
        /// </summary>
        protected IsSignalDefined_e m_IsSignalDefined = IsSignalDefined_e.e_SIGNAL_DEFINTION_UNKNOWN;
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
		#region Constructors
		/// <summary>
		/// Non-Array Constructor
		/// </summary>
		/// <param name="parameterNum"></param>
		/// <param name="owner"></param>
		public UShortParameter(uint parameterNum, SplusObject owner)
			: this(parameterNum, 0, owner)
		{
			// The chained three-argument constructor runs first and sets m_bIsArray to true, so
			// this body must reset it afterwards; without this line a single parameter would
			// report array indexes in its errors.
			m_bIsArray = false;
		}

		/// <summary>
		/// Array Constructor
		/// </summary>
		/// <param name="parameterNum"></param>
		/// <param name="startIndex"></param>
		/// <param name="owner"></param>
		public UShortParameter(uint parameterNum, uint startIndex, SplusObject owner)
		{
			m_uiParameterNumber = parameterNum;
			m_usValue = 0;
			// Array form by default; the two-argument constructor overrides this after the chained
			// call returns.
			m_bIsArray = true;
			m_uiStartIndex = startIndex;
			m_Owner = owner;
			m_IsSignalDefined = IsSignalDefined_e.e_SIGNAL_DEFINTION_UNKNOWN;
		}
		#endregion

		/// <summary>
		/// Only sends the request and returns; the stored value changes later, when the reply
		/// reaches UpdateValue or HandleQueryError. All four classes send the same integer
		/// parameter signal type.
		/// </summary>
		public void GetParameterValue()
		{
			m_Owner.SendLogicQuery(m_Owner.SymbolNumber, SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_GET_CURRENT_VALUE_QUERY,
				SignalType_e.e_SIGNAL_TYPE_INTEGER_PARAMETER, m_uiParameterNumber);
		}

	
		#region EventHandlers
		/// <summary>
		/// Value update carried by a signal event; unlike the parameterDataFound overload it leaves
		/// IsSignalDefined unchanged.
		/// </summary>
		public void UpdateValue(SignalEventArgs SigInfo)
		{
			// The explicit cast keeps the low 16 bits in the default unchecked context, so a raw
			// 70000 is stored as 4464.
			m_usValue = (ushort)SigInfo.m_uiParamValue;
		}

		public void UpdateValue(parameterDataFound paramData) 
		{
			m_usValue = (ushort)paramData.uintData;
			// A successful data reply is what marks this parameter as defined.
			m_IsSignalDefined = IsSignalDefined_e.e_SIGNAL_IS_DEFINED;
		}

		/// <summary>
		/// Maps the error code to one of three messages on the owner; nothing is thrown and the
		/// stored value stays as it was.
		/// </summary>
		public void HandleQueryError(int errorCode)
		{
			if (errorCode == (int)SPLUS_INTERFACE_QUERY_RETURN_VALUES_ENUM.SPLUS_INTERFACE_QUERY_ERROR_INDEX_NOT_DEFINED)
			{
				// The array index is the distance from the start index: parameter number 12 with
				// start index 10 is reported as array index 2.
				if (m_bIsArray)
					m_Owner.Error("No INTEGER_PARAMETER defined at index {0}[array index: {1}] on symbol wrapper\r\n", m_uiParameterNumber, m_uiParameterNumber - m_uiStartIndex);
				else
					m_Owner.Error("No INTEGER_PARAMETER defined at index {0} on symbol wrapper\r\n", m_uiParameterNumber);
			}
			else if (errorCode == (int)SPLUS_INTERFACE_QUERY_RETURN_VALUES_ENUM.SPLUS_INTERFACE_QUERY_ERROR_TYPE_MISMATCH)
			{
				if (m_bIsArray)
					m_Owner.Error("No parameter type mismatch at index {0}[array index: {1}] on symbol wrapper\r\n", m_uiParameterNumber, m_uiParameterNumber - m_uiStartIndex);
				else
					m_Owner.Error("No parameter type mismatch at index {0} on symbol wrapper\r\n", m_uiParameterNumber);
			}
			else
				m_Owner.Error("Unknown error {0} received during parameter value query\r\n", errorCode);
		}
		#endregion

		/// <summary>
		/// There is no setter; the value changes only through the UpdateValue overloads.
		/// </summary>
		public ushort Value
		{
			get 
			{
				// Blocks the caller until the owner signals its initial query as complete, so an
				// early read waits instead of returning the default 0. Every comparison operator
				// inherits this wait because it reads Value.
				m_Owner.m_InitialQueryComplete.WaitOne();
				return m_usValue;
			}
			
		}

		public uint ParameterNumber
		{
			get
			{
				return m_uiParameterNumber;
			}
		}
        #region Overriden Object Methods
        /// <summary>
        /// Equals and GetHashCode keep the base behaviour and so work on the instance, while == and
        /// != compare values; hashed collections therefore key on the object, not on its value.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
        #endregion
        #region Comparison Methods
		/// <summary>
		/// Two references to the same instance, or two nulls, give true; exactly one null gives
		/// false; otherwise both Value reads may block before the values are compared.
		/// </summary>
		public static bool operator ==(UShortParameter a, UShortParameter b)
		{
			// If both are null, or both are same instance, return true.
			if (System.Object.ReferenceEquals(a, b))
			{
				return true;
			}

			// If one is null, but not both, return false.
			if (((object)a == null) || ((object)b == null))
			{
				return false;
			}

			return a.Value == b.Value;
		}

		/// <summary>
		/// The int is boxed for ReferenceEquals and for the null test, and a boxed int is never
		/// null, so the early returns reduce to false for a null parameter. Otherwise the ushort is
		/// widened to int, so a stored 65535 equals 65535 but never -1.
		/// </summary>
		public static bool operator ==(UShortParameter a, int b)
		{
			// If both are null, or both are same instance, return true.
			if (System.Object.ReferenceEquals(a, b))
			{
				return true;
			}

			// If one is null, but not both, return false.
			if (((object)a == null) || ((object)b == null))
			{
				return false;
			}

			return a.Value == b;
		}

		/// <summary>
		/// Mirror of the overload above with the operands swapped, with the same boxing and null
		/// behaviour.
		/// </summary>
		public static bool operator ==(int a, UShortParameter b)
		{
			// If both are null, or both are same instance, return true.
			if (System.Object.ReferenceEquals(a, b))
			{
				return true;
			}

			// If one is null, but not both, return false.
			if (((object)a == null) || ((object)b == null))
			{
				return false;
			}

			return a == b.Value;
		}

		/// <summary>
		/// Each != negates the matching == overload, so it shares that overload's null handling and
		/// its wait on Value.
		/// </summary>
		public static bool operator !=(UShortParameter a, UShortParameter b)
		{
			return !(a == b);
		}

		public static bool operator !=(UShortParameter a, int b)
		{
			return !(a == b);
		}

		public static bool operator !=(int a, UShortParameter b)
		{
			return !(a == b);
		}

		/// <summary>
		/// Orders by parameter number only, so sorting never reads Value and never blocks; two
		/// parameters with equal numbers compare as 0 whatever their values.
		/// </summary>
		public int CompareTo(UShortParameter other)
		{
			return m_uiParameterNumber.CompareTo(other.ParameterNumber);
		}
        #endregion
    }

	/// <summary>
	/// Same query and update protocol as UShortParameter, but it stores a signed 16-bit value and
	/// its error messages name the signed integer parameter type.
	/// </summary>
	public class ShortParameter : ISplusParameter, System.IComparable<ShortParameter>
	{
		private uint m_uiParameterNumber;
		private short m_sValue;
		private bool m_bIsArray;
		private uint m_uiStartIndex;
		private SplusObject m_Owner;

        protected IsSignalDefined_e m_IsSignalDefined = IsSignalDefined_e.e_SIGNAL_DEFINTION_UNKNOWN;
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
		#region Constructors
		/// <summary>
		/// Non-Array Constructor
		/// </summary>
		/// <param name="parameterNum"></param>
		/// <param name="owner"></param>
		public ShortParameter(uint parameterNum, SplusObject owner)
			: this(parameterNum, 0, owner)
		{
			m_bIsArray = false;
		}

		/// <summary>
		/// Array Constructor
		/// </summary>
		/// <param name="parameterNum"></param>
		/// <param name="startIndex"></param>
		/// <param name="owner"></param>
		public ShortParameter(uint parameterNum, uint startIndex, SplusObject owner)
		{
			m_uiParameterNumber = parameterNum;
			m_sValue = 0;
			m_bIsArray = true;
			m_uiStartIndex = startIndex;
			m_Owner = owner;
			m_IsSignalDefined = IsSignalDefined_e.e_SIGNAL_DEFINTION_UNKNOWN;
		}
		#endregion

		public void GetParameterValue()
		{
			m_Owner.SendLogicQuery(m_Owner.SymbolNumber, SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_GET_CURRENT_VALUE_QUERY,
				SignalType_e.e_SIGNAL_TYPE_INTEGER_PARAMETER, m_uiParameterNumber);
		}

		#region EventHandlers
		public void UpdateValue(SignalEventArgs SigInfo)
		{
			// In the default unchecked context the cast reinterprets the low 16 bits as signed, so
			// a raw 65535 becomes -1 and 32768 becomes -32768.
			m_sValue = (short)SigInfo.m_uiParamValue;
		}

		public void UpdateValue(parameterDataFound paramData)
		{
			// Same reinterpretation as the signal overload, and this path also marks the parameter
			// as defined.
			m_sValue = (short)paramData.uintData;
			m_IsSignalDefined = IsSignalDefined_e.e_SIGNAL_IS_DEFINED;
		}

		public void HandleQueryError(int errorCode)
		{
			if (errorCode == (int)SPLUS_INTERFACE_QUERY_RETURN_VALUES_ENUM.SPLUS_INTERFACE_QUERY_ERROR_INDEX_NOT_DEFINED)
			{
				if (m_bIsArray)
					m_Owner.Error("No SIGNED_INTEGER_PARAMETER defined at index {0}[array index: {1}] on symbol wrapper\r\n", m_uiParameterNumber, m_uiParameterNumber - m_uiStartIndex);
				else
					m_Owner.Error("No SIGNED_INTEGER_PARAMETER defined at index {0} on symbol wrapper\r\n", m_uiParameterNumber);
			}
			else if (errorCode == (int)SPLUS_INTERFACE_QUERY_RETURN_VALUES_ENUM.SPLUS_INTERFACE_QUERY_ERROR_TYPE_MISMATCH)
			{
				if (m_bIsArray)
					m_Owner.Error("No parameter type mismatch at index {0}[array index: {1}] on symbol wrapper\r\n", m_uiParameterNumber, m_uiParameterNumber - m_uiStartIndex);
				else
					m_Owner.Error("No parameter type mismatch at index {0} on symbol wrapper\r\n", m_uiParameterNumber);
			}
			else
				m_Owner.Error("Unknown error {0} received during parameter value query\r\n", errorCode);
		}
		#endregion

		/// <summary>
		/// Blocks like the ushort class; the int comparison operators widen the short, so a stored
		/// -1 equals the int -1.
		/// </summary>
		public short Value
		{
			get
			{
				m_Owner.m_InitialQueryComplete.WaitOne();
				return m_sValue;
			}

		}

		public uint ParameterNumber
		{
			get
			{
				return m_uiParameterNumber;
			}
		}
        #region Overriden Object Methods
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
        #endregion
        #region Comparison Methods
		public static bool operator ==(ShortParameter a, ShortParameter b)
		{
			// If both are null, or both are same instance, return true.
			if (System.Object.ReferenceEquals(a, b))
			{
				return true;
			}

			// If one is null, but not both, return false.
			if (((object)a == null) || ((object)b == null))
			{
				return false;
			}

			return a.Value == b.Value;
		}

		public static bool operator ==(ShortParameter a, int b)
		{
			// If both are null, or both are same instance, return true.
			if (System.Object.ReferenceEquals(a, b))
			{
				return true;
			}

			// If one is null, but not both, return false.
			if (((object)a == null) || ((object)b == null))
			{
				return false;
			}

			return a.Value == b;
		}

		public static bool operator ==(int a, ShortParameter b)
		{
			// If both are null, or both are same instance, return true.
			if (System.Object.ReferenceEquals(a, b))
			{
				return true;
			}

			// If one is null, but not both, return false.
			if (((object)a == null) || ((object)b == null))
			{
				return false;
			}

			return a == b.Value;
		}

		public static bool operator !=(ShortParameter a, ShortParameter b)
		{
			return !(a == b);
		}

		public static bool operator !=(ShortParameter a, int b)
		{
			return !(a == b);
		}

		public static bool operator !=(int a, ShortParameter b)
		{
			return !(a == b);
		}

		public int CompareTo(ShortParameter other)
		{
			return m_uiParameterNumber.CompareTo(other.ParameterNumber);
		}
        #endregion
    }

	/// <summary>
	/// Stores the raw unsigned 32-bit value with no narrowing; its error messages name the long
	/// integer parameter type.
	/// </summary>
	public class UIntParameter : ISplusParameter, System.IComparable<UIntParameter>
	{
		private uint m_uiParameterNumber;
		private uint m_uiValue;
		private bool m_bIsArray;
		private uint m_uiStartIndex;
		private SplusObject m_Owner;

        protected IsSignalDefined_e m_IsSignalDefined = IsSignalDefined_e.e_SIGNAL_DEFINTION_UNKNOWN;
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
		#region Constructors
		/// <summary>
		/// Non-Array Constructor
		/// </summary>
		/// <param name="parameterNum"></param>
		/// <param name="owner"></param>
		public UIntParameter(uint parameterNum, SplusObject owner)
			: this(parameterNum, 0, owner)
		{
			m_bIsArray = false;
		}

		/// <summary>
		/// Array Constructor
		/// </summary>
		/// <param name="parameterNum"></param>
		/// <param name="startIndex"></param>
		/// <param name="owner"></param>
		public UIntParameter(uint parameterNum, uint startIndex, SplusObject owner)
		{
			m_uiParameterNumber = parameterNum;
			m_uiValue = 0;
			m_bIsArray = true;
			m_uiStartIndex = startIndex;
			m_Owner = owner;
			m_IsSignalDefined = IsSignalDefined_e.e_SIGNAL_DEFINTION_UNKNOWN;
		}
        #endregion

		public void GetParameterValue()
		{
			m_Owner.SendLogicQuery(m_Owner.SymbolNumber, SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_GET_CURRENT_VALUE_QUERY,
				SignalType_e.e_SIGNAL_TYPE_INTEGER_PARAMETER, m_uiParameterNumber);
		}

		#region EventHandlers
		public void UpdateValue(SignalEventArgs SigInfo)
		{
			// No cast is needed, so the raw value is kept exactly as received.
			m_uiValue = SigInfo.m_uiParamValue;
		}

		public void UpdateValue(parameterDataFound paramData)
		{
			m_uiValue = paramData.uintData;
			m_IsSignalDefined = IsSignalDefined_e.e_SIGNAL_IS_DEFINED;
		}

		public void HandleQueryError(int errorCode)
		{
			if (errorCode == (int)SPLUS_INTERFACE_QUERY_RETURN_VALUES_ENUM.SPLUS_INTERFACE_QUERY_ERROR_INDEX_NOT_DEFINED)
			{
				if (m_bIsArray)
					m_Owner.Error("No LONG_INTEGER_PARAMETER defined at index {0}[array index: {1}] on symbol wrapper\r\n", m_uiParameterNumber, m_uiParameterNumber - m_uiStartIndex);
				else
					m_Owner.Error("No LONG_INTEGER_PARAMETER defined at index {0} on symbol wrapper\r\n", m_uiParameterNumber);
			}
			else if (errorCode == (int)SPLUS_INTERFACE_QUERY_RETURN_VALUES_ENUM.SPLUS_INTERFACE_QUERY_ERROR_TYPE_MISMATCH)
			{
                if (m_bIsArray)
                    m_Owner.Error("No parameter type mismatch at index {0}[array index: {1}] on symbol wrapper\r\n", m_uiParameterNumber, m_uiParameterNumber - m_uiStartIndex);
                else
                    m_Owner.Error("No parameter type mismatch at index {0} on symbol wrapper\r\n", m_uiParameterNumber);
 			}
			else
				m_Owner.Error("Unknown error {0} received during parameter value query\r\n", errorCode);
		}
		#endregion

		/// <summary>
		/// Blocks on the owner's handle like the other classes before returning the unsigned value.
		/// </summary>
		public uint Value
		{
			get
			{
				m_Owner.m_InitialQueryComplete.WaitOne();
				return m_uiValue;
			}

		}

		public uint ParameterNumber
		{
			get
			{
				return m_uiParameterNumber;
			}
		}
        #region Overriden Object Methods
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
        #endregion
        #region Comparison Methods
		public static bool operator ==(UIntParameter a, UIntParameter b)
		{
			// If both are null, or both are same instance, return true.
			if (System.Object.ReferenceEquals(a, b))
			{
				return true;
			}

			// If one is null, but not both, return false.
			if (((object)a == null) || ((object)b == null))
			{
				return false;
			}

			return a.Value == b.Value;
		}

		public static bool operator ==(UIntParameter a, int b)
		{
			// If both are null, or both are same instance, return true.
			if (System.Object.ReferenceEquals(a, b))
			{
				return true;
			}

			// If one is null, but not both, return false.
			if (((object)a == null) || ((object)b == null))
			{
				return false;
			}

			// Comparing uint with int promotes both sides to long, so a stored 4294967295 does not
			// equal -1 and no negative int ever matches.
			return a.Value == b;
		}

		public static bool operator ==(int a, UIntParameter b)
		{
			// If both are null, or both are same instance, return true.
			if (System.Object.ReferenceEquals(a, b))
			{
				return true;
			}

			// If one is null, but not both, return false.
			if (((object)a == null) || ((object)b == null))
			{
				return false;
			}

			// Same promotion to long with the operands swapped.
			return a == b.Value;
		}

		public static bool operator !=(UIntParameter a, UIntParameter b)
		{
			return !(a == b);
		}

		public static bool operator !=(UIntParameter a, int b)
		{
			return !(a == b);
		}

		public static bool operator !=(int a, UIntParameter b)
		{
			return !(a == b);
		}

		public int CompareTo(UIntParameter other)
		{
			return m_uiParameterNumber.CompareTo(other.ParameterNumber);
		}
        #endregion
    }

	/// <summary>
	/// Signed 32-bit counterpart of UIntParameter; its error messages name the signed long integer
	/// parameter type.
	/// </summary>
	public class IntParameter : ISplusParameter, System.IComparable<IntParameter>
	{
		private uint m_uiParameterNumber;
		private int m_iValue;
		private bool m_bIsArray;
		private uint m_uiStartIndex;
		private SplusObject m_Owner;

        protected IsSignalDefined_e m_IsSignalDefined = IsSignalDefined_e.e_SIGNAL_DEFINTION_UNKNOWN;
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
		#region Constructors
		/// <summary>
		/// Non-Array Constructor
		/// </summary>
		/// <param name="parameterNum"></param>
		/// <param name="owner"></param>
		public IntParameter(uint parameterNum, SplusObject owner)
			: this(parameterNum, 0, owner)
		{
			m_bIsArray = false;
		}

		/// <summary>
		/// Array Constructor
		/// </summary>
		/// <param name="parameterNum"></param>
		/// <param name="startIndex"></param>
		/// <param name="owner"></param>
		public IntParameter(uint parameterNum, uint startIndex, SplusObject owner)
		{
			m_uiParameterNumber = parameterNum;
			m_iValue = 0;
			m_bIsArray = true;
			m_uiStartIndex = startIndex;
			m_Owner = owner;
			m_IsSignalDefined = IsSignalDefined_e.e_SIGNAL_DEFINTION_UNKNOWN;
		}
        #endregion

		public void GetParameterValue()
		{
			m_Owner.SendLogicQuery(m_Owner.SymbolNumber, SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_GET_CURRENT_VALUE_QUERY,
				SignalType_e.e_SIGNAL_TYPE_INTEGER_PARAMETER, m_uiParameterNumber);
		}

		#region EventHandlers
		public void UpdateValue(SignalEventArgs SigInfo)
		{
			// In the default unchecked context the unsigned raw value is reinterpreted as signed:
			// 4294967295 becomes -1.
			m_iValue = (int)SigInfo.m_uiParamValue;
		}

		public void UpdateValue(parameterDataFound paramData)
		{
			// Same reinterpretation, so 2147483648 is stored as -2147483648, and the parameter is
			// marked defined.
			m_iValue = (int)paramData.uintData;
			m_IsSignalDefined = IsSignalDefined_e.e_SIGNAL_IS_DEFINED;
		}

		public void HandleQueryError(int errorCode)
		{
			if (errorCode == (int)SPLUS_INTERFACE_QUERY_RETURN_VALUES_ENUM.SPLUS_INTERFACE_QUERY_ERROR_INDEX_NOT_DEFINED)
			{
				if (m_bIsArray)
					m_Owner.Error("No SIGNED_LONG_INTEGER_PARAMETER defined at index {0}[array index: {1}] on symbol wrapper\r\n", m_uiParameterNumber, m_uiParameterNumber - m_uiStartIndex);
				else
					m_Owner.Error("No SIGNED_LONG_INTEGER_PARAMETER defined at index {0} on symbol wrapper\r\n", m_uiParameterNumber);
			}
			else if (errorCode == (int)SPLUS_INTERFACE_QUERY_RETURN_VALUES_ENUM.SPLUS_INTERFACE_QUERY_ERROR_TYPE_MISMATCH)
			{
                if (m_bIsArray)
                    m_Owner.Error("No parameter type mismatch at index {0}[array index: {1}] on symbol wrapper\r\n", m_uiParameterNumber, m_uiParameterNumber - m_uiStartIndex);
                else
                    m_Owner.Error("No parameter type mismatch at index {0} on symbol wrapper\r\n", m_uiParameterNumber);
			}
			else
				m_Owner.Error("Unknown error {0} received during parameter value query\r\n", errorCode);
		}
		#endregion

		/// <summary>
		/// Blocks on the owner's handle before returning, as in the other three classes.
		/// </summary>
		public int Value
		{
			get
			{
				m_Owner.m_InitialQueryComplete.WaitOne();
				return m_iValue;
			}

		}

		public uint ParameterNumber
		{
			get
			{
				return m_uiParameterNumber;
			}
		}
        #region Overriden Object Methods
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
        #endregion
        #region Comparison Methods
		public static bool operator ==(IntParameter a, IntParameter b)
		{
			// If both are null, or both are same instance, return true.
			if (System.Object.ReferenceEquals(a, b))
			{
				return true;
			}

			// If one is null, but not both, return false.
			if (((object)a == null) || ((object)b == null))
			{
				return false;
			}

			return a.Value == b.Value;
		}

		public static bool operator ==(IntParameter a, int b)
		{
			// If both are null, or both are same instance, return true.
			if (System.Object.ReferenceEquals(a, b))
			{
				return true;
			}

			// If one is null, but not both, return false.
			if (((object)a == null) || ((object)b == null))
			{
				return false;
			}

			// Plain int comparison, so unlike UIntParameter a negative int can match: a stored -1
			// equals -1.
			return a.Value == b;
		}

		public static bool operator ==(int a, IntParameter b)
		{
			// If both are null, or both are same instance, return true.
			if (System.Object.ReferenceEquals(a, b))
			{
				return true;
			}

			// If one is null, but not both, return false.
			if (((object)a == null) || ((object)b == null))
			{
				return false;
			}

			return a == b.Value;
		}

		public static bool operator !=(IntParameter a, IntParameter b)
		{
			return !(a == b);
		}

		public static bool operator !=(IntParameter a, int b)
		{
			return !(a == b);
		}

		public static bool operator !=(int a, IntParameter b)
		{
			return !(a == b);
		}

		/// <summary>
		/// Same number-only ordering as the other classes; a null other is not checked before its
		/// ParameterNumber is read.
		/// </summary>
		public int CompareTo(IntParameter other)
		{
			return m_uiParameterNumber.CompareTo(other.ParameterNumber);
		}
         #endregion
   }
}
