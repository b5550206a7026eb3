// Shared by the stand-ins for the adapter types of Crestron.Infrastructure,
// Crestron.Networking and Crestron.IPv6Utilities: this host's network adapters under the
// ETHERNET_ADAPTERS values the platform uses.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using ETHERNET_ADAPTERS = Crestron.Infrastructure.EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS;

namespace Crestron.Infrastructure
{
    internal static class HostAdapters
    {
        /// <summary>
        /// The adapters that hold an address, in the host's order: the processor's own Ethernet
        /// adapters are ETHERNET_ONBOARD_0, then ETHERNET_ONBOARD_1; Ethernet adapters on USB are
        /// ETHERNET_EXTERNAL, then ETHERNET_EXTERNAL1; Wi-Fi is ETHERNET_WIFI_0 and PPP is
        /// ETHERNET_PPP. Further adapters of a kind share its last value.
        /// </summary>
        internal static List<KeyValuePair<ETHERNET_ADAPTERS, NetworkInterface>> List()
        {
            List<KeyValuePair<ETHERNET_ADAPTERS, NetworkInterface>> adapters = new List<KeyValuePair<ETHERNET_ADAPTERS, NetworkInterface>>();
            int ownCount = 0;
            int usbCount = 0;
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.GetIPProperties().UnicastAddresses.Count == 0)
                {
                    continue;
                }
                ETHERNET_ADAPTERS kind;
                switch (nic.NetworkInterfaceType)
                {
                    case NetworkInterfaceType.Wireless80211:
                        kind = ETHERNET_ADAPTERS.ETHERNET_WIFI_0;
                        break;
                    case NetworkInterfaceType.Ppp:
                        kind = ETHERNET_ADAPTERS.ETHERNET_PPP;
                        break;
                    case NetworkInterfaceType.Ethernet:
                    case NetworkInterfaceType.Ethernet3Megabit:
                    case NetworkInterfaceType.FastEthernetT:
                    case NetworkInterfaceType.FastEthernetFx:
                    case NetworkInterfaceType.GigabitEthernet:
                        if (IsUsbDevice(nic.Name))
                        {
                            kind = usbCount++ == 0 ? ETHERNET_ADAPTERS.ETHERNET_EXTERNAL : ETHERNET_ADAPTERS.ETHERNET_EXTERNAL1;
                        }
                        else
                        {
                            kind = ownCount++ == 0 ? ETHERNET_ADAPTERS.ETHERNET_ONBOARD_0 : ETHERNET_ADAPTERS.ETHERNET_ONBOARD_1;
                        }
                        break;
                    default:
                        continue;
                }
                adapters.Add(new KeyValuePair<ETHERNET_ADAPTERS, NetworkInterface>(kind, nic));
            }
            return adapters;
        }

        /// <summary>
        /// The first adapter listed under the value, or null.
        /// </summary>
        internal static NetworkInterface Find(ETHERNET_ADAPTERS adapter)
        {
            foreach (KeyValuePair<ETHERNET_ADAPTERS, NetworkInterface> entry in List())
            {
                if (entry.Key == adapter)
                {
                    return entry.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Whether the address lies in the network of one of the adapter's addresses: the IPv4
        /// mask, or the /64 prefix for IPv6 (Mono does not report IPv6 prefix lengths).
        /// </summary>
        internal static bool IsOnNetworkOf(IPAddress address, UnicastIPAddressInformation unicast)
        {
            if (address.AddressFamily != unicast.Address.AddressFamily)
            {
                return false;
            }
            byte[] a = address.GetAddressBytes();
            byte[] b = unicast.Address.GetAddressBytes();
            byte[] mask = address.AddressFamily == AddressFamily.InterNetwork ? unicast.IPv4Mask.GetAddressBytes() : null;
            for (int i = 0; i < a.Length; i++)
            {
                byte m = mask != null ? mask[i] : (byte)(i < 8 ? 0xFF : 0);
                if ((a[i] & m) != (b[i] & m))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool IsUsbDevice(string interfaceName)
        {
            // Linux lists each interface in sysfs; a USB adapter's device is a usb_interface.
            string uevent = Path.Combine("/sys/class/net", interfaceName, "device/uevent");
            return File.Exists(uevent) && File.ReadAllText(uevent).Contains("usb");
        }
    }
}
