/*
 * Runs EventModule in the manager, drives system, link and syslog events from the console, and
 * waits for the line printed for each. Stopping the program must raise the stopping program event.
 * A remote syslog host given through the environment makes the syslog status lines report enabled.
 */
using System.Collections.Generic;
using Xunit;

namespace SplusManager.Tests
{
    /// <summary>
    /// Program, system and remote-syslog events reach the library's handlers in the real program.
    /// </summary>
    public class EventTests
    {
        private static string Program()
        {
            return ProgramRun.MakeProgram("Events02", "9 SplusManager.Tests.dll SplusManager.Tests.EventModule S-9 EVENTS");
        }

        [Fact]
        public void StoppingSystemAndLinkEventsReachTheLibrary()
        {
            using (ProgramRun run = new ProgramRun(Program()))
            {
                run.WaitFor("Events ready");
                run.Send("system DiskInserted");
                run.WaitFor("System event DiskInserted");
                // The onboard adapter name arrives as the LAN adapter and the Wi-Fi name as the
                // Wi-Fi adapter.
                run.Send("link down ETHERNET_ONBOARD_0", "link up ETHERNET_WIFI_0");
                run.WaitFor("Ethernet event LinkDown EthernetLANAdapter");
                run.WaitFor("Ethernet event LinkUp EthernetWIFIAdapter");
                Assert.Equal(0, run.Stop());
                // The stopping event is printed while the program shuts down, so it is looked for
                // only after Stop has returned.
                run.WaitFor("Program event Stopping");
            }
        }

        [Fact]
        public void RemoteSyslogEventsUpdateItsStatus()
        {
            Dictionary<string, string> environment = new Dictionary<string, string> { { "SPLUS_REMOTE_SYSLOG", "127.0.0.1" } };
            using (ProgramRun run = new ProgramRun(Program(), null, environment))
            {
                // The connected flag follows the connected and disconnected events, while enabled
                // stays true throughout.
                run.Send("syslog changed");
                run.WaitFor("SYSLOG enabled=True connected=False");
                run.Send("syslog connected");
                run.WaitFor("SYSLOG enabled=True connected=True");
                run.Send("syslog disconnected");
                run.WaitFor("SYSLOG enabled=True connected=False");
                Assert.Equal(0, run.Stop());
            }
        }
    }
}
