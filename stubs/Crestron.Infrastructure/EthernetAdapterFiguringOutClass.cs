// Stand-in for Crestron.Infrastructure.EthernetAdapterFiguringOutClass of the platform SDK:
// which of this host's adapters carries the traffic for an address.
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using ETHERNET_ADAPTERS = Crestron.Infrastructure.EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS;

namespace Crestron.Infrastructure
{
    public static class EthernetAdapterFiguringOutClass
    {
        /// <summary>
        /// Looks at every adapter, the USB (external) ones included.
        /// </summary>
        public static ETHERNET_ADAPTERS GetExternalOrUsbAdapterBasedOnAddress(string address, out string interfaceName)
        {
            return FindAdapter(address, true, out interfaceName);
        }

        /// <summary>
        /// Looks at the processor's own adapters only.
        /// </summary>
        public static ETHERNET_ADAPTERS GetInternalAdapterBasedOnAddress(string address, out string interfaceName)
        {
            return FindAdapter(address, false, out interfaceName);
        }

        /// <summary>
        /// The adapter whose network holds the address, else the first one with a gateway. An
        /// address that does not parse, the any address and loopback give ETHERNET_INVALID and
        /// an empty name, so the socket chooses again once it knows its peer.
        /// </summary>
        private static ETHERNET_ADAPTERS FindAdapter(string address, bool includeUsb, out string interfaceName)
        {
            interfaceName = string.Empty;
            IPAddress ip;
            if (!IPAddress.TryParse(address ?? string.Empty, out ip) || ip.Equals(IPAddress.Any) || ip.Equals(IPAddress.IPv6Any) || IPAddress.IsLoopback(ip))
            {
                return ETHERNET_ADAPTERS.ETHERNET_INVALID;
            }
            if (ip.IsIPv4MappedToIPv6)
            {
                ip = ip.MapToIPv4();
            }

            ETHERNET_ADAPTERS viaGateway = ETHERNET_ADAPTERS.ETHERNET_INVALID;
            foreach (KeyValuePair<ETHERNET_ADAPTERS, NetworkInterface> adapter in HostAdapters.List())
            {
                bool isUsb = adapter.Key == ETHERNET_ADAPTERS.ETHERNET_EXTERNAL || adapter.Key == ETHERNET_ADAPTERS.ETHERNET_EXTERNAL1;
                if (isUsb && !includeUsb)
                {
                    continue;
                }
                IPInterfaceProperties properties = adapter.Value.GetIPProperties();
                foreach (UnicastIPAddressInformation unicast in properties.UnicastAddresses)
                {
                    if (HostAdapters.IsOnNetworkOf(ip, unicast))
                    {
                        interfaceName = adapter.Value.Name;
                        return adapter.Key;
                    }
                }
                if (viaGateway == ETHERNET_ADAPTERS.ETHERNET_INVALID && properties.GatewayAddresses.Count > 0)
                {
                    viaGateway = adapter.Key;
                    interfaceName = adapter.Value.Name;
                }
            }
            return viaGateway;
        }
    }
}
