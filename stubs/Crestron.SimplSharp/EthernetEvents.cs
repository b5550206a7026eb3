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
        // Kept for the library that receives the arguments; nothing in the repo reads them yet.
        private readonly eEthernetEventType m_eventType;
        private readonly EthernetAdapterType m_adapter;

        public EthernetEventArgs(eEthernetEventType ethernetEventType, EthernetAdapterType ethernetAdapter)
        {
            m_eventType = ethernetEventType;
            m_adapter = ethernetAdapter;
        }
    }
}
