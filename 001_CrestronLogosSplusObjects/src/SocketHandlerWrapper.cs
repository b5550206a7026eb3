using Amib.Threading.Internal;
using System.Threading;

namespace Crestron.Logos.SplusObjects
{
	/// <summary>
	///      Wrapper for the socket functions.
	/// </summary>
	public class SocketHandlerWrapper
	{
		public SmartThreadSPLUSGLobalEventHandler m_localDelegate;
		private int threadBusy;
		private bool m_bThreadSafe;

		/// <summary>
		///      CTOR for SocketHandlerWrapper 
		/// </summary>
		/// <param name="function">Event to wrap.</param> 
		/// <param name="threadSafe">True if reentry into the handler is to be prevented.</param>
		public SocketHandlerWrapper(SmartThreadSPLUSGLobalEventHandler function, bool threadSafe)
		{
			m_localDelegate = function;
			m_bThreadSafe = threadSafe;
		}

		/// <summary>
		///      CTOR for SocketHandlerWrapper 
		/// </summary>
		/// <param name="function">Event to wrap.</param> 
		public SocketHandlerWrapper(SmartThreadSPLUSGLobalEventHandler function)
			: this(function, false)
		{ 

		}

		/// <summary>
		///      Marks the handler busy.  Used for sole purpose of checking for reentry
		///      by onsocket recieve.
		/// </summary>
		/// <returns>true if you can call the function and false if that
		///          function is busy.</returns>
		public bool CheckForReentry()
		{
			// Only thread-safe wrappers guard against reentry; any other wrapper always allows the
			// call.
			if (m_bThreadSafe)
			{
                // This atomically claims the busy flag. A second caller sees 1 and is refused
                // until ClearThreadBusy runs.
                if (Interlocked.CompareExchange(ref threadBusy, 1, 0) == 1)
					return false;

		   }
			return true;
		}

		/// <summary>
		///      Clears threadBusy so that the handler
		///      can be entered again.
		/// </summary>
		public void ClearThreadBusy()
		{
            // This only changes 1 to 0, so calling it when the handler is not busy has no effect.
            Interlocked.CompareExchange(ref threadBusy, 0, 1);
		}
	}
}
