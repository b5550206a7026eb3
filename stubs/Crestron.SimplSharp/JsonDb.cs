// Stand-in for Crestron.SimplSharp.JsonDb of the platform SDK. No JSON database service runs
// here; Shutdown only records that the program shut it down.

namespace Crestron.SimplSharp
{
    public static class JsonDb
    {
        private static volatile bool s_shutDown;

        public static void Shutdown()
        {
            s_shutDown = true;
        }
    }
}
