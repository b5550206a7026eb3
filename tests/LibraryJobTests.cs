/*
 * Starts the manager with LibraryJobModule as symbol 9 of program App05, pushes one of its job
 * inputs from the console and checks the printed results. Start adds an optional environment to
 * the run, and WaitForCount polls for repeated matches. Each test requires exit code 0 and then
 * checks the full output kept in run.Lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace SplusManager.Tests
{
    /// <summary>
    /// Library jobs called by LibraryJobModule inside the real SplusManager.exe: waits, files,
    /// text and errors, and the logic status.
    /// </summary>
    public class LibraryJobTests
    {
        private static ProgramRun Start(IDictionary<string, string> environment = null)
        {
            string program = ProgramRun.MakeProgram("App05", "9 SplusManager.Tests.dll SplusManager.Tests.LibraryJobModule S-9 JOBS");
            return new ProgramRun(program, null, environment);
        }

        /// <summary>Waits until this many printed lines contain the text, and returns their count.</summary>
        private static int WaitForCount(ProgramRun run, string text, int count = 1)
        {
            // Polls every 20 ms for up to 20 seconds. All lines printed so far are counted, so
            // earlier matches count too.
            for (DateTime end = DateTime.Now.AddSeconds(20); DateTime.Now < end; Thread.Sleep(20))
            {
                if (run.Lines.Count(line => line.Contains(text)) >= count)
                    return run.Lines.Length;
            }
            throw new Xunit.Sdk.XunitException("no line with \"" + text + "\" in:\n" + string.Join("\n", run.Lines));
        }

        [Fact]
        public void WaitsFireAfterTheirTimeUnlessPausedOrCancelled()
        {
            using (ProgramRun run = Start())
            {
                // Join 1 runs StartWaits.
                run.Send("9 d 1 1");
                run.WaitFor("wait retimed fired");
                run.WaitFor("wait quick fired");
                run.Send("SPLUSTASKS");
                // The first listing must show the 6000 wait and the paused one.
                WaitForCount(run, "Pending Wait: pending");
                WaitForCount(run, "Pending Wait: paused");
                Assert.DoesNotContain("wait paused fired", run.Lines);
                run.Send("9 d 2 1");
                run.WaitFor("wait paused fired");
                // Join 3 creates a wait and pauses all waits for 300 ms before resuming them.
                run.Send("9 d 3 1");
                run.WaitFor("wait all fired");
                run.Send("9 d 4 1");
                run.WaitFor("waits cancelled");
                run.Send("SPLUSTASKS", "SPLUSTASKS");
                // Three listings make three Module Name headers. Because only 2 Pending Wait lines
                // exist in all, the two listings after the cancel show no waits.
                WaitForCount(run, "Module Name", 3);
                Assert.Equal(0, run.Stop());
                string[] lines = run.Lines;
                // all paused comes before the fire line, so the pause held the wait through the
                // sleep.
                Assert.True(Array.IndexOf(lines, "all paused") < Array.IndexOf(lines, "wait all fired"));
                Assert.Equal(2, lines.Count(line => line.Contains("Pending Wait")));
                Assert.DoesNotContain("wait cancelled fired", lines);
                Assert.DoesNotContain(lines, line => line.StartsWith("ErrorLogger"));
            }
        }

        [Fact]
        public void FilesAreWrittenAndReadBackUnderTheProgramRoot()
        {
            // Each run gets a fresh file root, under which the module's user folder is created and
            // its jobs folder is removed again.
            string root = Path.Combine(Path.GetTempPath(), "splus-root-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            using (ProgramRun run = Start(new Dictionary<string, string> { { "SPLUS_FILE_ROOT", root } }))
            {
                // Sets string input 1 to hello, which the files job writes and reads back, then
                // pushes join 5.
                run.Send("9 s 1 hello", "9 d 5 1");
                // The delete line is the last line the files job prints.
                run.WaitFor("delete ");
                Assert.Equal(0, run.Stop());
                // Takes ten lines from start on, with the file names removed so the order of the
                // found names doesn't matter. The ErrorLogger line comes from reading the closed
                // handle.
                Assert.Equal(new[]
                {
                    "start 0 mkdir 0 cd 0 disk 0",
                    "open 0 wrote 2 2 4 4 13 6 22 21",
                    "seek 0 bof 1 length 90",
                    "read 65535 -2 4000000000 -70000 hello 1,2,3 one,two 7/-70000/den eof 1 close 0",
                    "ErrorLogger Error: Module JOBS : SplusManager.Tests(S-9) at line -2: FileRead: got exception Cannot find file in open list",
                    "closed handle: read -3036 close -3020",
                    "text 0 wrote 6 close 0",
                    "shared 0 read 6 \"a note\" close 0",
                    "found close 0",
                    "delete 0 0 -3024 rmdir 0 end 0",
                }, run.Lines.SkipWhile(line => !line.StartsWith("start ")).Take(10).Select(line => line.Replace(" data.bin", "").Replace(" notes.txt", "")));
                Assert.Contains(run.Lines, line => line.StartsWith("found ") && line.Contains(" data.bin") && line.Contains(" notes.txt"));
                // user stays under the root, while jobs is removed by RemoveDirectory.
                Assert.True(Directory.Exists(Path.Combine(root, "user")) && !Directory.Exists(Path.Combine(root, "user", "jobs")));
            }
        }

        [Fact]
        public void TextAndErrorsReachTheConsoleAndTheLog()
        {
            // The model is set through the environment so GetModelNumber prints CP9.
            using (ProgramRun run = Start(new Dictionary<string, string> { { "SPLUS_PLATFORM_MODEL", "CP9" } }))
            {
                run.Send("9 d 6 1");
                run.WaitFor("ErrorLogger Error: Module JOBS : SplusManager.Tests(S-9) at line 61: Array out of bounds access");
                Assert.Equal(0, run.Stop());
                string log = "ErrorLogger {0}: Module JOBS : SplusManager.Tests(S-9) at line 60: ";
                // CPU output shows with a CPU prefix and Cresnet output as OUT 9 c 1. Program 5
                // and the /user/App05 path follow from the program name App05.
                foreach (string line in new[]
                {
                    "print 1", "made print 4", "CPU made cpu 5", "CPU cpu packet", "OUT 9 s 1 made 3", "OUT 9 c 1 made cresnet 6",
                    "OUT 9 c 1 cresnet packet", string.Format(log, "Error") + "error 7", string.Format(log, "Error") + "USER SPECIFIED: user error 8",
                    string.Format(log, "Warning") + "USER SPECIFIED: user warning 9", string.Format(log, "Notice") + "USER SPECIFIED: user notice 10",
                    "names JOBS S-9 model CP9 program 5 file /user/App05/x.txt",
                })
                {
                    // Trailing spaces are trimmed before comparing.
                    Assert.Contains(line, run.Lines.Select(l => l.TrimEnd()));
                }
                // Trace output is matched by containment, with a leading control character before
                // the text.
                Assert.Contains(run.Lines, line => line.Contains("\u0005trace 2"));
            }
        }

        [Fact]
        public void PausedModuleWaitsAtItsNextLineUntilResumedAndStopEndsIt()
        {
            using (ProgramRun run = Start())
            {
                run.Send("9 d 7 1");
                run.WaitFor("line 103");
                run.Send("pause");
                Thread.Sleep(300);
                // Lines that were printed while the pause took effect are counted after 300 ms,
                // and another 300 ms must add none.
                int counted = run.Lines.Count(line => line.StartsWith("line "));
                Thread.Sleep(300);
                Assert.Equal(counted, run.Lines.Count(line => line.StartsWith("line ")));
                run.Send("resume");
                run.WaitFor("line " + (100 + counted + 2));
                run.Send("pause");
                Thread.Sleep(200);
                // Stop while paused must still end the loop and let CountLines print its final
                // line.
                run.Send("stop");
                run.WaitFor("count ended at line");
                Assert.Equal(0, run.Stop());
            }
        }
    }
}
