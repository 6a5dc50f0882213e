// Stands in for AlphaFS (Alphaleonis.Win32.Filesystem) and hands on to System.IO.
// FileAccess: only the member the program uses; File.Open maps it to System.IO.FileAccess.

namespace Alphaleonis.Win32.Filesystem
{
    public enum FileAccess
    {
        /// <summary>Write access (System.IO.FileAccess.Write).</summary>
        Write = 2
    }
}
