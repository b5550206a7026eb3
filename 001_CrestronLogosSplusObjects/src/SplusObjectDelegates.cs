/*
 * Declares the marker interface under which the manager keeps each module, and the delegate types
 * of the hooks the manager puts on every module. The manager binds these hooks in LoadModule, in
 * one of two ways: some point to the manager's own methods and others to lambdas that queue work
 * on its SmartThreadPool or change thread priority. Through these hooks a module reaches queries,
 * threads, printing, logging, NVRAM and output changes without holding a reference to the manager.
 */
using System.Text;
using Amib.Threading.Internal;
using Crestron.Infrastructure;

namespace Crestron.Logos.SplusObjects
{
    /// <summary>
    /// A module as the manager keeps it in its instance list.
    /// </summary>
    public interface ISplusObject
    {
    }

    // Hooks that the manager sets on every module (SplusObject fields and events).
    public delegate void SendLogicQueryFunction(uint symbolNumber, SPLUS_INTERFACE_QUERY_TYPES_ENUM queryType, SignalType_e signalType, uint joinNumber);
    public delegate void LoadModuleKeepAliveHandler();
    public delegate void SpawnThreadHandler(SmartThreadSPLUSGLobalEventHandler function, SignalEventArgs args);
    /// <summary>
    /// The manager's binding queues function with only the eventInfo as the work item's state; the
    /// eventType argument is not passed to the pool.
    /// </summary>
    public delegate void SpawnSocketThreadHandler(SmartThreadSPLUSGLobalEventHandler function, SocketEvent eventType, SocketEventInfo eventInfo);
    public delegate void IncreasePriorityHandler();
    public delegate void DecreasePriorityHandler();
    public delegate void ThreadExecutionDonePriorityHandler();
    public delegate void SpawnFunctionMainThreadHandler(FunctionMainHandler function);
    public delegate void SpawnGatherAsyncHandler(SmartThreadSPLUSGLobalEventHandler function, GatherEventArgs args);
    /// <summary>
    /// The manager's handler moves the pool's MaxThreads up or down by one, never below 1.
    /// </summary>
    public delegate void IncrementOrDecrementSmartThreadCount(bool increment);
    /// <summary>
    /// The manager's implementation appends the reply to the caller's builder rather than replacing
    /// its contents, so a caller that reuses a builder must clear it first.
    /// </summary>
    public delegate bool SendCommandToAndWaitForResponseFromTransportFunction(string command, uint timeout, ref StringBuilder response);
    public delegate void OutputChangeHandler(SignalEventArgs signal);
    /// <summary>
    /// The manager subscribes UpdateModuleNVRAM to each module's OnNVRAMChange with this signature.
    /// </summary>
    public delegate void UpdateNVRAMHandler(SplusObject module);
    public delegate void PrintHandler(string text);
    public delegate void LogMessageHandler(ErrorLogger.ECrestronErrorLevels errorLevel, string message);
    /// <summary>
    /// LoadModule adds each module's LogicStatusChange to the manager's OnLogicStatusChange, so
    /// every status from the logic engine reaches every module.
    /// </summary>
    public delegate void LogicStatusHandler(SPLUS_INTERFACE_LOGIC_STATUS_ENUM status);
    public delegate void SocketHandler(SocketInfo socket);
}
