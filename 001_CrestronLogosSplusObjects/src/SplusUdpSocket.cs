/*
 * Exposes a UDP socket to S+ code, passing work to a DirectSocketUDPServer and turning outcomes
 * into short status codes, with 0 meaning success. Every public operation holds m_SocketInfoCS. A
 * return inside the try still releases it through finally. Enable and Disable record whether the
 * user wants the socket on. Link status changes then call the internal versions, which leave that
 * record alone, so a link coming back up restores only sockets the user enabled.
 */
using System;
using Crestron.Logos.SplusObjects;
using System.Text;
using System.Net;
using Crestron.SimplSharp; // For Basic SIMPL# Classes
using Crestron.Infrastructure;

namespace Crestron.Logos.SplusObjects
{
    public class SplusUdpSocket : SocketInfo
    {
        public DirectSocketUDPServer NetworkDriver;

        /// <summary>
        /// Changed only by the user-facing Enable and Disable, never by link-driven calls.
        /// </summary>
        bool UserWantsEnabled;  // track user button state
        /// <summary>
        /// Without Ethernet no driver is created, and every operation then returns -9 or -1.
        /// </summary>
        public SplusUdpSocket(int BufferSize, SplusObject owner) : base(BufferSize, owner)
        {
            UserWantsEnabled = false;  // user button enter disabled
            eSocketType = ESplusSocketType.e_SOCKET_TYPE_UDP;

            if (EthernetEnabled)
                NetworkDriver = new DirectSocketUDPServer(this, BufferSize);
            else
                NetworkDriver = null;
        }

        public short Enable(CrestronString Address, int Port) // from User
        {
            short result = EnableInternal(Address, Port);
            // Only a 0 result counts as enabled; Enable with port 70000 returns -4 and leaves the
            // flag false.
            UserWantsEnabled = (result == 0);  // track user button state
            return result;
        }

        private short EnableInternal(CrestronString Address, int Port) // from adapter or user
        {
            // Secure mode refuses with -1 before the lock is taken.
            if (m_Owner.InSecureGovtMode)
            {
                m_Owner.Error(" SPLUS UDP Server Objects not allowed in secure mode \r\n");
                return -1;
            }

            // -5 stays the result when EnableServerConnection returns false or an exception is
            // caught.
            short result = -5;   
            try
            {
                m_SocketInfoCS.Enter();

                if (NetworkDriver == null)
                    return -9;  // SIMPL error -9 no network support

                // Accepts 0 through 65535 inclusive; port 0 passes.
                if (Port < 0 || Port > 65535) // Range Check
                    return -4;

                // The port must be set before EnableServerConnection, which reads it for the
                // registry check, the mapping and the endpoint.
                NetworkDriver.PortNumber = Port;

                StringBuilder hostName = new StringBuilder();
                // The host name is resolved here only to return -3 early; EnableServerConnection
                // resolves it again.
                if (NetworkDriver.SplusSocket.IsHostname(Address.ToString()))
                {
                    if (NetworkDriver.SplusSocket.ResolveHostName(Address.ToString(), ref hostName) == false)
                    {
                        NetworkDriver.SplusSocket.m_Owner.Error("UDPServer - Unable to resolve host name.\r\n");
                        return -3;
                    }
                }

                if (NetworkDriver.EnableServerConnection(Address.ToString()))
                {
                    result = 0;
                    // Status is reported as connected only on success.
                    NetworkDriver.SplusSocket.SocketStatusChange(SocketStatusUserValue.SOCKET_STATUS_CONNECTED);
                }
            }
            catch (Exception e)
            {
                if (InitialParametersClass.IsShowExtraEnabled) ErrorLog.Error("UDP Socket: {0}", e.ToString());
            }
            finally
            {
                m_SocketInfoCS.Leave();
            }

            return result;
        }

        public short Disable() // from User
        {
            UserWantsEnabled = false;
            return DisableInternal();
        }

        private short DisableInternal() // from adapter or user
        {
            short result = -5;
            try
            {
                m_SocketInfoCS.Enter();

                if (NetworkDriver == null)
                    return -9; 	// SIMPL error -9  no network support

                // The WAN mapping is removed before the active-socket check, so it is cleared even
                // when this returns -1.
                if (NetworkDriver.SplusSocket.m_bOpenedPortOnWanSide)
                {
                    RemovePortMapping(NetworkDriver);
                    NetworkDriver.SplusSocket.m_bOpenedPortOnWanSide = false;
                }

                if (NetworkDriver.ActiveSocket == null)
                    return -1;

                if (NetworkDriver.DisableServerConnection())
                    result = 0;

                // Status goes to no-connect whenever an active socket existed, even if
                // DisableServerConnection returned false.
                NetworkDriver.SplusSocket.SocketStatusChange(SocketStatusUserValue.SOCKET_STATUS_NO_CONNECT);

            }
            catch
            {
            }
            finally
            {
                m_SocketInfoCS.Leave();
            }

            return result;
        }

        private void RemovePortMapping(DirectSocketUDPServer NetworkDriver)
        {
            bool bRemoveMappingRetVal = false;

            // Mirrors AddPortMapping: for multicast on Mono or .NET, the address-specific removal
            // is tried and its outcome is final. Only an exception from it falls back to the
            // port-only removal.
            if ((NetworkDriver.IsMulticastSocket) && (InitialParametersClass.IsRunningOnMonoOrDotNet()))
            {
                try
                {
                    bRemoveMappingRetVal = this.RemovePortMappingWithAddress(NetworkDriver.udpAddress.ToString(), (uint)NetworkDriver.PortNumber, "UDP");
                    if (!bRemoveMappingRetVal)
                    {
                        Logger.Error(" UDPServer - Unable to remove port mapping for WAN side on device disconnect.");
                    }
                    return;
                }
                catch (Exception)
                {
                    if (InitialParametersClass.IsShowExtraEnabled)
                    {
                        Logger.Warn(" UDPServer - iMXPATRemoveWithAddress doesnt exist. reverting to older method");
                    }
                    //not a failure
                }
            }

            bRemoveMappingRetVal = EthernetCommandUtilityNativeInterface.iMXPATRemove((uint)NetworkDriver.PortNumber, "UDP");
            if (!bRemoveMappingRetVal)
            {
                Logger.Error(" UDPServer - Unable to remove port mapping for WAN side on device disconnect.");
            }
        }		

        private bool RemovePortMappingWithAddress(string IpAddressString, uint PortNumber, string Protocol)
        {
            return EthernetCommandUtilityNativeInterface.iMXPATRemoveWithAddress(IpAddressString, PortNumber, Protocol);
        }

        public override void OnLinkStatusChangeEx(EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS eWhichAdapter, bool linkUp)
        {
            // Reacts only to the adapter this socket uses. Link down disables without clearing
            // UserWantsEnabled. Link up re-enables with the stored address and port if the user
            // wanted it and the address is not the any-address.
            if (NetworkDriver != null && NetworkDriver.SplusSocket.m_eWhichAdapter == eWhichAdapter)
        {
            if (linkUp)
            {
                if (!IPAddressExtensions.IsAny(NetworkDriver.udpAddress) 
                    && UserWantsEnabled)
                {
                    EnableInternal((CrestronString)NetworkDriver.UDPServerAddress, NetworkDriver.PortNumber);
                }
            }
            else
            {
                DisableInternal();
            }
        }
        }

        /// <summary>
        /// Returns 1 for a broadcast socket, 0 otherwise, -1 with no driver and -5 with no active
        /// socket.
        /// </summary>
        public short IsBroadcast()
        {
            short result = 0;
            try
            {
                m_SocketInfoCS.Enter();

                if (NetworkDriver == null)
                    return -1;

                if (NetworkDriver.ActiveSocket == null)
                    return -5;

                if (NetworkDriver.IsBroadcastSocket)
                {
                    result = 1;
                }

            }
            catch
            {

            }
            finally
            {
                m_SocketInfoCS.Leave();
            }

            return result;
        }

        /// <summary>
        /// Same codes as IsBroadcast, for multicast.
        /// </summary>
        public short IsMulticast()
        {
            short result = 0;
            try
            {
                m_SocketInfoCS.Enter();

                if (NetworkDriver == null)
                    return -1; 		

                if (NetworkDriver.ActiveSocket == null)
                    return -5;  			

                if (NetworkDriver.IsMulticastSocket)
                {
                    result = 1;
                }

            }
            catch
            {

            }
            finally
            {
                m_SocketInfoCS.Leave();
            }

            return result;
        }

        /// <summary>
        /// Returns 0 after copying the last sender's address, -1 with no driver and -5 with no
        /// active socket or if copying throws.
        /// </summary>
        public short GetSenderIPAddress(ref CrestronString Address)
        {
            short result = -5;
            try
            {
                m_SocketInfoCS.Enter();

                if (NetworkDriver == null)
                    return -1; 		

                if (NetworkDriver.ActiveSocket == null)
                    return -5;  			

                Address.UpdateValue(NetworkDriver.LastMsgFromIpAddress.ToString());
                result = 0;

            }
            catch
            {

            }
            finally
            {
                m_SocketInfoCS.Leave();
            }
            return result;
        }

        /// <summary>
        /// Returns 0 on send, -9 with no driver, -1 with no active socket, -10 for the any-address
        /// and -5 when the send throws.
        /// </summary>
        public short Send(CrestronString TxString)
        {
            short result = -5;
            try
            {
                m_SocketInfoCS.Enter();

                if (NetworkDriver == null)
                    return -9; 		

                if (NetworkDriver.ActiveSocket == null)
                    return -1;  			

                byte[] toSend;

                bool isAny = false;
                try { 
                    isAny = IPAddressExtensions.IsAny(NetworkDriver.udpAddress);
                }
                catch (Exception)
                {
                    isAny = NetworkDriver.UDPServerAddress.Equals("0.0.0.0");
                }

                if(isAny == true)
                    return -10;

                try
                {
                    toSend = CrestronStringExtentions.GetBytes(TxString);
                    NetworkDriver.SendTo(toSend);
                    result = 0;
                }
                catch (System.Net.Sockets.SocketException e)
                {
                    // A socket error is reported with its code through the owner, and the result
                    // stays -5.
                    m_Owner.Error("{0} Error code: {1}.", e.Message, e.ErrorCode);
                }

            }
            catch
            {
            }
            finally
            {
                m_SocketInfoCS.Leave();
            }

            return result;
        }
    }
}
