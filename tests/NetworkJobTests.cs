/*
 * Each test starts SplusManager.exe with one NetworkJobModule instance numbered 9 and drives it
 * with "9 s 1 <command>" lines. The test itself plays the other end on loopback with TcpListener,
 * TcpClient, UdpClient or a small SMTP loop. The OS picks the ports: Listen binds to port 0, and
 * FreePort reads the chosen port and releases it so the module can bind to it. Checks run on both
 * sides, on the module's "OUT 9 s 1 ..." lines through WaitFor and on what the peer reads or
 * accepts.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace SplusManager.Tests
{
    /// <summary>
    /// The network jobs of the library, run through NetworkJobModule in the real SplusManager.exe
    /// against peers this test runs on loopback.
    /// </summary>
    public class NetworkJobTests
    {
        private static ProgramRun Start()
        {
            // The single instance line gives the instance number 9, the assembly, the module class
            // and two more fields, and it becomes the program's instances.txt.
            return new ProgramRun(ProgramRun.MakeProgram("Net01", "9 SplusManager.Tests.dll SplusManager.Tests.NetworkJobModule N-9 NET"));
        }

        private static TcpListener Listen()
        {
            // Port 0 lets the OS choose any free loopback port, and Port reads it back after
            // Start.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            return listener;
        }

        private static int Port(TcpListener listener)
        {
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private static int FreePort()
        {
            TcpListener listener = Listen();
            int port = Port(listener);
            listener.Stop();
            return port;
        }

        private static void Write(TcpClient peer, string text)
        {
            // text.Length is used as the byte count, which matches because ASCII encodes each
            // character as one byte.
            peer.GetStream().Write(Encoding.ASCII.GetBytes(text), 0, text.Length);
        }

        private static string Read(TcpClient peer)
        {
            byte[] buffer = new byte[256];
            // A read that waits longer than 10 s throws an IOException, so the test fails instead
            // of hanging.
            peer.ReceiveTimeout = 10000;
            // A single Read returns only what has arrived so far, and the callers compare it with
            // the whole text sent, counting on it arriving in one piece.
            return Encoding.ASCII.GetString(buffer, 0, peer.GetStream().Read(buffer, 0, buffer.Length));
        }

        [Fact]
        public void TcpClientExchangesDataWithAListener()
        {
            TcpListener listener = Listen();
            using (ProgramRun run = Start())
            {
                run.Send("9 s 1 client 127.0.0.1 " + Port(listener));
                // AcceptTcpClient blocks until the module connects, which is why the client
                // command is sent first.
                using (TcpClient peer = listener.AcceptTcpClient())
                {
                    run.WaitFor("OUT 9 s 1 client connect");
                    Write(peer, "hello module");
                    run.WaitFor("OUT 9 s 1 client rx hello module");
                    // Past 80 percent of the 1024-byte buffer, data waits until the module empties it.
                    run.Send("9 s 1 hold");
                    run.WaitFor("OUT 9 s 1 client hold");
                    Write(peer, new string('x', 900));
                    // "xxx" matches the start of the line that carries all 900 characters.
                    run.WaitFor("OUT 9 s 1 client rx xxx");
                    Write(peer, "tail");
                    run.WaitFor("Direct Socket Buffer Full");
                    run.Send("9 s 1 release");
                    // Once release has emptied the buffer, the waiting "tail" arrives as a receive
                    // of its own.
                    run.WaitFor("OUT 9 s 1 client rx tail");
                    run.Send("9 s 1 clientsend hello test");
                    Assert.Equal("hello test", Read(peer));
                }
                // The peer's using block has closed the connection, and the module reports this as
                // client status 4.
                run.WaitFor("OUT 9 s 1 client status 4");
                Assert.Equal(0, run.Stop());
            }
            listener.Stop();
        }

        [Fact]
        public void TcpServerExchangesDataWithAClient()
        {
            int port = FreePort();
            using (ProgramRun run = Start())
            {
                run.Send("9 s 1 listen 127.0.0.1 " + port);
                // The test waits for server status 1 before connecting, so the module is already
                // listening when the peer connects.
                run.WaitFor("OUT 9 s 1 server status 1");
                using (TcpClient peer = new TcpClient("127.0.0.1", port))
                {
                    run.WaitFor("OUT 9 s 1 server connect");
                    Write(peer, "to server");
                    run.WaitFor("OUT 9 s 1 server rx to server");
                    run.Send("9 s 1 serversend from server");
                    Assert.Equal("from server", Read(peer));
                }
                // Disposing the peer closes the connection, which the server reports as a
                // disconnect.
                run.WaitFor("OUT 9 s 1 server disconnect");
                Assert.Equal(0, run.Stop());
            }
        }

        [Fact]
        public void ClosedTcpServerStaysClosedWhenTheLinkComesBack()
        {
            int port = FreePort();
            using (ProgramRun run = Start())
            {
                run.Send("9 s 1 listen 127.0.0.1 " + port);
                run.WaitFor("OUT 9 s 1 server status 1");
                run.Send("9 s 1 serverclose");
                run.WaitFor("OUT 9 s 1 server close 0");
                // A server on loopback counts as NO_ADAPTERS.
                run.Send("link down NO_ADAPTERS");
                run.WaitFor("OUT 9 s 1 server status 9");
                run.Send("link up NO_ADAPTERS");
                run.WaitFor("OUT 9 s 1 server status 0");
                // The TcpClient constructor connects at once and throws SocketException when
                // refused, which shows the server did not start listening again after the link
                // came back.
                Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", port));
                Assert.Equal(0, run.Stop());
            }
        }

        [Fact]
        public void UdpSocketExchangesDatagrams()
        {
            int port = FreePort();
            using (ProgramRun run = Start())
            using (UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                run.Send("9 s 1 udp 127.0.0.1 " + port);
                // Status 2 means the UDP socket is enabled, so the datagram is sent only after it
                // can be received.
                run.WaitFor("OUT 9 s 1 udp status 2");
                peer.Send(Encoding.ASCII.GetBytes("ping"), 4, new IPEndPoint(IPAddress.Loopback, port));
                run.WaitFor("OUT 9 s 1 udp rx ping");
                // A UDP socket sends to the address and port it was enabled with: here its own.
                run.Send("9 s 1 udpsend pong");
                run.WaitFor("OUT 9 s 1 udp rx pong");
                // The socket is still enabled when the program stops.
                Assert.Equal(0, run.Stop());
            }
        }

        [Fact]
        public void UdpSocketKeepsReceivingAfterADatagramLongerThan4096Bytes()
        {
            int port = FreePort();
            using (ProgramRun run = Start())
            using (UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                run.Send("9 s 1 udp 127.0.0.1 " + port);
                run.WaitFor("OUT 9 s 1 udp status 2");
                // The datagram is 5000 bytes, more than 4096, and ends in ten digits so that the
                // part the buffer kept can be recognised.
                byte[] datagram = Encoding.ASCII.GetBytes(new string('a', 4990) + "0123456789");
                peer.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Loopback, port));
                // The 1024-byte receive buffer keeps the end of the datagram.
                run.WaitFor("OUT 9 s 1 udp rx aaa");
                // The kept text must start with a's and end with at least one 'a' followed by the
                // digits, which shows the buffer holds the tail of the datagram.
                Assert.Contains(run.Lines, l => l.StartsWith("OUT 9 s 1 udp rx aaa") && l.EndsWith("a0123456789"));
                peer.Send(Encoding.ASCII.GetBytes("ping"), 4, new IPEndPoint(IPAddress.Loopback, port));
                // A short datagram after the long one shows the socket is still receiving.
                run.WaitFor("OUT 9 s 1 udp rx ping");
                Assert.Equal(0, run.Stop());
            }
        }

        [Fact]
        public void HostNamesResolveThroughTheControlSystem()
        {
            using (ProgramRun run = Start())
            {
                run.Send("9 s 1 resolve localhost");
                // The bool result prints as True or False, followed by the resolved address.
                run.WaitFor("OUT 9 s 1 resolve True 127.0.0.1");
                // Names under the reserved .invalid domain never resolve, so only "False" is
                // checked.
                run.Send("9 s 1 resolve no-such-host.invalid");
                run.WaitFor("OUT 9 s 1 resolve False");
                Assert.Equal(0, run.Stop());
            }
        }

        [Fact]
        public void MailWithAnAttachmentReachesTheServer()
        {
            // The SMTP side runs on its own thread because AcceptTcpClient and the reads block
            // while the module sends.
            TcpListener listener = Listen();
            string attachment = Path.GetTempFileName();
            File.WriteAllText(attachment, "attached");
            // The server thread writes received, and it is read only after Join has returned true.
            string received = null;
            Thread server = new Thread(() => received = SmtpServer(listener));
            server.Start();
            using (ProgramRun run = Start())
            {
                run.Send(string.Format("9 s 1 mail 127.0.0.1 {0} from@test.local to@test.local {1}", Port(listener), attachment));
                // A mail rc of 0 is the result the test treats as success.
                run.WaitFor("OUT 9 s 1 mail rc 0");
                Assert.Equal(0, run.Stop());
            }
            // The server thread ends once it answers QUIT or the connection closes, and the 10 s
            // bound keeps a stuck conversation from hanging the test.
            Assert.True(server.Join(10000));
            Assert.Contains("RCPT TO:<to@test.local>", received);
            Assert.Contains("Subject: Test mail", received);
            // The attachment's file name must appear somewhere in the message text the client
            // sent.
            Assert.Contains(Path.GetFileName(attachment), received);
            listener.Stop();
        }

        [Fact]
        public void RefusedConnectAndSendsWhileDisconnectedReportTheirStatus()
        {
            using (ProgramRun run = Start())
            {
                // FreePort returns a port with nothing listening on it, so the connect is refused
                // and reported as client status 3.
                run.Send("9 s 1 client 127.0.0.1 " + FreePort());
                run.WaitFor("OUT 9 s 1 client status 3");
                foreach (string socket in new[] { "client", "server", "udp" })
                {
                    // None of the three sockets is connected at this point, and each one's send
                    // returns -1.
                    run.Send("9 s 1 " + socket + "send x");
                    run.WaitFor("OUT 9 s 1 " + socket + " send -1");
                }
                Assert.Equal(0, run.Stop());
            }
        }

        /// <summary>
        /// One SMTP conversation; returns every line the client sent.
        /// </summary>
        private static string SmtpServer(TcpListener listener)
        {
            using (TcpClient client = listener.AcceptTcpClient())
            {
                StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                StringBuilder lines = new StringBuilder();
                // The client waits for the 220 greeting before it sends its first command.
                writer.WriteLine("220 test");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lines.AppendLine(line);
                    // After DATA, message lines are collected until a lone ".", which leaves line
                    // set to "." so that the reply below is the 250 that accepts the message.
                    if (line.StartsWith("DATA"))
                    {
                        writer.WriteLine("354 go on");
                        while ((line = reader.ReadLine()) != null && line != ".")
                            lines.AppendLine(line);
                    }
                    // QUIT gets 221 and ends the loop, and every other command, such as MAIL or
                    // RCPT, gets 250.
                    writer.WriteLine(line.StartsWith("QUIT") ? "221 bye" : "250 ok");
                    if (line.StartsWith("QUIT"))
                        break;
                }
                return lines.ToString();
            }
        }
    }
}
