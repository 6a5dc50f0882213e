using System;
using System.Collections.Generic;
using System.IO;
using Dalraren.Krepost.Common;
using Xunit;

public class OfferedClassesTests
{
    [Fact]
    public void AnItemNameOfMoreThanAHundredCharactersIsRefused()
    {
        // 100 characters is still accepted, so the limit is inclusive.
        Assert.Equal(new string('n', 100), new ItemInfo(new string('n', 100), "text").Name);
        Assert.Throws<ArgumentException>(() => new ItemInfo(new string('n', 101)));
    }

    [Fact]
    public void ChangesetsAreReadBackFromTheirFile()
    {
        // The ID set here must come back unchanged from the file.
        Changeset written = new Changeset("alice", new DateTime(2005, 3, 1, 10, 0, 0));
        written.Comment = "first";
        written.Files.Add(new ChangesetFileInfo(@"C:\wc\a.txt", "$/A/a.txt", 2));
        string file = Path.GetTempFileName();
        // ReadFromFile reads a JSON list in the form JsonHelper.Serialize writes.
        File.WriteAllText(file, JsonHelper.Serialize(new List<Changeset> { written }));

        Changeset read = Changeset.ReadFromFile(file)[0];
        File.Delete(file);
        Assert.Equal(written.ID, read.ID);
        Assert.Equal("alice", read.Username);
        Assert.Equal(written.DateTime, read.DateTime);
        Assert.Equal("first", read.Comment);
        Assert.Equal("$/A/a.txt", read.Files[0].VssFileSpec);
        Assert.Equal(2, read.Files[0].VssVersionNumber);
    }
}
