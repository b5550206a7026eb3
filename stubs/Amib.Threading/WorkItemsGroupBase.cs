// Stand-in for Amib.Threading.Internal of the SmartThreadPool library: the work-item delegate
// the S+ modules' event handlers have, and the base of a group of queued work items.

namespace Amib.Threading.Internal
{
    public delegate object SmartThreadSPLUSGLobalEventHandler(object state);

    public abstract class WorkItemsGroupBase
    {
        /// <summary>
        /// Work items queued and not yet started.
        /// </summary>
        public abstract int WaitingCallbacks { get; }
    }
}
