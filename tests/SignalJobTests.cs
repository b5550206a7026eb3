using System.Linq;
using Xunit;

namespace SplusManager.Tests
{
    /// <summary>
    /// Ramps, parameters and signal queries, and gathers of the library, called by SignalJobModule
    /// in the real SplusManager.exe and answered by the logic-engine stand-in.
    /// </summary>
    public class SignalJobTests
    {
        private const string Module = "SplusManager.Tests.dll SplusManager.Tests.SignalJobModule";

        [Fact]
        public void RampsRunOnTheLogicAndAnswerTheirQueries()
        {
            using (ProgramRun run = new ProgramRun(ProgramRun.MakeProgram("Ramps31", "9 " + Module + " S-9 SIG")))
            {
                run.Send("9 d 1 1");
                run.WaitFor("ramp created 0 id 1 ramping 1 by id 1 0 by attribute 1");
                // Stopped on the way: a second stop finds no ramp; the output holds where it stopped.
                string stopped = run.WaitFor("ramp info 0 target 1000 stopped 0 -1 ramping 0 at ");
                string last = run.Lines.Last(line => line.StartsWith("OUT 9 a 1 "));
                Assert.Equal(last.Substring("OUT 9 a 1 ".Length), stopped.Substring(stopped.LastIndexOf(' ') + 1));
                run.WaitFor("OUT 9 a 2 300");
                Assert.True(run.Lines.Count(line => line.StartsWith("OUT 9 a 2 ")) > 2);
                run.Send("9 r 1 400 100", "9 d 2 1");
                run.WaitFor("ramp ended 0 expired 1 ramping 0 at 300 stop -1");
                run.WaitFor("input ramping 1 info 0 target 400 on output 0");
                run.WaitFor("input ramp ended at 400 after several changes");
                Assert.Equal(0, run.Stop());
            }
        }

        [Fact]
        public void ParametersComeFromTheInstanceListOrTheLogic()
        {
            string program = ProgramRun.MakeProgram("Params32", "8 " + Module + " S-8 LISTED 1=7 2=65533 3=70000 4=4294967295 5=hello",
                "9 " + Module + " S-9 ASKED");
            using (ProgramRun run = new ProgramRun(program))
            {
                // The logic holds these before the modules ask; parameter 6 it has not.
                run.Send("9 p 1 8", "9 p 2 65534", "9 p 3 80000", "9 p 4 12", "9 p 5 world\\x21", "9 s 1 x", "8 d 3 1");
                run.WaitFor("parameters 7 -3 70000 -1 hello missing 0");
                run.WaitFor("defined 11111 missing 0");
                run.Send("9 d 3 1");
                run.WaitFor("parameters 8 -2 80000 12 world! missing 0");
                run.WaitFor("signals di 1 do 1 ai 0 ao 0 si 1 so 0");
                Assert.Equal(2, run.Lines.Count(line => line == "defined 11111 missing 0"));
                Assert.Equal(0, run.Stop());
            }
        }

        [Fact]
        public void GathersWaitForTheirDataOrTimeOut()
        {
            using (ProgramRun run = new ProgramRun(ProgramRun.MakeProgram("Gather33", "9 " + Module + " S-9 SIG")))
            {
                run.Send("9 d 4 1", "9 s 1 ab", @"9 s 1 c\rxy", "9 s 1 z12");
                run.WaitFor(@"gather [abc\r]");
                run.WaitFor("gather [xyz]");
                run.WaitFor("gather -2 []");
                run.WaitFor("gather [12]");
                // Two matches at once: the second is held by RearmGather until the first callback ends.
                run.Send("9 d 5 1", @"9 s 2 one\rtwo\r");
                run.WaitFor("gather async 0");
                run.WaitFor(@"gathered 1 [one\r] rearm 0");
                run.WaitFor(@"gathered 1 [two\r] rearm 0");
                run.Send(@"9 s 2 three\r");
                run.WaitFor(@"gathered 1 [three\r] rearm 0");
                run.WaitFor("gathered 0 [] rearm 0");
                // No timeout is reported after a match that is not rearmed, nor for a gather that
                // was replaced or removed.
                run.Send("9 d 5 0", "9 d 5 1");
                run.WaitFor("gather async 1");
                run.Send(@"9 s 2 last\r");
                run.WaitFor(@"gathered 1 [last\r] rearm 0");
                System.Threading.Thread.Sleep(1500);
                Assert.Single(run.Lines, line => line.Contains("gathered 0"));
                foreach (string push in new[] { "9 d 5 0", "9 d 5 1", "9 d 5 0", "9 d 5 1", "9 d 6 1" })
                {
                    System.Threading.Thread.Sleep(200);
                    run.Send(push);
                }
                run.WaitFor("remove 0 -1");
                System.Threading.Thread.Sleep(1500);
                Assert.Single(run.Lines, line => line.Contains("gathered 0"));
                Assert.Equal(0, run.Stop());
            }
        }
    }
}
