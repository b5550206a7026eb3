/*
 * Runs one program's S+ runtime. The constructor does not return until the program stops. It reads
 * settings from the registry, builds the thread pool, the console commands and the two message
 * queues, opens NVRAM, and then loads every module named in the instance list, giving each one its
 * hooks and registering it by symbol. Messages from the logic engine stay queued until loading
 * ends. After that they are read under one lock into a shared buffer and sent out by type, either
 * to every module as a logic status or to one module as a signal or query answer. Outgoing queries
 * and output changes are assembled by NewMessage and AppendPayload and written to the queue to
 * logic.
 */
namespace Crestron.Logos.SplusManager
{
    using Amib.Threading;
    using Amib.Threading.Internal;
    using Crestron.Console;
    using Crestron.Infrastructure;
    using Crestron.Logos.SplusObjects;
    using Crestron.SimplSharp;
    using Microsoft.Win32;
    using NativeInterop;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// The manager itself: what every S+ module of the program hangs on.
    /// </summary>
    public interface ISplusManager
    {
    }

    /// <summary>
    /// Start, module loading, the module hooks and the message exchange with the logic engine.
    /// </summary>
    public partial class SplusManager
    {
        // Message types on the two queues. The header is the length at MsgLenOffset and the type
        // at MsgTypeOffset; every message then carries symbol, signal type, join (0-based) and value.
        public const int MSG_TYPE_SIGNAL = 1;          // input change (from logic) or output change (to logic)
        /// <summary>
        /// MSG_TYPE_QUERY to MSG_TYPE_LOGIC_STATUS give the value of the type field in each
        /// message.
        /// </summary>
        public const int MSG_TYPE_QUERY = 2;           // module query, to logic
        public const int MSG_TYPE_QUERY_RESPONSE = 3;  // answer to a query, from logic
        public const int MSG_TYPE_LOGIC_STATUS = 4;    // logic status in the value field, from logic
        /// <summary>
        /// Each field is a 4-byte int, written by WriteInt and read by BitConverter in the
        /// machine's byte order.
        /// </summary>
        public const int MSG_SYMBOL_OFFSET = 8;
        public const int MSG_SIGNAL_TYPE_OFFSET = 12;
        public const int MSG_JOIN_OFFSET = 16;
        public const int MSG_VALUE_OFFSET = 20;
        // Serial and query messages use the SPLUS_DATA_PACKET_STRING_OFFSET header: query type,
        // string encoding, string byte count and last-modified index follow the value; the string,
        // or a ramp's RAMP_INFO, starts at SPLUS_DATA_PACKET_STRING_OFFSET.
        public const int MSG_QUERY_TYPE_OFFSET = 24;
        /// <summary>
        /// The string length field counts bytes, not characters: 2 per character for UTF-16 and 1
        /// per character for the code page.
        /// </summary>
        public const int MSG_ENCODING_OFFSET = 28;
        public const int MSG_STRING_LENGTH_OFFSET = 32;
        public const int MSG_LAST_MODIFIED_OFFSET = 36;
        /// <summary>
        /// The instance list is looked up inside the program folder, m_appName.
        /// </summary>
        public const string INSTANCE_LIST_FILE = "instances.txt";

        /// <summary>
        /// This lock serializes reading the incoming queue. The queue event and the constructor
        /// both call the reader, and every read goes into the single shared buffer m_IncomingMsg.
        /// </summary>
        private readonly object m_oIncomingLock = new object();

        /// <summary>
        /// The order of steps matters. The queues exist before NVRAM opens, NVRAM opens before
        /// modules load, and incoming messages are read only once loading is done. The call then
        /// blocks until a STOPPED logic status clears m_bManagerRunning.
        /// </summary>
        public SplusManager(string programName, uint nvramSize, uint appNumber, int basePriority)
        {
            nvrDriverHandle = (IntPtr)(-1);
            m_appName = programName;
            nvSize = nvramSize;
            m_appNumber = appNumber;
            BaseSplusThreadPriority = (uint)basePriority;

            ErrLogger = new ErrorLogger();
            m_InstanceList = new Dictionary<uint, ISplusObject>();
            m_AssemblyList = new Dictionary<string, Assembly>();
            m_SimplPlusParameterData = new Dictionary<string, List<parameterDataFound>>();
            m_ShowExtraEnabled = InitialParametersClass.IsShowExtraEnabled;
            m_ShowExtraDevEnabled = InitialParametersClass.IsShowExtraDevEnabled;
            m_iNumProgramsSupported = 10;
            m_EthernetEnabled = true;
            // Trailing separators are trimmed before the last path segment is taken, so
            // "/prog/app01/" gives "app01".
            m_FriendlyName = new StringBuilder(Path.GetFileName(programName.TrimEnd('/', '\\')));
            m_ProductName = InitialParametersClass.GetPlatformModel();
            m_cPromptName = new StringBuilder(m_ProductName);
            m_PrintCriticalSection = new Crestron.SimplSharp.CCriticalSection();
            m_MaxNumSmartThreadCount = DEFAULT_MAX_SMART_THREAD_POOL_COUNT;

            // {0:00} pads the app number to two digits, so app 3 reads the key "App03". The queue
            // and event names below are built the same way.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(String.Format(@"Crestron\Start\LogicEngine\App{0:00}", m_appNumber));
            if (key != null)
            {
                // The stored values pass through Convert.ToBoolean, so any nonzero DWORD enables
                // the debug trace.
                ShowDebugTx = Convert.ToBoolean(key.GetValue("EnableSPTx", false));
                ShowDebugRx = Convert.ToBoolean(key.GetValue("EnableSPRx", false));
                m_MaxNumSmartThreadCount = Convert.ToInt32(key.GetValue("NumMaxSmartThreadPoolCount", DEFAULT_MAX_SMART_THREAD_POOL_COUNT));
                m_iSystemThreadPoolSize = Convert.ToInt32(key.GetValue("NumMaxSystemThreadPool", 0));
                key.Close();
            }
            // The system pool limit is changed only when the registry gives a positive size.
            if (m_iSystemThreadPoolSize > 0)
            {
                int workers, ports;
                ThreadPool.GetMinThreads(out workers, out ports);
                // The maximum is never set below the current minimum, because
                // ThreadPool.SetMaxThreads refuses values below it. For example, a size of 4 with
                // a minimum of 8 workers sets a maximum of 8.
                ThreadPool.SetMaxThreads(Math.Max(m_iSystemThreadPoolSize, workers), Math.Max(m_iSystemThreadPoolSize, ports));
            }

            watchdog = new WatchDogInterface();
            // System events are passed off the watchdog's thread through
            // CrestronInvoke.BeginInvoke.
            WatchDogInterface.SystemEventReceived += systemEvent => CrestronInvoke.BeginInvoke(SystemEventCallback, new SystemEventArgs(systemEvent));
            m_mtSetProgramEvent = typeof(CrestronEnvironment).GetMethod("SetProgramEvent", BindingFlags.Static | BindingFlags.NonPublic);
            m_mtSetSystemEvent = typeof(CrestronEnvironment).GetMethod("SetSystemEvent", BindingFlags.Static | BindingFlags.NonPublic);
            m_mtSetEthernetEvent = typeof(CrestronEnvironment).GetMethod("SetEthernetEvent", BindingFlags.Static | BindingFlags.NonPublic);
            m_ThreadPool = new SmartThreadPool(m_MaxNumSmartThreadCount);

            processor = new CmdProcessorSplus(this);
            ConsoleService = new ConsoleServiceCEClient();
            ((CmdProcessorSplus)processor).IsServiceAvailable = ConsoleService.RegisterCmdProcessorWithInstance(ref processor);
            mth_SplusCommandProcMainThread = new Thread(SplusCommandProcMainThread) { IsBackground = true, Name = "SplusCommandProc" };
            mth_SplusCommandProcMainThread.Start();

            // The receive buffer holds the string header plus the longest serial signal at 2 bytes
            // per character. Both queues use its length as their message size.
            m_IncomingMsg = new CresMsgQMessage(SPLUS_DATA_PACKET_STRING_OFFSET + (int)SplusInterfaceConstants.MAX_SERIAL_SIGNAL_LEN * 2);
            FromLogicMsgQ = new CresMsgQ(String.Format("SPLUS_FROM_LOGIC_{0:00}", m_appNumber), SPLUS_LOGIC_INTERFACE_APP_DEFINES.LOGIC_TO_SPLUS_MAX_INPUT_QUE_ENTRIES, m_IncomingMsg.Data.Length);
            ToLogicMsgQ = new CresMsgQ(String.Format("SPLUS_TO_LOGIC_{0:00}", m_appNumber), SPLUS_LOGIC_INTERFACE_APP_DEFINES.SPLUS_TO_LOGIC_MAX_INPUT_QUE_ENTRIES, m_IncomingMsg.Data.Length);
            // The handler ignores events until InitializationCompleted is set.
            FromLogicMsgQ.DataOnQueueChanged += new System.EventHandler(FromLogicMsgQ_DataOnQueueChanged);

            // The program-stopping event is named, manual-reset and starts unsignaled. The two
            // events after it are unnamed and auto-reset.
            m_programStoppingEventPtr = CoreDLL.CreateEvent(IntPtr.Zero, true, false, String.Format("SPLUS_PROGRAM_STOPPING_{0:00}", m_appNumber));
            m_hLetIdleTaskRunEvent = CoreDLL.CreateEvent(IntPtr.Zero, false, false, null);
            m_hLetSplusManagerTaskRunEvent = CoreDLL.CreateEvent(IntPtr.Zero, false, false, null);
            m_remoteSyslogStateChangedThread = new Thread(remoteSyslogStateChangeThreadFunction) { IsBackground = true, Name = "RemoteSyslogState" };
            m_remoteSyslogStateChangedThread.Start();

            // This flag must be true before any read, because the read loop stops as soon as it is
            // false.
            m_bManagerRunning = true;
            // NVRAM is opened before LoadModules so that UpdateModuleNVRAM, called during each
            // module's Initialize, finds the program's block already read.
            OpenNvramDriver();
            // Link changes are taken from here on, so one that comes once a module has started is
            // not lost while later modules load.
            EthernetCommandUtilityNativeInterface.LinkStatusChange += HandleSocketChangeEx;
            LoadModules();

            // Messages that came in while the modules loaded were left on the queue; take them now.
            InitializationCompleted = true;
            // This call drains the messages that arrived while the modules were loading, since
            // their queue events were ignored.
            FromLogicMsgQ_DataOnQueueChanged(this, EventArgs.Empty);

            // The constructor's thread polls here every 50 ms. ApplyLogicStatus clears the flag
            // once the stopping callback has run.
            while (m_bManagerRunning)
            {
                Thread.Sleep(50);
            }
            // The program-stopping event ends the remote-syslog thread.
            m_remoteSyslogStateChangedThread.Join(5000);
            // Sockets are closed only after the run loop ends.
            DisconnectSocketsOnProgramStop();
        }

        /// <summary>
        /// Reads the program's instance list: one S+ instance a line, as
        /// "symbol assembly class instanceName referenceID [join=value ...]"; '#' starts a comment.
        /// A parameter's join is 1-based; its value serves a string parameter as text and an
        /// integer parameter as the number it is.
        /// </summary>
        private void LoadModules()
        {
            string listPath = Path.Combine(m_appName, INSTANCE_LIST_FILE);
            // Without the list, no module is loaded, but the manager still runs and reads
            // messages.
            if (!File.Exists(listPath))
            {
                ErrLogger.LogError(String.Format("SIMPL+: no instance list {0}\r\n", listPath));
                return;
            }
            foreach (string rawLine in File.ReadAllLines(listPath))
            {
                string line = rawLine.Trim();
                // Blank lines and lines whose first non-blank character is '#' are skipped; a '#'
                // later in a line is not treated as a comment.
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                try
                {
                    // Removing empty entries lets fields be separated by any run of spaces or
                    // tabs.
                    LoadModule(line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
                }
                catch (Exception e)
                {
                    // A failure on one line is logged and the next line is still loaded. The inner
                    // exception is preferred because Activator.CreateInstance wraps constructor
                    // exceptions in a TargetInvocationException.
                    ErrLogger.LogError(String.Format("SIMPL+: could not load \"{0}\": {1}\r\n", line, e.InnerException ?? e));
                }
            }
        }

        /// <summary>
        /// Fields 0 to 4 are required. A shorter line throws, and LoadModules catches and logs it.
        /// </summary>
        private void LoadModule(string[] fields)
        {
            uint symbol = Convert.ToUInt32(fields[0]);
            // Assembly paths are relative to the application's base directory, and each assembly
            // is loaded once and cached by its full path.
            string assemblyPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fields[1]);
            string instanceName = fields[3], referenceId = fields[4];

            Assembly assembly;
            if (!m_AssemblyList.TryGetValue(assemblyPath, out assembly))
            {
                assembly = Assembly.LoadFrom(assemblyPath);
                m_AssemblyList.Add(assemblyPath, assembly);
            }
            // The class must exist (throwOnError is true) and must have a constructor taking the
            // instance name, reference ID and encoding.
            SplusObject module = (SplusObject)Activator.CreateInstance(assembly.GetType(fields[2], true),
                instanceName, referenceId, CrestronStringEncoding.eEncodingASCII);

            List<parameterDataFound> parameters = new List<parameterDataFound>();
            for (int i = 5; i < fields.Length; i++)
            {
                // Splitting only at the first '=' lets a value contain '='. A field with no '='
                // makes pair[1] throw, and that line is not loaded. For example, "3=45" gives join
                // 2, text "45" and uintData 45.
                string[] pair = fields[i].Split(new char[] { '=' }, 2);
                parameterDataFound data = new parameterDataFound { joinNumber = Convert.ToUInt32(pair[0]) - 1, stringData = pair[1] };
                UInt32.TryParse(pair[1], out data.uintData);
                parameters.Add(data);
            }
            if (parameters.Count > 0)
            {
                // Parameter data is kept by reference ID, so a later line with the same ID
                // replaces the earlier data.
                m_SimplPlusParameterData[referenceId] = parameters;
                module.m_tmpParameterDataList = parameters;
                module.m_bParameterFileUsed = true;
            }

            module.AppNumber = m_appNumber;
            module.FriendlyName = m_FriendlyName.ToString();
            module.ProductName = m_ProductName;
            module.IsEthernetEnabled = m_EthernetEnabled;
            module.IsShowExtraEnabled = m_ShowExtraEnabled;
            module.InSecureGovtMode = m_bInGovtSecureMode;
            module.InitializationCompleteEvent = InitializationCompleteEvent;

            module.SendLogicQuery = SendLogicQuery;
            module.ModuleKeepAlive = ModuleKeepAlive;
            // SmartThreadPool runs function with args as its state.
            module.SpawnThread = (function, args) => m_ThreadPool.QueueWorkItem(function, args);
            module.SpawnSocketThread = (function, socketEvent, info) => m_ThreadPool.QueueWorkItem(function, info);
            module.SpawnGatherAsync = SpawnGatherAsync;
            module.SpawnFunctionMainThread = function => m_ThreadPool.QueueWorkItem(new SmartThreadSPLUSGLobalEventHandler(function), null);
            module.IncrementOrDecrementSmartThreadPool = IncrementOrDecrementSmartThreadPool;
            // All three priority hooks act only on the calling thread. Raising priority and
            // finishing a thread both set SPLUS_INITIAL_PRIORITY, and lowering sets
            // SPLUS_FINAL_PRIORITY.
            module.IncreaseThreadPriority = () => CoreDLL.SetThreadPriority(Thread.CurrentThread, SplusObject.SPLUS_INITIAL_PRIORITY);
            module.DecreaseThreadPriority = () => CoreDLL.SetThreadPriority(Thread.CurrentThread, SplusObject.SPLUS_FINAL_PRIORITY);
            module.ThreadExecutionDoneHandler = () => CoreDLL.SetThreadPriority(Thread.CurrentThread, SplusObject.SPLUS_INITIAL_PRIORITY);
            module.SendAndWaitCommandToTransportFunction = SendAndWaitCommandToTransport;

            // Each module's handlers are added once per loaded line, so a symbol that appears
            // twice gets two subscriptions.
            OnLogicStatusChange += module.LogicStatusChange;
            module.OnPrintEvent += this.PrintMessage;
            module.OnLogMessageEvent += this.SendLogMessage;
            module.OnNVRAMChange += this.UpdateModuleNVRAM;
            module.OnOutputChange += this.OutputChanged;

            // The module is registered before Initialize, so queries sent during Initialize, such
            // as ramp queries that look it up here, can find it. A repeated symbol replaces the
            // earlier module.
            m_InstanceList[symbol] = module;
            module.Initialize(symbol, fields[1], instanceName, referenceId);
        }

        private void ModuleKeepAlive()
        {
            // This only counts calls, resetting to 0 when the count reaches
            // LOAD_MODULE_KEEPALIVE_COUNT.
            if (++m_iKeepAliveIntervalCount >= LOAD_MODULE_KEEPALIVE_COUNT)
                m_iKeepAliveIntervalCount = 0;
        }

        private void IncrementOrDecrementSmartThreadPool(bool increment)
        {
            lock (m_ThreadPool)
            {
                // Locking the pool keeps concurrent calls from losing a step. The floor of 1 means
                // that decrementing from 1 leaves 1.
                m_ThreadPool.MaxThreads = Math.Max(1, m_ThreadPool.MaxThreads + (increment ? 1 : -1));
            }
        }

        /// <summary>
        /// Sends a console command to the control system and waits up to timeout ms for its reply;
        /// a timeout of 0 does not wait.
        /// </summary>
        private bool SendAndWaitCommandToTransport(string command, uint timeout, ref StringBuilder response)
        {
            // The critical section is needed because pTempResponse is one buffer shared by every
            // caller.
            transportSendAndRcvSyncCS.Enter();
            try
            {
                pTempResponse.Length = 0;
                bool result = ConsoleService.SendCommandToControlSystem(command, timeout, pTempResponse);
                // The reply is appended to the caller's builder, whether or not the command
                // succeeded.
                response.Append(pTempResponse.ToString());
                return result;
            }
            finally
            {
                transportSendAndRcvSyncCS.Leave();
            }
        }

        private void UnregisterCommandProcessor()
        {
            // This does nothing when the processor or the console service was never created.
            if (processor != null && ConsoleService != null)
            {
                ConsoleService.UnregisterCmdProcessorWithInstance(ref processor);
                ((CmdProcessorSplus)processor).IsServiceAvailable = false;
            }
        }

        public void PrintMessage(string text)
        {
            // Holding the critical section keeps text from different modules' threads from
            // interleaving on the console.
            m_PrintCriticalSection.Enter();
            try
            {
                ConsoleServiceInterface.SendMessageToConsoleService(text, CONSOLE_SERVICE_DATA_TYPE.STDOUT, 0, 0);
            }
            finally
            {
                m_PrintCriticalSection.Leave();
            }
        }

        public void SendLogMessage(ErrorLogger.ECrestronErrorLevels level, string message)
        {
            ErrLogger.Log(level, message);
        }

        #region Logic engine messages
        private void SendLogicQuery(uint symbolNumber, SPLUS_INTERFACE_QUERY_TYPES_ENUM queryType, SignalType_e signalType, uint joinNumber)
        {
            // The query's value field is 0, and the query type goes after the value in the string
            // header.
            byte[] message = NewMessage(MSG_TYPE_QUERY, SPLUS_DATA_PACKET_STRING_OFFSET, symbolNumber, signalType, joinNumber, 0);
            WriteInt(message, MSG_QUERY_TYPE_OFFSET, (int)queryType);
            // Ramp query types (those from RAMP_FIRST_QUERY on) carry the join's RAMP_INFO. It
            // comes from the analog input list for an analog-input signal and from the analog
            // output list otherwise. For an unknown symbol the query is sent without it.
            if (queryType >= SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_RAMP_FIRST_QUERY)
            {
                ISplusObject instance;
                if (m_InstanceList.TryGetValue(symbolNumber, out instance))
                {
                    SplusObject module = (SplusObject)instance;
                    RAMP_INFO ramp = signalType == SignalType_e.e_SIGNAL_TYPE_ANALOG_INPUT
                        ? module.m_AnalogInputList[joinNumber].m_rampInfo : module.m_AnalogOutputList[joinNumber].m_rampInfo;
                    message = AppendPayload(message, DataExtractor.StructureToByteArray(ramp));
                }
            }
            SendToLogic(message);
        }

        /// <summary>
        /// Encodes one output change of a module onto the queue to the logic engine.
        /// </summary>
        public void OutputChanged(SignalEventArgs signal)
        {
            // Digital values are sent as 1 or 0, and every other type sends the analog value.
            int value = signal.m_eSignalType == SignalType_e.e_SIGNAL_TYPE_DIGITAL ? (signal.m_bDigitalValue ? 1 : 0) : signal.m_usAnalogValue;
            byte[] message;
            // Only string and Cresnet packet signals that carry a string take the longer string
            // format. Other signals, including strings with a null value, use the short
            // digital-size message.
            if (signal.m_sStringValue != null && (signal.m_eSignalType == SignalType_e.e_SIGNAL_TYPE_STRING || signal.m_eSignalType == SignalType_e.e_SIGNAL_TYPE_CRESNET_PACKET))
            {
                CrestronStringEncoding encoding = signal.m_sStringValue.StringEncoding;
                // UTF-16 strings use 2 bytes per character and everything else uses the code page,
                // so "abc" is 6 bytes or 3 bytes. The string-length field holds that byte count.
                byte[] text = (encoding == CrestronStringEncoding.eEncodingUTF16 ? Encoding.Unicode : Encoding.GetEncoding(SplusInterfaceConstants.CODE_PAGE_TO_USE)).GetBytes(signal.m_sStringValue.ToString());
                message = NewMessage(MSG_TYPE_SIGNAL, SPLUS_DATA_PACKET_STRING_OFFSET, signal.m_uiSymbolNumber, signal.m_eSignalType, signal.m_uiJoinNumber, value);
                WriteInt(message, MSG_ENCODING_OFFSET, (int)encoding);
                WriteInt(message, MSG_STRING_LENGTH_OFFSET, text.Length);
                WriteInt(message, MSG_LAST_MODIFIED_OFFSET, (int)signal.m_uiLastModified);
                message = AppendPayload(message, text);
            }
            else
            {
                message = NewMessage(MSG_TYPE_SIGNAL, SplusInterfaceConstants.INTERFACE_DATA_PACKET_MESSAGE_STRUCT_SIZE_FOR_DIGITALS, signal.m_uiSymbolNumber, signal.m_eSignalType, signal.m_uiJoinNumber, value);
            }
            if (ShowDebugTx)
            {
                // The trace shows the join 1-based, while the message carries it 0-based.
                Logger.Info(String.Format("SPLUS TX: symbol {0} type {1} join {2} value {3}", signal.m_uiSymbolNumber, signal.m_eSignalType, signal.m_uiJoinNumber + 1,
                    signal.m_sStringValue != null ? signal.m_sStringValue.ToString() : value.ToString()));
            }
            SendToLogic(message);
        }

        private void SendToLogic(byte[] message)
        {
            // When the write fails, the message is lost after the error is logged.
            if (!ToLogicMsgQ.WriteMessage(message, message.Length))
                ErrLogger.LogError("SIMPL+: queue to logic is full or closed\r\n");
        }

        /// <summary>
        /// Reads every message waiting on the queue from the logic engine. Until the modules are
        /// loaded, messages stay on the queue.
        /// </summary>
        private void FromLogicMsgQ_DataOnQueueChanged(object sender, EventArgs e)
        {
            if (!InitializationCompleted)
                return;
            lock (m_oIncomingLock)
            {
                // Reading goes on until the queue is empty or the manager stops. Each message is
                // handled before the shared buffer is reused for the next one.
                while (m_bManagerRunning && FromLogicMsgQ.ReadMessage(m_IncomingMsg))
                {
                    try
                    {
                        // Messages shorter than MinMsgSize are skipped without a log entry.
                        if (m_IncomingMsg.Length >= MinMsgSize)
                            ProcessLogicMessage(m_IncomingMsg.Data, m_IncomingMsg.Length);
                    }
                    catch (Exception ex)
                    {
                        // An error in one message is logged and reading continues with the next.
                        Logger.Exception("SIMPL+: error handling a message from logic", ex);
                    }
                }
            }
        }

        private void ProcessLogicMessage(byte[] data, int length)
        {
            int type = BitConverter.ToInt32(data, MsgTypeOffset);
            int value = BitConverter.ToInt32(data, MSG_VALUE_OFFSET);
            // A logic status goes to every module and ignores the symbol, signal type and join
            // fields.
            if (type == MSG_TYPE_LOGIC_STATUS)
            {
                ApplyLogicStatus((SPLUS_INTERFACE_LOGIC_STATUS_ENUM)value);
                return;
            }

            uint symbol = BitConverter.ToUInt32(data, MSG_SYMBOL_OFFSET);
            SignalType_e signalType = (SignalType_e)BitConverter.ToInt32(data, MSG_SIGNAL_TYPE_OFFSET);
            uint join = BitConverter.ToUInt32(data, MSG_JOIN_OFFSET);
            ISplusObject instance;
            // Messages for a symbol that is not loaded are logged and dropped.
            if (!m_InstanceList.TryGetValue(symbol, out instance))
            {
                ErrLogger.LogWarning(String.Format("SIMPL+: message for unknown symbol {0}\r\n", symbol));
                return;
            }
            SplusObject module = (SplusObject)instance;
            // The string is decoded only when the message is longer than the string header.
            string text = length > SPLUS_DATA_PACKET_STRING_OFFSET ? ReadString(data, length) : null;
            SignalEventArgs signal = null;

            if (type == MSG_TYPE_SIGNAL)
            {
                switch (signalType)
                {
                    case SignalType_e.e_SIGNAL_TYPE_DIGITAL:
                        // Any nonzero value counts as a high digital.
                        signal = new SignalEventArgs(join, value != 0, module);
                        break;
                    case SignalType_e.e_SIGNAL_TYPE_ANALOG:
                        signal = new SignalEventArgs(join, (ushort)value, module);
                        break;
                    case SignalType_e.e_SIGNAL_TYPE_STRING:
                        // The string's length is taken in characters of the decoded text, with its
                        // encoding read from the header.
                        signal = new SignalEventArgs(join, new CrestronString(text ?? string.Empty, (CrestronStringEncoding)BitConverter.ToInt32(data, MSG_ENCODING_OFFSET), (text ?? string.Empty).Length, module), module);
                        break;
                }
                if (ShowDebugRx)
                    Logger.Info(String.Format("SPLUS RX: symbol {0} type {1} join {2} value {3}", symbol, signalType, join + 1, text ?? value.ToString()));
            }
            else if (type == MSG_TYPE_QUERY_RESPONSE)
            {
                SPLUS_INTERFACE_QUERY_TYPES_ENUM queryType = (SPLUS_INTERFACE_QUERY_TYPES_ENUM)BitConverter.ToInt32(data, MSG_QUERY_TYPE_OFFSET);
                // The ramp answer's RAMP_INFO starts where a string would.
                if (queryType >= SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_RAMP_FIRST_QUERY)
                {
                    signal = new SignalEventArgs(join, BytesToRamp(data, SPLUS_DATA_PACKET_STRING_OFFSET), module);
                }
                else if (queryType == SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_GET_CURRENT_VALUE_QUERY && value >= 0)
                {
                    if (signalType == SignalType_e.e_SIGNAL_TYPE_STRING_PARAMETER)
                        signal = new SignalEventArgs(join, text ?? string.Empty, (uint)BitConverter.ToInt32(data, MSG_ENCODING_OFFSET), module);
                    else if (signalType == SignalType_e.e_SIGNAL_TYPE_INTEGER_PARAMETER)
                        signal = new SignalEventArgs(join, (uint)value, module);
                    else
                        signal = new SignalEventArgs(join, (ushort)value, module) { m_eSignalType = SignalType_e.e_SIGNAL_TYPE_ANALOG_OUTPUT };
                }
                else
                {
                    // Query errors and the remaining query types, including end-of-query, are
                    // handed to the module with the value as their code.
                    module.HandleQueryResponse(queryType, signalType, join, value);
                }
            }
            if (signal != null)
            {
                // The symbol is filled in here, after the signal is built, and the module then
                // dispatches the signal.
                signal.m_uiSymbolNumber = symbol;
                module.SendSignal(signal);
            }
        }

        private void ApplyLogicStatus(SPLUS_INTERFACE_LOGIC_STATUS_ENUM status)
        {
            m_LogicStatus = status;
            // The status is handed on to every module subscribed in LoadModule.
            if (_OnLogicStatusChange != null)
                _OnLogicStatusChange(status);
            if (status == SPLUS_INTERFACE_LOGIC_STATUS_ENUM.SPLUS_INTERFACE_LOGIC_INITIALIZED)
            {
                // Setting the event releases modules waiting for the logic engine to finish
                // initializing.
                InitializationCompleteEvent.Set();
            }
            else if (status == SPLUS_INTERFACE_LOGIC_STATUS_ENUM.SPLUS_INTERFACE_LOGIC_STOPPED)
            {
                // Modules blocked waiting for initialization see STOPPED and give up; the library
                // hears Stopping before the manager stops.
                InitializationCompleteEvent.Set();
                // The stopping callback runs on another thread so that the message reader is not
                // held up.
                CrestronInvoke.BeginInvoke(state =>
                {
                    try
                    {
                        ProgramEventCallback(state);
                    }
                    catch (Exception e)
                    {
                        Logger.Exception("SIMPL+: program stopping event", e);
                    }
                    finally
                    {
                        // Clearing the flag in finally ends the constructor's loop and the read
                        // loop even when the callback throws.
                        m_bManagerRunning = false;
                    }
                }, new ProgramStatusEventArgs(eProgramStatusEventType.Stopping));
            }
        }

        /// <summary>
        /// Every header field is a 4-byte int. The message is sized by the caller, who writes any
        /// further header fields before it is sent.
        /// </summary>
        private static byte[] NewMessage(int type, int size, uint symbol, SignalType_e signalType, uint join, int value)
        {
            byte[] message = new byte[size];
            WriteInt(message, MsgLenOffset, size);
            WriteInt(message, MsgTypeOffset, type);
            WriteInt(message, MSG_SYMBOL_OFFSET, (int)symbol);
            WriteInt(message, MSG_SIGNAL_TYPE_OFFSET, (int)signalType);
            WriteInt(message, MSG_JOIN_OFFSET, (int)join);
            WriteInt(message, MSG_VALUE_OFFSET, value);
            return message;
        }

        private static byte[] AppendPayload(byte[] message, byte[] payload)
        {
            byte[] result = new byte[message.Length + payload.Length];
            Buffer.BlockCopy(message, 0, result, 0, message.Length);
            Buffer.BlockCopy(payload, 0, result, message.Length, payload.Length);
            // The length field is rewritten to cover the appended payload.
            WriteInt(result, MsgLenOffset, result.Length);
            return result;
        }

        private static void WriteInt(byte[] message, int offset, int value)
        {
            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, message, offset, 4);
        }

        private static string ReadString(byte[] data, int length)
        {
            // The byte count is capped at what actually arrived after the header and floored at 0.
            // For example, a header claiming 10 bytes when 6 arrived reads 6.
            int count = Math.Min(BitConverter.ToInt32(data, MSG_STRING_LENGTH_OFFSET), length - SPLUS_DATA_PACKET_STRING_OFFSET);
            Encoding encoding = BitConverter.ToInt32(data, MSG_ENCODING_OFFSET) == (int)CrestronStringEncoding.eEncodingUTF16
                ? Encoding.Unicode : Encoding.GetEncoding(SplusInterfaceConstants.CODE_PAGE_TO_USE);
            return encoding.GetString(data, SPLUS_DATA_PACKET_STRING_OFFSET, Math.Max(0, count));
        }

        private static RAMP_INFO BytesToRamp(byte[] data, int offset)
        {
            // The array is pinned so that its address stays fixed while the structure is copied
            // out of it.
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return (RAMP_INFO)Marshal.PtrToStructure(handle.AddrOfPinnedObject() + offset, typeof(RAMP_INFO));
            }
            finally
            {
                handle.Free();
            }
        }
        #endregion
    }

    /// <summary>
    /// Parameters of an NVRAM clear request (blocks to clear, free them, flush).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NVRAM_CLEAR_PARAM
    {
        /// <summary>
        /// Sequential layout keeps these four 32-bit fields in this declared order when marshaled.
        /// </summary>
        public uint BeginBlock;
        public uint NumBlocks;
        public uint FreeMemory;
        public uint Flush;
    }
}
