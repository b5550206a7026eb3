// Stand-in for Crestron.SimplSharp.IPAddressExtensions of the platform SDK: comparisons of
// System.Net.IPAddress values, treating an IPv4-mapped IPv6 address as its IPv4 address.
using System.Collections.Generic;
using System.Net;

namespace Crestron.SimplSharp
{
    /// <summary>
    /// Compares IPAddress values after turning IPv4-mapped IPv6 addresses into IPv4, so a mapped
    /// address and its IPv4 form count as equal.
    /// </summary>
    public static class IPAddressExtensions
    {
        public static bool IsAny(this IPAddress address)
        {
            IPAddress plain = Unmap(address);
            return plain.Equals(IPAddress.Any) || plain.Equals(IPAddress.IPv6Any);
        }

        public static bool IsLoopback(this IPAddress address)
        {
            return IPAddress.IsLoopback(Unmap(address));
        }

        public static bool IsEqualTo(this IPAddress address, IPAddress other)
        {
            return other != null && Unmap(address).Equals(Unmap(other));
        }

        public static bool IsPartOf(this IPAddress address, List<IPAddress> addresses)
        {
            if (addresses == null)
            {
                return false;
            }
            foreach (IPAddress candidate in addresses)
            {
                if (address.IsEqualTo(candidate))
                {
                    return true;
                }
            }
            return false;
        }

        private static IPAddress Unmap(IPAddress address)
        {
            return address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address;
        }
    }
}
