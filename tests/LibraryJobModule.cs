/*
 * Gives the library-job tests one S+ style module whose push handlers each call a group of library
 * functions and print what they returned, so a test can read every result from the console.
 * LogosSplusInitialize registers one string input, one string output and one digital input per job
 * in array order. Every handler runs its job through Run, which brackets it the way a user
 * module's push handler is bracketed. Wait callbacks go through WaitDone, which takes a fired wait
 * off the list before printing it.
 */
using System;
using System.Threading;
using Amib.Threading.Internal;
using Crestron.Logos.SplusObjects;

namespace SplusManager.Tests
{
    /// <summary>
    /// A module that runs library jobs when its digital inputs are pushed, written the way the
    /// user modules are, and prints what each call answered:
    /// 1-4 waits (start, resume one, pause and resume all, cancel all), 5 files, 6 text and
    /// errors, 7 a counting loop for the logic status. The files job writes string input 1;
    /// string output 1 takes MakeString's text.
    /// </summary>
    public class LibraryJobModule : SplusObject
    {
        private StringInput input;
        private StringOutput text;

        public LibraryJobModule(string instanceName, string referenceId, CrestronStringEncoding encoding)
            : base(instanceName, referenceId, encoding)
        {
        }

        public override void LogosSplusInitialize()
        {
            input = new StringInput(0, 16, this);
            // Tests set this input with 9 s 1 before they push the files job.
            m_StringInputList.Add(0, input);
            text = new StringOutput(0, this);
            m_StringOutputList.Add(0, text);
            SmartThreadSPLUSGLobalEventHandler[] jobs = { StartWaits, ResumeOneWait, PauseAndResumeAllWaits, CancelAllWaits, Files, TextAndErrors, CountLines };
            // join starts at 0, so console join 1 (9 d 1 1) pushes StartWaits and join 7 pushes
            // CountLines.
            for (uint join = 0; join < jobs.Length; join++)
            {
                DigitalInput push = new DigitalInput(join, this);
                m_DigitalInputList.Add(join, push);
                push.OnDigitalPush.Add(new InputChangeHandlerWrapper(jobs[join], false));
            }
        }

        /// <summary>Runs a job as a push handler of a user module does.</summary>
        private object Run(object eventInfo, Action<SplusExecutionContext> job)
        {
            // SplusThreadStartCode turns the pushed signal's args into the context the job
            // receives. ObjectFinallyHandler runs even when the job throws.
            SignalEventArgs args = (SignalEventArgs)eventInfo;
            try
            {
                job(SplusThreadStartCode(args));
            }
            catch (Exception e)
            {
                // Exceptions from a job end here, including the out-of-range write in
                // TextAndErrors. The tests expect them as ErrorLogger lines that carry the current
                // source line.
                ObjectCatchHandler(e);
            }
            finally
            {
                ObjectFinallyHandler(args);
            }
            return this;
        }

        private void WaitDone(object state)
        {
            // The state is the Wait that fired.
            Wait wait = (Wait)state;
            try
            {
                SplusThreadStartCode(wait);
                // Taking the fired wait off the list stops SPLUSTASKS from showing it as pending,
                // which keeps the test's count of Pending Wait lines at 2.
                wait.RemoveFromList();
                Print("wait {0} fired", wait.WaitName);
            }
            catch (Exception e)
            {
                ObjectCatchHandler(e);
            }
            finally
            {
                ObjectFinallyHandler();
            }
        }

        private object StartWaits(object eventInfo)
        {
            return Run(eventInfo, context =>
            {
                // The time literals are ushort, short, uint and int, so different CreateWait
                // overloads are called. The cancelled wait must never fire, and the paused one
                // fires only after join 2 resumes it.
                CreateWait("quick", (ushort)5, WaitDone);
                CreateWait("retimed", (short)3000, WaitDone);
                // RetimeWait replaces the 3000 with 10, so the test sees this wait fire within its
                // 20-second limit.
                RetimeWait(10, "retimed");
                CreateWait("paused", 5u, WaitDone);
                PauseWait("paused");
                CreateWait("cancelled", 5, WaitDone);
                CancelWait("cancelled");
                // pending keeps its 6000, so it is still listed next to the paused wait when the
                // test sends SPLUSTASKS.
                CreateWait("pending", 6000, WaitDone);
                // Names that match no wait are passed on purpose; the test requires that no
                // ErrorLogger line appears.
                CancelWait("no such wait");
                ResumeWait("no such wait");
                Print("waits created");
            });
        }

        private object ResumeOneWait(object eventInfo)
        {
            return Run(eventInfo, context => ResumeWait("paused"));
        }

        private object PauseAndResumeAllWaits(object eventInfo)
        {
            return Run(eventInfo, context =>
            {
                CreateWait("all", 5, WaitDone);
                PauseAllWait();
                // The 300 ms sleep holds this thread while all waits are paused, and the test
                // checks that all paused is printed before the wait fires.
                Thread.Sleep(300);
                Print("all paused");
                ResumeAllWait();
            });
        }

        private object CancelAllWaits(object eventInfo)
        {
            return Run(eventInfo, context =>
            {
                // Leaves no pending waits, which the later SPLUSTASKS listings in the test
                // confirm.
                CancelAllWait();
                Print("waits cancelled");
            });
        }

        private object Files(object eventInfo)
        {
            return Run(eventInfo, context =>
            {
                // Read-write, create and binary flags are combined, because the same handle is
                // written, sought back to the start and read.
                ushort rw = FileAccessCodes._O_RDWR | FileAccessCodes._O_CREAT | FileAccessCodes._O_BINARY;
                // C# evaluates the arguments left to right, so the calls run in the order they are
                // printed, and the test compares each return with a fixed value.
                Print("start {0} mkdir {1} cd {2} disk {3}", StartFileOperations(), MakeDirectory("\\user\\jobs"),
                    SetCurrentDirectory(new CrestronString("\\user\\jobs", 64, this)), CheckForDisk());
                short file = FileOpen("data.bin", rw);
                TestNvram written = new TestNvram(this) { Count = 7, Total = -70000 };
                written.Name.UpdateValue("den");
                CrestronString[] names = { new CrestronString("one", 8, this), new CrestronString("two", 8, this) };
                // Each write's return value is printed in order. The reads below use the same
                // types in the same order to get the values back.
                Print("open {0} wrote {1} {2} {3} {4} {5} {6} {7} {8}", file, WriteInteger(file, 65535), WriteSignedInteger(file, -2),
                    WriteLongInteger(file, 4000000000), WriteSignedLongInteger(file, -70000), WriteString(file, input),
                    WriteIntegerArray(file, new ushort[] { 1, 2, 3 }), WriteStringArray(file, names), WriteStructure(file, written));
                // Seeking to 0 puts the position back at the start, which FileBOF reports as 1 in
                // the test.
                Print("seek {0} bof {1} length {2}", FileSeek(file, 0, 0), FileBOF(file), FileLength(file));
                ushort u = 0;
                short s = 0;
                uint ul = 0;
                int sl = 0;
                CrestronString str = new CrestronString(16, this);
                ushort[] array = new ushort[3];
                CrestronString[] readNames = { new CrestronString(8, this), new CrestronString(8, this) };
                TestNvram read = new TestNvram(this);
                // Each ref local receives one value. The test expects the written values back,
                // including 65535 at the top of the ushort range and 4000000000, which is beyond
                // int's range.
                ReadInteger(file, ref u);
                ReadSignedInteger(file, ref s);
                ReadLongInteger(file, ref ul);
                ReadSignedLongInteger(file, ref sl);
                ReadString(file, ref str);
                ReadIntegerArray(file, ref array);
                ReadStringArray(file, ref readNames);
                ReadStructure(file, read);
                // FileEOF and FileClose are arguments too, so they run after every read above and
                // before Print.
                Print("read {0} {1} {2} {3} {4} {5} {6},{7} {8}/{9}/{10} eof {11} close {12}", u, s, ul, sl, str, string.Join(",", array), readNames[0], readNames[1],
                    read.Count, read.Total, read.Name, FileEOF(file), FileClose(file));
                // The handle is closed already. The test expects negative codes from both calls
                // and an ErrorLogger line for the read.
                Print("closed handle: read {0} close {1}", FileRead(file, str, 4), FileClose(file));

                // notes.txt is written in text mode and closed before the shared open below reads
                // it back.
                file = FileOpen("notes.txt", FileAccessCodes._O_WRONLY | FileAccessCodes._O_CREAT | FileAccessCodes._O_TEXT);
                Print("text {0} wrote {1} close {2}", file, FileWrite(file, new CrestronString("a note", 16, this), 6), FileClose(file));
                file = FileOpenShared(FriendlyName + "\\notes.txt", FileAccessCodes._O_RDONLY | FileAccessCodes._O_TEXT);
                Print("shared {0} read {1} \"{2}\" close {3}", file, FileRead(file, str, 16), str, FileClose(file));

                FILE_INFO info = new FILE_INFO();
                // FindFirst and FindNext return 0 while they find a match. The names are gathered
                // into one line, and the test checks that both files are in it.
                string found = FindFirst("*", ref info) == 0 ? info.Name : "";
                while (FindNext(ref info) == 0)
                    found += " " + info.Name;
                Print("found {0} close {1}", found, FindClose());
                // notes.txt is deleted twice, and the second call gets a negative code because the
                // file is gone. Removing the emptied directory then succeeds.
                Print("delete {0} {1} {2} rmdir {3} end {4}", FileDelete("data.bin"), FileDelete("notes.txt"), FileDelete("notes.txt"),
                    RemoveDirectory("\\user\\jobs"), EndFileOperations());
            });
        }

        private object TextAndErrors(object eventInfo)
        {
            return Run(eventInfo, context =>
            {
                context.SourceCodeLine = 60;
                Print("print {0}", 1);
                Trace("trace {0}", 2);
                CrestronString made = new CrestronString(32, this);
                MakeString(made, "made {0}", 3);
                text.UpdateValue(made);
                // MakeString with 0, 1 or 2 goes to the console, the CPU or the Cresnet output,
                // matching the print, CPU and OUT 9 c lines the test expects.
                MakeString(0, "made print {0}", 4);
                MakeString(1, "made cpu {0}", 5);
                MakeString(2, "made cresnet {0}", 6);
                SendPacketToCPU(new CrestronString("cpu packet", 32, this));
                SendCresnetPacket("cresnet packet");
                Error("error {0}", 7);
                GenerateUserError("user error {0}", 8);
                GenerateUserWarning("user warning {0}", 9);
                GenerateUserNotice("user notice {0}", 10);
                Print("names {0} {1} model {2} program {3} file {4}", GetSymbolInstanceName(), GetSymbolReferenceName(), GetModelNumber(),
                    GetProgramNumber(), MakeProgramFilename("\\user\\x.txt"));
                context.SourceCodeLine = 61;
                int[] slots = new int[2];
                // Writing at index Length throws IndexOutOfRangeException, which
                // ObjectCatchHandler in Run reports as the array out-of-bounds error the test
                // waits for.
                slots[slots.Length] = 1;
            });
        }

        private object CountLines(object eventInfo)
        {
            // line lives outside the lambda so the finally can print where the loop stopped.
            int line = 100;
            try
            {
                return Run(eventInfo, context =>
                {
                    while (true)
                    {
                        // Each source line assignment is where a paused module waits, as the pause
                        // test shows by counting printed lines.
                        context.SourceCodeLine = ++line;
                        Print("line {0}", line);
                        Thread.Sleep(50);
                    }
                });
            }
            finally
            {
                // The loop has no exit of its own. This finally runs once Run returns after the
                // console stop command ends the job.
                Print("count ended at line {0}", line);
            }
        }
    }
}
