// Stand-in for Crestron.SimplSharp.ErrorLog of the platform SDK: each entry is one line on
// the process's standard output, "ErrorLog Notice: ..." or "ErrorLog Error: ...".
using System;

namespace Crestron.SimplSharp
{
    public static class ErrorLog
    {
        public static void Notice(string format, params object[] args)
        {
            Write("Notice", format, args);
        }

        public static void Error(string format, params object[] args)
        {
            Write("Error", format, args);
        }

        private static void Write(string kind, string format, object[] args)
        {
            // Callers often pass text that is already formatted, so it is formatted only when
            // arguments come with it.
            string text = (args == null || args.Length == 0) ? format : string.Format(format, args);
            System.Console.Out.WriteLine("ErrorLog " + kind + ": " + (text ?? string.Empty).TrimEnd('\r', '\n'));
        }
    }
}
