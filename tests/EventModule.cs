using Crestron.Logos.SplusObjects;
using Crestron.SimplSharp;

namespace SplusManager.Tests
{
    /// <summary>
    /// A module whose S# side prints each program, system and Ethernet event it hears.
    /// </summary>
    public class EventModule : SplusObject
    {
        public EventModule(string instanceName, string referenceId, CrestronStringEncoding encoding)
            : base(instanceName, referenceId, encoding) { }

        public override void LogosSplusInitialize()
        {
            CrestronEnvironment.ProgramStatusEventHandler += e => Print("Program event {0}", e);
            CrestronEnvironment.SystemEventHandler += e => Print("System event {0}", e);
            CrestronEnvironment.EthernetEventHandler += e => Print("Ethernet event {0} {1}", e.EthernetEventType, e.EthernetAdapter);
            Print("Events ready");
        }
    }
}
