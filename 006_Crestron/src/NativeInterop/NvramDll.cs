/*
 * Declares P/Invoke entry points into a native NVRAM manager library. Open returns a handle
 * through its out parameter, and read, write, allocate and close take that handle. Getting the
 * unused total, getting a block size and clearing take no handle. Every integer status code is
 * returned to the caller as it comes back from the library.
 */
using System;
using System.Runtime.InteropServices;

namespace NativeInterop
{
    public class NvramDll
    {
        [DllImport("libNVRamManagerInterface.so")]
        public static extern int NVRamManagerInterfaceOpen(out int handle);

        [DllImport("libNVRamManagerInterface.so")]
        public static extern void NVRamManagerInterfaceClose(int handle);

        /// <summary>
        /// The caller supplies a buffer of at least size bytes. Because of [Out], the data the
        /// library writes is marshalled back into that array, and BytesRead gives the count that
        /// was filled.
        /// </summary>
        [DllImport("libNVRamManagerInterface.so")]
        public static extern int NVRamManagerInterfaceRead(int handle, [Out] byte[] pReadData, uint size, out uint BytesRead);

        /// <summary>
        /// Because of [In], the array is only marshalled toward the library. Any change the library
        /// makes to the buffer is not copied back.
        /// </summary>
        [DllImport("libNVRamManagerInterface.so")]
        public static extern int NVRamManagerInterfaceWrite(int handle, [In] byte[] pWriteData, uint size, out uint bytesWritten);

        [DllImport("libNVRamManagerInterface.so")]
        public static extern int NVRamManagerInterfaceAllocateBlock(int handle, uint BlockNumber, uint SizeRequested);
        
        [DllImport("libNVRamManagerInterface.so")]
        public static extern int NVRamManagerInterfaceGetTotalUnused(out uint totalFreeMemory);
        
        [DllImport("libNVRamManagerInterface.so")]
        public static extern int NVRamManagerInterfaceGetBlocksize(uint BlockNumber, out uint BlockSize);

        [DllImport("libNVRamManagerInterface.so")]
        public static extern int NVRamManagerInterfaceClear(uint BeginBlock, uint NumBlocks, uint freeMemory, uint flush);
    }
}
