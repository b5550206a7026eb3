// Stand-in for the program and system event kinds of Crestron.SimplSharp in the platform SDK.

namespace Crestron.SimplSharp
{
    /// <summary>
    /// Program status events; Stopping is raised when the control system stops the program.
    /// </summary>
    public enum eProgramStatusEventType
    {
        Stopping,
        Paused,
        Resumed,
    }

    /// <summary>
    /// System events: the control system is about to reboot, or a removable disk came or went.
    /// </summary>
    public enum eSystemEventType
    {
        Rebooting,
        DiskInserted,
        DiskRemoved,
    }
}
