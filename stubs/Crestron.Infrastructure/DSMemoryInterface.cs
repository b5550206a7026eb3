// Stand-in for Crestron.Infrastructure.DSMemoryInterface of the platform SDK: the memory
// region where each program publishes its direct sockets for the system's diagnostics. Here it
// is a table in memory per program, keyed by socket id.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Crestron.Infrastructure
{
    public static class DSMemoryInterface
    {
        /// <summary>
        /// The record as the library marshals it to unmanaged memory. Its strings are held inline
        /// (longer ones are cut), so the record holds no pointers to free.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct DIRECT_SOCKET_STRUCT
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string ModuleName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string InstanceName;
            public uint SocketType;
            public uint SocketId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string SocketAddress;
            public uint SocketStatus;
            public uint SocketPort;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string SocketConnectTime;
            public uint InterfaceType;
        }

        // Program number to that program's records by socket id.
        private static readonly Dictionary<int, Dictionary<uint, DIRECT_SOCKET_STRUCT>> s_regions = new Dictionary<int, Dictionary<uint, DIRECT_SOCKET_STRUCT>>();

        /// <summary>
        /// Reads the record at directSocketStruct and stores it, replacing the program's record
        /// with the same socket id.
        /// </summary>
        public static bool SaveDirectSocketInfo(IntPtr directSocketStruct, int appNumber)
        {
            if (directSocketStruct == IntPtr.Zero)
            {
                return false;
            }
            DIRECT_SOCKET_STRUCT record = (DIRECT_SOCKET_STRUCT)Marshal.PtrToStructure(directSocketStruct, typeof(DIRECT_SOCKET_STRUCT));
            lock (s_regions)
            {
                Dictionary<uint, DIRECT_SOCKET_STRUCT> region;
                if (!s_regions.TryGetValue(appNumber, out region))
                {
                    region = new Dictionary<uint, DIRECT_SOCKET_STRUCT>();
                    s_regions.Add(appNumber, region);
                }
                region[record.SocketId] = record;
            }
            return true;
        }

        /// <summary>
        /// Removes the program's record for the socket id. True when no such record is left,
        /// including when there was none.
        /// </summary>
        public static bool InValidateDirectSocketInfoEx(int appNumber, int socketId)
        {
            lock (s_regions)
            {
                Dictionary<uint, DIRECT_SOCKET_STRUCT> region;
                if (s_regions.TryGetValue(appNumber, out region))
                {
                    region.Remove((uint)socketId);
                }
            }
            return true;
        }

        public static void ClearAppDirectSocketList(int appNumber)
        {
            lock (s_regions)
            {
                Dictionary<uint, DIRECT_SOCKET_STRUCT> region;
                if (s_regions.TryGetValue(appNumber, out region))
                {
                    region.Clear();
                }
            }
        }

        public static void DeInitDirectSocketMemoryRegion(int appNumber)
        {
            lock (s_regions)
            {
                s_regions.Remove(appNumber);
            }
        }
    }
}
