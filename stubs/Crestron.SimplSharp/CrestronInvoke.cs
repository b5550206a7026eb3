// Stand-in for Crestron.SimplSharp.CrestronInvoke of the platform SDK: runs a callback on a
// System.Threading.ThreadPool thread.
using System;
using System.Threading;

namespace Crestron.SimplSharp
{
    public static class CrestronInvoke
    {
        public static void BeginInvoke(Action<object> callback, object state)
        {
            ThreadPool.QueueUserWorkItem(s => callback(s), state);
        }
    }
}
