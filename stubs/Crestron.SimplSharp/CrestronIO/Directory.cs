// Stand-in for Crestron.SimplSharp.CrestronIO.Directory of the platform SDK: the program's
// file root. SPLUS_FILE_ROOT names it; otherwise it is the folder "run" beside the folder that
// holds the running assembly. It is created when missing.
using System;
using System.IO;

namespace Crestron.SimplSharp.CrestronIO
{
    public static class Directory
    {
        public static string GetApplicationRootDirectory()
        {
            string root = Environment.GetEnvironmentVariable("SPLUS_FILE_ROOT");
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "run");
            }
            root = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar);
            System.IO.Directory.CreateDirectory(root);
            return root;
        }
    }
}
