/*
 * Runs a single-client TCP listener for an S+ socket object (SplusSocket) and reports its state
 * back to that object. EnableServerConnection(address, port) resolves the address or hostname, may
 * open a LAN-side port mapping, and then starts ASocketTcpServer on the any-address. The server's
 * callbacks (connect, disconnect, data, error) arrive here; incoming clients are filtered against
 * the configured address or hostname. Every status change goes through
 * UpdateClientServerConnectionStatus, which logs, updates a shared memory region and notifies
 * SplusSocket. Disconnect and close run under SplusSocket.m_SocketInfoCS; CloseServerSocket stops
 * listening and removes any port mapping.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

using Crestron.SimplSharp;
using Crestron.Infrastructure;

using Crestron.Logos.SplusObjects;

namespace Crestron.Logos.SplusObjects
{
	public class DirectSocketTcpServer
	{
		/// <summary>
		/// The underlying listener; only the finalizer sets it back to null.
		/// </summary>
		public ASocketTcpServer pSocketServer;

		private bool m_bConnectEnable;
		/// <summary>
		/// Change this only through UpdateClientServerConnectionStatus, so the log, the memory
		/// region and SplusSocket stay in step with it.
		/// </summary>
		private SocketStatusUserValue m_eConnectionStatus;

		/// <summary>
		/// Null until an address is set, or while a hostname is unresolved; when set to a specific
		/// (non-any) address, only clients from that IP are accepted.
		/// </summary>
		private IPAddress m_sServerAddress;
		/// <summary>
		/// Non-null only when the caller passed a hostname; it makes ProcessLogicServerConnects
		/// redo the DNS lookup when an incoming IP does not match.
		/// </summary>
		private string m_Hostname;
		private int m_iPortNumber;
		private SocketInfo SplusSocket;

		private int m_bufferSize;

		/// <summary>
		/// The one accepted client, or null when none is connected.
		/// </summary>
		private SocketContainerClass m_pConnectedClientSocket;

		/// <summary>
		/// Taken once per instance in the constructor; it is the key under which the memory region
		/// entry is saved and invalidated.
		/// </summary>
		private uint m_iSocketIdForRegistryInfo;

		#region Accessors
		public bool ServerEnabled
		{ 
			get { return m_bConnectEnable; }
		}

		public SocketStatusUserValue ConnectionStatus
		{
			get { return m_eConnectionStatus; }
		}

		/// <summary>
		/// Dereferences m_sServerAddress, so it must not be read before an address is known or
		/// while a hostname is unresolved.
		/// </summary>
		public string ServerAddress
		{
			get { return m_sServerAddress.ToString(); }
		}

		public string HostName
		{
			get { return m_Hostname; }
		}

		public int PortNumber
		{
			get { return m_iPortNumber; }
		}

		public SocketContainerClass ConnectedClientSocket
		{
			get { return m_pConnectedClientSocket; }
		}

		#endregion Accessors
		
		/// <summary>
		/// BufferSize must be positive; the exception is logged and not rethrown, so a bad size
		/// yields an object whose fields keep their defaults, including a null pSocketServer.
		/// </summary>
		public DirectSocketTcpServer( SocketInfo server, int BufferSize, int /*ushort*/ rcvThreadPriority )
		{
			try
			{
				if( BufferSize <= 0 ) 
					throw new ArgumentException( "Invalid buffer or read size!" );

				pSocketServer = new ASocketTcpServer( false, rcvThreadPriority);
				pSocketServer.GetPort = -1;  // For no auto-port feature
				pSocketServer.GetMaxClientConnections = EClientServerDefines.ETHERNET_SERVER_MAX_NUM_CONNECTIONS;
				// Each received chunk handed to ProcessIncomingLogicServerData comes from a raw
				// buffer of this size.
				pSocketServer.GetSizeOfRawBuffer = BufferSize;              // min size of BufferSize determined by client socket size

				SplusSocket = server;
				m_bufferSize = BufferSize;

				m_bConnectEnable = false;
				m_eConnectionStatus = SocketStatusUserValue.SOCKET_STATUS_NO_CONNECT;

				m_sServerAddress = null;
				m_Hostname = null;
				m_iPortNumber = -1;

				m_iSocketIdForRegistryInfo = SocketIdClassForReportingPurposes.GetNextSimplSharpSocketId();

				m_pConnectedClientSocket = null;
			}

			catch( Exception e ) { Logger.Exception("DirectSockerTCPServer", e); }
		}


		/// <summary>
		/// Disposes the listener if it still exists when the object is collected.
		/// </summary>
		~DirectSocketTcpServer()
		{
			if( pSocketServer != null )
			{
				pSocketServer.Dispose();
				pSocketServer = null;
			}			
		}


		/// <summary>
		/// Sets the address, hostname and port, handles adapter and port mapping, then binds
		/// through the parameterless overload. A literal address goes through IPAddress.Parse,
		/// whose FormatException is not caught here.
		/// </summary>
		public bool EnableServerConnection( string ipAddressOrName, int Port )
		{
			if( ipAddressOrName == null ) throw new ArgumentNullException( "IP Address specified is null" );

			StringBuilder hostIPAddress = new StringBuilder();

			if ( SplusSocket.IsHostname( ipAddressOrName ) )
			{
				if (SplusSocket.ResolveHostName(ipAddressOrName, ref hostIPAddress))
				{
					// After a successful lookup both fields are kept, so a later address mismatch
					// can trigger a fresh lookup.
					m_Hostname = ipAddressOrName;
					m_sServerAddress = IPAddress.Parse(hostIPAddress.ToString());
				}
				else
				{
					SplusSocket.m_Owner.Error("TCP Server - Unable to resolve hostname. Will retry the lookup on incoming connections \r\n" );
					// The address stays null but the hostname is stored;
					// ProcessLogicServerConnects then resolves it when the first client arrives.
					m_sServerAddress = null;
					m_Hostname = ipAddressOrName;
				}
			}
			else
			{
				m_sServerAddress = IPAddress.Parse( ipAddressOrName );
				m_Hostname = null;
			}

			m_iPortNumber = Port;
			if (SplusSocket.m_Owner.iNumExternalEthernetInterfaces != 0)
			{
				var adapter = EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID;
				IPAddress parsedIp = null;
				try
				{
					parsedIp = m_sServerAddress;
				}
				catch (Exception e)
				{
					Logger.Notice($"Unable to parse IP address to enable server connection: {m_sServerAddress}:{e}");
				}
				if (m_sServerAddress != null)
				{
					adapter = EthernetAdapter.GetExternalOrUsbAdapterBasedOnAddress(m_sServerAddress.ToString());
				}

				if ((parsedIp != null && parsedIp.IsAny()) || (parsedIp != null && parsedIp.IsLoopback())
					|| adapter == EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INTERNAL
					|| adapter == EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID)
				{
					if (!EthernetCommandUtilityNativeInterface.iMXPATAdd((UInt32)m_iPortNumber, "TCP"))
					{
						Logger.Error(String.Format(" TCPServer: Unable to open port {0} on the LAN side - Will work only on the CS side \r\n", m_iPortNumber));
					}
					else
					{
						// Records the mapping so that CloseServerSocket removes it again.
						SplusSocket.m_bOpenedPortOnWanSide = true;
					}
				}
			}
			else
			{
				// No external adapters found for port mapping, so find which internal adapter to use from ip address
				if (SplusSocket.m_eWhichAdapter == EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID)
					SplusSocket.m_eWhichAdapter =
						EthernetAdapter.GetInternalAdapterBasedOnAddress(m_sServerAddress != null
							? m_sServerAddress.ToString()
							: string.Empty);
			}


			// Binding is shared with the link-up path, which calls the overload below with the
			// stored values.
			return EnableServerConnection();
		}

		/// <summary>
		/// Prepares the listener for IPv6 before it is started.
		/// </summary>
		private void FwIPv6SupportEnable()
		{
			pSocketServer.CallerSupportsIPv6();
		}

		/// <summary>
		/// Binding uses the any-address of the chosen family; the per-client filtering happens in
		/// ProcessLogicServerConnects. Returns true whenever AsyTcpServerStart returns without
		/// throwing, so callers check ConnectionStatus to see a bind failure.
		/// </summary>
		public bool EnableServerConnection()
		{
			bool returnValue = false;

			try
			{
				// Once a bind has failed, this method refuses to start again until the status
				// leaves UNABLE_TO_BIND.
				if( m_eConnectionStatus == SocketStatusUserValue.SOCKET_STATUS_UNABLE_TO_BIND )
				{
					SplusSocket.m_Owner.Error(ErrorLogger.ECrestronErrorLevels.Error, String.Format("EnableServerConnection: Socket is already in error state {0}. Close the server socket first!\r\n", m_eConnectionStatus));
					return returnValue;
				}

				bool bIPv6 = false;
				if (m_sServerAddress != null)
				{
					// IPv6 is used only when it is enabled globally and the stored address is
					// IPv6; a null address falls back to the IPv4 any-address.
					bIPv6 = InitialParametersClass.IsIPv6Enabled && (m_sServerAddress.AddressFamily == AddressFamily.InterNetworkV6);
				}

                IPAddress sServerAddress = bIPv6 ? IPAddress.IPv6Any : IPAddress.Any;

                // A failure to enable IPv6 is ignored and the start still goes ahead.
                try
				{
					if( bIPv6 ) FwIPv6SupportEnable();
				}
				catch( Exception ) {}

				pSocketServer.AsyTcpServerStart( // dont override address and port as we determined this in the enable method
					sServerAddress.ToString(),
					m_iPortNumber, 1, 1600, null,
						ProcessIncomingLogicServerData,
						ProcessLogicServerConnects,
						ProcessLogicServerDisconnect,
						ProcessLogicServerErrorHandler, 0 );

				if( m_eConnectionStatus != SocketStatusUserValue.SOCKET_STATUS_UNABLE_TO_BIND ) // this can happen for an invalid address or insufficient privileges in which case the ProcesLogicServerErrorHandler is called synchronously
					UpdateClientServerConnectionStatus( SocketStatusUserValue.SOCKET_STATUS_WAITING );

				// Records that the server should run, which lets HandleLinkUp restart it.
				m_bConnectEnable = true;
				returnValue = true;
			}
			catch( Exception e ) { Logger.Exception("EnableServerConnection", e);	}

			return returnValue;
		}


		/// <summary>
		/// Does nothing for an unchanged status. When entering or leaving CONNECTED it reads
		/// m_pConnectedClientSocket, so callers set the client before moving to CONNECTED and clear
		/// it only after leaving it. For example, CONNECTED to BROKEN_REMOTELY logs a disconnect
		/// and invalidates the region; the following WAITING saves the region again with the server
		/// address.
		/// </summary>
		public void UpdateClientServerConnectionStatus( SocketStatusUserValue newStatus )
		{
			if( newStatus == m_eConnectionStatus ) return;

			if( (m_eConnectionStatus != SocketStatusUserValue.SOCKET_STATUS_CONNECTED && newStatus == SocketStatusUserValue.SOCKET_STATUS_CONNECTED) ||
				(m_eConnectionStatus == SocketStatusUserValue.SOCKET_STATUS_CONNECTED && newStatus != SocketStatusUserValue.SOCKET_STATUS_CONNECTED) ) 
			{
				if( SplusSocket.m_Owner.IsShowExtraEnabled ) // prints this stuff in ShowExtra mode
				{
					if( newStatus == SocketStatusUserValue.SOCKET_STATUS_CONNECTED )
							SplusSocket.m_Owner.Error( ErrorLogger.ECrestronErrorLevels.Normal, "TCPServer Connect from IP {0}\r\n", m_pConnectedClientSocket.GetIpAddress );
					else
							SplusSocket.m_Owner.Error( ErrorLogger.ECrestronErrorLevels.Normal, "TCPServer Disconnect from IP {0}\r\n", m_pConnectedClientSocket.GetIpAddress );
				}

				// The connect time is stamped before the region is written, so the saved struct
				// carries the new time.
				if( newStatus == SocketStatusUserValue.SOCKET_STATUS_CONNECTED )
				    SplusSocket.SocketConnectTime = CrestronEnvironment.GetLocalTime();

				UpdateDSMemoryRegion( SplusSocket, m_pConnectedClientSocket.GetIpAddress, newStatus );
			}

			if( newStatus == SocketStatusUserValue.SOCKET_STATUS_WAITING )	// Update ds memory region only once with server address
				UpdateDSMemoryRegion( SplusSocket, m_sServerAddress != null ? m_sServerAddress.ToString() : string.Empty, newStatus );

			m_eConnectionStatus = newStatus;

			// Notification comes last, after the stored status already holds the new value.
			SplusSocket.SocketStatusChange( newStatus );
		}


		/// <summary>
		/// CONNECTED and WAITING save an entry for this socket id under the owner's app number;
		/// every other status invalidates that entry.
		/// </summary>
		public void UpdateDSMemoryRegion( SocketInfo splusSocket, string address, SocketStatusUserValue currentValue )
		{
			try
			{
				if( currentValue == SocketStatusUserValue.SOCKET_STATUS_CONNECTED || currentValue == SocketStatusUserValue.SOCKET_STATUS_WAITING )
				{
					// InterfaceType stays 0 unless the switch below picks an external adapter.
					var SocketTCPServerStruct = new DSMemoryInterface.DIRECT_SOCKET_STRUCT
					{
						ModuleName = splusSocket.m_Owner.ModuleName,
						InstanceName = splusSocket.m_Owner.GetSymbolInstanceName().ToString(),		
						SocketType = 1,							
						SocketId = m_iSocketIdForRegistryInfo,
						SocketAddress = address,
						SocketStatus = ( uint )currentValue,
						SocketPort = ( uint )m_iPortNumber,
						SocketConnectTime = splusSocket.SocketConnectTime.ToString(),
						InterfaceType = 0
					};
					// add interface info using local address of socket - but only do it if it's active
					switch( splusSocket.m_eWhichAdapter )
					{
						case EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_EXTERNAL:
						SocketTCPServerStruct.InterfaceType = 1;
						break;
						case EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_EXTERNAL1:
						SocketTCPServerStruct.InterfaceType = 2;
						break;
					}
			
					// The struct is marshalled into unmanaged memory for the native call; the
					// block is freed on both the failure path and the success path.
					IntPtr unManagedPointerToDSRegistryValue = System.Runtime.InteropServices.Marshal.AllocHGlobal( System.Runtime.InteropServices.Marshal.SizeOf( SocketTCPServerStruct ) );
					System.Runtime.InteropServices.Marshal.StructureToPtr( SocketTCPServerStruct, unManagedPointerToDSRegistryValue, true );

					// Save it
					if( !DSMemoryInterface.SaveDirectSocketInfo( unManagedPointerToDSRegistryValue, (int)splusSocket.m_Owner.AppNumber ) )
					{
						splusSocket.m_Owner.Error( "Unable to save direct socket memory region\r\n" );
						System.Runtime.InteropServices.Marshal.FreeHGlobal( unManagedPointerToDSRegistryValue );
						return;
					}

					System.Runtime.InteropServices.Marshal.FreeHGlobal( unManagedPointerToDSRegistryValue );
				}

				else // handle the closed/error state
				{
					// The closed or error states remove the entry by socket id rather than writing
					// a status.
					if( !DSMemoryInterface.InValidateDirectSocketInfoEx( (int)splusSocket.m_Owner.AppNumber, (int )m_iSocketIdForRegistryInfo ) )
					{
						splusSocket.m_Owner.Error( "Unable to invalidate direct socket memory region\r\n" );
						return;
					}
				}
			}

			catch( Exception e ) { Logger.Exception("", e); }
		}

		/// <summary>
		/// A bind failure is recognized by the exception text. During AsyTcpServerStart this
		/// handler can run synchronously, and the UNABLE_TO_BIND it sets makes
		/// EnableServerConnection skip WAITING. Every exception is logged, matched or not.
		/// </summary>
		public void ProcessLogicServerErrorHandler( SocketContainerClass pSocket, Exception pException )
		{			
			string exMsg = string.Format( "{0}", pException );

			if( ( exMsg.Contains( "Only one usage of each socket" ) ) || ( exMsg.Contains( "Access denied" ) ) )
			{
				UpdateClientServerConnectionStatus( SocketStatusUserValue.SOCKET_STATUS_UNABLE_TO_BIND );
			}

			Logger.Exception("Direct Socket TCPServer ProcessLogicServerErrorHandler", pException);
		}


		/// <summary>
		/// Acts only when the lost adapter is the one this socket uses. It closes all sockets,
		/// reports LINK_LOST and clears the client; the status changes before the client is
		/// cleared.
		/// </summary>
		public void HandleLinkLoss( EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS eWhichAdapter )
		{			
			if( SplusSocket.m_eWhichAdapter == eWhichAdapter )
			{
				if( pSocketServer != null )
					pSocketServer.CloseAllSockets( EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID );

				UpdateClientServerConnectionStatus( SocketStatusUserValue.SOCKET_STATUS_LINK_LOST );
				SplusSocket.m_pSocket = null;
				SplusSocket.SocketDisconnect();					
				m_pConnectedClientSocket = null;
			}
		}


		/// <summary>
		/// The adapter argument is not checked. Recovery happens only from LINK_LOST: the server is
		/// restarted if it was enabled, otherwise the status goes to NO_CONNECT.
		/// </summary>
		public void HandleLinkUp( EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS eWhichAdapter )
		{
			if( ConnectionStatus == SocketStatusUserValue.SOCKET_STATUS_LINK_LOST )
			{
				if( m_bConnectEnable )				
					EnableServerConnection();
				else
					UpdateClientServerConnectionStatus( SocketStatusUserValue.SOCKET_STATUS_NO_CONNECT );
			}
		}

		public void ProcessLogicServerConnects( SocketContainerClass pSocketContainer )
		{
			// check if need to drop client with different ip
			if( EthernetAdapter.bDoCheckForIPAddressBlocking &&
				EthernetAdapter.CheckForAddressBlocking(IPAddress.Parse(pSocketContainer.GetIpAddress)) )
				return;

			// Filtering applies when a hostname is still unresolved or a specific address is set;
			// with the any-address, or with no address and no hostname, every client is accepted.
			if( ( m_sServerAddress == null && m_Hostname != null ) || ( m_sServerAddress != null && !m_sServerAddress.IsAny() ) ) // we want to control which incoming connections we accept
			{
				IPAddress incomingIP = IPAddress.Parse( pSocketContainer.GetIpAddress );
					
				if( m_sServerAddress == null || !m_sServerAddress.IsEqualTo( incomingIP ) )
				{
					if( m_Hostname != null ) // attempt to redo DNS lookup
					{
						// Every mismatch with a hostname set reports DNS_LOOKUP and resolves
						// again, so a hostname whose IP has changed is picked up on the next
						// connection.
						UpdateClientServerConnectionStatus( SocketStatusUserValue.SOCKET_STATUS_DNS_LOOKUP );
					
						StringBuilder hostIPAddress = new StringBuilder();
						if( SplusSocket.ResolveHostName( m_Hostname, ref hostIPAddress ) ) // successfully resolved
						{
							m_sServerAddress = IPAddress.Parse( hostIPAddress.ToString() );
							// Upgrade the server address to an IPv6 address if we are using IPv6
							if (InitialParametersClass.IsIPv6Enabled && m_sServerAddress.AddressFamily != AddressFamily.InterNetworkV6)
							{
								// With IPv6 enabled, an IPv4 result is mapped to IPv6 before it is
								// compared with the incoming IP.
								m_sServerAddress = m_sServerAddress.MapToIPv6();
							}
							UpdateClientServerConnectionStatus( SocketStatusUserValue.SOCKET_STATUS_DNS_RESOLVED );
							UpdateClientServerConnectionStatus( SocketStatusUserValue.SOCKET_STATUS_WAITING );
							
							// A client that still differs from the fresh result is closed; the new
							// address stays stored for later connections.
							if( !m_sServerAddress.IsEqualTo( incomingIP ) )
							{
								pSocketServer.CloseSpecificSocket( pSocketContainer );
								return;
							}
						}

						else // can't resolve hostName -- so release client
						{
							UpdateClientServerConnectionStatus( SocketStatusUserValue.SOCKET_STATUS_WAITING );
							pSocketServer.CloseSpecificSocket( pSocketContainer );
							return;								
						}
					}
				
					else // just disconnect
					{
						// Without a hostname a mismatch cannot be retried, so the client is
						// dropped.
						pSocketServer.CloseSpecificSocket( pSocketContainer );
						return;
					}
				}
			}

			// Connection is accepted
			m_pConnectedClientSocket = pSocketContainer; // only accept one client connection
            // Keep-alive is applied to the accepted client socket only when the owner enables it.
            if (SplusSocket.m_Owner.IsKeepAliveEnabled)
                pSocketContainer.SetKeepAliveOption();
			SplusSocket.m_pSocket = ( Socket ) m_pConnectedClientSocket.ActiveSocket;   // but reserve for possibility of multiple in future

			// Determine which interface to use based on IP Address
			if (SplusSocket.m_eWhichAdapter == EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID)
			{
				if (SplusSocket.m_Owner.iNumExternalEthernetInterfaces != 0)
				{
					SplusSocket.m_eWhichAdapter =
						EthernetAdapter.GetExternalOrUsbAdapterBasedOnAddress(pSocketContainer.GetIpAddress);
				}
				else
				{
					SplusSocket.m_eWhichAdapter =
						EthernetAdapter.GetInternalAdapterBasedOnAddress(pSocketContainer.GetIpAddress);
				}
			}

			// CONNECTED is reported with the client already stored, then SplusSocket is told of
			// the connection.
			UpdateClientServerConnectionStatus( SocketStatusUserValue.SOCKET_STATUS_CONNECTED );

			SplusSocket.SocketConnect();
		}


		/// <summary>
		/// Runs under SplusSocket's lock. A connected socket goes to BROKEN_REMOTELY and then
		/// WAITING, unless the status is UNABLE_TO_BIND. Exceptions are swallowed, and the finally
		/// block always releases the lock.
		/// </summary>
		public void ProcessLogicServerDisconnect( SocketContainerClass pSocketContainer )
		{
			try
			{
				SplusSocket.m_SocketInfoCS.Enter();

				// updates connection status
				if( m_eConnectionStatus == SocketStatusUserValue.SOCKET_STATUS_CONNECTED )
					UpdateClientServerConnectionStatus( SocketStatusUserValue.SOCKET_STATUS_BROKEN_REMOTELY );

				if( m_eConnectionStatus != SocketStatusUserValue.SOCKET_STATUS_UNABLE_TO_BIND ) // if we said we could not bind to the TCP port -- just go to that state
					UpdateClientServerConnectionStatus( SocketStatusUserValue.SOCKET_STATUS_WAITING );

				SplusSocket.m_pSocket = null;
				SplusSocket.SocketDisconnect();					
				m_pConnectedClientSocket = null;
			}

			catch
			{
			}

			finally
			{
				SplusSocket.m_SocketInfoCS.Leave();
			}
		}


		/// <summary>
		/// Under the same lock, it reports BROKEN_LOCALLY, closes the client, stops listening and
		/// clears m_bConnectEnable, so HandleLinkUp will not restart the server. Any port mapping
		/// this instance opened is then removed.
		/// </summary>
		public void CloseServerSocket()
		{
			try
			{
				SplusSocket.m_SocketInfoCS.Enter();

				// close server side
				UpdateClientServerConnectionStatus( SocketStatusUserValue.SOCKET_STATUS_BROKEN_LOCALLY );
				SplusSocket.m_pSocket = null;
				SplusSocket.SocketDisconnect();
					
				pSocketServer.CloseSpecificSocket( m_pConnectedClientSocket );

				pSocketServer.AsyTcpServerStop();

				m_pConnectedClientSocket = null;
				m_bConnectEnable = false;

				if (SplusSocket.m_bOpenedPortOnWanSide == true)
				{
					if (!EthernetCommandUtilityNativeInterface.iMXPATRemove((UInt32)m_iPortNumber, "TCP"))
					{
						Logger.Error(" TCPServer - Unable to remove port mapping for LAN side on device disconnect.");
					}
					SplusSocket.m_bOpenedPortOnWanSide = false;
				}
			}

			catch
			{
			}

			finally
			{
				SplusSocket.m_SocketInfoCS.Leave();
			}
		}


		/// <summary>
		/// Stops the listener after a send failure, but m_bConnectEnable stays true.
		/// </summary>
		public void HandleSendFailure()
		{			
			UpdateClientServerConnectionStatus( SocketStatusUserValue.SOCKET_STATUS_BROKEN_REMOTELY );			
			pSocketServer.AsyTcpServerStop();	// the only client is now gone                        
			m_pConnectedClientSocket = null;			
		}


		/// <summary>
		/// Forwards the server's raw buffer and the received length to SplusSocket unchanged.
		/// </summary>
		public void ProcessIncomingLogicServerData( SocketContainerClass pSocketContainer, int incomingMessageLength )
		{
			SplusSocket.ReceiveData( pSocketContainer.GetRawBuffer, incomingMessageLength, true );
		}
	}
}
