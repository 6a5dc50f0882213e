using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

public static class Logger
{
    public static void Log(string message)
    {
        Trace.WriteLine(message);
    }

    public static void _debug(string message)
    {
        Debug.WriteLine(message);
    }

    /// <summary>
    /// There is no licence store and no key format, so no licence is ever valid.
    /// </summary>
    public static bool IsValidLicense()
    {
        return false;
    }

    public static void DeleteFile(string path)
    {
        File.Delete(path);
    }

    /// <summary>
    /// Deletes a working copy. Its administrative folder holds read-only files, so every file is
    /// made writable first.
    /// </summary>
    public static void DeleteDirectory(string path, string adminDirName)
    {
        foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
        {
            File.SetAttributes(file, FileAttributes.Normal);
        }
        string adminDir = Path.Combine(path, adminDirName);
        if (Directory.Exists(adminDir))
        {
            Directory.Delete(adminDir, true);
        }
        Directory.Delete(path, true);
    }

    /// <summary>
    /// The folders that lead to a path, each with its trailing backslash, then the path itself.
    /// For example "C:\wc\a\x.txt" gives "C:\", "C:\wc\", "C:\wc\a\" and "C:\wc\a\x.txt".
    /// </summary>
    public static IEnumerable<string> DirectoryTree(string path)
    {
        List<string> tree = new List<string>();
        for (int i = path.IndexOf('\\'); i >= 0; i = path.IndexOf('\\', i + 1))
        {
            tree.Add(path.Substring(0, i + 1));
        }
        if (!tree.Contains(path))
        {
            tree.Add(path);
        }
        return tree;
    }
}
