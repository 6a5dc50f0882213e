using System.IO;
using Dalraren.Krepost;
using AlphaFS = Alphaleonis.Win32.Filesystem;
using Xunit;

public class WorkFolderTests
{
    /// <summary>
    /// WizardPage07 stores the chosen folder, WizardPage08 then counts the packages in it, as
    /// its Initialize does, and deletes them on request.
    /// </summary>
    [Fact]
    public void TheChosenFolderIsCreatedAndItsPackagesCountedAndDeleted()
    {
        string folder = Path.Combine(TestData.NewFolder(), "work");
        VssExporter job = VssExporter.GetInstance();
        job.SetOutputDirectory(folder);
        Assert.True(Directory.Exists(folder));
        Assert.NotNull(job.progressLog);

        TestData.WriteFiles(folder, "a.zip", "", "b.zip", "", "notes.txt", "");
        job.LoadLastRunTime();
        AlphaFS.FileInfo[] packages = new AlphaFS.DirectoryInfo(job.GetOutputDirectory()).GetFiles(CConstants.VSS_NAME_ARCHIVE);
        Assert.Equal(2, packages.Length);
        Assert.Null(VssExporter.lastRun);

        foreach (AlphaFS.FileInfo package in packages)
            package.Delete();
        Assert.Empty(new AlphaFS.DirectoryInfo(folder).GetFiles(CConstants.VSS_NAME_ARCHIVE));
        Directory.Delete(Path.GetDirectoryName(folder), true);
    }

    /// <summary>
    /// A folder that already holds change sets of an earlier import dates the last run.
    /// </summary>
    [Fact]
    public void AnEarlierImportsChangeSetsDateTheLastRun()
    {
        string folder = TestData.NewFolder();
        VssExporter job = VssExporter.GetInstance();
        job.SetOutputDirectory(folder);
        TestData.WriteFiles(folder, "changeset-00000.xml", "[]");
        File.SetLastWriteTime(Path.Combine(folder, "changeset-00000.xml"), new System.DateTime(2010, 5, 1));
        job.LoadLastRunTime();
        Assert.Equal(new System.DateTime(2010, 5, 1), VssExporter.lastRun);
        VssExporter.lastRun = null;
        Directory.Delete(folder, true);
    }
}
