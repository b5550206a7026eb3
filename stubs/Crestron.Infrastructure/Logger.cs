// Stand-in for Crestron.Infrastructure.Logger of the platform SDK: each entry is one line on the
// process's standard output, such as "Logger Error: ...". Nothing else is kept.
using System;

namespace Crestron.Infrastructure
{
    public static class Logger
    {
        public static void Info(string message)
        {
            Write("Info", message);
        }

        public static void Notice(string message)
        {
            Write("Notice", message);
        }

        public static void Warn(string message)
        {
            Write("Warn", message);
        }

        public static void Error(string message)
        {
            Write("Error", message);
        }

        public static void Exception(string message, Exception e)
        {
            Write("Exception", (message ?? string.Empty).TrimEnd('\r', '\n') + " " + (e == null ? string.Empty : e.GetType().FullName + ": " + e.Message));
        }

        private static void Write(string kind, string message)
        {
            System.Console.Out.WriteLine("Logger " + kind + ": " + (message ?? string.Empty).TrimEnd('\r', '\n'));
        }
    }
}
