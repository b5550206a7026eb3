/*
 * Implements the S+ console commands, the manager's teardown and its NVRAM allocation. Each
 * console handler answers an argument containing '?' with usage text. Otherwise it walks
 * m_InstanceList and sends one formatted row per item through ConsoleServiceInterface, ending the
 * reply with a message whose last argument is 0. Dispose, the finalizer, CloseNvramDriver and
 * GetNVRAMMemory share nvrDriverHandle, where -1 marks it closed so it is not closed twice.
 * GetNVRAMMemory passes that handle to every allocation call, and when the first allocation fails
 * it frees space from idle program slots before retrying once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Crestron.SimplSharp;
using Crestron.Console;
using Crestron.Infrastructure;
using Crestron.Logos.SplusObjects;
using NativeInterop;
using Microsoft.Win32;

namespace Crestron.Logos.SplusManager
{
    public partial class SplusManager : ISplusManager, IDisposable
	{

		#region Methods
		#region Console Commands
		/// <summary>
		/// Lists every thread each S+ object is running, then its pending waits. The thread columns
		/// are module name, hex thread id, priority, run time, code line and event details.
		/// </summary>
		public void SPLUSTasks( uint param, uint transId, string cmd)
		{
			// Any argument containing '?' only prints usage. The third message of the usage text
			// passes 0, so it closes the reply early.
			if( cmd.Length > 0 && cmd.Contains( "?" ) )
			{
				ConsoleServiceInterface.SendMessageToConsoleService( "SPLUSTasks[:program#]\r\n", CONSOLE_SERVICE_DATA_TYPE.LE, transId, 1 );
				ConsoleServiceInterface.SendMessageToConsoleService( "\tView running S+ Tasks.\r\n", CONSOLE_SERVICE_DATA_TYPE.LE, transId, 1 );
				ConsoleServiceInterface.SendMessageToConsoleService( "\tNo arguments necessary.\r\n", CONSOLE_SERVICE_DATA_TYPE.LE, transId, 0 );
				return;
			}

			try
			{
				// Column widths here match the per-thread row formats below, so the header lines
				// up with the data; changing one width means changing them all.
				string sOutputString = "{0, -30} {1, -12} {2,-9} {3, -12} {4, -8} {5} \r\n";

				// Print the column headers to the console
				sOutputString = string.Format( sOutputString, "Module Name", "ThreadId", "Priority", "RunTime(ms)", "CodeLine", "Information" );
				ConsoleServiceInterface.SendMessageToConsoleService( sOutputString , CONSOLE_SERVICE_DATA_TYPE.LE, transId, 1 );

				// Each object's thread list and wait list are read while holding that object's own
				// critical section, so other code using the same sections cannot change them
				// during the walk.
				foreach( KeyValuePair<uint, ISplusObject> dict in m_InstanceList )
				{
					SplusObject s = (SplusObject)dict.Value;

					try 
					{
						// Any exception while printing one object's threads is swallowed, and the
						// finally still leaves the section, so the listing continues with the next
						// object.
						s.m_ThreadListCriticalSection.Enter();

						foreach( KeyValuePair<Thread, SplusExecutionContext> threadToProcessInfo in s.ThreadList )
						{
							object oEventArgs = threadToProcessInfo.Value.EventArgs;
							// The thread's user-mode time minus the context's StartTime, divided
							// by 10,000, gives the RunTime(ms) column; a difference of 25,000,000
							// prints 2500.
							ulong ulTotalThreadTime = (CoreDLL.GetUserModeExecutionTime( threadToProcessInfo.Key ) - threadToProcessInfo.Value.StartTime) / (10*1000);

							// A context with no EventArgs is shown as the object's main thread.
							// The id is printed as eight hex digits after "0x", so ManagedThreadId
							// 26 becomes 0x0000001A.
							if (oEventArgs == null)
							{
								sOutputString = "{0, -30} 0x{1, -10} {2,-9} {3, -12} {4, -8} (Main)\r\n";
								sOutputString = string.Format(sOutputString, s.GetSymbolInstanceName(), 
                                    threadToProcessInfo.Key.ManagedThreadId.ToString("X8"), 
                                    CoreDLL.GetThreadPriority(threadToProcessInfo.Key).ToString(), 
									ulTotalThreadTime.ToString(),
									threadToProcessInfo.Value.SourceCodeLine );                                
							}
							else
							{
								Type TargetType = oEventArgs.GetType();
								// The checks compare exact types, so an instance of a class
								// derived from SignalEventArgs, SocketEventInfo or Wait falls
								// through to the generic row with no detail column.
								if (TargetType == typeof(SignalEventArgs))
								{
									sOutputString = "{0, -30} 0x{1, -10} {2,-9} {3, -12} {4, -8} {5} -- Input: {6} \r\n";
									sOutputString = string.Format(sOutputString, s.GetSymbolInstanceName(), 
                                        threadToProcessInfo.Key.ManagedThreadId.ToString("X8"), 
                                        CoreDLL.GetThreadPriority( threadToProcessInfo.Key ).ToString(), 
										ulTotalThreadTime.ToString(),
										threadToProcessInfo.Value.SourceCodeLine,
										(( SignalEventArgs )oEventArgs).m_eSignalType.ToString(),
										(( SignalEventArgs )oEventArgs).m_uiJoinNumber + 1 //zero-based internally
										);
								}
                                else if (TargetType == typeof(SocketEventInfo))
                                {
									sOutputString = "{0, -30} 0x{1, -10} {2,-9} {3, -12} {4, -8} Socket Status: {5}\r\n";
									sOutputString = string.Format(sOutputString, s.GetSymbolInstanceName(), 
                                        threadToProcessInfo.Key.ManagedThreadId.ToString("X8"), 
                                        CoreDLL.GetThreadPriority( threadToProcessInfo.Key ).ToString(), 
										ulTotalThreadTime.ToString(),
										threadToProcessInfo.Value.SourceCodeLine, 
										((SocketEventInfo)oEventArgs).SocketStatus.ToString() );
								}
                                else if (TargetType == typeof(Wait))
                                {
                                    sOutputString = "{0, -30} 0x{1, -10} {2,-9} {3, -12} {4, -8} Wait: {5}\r\n";
                                    sOutputString = string.Format(sOutputString, s.GetSymbolInstanceName(), 
                                        threadToProcessInfo.Key.ManagedThreadId.ToString("X8"), 
                                        CoreDLL.GetThreadPriority( threadToProcessInfo.Key ).ToString(), 
										ulTotalThreadTime.ToString(),
										threadToProcessInfo.Value.SourceCodeLine, 
										((Wait)oEventArgs).WaitName );
                                }
                                else
                                {
									sOutputString = "{0, -30} 0x{1, -10} {2,-9} {3, -12} {4, -8}\r\n";
									sOutputString = string.Format(sOutputString, s.GetSymbolInstanceName(),
                                        threadToProcessInfo.Key.ManagedThreadId.ToString("X8"),
                                        CoreDLL.GetThreadPriority(threadToProcessInfo.Key).ToString(), 
										ulTotalThreadTime.ToString(),
										threadToProcessInfo.Value.SourceCodeLine );
                                }
							}
							// One message per thread, each with last argument 1 so the reply stays
							// open.
							ConsoleServiceInterface.SendMessageToConsoleService( sOutputString, CONSOLE_SERVICE_DATA_TYPE.LE, transId, 1 );
						}
					}
					catch  { }
					finally 
					{
						s.m_ThreadListCriticalSection.Leave();
					}

					// Pending waits have no thread yet, so they are listed separately from the
					// wait list under their own lock.
					s.m_WaitListCS.Enter();

					try 
					{
						foreach( Wait w in s.m_WaitList.Values )
						{
							// The fixed markers fill the thread-related columns, and the wait's
							// name goes in the last column.
							sOutputString = "{0, -30} {1,-9} {2, -12} {3, -8} Pending Wait: {4}\r\n";
							sOutputString = string.Format(sOutputString, s.GetSymbolInstanceName(), 
								"---", 
								"PENDING", 
								"-----",
								w.WaitName );
							ConsoleServiceInterface.SendMessageToConsoleService(sOutputString, CONSOLE_SERVICE_DATA_TYPE.LE, transId, 1);
						}
					}
					catch  { }
					finally
					{
						s.m_WaitListCS.Leave();
					}
				}
			}
			catch( Exception e )
			{
				// Only exceptions outside the per-object try blocks reach here, such as a failed
				// cast of an instance to SplusObject; the rest of the listing is abandoned.
				Logger.Exception( "SPLUSTasks: ", e );
			}
			finally
			{
				// Sent in finally so the reply is always closed with last argument 0, even after
				// an exception.
				ConsoleServiceInterface.SendMessageToConsoleService("\r\n", CONSOLE_SERVICE_DATA_TYPE.LE, transId, 0);
			}
		}

		/// <summary>
		/// Prints one row per running thread of each S+ object: instance name, current code line
		/// and the object's ToString. An object with no threads prints nothing, and one with three
		/// threads prints three rows.
		/// </summary>
		public void SPLUSModules( uint param, uint transId, string cmd)
		{
			if( cmd.Length > 0 && cmd.Contains( "?" ) )
			{
				ConsoleServiceInterface.SendMessageToConsoleService( "LISTACTIVEMODULES[:program#]\r\n", CONSOLE_SERVICE_DATA_TYPE.LE, transId, 1 );
				ConsoleServiceInterface.SendMessageToConsoleService( "\tView running S+ modules.\r\n", CONSOLE_SERVICE_DATA_TYPE.LE, transId, 1 );
				ConsoleServiceInterface.SendMessageToConsoleService( "\tNo arguments necessary.\r\n", CONSOLE_SERVICE_DATA_TYPE.LE, transId, 0 );
				return;
			}

			try
			{
				string sOutputString = string.Format( "{0, -30} {1,-15} {2} \r\n", "Symbol Number", "CodeLine", "Name" );

				// Print the column headers to the console
				ConsoleServiceInterface.SendMessageToConsoleService( sOutputString , CONSOLE_SERVICE_DATA_TYPE.LE, transId, 1 );

				foreach( KeyValuePair<uint, ISplusObject> dict in m_InstanceList )
				{
					SplusObject s = (SplusObject)dict.Value;

					try 
					{
						// Held while the thread list is walked; any exception is swallowed and the
						// finally leaves the section before the next object.
						s.m_ThreadListCriticalSection.Enter();

						foreach( KeyValuePair<Thread, SplusExecutionContext> threadToProcessInfo in s.ThreadList )
						{
							sOutputString = string.Format("{0, -30} {1,-15} {2}\r\n", s.GetSymbolInstanceName(), threadToProcessInfo.Value.SourceCodeLine, s.ToString());
							ConsoleServiceInterface.SendMessageToConsoleService(sOutputString, CONSOLE_SERVICE_DATA_TYPE.LE, transId, 1);
						}
					}
					catch  { }
					finally 
					{
						s.m_ThreadListCriticalSection.Leave();
					}
				}
			}
			catch( Exception e )
			{
				Logger.Exception( "ListActiveModules: ", e );
			}
			finally
			{
				ConsoleServiceInterface.SendMessageToConsoleService("\r\n", CONSOLE_SERVICE_DATA_TYPE.LE, transId, 0);
			}
		}

		/// <summary>
		/// With no argument it shows the configured initial thread count and the running pool's
		/// maximum. With a number it sets the running pool's maximum and stores the value under
		/// NumMaxSmartThreadPoolCount in the program's registry key.
		/// </summary>
		public void MaxSplusThreads( uint param, uint transId, string cmd)
		{
			if (cmd.Length > 0 && cmd.Contains("?"))
			{
				ConsoleServiceInterface.SendMessageToConsoleService("THREADPOOLSIZE[:program#] [INITPOOLSIZE]\r\n", CONSOLE_SERVICE_DATA_TYPE.LE, transId, 1);
				ConsoleServiceInterface.SendMessageToConsoleService("\tINITPOOLSIZE - Set the initial number of threads in the pool.\r\n", CONSOLE_SERVICE_DATA_TYPE.LE, transId, 1);
				ConsoleServiceInterface.SendMessageToConsoleService("\tNo Parameter - Display the size of the thread pool.\r\n", CONSOLE_SERVICE_DATA_TYPE.LE, transId, 1);
				ConsoleServiceInterface.SendMessageToConsoleService("\r\n", CONSOLE_SERVICE_DATA_TYPE.LE, transId, 0);
				return;
			}

			try
			{
				if( cmd.Length > 0 )
				{
					// Spaces and commas both separate tokens, and only the first token is parsed;
					// "8,16" sets 8.
					string[] sParameters = cmd.Split(new char[] { ' ', ',' });

					int iThreadPoolSize = 0;
					try
					{
						// int.Parse throws on text or overflow, which prints an error and returns.
						// That return is inside the outer try, so the outer finally still sends
						// the closing line.
						iThreadPoolSize = int.Parse( sParameters[0] );
					}
					catch { ConsoleServiceInterface.SendMessageToConsoleService( "Incorrect parameter passed.\r\n", CONSOLE_SERVICE_DATA_TYPE.LE, transId, 1 ); return; }

					// Open registry key for write
					RegistryKey key = Registry.LocalMachine.OpenSubKey( String.Format( @"Crestron\Start\LogicEngine\App{0:00}", m_appNumber ), true );
					// The key name pads the program number to two digits, so program 3 opens
					// App03. If the key is missing, neither the running pool nor the registry is
					// changed, and the current values are still printed below.
					if( key != null )
					{
						// Update running thread pool size
						m_ThreadPool.MaxThreads = iThreadPoolSize;

						// MaxThreads has already been changed by this point, so a failed registry
						// write leaves the running pool at the new size while the stored value
						// stays unchanged.
						try
						{
							key.SetValue( "NumMaxSmartThreadPoolCount", iThreadPoolSize);
							ConsoleServiceInterface.SendMessageToConsoleService("Restart program for change to take effect.\r\n", CONSOLE_SERVICE_DATA_TYPE.LE, transId, 1);
						}
						catch
						{
							ConsoleServiceInterface.SendMessageToConsoleService("Failed to set thread pool size. \r\n", CONSOLE_SERVICE_DATA_TYPE.LE, transId, 1);
						}
						key.Close();
					}			
				}

				// Print out configured thread pool size
				ConsoleServiceInterface.SendMessageToConsoleService(String.Format("Initial number of threads: {0} \r\n", m_MaxNumSmartThreadCount), CONSOLE_SERVICE_DATA_TYPE.LE, transId, 1);
                // Read back after any change, so this line shows the value just assigned.
                ConsoleServiceInterface.SendMessageToConsoleService(String.Format("Maximum number of threads: {0} \r\n", m_ThreadPool.MaxThreads), CONSOLE_SERVICE_DATA_TYPE.LE, transId, 1);

			}
			catch( Exception e )
			{
				Logger.Exception( " MaxSplusThreads Command: ", e );
			}
			finally
			{
				ConsoleServiceInterface.SendMessageToConsoleService("\r\n", CONSOLE_SERVICE_DATA_TYPE.LE, transId, 0);
			}
		}

		/// <summary>
		/// With no argument it prints a table of min, max and average times per module. The only
		/// accepted argument, RESET, enables S+ receive debugging instead.
		/// </summary>
		public void SplusDebugSignalTimes(uint param, uint transId, string cmd)
		{
			bool bPrintSignalTimes = true;

			if (cmd.Length > 0 && cmd.Contains("?"))
			{
				ConsoleServiceInterface.SendMessageToConsoleService("SPLUSDBGRX[:program#]\r\n", CONSOLE_SERVICE_DATA_TYPE.LE, transId, 1);
				ConsoleServiceInterface.SendMessageToConsoleService("\tPrint receive signal times (min,max, ave.) for each module.\r\n", CONSOLE_SERVICE_DATA_TYPE.LE, transId, 1);
				ConsoleServiceInterface.SendMessageToConsoleService("\tNo arguments necessary.\r\n", CONSOLE_SERVICE_DATA_TYPE.LE, transId, 0);
				return;
			}

			try
			{
				// Upper-casing and trimming let "reset" or " RESET " match. An empty command
				// splits into one empty token, which the length check skips.
				string sCmd = cmd.ToUpper();
				sCmd = sCmd.Trim();
				List<string> cmdParams = sCmd.Split(' ').ToList();
				if (cmdParams.Count > 0 && cmdParams[0].Length > 0)
				{
					if (cmdParams[0] == "RESET")
					{
						// Sets the flag in memory before writing EnableSPRx, so the flag is set
						// even when the registry key cannot be opened; the confirmation is only
						// printed when the write happens.
						ShowDebugRx = true;

						RegistryKey key = Registry.LocalMachine.OpenSubKey(String.Format(@"Crestron\Start\LogicEngine\App{0:00}", m_appNumber), true);
						if (key != null)
						{
							key.SetValue("EnableSPRx", ShowDebugRx);
							key.Close();
							ConsoleServiceInterface.SendMessageToConsoleService("ENABLED RX SIMPL+ DEBUGGING", CONSOLE_SERVICE_DATA_TYPE.LE, transId, 1);
						}

						// After RESET the table is not printed at all, neither header nor rows.
						bPrintSignalTimes = false;
					}
					else
					{
						// An unknown first token is reported, but bPrintSignalTimes stays true, so
						// the table still follows.
						ConsoleServiceInterface.SendMessageToConsoleService("\tInvalid Parameter(s)", CONSOLE_SERVICE_DATA_TYPE.LE, transId, 1);
					}
				}

				string sOutputString = string.Format("{0, -30} {1,-15} {2, -15} {3}\r\n", "Symbol Number", "Min time", "Max Time", "Ave Time");

				if (bPrintSignalTimes)
				{
					// Print the column headers to the console
					ConsoleServiceInterface.SendMessageToConsoleService(sOutputString, CONSOLE_SERVICE_DATA_TYPE.LE, transId, 1);
				}

				foreach (KeyValuePair<uint, ISplusObject> dict in m_InstanceList)
				{
					SplusObject sObj = (SplusObject)dict.Value;

					// Each row prints the local min, max and average variables alongside the
					// instance name.
					if (bPrintSignalTimes)
					{
						int minTime = 0;
						int maxTime = 0;
						float aveTime = 0;
						sOutputString = string.Format("{0, -30} {1,-15} {2,-15} {3}\r\n", sObj.GetSymbolInstanceName(), minTime, maxTime, aveTime);
						ConsoleServiceInterface.SendMessageToConsoleService(sOutputString, CONSOLE_SERVICE_DATA_TYPE.LE, transId, 1);
					}
				}
			}
			catch (Exception e)
			{
				Logger.Exception("ListActiveModules: ", e);
			}
			finally
			{
				ConsoleServiceInterface.SendMessageToConsoleService("\r\n", CONSOLE_SERVICE_DATA_TYPE.LE, transId, 0);
			}
		}
		#endregion Console Commands

		public void Dispose()
		{
			this.Dispose(true);
	
			// This object will be cleaned up by the Dispose method.
			// Therefore, you should call GC.SupressFinalize to
			// take this object off the finalization queue 
			// and prevent finalization code for this object
			// from executing a second time.
			GC.SuppressFinalize(this);
			
		}

        /// <summary>
        /// Event handles are closed whenever they are non-zero and then zeroed, so a second Dispose
        /// or the finalizer skips them. With disposing false only the NVRAM driver is also closed;
        /// managed members are left alone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
			// Close the programStopping event handle
			if (m_programStoppingEventPtr != IntPtr.Zero)
			{
				CoreDLL.CloseHandle(m_programStoppingEventPtr);
				m_programStoppingEventPtr = IntPtr.Zero;
			}

			// Close the letIdleTaskRun event handle
			if (m_hLetIdleTaskRunEvent != IntPtr.Zero)
			{
				CoreDLL.CloseHandle(m_hLetIdleTaskRunEvent);
				m_hLetIdleTaskRunEvent = IntPtr.Zero;
			}

            if (m_hLetSplusManagerTaskRunEvent != IntPtr.Zero)
            {
                CoreDLL.CloseHandle(m_hLetSplusManagerTaskRunEvent);
                m_hLetSplusManagerTaskRunEvent = IntPtr.Zero;
            }

			if (!disposing)
			{
				CloseNvramDriver();
			}
			else
			{
				// Unregisters socket memory, detaches the queue handler, disposes the pool and
				// unregisters commands before the instances are unhooked. An exception partway
				// through skips the remaining steps and is logged only when extra dev output is
				// enabled.
				try
				{
					// Unregister from AppDirectSocketListing when app stops
                    DSMemoryInterface.ClearAppDirectSocketList((int)m_appNumber);
                    DSMemoryInterface.DeInitDirectSocketMemoryRegion((int)m_appNumber);

					this.FromLogicMsgQ.DataOnQueueChanged -= new System.EventHandler( FromLogicMsgQ_DataOnQueueChanged );
					if( m_ThreadPool != null )
					{
						m_ThreadPool.Dispose();
					}

                    UnregisterCommandProcessor();

					// Close the NVRAM dll
					CloseNvramDriver();

					// Each subscription added between the manager and an instance is removed, so
					// no instance calls back into a disposed manager or keeps it reachable.
					foreach( KeyValuePair<uint, ISplusObject> dict in m_InstanceList )
					{
						SplusObject s = (SplusObject)dict.Value;
						OnLogicStatusChange -= s.LogicStatusChange;
						s.OnPrintEvent -= this.PrintMessage;
                        s.OnLogMessageEvent -= this.SendLogMessage;
						s.OnNVRAMChange -= this.UpdateModuleNVRAM;
						s.OnOutputChange -= this.OutputChanged;
					}	

					#region Clear List of Instances defined in the application
					// Cleared only after every handler has been removed, because the loop above
					// needs the instances.
					m_InstanceList.Clear();
					#endregion
				}
				catch( Exception e )
				{
				    if ( InitialParametersClass.IsShowExtraDevEnabled )
				    {
						Logger.Error( string.Format( "Error on shutdown of SIMPL+: {0}", e ) );
					}
				}
				finally
				{
                    // Both message queues are closed in finally, so they are closed even when the
                    // earlier shutdown steps threw.
                    try
                    {
                        FromLogicMsgQ.Close();
                        ToLogicMsgQ.Close();
                    }
                    catch (Exception e)
                    {
                        Logger.Error(string.Format("Unable to close S+ Logic Queues: {0}", e));
                    }
				}
			}
		}

		/// <summary>
		/// Does nothing when the handle is already -1. Otherwise it closes the handle the
		/// platform's way, resets it to -1 and aborts the NVRAM thread, so repeated calls are
		/// harmless.
		/// </summary>
		private void CloseNvramDriver()
		{
			if ( nvrDriverHandle != (IntPtr)(-1) ) 
			{
                // On Windows CE the handle is a device handle closed with CloseHandle, and a
                // failure is logged with the last Win32 error. Other platforms close it through
                // NvramDll.
                if (InitialParametersClass.IsPlatformWindowsCe())
                {
                 
				    // Close the handle
				    if ( !CoreDLL.CloseHandle( nvrDriverHandle ) )
				    {
                        ErrLogger.LogError("Error closing NVR handle (" + System.Runtime.InteropServices.Marshal.GetLastWin32Error() + ")\r\n");   
				    }
               
                }
                else
                {
                    NvramDll.NVRamManagerInterfaceClose((int)nvrDriverHandle);
                    // Off the PC platform the handle was also stored as SplusNvramHandle in the
                    // program's registry key, so that value is deleted on close.
                    if (!InitialParametersClass.IsPlatformPc())
                    {
                       RegistryKey key = Registry.LocalMachine.OpenSubKey(String.Format(@"Crestron\Start\LogicEngine\App{0:00}", m_appNumber), true);
                        if (key != null)
                        {
                            key.DeleteValue("SplusNvramHandle");
                            key.Close();
                        }
                        else
                        {
                            Logger.Error("Could not write SplusNvramHandle to registry in CloseNvramDriver().");
                        }
                    }
                   
                    
                }
              

				// Reset before the thread is aborted, so the handle reads as closed from this
				// point on.
				nvrDriverHandle = (IntPtr)(-1);
                
				if ( nvrThread != null )
				{
					// Kill the thread 
					nvrThread.Abort();
					nvrThread = null;
				}

			}
		}

		/// <summary>
		/// Runs only when Dispose was never called, and then only releases the native handles and
		/// the NVRAM driver.
		/// </summary>
		~SplusManager()
		{
			Dispose(false);
		}

        /// <summary>
        /// Returns true when nothing is needed (nvSize 0), when the first allocation succeeds, or
        /// when a retry succeeds after reclaiming memory. On false the driver handle has been
        /// closed and set to -1.
        /// </summary>
        public bool GetNVRAMMemory()
        {
			NVRAM_ALLOCATE_BLOCK_DATA myNvramRequest = new NVRAM_ALLOCATE_BLOCK_DATA();
			RegistryKey key = null;

			myNvramRequest.AppNumber = m_appNumber;			/* App starts at 0 */
			// The driver id is the program number times two plus one, so program 0 asks for id 1
			// and program 3 for id 7.
			myNvramRequest.AppNumber = (myNvramRequest.AppNumber * 2) + 1;
			myNvramRequest.SizeRequested = nvSize;
			byte[] ioctlBuffer = myNvramRequest.GetBytes();
			UInt32 retBytes = 0;

			/* Updates for unregistered apps recovery */
			UInt32 uiFreeMemory = 0x0;
			UInt32 uiRequestedBytes = 0x0;
			bool bStopStartedFirst = false;
			UInt32 iAppId;
			bool bSufficientMem = false;
			byte[] bOffsetAppId = null;
			NVRAM_CLEAR_PARAM clearNvramParam = new NVRAM_CLEAR_PARAM();
			bool bRestoredMem = false;
			bool bGotAllocatedMem = false;

			if (nvSize > 0)
			{
				int iResult = 0;

				if (InitialParametersClass.IsPlatformWindowsCe())
				{
					iResult =
						CoreDLL.DeviceIoControlCE(
						(int)nvrDriverHandle,
						CoreDLL.IOCTL_NVRAM_ALLOCATE_BLOCK,
						ioctlBuffer,
						(UInt32)ioctlBuffer.Length,
						null,
						0,
						ref retBytes,
						IntPtr.Zero);
				}
				else
				{
					iResult = NvramDll.NVRamManagerInterfaceAllocateBlock((int)nvrDriverHandle, myNvramRequest.AppNumber, myNvramRequest.SizeRequested);
				}

			/* If NVRAM allocation fails, try to get memory from unregistered but stop-started apps */
				if (iResult == 0)
				{
					// A zero result means the first allocation failed on either platform, which
					// starts the reclaim path.
					ErrLogger.LogInfo("GetNVRAMMemory: Not enough free NVRAM space available. Trying to find free NVRAM space from unregistered and stopped programs\r\n");

					// Index 0 is never used because slots are numbered from 1; a slot is marked
					// true when it has no LogicEngine registry key.
					bool[] bAppIdDetails = new bool[m_iNumProgramsSupported + 1];

					for (int i = 0; i <= m_iNumProgramsSupported; i++)
					{
						bAppIdDetails[i] = false;
					}
	
					for(int iAppIdIndex = 1; iAppIdIndex <= m_iNumProgramsSupported; iAppIdIndex++)
					{
						key = Registry.LocalMachine.OpenSubKey(String.Format(@"Crestron\Start\LogicEngine\App{0:00}", iAppIdIndex), false);

						if (key != null)
						{
							key.Close();
						}
						else
						{
							bAppIdDetails[iAppIdIndex] = true;
							// Set when at least one slot has no key. If none is missing, nothing
							// is reclaimed and the failure path below runs.
							bStopStartedFirst = true;
						}
					}

					// The buffer is reused as a four-byte output for the free-memory and
					// block-size queries on CE.
					if (bStopStartedFirst)
					{
						ioctlBuffer = null;
						ioctlBuffer = new byte[4];

						if (InitialParametersClass.IsPlatformWindowsCe())
						{
							iResult =
							CoreDLL.DeviceIoControlCE(
							(int)nvrDriverHandle,
							CoreDLL.IOCTL_NVRAM_GET_TOTAL_FREE_MEM,
							null,
							0,
							ioctlBuffer,
							sizeof(UInt32),
							ref retBytes,
							IntPtr.Zero);
						}
						else
						{
							iResult = NvramDll.NVRamManagerInterfaceGetTotalUnused(out uiFreeMemory);
						}

						// Non-zero means the free-memory query succeeded. On CE the value is read
						// from the buffer; the DLL returns it directly.
						if (iResult != 0)
						{
							if (InitialParametersClass.IsPlatformWindowsCe())
							{
								uiFreeMemory = BitConverter.ToUInt32(ioctlBuffer, 0);
							}

							// The loop stops as soon as enough memory has been freed, so later
							// idle slots are left untouched.
							for (int iAppIdIndex = 1; iAppIdIndex <= m_iNumProgramsSupported && bSufficientMem == false; iAppIdIndex++)
							{
								if (bAppIdDetails[iAppIdIndex] == true)
								{
									// A slot without a registry key is only reclaimed if the
									// watchdog reports that program as not running; a running one
									// is logged and skipped.
									if (!(watchdog.IsSpecifiedProgramRunning(Convert.ToUInt32(iAppIdIndex))))
									{
										// Uses the same id scheme as the request: slot 4 gives id
										// 9.
										iAppId = (uint) ((iAppIdIndex * 2) + 1);

										if (InitialParametersClass.IsPlatformWindowsCe())
										{
											bOffsetAppId = new byte[1];
											// On CE the id travels in a single byte, and
											// Convert.ToByte throws OverflowException for ids
											// above 255.
											bOffsetAppId[0] = Convert.ToByte( iAppId );
										}
											
										ioctlBuffer.Initialize();

										if (InitialParametersClass.IsPlatformWindowsCe())
										{
											iResult =
											CoreDLL.DeviceIoControlCE(
											(int)nvrDriverHandle,
											CoreDLL.IOCTL_NVRAM_GET_BLOCK_SIZE,
											bOffsetAppId,
											sizeof(byte),
											ioctlBuffer,
											sizeof(UInt32),
											ref retBytes,
											IntPtr.Zero);
										}
										else
										{
											iResult = NvramDll.NVRamManagerInterfaceGetBlocksize(iAppId, out uiRequestedBytes);
										}

										if (iResult != 0)
										{
											if (InitialParametersClass.IsPlatformWindowsCe())
											{
												uiRequestedBytes = BitConverter.ToUInt32(ioctlBuffer, 0);
											}

											// A slot holding zero bytes is skipped without
											// clearing, since it adds nothing.
											if (uiRequestedBytes > 0)
											{
												if (m_ShowExtraDevEnabled)
												{
													ErrLogger.LogInfo(String.Format(" GetNVRAMMemory : Unregistered app at Id {0} has {1} bytes free \r\n", iAppIdIndex, uiRequestedBytes));
												}

												// Clears two blocks starting at slot times two, so
												// slot 4 clears blocks 8 and 9, which includes its
												// id 9. FreeMemory and Flush ask the driver to
												// release and commit the space.
												clearNvramParam.BeginBlock = Convert.ToUInt32(iAppIdIndex * 2);
												clearNvramParam.NumBlocks = 2;
												clearNvramParam.FreeMemory = 1;
												clearNvramParam.Flush = 0x1;

												byte[] bClearNvramParam = DataExtractor.StructureToByteArray(clearNvramParam);

												if (InitialParametersClass.IsPlatformWindowsCe())
												{
													iResult =
												CoreDLL.DeviceIoControlCE(
												(int)nvrDriverHandle,
												CoreDLL.IOCTL_NVRAM_CLEAR,
												bClearNvramParam,
												Convert.ToUInt32(bClearNvramParam.Length),
												bOffsetAppId,
												sizeof(byte),
												ref retBytes,
												IntPtr.Zero);
												}
												else
												{
													iResult = NvramDll.NVRamManagerInterfaceClear(clearNvramParam.BeginBlock, clearNvramParam.NumBlocks, clearNvramParam.FreeMemory, clearNvramParam.Flush);
												}

												// Here the DLL's clear, unlike its allocate, size and
												// free-memory calls, returns nonzero on failure; the
												// CE device call returns nonzero on success. On failure
												// the loop moves on to the next slot.
												if (InitialParametersClass.IsPlatformWindowsCe() ? iResult == 0 : iResult != 0)
												{
													ErrLogger.LogError(String.Format(" GetNVRAMMemory :  Unable to clear NVRAM memory for unregistered app Id  {0} \r\n", iAppIdIndex));
													continue;
												}
												else
												{
													// The freed bytes are added to the running total.
													// With 1,000 free, 3,000 requested and a slot of
													// 2,500, the total reaches 3,500 and the loop stops.
													uiFreeMemory = uiFreeMemory + uiRequestedBytes;
													if (m_ShowExtraDevEnabled)
													{
														ErrLogger.LogInfo(String.Format(" GetNVRAMMemory :  Total free memory is {0} \r\n", uiFreeMemory));
													}

													if (nvSize <= uiFreeMemory)
													{
														bSufficientMem = true;
														break;
													}
												}
											}
										}
										else
										{
											ErrLogger.LogError(String.Format(" GetNVRAMMemory: Unable to get NVRAM space for unregistered program {0} \r\n", iAppIdIndex));
											continue;
										}
									}
									else
									{
										ErrLogger.LogError(String.Format(" GetNVRAMMemory: Unregistered program {0} still running - Cannot reclaim memory \r\n", iAppIdIndex));
									}
								}
							}

							// The allocation is retried only once, and only after the running
							// total has reached nvSize.
							if (bSufficientMem == true)
							{
								ioctlBuffer = null;
								ioctlBuffer = myNvramRequest.GetBytes();

								if (InitialParametersClass.IsPlatformWindowsCe())
								{
									if (CoreDLL.DeviceIoControlCE(
										(int)nvrDriverHandle,
										CoreDLL.IOCTL_NVRAM_ALLOCATE_BLOCK,
										ioctlBuffer,
									(UInt32)ioctlBuffer.Length,
										null,
										0,
										ref retBytes,
										IntPtr.Zero) != 0)
									{
										bGotAllocatedMem = true;
									}
								}
								else
								{
									if (NvramDll.NVRamManagerInterfaceAllocateBlock((int)nvrDriverHandle, myNvramRequest.AppNumber, myNvramRequest.SizeRequested) != 0)
									{
										bGotAllocatedMem = true;
									}
								}

								if (bGotAllocatedMem == true)
								{
									ErrLogger.LogNotice(" GetNVRAMMemory : Able to get requested NVRAM memory after reclaiming from unregistered and stopped programs. \r\n");
									bRestoredMem = true;
								}
							}
						}
						else
						{
							ErrLogger.LogError(" Unable to get total free NVRAM space \r\n");
						}
					}


					// Reached when the reclaim path was not tried or did not end in an allocation.
					// The handle is closed and marked -1, but unlike CloseNvramDriver this path
					// leaves the NVRAM thread alone.
					if (!bGotAllocatedMem)
					{
						ErrLogger.LogError("SIMPL+: Error allocating NVRAM (" + System.Runtime.InteropServices.Marshal.GetLastWin32Error() + ")\r\n");

						// Close the handle
						if (InitialParametersClass.IsPlatformWindowsCe())
						{
							CoreDLL.CloseHandle(nvrDriverHandle);
						}
						else
						{
							NvramDll.NVRamManagerInterfaceClose((int)nvrDriverHandle);
							if (!InitialParametersClass.IsPlatformPc())
							{
								key = Registry.LocalMachine.OpenSubKey(String.Format(@"Crestron\Start\LogicEngine\App{0:00}", m_appNumber), true);
								if (key != null)
								{
									key.DeleteValue("SplusNvramHandle");
									key.Close();
								}
								else
								{
									Logger.Error("Could not write SplusNvramHandle to registry in GetNvramMemory().");
								}
							}
						}

						nvrDriverHandle = (IntPtr)(-1);

						bRestoredMem = false;
					}
				}
				else
				{
					// The first allocation succeeded, so no reclaim was needed.
					bRestoredMem = true;
				}
			}
			else
			{
				// Zero requested bytes needs no NVRAM, which counts as success.
				bRestoredMem = true;
			}
			return bRestoredMem;
        }
		#endregion Methods
    }
}
