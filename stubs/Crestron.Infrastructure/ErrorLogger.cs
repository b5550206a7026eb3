// Stand-in for Crestron.Infrastructure.ErrorLogger of the platform SDK: the system error log.
// Each entry is one line on the process's standard output naming its level, such as
// "ErrorLogger Warning: ...".
using System;

namespace Crestron.Infrastructure
{
    public class ErrorLogger
    {
        /// <summary>
        /// The code names each level in several ways; names of one level share its value.
        /// </summary>
        public enum ECrestronErrorLevels
        {
            eCriticalError = 0,
            Error = 1,
            e_CRESTRON_ERROR_ERROR = Error,
            Warning = 2,
            eWarning = Warning,
            e_CRESTRON_ERROR_WARNING = Warning,
            Notice = 3,
            Normal = 4,
            LoggerErrorLevelInfo = Normal,
            Debug = 5,
            LoggerErrorLevelDebug = Debug,
        }

        public void Log(ECrestronErrorLevels level, string message)
        {
            System.Console.Out.WriteLine("ErrorLogger " + LevelName(level) + ": " + (message ?? string.Empty).TrimEnd('\r', '\n'));
        }

        public void LogError(string message)
        {
            Log(ECrestronErrorLevels.Error, message);
        }

        public void LogWarning(string message)
        {
            Log(ECrestronErrorLevels.Warning, message);
        }

        public void LogNotice(string message)
        {
            Log(ECrestronErrorLevels.Notice, message);
        }

        public void LogInfo(string message)
        {
            Log(ECrestronErrorLevels.Normal, message);
        }

        private static string LevelName(ECrestronErrorLevels level)
        {
            switch (level)
            {
                case ECrestronErrorLevels.eCriticalError:
                    return "Critical";
                case ECrestronErrorLevels.Error:
                    return "Error";
                case ECrestronErrorLevels.Warning:
                    return "Warning";
                case ECrestronErrorLevels.Notice:
                    return "Notice";
                case ECrestronErrorLevels.Normal:
                    return "Info";
                case ECrestronErrorLevels.Debug:
                    return "Debug";
                default:
                    return "Level " + (int)level;
            }
        }
    }
}
