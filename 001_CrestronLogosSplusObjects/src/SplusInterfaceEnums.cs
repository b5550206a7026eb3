namespace Crestron.Logos.SplusObjects
{
    /// <summary>
    /// Warning bits returned by the string functions (ResizeString).
    /// </summary>
    public enum CrestronStringFunctionReturnValues
    {
        eReturnValueSizeIsNegative = 0x01,
        eReturnValueExceedsMaxSize = 0x02,
        eReturnValueDataTruncated = 0x04,
    }

    /// <summary>
    /// Whether the logic program defines a signal. A signal starts unknown; its first test asks the
    /// logic engine. e_SIGNAL_DEFINTION_UNKNOWN and e_SIGNAL_IS_UNKNOWN name that one state.
    /// </summary>
    public enum IsSignalDefined_e
    {
        e_SIGNAL_DEFINTION_UNKNOWN = 0,
        e_SIGNAL_IS_UNKNOWN = e_SIGNAL_DEFINTION_UNKNOWN,
        e_SIGNAL_IS_DEFINED = 1,
        e_SIGNAL_IS_NOT_DEFINED = 2,
    }

    /// <summary>
    /// Signal kinds carried in the messages between the manager and the logic engine.
    /// </summary>
    public enum SignalType_e
    {
        e_SIGNAL_TYPE_DIGITAL = 0,
        e_SIGNAL_TYPE_ANALOG = 1,
        e_SIGNAL_TYPE_STRING = 2,
        e_SIGNAL_TYPE_INTEGER_PARAMETER = 3,
        e_SIGNAL_TYPE_STRING_PARAMETER = 4,
        e_SIGNAL_TYPE_ANALOG_INPUT = 5,
        e_SIGNAL_TYPE_ANALOG_OUTPUT = 6,
        e_SIGNAL_TYPE_RAMP = 7,
        e_SIGNAL_TYPE_CRESNET_PACKET = 8,
    }

    /// <summary>
    /// Logic status that the logic engine sends to every module.
    /// </summary>
    public enum SPLUS_INTERFACE_LOGIC_STATUS_ENUM
    {
        SPLUS_INTERFACE_LOGIC_INITIALIZED = 0,
        SPLUS_INTERFACE_LOGIC_PAUSED = 1,
        SPLUS_INTERFACE_LOGIC_RESUMED = 2,
        SPLUS_INTERFACE_LOGIC_STOPPED = 3,
    }

    /// <summary>
    /// Queries a module sends to the logic engine, and the end-of-query exchange.
    /// </summary>
    public enum SPLUS_INTERFACE_QUERY_TYPES_ENUM
    {
        SPLUS_INTERFACE_GET_CURRENT_VALUE_QUERY = 0,
        SPLUS_INTERFACE_IS_INPUT_SIGNAL_DEFINED_QUERY = 1,
        SPLUS_INTERFACE_IS_OUTPUT_SIGNAL_DEFINED_QUERY = 2,
        SPLUS_INTERFACE_END_OF_QUERY_MESSAGE = 3,
        SPLUS_INTERFACE_END_OF_QUERY_RESPONSE = 4,
        SPLUS_INTERFACE_RAMP_FIRST_QUERY = 5,
        SPLUS_INTERFACE_RAMP_GET_INFO = 6,
        SPLUS_INTERFACE_RAMP_ISRAMPING = 7,
        SPLUS_INTERFACE_RAMP_STOP = 8,
        SPLUS_INTERFACE_RAMP_COMPARE_ATTRIBUTE = 9,
        SPLUS_INTERFACE_RAMP_COMPARE_INDEX = 10,
    }

    /// <summary>
    /// Error codes of a query answer (0 is success).
    /// </summary>
    public enum SPLUS_INTERFACE_QUERY_RETURN_VALUES_ENUM
    {
        SPLUS_INTERFACE_QUERY_SUCCESS = 0,
        SPLUS_INTERFACE_QUERY_ERROR_INDEX_NOT_DEFINED = -1,
        SPLUS_INTERFACE_QUERY_ERROR_TYPE_MISMATCH = -2,
    }

    public enum ESplusSocketType
    {
        e_SOCKET_TYPE_CLIENT,
        e_SOCKET_TYPE_SERVER,
        e_SOCKET_TYPE_UDP,
    }

    public enum SocketEvent
    {
        SOCKET_RECEIVE,
        SOCKET_CONNECT,
        SOCKET_DISCONNECT,
        SOCKET_STATUS,
    }

    /// <summary>
    /// Socket status as an S+ program reads it (SocketGetStatus and the status event).
    /// </summary>
    public enum SocketStatusUserValue
    {
        SOCKET_STATUS_NO_CONNECT = 0,
        SOCKET_STATUS_WAITING = 1,
        SOCKET_STATUS_CONNECTED = 2,
        SOCKET_STATUS_CONNECT_FAILED = 3,
        SOCKET_STATUS_BROKEN_REMOTELY = 4,
        SOCKET_STATUS_BROKEN_LOCALLY = 5,
        SOCKET_STATUS_DNS_LOOKUP = 6,
        SOCKET_STATUS_DNS_FAILED = 7,
        SOCKET_STATUS_DNS_RESOLVED = 8,
        SOCKET_STATUS_LINK_LOST = 9,
        SOCKET_STATUS_UNABLE_TO_BIND = 10,
    }

    public enum WaitStatusEnum
    {
        WAIT_INITIAL_STATE,
        WAIT_TIMER_RUNNING,
        WAIT_TIMER_PAUSED,
        WAIT_TASK_RUNNING,
        WAIT_DELETED,
    }

    public enum GatherResults
    {
        Timeout = 0,
        Success = 1,
    }
}
