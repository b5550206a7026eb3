namespace Crestron.Logos.SplusManager
{
    using Amib.Threading.Internal;
    using Crestron.Logos.SplusObjects;

    /// <summary>
    /// The asynchronous gather hook of the modules.
    /// </summary>
    public partial class SplusManager
    {
        /// <summary>
        /// Runs a module's gather callback on the thread pool; once it has returned, its buffer
        /// input may spawn the next one (a match held by RearmGather, or the next that arrives).
        /// </summary>
        private void SpawnGatherAsync(SmartThreadSPLUSGLobalEventHandler function, GatherEventArgs args)
        {
            m_ThreadPool.QueueWorkItem(state =>
            {
                try
                {
                    return function(state);
                }
                finally
                {
                    args.Input.SetCanSpawnEvent();
                }
            }, args);
        }
    }
}
