/*
 * Runs a UDP server for an S+ socket object and lets several such servers share one underlying
 * socket per port through the port-keyed registry in DirectSocketUDPServerDataBase.
 * EnableServerConnection turns a host name or address string into an IPAddress and marks it as
 * multicast or broadcast. It then picks an Ethernet adapter if none is chosen yet, may open a
 * LAN-side port mapping, sets IPv6 support and hands the address to the base class. GetSocket
 * finds or creates the port's wrapper and registers this server with it. Disabling removes this
 * server from the wrapper and closes the base connection only when no server is left on the port.
 * Otherwise the server keeps running but discards incoming data until GetSocket is called again.
 */
using System;
using System.Net;
using Crestron.Logos.SplusObjects;
using System.Net.Sockets;
using System.Text;
using Crestron.SimplSharp; // For Basic SIMPL#
using System.Net.NetworkInformation; // For NetworkInterface

using Crestron.Infrastructure;

namespace Crestron.Logos.SplusObjects
{
    /// <summary>
    /// UDP server tied to one S+ socket; received data goes to SplusSocket, and the socket itself
    /// may be shared with other servers on the same port.
    /// </summary>
    public class DirectSocketUDPServer : TalsavoUDPServer
    {
        /// <summary>
        /// S+ socket that receives incoming data, resolves host names, reports errors through its
        /// owner and holds the adapter choice and the WAN port-mapping flag.
        /// </summary>
        public SocketInfo SplusSocket;
        public IPAddress LastMsgFromIpAddress;
        /// <summary>
        /// Set when this server is disabled while other servers still use the port's socket; while
        /// it is true, incoming data is read but not passed on. GetSocket clears it.
        /// </summary>
        private volatile bool m_bDumpIncomingData; // CSPL-15
        /// <summary>
        /// Address parsed by the last EnableServerConnection; SplusUdpSocket reads it to remove
        /// port mappings, to re-enable on link up and to refuse sends to the any-address.
        /// </summary>
        internal IPAddress udpAddress;

        /// <summary>
        /// The base starts on the any-address; the real address is only applied later by
        /// EnableServerConnection.
        /// </summary>
        public DirectSocketUDPServer(SocketInfo server, int BufferSize) : base(InitialParametersClass.AnyAddress.ToString(), BufferSize)
        {
            SplusSocket = server;
            m_bDumpIncomingData = false;
        }

        public override bool DisableServerConnection()
        {
            // The wrapper for this port holds every server sharing the socket; with no wrapper
            // there is nothing to detach, and the method returns false.
            DirectSocketUDPServerSocketWrapper wrapper = DirectSocketUDPServerDataBase.GetEntry(PortNumber);
            if (wrapper != null)
            {
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    ErrorLog.Notice(string.Format("DisableServerConnection: for Wrapper {0}, Server {1}, Remote {2}", 
                        wrapper.GetHashCode(), this.GetHashCode(), m_RemoteEndPoint.Serialize().ToString()));
                }
                
                // Detaches this server first, so the count checked below reflects only the other
                // servers.
                wrapper.RemoveEntryFromList(this);
            }
            else
            {
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    ErrorLog.Notice(string.Format("DisableServerConnection: for 'null', Server {0}, Remote {1}", 
                        this.GetHashCode(), m_RemoteEndPoint.Serialize().ToString()));
                }

                return false;
            }

            // Only the last server on the port closes the underlying connection. An earlier server
            // returns true and stays attached, switching to dump mode so its data is dropped.
            if (wrapper.PortSpecificSocketList.Count == 0)
            {
                return base.DisableServerConnection();
            }

            if (InitialParametersClass.IsShowExtraEnabled)
            {
                ErrorLog.Notice(string.Format("DisableServerConnection: for Wrapper {0}, Server {1}, Remote {2}. Just dumping data.\r\n", 
                    wrapper.GetHashCode(), this.GetHashCode(), m_RemoteEndPoint.Serialize().ToString()));
            }

            m_bDumpIncomingData = true;
            return true;
        }


        /// <summary>
        /// Handler for incoming data
        /// </summary>
        /// <param name="pIncomingBuffer">Incoming data</param>
        /// <param name="incomingMessageLength">Incoming message length</param>
        public override void ProcessIncomingData(byte[] pIncomingBuffer, int incomingMessageLength)
        {
            // While dump mode is off, the data is forwarded to the S+ socket with the given
            // length.
            if (!m_bDumpIncomingData)
            {
                // Actually process incoming data
                SplusSocket.ReceiveData(pIncomingBuffer, incomingMessageLength, true);
                // Dump mode can be set while ReceiveData runs; in that case the whole buffer, not
                // only the message bytes, is zeroed before returning.
                if (m_bDumpIncomingData
                )
                {
                    incomingMessageLength = 0;

                    Array.Clear(pIncomingBuffer, 0, pIncomingBuffer.Length);
                    incomingMessageLength = 0;

                    return;
                }
            }
            else
            {
                // Read, but do not process incoming data
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Notice(string.Format("DirectSocketUDPServer {0}: dump incoming data\r\n",
                        SplusSocket.m_Owner.AppNumber));
                }
            }
        }

        private void FwIPv6SupportEnable()
        {
            CallerSupportsIPv6();
        }

        private void FwIPv6SupportDisable()
        {
            CallerDoesNotSupportsIPv6();
        }

        /// <summary>
        /// Enable the server connection for the given address or host name
        /// on the configured port number
        /// </summary>
        /// <param name="ipAddressOrName">IP address or host name</param>
        /// <returns>SUCCESS or FAIL</returns>
        public bool EnableServerConnection(string ipAddressOrName)
        {
            // The result is true only if every step succeeds through base.EnableServerConnection;
            // every failure path and any exception leaves it false.
            bool enabled = false;
            bool addressParseSuccess = false;
            bool isMulticast = false;
            bool isBroadcast = false;

            try
            {
                // A host name is resolved through the S+ socket. On failure udpAddress is cleared,
                // an error is reported and nothing is enabled.
                if (this.SplusSocket.IsHostname(ipAddressOrName))
                { 
                    StringBuilder ipAddressString = new StringBuilder();
                    if (SplusSocket.ResolveHostName(ipAddressOrName, ref ipAddressString))
                    {
                        this.udpAddress = IPAddress.Parse(ipAddressString.ToString());
                        addressParseSuccess = true;
                    }
                    else
                    {
                        this.udpAddress = null;
                        this.SplusSocket.m_Owner.Error("UDPServer - Unable to resolve host name.\r\n");
                        addressParseSuccess = false;
                    }
                }
                else
                {
                    // A parse failure here is swallowed so the separator fallback below can try.
                    try {
                        udpAddress = IPAddress.Parse(ipAddressOrName);
                        if (udpAddress != null)
                        {
                            addressParseSuccess = true;
                        }
                    }
                    catch { }

                    if (!addressParseSuccess)
                    {
                        string[] ipString = ipAddressOrName.Split(new char[] {'-','.',',',';',':' });

                        if (ipString.Length != 4)
                        {
                            addressParseSuccess = false;
                        }
                        else
                        {
                            udpAddress = IPAddress.Parse(string.Join(".", ipString)); 
                            addressParseSuccess = true;
                        }
                    }
                }

                if (addressParseSuccess)
                {
                    {
                        if (IsIPAddressMulticast(udpAddress))
                        {
                            isMulticast = true;
                        }
                        if (IsIPAddressBroadcast(udpAddress))
                        {
                            isBroadcast = true;
                        }

                        // Stored as text; it is used for adapter lookup and later by link-up
                        // re-enabling.
                        this.UDPServerAddress = udpAddress.ToString();

                        // A multicast server cannot join a port that already has a registry entry;
                        // it is refused with a logged port conflict.
                        if (DirectSocketUDPServerDataBase.DoesEntryExist(this.m_iPortNumber))
                        {
                            if (isMulticast)
                            {
                                string strErrStart = " App" + String.Format("{0:X}", InitialParametersClass.ApplicationNumber).PadLeft(2) +
                                    " Module " + SplusSocket.m_Owner.GetSymbolInstanceName().ToString();

                                Logger.Error(
                                    " UDPServer " + 
                                    strErrStart  +
                                    " Port conflict - Specified Port " + Convert.ToString(this.m_iPortNumber) + 
                                    " already configured. Cannot multicast socket " 
                                    );
                            
                                return false;
                            }
                        }

                        
                        // With external interfaces, an unset adapter is picked from the address
                        // among external and USB adapters; otherwise it is picked among internal
                        // adapters.
                        if (SplusSocket.m_Owner.iNumExternalEthernetInterfaces != 0)
                        {
                            // ETHERNET_INVALID means none chosen yet. The adapter is then picked from
                            // the address: external or USB when external interfaces exist,
                            // internal otherwise.
                            if (SplusSocket.m_eWhichAdapter == EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID)
                            {
                                SplusSocket.m_eWhichAdapter = EthernetAdapter.GetExternalOrUsbAdapterBasedOnAddress(UDPServerAddress);
                            }

                            // A LAN-side mapping is attempted for USB adapters and for multicast
                            // or broadcast addresses, but never for IPv6 multicast. The result is
                            // kept so DisableInternal knows to remove it.
                            if ((!((udpAddress.AddressFamily == AddressFamily.InterNetworkV6 ) && isMulticast)) &&
                                ((SplusSocket.m_eWhichAdapter == EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_USB) ||
                                 isMulticast || isBroadcast))
                            {
                                SplusSocket.m_bOpenedPortOnWanSide = AddPortMapping(udpAddress, this.m_iPortNumber);
                            }
                        }
                        else
                        {
                            if (SplusSocket.m_eWhichAdapter == EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS.ETHERNET_INVALID)
                            {
                                SplusSocket.m_eWhichAdapter = EthernetAdapter.GetInternalAdapterBasedOnAddress(UDPServerAddress);
                            }
                        }

                        // Tells the base whether the address is IPv6; failures of these calls are
                        // ignored and enabling continues.
                        try
                        {
                            if (udpAddress.AddressFamily == AddressFamily.InterNetworkV6)
                            {
                                FwIPv6SupportEnable();
                            }
                            else
                            {
                                FwIPv6SupportDisable();
                            }
                        }
                        catch (Exception) { }
                        
                        // The multicast and broadcast flags decide how the base sets up the
                        // socket.
                        enabled = base.EnableServerConnection(udpAddress, isMulticast, isBroadcast);

                        if(m_RemoteEndPoint != null)
                            m_RemoteEndPoint = null;

                        // The remote endpoint is replaced with this address and port whether or
                        // not the base succeeded.
                        m_RemoteEndPoint = new IPEndPoint(udpAddress, this.m_iPortNumber);
                    }
                }

            }
            catch (Exception e)
            {
                // Any exception in the steps above is reported through the S+ owner, and false is
                // returned.
                string strError = string.Format("Exception:EnableServerConnection - {0}\r\n", e);
                SplusSocket.m_Owner.Error(strError);
            }
            return enabled;
        }

        /// <summary>
        /// Returns true only if a mapping was added. For multicast on Mono or .NET, the
        /// address-specific call is tried first and its outcome is final. Only an exception from
        /// that call falls back to the port-only mapping.
        /// </summary>
        private bool AddPortMapping(IPAddress iPAddress, int PortNumber)
        {
            bool retVal = false;
            if ((IsIPAddressMulticast(iPAddress)) &&
                (InitialParametersClass.IsRunningOnMonoOrDotNet()))
            {
                try
                {
                    bool bRetVal = this.AddPortMappingWithAddress(iPAddress.ToString(), (uint)PortNumber, "UDP");
                    if (!bRetVal)
                    {
                        Logger.Error(" UDPServer: Unable to open port on the LAN side - Will work only on the CS side \r\n");
                    }
                    else
                    {
                        retVal = true;
                    }
                    return retVal;
                }
                catch (Exception)
                {
                    if (InitialParametersClass.IsShowExtraEnabled)
                    {
                        Logger.Warn(" UDPServer: Unable to open port on the LAN side and add Multicast Address - Defaulting to just opening the port \r\n");
                    }

                    //not a failure
                }
            }

            // Port-only mapping, used for non-multicast addresses, on other runtimes or after the
            // address-specific call threw.
            bool ret = EthernetCommandUtilityNativeInterface.iMXPATAdd((uint)PortNumber, "UDP");
            if (!ret)
            {
                Logger.Error(" UDPServer: Unable to open port on the LAN side - Will work only on the CS side \r\n");
            }
            else
            {
                retVal = true;
            }
            return retVal;
        }

        private bool AddPortMappingWithAddress(string IpAddressString, uint PortNumber, string Protocol)
        {
            return EthernetCommandUtilityNativeInterface.iMXPATAddWithAddress(IpAddressString, PortNumber, Protocol);
        }

        /// <summary>
        /// The first server on a port creates the wrapper, using the address family to choose IPv6,
        /// and stores it in the registry. Later servers reuse it.
        /// </summary>
        public override Socket GetSocket(IPAddress ipAddress)
        {
            DirectSocketUDPServerSocketWrapper wrapper;
            Socket socket = null;

            wrapper = DirectSocketUDPServerDataBase.GetEntry(m_iPortNumber);
            if (wrapper == null)
            {
                wrapper = new DirectSocketUDPServerSocketWrapper(ipAddress.AddressFamily == AddressFamily.InterNetworkV6);
                DirectSocketUDPServerDataBase.AddEntryToDataBase(wrapper, m_iPortNumber);
            }

            if (InitialParametersClass.IsShowExtraEnabled)
            {
                Logger.Notice(string.Format("DirectSocketUDPServer: GetSocket for Wrapper {0}, Server {1} on IP {2} \r\n",
                    wrapper.GetHashCode(), this.GetHashCode(), ipAddress.ToString()));
            }

            // Adding this server to the wrapper yields the shared socket.
            socket = wrapper.AddServerToList(this, ipAddress);
            if (socket == null)
            {
                // With no socket, the port's registry entry is removed, whether or not this call
                // created it.
                DirectSocketUDPServerDataBase.RemoveEntryFromDataBase(m_iPortNumber);
            }

            // Obtaining a socket again ends dump mode, so a server disabled while others held the
            // port processes data once more.
            if (m_bDumpIncomingData)
            {
                m_bDumpIncomingData = false;
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    Logger.Notice(string.Format("DirectSocketUDPServer {0}: Turn off Dump Incoming Data flag\r\n",
                        SplusSocket.m_Owner.AppNumber));
                }
            }

            return socket;
        }
    }
}
