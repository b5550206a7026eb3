/*
 * Keeps one outbound TCP client connection for a SIMPL+ socket object, running connection attempts
 * on a background worker and reporting each status change back to that socket.
 * StartClientConnectTask records the target and launches ClientConnectThreadFunction. That loop
 * resolves a hostname when one was given, picks an adapter, connects, and retries with a growing
 * delay until it connects, is cancelled or is disabled. The three Process handlers registered in
 * the constructor receive data, closes and errors, and a close can start a fresh connect task when
 * reconnect was requested. After construction, status changes made inside the class go through
 * UpdateClientServerConnectionStatus, which also writes or invalidates a shared memory record when
 * the connection starts or ends. cancelEvent and clientConnectDone let a running attempt be
 * stopped before a new one begins.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Crestron.SimplSharp;
using Crestron.Infrastructure;

namespace Crestron.Logos.SplusObjects
{
    /// <summary>
    /// Each instance serves one SocketInfo for its lifetime; it raises the thread pool count in the
    /// constructor and lowers it again in the finalizer.
    /// </summary>
    public class DirectSocketTcpClient : ATcpClientSocket
    {
        /// <summary>
        /// The setter writes the field directly, so it skips the logging, the memory-region update
        /// and the SocketStatusChange notice that UpdateClientServerConnectionStatus performs.
        /// </summary>
        public SocketStatusUserValue ConnectionStatus
        {
            get { return this.m_eConnectionStatus; }
            set { m_eConnectionStatus = value; }
        }

        /// <summary>
        /// Holds the address actually dialled: the literal given to StartClientConnectTask, or the
        /// resolved address for a hostname. It is null while a hostname is unresolved or after a
        /// failed lookup.
        /// </summary>
        public string AddressClientConnectedTo
        {
            get { return this.m_sAddressToConnectTo; }
        }

        /// <summary>
        /// Non-null only when the last target was classed as a hostname by SplusSocket.IsHostname.
        /// </summary>
        public string HostName
        {
            get { return this.m_Hostname; }
        }

        /// <summary>
        /// Stays -1 from the constructor until a connect request supplies a port.
        /// </summary>
        public int PortNumber
        {
            get { return this.m_iPortNumber; }
            set { m_iPortNumber = value; }
        }

        /// <summary>
        /// Assigned only when the connect loop runs on a dedicated thread (Windows CE); the
        /// thread-pool path leaves it unchanged.
        /// </summary>
        public System.Threading.Thread ClientConnectTask
        {
            get { return this.m_pClientConnectTask; }
        }

        /// <summary>
        /// Set by a connect request; the loop ends with NO_CONNECT when it is false, and
        /// DisconnectFromServer clears it only when reconnect is off.
        /// </summary>
        private bool m_bConnectEnable;
        private SocketStatusUserValue m_eConnectionStatus;
        private string m_sAddressToConnectTo;
        private string m_Hostname;
        private int m_iPortNumber;
        private Thread m_pClientConnectTask;
        /// <summary>
        /// Marked true just before a task is launched and cleared once cancellation knows the task
        /// has finished; CancelRunningConnectionTask does nothing while it is false.
        /// </summary>
        private bool connectTaskActive;
        /// <summary>
        /// Signalled to stop the connect loop; the loop polls it with zero timeouts and also sleeps
        /// on it, so a cancel cuts a retry wait short.
        /// </summary>
        private ManualResetEvent cancelEvent = new ManualResetEvent(false);
        /// <summary>
        /// Set in the loop's finally block, so a canceller can wait for a thread-pool work item
        /// that has no Thread handle to join.
        /// </summary>
        private ManualResetEvent clientConnectDone = new ManualResetEvent(false);
        private SocketInfo SplusSocket;
        /// <summary>
        /// Set by CloseTCPClientOnReboot so the close handler does not report BROKEN_REMOTELY for
        /// that shutdown.
        /// </summary>
        private bool m_bClosingClientOnSystemReboot;
        private bool m_ReconnectOnFail;
        /// <summary>
        /// Unique id taken from the shared counter; it keys this client's record when the memory
        /// region is saved or invalidated.
        /// </summary>
        private uint m_iSocketIdForRegistryInfo;
        /// <summary>
        /// True from the moment a task is requested until the connect loop's finally block runs.
        /// </summary>
        public bool m_bConnectionInProgress;

        /// <summary>
        /// Releases both events and balances the IncrementThreadPool call made in the constructor.
        /// </summary>
        ~DirectSocketTcpClient()
        {
            cancelEvent.Close();
            clientConnectDone.Close();
            CrestronThreadPool.DecrementThreadPool();
        }

        /// <summary>
        /// The base constructor gets only the buffer size; the handlers are registered afterwards
        /// through SetCallbackFunctions.
        /// </summary>
        public DirectSocketTcpClient(SocketInfo server, int BufferSize)
            : base(BufferSize, null, null, null, null)
        {
            m_iPortNumber = -1;
            m_sAddressToConnectTo = null;
            m_Hostname = null;
            m_bConnectEnable = false;
            m_eConnectionStatus = SocketStatusUserValue.SOCKET_STATUS_NO_CONNECT;
            connectTaskActive = false;
            SplusSocket = server;
            m_bClosingClientOnSystemReboot = false;
            m_ReconnectOnFail = false;
            m_bConnectionInProgress = false;
            m_iSocketIdForRegistryInfo = SocketIdClassForReportingPurposes.GetNextSimplSharpSocketId();

            SetCallbackFunctions(ProcessIncomingTCPClientData, ProcessIncomingTCPClientCloseHandler, ProcessIncomingTCPClientErrorHandler);
            CrestronThreadPool.IncrementThreadPool();
        }

        public void ProcessIncomingTCPClientData(ATcpClientSocket pSocket, int incomingMessageLength)
        {
            // Passes the base receive buffer and the received byte count straight to the socket
            // object, doing no parsing here.
            SplusSocket.ReceiveData(pSocket.GetRawBuffer, incomingMessageLength, true);
        }

        /// <summary>
        /// A remote break is reported only if the client was connected and is not shutting down for
        /// reboot. The socket is told it disconnected in every case, and with reconnect on a new
        /// connect task follows a fixed wait.
        /// </summary>
        public void ProcessIncomingTCPClientCloseHandler(ATcpClientSocket pSocket)
        {
            if (m_eConnectionStatus == SocketStatusUserValue.SOCKET_STATUS_CONNECTED && !m_bClosingClientOnSystemReboot)
            {
                UpdateClientServerConnectionStatus(SocketStatusUserValue.SOCKET_STATUS_BROKEN_REMOTELY);
            }

            SplusSocket.SocketDisconnect();

            if (m_ReconnectOnFail)
            {
                // Sleep blocks the thread that delivered the close; StartClientConnectTask then
                // cancels any task still running before launching a new one.
                Thread.Sleep(EClientServerDefines.ETHERNET_TCP_CLIENT_RECONNECT_WAIT_TIME_IN_MS);
                StartClientConnectTask();
            }
        }

        public void ProcessIncomingTCPClientErrorHandler(ATcpClientSocket pSocket, Exception pException)
        {
            Logger.Exception(" ProcessIncomingTCPClientErrorHandler", pException);
        }

        public void HandleLinkUp(EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS eWhichAdapter)
        {
            // Does nothing unless the link was lost, and unlike HandleLinkLoss it ignores which
            // adapter came up.
            if (ConnectionStatus == SocketStatusUserValue.SOCKET_STATUS_LINK_LOST)
            {
                // On the thread-pool path m_pClientConnectTask stays null, so an enabled client
                // always restarts here. The task starts while the status is still LINK_LOST, so a
                // loop that checks first waits one delay before dialling.
                if (m_bConnectEnable && m_pClientConnectTask == null)
                {
                    StartClientConnectTask();
                }

                UpdateClientServerConnectionStatus(SocketStatusUserValue.SOCKET_STATUS_NO_CONNECT);
            }
        }

        public void HandleLinkLoss(EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS eWhichAdapter)
        {
            // Link loss on any adapter other than the one this socket was bound to is ignored.
            if (eWhichAdapter == SplusSocket.m_eWhichAdapter)
            {
                // LINK_LOST is set before Disconnect so a running connect loop waits for the link
                // instead of redialling.
                UpdateClientServerConnectionStatus(SocketStatusUserValue.SOCKET_STATUS_LINK_LOST);
                Disconnect();
            }
        }

        public void HandleSendFailure()
        {
            Disconnect();
            // Reported after the disconnect; if the status is already BROKEN_REMOTELY, the early
            // return in UpdateClientServerConnectionStatus makes this a no-op.
            UpdateClientServerConnectionStatus(SocketStatusUserValue.SOCKET_STATUS_BROKEN_REMOTELY);
        }

        /// <summary>
        /// A repeated status is dropped, so the socket sees each change once. Logging, the connect
        /// time and the memory record are handled only on crossing into or out of CONNECTED. For
        /// example, WAITING to CONNECT_FAILED only stores and notifies, while CONNECTED to
        /// LINK_LOST also logs a disconnect and invalidates the record.
        /// </summary>
        public void UpdateClientServerConnectionStatus(SocketStatusUserValue newStatus)
        {
            if (newStatus == m_eConnectionStatus)
            {
                return;
            }

            if (((m_eConnectionStatus != SocketStatusUserValue.SOCKET_STATUS_CONNECTED) && (newStatus == SocketStatusUserValue.SOCKET_STATUS_CONNECTED)) ||
                 ((m_eConnectionStatus == SocketStatusUserValue.SOCKET_STATUS_CONNECTED) && (newStatus != SocketStatusUserValue.SOCKET_STATUS_CONNECTED)))
            {
                if (SplusSocket.m_Owner.IsShowExtraEnabled)
                {
                    if (newStatus == SocketStatusUserValue.SOCKET_STATUS_CONNECTED)
                    {
                        Logger.Notice(String.Format(" SIMPL+ TCPClient {0}:{1}:{2} :Connected to IP {3} ",
                            SplusSocket.m_Owner.AppNumber,
                            SplusSocket.m_Owner.ModuleName,
                            SplusSocket.m_Owner.GetSymbolReferenceName(),
                            m_sAddressToConnectTo));
                    }
                    else
                    {
                        Logger.Notice(String.Format(" SIMPL+ TCPClient {0}:{1}:{2} :Disconnected from IP {3} ",
                            SplusSocket.m_Owner.AppNumber,
                            SplusSocket.m_Owner.ModuleName,
                            SplusSocket.m_Owner.GetSymbolReferenceName(),
                            m_sAddressToConnectTo));
                    }
                }

                if (newStatus == SocketStatusUserValue.SOCKET_STATUS_CONNECTED)
                {
                    // Stamped before UpdateDSMemoryRegion so the record written for this
                    // connection carries the new time.
                    SplusSocket.SocketConnectTime = CrestronEnvironment.GetLocalTime();
                }

                UpdateDSMemoryRegion(SplusSocket, m_sAddressToConnectTo, newStatus);
            }

            // Stored before notifying, so anything reading ConnectionStatus during
            // SocketStatusChange sees the new value.
            m_eConnectionStatus = newStatus;
            SplusSocket.SocketStatusChange(newStatus);
        }

        /// <summary>
        /// On CONNECTED it marshals a record for this client into unmanaged memory and saves it
        /// under the owner's application number; any other status invalidates the record keyed by
        /// application number and socket id. Failures are reported through the owner's Error or
        /// logged, never rethrown.
        /// </summary>
        public void UpdateDSMemoryRegion(SocketInfo splusSocket, string address, SocketStatusUserValue currentValue)
        {
            try
            {
                if (currentValue == SocketStatusUserValue.SOCKET_STATUS_CONNECTED)
                {
                    DSMemoryInterface.DIRECT_SOCKET_STRUCT DSStruct = new DSMemoryInterface.DIRECT_SOCKET_STRUCT();

                    DSStruct.ModuleName = splusSocket.m_Owner.ModuleName;
                    DSStruct.InstanceName = splusSocket.m_Owner.GetSymbolInstanceName().ToString();
                    DSStruct.SocketType = 0; //client
                    DSStruct.SocketId = m_iSocketIdForRegistryInfo;
                    DSStruct.SocketAddress = address;
                    DSStruct.SocketStatus = (uint)currentValue;
                    DSStruct.SocketPort = (uint)m_iPortNumber;
                    DSStruct.SocketConnectTime = splusSocket.SocketConnectTime.ToString();

                    DSStruct.InterfaceType = 0; //cpu
                    // The type keeps 0 unless the bound adapter is the LAN or the USB RNDIS
                    // adapter.
                    switch (splusSocket.m_eWhichAdapter)
                    {
                        case EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETH_LAN:
                            DSStruct.InterfaceType = 1; //LAN
                            break;
                        case EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETH_USBRNDIS:
                            DSStruct.InterfaceType = 2; //Peripherals
                            break;
                    }

                    // The buffer is sized from the struct and freed after the save call on both
                    // the failure and the success path.
                    IntPtr pDSStruct = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(DSStruct));
                    System.Runtime.InteropServices.Marshal.StructureToPtr(DSStruct, pDSStruct, true);

                    if (!DSMemoryInterface.SaveDirectSocketInfo(pDSStruct, (int)splusSocket.m_Owner.AppNumber))
                    {
                        splusSocket.m_Owner.Error("Unable to save direct socket memory region\r\n");
                        System.Runtime.InteropServices.Marshal.FreeHGlobal(pDSStruct);
                        return;
                    }

                    System.Runtime.InteropServices.Marshal.FreeHGlobal(pDSStruct);
                }
                else
                {
                    if (!DSMemoryInterface.InValidateDirectSocketInfoEx((int)splusSocket.m_Owner.AppNumber, (int)m_iSocketIdForRegistryInfo))
                    {
                        splusSocket.m_Owner.Error("Unable to invalidate direct socket memory region\r\n");
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Exception("", e);
                return;
            }
        }

        /// <summary>
        /// This overload fits ThreadStart for the dedicated-thread path; the object overload fits
        /// the thread-pool callback.
        /// </summary>
        public virtual void ClientConnectThreadFunction()
        {
            ClientConnectThreadFunction(null);
        }

        /// <summary>
        /// Runs one connect session. It ends at once with NO_CONNECT if connecting is disabled;
        /// otherwise it loops through lookup, adapter choice and connect, waiting between rounds.
        /// Every exit, including a thread abort, clears m_bConnectionInProgress and sets
        /// clientConnectDone in the finally block.
        /// </summary>
        public virtual void ClientConnectThreadFunction(object state)
        {
            int RetriesForDNSLookup = 0;
            // The wait doubles after each failed round while it is below the maximum. With an
            // initial 1000 ms and a maximum of 5000 ms, the waits run 1000, 2000, 4000, then 8000
            // and stay there, since the last doubling can overshoot the maximum.
            int ReconnectDelay = EClientServerDefines.ETHERNET_CLIENT_INIT_WAIT_TIME_IN_MS;
            StringBuilder resolvedIPAddress = new StringBuilder();

            try
            {
                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    SplusSocket.m_Owner.Error(ErrorLogger.ECrestronErrorLevels.LoggerErrorLevelDebug,
                             string.Format("TCP Client Connect Starting for {0}", m_sAddressToConnectTo));
                }

                if (m_bConnectEnable == false)
                {
                    UpdateClientServerConnectionStatus(SocketStatusUserValue.SOCKET_STATUS_NO_CONNECT);
                    return;
                }

                while (true)
                {
                    // Checked without waiting, so a cancel that arrives between steps takes effect
                    // before the next network operation.
                    if (cancelEvent.WaitOne(0, false))
                    {
                        return;
                    }

                    //if the link is lost, just wait until it comes back and try connection
                    if (m_eConnectionStatus == SocketStatusUserValue.SOCKET_STATUS_LINK_LOST)
                    {
                        // While the link is down the loop only sleeps; continue skips the
                        // doubling, so this wait does not grow.
                        cancelEvent.WaitOne(ReconnectDelay, false);
                        continue;
                    }

                    if (m_Hostname != null)
                    {
                        // Cleared first so that a failed lookup leaves no address and the round
                        // goes straight to the retry wait.
                        m_sAddressToConnectTo = null;
                        UpdateClientServerConnectionStatus(SocketStatusUserValue.SOCKET_STATUS_DNS_LOOKUP);

                        if (SplusSocket.ResolveHostName(m_Hostname, ref resolvedIPAddress))
                        {
                            m_sAddressToConnectTo = resolvedIPAddress.ToString();
                            UpdateClientServerConnectionStatus(SocketStatusUserValue.SOCKET_STATUS_DNS_RESOLVED);

                            if (cancelEvent.WaitOne(0, false))
                            {
                                return;
                            }
                        }
                        else
                        {
                            // Only the first lookup failure in a session reaches the owner's error
                            // log; later failures only cycle the status through DNS_LOOKUP and
                            // DNS_FAILED.
                            if (RetriesForDNSLookup == 0)
                            {
                                SplusSocket.m_Owner.Error(string.Format("TCP Client. Unable to resolve name {0}\r\n", m_Hostname));
                            }

                            RetriesForDNSLookup++;
                            UpdateClientServerConnectionStatus(SocketStatusUserValue.SOCKET_STATUS_DNS_FAILED);

                            if (cancelEvent.WaitOne(0, false))
                            {
                                return;
                            }
                        }
                    }

                    if (m_sAddressToConnectTo != null)
                    {
                        UpdateClientServerConnectionStatus(SocketStatusUserValue.SOCKET_STATUS_WAITING);

                        //Store the adapter that this needs to use based on the address it is connecting to
                        if (SplusSocket.m_eWhichAdapter == EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETH_CURRENT)
                        {
                            if (SplusSocket.m_Owner.iNumExternalEthernetInterfaces != 0)
                            {
                                SplusSocket.m_eWhichAdapter = EthernetAdapter.GetExternalOrUsbAdapterBasedOnAddress(m_sAddressToConnectTo);
                            }
                            else
                            {
                                SplusSocket.m_eWhichAdapter = EthernetAdapter.GetInternalAdapterBasedOnAddress(m_sAddressToConnectTo);
                            }
                        }

                        //Before connecting, if connection has been cancelled, return
                        if (cancelEvent.WaitOne(0, false))
                        {
                            return;
                        }

                        // IPAddress.Parse throws on a malformed address; the catch below logs it
                        // and the session ends without another round.
                        if (ConnectTcpServer(IPAddress.Parse(m_sAddressToConnectTo), m_iPortNumber))
                        {
                            UpdateClientServerConnectionStatus(SocketStatusUserValue.SOCKET_STATUS_CONNECTED);

                            // When keep-alive is required and the underlying socket is null, the
                            // status goes from CONNECTED to CONNECT_FAILED (unless the link is
                            // lost), and the session ends without retrying.
                            if (SplusSocket.m_Owner.IsKeepAliveEnabled)
                            {
                                if (TCPClientSocket != null)
                                {
                                    TCPClientSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                                }
                                else
                                {
                                    if (InitialParametersClass.IsShowExtraDevEnabled)
                                    {
                                        SplusSocket.m_Owner.Error(ErrorLogger.ECrestronErrorLevels.LoggerErrorLevelDebug, string.Format("TCP Client is null for {0}:{1}", m_sAddressToConnectTo, m_iPortNumber));
                                    }

                                    if (m_eConnectionStatus != SocketStatusUserValue.SOCKET_STATUS_LINK_LOST)
                                    {
                                        UpdateClientServerConnectionStatus(SocketStatusUserValue.SOCKET_STATUS_CONNECT_FAILED);
                                    }

                                    Disconnect();
                                    return;
                                }
                            }

                            SplusSocket.SocketConnect();
                            // A successful session ends here; later reconnects come only from the
                            // close handler, HandleLinkUp or a new request.
                            return;
                        }

                        SplusSocket.m_Owner.Error(ErrorLogger.ECrestronErrorLevels.LoggerErrorLevelDebug, string.Format("TCP Client. Unable to connect to TCP server {0}", m_sAddressToConnectTo));

                        // LINK_LOST is left in place so the next round waits for the link rather
                        // than dialling again.
                        if (m_eConnectionStatus != SocketStatusUserValue.SOCKET_STATUS_LINK_LOST)
                        {
                            UpdateClientServerConnectionStatus(SocketStatusUserValue.SOCKET_STATUS_CONNECT_FAILED);
                        }

                        Disconnect();
                    }

                    // This wait is also a cancel point: a signal during it ends the session at
                    // once.
                    if (cancelEvent.WaitOne(ReconnectDelay, false))
                    {
                        return;
                    }

                    // increase reconnect delay
                    if (ReconnectDelay < EClientServerDefines.ETHERNET_CLIENT_MAX_WAIT_TIME_IN_MS)
                    {
                        ReconnectDelay *= 2;
                    }

                    //If reconnect is not requested, then we can quit now
                    if (m_bConnectEnable == false)
                    {
                        // Connecting was enabled at the start, so this fires only if something
                        // cleared the flag during the session, such as ClearReconnectAndEnableFlag
                        // or DisconnectFromServer.
                        break;
                    }
                }

                // Reached only through the break above; every return inside the loop skips this
                // status.
                UpdateClientServerConnectionStatus(SocketStatusUserValue.SOCKET_STATUS_NO_CONNECT);
            }
            catch (Exception e)
            {
                // A thread abort comes from CancelRunningConnectionTask forcing the dedicated
                // thread down, so it is not logged.
                if (!(e is System.Threading.ThreadAbortException))
                {
                    Logger.Exception(" Client Connect Thread Function:", e);
                }
            }
            finally
            {
                m_bConnectionInProgress = false;
                clientConnectDone.Set();

                if (InitialParametersClass.IsShowExtraDevEnabled)
                {
                    SplusSocket.m_Owner.Error(ErrorLogger.ECrestronErrorLevels.LoggerErrorLevelDebug,
                             string.Format("TCP Client Connect Exit >>>>>>>>>>>>>>>>>><<<<<<<< {0}", m_sAddressToConnectTo));
                }
            }
        }

        /// <summary>
        /// Classifies the target as a hostname or a literal address, replaces the port and
        /// reconnect setting, and enables connecting before restarting the task.
        /// </summary>
        public void StartClientConnectTask(string ipAddressOrName, int Port, bool Reconnect)
        {
            if (SplusSocket.IsHostname(ipAddressOrName))
            {
                m_Hostname = ipAddressOrName;
                m_sAddressToConnectTo = null;
            }
            else
            {
                m_Hostname = null;
                m_sAddressToConnectTo = ipAddressOrName;
            }

            m_iPortNumber = Port;
            m_ReconnectOnFail = Reconnect;
            m_bConnectEnable = true;

            StartClientConnectTask();
        }

        /// <summary>
        /// Does nothing unless a task is marked active. It signals cancel and, for a dedicated
        /// thread, joins for up to 4000 ms and aborts on timeout; otherwise, including every
        /// thread-pool case, it blocks without limit on clientConnectDone.
        /// </summary>
        private void CancelRunningConnectionTask()
        {
            try
            {
                if (connectTaskActive)
                {
                    if (SplusSocket.m_Owner.IsShowExtraEnabled)
                    {
                        SplusSocket.m_Owner.Error(ErrorLogger.ECrestronErrorLevels.LoggerErrorLevelInfo, "TCP Client CancelConnectTask - Client connect Task != NULL\r\n");
                    }

                    cancelEvent.Set();

                    if (m_pClientConnectTask != null && (m_pClientConnectTask.Join(4000) == false))
                    {
                        m_pClientConnectTask.Abort();
                        m_pClientConnectTask.Join();
                        connectTaskActive = false;
                    }
                    else
                    {
                        bool waitResult = clientConnectDone.WaitOne();
                        if (!waitResult)
                        {
                            Logger.Info("TCP Client CancelConnectTask - Client connect task did not exit.\r\n");
                            connectTaskActive = true;
                        }
                        else
                        {
                            connectTaskActive = false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions other than a thread abort reach the caller; DisconnectFromServer and
                // HandleClientDisconnect catch them.
                if (!(e is System.Threading.ThreadAbortException))
                {
                    throw;
                }
            }
        }

        private void StartClientConnectTask()
        {
            try
            {
                // Cancellation comes first and leaves cancelEvent and clientConnectDone set, so
                // both are reset only afterwards. If they were not reset, the new loop would see
                // the old cancel and stop at its first check.
                m_bConnectionInProgress = true;

                //Cancel anything that is running right now
                CancelRunningConnectionTask();

                //Reset events
                connectTaskActive = true;
                cancelEvent.Reset();
                clientConnectDone.Reset();

                // On Windows CE a named dedicated thread is used, which cancellation can join and
                // abort; elsewhere the loop runs as a thread-pool work item and can only be
                // stopped through cancelEvent.
                if (InitialParametersClass.IsPlatformWindowsCe())
                {
                    m_pClientConnectTask = new Thread(new ThreadStart(ClientConnectThreadFunction));
                    m_pClientConnectTask.Name = "ClientConnectThread";
                    m_pClientConnectTask.Start();
                }
                else
                {
                    if (CrestronThreadPool.QueueUserWorkItem(ClientConnectThreadFunction, null) == false)
                    {
                        SplusSocket.m_Owner.Error(ErrorLogger.ECrestronErrorLevels.LoggerErrorLevelDebug, "Unable to queue work item.");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Exception(" StartClientConnectTask", e);
            }
        }

        /// <summary>
        /// Keeps connecting enabled when reconnect is on, closes the socket only if it is
        /// connected, stops any connect task, and then reports BROKEN_LOCALLY whatever the earlier
        /// status was.
        /// </summary>
        public void DisconnectFromServer()
        {
            if (m_ReconnectOnFail == false)
            {
                m_bConnectEnable = false;
            }

            if (m_eConnectionStatus == SocketStatusUserValue.SOCKET_STATUS_CONNECTED)
            {
                Disconnect();
            }

            try
            {
                CancelRunningConnectionTask();
            }
            catch (Exception e)
            {
                // A failure whose message mentions NullReferenceException is ignored, as is a
                // thread abort; anything else is logged, and the method still goes on to set the
                // status.
                if (!e.Message.Contains("NullReferenceException"))
                {
                    if (!(e is System.Threading.ThreadAbortException))
                    {
                        Logger.Exception("ClientConnectTask Abort", e);
                    }
                }
            }

            UpdateClientServerConnectionStatus(SocketStatusUserValue.SOCKET_STATUS_BROKEN_LOCALLY);
        }

        public void CloseTCPClientOnReboot()
        {
            // Set before Dispose so that a close reported during disposal does not count as a
            // remote break.
            m_bClosingClientOnSystemReboot = true;
            Dispose();
        }
        
        /// <summary>
        /// Clears only the flags: a running loop stops at its next enable check, and the close
        /// handler no longer reconnects.
        /// </summary>
        public void ClearReconnectAndEnableFlag()
        {
            m_ReconnectOnFail = false;
            m_bConnectEnable = false;
        }

        /// <summary>
        /// Unlike DisconnectFromServer, this clears both flags first and disconnects whatever the
        /// status is, so the close handler starts no reconnect.
        /// </summary>
        public void HandleClientDisconnect()
        {
            m_ReconnectOnFail = false;
            m_bConnectEnable = false;
            Disconnect();

            try
            {
                CancelRunningConnectionTask();
            }
            catch (Exception e)
            {
                if (!e.Message.Contains("NullReferenceException"))
                {
                    if (!(e is System.Threading.ThreadAbortException))
                    {
                        Logger.Exception("ClientDisconnect Abort", e);
                    }
                }
            }

            UpdateClientServerConnectionStatus(SocketStatusUserValue.SOCKET_STATUS_BROKEN_LOCALLY);
        }
    }
}// namespace Crestron.Logos.SplusObjects
