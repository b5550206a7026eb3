// Stand-in for Crestron.SimplSharp.CrestronEnvironment of the platform SDK: the host's clock and
// the program, system and Ethernet events that S# code subscribes to. The host (the S+ manager)
// raises them through the non-public Set...Event methods, which it finds by reflection.
using System;

namespace Crestron.SimplSharp
{
    public delegate void ProgramStatusEventHandler(eProgramStatusEventType programEventType);
    public delegate void SystemEventHandler(eSystemEventType systemEventType);
    public delegate void EthernetEventHandler(EthernetEventArgs ethernetEventArgs);

    public static class CrestronEnvironment
    {
        public static event ProgramStatusEventHandler ProgramStatusEventHandler;
        public static event SystemEventHandler SystemEventHandler;
        public static event EthernetEventHandler EthernetEventHandler;

        public static DateTime GetLocalTime()
        {
            return DateTime.Now;
        }

        private static void SetProgramEvent(eProgramStatusEventType programEventType)
        {
            ProgramStatusEventHandler handler = ProgramStatusEventHandler;
            if (handler != null)
                handler(programEventType);
        }

        private static void SetSystemEvent(eSystemEventType systemEventType)
        {
            SystemEventHandler handler = SystemEventHandler;
            if (handler != null)
                handler(systemEventType);
        }

        private static void SetEthernetEvent(EthernetEventArgs ethernetEventArgs)
        {
            EthernetEventHandler handler = EthernetEventHandler;
            if (handler != null)
                handler(ethernetEventArgs);
        }
    }
}
