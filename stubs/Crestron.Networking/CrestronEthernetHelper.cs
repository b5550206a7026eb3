// Stand-in for Crestron.Networking.CrestronEthernetHelper of the platform SDK: the addresses of
// one of this host's adapters.
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using Crestron.Infrastructure;

namespace Crestron.Networking
{
    public static class CrestronEthernetHelper
    {
        /// <summary>
        /// False, with an empty list, when the host has no such adapter.
        /// </summary>
        public static bool GetIpAddresses(EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS adapter, out List<IPAddress> ipAddresses)
        {
            ipAddresses = new List<IPAddress>();
            NetworkInterface nic = HostAdapters.Find(adapter);
            if (nic == null)
            {
                return false;
            }
            foreach (UnicastIPAddressInformation unicast in nic.GetIPProperties().UnicastAddresses)
            {
                ipAddresses.Add(unicast.Address);
            }
            return true;
        }
    }
}
