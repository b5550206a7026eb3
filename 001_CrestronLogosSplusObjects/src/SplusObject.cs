/*
 * Runtime base for one script module instance. It keeps the module's inputs, outputs and
 * parameters in dictionaries keyed by join number, applies incoming signals to them through
 * SendSignal, spawns a thread for each event wrapper, and pushes outgoing values to the host. The
 * host constructs the object, assigns the delegate fields, then calls Initialize, which runs the
 * derived hook and spawns FunctionMain. Worker threads register an execution context in a
 * SplusThreadStartCode variant and drop it in ObjectFinallyHandler; host queries block on events
 * that the response handlers set. File calls work per thread, between StartFileOperations and
 * EndFileOperations.
 */
namespace Crestron.Logos.SplusObjects
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;
	using System.Threading;
	using Crestron.SimplSharp;
	using Crestron.Infrastructure;
	using Crestron.Infrastructure.SMTP;
	using Crestron.Logos.SplusLibrary;
	using Microsoft.Win32;
	using CCriticalSection = Crestron.Infrastructure.CCriticalSection;
	using Program0HiddenDirAndFileSystemHandling = Crestron.SimplSharp.CrestronIO.Program0HiddenDirAndFileSystemHandling;

	using Crestron.Logos;

	/// <summary>
	/// All state belongs to the instance except TCPAndUDPServerRcvThreadPriority, which is static
	/// and is rewritten each time a constructor finds its registry key, so the last constructed
	/// object decides its value.
	/// </summary>
	public class SplusObject : ISplusObject
	{
		private const int SPLUS_SUCCESS = 0;
		private const int SPLUS_QUEUE_EMPTY = -45;
		private const int MAX_SPLUS_FILE_BUF_SIZE_FOR_RW = 4194304;
		/// <summary>
		/// Size in bytes of one dimension prefix in a serialized array. A one-dimensional array
		/// carries one prefix (its element count) and a two-dimensional array carries two (rows,
		/// then columns). WriteArray subtracts one prefix per dimension from the byte count it
		/// reports, and the array deserializers skip this many bytes per dimension before copying
		/// elements.
		/// </summary>
		private const short SPLUS_NUM1D_XTRABYTES = 4;
        /// <summary>
        /// Callback type for CreateWait; the method is wrapped in a TimerCallback, so it receives
        /// whatever state object the Wait passes when it fires.
        /// </summary>
        public delegate void WaitFunction(Object stateInfo);
        public const int SPLUS_INITIAL_PRIORITY = 150;
        public const int SPLUS_REPRIORITY_SCHEDULER_PRIORITY = 149;
        public const int SPLUS_MANAGER_APP_INITIAL_PRIORITY = 151;
        public const int SPLUS_MANAGER_APP_INITIAL_PRIORITY_DIFF_FROM_LOGIC_BASE_PRIORITY = 4;
        /// <summary>
        /// When the runtime is Mono or .NET, the constructor stores this value as the static
        /// receive-thread priority instead of reading DefaultPriority from the registry.
        /// </summary>
        public const int SPLUS_MANAGER_RCV_THREAD_PRIORITY_ABOVE_SPLUS_INITIAL_PRIORITY = 3;
        public const int SPLUS_NVRAM_THREAD_PRIORITY_ABOVE_SPLUS_INITIAL_PRIORITY = 10;
        public const int SPLUS_FINAL_PRIORITY = 255;
        public const int SPLUS_LOGIC_ENGINE_PRIORITY = 155;
        public const ulong SPLUS_THREAD_QUANTUM_100ns = 150000;
        public const int SPLUS_SCHEDULER_THREAD_SLEEPTIME_MS = 10;
        /// <summary>
        /// Default for m_iBufferReadyEventShortTimeOut; the constructor replaces it with the
        /// registry value when the system key exists.
        /// </summary>
        public const short BUFFER_READY_WAIT_SHORT_TIMEOUT_MS = 120; 
        /// <summary>
        /// Default for m_iBufferReadyEventLongTimeOut, replaced the same way as the short timeout
        /// when the system key exists.
        /// </summary>
        public const short BUFFER_READY_WAIT_LONG_TIMEOUT_MS = 10000; 
        /// <summary>
        /// Allocates the handle numbers returned by FileOpenGeneral. FileClose and a failed open
        /// hand the number back through ReleaseSpecifiedFileHandle.
        /// </summary>
        private FileHandleStorage _fileHandleStorage;
        public String ModuleName { get { return m_sModuleName; } }
        public String InstanceName { get { return m_sInstanceName; } }
        /// <summary>
        /// Set only by LogicStatusChange. The SourceCodeLine setter reads it to block on pause and
        /// abort on stop, and WaitForInitializationComplete polls it.
        /// </summary>
        private SPLUS_INTERFACE_LOGIC_STATUS_ENUM m_eLogicStatus;
        /// <summary>
        /// Shared fallback line number. The getter returns it for threads that have no entry in
        /// m_ThreadList, and the setter always writes it.
        /// </summary>
        private int m_iSourceCodeLine;
        /// <summary>
        /// Maps each running module thread to its execution context. Any access must hold
        /// m_ThreadListCriticalSection, because handler, wait, socket and main threads add and
        /// remove entries concurrently.
        /// </summary>
        private Dictionary<Thread, SplusExecutionContext> m_ThreadList;

        /// <summary>
        /// Restores the NVRAM structure from a host-supplied byte array starting at nvramOffset.
        /// When NVRAM is null nothing happens, and the byte count reported back through s is
        /// discarded.
        /// </summary>
        public void ConvertByteArrToNVStruct(byte[] inputArray)
        {
			int s = 0;
            if(this.NVRAM != null)
			{
				NVRAM.ConvertFromByteArray(inputArray, (int)nvramOffset, true, false, ref s);
			}
        }
        /// <summary>
        /// Mirror of ConvertByteArrToNVStruct: serializes NVRAM into the caller's array at
        /// nvramOffset, and does nothing when NVRAM is null.
        /// </summary>
        public void ConvertNVStructToByteArr(ref byte[] array)
        {
			int s = 0;
			if(this.NVRAM != null)
			{
				NVRAM.ConvertToByteArray(ref array, nvramOffset, true, false, ref s);
			}        
        }

        /// <summary>
        /// Public lock for m_ThreadList. ObjectFinallyHandler, the start-code methods and the
        /// SourceCodeLine getter all take it before touching the dictionary.
        /// </summary>
        public CCriticalSection m_ThreadListCriticalSection;
        private String m_sModuleName;
        private String m_sInstanceName;
        private String m_sReferenceID;
        /// <summary>
        /// Assigned in Initialize. SetOutputValue stamps it on every outgoing signal, and it is the
        /// first argument of every SendLogicQuery call, so the host can tell which module sent the
        /// message.
        /// </summary>
        private uint m_uiSymbolNumber;
        /// <summary>
        /// Updated by the Update* methods whenever an incoming signal reports a nonzero
        /// LastModified; a zero leaves the previous index in place.
        /// </summary>
        private int m_iLastModifiedArrayIndex;
        private Boolean m_bEthernetEnabled;
        private Boolean m_ShowExtraEnabled;
        private uint m_appNumber;
        private string m_ProductName;
        private string m_FriendlyName;
        private Boolean m_IsKeepAliveEnabled;
        private Boolean m_bInGovtSecureMode;

        public bool IsEthernetEnabled
        {
            get { return m_bEthernetEnabled; }
            set { m_bEthernetEnabled = value; }
        }
        public bool IsShowExtraEnabled
        {
            get { return m_ShowExtraEnabled; }
            set { m_ShowExtraEnabled = value; }
        }

        public uint AppNumber
        {
            get { return m_appNumber; }
            set { m_appNumber = value; }
        }

        public string ProductName
        {
            get { return m_ProductName; }
            set { m_ProductName = value; }
        }
        public string FriendlyName
        {
            get { return m_FriendlyName; }
            set { m_FriendlyName = value; }
        }
        public Boolean IsKeepAliveEnabled
        {
            get { return m_IsKeepAliveEnabled; }
            set { m_IsKeepAliveEnabled = value; }
        }
        public Boolean InSecureGovtMode
        {
            get { return this.m_bInGovtSecureMode; }
            set { this.m_bInGovtSecureMode = value; }
        }

        public AutoResetEvent m_AnalogOutputWaitForQueryResponseEvent;
        /// <summary>
        /// Serializes IsSignalDefinedCommon, so only one query at a time waits on the shared
        /// m_QueryResponse event; without it, two waiters could wake on each other's answer.
        /// </summary>
        public CCriticalSection m_AnalogOutputOrIsSignalDefinedCanSendQuery;
        public CrestronStringEncoding InheritedStringEncoding;
        /// <summary>
        /// When true, Initialize applies m_tmpParameterDataList through InitializeSplusParameters.
        /// When false, SplusFunctionMainStartCode asks each parameter to fetch its own value
        /// instead.
        /// </summary>
        public Boolean m_bParameterFileUsed;
        public List<parameterDataFound> m_tmpParameterDataList;
        /// <summary>
        /// Active waits keyed by name, guarded by m_WaitListCS; a name can be registered only once
        /// at a time.
        /// </summary>
        public Dictionary<string, Wait> m_WaitList;
        public CCriticalSection m_WaitListCS;
        /// <summary>
        /// This and the following five dictionaries hold the module's signals keyed by join number.
        /// The Update* methods and HandleQueryResponse index them directly, so an unknown join
        /// raises KeyNotFoundException.
        /// </summary>
        public Dictionary<UInt32, DigitalInput> m_DigitalInputList;
        public Dictionary<UInt32, AnalogInput> m_AnalogInputList;
        public Dictionary<UInt32, StringInput> m_StringInputList;
        public Dictionary<UInt32, DigitalOutput> m_DigitalOutputList;
        public Dictionary<UInt32, AnalogOutput> m_AnalogOutputList;
        public Dictionary<UInt32, StringOutput> m_StringOutputList;
        /// <summary>
        /// Parameters keyed by join number. Integer and string parameter signals share this one
        /// dictionary.
        /// </summary>
        public Dictionary<UInt32, ISplusParameter> m_ParameterList;
        /// <summary>
        /// One FileUser per thread that called StartFileOperations, guarded by
        /// m_FileUserListProtectionCS; it holds that thread's open files, current directory and
        /// search list.
        /// </summary>
        public Dictionary<Thread, FileUser> m_FileUserList;
        public CCriticalSection m_FileUserListProtectionCS;
        public List<SocketInfo> m_SocketList;
        /// <summary>
        /// Static and written by every constructor that finds its registry key, so all instances
        /// see the value from the most recent construction.
        /// </summary>
        public static int TCPAndUDPServerRcvThreadPriority { get; private set;}
        /// <summary>
        /// Auto-reset event for signal-defined queries. IsSignalDefinedCommon resets it before
        /// sending and waits on it; HandleQueryResponse sets it after every response except
        /// end-of-query.
        /// </summary>
        protected AutoResetEvent m_QueryResponse;
        /// <summary>
        /// Manual-reset gate: closed while logic is paused and open otherwise, so the
        /// SourceCodeLine setter blocks paused threads on it.
        /// </summary>
        private ManualResetEvent m_LogicResumed;
        /// <summary>
        /// Set when the host sends the end-of-query response. Nothing shown here resets it, so it
        /// stays set for the life of the object.
        /// </summary>
        public ManualResetEvent m_InitialQueryComplete;
        /// <summary>
        /// The host assigns this and the following delegate fields before Initialize. Most are
        /// invoked without a null check, so an unassigned delegate throws NullReferenceException at
        /// its first use.
        /// </summary>
        public SendLogicQueryFunction SendLogicQuery;
        public LoadModuleKeepAliveHandler ModuleKeepAlive;
        public SpawnThreadHandler SpawnThread;
        public SpawnSocketThreadHandler SpawnSocketThread;
        public IncreasePriorityHandler IncreaseThreadPriority;
        public DecreasePriorityHandler DecreaseThreadPriority;
        public ThreadExecutionDonePriorityHandler ThreadExecutionDoneHandler;
        public SpawnFunctionMainThreadHandler SpawnFunctionMainThread;
        public SpawnGatherAsyncHandler SpawnGatherAsync;
        internal SimplSharp.MatchCriteria.MatchCriteriaTimeoutHandler SpawnGatherAsyncTimeout;
        public IncrementOrDecrementSmartThreadCount IncrementOrDecrementSmartThreadPool;
        public SendCommandToAndWaitForResponseFromTransportFunction SendAndWaitCommandToTransportFunction;
        /// <summary>
        /// Event-statement wrappers. Every digital, analog or string input update spawns one thread
        /// per wrapper whose CheckForReentry passes, whichever join changed.
        /// </summary>
        public List<InputChangeHandlerWrapper> OnEventStatement;
        public event OutputChangeHandler OnOutputChange;
        /// <summary>
        /// Raised once from Initialize with this object; subscribing is what marks the object ready
        /// for NVRAM operations.
        /// </summary>
        public event UpdateNVRAMHandler OnNVRAMChange;
		public bool m_bIsGovtModeEnabled;
        public int iNumExternalEthernetInterfaces;
        public int iNumInternalEthernetInterfaces;

        #region For Govt Secure Mode Compliance
        #region NVRAM
        /// <summary>
        /// Byte offset at which NVRAM serialization starts in the host's array, used by both NV
        /// conversion methods.
        /// </summary>
        public uint nvramOffset;
        public SplusStructureBase NVRAM = null;
        /// <summary>
        /// Becomes true only inside Initialize, and only when an OnNVRAMChange handler is attached.
        /// </summary>
        public bool IsObjectReadyForNVOps = false;
        #endregion
        #endregion
        #region For Device Id/String APIs
        private int m_iBufferReadyEventShortTimeOut = BUFFER_READY_WAIT_SHORT_TIMEOUT_MS;
        private int m_iBufferReadyEventLongTimeOut = BUFFER_READY_WAIT_LONG_TIMEOUT_MS;
        public int BufferReadyEventShortTimeOut { get { return m_iBufferReadyEventShortTimeOut; } }
        public int BufferReadyEventLongTimeOut { get { return m_iBufferReadyEventLongTimeOut; } }
        #endregion
        /// <summary>
        /// Captures identity and encoding, allocates every collection and lock, then reads optional
        /// overrides from two registry keys. A missing key or value leaves the built-in defaults in
        /// place.
        /// </summary>
        public SplusObject(String InstanceName, String ReferenceID, CrestronStringEncoding defaultStringEncoding)
        {
            m_sInstanceName = InstanceName;
            m_sReferenceID = ReferenceID;
            m_bParameterFileUsed = false;
            m_iSourceCodeLine = 0;
            m_ThreadList = new Dictionary<Thread, SplusExecutionContext>();
            m_ThreadListCriticalSection = new CCriticalSection();
            m_uiSymbolNumber = 0;
            m_iLastModifiedArrayIndex = 0;
            m_WaitListCS = new CCriticalSection();
            m_WaitList = new Dictionary<string, Wait>();
            m_DigitalInputList = new Dictionary<UInt32, DigitalInput>();
            m_AnalogInputList = new Dictionary<UInt32, AnalogInput>();
            m_StringInputList = new Dictionary<UInt32, StringInput>();
            m_DigitalOutputList = new Dictionary<UInt32, DigitalOutput>();
            m_AnalogOutputList = new Dictionary<UInt32, AnalogOutput>();
            m_StringOutputList = new Dictionary<UInt32, StringOutput>();
            m_ParameterList = new Dictionary<UInt32, ISplusParameter>();
            m_FileUserList = new Dictionary<Thread, FileUser>();
            m_FileUserListProtectionCS = new CCriticalSection();
            m_SocketList = new List<SocketInfo>();
            OnEventStatement = new List<InputChangeHandlerWrapper>();
            // Created unsignaled so the first IsSignalDefinedCommon wait blocks until a real
            // response arrives.
            m_QueryResponse = new AutoResetEvent(false);
            // Starts closed. A thread that updates SourceCodeLine before LogicStatusChange is
            // first called would block only if the status were already PAUSED.
            m_LogicResumed = new ManualResetEvent(false);
            m_InitialQueryComplete = new ManualResetEvent(false);
			this._fileHandleStorage = new FileHandleStorage();
            m_appNumber = 0;
            InheritedStringEncoding = defaultStringEncoding;


            m_AnalogOutputWaitForQueryResponseEvent   = null; 
            m_AnalogOutputOrIsSignalDefinedCanSendQuery = new CCriticalSection();
            // Called once per constructed instance.
            DirectSocketUDPServerDataBase.InitializeLogicUDPServerDataBase();

            RegistryKey hklm = null;
            // Stays false when the registry key is missing. When the key exists but the value is
            // absent, the default 1 converts to true.
            m_IsKeepAliveEnabled = false;//By default keep-alive should be false

            try
            {
                hklm = Registry.LocalMachine.OpenSubKey(@"Crestron\Start\CIPCommandProcessor\");
                if (hklm != null)
                {
                    // On Mono or .NET the fixed constant 3 is used; otherwise the registry
                    // DefaultPriority value is read, falling back to 140.
                    if(InitialParametersClass.IsRunningOnMonoOrDotNet()){
                        TCPAndUDPServerRcvThreadPriority = SPLUS_MANAGER_RCV_THREAD_PRIORITY_ABOVE_SPLUS_INITIAL_PRIORITY;
                    } else {
                        TCPAndUDPServerRcvThreadPriority =  Convert.ToInt32(hklm.GetValue("DefaultPriority", 140));
                    }
                    m_IsKeepAliveEnabled = Convert.ToBoolean(hklm.GetValue("KeepAliveEnabled", 1));
                }
            }
            finally
            {
                if (hklm != null)
                    hklm.Close();
            }
            #region For Device Id/String APIs
            try
            {
                // Cleared so that, if the second OpenSubKey throws, the following finally does not
                // call Close again on the key already closed above.
                hklm = null;
                hklm = Registry.LocalMachine.OpenSubKey(@"Crestron\System\");
                if (hklm != null)
                {
                    // Values are read as objects and converted, so absent values fall back to 120
                    // ms and 10000 ms. Non-numeric text would make Convert.ToInt32 throw out of
                    // the constructor.
                    m_iBufferReadyEventShortTimeOut = Convert.ToInt32(hklm.GetValue("SPLUSBufferReadyEventTimeOut", BUFFER_READY_WAIT_SHORT_TIMEOUT_MS));
                    m_iBufferReadyEventLongTimeOut = Convert.ToInt32(hklm.GetValue("SPLUSBufferReadyEventLongTimeOut", BUFFER_READY_WAIT_LONG_TIMEOUT_MS));
                    // Defaults are 0 external and 1 internal interfaces when the values are
                    // absent. When the whole key is missing both fields keep the int default of 0.
                    iNumExternalEthernetInterfaces = Convert.ToInt32(hklm.GetValue("NumExternalIFs", 0));
                    iNumInternalEthernetInterfaces = Convert.ToInt32(hklm.GetValue("NumEthernetDevices",1));
                }
            }
            finally
            {
                if (hklm != null)
                    hklm.Close();
            }

            #endregion
        }

        /// <summary>
        /// Runs the full initializer, including spawning the main thread.
        /// </summary>
        public void Initialize(uint SymbolNumber, String ModuleName, String InstanceName, String ReferenceID)
        {
            // call the overloaded version with a default
            // value of false to let the simple initializer
            // know that this is not a static module initializer
            Initialize(SymbolNumber, ModuleName, InstanceName, ReferenceID, false);

        }

        /// <summary>
        /// The order matters: identity first, then the derived LogosSplusInitialize that registers
        /// joins, then parameter values, then the NVRAM handler, and only then the main thread.
        /// That way FunctionMain starts with every dictionary populated. The module name is reduced
        /// to its bare file name, so a path such as dir\Mod.dll becomes Mod.
        /// </summary>
        public void Initialize(uint SymbolNumber, String ModuleName, String InstanceName, String ReferenceID, Boolean fromUtility)
        {
            m_sModuleName = Path.GetFileNameWithoutExtension(ModuleName);
            m_uiSymbolNumber = SymbolNumber;
            m_sInstanceName = InstanceName;
            m_sReferenceID = ReferenceID;
            LogosSplusInitialize();
            // m_tmpParameterDataList must already be filled when the flag is true, because
            // InitializeSplusParameters enumerates it without a null check.
            if (m_bParameterFileUsed) { InitializeSplusParameters(); }
            if (OnNVRAMChange != null)
            {
                OnNVRAMChange(this);
                // Set after the handler returns, so code inside the handler still sees the object
                // as not ready.
                IsObjectReadyForNVOps = true;
            }
            if (!fromUtility)
            {
                // we want to be done with almost all the
                // init activities before spanwing the logic thread
                // because this is the last opportunity to
                // increase this module's thread priority
                // above LogicThreadPriority which will ensure
                // that the function's main thread will exceed
                // other driver/system threads in priority and
                // effectively get the ball rolling (S# function #1)
                IncrementOrDecrementSmartThreadPool(true);//to let threadpool know that we need a thread from new pool rather than reusing threads.
                // The pool count is raised twice in total before the main thread is spawned.
                IncrementOrDecrementSmartThreadPool(true);
                // The spawned thread enters FunctionMain; this call does not wait for it.
                SpawnFunctionMainThread(this.FunctionMain);
            }
        }
        /// <summary>
        /// Copies stored parameter values onto the registered parameters by join number. Entries
        /// whose join has no registered parameter are skipped silently, and it also sets the
        /// parameter-file flag so later logic treats values as supplied.
        /// </summary>
        public void InitializeSplusParameters()
        {
            ISplusParameter parameterObj;
            m_bParameterFileUsed = true;

            foreach (parameterDataFound tmpObj in m_tmpParameterDataList)
            {
                if (m_ParameterList.TryGetValue(tmpObj.joinNumber, out parameterObj))
                {
                    parameterObj.UpdateValue(tmpObj);
                }
            }
        }
        /// <summary>
        /// Empty hook for derived classes; nothing shown here calls it.
        /// </summary>
        public virtual void LogosSimplSharpInitialize() { }
        /// <summary>
        /// Empty hook that Initialize calls before anything else that depends on registered joins.
        /// Derived modules override it to fill the signal dictionaries.
        /// </summary>
        public virtual void LogosSplusInitialize() { }
        /// <summary>
        /// Entry point of the module's main thread. The start code registers the thread context and
        /// sends the end-of-query message; any exception goes to ObjectCatchHandler;
        /// ObjectFinallyHandler always removes the context and closes the thread's files. The
        /// argument is returned unchanged.
        /// </summary>
        public virtual object FunctionMain(object Junk)
        {
            try
            {
                SplusFunctionMainStartCode();
            }

            // this is like "catch all exceptions". 
            catch (Exception e)
            {
                ObjectCatchHandler(e);
            }
            finally
            {
                ObjectFinallyHandler();
            }
            return Junk;//To avoid build errors
        }
        /// <summary>
        /// Reports the line of the calling thread: the per-thread context when one is registered,
        /// otherwise the shared field. Writing it doubles as the pause and stop checkpoint for
        /// module code.
        /// </summary>
        public int SourceCodeLine
        {
            get
            {
                int returnVal;
                try
                {
                    SplusExecutionContext tempHolder;
                    // check to see if this was a function main thread.
                    // if it is, pull out information from the context stored.
                    // if not, just return the thread's namespace-wide variable.
                    m_ThreadListCriticalSection.Enter();
                    try
                    {
                        // Only the lookup runs under the lock; the value is read from the context
                        // after the lock is released.
                        m_ThreadList.TryGetValue(Thread.CurrentThread, out tempHolder);
                    }
                    finally
                    {
                        m_ThreadListCriticalSection.Leave();
                    }
                    if (tempHolder != null)
                    {
                        returnVal = tempHolder.SourceCodeLine;
                    }
                    else
                    {
                        returnVal = m_iSourceCodeLine;
                    }
                }
                catch (KeyNotFoundException)
                {
                    returnVal = m_iSourceCodeLine;
                }
                return returnVal;
            }
            set
            {
                // The setter writes only the shared field, not the thread's context.
                m_iSourceCodeLine = value;
                if (m_eLogicStatus == SPLUS_INTERFACE_LOGIC_STATUS_ENUM.SPLUS_INTERFACE_LOGIC_PAUSED)
                {
                    // Blocks indefinitely until LogicStatusChange leaves the PAUSED state and
                    // opens the gate.
                    m_LogicResumed.WaitOne();
                }
                if (m_eLogicStatus == SPLUS_INTERFACE_LOGIC_STATUS_ENUM.SPLUS_INTERFACE_LOGIC_STOPPED)
                {
                    // Stopping is done by aborting the calling thread. ObjectCatchHandler
                    // deliberately does not log ThreadAbortException, and the finally handler
                    // still cleans up.
                    Thread.CurrentThread.Abort();
                }
            }
        }
        /// <summary>
        /// Index of the array element named by the most recent input update, read by module code
        /// after an event fires.
        /// </summary>
        public int LastModifiedArrayIndex
        {
            get
            {
                return m_iLastModifiedArrayIndex;
            }
            set
            {
                m_iLastModifiedArrayIndex = value;
            }
        }
        public UInt32 SymbolNumber
        {
            get
            {
                return m_uiSymbolNumber;
            }
        }
        /// <summary>
        /// Applies a digital update to the input with the signal's join number, records the
        /// modified array index, then starts every event handler. An unknown join throws from the
        /// dictionary indexer, is logged, and skips both the index update and the handlers.
        /// </summary>
        public void UpdateDigital(SignalEventArgs SigInfo)
        {
            DigitalInput SigRef;
            SignalEventArgs tempSigEventArgs;
            string errString;
            try
            {
                // find the object whose join number matches sigInfo.m_uiJoinNumber
                SigRef = m_DigitalInputList[SigInfo.m_uiJoinNumber];

                if (SigRef != null)
                {
                    SigRef.UpdateInputValue(SigInfo);
                }

                // set the array index in which the modified array was detected.
                if (SigInfo.LastModified != 0)
                {
                    // Zero means the signal names no array element, so the previous index is kept.
                    m_iLastModifiedArrayIndex = SigInfo.LastModified;
                }

                if (OnEventStatement.Count > 0)
                {
                    foreach (InputChangeHandlerWrapper localEvtHandler in OnEventStatement)
                    {
                        if (localEvtHandler.CheckForReentry())
                        {
                            // The copy carries the wrapper, so
                            // ObjectFinallyHandler(SignalEventArgs) can clear that wrapper's busy
                            // flag when the spawned handler ends.
                            tempSigEventArgs = new SignalEventArgs(SigInfo, localEvtHandler);
                            // Spawns through the signal owner's SpawnThread delegate rather than
                            // this object's.
                            SigInfo.m_owner.SpawnThread(localEvtHandler.m_localDelegate, tempSigEventArgs);
                        }
                    }
                }
            }
            catch (KeyNotFoundException e)
            {
                errString = String.Format("Received Exception: {0}", e);
                Error(errString);
            }
        }

        /// <summary>
        /// Analog counterpart of UpdateDigital, with the same lookup, index and handler behavior.
        /// </summary>
        public void UpdateAnalog(SignalEventArgs SigInfo)
        {
            AnalogInput SigRef;
            SignalEventArgs tempSigEventArgs;
            string errString;
            try
            {
                // find the object whose join number matches sigInfo.m_uiJoinNumber
                SigRef = m_AnalogInputList[SigInfo.m_uiJoinNumber];

                if (SigRef != null)
                {
                    SigRef.UpdateInputValue(SigInfo);
                }

                // set the array index in which the modified array was detected.
                if (SigInfo.LastModified != 0)
                {
                    m_iLastModifiedArrayIndex = SigInfo.LastModified;
                }

                if (OnEventStatement.Count > 0)
                {
                    foreach (InputChangeHandlerWrapper localEvtHandler in OnEventStatement)
                    {
                        if (localEvtHandler.CheckForReentry())
                        {
                            tempSigEventArgs = new SignalEventArgs(SigInfo, localEvtHandler);
                            SigInfo.m_owner.SpawnThread(localEvtHandler.m_localDelegate, tempSigEventArgs);
                        }
                    }
                }
            }
            catch (KeyNotFoundException e)
            {
                errString = String.Format("Received Exception: {0}", e);
                Error(errString);
            }
        }

        /// <summary>
        /// String counterpart of UpdateDigital.
        /// </summary>
        public void UpdateString(SignalEventArgs SigInfo)
        {
            StringInput SigRef;
            SignalEventArgs tempSigEventArgs;
            string errString;
            try
            {
                // find the object whose join number matches sigInfo.m_uiJoinNumber
                SigRef = m_StringInputList[SigInfo.m_uiJoinNumber];

                // The input is cast to CrestronString so that type's comparison against a null
                // string is used instead of a plain reference test.
                if ((CrestronString)SigRef != (string)null)
                {
                    SigRef.UpdateInputValue(SigInfo);
                }

                // set the array index in which the modified array was detected.
                if (SigInfo.LastModified != 0)
                {
                    m_iLastModifiedArrayIndex = SigInfo.LastModified;
                }

                if (OnEventStatement.Count > 0)
                {
                    foreach (InputChangeHandlerWrapper localEvtHandler in OnEventStatement)
                    {
                        if (localEvtHandler.CheckForReentry())
                        {
                            tempSigEventArgs = new SignalEventArgs(SigInfo, localEvtHandler);
                            SigInfo.m_owner.SpawnThread(localEvtHandler.m_localDelegate, tempSigEventArgs);
                        }
                    }
                }
            }
            catch (KeyNotFoundException e)
            {
                errString = String.Format("Received Exception: {0}", e);
                Error(errString);
            }
        }

        /// <summary>
        /// Integer and string parameter updates both arrive here. There is no null check on the
        /// stored parameter, and an unknown join is logged like the input updates.
        /// </summary>
        public void UpdateParameter(SignalEventArgs SigInfo)
        {
            try
            {
                // find the object whose join number matches sigInfo.m_uiJoinNumber
                ISplusParameter SigRef = m_ParameterList[SigInfo.m_uiJoinNumber];

                SigRef.UpdateValue(SigInfo);
            }

            catch (KeyNotFoundException e)
            {
                String errString = String.Format("Received Exception: {0}", e);
                Error(errString);
            }
        }

        /// <summary>
        /// Host-initiated write of an analog output's value, for instance the value behind an
        /// output the module itself drives. It spawns no handlers.
        /// </summary>
        public void UpdateAnalogOutput(SignalEventArgs SigInfo)
        {
            try
            {
                AnalogOutput tempOutput;
                tempOutput = m_AnalogOutputList[SigInfo.m_uiJoinNumber];
                if (tempOutput != null)
                {
                    tempOutput.UpdateOutputValue(SigInfo);
                }
            }

            catch (KeyNotFoundException e)
            {
                String errString = String.Format("Received Exception: {0}", e);
                Error(errString);
            }
        }

        /// <summary>
        /// Delivers the host's answer to a ramp request on an analog output. The info is copied
        /// before the event is set, so the thread blocked in a ramp function reads the new data
        /// when it wakes.
        /// </summary>
        public void UpdateOutputRamp(SignalEventArgs SigInfo)
        {
            try
            {
                AnalogOutput tempOutput;
                tempOutput = m_AnalogOutputList[SigInfo.m_uiJoinNumber];
                if (tempOutput != null)
                {
                    tempOutput.m_rampInfo.CopyFrom(SigInfo.m_rampInfo);
                    // The event exists only after a ramp function has run for this output; before
                    // that the info is stored and nobody is woken.
                    if (tempOutput.m_RampInfoReceivedEvent != null)
                    {
                        tempOutput.m_RampInfoReceivedEvent.Set();
                    }
                }
            }

            catch (KeyNotFoundException e)
            {
                String errString = String.Format("UpdateOutputRamp - Received Exception: {0}", e);
                Error(errString);
            }
        }

        /// <summary>
        /// Input-side counterpart of UpdateOutputRamp, waking a ramp function blocked on an analog
        /// input.
        /// </summary>
        public void UpdateInputRamp(SignalEventArgs SigInfo)
        {
            try
            {
                AnalogInput tempInput;
                tempInput = m_AnalogInputList[SigInfo.m_uiJoinNumber];
                if (tempInput != null)
                {
                    tempInput.m_rampInfo.CopyFrom(SigInfo.m_rampInfo);
                    if (tempInput.m_RampInfoReceivedEvent != null)
                    {
                        tempInput.m_RampInfoReceivedEvent.Set();
                    }
                }
            }

            catch (KeyNotFoundException e)
            {
                String errString = String.Format("UpdateInputRamp - Received Exception: {0}", e);
                Error(errString);
            }
        }

        /// <summary>
        /// Routes one host signal by type. Types not listed, such as the packet type used by
        /// SendCresnetPacket, are ignored here.
        /// </summary>
        public void SendSignal(SignalEventArgs SigInfo)
        {
            switch (SigInfo.m_eSignalType)
            {
                case SignalType_e.e_SIGNAL_TYPE_DIGITAL:
                    UpdateDigital(SigInfo);
                    break;
                case SignalType_e.e_SIGNAL_TYPE_ANALOG:
                    UpdateAnalog(SigInfo);
                    break;
                case SignalType_e.e_SIGNAL_TYPE_STRING:
                    UpdateString(SigInfo);
                    break;
                case SignalType_e.e_SIGNAL_TYPE_INTEGER_PARAMETER:
                case SignalType_e.e_SIGNAL_TYPE_STRING_PARAMETER:
                    UpdateParameter(SigInfo);
                    break;
                case SignalType_e.e_SIGNAL_TYPE_ANALOG_OUTPUT:
                    UpdateAnalogOutput(SigInfo);
                    break;
                case SignalType_e.e_SIGNAL_TYPE_RAMP:
                    // A ramp signal names its side through isRampOnOutput: exactly 1 goes to the
                    // output dictionary, any other value to the input dictionary.
                    if (SigInfo.m_rampInfo.isRampOnOutput == 1)
                    {
                        UpdateOutputRamp(SigInfo);
                    }
                    else
                    {
                        UpdateInputRamp(SigInfo);
                    }
                    break;
            }
        }

        /// <summary>
        /// Stores the host's answer to an is-defined query on the matching signal. A value of 0
        /// means not defined and any other value means defined, and the cached state is what the
        /// IsSignalDefined methods return afterwards.
        /// </summary>
        public void HandleQueryResponse(SPLUS_INTERFACE_QUERY_TYPES_ENUM queryType, SignalType_e signalType, UInt32 joinNumber, int value)
        {
            if (queryType == SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_END_OF_QUERY_RESPONSE)
            {
                // The end-of-query response only opens m_InitialQueryComplete; it does not set
                // m_QueryResponse, so it never releases a waiting IsSignalDefinedCommon.
                m_InitialQueryComplete.Set();
            }
            else
            {
                switch (signalType)
                {
                    case SignalType_e.e_SIGNAL_TYPE_DIGITAL:
                        if (queryType == SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_IS_OUTPUT_SIGNAL_DEFINED_QUERY)//output
                        {
                            DigitalOutput outputObj;

                            // Dictionary indexers are used throughout, so an unknown join throws
                            // out of this method before m_QueryResponse is set.
                            outputObj = m_DigitalOutputList[joinNumber];
                            if (value == 0)
                                outputObj.IsSignalDefined = IsSignalDefined_e.e_SIGNAL_IS_NOT_DEFINED;
                            else
                                outputObj.IsSignalDefined = IsSignalDefined_e.e_SIGNAL_IS_DEFINED;
                        }
                        else if (queryType == SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_IS_INPUT_SIGNAL_DEFINED_QUERY)//input
                        {
                            DigitalInput inputObj;

                            inputObj = m_DigitalInputList[joinNumber];
                            if (value == 0)
                                inputObj.IsSignalDefined = IsSignalDefined_e.e_SIGNAL_IS_NOT_DEFINED;
                            else
                                inputObj.IsSignalDefined = IsSignalDefined_e.e_SIGNAL_IS_DEFINED;
                        }
                        break;
                    case SignalType_e.e_SIGNAL_TYPE_ANALOG:
                        if (queryType == SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_IS_OUTPUT_SIGNAL_DEFINED_QUERY)//output
                        {
                            AnalogOutput outputObj;

                            outputObj = m_AnalogOutputList[joinNumber];
                            if (value == 0)
                                outputObj.IsSignalDefined = IsSignalDefined_e.e_SIGNAL_IS_NOT_DEFINED;
                            else
                                outputObj.IsSignalDefined = IsSignalDefined_e.e_SIGNAL_IS_DEFINED;
                        }
                        else if (queryType == SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_IS_INPUT_SIGNAL_DEFINED_QUERY)//input
                        {
                            AnalogInput inputObj;

                            inputObj = m_AnalogInputList[joinNumber];
                            if (value == 0)
                                inputObj.IsSignalDefined = IsSignalDefined_e.e_SIGNAL_IS_NOT_DEFINED;
                            else
                                inputObj.IsSignalDefined = IsSignalDefined_e.e_SIGNAL_IS_DEFINED;
                        }
                        break;
                    case SignalType_e.e_SIGNAL_TYPE_STRING:
                        if (queryType == SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_IS_OUTPUT_SIGNAL_DEFINED_QUERY)//output
                        {
                            StringOutput outputObj;

                            outputObj = m_StringOutputList[joinNumber];
                            if (value == 0)
                                outputObj.IsSignalDefined = IsSignalDefined_e.e_SIGNAL_IS_NOT_DEFINED;
                            else
                                outputObj.IsSignalDefined = IsSignalDefined_e.e_SIGNAL_IS_DEFINED;
                        }
                        else if (queryType == SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_IS_INPUT_SIGNAL_DEFINED_QUERY)//input
                        {
                            StringInput inputObj;

                            inputObj = m_StringInputList[joinNumber];
                            if (value == 0)
                                inputObj.IsSignalDefined = IsSignalDefined_e.e_SIGNAL_IS_NOT_DEFINED;
                            else
                                inputObj.IsSignalDefined = IsSignalDefined_e.e_SIGNAL_IS_DEFINED;
                        }
                        break;
                    case SignalType_e.e_SIGNAL_TYPE_INTEGER_PARAMETER:
                    case SignalType_e.e_SIGNAL_TYPE_STRING_PARAMETER:
                        if (queryType == SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_IS_INPUT_SIGNAL_DEFINED_QUERY)//input
                        {
                            ISplusParameter param;

                            param = m_ParameterList[joinNumber];
                            if (value == 0)
                                param.IsSignalDefined = IsSignalDefined_e.e_SIGNAL_IS_NOT_DEFINED;
                            else
                                param.IsSignalDefined = IsSignalDefined_e.e_SIGNAL_IS_DEFINED;
                        }
                        else if (m_ShowExtraEnabled)
                        {
                            ISplusParameter param;

                            param = m_ParameterList[joinNumber];
                            param.HandleQueryError(value);
                        }

                        break;
                }
                // Set for every non-end response, including signal types the switch does not
                // handle, so the waiting query always resumes once an answer arrives.
                m_QueryResponse.Set();
            }
        }

        /// <summary>
        /// Stamps this module's symbol number on the signal and hands it to the host. With no
        /// subscriber the value is silently dropped.
        /// </summary>
        public void SetOutputValue(SignalEventArgs Signal)
        {
            Signal.m_uiSymbolNumber = m_uiSymbolNumber;
            if(OnOutputChange != null)
            {
                OnOutputChange(Signal);
            }
        }

        /// <summary>
        /// Returns a string built from the reference ID field.
        /// </summary>
        public CrestronString GetSymbolInstanceName()
        {
            return new CrestronString(m_sReferenceID,this);
        }
        /// <summary>
        /// Returns a string built from the instance name field.
        /// </summary>
        public CrestronString GetSymbolReferenceName()
        {
            return new CrestronString(m_sInstanceName , this);
        }

        /// <summary>
        /// Inserts the program's FriendlyName directory before the last path component. With
        /// FriendlyName App01 and a backslash separator, \NVRAM\data.txt becomes
        /// \NVRAM\App01\data.txt, and data.txt becomes App01\data.txt.
        /// </summary>
        private String MakeProgramFilenameStr(String filename)
        {
            if (InitialParametersClass.IsRunningOnMonoOrDotNet())
            {
                // Backslashes become forward slashes first so that the separator search below
                // finds the last component on a Unix-style runtime.
                filename = filename.Replace("\\", "/");
            }

            int SlashIndex = filename.LastIndexOf(Path.DirectorySeparatorChar);

            // With no separator the directory is inserted at the very start; otherwise it goes
            // just after the last separator.
            if (SlashIndex < 0) SlashIndex = 0;
            else SlashIndex++;

            return (filename.Insert(SlashIndex, FriendlyName + Path.DirectorySeparatorChar));

        }
        public CrestronString MakeProgramFilename(String filename)
        {
            // Wraps the adjusted path twice, first by conversion and then by copy construction,
            // without binding the string to this module.
            return new CrestronString((CrestronString)MakeProgramFilenameStr(filename));
        }
        public CrestronString MakeProgramFilename(CrestronString filename)
        {
            return MakeProgramFilename(filename.ToString());
        }
        public CrestronString GetModelNumber()
        {
            return new CrestronString(ProductName, this);
        }
        /// <summary>
        /// Only the low 16 bits of the stored application number survive; for example 65537 becomes
        /// 1.
        /// </summary>
        public UInt16 GetProgramNumber()
        {
            return ((UInt16)m_appNumber);
        }

        /// <summary>
        /// Sends one is-defined query and blocks with no timeout until HandleQueryResponse answers.
        /// The reset must come before the send, otherwise a stale Set left by an earlier response
        /// would release this wait before the real answer is stored.
        /// </summary>
        public void IsSignalDefinedCommon(SPLUS_INTERFACE_QUERY_TYPES_ENUM queryType, SignalType_e signalType, UInt32 joinNumber)
        {
            try
            {
                m_AnalogOutputOrIsSignalDefinedCanSendQuery.Enter();
                m_QueryResponse.Reset();
                SendLogicQuery(m_uiSymbolNumber, queryType, signalType, joinNumber);
                m_QueryResponse.WaitOne();
            }
            catch (Exception e)
            {
                // A failure is only logged, so the signal keeps its UNKNOWN state and the calling
                // IsSignalDefined reports 0.
                ErrorLog.Error("Error checking if signal is defined: {0}", e.ToString());
            }
            finally
            {
                // Leave is skipped when the lock has been disposed, which happens when the object
                // is torn down while a query is pending.
                if (!m_AnalogOutputOrIsSignalDefinedCanSendQuery.Disposed) m_AnalogOutputOrIsSignalDefinedCanSendQuery.Leave();
            }
        }

        /// <summary>
        /// Queries the host only while the state is UNKNOWN; afterwards the cached answer is
        /// reused, so each signal costs at most one round trip. It returns 1 for defined and 0
        /// otherwise.
        /// </summary>
        public int IsSignalDefined(DigitalInput input)
        {
            if (input.IsSignalDefined == IsSignalDefined_e.e_SIGNAL_IS_UNKNOWN)
            {
                IsSignalDefinedCommon(SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_IS_INPUT_SIGNAL_DEFINED_QUERY, SignalType_e.e_SIGNAL_TYPE_DIGITAL, input.JoinNumber);
            }
            if (input.IsSignalDefined == IsSignalDefined_e.e_SIGNAL_IS_DEFINED)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Same caching pattern as the input version, but sends the output-signal query type.
        /// </summary>
        public int IsSignalDefined(DigitalOutput output)
        {
            if (output.IsSignalDefined == IsSignalDefined_e.e_SIGNAL_IS_UNKNOWN)
            {
                IsSignalDefinedCommon(SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_IS_OUTPUT_SIGNAL_DEFINED_QUERY, SignalType_e.e_SIGNAL_TYPE_DIGITAL, output.JoinNumber);
            }
            if (output.IsSignalDefined == IsSignalDefined_e.e_SIGNAL_IS_DEFINED)
            {
                return 1;
            }
            return 0;
        }

        public int IsSignalDefined(AnalogInput input)
        {
            if (input.IsSignalDefined == IsSignalDefined_e.e_SIGNAL_IS_UNKNOWN)
            {
                IsSignalDefinedCommon(SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_IS_INPUT_SIGNAL_DEFINED_QUERY, SignalType_e.e_SIGNAL_TYPE_ANALOG, input.JoinNumber);
            }
            if (input.IsSignalDefined == IsSignalDefined_e.e_SIGNAL_IS_DEFINED)
            {
                return 1;
            }
            return 0;
        }

        public int IsSignalDefined(AnalogOutput output)
        {
            if (output.IsSignalDefined == IsSignalDefined_e.e_SIGNAL_IS_UNKNOWN)
            {
                IsSignalDefinedCommon(SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_IS_OUTPUT_SIGNAL_DEFINED_QUERY, SignalType_e.e_SIGNAL_TYPE_ANALOG, output.JoinNumber);
            }
            if (output.IsSignalDefined == IsSignalDefined_e.e_SIGNAL_IS_DEFINED)
            {
                return 1;
            }
            return 0;
        }

        public int IsSignalDefined(StringInput input)
        {
            if (input.IsSignalDefined == IsSignalDefined_e.e_SIGNAL_IS_UNKNOWN)
            {
                IsSignalDefinedCommon(SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_IS_INPUT_SIGNAL_DEFINED_QUERY, SignalType_e.e_SIGNAL_TYPE_STRING, input.JoinNumber);
            }
            if (input.IsSignalDefined == IsSignalDefined_e.e_SIGNAL_IS_DEFINED)
            {
                return 1;
            }
            return 0;
        }

        public int IsSignalDefined(StringOutput output)
        {
            if (output.IsSignalDefined == IsSignalDefined_e.e_SIGNAL_IS_UNKNOWN)
            {
                IsSignalDefinedCommon(SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_IS_OUTPUT_SIGNAL_DEFINED_QUERY, SignalType_e.e_SIGNAL_TYPE_STRING, output.JoinNumber);
            }
            if (output.IsSignalDefined == IsSignalDefined_e.e_SIGNAL_IS_DEFINED)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Parameters are queried with the input query type and their parameter number. The four
        /// numeric parameter kinds all use the integer-parameter signal type.
        /// </summary>
        public int IsParameterDefined(UShortParameter param)
        {
            if (param.IsSignalDefined == IsSignalDefined_e.e_SIGNAL_IS_UNKNOWN)
            {
                IsSignalDefinedCommon(SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_IS_INPUT_SIGNAL_DEFINED_QUERY, SignalType_e.e_SIGNAL_TYPE_INTEGER_PARAMETER, param.ParameterNumber);
            }
            if (param.IsSignalDefined == IsSignalDefined_e.e_SIGNAL_IS_DEFINED)
            {
                return 1;
            }
            return 0;
        }

        public int IsParameterDefined(ShortParameter param)
        {
            if (param.IsSignalDefined == IsSignalDefined_e.e_SIGNAL_IS_UNKNOWN)
            {
                IsSignalDefinedCommon(SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_IS_INPUT_SIGNAL_DEFINED_QUERY, SignalType_e.e_SIGNAL_TYPE_INTEGER_PARAMETER, param.ParameterNumber);
            }
            if (param.IsSignalDefined == IsSignalDefined_e.e_SIGNAL_IS_DEFINED)
            {
                return 1;
            }
            return 0;
        }

        public int IsParameterDefined(UIntParameter param)
        {
            if (param.IsSignalDefined == IsSignalDefined_e.e_SIGNAL_IS_UNKNOWN)
            {
                IsSignalDefinedCommon(SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_IS_INPUT_SIGNAL_DEFINED_QUERY, SignalType_e.e_SIGNAL_TYPE_INTEGER_PARAMETER, param.ParameterNumber);
            }
            if (param.IsSignalDefined == IsSignalDefined_e.e_SIGNAL_IS_DEFINED)
            {
                return 1;
            }
            return 0;
        }

        public int IsParameterDefined(IntParameter param)
        {
            if (param.IsSignalDefined == IsSignalDefined_e.e_SIGNAL_IS_UNKNOWN)
            {
                IsSignalDefinedCommon(SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_IS_INPUT_SIGNAL_DEFINED_QUERY, SignalType_e.e_SIGNAL_TYPE_INTEGER_PARAMETER, param.ParameterNumber);
            }
            if (param.IsSignalDefined == IsSignalDefined_e.e_SIGNAL_IS_DEFINED)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// String parameters differ from the numeric overloads only in the signal type sent.
        /// </summary>
        public int IsParameterDefined(StringParameter param)
        {
            if (param.IsSignalDefined == IsSignalDefined_e.e_SIGNAL_IS_UNKNOWN)
            {
                IsSignalDefinedCommon(SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_IS_INPUT_SIGNAL_DEFINED_QUERY, SignalType_e.e_SIGNAL_TYPE_STRING_PARAMETER, param.ParameterNumber);
            }
            if (param.IsSignalDefined == IsSignalDefined_e.e_SIGNAL_IS_DEFINED)
            {
                return 1;
            }
            return 0;
        }

        #region Printing methods
        public void Trace(CrestronString FormatStr, params Object[] ArgList)
        {
            Trace(FormatStr.ToString(), ArgList);
        }

        /// <summary>
        /// Formats trace text for the host. Characters from any string argument after its first NUL
        /// are dropped, the program number is prefixed as a single character, and the whole line is
        /// framed by fixed marker characters before Print.
        /// </summary>
        public void Trace(string FormatStr, params Object[] ArgList)
        {

            // The program number is truncated to one byte. ASCII decoding maps bytes above 127 to
            // a question mark, so only numbers 0 to 127 survive unchanged.
            byte[] PN = { (byte)GetProgramNumber() };
            string PNStr = ASCIIEncoding.ASCII.GetString(PN, 0, 1);//To convert the one-byte char in the byte
            object[] asciiArgList = new object[ArgList.Length];
            for (int i = 0; i < ArgList.Length; i++)
            {
                // Created on every pass only to obtain the CrestronString runtime type for the
                // comparison below.
                CrestronString tmpStr = new CrestronString(20, this);
                try
                {
                    // A null argument throws here; the empty catch leaves that slot null in the
                    // formatted list instead of failing the whole trace.
                    if ((Type.GetTypeCode(ArgList[i].GetType()) == TypeCode.String) || (ArgList[i].GetType() == tmpStr.GetType()))
                    {
                       string outStr;
                       outStr = ArgList[i].ToString();
                       // For example, a buffer holding AB, a NUL and then leftover bytes prints as
                       // AB.
                       int loc = outStr.IndexOf('\0');
                       if (loc > -1)
                           outStr = outStr.Substring(0, loc);
                       asciiArgList[i] = outStr;
                    }
                    else
                    {
                        asciiArgList[i] = ArgList[i];
                    }
                }
                catch { } //eat exceptions
            }
            Print("\u00FA\u00E0" + PNStr + FormatStr + "\u00FB", asciiArgList);
        }

        public void Print(CrestronString FormatStr, params Object[] ArgList)
        {
            Print(FormatStr.Value.ToString(), ArgList);
        }

        /// <summary>
        /// Formats with String.Format, so a format string that doesn't match the arguments throws
        /// to the caller. The result goes to OnPrintEvent and is dropped when nobody subscribes.
        /// </summary>
        public void Print(string FormatStr, params Object[] ArgList)
        {
            string outputStr = string.Format(FormatStr, ArgList);
            if(OnPrintEvent != null)
            {
                OnPrintEvent(outputStr);
            }
        }
        public void MakeString(int Dest, CrestronString FormatStr, params Object[] ArgList)
        {
            MakeString(Dest, FormatStr.Value.ToString(), ArgList);
        }
        /// <summary>
        /// Destination 0 prints, 1 sends the text to the processor console, and 2 sends it as a
        /// network packet. Any other destination silently does nothing.
        /// </summary>
        public void MakeString(int Dest, String FormatStr, params Object[] ArgList)
        {
            switch (Dest)
            {
                case 0:
                    Print(FormatStr, ArgList);
                    break;
                case 1:
                    SendPacketToCPU(String.Format(FormatStr, ArgList));
                    break;
                case 2:
                    SendCresnetPacket(String.Format(FormatStr, ArgList));
                    break;
                default:
                    break;
            }
        }
        public void MakeString(CrestronString str, CrestronString FormatStr, params Object[] ArgList)
        {
            MakeString(str, FormatStr.Value.ToString(), ArgList);
        }
        /// <summary>
        /// Replaces the whole content of str with the formatted text, within whatever limits
        /// UpdateValue applies.
        /// </summary>
        public void MakeString(CrestronString str, String FormatStr, params Object[] ArgList)
        {
            String tmpStr = String.Format(FormatStr, ArgList);
            str.UpdateValue(tmpStr);
        }

        public void SendPacketToCPU(CrestronString consoleCmd)
        {
            SendPacketToCPU(consoleCmd.ToString());
        }

        /// <summary>
        /// Rejected with a logged error on server platforms. Elsewhere the command waits for the
        /// transport's reply, and the reply text is collected and then discarded.
        /// </summary>
        public void SendPacketToCPU(string consoleCmd)
        {
            if (InitialParametersClass.IsPlatformPc())
            {
                Error("SendPacketToCPU() function is not available on server based control systems.\r\n");
                return;
            }
            StringBuilder response = new StringBuilder();
            SendAndWaitCommandToTransportFunction(consoleCmd, 0, ref response);
        }
        public void SendCresnetPacket(CrestronString packet)
        {
            SendCresnetPacket(packet.ToString());
        }
        /// <summary>
        /// Rejected on server platforms. Elsewhere the packet leaves as an output signal with join
        /// 0 and the packet signal type, stamped with this module's symbol number.
        /// </summary>
        public void SendCresnetPacket(string packet)
        {
            if (InitialParametersClass.IsPlatformPc())
            {
                Error("SendCresnetPacket() function is not available on server based control systems.\r\n");
                return;
            }

            SignalEventArgs packetSignal = new SignalEventArgs(0, (CrestronString)packet , this);
            packetSignal.m_eSignalType = SignalType_e.e_SIGNAL_TYPE_CRESNET_PACKET;
            SetOutputValue(packetSignal);
        }
        #endregion

        #region For printing to errorlogger
        /// <summary>
        /// Receives every formatted Print line; with no subscriber output is discarded.
        /// </summary>
        public event PrintHandler OnPrintEvent;
        /// <summary>
        /// Receives every Error and GenerateUser* message with its severity.
        /// </summary>
        public event LogMessageHandler OnLogMessageEvent;
        #endregion

        #region For Send Mail APIs
        /// <summary>
        /// Sends an email through the SMTP server given
        /// </summary>
        public Int32 SendMailAdvance(CrestronString Server, UInt16 PortNumber, CrestronString UserLogonName, CrestronString UserLogonPassword, CrestronString From, CrestronString To, CrestronString CC, CrestronString Subject, CrestronString Message, UInt16 NumberOfAttachments, CrestronString Attachments)
        {

            // =================================================================================
            // 1. Check for bad input: No Server specified...
            if (Server == (string)null || From == (string)null || To == (string)null || Server.Len() == 0 || From.Len() == 0 || To.Len() == 0)
            {
                Error("Bad parameters to SendMail.  Must supply Server, From, & To");
                return -10;
            }

            // Because && binds tighter than ||, this rejects two cases: a positive count with no
            // attachment string, and a zero count with a non-empty attachment string.
            if (NumberOfAttachments > 0 && Attachments == (string)null || NumberOfAttachments == 0 && Attachments != (string)null && Attachments.Len() > 0)
            {
                Error("Bad Attachment parameters to SendMail");
                return -10;
            }

            // =================================================================================
            // 2. Create SMTP MailMessage
            Int32 status = 0;
            try
            {
                // Server and port are set on the static SmtpDirect before the message is built,
                // and they stay in place after this call returns.
                SmtpDirect.SmtpServer = Server.ToString();
                SmtpDirect.SmtpPort = PortNumber;
                MailMessage mailMsg = new MailMessage();
                if (UserLogonName != (string)null)
                {
                    mailMsg.UserName = UserLogonName.ToString();
                }
                if (UserLogonPassword != (string)null)
                {
                    mailMsg.Password = UserLogonPassword.ToString();
                }
                mailMsg.From = From.ToString();
                mailMsg.From = mailMsg.From.TrimStart(new char[] { '<' });
                mailMsg.From = mailMsg.From.TrimEnd(new char[] { '>' });
                mailMsg.From = "<" + mailMsg.From;
                mailMsg.From = mailMsg.From + ">";

                String fullToAddressString = To.ToString();
                // Recipients are split on semicolons and rejoined with one bracket pair each, so
                // a@x;<b@y> becomes <a@x>;<b@y> once the trailing semicolon is trimmed.
                foreach (String toAddress in fullToAddressString.Split(';'))
                {
                    String ta = toAddress;
                    if (ta != null)
                    {
                        ta = ta.TrimStart(new char[] { '<' });
                        ta = ta.TrimEnd(new char[] { '>' });
                        mailMsg.To = mailMsg.To + "<" + ta + ">;";
                    }
                }
                mailMsg.To = mailMsg.To.TrimEnd(new char[] { ';' });

                // Copies are built the same way as the To list.
                if (CC.Len() > 0)
                {
                    String fullCCAddressString = CC.ToString();
                    foreach (String toCCAddress in fullCCAddressString.Split(';'))
                    {
                        String ccAddress = toCCAddress;
                        if (toCCAddress != null)
                        {
                            ccAddress = ccAddress.TrimStart(new char[] { '<' });
                            ccAddress = ccAddress.TrimEnd(new char[] { '>' });
                            mailMsg.Cc = mailMsg.Cc + "<" + ccAddress + ">;";
                        }
                    }
                    if (mailMsg.Cc != null)
                    {
                        mailMsg.Cc = mailMsg.Cc.TrimEnd(new char[] { ';' });
                        mailMsg.Cc = mailMsg.Cc.Trim();//Otherwise, while publishing, the last trailing white space causes a leading whitespcae ot next item while parsing the info
                    }
                }
                else
                {
                    //When cc is blank and there are no addresses, but only the delimiters, this will clear it out.
                    mailMsg.Cc = null;
                }

                if (Subject != (string)null)
                {
                    mailMsg.Subject = Subject.ToString();
                }

                if (Message != (string)null)
                {
                    mailMsg.Body = Message.ToString();
                }

                if (NumberOfAttachments > 0)
                {
                    // Every semicolon-separated name becomes an attachment; the declared count is
                    // checked above only for zero against non-zero.
                    String[] fileNameArray = Attachments.ToString().Split(';');

                    foreach (String fileName in fileNameArray)
                    {
                        mailMsg.Attachments.Add(new MailAttachment(fileName));
                    }
                }
                // On success the send status is returned as is.
                status = SmtpDirect.Send(mailMsg);
                return status;
            }
            // ===================
            // 3. Socket error.
            catch (System.Net.Sockets.SocketException se)
            {
                // The -3 appears only in the log text; both catch paths fall through to return
                // -13.
                status = -3;
                Error("Socket Error when sending email.  Status: {0} Exception: {1}\r\n", status, se.ToString());
            }
            // ===================
            // 4. All others.
            catch (Exception e)
            {
                Error("Error when sending email.  Status: {0} Exception: {1}\r\n", status, e.ToString());
                if (IsShowExtraEnabled)
                {
                    Logger.Exception("SendMailAdavance:", e);
                }
            }
            // Every exception path ends here.
            return -13;
        }

        /// <summary>
        /// Simple SendMail just uses port 25
        /// </summary>
        public Int32 SendMail(CrestronString Server, CrestronString UserLogonName, CrestronString UserLogonPassword, CrestronString From, CrestronString To, CrestronString CC, CrestronString Subject, CrestronString Message)
        {
            // Port 25 and no attachments; otherwise identical to SendMailAdvance.
            return SendMailAdvance(Server, 25, UserLogonName, UserLogonPassword, From, To, CC, Subject, Message, 0, null);
        }

        /// <summary>
        /// Simple SendMailWithAttachments just uses port 25
        /// </summary>
        public Int32 SendMailWithAttachments(CrestronString Server, CrestronString UserLogonName, CrestronString UserLogonPassword, CrestronString From, CrestronString To, CrestronString CC, CrestronString Subject, CrestronString Message, UInt16 NumberOfAttachments, CrestronString Attachments)
        {
            // Port 25 with the caller's attachment count and list.
            return SendMailAdvance(Server, 25, UserLogonName, UserLogonPassword, From, To, CC, Subject, Message, NumberOfAttachments, Attachments);
        }
        #endregion

        #region For Wait APIs
        //For wait commands
        public void CreateWait(String waitName, UInt16 WaitTime, WaitFunction WaitFunction)
        {
            // The narrower time types are widened to int and handled by the Int32 overload.
            CreateWait(waitName, (int)WaitTime, WaitFunction);
        }
        public void CreateWait(String waitName, Int16 WaitTime, WaitFunction WaitFunction)
        {
            CreateWait(waitName, (int)WaitTime, WaitFunction);
        }
        /// <summary>
        /// The unchecked cast maps values above Int32.MaxValue to negative times.
        /// </summary>
        public void CreateWait(String waitName, UInt32 WaitTime, WaitFunction WaitFunction)
        {
            CreateWait(waitName, (int)WaitTime, WaitFunction);
        }
        /// <summary>
        /// Registers a new named wait that calls WaitFunction when its time elapses. While a wait
        /// with the same name is still listed, the call is ignored, so a repeated statement does
        /// not restart a running wait.
        /// </summary>
        public void CreateWait(String waitName, Int32 WaitTime, WaitFunction WaitFunction)
        {
            try
            {
                // aquire the lock
                m_WaitListCS.Enter();

                if (!m_WaitList.ContainsKey(waitName))
                {
                    // The delegate is wrapped so that Wait can drive it as a timer callback.
                    TimerCallback callbackDelegate = new TimerCallback(WaitFunction.Invoke);
                    Wait newWait = new Wait(this, waitName, WaitTime, callbackDelegate);
                    m_WaitList.Add(waitName, newWait);
                }
            }
            catch
            {
                // the critial section has been disposed.
            }
            finally
            {
                m_WaitListCS.Leave();
            }
        }

        /// <summary>
        /// Cancels the named wait and removes it, so a later CreateWait with the same name starts
        /// fresh. Unknown names are ignored.
        /// </summary>
        public void CancelWait(String waitName)
        {
            try
            {
                // aquire the lock
                m_WaitListCS.Enter();

                if (m_WaitList.ContainsKey(waitName))
                {
                    m_WaitList[waitName].Cancel();
                    m_WaitList.Remove(waitName);
                }
            }
            catch
            {
                // the critical section has been disposed
            }
            finally
            {
                m_WaitListCS.Leave();
            }
        }

        /// <summary>
        /// Cancels every listed wait and empties the list under one lock, so no new wait with a
        /// cleared name can slip in halfway.
        /// </summary>
        public void CancelAllWait()
        {
            try
            {
                // aquire the lock
                m_WaitListCS.Enter();


                foreach (Wait w in m_WaitList.Values)
                {
                    w.Cancel();
                }

                m_WaitList.Clear();
            }
            catch
            {
            }
            finally
            {
                m_WaitListCS.Leave();
            }
        }

        /// <summary>
        /// Drops the name without calling Cancel, leaving the Wait object's own state as it is;
        /// only the list entry is removed.
        /// </summary>
        public void RemoveWaitFromList(String waitName)
        {
            try
            {
                m_WaitListCS.Enter();
                if (m_WaitList.ContainsKey(waitName))
                {
                    m_WaitList.Remove(waitName);
                }
            }
            catch
            {

            }
            finally
            {
                m_WaitListCS.Leave();
            }
        }

        /// <summary>
        /// Pauses the named wait if listed; unknown names are ignored and the wait stays
        /// registered.
        /// </summary>
        public void PauseWait(String waitName)
        {
            try
            {
                // aquire the lock
                m_WaitListCS.Enter();

                if (m_WaitList.ContainsKey(waitName))
                {
                    m_WaitList[waitName].Pause();
                }
            }
            catch
            {
            }
            finally
            {
                m_WaitListCS.Leave();
            }
        }

        /// <summary>
        /// Pauses every registered wait while holding the list lock.
        /// </summary>
        public void PauseAllWait()
        {
            try
            {
                m_WaitListCS.Enter();

                foreach (Wait w in m_WaitList.Values)
                {
                    w.Pause();
                }
            }
            catch
            {
            }
            finally
            {
                m_WaitListCS.Leave();
            }
        }

        /// <summary>
        /// Resumes the named wait if listed; unknown names are ignored.
        /// </summary>
        public void ResumeWait(String waitName)
        {
            try
            {
                m_WaitListCS.Enter();

                if (m_WaitList.ContainsKey(waitName))
                {
                    m_WaitList[waitName].Resume();
                }
            }
            catch
            {
            }
            finally
            {
                m_WaitListCS.Leave();
            }
        }

        /// <summary>
        /// Resumes every registered wait under the list lock.
        /// </summary>
        public void ResumeAllWait()
        {
            try
            {
                m_WaitListCS.Enter();

                foreach (Wait w in m_WaitList.Values)
                {
                    w.Resume();
                }
            }
            catch
            {
            }
            finally
            {
                m_WaitListCS.Leave();
            }
        }

        /// <summary>
        /// Note the parameter order: new time first, wait name second. Unknown names are ignored.
        /// </summary>
        public void RetimeWait(int NewWaitTime, String waitName)
        {
            try
            {
                m_WaitListCS.Enter();

                if (m_WaitList.ContainsKey(waitName))
                {
                    m_WaitList[waitName].Retime(NewWaitTime);
                }
            }
            catch
            {
            }
            finally
            {
                m_WaitListCS.Leave();
            }
        }
        #endregion

        public int Error(String FormatStr, params Object[] ArgList)
        {
            return Error(ErrorLogger.ECrestronErrorLevels.Error, FormatStr, ArgList);
        }
        /// <summary>
        /// Builds a prefix with reference ID, module name, optional instance name and current line,
        /// then formats the caller's arguments into it. It returns the length of the final message
        /// whether or not anyone listens.
        /// </summary>
        public int Error(ErrorLogger.ECrestronErrorLevels ErrorLevel, String FormatStr, params Object[] ArgList)
        {
            String finalFormatStr;
            if ((m_sInstanceName != null) && (m_sInstanceName != String.Empty))
            {
                finalFormatStr = String.Format("Module {0} : {1}({2}) at line {3}: {4}", m_sReferenceID, m_sModuleName, m_sInstanceName, SourceCodeLine, FormatStr);
            }
            else
            {
                finalFormatStr = String.Format("Module {0} : {1} at line {2}: {3}", m_sReferenceID, m_sModuleName, SourceCodeLine, FormatStr);
            }
            // The prefix values pass through String.Format a second time, so braces inside the
            // reference ID or names would be read as format items.
            String errStr = String.Format(finalFormatStr, ArgList);
            if (OnLogMessageEvent != null)
            {
                OnLogMessageEvent(ErrorLevel, errStr);
            }
            return errStr.Length;
        }

        /// <summary>
        /// Corresponds to the splus Function GenerateUserError(string tpFormat , ... )
        /// </summary>
        public int GenerateUserError(String FormatStr, params Object[] ArgList)
        {
            return GenerateUserMessage(ErrorLogger.ECrestronErrorLevels.Error, FormatStr, ArgList);
        }


        public int GenerateUserWarning(String FormatStr, params Object[] ArgList)
        {
            return GenerateUserMessage(ErrorLogger.ECrestronErrorLevels.Warning, FormatStr, ArgList);
        }
        public int GenerateUserNotice(String FormatStr, params Object[] ArgList)
        {
            return GenerateUserMessage(ErrorLogger.ECrestronErrorLevels.Notice, FormatStr, ArgList);
        }
        /// <summary>
        /// Every user message is prefixed with USER SPECIFIED and ends with a space and a line
        /// break before it goes through Error.
        /// </summary>
        private int GenerateUserMessage(ErrorLogger.ECrestronErrorLevels errorLevel, String FormatStr, params Object[] ArgList)
        {
            return Error(errorLevel, "USER SPECIFIED: " + FormatStr + " \r\n", ArgList);

        }


        #region Methods called at end of module
        /// <summary>
        /// Decides how an uncaught module exception is reported. An out-of-range index gets a short
        /// bounds message, messages containing the IntEvtTmt marker are dropped, aborts caused by a
        /// stop are silent, and everything else is logged in full.
        /// </summary>
        protected virtual void ObjectCatchHandler(Exception e)
        {
            String typeName = e.GetType().ToString();
            // The type is matched by its full name, so only that exact exception type takes this
            // branch.
            if (typeName == "System.IndexOutOfRangeException")
            {
                if (IsShowExtraEnabled)
                {
                    Logger.Exception("ObjectCatchHandler", e);
                }
                Error("Array out of bounds access");
                return;
            }
            if (e.Message.Contains("IntEvtTmt"))
            {
                return;
            }
            // Aborts raised by the SourceCodeLine setter on stop land here and are not logged.
            if (!(e is ThreadAbortException))
            {
                Error("Unhandled Exception: {0}\r\n", e.ToString());
            }
        }

        /// <summary>
        /// Runs the common cleanup first, then clears the event wrapper's busy flag so the same
        /// event statement can start again. The reference is nulled so the flag is not cleared
        /// twice.
        /// </summary>
        protected virtual void ObjectFinallyHandler(SignalEventArgs sigInfo)
        {
            ObjectFinallyHandler();
            if (sigInfo != null)
            {
                if (sigInfo.m_HandlerWrapper != null)
                {
                    sigInfo.m_HandlerWrapper.ClearThreadBusy();
                    sigInfo.m_HandlerWrapper = null;
                }
            }
        }

		/// <summary>
		/// Socket variant: same wrapper release, then the receive buffer's ready event is set.
		/// SocketRxBuf must be non-null whenever sigInfo is.
		/// </summary>
		protected virtual void ObjectFinallyHandler(SocketEventInfo sigInfo)
        {
            ObjectFinallyHandler();
            if (sigInfo != null)
            {
				if (sigInfo.Wrapper != null)
				{
					sigInfo.Wrapper.ClearThreadBusy();
					sigInfo.Wrapper = null;
				}
                //Guarantee the script will not hang in the use of the method WaitForSocketStatusEx
                sigInfo.SocketRxBuf.m_BufferReadyEvent.Set();
            }
        }

        /// <summary>
        /// Ends a module thread's lifetime: it removes the thread's execution context and closes
        /// every file the thread left open. Unless the thread was a delegate or event-handler
        /// callback, the host's done handler runs last.
        /// </summary>
        protected virtual void ObjectFinallyHandler()
        {
            Boolean was_simpl_CallBack_thread = false;
            FileUser CurrentFileUser = null;

            try
            {
                // This thread's lifetime is over. remove its
                // Namespace from MultiThreadNamespace.
                try
                {
                    m_ThreadListCriticalSection.Enter();
                    SplusExecutionContext tempHolder;
                    if (m_ThreadList.TryGetValue(Thread.CurrentThread, out tempHolder))
                    {
                        if (tempHolder.IsSimplSharpDelegateOrEventHandlerCallback == true)
                        {
                            was_simpl_CallBack_thread = true;
                        }

						// A delegate callback that ran on a thread already executing module code
						// must not remove that thread's context. The flag is consumed and the
						// method returns; the outer finally still runs, and it skips the done
						// handler only when the callback flag was also set.
						if (tempHolder.DoNotDeleteThreadSinceThisIsASimplSharpDelegateCallback == true)
						{
							tempHolder.DoNotDeleteThreadSinceThisIsASimplSharpDelegateCallback = false;
							return;//with  finally block reducing thread priority.
						}
                        tempHolder = null;
                    }
                    // Removing a thread that has no entry is a no-op.
                    m_ThreadList.Remove(Thread.CurrentThread);
                }
                catch
                {
                }
                finally
                {
                    m_ThreadListCriticalSection.Leave();
                }

                try
                {
                    m_FileUserListProtectionCS.Enter();
                    // Cleanup here ignores ReferenceCount: every file the thread left open is
                    // closed and its FileUser removed, however many StartFileOperations calls are
                    // unbalanced.
                    if (m_FileUserList.TryGetValue(Thread.CurrentThread, out CurrentFileUser))
                    {
                        // guard against files not being closed
                        foreach (int i in CurrentFileUser.FilesOpenedByUser.Keys)
                        {
                            String errStr;
                            try
                            {
                                // Only the stream is closed; the handle number is not handed back
                                // to the handle storage here.
                                CurrentFileUser.FilesOpenedByUser[i].stream.Close();
                            }
                            catch (Exception e)
                            {
                                Error("Error when closing file handle " + i + "\r\n");

                                if (IsShowExtraEnabled)
                                {
                                    errStr = String.Format("Received Exception: {0}\r\n", e.ToString());
                                    Error(ErrorLogger.ECrestronErrorLevels.Debug, errStr);
                                }
                            }
                        }

                        m_FileUserList.Remove(Thread.CurrentThread);
                    }
                }
                catch
                {
                }
                finally
                {
                    m_FileUserListProtectionCS.Leave();
                }
            }
            catch (KeyNotFoundException)
            {
                Error("ObjectFinallyHandler(): Could not remove thread from m_ThreadList.");
            }
            catch (ArgumentNullException)
            {
                Error("ObjectFinallyHandler(): Null argument to m_ThreadList.Remove().");
            }
            finally
            {
                if (!was_simpl_CallBack_thread)
                {
                    // Tells the host the thread is finished; callback threads skip this because
                    // their host thread keeps running.
                    ThreadExecutionDoneHandler();
                }
            }
        }
        #endregion

        #region thread priority handling
        /// <summary>
        /// Exposes the live dictionary, not a copy; outside callers must take
        /// m_ThreadListCriticalSection before reading or changing it.
        /// </summary>
        public Dictionary<Thread, SplusExecutionContext> ThreadList
        {
            get{ return m_ThreadList; }
        }
        /// <summary>
        /// Must be assigned before WaitForInitializationComplete is called; otherwise the wait
        /// fails and that method returns -2.
        /// </summary>
        public ManualResetEvent InitializationCompleteEvent { get; set; }
        
        /// <summary>
        /// Registers the calling thread for an event handler. The context records the thread's
        /// user-mode CPU time at start, or 0 on Mono or .NET where it is not read, and then the
        /// thread priority is lowered.
        /// </summary>
        protected virtual SplusExecutionContext SplusThreadStartCode(SignalEventArgs sigEventArgs)
        {
            Thread currentThread = Thread.CurrentThread;
            SplusExecutionContext tempVar;
            if (InitialParametersClass.IsRunningOnMonoOrDotNet()) 
            {
                tempVar = new SplusExecutionContext(this, currentThread, sigEventArgs, 0);
            }
            else
            {
                tempVar = new SplusExecutionContext(this, currentThread, sigEventArgs, NativeInterop.CoreDLL.GetUserModeExecutionTime(currentThread));
            }
            
            try
            {
                try
                {
                    m_ThreadListCriticalSection.Enter();
                    // Adding the same thread twice throws ArgumentException; the catch only logs
                    // it, and the new context is still returned.
                    m_ThreadList.Add(currentThread, tempVar);
                }
                catch
                {
                    Logger.Info(string.Format(" exception ThreadListCriticalSection \r\n "));
                }
                finally
                {
                    m_ThreadListCriticalSection.Leave();
                }
                // SourceCodeLine is set to -1 here to tell it to use the thread execution context.
				tempVar.SourceCodeLine = -1;
                // Priority is lowered only after registration, so the host sees the context
                // already listed.
                DecreaseThreadPriority();
                // this needs to be in the try block since its effect depends on the amount
                // of CPU time consumed, if any, prior to reducing the thread priority.
                tempVar.SourceCodeLine = -2;
            }
            catch (ArgumentNullException)
            {
                Error("Could not add new thread to m_ThreadList.  Null argument.");
            }

            return tempVar;
        }

        /// <summary>
        /// Socket-event variant of the start code. It differs only in that a failure to add the
        /// thread is ignored without any log.
        /// </summary>
        protected virtual SplusExecutionContext SplusThreadStartCode(SocketEventInfo sckEventArgs)
        {
            Thread currentThread = Thread.CurrentThread;
            SplusExecutionContext tempVar;
            if (InitialParametersClass.IsRunningOnMonoOrDotNet()) 
            {
                tempVar = new SplusExecutionContext(this, currentThread, sckEventArgs, 0);
            }
            else
            {
                tempVar = new SplusExecutionContext(this, currentThread, sckEventArgs, NativeInterop.CoreDLL.GetUserModeExecutionTime(currentThread));
            }
            try
            {
                try
                {
                    m_ThreadListCriticalSection.Enter();
                    m_ThreadList.Add(currentThread, tempVar);
                }
                catch
                {
                }
                finally
                {
                    m_ThreadListCriticalSection.Leave();
                }
                // SourceCodeLine is set to -1 here to tell it to use the thread execution context.
                tempVar.SourceCodeLine = -1;
                DecreaseThreadPriority();
                // this needs to be in the try block since its effect depends on the amount
                // of CPU time consumed, if any, prior to reducing the thread priority.
                tempVar.SourceCodeLine = -2;
            }
            catch (ArgumentNullException)
            {
                Error("Could not add new thread to m_ThreadList.  Null argument.");
            }
            return tempVar;
        }

        /// <summary>
        /// Wait-callback variant: it registers the context but neither lowers the priority nor sets
        /// the line markers. Only ArgumentNullException is caught, so adding a thread that is
        /// already listed propagates ArgumentException once the lock is released.
        /// </summary>
        protected virtual SplusExecutionContext SplusThreadStartCode(Wait waitEventArgs)
        {
            Thread currentThread = Thread.CurrentThread;
            SplusExecutionContext tempVar;
            if (InitialParametersClass.IsRunningOnMonoOrDotNet()) 
            {
                tempVar = new SplusExecutionContext(this, currentThread, waitEventArgs, 0);
            }
            else
            {
                tempVar = new SplusExecutionContext(this, currentThread, waitEventArgs, NativeInterop.CoreDLL.GetUserModeExecutionTime(currentThread));
            }
            try
            {
                m_ThreadListCriticalSection.Enter();
                m_ThreadList.Add(currentThread, tempVar);
            }
            catch (ArgumentNullException)
            {
                Error("Could not add new thread to m_ThreadList.  Null argument.");
            }
            finally
            {
                m_ThreadListCriticalSection.Leave();
            }

            return tempVar;
        }

        /// <summary>
        /// Start code for threads with no triggering signal, such as FunctionMain.
        /// </summary>
        protected virtual SplusExecutionContext SplusThreadStartCode()
        {
            return SplusThreadStartCode((SignalEventArgs)null);
        }

        /// <summary>
        /// Registers a context built with the boolean constructor flag set. No CPU time is captured
        /// and priority is left unchanged.
        /// </summary>
        protected virtual SplusExecutionContext SplusSimplSharpEventHandlerThreadStartCode()
        {
            Thread currentThread = Thread.CurrentThread;
            SplusExecutionContext tempVar = new SplusExecutionContext(this, currentThread, true);

            try
            {
                m_ThreadListCriticalSection.Enter();
                m_ThreadList.Add(currentThread, tempVar);
            }
            catch (ArgumentNullException)
            {
                Error("SplusSimplSharpEventHandlerThreadStartCode:Could not add new thread to m_ThreadList.  Null argument.");
            }
            finally
            {
                m_ThreadListCriticalSection.Leave();
            }

            return tempVar;
        }

        /// <summary>
        /// If the thread already runs module code, its existing context is reused and marked so
        /// that the ObjectFinallyHandler at the end of this callback leaves it in place for the
        /// outer code. A fresh thread gets a new context as in the event-handler variant.
        /// </summary>
        protected virtual SplusExecutionContext SplusSimplSharpDelegateThreadStartCode()
        {
            Thread currentThread = Thread.CurrentThread;
            SplusExecutionContext tempVar = null;

            try
            {
                m_ThreadListCriticalSection.Enter();

                if (m_ThreadList.TryGetValue(currentThread, out tempVar) == false)
                {
                    tempVar = new SplusExecutionContext(this, currentThread, true);
                    m_ThreadList.Add(currentThread, tempVar);
                }
                else
                {
                    tempVar.DoNotDeleteThreadSinceThisIsASimplSharpDelegateCallback = true;
                }
            }
            catch (ArgumentNullException)
            {
                Error("SplusSimplSharpDelegateThreadStartCode:Could not add new thread to m_ThreadList.  Null argument.");
            }
            finally
            {
                m_ThreadListCriticalSection.Leave();
            }

            return tempVar;
        }
        /// <summary>
        /// Brief operations to be performed by the FunctionMain() method in an SPlus module.
        /// </summary>
        protected virtual SplusExecutionContext SplusFunctionMainStartCode()
        {
            SplusExecutionContext tempVar = null;

            tempVar = SplusThreadStartCode();

            if (m_bParameterFileUsed==false)
            {
                foreach (ISplusParameter tmpObj in m_ParameterList.Values)
                {
                    tmpObj.GetParameterValue();
                }
            }
            SendLogicQuery(SymbolNumber, SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_END_OF_QUERY_MESSAGE,  SignalType_e.e_SIGNAL_TYPE_INTEGER_PARAMETER, 0);

            return tempVar;
        }
        #endregion

        #region file operations
        /// <summary>
        /// Registers the calling thread for file operations, or increments its reference count when
        /// already registered, so nested Start/End pairs share one FileUser. It always returns 0.
        /// </summary>
        public Int16 StartFileOperations()
        {
            try
            {
                m_FileUserListProtectionCS.Enter();

                if (m_FileUserList.ContainsKey(Thread.CurrentThread) == false)
                {
                    m_FileUserList.Add(Thread.CurrentThread, new FileUser());
                }
                else
                {
                    m_FileUserList[Thread.CurrentThread].ReferenceCount++;
                }
            }
            catch
            {
            }
            finally
            {
                m_FileUserListProtectionCS.Leave();
            }
            return 0;
        }

        /// <summary>
        /// The guard used by nearly every file API: true only between StartFileOperations and the
        /// matching EndFileOperations on the same thread.
        /// </summary>
        public Boolean WasStartFileOperationsCalled()
        {
            Boolean returnValue = false;
            try
            {
                m_FileUserListProtectionCS.Enter();
                returnValue = m_FileUserList.ContainsKey(Thread.CurrentThread);
            }
            catch
            {
            }
            finally
            {
                m_FileUserListProtectionCS.Leave();
            }
            return returnValue;
        }
        /// <summary>
        /// Returns null when the calling thread is not registered, because the indexer's
        /// KeyNotFoundException is swallowed.
        /// </summary>
        public FileUser GetCurrentFileUser()
        {
            FileUser userInfo = null;
            try
            {
                m_FileUserListProtectionCS.Enter();
                userInfo = m_FileUserList[Thread.CurrentThread];
            }
            catch
            {
            }
            finally
            {
                m_FileUserListProtectionCS.Leave();
            }
            return userInfo;
        }

        /// <summary>
        /// An unknown handle counts as binary, so callers continue and fail later in FileWriteBytes
        /// or FileReadBytes. A thread without a FileUser throws here.
        /// </summary>
        public bool IsFileBinary(Int16 handle)
        {
            FileUser userInfo = GetCurrentFileUser();
            Dictionary<int, FileDetails> openedFiles = userInfo.FilesOpenedByUser;
            return (!openedFiles.ContainsKey(handle) || openedFiles[handle].IsFileBinary);
        }

        /// <summary>
        /// On a control system returns 1 if a root directory named rm or rm2 exists and 0
        /// otherwise. On server platforms it logs and returns 0.
        /// </summary>
        public UInt16 CheckForDisk()
        {
            UInt16 iResult = 0;

            if (!InitialParametersClass.IsPlatformPc())
            {
                if (Directory.Exists(Path.DirectorySeparatorChar + "rm"))
                {
                    iResult = 1;
                }
                if (Directory.Exists(Path.DirectorySeparatorChar + "rm2"))
                {
                    iResult = 1;
                }
            }
            else
            {
                Error("CheckForDisk() function is not available on server based control systems.\r\n");
            }
            return iResult;
        }

        /// <summary>
        /// Looks for a directory named nvram: directly under the filesystem root on a control
        /// system, or under the application root on a server platform.
        /// </summary>
        public UInt16 CheckForNVRAMDisk()
        {
            string rootDirectory = Path.DirectorySeparatorChar.ToString();
            if (InitialParametersClass.IsPlatformPc())
            {
                rootDirectory = Crestron.SimplSharp.CrestronIO.Directory.GetApplicationRootDirectory() + Path.DirectorySeparatorChar;
                
            }
            if (Directory.Exists(rootDirectory + "nvram"))
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Blocks in the thread's FileUser until it reports a new disk. Return values: -3000 before
        /// StartFileOperations, 0 after the wait, -3004 on servers, -3036 when an exception was
        /// swallowed.
        /// </summary>
        public int WaitForNewDisk()
        {
            if (!InitialParametersClass.IsPlatformPc())
            {
                    try
                    {
                        m_FileUserListProtectionCS.Enter();
                        // This check takes the file-user lock again from the same thread while it
                        // is already held above.
                        if (!WasStartFileOperationsCalled())
                        {
                            Error("StartFileOperations should be called before WaitForNewDisk");
                            return -3000;
                        }

                        m_FileUserList[Thread.CurrentThread].WaitForNewDisk();
                        return 0;
                    }
                    catch
                    {
                    }
                    finally
                    {
                        m_FileUserListProtectionCS.Leave();
                    }
            }
            else
            {
                Error("WaitForNewDisk() function is not available on server based control systems.\r\n");
                return -3004;
            }
            return -3036;
        }

        /// <summary>
        /// Undoes one StartFileOperations. At a count of zero or below the FileUser is cleaned up
        /// and removed. It returns -3000 when the thread never started, and -3036 when an exception
        /// was swallowed.
        /// </summary>
        public Int16 EndFileOperations()
        {
            Thread CurrentThread = Thread.CurrentThread;
            try
            {
                m_FileUserListProtectionCS.Enter();
                FileUser fileUser;
                if( m_FileUserList.TryGetValue( CurrentThread, out fileUser ) )
                {
                    fileUser.ReferenceCount--;

                    if (fileUser.ReferenceCount <= 0)
                    {
                        fileUser.CleanUp();
                        m_FileUserList.Remove(CurrentThread);
                    }
                    return 0;
                }
                else
                {
                    return -3000;
                }
            }
            catch
            {
            }
            finally
            {
                m_FileUserListProtectionCS.Leave();
            }
            return -3036;
        }

        /// <summary>
        /// Binary files treat the position just past the header, FILE_BEGIN_LOC, as the beginning;
        /// text files use position 0. It returns 1 or 0, or -3020 for an unknown handle.
        /// </summary>
        public Int16 FileBOF(Int16 handle)
        {
            if (!WasStartFileOperationsCalled())
            {
                Error("StartFileOperations should be called before FileBOF");
                return -3000;
            }
            Int16 returnStatus = -3020;
            FileUser userInfo = GetCurrentFileUser();
            Dictionary<int, FileDetails> openedFiles = userInfo.FilesOpenedByUser;
            if (openedFiles.ContainsKey(handle))
            {
                FileStream fileStream = openedFiles[handle].stream;
                if (openedFiles[handle].IsFileBinary)
                {
                    if (fileStream.Position == FileDetails.FILE_BEGIN_LOC)
                    {
                        returnStatus = 1;
                    }
                    else
                    {
                        returnStatus = 0;
                    }
                }
                else
                {
                    if (fileStream.Position == 0)
                    {
                        returnStatus = 1;
                    }
                    else
                    {
                        returnStatus = 0;
                    }
                }
            }
            return returnStatus;
        }

        /// <summary>
        /// Closes the stream and frees the handle number. When Close throws IOException the entry
        /// is still dropped from the open list, but the number is not returned to storage, and
        /// -3035 is reported.
        /// </summary>
        public Int16 FileClose(Int16 handle)
        {
            if (!WasStartFileOperationsCalled())
            {
                Error("StartFileOperations should be called before FileClose");
                return -3000;
            }
            Int16 returnStatus = -3020;
            FileUser userInfo = GetCurrentFileUser();
            Dictionary<int, FileDetails> openedFiles = userInfo.FilesOpenedByUser;
            if (openedFiles.ContainsKey(handle))
            {
                FileStream fileStream = openedFiles[handle].stream;
                try
                {
                    fileStream.Close();

                    _fileHandleStorage.ReleaseSpecifiedFileHandle(handle);
                    returnStatus = 0;
                }
                catch (IOException)
                {
                    Error("ERROR: File {0} possibly in use.\r\n", openedFiles[handle].stream.Name);
                    returnStatus = -3035;
                }
                openedFiles.Remove(handle);
            }
            return returnStatus;
        }

        /// <summary>
        /// Per-program delete: on a control system the name is moved into the program's
        /// subdirectory first.
        /// </summary>
        public Int16 FileDelete(CrestronString Filename)
        {
            return (FileDeleteNotShared(Filename.Value.ToString()));
        }
		public Int16 FileDelete(string Filename)
		{
			return (FileDeleteNotShared(Filename));
		}
		
        /// <summary>
        /// Shared delete: the name is used without inserting the program subdirectory.
        /// </summary>
        public Int16 FileDeleteShared(CrestronString Filename)
        {
            return (FileDeleteShared(Filename.Value.ToString()));
        }
        public Int16 FileDeleteShared(string Filename)
        {
            return (FileDeleteSharedInternal(Filename));
        }
        /// <summary>
        /// Server platforms have no per-program subdirectory, so the name passes straight through
        /// there.
        /// </summary>
        private Int16 FileDeleteNotShared(string Filename)
        {
            Int16 status;
            if (InitialParametersClass.IsPlatformPc())
            {
                status = (FileDeleteSharedInternal(Filename));
            }
            else
            {
                status = (FileDeleteSharedInternal(MakeProgramFilenameStr(Filename)));
            }
            return status;
        }
        /// <summary>
        /// Deletes every file in the target directory whose name matches the last path component,
        /// which may contain wildcards; *.txt removes all matching text files. It returns 0 when at
        /// least one file was deleted and -3024 when none matched.
        /// </summary>
        private Int16 FileDeleteSharedInternal(string Filename)
        {
            if (!WasStartFileOperationsCalled())
            {
                Error("StartFileOperations should be called before FileDelete");
                return -3000;
            }
            Int16 status = -3024;
            try
            {
                // The empty-name check comes after the start check, so an unstarted thread gets
                // -3000 even for an empty name.
                if (Filename.Length == 0)
                {
                    return (-3018);
                }
                if (InitialParametersClass.IsPlatformPc())
                {
                    // Leading separators are removed so the name stays relative to the current
                    // directory on a server.
                    Filename = Filename.TrimStart(new char[] { '\\', '/' });
                }
                string fullPath = FileUtils.CombinePaths(GetCurrentFileUser().CurrentDirectory, Filename);
                Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref fullPath);
                string path = Path.GetDirectoryName(fullPath);
                // Paths leading into hidden system directories are refused before checking whether the path exists,
                // so as to keep the behavior consistent with the other file APIs.
                if (HiddenDirectories.IsDirHidden(path))
                {
                    return (-3021);
                }
                String filePartOfPath = Path.GetFileName( fullPath );
                DirectoryInfo dirInfo = new DirectoryInfo(path);
                FileInfo[] fileInfoArray = dirInfo.GetFiles(filePartOfPath);
                foreach (FileInfo file in fileInfoArray )
                {
                    // a directory must never be deleted here, even if its name matches the one passed.
                    if( HiddenDirectories.IsFileDeleteable( file ) )
                    { 
                        // Matched entries that IsFileDeleteable rejects are skipped without
                        // changing the status.
                        file.Delete();
                    status = 0;
                }
                }
            }
            catch (ArgumentNullException)
            {
                status = (-3020);
            }
            catch (PathTooLongException)
            {
                status = -3017;
            }
            catch (IOException)
            {
                status = -3035;
            }
            catch (UnauthorizedAccessException)
            {
                status = -4000;
            }
            catch (Exception e)
            {
                Error("FileDelete: got exception {0}\r\n", e.Message);
                status = -3036;
            }
            return (status);
        }

        /// <summary>
        /// Reports 1 when the position equals the stream length and 0 otherwise; header bytes play
        /// no part. An unknown handle gives -3020.
        /// </summary>
        public Int16 FileEOF(Int16 handle)
        {
            if (!WasStartFileOperationsCalled())
            {
                Error("StartFileOperations should be called before FileEOF");
                return -3000;
            }
            Int16 returnStatus = -3020;
            FileUser userInfo = GetCurrentFileUser();
            Dictionary<int, FileDetails> openedFiles = userInfo.FilesOpenedByUser;
            if (openedFiles.ContainsKey(handle))
            {
                FileStream fileStream = openedFiles[handle].stream;
                if (fileStream.Position == fileStream.Length)
                {
                    returnStatus = 1;
                }
                else
                {
                    returnStatus = 0;
                }
            }
            return returnStatus;
        }

        /// <summary>
        /// Returns the raw stream length; for binary files this includes the header bytes, unlike
        /// the positions FileSeek reports.
        /// </summary>
        public long FileLength(Int16 handle)
        {
            if (!WasStartFileOperationsCalled())
            {
                Error("StartFileOperations should be called before FileLength");
                return -3000;
            }
            long returnStatus = -3020;
            FileUser userInfo = GetCurrentFileUser();
            Dictionary<int, FileDetails> openedFiles = userInfo.FilesOpenedByUser;
            if (openedFiles.ContainsKey(handle))
            {
                FileStream fileStream = openedFiles[handle].stream;
                returnStatus = fileStream.Length;
            }
            return returnStatus;
        }
        /// <summary>
        /// Per-program open: the FriendlyName subdirectory is appended to the directory part of the
        /// path.
        /// </summary>
        public Int16 FileOpen(CrestronString FileName, UInt16 Flags)
        {
            return FileOpenGeneral(FileName.Value.ToString(), Flags, FriendlyName);
        }

        public Int16 FileOpen(string FileName, UInt16 Flags)
        {
            return FileOpenGeneral(FileName, Flags, FriendlyName);
        }
        //shared
        public Int16 FileOpenShared(CrestronString FileName, UInt16 Flags)
        {
            return FileOpenGeneral(FileName.Value.ToString(), Flags, null);
        }
        public Int16 FileOpenShared(string FileName, UInt16 Flags)
        {
            return FileOpenGeneral(FileName, Flags, null);
        }
        /// <summary>
        /// Resolves the path, creates the directory when permitted, maps the flags to a FileMode
        /// and FileAccess, opens the stream and then handles the binary header. An existing binary
        /// file must start with FILE_MAGIC and a version not above FILE_CURR_VER, while a new
        /// binary file gets both written. It returns the handle or a negative status.
        /// </summary>
        private Int16 FileOpenGeneral(string FileName, UInt16 Flags, String subdirectory)
        {
            string fullName;
            FileMode fileModeValue;
            FileAccess accessValue = FileAccess.Read;
            FileStream fileStream;
            Int16 handle;
            Boolean fileAlreadyExists = true;
            Boolean fileIsBinary = true;
            Boolean needsCleanUp = false;
            Int16 returnValue = -3036;

            if (!WasStartFileOperationsCalled())
            {
                Error("StartFileOperations should be called before FileOpen");
                return -3000;
            }

            if (FileName == null)
            {
                return (-3018);
            }
            else if (FileName.Length == 0)
            {
                return (-3018);
            }
            FileUser userInfo = GetCurrentFileUser();
            Dictionary<int, FileDetails> openedFiles = userInfo.FilesOpenedByUser;

            string path;
            String filePartOfPath;
            if(InitialParametersClass.IsPlatformPc())
            {
                FileName = FileName.TrimStart(new char[] { '\\', '/' });
                // On servers the subdirectory is dropped, so private and shared opens resolve to
                // the same file.
                subdirectory=null; //"\Release" will not exist on PC
            }
			fullName = FileUtils.CombinePaths(GetCurrentFileUser().CurrentDirectory, FileName);
			path = Path.GetDirectoryName(fullName);
            filePartOfPath = Path.GetFileName(fullName);
            
            if ( (path == null) || (filePartOfPath == null) )
            {
                return (-3002);
            }

            // if the file is opened/created in the program's own subdirectory, append that
            // subdirectory to the path
            if (subdirectory != null)
            {
                // With current directory \NVRAM, name log.txt and FriendlyName App01, the path
                // becomes \NVRAM\App01 and the file \NVRAM\App01\log.txt.
                path = FileUtils.CombinePaths(path, subdirectory);
            }

            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);
                
            if (HiddenDirectories.IsDirHidden(path))
            {
                return -3002;
            }

            // A missing directory is created on demand, but only where directory creation is
            // permitted; otherwise the open fails with -3002.
            if (!Directory.Exists(path))
            {
                if( HiddenDirectories.IsAddDeleteDirectoryOperationPermitted( path ) == false )
                {
                    return -3002;
                }
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch
                {
                    return -3036;
                }
            }

            fullName = path + Path.DirectorySeparatorChar + filePartOfPath;
            // A request without write, read-write or append flags counts as read-only, and a
            // missing file fails with -3024 before any stream is opened.
            if (((Flags & (FileAccessCodes._O_WRONLY | FileAccessCodes._O_RDWR | FileAccessCodes._O_APPEND)) == 0) && (File.Exists(fullName) == false))
            {
                // the file is only to be read and does not exist
                return -3024;
            }

            // begin massaging of flags to control open mode
            if ((Flags & FileAccessCodes._O_WRONLY) > 0 || (Flags & FileAccessCodes._O_RDWR) > 0)
            {
                // Write-only is opened with read-write access too, so the header of an existing
                // file can still be read back.
                accessValue = FileAccess.ReadWrite;
            }

            //use a value of open if we don't want to specify anything
            fileModeValue = FileMode.OpenOrCreate;

            // Only one mode flag applies, checked in order: EXCL, then APPEND, then CREAT, then
            // TRUNC. CREAT uses FileMode.Create, so an existing file is emptied.
            if (accessValue != FileAccess.Read)
            {
                if ((Flags & FileAccessCodes._O_EXCL) > 0)
                {
                    fileModeValue = FileMode.CreateNew;
                }
                else if ((Flags & FileAccessCodes._O_APPEND) > 0)
                {
                    if (File.Exists(fullName) == false)
                    {
                        // An append to a missing file is treated as new, so the header gets
                        // written.
                        fileAlreadyExists = false;
                    }
                }
                else if ((Flags & FileAccessCodes._O_CREAT) > 0)
                {
                    fileAlreadyExists = false;
                    fileModeValue = FileMode.Create;
                }
                else if ((Flags & FileAccessCodes._O_TRUNC) > 0)
                {
                    fileAlreadyExists = false;
                    fileModeValue = FileMode.Truncate;
                }
            }

            // Text mode skips the header entirely, both reading and writing, and marks the file
            // non-binary.
            if ((Flags & FileAccessCodes._O_TEXT) > 0)
            {
                fileIsBinary = false;
                fileAlreadyExists = false;
            }

            // finish massaging flags

            // try to open file
            try
            {
                fileStream = new FileStream(fullName, fileModeValue, accessValue);
                handle = _fileHandleStorage.GetNextFileHandle();
                Boolean fileIsWriteOnly = false;

                // A new file opened for writing is created without the binary header, in the plain ascii format.
                if ((!fileAlreadyExists) && ((Flags & FileAccessCodes._O_WRONLY) > 0))
                {
                    fileIsWriteOnly = true;
                }
                // A file flagged write-only here makes FileReadBytes refuse reads on it with
                // -3021.
                FileDetails tempHolder = new FileDetails(fileStream, fileIsBinary, fileIsWriteOnly);
                openedFiles.Add(handle, tempHolder);

                if (fileAlreadyExists)
                {
                    uint globalIdentifier = 0;

                    // Reading an empty file returns 0 and leaves globalIdentifier at 0, so a
                    // read-write open of a new file without CREAT falls into the mismatch branch
                    // and becomes a headerless text file.
                    returnValue = ReadLongInteger(handle, ref globalIdentifier);

                    if (returnValue < 0)
                    {
                        needsCleanUp = true;
                    }
                    else if(globalIdentifier != FileDetails.FILE_MAGIC)
                    {
                        // Any other leading value means a plain file: it is marked text and
                        // rewound so the first bytes are readable.
                        fileIsBinary = false;
                        openedFiles[handle].IsFileBinary = fileIsBinary;
                        fileStream.Seek(0, SeekOrigin.Begin);
                    }
                    else
                    {
                        returnValue = ReadSignedLongInteger(handle, ref tempHolder.FileFormatVersion);

                        if (returnValue < 0)
                        {
                            needsCleanUp = true;
                        }
                        else if(tempHolder.FileFormatVersion > FileDetails.FILE_CURR_VER)//for any other future version and file format, don't read
                        {
                            returnValue = -4005;
                            needsCleanUp = true;
                        }
                    }
                    
                }

                else
                {
                    if (fileIsBinary)
                    {
                        // Header writes go through WriteArray, which accepts the file because it
                        // is still marked binary at this point.
                        returnValue = WriteLongInteger(handle, FileDetails.FILE_MAGIC);
                        if (returnValue < 0)
                        {
                            needsCleanUp = true;
                        }
                        else
                        {
                            returnValue = WriteSignedLongInteger(handle, FileDetails.FILE_CURR_VER);
                            if (returnValue < 0)
                            {
                                needsCleanUp = true;
                            }
                        }
                    }
                }
                
                if (!needsCleanUp && (Flags & FileAccessCodes._O_APPEND) > 0)
                {
                    // Position in file should be positioned properly when file is first opened, but just in case...
                    fileStream.Seek(0, SeekOrigin.End);
                }

            }
            catch (FileNotFoundException)
            {
                return -3024;
            }
            catch (IOException)
            {
                return -3025;
            }
            catch (Exception)
            {
                return -3036;
            }

            // On a header failure the entry, the handle number and the stream are all released
            // before the status is returned.
            if (needsCleanUp)
            {
                openedFiles.Remove(handle);
                _fileHandleStorage.ReleaseSpecifiedFileHandle(handle);
                fileStream.Close();
                return returnValue;
            }
            return handle;
        }

        /// <summary>
        /// Reads up to len bytes into outputBuf starting at offset, allocating offset plus len
        /// bytes when the buffer is null. It returns the byte count the stream delivers, which can
        /// be short and is 0 at end of file. A missing handle or a buffer that is too small throws
        /// CresException.
        /// </summary>
        protected int FileReadBytes(Int16 handle, ref byte[] outputBuf, int offset, int len)
        {
            int returnValue = 0;
            if (!WasStartFileOperationsCalled())
            {
                Error("StartFileOperations should be called before reading file");
                return -3000;
            }
            FileUser userInfo = GetCurrentFileUser();
            Dictionary<int, FileDetails> openedFiles = userInfo.FilesOpenedByUser;
            if (openedFiles.ContainsKey(handle))
            {
                FileDetails fileInfo = openedFiles[handle];
                if(fileInfo.IsFileWriteOnly)
                {
                    return (-3021);
                }
                FileStream fileStream = openedFiles[handle].stream;

                if (outputBuf == null)
                {
                    outputBuf = new byte[offset + len];
                }
                else if (outputBuf.Length < (offset + len))
                {
                    throw new CresException("Output buffer too small to read from file\r\n");
                }
                returnValue = fileStream.Read(outputBuf, offset, len);
            }
            else
            {
                throw new CresException("Cannot find file in open list");
            }
            return returnValue;
        }

        /// <summary>
        /// Reads raw bytes and decodes them with the configured code page into an ASCII-encoded
        /// string; other string encodings get -4002. A read of zero bytes empties the buffer.
        /// </summary>
        public int FileRead(Int16 handle, CrestronString buffer, UInt16 length)
        {
            int returnValue = -3020;
            byte[] localBuffer = null;
            if (buffer.StringEncoding != CrestronStringEncoding.eEncodingASCII)
            {
                return -4002;
            }
            try
            {
                
                // A missing handle throws CresException inside the helper, which the general catch
                // below logs and turns into -3036.
                returnValue = FileReadBytes(handle, ref localBuffer, 0, (int)length);
                
                if (returnValue > 0)
                {
                    buffer.UpdateValue(ASCIIEncoding.GetEncoding(SplusInterfaceConstants.CODE_PAGE_TO_USE).GetString(localBuffer, 0, returnValue));
                }
                else
                {
                    buffer.UpdateValue(string.Empty);
                }
            }
            catch (IOException)
            {
                returnValue = -3035;
            }
            catch (Exception e)
            {
                Error("FileRead: got exception {0}\r\n", e.Message);
                returnValue = -3036;
            }
            return returnValue;
        }

        /// <summary>
        /// Moves the position and returns it relative to the data area. For a binary file,
        /// FileSeek(h, 10, 0) seeks to 10 plus FILE_BEGIN_LOC and reports 10. Positions that would
        /// land inside the header are clamped to its end and reported as 0.
        /// </summary>
        public long FileSeek(Int16 handle, UInt32 offset, UInt16 origin)
        {
            if (!WasStartFileOperationsCalled())
            {
                Error("StartFileOperations should be called before FileSeek");
                return -3000;
            }
            long returnValue = -3020;
            FileUser userInfo = GetCurrentFileUser();
            Dictionary<int, FileDetails> openedFiles = userInfo.FilesOpenedByUser;
            if (openedFiles.ContainsKey(handle))
            {
                SeekOrigin seekOrigin = SeekOrigin.Begin;
                FileStream fileStream = openedFiles[handle].stream;
                // An origin outside 0 to 2 falls back to Begin without the header shift.
                switch (origin)
                {
                    case 0:
                        seekOrigin = SeekOrigin.Begin;
                        if (openedFiles[handle].IsFileBinary)
                        {
                            offset = offset + FileDetails.FILE_BEGIN_LOC;
                        }
                        break;
                    case 1:
                        seekOrigin = SeekOrigin.Current;
                        break;
                    // The offset is unsigned, so seeking from the end can only move past the end
                    // of the file.
                    case 2:
                        seekOrigin = SeekOrigin.End;
                        break;
                }

                try
                {
                    returnValue = fileStream.Seek((long)offset, seekOrigin);
                    if (openedFiles[handle].IsFileBinary)
                    {
                        if (fileStream.Position < FileDetails.FILE_BEGIN_LOC)
                        {
                            fileStream.Position = FileDetails.FILE_BEGIN_LOC;
                        }
                        if (returnValue < FileDetails.FILE_BEGIN_LOC)
                        {
                            returnValue = 0;//at the beginning of the file
                        }
                        else
                        {
                            returnValue -= FileDetails.FILE_BEGIN_LOC;//SIMPL excludes the first 8 bytes from the overall length of the file
                        }
                    }
                }
                catch (IOException)
                {
                    returnValue = -3035;
                }
                catch (ArgumentException)
                {
                    returnValue = -3029;
                }
                catch (ObjectDisposedException)
                {
                    returnValue = -3020;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Writes len bytes from offset, clipped to what the buffer holds. With a 5-byte buffer,
        /// offset 0 and len 8, dataLen becomes 8 minus (8 minus 5), which is 5, and 5 is returned.
        /// It checks no start, binary or write-only state; callers do that.
        /// </summary>
        protected int FileWriteBytes(Int16 handle, byte[] buffer, int offset, int len)
        {
            FileUser userInfo = GetCurrentFileUser();
            Dictionary<int, FileDetails> openedFiles = userInfo.FilesOpenedByUser;
            if (openedFiles.ContainsKey(handle))
            {
                FileStream fileStream = openedFiles[handle].stream;

                int dataLen = len;

                if ((len + offset) > buffer.Length)
                {
                    dataLen -= (len + offset) - buffer.Length;
                }
                fileStream.Write(buffer, offset, dataLen);
                return dataLen;
            }
            else
                throw new CresException("File not found in opened list");
        }

        /// <summary>
        /// Writes the string's raw code-page bytes with no encoding or length prefix, unlike
        /// WriteString. A length beyond the data is clipped, so writing AB with length 10 writes 2
        /// bytes and returns 2.
        /// </summary>
        public int FileWrite(Int16 handle, CrestronString buffer, UInt16 length)
        {
            int returnValue = -3020;
            if (buffer.StringEncoding != CrestronStringEncoding.eEncodingASCII)
            {
                return -4002;
            }
            // Checked after the encoding test, so a non-ASCII string gets -4002 even when file
            // operations were never started.
            if (!WasStartFileOperationsCalled())// very important
            {
                Error("StartFileOperations should be called before writing file");
                return -3000;
            }

            try
            {
                returnValue = FileWriteBytes(handle, ASCIIEncoding.GetEncoding(SplusInterfaceConstants.CODE_PAGE_TO_USE).GetBytes(buffer.Value.ToString()), 0, length);
                if (returnValue < 0)
                {
                    return returnValue;
                }
            }
            catch (IOException)
            {
                returnValue = -3035;
            }
            catch (ArgumentException)
            {
                returnValue = -3029;
            }
            catch (NotSupportedException)
            {
                returnValue = -3021;
            }
            catch (CresException)
            {
                returnValue = -3020;
            }
            catch (Exception e)
            {
                Error("FileWrite: got exception {0}\r\n", e.Message);
                returnValue = -3036;
            }
            
            return returnValue;
        }

        /// <summary>
        /// Ends a search; it returns -1 when no FindFirst is active or the thread never called
        /// StartFileOperations.
        /// </summary>
        public Int16 FindClose()
        {
            if (WasStartFileOperationsCalled())
            {
                FileUser userInfo = GetCurrentFileUser();
                if (userInfo.FileSearchList == null)
                {
                    Error("FindClose called before FindFirst");
                    return -1;
                }
                userInfo.FileSearchList.Clear();
                // a FindNext after FindClose is not guarded against, the list is just removed
                userInfo.FileSearchList = null;
                return 0;
            }
            return (-1);
        }

        /// <summary>
        /// Fills FILE_INFO from the entry's creation time using the FAT packed layout. The date is
        /// year minus 1980 in bits 9 to 15, month in bits 5 to 8 and day in bits 0 to 4. The time
        /// stores hours, minutes and two-second units, so 13:45:30 packs to 13*2048 + 45*32 + 15,
        /// which is 28079.
        /// </summary>
        protected void ConvertFileSystemInfoToFileInfo(FileSystemInfo fsInfo, ref FILE_INFO fInfo)
        {
            fInfo.iAttributes = (UInt16)fsInfo.Attributes;
            fInfo.iDate = (UInt16)(((((fsInfo.CreationTime.Year - 1980) & 0x7F) << 9)) |
            ((fsInfo.CreationTime.Month & 0xF) << 5) |
            ((fsInfo.CreationTime.Day) & 0x1F));
            fInfo.iTime = (UInt16)(((fsInfo.CreationTime.Hour & 0x1F) << 11) |
                ((fsInfo.CreationTime.Minute & 0x3F) << 5) |
                (((fsInfo.CreationTime.Second / 2) & 0x1F)));
            // Directories report size 0; file sizes are truncated to 32 bits.
            if ((fsInfo.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
            {
                fInfo.lSize = 0x00000000;
            }
            else
            {
                fInfo.lSize = (UInt32)((FileInfo)fsInfo).Length;
            }
            fInfo.Name = fsInfo.Name;
        }

        /// <summary>
        /// Per-program search: on a control system the pattern is moved into the program's
        /// subdirectory.
        /// </summary>
        public Int16 FindFirst(CrestronString searchPath, ref FILE_INFO Info)
        {
            return FindFirstNotShared(searchPath.Value.ToString(), ref Info);
        }
		public Int16 FindFirst(string searchPath, ref FILE_INFO Info)
        {
            return FindFirstNotShared(searchPath, ref Info);
        }

        /// <summary>
        /// Shared search: the path is used without the program subdirectory.
        /// </summary>
        public Int16 FindFirstShared(CrestronString searchPath, ref FILE_INFO Info)
        {
            return FindFirstSharedInternal( searchPath.Value.ToString(), ref Info);
        }
		public Int16 FindFirstShared(string searchPath, ref FILE_INFO Info)
        {
            return FindFirstSharedInternal(searchPath, ref Info);
        }
        private Int16 FindFirstNotShared(string searchPath, ref FILE_INFO Info)
        {
            Int16 status;
            if( InitialParametersClass.IsPlatformPc() )
            {
                status = FindFirstSharedInternal(searchPath.ToString(), ref Info );
            }
            else
            {
                status = FindFirstSharedInternal(MakeProgramFilenameStr(searchPath.ToString()), ref Info );
            }
            return status;
        }
        /// <summary>
        /// Builds a snapshot of matching entries on the thread's FileUser, then returns the first
        /// visible one; FindNext consumes the rest. A blank path gives -3002 even before the start
        /// check.
        /// </summary>
        private Int16 FindFirstSharedInternal(string searchPath, ref FILE_INFO Info)
        {
            string directory = string.Empty;
            if(searchPath.Trim().Length == 0)
            {
                return -3002;
            }
            if (!WasStartFileOperationsCalled())
            {
                Error("StartFileOperations should be called before FindFirst");
                return -3000;
            }

            // Verify that we are not looking inside a folder that the program is not allowed to access.
            // If so the search list is left null, and we return with the value that shows there are no more provideable results,
            // with no indication that there were any hidden files.
            if( HiddenDirectories.IsDirHidden( searchPath ) )
            {
                return -1;
            }

            string searchPattern;
            FileUser userInfo = GetCurrentFileUser();
            try
            {
                userInfo.FileSearchList = new List<FileSystemInfo>();
                if( InitialParametersClass.IsPlatformPc() )
                {
                    searchPath = searchPath.TrimStart(new char[] { '\\', '/' });
                }
                string combinedPath = FileUtils.CombinePaths(userInfo.CurrentDirectory, searchPath);
                Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref combinedPath);
                // Check with the following:
                // 1. if the searchPath refers to an actual directory with no wildcards, 
                // then copy everything in the directory
                if (Directory.Exists(combinedPath))
                {
                    directory = combinedPath;
                    searchPattern = "*";
                }
                else
                {
                    // 2. else see if it is a request for a file specifically;
                    directory = Path.GetDirectoryName(combinedPath);
                    // A path with no directory part searches the root separator directory with the
                    // whole combined path as the pattern.
                    if (String.IsNullOrEmpty(directory))
                    {
                        directory = Path.DirectorySeparatorChar.ToString();
                        searchPattern = combinedPath;// they provided us with relative path like "Test.txt" or something like "*.*"
                    }
                    else
                    {
                        if(!Directory.Exists(directory))
                        {
                            return (-1);
                        }
                        searchPattern = Path.GetFileName(combinedPath);
                    }
                }
                DirectoryInfo dirInfo = new DirectoryInfo(directory);
                userInfo.FileSearchList.AddRange(dirInfo.GetFileSystemInfos(searchPattern));
            }
            catch (DirectoryNotFoundException)
            {
                if (IsShowExtraEnabled)
                {
                    Error(ErrorLogger.ECrestronErrorLevels.Debug, directory + " does not exist\n\r");
                }
            }

            // Hidden entries are dropped from the front of the list until a visible one is found
            // or the list runs out, which returns -1.
            while (userInfo.FileSearchList.Count > 0)
            {
                FileSystemInfo tempFsInfo;
                tempFsInfo = userInfo.FileSearchList[0];
                if ( ! HiddenDirectories.IsDirHidden(tempFsInfo.FullName) )
                {
                ConvertFileSystemInfoToFileInfo(tempFsInfo, ref Info);
                userInfo.FileSearchList.RemoveAt(0);
                return 0;
            }
                userInfo.FileSearchList.RemoveAt(0);
            }
            return (-1);
        }

        /// <summary>
        /// Continues the FindFirst snapshot. Unlike FindFirst it also skips entries that no longer
        /// exist, since the snapshot may be stale.
        /// </summary>
        public Int16 FindNext(ref FILE_INFO Info)
        {
            if (!WasStartFileOperationsCalled())
            {
                Error("StartFileOperations should be called before FindNext");
                return -3000;
            }
            FileUser userInfo = GetCurrentFileUser();
            if (userInfo.FileSearchList == null)
            {
                Error("FindFirst should be called before FindNext");
                return -1;
            }
            while (userInfo.FileSearchList.Count > 0)
            {
                FileSystemInfo tempFsInfo = userInfo.FileSearchList[0];
                if (tempFsInfo.Exists && ! HiddenDirectories.IsDirHidden( tempFsInfo.FullName ) )
                {
                    ConvertFileSystemInfoToFileInfo(tempFsInfo, ref Info);
                    userInfo.FileSearchList.RemoveAt(0);
                    return 0;
                }
                userInfo.FileSearchList.RemoveAt(0);
            }
            return (-1);
        }

        /// <summary>
        /// Returns an empty string before StartFileOperations; otherwise the directory always ends
        /// with a separator.
        /// </summary>
        public string GetCurrentDirectory()//not exposed via SIMPL+ to user
        {
            if (!WasStartFileOperationsCalled())
            {
                return string.Empty;
            }

            FileUser userInfo = GetCurrentFileUser();
            string retVal = userInfo.CurrentDirectory;
            if (!retVal.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                retVal += Path.DirectorySeparatorChar;
            }
            return retVal;
        }

        /// <summary>
        /// Per-program variant: the FriendlyName subdirectory is created inside the requested
        /// directory.
        /// </summary>
        public Int16 MakeDirectory(CrestronString DirName)
        {
            return MakeDirectoryCommon(DirName.Value.ToString(), FriendlyName);
        }
        public Int16 MakeDirectory(string DirName)
        {
            return MakeDirectoryCommon(DirName, FriendlyName);
        }
        /// <summary>
        /// Shared variant: only the requested directory is created.
        /// </summary>
        public Int16 MakeDirectoryShared(CrestronString DirName)
        {
            return MakeDirectoryCommon(DirName.Value.ToString(), null);
        }

        public Int16 MakeDirectoryShared(string DirName)
        {
            return MakeDirectoryCommon(DirName, null);
        }

        /// <summary>
        /// Combines the name with the current directory, optionally appends a program subdirectory,
        /// checks that the final path allows creation and creates it. Intermediate directories are
        /// created as needed. With logs and App01 the target is the current directory, then logs,
        /// then App01.
        /// </summary>
        public Int16 MakeDirectoryCommon(string DirName, string AppendDirectory)
        {
            // An empty name is rejected before the start check, so it returns -3002 even on an
            // unstarted thread.
            if (DirName.Length == 0)
            {
                return (-3002);
            }
            if (!WasStartFileOperationsCalled())
            {
                Error("StartFileOperations should be called before MakeDirectory");
                return -3000;
            }
			if (InitialParametersClass.IsRunningOnMonoOrDotNet())
			{
				// Backslashes are converted before validation so the same name validates on both
				// runtimes.
				DirName = DirName.Replace("\\", "/");
			}	
            if (FileUtils.IsValidDirName(DirName) == false)
            {
                Error("MakeDirectory - Parameter contains invalid character(s)");
                return (-3002);
            }

            FileUser userInfo = GetCurrentFileUser();
            if (InitialParametersClass.IsPlatformPc())
            {
                DirName = DirName.TrimStart(new char[] { '\\', '/' });//leading separators are stripped so that the path stays relative on PC
                AppendDirectory = null;
            }
            string path = FileUtils.CombinePaths(userInfo.CurrentDirectory, DirName);

            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);
            try
            {
                // Check to see if there is a second step - if so, append it to the directory in question.
                if (AppendDirectory != null)
                {
                    path = path + Path.DirectorySeparatorChar + AppendDirectory;
                }

                if (HiddenDirectories.IsAddDeleteDirectoryOperationPermitted(path))
                {
                    Directory.CreateDirectory(path);
                    return (0);
                }
                else
                {
                    return -4000;
                }
            }
            catch (UnauthorizedAccessException)
            {
                return (-4000);
            }
            catch (PathTooLongException)
            {
                return -3017;
            }
            catch (Exception e)
            {
                Error("MakeDirectory: got exception {0}\r\n", e.Message);
                return -3036;
            }
        }
        #region File Read Methods

        //value classes

        //POSTCONDITION: i gets set to whatever is read in from the file and AT LEAST
        //SIZEOF_INT bytes are read.
        protected Int16 ReadValue<T>(Int16 FileHandle, ref T i)
        {
            Int16 returnValue = -3020;

            byte[] localBuffer = null;
            try
            {
                returnValue = (Int16)FileReadBytes(FileHandle, ref localBuffer, 0, System.Runtime.InteropServices.Marshal.SizeOf(i));
                if (returnValue <= 0)
                {
                    return returnValue;
                }
                ConvertByteArrayToValue<T>(ref i, localBuffer);
                
                returnValue = (Int16)System.Runtime.InteropServices.Marshal.SizeOf(i);

            }
            catch (IOException)
            {
                returnValue = -3035;
            }
            catch (CresException e)
            {
                // Unsupported types and unknown handles both raise CresException, reported as
                // -4001.
                Error("ReadValue<T>: got CresException {0}\r\n", e.Message);
                returnValue = -4001;
            }
            catch (Exception e)
            {
                Error("ReadValue<T>: got exception {0}\r\n", e.Message);
                returnValue = -3036;
            }

            return returnValue;
        }
        /// <summary>
        /// Decodes the first bytes of the buffer into one of the four supported integer types in
        /// the machine byte order that BitConverter uses; any other T throws CresException.
        /// </summary>
        private static void ConvertByteArrayToValue<T>(ref T i, byte[] localBuffer)
        {
            { //Convert For Value Types

                UInt16 a = 0;
                UInt32 b = 0;
                Int16 c = 0;
                Int32 d = 0;
                IFormatProvider provider = new System.Globalization.CultureInfo("en-US", true);

                if (typeof(T) == a.GetType())
                {
                    a = BitConverter.ToUInt16(localBuffer, 0);
                    i = (T)Convert.ChangeType(a, i.GetType(), provider);
                    return;
                }
                if (typeof(T) == b.GetType())
                {
                    b = BitConverter.ToUInt32(localBuffer, 0);
                    i = (T)Convert.ChangeType(b, i.GetType(), provider);
                    return;
                }
                if (typeof(T) == c.GetType())
                {
                    c = BitConverter.ToInt16(localBuffer, 0);
                    i = (T)Convert.ChangeType(c, i.GetType(), provider);
                    return;
                }
                if (typeof(T) == d.GetType())
                {
                    d = BitConverter.ToInt32(localBuffer, 0);
                    i = (T)Convert.ChangeType(d, i.GetType(), provider);
                    return;
                }
                else
                {
                    throw new CresException("Converstion for this type not supported yet");
                }
            }
        }
        /// <summary>
        /// Reads a two-dimensional array stored as rows, then columns, then raw elements in
        /// row-major order. A null or empty array gives -3002, because the first element is needed
        /// for the element size. It returns the element bytes read, not counting the two dimension
        /// words.
        /// </summary>
        protected int ReadArray<T>(Int16 FileHandle, ref T[, ] iArray)
        {
            int returnValue = -3020;
            byte[] localBuffer = null;
            if (iArray == null)
            {
                return -3002;
            }

            try
            {
                int arrayLen = iArray.Length;
                if (arrayLen == 0)
                {
                    return -3002;
                }
                T val = iArray[0, 0];
                int valSize = System.Runtime.InteropServices.Marshal.SizeOf(val);//merely to determine how many bytes to read for each type.
                arrayLen = arrayLen * valSize;
                UInt32 a = 0, b = 0;
                returnValue = ReadLongInteger(FileHandle, ref a);
                if (returnValue < 0)
                {
                    return returnValue;
                }
                returnValue = ReadLongInteger(FileHandle, ref b);
                if (returnValue < 0)
                {
                    return returnValue;
                }
                // Stored dimensions win. Passing a [2,3] UInt16 array for stored 4 by 5 data
                // replaces it with a new [4,5] array and reads 4*5*2, which is 40 bytes.
                if ((a != iArray.GetLength(0)) || (b != iArray.GetLength(1)))
                {
                    //a = stored dimension-(1), b = stored dimension-(2)
                    iArray = new T[a, b];
                    Error(ErrorLogger.ECrestronErrorLevels.Warning, "Array resized during read");
                    arrayLen = (int)(a * b) * valSize;//in terms of number of bytes
                }
                returnValue = FileReadBytes(FileHandle, ref localBuffer, 0, arrayLen);
                if (returnValue > 0)
                {
                    Buffer.BlockCopy(localBuffer, 0, iArray, 0, returnValue);
                }
            }
            catch (IOException)
            {
                returnValue = -3035;
            }
            catch (Exception e)
            {
                Error("ReadArray: got exception {0}\r\n", e.Message);
                returnValue = -3036;
            }

            return returnValue;
        }

        /// <summary>
        /// One-dimensional form: an element count followed by raw elements. A size mismatch
        /// replaces the array with one of the stored length and logs a warning.
        /// </summary>
        protected int ReadArray<T>(Int16 FileHandle, ref T[] iArray)
        {
            Int16 returnValue = -3020;
            byte[] localBuffer = null;
            if (iArray == null)
            {
                return -3002;
            }

            try
            {
                int arrayLen = iArray.Length;
                if (arrayLen == 0)
                {
                    return -3002;
                }
                T val = iArray[0];
                int valSize = System.Runtime.InteropServices.Marshal.SizeOf(val);//merely to determine how many bytes to read for each type.
                arrayLen = arrayLen * valSize;
                UInt32 a = 0;
                returnValue = ReadLongInteger(FileHandle, ref a);
                if (returnValue < 0)
                {
                    return returnValue;
                }
                if (a != iArray.GetLength(0))
                {
                    //a = stored dimension-(1)
                    iArray = new T[a];
                    Error(ErrorLogger.ECrestronErrorLevels.Warning, "Array resized during read");
                    arrayLen = (int)(a) * valSize;//in terms of number of bytes
                }
                returnValue = (Int16)FileReadBytes(FileHandle, ref localBuffer, 0, arrayLen);
                if (returnValue > 0)
                {
                    Buffer.BlockCopy(localBuffer, 0, iArray, 0, returnValue);
                }
            }
            catch (IOException)
            {
                returnValue = -3035;
            }
            catch (Exception e)
            {
                Error("ReadArray: got exception {0}\r\n", e.Message);
                returnValue = -3036;
            }

            return returnValue;
        }

        /// <summary>
        /// Reads one 2-byte unsigned value.
        /// </summary>
        public Int16 ReadInteger(Int16 FileHandle, ref UInt16 i)
        {
            return ReadValue<UInt16>(FileHandle, ref i);
        }
        /// <summary>
        /// Reads a two-dimensional unsigned 16-bit array, resizing it to the stored dimensions when
        /// needed.
        /// </summary>
        public int ReadIntegerArray(Int16 FileHandle, ref UInt16[, ] iArray)
        {

            return ReadArray<UInt16>(FileHandle, ref iArray);

        }

        public int ReadIntegerArray(Int16 FileHandle, ref UInt16[] iArray)
        {

            return ReadArray<UInt16>(FileHandle, ref iArray);

        }

        /// <summary>
        /// Reads one 4-byte unsigned value; FileOpenGeneral also uses it for the header's magic
        /// number.
        /// </summary>
        public Int16 ReadLongInteger(Int16 FileHandle, ref UInt32 i)
        {
            return ReadValue<UInt32>(FileHandle, ref i);
        }

        public int ReadLongIntegerArray(Int16 FileHandle, ref UInt32[, ] iArray)
        {

            return ReadArray<UInt32>(FileHandle, ref iArray);
        }

        public int ReadLongIntegerArray(Int16 FileHandle, ref UInt32[] iArray)
        {

            return ReadArray<UInt32>(FileHandle, ref iArray);
        }

        /// <summary>
        /// Reads one 2-byte signed value.
        /// </summary>
        public Int16 ReadSignedInteger(Int16 FileHandle, ref Int16 i)
        {
            return ReadValue<Int16>(FileHandle, ref i);
        }

        public int ReadSignedIntegerArray(Int16 FileHandle, ref Int16[ , ] iArray)
        {

            return ReadArray<Int16>(FileHandle, ref iArray);
        }

        public int ReadSignedIntegerArray(Int16 FileHandle, ref Int16[] iArray)
        {

            return ReadArray<Int16>(FileHandle, ref iArray);
        }

        /// <summary>
        /// Reads one 4-byte signed value; FileOpenGeneral uses it for the header's format version.
        /// </summary>
        public Int16 ReadSignedLongInteger(Int16 FileHandle, ref Int32 i)
        {
            return ReadValue<Int32>(FileHandle, ref i);
        }

        public int ReadSignedLongIntegerArray(Int16 FileHandle, ref Int32[, ] iArray)
        {

            return ReadArray<Int32>(FileHandle, ref iArray);
        }

        public int ReadSignedLongIntegerArray(Int16 FileHandle, ref Int32[] iArray)
        {

            return ReadArray<Int32>(FileHandle, ref iArray);
        }

        /// <summary>
        /// Reads a string record: a 4-byte encoding, a 4-byte byte count and then the bytes. ASCII
        /// records are decoded with the configured code page and UTF-16 records as little-endian
        /// Unicode. A too-small string is enlarged first.
        /// </summary>
        public Int16 ReadString(Int16 FileHandle, ref CrestronString s)
        {
            Int16 returnValue = -3020;
            byte[] localBuffer = null;
            int maxLenOfStr = s.MaxCapacity;
            try
            {
                UInt32 encoding = 0;
                returnValue = ReadLongInteger(FileHandle, ref encoding);
                if (returnValue < 0)
                {
                    return returnValue;
                }
                if (encoding != (UInt32)CrestronStringEncoding.eEncodingASCII && encoding != (UInt32)CrestronStringEncoding.eEncodingUTF16)
                {
                    // Only ASCII and UTF-16 encodings are accepted; anything else gives -4002 and
                    // leaves the string unchanged.
                    return -4002;
                }
                Int32 lenOfSerializedString = 0;
                returnValue = ReadSignedLongInteger(FileHandle, ref lenOfSerializedString);
                if (returnValue < 0)
                {
                    return returnValue;
                }
                if (lenOfSerializedString == 0)
                {
                    s.UpdateValue("");
                    // A zero-length record empties the string and returns the 4 from the length
                    // read.
                    return returnValue;
                }
                if (lenOfSerializedString > maxLenOfStr)
                {
                    s.ResizeString(lenOfSerializedString);
                }
                returnValue = (Int16)FileReadBytes(FileHandle, ref localBuffer, 0, lenOfSerializedString);
                if (returnValue > 0)
                {
                    if (encoding == (UInt32)CrestronStringEncoding.eEncodingASCII)
                    {
                        s.UpdateValue(ASCIIEncoding.GetEncoding(SplusInterfaceConstants.CODE_PAGE_TO_USE).GetString(localBuffer, 0, (int)returnValue));
                    }
                    else
                    {
                        s.UpdateValue(UnicodeEncoding.Unicode.GetString(localBuffer, 0, (int)returnValue));
                    }
                }
            }
            catch (IOException)
            {
                returnValue = -3035;
            }
            catch (CresException e)
            {
                Error("ReadString: got exception {0}\r\n", e.Message);
                returnValue = -3020;
            }
            catch (Exception e)
            {
                Error("ReadString: got exception {0}\r\n", e.Message);
                returnValue = -3036;
            }

            return returnValue;
        }

        /// <summary>
        /// Reads an element count, then that many string records. When the count differs, the array
        /// is replaced by copies of the original first element, so every new slot gets its capacity
        /// and encoding. It returns the summed payload bytes.
        /// </summary>
        public Int16 ReadStringArray(Int16 FileHandle, ref CrestronString[] sArray)
        {
            Int16 returnValue = -3020;
            int totalReadBytes = 0;
            if (sArray == null || sArray.Length == 0)
            {
                return -3002;
            }
            try
            {
                int nStrArrayMaxLength = sArray[0].MaxCapacity;
                int arrayLen = sArray.Length * nStrArrayMaxLength;
                // A first element with zero capacity makes the array unusable, and the read is
                // refused with -3002.
                if (arrayLen == 0)
                {
                    return -3002;
                }
                UInt32 a = 0;//dimension of array
                returnValue = ReadLongInteger(FileHandle, ref a);
                if (returnValue < 0)
                {
                    return returnValue;
                }
                if (sArray.Length != a)
                {
                    CrestronString val = sArray[0];
                    Error(ErrorLogger.ECrestronErrorLevels.Warning, "Array will be resized");
                    sArray = new CrestronString[a];
                    for (int i = 0; i < a; i++)
                    {
                        sArray[i] = new CrestronString(val);
                    }
                }
                for (int i = 0; i < sArray.Length; i++)
                {
                    returnValue = ReadString(FileHandle, ref sArray[i]);
                    if (returnValue < 0)
                    {
                        return returnValue;
                    }
                    totalReadBytes += returnValue;
                }
                return ((Int16)totalReadBytes);
            }
            catch (IOException)
            {
                returnValue = -3035;
            }
            catch (Exception e)
            {
                Error("ReadStringArray: got exception {0}\r\n", e.Message);
                returnValue = -3036;
            }
            return returnValue;
        }

        /// <summary>
        /// The overloads below differ only in how the byte count is returned to the caller.
        /// </summary>
        public Int16 ReadStructure(Int16 FileHandle, SplusStructureBase structure)
        {
            int numBytes = 0;
            return (ReadStructure(FileHandle, structure, ref numBytes));
        }

        public Int16 ReadStructure(Int16 FileHandle, SplusStructureBase structure, ref UInt32 totalBytes)
        {
            int totalBytes32 = 0;
            Int16 retVal = (ReadStructure(FileHandle, structure, ref totalBytes32));
            totalBytes = (UInt32)totalBytes32;
            return (retVal);
        }

        public Int16 ReadStructure(Int16 FileHandle, SplusStructureBase structure, ref UInt16 totalBytes)
        {
            int totalBytes32 = 0;
            Int16 retVal = ReadStructure(FileHandle, structure, ref totalBytes32);
            totalBytes = (UInt16)totalBytes32;
            return (retVal);
        }

        public Int16 ReadStructure(Int16 FileHandle, SplusStructureBase structure, ref Int16 totalBytes)
        {
            int totalBytes32 = 0;
            Int16 retVal = (ReadStructure(FileHandle, structure, ref totalBytes32));
            totalBytes = (Int16)totalBytes32;
            return (retVal);
        }

        /// <summary>
        /// Reads a structure record whose first 4 bytes give the total record length, including
        /// those 4 bytes. The method returns numBytes, so a caught exception reports 0 rather than
        /// the error code.
        /// </summary>
        public Int16 ReadStructure(Int16 FileHandle, SplusStructureBase structure, ref int totalBytes)
        {
            Int16 returnValue = -3020;
            int numBytes = 0;
            if (structure == null)
            {
                return -3002;
            }
            if (!WasStartFileOperationsCalled())
            {
                Error("StartFileOperations should be called before reading file");
                return -3000;
            }
            if (!IsFileBinary(FileHandle))
            {
                return (-4002);
            }
            byte[] localBuffer = null;

            try
            {
                Int32 lenOfArray = 0;
                returnValue = ReadSignedLongInteger(FileHandle, ref lenOfArray);
                if (returnValue < 0)
                {
                    return returnValue;
                }

                // For a length of 20, the buffer holds 20 bytes; the length fills bytes 0 to 3 and
                // the remaining 16 are read from the file at offset 4.
                localBuffer = new byte[lenOfArray];
                // the length read is kept as the first 4 bytes of the buffer
                Buffer.BlockCopy(BitConverter.GetBytes(lenOfArray), 0, localBuffer, 0, 4);
                returnValue = (Int16)FileReadBytes(FileHandle, ref localBuffer, 4, (lenOfArray - 4));

                if (returnValue <= 0)
                {
                    return returnValue;
                }

                // The length is copied back to the front of the buffer so the structure
                // deserializer sees the complete record as written.
                structure.ConvertFromByteArray(localBuffer, false);
                structure.PopulateCustomAttributeList(false);
                numBytes = lenOfArray;
            }
            catch (IOException)
            {
                returnValue = -3035;
            }
            catch (CresException)
            {
                returnValue = -3020;
            }
            catch (Exception e)
            {
                Error("ReadStructure: got exception {0}\r\n", e);
                returnValue = -3036;
            }

            totalBytes = numBytes;
            return ((Int16)numBytes);
        }
        #endregion

        /// <summary>
        /// Per-program removal: it targets the FriendlyName subdirectory inside DirName and then
        /// DirName itself.
        /// </summary>
        public Int16 RemoveDirectory(CrestronString DirName)
        {
            return RemoveDirectoryCommon(DirName.Value.ToString(), FriendlyName);
        }
        public Int16 RemoveDirectory(string DirName)
        {
            return RemoveDirectoryCommon(DirName, FriendlyName);
        }
        /// <summary>
        /// Shared removal: only DirName itself is targeted.
        /// </summary>
        public Int16 RemoveDirectoryShared(CrestronString DirName)
        {
            return RemoveDirectoryCommon(DirName.Value.ToString(), null);
        }
        public Int16 RemoveDirectoryShared(string DirName)
        {
            return RemoveDirectoryCommon(DirName, null);
        }
        /// <summary>
        /// Removes an empty directory. A non-empty target gives -3028, a missing one -3024, and a
        /// disallowed path -4000.
        /// </summary>
        private Int16 RemoveDirectoryCommon(string DirName, string AppendDirectory)
        {
            if (DirName.Length == 0)
            {
                return (-3002);
            }
            if (!WasStartFileOperationsCalled())
            {
                Error("StartFileOperations should be called before RemoveDirectory");
                return -3000;
            }
            if (InitialParametersClass.IsPlatformPc())
            {
                DirName = DirName.TrimStart(new char[] { '\\', '/' });//leading separators are stripped so that the path stays relative on PC
                AppendDirectory = null;
            }

            FileUser userInfo = GetCurrentFileUser();
            string path = FileUtils.CombinePaths(userInfo.CurrentDirectory, DirName);
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);
            try
            {
                if (HiddenDirectories.IsAddDeleteDirectoryOperationPermitted(path) == false)
                {
                    return -4000;
                }
                if (Directory.Exists(path) == false)
                {
                    return -3024;
                }

                // The program subdirectory is removed first and only if empty. A non-empty one
                // stops the call before the parent is examined.
                if (AppendDirectory != null)
                {
                    string appendPath = path + Path.DirectorySeparatorChar + AppendDirectory;
                    if (Directory.Exists(appendPath))
                    {
                        if ((Directory.GetFileSystemEntries(appendPath)).Length > 0 ||
                            (Directory.GetDirectories(appendPath)).Length > 0)
                        {
                            return -3028;
                        }
                        Directory.Delete(appendPath);
                    }
                }
                if ((Directory.GetFileSystemEntries(path)).Length > 0 ||
                    (Directory.GetDirectories(path)).Length > 0)
                {
                    // With a program subdirectory, anything left in path outside of it remains
                    // and the call still reports success.
                    if (AppendDirectory == null)
                    {
                        return -3028;
                    }
                }
                else // empty directory so remove physically
                {
                    Directory.Delete(path);
                }
                return (0);
            }
            catch (Exception e)
            {
                Error("RemoveDirectory: got exception {0}\r\n", e.Message);
                return -3036;
            }
        }



        /// <summary>
        /// Changes the thread's current directory, which all later relative file, search and
        /// directory calls combine with.
        /// </summary>
        public Int16 SetCurrentDirectory(CrestronString DirName)
        {
            return SetCurrentDirectory(DirName.Value.ToString());
        }
        protected Int16 SetCurrentDirectory(string DirName)
        {
            if (DirName.Length == 0)
            {
                return (-3002);
            }
            if (!WasStartFileOperationsCalled())
            {
                Error("StartFileOperations should be called before SetCurrentDirectory");
                return -3000;
            }
            FileUser userInfo = GetCurrentFileUser();
            // DirName is resolved against the existing current directory, so repeated relative
            // calls walk deeper.
            string path = FileUtils.CombinePaths(userInfo.CurrentDirectory, DirName);
            Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);

            // Hidden and missing directories are reported the same way, so callers cannot tell
            // which applied.
            if (HiddenDirectories.IsDirHidden(path) || !Directory.Exists(path))
            {
                return -3024;
            }

            userInfo.CurrentDirectory = path;// relative to the current working directory
            return 0;
        }

        /// <summary>
        /// Common write path for the typed writers. It requires a binary file, checks bounds,
        /// writes the bytes and reports them minus the dimension prefixes. A UInt16[3] writes 4 + 6
        /// bytes and reports 6; a [2,3] array writes 8 + 12 bytes and reports 12.
        /// </summary>
        public int WriteArray(Int16 FileHandle, byte[] arr, int offset, int len, int numDimensions)
        {
            int returnValue = -3020;
            if(arr == null)
            {
                return -3002;
            }
            if(!WasStartFileOperationsCalled())
            {
                Error("StartFileOperations should be called before writing file");
                return -3000;
            }
            // An unknown handle passes this check because IsFileBinary treats it as binary;
            // FileWriteBytes then throws CresException, which becomes -3020.
            if(!IsFileBinary(FileHandle))
            {
                return (-4002);
            }

            if((offset + len) > arr.Length)
            {
                Error("WriteArray: Offset {0} + Len {1} > ArrayLen {2}" , offset , len , arr.Length);
                return -3002;
            }

            try
            {
                returnValue = FileWriteBytes(FileHandle, arr, offset, len); 
                if(returnValue > 0)
                {
                    returnValue -= numDimensions * SPLUS_NUM1D_XTRABYTES ;
                }
            }
            catch (IOException)
            {
                returnValue = -3035;
            }
            catch (CresException)
            {
                returnValue = -3020;
            }
            catch (Exception e)
            {
                Error("WriteArray: got exception {0}\r\n", e.Message);
                returnValue = -3036;
            }

            return returnValue;
        }
        /// <summary>
        /// Decodes one value of retVal's runtime type at srcOffset and sets destOffset to the
        /// number of bytes consumed. Scalars consume their size, arrays go to the array overloads,
        /// and strings consume 8 header bytes plus their payload.
        /// </summary>
        private static void ConvertByteArrayToValue<T>(ref byte[] localBuffer, int srcOffset, ref T retVal, ref int destOffset)
        {
            System.Type ogType = retVal.GetType();
            IFormatProvider provider = new System.Globalization.CultureInfo("en-US", true);
            switch (ogType.Name)
            {
                case "UInt16":
                    {
                        UInt16 tmpRetVal = 0;
                        tmpRetVal = BitConverter.ToUInt16(localBuffer, srcOffset);
                        retVal = (T)Convert.ChangeType(tmpRetVal, retVal.GetType(), provider);
                        destOffset = sizeof(UInt16);
                        return;
                    }
                case "UInt32":
                    {
                        UInt32 tmpRetVal = 0;
                        tmpRetVal = BitConverter.ToUInt32(localBuffer, srcOffset);
                        retVal = (T)Convert.ChangeType(tmpRetVal, retVal.GetType(), provider);
                        destOffset = sizeof(UInt32);
                        return;
                    }
                case "Int16":
                    {
                        Int16 tmpRetVal = 0;
                        tmpRetVal = BitConverter.ToInt16(localBuffer, srcOffset);
                        retVal = (T)Convert.ChangeType(tmpRetVal, retVal.GetType(), provider);
                        destOffset = sizeof(Int16);
                        return;
                    }
                case "Int32":
                    {
                        Int32 tmpRetVal = 0;
                        tmpRetVal = BitConverter.ToInt32(localBuffer, srcOffset);
                        retVal = (T)Convert.ChangeType(tmpRetVal, retVal.GetType(), provider);
                        destOffset = sizeof(Int32);
                        return;
                    }
                // Array cases cast to the concrete type and let the typed overload copy elements
                // into the existing array.
                case "UInt16[]":
                    {
                        UInt16[] tmpRetVal = (UInt16[])Convert.ChangeType(retVal, ogType, provider);
                        ConvertByteArrayToValue<UInt16>(ref localBuffer, srcOffset, ref tmpRetVal, ref destOffset);
                        return;
                    }
                case "UInt32[]":
                    {
                        UInt32[] tmpRetVal = (UInt32[])Convert.ChangeType(retVal, ogType, provider);
                        ConvertByteArrayToValue<UInt32>(ref localBuffer, srcOffset, ref tmpRetVal, ref destOffset);
                        return;
                    }
                case "Int16[]":
                    {
                        Int16[] tmpRetVal = (Int16[])Convert.ChangeType(retVal, ogType, provider);
                        ConvertByteArrayToValue<Int16>(ref localBuffer, srcOffset, ref tmpRetVal, ref destOffset);
                        return;
                    }
                case "Int32[]":
                    {
                        Int32[] tmpRetVal = (Int32[])Convert.ChangeType(retVal, ogType, provider);
                        ConvertByteArrayToValue<Int32>(ref localBuffer, srcOffset, ref tmpRetVal, ref destOffset);
                        return;
                    }
                case "UInt16[,]":
                    {
                        UInt16[,] tmpRetVal = (UInt16[,])Convert.ChangeType(retVal, ogType, provider);
                        ConvertByteArrayToValue<UInt16>(ref localBuffer, srcOffset, ref tmpRetVal, ref destOffset);
                        return;
                    }
                case "UInt32[,]":
                    {
                        UInt32[,] tmpRetVal = (UInt32[,])Convert.ChangeType(retVal, ogType, provider);
                        ConvertByteArrayToValue<UInt32>(ref localBuffer, srcOffset, ref tmpRetVal, ref destOffset);
                        return;
                    }
                case "Int16[,]":
                    {
                        Int16[,] tmpRetVal = (Int16[,])Convert.ChangeType(retVal, ogType, provider);
                        ConvertByteArrayToValue<Int16>(ref localBuffer, srcOffset, ref tmpRetVal, ref destOffset);
                        return;
                    }
                case "Int32[,]":
                    {
                        Int32[,] tmpRetVal = (Int32[,])Convert.ChangeType(retVal, ogType, provider);
                        ConvertByteArrayToValue<Int32>(ref localBuffer, srcOffset, ref tmpRetVal, ref destOffset);
                        return;
                    }
                // A string array starts with a nonzero element count, then one record per element
                // decoded into the existing strings in place. The stored count is not compared
                // with the array length.
                case "CrestronString[]":
                    {
                        int retHolder = 0;
                        int tmpDestOffset = 0;
                        ConvertByteArrayToValue<int>(ref localBuffer, srcOffset, ref retHolder, ref tmpDestOffset);
                        if (retHolder == 0)
                        {
                            throw new CresException("Source length is 0");
                        }
                        CrestronString[] tmpRetVal = (CrestronString[])Convert.ChangeType(retVal, ogType, provider);
                        int currentSrcOffset = srcOffset + tmpDestOffset;
                        destOffset = tmpDestOffset;
                        foreach (CrestronString tmpVal in tmpRetVal)
                        {
                            CrestronString tmpCrestronStr = tmpVal;
                            ConvertByteArrayToValue<CrestronString>(ref localBuffer, currentSrcOffset, ref tmpCrestronStr, ref tmpDestOffset);
                            currentSrcOffset += tmpDestOffset;
                            destOffset += tmpDestOffset;
                        }
                        return;
                    }
                case "CrestronString":
                    {
                        //4 bytes for Encoding + 4 bytes for Length + (string)Length Bytes
                        //StringEncoding type1 (ASCII) == 1
                        //StringEncoding type2   (WIDEChar) == 2
                        int lenOfSerializedString = 0;
                        // Layout is encoding, then byte length, then bytes. For ASCII AB,
                        // destOffset becomes 4 + 4 + 2, which is 10.
                        int t_nBytes = 0;
                        UInt32 encoding = 0;
                        destOffset = 0;
                        ConvertByteArrayToValue<UInt32>(ref localBuffer, srcOffset, ref encoding, ref t_nBytes);
                        destOffset += t_nBytes;
                        ConvertByteArrayToValue<int>(ref localBuffer, srcOffset + t_nBytes, ref lenOfSerializedString, ref t_nBytes);
                        destOffset += t_nBytes;
                        destOffset += lenOfSerializedString;
                        // An encoding of 0 is rejected after destOffset is already computed.
                        if (encoding == 0)
                        {
                            throw new CresException("Encoding is invalid");
                        }
                        CrestronString crestStr = (CrestronString)Convert.ChangeType(retVal, ogType, provider); 
                        {
                            string strValue = string.Empty;
                            if (encoding == (UInt32)CrestronStringEncoding.eEncodingASCII)
                            {
                                if (lenOfSerializedString == 0)
                                {
                                    strValue = string.Empty;
                                }
                                else
                                {
                                    strValue = System.Text.Encoding.GetEncoding(SplusInterfaceConstants.CODE_PAGE_TO_USE).GetString(localBuffer, srcOffset + 8, lenOfSerializedString); //typically 1 byte per char
                                }
                                crestStr.UpdateValue((CrestronString)strValue, (CrestronStringEncoding)encoding);
                                return;
                            }
                            else if (encoding == (UInt32)CrestronStringEncoding.eEncodingUTF16)
                            {
                                if(lenOfSerializedString == 0)
                                {
                                    strValue = string.Empty;
                                }
                                else
                                {
                                    strValue = System.Text.Encoding.Unicode.GetString(localBuffer, srcOffset + 8, lenOfSerializedString); //2 bytes per char 
                                }
                                crestStr.UpdateValue((CrestronString)strValue, (CrestronStringEncoding)encoding);
                                return;
                            }
                            else
                            {
                                throw new CresException("String encoding invalid");
                            }
                        }
                    }
                default:
                    {
                        throw new CresException("Conversion for this type not supported yet");
                    }
            }
        }

        /// <summary>
        /// Copies a count-prefixed one-dimensional array. destOffset becomes 4 plus count times
        /// element size, so three Int32 values consume 16 bytes. A null destination is allocated; a
        /// destination of another length throws.
        /// </summary>
        public static void ConvertByteArrayToValue<T>(ref byte[] source, int srcOffset, ref T[] dest, ref int destOffset)
        {
            // array will be composed of 1) a 4 bytes describing the number of 
            // elements in the array followed by 
            // 2) the entire array being serialized immediately after.
            if (source.Length < sizeof(int))
            {
                throw new CresException("Byte array too small to be an array");
            }
            int tempLength = 0;
            int tempOffset = 0;
            ConvertByteArrayToValue<int>(ref source, srcOffset, ref tempLength, ref tempOffset);

            destOffset = tempOffset;

            if (tempLength == 0)
            {
                throw new CresException("Zero length in array");
            }

            if (dest == null)
            {
                dest = new T[tempLength];
            }
            else if (dest.Length != tempLength)
            {
                throw new CresException("Destination Length mismatch");
            }

            int elemSize = System.Runtime.InteropServices.Marshal.SizeOf(dest[0]);
            int byteSize = elemSize * tempLength;
            destOffset += byteSize;
            System.Buffer.BlockCopy(source, srcOffset + SPLUS_NUM1D_XTRABYTES, dest, 0, byteSize);
        }
        /// <summary>
        /// Copies a two-dimensional array prefixed by its two dimensions. destOffset becomes 8 plus
        /// rows times columns times element size, so a 2 by 3 UInt16 array consumes 20 bytes.
        /// Either dimension being zero throws.
        /// </summary>
        public static void ConvertByteArrayToValue<T>(ref byte[] source, int srcOffset, ref T[, ] dest, ref int destOffset)
        {
            // array will be composed of 1) two times 4 bytes describing the dimensions
            // of the array followed by 
            // 2) the entire array being serialized immediately after.
            if (source.Length < (sizeof(int) + sizeof(int)))
            {
                throw new CresException("Byte array too small to be an array");
            }
            int tempLength = 0;
            int tempOffset = 0;
            destOffset = tempOffset;
            ConvertByteArrayToValue<int>(ref source, srcOffset, ref tempLength, ref tempOffset);
            if (tempLength == 0)
            {
                throw new CresException("Zero length in first dimension of array");
            }
            destOffset += tempOffset;

            int tempLength2 = 0;
            ConvertByteArrayToValue<int>(ref source, srcOffset + SPLUS_NUM1D_XTRABYTES, ref tempLength2, ref tempOffset);
            if (tempLength2 == 0)
            {
                throw new CresException("Zero length in second dimension of array");
            }
            destOffset += tempOffset;

            if (dest == null)
            {
                dest = new T[tempLength, tempLength2];
            }
            else if (dest.Length != (tempLength * tempLength2))
            {
                throw new CresException("Destination Length mismatch");
            }

            int elemSize = System.Runtime.InteropServices.Marshal.SizeOf(dest[0, 0]);
            int byteSize = elemSize * tempLength * tempLength2;
            destOffset += byteSize;
            System.Buffer.BlockCopy(source, srcOffset + SPLUS_NUM1D_XTRABYTES + SPLUS_NUM1D_XTRABYTES, dest, 0, byteSize);
        }

        /// <summary>
        /// Serializes a two-dimensional array into a new buffer.
        /// </summary>
        protected byte[] ConvertToByteArray<T>(T[, ] arr)
        {
            byte[] byteArr = null;
            int finalArrayLen = 0;
            return ConvertToByteArray(arr, ref byteArr, 0, ref finalArrayLen);
        }

        /// <summary>
        /// Writes rows, then columns, then the raw row-major elements at offset. A 2 by 3 UInt16
        /// array needs 8 + 12 bytes. An empty array, or a supplied buffer without room, returns
        /// null.
        /// </summary>
        protected byte[] ConvertToByteArray<T>(T[, ] arr, ref byte[] byteArr, int offset, ref int finalArrayLen)
        {
            if (arr.Length == 0)
            {
                return null;
            }
            T val = arr[0, 0];
            int arrayLen = arr.Length;
            int actualByteLength = arrayLen * System.Runtime.InteropServices.Marshal.SizeOf(val);
            finalArrayLen = actualByteLength + sizeof(Int32) + sizeof(Int32);

            if (byteArr == null)  //create new
            {
                byteArr = new byte[finalArrayLen];
            }
            else if (byteArr.Length < (finalArrayLen + offset))
            {
                return null;
            }

            UInt32 rows = (UInt32)arr.GetLength(0);
            UInt32 cols = (UInt32)arr.GetLength(1);

            Buffer.BlockCopy(System.BitConverter.GetBytes(rows), 0, byteArr, offset, sizeof(UInt32));
            Buffer.BlockCopy(System.BitConverter.GetBytes(cols), 0, byteArr, offset + sizeof(UInt32), sizeof(UInt32));
            Buffer.BlockCopy(arr, 0, byteArr, offset + sizeof(Int32) + sizeof(Int32), actualByteLength);
            return byteArr;
        }

        /// <summary>
        /// Serializes a string array into a new buffer sized to fit.
        /// </summary>
        protected byte[] ConvertToByteArray(CrestronString[] arr)
        {
            byte[] retval = null;
            int retLen = 0;
            return ConvertToByteArray(arr, ref retval, 0, false, ref retLen);
        }

        /// <summary>
        /// First sums the needed size: 8 header bytes per string plus its length, doubled for
        /// UTF-16, plus 4 for the count. ASCII AB and C need 10 + 9 + 4, which is 23. It then
        /// writes the count followed by each string record.
        /// </summary>
        protected byte[] ConvertToByteArray(CrestronString[] arr, ref byte[] retval, int offset, bool shouldUseFixedOffsets, ref int finalArrayLen)
        {
            // arrays of strings need to be serialized differently that sequential elements in memory.
            // arrays of strings are serialized by first serializing how many strings are in the array.
            finalArrayLen = 0;
            foreach (CrestronString val in arr)
            {
                if (val.StringEncoding == CrestronStringEncoding.eEncodingASCII)
                {
                    finalArrayLen += val.Len();
                    finalArrayLen += sizeof(int);
                    finalArrayLen += sizeof(Int32);
                }
                else if (val.StringEncoding == CrestronStringEncoding.eEncodingUTF16)
                {
                    finalArrayLen += 2 * (val.Len());
                    finalArrayLen += sizeof(int);
                    finalArrayLen += sizeof(Int32);
                }
            }
            finalArrayLen += sizeof(int);
            if (retval == null)
            {
                retval = new byte[finalArrayLen];
            }
            else if (retval.Length < (finalArrayLen + offset))
            {
                return null;
            }

            int currOffset = offset;
            int tmpLen = 0;
            ConvertToByteArray<int>(arr.Length, ref retval, currOffset, shouldUseFixedOffsets, ref tmpLen);
            currOffset += tmpLen;
            foreach (CrestronString val in arr)
            {
                ConvertToByteArray<CrestronString>(val, ref retval, currOffset, shouldUseFixedOffsets, ref tmpLen);
                currOffset += tmpLen;
            }
            return retval;
        }

        /// <summary>
        /// Serializes a one-dimensional array into a new buffer.
        /// </summary>
        protected byte[] ConvertToByteArray<T>(T[] arr)
        {
            byte[] byteArr = null;
            int finalArrayLen = 0;
            return ConvertToByteArray(arr, ref byteArr, 0, ref finalArrayLen);
        }

        /// <summary>
        /// Writes the element count and raw elements. The product is computed in long before
        /// narrowing. An empty array or a too-small supplied buffer returns null.
        /// </summary>
        protected byte[] ConvertToByteArray<T>(T[] arr, ref byte[] byteArr, int offset, ref int finalArrayLen)
        {
            if (arr.Length == 0)
            {
                return null;
            }
            T val = arr[0];
            uint arrayLen = (uint)arr.Length;

            int actualByteLength = (int)((long)arrayLen * System.Runtime.InteropServices.Marshal.SizeOf(val));
            finalArrayLen = actualByteLength + sizeof(Int32);

            if (byteArr == null)  //create new
            {
                byteArr = new byte[finalArrayLen];
            }
            else if (byteArr.Length < (finalArrayLen + offset))
            {
                return null;
            }
            Buffer.BlockCopy(System.BitConverter.GetBytes(arrayLen), 0, byteArr, offset, sizeof(int));
            Buffer.BlockCopy(arr, 0, byteArr, offset + sizeof(Int32), actualByteLength);

            return byteArr;
        }

        /// <summary>
        /// Leaves 4 bytes at offset, writes each structure after them, then fills those 4 bytes
        /// with the total length. Two structures of 10 and 14 bytes give a prefix value of 28.
        /// </summary>
        protected byte[] ConvertToByteArray(SplusStructureBase[] arr, ref byte[] byteArr, int offset, bool shouldUseFixedOffsets, ref int finalArrayLen)
        {
            int retBytesSize = 0;
            
            if (arr.Length == 0)
            {
                return null;
            }

            finalArrayLen = sizeof(int);

            foreach (SplusStructureBase value in arr)
            {
                value.ConvertToByteArray(ref byteArr, (uint)(offset + finalArrayLen), shouldUseFixedOffsets, true, ref retBytesSize);
                finalArrayLen += retBytesSize;
            }
            ConvertToByteArray<int>(finalArrayLen, ref byteArr, offset, true, ref retBytesSize);

            return byteArr;
        }

        /// <summary>
        /// Serializes a single value into a new buffer of exactly its size.
        /// </summary>
        protected byte[] ConvertToByteArray<T>(T val, bool shouldUseFixedOffsets)
        {
            byte[] localByteArray = null;
            int finalArrayLen = 0;
            return ConvertToByteArray(val, ref localByteArray, 0, shouldUseFixedOffsets, ref finalArrayLen);
        }

        /// <summary>
        /// Serializes by runtime type name. Scalars become their BitConverter bytes, arrays use the
        /// array writers, and strings become encoding, byte length, then bytes. A supplied buffer
        /// receives the data at offset and must have room, otherwise null is returned.
        /// </summary>
        protected byte[] ConvertToByteArray<T>(T val, ref byte[] retval, int offset, bool shouldUseFixedOffsets, ref int finalArrayLen)
        {
            // Every kind of string (StringInput, StringOutput, ...) is written as a CrestronString.
            Type ogType = val is CrestronString ? typeof(CrestronString) : val.GetType();
            IFormatProvider provider = new System.Globalization.CultureInfo("en-US", true);
            switch (ogType.Name)
            {
                case "UInt16":
                    {
                        ushort tmpVal = 0;
                        tmpVal = (ushort)Convert.ChangeType(val, typeof(ushort), provider);
                        byte[] tmpRet = System.BitConverter.GetBytes(tmpVal);
                        finalArrayLen = tmpRet.Length;
                        // Without a buffer the BitConverter result itself is returned.
                        if (retval == null)
                        {
                            retval = tmpRet;
                        }
                        else
                        {
                            if (retval.Length < (offset + tmpRet.Length))
                            {
                                return null;
                            }
                            Buffer.BlockCopy(tmpRet, 0, retval, offset, tmpRet.Length);
                        }
                        return retval;
                    }
                case "UInt32":
                    {
                        uint tmpVal = 0;
                        tmpVal = (uint)Convert.ChangeType(val, typeof(uint), provider);
                        byte[] tmpRet = System.BitConverter.GetBytes(tmpVal);
                        finalArrayLen = tmpRet.Length;
                        if (retval == null)
                        {
                            retval = tmpRet;
                        }
                        else
                        {
                            if (retval.Length < (offset + tmpRet.Length))
                            {
                                return null;
                            }
                            Buffer.BlockCopy(tmpRet, 0, retval, offset, tmpRet.Length);
                        }
                        return retval;
                    }
                case "Int16":
                    {
                        short tmpVal = 0;
                        tmpVal = ((short)Convert.ChangeType(val, typeof(short), provider));
                        byte[] tmpRet = System.BitConverter.GetBytes(tmpVal);
                        finalArrayLen = tmpRet.Length;
                        if (retval == null)
                        {
                            retval = tmpRet;
                        }
                        else
                        {
                            if (retval.Length < (offset + tmpRet.Length))
                            {
                                return null;
                            }
                            Buffer.BlockCopy(tmpRet, 0, retval, offset, tmpRet.Length);
                        }
                        return retval;
                    }
                case "Int32":
                    {
                        int tmpVal = 0;
                        tmpVal = ((int)Convert.ChangeType(val, typeof(int), provider));

                        byte[] tmpRet = System.BitConverter.GetBytes(tmpVal);
                        finalArrayLen = tmpRet.Length;
                        if (retval == null)
                        {
                            retval = tmpRet;
                        }
                        else
                        {
                            if (retval.Length < (offset + tmpRet.Length))
                            {
                                return null;
                            }
                            Buffer.BlockCopy(tmpRet, 0, retval, offset, tmpRet.Length);
                        }
                        return retval;
                    }
                case "UInt16[]":
                    {
                        UInt16[] tmpRetVal = (UInt16[])Convert.ChangeType(val, typeof(UInt16[]), provider);
                        return ConvertToByteArray(tmpRetVal, ref retval, offset, ref finalArrayLen);
                    }
                case "Int16[]":
                    {
                        Int16[] tmpRetVal = (Int16[])Convert.ChangeType(val, typeof(Int16[]), provider);
                        return ConvertToByteArray(tmpRetVal, ref retval, offset, ref finalArrayLen);
                    }
                case "UInt32[]":
                    {
                        UInt32[] tmpRetVal = (UInt32[])Convert.ChangeType(val, typeof(UInt32[]), provider);
                        return ConvertToByteArray(tmpRetVal, ref retval, offset, ref finalArrayLen);
                    }
                case "Int32[]":
                    {
                        Int32[] tmpRetVal = (Int32[])Convert.ChangeType(val, typeof(Int32[]), provider);
                        return ConvertToByteArray(tmpRetVal, ref retval, offset, ref finalArrayLen);
                    }
                case "UInt16[,]":
                    {
                        UInt16[,] tmpRetVal = (UInt16[,])Convert.ChangeType(val, typeof(UInt16[,]), provider);
                        return ConvertToByteArray(tmpRetVal, ref retval, offset, ref finalArrayLen);
                    }
                case "Int16[,]":
                    {
                        Int16[,] tmpRetVal = (Int16[,])Convert.ChangeType(val, typeof(Int16[,]), provider);
                        return ConvertToByteArray(tmpRetVal, ref retval, offset, ref finalArrayLen);

                    }
                case "UInt32[,]":
                    {
                        UInt32[,] tmpRetVal = (UInt32[,])Convert.ChangeType(val, typeof(UInt32[,]), provider);
                        return ConvertToByteArray(tmpRetVal, ref retval, offset, ref finalArrayLen);

                    }
                case "Int32[,]":
                    {
                        Int32[,] tmpRetVal = (Int32[,])Convert.ChangeType(val, typeof(Int32[,]), provider);
                        return ConvertToByteArray(tmpRetVal, ref retval, offset, ref finalArrayLen);
                    }
                case "CrestronString":
                    {
                        CrestronString crestStr = (CrestronString)(object)val;
                        {
                            if (crestStr.StringEncoding == CrestronStringEncoding.eEncodingASCII)
                            {
                                byte[] typeInfo = System.BitConverter.GetBytes((UInt32)crestStr.StringEncoding);
                                byte[] localBuffer = System.Text.Encoding.GetEncoding(SplusInterfaceConstants.CODE_PAGE_TO_USE).GetBytes(crestStr.Value.ToString()); //typically 1 byte per char
                                byte[] lenBuffer = System.BitConverter.GetBytes(localBuffer.Length);
                                finalArrayLen = localBuffer.Length + typeInfo.Length + lenBuffer.Length;

                                if (retval == null)//create new
                                {
                                   retval = new byte[finalArrayLen];
                                }
                                else if (retval.Length < (finalArrayLen + offset))
                                {
                                    return null;
                                }
                                int chgOffset = offset;
                                Buffer.BlockCopy(typeInfo, 0, retval, chgOffset, lenBuffer.Length);//both lengths are 4
                                chgOffset += typeInfo.Length;
                                Buffer.BlockCopy(lenBuffer, 0, retval, chgOffset, typeInfo.Length);
                                chgOffset += lenBuffer.Length;
                                Buffer.BlockCopy(localBuffer, 0, retval, chgOffset, localBuffer.Length);
                                return retval;
                            }
                            else if (crestStr.StringEncoding == CrestronStringEncoding.eEncodingUTF16)
                            {
                                byte[] typeInfo = System.BitConverter.GetBytes((UInt32)crestStr.StringEncoding);
                                // UTF-16 uses little-endian Unicode, two bytes per character, so
                                // AB needs 4 data bytes and 12 in total.
                                byte[] localBuffer = System.Text.Encoding.Unicode.GetBytes(crestStr.Value.ToString()); //2 bytes per char 
                                byte[] lenBuffer = System.BitConverter.GetBytes(localBuffer.Length);
                                finalArrayLen = localBuffer.Length + typeInfo.Length + lenBuffer.Length;

                                if (retval == null)//create new
                                {
                                    retval = new byte[finalArrayLen];
                                }
                                else if (retval.Length < (finalArrayLen + offset))
                                {
                                    return null;
                                }
                                int chgOffset = offset;
                                Buffer.BlockCopy(typeInfo, 0, retval, chgOffset, typeInfo.Length);
                                chgOffset += typeInfo.Length;
                                Buffer.BlockCopy(lenBuffer, 0, retval, chgOffset, lenBuffer.Length);
                                chgOffset += lenBuffer.Length;
                                Buffer.BlockCopy(localBuffer, 0, retval, chgOffset, localBuffer.Length);
                                return retval;
                            }
                            else
                            {
                                throw new CresException("Invalid encoding type encountered");
                            }
                        }
                    }
                case "CrestronString[]":
                    {
                        CrestronString[] tmpRetVal = (CrestronString[])Convert.ChangeType(val, typeof(CrestronString[]), provider);
                        return ConvertToByteArray<CrestronString>(tmpRetVal, ref retval, offset, ref finalArrayLen);
                    }
                default:
                    {
                        throw new CresException("Converstion for this type not supported yet");
                    }
            }

        }

        #region File Write Methods

        /// <summary>
        /// Scalars are written with zero dimensions, so the full 2 bytes are reported.
        /// </summary>
        public Int16 WriteInteger(Int16 FileHandle, UInt16 i)
        {
            byte[] retval = ConvertToByteArray<UInt16>(i, true);
            return (Int16)WriteArray(FileHandle, retval, 0, retval.Length, 0);
        }

        /// <summary>
        /// Two dimensions are passed so the reported count leaves out the 8 prefix bytes.
        /// </summary>
        public int WriteIntegerArray(Int16 FileHandle, UInt16[, ] iArray)
        {
            byte[] retval = ConvertToByteArray(iArray);
            return WriteArray(FileHandle, retval, 0, retval.Length, 2);
        }

        /// <summary>
        /// One dimension is passed so the reported count leaves out the 4-byte element count.
        /// </summary>
        public int WriteIntegerArray(Int16 FileHandle, UInt16[] iArray)
        {
            byte[] retval = ConvertToByteArray(iArray);
            return WriteArray(FileHandle, retval, 0, retval.Length, 1);
        }

        public Int16 WriteSignedInteger(Int16 FileHandle, Int16 i)
        {
            byte[] retval = ConvertToByteArray<Int16>(i, true);
            return (Int16)WriteArray(FileHandle, retval, 0, retval.Length, 0);
        }

        public int WriteSignedIntegerArray(Int16 FileHandle, Int16[, ] iArray)
        {
            byte[] retval = ConvertToByteArray(iArray);
            return WriteArray(FileHandle, retval, 0, retval.Length, 2);
        }

        public int WriteSignedIntegerArray(Int16 FileHandle, Int16[] iArray)
        {
            byte[] retval = ConvertToByteArray(iArray);
            return WriteArray(FileHandle, retval, 0, retval.Length, 1);
        }

        /// <summary>
        /// Writes 4 bytes; FileOpenGeneral uses it for the header's magic number.
        /// </summary>
        public Int16 WriteLongInteger(Int16 FileHandle, UInt32 i)
        {
            byte[] retval = ConvertToByteArray<UInt32>(i, true);
            return (Int16)WriteArray(FileHandle, retval, 0, retval.Length, 0);
        }

        public int WriteLongIntegerArray(Int16 FileHandle, UInt32[, ] iArray)
        {
            byte[] retval = ConvertToByteArray(iArray);
            return WriteArray(FileHandle, retval, 0, retval.Length, 2);
        }

        public int WriteLongIntegerArray(Int16 FileHandle, UInt32[] iArray)
        {
            byte[] retval = ConvertToByteArray(iArray);
            return WriteArray(FileHandle, retval, 0, retval.Length, 1);
        }

        /// <summary>
        /// Writes 4 bytes; FileOpenGeneral uses it for the header's format version.
        /// </summary>
        public Int16 WriteSignedLongInteger(Int16 FileHandle, Int32 i)
        {
            byte[] retval = ConvertToByteArray<Int32>(i, true);
            return (Int16)WriteArray(FileHandle, retval, 0, retval.Length, 0);
        }

        public int WriteSignedLongIntegerArray(Int16 FileHandle, Int32[, ] iArray)
        {
            byte[] retval = ConvertToByteArray(iArray);
            return WriteArray(FileHandle, retval, 0, retval.Length, 2);
        }

        public int WriteSignedLongIntegerArray(Int16 FileHandle, Int32[] iArray)
        {
            byte[] retval = ConvertToByteArray(iArray);
            return WriteArray(FileHandle, retval, 0, retval.Length, 1);
        }

        /// <summary>
        /// Writes one string record and reports its full length, header bytes included: ASCII AB
        /// reports 10.
        /// </summary>
        public Int16 WriteString(Int16 FileHandle, CrestronString s)
        {
            byte[] retval = ConvertToByteArray<CrestronString>(s, false);
            return (Int16)WriteArray(FileHandle, retval, 0, retval.Length, 0);
        }

        /// <summary>
        /// Writes the element count and then each string record, matching what ReadStringArray
        /// expects. The count's own result is not checked. AB and C report 10 + 9, which is 19,
        /// while 23 bytes reach the file.
        /// </summary>
        public int WriteStringArray(Int16 FileHandle, CrestronString[] sArray)
        {
            Int16 returnValue = -3020;
            int totalReadBytes = 0;
            if (sArray.Length == 0)
            {
                // An empty array writes nothing and returns -3029.
                return -3029;
            }
            returnValue = WriteLongInteger(FileHandle, ((UInt32)sArray.Length));
            foreach (var str in sArray)
            {
                returnValue = WriteString(FileHandle, str);
                if (returnValue < 0)
                {
                    return returnValue;
                }
                totalReadBytes += returnValue;
            }
            return totalReadBytes;
        }

        public Int16 WriteStructure(Int16 FileHandle, SplusStructureBase structure)
        {
            int totalBytes = 0;
            return (WriteStructure(FileHandle, structure, ref totalBytes));
        }

        public Int16 WriteStructure(Int16 FileHandle, SplusStructureBase structure, ref UInt32 totalBytes)
        {
            int totalBytes32 = 0;
            Int16 retVal = WriteStructure(FileHandle, structure, ref totalBytes32);
            totalBytes = (UInt32)totalBytes32; 
            return (retVal);
        }

        public Int16 WriteStructure(Int16 FileHandle, SplusStructureBase structure, ref Int16 totalBytes)
        {
            int totalBytes32 = 0;
            Int16 retVal = WriteStructure(FileHandle, structure, ref totalBytes32);
            totalBytes = (Int16)totalBytes32;
            return (retVal);
        }

        public Int16 WriteStructure(Int16 FileHandle, SplusStructureBase structure, ref UInt16 totalBytes)
        {
            int totalBytes32 = 0;
            Int16 retVal = WriteStructure(FileHandle, structure, ref totalBytes32);
            totalBytes = (UInt16)totalBytes32;
            return (retVal);
        }

        /// <summary>
        /// Requires a binary file. The attribute list is refreshed before serializing, so the bytes
        /// reflect the structure's current members. The whole serialized buffer is written and its
        /// length reported through totalBytes.
        /// </summary>
        public Int16 WriteStructure(Int16 FileHandle, SplusStructureBase structure, ref int totalBytes)
        {
            Int16 returnValue = -3020;
            if (structure == null)
            {
                return -3002; 
            }
            if (!WasStartFileOperationsCalled())
            {
                Error("StartFileOperations should be called before writing file");
                return -3000;
            }
            if (!IsFileBinary(FileHandle))
            {
                return (-4002);
            }

            try
            {
                int lenOfArray = 0;
                byte[] localBuffer = null;
                structure.PopulateCustomAttributeList(false);
                int retBytesSize = 0;
                structure.ConvertToByteArray(ref localBuffer, (uint)0, false, false, ref retBytesSize);
                lenOfArray = retBytesSize;
                returnValue = (Int16)FileWriteBytes(FileHandle, localBuffer, 0, lenOfArray);
                totalBytes = lenOfArray;
            }
            catch (IOException)
            {
                returnValue = -3035;
            }
            catch (CresException)
            {
                returnValue = -3020;
            }
            catch (Exception e)
            {
                Error("WriteStructure: got exception {0}\r\n", e.Message);
                returnValue = -3036;
            }
            return returnValue;
        }
        #endregion

        #endregion file operations

        #region Math

		/// <summary>
		/// A zero denominator is logged and yields 0 instead of throwing; otherwise the quotient is
		/// truncated.
		/// </summary>
		public uint Divide (uint Numerator, uint Denominator)
		{
			if( Denominator == 0 )
			{
				Error("Divide By Zero.");
				return 0;
			}
			return( Numerator / Denominator );
		}
		/// <summary>
		/// Signed division truncates toward zero, so -7 divided by 2 gives -3.
		/// </summary>
		public int Divide (int Numerator, int Denominator)
		{
			if( Denominator == 0 )
			{
				Error("Divide By Zero.");
				return 0;
			}
			return( Numerator / Denominator );
		}

		public uint Mod (uint Numerator, uint Denominator)
		{
			if( Denominator == 0 )
			{
				Error("Divide By Zero.");
				return 0;
			}
			return( Numerator % Denominator );
		}
		/// <summary>
		/// The remainder takes the sign of the numerator, so -7 mod 2 gives -1.
		/// </summary>
		public int Mod (int Numerator, int Denominator)
		{
			if( Denominator == 0 )
			{
				Error("Divide By Zero.");
				return 0;
			}
			return( Numerator % Denominator );
		}
		#endregion

        #region String Functions

        /// <summary>
        /// Tests one bit of the 1-based byte, letting BitInByte run past 7 into later bytes. For
        /// AB, SourceByte 1 and BitInByte 9, the index is 2, so B (0x42) is read with mask 2 and 1
        /// is returned. A null source gives 65535.
        /// </summary>
        public ushort Bit(CrestronString Source, int SourceByte, int BitInByte)
        {
            if (Source == (string)null)
            {
                return (65535);
            }

            // find our actual address, using sourcebyte and bitinbyte
            int Index = (BitInByte / 8) + SourceByte;

            if ((SourceByte > Source.Value.Length) || (Index > Source.Value.Length))
            {
                Error("Access outside source string in Bit(). Passed Index = {0}.  Computed Index: {1} Current Length = {2}",
                    SourceByte, Index, Source.Value.Length);

                return (65535);
            }
            Index--;

            // Only the low three bits of BitInByte pick the bit within the byte; the rest moved
            // the index above.
            int Shift = BitInByte % 8;


            int Mask = (1 << Shift);

            char myVal = Source.Value.ToString().ToCharArray()[Index];

            if ((myVal & Mask) != 0)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Returns the number of the specified byte in a CrestronString
        /// </summary>
        /// <param name="Source">The string to locate the byte in.</param>
        /// <param name="SourceByte">The byte number in the string.</param>
        /// <returns>The byte in Source as defined by SourceByte. returns 65535 if Source 
        /// is null or out of bounds.</returns>
        public ushort Byte(CrestronString Source, int SourceByte)
        {
            if (Source == (string)null)
            {
                return (65535);
            }
            // Converts the 1-based position to 0-based; the index is restored before logging so
            // the message shows what the caller passed.
            SourceByte--;
            if (SourceByte < 0 || SourceByte >= Source.Value.Length)
            {
                SourceByte++;
                Error("Access outside source string in Byte(). Passed Index = {0}.  Current Length = {1}",
                    SourceByte, Source.Value.Length);

                return (65535);
            }

            // Returns the character code, so Byte of AB at position 2 gives 66.
            return Source.Value[SourceByte];
        }

        /// <summary>
        /// A character found at position i of the table becomes the character with code 128 plus i,
        /// so the first entry maps to 128. Characters not in the table pass through unchanged.
        /// </summary>
        private char HandleSpecialChars(char charToConvert)
        {
            char convertedChar = charToConvert;

            char[] specialChars = new char[]{'€','\u0081','‚','ƒ','„','…','†','‡','ˆ','‰','Š','‹',
                                            'Œ','\u008D','Ž','\u008F','\u0090','‘','’','“','”','•','–','—','˜',
                                            '™','š','›','œ','\u009D','ž','Ÿ'};

            for (int i = 0; i < specialChars.Length; i++)
            {
                if (charToConvert == specialChars[i])
                {
                    // print out as ASCII-8 address.
                    convertedChar = (char)(i + 128);
                }
            }

            return convertedChar;
        }

        /// <summary>
        /// Sets a specified byte in a string
        /// </summary>
        /// <param name="Source">The CrestronString containing the byte to change</param>
        /// <param name="ByteNumber">The 1-based index in the CrestronString of the byte to change</param>
        /// <param name="Value">The value to write to the specified byte</param>
        /// <returns>0 if successful, 65535 otherwise</returns>
        public ushort SetByte(CrestronString Source, ushort ByteNumber, ushort Value)
        {
            if (Source == (string)null)
            {
                return (65535);
            }

            if (ByteNumber > Source.Value.Length || ByteNumber == 0)
            {
                Error("Access outside source string in SetByte(). Passed Index = {0}.  Current Length = {1}",
                    ByteNumber, Source.Value.Length);

                return (65535);
            }

            ByteNumber--;

            Source.Value[ByteNumber] = (char)Value;

            return 0;
        }

        /// <summary>
        /// Appends a CrestronString at a given position in another CrestronString
        /// </summary>
        /// <param name="Source">the string to insert</param>
        /// <param name="position">the index into destination to insert the source.</param>
        /// <param name="Dest">the destination string.</param>
        /// <returns>a non-negative on success, whether or not errors were encountered.
        /// SetString will return -16 if either or both of the parameters passed to it 
        /// is null. -8 if the position passed to it is invalid. -4 if the source string
        /// would break past the declared maximum length, -2 if the position to insert the
        /// new string is past the end of the old string thus padding the old string
        /// out with blanks. If the source string specified in position has less characters in it than the
        /// specified number of characters, SetString will return -1.</returns>
        public int SetString(CrestronString Source, int position, CrestronString Dest)
        {
            int ErrorStatus = 0;
            if (Dest == (string)null || Source == (string)null)
            {
                return (-16);
            }

            // to make this routine easier to read, a couple of helper variables.
            int NewStrLen = Source.Value.Length;
            int MaxLenOfOldStr = Dest.MaxCapacity;
            int RemoveLength = NewStrLen;
            if (position < 1)
            {
                return (-8);
            }

            if (position > MaxLenOfOldStr)
            {
                return (-8);
            }

            position--;

            // The replacement is clipped to what fits under the capacity, and the removal length
            // is recomputed against the current end.
            if (position + NewStrLen > MaxLenOfOldStr)
            {
                // cutting new string so it will fit in old string buffer.
                NewStrLen = MaxLenOfOldStr - position;
                RemoveLength = (Dest.Value.Length) - position;
                ErrorStatus += -4;
            }

            // pad old string with blanks up to position.
            if (position > Dest.Value.Length)
            {
                int NumOfBlanks = position - Dest.Value.Length;
                Dest.Value.Append(String.Empty.PadRight(NumOfBlanks));

                ErrorStatus += -2;
            }

            // Inserting at or past the end removes nothing.
            if (position >= Dest.Value.Length)
            {
                // if we are replacing at the end of the string, don't remove characters from the old string.
                RemoveLength = 0;
            }

            if (position + NewStrLen > Dest.Value.Length)
            {
                // and now similarly so we won't read past the source string.
                RemoveLength = (Dest.Value.Length) - position;
                ErrorStatus += -1;
            }

            // remove the to-be-overwritten characters from the oldstring
            if (RemoveLength > 0)
            {
                Dest.Value.Remove(position, RemoveLength);
            }

            // put te new value in the specified place, if possible.
            Dest.Value.Insert(position, Source.Value.ToString(0, NewStrLen));

            if (ErrorStatus < 0)
            {
                return ErrorStatus;
            }

            return Dest.Value.Length;
        }
        #endregion

        #region LogicStatus
        /// <summary>
        /// Stores the new status. Switching to STOPPED also opens the gate, so paused threads wake,
        /// hit the stopped check in the SourceCodeLine setter and abort.
        /// </summary>
        public void LogicStatusChange(SPLUS_INTERFACE_LOGIC_STATUS_ENUM status)
        {
            m_eLogicStatus = status;
            // The event stays closed while PAUSED and open otherwise, so leaving PAUSED releases
            // every thread waiting in SourceCodeLine (a Set then Reset may wake none of them).
            if (m_eLogicStatus == SPLUS_INTERFACE_LOGIC_STATUS_ENUM.SPLUS_INTERFACE_LOGIC_PAUSED)
            {
                m_LogicResumed.Reset();
            }
            else
            {
                m_LogicResumed.Set();
            }
        }

        /// <summary>
        /// Waits until the status is INITIALIZED or STOPPED, returning 0 in both cases. It returns
        /// -1 when one wait times out and -2 on any exception, such as an unassigned
        /// InitializationCompleteEvent. The timeout applies to each wait, so repeated signals
        /// without a status change can extend the total.
        /// </summary>
        public int WaitForInitializationComplete(int timeout)
        {
            int returnValue = 0;
            try
            {
                while (m_eLogicStatus != SPLUS_INTERFACE_LOGIC_STATUS_ENUM.SPLUS_INTERFACE_LOGIC_INITIALIZED)
                {
                    if (InitializationCompleteEvent.WaitOne(timeout, false) == false)
                    {
                        returnValue = -1;
                        break;
                    }
                    if (m_eLogicStatus == SPLUS_INTERFACE_LOGIC_STATUS_ENUM.SPLUS_INTERFACE_LOGIC_STOPPED)
                    {
                        break;
                    }

                }
            }
            catch
            {
                returnValue = -2;
            }

            return returnValue;
        }

        /// <summary>
        /// The default timeout is 180000 ms, three minutes.
        /// </summary>
        public int WaitForInitializationComplete()
        {
            return WaitForInitializationComplete(180000);
        }


        #endregion

        #region  Ramping Functions
        //The calling function should wait for the ramp info to be received before returning.
        //all ramping functions must use this approach.

        public short CreateRamp(AnalogOutput aoutput, ref RAMP_INFO ramp)
        {
			lock (aoutput)
            {
                if (aoutput.m_RampInfoReceivedEvent == null)
                {
                    try
                    {
                        aoutput.m_RampInfoReceivedEvent = new AutoResetEvent(false);
                    }
                    catch (Exception e)
                    {
                        if (e is OutOfMemoryException)
                        {
                            Logger.Error("System out of memory. Unable to generate ramp event. (CreateRamp Output)");
                        }
                        else
                        {
                            Logger.Error("Unknown error while attempting to create ramp event. (CreateRamp Output)");
                        }
                        if (IsShowExtraEnabled)
                        {
                            Logger.Exception("Unable to create m_RampInfoReceivedEvent", e);
                        }
                    }
                }

                aoutput.m_rampInfo.CopyFrom(ramp);

                SendLogicQuery(SymbolNumber,
                    SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_RAMP_FIRST_QUERY,
                    SignalType_e.e_SIGNAL_TYPE_ANALOG_OUTPUT, aoutput.JoinNumber);

                aoutput.m_RampInfoReceivedEvent.WaitOne();

                // Only a zero status copies the host-assigned identifier and base time back into
                // the caller's ramp.
                if (aoutput.m_rampInfo.status == 0)
                {
                    ramp.rampIdentifier = aoutput.m_rampInfo.rampIdentifier;
                    ramp.rampBaseTime = aoutput.m_rampInfo.rampBaseTime;
                }

                return aoutput.m_rampInfo.status;
            }
        }

        /// <summary>
        /// Sends the whole ramp as the comparison request and returns the host's status.
        /// </summary>
        public short CompareRampsByAttribute(AnalogOutput aoutput, RAMP_INFO ramp)
        {
			lock (aoutput)
            {
                if (aoutput.m_RampInfoReceivedEvent == null)
                {
                    try
                    {
                        aoutput.m_RampInfoReceivedEvent = new AutoResetEvent(false);
                    }
                    catch (Exception e)
                    {
                        if (e is OutOfMemoryException)
                        {
                            Logger.Error("System out of memory. Unable to generate ramp event. (CompareRampsByAttribute Output)");
                        }
                        else
                        {
                            Logger.Error("Unknown error while attempting to create ramp event. (CompareRampsByAttribute Output)");
                        }
                        if (IsShowExtraEnabled)
                        {
                            Logger.Exception("Unable to create m_RampInfoReceivedEvent", e);
                        }
                    }
                }

                aoutput.m_rampInfo.CopyFrom(ramp);

                SendLogicQuery(SymbolNumber,
                    SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_RAMP_COMPARE_ATTRIBUTE,
                    SignalType_e.e_SIGNAL_TYPE_ANALOG_OUTPUT, aoutput.JoinNumber);

                aoutput.m_RampInfoReceivedEvent.WaitOne();

                return aoutput.m_rampInfo.status;
            }
        }

        /// <summary>
        /// Input-side attribute comparison; it also sends the analog input signal type.
        /// </summary>
        public short CompareRampsByAttribute(AnalogInput ainput, RAMP_INFO ramp)
        {
			lock (ainput)
            {
                if (ainput.m_RampInfoReceivedEvent == null)
                {
                    try
                    {
                        ainput.m_RampInfoReceivedEvent = new AutoResetEvent(false);
                    }
                    catch (Exception e)
                    {
                        if (e is OutOfMemoryException)
                        {
                            Logger.Error("System out of memory. Unable to generate ramp event. (CompareRampsByAttribute Input)");
                        }
                        else
                        {
                            Logger.Error("Unknown error while attempting to create ramp event. (CompareRampsByAttribute Input)");
                        }
                        if (IsShowExtraEnabled)
                        {
                            Logger.Exception("Unable to create m_RampInfoReceivedEvent", e);
                        }
                    }
                }

                ainput.m_rampInfo.CopyFrom(ramp);

                SendLogicQuery(SymbolNumber,
                    SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_RAMP_COMPARE_ATTRIBUTE,
                    SignalType_e.e_SIGNAL_TYPE_ANALOG_INPUT, ainput.JoinNumber);

                ainput.m_RampInfoReceivedEvent.WaitOne();

                return ainput.m_rampInfo.status;
            }
        }



        /// <summary>
        /// Only the identifier is set, so the remaining fields of m_rampInfo keep values from the
        /// previous request on this output.
        /// </summary>
        public short CompareRampsById(AnalogOutput aoutput, UInt32 id)
        {
			lock (aoutput)
            {
                if (aoutput.m_RampInfoReceivedEvent == null)
                {
                    try
                    {
                        aoutput.m_RampInfoReceivedEvent = new AutoResetEvent(false);
                    }
                    catch (Exception e)
                    {
                        if (e is OutOfMemoryException)
                        {
                            Logger.Error("System out of memory. Unable to generate ramp event. (CompareRampsById Output)");
                        }
                        else
                        {
                            Logger.Error("Unknown error while attempting to create ramp event. (CompareRampsById Output)");
                        }
                        if (IsShowExtraEnabled)
                        {
                            Logger.Exception("Unable to create m_RampInfoReceivedEvent", e);
                        }
                    }
                }

                aoutput.m_rampInfo.rampIdentifier = id;
                SendLogicQuery(SymbolNumber,
                    SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_RAMP_COMPARE_INDEX,
                    SignalType_e.e_SIGNAL_TYPE_ANALOG_OUTPUT, aoutput.JoinNumber);

                aoutput.m_RampInfoReceivedEvent.WaitOne();

                return aoutput.m_rampInfo.status;
            }
        }

        /// <summary>
        /// Input-side identifier comparison, with the same partial update of m_rampInfo.
        /// </summary>
        public short CompareRampsById(AnalogInput ainput, UInt32 id)
        {
			lock (ainput)
            {
                if (ainput.m_RampInfoReceivedEvent == null)
                {
                    try
                    {
                        ainput.m_RampInfoReceivedEvent = new AutoResetEvent(false);
                    }
                    catch (Exception e)
                    {
                        if (e is OutOfMemoryException)
                        {
                            Logger.Error("System out of memory. Unable to generate ramp event. (CompareRampsById Input)");
                        }
                        else
                        {
                            Logger.Error("Unknown error while attempting to create ramp event. (CompareRampsById Input)");
                        }
                        if (IsShowExtraEnabled)
                        {
                            Logger.Exception("Unable to create m_RampInfoReceivedEvent", e);
                        }
                    }
                }

                ainput.m_rampInfo.rampIdentifier = id;

                SendLogicQuery(SymbolNumber,
                    SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_RAMP_COMPARE_INDEX,
                    SignalType_e.e_SIGNAL_TYPE_ANALOG_INPUT, ainput.JoinNumber);

                ainput.m_RampInfoReceivedEvent.WaitOne();

                return ainput.m_rampInfo.status;
            }
        }

        /// <summary>
        /// The answer is copied into the caller's ramp whatever the status, and the status is
        /// returned.
        /// </summary>
        public short GetRampInfo(AnalogOutput aoutput, ref RAMP_INFO ramp)
        {
			lock (aoutput)
            {
                if (aoutput.m_RampInfoReceivedEvent == null)
                {
                    try
                    {
                        aoutput.m_RampInfoReceivedEvent = new AutoResetEvent(false);
                    }
                    catch (Exception e)
                    {
                        if (e is OutOfMemoryException)
                        {
                            Logger.Error("System out of memory. Unable to generate ramp event. (GetRampInfo Output)");
                        }
                        else
                        {
                            Logger.Error("Unknown error while attempting to create ramp event. (GetRampInfo Output)");
                        }
                        if (IsShowExtraEnabled)
                        {
                            Logger.Exception("Unable to create m_RampInfoReceivedEvent", e);
                        }
                    }
                }
                SendLogicQuery(SymbolNumber,
                    SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_RAMP_GET_INFO,
                    SignalType_e.e_SIGNAL_TYPE_ANALOG_OUTPUT, aoutput.JoinNumber);
                aoutput.m_RampInfoReceivedEvent.WaitOne();

                ramp.CopyFrom(aoutput.m_rampInfo);
                return aoutput.m_rampInfo.status;
            }
        }


        /// <summary>
        /// Input-side counterpart of GetRampInfo.
        /// </summary>
        public short GetRampInfo(AnalogInput ainput, ref RAMP_INFO ramp)
        {
			lock (ainput)
            {
                if (ainput.m_RampInfoReceivedEvent == null)
                {
                    try
                    {
                        ainput.m_RampInfoReceivedEvent = new AutoResetEvent(false);
                    }
                    catch (Exception e)
                    {
                        if (e is OutOfMemoryException)
                        {
                            Logger.Error("System out of memory. Unable to generate ramp event. (GetRampInfo Input)");
                        }
                        else
                        {
                            Logger.Error("Unknown error while attempting to create ramp event. (GetRampInfo Input)");
                        }
                        if (IsShowExtraEnabled)
                        {
                            Logger.Exception("Unable to create m_RampInfoReceivedEvent", e);
                        }
                    }
                }

                SendLogicQuery(SymbolNumber,
                    SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_RAMP_GET_INFO,
                    SignalType_e.e_SIGNAL_TYPE_ANALOG_INPUT, ainput.JoinNumber);

                ainput.m_RampInfoReceivedEvent.WaitOne();

                ramp.CopyFrom(ainput.m_rampInfo);
                return ainput.m_rampInfo.status;
            }
        }

        /// <summary>
        /// Resets the ramp to its defaults without contacting the host.
        /// </summary>
        public static void InitializeRampInfo(ref RAMP_INFO ramp)
        {
            ramp.PopulateDefaults();
        }

        /// <summary>
        /// Resets every element in place; an empty array does nothing.
        /// </summary>
        public static void InitializeRampInfoArray(ref RAMP_INFO[] ramps)
        {
            for (int i = 0; i < ramps.Length; i++)
            {
                ramps[i].PopulateDefaults();
            }
        }

        /// <summary>
        /// The host's answer arrives as the status field and is returned unchanged.
        /// </summary>
        public short IsRamping(AnalogOutput aoutput)
        {
			lock (aoutput)
            {
                if (aoutput.m_RampInfoReceivedEvent == null)
                {
                    try
                    {
                        aoutput.m_RampInfoReceivedEvent = new AutoResetEvent(false);
                    }
                    catch (Exception e)
                    {
                        if (e is OutOfMemoryException)
                        {
                            Logger.Error("System out of memory. Unable to generate ramp event. (IsRamping Output)");
                        }
                        else
                        {
                            Logger.Error("Unknown error while attempting to create ramp event. (IsRamping Output)");
                        }
                        if (IsShowExtraEnabled)
                        {
                            Logger.Exception("Unable to create m_RampInfoReceivedEvent", e);
                        }
                    }
                }
                SendLogicQuery(SymbolNumber,
                    SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_RAMP_ISRAMPING,
                    SignalType_e.e_SIGNAL_TYPE_ANALOG_OUTPUT, aoutput.JoinNumber);

                aoutput.m_RampInfoReceivedEvent.WaitOne();

                return aoutput.m_rampInfo.status;
            }
        }

        /// <summary>
        /// Input-side counterpart of IsRamping.
        /// </summary>
        public short IsRamping(AnalogInput ainput)
        {
			lock (ainput)
            {
                if (ainput.m_RampInfoReceivedEvent == null)
                {
                    try
                    {
                        ainput.m_RampInfoReceivedEvent = new AutoResetEvent(false);
                    }
                    catch (Exception e)
                    {
                        if (e is OutOfMemoryException)
                        {
                            Logger.Error("System out of memory. Unable to generate ramp event. (IsRamping Input)");
                        }
                        else
                        {
                            Logger.Error("Unknown error while attempting to create ramp event. (IsRamping Input)");
                        }
                        if (IsShowExtraEnabled)
                        {
                            Logger.Exception("Unable to create m_RampInfoReceivedEvent", e);
                        }
                    }
                }

                SendLogicQuery(SymbolNumber,
                    SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_RAMP_ISRAMPING,
                    SignalType_e.e_SIGNAL_TYPE_ANALOG_INPUT, ainput.JoinNumber);

                ainput.m_RampInfoReceivedEvent.WaitOne();

                return ainput.m_rampInfo.status;
            }
        }

        /// <summary>
        /// Sends a stop request for the output's ramp and returns the status the host reports.
        /// </summary>
        public short StopRamp(AnalogOutput aoutput)
        {
			lock (aoutput)
            {
                if (aoutput.m_RampInfoReceivedEvent == null)
                {
                    try
                    {
                        aoutput.m_RampInfoReceivedEvent = new AutoResetEvent(false);
                    }
                    catch (Exception e)
                    {
                        if (e is OutOfMemoryException)
                        {
                            Logger.Error("System out of memory. Unable to generate ramp event. (StopRamp Output)");
                        }
                        else
                        {
                            Logger.Error("Unknown error while attempting to create ramp event. (StopRamp Output)");
                        }
                        if (IsShowExtraEnabled)
                        {
                            Logger.Exception("Unable to create m_RampInfoReceivedEvent", e);
                        }
                    }
                }

                SendLogicQuery(SymbolNumber,
                    SPLUS_INTERFACE_QUERY_TYPES_ENUM.SPLUS_INTERFACE_RAMP_STOP,
                    SignalType_e.e_SIGNAL_TYPE_ANALOG_OUTPUT, aoutput.JoinNumber);

                aoutput.m_RampInfoReceivedEvent.WaitOne();

                return aoutput.m_rampInfo.status;
            }
        }

        #endregion
    }
}
