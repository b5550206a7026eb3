namespace Crestron.Logos.SplusManager
{
    using Crestron.Infrastructure;
    using Crestron.Logos.SplusObjects;
    using Microsoft.Win32;
    using NativeInterop;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// The program's NVRAM: read at start, handed out to the modules' NVRAM structures one after
    /// another, and saved by nvrThread every NVRAM_THREAD_SLEEP_DURATION.
    /// </summary>
    public partial class SplusManager
    {
        private readonly List<SplusObject> m_NvramModules = new List<SplusObject>();
        private uint m_uiNextNvramOffset;

        /// <summary>
        /// Opens the driver, reserves the program's block and reads it into both copies. Without a
        /// size, or when any step fails, the program runs without NVRAM.
        /// </summary>
        private void OpenNvramDriver()
        {
            m_oNVRAMThreadWriteLockObject = new object();
            if (nvSize == 0)
                return;
            int handle;
            if (NvramDll.NVRamManagerInterfaceOpen(out handle) == 0)
            {
                ErrLogger.LogError("SIMPL+: Could not open the NVRAM driver\r\n");
                nvrDriverHandle = (IntPtr)(-1);
                return;
            }
            nvrDriverHandle = (IntPtr)handle;
            RegistryKey key = Registry.LocalMachine.OpenSubKey(String.Format(@"Crestron\Start\LogicEngine\App{0:00}", m_appNumber), true);
            if (key != null)
            {
                key.SetValue("SplusNvramHandle", (int)nvrDriverHandle, RegistryValueKind.DWord);
                key.Close();
            }
            else
            {
                Logger.Error("Could not write SplusNvramHandle to registry in OpenNvramDriver().");
            }
            if (!GetNVRAMMemory())
                return;

            uint bytesRead;
            currNVCopy = new byte[nvSize];
            if (NvramDll.NVRamManagerInterfaceRead((int)nvrDriverHandle, currNVCopy, nvSize, out bytesRead) == 0 || bytesRead != nvSize)
            {
                ErrLogger.LogError("SIMPL+: Error reading NVRAM\r\n");
                CloseNvramDriver();
                return;
            }
            splusNVCopy = (byte[])currNVCopy.Clone();
            m_bNVRAMInitValid = true;
            nvrThread = new Thread(NvramThread) { IsBackground = true, Name = "SplusNvram" };
            nvrThread.Start();
        }

        /// <summary>
        /// Runs inside each module's Initialize: the module's NVRAM structure goes after the ones
        /// before it, and gets back what the program's NVRAM held at start.
        /// </summary>
        public void UpdateModuleNVRAM(SplusObject module)
        {
            if (!m_bNVRAMInitValid || module.NVRAM == null || module.NVRAM.Size == 0)
                return;
            if (m_uiNextNvramOffset + module.NVRAM.Size > nvSize)
            {
                ErrLogger.LogError(String.Format("SIMPL+: NVRAM of {0} ({1} bytes) does not fit in the program's {2} bytes of NVRAM; it will not be saved\r\n",
                    module.InstanceName, module.NVRAM.Size, nvSize));
                return;
            }
            module.nvramOffset = m_uiNextNvramOffset;
            m_uiNextNvramOffset += module.NVRAM.Size;
            module.ConvertByteArrToNVStruct(splusNVCopy);
            lock (m_NvramModules)
            {
                m_NvramModules.Add(module);
            }
        }

        /// <summary>
        /// Each pass gathers the NVRAM structures of the ready modules into splusNVCopy and writes
        /// it when it differs from currNVCopy, what the driver holds. CloseNvramDriver aborts the
        /// thread, so changes made after the last pass are not saved.
        /// </summary>
        private void NvramThread()
        {
            while (true)
            {
                Thread.Sleep(NVRAM_THREAD_SLEEP_DURATION);
                try
                {
                    SplusObject[] modules;
                    lock (m_NvramModules)
                    {
                        modules = m_NvramModules.ToArray();
                    }
                    foreach (SplusObject module in modules)
                    {
                        if (module.IsObjectReadyForNVOps)
                            module.ConvertNVStructToByteArr(ref splusNVCopy);
                    }
                    if (!splusNVCopy.SequenceEqual(currNVCopy))
                        WriteNvram();
                }
                catch (Exception e)
                {
                    if (!(e is ThreadAbortException))
                        ErrLogger.LogError(String.Format("SIMPL+: Error saving NVRAM: {0}\r\n", e.Message));
                }
            }
        }

        private void WriteNvram()
        {
            lock (m_oNVRAMThreadWriteLockObject)
            {
                uint bytesWritten;
                if (NvramDll.NVRamManagerInterfaceWrite((int)nvrDriverHandle, splusNVCopy, nvSize, out bytesWritten) != 0 && bytesWritten == nvSize)
                {
                    Buffer.BlockCopy(splusNVCopy, 0, currNVCopy, 0, (int)nvSize);
                    m_iNumNVRWriteFailures = 0;
                }
                else if (++m_iNumNVRWriteFailures == NVRAM_MAX_CONSECUTIVE_WRITE_FAILURES)
                {
                    ErrLogger.LogError(String.Format("SIMPL+: {0} NVRAM writes in a row failed\r\n", m_iNumNVRWriteFailures));
                }
            }
        }
    }
}
