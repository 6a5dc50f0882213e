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
