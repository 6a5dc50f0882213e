namespace Microsoft.SourceSafe2005
{
    using System;
    using System.Collections;

    /// <summary>
    /// A SourceSafe database: opened with the path of its srcsafe.ini, then items are looked up by
    /// spec ("$/Project/file.txt").
    /// </summary>
    public interface IVSSDatabase
    {
        void Open(string SrcSafeIni, string Username, string Password);
        VSSItem get_VSSItem(string Spec, bool Deleted);
    }

    /// <summary>
    /// A project or a file. get_Version gives the item as it was at one version number, Get writes
    /// that content to Local, and get_Items lists a project's children.
    /// </summary>
    public interface IVSSItem
    {
        string Spec { get; }
        bool Binary { get; }
        bool Deleted { get; }
        int Type { get; }
        string Name { get; }
        int VersionNumber { get; }
        string Physical { get; }
        int CRC { get; }
        int Size { get; }
        void Get(ref string Local, int iFlags);
        VSSItem get_Version(object Version);
        IVSSVersions get_Versions(int iFlags);
        IVSSItems get_Items(bool IncludeDeleted);
    }

    public interface VSSItem : IVSSItem
    {
    }

    /// <summary>
    /// A project's children, each a VSSItem.
    /// </summary>
    public interface IVSSItems : IEnumerable
    {
    }

    /// <summary>
    /// A file's history, each entry a VSSVersion, newest first.
    /// </summary>
    public interface IVSSVersions : IEnumerable
    {
    }

    public interface IVSSVersionOld
    {
        string Username { get; }
        int VersionNumber { get; }
        string Action { get; }
        DateTime Date { get; }
        string Comment { get; }
        string Label { get; }
        VSSItem VSSItem { get; }
    }

    public interface IVSSVersion : IVSSVersionOld
    {
        string LabelComment { get; }
    }

    public interface VSSVersion : IVSSVersion
    {
    }

    /// <summary>
    /// Values of IVSSItem.Type.
    /// </summary>
    public static class VSSItemType
    {
        public const int VSSITEM_PROJECT = 0;
        public const int VSSITEM_FILE = 1;
    }
}
