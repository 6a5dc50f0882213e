using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Dalraren.Krepost.Common;
using Dalraren.Krepost.Common.SourceSafe;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using Decision = VersionExporter.VersionDecision;

public class ExportTests : IDisposable
{
    private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
    private readonly string ini = TestData.NewDatabase();

    public void Dispose()
    {
        Directory.Delete(Path.GetDirectoryName(ini), true);
    }

    /// <summary>
    /// The exporter as its constructor leaves it, on a database opened behind the check.
    /// </summary>
    private static VersionExporter NewExporter(SourceSafeDatabase db, string downloadPath)
    {
        // GetUninitializedObject skips the constructor, so the exporter has only the three fields
        // set below; every other field keeps its default of null, zero or false.
        VersionExporter exporter = (VersionExporter)FormatterServices.GetUninitializedObject(typeof(VersionExporter));
        typeof(VersionExporter).GetField("downloadPath", Private).SetValue(exporter, downloadPath);
        typeof(VersionExporter).GetField("downloadZipFilePath", Private).SetValue(exporter, Alphaleonis.Win32.Filesystem.Path.Combine(downloadPath, StringDecoder.DecodeString(1907179964)));
        typeof(VersionExporter).GetField("ssDb", Private).SetValue(exporter, db);
        // Each database event is wired to the GetDownloadThreadStdOutput overload whose second
        // parameter is that event's argument type, with EventArgs for non-generic handlers; if no
        // overload matches, CreateDelegate throws.
        foreach (EventInfo e in typeof(SourceSafeDatabase).GetEvents())
        {
            Type args = e.EventHandlerType.IsGenericType ? e.EventHandlerType.GetGenericArguments()[0] : typeof(EventArgs);
            MethodInfo handler = typeof(VersionExporter).GetMethod("GetDownloadThreadStdOutput", Private, null, new[] { typeof(object), args }, null);
            e.AddEventHandler(db, Delegate.CreateDelegate(e.EventHandlerType, exporter, handler));
        }
        return exporter;
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ExportWritesOnePackageWhoseManifestListsTheFilesVersionsAndLabels(bool vss6)
    {
        SourceSafeDatabase db = TestData.OpenDatabase(ini, "admin", "secret", vss6);
        string work = Path.Combine(Path.GetDirectoryName(ini), "work");
        Directory.CreateDirectory(work);
        // Beta is listed before Alpha, so the Alpha-first order in the manifest comes from
        // SortItems.
        List<VSSItem> items = new List<VSSItem> { db.GetVSSItemByPath("$/Beta", null), db.GetVSSItemByPath("$/Alpha", null) };
        VssExporter.GetInstance().SortItems(items);

        // As VssExporter.ExportVersions calls it, with WizardPage30 left as it opens but for "exe".
        NewExporter(db, work).ExportItems(null, null, items, false, new List<string> { "exe" }, null, null);

        // The package is named by a GUID and the hidden (empty) extension; each version is fetched
        // to the work folder itself (the hidden temporary name), so Get leaves it there under the
        // item's name and the exporter, finding no file at that path, lists it as failed.
        string package = Path.GetFileName(Directory.GetFiles(work).Single(f => Guid.TryParse(Path.GetFileName(f), out Guid _)));
        // c.exe is left out by its suffix, so nothing of it is fetched; only the other three files
        // lie here.
        Assert.Equal(new[] { "a.txt", "b.txt", "d.txt" }, Directory.GetFiles(work).Select(Path.GetFileName).Where(n => n != package).OrderBy(n => n));
        using (ZipFile zip = new ZipFile(Path.Combine(work, package)))
        {
            Assert.Equal(new[] { "" }, zip.Cast<ZipEntry>().Select(e => e.Name));
        }
        KrepostPackageContents contents = KrepostPackageContents.FromXml(new PackageReader(package, work).DecompressFile(""));

        KrepostPackageContents.Package files = Assert.Single(contents.packages);
        Assert.Equal(Path.Combine(work, package), files.ZipFileName);
        // Versions run oldest first for each file, and c.exe is listed with none.
        Assert.Equal(new[] { "$/Alpha/a.txt 1,3", "$/Alpha/Sub/b.txt 1", "$/Beta/c.exe ", "$/Beta/Old/d.txt 1" },
            files.FilesInPackage.Select(f => f.Spec + " " + string.Join(",", f.Versions.Select(v => v.VersionNumber))));
        Assert.Equal("bob CheckedIn second", files.FilesInPackage[0].Versions[1].Username + " " + files.FilesInPackage[0].Versions[1].versionType + " " + files.FilesInPackage[0].Versions[1].Comment);
        Assert.Equal(new[] { "$/Alpha/a.txt v0", "$/Alpha/a.txt v1", "$/Alpha R1" }, contents.Labels.Select(l => l.Spec + " " + l.Label));
        Assert.Equal(new[] { "$/Beta/Old" }, contents.ProcessedFolders);
        // Every version whose fetched file was not found is listed as an error, newest first
        // within a file: a.txt 3 before a.txt 1.
        Assert.Equal(new[] { "$/Alpha/a.txt (version 3)", "$/Alpha/a.txt (version 1)", "$/Alpha/Sub/b.txt (version 1)", "$/Beta/Old/d.txt (version 1)" }, contents.Errors);
    }

    // The filter as ExportItems sets it up: version range, date, size limit (MB), suffixes.
    private static object NewFilter(long? fromVersion, long? toVersion, DateTime? date, long? sizeMb, params string[] excluded)
    {
        // ExportFilter is private and nested, so it is reached by name; if a member is renamed,
        // GetMethod gives null and Invoke throws a NullReferenceException.
        Type type = typeof(VersionExporter).GetNestedType("ExportFilter", BindingFlags.NonPublic);
        object filter = Activator.CreateInstance(type, true);
        if (fromVersion.HasValue)
            type.GetMethod("SetFromVersion").Invoke(filter, new object[] { fromVersion.Value });
        if (toVersion.HasValue)
            type.GetMethod("SetToVersion").Invoke(filter, new object[] { toVersion.Value });
        type.GetField("filterDate").SetValue(filter, date);
        type.GetField("sizeLimit").SetValue(filter, sizeMb);
        foreach (string suffix in excluded)
            type.GetMethod("AddVSSItemString").Invoke(filter, new object[] { suffix, long.MaxValue, long.MaxValue });
        return filter;
    }

    private static Decision Decide(object filter, VSSVersion version, bool updateLatest = false)
    {
        return (Decision)filter.GetType().GetMethod("ProcessFile").Invoke(filter, new object[] { version, updateLatest });
    }

    private static Decision[] Decide(object filter, IEnumerable<VSSVersion> versions, bool updateLatest = false)
    {
        return versions.Select(version => Decide(filter, version, updateLatest)).ToArray();
    }

    // The versions as the history offers them, newest first: a.txt 3 and 1, b.txt 1, c.exe 1.
    private List<VSSVersion> Versions(long size)
    {
        SourceSafeDatabase db = TestData.OpenDatabase(ini, "admin", "secret");
        List<VSSVersion> versions = new List<VSSVersion>();
        foreach (string spec in new[] { "$/Alpha/a.txt", "$/Alpha/Sub/b.txt", "$/Beta/c.exe" })
        {
            VSSFile file = (VSSFile)db.GetVSSItemByPath(spec, null);
            // The filter reads the size through each version's VSSItem, so a later change to Size
            // counts in every later decision; -1 stands for a size not yet known.
            file.Size = size;
            versions.AddRange(file.GetVersions().AsEnumerable().Reverse());
        }
        return versions;
    }

    [Fact]
    public void ExcludedSuffixesAndTheSizeLimitLeaveWholeFilesOut()
    {
        List<VSSVersion> v = Versions(1024 * 1024);
        // A suffix, not a part of the spec, and the limit not passed at exactly 1 MB.
        object filter = NewFilter(null, null, null, 1, "EXE", "Sub");
        // "EXE" matches c.exe regardless of case, and "Sub" names a folder inside the spec rather
        // than its end, so b.txt stays in; exactly 1048576 bytes does not pass the 1 MB limit.
        Assert.Equal(new[] { Decision.ProcessAllVersions, Decision.ProcessAllVersions, Decision.ProcessAllVersions, Decision.DoNotProcessAnyVersion },
            Decide(filter, v));

        ((VSSFile)v[0].VSSItem).Size++;
        Assert.Equal(Decision.DoNotProcessAnyVersion, Decide(NewFilter(null, null, null, 1), v[0]));
    }

    [Fact]
    public void TheDateFilterLeavesOutOlderVersionsAloneWithoutAskingTheSize()
    {
        List<VSSVersion> v = Versions(-1);
        object filter = NewFilter(null, null, new DateTime(2005, 3, 10), 1);
        // The versions left out by date are decided even though the size is -1; the first one that
        // passes the date still asks for the size.
        Assert.Equal(new[] { Decision.DoNotProcessThisRevision, Decision.DoNotProcessThisRevision, Decision.UnknownFileSize },
            Decide(filter, v.Take(3)));
    }

    [Fact]
    public void AnUnknownSizeIsAskedForAndDecidedOnceTheDownloadGaveIt()
    {
        List<VSSVersion> v = Versions(-1);
        object filter = NewFilter(null, null, null, 1);
        // With the size unknown the filter answers UnknownFileSize; once Size is set, 60 bytes is
        // within 1 MB and 2097152 bytes is over it.
        Assert.Equal(Decision.UnknownFileSize, Decide(filter, v[0]));
        ((VSSFile)v[0].VSSItem).Size = 60;
        Assert.Equal(Decision.ProcessAllVersions, Decide(filter, v[0]));
        Assert.Equal(Decision.UnknownFileSize, Decide(filter, v[2]));
        ((VSSFile)v[2].VSSItem).Size = 2 * 1024 * 1024;
        Assert.Equal(Decision.DoNotProcessAnyVersion, Decide(filter, v[2]));
    }

    [Fact]
    public void UpdateLatestStoresOnlyTheNewestVersionOfEachFile()
    {
        object filter = NewFilter(null, null, null, null);
        // In newest-first order the first version of each file is kept, and a.txt's older version
        // 1 ends that file.
        Assert.Equal(new[] { Decision.ProcessOnlyThisLatestVersion, Decision.DoNotProcessFurtherVersions, Decision.ProcessOnlyThisLatestVersion, Decision.ProcessOnlyThisLatestVersion },
            Decide(filter, Versions(10), true));
    }

    [Fact]
    public void TheVersionRangeLeavesOutVersionsOutsideItWithoutAskingTheSize()
    {
        // ExportVersions hands on page 30's start and end revisions, each bound on its own.
        List<VSSVersion> v = Versions(-1);
        // To-version 2 leaves out a.txt 3 only; from-version 2 keeps a.txt 3 and leaves out
        // version 1 of a.txt and of b.txt; neither bound asks for the size.
        Assert.Equal(new[] { Decision.DoNotProcessThisRevision, Decision.UnknownFileSize, Decision.UnknownFileSize, Decision.UnknownFileSize },
            Decide(NewFilter(null, 2, null, 1), v));
        Assert.Equal(new[] { Decision.ProcessAllVersions, Decision.DoNotProcessThisRevision, Decision.DoNotProcessThisRevision },
            Decide(NewFilter(2, null, null, null), v.Take(3)));
    }
}
