// Stands in for AlphaFS (Alphaleonis.Win32.Filesystem) and hands on to System.IO.
// FileInfo: wraps a System.IO.FileInfo (sealed, so not derived from) and offers only what the
// program uses: Name, FullName, Exists, Length, Directory, Delete.

namespace Alphaleonis.Win32.Filesystem
{
    public sealed class FileInfo
    {
        private readonly System.IO.FileInfo _info;

        /// <summary>The path may use '\' as separator.</summary>
        public FileInfo(string fileName)
        {
            _info = new System.IO.FileInfo(SystemPath.From(fileName));
        }

        internal FileInfo(System.IO.FileInfo info)
        {
            _info = info;
        }

        /// <summary>The file name with extension, as System.IO gives it.</summary>
        public string Name
        {
            get { return _info.Name; }
        }

        /// <summary>The full path in the machine's own form (System.IO's FullName).</summary>
        public string FullName
        {
            get { return _info.FullName; }
        }

        /// <summary>Whether the file existed when first asked (System.IO caches it).</summary>
        public bool Exists
        {
            get { return _info.Exists; }
        }

        /// <summary>Size in bytes; a missing file throws FileNotFoundException.</summary>
        public long Length
        {
            get { return _info.Length; }
        }

        /// <summary>The folder holding the file, or null where there is none.</summary>
        public DirectoryInfo Directory
        {
            get
            {
                System.IO.DirectoryInfo parent = _info.Directory;
                return parent == null ? null : new DirectoryInfo(parent);
            }
        }

        /// <summary>Deletes the file; a missing file is no error.</summary>
        public void Delete()
        {
            _info.Delete();
        }
    }
}
