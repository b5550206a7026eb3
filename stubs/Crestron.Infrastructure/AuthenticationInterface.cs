// Stand-in for Crestron.Infrastructure.AuthenticationInterface of the platform SDK: the list of
// client addresses the processor's authentication has blocked.
using System;

namespace Crestron.Infrastructure
{
    public static class AuthenticationInterface
    {
        public static bool FindBlockedIp(string ipAddress, out long timeBlockEnded, out bool isPermanent)
        {
            throw new NotImplementedException("sockets: later issue");
        }
    }
}
