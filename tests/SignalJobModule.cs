/*
 * Wires six digital inputs to six test jobs that exercise ramps, parameter and signal queries, and
 * buffer gathers, and prints what each library call returns. Every job body runs inside Job, which
 * brackets it with SplusThreadStartCode and ObjectFinallyHandler and sends any exception to
 * ObjectCatchHandler. Some jobs depend on earlier ones: RampsEnded inspects the ramp that Ramps
 * started on slow, and it reads levelChanges, which the analog input handler counts. Gathered is
 * the callback that GatherAsync arms on packets; it rearms itself, and RemoveGathers tears it
 * down.
 */
using System;
using System.Threading;
using Amib.Threading.Internal;
using Crestron.Logos.SplusObjects;

namespace SplusManager.Tests
{
    /// <summary>
    /// A module for the library's ramp, parameter, signal-query and gather jobs. Pushing digital
    /// input 1-6 runs one job, which prints its results.
    /// </summary>
    public class SignalJobModule : SplusObject
    {
        private readonly DigitalInput[] push = new DigitalInput[6];
        private DigitalOutput flag;
        private AnalogInput level;
        private AnalogOutput fast, slow;
        private BufferInput lines, packets;
        private StringOutput text;
        private UShortParameter p1, missing;
        private ShortParameter p2;
        private UIntParameter p3;
        private IntParameter p4;
        private StringParameter p5;
        private int levelChanges;

        public SignalJobModule(string instanceName, string referenceId, CrestronStringEncoding encoding)
            : base(instanceName, referenceId, encoding)
        {
        }

        public override void LogosSplusInitialize()
        {
            // push[i] is bound to jobs[i], so the order of this array is the order of the inputs;
            // the loop runs to push.Length, so this array needs at least as many entries as push.
            SmartThreadSPLUSGLobalEventHandler[] jobs = { Ramps, RampsEnded, Queries, Gathers, GatherAsync, RemoveGathers };
            for (uint i = 0; i < push.Length; i++)
            {
                push[i] = new DigitalInput(i, this);
                m_DigitalInputList.Add(i, push[i]);
                push[i].OnDigitalPush.Add(new InputChangeHandlerWrapper(jobs[i]));
            }
            m_DigitalOutputList.Add(0, flag = new DigitalOutput(0, this));
            m_AnalogInputList.Add(0, level = new AnalogInput(0, this));
            // Interlocked makes each increment atomic; the count is never reset, and RampsEnded
            // reads it only to tell one change from several.
            level.OnAnalogChange.Add(new InputChangeHandlerWrapper(o => Interlocked.Increment(ref levelChanges)));
            m_AnalogOutputList.Add(0, fast = new AnalogOutput(0, this));
            m_AnalogOutputList.Add(1, slow = new AnalogOutput(1, this));
            m_StringInputList.Add(0, lines = new BufferInput(0, 64, this));
            m_StringInputList.Add(1, packets = new BufferInput(1, 64, this));
            m_StringOutputList.Add(0, text = new StringOutput(0, this));
            m_ParameterList.Add(0, p1 = new UShortParameter(0, this));
            m_ParameterList.Add(1, p2 = new ShortParameter(1, this));
            m_ParameterList.Add(2, p3 = new UIntParameter(2, this));
            m_ParameterList.Add(3, p4 = new IntParameter(3, this));
            m_ParameterList.Add(4, p5 = new StringParameter(4, this));
            // Registered like the others, so Queries can print its value and IsParameterDefined
            // result beside the supplied ones.
            m_ParameterList.Add(5, missing = new UShortParameter(5, this));
        }

        /// <summary>
        /// Job runs the body and always returns this, even after a caught exception; the finally
        /// handler runs whether or not the body threw.
        /// </summary>
        private object Job(object info, Action job)
        {
            try
            {
                SplusThreadStartCode(info as SignalEventArgs);
                job();
            }
            catch (Exception e)
            {
                ObjectCatchHandler(e);
            }
            finally
            {
                ObjectFinallyHandler();
            }
            return this;
        }

        // A 1 s ramp on output 1, asked about and stopped on the way; a shorter one on output 2
        // that runs to its end (0 to 300 at 1 s for the span 0-1000).
        private object Ramps(object info)
        {
            return Job(info, () =>
            {
                RAMP_INFO ramp = new RAMP_INFO(), got = new RAMP_INFO();
                InitializeRampInfo(ref ramp);
                ramp.rampBaseValue = 0;
                ramp.rampTargetValue = 1000;
                ramp.rampTransitionTime = 100;
                ramp.rampIsAbsolute = 1;
                // C# evaluates arguments left to right, so CreateRamp fills ramp.rampIdentifier
                // before it is read; identifier + 1 gives an identifier that cannot match, to show
                // the mismatch result.
                Print("ramp created {0} id {1} ramping {2} by id {3} {4} by attribute {5}\r\n", CreateRamp(fast, ref ramp), ramp.rampIdentifier,
                    IsRamping(fast), CompareRampsById(fast, ramp.rampIdentifier), CompareRampsById(fast, ramp.rampIdentifier + 1), CompareRampsByAttribute(fast, ramp));
                // This lets the ramp run for about 300 ms before it is queried and stopped.
                Thread.Sleep(300);
                // GetRampInfo fills got before its target is read, and the two StopRamp calls
                // print the first and second stop results side by side; fast.Value is read after
                // both.
                Print("ramp info {0} target {1} stopped {2} {3} ramping {4} at {5}\r\n", GetRampInfo(fast, ref got), got.rampTargetValue,
                    StopRamp(fast), StopRamp(fast), IsRamping(fast), fast.Value);
                // This resets the struct so that the first ramp's base, absolute flag and
                // identifier do not carry over into the second.
                InitializeRampInfo(ref ramp);
                ramp.rampUpperBound = 1000;
                ramp.rampTargetValue = 300;
                ramp.rampTransitionTime = 100;
                CreateRamp(slow, ref ramp);
            });
        }

        // After output 2's ramp ended (and while the logic ramps input 1).
        private object RampsEnded(object info)
        {
            return Job(info, () =>
            {
                RAMP_INFO got = new RAMP_INFO();
                // Left-to-right evaluation reads the info, IsRamping and the value before StopRamp
                // runs, so the stop result is printed last.
                Print("ramp ended {0} expired {1} ramping {2} at {3} stop {4}\r\n", GetRampInfo(slow, ref got), got.rampIsExpired, IsRamping(slow), slow.Value, StopRamp(slow));
                Print("input ramping {0} info {1} target {2} on output {3}\r\n", IsRamping(level), GetRampInfo(level, ref got), got.rampTargetValue, got.isRampOnOutput);
                // This polls every 50 ms until the input ramp no longer reports 1.
                while (IsRamping(level) == 1)
                    Thread.Sleep(50);
                Print("input ramp ended at {0} after {1} changes\r\n", level.Value, levelChanges > 1 ? "several" : "one");
            });
        }

        private object Queries(object info)
        {
            return Job(info, () =>
            {
                flag.Value = 1;
                Print("parameters {0} {1} {2} {3} {4} missing {5}\r\n", p1.Value, p2.Value, p3.Value, p4.Value, p5.Value, missing.Value);
                Print("defined {0}{1}{2}{3}{4} missing {5}\r\n", IsParameterDefined(p1), IsParameterDefined(p2), IsParameterDefined(p3),
                    IsParameterDefined(p4), IsParameterDefined(p5), IsParameterDefined(missing));
                Print("signals di {0} do {1} ai {2} ao {3} si {4} so {5}\r\n", IsSignalDefined(push[2]), IsSignalDefined(flag), IsSignalDefined(level),
                    IsSignalDefined(fast), IsSignalDefined(lines), IsSignalDefined(text));
            });
        }

        // By delimiter without timeout, by length with one, by a delimiter that does not come
        // (times out), by length without timeout.
        private object Gathers(object info)
        {
            return Job(info, () =>
            {
                CrestronString dest = new CrestronString(64, this);
                Print("gather [{0}]\r\n", Show(lines.Gather("\r", -1)));
                Print("gather [{0}]\r\n", Show(lines.Gather(3, 100)));
                // This overload writes the match into dest and returns a status, so the status and
                // the contents of dest are printed separately.
                Print("gather {0} [{1}]\r\n", lines.Gather("\n", dest, 20), Show(dest));
                Print("gather [{0}]\r\n", Show(lines.Gather(2)));
            });
        }

        private object GatherAsync(object info)
        {
            // Gathered is registered as the callback for each "\r"-terminated match or timeout,
            // and the value that arming returns is printed.
            return Job(info, () => Print("gather async {0}\r\n", packets.GatherAsync("\r", Gathered, 100)));
        }

        // Each match but "last" is taken and the gather rearmed; a timeout ends it.
        private object Gathered(object info)
        {
            // The gather arguments come from info; Job gets null instead of info.
            GatherEventArgs args = (GatherEventArgs)info;
            return Job(null, () =>
            {
                // && short-circuits, so RearmGather is called only for a single result that is not
                // "last\r". For example, "one\r" rearms, while a timeout or "last\r" prints 0 and
                // leaves the gather unarmed.
                Print("gathered {0} [{1}] rearm {2}\r\n", args.Results, Show(args.RxString), args.Results == 1 && args.RxString != "last\r" ? packets.RearmGather() : 0);
            });
        }

        private object RemoveGathers(object info)
        {
            // Both calls run in order, so the first call's result and then the second call's
            // result on the same buffer are printed together.
            return Job(info, () => Print("remove {0} {1}\r\n", packets.RemoveGather(), packets.RemoveGather()));
        }

        private static string Show(CrestronString value)
        {
            // A carriage return is shown as the two characters \r, so it does not split the
            // printed line.
            return value.ToString().Replace("\r", "\\r");
        }
    }
}
