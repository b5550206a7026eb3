// Stand-in for Crestron.Networking.HostNameSupport of the platform SDK: host name lookup through
// the DNS server. Lookups come in a later issue.
using System;
using System.Net;

namespace Crestron.Networking
{
    public static class HostNameSupport
    {
        public static IPAddress ResolveHostNameViaDNSServer(string hostName, bool showExtra)
        {
            throw new NotImplementedException("dns: later issue");
        }
    }
}
