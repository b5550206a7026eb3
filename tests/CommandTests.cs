/*
 * Starts the manager on a program that holds one BusyModule and types console commands at it,
 * checking each answer by waiting for a line that contains a known text. Commands whose settings
 * persist are checked by stopping, then starting a new ProgramRun on the same program and reading
 * the value back. Some tests push the module's input once and wait for the mirrored output before
 * any command, so the module is known to be up. Every run must stop with exit code 0.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace SplusManager.Tests
{
    /// <summary>
    /// The manager's console commands, typed at the real program's console.
    /// </summary>
    public class CommandTests
    {
        private static string Program(string name)
        {
            // The symbol line puts BusyModule at symbol 6 with instance name BUSY. Console signals
            // such as 6 d 1 1 address its input, and BUSY is the name the task and module listings
            // print.
            return ProgramRun.MakeProgram(name, "6 SplusManager.Tests.dll SplusManager.Tests.BusyModule S-6 BUSY");
        }

        [Fact]
        public void TasksAndModulesListTheRunningThread()
        {
            using (ProgramRun run = new ProgramRun(Program("Tasks11")))
            {
                run.Send("6 d 1 1");
                run.WaitFor("OUT 6 d 1 1");
                run.Send("SPLUSTASKS");
                // WaitFor hands back the matched line, so the BUSY row of the task list must name
                // the main thread.
                Assert.Contains("(Main)", run.WaitFor("BUSY "));
                // A lower-case command with a program suffix still gets the help text; 11 is the
                // number the program name Tasks11 ends with.
                run.Send("splustasks:11 ?");
                run.WaitFor("View running S+ Tasks.");
                run.Send("LISTACTIVEMODULES");
                // The 12 column is the source line that BusyModule's main loop keeps setting.
                Assert.Matches(@"^BUSY\s+12\s+SplusManager.Tests.BusyModule", run.WaitFor("SplusManager.Tests.BusyModule"));
                // Send takes several commands in one call, and the unknown one must get the
                // bad-command reply.
                run.Send("LISTACTIVEMODULES ?", "NOSUCHCOMMAND");
                run.WaitFor("View running S+ modules.");
                run.WaitFor("Bad or Incomplete Command: NOSUCHCOMMAND");
                Assert.Equal(0, run.Stop());
            }
        }

        [Fact]
        public void ThreadPoolSizeChangesThePoolAndIsKeptAcrossRestart()
        {
            string program = Program("Pool12");
            using (ProgramRun run = new ProgramRun(program))
            {
                run.Send("6 d 1 1");
                run.WaitFor("OUT 6 d 1 1");
                // 8 becomes the maximum now and, as the second run checks, the initial size at the
                // next start.
                run.Send("THREADPOOLSIZE 8");
                run.WaitFor("Maximum number of threads: 8");
                // A non-numeric size is refused, and the help for THREADPOOLSIZE also lists
                // INITPOOLSIZE.
                run.Send("THREADPOOLSIZE x", "THREADPOOLSIZE ?");
                run.WaitFor("Incorrect parameter passed.");
                run.WaitFor("INITPOOLSIZE - Set the initial number of threads in the pool.");
                run.Send("THREADPOOLINFO");
                run.WaitFor("Waiting Callbacks: 0");
                // The test expects exactly one executing thread while the module's main loop keeps
                // running.
                run.WaitFor("Threads currently executing: 1");
                run.Send("THREADPOOLINFO ?", "SPSHOWPOOLERR ?");
                run.WaitFor("THREADPOOLINFO[:program#]");
                run.WaitFor("SPSHOWPOOLERR[:program#]");
                Assert.Equal(0, run.Stop());
            }
            // A new run on the same program reads back the size set in the first run.
            using (ProgramRun run = new ProgramRun(program))
            {
                run.Send("THREADPOOLSIZE");
                run.WaitFor("Initial number of threads: 8");
                Assert.Equal(0, run.Stop());
            }
        }

        [Fact]
        public void DebugCommandsShowSignalsAndRunTheDebugThreads()
        {
            using (ProgramRun run = new ProgramRun(Program("Debug13")))
            {
                run.Send("SPLUSDBGTX ON", "SPLUSDBGRX ON");
                run.WaitFor("ENABLED RX SIMPL+ DEBUGGING");
                run.Send("6 d 1 1");
                run.WaitFor("SPLUS RX: symbol 6 type e_SIGNAL_TYPE_DIGITAL join 1 value 1");
                run.WaitFor("SPLUS TX: symbol 6 type e_SIGNAL_TYPE_DIGITAL join 1 value 1");
                run.Send("SPLUSDBGTX OFF", "SPLUSDBGRX OFF", "SPLUSDBGTX maybe", "SPLUSDBGRX ?");
                run.WaitFor("DISABLED RX SIMPL+ DEBUGGING");
                run.WaitFor("Invalid Parameter(s)");
                run.WaitFor("View signals received by SIMPL+.");
                run.Send("6 d 1 0");
                run.WaitFor("OUT 6 d 1 0");
                // With both directions off, the change to 0 is still mirrored but produces no
                // debug line.
                Assert.DoesNotContain(run.Lines, line => line.Contains("value 0"));
                run.Send("SPENADBGTHREAD");
                run.WaitFor("Debug thread running");
                run.Send("SPDISDBGTHREAD", "SPDISDBGTHREAD ?");
                run.WaitFor("Closing debug threads");
                run.WaitFor("Disable Debug Threads.");
                Assert.Equal(0, run.Stop());
            }
        }

        [Fact]
        public void SystemThreadPoolIsCappedAndStoredForTheNextStart()
        {
            string program = Program("Sys14");
            using (ProgramRun run = new ProgramRun(program))
            {
                run.Send("SYSTHREADPOOL 500");
                // 500 is over the cap of 400, and the capped value is what the next start reports.
                run.WaitFor("Exceeded max count of 400. Request Count 500.");
                run.Send("SYSTHREADPOOL ?");
                run.WaitFor("Sets the system thread pool size.");
                Assert.Equal(0, run.Stop());
            }
            using (ProgramRun run = new ProgramRun(program))
            {
                // The second run first shows the stored 400. The non-numeric abc is still answered
                // as updated, and the third run then reports 100.
                run.Send("SYSTHREADPOOL", "SYSTHREADPOOL abc");
                run.WaitFor("Current System Thread pool size is 400.");
                run.WaitFor("System Thread Pool size updated.");
                Assert.Equal(0, run.Stop());
            }
            using (ProgramRun run = new ProgramRun(program))
            {
                run.Send("SYSTHREADPOOL");
                run.WaitFor("Current System Thread pool size is 100.");
                Assert.Equal(0, run.Stop());
            }
        }

        [Fact]
        public void LoggerCommandsLogFlushAndPrintBack()
        {
            // Each run gets a fresh log folder, so LOGGERPRINT shows only this run's entries.
            string logs = Path.Combine(Path.GetTempPath(), "splus-logs-" + System.Guid.NewGuid().ToString("N"));
            Dictionary<string, string> environment = new Dictionary<string, string> { { "SPLUS_LOG_DIR", logs } };
            using (ProgramRun run = new ProgramRun(Program("Log15"), null, environment))
            {
                run.Send("LOGGER ON 5 ONLY CONSOLE", "LOGGER");
                run.WaitFor("Logger Mode Changed to CONSOLE");
                run.WaitFor("Current Logger Debug Level: 5 ONLY");
                // With level 5 ONLY, the level 3 message is refused and the level 5 one is logged,
                // as the asserts on the printed log confirm below.
                run.Send("LOGMESSAGE 3 hello", "LOGMESSAGE 5 Hello Five");
                run.WaitFor("Unable to log message.");
                run.WaitFor("Message successfully logged.");
                run.Send("LOGGERFLUSH", "LOGGERPRINT ALL");
                run.WaitFor("Current Logger Buffer has been flushed to Log file.");
                run.WaitFor("--Log End--");
                // The printed entry must be a line of its own, not the status text that starts
                // with Logger:.
                Assert.Contains(run.Lines, line => line.EndsWith("[5] Hello Five ") && !line.StartsWith("Logger:"));
                Assert.DoesNotContain(run.Lines, line => line.Contains("[3] hello"));
                // LOGGER ON without a level is an incomplete command; LOGGER OFF then turns
                // logging off.
                run.Send("LOGGER ON", "LOGGER OFF", "LOGGERPRINT ?");
                run.WaitFor("Incorrect Number of Parameters.");
                run.WaitFor("Logger has been turned off.");
                run.WaitFor("LOGGERPRINT[:program#] {ALL}");
                Assert.Equal(0, run.Stop());
            }
        }
    }
}
