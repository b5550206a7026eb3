// Stand-in for Crestron.SimplSharp.CrestronIO.Program0HiddenDirAndFileSystemHandling of the
// platform SDK: maps the file paths of S+ programs onto this host's file system.
using System;
using System.IO;

namespace Crestron.SimplSharp.CrestronIO
{
    public static class Program0HiddenDirAndFileSystemHandling
    {
        /// <summary>
        /// Turns an S+ path such as "\NVRAM\x.txt" or "/USER/dir" into a path under the program's
        /// file root: backslashes become '/' and the path is taken relative to the root. S+ file
        /// names ignore case, so each part that names an existing entry in another case takes that
        /// entry's name ("\NVRAM\x.txt" finds "&lt;root&gt;/nvram/x.txt"). A path already under
        /// the root is left as it is, so the current directory, which holds a mapped path, can be
        /// combined and mapped again.
        /// </summary>
        public static void AdjustPathForMono(ref string path)
        {
            if (path == null)
            {
                return;
            }
            string root = Directory.GetApplicationRootDirectory();
            string adjusted = path.Replace('\\', '/');
            if (adjusted == root || adjusted.StartsWith(root + "/", StringComparison.Ordinal))
            {
                path = adjusted;
                return;
            }

            string result = root;
            foreach (string part in adjusted.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                result = result + "/" + MatchExistingName(result, part);
            }
            path = result;
        }

        private static string MatchExistingName(string directory, string name)
        {
            if (!System.IO.Directory.Exists(directory) || System.IO.Directory.Exists(directory + "/" + name) || File.Exists(directory + "/" + name))
            {
                return name;
            }
            foreach (string entry in System.IO.Directory.GetFileSystemEntries(directory))
            {
                string entryName = Path.GetFileName(entry);
                if (string.Equals(entryName, name, StringComparison.OrdinalIgnoreCase))
                {
                    return entryName;
                }
            }
            return name;
        }
    }
}
