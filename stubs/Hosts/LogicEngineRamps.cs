// Stand-in for the logic engine's analog ramps (part of LogicEngineStandIn): a ramp moves the
// value the logic engine holds for an analog output or input from its base to its target over
// its transition time, printing the OUT line of each step of an output ramp and sending each step
// of an input ramp to the module as an input change. The ramp queries carry a RAMP_INFO at the
// message's data offset; the answer carries it back with its status and isRampOnOutput set.
// What the RAMP_INFO fields mean here (times in hundredths of a second, like waits):
//   rampBaseValue       the start value; outside the bounds (the default 100000) the held value
//   rampTargetValue     the end value, kept within rampLowerBound..rampUpperBound
//   rampTransitionTime  the ramp's time when rampIsAbsolute is 1; when 0, the time of a move over
//                       the whole span between the bounds, so a shorter move takes less time
//   rampIsSigned        the bounds and values are signed 16-bit values
//   rampIsRunnable      0: the ramp is refused (status -1)
//   rampIdentifier, rampBaseTime  set by CreateRamp: a new number and the start time
//   rampIsExpired       1 once the ramp has reached its target or was stopped
//   status              create, stop and get-info: 0 done, -1 no ramp to act on; is-ramping:
//                       1 or 0; compare by id or attribute (target, time, bounds): 1 same, 0 not
using System;
using System.Collections.Generic;
using System.Threading;
using Crestron.Console;

namespace Crestron.Infrastructure
{
    internal static partial class LogicEngineStandIn
    {
        private const int RampCreate = 5, RampGetInfo = 6, RampIsRamping = 7, RampStop = 8, RampCompareAttribute = 9, RampCompareId = 10;
        // RAMP_INFO field offsets (sequential layout of the library's struct) and its size.
        private const int RSigned = 0, RAbsolute = 2, RRunnable = 4, RExpired = 6, RStatus = 8, ROnOutput = 10;
        private const int RUpper = 12, RLower = 16, RBase = 20, RTarget = 24, RBaseTime = 28, RTime = 32, RId = 36, RampInfoSize = 40;
        private const int AnalogInput = 5, RampStepMs = 50;

        private sealed class Ramp
        {
            public byte[] Info;
            public uint Symbol, Join;
            public bool Output, Running;
            public int From, To, Last;
            public long DurationMs;
            public DateTime Start;
            public Timer Timer;
        }

        private static readonly Dictionary<string, Ramp> s_ramps = new Dictionary<string, Ramp>();
        private static int s_lastRampId;

        /// <summary>
        /// A "<symbol> r <join> <target> <time>" line: the logic ramps that analog input.
        /// </summary>
        private static void RampInput(uint symbol, uint join, string[] values)
        {
            byte[] info = new byte[RampInfoSize];
            Put(info, RUpper, 65535);
            Put(info, RBase, 100000);
            Put(info, RTarget, int.Parse(values[0]));
            Put(info, RTime, int.Parse(values[1]));
            Put16(info, RAbsolute, 1);
            Put16(info, RRunnable, 1);
            lock (s_ramps)
                StartRamp(symbol, join, false, info);
        }

        /// <summary>
        /// Answers a ramp query on an analog output or input with the RAMP_INFO it carried.
        /// </summary>
        private static void AnswerRamp(uint symbol, int signalType, uint join, int queryType, byte[] data)
        {
            bool output = signalType != AnalogInput;
            byte[] info = new byte[RampInfoSize];
            Buffer.BlockCopy(data, DataOffset, info, 0, RampInfoSize);
            int status = 0;
            lock (s_ramps)
            {
                Ramp ramp;
                s_ramps.TryGetValue(Key(symbol, Analog, join, output), out ramp);
                bool running = ramp != null && ramp.Running;
                switch (queryType)
                {
                    case RampCreate:
                        status = StartRamp(symbol, join, output, info);
                        break;
                    case RampGetInfo:
                        status = ramp == null ? -1 : 0;
                        if (ramp != null)
                            info = (byte[])ramp.Info.Clone();
                        break;
                    case RampIsRamping:
                        status = running ? 1 : 0;
                        break;
                    case RampStop:
                        status = running ? 0 : -1;
                        if (running)
                            EndRamp(ramp);
                        break;
                    case RampCompareId:
                        status = ramp != null && Get(ramp.Info, RId) == Get(info, RId) ? 1 : 0;
                        break;
                    case RampCompareAttribute:
                        status = 1;
                        foreach (int field in new int[] { RTarget, RTime, RUpper, RLower })
                            if (ramp == null || Get(ramp.Info, field) != Get(info, field))
                                status = 0;
                        break;
                }
            }
            Put16(info, ROnOutput, output ? 1 : 0);
            Put16(info, RStatus, status);
            Send(Message(TypeQueryResponse, symbol, signalType, join, status, null, queryType, info));
        }

        /// <summary>
        /// Starts a ramp on the signal in place of the one it had; fills in its identifier and
        /// base time. Returns the status (0 started, -1 refused).
        /// </summary>
        private static int StartRamp(uint symbol, uint join, bool output, byte[] info)
        {
            if (Get16(info, RRunnable) == 0)
                return -1;
            bool signed = Get16(info, RSigned) != 0;
            int lower = Get(info, RLower), upper = Get(info, RUpper), from = Get(info, RBase);
            if (from < lower || from > upper)
            {
                object held;
                lock (s_held)
                    s_held.TryGetValue(Key(symbol, Analog, join, output), out held);
                int value = held is int ? (int)held : 0;
                from = Math.Min(upper, Math.Max(lower, signed ? (short)value : (ushort)value));
            }
            int to = Math.Min(upper, Math.Max(lower, Get(info, RTarget)));
            long ms = (long)(uint)Get(info, RTime) * 10;
            if (Get16(info, RAbsolute) == 0 && upper > lower)
                ms = ms * Math.Abs(to - from) / (upper - lower);
            Put(info, RId, ++s_lastRampId);
            Put(info, RBaseTime, Environment.TickCount / 10);
            Put16(info, RExpired, 0);
            string key = Key(symbol, Analog, join, output);
            Ramp previous;
            if (s_ramps.TryGetValue(key, out previous) && previous.Running)
                EndRamp(previous);
            Ramp ramp = new Ramp { Info = (byte[])info.Clone(), Symbol = symbol, Join = join, Output = output, Running = true,
                From = from, To = to, Last = int.MinValue, DurationMs = ms, Start = DateTime.UtcNow };
            s_ramps[key] = ramp;
            ramp.Timer = new Timer(StepRamp, ramp, 0, RampStepMs);
            return 0;
        }

        private static void StepRamp(object state)
        {
            Ramp ramp = (Ramp)state;
            lock (s_ramps)
            {
                if (!ramp.Running)
                    return;
                double done = ramp.DurationMs <= 0 ? 1 : Math.Min(1, (DateTime.UtcNow - ramp.Start).TotalMilliseconds / ramp.DurationMs);
                int value = ramp.From + (int)Math.Round((ramp.To - ramp.From) * done);
                if (value != ramp.Last)
                {
                    ramp.Last = value;
                    ushort analog = (ushort)value;
                    Hold(ramp.Symbol, Analog, ramp.Join, (int)analog, ramp.Output);
                    if (ramp.Output)
                        ConsoleServiceInterface.PrintLine(string.Format("OUT {0} a {1} {2}", ramp.Symbol, ramp.Join + 1, analog));
                    else
                        Send(Message(TypeSignal, ramp.Symbol, Analog, ramp.Join, analog, (string)null));
                }
                if (done >= 1)
                    EndRamp(ramp);
            }
        }

        private static void EndRamp(Ramp ramp)
        {
            ramp.Running = false;
            ramp.Timer.Dispose();
            Put16(ramp.Info, RExpired, 1);
        }

        private static int Get(byte[] info, int offset)
        {
            return BitConverter.ToInt32(info, offset);
        }

        private static int Get16(byte[] info, int offset)
        {
            return BitConverter.ToInt16(info, offset);
        }

        private static void Put(byte[] info, int offset, int value)
        {
            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, info, offset, 4);
        }

        private static void Put16(byte[] info, int offset, int value)
        {
            Buffer.BlockCopy(BitConverter.GetBytes((short)value), 0, info, offset, 2);
        }
    }
}
