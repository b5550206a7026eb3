/*
 * Starts a SIMPL+ program process: Main takes the program number from its arguments, names the
 * process after it on Mono/.NET, checks a requested NVRAM size against the registry, reads a logic
 * thread priority, records the process id, then constructs a SplusManager with these values and
 * disposes it once the constructor returns. Each registry step catches its own errors, logs them
 * through LOGOSErrLogNativeInterface and carries on with a fallback value, so none of them stops
 * start-up. appNumber is static so InitProcessName and the unhandled-exception handler can read
 * it.
 */
using System;

using Crestron.SimplSharp;
using Crestron.Console;
using Crestron.Infrastructure;
using Crestron.Infrastructure.Linux;
using Microsoft.Win32;
using Crestron.Logos;
using Crestron.Logos.SplusObjects;
using Crestron.SimplSharp.CrestronLogger;
using System.Diagnostics;

namespace Crestron.Logos.SplusManager
{
    class SplusManagerApp
    {
        /// <summary>
        /// Assigned only when the SplusManager constructor completes; it stays null if that throws,
        /// which is how the finally in Main decides whether to call Dispose.
        /// </summary>
        public static SplusManager MyManager = null;
        /// <summary>
        /// Stays 0 if argument parsing fails, so logs and the process name then use program 0
        /// ("SPLUS[00]").
        /// </summary>
        public static uint appNumber = 0;

        /// <summary>
        /// Initproc to set the name of the app process in the process table.
        /// Make the app Number to always display 2 digits.
        /// </summary>
        private static void InitProcessName()
        {


            // d2 pads to at least two digits without truncating: 5 gives "SPLUS[05]", 123 gives
            // "SPLUS[123]".
            ProcessSupport.SetProcessName(String.Format("SPLUS[{0:d2}]", appNumber));
        }

        /// <summary>
        /// Any exception from ProcessSupport is swallowed, so start-up continues with the streams
        /// as they were.
        /// </summary>
        static void UnbufferStreams()
        {
            try
            {
                // Disable console stream buffering
                ProcessSupport.UnbufferStreams(true, true);
            }
            catch
            {
            }
        }

        static void Main(string[] args)
        {
            uint nvramSize = 0;

            if (!SimplSharp.InitialParametersClass.IsRunningOnMonoOrDotNet())
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

            // Registered before anything else can fail, so exceptions escaping Main's own catches
            // still reach CurrentDomain_UnhandledException and are logged with appNumber (0 if
            // parsing has not yet run).
            AppDomain.CurrentDomain.UnhandledException +=
            new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            // Try to get our app Number
            try
            {
                // With four arguments the number comes from args[3]; otherwise it is the last two
                // characters of args[1], e.g. a name ending in "07" gives 7. Fewer than two
                // arguments, a one-character args[1] or non-digits throw here and are only logged,
                // leaving appNumber at 0.
                if (args.Length == 4)
                    appNumber = Convert.ToUInt16(args[3]);
                else
                    appNumber = Convert.ToUInt16(args[1].Substring(args[1].Length - 2, 2));
            }
            catch (Exception mainex)
            {
                // Exceptions to the left of the colon for PRO4 console messages will show correctly
                Logger.Info("SplusManagerApp: exception: " + mainex.ToString() + "\r\n");
            }




            //Linux initialization for process names, etc.
            if (SimplSharp.InitialParametersClass.IsRunningOnMonoOrDotNet())
            {
                try
                {
                    UnbufferStreams();
                }
                catch
                {
                }

                InitialParametersClass.GetPlatformModel();
                InitProcessName();
            }


            RegistryKey nvramKey = null;
            try
            {
                if (args.Length >= 3)
                {
                    // A non-numeric args[2] throws before assignment, so nvramSize stays 0 and the
                    // error is logged below; without a third argument it also stays 0.
                    nvramSize = Convert.ToUInt32(args[2]);

                    // try to find nvram subkey
                    nvramKey = Registry.LocalMachine.OpenSubKey(@"drivers\builtin\nvram", true);
                    // If the nvram key is missing, the requested size is kept without any check
                    // against available memory.
                    if (nvramKey != null)
                    {
                        // found it, get nvram size
                        uint nvramSizeAvailable = Convert.ToUInt32(nvramKey.GetValue("RamSize", 0));
                        // A missing RamSize reads as 0, so any non-zero request is then zeroed.
                        // Example: requesting 4096 with RamSize 2048 logs the warning and sets
                        // nvramSize to 0.
                        if (nvramSize > nvramSizeAvailable)
                        {
                            LOGOSErrLogNativeInterface.CrestronLogWarningEx(appNumber, "SIMPL+: NVRAM Size requested for program " + args[1] + " ( " + args[2] + ") is greater than available NVRAM. Data will not be saved\r\n");

                            // request more NVRAM than is available, so just set our value to zero
                            // and our im/export code will ignore it
                            nvramSize = 0;
                        }
                    }
                }
            }
            catch (Exception nvramEx)
            {
                // something went wrong
                LOGOSErrLogNativeInterface.CrestronLogErrorEx(appNumber, "SIMPL+: problem getting nvram size\r\n" + nvramEx.ToString() + "\r\n");
            }
            finally
            {
                // close the nvram key
                if (nvramKey != null)
                    nvramKey.Close();
            }


            // determine logic thread priority
            RegistryKey logicKey = null;
            int basePriority = 0;
            try
            {

                logicKey = Registry.LocalMachine.OpenSubKey(String.Format("\\Crestron\\Start\\LogicEngine\\App{0:00}",
                                                                           appNumber));
                if (logicKey != null)
                {

                    // A missing value makes GetValue return null, which Convert.ToInt32 turns into
                    // 0, so an absent or zero setting becomes 151; a non-numeric value throws into
                    // the catch, which also uses 151.
                    basePriority = Convert.ToInt32(logicKey.GetValue("LogicEngineBasePriority"));
                    if (basePriority == 0)
                    {
                        basePriority = 151;
                    }

                }
                else
                {
                    basePriority = 151;
                }

            }
            catch
            {
                // unable to read thread priority information. This will default to 151
                LOGOSErrLogNativeInterface.CrestronLogWarningEx(appNumber, String.Format("Unable to read thread priority information.\r\n", appNumber));
                basePriority = 151;
            }
            finally
            {
                // close key
                if (logicKey != null)
                    logicKey.Close();

            }


            try
            {
                // Always set CurrentSplusProcessId in registry
                RegistryKey processIdKey;
                string path = string.Format(@"Crestron\Start\LogicEngine\App{0:d2}", appNumber);

                // CreateSubKey opens the key or creates it, so the id can be written even when the
                // key does not exist yet.
                processIdKey = Registry.LocalMachine.CreateSubKey(path);

                if (processIdKey == null)
                {
                    LOGOSErrLogNativeInterface.CrestronLogWarningEx(appNumber, String.Format("Could not open registry key for write to set SIMPL+ process ID for App{0:d2}.\r\n", appNumber));
                }
                else
                {
                    try
                    {
                        // The process id is stored as a DWORD; a failed write is only logged, and
                        // start-up still goes on to create the manager.
                        processIdKey.SetValue("CurrentSplusProcessId", (uint)Process.GetCurrentProcess().Id, RegistryValueKind.DWord);
                    }
                    catch (Exception e)
                    {
                        LOGOSErrLogNativeInterface.CrestronLogWarningEx(appNumber, String.Format("Could not set SIMPL+ Process ID in registry for App{0:d2} : {1}.\r\n", appNumber, e.ToString()));
                    }
                    finally
                    {
                        processIdKey.Close();
                    }
                }

                // start Splus engine 
                MyManager = new SplusManager(args[1], nvramSize, appNumber, basePriority);
            }
            catch (Exception e)
            {
                // Catches exceptions from the registry step and from the SplusManager
                // construction, including an index error on args[1]; MyManager stays null when the
                // constructor throws, so the finally skips Dispose.
                LOGOSErrLogNativeInterface.CrestronLogErrorEx(appNumber, "SimplPlus: Got exception " + e.ToString() + "\r\n");
            }
            finally
            {
                // do the cleanup
                if (MyManager != null)
                    MyManager.Dispose();
            }
        }

        // unhandled exceptions are caught here.
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Only logs the exception object; this handler does not stop the runtime from ending
            // the process.
            LOGOSErrLogNativeInterface.CrestronLogErrorEx(appNumber, "SplusManagerApp: Got unhandled exception " + e.ExceptionObject.ToString() + "\r\n");
        }
    }
}
