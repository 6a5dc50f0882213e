// Stands in for AlphaFS (Alphaleonis.Win32.Filesystem) and hands on to System.IO.
// FileMode: only the member the program uses; File.Open maps it to System.IO.FileMode.

namespace Alphaleonis.Win32.Filesystem
{
    public enum FileMode
    {
        /// <summary>Open an existing file (System.IO.FileMode.Open).</summary>
        Open = 3
    }
}
