using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Dalraren.Krepost.Common.SourceSafe;
using Xunit;

public class SourceSafeTests : IDisposable
{
    private readonly string ini = TestData.NewDatabase();

    public void Dispose()
    {
        Directory.Delete(Path.GetDirectoryName(ini), true);
    }

    private static void SetJobDatabase(SourceSafeDatabase db)
    {
        // VssExporter is one shared instance. Its private field ssDb is set by reflection, so
        // renaming the field breaks this test, and the value stays set for later tests.
        typeof(VssExporter).GetField("ssDb", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(VssExporter.GetInstance(), db);
    }

    [Fact]
    public void ConnectIsRefusedByTheIntegrityCheckAndOpenByAWrongPassword()
    {
        // WizardPage10's call, on a database the stand-in opens: the signing-key check refuses it.
        Assert.Throws<InvalidProgramException>(() => VssExporter.GetInstance().Connect(ini, "admin", "secret"));

        // The password check is case-sensitive: "Secret" is refused.
        Exception wrong = Assert.ThrowsAny<Exception>(() => TestData.OpenDatabase(ini, "admin", "Secret"));
        Assert.Contains("password", wrong.Message);
    }

    // WizardPage20._GetTreeNode and _FillChildNodes, which the WPF page keeps to itself.
    private static CheckableTreeNode TreeNode(VSSItem item)
    {
        // The root comes back with an empty name and is shown by its spec instead.
        string name = string.IsNullOrEmpty(item.Name) && item.Spec == "$/" ? item.Spec : item.Name;
        CheckableTreeNode node = new CheckableTreeNode(name, item);
        // A project gets one placeholder child so that its node can be expanded before its items
        // are read.
        if (item.Type == VSSItemType.Project)
            node.AddChild(new CheckableTreeNode("Loading..."));
        return node;
    }

    private static string[] Expand(CheckableTreeNode node)
    {
        // Drops the placeholder before the real items are added.
        node.Children.Clear();
        foreach (VSSItem child in ((ItemReference)node.sourceSafeItem).GetItems())
            node.AddChild(TreeNode(child));
        // Runs after the children are added so that they take the checked state. Checking the root
        // reaches Beta, and later b.txt under Sub.
        node.InitializeHierarchy();
        node.IsSelected = true;
        // A trailing "/" marks a node with one child, which here is only ever a project's
        // placeholder.
        return node.Children.Select(c => c.Name + (c.Children.Count == 1 ? "/" : "")).ToArray();
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ProjectTreeIsReadProjectByProjectAsItIsExpanded(bool vss6)
    {
        SourceSafeDatabase db = TestData.OpenDatabase(ini, "admin", "secret", vss6);
        // The page asks the job for the root by a hidden spec; empty, it names no item.
        SetJobDatabase(db);
        Assert.Throws<ArgumentOutOfRangeException>(() => VssExporter.GetInstance().GetRootItem());

        CheckableTreeNode root = TreeNode(db.GetVSSItemByPath("$/", null));
        root.IsChecked = true;
        root.InitializeHierarchy();
        Assert.Equal("$/", root.Name);
        Assert.Equal(new[] { "Alpha/", "Beta/" }, Expand(root));
        Assert.True(root.Children[1].IsChecked);

        // A file added now shows when Beta is first expanded: its items were not read with the root.
        TestData.WriteFiles(Path.Combine(Path.GetDirectoryName(ini), "data"),
            "Beta/e.txt/history.txt", "date: 2005-04-01 09:00:00\nuser: ann\naction: Created\n");
        Assert.Equal(new[] { "Sub/", "a.txt" }, Expand(root.Children[0]));
        Assert.Equal(new[] { "c.exe", "e.txt" }, Expand(root.Children[1]));
        Assert.Equal("$/Alpha/Sub", root.Children[0].Children[0].sourceSafeItem.Spec);
        // A file gets no placeholder, hence it shows no "/".
        Assert.IsType<VSSFile>(root.Children[1].Children[0].sourceSafeItem);
        Assert.Equal(new[] { "b.txt" }, Expand(root.Children[0].Children[0]));
        Assert.True(root.Children[0].Children[0].Children[0].IsChecked);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void FileHistoryKeepsVersionsAndLabelsOldestFirstUpToTheCutOff(bool vss6)
    {
        SourceSafeDatabase db = TestData.OpenDatabase(ini, "admin", "secret", vss6);
        VSSFile file = (VSSFile)db.GetVSSItemByPath("$/Alpha/a.txt", null);

        // Label versions are left out of the versions (their action starts with the hidden, empty
        // prefix); version 5 is dated 2011-01-01, the cut-off.
        Assert.Equal(new[] { "1 Created ann 2005-03-01 first", "3 CheckedIn bob 2005-03-05 second" },
            file.GetVersions().Select(v => v.VersionNumber + " " + v.versionType + " " + v.Username + " " + v.Date.ToString("yyyy-MM-dd") + " " + v.Comment));
        // A label's comment may be empty.
        Assert.Equal(new[] { "$/Alpha/a.txt v0 ann 2005-03-02 ", "$/Alpha/a.txt v1 bob 2005-03-06 ok" },
            file.fileLabels.Select(l => l.Spec + " " + l.Label + " " + l.Username + " " + l.Date.ToString("yyyy-MM-dd") + " " + l.Comment));
        // A label on the parent project reaches the file as its only folder label.
        VSSLabel inherited = Assert.Single(file.folderLabels);
        Assert.Equal("$/Alpha R1 release", inherited.Spec + " " + inherited.Label + " " + inherited.Comment);

        // The same project label, met in another file's history, is the same label.
        VSSFile other = (VSSFile)db.GetVSSItemByPath("$/Alpha/Sub/b.txt", VSSItem.PreLoadOptions.FileHistory, null);
        Assert.Equal(inherited, Assert.Single(other.folderLabels));
        Assert.NotEqual(file.fileLabels[0], file.fileLabels[1]);
        // VSS 6 gives -1 for the size, and the other format gives 5.
        Assert.Equal(vss6 ? -1 : 5, file.Size);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ProcessItemOffersEachVersionNewestFirstBeforeItsFileAndFlagsDeletedProjects(bool vss6)
    {
        SourceSafeDatabase db = TestData.OpenDatabase(ini, "admin", "secret", vss6);
        // Each download overwrites this one file, which is read back straight after.
        string target = Path.Combine(Path.GetDirectoryName(ini), "version");
        List<string> events = new List<string>();
        db.KreposterProjectFound += (s, e) => events.Add("project " + e.Item.Spec + " " + e.Flags);
        db.KreposterFileFound += (s, e) => events.Add("file " + e.File.Spec + " " + string.Join(",", e.File.Versions.Select(v => v.VersionNumber)));
        db.KreposterVersionFound += (s, e) =>
        {
            // 2005 knows the size and offers the version itself; VSS 6 offers it as the difference.
            Assert.Equal(vss6, e.Source == null);
            Assert.Equal(vss6, e.DiffSource != null);
            // Options and source go as a pair: both plain or both difference.
            e.Version.DownloadVersion(vss6 ? e.DiffOptions : e.SourceOptions, vss6 ? e.DiffSource : e.Source, target);
            events.Add("version " + e.Version + " " + File.ReadAllText(target));
        };

        // With Deleted set, deleted projects such as $/Beta/Old are walked too. Each project's
        // flags carry the option passed, plus Rollback for $/Beta/Old.
        db.ProcessItem("$/", VSSItem.PreLoadOptions.Deleted, null);
        db.ProcessItem("$/Beta", VSSItem.PreLoadOptions.DontCache, null);

        // Within a project, files come before subprojects. A file's versions arrive newest first,
        // then the file itself, whose list runs oldest first.
        Assert.Equal(new[]
        {
            "project $/ Deleted",
            "project $/Alpha Deleted",
            "version $/Alpha/a.txt (version 3) two!",
            "version $/Alpha/a.txt (version 1) one",
            "file $/Alpha/a.txt 1,3",
            "project $/Alpha/Sub Deleted",
            "version $/Alpha/Sub/b.txt (version 1) bee",
            "file $/Alpha/Sub/b.txt 1",
            "project $/Beta Deleted",
            "version $/Beta/c.exe (version 1) MZ",
            "file $/Beta/c.exe 1",
            "project $/Beta/Old Deleted, Rollback",
            "version $/Beta/Old/d.txt (version 1) dee",
            "file $/Beta/Old/d.txt 1",
            // Without the Deleted option the deleted project is not walked.
            "project $/Beta DontCache",
            "version $/Beta/c.exe (version 1) MZ",
            "file $/Beta/c.exe 1"
        }, events);
    }
}
