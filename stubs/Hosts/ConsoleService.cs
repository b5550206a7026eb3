// Stand-in for the console service of the control system (Crestron.Console): commands typed at
// the console come from the program's standard input (LogicEngineStandIn reads it) and every
// reply line is printed to standard output.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Crestron.Infrastructure;

namespace Crestron.Console
{
    public enum CONSOLE_SERVICE_DATA_TYPE
    {
        CONSOLE_SERVICE_DATA_TYPE_UNDEFINED = 0,
        CONSOLE_SERVICE_DATA_TYPE_TEXT = 1,
        STDOUT = 2,
        LE = 3,
    }

    public delegate void ConsoleCommandFunction(uint param, uint transId, string cmd);

    public class CommandWithCallback
    {
        public string name;
        public ConsoleCommandFunction function;
        public uint param;

        public CommandWithCallback(string name, ConsoleCommandFunction function, uint param)
        {
            this.name = name;
            this.function = function;
            this.param = param;
        }
    }

    /// <summary>
    /// A program's table of console commands; the position of a command is its command ID.
    /// </summary>
    public class CommandProcessor
    {
        public ArrayList commands = new ArrayList();
    }

    public static class ConsoleCommandProcessorConstants
    {
        public const int ExternalCommandMaxBufferSize = 4096;
    }

    public class ConsoleServiceCEClient
    {
        private class ReceivedCommand
        {
            public uint CmdId, Param, TransId;
            public string Arguments;
        }

        private static readonly object s_lock = new object();
        private static CommandProcessor s_processor;
        private static BlockingCollection<ReceivedCommand> s_received = new BlockingCollection<ReceivedCommand>();
        private static uint s_lastTransId;

        public ErrorLogger ErrLog = new ErrorLogger();

        public bool RegisterCmdProcessorWithInstance(ref CommandProcessor processor)
        {
            lock (s_lock)
            {
                s_processor = processor;
            }
            return true;
        }

        public void UnregisterCmdProcessorWithInstance(ref CommandProcessor processor)
        {
            lock (s_lock)
            {
                if (s_processor == processor)
                    s_processor = null;
            }
        }

        /// <summary>
        /// Blocks until a command for this program arrives; false once the processor is gone.
        /// </summary>
        public bool ReceiveMessageFromConsoleService(StringBuilder buffer, ref CONSOLE_SERVICE_DATA_TYPE dataType, ref uint param, ref uint cmdId, ref uint transId, ref uint serviceId)
        {
            ReceivedCommand command;
            while (!s_received.TryTake(out command, 200))
            {
                lock (s_lock)
                {
                    if (s_processor == null)
                        return false;
                }
            }
            buffer.Length = 0;
            buffer.Append(command.Arguments);
            dataType = CONSOLE_SERVICE_DATA_TYPE.CONSOLE_SERVICE_DATA_TYPE_TEXT;
            param = command.Param;
            cmdId = command.CmdId;
            transId = command.TransId;
            serviceId = 0;
            return true;
        }

        /// <summary>
        /// A console line "NAME[:program#] arguments": finds the command by name, ignoring case,
        /// and queues it for the program. An unknown name prints an error.
        /// </summary>
        internal static void TypeCommand(string line)
        {
            string text = line.Trim();
            int space = text.IndexOf(' ');
            string name = space < 0 ? text : text.Substring(0, space);
            string arguments = space < 0 ? string.Empty : text.Substring(space + 1).Trim();
            int colon = name.IndexOf(':');
            if (colon >= 0)
                name = name.Substring(0, colon);
            lock (s_lock)
            {
                for (int i = 0; s_processor != null && i < s_processor.commands.Count; i++)
                {
                    CommandWithCallback command = (CommandWithCallback)s_processor.commands[i];
                    if (string.Equals(command.name, name, StringComparison.OrdinalIgnoreCase))
                    {
                        s_received.Add(new ReceivedCommand { CmdId = (uint)i, Param = command.param, TransId = ++s_lastTransId, Arguments = arguments });
                        return;
                    }
                }
            }
            ConsoleServiceInterface.PrintLine("ERROR: Bad or Incomplete Command: " + name);
        }

        /// <summary>
        /// Sends a command to the control system's own console and waits up to timeout ms for its
        /// answer (0: do not wait). The host name commands are answered here from the name
        /// service: "RSLVHOSTNAME h" with "Resolve Success. address", "TESTDNS h" with
        /// "Address = address", or a line without dots when h does not resolve.
        /// </summary>
        public bool SendCommandToControlSystem(string command, uint timeout, StringBuilder response)
        {
            string[] words = command.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            ConsoleServiceInterface.PrintLine("CPU " + command.Trim());
            if (words.Length == 2 && (words[0].ToUpperInvariant() == "RSLVHOSTNAME" || words[0].ToUpperInvariant() == "TESTDNS"))
            {
                IPAddress address = Crestron.Networking.HostNameSupport.ResolveHostNameViaDNSServer(words[1], false);
                if (address == null)
                    response.Append("ERROR: Unable to resolve host name\r\n");
                else
                    response.Append(words[0].ToUpperInvariant() == "TESTDNS" ? "Address = " : "Resolve Success. ").Append(address).Append("\r\n");
            }
            return true;
        }
    }

    public static class ConsoleServiceInterface
    {
        private static readonly Dictionary<uint, StringBuilder> s_pending = new Dictionary<uint, StringBuilder>();

        /// <summary>
        /// Adds text to the reply of a transaction; each complete line prints, and moreToFollow 0
        /// ends the reply and prints what is left of it.
        /// </summary>
        public static void SendMessageToConsoleService(string message, CONSOLE_SERVICE_DATA_TYPE dataType, uint transactionId, int moreToFollow)
        {
            lock (s_pending)
            {
                StringBuilder pending;
                if (!s_pending.TryGetValue(transactionId, out pending))
                    s_pending[transactionId] = pending = new StringBuilder();
                pending.Append(message);
                string text = pending.ToString();
                int end = text.LastIndexOf('\n');
                if (moreToFollow == 0)
                    end = text.Length - 1;
                if (end >= 0)
                {
                    foreach (string line in text.Substring(0, end + 1).Split('\n'))
                    {
                        if (line.TrimEnd('\r').Length > 0)
                            PrintLine(line.TrimEnd('\r'));
                    }
                    pending.Remove(0, end + 1);
                }
                if (moreToFollow == 0)
                    s_pending.Remove(transactionId);
            }
        }

        internal static void PrintLine(string line)
        {
            System.Console.Out.WriteLine(line);
            System.Console.Out.Flush();
        }
    }
}
