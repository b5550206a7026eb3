using System;
using System.Threading;
using System.IO;
using System.Reflection;
using System.Text;
using System.Collections.Generic;

using Crestron.Console;
using Crestron.Infrastructure;
using Crestron.Logos.SplusObjects;
using Crestron.SimplSharp;

namespace Crestron.Logos.SplusManager
{
    // The SplusManager class is the SIMPL+ equivalent of the "main" function.  It handles the InputQueue feeding inputs to SIMPL+
    // as well as creating the instances of all SIMPL+ objects.
    public partial class SplusManager : ISplusManager, IDisposable
    {
        // Message Format for SplusManager Message Queues
        public const int MsgLenOffset = 0; //offset of message len in bytes
        /// <summary>
        /// The length sits at bytes 0-3 and the type at bytes 4-7, so an 8-byte message carries
        /// only the header.
        /// </summary>
        public const int MsgTypeOffset = 4; //offset of message type - in bytes  
        public const int MinMsgSize = 8;    //minimum message size

        //DEFAULT_MAX_SPLUS_MESSAGES_TO_WAIT_FOR_BEFORE_DELAY, DEFAULT_TIME_TO_DELAY_SPLUS_MESSAGE_PROCESSING_IN_MSEC, These definitions is para to NanoSync.cs
        public const int DEFAULT_MAX_SPLUS_MESSAGES_TO_WAIT_FOR_BEFORE_DELAY = 10;
        /// <summary>
        /// Used with the count above. After 10 messages, processing waits 500 ms.
        /// </summary>
        public const int DEFAULT_TIME_TO_DELAY_SPLUS_MESSAGE_PROCESSING_IN_MSEC = 500;
        public const int DEFAULT_MAX_SMART_THREAD_POOL_COUNT = 5; //5 is the default set for SmartThreadPool stuff.

        //SPLUS_DATA_PACKET_STRING_OFFSET - SPLUS string data type is changing from ANSI to UTF16. This define is for Serial Data Rx Event Int Pkt.
        public const int SPLUS_DATA_PACKET_STRING_OFFSET = 68;

        //NVRAM Save every 30 sec
        public const int NVRAM_THREAD_SLEEP_DURATION = 30000; //30 seconds * 1000 millisec/sec
        /// <summary>
        /// Number of NVRAM write failures in a row, on the 30 second save cycle.
        /// </summary>
        public const int NVRAM_MAX_CONSECUTIVE_WRITE_FAILURES = 4;

        //Max Number of Keep alive to register before loading next module!
        public const int LOAD_MODULE_KEEPALIVE_COUNT = 1000;

        private bool m_bManagerRunning; //controls the thread handling inputs - determines whether to stop or start
        private bool m_bChangeRxThreadPriority;// local toggle for debugging
        private int m_iNumProgramsSupported; //set by the Config File

        private CresMsgQ FromLogicMsgQ;
        private CresMsgQ ToLogicMsgQ;
        public ErrorLogger ErrLogger;
        private static CommandProcessor processor;
        public static ConsoleServiceCEClient ConsoleService;
        private int m_MaxNumSmartThreadCount = 0;

        /// <summary>
        /// Gates messages from Logic to SPLUS. Changes to it are gated in turn by
        /// InitializationCompleted.
        /// </summary>
        private SPLUS_INTERFACE_LOGIC_STATUS_ENUM m_LogicStatus; // this is used to gate incoming Messages from Logic to SPLUS

        // Delegate to Subscribe to Logic status change events
        private LogicStatusHandler _OnLogicStatusChange;

        // Assembly List; key = Assembly path + name
        private Dictionary<string, Assembly> m_AssemblyList;

        // Instance List; key = instance number
        private Dictionary<uint, ISplusObject> m_InstanceList;

        // this bool gates access to changes to m_LogicStatus
        private bool InitializationCompleted = false;

        private Amib.Threading.SmartThreadPool m_ThreadPool;
        public Dictionary<string, List<parameterDataFound>> m_SimplPlusParameterData;

        //NVRAM INIT 
        protected uint nvSize; //total number of bytes in the NVRAM for this app
        protected byte[] currNVCopy; //current bytes in NVRAM
        protected byte[] splusNVCopy; //current bytes in SPLUS NVRAM

        //thread pool size per app
        private int m_iSystemThreadPoolSize;

        //Thread to handle NVRAM  writes to save with flash file system - write every 30 sec
        private Thread nvrThread;

        //Single Instance of a Triple buffer for Incoming RX Queue messages
        private static StringBuilder RecvBuffer = new StringBuilder(SPlusGlobalConst.CRES_MSG_Q_MAX_HEADER + ConsoleCommandProcessorConstants.ExternalCommandMaxBufferSize);

        // these are all variables that previously had direct access by SimplPlus code
        private StringBuilder m_FriendlyName;
        private uint m_appNumber;
        private bool m_ShowExtraEnabled;
        private bool m_ShowExtraDevEnabled;

        private int maxExLenMessageSize;
        private int maxSystemMessageSize;
        private int splusToLogicMsgQSize;
        private int logicToSplusMsgQSize;

        //Crestron Interface declarations
        public WatchDogInterface watchdog;

        private StringBuilder m_cPromptName;
        private bool m_EthernetEnabled;

        //Counts the number of calls to CrestronEnvironment_ProgramEvent_SplusManager so we can track the number of keep alive requests we've
        // received from system manager.  This is output in the App Debug data. It can be used to tell if any of the apps are hung
        private int m_iRcvdMsgCount;

        //NVRAM
        private bool m_bNVRAMInitValid;
        private int m_iNumNVRWriteFailures;
        /// <summary>
        /// Shared by the NVRAM init code and the save thread so they do not write NVRAM at the same
        /// time.
        /// </summary>
        private object m_oNVRAMThreadWriteLockObject; // lock access to NVRAM writebetween Init and ThreadRun methods

        private Thread mth_SplusCommandProcMainThread;

        // Added for debugging - the SplusPrg thread will be rebuilt at its initial priority so that it won't starve
        //            the debug thread as its priority is raised
        public Thread m_DebugThreadAtInitialSPLUSPriority;
        public Thread m_DebugThreadAtFinalSPLUSPriority;

        // Incoming message from Logic work memory; this is class member to avoid memory overhead
        // when receing the message bytes and converting them to incoming messages.
        private CresMsgQMessage m_IncomingMsg;

        private SignalEventArgs m_sSignalToSend;

        private bool ShowDebugTx;
        private bool ShowDebugRx;
        private bool ShowLogicToSplusQueueTime;
        private bool ShowSplusToLogicQueueTime;

        // NVRAM Warning Print from File writing flag
        private bool m_bNVRAMWarningPrintOnce;

        private bool m_bInGovtSecureMode;
        private uint iNumExternalEthernetInterfaces;
        private uint iNumInternalEthernetInterfaces;

        // Passed from System Manager to App, it defines on which adapter we should enable the IPv6.
        public static EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS m_eEnumForSecondAdapter;

        private MethodInfo m_mtSetProgramEvent;
        private MethodInfo m_mtSetEthernetEvent;
        private MethodInfo m_mtSetSystemEvent;
        private Thread m_remoteSyslogStateChangedThread;

        public event LogicStatusHandler OnLogicStatusChange
        {
            add
            {
                // The backing delegate is combined and removed with no lock, so subscribing from
                // several threads at once can lose a handler.
                _OnLogicStatusChange += value;
            }
            remove
            {
                _OnLogicStatusChange -= value;
            }
        }

        public bool IsShowExtraEnabled
        {
            get
            {
                return m_ShowExtraEnabled;
            }
        }
        public bool IsShowExtraDevEnabled
        {
            get
            {
                return m_ShowExtraDevEnabled;
            }
        }
        public string PromptName
        {
            get
            {
                return m_cPromptName.ToString();
            }
        }
        public bool IsEthernetEnabled
        {
            get
            {
                return m_EthernetEnabled;
            }
        }
        private void LocalDebug(string errorMessage)
        {
        }

        // Added for debugging 
        // Should execute one time every 50 Ms.  Should always be close to 50 ms error should never exceed 20 ms.

        private void debugThreadHandler()
        {
            int sleeptime = 50;
            int curTickCount = Environment.TickCount;
            int nowTickCount = 0;

            try
            {
                // Read once before the loop, so every log line reports the priority the thread had
                // when it started, even if it is raised later.
                int priority = NativeInterop.CoreDLL.GetCurrentThreadPriority();

                Logger.Info(String.Format(" App {0} Debug thread running @ {1} ", m_appNumber, priority));

                while (true)
                {
                    Thread.Sleep(sleeptime);
                    // Environment.TickCount is a signed int that wraps, but the subtraction still
                    // gives the right gap across the wrap while the interval is short.
                    nowTickCount = Environment.TickCount;
                    // Logs only when the 50 ms sleep overran by more than 20 ms. For example, with
                    // a tick gap of 75 ms the overrun is 25 ms and a line is logged; a gap of 68
                    // ms is not logged.
                    if ((nowTickCount - curTickCount) > (sleeptime + 20))
                    {
                        Logger.Info(String.Format("App{0} - {1} - priority {2} \r\n", m_appNumber, nowTickCount - curTickCount, priority));
                    }
                    // Re-read after the log call, so time spent logging is not counted in the next
                    // interval.
                    curTickCount = Environment.TickCount;
                }
            }
            catch (Exception e)
            {
                // Aborting the thread is how this endless loop is expected to end, so that
                // exception is not logged.
                if (!(e is ThreadAbortException))
                {
                    Logger.Info(" debugThreadHandler - Exception " + e.Message);
                }
            }
        }

        /// <summary>
        /// Handles the Network Event for Ether Link Up/Down.
        /// </summary>
        private void HandleSocketChangeEx(EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS eWhichAdapter, bool bLinkUpOrDown)
        {
            eEthernetEventType eEvent;
            EthernetAdapterType eSimplEnum;

            // Every loaded instance is cast to SplusObject, so an instance of another ISplusObject
            // type throws InvalidCastException here and no later socket is told.
            foreach (KeyValuePair<uint, ISplusObject> kvp in m_InstanceList)
            {
                var instance = (SplusObject)kvp.Value;

                foreach (SocketInfo socketInfo in instance.m_SocketList)
                {
                    // The sockets get the native adapter enum directly. Only the library event
                    // further down uses the translated SIMPL enum.
                    socketInfo.OnLinkStatusChangeEx(eWhichAdapter, bLinkUpOrDown);
                }
            }

            if (bLinkUpOrDown)
            {
                eEvent = eEthernetEventType.LinkUp;
            }
            else
            {
                eEvent = eEthernetEventType.LinkDown;
            }

            // Both Wi-Fi client and access point adapters report as the one Wi-Fi type. Any
            // adapter not listed here is passed on as unknown instead of being dropped.
            switch (eWhichAdapter)
            {
                case EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_ONBOARD_0:
                    eSimplEnum = EthernetAdapterType.EthernetLANAdapter;
                    break;
                case EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_WIFI_0:
                case EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_WIFI_AP_0:
                    eSimplEnum = EthernetAdapterType.EthernetWIFIAdapter;
                    break;
                case EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_PPP:
                    eSimplEnum = EthernetAdapterType.EthernetPPPAdapter;
                    break;
                case EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_ONBOARD_1:
                    eSimplEnum = EthernetAdapterType.EthernetLAN2Adapter;
                    break;
                default:
                    eSimplEnum = EthernetAdapterType.EthernetUnknownAdapter;
                    break;
            }

            // The OnEth method is executed on a separate Simpl# thread.
            CrestronInvoke.BeginInvoke(EthernetEventCallback, new EthernetEventArgs(eEvent, eSimplEnum));
        }

        /// <summary>
        /// Method to invoke to notify PortPlus library of Eth event
        /// </summary>
        /// <param name="objectPassedIn">Instance of EthernetEventArgs to pass to PortPlus library</param>
        private void EthernetEventCallback(object objectPassedIn)
        {
            EthernetEventArgs ethernetEventArgs = objectPassedIn as EthernetEventArgs;

            // Static method invoked with a null target. m_mtSetEthernetEvent must already be
            // resolved before any link event arrives, or this throws.
            m_mtSetEthernetEvent.Invoke(null, new object[] { ethernetEventArgs });
        }

        /// <summary>
        /// Method to invoke to notify PortPlus library of system event
        /// </summary>
        /// <param name="objectPassedIn">Instance of SystemEventArgs to pass to PortPlus library</param>
        private void SystemEventCallback(object objectPassedIn)
        {
            SystemEventArgs systemEventArgs = objectPassedIn as SystemEventArgs;

            // No null check here, unlike the program event path. A non-SystemEventArgs argument
            // gives a NullReferenceException.
            m_mtSetSystemEvent.Invoke(null, new object[] { systemEventArgs.SystemEvent });
        }

        /// <summary>
        /// Method to invoke to notify PortPlus library of program event
        /// </summary>
        /// <param name="objectPassedIn"></param>
        private void ProgramEventCallback(object objectPassedIn)
        {
            ProgramStatusEventArgs programEventArgs = objectPassedIn as ProgramStatusEventArgs;
            // Anything that is not a ProgramStatusEventArgs is ignored without notifying the
            // library.
            if (programEventArgs == null)
            {
                return;
            }

            // The library is told about Stopping before the interpreter and database go down, so
            // its handlers can still use both.
            m_mtSetProgramEvent.Invoke(null, new object[] { programEventArgs.ProgramStatusEvent });

            if(programEventArgs.ProgramStatusEvent == eProgramStatusEventType.Stopping)
            {
                // Python is shut down before the JSON database. Both happen only for Stopping, on
                // this worker thread.
                InitialParametersClass.ShutdownPython();
                Crestron.SimplSharp.JsonDb.Shutdown();
            }
        }

        private string GetVc4Home()
        {
            // Returns whatever the environment variable holds, which may be null when it is not
            // set.
            return MiscUtils.ReadEnvironmentVariable("CRESTRON_XIO_EDGE_HOME");
        }
    }
}
