// Stand-in for Crestron.Infrastructure.HiddenDirectories of the platform SDK: the system
// directories under the program's file root that S+ file functions must not see or change.
// Here a directory or file is hidden when its name, or the name of a directory above it below
// the file root, starts with '.'.
using System;
using System.IO;
using RootDirectory = Crestron.SimplSharp.CrestronIO.Directory;

namespace Crestron.Infrastructure
{
    public static class HiddenDirectories
    {
        public static bool IsDirHidden(string path)
        {
            foreach (string part in PartsBelowRoot(path))
            {
                if (part.StartsWith(".", StringComparison.Ordinal) && part != "..")
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsFileDeleteable(FileInfo file)
        {
            return file.Exists && !file.IsReadOnly && !IsDirHidden(file.FullName);
        }

        /// <summary>
        /// Directories may be made or removed anywhere below the file root except in hidden
        /// directories; the root itself is refused.
        /// </summary>
        public static bool IsAddDeleteDirectoryOperationPermitted(string path)
        {
            return !IsDirHidden(path) && PartsBelowRoot(path).Length > 0;
        }

        /// <summary>
        /// The parts of a path below the file root, "." parts left out. A path that is not under
        /// the root is an S+ path, such as "\NVRAM\x", and all of its parts count.
        /// </summary>
        private static string[] PartsBelowRoot(string path)
        {
            string root = RootDirectory.GetApplicationRootDirectory();
            string rest = (path ?? string.Empty).Replace('\\', '/');
            if (rest == root || rest.StartsWith(root + "/", StringComparison.Ordinal))
            {
                rest = rest.Substring(root.Length);
            }
            return Array.FindAll(rest.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries), part => part != ".");
        }
    }
}
