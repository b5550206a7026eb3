// Stand-in for Crestron.SimplSharp.SocketIdClassForReportingPurposes of the platform SDK:
// hands out process-wide socket ids, 1, 2, 3, ...
using System.Threading;

namespace Crestron.SimplSharp
{
    public static class SocketIdClassForReportingPurposes
    {
        private static int s_lastId;

        public static uint GetNextSimplSharpSocketId()
        {
            return (uint)Interlocked.Increment(ref s_lastId);
        }
    }
}
