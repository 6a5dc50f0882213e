using System.Collections.Generic;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

/// <summary>
/// Reads a package made by the export: its manifest and the stored file versions.
/// </summary>
public sealed class PackageReader
{
    private readonly string packagePath;

    public PackageReader(string fileName, string directory)
    {
        this.packagePath = Path.Combine(directory, fileName);
    }

    /// <summary>
    /// The text of one entry. A package that is missing, not a zip, or without that entry throws.
    /// </summary>
    public string DecompressFile(string entryName)
    {
        using (ZipFile zip = new ZipFile(this.packagePath))
        {
            return Encoding.UTF8.GetString(ReadEntry(zip, entryName));
        }
    }

    /// <summary>
    /// Writes each entry to its path under the working-copy root and puts the files that are new
    /// to the working copy under version control. Gives the new files; extractedFiles gets every
    /// file written and every folder made for one.
    /// </summary>
    public IEnumerable<string> ExtractList(Dictionary<string, string> entries, string workingCopyRoot, SvnWorkingCopy workingCopy, out List<string> extractedFiles)
    {
        List<string> added = new List<string>();
        extractedFiles = new List<string>();
        using (ZipFile zip = new ZipFile(this.packagePath))
        {
            foreach (KeyValuePair<string, string> entry in entries)
            {
                string target = Alphaleonis.Win32.Filesystem.Path.Combine(workingCopyRoot, entry.Value.Replace('/', '\\'));
                // The working copy is a fresh checkout, so a file not there yet is new to it.
                bool isNew = !File.Exists(target);
                // Folders made for the file go into the commit too: svn commits no new file without
                // its new folder.
                string folder = target.Substring(0, target.LastIndexOf('\\') + 1);
                while (folder.Length > workingCopyRoot.Length && !Directory.Exists(folder))
                {
                    extractedFiles.Add(folder);
                    folder = folder.Substring(0, folder.TrimEnd('\\').LastIndexOf('\\') + 1);
                }
                Directory.CreateDirectory(new Alphaleonis.Win32.Filesystem.FileInfo(target).Directory.FullName);
                File.WriteAllBytes(target, ReadEntry(zip, entry.Key));
                extractedFiles.Add(target);
                if (isNew)
                {
                    workingCopy.AddPath(target, true);
                    added.Add(target);
                }
            }
        }
        return added;
    }

    private byte[] ReadEntry(ZipFile zip, string entryName)
    {
        ZipEntry entry = zip.GetEntry(entryName);
        if (entry == null)
        {
            throw new FileNotFoundException("The package " + this.packagePath + " holds no entry " + entryName + ".", entryName);
        }
        using (Stream input = zip.GetInputStream(entry))
        using (MemoryStream output = new MemoryStream())
        {
            input.CopyTo(output);
            return output.ToArray();
        }
    }
}
