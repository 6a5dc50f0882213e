using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Dalraren.Krepost.Common;
using Dalraren.Krepost.Common.SourceSafe;
using Dalraren.Krepost.Common.SourceSafe.Merge;
using Xunit;

/// <summary>
/// The import job (WizardPage70): packages in the work folder become change sets, then commits.
/// The hidden strings name every version entry of a package "" (SpecToZipFilePath), so each
/// package made here holds one version; its manifest goes under "contents.xml", the entry that
/// LogSyncJob reads.
/// </summary>
public class ImportTests : IDisposable
{
    private readonly List<string> folders = new List<string>();
    /// <summary>
    /// The job carries progressLog and the static lastRun from one import to the next, so each
    /// import goes through SelectWorkFolder first.
    /// </summary>
    private readonly VssExporter job = VssExporter.GetInstance();

    public void Dispose()
    {
        foreach (string folder in folders)
            Directory.Delete(folder, true);
    }

    private string Folder()
    {
        string folder = TestData.NewFolder();
        folders.Add(folder);
        return folder;
    }

    /// <summary>
    /// A work folder written as the wizard's page 07 would hold it, with '\' (MONO_IOMAP maps it):
    /// the working copy code turns every '/' of a path into '\' before comparing it with its root.
    /// </summary>
    private string WorkFolder()
    {
        return Folder().Replace('/', '\\');
    }

    private string Repository()
    {
        string url = TestData.NewRepository();
        // The repository sits in a folder of its own, which Dispose deletes with the others.
        folders.Add(Path.GetDirectoryName(new Uri(url).LocalPath));
        return url;
    }

    private SourceSafeDatabase Database(params string[] pathsAndTexts)
    {
        string root = Folder();
        TestData.WriteFiles(root, "srcsafe.ini", "Data_Path = data\n", "users.txt", "admin\n");
        TestData.WriteFiles(Path.Combine(root, "data"), pathsAndTexts);
        return TestData.OpenDatabase(Path.Combine(root, "srcsafe.ini"), "admin", string.Empty);
    }

    private static string Version(int number, string date, string user, string comment)
    {
        return string.Format("version: {0}\ndate: 2010-{1}\nuser: {2}\naction: Checked in\ncomment: {3}\n\n", number, date, user, comment);
    }

    private static string Label(string date, string user, string label, string comment)
    {
        return string.Format("date: 2010-{0}\nuser: {1}\naction: Labeled\nlabel: {2}\nlabelcomment: {3}\n\n", date, user, label, comment);
    }

    /// <summary>
    /// One package per version of the file, named prefix + version number, each carrying the
    /// file's labels as the export collects them.
    /// </summary>
    private void Pack(SourceSafeDatabase db, string spec, string work, string prefix)
    {
        VSSFile file = (VSSFile)db.GetVSSItemByPath(spec, VSSItem.PreLoadOptions.FileHistory, null);
        // Folder labels follow the file's own labels in each package.
        List<VSSLabel> labels = file.fileLabels.Concat(file.folderLabels).ToList();
        string content = Path.Combine(Folder(), "content");
        foreach (VSSVersion version in file.Versions.ToList())
        {
            file.DownloadVersion(version.VersionNumber, content);
            // Versions is replaced by the single version, so each package's manifest lists only
            // that one.
            file.Versions = new VSSFile.VSSFileVersions { version };
            ArchiveFile zip = new ArchiveFile(prefix + version.VersionNumber + ".zip", work);
            zip.AddFile(VSSItem.SpecToZipFilePath(file.Spec, version.VersionNumber, file.Physical), content);
            zip.AddFile("contents.xml", Encoding.UTF8.GetBytes(JsonHelper.Serialize(new KrepostPackageContents(DateTime.Now,
                new List<string>(), new List<string>(), new List<string>(), zip.ArchivePath, new List<VSSFile> { file }, labels))));
            zip.SaveZipPackage();
        }
    }

    /// <summary>
    /// The wizard's steps up to the import: work folder (page 07), last run (page 08), the
    /// window of page 30 (its default, 5 days).
    /// </summary>
    private void SelectWorkFolder(string work)
    {
        job.progressLog = null;
        job.SetOutputDirectory(work);
        job.LoadLastRunTime();
        job.mergeWindowDays = 5;
    }

    /// <summary>
    /// Pages 50 to 70: client, repository, user, target folder "" (the root), then the job, with
    /// page 70's listeners. Gives whether the job finished; messages gets what page 70 shows.
    /// </summary>
    private bool Import(string work, string repository, List<string> messages)
    {
        bool finished = false;
        // The message is appended before the last one is read back, so messages holds page 70's
        // lines in order.
        EventHandler<ProgressEventArgs> onMessage = (s, e) => { job.progressLog.Append(e.Message); messages.Add(job.progressLog.GetLastMessage()); };
        EventHandler<EventArgs> onFinished = (s, e) => finished = true;
        job.isActive = true;
        // The checkout folder name must stay the same as the one
        // AnExistingFolderWhoseStatusCannotBeReadIsKept checks out by hand.
        job.targetPath = Alphaleonis.Win32.Filesystem.Path.Combine(job.GetOutputDirectory(), "ciacgui17951");
        job.ConfigureLabelJob("/usr/bin/svn", repository, "alice", job.targetPath);
        job.SetRepositoryPath(string.Empty);
        job.progressLog.Reset();
        job.AddCheckoutCompletedListener(onMessage);
        job.AddCheckoutCompletedListener(onFinished);
        job.ExportLabels();
        // The listeners are removed after the run, so a later Import on the same job neither adds
        // to this list nor sets this flag.
        job.RemoveCheckoutCompletedListener(onMessage);
        job.RemoveCheckoutCompletedListener(onFinished);
        return finished;
    }

    /// <summary>Each revision, oldest first, as "author|message|changed paths".</summary>
    private static string[] Log(string repository)
    {
        // svn log lists the newest revision first; Reverse gives oldest first, and the paths are
        // sorted so their order within a revision does not matter.
        return XDocument.Parse(TestData.Run("svn", "log -v --xml " + repository)).Descendants("logentry").Reverse()
            .Select(e => e.Element("author").Value + "|" + e.Element("msg").Value + "|" + string.Join(" ",
                e.Descendants("path").Select(p => p.Attribute("action").Value + p.Value).OrderBy(p => p))).ToArray();
    }

    [Fact]
    public void ImportCommitsEachChangeSetOfThePackages()
    {
        SourceSafeDatabase db = Database(
            "ProjA/project.txt", Label("01-03 12:00:00", "alice", "REL1", "first release"),
            "ProjA/a.txt/history.txt", Version(1, "01-01 10:00:00", "alice", "start") + Version(2, "01-02 09:00:00", "bob", "fix"),
            "ProjA/a.txt/1", "a one\n", "ProjA/a.txt/2", "a two\n",
            "ProjA/sub/b.txt/history.txt", Version(1, "01-01 10:01:00", "alice", "start"), "ProjA/sub/b.txt/1", "b one\n",
            "ProjB/c.txt/history.txt", Version(1, "01-10 15:00:00", "carol", "only file") + Label("01-11 16:00:00", "carol", "C1", ""),
            "ProjB/c.txt/1", "c one\n");
        string work = WorkFolder(), repository = Repository();
        Pack(db, "$/ProjA/a.txt", work, "a");
        Pack(db, "$/ProjA/sub/b.txt", work, "b");
        Pack(db, "$/ProjB/c.txt", work, "c");
        SelectWorkFolder(work);
        List<string> messages = new List<string>();

        Assert.True(Import(work, repository, messages), string.Join("\n", messages));

        // Every revision has alice as its author, the user given to ConfigureLabelJob, whoever
        // made the change; each label becomes its own revision, and a folder label modifies the
        // folder and everything under it.
        Assert.Equal(new[]
        {
            "alice|start|A/ProjA A/ProjA/a.txt A/ProjA/sub A/ProjA/sub/b.txt",
            "alice|fix|M/ProjA/a.txt",
            "alice|Метка: REL1" + Environment.NewLine + "first release|M/ProjA M/ProjA/a.txt M/ProjA/sub M/ProjA/sub/b.txt",
            "alice|only file|A/ProjB A/ProjB/c.txt",
            "alice|Метка: C1|M/ProjB/c.txt"
        }, Log(repository));
        Assert.Equal("a one\n", TestData.Run("svn", "cat " + repository + "/ProjA/a.txt@1"));
        Assert.Equal("a two\n", TestData.Run("svn", "cat " + repository + "/ProjA/a.txt@2"));
        Assert.Equal("b one\n", TestData.Run("svn", "cat " + repository + "/ProjA/sub/b.txt@3"));
        Assert.Equal("c one\n", TestData.Run("svn", "cat " + repository + "/ProjB/c.txt@5"));
        // The change-set name joins date, user and file count; a folder label counts as one file.
        Assert.Contains("Committing Changeset \"2010-01-03 12:00:00-alice-1 files\"...", messages);

        // A second import finds the change-set files of the first and commits nothing again.
        SelectWorkFolder(work);
        Assert.NotNull(VssExporter.lastRun);
        Assert.True(Import(work, repository, new List<string>()));
        Assert.Equal(5, Log(repository).Length);
    }

    [Fact]
    public void AnExistingFolderWhoseStatusCannotBeReadIsKept()
    {
        string work = WorkFolder(), repository = Repository();
        SelectWorkFolder(work);
        // Back to '/' for the svn command line; this is the folder Import checks out to.
        string folder = Path.Combine(work.Replace('\\', '/'), "ciacgui17951");
        TestData.Run("svn", "checkout " + repository + " " + folder);
        // A wc.db that is no database makes the status read fail; the import must stop with that
        // error and leave keep.txt in place.
        File.WriteAllText(Path.Combine(folder, ".svn", "wc.db"), "damaged");
        File.WriteAllText(Path.Combine(folder, "keep.txt"), "mine");
        List<string> messages = new List<string>();

        Assert.False(Import(work, repository, messages));
        Assert.Contains("is corrupt", messages.Last());
        Assert.True(File.Exists(Path.Combine(folder, "keep.txt")));
    }

    [Fact]
    public void MergeOrdersDropsDuplicatesAndGroupsByUserCommentAndWindow()
    {
        SourceSafeDatabase db = Database(
            "ProjA/project.txt", Label("02-14 09:00:00", "alice", "L1", "one"),
            "ProjA/x.txt/history.txt", Version(1, "02-01 10:00:00", "alice", "c1") + Version(2, "02-07 10:00:00", "ALICE", "c1")
                + Version(3, "02-13 10:00:00", "alice", "c1") + Version(4, "02-13 11:00:00", "alice", "c2") + Version(5, "02-13 12:00:00", "bob", "c2"),
            "ProjA/y.txt/history.txt", Version(1, "02-03 10:00:00", "alice", "c1") + Label("02-15 09:00:00", "bob", "FL", ""),
            "ProjA/x.txt/1", "x", "ProjA/y.txt/1", "y");
        string work = WorkFolder();
        Pack(db, "$/ProjA/x.txt", work, "x");
        Pack(db, "$/ProjA/y.txt", work, "y");
        // The same version read from two packages counts once; the window runs from a group's last change.
        File.Copy(Path.Combine(work, "y1.zip"), Path.Combine(work, "y1copy.zip"));
        SelectWorkFolder(work);

        // Only the merge runs here; its change sets are written to the work folder.
        new LogSyncJob("/usr/bin/svn", "file:///unused", "alice", work, job).MergeAllPackages();

        List<ChangeSet> sets = JsonHelper.ReadObject<List<ChangeSet>>(File.ReadAllText(Path.Combine(work, "changeset-00000.xml")));
        // ALICE at 02-07 joins alice's c1 group, so user names match regardless of case. y1 at
        // 02-03 sorts between x1 and x2 by date. x3 is six days after x2, outside the five-day
        // window, so it starts a new group. x4 differs by comment and x5 by user. Labels become
        // folder-type sets in date order, and the file label is keyed to y.txt's path.
        Assert.Equal(new[]
        {
            "файл|alice|c1|||02-07 10:00|ProjA\\x.txt@x1 ProjA\\y.txt@y1 ProjA\\x.txt@x2",
            "файл|alice|c1|||02-13 10:00|ProjA\\x.txt@x3",
            "файл|alice|c2|||02-13 11:00|ProjA\\x.txt@x4",
            "файл|bob|c2|||02-13 12:00|ProjA\\x.txt@x5",
            "директория|alice||L1|one|02-14 09:00|ProjA@",
            "директория|bob||FL||02-15 09:00|ProjA\\y.txt@"
        }, sets.Select(c => string.Join("|", c.Type, c.Username, c.Comment, c.Label, c.LabelComment, c.DateTime.ToString("MM-dd HH:mm"),
            string.Join(" ", c.changeFiles.Select(f => f.RepositoryFilePath + "@" + Path.GetFileNameWithoutExtension(f.ZipFileName ?? string.Empty).Replace("copy", string.Empty))))));
        // Where a version lies in its package is SpecToZipFilePath's hidden format: "".
        Assert.All(sets.SelectMany(c => c.changeFiles), f => Assert.Equal(f.ZipFileName == null ? null : string.Empty, f.ZipFilePath));
    }

    [Fact]
    public void AnUnreadablePackageStopsTheImportWithItsError()
    {
        string work = WorkFolder(), repository = Repository();
        File.WriteAllText(Path.Combine(work, "bad.zip"), "not a zip");
        SelectWorkFolder(work);
        List<string> messages = new List<string>();

        Assert.False(Import(work, repository, messages));
        Assert.Contains("Reading bad.zip", messages);
        // The last message is the zip library's own error text.
        Assert.StartsWith("Cannot find central directory", messages.Last());

        File.Delete(Path.Combine(work, "bad.zip"));
        ArchiveFile zip = new ArchiveFile("nomanifest.zip", work);
        // The zip is valid but has no contents.xml entry.
        zip.AddFile(string.Empty, new byte[] { 1 });
        zip.SaveZipPackage();
        messages.Clear();

        Assert.False(Import(work, repository, messages));
        Assert.Contains("nomanifest.zip holds no entry contents.xml.", messages.Last());
        // Neither failure leaves a revision or a change-set file behind.
        Assert.Empty(Log(repository));
        Assert.Empty(Directory.GetFiles(work, "changeset-*.xml"));
    }
}
