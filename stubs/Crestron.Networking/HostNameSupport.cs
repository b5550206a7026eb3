// Stand-in for Crestron.Networking.HostNameSupport of the platform SDK: host name lookup through
// the host's name service (System.Net.Dns).
using System.Net;
using System.Net.Sockets;

namespace Crestron.Networking
{
    public static class HostNameSupport
    {
        /// <summary>
        /// The host's first IPv4 address, else its first address; null when the name does not
        /// resolve.
        /// </summary>
        public static IPAddress ResolveHostNameViaDNSServer(string hostName, bool showExtra)
        {
            IPAddress[] addresses;
            try
            {
                addresses = Dns.GetHostAddresses(hostName);
            }
            catch (SocketException)
            {
                return null;
            }
            foreach (IPAddress address in addresses)
            {
                if (address.AddressFamily == AddressFamily.InterNetwork)
                {
                    return address;
                }
            }
            return addresses.Length > 0 ? addresses[0] : null;
        }
    }
}
