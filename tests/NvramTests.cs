/*
 * NvramModule keeps LEVEL and NAME in an NVRAM struct that it hands to the base class during
 * LogosSplusInitialize. Each input change stores its value and echoes it from the struct, and
 * FunctionMain prints both stored values once initialization has completed. NvramTests runs the
 * module through ProgramRun with SPLUS_NVRAM_FILE pointing at nvram.bin next to the program
 * folder. It sets the driver's RamSize in Registry.LocalMachine before each test and deletes that
 * key afterwards. The tests restart the program on the same folder to see what the NVRAM kept, or
 * run two programs that share one device file to see how blocks are given out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Crestron.Logos.SplusObjects;
using Microsoft.Win32;
using Xunit;

namespace SplusManager.Tests
{
    /// <summary>
    /// A module whose NVRAM keeps a level and a name: each input sets its variable and echoes it,
    /// and at start both outputs show what the NVRAM holds.
    /// </summary>
    public class NvramModule : SplusObject
    {
        [SplusStructAttribute(-1, true, false)]
        public class SplusNVRAM : SplusStructureBase
        {
            [SplusStructAttribute(0, false, true)] public ushort LEVEL;
            [SplusStructAttribute(1, false, true)] public CrestronString NAME;

            public SplusNVRAM(SplusObject __caller__) : base(__caller__)
            {
                // NAME holds up to 16 ASCII characters, the same length that NAME_IN accepts.
                NAME = new CrestronString(CrestronStringEncoding.eEncodingASCII, 16, __caller__);
            }
        }

        private SplusNVRAM _SplusNVRAM;
        private AnalogInput LEVEL_IN;
        private StringInput NAME_IN;
        private AnalogOutput LEVEL_OUT;
        private StringOutput NAME_OUT;

        public NvramModule(string InstanceName, string ReferenceID, CrestronStringEncoding nEncodingType) : base(InstanceName, ReferenceID, nEncodingType) { }

        private object LEVEL_OnChange(object __EventInfo__)
        {
            SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusThreadStartCode(__SignalEventArg__);
                // The value is stored first and the output is then set from the stored copy, so
                // the echo shows what the NVRAM holds.
                _SplusNVRAM.LEVEL = LEVEL_IN.UshortValue;
                LEVEL_OUT.Value = _SplusNVRAM.LEVEL;
            }
            catch (Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler(__SignalEventArg__); }
            return this;
        }

        private object NAME_OnChange(object __EventInfo__)
        {
            SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusThreadStartCode(__SignalEventArg__);
                _SplusNVRAM.NAME.UpdateValue(NAME_IN);
                NAME_OUT.UpdateValue(_SplusNVRAM.NAME);
            }
            catch (Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler(__SignalEventArg__); }
            return this;
        }

        public override object FunctionMain(object __obj__)
        {
            try
            {
                SplusFunctionMainStartCode();
                // The outputs are set only after initialization has completed; when a run gets no
                // NVRAM, the test expects 0 here.
                WaitForInitializationComplete();
                LEVEL_OUT.Value = _SplusNVRAM.LEVEL;
                NAME_OUT.UpdateValue(_SplusNVRAM.NAME);
            }
            catch (Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler(); }
            return __obj__;
        }

        public override void LogosSplusInitialize()
        {
            _SplusNVRAM = new SplusNVRAM(this);
            LEVEL_IN = new AnalogInput(0, this);
            m_AnalogInputList.Add(0, LEVEL_IN);
            NAME_IN = new StringInput(0, 16, this);
            m_StringInputList.Add(0, NAME_IN);
            LEVEL_OUT = new AnalogOutput(0, this);
            m_AnalogOutputList.Add(0, LEVEL_OUT);
            NAME_OUT = new StringOutput(0, this);
            m_StringOutputList.Add(0, NAME_OUT);
            LEVEL_IN.OnAnalogChange.Add(new InputChangeHandlerWrapper(LEVEL_OnChange, false));
            NAME_IN.OnSerialChange.Add(new InputChangeHandlerWrapper(NAME_OnChange, false));
            // The attribute list is filled before the struct is handed to the base NVRAM property.
            _SplusNVRAM.PopulateCustomAttributeList(true);
            NVRAM = _SplusNVRAM;
        }
    }

    /// <summary>
    /// The program's NVRAM, kept by the real SplusManager.exe in a device file of the test's own.
    /// </summary>
    public class NvramTests : IDisposable
    {
        private const string RamSizeKey = @"drivers\builtin\nvram";

        /// <summary>The driver's RamSize is the device's, 512 KiB, unless a test sets it.</summary>
        public NvramTests()
        {
            // 524288 is 512 times 1024.
            SetRamSize(524288);
        }

        public void Dispose()
        {
            // Passing false means no exception is thrown when the key is already gone.
            Registry.LocalMachine.DeleteSubKeyTree(RamSizeKey, false);
        }

        private static void SetRamSize(int size)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RamSizeKey))
                key.SetValue("RamSize", size, RegistryValueKind.DWord);
        }

        private static ProgramRun Start(string folder, string size)
        {
            // The device file lies one level above the program folder, so every program folder
            // under the same temporary parent shares it.
            return new ProgramRun(folder, size, new Dictionary<string, string> { { "SPLUS_NVRAM_FILE", Path.Combine(folder, "..", "nvram.bin") } });
        }

        [Fact]
        public void NvramVariablesSurviveARestart()
        {
            string folder = ProgramRun.MakeProgram("App06", "6 SplusManager.Tests.dll SplusManager.Tests.NvramModule S-6 NV");
            string device = Path.Combine(folder, "..", "nvram.bin");
            // "1000" is the NVRAM size passed to the program on its command line.
            using (ProgramRun run = Start(folder, "1000"))
            {
                run.Send("6 a 1 1234", "6 s 1 kitchen");
                run.WaitFor("OUT 6 s 1 kitchen");
                DateTime changed = DateTime.UtcNow;
                // The save thread writes the changed variables within one save period.
                for (int i = 0; i < 300 && File.GetLastWriteTimeUtc(device) <= changed; i++)
                    Thread.Sleep(200);
                Assert.Equal(0, run.Stop());
            }

            // A size above the driver's RamSize: the program runs without NVRAM.
            SetRamSize(500);
            using (ProgramRun run = Start(folder, "1000"))
            {
                run.WaitFor("App 06 warning: SIMPL+: NVRAM Size requested");
                run.WaitFor("OUT 6 a 1 0");
                Assert.Equal(0, run.Stop());
            }

            // With the old size restored, the values saved by the first run come back.
            SetRamSize(524288);
            using (ProgramRun run = Start(folder, "1000"))
            {
                run.WaitFor("OUT 6 a 1 1234");
                run.WaitFor("OUT 6 s 1 kitchen");
                Assert.Equal(0, run.Stop());
            }
        }

        [Fact]
        public void BlockOfAStoppedUnregisteredProgramIsReclaimed()
        {
            string other = ProgramRun.MakeProgram("App09");
            // App10 sits beside App09 under the same temporary parent, so both programs use the
            // same nvram.bin.
            string folder = Path.GetFullPath(Path.Combine(other, "..", "App10"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "instances.txt"), "");
            // Each program asks for 300000, and two blocks would need 600000, more than 524288, so
            // App10 cannot get its own block while App09's remains.
            using (ProgramRun run = Start(other, "300000"))
                Assert.Equal(0, run.Stop());

            // Program 09 is still registered: its block stays, and 10 runs without NVRAM.
            using (ProgramRun run = Start(folder, "300000"))
            {
                run.WaitFor("ErrorLogger Error: SIMPL+: Error allocating NVRAM");
                Assert.Equal(0, run.Stop());
                // The failed allocation must be logged as an error, not raised as an exception.
                Assert.DoesNotContain(run.Lines, line => line.Contains("Got exception"));
            }

            // Deleting App09's registration is what lets the next run reclaim its block.
            Registry.LocalMachine.DeleteSubKeyTree(@"Crestron\Start\LogicEngine\App09");
            using (ProgramRun run = Start(folder, "300000"))
            {
                run.WaitFor("ErrorLogger Notice:  GetNVRAMMemory : Able to get requested NVRAM memory after reclaiming");
                Assert.Equal(0, run.Stop());
            }
        }
    }
}
