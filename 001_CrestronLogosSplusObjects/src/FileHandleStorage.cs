/*
 * Hands out short file handle numbers under a critical section and reuses released numbers before
 * issuing new ones. Fresh numbers start at 0 and rise by one. Released numbers wait in a list and
 * are given back in the order they were released.
 */
using System;
using System.Collections.Generic;
using Crestron.Infrastructure;
namespace Crestron.Logos.SplusObjects
{

    /// <summary>
    /// Thread-safe storage for File Handle determination.
    /// </summary>
    public class FileHandleStorage
    {
        private readonly List<short> _reclaimedFileHandles;
        private short _nextFileHandle;
        private CCriticalSection _fileHandleCriticalSection = new CCriticalSection();

        public FileHandleStorage()
        {
            _reclaimedFileHandles = new List<short>();
        }

        /// <summary>
        /// With no released handles it returns the counter and then increments it, so three calls
        /// give 0, 1 and 2; otherwise it takes the earliest released handle. A caught exception is
        /// logged, and the method returns 0.
        /// </summary>
        public short GetNextFileHandle()
        {
            short returnFileHandle = 0;
            try
            {
                _fileHandleCriticalSection.Enter();
                if (_reclaimedFileHandles.Count == 0)
                {
                    returnFileHandle = _nextFileHandle;
                    ++_nextFileHandle;
                }
                else
                {
                    returnFileHandle = _reclaimedFileHandles[0];
                    _reclaimedFileHandles.RemoveAt(0);
                }
            }
            catch (Exception e)
            {
                Logger.Exception("GetNextFileHandle", e);
            }
            finally
            {
                if (!_fileHandleCriticalSection.Disposed)
                {
                    _fileHandleCriticalSection.Leave();
                }
            }

            return returnFileHandle;
        }

        /// <summary>
        /// Returns false and logs when the handle is already waiting for reuse, so a double release
        /// cannot put the same number in the list twice. Any other value is accepted without
        /// checking that it was ever issued.
        /// </summary>
        public bool ReleaseSpecifiedFileHandle(short fileHandle)
        {
            bool returnValue = false;
            try
            {
                _fileHandleCriticalSection.Enter();
                if (_reclaimedFileHandles.Contains(fileHandle))
                {
                    Logger.Error(String.Format(" ReleaseSpecifiedFileHandle: File handle {0} already in list.", fileHandle));
                }
                else
                {
                    returnValue = true;
                    _reclaimedFileHandles.Add(fileHandle);
                }
            }
            catch (Exception e)
            {
                Logger.Exception("ReleaseSpecifiedFileHandle", e);
            }
            finally
            {
                if (!_fileHandleCriticalSection.Disposed)
                {
                    _fileHandleCriticalSection.Leave();
                }
            }

            return returnValue;
        }
    }
}
