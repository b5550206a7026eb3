/*
 * Runs the console side of the manager: a loop pulls messages from the console service and hands
 * each one to a handler looked up by command ID in the processor's command table, and the public
 * handlers here answer those commands. Each handler has the same shape. A "?" anywhere in the
 * argument text sends usage lines; otherwise the handler acts and replies on the same transaction
 * ID, ending with a message whose last argument is 0. Several handlers set in-memory flags such as
 * ShowDebugTx and ShowDebugRx and also write matching values under a per-app LocalMachine registry
 * key chosen by m_appNumber. A second loop blocks on named native events and pushes remote syslog
 * status changes into InitialParametersClass until the program-stopping event is signaled.
 */
namespace Crestron.Logos.SplusManager
{
    using Amib.Threading;
    using Crestron.Console;
    using Crestron.Infrastructure;
    using Crestron.Logos.SplusObjects;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    public partial class SplusManager : ISplusManager,IDisposable
    {
        /// <summary>
        /// Preallocated with a capacity of 32768 characters, so appends up to that size need no
        /// regrowth; it starts empty.
        /// </summary>
        private System.Text.StringBuilder pTempResponse = new System.Text.StringBuilder("",32768);
        private Crestron.SimplSharp.CCriticalSection transportSendAndRcvSyncCS = new Crestron.SimplSharp.CCriticalSection();
        public uint BaseSplusThreadPriority = 0;
        private IntPtr nvrDriverHandle;
        private IntPtr m_hLetIdleTaskRunEvent;
        private IntPtr m_hLetSplusManagerTaskRunEvent;
        private Crestron.SimplSharp.CCriticalSection m_PrintCriticalSection;
        /// <summary>
        /// Handle of the named state-change event, created and closed by
        /// remoteSyslogStateChangeThreadFunction; it stays zero if creation fails.
        /// </summary>
        private IntPtr m_remoteSyslogStateChangedEventPtr;
        private string m_appName = null;
        private string m_ProductName = null; 

        /// <summary>
        /// Read, not created, by remoteSyslogStateChangeThreadFunction, which waits on it as table
        /// entry 1 and closes it on exit; it must hold a valid handle before that method runs, or
        /// the wait cannot succeed.
        /// </summary>
        private IntPtr m_programStoppingEventPtr;
        private IntPtr m_RSysloggerServerConnectedEventPtr;
        private IntPtr m_RSysloggerServerDisconnectEventPtr;

        private bool _nativeTickCountAvailable = false;

        /// <summary>
        /// Blocks on four native events and turns each signal into a status update. It returns when
        /// the program-stopping event fires, when a wait fails, or when one of its own three events
        /// cannot be created.
        /// </summary>
        private void remoteSyslogStateChangeThreadFunction()
        {
            #region "Remote Syslog State Change Event handler"
            // Must match the number of entries filled into eventPtrTable; the wait result minus
            // WAIT_OBJECT_0 is an index into that table.
            const uint numberOfEvents = 4;
            IntPtr[] eventPtrTable = new IntPtr[numberOfEvents];

            try
            {
                // Creates a named event that starts unsignaled, so another component can open it
                // by name and set it; a zero handle means creation failed, and the method gives up
                // before waiting.
                this.m_remoteSyslogStateChangedEventPtr = NativeInterop.CoreDLL.CreateEvent(IntPtr.Zero, true, false, "__REMOTESYSLOG__CHANGESTATE__EVENT__");
                if (this.m_remoteSyslogStateChangedEventPtr == IntPtr.Zero)
                {
                    Logger.Notice("Unable to create remote syslog change state event.");
                    return;
                }

                // Same pattern as above; an early return here still runs the finally, which closes
                // the event already created.
                m_RSysloggerServerConnectedEventPtr = NativeInterop.CoreDLL.CreateEvent(IntPtr.Zero, true, false, "_RSYSLOGGER_SERVER_CONNECTED_");
                if (this.m_RSysloggerServerConnectedEventPtr == IntPtr.Zero)
                {
                    Logger.Notice("Unable to create remote syslog server connected event.");
                    return;
                }
               
                this.m_RSysloggerServerDisconnectEventPtr = NativeInterop.CoreDLL.CreateEvent(IntPtr.Zero, true, false, "_RSYSLOGGER_SERVER_DISCONNECTED_");
                if (this.m_RSysloggerServerDisconnectEventPtr == IntPtr.Zero)
                {
                    Logger.Notice("Unable to create remote syslog server disconnected event.");
                    return;
                }
                              
                // The order fixes the meaning of each wait result: index 0 is state change, 1 is
                // program stopping, 2 is server connected and 3 is server disconnected. Reordering
                // the table means reordering the switch cases too.
                eventPtrTable[0] = this.m_remoteSyslogStateChangedEventPtr;
                eventPtrTable[1] = this.m_programStoppingEventPtr;
                eventPtrTable[2] = this.m_RSysloggerServerConnectedEventPtr;
                eventPtrTable[3] = this.m_RSysloggerServerDisconnectEventPtr;

                // With bWaitAll false and a timeout of -1, the wait blocks until any one handle is
                // signaled and returns WAIT_OBJECT_0 plus that handle's index. When several are
                // signaled together the lowest index is reported, so a state change is handled
                // before a stop.
                for (int retCode; ;)
                {
                    //WAIT for event
                    retCode = NativeInterop.CoreDLL.WaitForMultipleObjects(numberOfEvents, eventPtrTable, false, -1);
                    switch (retCode)
                    {
                        //Remote syslog state changed
                        case (int)NativeInterop.CoreDLL.WAIT_OBJECT_0:
                            {
                                // Refreshes the stored remote syslog status before going back to
                                // wait.
                                Crestron.SimplSharp.InitialParametersClass.UpdateRemoteSysLogStatus();

                                System.Threading.Thread.Sleep(SplusManager.DEFAULT_MAX_SPLUS_MESSAGES_TO_WAIT_FOR_BEFORE_DELAY);
                                break;
                            }

                        //Program is stopping
                        case (int)NativeInterop.CoreDLL.WAIT_OBJECT_0 + 1:
                            {
                                // Leaving here runs the finally, which closes all four handles,
                                // including the program-stopping handle shared with the rest of
                                // the class.
                                return;
                            }

                        //Remote syslog server connected
                        case (int)NativeInterop.CoreDLL.WAIT_OBJECT_0 + 2:
                            {
                                // Only the connection flag changes here; unlike the disconnect
                                // case, the overall status is not refreshed.
                                Crestron.SimplSharp.InitialParametersClass.UpdateRemoteSyslogConnectStatus(true);
                                break;
                            }

                        //Remote syslog server disconnected
                        case (int)NativeInterop.CoreDLL.WAIT_OBJECT_0 + 3:
                            {
                                // Marks the server as disconnected first, then refreshes the
                                // overall status as well.
                                Crestron.SimplSharp.InitialParametersClass.UpdateRemoteSyslogConnectStatus(false);
                                Crestron.SimplSharp.InitialParametersClass.UpdateRemoteSysLogStatus();
                                break;
                            }

                        // Any other result, such as a failed wait, is logged with its raw code and
                        // ends the loop rather than waiting again.
                        default:
                            {
                                Logger.Error("remoteSyslogStateChangeThreadFunction error handling event. Code: " + retCode);
                                return;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the method returns normally and the
                // finally still closes the handles.
                Logger.Exception("remoteSyslogStateChangeThreadFunction exception.", ex);
            }
            finally
            {
                // Each handle is closed only if it is non-zero, which covers an early return after
                // a failed CreateEvent.
                if (this.m_remoteSyslogStateChangedEventPtr != IntPtr.Zero)
                    NativeInterop.CoreDLL.CloseHandle(this.m_remoteSyslogStateChangedEventPtr);

                if (m_RSysloggerServerConnectedEventPtr != IntPtr.Zero)
                {
                    NativeInterop.CoreDLL.CloseHandle(m_RSysloggerServerConnectedEventPtr);
                }

                if (m_RSysloggerServerDisconnectEventPtr != IntPtr.Zero)
                {
                    NativeInterop.CoreDLL.CloseHandle(m_RSysloggerServerDisconnectEventPtr);
                }

                if (this.m_programStoppingEventPtr != IntPtr.Zero)
                {
                    NativeInterop.CoreDLL.CloseHandle(this.m_programStoppingEventPtr);
                }
            }
            #endregion
        }
        /// <summary>
        /// Reads console-service messages one at a time and runs each through the command table.
        /// While the service is marked unavailable it polls every 100 ms and, after more than 10 s
        /// in total, tries to register again.
        /// </summary>
        private void SplusCommandProcMainThread()
        {
            uint ID = 0;   // Crestron Logoÿ service ID for Sync operation
            uint cmdID = 0; // Internal CMDProc ID for the command that was received
            uint transId = 0;  // Transaction ID received from Crestron Logoÿ Dev service
            uint param = 0;
            CONSOLE_SERVICE_DATA_TYPE eDataType = (CONSOLE_SERVICE_DATA_TYPE)0;
            int delay = 0;
            int registerAttempts = 0;
            CmdProcessorSplus cmdProcessor;
             
            try
            {
                // processor must already be a CmdProcessorSplus; a failed cast is caught by the
                // outer catch and ends the method before the loop starts.
                cmdProcessor = (CmdProcessorSplus)processor;
                while ((true))
                {
                    if (cmdProcessor.IsServiceAvailable)
                    {
                        // Fills RecvBuffer and the ref outputs; cmdID selects the handler, and
                        // transId is passed on so the handler's replies go back on the same
                        // transaction.
                        if (ConsoleService.ReceiveMessageFromConsoleService(RecvBuffer, ref eDataType,
                                                                           ref param, ref cmdID, ref transId, ref ID))
                        {
                            // Messages with an undefined data type are skipped without calling a
                            // handler, and RecvBuffer is not cleared for them.
                            if (eDataType != CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_UNDEFINED)
                            {
                                try
                                {
                                    // cmdID indexes the command table directly, and the entry must
                                    // be a CommandWithCallback. Its function receives param,
                                    // transId and the received text, the same (param, transId,
                                    // text) shape as the public handlers below.
                                    CommandWithCallback pCommand = (CommandWithCallback)cmdProcessor.commands[(int)cmdID];
                                    pCommand.function(param, transId, RecvBuffer.ToString());
                                }
                                catch (Exception e)
                                {
                                    // A command that fails, or an ID not in the table, is logged
                                    // and the loop goes on with the next message.
                                    if (!(e is ThreadAbortException))
                                        Logger.Exception(" Splus Thread", e);
                                }

                                // Clears the buffer after every handled message, whether it failed
                                // or not, so the next receive starts empty.
                                RecvBuffer.Remove(0, RecvBuffer.Length);
                            }
                        }
                        else
                        {
                            // A failed receive marks the service unavailable, which moves the loop
                            // into the polling branch.
                            ConsoleService.ErrLog.LogError("SysCmdProc: Error receiving data from service. Not available\r\n");
                            cmdProcessor.IsServiceAvailable = false;
                        }
                    }
                    else
                    {
                        // delay counts the total milliseconds slept here and is never reset. It
                        // first exceeds 10000 after 101 sleeps, about 10.1 s, and after that any
                        // later outage resumes registration attempts at once if any remain.
                        delay += 100;
                        System.Threading.Thread.Sleep(100);
                        if (delay > 10000)
                        {
                            // At most five registration attempts are made over the life of the
                            // method, each followed by a 2 s pause. Once all five are used, the
                            // loop only sleeps in 100 ms steps, and nothing here sets
                            // IsServiceAvailable back to true.
                            if (registerAttempts < 5)
                            {
                                // processor is passed by ref, so registration may replace it;
                                // cmdProcessor still holds the object cast at the start, and that
                                // object receives the result.
                                cmdProcessor.IsServiceAvailable = ConsoleService.RegisterCmdProcessorWithInstance(ref processor); 
                                registerAttempts++;
                                System.Threading.Thread.Sleep(2000);
                            }
                        }
                    }
                }

            }
            catch(Exception e)
            {
                //Thread aborts are expected and would flood the logs; other exceptions are only
                //shown when extra developer output is enabled
                if (!e.Message.Contains("ThreadAbort") && m_ShowExtraDevEnabled)
                {
                    Logger.Exception(" Splus Thread", e);
                }
            }
        }

        /// <summary>
        /// Console handler: param 1 disables, and any other value enables, a pair of threads
        /// running debugThreadHandler, one at the initial priority and one at the final priority.
        /// </summary>
        public void SplusDbgThread(uint param, uint transId, string cmd)
        {
            try
            {
                // A "?" anywhere in cmd selects help, so an argument containing it never starts or
                // stops the threads; the help shown depends on param.
                if ((cmd.Length > 0) && (cmd.Contains("?")))
                {
                    if (param == 1)
                    {
                        ConsoleServiceInterface.SendMessageToConsoleService("SPDISDBGTHREAD[:program#] \r\n", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);
                        ConsoleServiceInterface.SendMessageToConsoleService("\t Disable Debug Threads.", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);
                    }
                    else
                    {
                        ConsoleServiceInterface.SendMessageToConsoleService("SPENADBGTHREAD[:program#] \r\n", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);
                        ConsoleServiceInterface.SendMessageToConsoleService("\tEnable Debug Threads.", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);
                    }
                }
                else
                {
                    if (param == 1)
                    {
                        Crestron.Infrastructure.Logger.Info(string.Format("App {0} Closing debug threads. ", m_appNumber));
                        try
                        {
                            // Abort and then Join wait for each thread to finish before the field
                            // is cleared, so a later enable starts fresh threads; a null field is
                            // skipped, so disabling twice does nothing more.
                            if (m_DebugThreadAtInitialSPLUSPriority != null)
                            {
                                m_DebugThreadAtInitialSPLUSPriority.Abort();
                                m_DebugThreadAtInitialSPLUSPriority.Join();
                                m_DebugThreadAtInitialSPLUSPriority = null;
                            }

                            if (m_DebugThreadAtFinalSPLUSPriority != null)
                            {
                                m_DebugThreadAtFinalSPLUSPriority.Abort();
                                m_DebugThreadAtFinalSPLUSPriority.Join();
                                m_DebugThreadAtFinalSPLUSPriority = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            Crestron.Infrastructure.Logger.Exception(" Disable Debug Threads", ex);
                        }
                    }
                    else
                    {
                        try
                        {
                             
                            // A non-null field means that thread already exists, so repeated
                            // enable commands never start duplicates; only the missing member of
                            // the pair is created.
                            if (m_DebugThreadAtInitialSPLUSPriority == null)
                            {
                             
                                Crestron.Infrastructure.Logger.Info(string.Format("App {0} Launching debug thread at Initial SPLUS priority {1} ", m_appNumber, SplusObject.SPLUS_INITIAL_PRIORITY));
                                m_DebugThreadAtInitialSPLUSPriority = new System.Threading.Thread(debugThreadHandler);
                                // The priority is set before Start. On Mono or .NET the managed
                                // Normal level is used; otherwise the native
                                // SPLUS_INITIAL_PRIORITY value is applied through CoreDLL.
                                if (Crestron.SimplSharp.InitialParametersClass.IsRunningOnMonoOrDotNet())
                                {
                                    m_DebugThreadAtInitialSPLUSPriority.Priority = ThreadPriority.Normal;
                                }
                                else
                                {
                                    NativeInterop.CoreDLL.SetThreadPriority(m_DebugThreadAtInitialSPLUSPriority,
                                        SplusObject.SPLUS_INITIAL_PRIORITY);

                                }
                                m_DebugThreadAtInitialSPLUSPriority.Start();


                               
                            }

                            if (m_DebugThreadAtFinalSPLUSPriority == null)
                            {
                              
                                Crestron.Infrastructure.Logger.Info(string.Format("App {0} Launching debug thread at Final SPLUS priority {1} ", m_appNumber, SplusObject.SPLUS_FINAL_PRIORITY));
                                m_DebugThreadAtFinalSPLUSPriority = new System.Threading.Thread(debugThreadHandler);
                                // Same split as above: on the managed runtime this thread gets
                                // Lowest, below the Normal one, and natively it gets
                                // SPLUS_FINAL_PRIORITY.
                                if (Crestron.SimplSharp.InitialParametersClass.IsRunningOnMonoOrDotNet())
                                {
                                    m_DebugThreadAtFinalSPLUSPriority.Priority = ThreadPriority.Lowest;
                                }
                                else
                                {
                                    NativeInterop.CoreDLL.SetThreadPriority(m_DebugThreadAtFinalSPLUSPriority, SplusObject.SPLUS_FINAL_PRIORITY);
                                }
                                m_DebugThreadAtFinalSPLUSPriority.Start();


                               
                            } 
                        }
                        catch (Exception ex)
                        {
                            Crestron.Infrastructure.Logger.Exception(" Enable Debug Threads", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches anything the inner blocks miss, such as the exception raised when cmd is
                // null and its Length is read.
                Crestron.Infrastructure.Logger.Exception(" Enable/Disable Thread command.", ex);
            }
            finally
            {
                // Sends the closing empty line with last argument 0 every time, whether after
                // help, success or an exception.
                ConsoleServiceInterface.SendMessageToConsoleService("\r\n", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 0);
            }
        }

        /// <summary>
        /// Sets ShowDebugTx from the first word of cmd, without regard to case, and also writes it
        /// as the EnableSPTx value in the app's registry key.
        /// </summary>
        public void SplusDbgTx(uint param, uint transId, string cmd)
        {
            // The help path ends with its own last-argument-0 line and sends no separate trailing
            // empty line.
            if ((cmd.Length > 0) && (cmd.Contains("?")))
            {
                ConsoleServiceInterface.SendMessageToConsoleService("SPLUSDBGTX[:program#] ON|OFF\r\n", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);
                ConsoleServiceInterface.SendMessageToConsoleService("\tView signals transmitted by SIMPL+.\r\n", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);
                ConsoleServiceInterface.SendMessageToConsoleService("\tON  - Enable Debugs\r\n", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);
                ConsoleServiceInterface.SendMessageToConsoleService("\tOFF - Disable Debugs\r\n", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 0);
            }
            else
            {
                try
                {
                    // Upper-casing and trimming make both " on " and "On extra" match ON, because
                    // only the first space-separated word is checked.
                    string tempString = cmd.ToUpper();
                    tempString = tempString.Trim();
                    var cmdList = tempString.Split(' ').ToList();
                    // Split always returns at least one element, so this test always passes; an
                    // empty cmd yields a single empty word and gets the invalid-parameter reply.
                    if (cmdList.Count > 0)
                    {
                        if (cmdList[0] == "ON")
                        {
                            // The in-memory flag is set before the registry key is opened, so it
                            // changes even when the key is missing; in that case no confirmation
                            // is sent, only the trailing empty line.
                            ShowDebugTx = true;

                            // {0:00} pads the app number to two digits, so an m_appNumber of 5
                            // opens the subkey ending in App05; passing true opens it writable.
                            Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(string.Format("Crestron\\Start\\LogicEngine\\App{0:00}", m_appNumber), true);

                            if (rk != null)
                            {
                                rk.SetValue("EnableSPTx", ShowDebugTx);
                                rk.Close();

                                ConsoleServiceInterface.SendMessageToConsoleService("ENABLED TX SIMPL+ DEBUGGING", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);
                            }
                        }
                        else if (cmdList[0] == "OFF")
                        {
                            ShowDebugTx = false;
                            Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(string.Format("Crestron\\Start\\LogicEngine\\App{0:00}", m_appNumber), true);
                            if (rk != null)
                            {
                                rk.SetValue("EnableSPTx", ShowDebugTx);
                                rk.Close();
                                ConsoleServiceInterface.SendMessageToConsoleService("DISABLED TX SIMPL+ DEBUGGING", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);
                            }
                        }
                        else
                        {
                            ConsoleServiceInterface.SendMessageToConsoleService("\tInvalid Parameter(s)", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Exception("SplusDbgTx : ", ex);
                }
                finally
                {
                    // Sent on every non-help path, including after an exception.
                    ConsoleServiceInterface.SendMessageToConsoleService("\r\n", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 0);
                }
            }
        }

        /// <summary>
        /// Writes a requested size as NumMaxSystemThreadPool in the app's registry key, or reports
        /// m_iSystemThreadPoolSize when cmd is empty; param is not used. There is no catch, so an
        /// exception reaches the caller after the finally has closed the key and sent the trailing
        /// line.
        /// </summary>
        public void SetSystemThreadPoolSize(uint param, uint transId, string cmd)
        {

            Microsoft.Win32.RegistryKey rk = null;
            try
            {
                if ((cmd.Length > 0) && (cmd.Contains("?")))
                {
                    ConsoleServiceInterface.SendMessageToConsoleService("SYSTHREADPOOL[:program#] [threadpoolsize]\r\n", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);
                    ConsoleServiceInterface.SendMessageToConsoleService("\tSets the system thread pool size. Used for Async socket opeations/Timers/Invoke operations.\r\n", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);
                    ConsoleServiceInterface.SendMessageToConsoleService("\threadpoolsize  - Thread Pool Size\r\n", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);
                    ConsoleServiceInterface.SendMessageToConsoleService("\tNo Parameters - Returns the current thread pool size.", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);
                }
                else
                {
                    // Only an exactly empty cmd reports the current size; a cmd of only spaces
                    // goes to the parsing branch, fails to parse and stores 100.
                    if (cmd.Length == 0)
                    {
                        ConsoleServiceInterface.SendMessageToConsoleService(string.Format("Current System Thread pool size is {0}. \r\n", m_iSystemThreadPoolSize), CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);
                    }
                    else
                    {
                        int iSystemThreadPoolSize;
                        // Only the first word, split on spaces or commas, is parsed. "250,x" gives
                        // 250 and "500" is cut to 400 with a warning, while " 50" starts with an
                        // empty word, fails to parse and becomes 100.
                        string[] tempStrings = cmd.Split(new Char[] { ' ', ',' });
                        iSystemThreadPoolSize = 0;
                        try
                        {
                            iSystemThreadPoolSize = System.Int32.Parse(tempStrings[0]);
                            // Only the upper bound is checked; any value of 400 or less is stored
                            // exactly as parsed.
                            if(iSystemThreadPoolSize > 400)
                            {
                                ConsoleServiceInterface.SendMessageToConsoleService(string.Format(" Error: System Thread Pool. Exceeded max count of 400. Request Count {0}. Restricting to max count. \r\n ", iSystemThreadPoolSize), CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);
                                iSystemThreadPoolSize = 400;
                            }
                        }
                        catch
                        {
                            // Any parse failure, whether text, an empty word or a number outside
                            // the int range, falls back to 100.
                            iSystemThreadPoolSize = 100;
                        }
                        // Opened writable and kept in rk so the finally closes it even if SetValue
                        // throws.
                        rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(string.Format("Crestron\\Start\\LogicEngine\\App{0:00}", m_appNumber), true);
                        if (rk != null)
                        {
                            rk.SetValue("NumMaxSystemThreadPool", iSystemThreadPoolSize);
                            // The new size is only written, not applied; the reply tells the user
                            // a restart is needed before it takes effect.
                            ConsoleServiceInterface.SendMessageToConsoleService("System Thread Pool size updated. Please restart program for changes to take into effect.", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);
                        }
                    }
                }
            }
            finally
            {
                if (rk != null)
                {
                    rk.Close();            
                }
                ConsoleServiceInterface.SendMessageToConsoleService("\r\n", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 0);
            }
        }
        /// <summary>
        /// Same flow as SplusDbgTx, but it sets ShowDebugRx and writes the EnableSPRx registry
        /// value.
        /// </summary>
        public void SplusDbgRx(uint param, uint transId, string cmd)
        {
            if ((cmd.Length > 0) && (cmd.Contains("?")))
            {
                ConsoleServiceInterface.SendMessageToConsoleService("SPLUSDBGRX[:program#] ON|OFF\r\n", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);
                ConsoleServiceInterface.SendMessageToConsoleService("\tView signals received by SIMPL+.\r\n", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);
                ConsoleServiceInterface.SendMessageToConsoleService("\tON  - Enable Debugs\r\n", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);
                ConsoleServiceInterface.SendMessageToConsoleService("\tOFF - Disable Debugs\r\n", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 0);
            }
            else
            {
                try
                {
                    string tempString = cmd.ToUpper();
                    tempString = tempString.Trim();
                    var cmdList = tempString.Split(' ').ToList();
                    if (cmdList.Count > 0)
                    {
                        if (cmdList[0] == "ON")
                        {
                            ShowDebugRx = true;
                            Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(string.Format("Crestron\\Start\\LogicEngine\\App{0:00}", m_appNumber), true);

                            if (rk != null)
                            {
                                rk.SetValue("EnableSPRx", ShowDebugRx);
                                rk.Close();

                                ConsoleServiceInterface.SendMessageToConsoleService("ENABLED RX SIMPL+ DEBUGGING", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);
                            }
                        }
                        else if (cmdList[0] == "OFF")
                        {
                            this.ShowDebugRx = false;
                            Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(string.Format("Crestron\\Start\\LogicEngine\\App{0:00}", m_appNumber), true);
                            if (rk != null)
                            {
                                rk.SetValue("EnableSPRx", ShowDebugRx);
                                ConsoleServiceInterface.SendMessageToConsoleService("DISABLED RX SIMPL+ DEBUGGING", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);
                                rk.Close();
                            }
                        }
                        else
                        {
                            ConsoleServiceInterface.SendMessageToConsoleService("\tInvalid Parameter(s)", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Exception("SplusDbgRx : ", ex);
                }
                finally
                {
                    ConsoleServiceInterface.SendMessageToConsoleService("\r\n", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 0);
                }
            }
        }

        /// <summary>
        /// A param of 0 serves the pool-information command, and any other value serves the
        /// show-errors command; with "?" each prints only its own usage.
        /// </summary>
        public void PoolInfo(uint param, uint transId, string cmd)
        {
            if ((cmd.Length > 0) && (cmd.Contains("?")))
            {
                if (param == 0)
                {
                    ConsoleServiceInterface.SendMessageToConsoleService("THREADPOOLINFO[:program#]\r\n", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);
                    ConsoleServiceInterface.SendMessageToConsoleService("\tView S+ Thread Pool Information.\r\n", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);
                    ConsoleServiceInterface.SendMessageToConsoleService("\tNo arguments necessary.\r\n", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 0);
                }
                else
                {
                    ConsoleServiceInterface.SendMessageToConsoleService("SPSHOWPOOLERR[:program#]\r\n", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);
                    ConsoleServiceInterface.SendMessageToConsoleService("\tShow Thread Pool Errors\r\n", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 0);
                }
            }
            else
            {
                // Sends one line for each counter read from m_ThreadPool, then one line for each
                // entry of its work-item timing summary.
                if (param == 0)
                {
                    ConsoleServiceInterface.SendMessageToConsoleService(string.Format("Maximum number of threads: {0}\r\n", m_ThreadPool.MaxThreads), CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);
                    ConsoleServiceInterface.SendMessageToConsoleService(string.Format("Active threads: {0}\r\n", m_ThreadPool.ActiveThreads), CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);
                    ConsoleServiceInterface.SendMessageToConsoleService(string.Format("Waiting Callbacks: {0}\r\n", m_ThreadPool.WaitingCallbacks), CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);
                    ConsoleServiceInterface.SendMessageToConsoleService(string.Format("Threads currently executing: {0}\r\n", m_ThreadPool.InUseThreads), CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);
                    ConsoleServiceInterface.SendMessageToConsoleService(string.Format("Max Threads concurrently executed: {0} at {1}\r\n", m_ThreadPool.MaxNumThreadsConcurrentlyExecuted, m_ThreadPool.DateTimeStampForMaxNumThreadsConcurrentlyExecuted), CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);


                    List<string> summaryWorkItemsProcessTime = m_ThreadPool.SummaryWorkItemsProcessTime();
                    foreach (string item in summaryWorkItemsProcessTime)
                    {
                        // Entries starting with "0x" carry a thread ID in the eight hex digits
                        // after the prefix; for example, "0x0000001A" gives 26. All other entries
                        // are printed with the literal label Module Name in the name column.
                        if (item.StartsWith("0x"))
                        {
                            string instanceName = "Unknown";
                            // Substring(2, 8) needs at least ten characters in the entry.
                            String subStr = item.Substring(2, 8);
                            int threadId = Int32.Parse(subStr, System.Globalization.NumberStyles.HexNumber);
                            // Searches every SplusObject's ThreadList for a thread whose
                            // ManagedThreadId equals the parsed ID. The first match names the row
                            // and stops both loops; with no match the name stays Unknown.
                            foreach (KeyValuePair<uint, ISplusObject> kvp in m_InstanceList)
                            {
                                bool exitForEachLoop = false;
                                SplusObject SplusObjInstance = (SplusObject)kvp.Value;
                                try
                                {
                                    // Each object's list is read under its own
                                    // m_ThreadListCriticalSection, which the finally always
                                    // leaves.
                                    SplusObjInstance.m_ThreadListCriticalSection.Enter();
                                    foreach (KeyValuePair<Thread, SplusExecutionContext> kvp2 in SplusObjInstance.ThreadList)
                                    {
                                        if (threadId == kvp2.Key.ManagedThreadId)
                                        {
                                            instanceName = SplusObjInstance.GetSymbolInstanceName().ToString();
                                            exitForEachLoop = true;
                                            break;
                                        }
                                    }
                                }
                                catch
                                {
                                    // Errors while reading one object's list are ignored, and the
                                    // search moves on to the next object.
                                    ;
                                }
                                finally
                                {
                                    SplusObjInstance.m_ThreadListCriticalSection.Leave();
                                }


                                if (exitForEachLoop)
                                {
                                    break;
                                }
                            }

                            // {0,-20} left-aligns the name in a 20-character column ahead of the
                            // summary text.
                            ConsoleServiceInterface.SendMessageToConsoleService(string.Format("{0,-20} {1}", instanceName, item), CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);
                        }
                        else
                        {
                            ConsoleServiceInterface.SendMessageToConsoleService(string.Format("{0,-20} {1}", "Module Name", item), CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 1);
                        }
                    }
                }
                else
                {
                    // This only turns error display on; nothing here sets it back to false.
                    m_ThreadPool.EnableDisableSetShowThreadPoolErrors = true;
                }
            }

            // Ends every PoolInfo reply, help included, with the last-argument-0 empty line.
            ConsoleServiceInterface.SendMessageToConsoleService("\r\n", CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT, transId, 0);
        }
    }
}
