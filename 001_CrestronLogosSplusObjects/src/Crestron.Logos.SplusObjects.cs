/*
 * Connects script-level socket objects to network drivers and passes socket events on to
 * registered handlers. SocketInfo holds the per-socket state that both TCP kinds share: a bounded
 * receive string, four handler lists, a status code and a critical section. ReceiveData fills the
 * string and then passes the receive handlers to the owner's SpawnSocketThread, and the connect,
 * disconnect and status methods handle their own lists the same way. SplusTcpServer and
 * SplusTcpClient wrap a driver that exists only when the owner has Ethernet enabled; their public
 * calls take the critical section and return 0 on success and a negative code otherwise.
 * DirectSocketUDPServerSocketWrapper lets several UDP server objects share one bound socket and
 * one background receive thread. Each datagram goes to every server whose multicast, host-address
 * or broadcast rule accepts its sender.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using Crestron.Networking;
using Crestron.SimplSharp;
using Crestron.Infrastructure;
using Crestron.IPv6Utilities;

namespace Crestron.Logos.SplusObjects
{
    // Start of SocketInfo
    public class SocketInfo
    {
        /// <summary>
        /// Last status set by SocketStatusChange; connect and disconnect handlers receive it
        /// through the SocketEventInfo built for each call.
        /// </summary>
        public short SocketStatus;
        public ESplusSocketType eSocketType;
        /// <summary>
        /// The server's Send writes through this socket, and both Send and GetRemoteAddress treat a
        /// null value as no client connected.
        /// </summary>
        public Socket m_pSocket;
        /// <summary>
        /// Shared with every handler through its SocketEventInfo; its m_BufferReadyEvent lets only
        /// one ReceiveData call write at a time.
        /// </summary>
        public SocketString SocketRxBuf;
        /// <summary>
        /// The same value limits the receive string, decides overflow in ReceiveData and is handed
        /// to the TCP drivers.
        /// </summary>
        protected int m_bufferSize;
        public SplusObject m_Owner;
        /// <summary>
        /// Copied from the owner once, at construction; when false the TCP subclasses create no
        /// driver, so their public calls return -9.
        /// </summary>
        protected bool EthernetEnabled;
        /// <summary>
        /// Each entry is checked with CheckForReentry and then handed to the owner's
        /// SpawnSocketThread with its own SocketEventInfo.
        /// </summary>
        public List<SocketHandlerWrapper> OnSocketReceive;
        public List<SocketHandlerWrapper> OnSocketConnect;
        public List<SocketHandlerWrapper> OnSocketDisconnect;
        public List<SocketHandlerWrapper> OnSocketStatus;
        public DateTime SocketConnectTime;
        public EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS m_eWhichAdapter;
        public bool m_bOpenedPortOnWanSide;
        /// <summary>
        /// Held by every public TCP call in the subclasses for the whole call; early returns inside
        /// the try still release it through the finally block.
        /// </summary>
        public Crestron.Infrastructure.CCriticalSection m_SocketInfoCS;

        /// <summary>
        /// Builds the receive string with the owner, creates empty handler lists and adds this
        /// object to the owner's m_SocketList.
        /// </summary>
        public SocketInfo(int BufferSize, SplusObject owner)
        {
            
            SocketStatus = 0;
            EthernetEnabled = owner.IsEthernetEnabled;
            m_Owner = owner;
            m_bufferSize = BufferSize;
            SocketRxBuf = new SocketString(m_bufferSize, this.m_Owner);
            OnSocketReceive = new List<SocketHandlerWrapper>();
            OnSocketConnect = new List<SocketHandlerWrapper>();
            OnSocketDisconnect = new List<SocketHandlerWrapper>();
            OnSocketStatus = new List<SocketHandlerWrapper>();

            m_eWhichAdapter = EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.NO_ADAPTERS;
            m_bOpenedPortOnWanSide = false;
            m_SocketInfoCS = new Crestron.Infrastructure.CCriticalSection();

			// Subclass constructors run after this line, so NetworkDriver and eSocketType are
			// still unset when the object joins the owner's list.
			m_Owner.m_SocketList.Add (this);
        }

        ~SocketInfo()
        {
            m_Owner.m_SocketList.Remove(this);
        }

        /// <summary>
        /// The base does nothing; the TCP subclasses override it to pass link up or link loss for
        /// an adapter on to their driver.
        /// </summary>
        public virtual void OnLinkStatusChangeEx(EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS eWhichAdapter, bool linkUp)
        {
        }

        /// <summary>
        /// No-op here; the server override closes its listening socket and the client override
        /// clears its reconnect flag and disconnects.
        /// </summary>
        public virtual void DisconnectOnPgmStopOrReboot()
        {
        }

        /// <summary>
        /// Bytes are decoded as UTF-16 when the string uses that encoding, otherwise with the
        /// CODE_PAGE_TO_USE code page. With append true the text is added to what is stored, with
        /// overflow handling; with append false it is written only into an empty string.
        /// </summary>
        public void ReceiveData(byte[] pIncomingBuffer, Int32 incomingMessageLength, bool append)
        {
            try
            {
                // The finally block sets the event again, so a failure here never leaves later
                // calls waiting forever.
                SocketRxBuf.m_BufferReadyEvent.WaitOne();

                if (append == true)
                {
                    int StringFree = m_bufferSize - SocketRxBuf.Len();
                    // With a 1000-byte buffer holding 990 bytes this gives 99.
                    float PercentFull = ((((float)(m_bufferSize - StringFree)) / m_bufferSize) * 100);
                    // New data is accepted only while the fill level is below
                    // BUFFER_FULL_PERCENT_LIMIT; at or above it the else branch below runs
                    // instead.
                    if (PercentFull < SocketRxBuf.BUFFER_FULL_PERCENT_LIMIT)
                    {
                        // The whole message fits in the free space, so it is appended unchanged.
                        if (StringFree >= incomingMessageLength) {
                            if (SocketRxBuf.StringEncoding == CrestronStringEncoding.eEncodingUTF16) {
                                SocketRxBuf.AppendValue((Encoding.Unicode.GetString(pIncomingBuffer, 0, incomingMessageLength)));
                            }
                            else {
                                SocketRxBuf.AppendValue((Encoding.GetEncoding(SplusInterfaceConstants.CODE_PAGE_TO_USE).GetString(pIncomingBuffer, 0, incomingMessageLength)));
                            }
                        }
                        else
                        {
                            // A message larger than the whole buffer replaces the contents with
                            // its tail: with a 1000 buffer and 1200 bytes the offset is 201 and
                            // the count 999, so bytes 201 to 1199 are kept.
                            if (incomingMessageLength > m_bufferSize) {
                                if (SocketRxBuf.StringEncoding == CrestronStringEncoding.eEncodingUTF16) {
                                    SocketRxBuf.UpdateValue(Encoding.Unicode.GetString(pIncomingBuffer, (incomingMessageLength - m_bufferSize + 1), (m_bufferSize - 1))); // Capture the last part of the string that fits the buffer
                                }
                                else {
                                    SocketRxBuf.UpdateValue(Encoding.GetEncoding(SplusInterfaceConstants.CODE_PAGE_TO_USE).GetString(pIncomingBuffer, (incomingMessageLength - m_bufferSize + 1), (m_bufferSize - 1))); // Capture the last part of the string that fits the buffer
                                }
                            }
                            else {
				CrestronStringExtentions.Right(SocketRxBuf, (m_bufferSize - incomingMessageLength));
                                if (SocketRxBuf.StringEncoding == CrestronStringEncoding.eEncodingUTF16) {
                                    SocketRxBuf.AppendValue(Encoding.Unicode.GetString(pIncomingBuffer, 0, incomingMessageLength));
                                }
                                else {
                                    SocketRxBuf.AppendValue(Encoding.GetEncoding(SplusInterfaceConstants.CODE_PAGE_TO_USE).GetString(pIncomingBuffer, 0, incomingMessageLength));
                                }
                            }
                            // Both overflow paths store what they kept and then log an error; the
                            // receive handlers still run below.
                            m_Owner.Error(string.Format("Direct Socket Receive Data overflow\r\n"));
                        }
                        // Receive handlers run after every accepted block, overflow included, but
                        // not in the buffer-full branch.
                        SocketRxBuf.HandleSocketChange(OnSocketReceive, this);
                    }
                    else
                    {
                        // At or above the limit the string is flagged as waiting for its reader to
                        // clear it, an error is logged and the same bytes are offered again
                        // instead of being dropped.
                        SocketRxBuf.m_bWaitingOnSocketClear = true;
                        m_Owner.Error(string.Format("Direct Socket Buffer Full - Increase the buffer to prevent ethernet throttle.\r\n"));
                        this.ReceiveData(pIncomingBuffer, incomingMessageLength, append);
                    }
                }
                else // Not appending, make sure buffer is clear
                {
                    // When not appending, data is written only into an empty string; otherwise it
                    // is discarded with no log, and no handler runs.
                    if (SocketRxBuf.Len() == 0) // Check to make sure we are the first data in the buffer
                    {
                        if (SocketRxBuf.StringEncoding == CrestronStringEncoding.eEncodingUTF16) {
                            SocketRxBuf.UpdateValue(Encoding.Unicode.GetString(pIncomingBuffer, 0, incomingMessageLength));
                        }
                        else {
                            SocketRxBuf.UpdateValue(Encoding.GetEncoding(SplusInterfaceConstants.CODE_PAGE_TO_USE).GetString(pIncomingBuffer, 0, incomingMessageLength));
                        }
                        SocketRxBuf.HandleSocketChange(OnSocketReceive, this);
                    }
                }
            }
            catch (Exception e)
            {
                // Thread aborts are never logged, and other exceptions are logged only in verbose
                // mode; in every case the exception stops here.
                if (!(e is ThreadAbortException) && m_Owner.IsShowExtraEnabled)
                {
                    Logger.Exception("Direct Socket Receive Data\r\n", e);
                }
            }
            finally
            {
                SocketRxBuf.m_BufferReadyEvent.Set();
            }
            
        }
        /// <summary>
        /// For each connect handler a new SocketEventInfo takes the current status and buffer and
        /// goes to the owner's SpawnSocketThread with SOCKET_CONNECT; handlers for which
        /// CheckForReentry returns false are skipped for this event.
        /// </summary>
        public void SocketConnect()
        {
            // The count check only skips the loop, which would do nothing on an empty list anyway.
            if (OnSocketConnect.Count > 0)
            {
                foreach (SocketHandlerWrapper OnConnectWrappedMethod in OnSocketConnect)
                {
                    SocketEventInfo EventInfo = new SocketEventInfo(this.SocketStatus, this.SocketRxBuf, OnConnectWrappedMethod);
                    if (OnConnectWrappedMethod.CheckForReentry())
                    {
                        this.m_Owner.SpawnSocketThread.Invoke(OnConnectWrappedMethod.m_localDelegate, SocketEvent.SOCKET_CONNECT, EventInfo);
                    }
                   
                }
            }
        }
        /// <summary>
        /// Same pattern as SocketConnect, with the disconnect list and SOCKET_DISCONNECT.
        /// </summary>
        public void SocketDisconnect()
        {
            if (OnSocketDisconnect.Count > 0)
            {
                foreach (SocketHandlerWrapper OnDisWrappedMethod in OnSocketDisconnect)
                {
                    SocketEventInfo EventInfo = new SocketEventInfo(this.SocketStatus, this.SocketRxBuf, OnDisWrappedMethod);
                    if (OnDisWrappedMethod.CheckForReentry())
                    {
                        this.m_Owner.SpawnSocketThread.Invoke(OnDisWrappedMethod.m_localDelegate, SocketEvent.SOCKET_DISCONNECT, EventInfo);
                    }

                }
            }
        }
        /// <summary>
        /// The status is stored first so later connect and disconnect events carry it; status
        /// handlers get NewStatus directly in their event info.
        /// </summary>
        public void SocketStatusChange(SocketStatusUserValue NewStatus)
        {
            this.SocketStatus = (short)NewStatus;
            foreach (SocketHandlerWrapper OnSocketStatusChangeWrappedHandlerMethod in OnSocketStatus)
            {
                SocketEventInfo EventInfo = new SocketEventInfo((short)NewStatus, SocketRxBuf, OnSocketStatusChangeWrappedHandlerMethod);

                if (OnSocketStatusChangeWrappedHandlerMethod.CheckForReentry())
                {
                    this.m_Owner.SpawnSocketThread.Invoke(OnSocketStatusChangeWrappedHandlerMethod.m_localDelegate, SocketEvent.SOCKET_STATUS, EventInfo);
                }
                
            }
        }
        public bool IsHostname(String ipAddressOrName)
        {
            return InitialParametersClass.IsHostname(ipAddressOrName);
        }
        private static IPAddress ResolveHostnameOnPC(string hostNameToResolve)
        {
            return HostNameSupport.ResolveHostNameViaDNSServer(hostNameToResolve, InitialParametersClass.IsShowExtraEnabled);
        }
        /// <summary>
        /// Returns true with the address text in resolvedHostName on success. PC platforms resolve
        /// through DNS; elsewhere an RSLVHOSTNAME console command goes through the owner and its
        /// reply is parsed, with a TESTDNS retry on Mono or .NET. Failures and exceptions give
        /// false.
        /// </summary>
        public Boolean ResolveHostName(String hostName, ref StringBuilder resolvedHostName)
        {
            Boolean returnValue = false;

            // On a PC the builder is cleared before writing, and a null DNS result gives false.
            if (InitialParametersClass.IsPlatformPc())
            {
                resolvedHostName.Length = 0;
                IPAddress resolvedHostNameIpAddress = ResolveHostnameOnPC(hostName);
                if (resolvedHostNameIpAddress != null)
                {
                    resolvedHostName.Append(resolvedHostNameIpAddress.ToString());
                    return true;
                }
                else
                {
                    return false;
                }
            }

            // A host name must not carry extra console command text
            if (hostName != null && hostName.IndexOfAny(new char[] { '\r', '\n', ' ' }) >= 0)
            {
                return false;
            }

            // A null hostName passes the check above and is concatenated as empty text.
            StringBuilder command = new StringBuilder("RSLVHOSTNAME " + hostName + "\r\n");
            StringBuilder resp = new StringBuilder(256);
            string response;
            int index;

            // Used by TrimEnd after Trim, so trailing CR, LF and spaces are removed from the
            // parsed reply.
            char[] delimiters = { '\r', '\n', ' ' };

            try
            {
                // Check if control system is a PC
                if (InitialParametersClass.IsPlatformPc())
                {
                    resolvedHostName.Length = 0;
                    IPAddress resolvedHostNameIpAddress = ResolveHostnameOnPC(hostName);
                    if (resolvedHostNameIpAddress != null)
                    {
                        resolvedHostName.Append(resolvedHostNameIpAddress.ToString());
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

                // use the Crestron Command API to send a command to the system
                if (m_Owner.SendAndWaitCommandToTransportFunction((command.ToString()), (uint)EClientServerDefines.CONSOLE_SERVICE_MAX_COMMAND_RESPONSE_TIMEOUT, ref resp))
                {
                    // When the command send itself returns false, nothing is parsed and
                    // returnValue stays false.
                    response = resp.ToString();

                    // Only a reply containing "Success" is parsed; the address is taken as the
                    // text after the first '.' in the reply.
                    if (response.Contains("Success"))
                    {
                        // Get the index of the beginning of the return value
                        index = response.IndexOf(".", StringComparison.Ordinal);

                        // Remove the command portion of the response
                        if (index != 0)
                        {
                            response = response.Remove(0, index + 1);
                        }

                        // Trim whitespace and the return carriage from the response
                        response = response.Trim();
                        response = response.TrimEnd(delimiters);

                        returnValue = true;
                        // Unlike the PC path, this path does not clear the builder, so the result
                        // is inserted ahead of any text the caller's builder already holds.
                        resolvedHostName.Insert(0, response);
                    }
                    else if (InitialParametersClass.IsRunningOnMonoOrDotNet())
                    {
                        // TESTDNS is tried only on Mono or .NET runtimes when the first reply
                        // lacked "Success"; a new reply builder keeps the two replies from mixing.
                        command = new StringBuilder("TESTDNS " + hostName + "\r\n");
                        resp = new StringBuilder(256);
                        if (m_Owner.SendAndWaitCommandToTransportFunction(command.ToString(), (uint)EClientServerDefines.CONSOLE_SERVICE_MAX_COMMAND_RESPONSE_TIMEOUT, ref resp))
                        {
                            response = resp.ToString();
                            if (response.Contains("."))
                            {
                                // Get the index of the beginning of the return value
                                index = response.IndexOf("=", StringComparison.Ordinal);
                                // Remove the command portion of the response
                                if (index != 0)
                                {
                                    response = response.Remove(0, index + 1);
                                }
                                // Trim whitespace and the return carriage from the response
                                response = response.Trim();
                                response = response.TrimEnd(delimiters);
                                returnValue = true;
                                resolvedHostName.Insert(0, response);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (!(e is ThreadAbortException) && m_Owner.IsShowExtraEnabled)
                {
                    Logger.Exception("ResolveHostName:", e);
                }
            }
            // Stays false on every path that did not insert a parsed address, including after a
            // caught exception.
            return returnValue;
        }
    }
    // End of SocketInfo
    // Start of SplusTcpServer
    public class SplusTcpServer : SocketInfo
    {
        /// <summary>
        /// Null when the owner has Ethernet disabled; every public call then returns -9.
        /// </summary>
        public DirectSocketTcpServer NetworkDriver;

        public SplusTcpServer(Int32 BufferSize, SplusObject owner)
            : base(BufferSize, owner)
        {
            // Set after the base constructor; StartListening answers -1 for any other socket type.
            eSocketType = ESplusSocketType.e_SOCKET_TYPE_SERVER;
        
            if (EthernetEnabled)
            {
                // The driver gets the same thread priority that the UDP receive threads use.
                NetworkDriver = new DirectSocketTcpServer(this, BufferSize, SplusObject.TCPAndUDPServerRcvThreadPriority);
			} else {
			    NetworkDriver = null;
			}			
        }

        // Server Calls
        public short StartListening(CrestronString Address, Int32 Port)
        {
            // Stays -5 when the driver throws, because the empty catch discards the exception.
            short Out = -5; // Default to not used
            // Secure mode is checked before the critical section is taken; it logs an error and
            // returns -1.
            if (m_Owner.InSecureGovtMode)
            {
                m_Owner.Error(" SPLUS TCP Server Objects not allowed in secure mode \r\n");
                return -1;
            }
            try
            {
				m_SocketInfoCS.Enter();
                if (NetworkDriver == null)
                {
                    return -9; // socket does not exist
                }
                if (eSocketType != ESplusSocketType.e_SOCKET_TYPE_SERVER)
                    return -1; // response not expected
                // Ports 0 to 65535 inclusive are accepted; for example 70000 gives -4.
                if (Port < 0 || Port > 65535)
                    return -4; // Bad Port value
                // The address is passed on as text, and the driver does any further validation.
                NetworkDriver.EnableServerConnection(Address.ToString(), Port);
                Out = 0; // SOCKET_OK
            }
            catch
            {
            }
            finally
            {
				m_SocketInfoCS.Leave();
            }
            return Out;
        }

        /// <summary>
        /// Unlike StartListening this does not check secure mode or socket type; it returns -9 with
        /// no driver and -5 if closing throws.
        /// </summary>
        public short StopListening()
        {
            short Out = -5;
			
            try {
				m_SocketInfoCS.Enter();
			    if (NetworkDriver == null) {
			        return -9; // socket does not exist
			    }

			    NetworkDriver.CloseServerSocket();			
				Out = 0; // SOCKET_OK
			}
			catch {
			}
			finally {
				m_SocketInfoCS.Leave();
			}
            return Out;
        }

        /// <summary>
        /// Writes straight to m_pSocket rather than through the driver. It returns -1 when no
        /// client socket is set and also after a send failure, which is logged and passed to the
        /// driver's HandleSendFailure.
        /// </summary>
        public short Send(CrestronString TxString)
        {
            short Out = -1;
            try
            {
				m_SocketInfoCS.Enter();
                if (NetworkDriver == null) {
                    return -9; // socket does not exist
                }

                if (m_pSocket == null)
                    return -1; // response not expected
                else
                {
                    byte[] TxBuffer;
                    try
                    {
                        // The text is converted with CrestronStringExtentions.GetBytes, and all of
                        // the resulting bytes are sent.
                        TxBuffer = CrestronStringExtentions.GetBytes(TxString);
                        m_pSocket.Send(TxBuffer, TxBuffer.Length, SocketFlags.None);
                        Out = 0; // SOCKET_OK
                    }
                    catch (Exception e)
                    {

                        m_Owner.Error(" Logic Server: Sending Data to Client failed ....(" + e.Message + ")");
                        NetworkDriver.HandleSendFailure();
                    }
                }
            }
            catch
            {
            }
            finally
            {
				m_SocketInfoCS.Leave();
            }
            return Out;
        }

        /// <summary>
        /// Connection is judged by m_pSocket, but the address text comes from the driver's
        /// ConnectedClientSocket; -5 means no client is connected.
        /// </summary>
        public short GetRemoteAddress(ref CrestronString Address)
        {
            short Out = -5;
            try
            {
				m_SocketInfoCS.Enter();
                if (NetworkDriver == null) {
                    return -9; // socket does not exist
                }

                if (m_pSocket == null)
                    return -5; // client not connected
                else
                {
                    Address.UpdateValue(this.NetworkDriver.ConnectedClientSocket.GetIpAddress);
                    Out = 0; // SOCKET_OK
                }
            }
            catch
            {
            }
            finally
            {
				m_SocketInfoCS.Leave();
            }
            return Out;
        }
        /// <summary>
        /// At program stop or reboot the listening socket is closed when a driver exists.
        /// </summary>
        public override void DisconnectOnPgmStopOrReboot()
        {
            if (this.NetworkDriver != null)
            {
                this.NetworkDriver.CloseServerSocket();
            }
        }
        /// <summary>
        /// Link changes go to the driver with the adapter involved, up and down to separate
        /// handlers.
        /// </summary>
        public override void OnLinkStatusChangeEx(EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS eWhichAdapter, bool linkUp)
        {
            if (linkUp == true)
            {
                NetworkDriver.HandleLinkUp(eWhichAdapter);
            }
            else
            {
                NetworkDriver.HandleLinkLoss(eWhichAdapter);
            }
        }
    }
    // End of SplusTcpServer

    // Start of SplusTcpClient
    public class SplusTcpClient : SocketInfo
    {
        /// <summary>
        /// Null when the owner has Ethernet disabled; every public call then returns -9.
        /// </summary>
        public DirectSocketTcpClient NetworkDriver;

        public SplusTcpClient(Int32 BufferSize, SplusObject owner)
			: base(BufferSize, owner)
        {
            eSocketType = ESplusSocketType.e_SOCKET_TYPE_CLIENT;

            if (EthernetEnabled) {
                NetworkDriver = new DirectSocketTcpClient(this, BufferSize);
            } else {
                NetworkDriver = null;
            }            
        }
        // Client Calls
        
        public short  Connect(CrestronString Address, Int32 Port, Boolean Reconnect)
        {
            // Codes: -1 secure mode, -9 no driver, -4 bad port, -8 attempt already in progress, -7
            // already connected, 0 once the driver's connect task has started. A 0 means the
            // attempt began, not that the link is up.
            short Out = -5; // Default to not used
            if (m_Owner.InSecureGovtMode)
            {
                m_Owner.Error(" SPLUS TCP Client Objects not allowed in secure mode \r\n");
                return -1;
            }
            try
            {
                m_SocketInfoCS.Enter();
                if (NetworkDriver == null) {
                    return -9; // socket does not exist
                }
                if (Port < 0 || Port > 65535)
                    return -4; // Bad Port value
                // The in-progress check runs before the connected check, so a pending attempt
                // reports -8 and logs an error.
                if (NetworkDriver.m_bConnectionInProgress == true)
                {
                    m_Owner.Error("TCP Client connection already in progress.\r\n");
                    return -8; // Attempting to connect Before there is a disconnect
                }
                // Check if the port is already connected
                if (NetworkDriver.ConnectionStatus == SocketStatusUserValue.SOCKET_STATUS_CONNECTED)
                    return -7; 
                // The Reconnect flag is passed on unchanged with the address text and port.
                NetworkDriver.StartClientConnectTask(Address.ToString(), Port, Reconnect);
                Out = 0; // SOCKET_OK
            }
            catch
            {
            }
            finally
            {
                m_SocketInfoCS.Leave();
            }
            return Out;
        }
        
        /// <summary>
        /// Calls the driver's HandleClientDisconnect whatever the current connection status is; -5
        /// only if that call throws.
        /// </summary>
        public short Disconnect()
        {
            short Out = -5; // Default to not used
            try
            {
                m_SocketInfoCS.Enter();
                if (NetworkDriver == null) {
                    return -9; // socket does not exist
                }
                NetworkDriver.HandleClientDisconnect();
                Out = 0; // SOCKET_OK
            }
            catch
            {
            }
            finally
            {
                m_SocketInfoCS.Leave();
            }
            return Out;
        }

        /// <summary>
        /// Returns -1 unless the driver reports CONNECTED, and sends through the driver. After a
        /// send failure HandleSendFailure runs and -5 is returned, where the server's Send returns
        /// -1.
        /// </summary>
        public short Send(CrestronString TxString)
        {
            short Out = -5; // Default to not used
            try
            {
				m_SocketInfoCS.Enter();
                if (NetworkDriver == null) {
                    return -9;
                }
                if (NetworkDriver.ConnectionStatus != SocketStatusUserValue.SOCKET_STATUS_CONNECTED)
                    return -1; // response not expected
                byte[] TxBuffer;
                try
                {
                    TxBuffer = CrestronStringExtentions.GetBytes(TxString);
                    NetworkDriver.Send(TxBuffer, 0, TxBuffer.Length);
                    Out = 0; // SOCKET_OK
					
                }
                catch (Exception)
                {
                    NetworkDriver.HandleSendFailure();
                }
            }
            catch
            {
            }
            finally
            {
				m_SocketInfoCS.Leave();
            }
            return Out;
        }
		// Used to get the IP Address of the device a TCP Client has connected to, as returned by remote end of TcpClient Socket.
        public short GetRemoteAddress(ref CrestronString Address)
        {
            // The address comes from the driver's AddressClientConnectedTo; -5 when the status is
            // not CONNECTED.
            short Out = -5; // Default to not used
            try
            {
				m_SocketInfoCS.Enter();
                if (NetworkDriver == null) {
                    return -9; // socket does not exist
                }
                else if (NetworkDriver.ConnectionStatus != SocketStatusUserValue.SOCKET_STATUS_CONNECTED)
                {
                    return -5; // client not connected
                }
                else
                {
                    Address.UpdateValue(NetworkDriver.AddressClientConnectedTo);
                    Out = 0; // SOCKET_OK
                }
            }
            catch
            {
            }
            finally
            {
				m_SocketInfoCS.Leave();
            }
            return Out;
        }

        /// <summary>
        /// Returns the driver's HostName when it is non-null, otherwise the same connected address
        /// as GetRemoteAddress, with the same -9 and -5 codes.
        /// </summary>
        public short GetAddressAsRequested(ref CrestronString Address)
        {
            short Out = -5; // Default to not used
            try
            {
				m_SocketInfoCS.Enter();
                if (NetworkDriver == null) {
                    return -9; // socket does not exist
                }
                else if (NetworkDriver.ConnectionStatus != SocketStatusUserValue.SOCKET_STATUS_CONNECTED)
                {
                    return -5; // client not connected
                }
                else
                {
                    if (NetworkDriver.HostName != null)
                    {
                        Address.UpdateValue(NetworkDriver.HostName);
                    }
                    else
                    {
				Address.UpdateValue(NetworkDriver.AddressClientConnectedTo);
                    }
                    Out = 0; // SOCKET_OK
                }
            }
            catch
            {
            }
            finally
            {
				m_SocketInfoCS.Leave();
            }
            return Out;
        }

        /// <summary>
        /// The reconnect-and-enable flag is cleared before Disconnect is called, both only when a
        /// driver exists.
        /// </summary>
        public override void DisconnectOnPgmStopOrReboot()
        {
            if (this.NetworkDriver != null)
            {
                this.NetworkDriver.ClearReconnectAndEnableFlag();
                this.NetworkDriver.Disconnect();
            }
        }

        /// <summary>
        /// Link changes go to the driver with the adapter involved, as in the server.
        /// </summary>
        public override void OnLinkStatusChangeEx(EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS eWhichAdapter, bool linkUp)
        {
            if (linkUp == true)
            {
                NetworkDriver.HandleLinkUp(eWhichAdapter);
            }
            else
            {
                NetworkDriver.HandleLinkLoss(eWhichAdapter);
            }
        }

    }
    // End of SplusTcpClient

    // Start of DirectSocketUDPServerSocketWrapper
    public class DirectSocketUDPServerSocketWrapper
    {

        /// <summary>
        /// One socket shared by every server in the list; created when the first server is added
        /// and closed when the last is removed.
        /// </summary>
        private Socket m_pUdpSocket;
        /// <summary>
        /// A single receive buffer: the receive thread passes this same array to each accepting
        /// server before its next ReceiveFrom can overwrite it.
        /// </summary>
        private byte[] m_pUDPBuffer;
        /// <summary>
        /// Servers sharing this socket; adding, removing and taking a snapshot each lock the list
        /// itself.
        /// </summary>
        private List<DirectSocketUDPServer> m_pPortSpecificSocketList;
        private Thread m_pUDPServerReceiveThread;
        /// <summary>
        /// Loop flag for the receive thread; cleared when the last server leaves.
        /// </summary>
        private bool m_bThreadRunning;
        /// <summary>
        /// Fixed at construction; IPv6 sockets and endpoints are used only when this and
        /// InitialParametersClass.IsIPv6Enabled are both true.
        /// </summary>
        private bool isIPv6;

        /// <summary>
        /// The setter replaces the shared socket without starting or stopping the receive thread.
        /// </summary>
        public Socket ActiveSocket
        {
            get
            {
                return m_pUdpSocket;
            }

            set
            {
                m_pUdpSocket = value;
            }
        }

        internal List<DirectSocketUDPServer> PortSpecificSocketList
        {
            get
            {
                return m_pPortSpecificSocketList;
            }
        }

        /// <summary>
        /// No socket or thread exists yet; both are created by the first AddServerToList call.
        /// </summary>
        public DirectSocketUDPServerSocketWrapper(bool isIPv6Supported)
        {
            m_pUdpSocket = null;
            m_pPortSpecificSocketList = new List<DirectSocketUDPServer>();
            m_bThreadRunning = false;
            m_pUDPServerReceiveThread = null;
			// Holds the largest UDP datagram, so ReceiveFrom never throws or cuts one short.
			m_pUDPBuffer = new byte [65536];
            isIPv6 = isIPv6Supported;
        }
        
        /// <summary>
        /// True when the sender's address is one of the server's current addresses, meaning the
        /// datagram came from this machine.
        /// </summary>
        private bool FwAddressCheck (IPAddress ipaddress, DirectSocketUDPServer udpServer) {
            return ipaddress.IsPartOf(udpServer.CurrentIPAddresses);
        }
        
        /// <summary>
        /// Drops datagrams from blocked senders once for all servers, then offers the datagram to
        /// each server in a snapshot of the list; one datagram can reach several servers.
        /// </summary>
        private void ProcessIncomingData(int bytesRead, EndPoint remoteEndPoint)
        {
            try
            {
                IPAddress incomingAddress = ((IPEndPoint)remoteEndPoint).Address;

                // Check if we need to block based on IP Address.
                // Perform comparison once at broadcast socket level to avoid repeat of same operation
                // for each socket address.

                if (EthernetAdapter.bDoCheckForIPAddressBlocking)
                {
                    if (EthernetAdapter.CheckForAddressBlocking(incomingAddress)) {
                        return;
                    }
                }

                DirectSocketUDPServer[] udpServers;
                // The copy is taken under the lock so servers can be added or removed while
                // handlers run, without changing this loop.
                lock (m_pPortSpecificSocketList)
                    udpServers = m_pPortSpecificSocketList.ToArray();
                foreach (DirectSocketUDPServer udpServer in udpServers)
                {
                    if (InitialParametersClass.IsShowExtraEnabled)
                    {
                        Logger.Info($"UDPServer - ProcessIncomingData: {udpServer.IsMulticastSocket}:{incomingAddress.ToString()}:{udpServer.m_sIPAddressString}:{udpServer.UDPServerAddress} \r\n");
                    }

                    bool fromSelf = false;
                    try
                    {
                        // If this check throws, the fallback below compares the sender's text with
                        // the server's single configured address string.
                        fromSelf = FwAddressCheck (incomingAddress, udpServer);

						if (InitialParametersClass.IsShowExtraDevEnabled) {
							Logger.Info ("UDPServer - packet self check from FW");
						}


                    }
                    catch
                    {
                        fromSelf = udpServer.m_sIPAddressString.Equals(incomingAddress.ToString());
                    }

                    if (InitialParametersClass.IsShowExtraEnabled) {
                        Logger.Info(string.Format("UDPServer - packet from self: {0}", fromSelf));
                    }

                    //Check if the Incoming Address is part of the Socket's bound addresses and not part of the Multicast NIC
					if ((udpServer.IsMulticastSocket == true) && (fromSelf == false)) {
                        // Multicast servers accept any sender that is not this machine; the sender
                        // is recorded before the data is handed over.
                        udpServer.LastMsgFromIpAddress = incomingAddress;
                        udpServer.ProcessIncomingData(m_pUDPBuffer, bytesRead);
                    }
					// Handle sockets with a host address
					else if (udpServer.UDPServerAddress.Equals (incomingAddress.ToString ())) {
						// A server whose UDPServerAddress text equals the sender's address accepts
						// it, with no self check applied.
						udpServer.LastMsgFromIpAddress = incomingAddress;
						udpServer.ProcessIncomingData (m_pUDPBuffer, bytesRead);
					}
                    else
                    {
                        if (InitialParametersClass.IsShowExtraEnabled)
                        {
                            Logger.Info(String.Format("B:{0}:{1}:{2}:{3} \r\n", udpServer.IsBroadcastSocket, incomingAddress.ToString(), udpServer.m_sIPAddressString, udpServer.UDPServerAddress));
                        }

                        //Check if Socket is a Broadcast Socket, and incoming address does not match, and it is part of the broadcast adapter's address family:
                        if ((udpServer.IsBroadcastSocket == true) && (fromSelf == false) && (udpServer.IsAddressOnSameNetwork(incomingAddress)))
                        {
                            // Broadcast servers accept senders that are not this machine and are
                            // on the same network as the server's adapter.
                            udpServer.LastMsgFromIpAddress = incomingAddress;
                            udpServer.ProcessIncomingData(m_pUDPBuffer, bytesRead);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only this datagram is lost; the receive loop keeps going because the exception
                // stops here.
                Logger.Exception("DirectSocketUDPServer:ProcessIncomingData", ex);
            }
        }

        /// <summary>
        /// Runs on its own background thread until the flag is cleared or the socket throws.
        /// Closing the socket in RemoveEntryFromList ends the blocking ReceiveFrom with an
        /// exception caught below, which ends the thread.
        /// </summary>
        private void UDPServerReceiveFunction()
        {
		
            if (InitialParametersClass.IsRunningOnMonoOrDotNet())
            {
                // On Mono or .NET the priority is set from inside the thread; on Windows CE it is
                // set natively before the thread starts.
                Thread.CurrentThread.Priority = (ThreadPriority)SplusObject.TCPAndUDPServerRcvThreadPriority;
            }
            int bytesRead;
            EndPoint endPoint;
            // The endpoint family must match the socket's, so this uses the same condition
            // AddServerToList used to create it.
            if (isIPv6 && InitialParametersClass.IsIPv6Enabled) {
                endPoint = new IPEndPoint(IPAddress.IPv6Any, 0);
            } else {
                endPoint = new IPEndPoint(IPAddress.Any, 0);
            }

            if (InitialParametersClass.IsShowExtraEnabled) {
                ErrorLog.Notice(String.Format("S+ UDPServerReceiveFunction: for {0}\r\n", endPoint.Serialize().ToString()));
            }
            
            try
            {
                while (m_bThreadRunning)
                {
                    // ReceiveFrom writes the sender into endPoint, which ProcessIncomingData reads
                    // as the sender address.
                    bytesRead = m_pUdpSocket.ReceiveFrom(m_pUDPBuffer, ref endPoint); // blocking call
                    // Zero-length datagrams are not dispatched to any server.
                    if (bytesRead != 0)
                    {
                        this.ProcessIncomingData(bytesRead, endPoint);
                    }
                }
            }
            catch (ObjectDisposedException e)
            {
                Logger.Info(" DSUDPServerReceiveFunction: Function disposed. Exception (" + e.Message + " )");
            }
            catch (SocketException e)
            {
                Logger.Info(" DSUDPServerReceiveFunction: Socket closed. Exception (" + e.Message + " )");
            }
            catch (Exception e)
            {
                if (!(e is ThreadAbortException))
                    Logger.Info(" UDPServerReceiveFunction: Exception (" + e.Message + " )");
            }
        }

        /// <summary>
        /// An exception gives false and -1; the IPv6 join then uses interface 0 instead of the
        /// index.
        /// </summary>
        private static bool GetOSAdapterIndex(EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS adapter, out int adapterIndex) {
            bool ret = false;
            try {
                ret = IPv6CurrentIP.GetOSAdapterIndex(adapter, out adapterIndex);
            } catch {
                adapterIndex = -1;
            }
            return ret;
        }
        
        /// <summary>
        /// Returns the shared socket. Only the first server creates, binds and configures it and
        /// starts the receive thread; later servers only join the list and get that socket with its
        /// first-server options. Null when the multicast join fails or creation threw before the
        /// socket was assigned.
        /// </summary>
        public Socket AddServerToList(DirectSocketUDPServer pUDPServer, IPAddress ipAddress) 
        {
            try
            {
                lock (m_pPortSpecificSocketList)
                    m_pPortSpecificSocketList.Add(pUDPServer);
                // Only the first registration on this wrapper opens the socket; later ones skip
                // straight to the return.
                if (m_pPortSpecificSocketList.Count == 1)       // First Socket Server of this Port
                {
                    m_bThreadRunning = true;

                    IPEndPoint udpServerEndPoint;

                    if (isIPv6 && InitialParametersClass.IsIPv6Enabled) {
                        udpServerEndPoint = new IPEndPoint(IPAddress.IPv6Any, pUDPServer.PortNumber);
                        m_pUdpSocket = new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.Udp);
                        // Make the socket dual stack.
                        m_pUdpSocket.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, false);
                    } else {
                        udpServerEndPoint = new IPEndPoint(IPAddress.Any, pUDPServer.PortNumber);

                        m_pUdpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);                        
                    }

                    // Bound to every local address on the server's port; filtering by sender is
                    // left to ProcessIncomingData.
                    m_pUdpSocket.Bind(udpServerEndPoint);

                    if (pUDPServer.IsMulticastSocket == true)
                    {
                        // The option level follows the socket's address family.
                        SocketOptionLevel sol = (isIPv6 && InitialParametersClass.IsIPv6Enabled) ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP;
                        m_pUdpSocket.SetSocketOption(sol, SocketOptionName.MulticastTimeToLive, InitialParametersClass.m_iMulticastTimeToLive);
                        m_pUdpSocket.SetSocketOption(sol, SocketOptionName.MulticastLoopback, false);//  loop back is suppressed.

                        // Join the multicast receiving Group (ipAddress may not be a complete address)

                        try
                        {
                            if (isIPv6 && InitialParametersClass.IsIPv6Enabled) {
                                int adapterIndex;
                                // Joins on the internal port's OS interface index, or 0 when the
                                // lookup fails.
                                bool adapterSuccess = GetOSAdapterIndex(EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INTERNALPORT, out adapterIndex);
                                m_pUdpSocket.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.AddMembership, new IPv6MulticastOption(ipAddress, (long)(adapterSuccess ? adapterIndex : 0)));
                                
                                // The same interface is also set for outgoing multicast.
                                m_pUdpSocket.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.MulticastInterface, (adapterSuccess ? adapterIndex : 0));
                            }

                            else if (InitialParametersClass.NumberOfExternalEthernetInterfaces == 0)
                            {
                                // With no external interfaces but several interfaces, the group is
                                // joined on the first internal-adapter address in the group's
                                // family. If none matches, the join is only logged and no
                                // membership is added; if the addresses can't be read, the default
                                // interface is used.
                                if (InitialParametersClass.NumberOfEthernetInterfaces > 1)
                                {
                                    List<IPAddress> ipAddresses;
                                    if (CrestronEthernetHelper.GetIpAddresses(EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INTERNALPORT, out ipAddresses)) {
                                        IPAddress relevantAddress = null;
                                        foreach (IPAddress ip in ipAddresses) {
                                            if (ip.AddressFamily == ipAddress.AddressFamily) {
                                                relevantAddress = ip;
                                                break;
                                            }
                                        }
                                        if (relevantAddress != null) {
                                            m_pUdpSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(ipAddress, relevantAddress));
                                        } else {
                                            Logger.Info(" UDPServer - Unable to get matching address family of internal adapter.");
                                        }
                                    }
                                    else
                                    {
                                        Logger.Info(" UDPServer - Unable to get address of internal adapter. Using default addressing. ");
                                        m_pUdpSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(ipAddress));

                                    }

                                }
                                else
                                {
                                    // With a single interface the group is joined on the default
                                    // interface.
                                    m_pUdpSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(ipAddress));
                                }
                            }
                            else
                            {
                                // When external interfaces exist the group is joined on the
                                // default interface.
                                m_pUdpSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(ipAddress));
                            }
                        }
                        catch (System.Net.Sockets.SocketException socketExcpt)
                        {
                            Logger.Notice("System.Net.Sockets.SocketException Error Code: " + socketExcpt.ErrorCode);
                            
                            // On a join failure the socket is closed and null returned, so no
                            // receive thread is started.
                            m_pUdpSocket.Close();                           // close the socket and clean up object
                            m_pUdpSocket = null;

                            return null;
                        }
                    }
                    else if (pUDPServer.IsBroadcastSocket)
                    {
                        // The broadcast option is set only on Mono or .NET runtimes.
                        if (InitialParametersClass.IsRunningOnMonoOrDotNet())
                            m_pUdpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                    }

                    udpServerEndPoint = null;
                    // Spawn a thread to receive the packets
                    m_bThreadRunning = true;

					// A background thread, so it does not keep the process alive on its own.
					m_pUDPServerReceiveThread = new Thread (UDPServerReceiveFunction);
                    m_pUDPServerReceiveThread.Name = "UDPLSRcvThread";
                    m_pUDPServerReceiveThread.IsBackground = true;
				    if (InitialParametersClass.IsPlatformWindowsCe()) {										
					    NativeInterop.CoreDLL.SetThreadPriority(m_pUDPServerReceiveThread, SplusObject.TCPAndUDPServerRcvThreadPriority);
				    }

				    m_pUDPServerReceiveThread.Start();
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged, and whatever socket exists, possibly null, is returned.
                Logger.Exception("AddServerToList:", e);
            }
            return m_pUdpSocket;

        }


        /// <summary>
        /// Returns false when the server was not in the list. When the last one leaves, the loop
        /// flag is cleared, the socket closed, the thread joined and the port removed from
        /// DirectSocketUDPServerDataBase.
        /// </summary>
        public bool RemoveEntryFromList( DirectSocketUDPServer pUDPServer)
        {
            if (InitialParametersClass.IsShowExtraEnabled)
            {
                // Logged in verbose mode before removal, so the count shown includes this server.
                ErrorLog.Notice(String.Format(" Wrapper {0} removes Server {1} on Port {2}. Entry Count: {3}\r\n", 
                    this.GetHashCode(), pUDPServer.GetHashCode(), pUDPServer.PortNumber, this.m_pPortSpecificSocketList.Count));
            }
            bool removed;
            lock (m_pPortSpecificSocketList)
                removed = m_pPortSpecificSocketList.Remove(pUDPServer);
            if (!removed)
            {
                return false;
            }
            if (m_pPortSpecificSocketList.Count == 0)
            {
                // stop the thread
                m_bThreadRunning = false;
                // Closing comes before Join: ReceiveFrom blocks until data arrives, so without the
                // close the join could wait indefinitely.
                if (m_pUdpSocket != null) {
                    m_pUdpSocket.Close ();
                }

                m_pUdpSocket = null;

                if (m_pUDPServerReceiveThread != null)
                {
                    m_pUDPServerReceiveThread.Join();
                }
                // After the thread has ended, the database entry keyed by this server's port
                // number is removed.
                m_pUDPServerReceiveThread = null;
                // remove the reference from the database
                DirectSocketUDPServerDataBase.RemoveEntryFromDataBase(pUDPServer.PortNumber);
                
            }
            else
            {
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    // Other servers still share the socket, so it and the receive thread stay
                    // open.
                    Logger.Info( " Not Closing UDP Server Socket as UDP Servers still exist ");
                }
                
            }

            return true;
        }


    }
    // End of DirectSocketUDPServerSocketWrapper

    
}
