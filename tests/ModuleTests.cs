/*
 * Each test starts SplusManager.exe on the example program through ProgramRun, writes input lines
 * such as "7 a 1 3" to it, waits for the matching "OUT" lines, and then stops it, expecting exit
 * code 0. No state is shared between tests, and each run is disposed by its using block, which
 * kills the process if Stop was never reached.
 */
using System.IO;
using Xunit;

namespace SplusManager.Tests
{
    /// <summary>
    /// The example program's five user modules, run by the real SplusManager.exe.
    /// </summary>
    public class ModuleTests
    {
        private static readonly string Example = Path.Combine(ProgramRun.RepoDir, "examples", "App01");

        [Fact]
        public void SwitcherSendsTheCommandOfEachButton()
        {
            using (ProgramRun run = new ProgramRun(Example))
            {
                // The two analog values are set before the button press and release, and the
                // expected command carries both of them: 3 and 2.
                run.Send("7 a 1 3", "7 a 2 2", "7 d 1 1", "7 d 1 0");
                run.WaitFor("OUT 7 s 1 s in 3 av out 2!");
                run.Send("7 d 2 1", "7 d 2 0");
                run.WaitFor("OUT 7 s 1 s hdmi 2 scaler 1!");
                run.Send("7 d 11 1");
                run.WaitFor("OUT 7 s 1 s clear preset 2!");
                Assert.Equal(0, run.Stop());
            }
        }

        [Fact]
        public void ArcamFeedbackRoutesTheReplyByItsCode()
        {
            using (ProgramRun run = new ProgramRun(Example))
            {
                // The verbatim strings pass each backslash escape to the program as literal text.
                run.Send(@"2 s 1 !\x01\x03\x00\x04Rock\r");
                run.WaitFor("OUT 2 s 1 Rock");
                // The reply with code 0x05 has no expected output, while the one with code 0x20 is
                // expected on output 8.
                run.Send(@"2 s 1 !\x01\x05\x00\x03Pop\r", @"2 s 1 !\x01\x20\x00\x04Tune\r");
                run.WaitFor("OUT 2 s 8 Tune");
                Assert.Equal(0, run.Stop());
                // This is checked after Stop, when the process has exited and all of its output
                // has been collected.
                Assert.DoesNotContain(run.Lines, line => line.Contains("Pop"));
            }
        }

        [Fact]
        public void SynevoSendsTaggedLinesToTheirPort()
        {
            using (ProgramRun run = new ProgramRun(Example))
            {
                // A tagged line comes out one output past its tag number: PORT12 goes to output 13
                // and PORT5 to output 6, while an untagged line stays on output 1.
                run.Send(@"3 s 1 #*PORT12[ok]\r\n");
                run.WaitFor(@"OUT 3 s 13 #*PORT12[ok]\r\n");
                // The change handler is thread-safe: a change that comes while it runs is dropped.
                System.Threading.Thread.Sleep(500);
                run.Send(@"3 s 1 hello\r\n");
                run.WaitFor(@"OUT 3 s 1 hello\r\n");
                // A reply split across two changes is kept until its end arrives.
                System.Threading.Thread.Sleep(500);
                run.Send(@"3 s 1 #*PORT5[o");
                System.Threading.Thread.Sleep(500);
                run.Send(@"3 s 1 k]\r\n");
                run.WaitFor(@"OUT 3 s 6 #*PORT5[ok]\r\n");
                Assert.Equal(0, run.Stop());
            }
        }

        [Fact]
        public void PtzAndTakeBarSplitTheirInput()
        {
            using (ProgramRun run = new ProgramRun(Example))
            {
                // Each analog value is split over two outputs: the test expects 37 to give 2 and
                // 5, and 12345 to give 18 and 83.
                run.Send("4 a 1 37", "5 a 1 12345");
                run.WaitFor("OUT 4 a 1 2");
                run.WaitFor("OUT 4 a 2 5");
                run.WaitFor("OUT 5 a 1 18");
                run.WaitFor("OUT 5 a 2 83");
                Assert.Equal(0, run.Stop());
            }
        }
    }
}
