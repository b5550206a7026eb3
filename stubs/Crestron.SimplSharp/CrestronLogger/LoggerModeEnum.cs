// Stand-in for Crestron.SimplSharp.CrestronLogger.LoggerModeEnum of the platform SDK: where
// the logger's entries go besides its log file (RM: the log file only; CONSOLE: printed too).

namespace Crestron.SimplSharp.CrestronLogger
{
    public enum LoggerModeEnum
    {
        DEFAULT,
        CONSOLE,
        RM,
        RM_CONSOLE,
    }
}
