/*
 * Holds one string parameter of a module, filled by either of two routes. When the instance list
 * gives the value, UpdateValue(parameterDataFound) sets it and marks the signal defined. Otherwise
 * GetParameterValue sends a current-value query to the logic engine, and the answer comes back as
 * a SignalEventArgs through UpdateValue(SignalEventArgs). Readers of Value block until the owner
 * signals m_InitialQueryComplete, so they never see the value before the initial queries are
 * answered.
 */
using System;

namespace Crestron.Logos.SplusObjects
{
    /// <summary>
    /// What every parameter class offers the module that owns it.
    /// </summary>
    public interface ISplusParameter
    {
        IsSignalDefined_e IsSignalDefined { get; set; }
        void GetParameterValue();
        void UpdateValue(SignalEventArgs SigInfo);
        void UpdateValue(parameterDataFound paramData);
        void HandleQueryError(int errorCode);
    }

    /// <summary>
    /// One parameter value read from the program's instance list.
    /// </summary>
    public class parameterDataFound
    {
        /// <summary>
        /// The join is 0-based, because LoadModule subtracts 1 from the instance list's 1-based
        /// join.
        /// </summary>
        public uint joinNumber;
        /// <summary>
        /// This is 0 when the text is not an unsigned number, because UInt32.TryParse writes 0 on
        /// failure. For example, "45" gives 45 and "abc" gives 0.
        /// </summary>
        public uint uintData;
        public string stringData;
    }

    /// <summary>
    /// StringParameter: the string twin of the integer parameter classes.
    /// </summary>
    public class StringParameter : ISplusParameter
    {
        private uint m_uiParameterNumber;
        private CrestronString m_sValue;
        private SplusObject m_Owner;

        /// <summary>
        /// m_bIsArray and m_uiStartIndex are read only when an error message is built.
        /// </summary>
        private bool m_bIsArray;
        private uint m_uiStartIndex;

        protected IsSignalDefined_e m_IsSignalDefined = IsSignalDefined_e.e_SIGNAL_DEFINTION_UNKNOWN;
        public IsSignalDefined_e IsSignalDefined
        {
            get { return m_IsSignalDefined; }
            set { m_IsSignalDefined = value; }
        }

        public StringParameter(uint parameterNum, SplusObject owner)
            : this(parameterNum, 0, owner)
        {
            // The chained constructor sets m_bIsArray to true first; this body then sets it back
            // to false, so a single parameter reports only its number.
            m_bIsArray = false;
        }

        public StringParameter(uint parameterNum, uint startIndex, SplusObject owner)
        {
            m_uiParameterNumber = parameterNum;
            // The value starts as an empty string tied to the owner, not null, for reads made
            // before any update.
            m_sValue = new CrestronString(string.Empty, owner);
            m_bIsArray = true;
            m_uiStartIndex = startIndex;
            m_Owner = owner;
        }

        public void GetParameterValue()
        {
            // The query sends the owner's symbol with the parameter number as the join.
            // ProcessLogicMessage turns the answer into a string-parameter signal for the module.
            m_Owner.SendLogicQuery(m_Owner.SymbolNumber, SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_GET_CURRENT_VALUE_QUERY,
                SignalType_e.e_SIGNAL_TYPE_STRING_PARAMETER, m_uiParameterNumber);
        }

        public void UpdateValue(SignalEventArgs SigInfo)
        {
            // Unlike the other overload, this one does not change IsSignalDefined.
            m_sValue = SigInfo.m_sStringValue;
        }

        public void UpdateValue(parameterDataFound paramData)
        {
            // A null stringData becomes an empty string.
            m_sValue = new CrestronString(paramData.stringData ?? string.Empty, m_Owner);
            m_IsSignalDefined = IsSignalDefined_e.e_SIGNAL_IS_DEFINED;
        }

        public void HandleQueryError(int errorCode)
        {
            // For an array element, parameter 12 with start index 10 prints as "12[array index:
            // 2]".
            string index = m_bIsArray ? String.Format("{0}[array index: {1}]", m_uiParameterNumber, m_uiParameterNumber - m_uiStartIndex) : m_uiParameterNumber.ToString();
            if (errorCode == (int)SPLUS_INTERFACE_QUERY_RETURN_VALUES_ENUM.SPLUS_INTERFACE_QUERY_ERROR_INDEX_NOT_DEFINED)
                m_Owner.Error("No STRING_PARAMETER defined at index {0} on symbol wrapper\r\n", index);
            else if (errorCode == (int)SPLUS_INTERFACE_QUERY_RETURN_VALUES_ENUM.SPLUS_INTERFACE_QUERY_ERROR_TYPE_MISMATCH)
                m_Owner.Error("No parameter type mismatch at index {0} on symbol wrapper\r\n", index);
            else
                m_Owner.Error("Unknown error {0} received during parameter value query\r\n", errorCode);
        }

        public CrestronString Value
        {
            get
            {
                // This blocks the caller until the owner's initial query phase is marked complete.
                m_Owner.m_InitialQueryComplete.WaitOne();
                return m_sValue;
            }
        }

        public uint ParameterNumber
        {
            get { return m_uiParameterNumber; }
        }
    }
}
