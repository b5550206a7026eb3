// Stand-in for the Ethernet event types of Crestron.SimplSharp in the platform SDK: the
// adapter kinds, link events and the arguments the manager hands to the library on a link change.
using System;

namespace Crestron.SimplSharp
{
    public enum EthernetAdapterType
    {
        EthernetLANAdapter,
        EthernetWIFIAdapter,
        EthernetPPPAdapter,
        EthernetLAN2Adapter,
        EthernetUnknownAdapter,
    }

    public enum eEthernetEventType
    {
        LinkDown,
        LinkUp,
    }

    public class EthernetEventArgs : EventArgs
    {
        public EthernetEventArgs(eEthernetEventType ethernetEventType, EthernetAdapterType ethernetAdapter)
        {
            EthernetEventType = ethernetEventType;
            EthernetAdapter = ethernetAdapter;
        }

        public eEthernetEventType EthernetEventType { get; private set; }
        public EthernetAdapterType EthernetAdapter { get; private set; }
    }
}
