// Stand-in for NativeInterop.CoreDLL, the operating-system calls of the platform: events kept
// as System.Threading.EventWaitHandle objects behind handle numbers (named events are shared by
// name in the process), Windows CE style thread priorities (0-255, lower runs first, 251 normal)
// mapped onto Thread.Priority, thread run times, and the NVRAM device control call.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;

namespace NativeInterop
{
    public static class CoreDLL
    {
        public const uint WAIT_OBJECT_0 = 0;

        // NVRAM driver control codes, laid out like CTL_CODE(FILE_DEVICE_UNKNOWN, 0x801..,
        // METHOD_BUFFERED, FILE_ANY_ACCESS).
        public const uint IOCTL_NVRAM_ALLOCATE_BLOCK = (0x22 << 16) | (0x801 << 2);
        public const uint IOCTL_NVRAM_GET_TOTAL_FREE_MEM = (0x22 << 16) | (0x802 << 2);
        public const uint IOCTL_NVRAM_GET_BLOCK_SIZE = (0x22 << 16) | (0x803 << 2);
        public const uint IOCTL_NVRAM_CLEAR = (0x22 << 16) | (0x804 << 2);

        private const int WAIT_TIMEOUT = 0x102;
        private const int WAIT_FAILED = -1;
        private const int NormalThreadPriority = 251;

        private sealed class EventEntry
        {
            public EventWaitHandle Event;
            public string Name;
            public int Handles;
        }

        private sealed class ThreadEntry
        {
            public int Priority = NormalThreadPriority;
            public readonly long FirstSeen = Stopwatch.GetTimestamp();
        }

        private static readonly object s_lock = new object();
        private static readonly Dictionary<IntPtr, EventEntry> s_events = new Dictionary<IntPtr, EventEntry>();
        private static readonly Dictionary<string, EventEntry> s_namedEvents = new Dictionary<string, EventEntry>();
        private static readonly ConditionalWeakTable<Thread, ThreadEntry> s_threads = new ConditionalWeakTable<Thread, ThreadEntry>();
        private static long s_lastHandle = 0x100;

        /// <summary>
        /// Creates an event, or opens the event of that name when one exists (then manualReset
        /// and initialState are ignored). Returns a new handle, never IntPtr.Zero.
        /// </summary>
        public static IntPtr CreateEvent(IntPtr eventAttributes, bool manualReset, bool initialState, string name)
        {
            lock (s_lock)
            {
                EventEntry entry;
                if (name == null || !s_namedEvents.TryGetValue(name, out entry))
                {
                    entry = new EventEntry();
                    entry.Event = new EventWaitHandle(initialState, manualReset ? EventResetMode.ManualReset : EventResetMode.AutoReset);
                    entry.Name = name;
                    if (name != null)
                    {
                        s_namedEvents.Add(name, entry);
                    }
                }
                entry.Handles++;
                s_lastHandle += 4;
                IntPtr handle = new IntPtr(s_lastHandle);
                s_events.Add(handle, entry);
                return handle;
            }
        }

        /// <summary>
        /// Closes a handle from CreateEvent. The event goes away with its last handle; a thread
        /// still waiting on it keeps it alive, as the operating system does.
        /// </summary>
        public static bool CloseHandle(IntPtr handle)
        {
            lock (s_lock)
            {
                EventEntry entry;
                if (!s_events.TryGetValue(handle, out entry))
                {
                    return false;
                }
                s_events.Remove(handle);
                if (--entry.Handles == 0 && entry.Name != null)
                {
                    s_namedEvents.Remove(entry.Name);
                }
                return true;
            }
        }

        /// <summary>
        /// Signals the event of a handle from CreateEvent; false for any other handle.
        /// </summary>
        public static bool SetEvent(IntPtr handle)
        {
            EventEntry entry;
            lock (s_lock)
            {
                if (!s_events.TryGetValue(handle, out entry))
                {
                    return false;
                }
            }
            return entry.Event.Set();
        }

        /// <summary>
        /// Resets the event of a handle from CreateEvent (the host stand-ins pulse named events).
        /// </summary>
        internal static bool ResetEvent(IntPtr handle)
        {
            EventEntry entry;
            lock (s_lock)
            {
                if (!s_events.TryGetValue(handle, out entry))
                {
                    return false;
                }
            }
            return entry.Event.Reset();
        }

        /// <summary>
        /// Waits for one (or, with waitAll, every) event of the first count handles; a negative
        /// timeout waits forever. Returns WAIT_OBJECT_0 plus the index of the signalled event (the
        /// lowest when several are), 0x102 on timeout, and -1 for a handle that is not an event.
        /// </summary>
        public static int WaitForMultipleObjects(uint count, IntPtr[] handles, bool waitAll, int timeoutMs)
        {
            if (handles == null || count == 0 || count > handles.Length)
            {
                return WAIT_FAILED;
            }
            WaitHandle[] waitHandles = new WaitHandle[count];
            lock (s_lock)
            {
                for (int i = 0; i < count; i++)
                {
                    EventEntry entry;
                    if (!s_events.TryGetValue(handles[i], out entry))
                    {
                        return WAIT_FAILED;
                    }
                    waitHandles[i] = entry.Event;
                }
            }
            int timeout = timeoutMs < 0 ? Timeout.Infinite : timeoutMs;
            if (waitAll)
            {
                return WaitHandle.WaitAll(waitHandles, timeout) ? (int)WAIT_OBJECT_0 : WAIT_TIMEOUT;
            }
            int index = WaitHandle.WaitAny(waitHandles, timeout);
            return index == WaitHandle.WaitTimeout ? WAIT_TIMEOUT : (int)WAIT_OBJECT_0 + index;
        }

        /// <summary>
        /// The Windows CE NVRAM device. This processor is not Windows CE (its NVRAM is the driver
        /// NvramDll loads), so no such device is open and every request fails (0, nothing returned).
        /// </summary>
        public static int DeviceIoControlCE(int device, uint ioControlCode, byte[] inBuffer, uint inBufferSize,
            byte[] outBuffer, uint outBufferSize, ref uint bytesReturned, IntPtr overlapped)
        {
            bytesReturned = 0;
            return 0;
        }

        public static int GetCurrentThreadPriority()
        {
            return GetThreadPriority(Thread.CurrentThread);
        }

        /// <summary>
        /// The priority last set through SetThreadPriority, 251 (normal) before that.
        /// </summary>
        public static int GetThreadPriority(Thread thread)
        {
            return s_threads.GetOrCreateValue(thread).Priority;
        }

        /// <summary>
        /// Records the priority (0-255) and sets the nearest Thread.Priority: below 100 Highest,
        /// below 150 AboveNormal, 150 to 251 Normal (S+ code uses Normal where it sets 150), up to
        /// 254 BelowNormal, 255 Lowest. False for a priority out of range or a thread that ended.
        /// </summary>
        public static bool SetThreadPriority(Thread thread, int priority)
        {
            if (priority < 0 || priority > 255)
            {
                return false;
            }
            ThreadPriority managed = priority < 100 ? ThreadPriority.Highest
                : priority < 150 ? ThreadPriority.AboveNormal
                : priority <= 251 ? ThreadPriority.Normal
                : priority < 255 ? ThreadPriority.BelowNormal
                : ThreadPriority.Lowest;
            try
            {
                thread.Priority = managed;
            }
            catch (ThreadStateException)
            {
                return false;
            }
            s_threads.GetOrCreateValue(thread).Priority = priority;
            return true;
        }

        /// <summary>
        /// The thread's run time in 100 ns units. Mono cannot read another thread's CPU time, so
        /// this is the wall time since this class first saw the thread; callers only subtract two
        /// readings of the same thread.
        /// </summary>
        public static ulong GetUserModeExecutionTime(Thread thread)
        {
            long elapsed = Stopwatch.GetTimestamp() - s_threads.GetOrCreateValue(thread).FirstSeen;
            return (ulong)(elapsed * (10000000.0 / Stopwatch.Frequency));
        }
    }
}
