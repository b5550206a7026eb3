// Stand-in for the control system around one S+ program: the logic engine at the other end of
// the two message queues, and the console. It reads the program's standard input one line at a
// time and prints every output change, as the README describes:
//   <symbol> d|a|s|p <join> <value>   sets a digital, analog or string input, or a parameter
//   <symbol> r <join> <target> <time>  ramps an analog input to target in time (1/100 s)
//   pause | resume                    sends that logic status
//   link down|up <adapter>            that adapter's link goes down or up (an ETHERNET_ADAPTERS
//                                     name or number)
//   stop (or end of input)            logic status STOPPED, then the program-stopping event
//   system <event>                    the system manager reports a system event (eSystemEventType)
//   syslog changed|connected|disconnected  the remote syslog service signals that event, then
//                                     the syslog status it leaves is printed
//   anything else                     a console command, e.g. "SPLUSTASKS"
// Joins are 1-based on the lines and 0-based in the messages. String values take the escapes
// \r \n \t \\ and \xHH. The message layout is the manager's (SplusManager.Start.cs).
// What it holds answers the queries: an input is defined once a line has set it, an output once
// a module (or a ramp) has driven it, a parameter once a p line has given it; a parameter's value
// serves an integer parameter when it is a number (else a type mismatch) and a string one as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using Crestron.Console;

namespace Crestron.Infrastructure
{
    internal static partial class LogicEngineStandIn
    {
        public const string ToLogicQueuePrefix = "SPLUS_TO_LOGIC_";
        private const int TypeSignal = 1, TypeQuery = 2, TypeQueryResponse = 3, TypeLogicStatus = 4;
        private const int SymbolOffset = 8, SignalTypeOffset = 12, JoinOffset = 16, ValueOffset = 20;
        private const int QueryTypeOffset = 24, EncodingOffset = 28, StringLengthOffset = 32, DataOffset = 68;
        // SignalType_e and the query and logic status values of the S+ library.
        private const int Digital = 0, Analog = 1, Serial = 2, IntegerParameter = 3, StringParameter = 4, AnalogOutput = 6, CresnetPacket = 8;
        private const int QueryCurrentValue = 0, QueryInputDefined = 1, QueryOutputDefined = 2, QueryEndOfQuery = 3, QueryEndOfQueryResponse = 4;
        private const int StatusInitialized = 0, StatusPaused = 1, StatusResumed = 2, StatusStopped = 3;
        private const int ErrorIndexNotDefined = -1, ErrorTypeMismatch = -2;

        private static CresMsgQ s_fromLogic, s_toLogic;
        private static bool s_started;
        private static string s_appNumber;
        private static readonly CresMsgQMessage s_message = new CresMsgQMessage(65536);
        // What the logic engine holds: inputs set by lines, outputs driven by modules, parameters.
        private static readonly Dictionary<string, object> s_held = new Dictionary<string, object>();

        public static void Start(string appNumber)
        {
            if (s_started)
                return;
            s_started = true;
            s_appNumber = appNumber;
            s_fromLogic = new CresMsgQ("SPLUS_FROM_LOGIC_" + appNumber, 1000, 65536);
            s_toLogic = new CresMsgQ(ToLogicQueuePrefix + appNumber, 1000, 65536);
            s_toLogic.DataOnQueueChanged += (sender, e) => ReadFromManager();
            SendStatus(StatusInitialized);
            new Thread(ReadInput) { IsBackground = true, Name = "LogicEngineStandIn" }.Start();
        }

        private static void ReadInput()
        {
            string line;
            while ((line = System.Console.In.ReadLine()) != null)
            {
                string text = line.Trim();
                try
                {
                    if (text.Length == 0)
                        continue;
                    if (text.Equals("stop", StringComparison.OrdinalIgnoreCase))
                        break;
                    if (text.Equals("pause", StringComparison.OrdinalIgnoreCase))
                        SendStatus(StatusPaused);
                    else if (text.Equals("resume", StringComparison.OrdinalIgnoreCase))
                        SendStatus(StatusResumed);
                    else if (text.StartsWith("system ", StringComparison.OrdinalIgnoreCase))
                        WatchDogInterface.RaiseSystemEvent((Crestron.SimplSharp.eSystemEventType)Enum.Parse(typeof(Crestron.SimplSharp.eSystemEventType), text.Substring(7).Trim(), true));
                    else if (text.StartsWith("syslog ", StringComparison.OrdinalIgnoreCase))
                        RaiseSyslogEvent(text.Substring(7).Trim().ToLowerInvariant());
                    else if (text.StartsWith("link ", StringComparison.OrdinalIgnoreCase))
                        RaiseLink(text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                    else if (char.IsDigit(text[0]))
                        SetInput(text);
                    else
                        ConsoleServiceCEClient.TypeCommand(text);
                }
                catch (Exception e)
                {
                    ConsoleServiceInterface.PrintLine("ERROR: " + line + ": " + e.Message);
                }
            }
            SendStatus(StatusStopped);
            IntPtr stopping = NativeInterop.CoreDLL.CreateEvent(IntPtr.Zero, true, false, "SPLUS_PROGRAM_STOPPING_" + s_appNumber);
            NativeInterop.CoreDLL.SetEvent(stopping);
        }

        private static void RaiseSyslogEvent(string which)
        {
            string name = which == "changed" ? "__REMOTESYSLOG__CHANGESTATE__EVENT__" : which == "connected" ? "_RSYSLOGGER_SERVER_CONNECTED_"
                : which == "disconnected" ? "_RSYSLOGGER_SERVER_DISCONNECTED_" : null;
            if (name == null)
                throw new FormatException("unknown syslog event " + which);
            // The events are manual-reset: the service signals one, lets the program see it, and
            // resets it.
            IntPtr handle = NativeInterop.CoreDLL.CreateEvent(IntPtr.Zero, true, false, name);
            NativeInterop.CoreDLL.SetEvent(handle);
            Thread.Sleep(50);
            NativeInterop.CoreDLL.ResetEvent(handle);
            NativeInterop.CoreDLL.CloseHandle(handle);
            Thread.Sleep(20);
            ConsoleServiceInterface.PrintLine(string.Format("SYSLOG enabled={0} connected={1}",
                Crestron.SimplSharp.InitialParametersClass.RemoteSyslogEnabled, Crestron.SimplSharp.InitialParametersClass.RemoteSyslogConnected));
        }

        private static void RaiseLink(string[] words)
        {
            string state = words.Length == 3 ? words[1].ToLowerInvariant() : null;
            if (state != "down" && state != "up")
                throw new FormatException("expected link down|up <adapter>");
            EthernetCommandUtilityNativeInterface.RaiseLinkStatusChange((EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS)Enum.Parse(typeof(EthernetCommandUtilityNativeInterface.ETHERNET_ADAPTERS), words[2], true), state == "up");
        }

        private static void SetInput(string text)
        {
            string[] fields = text.Split(new char[] { ' ' }, 4);
            uint symbol = uint.Parse(fields[0]);
            uint join = uint.Parse(fields[2]) - 1;
            string value = fields.Length > 3 ? fields[3] : string.Empty;
            switch (fields[1].ToLowerInvariant())
            {
                case "d":
                case "a":
                    int number = int.Parse(value, CultureInfo.InvariantCulture);
                    int type = fields[1] == "d" ? Digital : Analog;
                    Hold(symbol, type, join, number);
                    Send(Message(TypeSignal, symbol, type, join, type == Digital ? (number != 0 ? 1 : 0) : (ushort)number, null));
                    break;
                case "s":
                    string decoded = Unescape(value);
                    Hold(symbol, Serial, join, decoded);
                    Send(Message(TypeSignal, symbol, Serial, join, decoded.Length, decoded));
                    break;
                case "p":
                    Hold(symbol, StringParameter, join, Unescape(value));
                    break;
                case "r":
                    RampInput(symbol, join, value.Split(' '));
                    break;
                default:
                    throw new FormatException("unknown signal kind " + fields[1]);
            }
        }

        private static void ReadFromManager()
        {
            lock (s_message)
            {
                while (s_toLogic.ReadMessage(s_message))
                {
                    byte[] data = s_message.Data;
                    int type = BitConverter.ToInt32(data, 4);
                    uint symbol = BitConverter.ToUInt32(data, SymbolOffset);
                    int signalType = BitConverter.ToInt32(data, SignalTypeOffset);
                    uint join = BitConverter.ToUInt32(data, JoinOffset);
                    int value = BitConverter.ToInt32(data, ValueOffset);
                    if (type == TypeSignal)
                        OutputChanged(symbol, signalType, join, value, data, s_message.Length);
                    else if (type == TypeQuery)
                        Answer(symbol, signalType, join, BitConverter.ToInt32(data, QueryTypeOffset), data);
                }
            }
        }

        private static void OutputChanged(uint symbol, int signalType, uint join, int value, byte[] data, int length)
        {
            string shown;
            if (length > DataOffset || signalType == Serial || signalType == CresnetPacket)
            {
                Encoding encoding = BitConverter.ToInt32(data, EncodingOffset) == 2 ? Encoding.Unicode : Encoding.GetEncoding(28591);
                string text = encoding.GetString(data, DataOffset, Math.Min(BitConverter.ToInt32(data, StringLengthOffset), length - DataOffset));
                Hold(symbol, signalType, join, text, true);
                shown = Escape(text);
            }
            else
            {
                Hold(symbol, signalType, join, value, true);
                shown = value.ToString(CultureInfo.InvariantCulture);
            }
            string kind = signalType == Digital ? "d" : signalType == Analog ? "a" : signalType == CresnetPacket ? "c" : "s";
            ConsoleServiceInterface.PrintLine(string.Format("OUT {0} {1} {2} {3}", symbol, kind, join + 1, shown));
        }

        /// <summary>
        /// Answers a module's query from what this logic engine holds.
        /// </summary>
        private static void Answer(uint symbol, int signalType, uint join, int queryType, byte[] data)
        {
            object held;
            string text = null;
            int value = 0;
            switch (queryType)
            {
                case QueryEndOfQuery:
                    queryType = QueryEndOfQueryResponse;
                    break;
                case QueryInputDefined:
                case QueryOutputDefined:
                    lock (s_held)
                        value = s_held.ContainsKey(Key(symbol, signalType, join, queryType == QueryOutputDefined)) ? 1 : 0;
                    break;
                case QueryCurrentValue:
                    bool found;
                    lock (s_held)
                        found = s_held.TryGetValue(Key(symbol, signalType, join, signalType == AnalogOutput), out held);
                    uint number;
                    if (!found)
                        value = signalType == AnalogOutput ? 0 : ErrorIndexNotDefined;
                    else if (signalType == IntegerParameter)
                        value = uint.TryParse((string)held, out number) ? (int)number : ErrorTypeMismatch;
                    else if (held is string)
                        text = (string)held;
                    else
                        value = (int)held;
                    break;
                default:
                    AnswerRamp(symbol, signalType, join, queryType, data);
                    return;
            }
            Send(Message(TypeQueryResponse, symbol, signalType, join, value, text, queryType));
        }

        private static void SendStatus(int status)
        {
            Send(Message(TypeLogicStatus, 0, 0, 0, status, null));
        }

        private static void Send(byte[] message)
        {
            if (!s_fromLogic.WriteMessage(message, message.Length))
                ConsoleServiceInterface.PrintLine("ERROR: queue from logic is full");
        }

        private static byte[] Message(int type, uint symbol, int signalType, uint join, int value, string text, int queryType = 0, byte[] data = null)
        {
            byte[] payload = data ?? (text == null ? new byte[0] : Encoding.GetEncoding(28591).GetBytes(text));
            byte[] message = new byte[text == null && data == null && type != TypeQueryResponse ? 24 : DataOffset + payload.Length];
            int[] header = { message.Length, type, (int)symbol, signalType, (int)join, value };
            for (int i = 0; i < header.Length; i++)
                Buffer.BlockCopy(BitConverter.GetBytes(header[i]), 0, message, i * 4, 4);
            if (message.Length > 24)
            {
                Buffer.BlockCopy(BitConverter.GetBytes(queryType), 0, message, QueryTypeOffset, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(1), 0, message, EncodingOffset, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(payload.Length), 0, message, StringLengthOffset, 4);
                Buffer.BlockCopy(payload, 0, message, DataOffset, payload.Length);
            }
            return message;
        }

        private static string Key(uint symbol, int signalType, uint join, bool output)
        {
            return (output ? "out/" : "in/") + symbol + "/" + (signalType == AnalogOutput ? Analog : signalType == IntegerParameter ? StringParameter : signalType) + "/" + join;
        }

        private static void Hold(uint symbol, int signalType, uint join, object value, bool output = false)
        {
            lock (s_held)
            {
                s_held[Key(symbol, signalType, join, output)] = value;
            }
        }

        internal static string Unescape(string text)
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] != '\\' || i + 1 == text.Length)
                {
                    result.Append(text[i]);
                    continue;
                }
                char next = text[++i];
                if (next == 'x' && i + 2 < text.Length)
                {
                    result.Append((char)Convert.ToInt32(text.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                {
                    result.Append(next == 'r' ? '\r' : next == 'n' ? '\n' : next == 't' ? '\t' : next);
                }
            }
            return result.ToString();
        }

        internal static string Escape(string text)
        {
            StringBuilder result = new StringBuilder();
            foreach (char c in text)
            {
                if (c == '\\')
                    result.Append("\\\\");
                else if (c == '\r')
                    result.Append("\\r");
                else if (c == '\n')
                    result.Append("\\n");
                else if (c < 0x20 || c > 0x7e)
                    result.AppendFormat("\\x{0:x2}", (int)c & 0xff);
                else
                    result.Append(c);
            }
            return result.ToString();
        }
    }
}
