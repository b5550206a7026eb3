/*
 * Holds fixed queue limits and a timeout for the S+ logic interface, an eight-byte
 * block-allocation record, and two event-argument types that each carry one event kind. The event
 * kinds are set once in the constructors and cannot be changed afterwards.
 */
using System;
using Crestron.SimplSharp;
using NativeInterop;

namespace Crestron.Logos.SplusManager
{
    public class SPLUS_LOGIC_INTERFACE_APP_DEFINES
    {
        public const int SYMBOL_INPUT_SIGNAL_QUEUE_TIMEOUT = 20000;
        public const int LOGIC_TO_SPLUS_MAX_INPUT_QUE_ENTRIES = 50;
        public const int SPLUS_TO_LOGIC_MAX_INPUT_QUE_ENTRIES = 100;
    }

    public struct NVRAM_ALLOCATE_BLOCK_DATA
    {
        public uint AppNumber;
        public uint SizeRequested;

        /// <summary>
        /// Packs AppNumber into bytes 0 to 3 and SizeRequested into bytes 4 to 7, each in the
        /// machine's native byte order. For example, AppNumber 1 on a little-endian host becomes 01
        /// 00 00 00.
        /// </summary>
        public byte[] GetBytes()
        {
            var data = new byte[8];
            Array.Copy(BitConverter.GetBytes(AppNumber), 0, data, 0, 4);
            Array.Copy(BitConverter.GetBytes(SizeRequested), 0, data, 4, 4);
            return data;
        }
    }

    internal class SystemEventArgs : EventArgs
    {
        public SystemEventArgs(eSystemEventType systemEvent)
        {
            SystemEvent = systemEvent;
        }

        public eSystemEventType SystemEvent { get; private set; }
    }

    internal class ProgramStatusEventArgs : EventArgs
    {
        public ProgramStatusEventArgs(eProgramStatusEventType programStatusEvent)
        {
            ProgramStatusEvent = programStatusEvent;
        }

        public eProgramStatusEventType ProgramStatusEvent { get; private set; }
    }
}
