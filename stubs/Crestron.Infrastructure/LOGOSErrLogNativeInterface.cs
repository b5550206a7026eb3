// Stand-in for Crestron.Infrastructure.LOGOSErrLogNativeInterface of the platform SDK: the
// native error log of a program. Each entry is one line on the process's standard output,
// such as "App 05 warning: ...".
using System;

namespace Crestron.Infrastructure
{
    public static class LOGOSErrLogNativeInterface
    {
        public static void CrestronLogWarningEx(uint appNumber, string message)
        {
            Write(appNumber, "warning", message);
        }

        public static void CrestronLogErrorEx(uint appNumber, string message)
        {
            Write(appNumber, "error", message);
        }

        private static void Write(uint appNumber, string kind, string message)
        {
            System.Console.Out.WriteLine(string.Format("App {0:D2} {1}: {2}", appNumber, kind, (message ?? string.Empty).TrimEnd('\r', '\n')));
        }
    }
}
