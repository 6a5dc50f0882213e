using System;
using System.IO;
using System.Text;
using Xunit;

public class KeyValueFileTests : IDisposable
{
    /// <summary>
    /// A new folder per test instance keeps tests from reading each other's files.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "kvf-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        Directory.Delete(folder, true);
    }

    private string Write(string relative, string text)
    {
        string path = Path.Combine(folder, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, Encoding.ASCII.GetBytes(text));
        return path;
    }

    [Fact]
    public void ReadsRecordsFromTheThousandsFolderAndRewritesAProperty()
    {
        // 12345 / 1000 = 12, hence the folder "12". Each length counts the text after its line:
        // "two\nln" is 6, the inner newline included.
        string path = Write(Path.Combine("12", "12345"), "key 12\n$driveLetter\nvalue 1\nC\nkey 4\nnote\nvalue 6\ntwo\nln\nend\n");
        KeyValueFile file = new KeyValueFile(folder, 12345);
        Assert.Equal("$driveLetter", file.entries[0].Key);
        Assert.Equal("two\nln", file.entries[1].Value);

        file.SetTitle("D:");
        file.Save();

        // Save writes each "value" as "data", with the length recomputed: 2 for "D:".
        Assert.StartsWith("key 12\n$driveLetter\ndata 2\nD:\nkey 4\nnote\ndata 6\ntwo\nln\nend\n", File.ReadAllText(path));
        Assert.Equal("D:", new KeyValueFile(folder, 12345).entries[0].Value);
    }

    [Fact]
    public void FallsBackToTheRootFolderAndRefusesAMissingFileOrProperty()
    {
        // Placed at the top of the folder, not in a thousands folder, and with no "end" line.
        Write("7", "key 4\nnote\nvalue 1\nx\n");
        KeyValueFile file = new KeyValueFile(folder, 7);
        Assert.Throws<ArgumentOutOfRangeException>(() => file.SetTitle("D:"));
        Assert.Throws<FileNotFoundException>(() => new KeyValueFile(folder, 8));
    }

    [Fact]
    public void RefusesARecordNotEndedByANewline()
    {
        // An X stands where the newline after the 4 characters must be. Throws wants exactly
        // Exception, not a subclass.
        Write("9", "key 4\nnoteXvalue 1\nx\n");
        Assert.Throws<Exception>(() => new KeyValueFile(folder, 9));
    }
}
