using System;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

/// <summary>
/// A package being written: entries go straight to the zip file on disk, so its size is known as
/// it grows, and SaveZipPackage writes the comment and closes it.
/// </summary>
public sealed class ArchiveFile
{
    public readonly string ArchivePath;
    public readonly StringBuilder Comment = new StringBuilder();
    private readonly FileStream stream;
    private readonly ZipOutputStream zip;

    public ArchiveFile(string fileName, string directory)
    {
        this.ArchivePath = Path.Combine(directory, fileName);
        this.stream = File.Create(this.ArchivePath);
        // Names are cleaned once, in AddFile, and stored as given: SharpZipLib's own name
        // transform would clean them again and refuses an empty name.
        this.zip = new ZipOutputStream(this.stream) { NameTransform = null };
    }

    public void AddFile(string entryName, byte[] data)
    {
        this.zip.PutNextEntry(new ZipEntry(ZipEntry.CleanName(entryName)) { DateTime = DateTime.Now, Size = data.Length });
        this.zip.Write(data, 0, data.Length);
        this.zip.CloseEntry();
    }

    public void AddFile(string entryName, string sourceFile)
    {
        AddFile(entryName, File.ReadAllBytes(sourceFile));
    }

    public long GetZipSize()
    {
        return this.stream.Length;
    }

    public void SaveZipPackage()
    {
        this.zip.SetComment(this.Comment.ToString());
        this.zip.Finish();
        this.zip.Close();
    }
}
