using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SharpSvn;
using Xunit;

public class SvnWorkingCopyTests : IDisposable
{
    private readonly string folder = TestData.NewFolder();

    public void Dispose()
    {
        Directory.Delete(folder, true);
    }

    /// <summary>A repository under the test folder holding the given files (svn import).</summary>
    private string Repository(string name, params string[] pathsAndTexts)
    {
        string repository = Path.Combine(folder, name);
        string tree = Path.Combine(folder, "tree");
        TestData.Run("svnadmin", "create \"" + repository + "\"");
        TestData.WriteFiles(tree, pathsAndTexts);
        string url = new Uri(repository).AbsoluteUri;
        TestData.Run("svn", "import -q -m init \"" + tree + "\" \"" + url + "\"");
        Directory.Delete(tree, true);
        return url;
    }

    /// <summary>A working copy as LogSyncJob makes it, its root written the Windows way.</summary>
    private SvnWorkingCopy WorkingCopy(string url)
    {
        return new SvnWorkingCopy("/usr/bin/svn", url, "tester", string.Empty, Local(string.Empty).Replace('/', '\\') + @"\\");
    }

    private string Local(string relativePath)
    {
        return Path.Combine(folder, "wc", relativePath);
    }

    /// <summary>WizardPage60.GenericExpandHandler and RebuildSvnStructure, step by step.</summary>
    private static void Expand(SvnWorkingCopy job, CheckableTreeNode fromItem)
    {
        if (fromItem.IsSelected)
            return;
        fromItem.Children.Clear();
        foreach (SvnListEventArgs entry in job.SvnList(fromItem.Path))
        {
            string partialName = entry.EntryUri.ToString();
            if (partialName.StartsWith(job.RepositoryRootUri.ToString(), StringComparison.InvariantCultureIgnoreCase))
                partialName = partialName.Substring(job.RepositoryRootUri.ToString().Length);
            CheckableTreeNode item = new CheckableTreeNode(entry.Name, partialName);
            if (entry.Entry.NodeKind == SvnNodeKind.Directory)
                item.AddChild(new CheckableTreeNode("(XXX-dummy)"));
            fromItem.AddChild(item);
        }
        fromItem.InitializeHierarchy();
        fromItem.IsSelected = true;
    }

    /// <summary>The children as shown: name|path, then + for a folder (dummy child), - otherwise.</summary>
    private static string Show(CheckableTreeNode node)
    {
        return string.Join(" ", node.Children.Select(c => c.Name + "|" + c.Path + "|"
            + (c.Children.Count == 1 && c.Children[0].Name == "(XXX-dummy)" ? "+" : "-")));
    }

    [Fact]
    public void RepositoryTreeIsListedLevelByLevelAsWizardPage60ShowsIt()
    {
        // A space in the repository's own path: listed URIs come escaped, the prefix must still go.
        string url = Repository("svn repo", "top.txt", "t", "trunk/readme.txt", "r", "trunk/src/main.c", "m",
            "branches/v 1.0/notes.txt", "n");
        VssExporter exporter = VssExporter.GetInstance();
        exporter.ConfigureLabelJob("/usr/bin/svn", url, "tester", Path.Combine(folder, "ciacgui17951"));
        SvnWorkingCopy job = exporter.Job;
        CheckableTreeNode root = new CheckableTreeNode("(racine)", string.Empty);
        root.AddChild(new CheckableTreeNode("(XXX-dummy)"));
        root.IsChecked = true;
        root.InitializeHierarchy();

        const string topLevel = "branches|branches/|+ top.txt|top.txt|- trunk|trunk/|+";
        Expand(job, root);
        Assert.Equal(topLevel, Show(root));
        Expand(job, root.Children[2]);
        Assert.Equal("readme.txt|trunk/readme.txt|- src|trunk/src/|+", Show(root.Children[2]));
        Expand(job, root.Children[0]);
        Assert.Equal("v 1.0|branches/v 1.0/|+", Show(root.Children[0]));
        Expand(job, root.Children[0].Children[0]);
        Assert.Equal("notes.txt|branches/v 1.0/notes.txt|-", Show(root.Children[0].Children[0]));
        Expand(job, root.Children[2].Children[1]);
        Assert.Equal("main.c|trunk/src/main.c|-", Show(root.Children[2].Children[1]));

        // The URL typed with a trailing '/' lists the same.
        exporter.ConfigureLabelJob("/usr/bin/svn", url + "/", "tester", Path.Combine(folder, "ciacgui17951"));
        CheckableTreeNode again = new CheckableTreeNode("(racine)", string.Empty);
        Expand(exporter.Job, again);
        Assert.Equal(topLevel, Show(again));
    }

    [Fact]
    public void CheckOutPathFetchesEachDepthAndSkipsWhatIsFetched()
    {
        SvnWorkingCopy wc = WorkingCopy(Repository("repo", "top.txt", "t", "a/g.txt", "g", "a/b/f.txt", "f"));
        string root = Local(string.Empty).Replace('/', '\\') + @"\";
        Assert.Equal(root, wc.WorkingCopyRoot);

        wc.CheckOutPath(wc.WorkingCopyRoot, SvnDepth.Children);
        Assert.True(File.Exists(Local("top.txt")));
        Assert.True(Directory.Exists(Local("a")));
        Assert.False(File.Exists(Local("a/g.txt")));
        wc.CheckOutPath(root + "a", SvnDepth.Files);
        Assert.True(File.Exists(Local("a/g.txt")));
        Assert.False(Directory.Exists(Local("a/b")));

        // A shallow fetch of a folder already fetched (here named relative, with '/') is skipped.
        File.Delete(Local("a/g.txt"));
        wc.CheckOutPath("a/", SvnDepth.Children);
        Assert.False(File.Exists(Local("a/g.txt")));
        // Full depth is fetched all the same, and then covers every path below at any depth.
        wc.CheckOutPath("a", SvnDepth.Infinity);
        Assert.True(File.Exists(Local("a/g.txt")));
        Assert.True(File.Exists(Local("a/b/f.txt")));
        File.Delete(Local("a/b/f.txt"));
        wc.CheckOutPath(root + @"a\b\", SvnDepth.Infinity);
        wc.CheckOutPath(root + @"a\b", SvnDepth.Empty);
        Assert.False(File.Exists(Local("a/b/f.txt")));

        // A folder the repository lacks is an expected error: nothing fetched, nothing thrown.
        wc.CheckOutPath("missing", SvnDepth.Children);
        Assert.False(Directory.Exists(Local("missing")));
    }

    [Fact]
    public void LocalStatusAndAddPathFollowTheWorkingCopy()
    {
        SvnWorkingCopy wc = WorkingCopy(Repository("repo", "top.txt", "t"));
        string root = wc.WorkingCopyRoot;

        // RunSyncJob's test of the target folder: a plain folder, then a working copy.
        Directory.CreateDirectory(Local(string.Empty));
        Assert.Equal(SvnStatus.NotVersioned, wc.GetLocalStatus(root));
        wc.CheckOutPath(root, SvnDepth.Infinity);
        Assert.Equal(SvnStatus.Normal, wc.GetLocalStatus(root));

        Assert.Equal(SvnStatus.Normal, wc.GetLocalStatus(root + "top.txt"));
        File.AppendAllText(Local("top.txt"), "changed");
        Assert.Equal(SvnStatus.Modified, wc.GetLocalStatus(root + "top.txt"));

        // New files, one in new folders: AddPath puts the folders under version control too.
        TestData.WriteFiles(Local(string.Empty), "new.txt", "n", "sub/deep/x.txt", "x");
        Assert.Equal(SvnStatus.NotVersioned, wc.GetLocalStatus(root + "new.txt"));
        wc.AddPath(root + "new.txt", true);
        Assert.Equal(SvnStatus.Added, wc.GetLocalStatus(root + "new.txt"));
        wc.AddPath(root + @"sub\deep\x.txt", true);
        Assert.Equal(SvnStatus.Added, wc.GetLocalStatus(root + @"sub\deep\x.txt"));
        Assert.Equal(SvnStatus.Added, wc.GetLocalStatus(root + "sub"));
    }

    [Fact]
    public void CommonParentPathIsTheLongestSharedFolder()
    {
        Assert.Equal(@"C:\wc\a\", SvnWorkingCopy.CommonParentPath(new List<string> { @"C:\wc\a\x.txt", @"C:\wc\a\b\y.txt" }));
        // A shared start of a name is no shared folder; case is ignored, the first item's spelling kept.
        Assert.Equal(@"C:\wc\", SvnWorkingCopy.CommonParentPath(new List<string> { @"C:\wc\ab\x.txt", @"c:\WC\a\y.txt", @"C:\wc\ab\c\z.txt" }));
        // Folders as ApplyChangeSet lists them, ending in '\'.
        Assert.Equal(@"C:\wc\a\", SvnWorkingCopy.CommonParentPath(new List<string> { @"C:\wc\a\b\", @"C:\wc\a\" }));
        // A single item comes back as it is, even a file.
        Assert.Equal(@"C:\wc\a\x.txt", SvnWorkingCopy.CommonParentPath(new List<string> { @"C:\wc\a\x.txt" }));
    }
}
