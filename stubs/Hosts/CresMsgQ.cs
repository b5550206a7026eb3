// Stand-in for the operating system's message queues between the logic engine and the S+
// manager (Crestron.Infrastructure.CresMsgQ): named in-process queues of byte messages. Opening
// the queue to the logic engine starts the logic engine stand-in, which opens both by name.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace Crestron.Infrastructure
{
    public class CresMsgQMessage
    {
        public byte[] Data;
        public int Length;

        public CresMsgQMessage(int maxMessageSize)
        {
            Data = new byte[maxMessageSize];
        }
    }

    public class CresMsgQ
    {
        private class Shared
        {
            public readonly Queue<byte[]> Messages = new Queue<byte[]>();
            public readonly List<CresMsgQ> Openers = new List<CresMsgQ>();
            public int MaxMessages, MaxMessageSize;
        }

        private static readonly Dictionary<string, Shared> s_queues = new Dictionary<string, Shared>();
        private readonly Shared m_shared;
        private bool m_closed;

        /// <summary>
        /// Raised on a worker thread after a message has been written to the queue.
        /// </summary>
        public event EventHandler DataOnQueueChanged;

        public CresMsgQ(string name, int maxMessages, int maxMessageSize)
        {
            lock (s_queues)
            {
                if (!s_queues.TryGetValue(name, out m_shared))
                    s_queues[name] = m_shared = new Shared { MaxMessages = maxMessages, MaxMessageSize = maxMessageSize };
                m_shared.Openers.Add(this);
            }
            if (name.StartsWith(LogicEngineStandIn.ToLogicQueuePrefix))
                LogicEngineStandIn.Start(name.Substring(LogicEngineStandIn.ToLogicQueuePrefix.Length));
        }

        /// <summary>
        /// False when the queue is closed, full, or the message is larger than its messages may be.
        /// </summary>
        public bool WriteMessage(byte[] data, int length)
        {
            CresMsgQ[] openers;
            lock (m_shared)
            {
                if (m_closed || length > m_shared.MaxMessageSize || m_shared.Messages.Count >= m_shared.MaxMessages)
                    return false;
                byte[] copy = new byte[length];
                Buffer.BlockCopy(data, 0, copy, 0, length);
                m_shared.Messages.Enqueue(copy);
                openers = m_shared.Openers.ToArray();
            }
            foreach (CresMsgQ opener in openers)
            {
                EventHandler handler = opener.DataOnQueueChanged;
                if (handler != null)
                    ThreadPool.QueueUserWorkItem(state => handler(opener, EventArgs.Empty));
            }
            return true;
        }

        /// <summary>
        /// Takes the oldest message into message; false when the queue is empty or closed.
        /// </summary>
        public bool ReadMessage(CresMsgQMessage message)
        {
            lock (m_shared)
            {
                if (m_closed || m_shared.Messages.Count == 0)
                    return false;
                byte[] data = m_shared.Messages.Dequeue();
                message.Length = Math.Min(data.Length, message.Data.Length);
                Buffer.BlockCopy(data, 0, message.Data, 0, message.Length);
                return true;
            }
        }

        public void Close()
        {
            lock (m_shared)
            {
                m_closed = true;
                m_shared.Openers.Remove(this);
            }
        }
    }

    public static class SPlusGlobalConst
    {
        public const int CRES_MSG_Q_MAX_HEADER = 64;
    }

    /// <summary>
    /// Stand-in for the system manager's watchdog interface.
    /// </summary>
    public class WatchDogInterface
    {
        /// <summary>
        /// A system event the system manager reports to the program.
        /// </summary>
        public static event Action<Crestron.SimplSharp.eSystemEventType> SystemEventReceived;

        internal static void RaiseSystemEvent(Crestron.SimplSharp.eSystemEventType systemEvent)
        {
            Action<Crestron.SimplSharp.eSystemEventType> handler = SystemEventReceived;
            if (handler != null)
                handler(systemEvent);
        }

        /// <summary>
        /// A program runs when the process ID it recorded in the registry is a live process.
        /// </summary>
        public bool IsSpecifiedProgramRunning(uint programNumber)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(string.Format(@"Crestron\Start\LogicEngine\App{0:00}", programNumber)))
            {
                if (key == null || key.GetValue("CurrentSplusProcessId") == null)
                    return false;
                try
                {
                    return !Process.GetProcessById(Convert.ToInt32(key.GetValue("CurrentSplusProcessId"))).HasExited;
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }
        }
    }

    public static class DataExtractor
    {
        public static byte[] StructureToByteArray(object structure)
        {
            byte[] bytes = new byte[Marshal.SizeOf(structure)];
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(structure, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }
            return bytes;
        }
    }
}
