// Stands in for AlphaFS (Alphaleonis.Win32.Filesystem) and hands on to System.IO.
// Path: only Combine, which the program calls. It is string work under Windows path rules,
// done here rather than by System.IO.Path, whose rules on Linux differ ('/' only).

using System;

namespace Alphaleonis.Win32.Filesystem
{
    public static class Path
    {
        /// <summary>
        /// Joins two paths as Windows does: a rooted second part ("\x", "/x", "C:\x", "C:x") is
        /// returned as it is; an empty part gives the other one; no separator is added after a
        /// trailing '\', '/' or ':'. Otherwise the separator is '\', e.g. "C:\wc\" + "a\b\" gives
        /// "C:\wc\a\b\" and "C:\wc" + "a" gives "C:\wc\a"; only a first part written with '/'
        /// and no '\' (a Linux path such as "/tmp/out") is joined with '/'.
        /// </summary>
        public static string Combine(string path1, string path2)
        {
            if (path1 == null)
            {
                throw new ArgumentNullException("path1");
            }
            if (path2 == null)
            {
                throw new ArgumentNullException("path2");
            }
            if (path2.Length == 0)
            {
                return path1;
            }
            if (path1.Length == 0 || IsRooted(path2))
            {
                return path2;
            }

            char last = path1[path1.Length - 1];
            if (last == '\\' || last == '/' || last == ':')
            {
                return path1 + path2;
            }

            char separator = path1.IndexOf('/') >= 0 && path1.IndexOf('\\') < 0 ? '/' : '\\';
            return path1 + separator + path2;
        }

        private static bool IsRooted(string path)
        {
            return path[0] == '\\' || path[0] == '/' || (path.Length >= 2 && path[1] == ':');
        }
    }
}
