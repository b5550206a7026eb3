using System.Collections.Generic;
using System.IO;
using System.Threading;
using Crestron.SimplSharp;

namespace Crestron.Logos.SplusObjects
{
    public class FileUser
    {
        public Dictionary<int, FileDetails> FilesOpenedByUser;      //contains a list of files currently open by this user
        public List<System.IO.FileSystemInfo> FileSearchList; //A list of files used when searching for any particular file(s)
        public bool HaveOperationsStarted;
        private AutoResetEvent m_NewDiskEvent;
        private bool m_waitingForDisk;        

        public string CurrentDirectory;
        /// <summary>
        /// The count starts at 1 for the thread that creates the user.
        /// </summary>
        public int ReferenceCount; // number of threads which are using this FILEUSER

        public FileUser()
        {
            // The default current directory is the root. On a PC it becomes the per-room directory
            // from GetXioHome.
            CurrentDirectory = Path.DirectorySeparatorChar.ToString();
            HaveOperationsStarted = true;
            FileSearchList = null;
            ReferenceCount = 1;                  
            FilesOpenedByUser = new Dictionary<int, FileDetails>();
            m_NewDiskEvent = new AutoResetEvent(false);
            m_waitingForDisk = false;
            if (InitialParametersClass.IsPlatformPc())
                CurrentDirectory = GetXioHome();
        }

        public string GetXioHome()
        {
            string xioHome = MiscUtils.ReadEnvironmentVariable("CRESTRON_XIO_EDGE_HOME");
            // The room path is appended directly to the variable's value, so that value must end
            // with a separator.
            xioHome += "RunningPrograms/" + InitialParametersClass.RoomId + "/";

            return xioHome;
        }

        /// <summary>
        /// Puts the current user thread into a wait state waiting on new disk insertion.
        /// </summary>
        public short WaitForNewDisk()
        {
            // Returns 0 when woken by NewDiskInserted, and -1 if the wait throws, for example
            // after CleanUp has closed the event.
            short result = 0;
            try
            {
                m_waitingForDisk = true;
                m_NewDiskEvent.WaitOne();
            }
            catch
            {
                result = -1;
            }
            m_waitingForDisk = false;
            return result;
        }
        /// <summary>
        /// Sets an event informing any functions waiting on new disk insertion.
        /// </summary>
        public void NewDiskInserted()
        {
            try
            {
                // The event is set only while a thread waits, so a disk inserted with no waiter is
                // not remembered for a later WaitForNewDisk.
                if (m_waitingForDisk)
                    m_NewDiskEvent.Set();
            }
            catch
            {
            }

        }
        public void CleanUp()
        {
            m_NewDiskEvent.Close();
        }

    }
}
