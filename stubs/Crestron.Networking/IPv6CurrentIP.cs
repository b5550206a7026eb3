// Stand-in for Crestron.IPv6Utilities.IPv6CurrentIP of the platform SDK: the operating system's
// interface index of one of this host's adapters.
using System.Net.NetworkInformation;
using Crestron.Infrastructure;

namespace Crestron.IPv6Utilities
{
    public static class IPv6CurrentIP
    {
        /// <summary>
        /// False, with index -1, when the host has no such adapter. Linux gives an interface one
        /// index for IPv4 and IPv6, and Mono reports it through the IPv4 properties.
        /// </summary>
        public static bool GetOSAdapterIndex(EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS adapter, out int adapterIndex)
        {
            adapterIndex = -1;
            NetworkInterface nic = HostAdapters.Find(adapter);
            if (nic == null)
            {
                return false;
            }
            IPInterfaceProperties properties = nic.GetIPProperties();
            adapterIndex = nic.Supports(NetworkInterfaceComponent.IPv4) ? properties.GetIPv4Properties().Index : properties.GetIPv6Properties().Index;
            return true;
        }
    }
}
