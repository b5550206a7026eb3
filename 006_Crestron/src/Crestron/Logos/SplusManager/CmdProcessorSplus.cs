using Crestron.Console;

namespace Crestron.Logos.SplusManager
{
    /// <summary>
    /// The manager's console commands. A command's position in the table is the command ID that
    /// the console service sends back with it; each name and param comes from its handler's help.
    /// </summary>
    public class CmdProcessorSplus : CommandProcessor
    {
        public bool IsServiceAvailable;

        public CmdProcessorSplus(SplusManager manager)
        {
            commands.Add(new CommandWithCallback("SPLUSTASKS", manager.SPLUSTasks, 0));
            commands.Add(new CommandWithCallback("LISTACTIVEMODULES", manager.SPLUSModules, 0));
            commands.Add(new CommandWithCallback("THREADPOOLSIZE", manager.MaxSplusThreads, 0));
            commands.Add(new CommandWithCallback("SPLUSDBGTX", manager.SplusDbgTx, 0));
            // SPLUSDBGRX is the ON/OFF twin of SPLUSDBGTX; SplusDebugSignalTimes, which prints
            // the same name, has no command of its own.
            commands.Add(new CommandWithCallback("SPLUSDBGRX", manager.SplusDbgRx, 0));
            commands.Add(new CommandWithCallback("SPENADBGTHREAD", manager.SplusDbgThread, 0));
            commands.Add(new CommandWithCallback("SPDISDBGTHREAD", manager.SplusDbgThread, 1));
            commands.Add(new CommandWithCallback("SYSTHREADPOOL", manager.SetSystemThreadPoolSize, 0));
            commands.Add(new CommandWithCallback("THREADPOOLINFO", manager.PoolInfo, 0));
            commands.Add(new CommandWithCallback("SPSHOWPOOLERR", manager.PoolInfo, 1));
            commands.Add(new CommandWithCallback("LOGGER", manager.LoggerUpdateStatus, 0));
            commands.Add(new CommandWithCallback("LOGMESSAGE", manager.LoggerWriteFromConsole, 0));
            commands.Add(new CommandWithCallback("LOGGERFLUSH", manager.LoggerFlushBuffer, 0));
            commands.Add(new CommandWithCallback("LOGGERPRINT", manager.LoggerPrintLogs, 0));
        }
    }
}
