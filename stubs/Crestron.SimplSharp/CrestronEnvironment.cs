// Stand-in for Crestron.SimplSharp.CrestronEnvironment of the platform SDK: the host's clock.
using System;

namespace Crestron.SimplSharp
{
    public static class CrestronEnvironment
    {
        public static DateTime GetLocalTime()
        {
            return DateTime.Now;
        }
    }
}
