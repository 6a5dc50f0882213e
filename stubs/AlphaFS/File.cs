// Stands in for AlphaFS (Alphaleonis.Win32.Filesystem) and hands on to System.IO.
// File: only Exists, CreateText, OpenRead and Open(path, mode, access), which the program calls.

using System;
using System.IO;

namespace Alphaleonis.Win32.Filesystem
{
    public static class File
    {
        /// <summary>True when the path names an existing file; false for null, "" or a folder.</summary>
        public static bool Exists(string path)
        {
            return System.IO.File.Exists(SystemPath.From(path));
        }

        /// <summary>Creates or empties the file and opens it for UTF-8 text.</summary>
        public static StreamWriter CreateText(string path)
        {
            return System.IO.File.CreateText(SystemPath.From(path));
        }

        /// <summary>Opens an existing file for reading.</summary>
        public static FileStream OpenRead(string path)
        {
            return System.IO.File.OpenRead(SystemPath.From(path));
        }

        /// <summary>Opens the file with the given mode and access.</summary>
        public static FileStream Open(string path, FileMode mode, FileAccess access)
        {
            return System.IO.File.Open(SystemPath.From(path), ToSystem(mode), ToSystem(access));
        }

        private static System.IO.FileMode ToSystem(FileMode mode)
        {
            switch (mode)
            {
                case FileMode.Open:
                    return System.IO.FileMode.Open;
                default:
                    throw new ArgumentOutOfRangeException("mode");
            }
        }

        private static System.IO.FileAccess ToSystem(FileAccess access)
        {
            switch (access)
            {
                case FileAccess.Write:
                    return System.IO.FileAccess.Write;
                default:
                    throw new ArgumentOutOfRangeException("access");
            }
        }
    }
}
