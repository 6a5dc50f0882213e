using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dalraren.Krepost.Common.SourceSafe;
using Dalraren.Krepost.Common;
using System.Threading;

public sealed partial class VersionExporter
{
    #region private members and types

    private SourceSafeDatabase ssDb;

    private bool updateLatest;
    private EventHandler<VersionEventArgs> onVersionSkipped;
    private ExportFilter exportFilter;
    private DateTime startDateTime;
    private string downloadPath;
    private string downloadZipFilePath;
    private ArchiveFile vssZipFile;
    private EventHandler<ProgressEventArgs> onLogMessage;
    private List<VSSVersion> skippedVersions;
    private List<VSSFile> vSSFiles;
    private List<VSSLabel> vssLabels;
    private List<string> warnings;
    private List<string> errors;
    private List<string> deletedPaths;

    /// <summary>
    /// Decision returned by the filter for a version. UnknownFileSize means no decision was
    /// possible yet, and the version callback asks again once the size is known from the download.
    /// </summary>
    public enum VersionDecision
    {
        UnknownFileSize = 0,
        ProcessAllVersions = 1,
        ProcessOnlyThisLatestVersion = 2,
        DoNotProcessFurtherVersions = 3,
        DoNotProcessAnyVersion = 4,
        DoNotProcessThisRevision = 5
    }
    // Raised for every VSS version that is not processed
    public sealed class VersionEventArgs : EventArgs
    {
        public VSSVersion Version;
        public VersionDecision Decision;

        public VersionEventArgs(VSSVersion vssVersion, VersionDecision decision)
        {
            Version = vssVersion;
            Decision = decision;
        }
    }

    private sealed partial class ExportFilter
    {
        public long? sizeLimit = new long?();
        public DateTime? filterDate = new DateTime?();

        /// <summary>
        /// The version range; both start at Int64.MaxValue (no bound) and are replaced only when
        /// ExportItems receives a value.
        /// </summary>
        private long toVersion = Int64.MaxValue;
        private long fromVersion = Int64.MaxValue;
        private List<string> includedSpecs = new List<string>();
        private List<string> excludedSpecs = new List<string>();
        private Dictionary<string, FileRule> itemRules = new Dictionary<string, FileRule>();
        private VSSFile currentFile;
        private int currentVersionCount;

        #region Nested type: FileRule

        internal sealed class FileRule
        {
            public string pattern = string.Empty;
            public long minSize = Int64.MaxValue;
            public long maxSize = Int64.MaxValue;

            /// <summary>
            /// The constructor values replace the Int64.MaxValue defaults above.
            /// </summary>
            public FileRule(string pattern, long minSize, long maxSize)
            {
                this.pattern = pattern;
                this.minSize = minSize;
                this.maxSize = maxSize;
            }
        }

        #endregion
    }
    #endregion

    #region Constructors

    /// <summary>
    /// Opens a separate connection. Five listeners share one method name, the delegate type selects
    /// the overload, and plain EventHandler notifications are ignored.
    /// </summary>
    public VersionExporter(string vssDbPath, string vssDbUser, string vssPassword, String downloadPath)
    {
        this.downloadPath = downloadPath;

        this.downloadZipFilePath = Alphaleonis.Win32.Filesystem.Path.Combine(downloadPath, StringDecoder.DecodeString(1907179964));

        // Set up connection to VSS
        this.ssDb = new SourceSafeDatabase(vssDbPath, vssDbUser, vssPassword);
        this.ssDb.EnsureDatabaseIsOpen();

        // Register handlers for possible return values
        this.ssDb.Exception += new EventHandler<DatabaseMessageArgs>(this.GetDownloadThreadStdOutput);
        this.ssDb.KreposterProjectFound += new EventHandler<ItemChangedEventArgs>(this.GetDownloadThreadStdOutput);
        this.ssDb.KreposterFileFound += new EventHandler<FileFoundArgs>(this.GetDownloadThreadStdOutput);
        this.ssDb.KreposterVersionFound += new EventHandler<VersionDownloadArgs>(this.GetDownloadThreadStdOutput);
        this.ssDb.KreposterDebugLog += new EventHandler(this.GetDownloadThreadStdOutput);
    }
    #endregion

    #region Download method

    /// <summary>
    /// Call order: filter set up, first package created, items processed, last package committed.
    /// Null arguments leave the filter defaults in place.
    /// </summary>
    public void ExportItems(long? fromVersion, long? toVersion, List<VSSItem> vssItems, bool updateLatest, List<string> excludeVSSItems, DateTime? buildDateTime, long? sharewareSize)
    {
        this.updateLatest = updateLatest;
        exportFilter = new ExportFilter();
        // Removed first, so a second call on this exporter does not register it twice.
        this.RemoveLogListener(new EventHandler<VersionEventArgs>(this.CollectSkippedVersion));
        this.AddLogListener(new EventHandler<VersionEventArgs>(this.CollectSkippedVersion));

        if (fromVersion.HasValue)
            exportFilter.SetFromVersion(fromVersion.Value);
        if (toVersion.HasValue)
            exportFilter.SetToVersion(toVersion.Value);
        if (buildDateTime.HasValue)
            exportFilter.filterDate = new DateTime?(buildDateTime.Value);
        if (sharewareSize.HasValue)
            exportFilter.sizeLimit = new long?(sharewareSize.Value);

        try
        {
            foreach (string excludeVSSItem in excludeVSSItems)
            {
                // Each excluded path is added with unbounded size limits.
                exportFilter.AddVSSItemString(excludeVSSItem, Int64.MaxValue, Int64.MaxValue);
            }
        }
        catch (Exception)
        {
            throw;
        }

        // Must come before ProcessItem, because the callbacks write into vssZipFile and the
        // per-package lists created here.
        this.CreateVSSPackage();

        // Loop through all VSS items
        foreach (VSSItem vSSItem in vssItems)
        {
            ssDb.ProcessItem(vSSItem.Spec, VSSItem.PreLoadOptions.Deleted, null);
        }

        // Saves the last package
        this.CommitVSSPackage();
    }
    #endregion

    #region onVersionSkipped <events>

    // Registers a handler for versions that are not processed
    public void AddLogListener(EventHandler<VersionEventArgs> handler)
    {
        EventHandler<VersionEventArgs> handler2 = onVersionSkipped;
        EventHandler<VersionEventArgs> handler3;
        // Lock-free subscribe: retry until CompareExchange finds the field unchanged since it was
        // read, so concurrent adds are not lost.
        do
        {
            handler3 = handler2;
            handler2 = Interlocked.CompareExchange<EventHandler<VersionEventArgs>>(ref onVersionSkipped,
                (EventHandler<VersionEventArgs>)Delegate.Combine(handler3, handler), handler3);
        } while (
            (object)handler2 !=
            (object)handler3);
    }

    // Removes a handler for versions that are not processed
    public void RemoveLogListener(EventHandler<VersionEventArgs> handler)
    {
        EventHandler<VersionEventArgs> handler2 = onVersionSkipped;
        EventHandler<VersionEventArgs> handler3;
        do
        {
            handler3 = handler2;
            handler2 = Interlocked.CompareExchange<EventHandler<VersionEventArgs>>(ref onVersionSkipped,
                (EventHandler<VersionEventArgs>)Delegate.Remove(handler3, handler), handler3);
        } while (
            (object)handler2 !=
            (object)handler3);
    }

    // Registered data handler from main thread
    public void AddLogListener(EventHandler<ProgressEventArgs> handler)
    {
        EventHandler<ProgressEventArgs> handler2 = onLogMessage;
        EventHandler<ProgressEventArgs> handler3;
        do
        {
            handler3 = handler2;
            handler2 = Interlocked.CompareExchange<EventHandler<ProgressEventArgs>>(ref onLogMessage,
                (EventHandler<ProgressEventArgs>)Delegate.Combine(handler3, handler), handler3);
        } while (
            (object)handler2 !=
            (object)handler3);
    }

    // Removes registered handler from main thread
    public void RemoveLogListener(EventHandler<ProgressEventArgs> handler)
    {
        EventHandler<ProgressEventArgs> handler2 = onLogMessage;
        EventHandler<ProgressEventArgs> handler3;
        do
        {
            handler3 = handler2;
            handler2 = Interlocked.CompareExchange<EventHandler<ProgressEventArgs>>(ref onLogMessage,
                (EventHandler<ProgressEventArgs>)Delegate.Remove(handler3, handler), handler3);
        } while (
            (object)handler2 !=
            (object)handler3);
    }

    /************ START LISTENERS FROM DATABASE ***************/

    // Callback method for error messages from VSS database
    private void GetDownloadThreadStdOutput(object sender, DatabaseMessageArgs e)
    {
        ForwardLogMessage(sender, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info,
            e.Message, sender));
    }

    private void GetDownloadThreadStdOutput(object sender, System.EventArgs e)
    {

    }

    // Callback method for versions that are not processed
    private void CollectSkippedVersion(object sender, VersionEventArgs e)
    {
        VSSVersion vssVersion = e.Version;

        // Give information that a file will be processed
        ForwardLogMessage(this,
            new ProgressEventArgs(ProgressEventArgs.LogLevel.Info, StringDecoder.DecodeString(1907179910) + vssVersion + 
                StringDecoder.DecodeString(1907180014) + 
                ((VSSFile)vssVersion.VSSItem).Size + 
                StringDecoder.DecodeString(1907180031) + e.Decision.ToString(), 
                    this));

        // Skipped versions are collected per file. The list restarts when a skipped version
        // belongs to a different Spec, so it holds only versions of the most recent file.
        if (skippedVersions == null ||
            (skippedVersions.Count > 0 &&
            !skippedVersions[0].VSSItem.Spec.Equals(vssVersion.VSSItem.Spec)))
        {
            this.skippedVersions = new List<VSSVersion>();
        }

        this.skippedVersions.Add(vssVersion);
    }

    /// <summary>
    /// The incoming level is dropped, and everything is forwarded as Info with this exporter as
    /// sender.
    /// </summary>
    private void ForwardLogMessage(object sender, ProgressEventArgs message)
    {
        // Forward the message to the registered listeners
        if (onLogMessage != null)
            onLogMessage(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info, message.Message, this));
    }

    // Callback method for VSS versions
    private void GetDownloadThreadStdOutput(object sender, VersionDownloadArgs e)
    {
        VSSVersion version = e.Version;

        // At this moment we are only interested for VSSFiles
        VSSFile vssFile = version.VSSItem as VSSFile;
        // Only files have versions to store, so any other item throws.
        if (vssFile == null)
            throw new NotSupportedException();

        // Every version is downloaded to the same temporary path, so it must be stored and deleted
        // before the next version arrives. The File.Exists test below depends on that.
        string targetPath = System.IO.Path.Combine(this.downloadPath, StringDecoder.DecodeString(1907180198));

        // Check that the existing version is what we want and download the file
        switch (version.versionType)
        {
            // Only these four types are downloaded and stored. Deleted and any other type are
            // passed over.
            case VSSVersion.VersionType.Created:
            case VSSVersion.VersionType.CheckedIn:
            case VSSVersion.VersionType.Branched:
            case VSSVersion.VersionType.Rollback:                    
                // Resolve file processing flag
                VersionDecision decision =
                    exportFilter.ProcessFile(version, updateLatest);

                // Check if file can be discarded because of file size or some other flag
                if (decision == VersionDecision.DoNotProcessAnyVersion
                    || decision == VersionDecision.DoNotProcessFurtherVersions
                    || decision == VersionDecision.DoNotProcessThisRevision)
                {
                    // onVersionSkipped is non-null here because ExportItems registers
                    // CollectSkippedVersion before any item is processed.
                    onVersionSkipped.Invoke(this, new VersionEventArgs(version, decision));
                    break;
                }

                // Download version if it doesn't exist
                if (e.Source != null)
                    version.DownloadVersion(e.SourceOptions, e.Source, targetPath);

                // Download differences
                if (e.DiffSource != null)
                    version.DownloadVersion(e.DiffOptions, e.DiffSource, targetPath);

                // If the version exists, process version
                if (Alphaleonis.Win32.Filesystem.File.Exists(targetPath))
                {
                    // Resolve an unknown file size from the downloaded file
                    if (e.Source != null || e.DiffSource != null)
                    {
                        // A size of -1 marks it as unknown. It is filled in from the downloaded
                        // file's length, whichever source gave it.
                        if (vssFile.Size == -1)
                            vssFile.Size = new Alphaleonis.Win32.Filesystem.FileInfo(targetPath).Length;

                        // Recheck if file should be excluded now that the size is known
                        if (decision == VersionDecision.UnknownFileSize)
                        {
                            // Second pass with the size now known. A discarding decision is
                            // reported and the temporary file removed without being stored.
                            decision = exportFilter.ProcessFile(version, updateLatest);

                            // Check if file can be discarded because of file size or some other flag
                            if (decision == VersionDecision.DoNotProcessAnyVersion
                                || decision == VersionDecision.DoNotProcessFurtherVersions
                                || decision == VersionDecision.DoNotProcessThisRevision)
                            {
                                onVersionSkipped.Invoke(this, new VersionEventArgs(version, decision));
                                FileHelper.tryDeleteFile(targetPath);
                                break;
                            }
                        }
                    }

                    // Only the two processing decisions may reach this point, and anything else
                    // throws NotSupportedException.
                    if (decision != VersionDecision.ProcessAllVersions &&
                        decision != VersionDecision.ProcessOnlyThisLatestVersion)
                    {
                        throw new NotSupportedException();
                    }

                    // With updateLatest set, files whose Spec ends with one of these suffixes are
                    // touched before being stored.
                    if (updateLatest && version.VSSItem.Spec.EndsWith(StringDecoder.DecodeString(1907180171), StringComparison.InvariantCultureIgnoreCase))
                    {
                        FileCleaner.touchExe(targetPath);
                    }

                    if (updateLatest && version.VSSItem.Spec.EndsWith(StringDecoder.DecodeString(1907180165), StringComparison.InvariantCultureIgnoreCase))
                    {
                        FileCleaner.touchExe(targetPath);
                    }

                    if (updateLatest && version.VSSItem.Spec.EndsWith(StringDecoder.DecodeString(1907180183), StringComparison.InvariantCultureIgnoreCase))
                    {
                        FileCleaner.touchExe(targetPath);
                    }

                    if (updateLatest && version.VSSItem.Spec.EndsWith(StringDecoder.DecodeString(1907180257), StringComparison.InvariantCultureIgnoreCase))
                    {
                        FileCleaner.touchInf(targetPath);
                    }

                    // Store the version to vssZipFile
                    try
                    {
                        // The entry name combines Spec, version number and physical name, so each
                        // version of a file gets its own entry.
                        this.vssZipFile.AddFile(
                            VSSItem.SpecToZipFilePath(version.VSSItem.Spec, version.VersionNumber, version.VSSItem.Physical), 
                            targetPath);
                    }
                    catch (Exception exc)
                    {
                        // A storing failure does not stop the export. The message is kept in this
                        // package's errors list and logged.
                        addError(StringDecoder.DecodeString(1907180286) + 
                            version.VSSItem.Spec + 
                            StringDecoder.DecodeString(1907180241) + exc.Message + StringDecoder.DecodeString(1907180072));
                    }

                    // Remove the source file in any case
                    FileHelper.tryDeleteFile(targetPath);
                }
                else
                {
                    // Register version as failed if version doesn't exist after get version
                    addError(StringDecoder.DecodeString(1907180064) + version.ToString());
                }

                break;
            // Deleted versions are not downloaded
            case VSSVersion.VersionType.Deleted:
                break;
        }
    }

    // Callback method for VSSFiles
    private void GetDownloadThreadStdOutput(object senderObject, FileFoundArgs e)
    {
        // Let's add the file to the list of VSSFiles in this VSS Package
        VSSFile vssFile = e.File;

        // Remove the entries for this file that only reference the previous version now found to be missing.
        if ((skippedVersions != null) && (skippedVersions.Count > 0) &&
            skippedVersions[0].VSSItem.Spec.Equals(vssFile.Spec))
        {
            // Checking only the first entry's Spec is enough because the list is restarted
            // whenever the Spec changes.
            foreach (VSSVersion removeVersion in this.skippedVersions)
            {
                vssFile.Versions.Remove(removeVersion);
            }
        }

        // vSSFiles, vssLabels and the path lists belong to the current package and are replaced by
        // CreateVSSPackage.
        vSSFiles.Add(vssFile);

        // Collect file labels to global labels table
        List<VSSLabel> labels = new List<VSSLabel>();
        labels.AddRange(vssFile.fileLabels);
        labels.AddRange(vssFile.folderLabels);

        // Labels shared by several files are stored once per package.
        foreach (VSSLabel label in labels)
        {
            if (!vssLabels.Contains(label))
                vssLabels.Add(label);
        }

        ForwardLogMessage(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info,
            StringDecoder.DecodeString(1907180033) + vssFile.Spec +
            StringDecoder.DecodeString(1907180050) + vssFile.Versions.Count.ToString() +
            StringDecoder.DecodeString(1907180143), this));

        // Roll over once the archive passes 15000000 bytes (about 15 MB). The check runs only when
        // a file is reported, so a package can grow past the limit by that file's versions.
        if (this.vssZipFile.GetZipSize() > 15000000)
        {
            // To avoid excessive memory usage, write data in 15M chunks to disc
            this.CommitVSSPackage();
            this.CreateVSSPackage();
        }
    }

    #endregion

    #region Process complete methods

    /// <summary>
    /// A new GUID name per package keeps packages from one run from colliding. All per-package
    /// lists are replaced, so each manifest covers only its own files.
    /// </summary>
    private void CreateVSSPackage()
    {
        this.startDateTime = DateTime.Now;

        vssZipFile = new ArchiveFile(Guid.NewGuid().ToString() + StringDecoder.DecodeString(1907180157),
            this.downloadPath);

        ForwardLogMessage(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info,
            StringDecoder.DecodeString(1907180106), this));

        ForwardLogMessage(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info,
            StringDecoder.DecodeString(1907180430) + this.vssZipFile.ArchivePath + StringDecoder.DecodeString(1907180438), this));

        this.vSSFiles = new List<VSSFile>();

        this.vssLabels = new List<VSSLabel>();

        this.warnings = new List<string>();
        this.errors = new List<string>();
        this.deletedPaths = new List<string>();
    }

    private void CommitVSSPackage()
    {
        ForwardLogMessage(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info,
            StringDecoder.DecodeString(1907180524) + this.vssZipFile.ArchivePath + StringDecoder.DecodeString(1907180438), this));

        KrepostPackageContents pack = new KrepostPackageContents(this.startDateTime, this.warnings, this.errors,
            this.deletedPaths, this.vssZipFile.ArchivePath, this.vSSFiles, this.vssLabels);

        // Serialized while Versions are still set. They are cleared below only after the package
        // is saved.
        string s = JsonHelper.Serialize(pack);

        // The manifest is added before SaveZipPackage, so it ends up inside the same archive.
        this.vssZipFile.AddFile(StringDecoder.DecodeString(1907180533), Encoding.UTF8.GetBytes(s));

        this.vssZipFile.Comment.Append(StringDecoder.DecodeString(1907180499) + DateTime.Now.ToString());

        this.vssZipFile.SaveZipPackage();

        // Remove all the version information stored in VSSFiles in this thread
        foreach(VSSFile f in vSSFiles)
            f.Versions = null;

        ForwardLogMessage(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info,
            StringDecoder.DecodeString(1907180106), this));
    }

    // Callback method for changed items
    private void GetDownloadThreadStdOutput(object senderObject, ItemChangedEventArgs e)
    {
        // Every project of the walk carries Deleted (ExportItems walks deleted items too), so the
        // walk flags a deleted project with Rollback: only those are recorded.
        if ((e.Flags & VSSItem.PreLoadOptions.Rollback) == VSSItem.PreLoadOptions.Rollback)
        {
            this.deletedPaths.Add(e.Item.Spec);
        }
    }
	#endregion
	
	#region Utilities
	
	/// <summary>
	/// Each distinct message is stored and logged once, and repeats of the same text are dropped.
	/// </summary>
	private void addError(string message)
    {
        if (!errors.Contains(message))
        {
            this.errors.Add(message);
            ForwardLogMessage(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info,
                StringDecoder.DecodeString(1907180351) + message, this));
        }
    }
    #endregion
}
