// Stand-in for Crestron.Infrastructure.EthernetCommandUtilityNativeInterface of the platform
// SDK: the adapter enum, the count of the processor's own Ethernet adapters, the port forwards
// from the LAN side and the link events of the adapters. This host has no NAT: the forwards are
// kept in a table. The stand-in logic engine raises link events from its input lines.
using System;
using System.Collections.Generic;
using System.Net;

namespace Crestron.Infrastructure
{
    public static class EthernetCommandUtilityNativeInterface
    {
        /// <summary>
        /// 255 is "no adapter chosen": sockets start at NO_ADAPTERS and pick an adapter when they
        /// still hold 255 (UDP), ETHERNET_INVALID (TCP server) or ETH_CURRENT (TCP client), so the
        /// three share it. Adapter map entries above ETHERNET_INTERNAL_2_ADAPTER name a second
        /// adapter; the first adapter and UNKNOWN_ADAPTER_TYPE lie at or below it. Names that two
        /// reports give the same interface type share a value (ETH_LAN and ETHERNET_EXTERNAL,
        /// ETH_USBRNDIS and ETHERNET_EXTERNAL1).
        /// </summary>
        public enum ETHERNET_ADAPTERS
        {
            UNKNOWN_ADAPTER_TYPE = -1,
            ETHERNET_INTERNAL = 0,
            ETHERNET_INTERNALPORT = ETHERNET_INTERNAL,
            ETHERNET_ONBOARD_0 = ETHERNET_INTERNAL,
            ETHERNET_INTERNAL_2_ADAPTER = 1,
            ETHERNET_ONBOARD_1 = 2,
            ETHERNET_WIFI_0 = 3,
            ETHERNET_WIFI_AP_0 = 4,
            ETHERNET_PPP = 5,
            ETHERNET_EXTERNAL = 6,
            ETH_LAN = ETHERNET_EXTERNAL,
            ETHERNET_EXTERNAL1 = 7,
            ETH_USBRNDIS = ETHERNET_EXTERNAL1,
            ETHERNET_USB = 8,
            NO_ADAPTERS = 255,
            ETHERNET_INVALID = NO_ADAPTERS,
            ETH_CURRENT = NO_ADAPTERS,
        }

        // Forward key ("UDP 239.1.2.3:5000", "TCP *:8080") to the number of adds not yet removed.
        private static readonly Dictionary<string, int> s_portForwards = new Dictionary<string, int>();

        /// <summary>
        /// Raised when an adapter's link goes down (false) or up (true).
        /// </summary>
        public static event Action<ETHERNET_ADAPTERS, bool> LinkStatusChange;

        internal static void RaiseLinkStatusChange(ETHERNET_ADAPTERS adapter, bool linkUp)
        {
            Action<ETHERNET_ADAPTERS, bool> handler = LinkStatusChange;
            if (handler != null)
            {
                handler(adapter, linkUp);
            }
        }

        public static uint GetNumInternEthernetDevs()
        {
            uint count = 0;
            foreach (KeyValuePair<ETHERNET_ADAPTERS, System.Net.NetworkInformation.NetworkInterface> adapter in HostAdapters.List())
            {
                if (adapter.Key == ETHERNET_ADAPTERS.ETHERNET_ONBOARD_0 || adapter.Key == ETHERNET_ADAPTERS.ETHERNET_ONBOARD_1)
                {
                    count++;
                }
            }
            return count;
        }

        public static bool iMXPATAdd(uint port, string protocol)
        {
            return AddForward(null, port, protocol);
        }

        public static bool iMXPATAddWithAddress(string ipAddress, uint port, string protocol)
        {
            return ipAddress != null && AddForward(ipAddress, port, protocol);
        }

        public static bool iMXPATRemove(uint port, string protocol)
        {
            return RemoveForward(null, port, protocol);
        }

        public static bool iMXPATRemoveWithAddress(string ipAddress, uint port, string protocol)
        {
            return ipAddress != null && RemoveForward(ipAddress, port, protocol);
        }

        private static bool AddForward(string ipAddress, uint port, string protocol)
        {
            string key = ForwardKey(ipAddress, port, protocol);
            if (key == null)
            {
                return false;
            }
            lock (s_portForwards)
            {
                int count;
                s_portForwards.TryGetValue(key, out count);
                s_portForwards[key] = count + 1;
            }
            return true;
        }

        private static bool RemoveForward(string ipAddress, uint port, string protocol)
        {
            string key = ForwardKey(ipAddress, port, protocol);
            lock (s_portForwards)
            {
                int count;
                if (key == null || !s_portForwards.TryGetValue(key, out count))
                {
                    return false;
                }
                if (count > 1)
                {
                    s_portForwards[key] = count - 1;
                }
                else
                {
                    s_portForwards.Remove(key);
                }
            }
            return true;
        }

        /// <summary>
        /// Null for a forward no NAT could make: a port outside 1-65535, a protocol other than
        /// TCP or UDP, or an address that does not parse.
        /// </summary>
        private static string ForwardKey(string ipAddress, uint port, string protocol)
        {
            IPAddress address = null;
            if (port == 0 || port > 65535 || protocol == null || (ipAddress != null && !IPAddress.TryParse(ipAddress, out address)))
            {
                return null;
            }
            string upperProtocol = protocol.ToUpperInvariant();
            if (upperProtocol != "TCP" && upperProtocol != "UDP")
            {
                return null;
            }
            return upperProtocol + " " + (address == null ? "*" : address.ToString()) + ":" + port;
        }
    }
}
