// Stands in for the SharpSvn package and hands on to the svn command line client.
// SvnTypes: the argument, result and value types the program uses. Only the members the program
// reads or sets are here; SvnClient turns them into svn options.

using System.Collections.Generic;

namespace SharpSvn
{
    /// <summary>Depth of an operation; the numbers are svn's own (svn_depth_t).</summary>
    public enum SvnDepth
    {
        Unknown = -2,
        Empty = 0,
        Files = 1,
        Children = 2,
        Infinity = 3,
    }

    public enum SvnRevisionType
    {
        None,
        Head,
    }

    public sealed class SvnRevision
    {
        public SvnRevision(SvnRevisionType type)
        {
            RevisionType = type;
        }

        public SvnRevisionType RevisionType { get; private set; }
    }

    /// <summary>Kind of a repository entry, from the kind attribute of svn list --xml.</summary>
    public enum SvnNodeKind
    {
        None,
        File,
        Directory,
        Unknown,
    }

    /// <summary>Local state of a path, from the item attribute of svn status --xml.</summary>
    public enum SvnStatus
    {
        None,
        NotVersioned,
        Normal,
        Added,
        Missing,
        Deleted,
        Replaced,
        Modified,
        Merged,
        Conflicted,
        Ignored,
        Obstructed,
        External,
        Incomplete,
    }

    /// <summary>Subversion error codes; each value is svn's real numeric code.</summary>
    public enum SvnErrorCode
    {
        SVN_ERR_NODE_UNKNOWN_KIND = 145000,
        SVN_ERR_NODE_UNEXPECTED_KIND = 145001,
        SVN_ERR_ENTRY_NOT_FOUND = 150000,
        SVN_ERR_WC_OBSTRUCTED_UPDATE = 155000,
        SVN_ERR_WC_NOT_WORKING_COPY = 155007,
        SVN_ERR_WC_NOT_FILE = 155008,
        SVN_ERR_WC_PATH_NOT_FOUND = 155010,
        SVN_ERR_WC_PATH_UNEXPECTED_STATUS = 155035,
        SVN_ERR_RA_ILLEGAL_URL = 170000,
        SVN_ERR_ILLEGAL_TARGET = 200009,
    }

    /// <summary>Common part of the argument types: the errors that must not throw.</summary>
    public abstract class SvnClientArgs
    {
        internal readonly List<int> ExpectedErrors = new List<int>();

        /// <summary>When svn reports this code, the call returns false instead of throwing.</summary>
        public void AddExpectedError(SvnErrorCode errorCode)
        {
            ExpectedErrors.Add((int)errorCode);
        }
    }

    public sealed class SvnCheckOutArgs : SvnClientArgs
    {
        public SvnDepth Depth { get; set; } = SvnDepth.Infinity;
        public SvnRevision Revision { get; set; } = new SvnRevision(SvnRevisionType.None);
        /// <summary>Passes --force: unversioned items in the way are taken over.</summary>
        public bool AllowObstructions { get; set; }
    }

    public sealed class SvnUpdateArgs : SvnClientArgs
    {
        /// <summary>Unknown keeps each folder's own depth.</summary>
        public SvnDepth Depth { get; set; } = SvnDepth.Unknown;
        /// <summary>True: --depth (sticky depths stay); false: --set-depth (the depth sticks).</summary>
        public bool KeepDepth { get; set; }
    }

    public sealed class SvnSetPropertyArgs : SvnClientArgs
    {
        public SvnDepth Depth { get; set; } = SvnDepth.Empty;
        /// <summary>Kept for the callers; svn propset on working-copy paths commits nothing, so it is not used.</summary>
        public string LogMessage { get; set; }
    }

    public sealed class SvnCommitArgs : SvnClientArgs
    {
        public string LogMessage { get; set; }
    }

    public sealed class SvnStatusArgs : SvnClientArgs
    {
        public SvnDepth Depth { get; set; } = SvnDepth.Infinity;
        /// <summary>Passes -v: unchanged items are reported too.</summary>
        public bool RetrieveAllEntries { get; set; }
        /// <summary>Passes -u: the repository is asked as well.</summary>
        public bool RetrieveRemoteStatus { get; set; }
    }

    public sealed class SvnAddArgs : SvnClientArgs
    {
        /// <summary>Passes --parents: unversioned parent folders are added too.</summary>
        public bool AddParents { get; set; }
    }

    public sealed class SvnCommitResult
    {
        internal SvnCommitResult(long revision)
        {
            Revision = revision;
        }

        public long Revision { get; private set; }
    }

    public sealed class SvnUpdateResult
    {
        internal SvnUpdateResult()
        {
        }
    }

    public sealed class SvnStatusEventArgs
    {
        internal SvnStatusEventArgs(SvnStatus localContentStatus)
        {
            LocalContentStatus = localContentStatus;
        }

        public SvnStatus LocalContentStatus { get; private set; }
    }

    public sealed class SvnDirEntry
    {
        internal SvnDirEntry(SvnNodeKind nodeKind)
        {
            NodeKind = nodeKind;
        }

        public SvnNodeKind NodeKind { get; private set; }
    }

    public sealed class SvnListEventArgs
    {
        internal SvnListEventArgs(string name, System.Uri entryUri, SvnDirEntry entry)
        {
            Name = name;
            EntryUri = entryUri;
            Entry = entry;
        }

        /// <summary>Entry name, as svn list printed it.</summary>
        public string Name { get; private set; }
        /// <summary>Absolute URL of the entry; folders end in '/'.</summary>
        public System.Uri EntryUri { get; private set; }
        public SvnDirEntry Entry { get; private set; }
    }

    /// <summary>Credentials handed to svn as --username / --password.</summary>
    public sealed class SvnAuthentication
    {
        public System.Net.ICredentials DefaultCredentials { get; set; }
    }
}
