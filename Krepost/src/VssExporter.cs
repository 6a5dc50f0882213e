/*
 * Keeps one shared set of connection, download and upload settings for the whole process and runs
 * the two phases of an import. ExportVersions builds a VersionExporter from the credentials stored
 * by Connect and the directory set by SetOutputDirectory, then passes it the list set by SortItems
 * and the public filter fields. ExportLabels runs a LogSyncJob over that same directory, using the
 * values from ConfigureLabelJob, SetRepositoryPath and targetPath. Progress and completion from
 * each phase are passed on to listeners registered through the lock-free Add and Remove methods,
 * one pair of handler fields per phase.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using Dalraren.Krepost.Common;
using Dalraren.Krepost.Common.SourceSafe;

public sealed class VssExporter
{
    #region Fields
    private SourceSafeDatabase ssDb;

    /// <summary>
    /// Static, so there is one value per process; LoadLastRunTime sets it and leaves it null when
    /// no change-set file exists.
    /// </summary>
    public static DateTime? lastRun = new DateTime?();
    /// <summary>
    /// Created only by the first SetOutputDirectory call, so later calls with another directory
    /// keep writing to the first log.
    /// </summary>
    public ArchiveWriter progressLog;
    /// <summary>
    /// Set only by SortItems; ExportVersions hands this list to ExportItems, so SortItems must run
    /// before an export.
    /// </summary>
    private List<VSSItem> vssItems;

    // Connection parameters
    private string vssDbPath;
    private string vssUsername;
    private string vssPassword;

    // Update/download parameters
    public bool updateLatest;
    public bool preserveFileTimes;
    public int mergeWindowDays;
    public long? toVersion = new long?();
    public long? fromVersion = new long?();
    public DateTime? sinceDate = new DateTime?();
    public long? maxFileSize = new long?();
    /// <summary>
    /// Each entry becomes an ExportFilter rule with both size bounds at Int64.MaxValue.
    /// </summary>
    public List<string> excludedPaths = new List<string>();
    public bool isActive = true;
    private string downloadDirectory;
    public SvnWorkingCopy Job;
    /// <summary>
    /// Receives every download progress message and the final status text from ExportVersions.
    /// </summary>
    private EventHandler<ProgressEventArgs> updateStdOutputHandler;
    private EventHandler<System.EventArgs> updateEndHandler;

    // Upload parameters
    private string svnClientPath;
    private string repositoryUrl;
    private string svnUserName;
    public string targetPath;
    private string repositoryPath;
    /// <summary>
    /// The upload counterparts of the two download handler fields, fed by ExportLabels.
    /// </summary>
    private EventHandler<ProgressEventArgs> uploadStdOutputHandler;
    private EventHandler<System.EventArgs> uploadEndHandler;
    #endregion

    #region Constructors
    /// <summary>
    /// Private, so the only instance is the one held in singleInstance.
    /// </summary>
    private VssExporter()
    {

    }
    #endregion

    #region Singleton
    /// <summary>
    /// Created when the class is initialised; all callers share it, so settings from one run carry
    /// over to the next unless overwritten.
    /// </summary>
    private static VssExporter singleInstance = new VssExporter();

    public static VssExporter GetInstance()
    {
        return singleInstance;
    }
    #endregion

    #region VSS
    public void Connect(string vssPath, string vssUser, string vssPwd)
    {
        // EnsureDatabaseIsOpen runs before the credentials are stored, so if it throws, the fields
        // keep the values from any earlier Connect.
        this.ssDb = new SourceSafeDatabase(vssPath, vssUser, vssPwd);
        this.ssDb.EnsureDatabaseIsOpen();
        // Kept for ExportVersions, which opens its own database through VersionExporter instead of
        // reusing ssDb.
        this.vssDbPath = vssPath;
        this.vssUsername = vssUser;
        this.vssPassword = vssPwd;

        // Each Connect makes a new database object and subscribes to it; a subscription made on an
        // earlier object stays on that object.
        ssDb.Exception += new EventHandler<DatabaseMessageArgs>(ssDb_Exception);
    }

    void ssDb_Exception(object sender, DatabaseMessageArgs e)
    {
        // A modal box that blocks the calling thread until the user closes it.
        MessageBox.Show(e.Message, StringDecoder.DecodeString(1907191210), MessageBoxButton.OK, MessageBoxImage.Hand);
    }

    public VSSItem GetRootItem()
    {
        return ssDb.GetVSSItemByPath(StringDecoder.DecodeString(1907189400), null);
    }

    public void SortItems(List<VSSItem> itemsToProcess)
    {
        // Sorts the caller's list in place with the culture-aware string CompareTo, then keeps
        // that same list, so later changes to it by the caller reach the export. For example specs
        // "$/B" and "$/A/x" end up with "$/A/x" first.
        itemsToProcess.Sort(delegate(VSSItem a, VSSItem b) { return a.Spec.CompareTo(b.Spec); });
        this.vssItems = itemsToProcess;
    }
    #endregion

    #region Download
    public string GetOutputDirectory()
    {
        return downloadDirectory;
    }

    public void SetOutputDirectory(string downloadPath)
    {
        this.downloadDirectory = downloadPath;
        // CreateDirectory also creates any missing parent folders.
        if (!Directory.Exists(downloadDirectory))
            Directory.CreateDirectory(downloadDirectory);

        if (progressLog == null)
            this.progressLog = new ArchiveWriter(Path.Combine(downloadDirectory, StringDecoder.DecodeString(1907193240) + ChangeMerger.FormatTimestamp(DateTime.Now) + StringDecoder.DecodeString(1907179758)));
    }

    /// <summary>
    /// Takes the time of the previous import from the change-set files it left in the work folder,
    /// so that an import commits only what is newer; with none there, every change is kept.
    /// </summary>
    public void LoadLastRunTime()
    {
        FileInfo[] changesets = new DirectoryInfo(GetOutputDirectory()).GetFiles("changeset-*.xml");
        // For example, two matching files last written at 10:00 and at 12:00 give a lastRun of
        // 12:00.
        lastRun = changesets.Length == 0 ? new DateTime?() : changesets.Max(info => info.LastWriteTime);
    }

    public void ExportVersions()
    {
        // Built outside the try block, so a failure while opening the database reaches the caller
        // instead of being reported as a progress message. A new exporter each call starts with
        // empty skipped-version and package state.
        VersionExporter exporter = new VersionExporter(this.vssDbPath, this.vssUsername, this.vssPassword, GetOutputDirectory());
        // Registered on a fresh exporter object, so repeated exports never add this listener twice
        // to the same object.
        exporter.AddLogListener(new EventHandler<ProgressEventArgs>(OnDownloadUpdate));
        try
        {
            // Arguments are matched by position: fromVersion and toVersion fill ExportItems'
            // version range, excludedPaths its exclusion list, sinceDate its date filter and
            // maxFileSize its per-file size limit.
            exporter.ExportItems(fromVersion, toVersion, vssItems, updateLatest, excludedPaths, sinceDate, maxFileSize);
            // End handlers are raised only when ExportItems returns normally; on an exception only
            // the failure text is sent.
            this.OnDownloadEnd(this, EventArgs.Empty);
            this.OnDownloadUpdate(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info, StringDecoder.DecodeString(1907179771), this));
        }
        catch (Exception ex)
        {
            this.OnDownloadUpdate(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info, StringDecoder.DecodeString(1907179723) + ex.Message + Environment.NewLine + Environment.NewLine + ex.ToString(), this));
        }
    }

    private void OnDownloadUpdate(object sender, ProgressEventArgs msge)
    {
        // The message is wrapped again as Info with this object as sender, so the original level
        // and sender are dropped.
        if (updateStdOutputHandler != null)
            updateStdOutputHandler(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info, msge.Message, this));
    }

    /// <summary>
    /// Lock-free add: combines the handler with the delegate read earlier and stores the result
    /// only if the field still holds that delegate, otherwise it retries with the newer value.
    /// Adding the same handler twice makes it run twice.
    /// </summary>
    public void AddCompletedListener(EventHandler<ProgressEventArgs> handler)
    {
        EventHandler<ProgressEventArgs> handler2 = updateStdOutputHandler;
        EventHandler<ProgressEventArgs> handler3;
        do
        {
            handler3 = handler2;
            handler2 = System.Threading.Interlocked.CompareExchange<EventHandler<ProgressEventArgs>>(ref updateStdOutputHandler,
                        (EventHandler<ProgressEventArgs>)Delegate.Combine(handler3, handler), handler3);
        } while ((object)handler2 != (object)handler3);
        
    }

    /// <summary>
    /// Delegate.Remove takes out the last matching entry; removing a handler that is not registered
    /// leaves the field unchanged.
    /// </summary>
    public void RemoveCompletedListener(EventHandler<ProgressEventArgs> handler)
    {
        EventHandler<ProgressEventArgs> handler2 = updateStdOutputHandler;
        EventHandler<ProgressEventArgs> handler3;
        do
        {
            handler3 = handler2;
            handler2 = System.Threading.Interlocked.CompareExchange<EventHandler<ProgressEventArgs>>(ref updateStdOutputHandler,
                        (EventHandler<ProgressEventArgs>)Delegate.Remove(handler3, handler), handler3);
        } while ((object)handler2 != (object)handler3);
    }

    private void OnDownloadEnd(object sender, System.EventArgs e)
    {
        // Unlike OnDownloadUpdate, the sender and arguments are passed through unchanged.
        if (updateEndHandler != null)
            updateEndHandler(sender, e);
    }

    public void AddCompletedListener(EventHandler<System.EventArgs> handler)
    {
        EventHandler<System.EventArgs> handler2 = updateEndHandler;
        EventHandler<System.EventArgs> handler3;
        do
        {
            handler3 = handler2;
            handler2 = System.Threading.Interlocked.CompareExchange<EventHandler<System.EventArgs>>(ref updateEndHandler,
                        (EventHandler<System.EventArgs>)Delegate.Combine(handler3, handler), handler3);
        } while ((object)handler2 != (object)handler3);
    }

    public void RemoveCompletedListener(EventHandler<System.EventArgs> handler)
    {
        EventHandler<System.EventArgs> handler2 = updateEndHandler;
        EventHandler<System.EventArgs> handler3;
        do
        {
            handler3 = handler2;
            handler2 = System.Threading.Interlocked.CompareExchange<EventHandler<System.EventArgs>>(ref updateEndHandler,
                        (EventHandler<System.EventArgs>)Delegate.Remove(handler3, handler), handler3);
        } while ((object)handler2 != (object)handler3);
    }
    #endregion

    #region Upload
    public void ConfigureLabelJob(string svnClientPath, string repositoryUrl, string userName, string workingCopyPath)
    {
        // The working copy is built from the arguments plus a fixed string in the fourth position;
        // the three values below are kept for ExportLabels.
        this.Job = new SvnWorkingCopy(svnClientPath, repositoryUrl, userName, StringDecoder.DecodeString(1907189490), workingCopyPath);
        this.svnClientPath = svnClientPath;
        this.repositoryUrl = repositoryUrl;
        this.svnUserName = userName;
    }

    public void SetRepositoryPath(string path)
    {
        this.repositoryPath = path;
    }

    public void ExportLabels()
    {
        // Reads the packages the download phase left in the output directory and gets this
        // exporter object as well.
        LogSyncJob syncJob = new LogSyncJob(this.svnClientPath, this.repositoryUrl, this.svnUserName, GetOutputDirectory(), this);
        syncJob.AddLogHandler(new EventHandler<ProgressEventArgs>(this.OnUploadUpdate));
        try
        {
            // Packages are merged before the sync runs; RunSyncJob then uses repositoryPath from
            // SetRepositoryPath and the public targetPath field.
            syncJob.MergeAllPackages();
            syncJob.RunSyncJob(this.repositoryPath, targetPath);
            this.OnUploadEnd(this, EventArgs.Empty);
            this.OnUploadUpdate(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info, StringDecoder.DecodeString(1907179771), this));
        }
        catch (Exception ex)
        {
            this.OnUploadUpdate(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info, StringDecoder.DecodeString(1907179723) + ex.Message + Environment.NewLine + Environment.NewLine + ex.ToString(), this));
        }
    }

    public void DeleteOldFiles()
    {
        string pattern = StringDecoder.DecodeString(1907179717);
        // An empty pattern matches no file, as on .NET Framework; Mono throws for it instead.
        FileInfo[] files = pattern.Length == 0 ? new FileInfo[0] : new DirectoryInfo(GetOutputDirectory()).GetFiles(pattern);

        // Files are deleted in full-path order; a Delete that throws ends the loop and leaves the
        // remaining files in place.
        foreach (FileInfo info in files.OrderBy(info => info.FullName))
        {
            info.Delete();
        }
    }

    private void OnUploadUpdate(object sender, ProgressEventArgs msge)
    {
        // Same re-wrapping as OnDownloadUpdate, but for the upload listeners.
        if (uploadStdOutputHandler != null)
            uploadStdOutputHandler(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info, msge.Message, this));
    }

    public void AddCheckoutCompletedListener(EventHandler<ProgressEventArgs> handler)
    {
        EventHandler<ProgressEventArgs> handler2 = uploadStdOutputHandler;
        EventHandler<ProgressEventArgs> handler3;
        do
        {
            handler3 = handler2;
            handler2 = System.Threading.Interlocked.CompareExchange<EventHandler<ProgressEventArgs>>(ref uploadStdOutputHandler,
                        (EventHandler<ProgressEventArgs>)Delegate.Combine(handler3, handler), handler3);
        } while ((object)handler2 != (object)handler3);
    }

    public void RemoveCheckoutCompletedListener(EventHandler<ProgressEventArgs> handler)
    {
        EventHandler<ProgressEventArgs> handler2 = uploadStdOutputHandler;
        EventHandler<ProgressEventArgs> handler3;
        do
        {
            handler3 = handler2;
            handler2 = System.Threading.Interlocked.CompareExchange<EventHandler<ProgressEventArgs>>(ref uploadStdOutputHandler,
                        (EventHandler<ProgressEventArgs>)Delegate.Remove(handler3, handler), handler3);
        } while ((object)handler2 != (object)handler3);
    }

    private void OnUploadEnd(object sender, System.EventArgs e)
    {
        if (uploadEndHandler != null)
            uploadEndHandler(sender, e);
    }

    public void AddCheckoutCompletedListener(EventHandler<System.EventArgs> handler)
    {
        EventHandler<System.EventArgs> handler2 = uploadEndHandler;
        EventHandler<System.EventArgs> handler3;
        do
        {
            handler3 = handler2;
            handler2 = System.Threading.Interlocked.CompareExchange<EventHandler<System.EventArgs>>(ref uploadEndHandler,
                        (EventHandler<System.EventArgs>)Delegate.Combine(handler3, handler), handler3);
        } while ((object)handler2 != (object)handler3);
    }

    public void RemoveCheckoutCompletedListener(EventHandler<System.EventArgs> handler)
    {
        EventHandler<System.EventArgs> handler2 = uploadEndHandler;
        EventHandler<System.EventArgs> handler3;
        do
        {
            handler3 = handler2;
            handler2 = System.Threading.Interlocked.CompareExchange<EventHandler<System.EventArgs>>(ref uploadEndHandler,
                        (EventHandler<System.EventArgs>)Delegate.Remove(handler3, handler), handler3);
        } while ((object)handler2 != (object)handler3);
    }
    #endregion
}
