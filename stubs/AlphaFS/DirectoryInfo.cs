// Stands in for AlphaFS (Alphaleonis.Win32.Filesystem) and hands on to System.IO.
// DirectoryInfo: wraps a System.IO.DirectoryInfo (sealed, so not derived from) and offers only
// what the program uses: Name, FullName, Parent, GetDirectories(pattern), GetFiles(pattern),
// MoveTo, Delete(recursive, ignoreReadOnly).

using System.IO;

namespace Alphaleonis.Win32.Filesystem
{
    public sealed class DirectoryInfo
    {
        private readonly System.IO.DirectoryInfo _info;

        /// <summary>The path may use '\' as separator and may end in one.</summary>
        public DirectoryInfo(string path)
        {
            _info = new System.IO.DirectoryInfo(SystemPath.From(path));
        }

        internal DirectoryInfo(System.IO.DirectoryInfo info)
        {
            _info = info;
        }

        /// <summary>The folder's own name, as System.IO gives it.</summary>
        public string Name
        {
            get { return _info.Name; }
        }

        /// <summary>The full path in the machine's own form (System.IO's FullName).</summary>
        public string FullName
        {
            get { return _info.FullName; }
        }

        /// <summary>The folder above, or null at a root.</summary>
        public DirectoryInfo Parent
        {
            get
            {
                System.IO.DirectoryInfo parent = _info.Parent;
                return parent == null ? null : new DirectoryInfo(parent);
            }
        }

        /// <summary>Subfolders of this folder only whose names match the pattern.</summary>
        public DirectoryInfo[] GetDirectories(string searchPattern)
        {
            System.IO.DirectoryInfo[] found = _info.GetDirectories(searchPattern);
            DirectoryInfo[] result = new DirectoryInfo[found.Length];
            for (int i = 0; i < found.Length; i++)
            {
                result[i] = new DirectoryInfo(found[i]);
            }
            return result;
        }

        /// <summary>Files of this folder only whose names match the pattern.</summary>
        public FileInfo[] GetFiles(string searchPattern)
        {
            System.IO.FileInfo[] found = _info.GetFiles(searchPattern);
            FileInfo[] result = new FileInfo[found.Length];
            for (int i = 0; i < found.Length; i++)
            {
                result[i] = new FileInfo(found[i]);
            }
            return result;
        }

        /// <summary>Moves (renames) the folder; the target may use '\' as separator.</summary>
        public void MoveTo(string destDirName)
        {
            _info.MoveTo(SystemPath.From(destDirName));
        }

        /// <summary>
        /// Deletes the folder, with everything in it when recursive. With ignoreReadOnly the
        /// read-only mark is first taken off the folder and, when recursive, off every file and
        /// folder below it, so read-only entries go too. Links are not followed.
        /// </summary>
        public void Delete(bool recursive, bool ignoreReadOnly)
        {
            if (ignoreReadOnly && _info.Exists)
            {
                ClearReadOnly(_info, recursive);
            }
            _info.Delete(recursive);
        }

        private static void ClearReadOnly(FileSystemInfo entry, bool below)
        {
            FileAttributes attributes = entry.Attributes;
            if ((attributes & FileAttributes.ReparsePoint) != 0)
            {
                return;
            }
            if ((attributes & FileAttributes.ReadOnly) != 0)
            {
                entry.Attributes = attributes & ~FileAttributes.ReadOnly;
            }
            System.IO.DirectoryInfo folder = entry as System.IO.DirectoryInfo;
            if (below && folder != null)
            {
                foreach (FileSystemInfo inner in folder.GetFileSystemInfos())
                {
                    ClearReadOnly(inner, true);
                }
            }
        }
    }
}
