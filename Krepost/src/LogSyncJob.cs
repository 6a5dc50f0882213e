/*
 * Converts exported packages into repository commits in two steps. MergeAllPackages reads the
 * contents.xml manifest of every zip in the package directory and collects versions and labels as
 * SingleChange items. It then orders them by date, drops old ones, removes duplicates, groups them
 * by the merge window and writes changeset files. RunSyncJob rebuilds the working copy, checks it
 * out, and replays the changeset-*.xml files from that same directory. Progress from the job and
 * from the working copy goes through SendMessage to whatever handlers are registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Windows.Forms;
using Dalraren.Krepost.Common.SourceSafe;
using Dalraren.Krepost.Common;
using WPFMessageBox = System.Windows.MessageBox;
using System.IO;
using System.Windows;
using Dalraren.Krepost.Common.SourceSafe.Merge;
using SharpSvn;


public sealed class LogSyncJob
{
    string svnClientPath;
    VssExporter exporter;
    string repositoryUrl;
    string userName;
    /// <summary>
    /// Static, so it is shared by all instances; RunSyncJob clears it just before checkout.
    /// </summary>
    public static bool RecreateWorkingCopy;
    string packageDirectory;
    /// <summary>
    /// Built up by AddLogHandler and RemoveLogHandler; while it is null, SendMessage discards every
    /// message.
    /// </summary>
    EventHandler<ProgressEventArgs> logHandler;

    /// <summary>
    /// LogSyncJob constructor
    /// </summary>
    /// <param name="svnClientPath">Path of the svn client</param>
    /// <param name="repositoryUrl">Repository URL</param>
    /// <param name="userName">Repository username</param>
    /// <param name="packageDirectory">Directory holding the packages and changeset files</param>
    /// <param name="exporter">Exporter whose settings are used</param>
    public LogSyncJob(string svnClientPath, string repositoryUrl, string userName, string packageDirectory, VssExporter exporter)
    {
        this.packageDirectory = packageDirectory;
        this.svnClientPath = svnClientPath;
        this.exporter = exporter;
        this.repositoryUrl = repositoryUrl;
        this.userName = userName;
    }


    public void MergeAllPackages()
    {
        // Get a list of package files
        FileInfo[] files = new DirectoryInfo(packageDirectory).GetFiles("*.zip");

        // Create a list of all individual changeset files
        List<SingleChange> individualChangeSets = new List<SingleChange>();

        // Open each zip, get all changesets, add them to the list.
        this.SendMessage(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info, "Re-package files are located...", this));

        foreach( FileInfo f in files )
        {
            this.SendMessage(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info, "Reading " + f.Name, this));
            PackageReader reader = new PackageReader(f.Name,f.DirectoryName);
            // The manifest text goes to KrepostPackageContents.FromXml, which deserializes it with
            // JsonHelper.
            string manifest = reader.DecompressFile("contents.xml");

            KrepostPackageContents contents = KrepostPackageContents.FromXml(manifest);

            // When the exporter is inactive, package labels are cleared here. ReadChanges also
            // receives false, so it skips file and folder labels and only versions are collected.
            if ( !exporter.isActive )
            {
                contents.Labels.Clear();
            }

            contents.ReadChanges(individualChangeSets, exporter.isActive);
        }

        this.SendMessage(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info, string.Format("Read {0} changesets from packages...", individualChangeSets.Count), this));

        // Merge and order all files by date.
        individualChangeSets = ChangeMerger.MergeFilesByDate(individualChangeSets);

        // Keeps a seven-day margin before the last run. If the last run was at noon on day 10,
        // changes dated at or before noon on day 3 are dropped. RunSyncJob later filters again at
        // the exact last-run time.
        if (VssExporter.lastRun.HasValue)
        {
            individualChangeSets.RemoveAll(d => d.DateTime <= VssExporter.lastRun.Value.AddDays(-7));
        }

        // Remove dupes
        ChangeMerger.RemoveIndividualChangeSetDupes(individualChangeSets);

        this.SendMessage(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info, string.Format("Resultant number of unique changesets is {0}...", individualChangeSets.Count), this));

        // Group sets by the timespan/size setting.
        List<ChangeGroup> groups = ChangeMerger.MergeFilesByTimespan(individualChangeSets, VssExporter.GetInstance().mergeWindowDays);

        List<ChangeSet> sets = ChangeMerger.CreateChangeSets(groups);

        this.SendMessage(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info, "There will be " + sets.Count + " changesets created...", this));
        this.SendMessage(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info, "Writing changesets file...", this));

        // Save each of these, in order, to a directory
        exporter.DeleteOldFiles();

        // OnChangeSetFileWritten is called for each file written and logs its name.
        ChangeMerger.WriteChangeSetFiles(sets, packageDirectory, OnChangeSetFileWritten);
    }

    public void RunSyncJob(string repositoryPath, string workingCopyPath)
    {
        this.SendMessage(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info, "Preparing working copy...", this));

        SvnWorkingCopy workingCopy = new SvnWorkingCopy(svnClientPath, repositoryUrl, userName, repositoryPath, workingCopyPath);

        // Forwards working-copy notifications into this job's log handlers.
        workingCopy.AddNotificationHandler(new EventHandler<ProgressEventArgs>(this.HandleMessage));

        bool exists = Alphaleonis.Win32.Filesystem.Directory.Exists(workingCopyPath);
        bool deleteExisting = false;

        // deleteExisting becomes true only if the status read succeeds. Even then, a folder
        // reported as NotVersioned with no administrative directory is kept. If the status read
        // throws, the exception is swallowed and the folder is kept.
        if (exists)
        {
            try
            {
                // Only a folder whose status could be read is deleted.
                SvnStatus status = workingCopy.GetLocalStatus(workingCopyPath);
                deleteExisting = true;
                if (status == SvnStatus.NotVersioned && !Directory.Exists(Path.Combine(workingCopyPath, SvnClient.AdministrativeDirectoryName)))
                {
                    deleteExisting = false;
                }
            }
            catch (Exception)
            {
            }
        }

        if (deleteExisting)
        {
            this.SendMessage(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info, "Deleting " + workingCopyPath + "...", this));

            try
            {
                Logger.DeleteDirectory(workingCopyPath, SvnClient.AdministrativeDirectoryName);
            }
            catch (Exception)
            {
                // The prompt repeats for as long as the folder still exists. Cancel throws with
                // the same text, which stops the job before checkout.
                while (Directory.Exists(workingCopyPath))
                {
                    string message = string.Format("Could not delete {0}. Please delete it and press OK, or press Cancel to stop.", workingCopyPath);
                    MessageBoxResult result = WPFMessageBox.Show(message, "Delete failed", MessageBoxButton.OKCancel, MessageBoxImage.Hand, MessageBoxResult.OK);
                    if (result == MessageBoxResult.Cancel)
                    {
                        throw new Exception(message);
                    }
                }
            }

            this.SendMessage(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info, "Deleted.", this));
        }

        RecreateWorkingCopy = false;
        this.SendMessage(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info, "Checking out to " + workingCopyPath + ", this may take a while...", this));
        // The checkout is at full depth, so every subfolder is in the working copy before
        // changesets are applied.
        workingCopy.CheckOutPath(workingCopyPath, SvnDepth.Infinity);

        FileInfo[] changesets = new DirectoryInfo(packageDirectory).GetFiles("changeset-*.xml");

        // Find each of these, in order, and read a bunch of ChangeSet objects from them.
        foreach (FileInfo changesetFile in changesets.OrderBy( d => d.FullName) )
        {
            this.SendMessage(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info, "Reading Changeset File " + changesetFile.Name + "...", this));

            string fileContents = File.ReadAllText(changesetFile.FullName);

            List<ChangeSet> thisChangeSet = JsonHelper.ReadObject<List<ChangeSet>>(fileContents);

            // This filter uses the exact last-run time, with no margin. For example, a changeset
            // kept by the seven-day margin in MergeAllPackages but dated at or before the last run
            // is skipped here.
            if (VssExporter.lastRun.HasValue) thisChangeSet.RemoveAll(d => d.DateTime <= VssExporter.lastRun.Value);

            foreach (ChangeSet cs in thisChangeSet)
            {
                this.SendMessage(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info, string.Format("Committing Changeset \"{0}\"...", cs.Description), this));
                // The package directory is passed so the working copy can locate the source zips
                // for each ChangeFile.
                workingCopy.ApplyChangeSet(cs, packageDirectory);
            }
        }

        this.SendMessage(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info, "Finished comitting!", this));
        this.SendMessage(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info, string.Format("If the contents of packages was not completely known, (empty directories in packages for example), you may need to re-run the full process to receive these.", packageDirectory), this));
    }

    /// <summary>
    /// Used as the working copy's notification handler, so its messages reach the same log handlers
    /// as the job's own.
    /// </summary>
    private void HandleMessage(object sender, ProgressEventArgs e)
    {
        this.SendMessage(sender, e);
    }

    private void SendMessage(object sender, ProgressEventArgs e)
    {
        if (logHandler != null)
        {
            // Every message is re-sent at Info level with this job as sender, so the original
            // level and sender are lost.
            logHandler(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info, e.Message, this));
        }
    }

    public void AddLogHandler(EventHandler<ProgressEventArgs> handler)
    {
        logHandler += handler;
    }

    public void RemoveLogHandler(EventHandler<ProgressEventArgs> handler)
    {
        logHandler -= handler;
    }

    private void OnChangeSetFileWritten(string fileName)
    {
        this.SendMessage(this, new ProgressEventArgs(ProgressEventArgs.LogLevel.Info, "Wrote " + fileName, this));
    }
}
