// Stand-in for the VSS 6.0 automation interop (Microsoft.SourceSafe6), which is served nowhere:
// the interfaces the program calls, in the shape its callers use. VSSDatabaseClass (below, in
// Database.cs) opens the stand-in's on-disk database.
namespace Microsoft.SourceSafe6
{
    using System;
    using System.Collections;

    public interface IVSSDatabase
    {
        void Open(string SrcSafeIni, string Username, string Password);
        IVSSItem get_VSSItem(string Spec, bool Deleted);
    }

    public interface IVSSItem
    {
        string Spec { get; }
        bool Binary { get; }
        bool Deleted { get; }
        int Type { get; }
        string Name { get; }
        int VersionNumber { get; }
        void Get(ref string Local, int iFlags);
        IVSSItem get_Version(object Version);
        IVSSVersions get_Versions(int iFlags);
        IVSSItems get_Items(bool IncludeDeleted);
    }

    public interface IVSSItems : IEnumerable
    {
    }

    public interface IVSSVersions : IEnumerable
    {
    }

    public interface IVSSVersion
    {
        string Username { get; }
        int VersionNumber { get; }
        string Action { get; }
        DateTime Date { get; }
        string Comment { get; }
        string Label { get; }
        string LabelComment { get; }
        IVSSItem VSSItem { get; }
    }

    public interface VSSVersion : IVSSVersion
    {
    }

    public static class VSSItemType
    {
        public const int VSSITEM_PROJECT = 0;
        public const int VSSITEM_FILE = 1;
    }
}
