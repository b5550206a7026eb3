// Stand-in for Crestron.SimplSharp.CrestronLogger.CrestronLogger of the platform SDK: a
// leveled logger that buffers entries in memory and appends them to a log file when flushed.
// The file is logs/splusNN.log (NN the program number) beside the program's "run" folder, or in
// SPLUS_LOG_DIR; a file grown past MaxLogFileSize is rolled to numbered backups .1 to .N.
using System;
using System.Collections.Generic;
using System.IO;

namespace Crestron.SimplSharp.CrestronLogger
{
    public static class CrestronLogger
    {
        private const int MaxBufferedEntries = 500;
        private const long MaxLogFileSize = 512 * 1024;
        private const uint MaxBackupLogs = 3;

        private static readonly object s_lock = new object();
        private static readonly List<string> s_buffer = new List<string>();
        private static List<string> s_lastFlushed = new List<string>();
        private static volatile bool s_initialized;
        private static uint s_debugLevel;
        private static bool s_onlyCurrentLevel;
        private static LoggerModeEnum s_mode = LoggerModeEnum.DEFAULT;

        public static bool LoggerInitialized
        {
            get { return s_initialized; }
        }

        /// <summary>
        /// Highest level that is logged; 0 logs nothing (standby).
        /// </summary>
        public static uint DebugLevel
        {
            get { lock (s_lock) return s_debugLevel; }
            set { lock (s_lock) s_debugLevel = value; }
        }

        public static bool LogOnlyCurrentDebugLevel
        {
            get { lock (s_lock) return s_onlyCurrentLevel; }
        }

        public static LoggerModeEnum Mode
        {
            get { lock (s_lock) return s_mode; }
        }

        /// <summary>
        /// How many backups of the log file are kept; older ones are deleted when the file rolls.
        /// </summary>
        public static uint LoggerNumBackupLogs
        {
            get { return MaxBackupLogs; }
        }

        public static void Initialize(uint debugLevel, bool logOnlyThisLevel)
        {
            Initialize(debugLevel, logOnlyThisLevel, LoggerModeEnum.DEFAULT);
        }

        public static void Initialize(uint debugLevel, bool logOnlyThisLevel, LoggerModeEnum mode)
        {
            lock (s_lock)
            {
                s_debugLevel = debugLevel;
                s_onlyCurrentLevel = logOnlyThisLevel;
                s_mode = mode;
                s_initialized = true;
            }
        }

        /// <summary>
        /// Buffers the message when the logger is on and its level passes: at most DebugLevel,
        /// or exactly DebugLevel when only that level is logged. False when it was not logged.
        /// </summary>
        public static bool WriteToLog(string message, uint debugLevel)
        {
            lock (s_lock)
            {
                bool passes = s_onlyCurrentLevel ? debugLevel == s_debugLevel : debugLevel <= s_debugLevel;
                if (!s_initialized || s_debugLevel == 0 || !passes)
                {
                    return false;
                }
                string entry = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, debugLevel, message);
                s_buffer.Add(entry);
                if (s_mode == LoggerModeEnum.CONSOLE || s_mode == LoggerModeEnum.RM_CONSOLE)
                {
                    System.Console.Out.WriteLine("Logger: " + entry);
                }
                if (s_buffer.Count >= MaxBufferedEntries)
                {
                    Flush();
                }
                return true;
            }
        }

        /// <summary>
        /// Appends the buffered entries to the log file. False when the logger is off or the file
        /// cannot be written.
        /// </summary>
        public static bool ForceFlush()
        {
            lock (s_lock)
            {
                return s_initialized && Flush();
            }
        }

        /// <summary>
        /// The whole log file and the buffered entries when printAll is set; otherwise the entries
        /// of the last flush and the buffered ones.
        /// </summary>
        public static List<string> PrintTheLog(bool printAll)
        {
            lock (s_lock)
            {
                List<string> entries = new List<string>();
                string file = LogFilePath();
                if (!printAll)
                {
                    entries.AddRange(s_lastFlushed);
                }
                else if (File.Exists(file))
                {
                    entries.AddRange(File.ReadAllLines(file));
                }
                entries.AddRange(s_buffer);
                return entries;
            }
        }

        public static void ShutdownLogger()
        {
            lock (s_lock)
            {
                if (s_initialized)
                {
                    Flush();
                    s_initialized = false;
                }
            }
        }

        private static bool Flush()
        {
            try
            {
                string file = LogFilePath();
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.AppendAllLines(file, s_buffer);
                s_lastFlushed = new List<string>(s_buffer);
                s_buffer.Clear();
                if (new FileInfo(file).Length > MaxLogFileSize)
                {
                    RollLogFile(file);
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        private static void RollLogFile(string file)
        {
            File.Delete(file + "." + MaxBackupLogs);
            for (uint i = MaxBackupLogs - 1; i >= 1; i--)
            {
                if (File.Exists(file + "." + i))
                {
                    File.Move(file + "." + i, file + "." + (i + 1));
                }
            }
            File.Move(file, file + ".1");
        }

        private static string LogFilePath()
        {
            string directory = Environment.GetEnvironmentVariable("SPLUS_LOG_DIR");
            if (string.IsNullOrEmpty(directory))
            {
                directory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "logs");
            }
            return Path.Combine(Path.GetFullPath(directory), string.Format("splus{0:00}.log", InitialParametersClass.ApplicationNumber));
        }
    }
}
