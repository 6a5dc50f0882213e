// Stands in for AlphaFS (Alphaleonis.Win32.Filesystem) and hands on to System.IO.
// Directory: only Exists, which the program calls.

namespace Alphaleonis.Win32.Filesystem
{
    public static class Directory
    {
        /// <summary>True when the path names an existing folder; false for null, "" or a file.</summary>
        public static bool Exists(string path)
        {
            return System.IO.Directory.Exists(SystemPath.From(path));
        }
    }
}
