/*
 * Holds the execution state of one S+ run on a thread: the current source line, optional event
 * arguments, a start time and flags for delegate callbacks. The start time is either passed in,
 * zero on Mono or .NET, or read from the native user-mode timer. Setting SourceCodeLine also
 * updates the owner.
 */
using System;
using System.Threading;
using System.Security;
using Crestron.SimplSharp;

namespace Crestron.Logos.SplusObjects
{
    public class SplusExecutionContext
    {
		private object m_EventArgs;

        private int m_iSourceCodeLine;
        private Thread m_ThreadID;
        private SplusObject m_Owner;
        private ulong m_startTime;
        private bool m_bSimplSharpDelegateOrEventHandlerCallback;

        public bool IsSimplSharpDelegateOrEventHandlerCallback { get { return m_bSimplSharpDelegateOrEventHandlerCallback; } }
        public bool DoNotDeleteThreadSinceThisIsASimplSharpDelegateCallback { get; set; }

        public SplusExecutionContext(SplusObject owner, Thread threadID)
        {
            m_Owner = owner;
            m_iSourceCodeLine = 0;
            m_ThreadID = threadID;
            m_EventArgs = null;
            // On Mono or .NET the native timer is skipped and the start time stays zero. Otherwise
            // it reads the calling thread (Thread.CurrentThread), which need not be the threadID
            // argument.
            if (InitialParametersClass.IsRunningOnMonoOrDotNet())
                m_startTime = 0;
            else
                m_startTime = NativeInterop.CoreDLL.GetUserModeExecutionTime(Thread.CurrentThread);
            m_bSimplSharpDelegateOrEventHandlerCallback = false;
            DoNotDeleteThreadSinceThisIsASimplSharpDelegateCallback = false;
        }

		/// <summary>
		/// Takes the caller's timeIn as the start time instead of sampling the timer, and keeps
		/// eventArgs, which the other constructors leave null.
		/// </summary>
		public SplusExecutionContext(SplusObject owner, Thread threadID, object eventArgs, ulong timeIn)
        {
            m_Owner = owner;
            m_iSourceCodeLine = 0;
            m_ThreadID = threadID;
			m_EventArgs = eventArgs;
            m_startTime = timeIn;
            m_bSimplSharpDelegateOrEventHandlerCallback = false;
            DoNotDeleteThreadSinceThisIsASimplSharpDelegateCallback = false;
        }

        /// <summary>
        /// Only this constructor can set the callback flag to true; the others always leave it
        /// false.
        /// </summary>
        public SplusExecutionContext(SplusObject owner, Thread threadID, bool bSimplSharpDelegateCallback)
        {
            m_Owner = owner;
            m_iSourceCodeLine = 0;
            m_ThreadID = threadID;
            m_EventArgs = null;
            if (InitialParametersClass.IsRunningOnMonoOrDotNet())
                m_startTime = 0;
            else
                m_startTime = NativeInterop.CoreDLL.GetUserModeExecutionTime(Thread.CurrentThread);
            m_bSimplSharpDelegateOrEventHandlerCallback = bSimplSharpDelegateCallback;
            DoNotDeleteThreadSinceThisIsASimplSharpDelegateCallback = false;
        }

		public ulong StartTime
		{
			get { return m_startTime; }
		}

        public int SourceCodeLine
        {
            get
            {
                return m_iSourceCodeLine;
            }
            set
            {
                m_iSourceCodeLine = value;
                // The line is copied to the owner as well as kept here, so a null owner makes this
                // setter throw.
                m_Owner.SourceCodeLine = value;
            }
        }

        public object EventArgs
        {
            get { return m_EventArgs; }
            set { m_EventArgs = value; }
        }
    }
}
