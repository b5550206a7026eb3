// Stand-in for Crestron.Infrastructure.AuthenticationInterface of the platform SDK: the list of
// client addresses the processor's authentication has blocked. This host has no authentication
// service: the list is the addresses in SPLUS_BLOCKED_IPS (separated by spaces or commas), each
// blocked for good.
using System;
using System.Net;

namespace Crestron.Infrastructure
{
    public static class AuthenticationInterface
    {
        public static bool FindBlockedIp(string ipAddress, out long timeBlockEnded, out bool isPermanent)
        {
            timeBlockEnded = 0;
            isPermanent = false;
            IPAddress address;
            if (!IPAddress.TryParse(ipAddress, out address))
            {
                return false;
            }
            foreach (string entry in (Environment.GetEnvironmentVariable("SPLUS_BLOCKED_IPS") ?? string.Empty).Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                IPAddress blocked;
                if (IPAddress.TryParse(entry, out blocked) && blocked.Equals(address))
                {
                    isPermanent = true;
                    return true;
                }
            }
            return false;
        }
    }
}
