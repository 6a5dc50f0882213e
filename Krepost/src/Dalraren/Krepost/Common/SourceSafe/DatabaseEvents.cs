using System;

namespace Dalraren.Krepost.Common.SourceSafe
{
    /// <summary>
    /// An error met while reading the database.
    /// </summary>
    public sealed class DatabaseMessageArgs : EventArgs
    {
        public enum DatabaseMessageKind
        {
            UnknownError,
            ItemPropertiesFailed,
            GetVersionsFailed,
            GetLabelItemFailed
        }

        public readonly DatabaseMessageKind Kind;
        public readonly Exception Exception;
        public readonly object Source;

        public DatabaseMessageArgs(DatabaseMessageKind kind, Exception exception, object source)
        {
            Kind = kind;
            Exception = exception;
            Source = source;
        }

        public string Message
        {
            get { return Kind + ": " + Exception.Message; }
        }
    }

    /// <summary>
    /// A project met during a walk, with the flags it was met under.
    /// </summary>
    public sealed class ItemChangedEventArgs : EventArgs
    {
        public readonly ItemReference Item;
        public readonly VSSItem.PreLoadOptions Flags;

        public ItemChangedEventArgs(ItemReference item, VSSItem.PreLoadOptions flags)
        {
            Item = item;
            Flags = flags;
        }
    }

    /// <summary>
    /// A file met during a walk, raised once its history is read.
    /// </summary>
    public sealed class FileFoundArgs : EventArgs
    {
        public readonly VSSFile File;

        public FileFoundArgs(VSSFile file)
        {
            File = file;
        }
    }

    /// <summary>
    /// One version to store: Source is the database item at that version and SourceOptions the
    /// flags to get it with. DiffSource stays null where no difference is to be fetched.
    /// </summary>
    public sealed class VersionDownloadArgs : EventArgs
    {
        public readonly VSSVersion Version;
        public readonly object Source;
        public readonly int SourceOptions;
        public readonly object DiffSource;
        public readonly int DiffOptions;

        public VersionDownloadArgs(VSSVersion version, object source, int sourceOptions, object diffSource, int diffOptions)
        {
            Version = version;
            Source = source;
            SourceOptions = sourceOptions;
            DiffSource = diffSource;
            DiffOptions = diffOptions;
        }
    }

    /// <summary>
    /// Values of VSSItem.Type.
    /// </summary>
    public static class VSSItemType
    {
        public const int Project = 0;
        public const int File = 1;
    }
}
