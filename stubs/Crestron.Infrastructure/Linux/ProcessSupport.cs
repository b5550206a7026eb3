// Stand-in for Crestron.Infrastructure.Linux.ProcessSupport of the platform SDK: process set-up
// on Linux. The process name is kept; the standard streams are made to flush on every write.
using System;
using System.IO;

namespace Crestron.Infrastructure.Linux
{
    public static class ProcessSupport
    {
        private static string s_processName;

        public static void SetProcessName(string name)
        {
            s_processName = name;
        }

        public static void UnbufferStreams(bool stdout, bool stderr)
        {
            if (stdout)
            {
                System.Console.SetOut(new StreamWriter(System.Console.OpenStandardOutput()) { AutoFlush = true });
            }
            if (stderr)
            {
                System.Console.SetError(new StreamWriter(System.Console.OpenStandardError()) { AutoFlush = true });
            }
        }
    }
}
