// Stands in for AlphaFS (Alphaleonis.Win32.Filesystem) and hands on to System.IO.
// Helper of this stand-in only: turns a path written with Windows separators into one that
// System.IO accepts on the machine it runs on.

namespace Alphaleonis.Win32.Filesystem
{
    internal static class SystemPath
    {
        /// <summary>
        /// Where '\' is not the separator (Linux, Mono), every '\' becomes '/', so "C:\wc\a" and
        /// "/tmp/wc\a\x.txt" reach System.IO as "C:/wc/a" and "/tmp/wc/a/x.txt". On Windows the
        /// path is handed on unchanged. Null stays null, for System.IO to judge.
        /// </summary>
        internal static string From(string path)
        {
            if (path == null || System.IO.Path.DirectorySeparatorChar == '\\')
            {
                return path;
            }
            return path.Replace('\\', '/');
        }
    }
}
