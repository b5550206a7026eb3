/*
 * Sets up one string input and one string output, a resolver, and a TCP client, a TCP server and a
 * UDP socket with 1024-byte buffers. The same four socket events on all three sockets are hooked
 * through Handler, so each event prints "<socket> <event>" on the output. A change on the command
 * input runs CMD_OnChange_0, which splits the text on spaces and takes the first word as the
 * command and the second and third as address and port. It then calls the matching socket method
 * and prints that method's return value. The hold field is read by every receive handler and set
 * only by the command handler.
 */
using System;
using System.Text;
using Crestron.Logos.SplusObjects;
using Crestron.SimplSharp;

namespace SplusManager.Tests
{
    /// <summary>
    /// A module with a TCP client, a TCP server and a UDP socket. String input 1 takes one command
    /// a change ("client addr port", "clientsend text", "clientclose", "listen addr port",
    /// "serversend text", "serverclose", "udp addr port", "udpsend text", "resolve name",
    /// "mail server port from to attachment", "hold" and "release" of the client's received data);
    /// string output 1 reports each result and socket event as "&lt;socket&gt; &lt;what&gt; &lt;value&gt;".
    /// </summary>
    public class NetworkJobModule : SplusObject
    {
        private StringInput CMD;
        private StringOutput LOG;
        /// <summary>
        /// A plain SocketInfo that is used only for its ResolveHostName method, both by the resolve
        /// command and through InitialParametersClass.
        /// </summary>
        private SocketInfo RESOLVER;
        private SplusTcpClient CLIENT;
        private SplusTcpServer SERVER;
        private SplusUdpSocket UDP;
        /// <summary>
        /// While this is true, receive handlers leave the socket's buffer as it is, so each later
        /// receive event prints the earlier data again together with the new data.
        /// </summary>
        private bool hold;

        public NetworkJobModule(string InstanceName, string ReferenceID, CrestronStringEncoding nEncodingType) : base(InstanceName, ReferenceID, nEncodingType) { }

        public override void LogosSplusInitialize()
        {
            RESOLVER = new SocketInfo(1, this);
            InitialParametersClass.ResolveHostName = RESOLVER.ResolveHostName;
            CMD = new StringInput(0, 256, this);
            m_StringInputList.Add(0, CMD);
            LOG = new StringOutput(0, this);
            m_StringOutputList.Add(0, LOG);
            CLIENT = new SplusTcpClient(1024, this);
            SERVER = new SplusTcpServer(1024, this);
            UDP = new SplusUdpSocket(1024, this);
            // The name in each pair becomes the first word of every line that socket prints, and
            // the cast lets all three socket types share one array.
            foreach (var socket in new Tuple<string, SocketInfo>[] { Tuple.Create("client", (SocketInfo)CLIENT), Tuple.Create("server", (SocketInfo)SERVER), Tuple.Create("udp", (SocketInfo)UDP) })
            {
                socket.Item2.OnSocketConnect.Add(Handler(socket.Item1, e => "connect"));
                socket.Item2.OnSocketDisconnect.Add(Handler(socket.Item1, e => "disconnect"));
                socket.Item2.OnSocketStatus.Add(Handler(socket.Item1, e => "status " + e.SocketStatus));
                // The text is read before the buffer is cleared, so it holds everything the buffer
                // had, including data kept while hold was set.
                socket.Item2.OnSocketReceive.Add(Handler(socket.Item1, e => { string text = "rx " + e.SocketRxBuf.ToString(); if (!hold) e.SocketRxBuf.ClearBuffer(); return text; }));
            }
            CMD.OnSerialChange.Add(new InputChangeHandlerWrapper(CMD_OnChange_0, false));
        }

        /// <summary>
        /// Wraps a text function as a socket event handler: it runs the thread start code, prints
        /// the socket name and the text, sends any exception to ObjectCatchHandler, and runs
        /// ObjectFinallyHandler in every case.
        /// </summary>
        private SocketHandlerWrapper Handler(string socket, Func<SocketEventInfo, string> what)
        {
            return new SocketHandlerWrapper(__Info__ =>
            {
                SocketEventInfo __SocketInfo__ = (SocketEventInfo)__Info__;
                try
                {
                    SplusThreadStartCode(__SocketInfo__);
                    LOG.UpdateValue(socket + " " + what(__SocketInfo__));
                }
                catch (Exception e) { ObjectCatchHandler(e); }
                finally { ObjectFinallyHandler(__SocketInfo__); }
                return this;
            });
        }

        private object CMD_OnChange_0(object __EventInfo__)
        {
            SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusThreadStartCode(__SignalEventArg__);
                string[] w = CMD.ToString().Split(' ');
                // text is everything after the first word, trimmed. For example, "clientsend hello
                // test" gives text "hello test" and address "hello", and a single-word command
                // gives an empty address.
                CrestronString text = CMD.ToString().Substring(w[0].Length).Trim(), address = w.Length > 1 ? w[1] : "";
                int port = 0;
                // port stays 0 when there is no third word, and TryParse also leaves it 0 when
                // that word is not a number.
                if (w.Length > 2)
                    int.TryParse(w[2], out port);
                switch (w[0])
                {
                    case "client": LOG.UpdateValue("client rc " + CLIENT.Connect(address, port, false)); break;
                    case "clientsend": LOG.UpdateValue("client send " + CLIENT.Send(text)); break;
                    case "clientclose": LOG.UpdateValue("client close " + CLIENT.Disconnect()); break;
                    case "listen": LOG.UpdateValue("server rc " + SERVER.StartListening(address, port)); break;
                    case "serversend": LOG.UpdateValue("server send " + SERVER.Send(text)); break;
                    case "serverclose": LOG.UpdateValue("server close " + SERVER.StopListening()); break;
                    case "udp": LOG.UpdateValue("udp rc " + UDP.Enable(address, port)); break;
                    case "udpsend": LOG.UpdateValue("udp send " + UDP.Send(text)); break;
                    case "hold": hold = true; LOG.UpdateValue("client hold"); break;
                    // Release clears the client's buffer and prints nothing; the next line the
                    // test expects is a new receive of the data that was waiting.
                    case "release": hold = false; CLIENT.SocketRxBuf.ClearBuffer(); break;
                    case "resolve":
                        StringBuilder resolved = new StringBuilder();
                        // The name comes straight from the second word, and resolved is filled
                        // only by the call, so the line ends with the address text after the True
                        // or False result.
                        LOG.UpdateValue("resolve " + RESOLVER.ResolveHostName(w[1], ref resolved) + " " + resolved);
                        break;
                    case "mail":
                        // This command needs all six words: w[3] is the sender, w[4] the recipient
                        // and w[5] the attachment path, and the port is cast to ushort.
                        LOG.UpdateValue("mail rc " + SendMailAdvance(address, (ushort)port, "", "", w[3], w[4], "", "Test mail", "Hello\r\n", 1, w[5]));
                        break;
                }
            }
            catch (Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler(__SignalEventArg__); }
            return this;
        }
    }
}
