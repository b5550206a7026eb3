/*
 * Handles four console commands around the static CrestronLogger: LOGGER turns it on, off or to
 * standby and reports its status, LOGMESSAGE writes text to the log, LOGGERFLUSH forces the buffer
 * out and LOGGERPRINT prints stored entries. Each handler gets the argument text in cmd and a
 * transaction id, and console replies go to ConsoleServiceInterface.SendMessageToConsoleService
 * under that id. A '?' anywhere in cmd prints usage instead of acting. Each body runs in a try
 * with an empty catch and a finally that sends one closing CRLF, so every command ends with that
 * line whether it returns early or throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.Console;
using Crestron.Infrastructure;
using Crestron.Logos;
using Crestron.SimplSharp.CrestronLogger;
using Crestron.Logos.SplusObjects;
using System.Threading;

namespace Crestron.Logos.SplusManager
{
    public partial class SplusManager : ISplusManager, IDisposable
    {
        /// <summary>
        /// Created in the non-signaled state (false), so any thread that calls WaitOne on it blocks
        /// until some code calls Set; being static, it is one event shared by the whole process.
        /// </summary>
        public static ManualResetEvent InitializationCompleteEvent = new ManualResetEvent(false);        
        private static int m_iKeepAliveIntervalCount = 0;



        /// <summary>
        /// Console handler for LOGGER: a '?' gives usage, an empty cmd gives status, and otherwise
        /// the first lowercased word picks on, off or standby. Example: "ON 5 only rm" becomes
        /// ["on","5","only","rm"] and calls Initialize(5, true, RM).
        /// </summary>
        internal void LoggerUpdateStatus(uint param, uint transId, string cmd)
        {
            // Any exception escaping this try, including ones rethrown from the inner catch, is
            // dropped by the empty catch below; the finally still sends the closing CRLF with last
            // argument 0, the only send in this method that does not pass 1.
            try
            {

                // '?' anywhere wins over everything else, so "on 5 ?" prints this help and leaves
                // the logger untouched. A null cmd throws here and ends in the empty catch.
                if (cmd.Length > 0 && cmd.Contains("?"))
                {
                    ConsoleServiceInterface.SendMessageToConsoleService("LOGGER[:program#] {ON|OFF|STANDBY} {DEBUGLEVEL} {ONLY} {LOGGERMODE}" + "\r\n",
                                                                        Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                        transId, 1);
                    ConsoleServiceInterface.SendMessageToConsoleService("\tTurn the Logger on or off" + "\r\n",
                    Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                        transId, 1);
                    ConsoleServiceInterface.SendMessageToConsoleService("\tprogram#: number of program to execute. (default=1)" + "\r\n",
                    Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                        transId, 1);
                    ConsoleServiceInterface.SendMessageToConsoleService("\tON - Initialize the Logger; must specify DEBUGLEVEL." + "\r\n",
                    Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                        transId, 1);
                    ConsoleServiceInterface.SendMessageToConsoleService("\tOFF - Disable the Logger" + "\r\n",
                    Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                    transId, 1);
                    ConsoleServiceInterface.SendMessageToConsoleService("\tSTANDBY - Silence the Logger temporarily. No messages will be printed/logged. " + "\r\n",
                    Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                    transId, 1);
                    ConsoleServiceInterface.SendMessageToConsoleService("\t{DEBUGLEVEL}- Desired Debug Level if turning Logger on. (excepted range 1-10)" + "\r\n",
                    Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                    transId, 1);
                    ConsoleServiceInterface.SendMessageToConsoleService("\t" + "{ONLY}" + "- Optional parameter if only one" +
                                                  " Debug Level " + "is to be handled. " + "\r\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                    transId, 1);
                    // The help lists RM/CONSOLE, and the parser below accepts the combined mode in
                    // either order.
                    ConsoleServiceInterface.SendMessageToConsoleService("\t" + "{LOGGERMODE}" + " = {RM, CONSOLE, DEFAULT, RM/CONSOLE}" + "- Optional parameter to specify the mode of the Logger." +
                                                  "\r\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                    transId, 1);
                    return;
                }


                // Only a truly empty cmd shows status; a single space has length 1, splits to
                // ["",""] and reaches the default case as an invalid parameter.
                if (cmd.Length == 0)
                {
                    // Status comes from two fields: not initialized is OFF, initialized with
                    // DebugLevel 0 is STANDBY (the value the standby command writes), and anything
                    // else is ON with its level.
                    if (CrestronLogger.LoggerInitialized == false)
                    {
                        ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Logger Status: OFF", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                        transId, 1);
                        ConsoleServiceInterface.SendMessageToConsoleService("\r\n",
                    Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                    transId, 1);
                    }
                    else if (CrestronLogger.LoggerInitialized == true && CrestronLogger.DebugLevel == 0)
                    {
                        ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Logger Status: STANDBY", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                        transId, 1);
                        ConsoleServiceInterface.SendMessageToConsoleService("\r\n",
                    Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                    transId, 1);
                    }
                    else
                    {
                        ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Logger Status: ON " + "\r\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                        transId, 1);
                        // Level, the optional ONLY marker and the CRLF are sent as separate
                        // messages so they appear on one console line, e.g. "Current Logger Debug
                        // Level: 7 ONLY".
                        ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Current Logger Debug Level: " + String.Format("{0} ", CrestronLogger.DebugLevel.ToString()),
                    Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                    transId, 1);
                        if (CrestronLogger.LogOnlyCurrentDebugLevel == true)
                        {
                            ConsoleServiceInterface.SendMessageToConsoleService("ONLY", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                            transId, 1);
                        }


                        ConsoleServiceInterface.SendMessageToConsoleService("\r\n",
                        Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                        transId, 1);
                    }

                    // The mode is printed whatever the on/off state, so an OFF logger still
                    // reports a mode; a Mode value outside the four listed ones is shown as
                    // DEFAULT.
                    if (CrestronLogger.Mode == LoggerModeEnum.DEFAULT)
                    {
                        ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Logger Mode: DEFAULT", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                        transId, 1);
                    }

                    else if (CrestronLogger.Mode == LoggerModeEnum.CONSOLE)
                    {
                        ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Logger Mode: CONSOLE", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                        transId, 1);
                    }
                    else if (CrestronLogger.Mode == LoggerModeEnum.RM)
                    {
                        ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Logger Mode: RM", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                        transId, 1);
                    }
                    else if (CrestronLogger.Mode == LoggerModeEnum.RM_CONSOLE)
                    {
                        ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Logger Mode: RM/CONSOLE", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                        transId, 1);
                    }
                    else
                    {
                        ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Logger Mode: DEFAULT", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                        transId, 1);
                    }
                    ConsoleServiceInterface.SendMessageToConsoleService("\r\n",
                        Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                        transId, 1);
                    // The backup log count is only reported here; none of the LOGGER subcommands
                    // in this handler change it.
                    ConsoleServiceInterface.SendMessageToConsoleService(String.Format("\tNumber of Backup Logs Allowed: {0}\r\n", CrestronLogger.LoggerNumBackupLogs),
                        Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                        transId, 1);
                    return;
                }

                // Lowercasing makes subcommands and mode names case-insensitive. Splitting on
                // single spaces keeps empty words: "on  5" gives ["on","","5"], so parsing
                // paramsList[1] throws FormatException and the user sees "Unable to Initialize
                // Logger.".
                var paramsList = cmd.ToLower().Split(' ').ToList<string>();
                switch (paramsList[0])
                {

                    case "on":
                        {
                            // ON needs at least a level word; a bare "on" stops here without
                            // touching the logger.
                            if (paramsList.Count < 2)
                            {
                                ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Incorrect Number of Parameters.\r\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                                transId, 1);
                                return;
                            }
                            // On command with debug level and optional params
                            try
                            {
                                // Parse does the numeric check: "abc" throws FormatException and
                                // "-1" throws OverflowException, both caught below; "0" or "11"
                                // parse fine and are rejected by the range test instead.
                                uint debuglevel = UInt32.Parse(paramsList[1]);
                                if (debuglevel >= 1 && debuglevel <= 10)
                                {

                                    // The Logger can optionally take 'only', 'logger mode' parameters. eg: logger on 10 only CONSOLE, logger on 10 only

                                    if (paramsList.Count == 3)
                                    {
                                        // logger on 10 only still change mode to default 
                                        switch (paramsList[2])
                                        {
                                            // With exactly three words the third is either ONLY,
                                            // which keeps DEFAULT mode and prints no mode message,
                                            // or a mode name, which sets that mode with the only
                                            // flag false.
                                            case "only":
                                                CrestronLogger.Initialize(debuglevel, true, LoggerModeEnum.DEFAULT);
                                                break;

                                            case "default":
                                                CrestronLogger.Initialize(debuglevel, false, LoggerModeEnum.DEFAULT);
                                                ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Logger Mode Changed to DEFAULT " + "\r\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                                transId, 1);
                                                break;
                                            case "rm":
                                                CrestronLogger.Initialize(debuglevel, false, LoggerModeEnum.RM);
                                                ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Logger Mode Changed to RM " + "\r\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                                transId, 1);
                                                break;
                                            case "console":
                                                CrestronLogger.Initialize(debuglevel, false, LoggerModeEnum.CONSOLE);
                                                ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Logger Mode Changed to CONSOLE " + "\r\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                                transId, 1);
                                                break;
                                            // Both orders of the combined name map to RM_CONSOLE,
                                            // so "console/rm" and "rm/console" behave the same.
                                            case "console/rm":
                                                CrestronLogger.Initialize(debuglevel, false, LoggerModeEnum.RM_CONSOLE);
                                                ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Logger Mode Changed to RM and CONSOLE" + "\r\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                    transId, 1);
                                                break;
                                            case "rm/console":
                                                CrestronLogger.Initialize(debuglevel, false, LoggerModeEnum.RM_CONSOLE);
                                                ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Logger Mode Changed to RM and CONSOLE" + "\r\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                    transId, 1);
                                                break;

                                            // An unknown third word still turns the logger on, at
                                            // the requested level in DEFAULT mode, after the
                                            // warning.
                                            default:
                                                // Parameter specified was invalid, use default params                                             
                                                ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Invalid parameter(s) specified. Default Logger mode will be used. \r\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                                transId, 1);
                                                CrestronLogger.Initialize(debuglevel, false, LoggerModeEnum.DEFAULT);
                                                break;
                                        }
                                    }
                                    else if (paramsList.Count == 4 && paramsList[2] == "only")
                                    {
                                        // Reached only with four words whose third is "only"; the
                                        // fourth picks the mode and every branch passes true for
                                        // the only flag. Four words with any other third word, or
                                        // five or more words, skip both blocks and land in the
                                        // two-argument Initialize below, ignoring the extra words.
                                        switch (paramsList[3])
                                        {
                                            case "default":
                                                CrestronLogger.Initialize(debuglevel, true, LoggerModeEnum.DEFAULT);
                                                ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Logger Mode Changed to DEFAULT " + "\r\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                                transId, 1);
                                                break;
                                            case "rm":
                                                CrestronLogger.Initialize(debuglevel, true, LoggerModeEnum.RM);
                                                ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Logger Mode Changed to RM " + "\r\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                                transId, 1);
                                                break;
                                            case "console":
                                                CrestronLogger.Initialize(debuglevel, true, LoggerModeEnum.CONSOLE);
                                                ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Logger Mode Changed to CONSOLE " + "\r\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                                transId, 1);
                                                break;
                                            case "console/rm":
                                                CrestronLogger.Initialize(debuglevel, true, LoggerModeEnum.RM_CONSOLE);
                                                ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Logger Mode Changed to RM and CONSOLE" + "\r\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                    transId, 1);
                                                break;
                                            case "rm/console":
                                                CrestronLogger.Initialize(debuglevel, true, LoggerModeEnum.RM_CONSOLE);
                                                ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Logger Mode Changed to RM and CONSOLE" + "\r\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                    transId, 1);
                                                break;


                                            // An unknown fourth word keeps the only flag but falls
                                            // back to DEFAULT mode.
                                            default:
                                                // Parameter specified was invalid, use default params
                                                ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Invalid parameter(s) specified. Default Logger mode will be used along with only. \r\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                                transId, 1);
                                                CrestronLogger.Initialize(debuglevel, true, LoggerModeEnum.DEFAULT);
                                                break;
                                        }


                                    }

                                    // There were no additional parameters specified, use default 
                                    else CrestronLogger.Initialize(debuglevel, false);
                                }
                                else
                                {

                                    // An out-of-range level leaves the logger as it was;
                                    // Initialize is not called.
                                    ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Invalid Debug level(excepted range 1-10)." + "\r\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                                transId, 1);
                                }


                            }
                            catch (Exception e)
                            {
                                // Only parse failures get a message; any other exception is
                                // rethrown and then dropped by the outer catch, so the user sees
                                // just the closing CRLF.
                                if (e is ArgumentNullException
                                    || e is FormatException
                                    || e is OverflowException)
                                {
                                    ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Unable to Initialize Logger." + "\t\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                    transId, 1);
                                }
                                else
                                    throw;


                            }
                            // Every ON path returns here: after Initialize, after a range error or
                            // after a parse error.
                            return;
                        }
                    case "off":
                        {
                            // OFF does not check LoggerInitialized first; the reply is the same
                            // whether or not the logger was running.
                            CrestronLogger.ShutdownLogger();
                            ConsoleServiceInterface.SendMessageToConsoleService("\tLogger has been turned off. " + "\r\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                                transId, 1);
                            return;
                        }
                    case "standby":
                        {
                            // Standby keeps the logger initialized and only zeroes DebugLevel; the
                            // status view reads that pair as STANDBY, and LOGMESSAGE then refuses
                            // every level 1-10 because each is greater than 0. No initialized
                            // check is made here either.
                            CrestronLogger.DebugLevel = 0;
                            ConsoleServiceInterface.SendMessageToConsoleService("\tLogger has been disabled." + "\r\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                            transId, 1);
                            return;
                        }
                    default:
                        {
                            // Any first word other than on, off or standby ends here, including
                            // the empty word produced by a leading space.
                            ConsoleServiceInterface.SendMessageToConsoleService("\tInvalid parameter(s) specified. " + "\r\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                            transId, 1);
                            return;
                        }

                }
            }
            catch
            {
            }
            finally
            {
                // CR
                ConsoleServiceInterface.SendMessageToConsoleService("\r\n",
                                                                    Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                    transId, 0);
            }
        }

        /// <summary>
        /// Console handler for LOGMESSAGE. The first word is the level and the rest is the message,
        /// logged with its case kept.
        /// </summary>
        internal void LoggerWriteFromConsole(uint param, uint transId, string cmd)
        {
            try
            {
                // '?' anywhere prints help, so message text containing a question mark cannot be
                // logged through this command.
                if (cmd.Length > 0 && cmd.Contains("?"))
                {
                    ConsoleServiceInterface.SendMessageToConsoleService("LOGMESSAGE[:program#] {DEBUGLEVEL} {MESSAGE}" + "\r\n",
                                                                        Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                        transId, 1);

                    ConsoleServiceInterface.SendMessageToConsoleService("\tWrite a message to the log from the console" + "\r\n",
                                                                        Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                        transId, 1);

                    ConsoleServiceInterface.SendMessageToConsoleService("\tprogram#: number of program to execute. (default=1)" + "\r\n",
                                                                        Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                        transId, 1);

                    ConsoleServiceInterface.SendMessageToConsoleService("\t" + "DEBUGLEVEL" + " (expected range 1-10)." + "\r\n",
                    Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                         transId, 1);

                    ConsoleServiceInterface.SendMessageToConsoleService("\t" + "MESSAGE" + " - String to write to log." + "\r\n",
                    Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                         transId, 1);

                    return;
                }
                // Trim any leading and trailing spaces
                string trimStr = cmd.Trim();

                // Split the command on " ".
                var paramsList = trimStr.Split(' ').ToList<string>();
                // First parameter has to be the debug level. Remainder is the
                // message to be written to the log
                if (paramsList.Count < 2)
                {
                    // Trim runs before the split, so " 5 " becomes ["5"] and fails this count; a
                    // level with no message word is rejected before the logger state is looked at.
                    ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Incorrect Number of Parameters." + "\r\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                    transId, 1);
                    return;
                }

                // Checked after the argument count, so a bad argument count is reported even when
                // the logger is off.
                if (CrestronLogger.LoggerInitialized == false)
                {
                    ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Logger is not initialized. " + "\r\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                    transId, 1);
                    return;
                }
                try
                {
                    // First parameter has to be the debug level
                    uint debugLevel = UInt32.Parse(paramsList[0]);
                    // Levels outside 1-10 go to the Logger.Error branch below rather than to the
                    // console.
                    if (debugLevel >= 1 && debugLevel <= 10)
                    {
                        // A message is written only if its level is at or below the current
                        // DebugLevel. Example: with the logger on at 3, "5 hello" is refused with
                        // the level-3 reply, while "2 hello" is written.
                        if (debugLevel > CrestronLogger.DebugLevel)
                        {
                            ConsoleServiceInterface.SendMessageToConsoleService(String.Format("Message not logged, current debug level set to {0}.\r\n", CrestronLogger.DebugLevel),
                                Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                transId, 1);
                            return;
                        }

                        // Build our message
                        String message = String.Empty;
                        // Joins every word after the level with one space each, leaving a trailing
                        // space. Empty words from repeated spaces add their own space, so "5 a  b"
                        // gives ["5","a","","b"] and the message "a  b ", keeping the double
                        // space.
                        for (int i = 1; i < paramsList.Count; i++)
                        {
                            message += paramsList[i] + " ";
                        }

                        // WriteToLog reports success as a bool, and both outcomes are echoed to
                        // the console.
                        if (CrestronLogger.WriteToLog(message, debugLevel) == false)
                            ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Unable to log message." + "\r\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                            transId, 1);
                        else
                            ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Message successfully logged." + "\r\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                            transId, 1);

                    }
                    else
                    {
                        // This branch sends nothing on the console transaction; the user sees only
                        // the closing CRLF from the finally, while the error goes through
                        // Logger.Error.
                        Logger.Error("Logger: Invalid Parameter. Debug Level value expected:(1-10).");
                    }

                }
                catch (Exception e)
                {
                    // Same parse-failure filter as in LoggerUpdateStatus: a non-numeric or
                    // negative level prints "Unable to log message.", and anything else is
                    // rethrown into the empty outer catch.
                    if (e is ArgumentNullException
                        || e is FormatException
                        || e is OverflowException)
                    {
                        ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Unable to log message." + "\r\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                            transId, 1);
                    }
                    else
                        throw;
                }

            }
            catch
            {
            }
            finally
            {
                // CR
                ConsoleServiceInterface.SendMessageToConsoleService("\r\n",
                                                                    Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                    transId, 0);
            }

        }
        /// <summary>
        /// Console handler for LOGGERFLUSH: apart from the '?' check, cmd is ignored, so any extra
        /// words still flush just like the bare command. ForceFlush is called only once the logger
        /// is initialized, and its boolean result picks the reply.
        /// </summary>
        internal void LoggerFlushBuffer(uint param, uint transId, string cmd)
        {
            try
            {
                if (cmd.Length > 0 && cmd.Contains("?"))
                {
                    ConsoleServiceInterface.SendMessageToConsoleService("LOGGERFLUSH[:program#]" + "\r\n",
                                                                        Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                         transId, 1);

                    ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Flush the current buffer to RM" + "\r\n",
                                                                        Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                         transId, 1);

                    ConsoleServiceInterface.SendMessageToConsoleService("\tprogram#: number of program to execute. (default=1)" + "\r\n",
                                                                        Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                         transId, 1);

                    ConsoleServiceInterface.SendMessageToConsoleService("\t" + "{No Parameters}" + "\r\n",
                                                                        Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                         transId, 1);
                    return;

                }

                // Flush the current buffer to the log

                if (CrestronLogger.LoggerInitialized == false)
                {
                    // Flushing needs an initialized logger; otherwise ForceFlush is not called.
                    ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Logger is not initialized. " + "\r\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                    transId, 1);
                    return;
                }

                if (CrestronLogger.ForceFlush() == true)
                    ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Current Logger Buffer has been flushed to Log file. " + "\r\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                        transId, 1);
                else
                    ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Unable to Flush the current buffer to the log file." + "\r\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                        transId, 1);

            }
            catch
            {
            }
            finally
            {
                // CR
                ConsoleServiceInterface.SendMessageToConsoleService("\r\n",
                                                                    Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                    transId, 0);
            }
        }

        /// <summary>
        /// Console handler for LOGGERPRINT: picks recent entries or the whole log from the first
        /// word of cmd, asks CrestronLogger.PrintTheLog for the lines, and sends them one per
        /// message between begin and end markers.
        /// </summary>
        internal void LoggerPrintLogs(uint param, uint transId, string cmd)
        {
            // Defaults to recent entries; only the word "all" sets it to true.
            Boolean printAll = false;
            try
            {

                // There is no length test first; an empty cmd simply contains no '?', while a null
                // cmd throws here and ends in the empty catch, so IsNullOrEmpty below never sees
                // null.
                if (cmd.Contains("?"))
                {
                    ConsoleServiceInterface.SendMessageToConsoleService("LOGGERPRINT[:program#] {ALL}" + "\r\n",

                                                                        Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                         transId, 1);

                    ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Print recent messages in the Log to the console." + "\r\n",
                                                                        Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                        transId, 1);

                    ConsoleServiceInterface.SendMessageToConsoleService("\tprogram#: number of program to execute. (default=1)" + "\r\n",
                                                                        Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                        transId, 1);

                    ConsoleServiceInterface.SendMessageToConsoleService("\t" + "ALL" + " - Optional parameter to print the entire log." + "\r\n",
                 Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                         transId, 1);

                    return;
                }

                List<string> param_list;
                if (String.IsNullOrEmpty(cmd))
                {
                    // Print the recent entries only. 
                    printAll = false;
                }
                else // Get the parameters if any
                {
                    // Only the first lowercased word counts: "ALL" and "all extra" both print
                    // everything, and a leading space gives an empty first word, which is rejected
                    // as invalid.
                    param_list = cmd.ToLower().Split(' ').ToList<string>();
                    switch (param_list[0])
                    {
                        // Print the entire log
                        case "all":
                            {
                                printAll = true;
                                break;
                            }
                        default:
                            {
                                ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Invalid parameter(s) specified. " + "\r\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                                transId, 1);
                                return;
                            }
                    }
                }

                // PrintTheLog is called without an initialized check; a null or empty result is
                // handled below.
                List<String> logList = CrestronLogger.PrintTheLog(printAll);

                // Null and an empty list get the same reply, so the console cannot tell an empty
                // log from an unavailable one.
                if (logList == null || logList.Count == 0)
                {
                    ConsoleServiceInterface.SendMessageToConsoleService("\t" + "Log is empty or not available. " + "\r\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                    transId, 1);
                    return;
                }

                ConsoleServiceInterface.SendMessageToConsoleService("\t" + "--Log Begin--" + "\r\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
transId, 1);
                foreach (String s in logList)
                {
                    // Each entry is sent as its own message ending in Environment.NewLine, the
                    // platform's line ending, rather than the fixed "\r\n" used elsewhere.
                    ConsoleServiceInterface.SendMessageToConsoleService(String.Format("{0}{1}", s, Environment.NewLine), Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                    transId, 1);
                }


                ConsoleServiceInterface.SendMessageToConsoleService("\t" + "--Log End-- " + "\r\n", Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
transId, 1);
            }

            catch
            {
            }
            finally
            {
                // CR
                ConsoleServiceInterface.SendMessageToConsoleService("\r\n",
                                                                    Crestron.Console.CONSOLE_SERVICE_DATA_TYPE.STDOUT,
                                                                    transId, 0);
            }
        }
    }
}
