// Stand-in for Crestron.SimplSharp.MiscUtils of the platform SDK: process environment access.
using System;

namespace Crestron.SimplSharp
{
    public static class MiscUtils
    {
        /// <summary>
        /// The variable's value, or null when it is not set.
        /// </summary>
        public static string ReadEnvironmentVariable(string name)
        {
            return Environment.GetEnvironmentVariable(name);
        }
    }
}
