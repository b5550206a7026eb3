// Stand-in for Crestron.Infrastructure.FileUtils of the platform SDK: path helpers for the S+
// file functions, which take '\' and '/' alike as separators.
using System;
using System.IO;

namespace Crestron.Infrastructure
{
    public static class FileUtils
    {
        private static readonly char[] s_invalidDirNameChars = { '"', '<', '>', '|', ':', '*', '?' };

        /// <summary>
        /// Appends path2 to path1 with one separator between them. A path2 that starts with a
        /// separator is rooted and is returned as it is. Both separators become this host's, so
        /// System.IO splits the result.
        /// </summary>
        public static string CombinePaths(string path1, string path2)
        {
            path1 = path1 == null ? null : path1.Replace('\\', Path.DirectorySeparatorChar);
            path2 = path2 == null ? null : path2.Replace('\\', Path.DirectorySeparatorChar);
            if (string.IsNullOrEmpty(path1))
            {
                return path2;
            }
            if (string.IsNullOrEmpty(path2))
            {
                return path1;
            }
            if (IsSeparator(path2[0]))
            {
                return path2;
            }
            return IsSeparator(path1[path1.Length - 1]) ? path1 + path2 : path1 + Path.DirectorySeparatorChar + path2;
        }

        /// <summary>
        /// A directory name may hold separators, for nested directories, but no control
        /// characters, wildcards or the characters " &lt; &gt; | :.
        /// </summary>
        public static bool IsValidDirName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            foreach (char c in name)
            {
                if (c < ' ' || Array.IndexOf(s_invalidDirNameChars, c) >= 0)
                {
                    return false;
                }
            }
            return true;
        }

        private static bool IsSeparator(char c)
        {
            return c == '\\' || c == '/';
        }
    }
}
