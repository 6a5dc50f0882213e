using System;
using System.Diagnostics;
using System.IO;
using Dalraren.Krepost.Common.SourceSafe;

// The wizard's jobs share one VssExporter, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Temporary folders, stand-in SourceSafe databases and Subversion repositories for the tests.
/// </summary>
public static class TestData
{
    public static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "krepost-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>
    /// Writes files under root from pairs of relative path and text ('/' separated).
    /// </summary>
    public static void WriteFiles(string root, params string[] pathsAndTexts)
    {
        for (int i = 0; i < pathsAndTexts.Length; i += 2)
        {
            string path = Path.Combine(root, pathsAndTexts[i]);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, pathsAndTexts[i + 1]);
        }
    }

    /// <summary>
    /// The stand-in database the SourceSafe and export tests share; gives its srcsafe.ini (users
    /// admin/secret and guest). $/Alpha (label R1) holds a.txt (versions 1 and 3, own labels v0
    /// and v1, version 5 dated at the 2011 cut-off) and Sub/b.txt; $/Beta holds c.exe and the
    /// deleted project Old with d.txt.
    /// </summary>
    public static string NewDatabase()
    {
        string root = NewFolder();
        WriteFiles(root,
            "srcsafe.ini", "Data_Path = data\n",
            "users.txt", "admin secret\nguest\n",
            "data/Alpha/project.txt", "date: 2005-03-20 12:00:00\nuser: admin\naction: Labeled\nlabel: R1\nlabelcomment: release\n",
            "data/Alpha/a.txt/history.txt",
            "date: 2005-03-01 09:00:00\nuser: ann\naction: Created\ncomment: first\n\n" +
            "date: 2005-03-02 09:00:00\nuser: ann\naction: Labeled\nlabel: v0\n\n" +
            "date: 2005-03-05 10:00:00\nuser: bob\naction: Checked in $/Alpha\ncomment: second\n\n" +
            "date: 2005-03-06 11:00:00\nuser: bob\naction: Labeled\nlabel: v1\nlabelcomment: ok\n\n" +
            "date: 2011-01-01 00:00:00\nuser: ann\naction: Checked in $/Alpha\ncomment: late\n",
            "data/Alpha/a.txt/1", "one",
            "data/Alpha/a.txt/3", "two!",
            "data/Alpha/a.txt/5", "late!",
            "data/Alpha/Sub/b.txt/history.txt", "date: 2005-03-12 09:00:00\nuser: ann\naction: Created\n",
            "data/Alpha/Sub/b.txt/1", "bee",
            "data/Beta/c.exe/history.txt", "date: 2005-02-01 09:00:00\nuser: bob\naction: Created\n",
            "data/Beta/c.exe/1", "MZ",
            "data/Beta/Old/project.txt", "deleted: yes\n",
            "data/Beta/Old/d.txt/history.txt", "date: 2005-01-01 09:00:00\nuser: bob\naction: Created\n",
            "data/Beta/Old/d.txt/1", "dee");
        return Path.Combine(root, "srcsafe.ini");
    }

    /// <summary>
    /// A database as the wizard would hold it once connected, opened behind the signing-key check
    /// of EnsureDatabaseIsOpen: the stand-in is opened directly and set on the wrapper.
    /// </summary>
    public static SourceSafeDatabase OpenDatabase(string srcSafeIni, string user, string password, bool vss6 = false)
    {
        SourceSafeDatabase db = new SourceSafeDatabase(srcSafeIni, user, password);
        if (vss6)
        {
            db.vss6Database = new Microsoft.SourceSafe6.VSSDatabaseClass();
            db.vss6Database.Open(srcSafeIni, user, password);
            db.Version = SourceSafeDatabase.SourceSafeVersion.VSS6;
        }
        else
        {
            db.vss2005Database = new Microsoft.SourceSafe2005.VSSDatabaseClass();
            db.vss2005Database.Open(srcSafeIni, user, password);
            db.Version = SourceSafeDatabase.SourceSafeVersion.VSS2005;
        }
        return db;
    }

    /// <summary>
    /// Runs a Subversion command line tool and gives what it printed; a failure throws.
    /// </summary>
    public static string Run(string tool, string arguments)
    {
        ProcessStartInfo info = new ProcessStartInfo(tool, arguments)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        using (Process process = Process.Start(info))
        {
            string output = process.StandardOutput.ReadToEnd();
            string error = process.StandardError.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0)
                throw new Exception(tool + " " + arguments + ": " + error);
            return output;
        }
    }

    /// <summary>
    /// A new empty repository, as a file:// URL without a trailing '/'.
    /// </summary>
    public static string NewRepository()
    {
        string folder = Path.Combine(NewFolder(), "repo");
        Run("svnadmin", "create \"" + folder + "\"");
        return new Uri(folder).AbsoluteUri;
    }
}
