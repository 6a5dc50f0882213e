using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Dalraren.Krepost.Common;
using Dalraren.Krepost.Common.SourceSafe;
using Dalraren.Krepost.Common.SourceSafe.Merge;

/// <summary>
/// Turns the single changes read from the packages into the change sets that the import commits.
/// </summary>
public static class ChangeMerger
{
    /// <summary>
    /// The change-set files hold this many change sets each.
    /// </summary>
    private const int ChangeSetsPerFile = 100;

    /// <summary>
    /// The changes in date order; changes of the same date keep their order.
    /// </summary>
    public static List<SingleChange> MergeFilesByDate(List<SingleChange> changes)
    {
        return changes.OrderBy(c => c.DateTime).ToList();
    }

    /// <summary>
    /// Removes every change that repeats an earlier one (DoEquals), as when two packages hold the
    /// same file. The list must be in date order, since only changes of the same date are compared.
    /// </summary>
    public static void RemoveIndividualChangeSetDupes(List<SingleChange> changes)
    {
        for (int i = 0; i < changes.Count; i++)
        {
            for (int j = i + 1; j < changes.Count && changes[j].DateTime == changes[i].DateTime; )
            {
                if (changes[i].DoEquals(changes[j]))
                    changes.RemoveAt(j);
                else
                    j++;
            }
        }
    }

    /// <summary>
    /// Groups consecutive changes: a change joins the current group when it belongs to the same
    /// change set as the group's last change (IsSameChangeSet) and comes at most timespan days
    /// after it; otherwise it starts a new group.
    /// </summary>
    public static List<ChangeGroup> MergeFilesByTimespan(List<SingleChange> changes, int timespan)
    {
        List<ChangeGroup> groups = new List<ChangeGroup>();
        ChangeGroup current = null;
        foreach (SingleChange change in changes)
        {
            if (current == null
                || !current.individualChangeSets[current.individualChangeSets.Count - 1].IsSameChangeSet(change)
                || change.DateTime - current.MaxDateTime > TimeSpan.FromDays(timespan))
            {
                current = new ChangeGroup();
                current.closedOrder = groups.Count;
                groups.Add(current);
            }
            current.Add(change);
        }
        return groups;
    }

    /// <summary>
    /// One change set a group, dated by its last change. File versions give a "файл" set whose
    /// files name the package and entry that hold each version; labels give a "директория" set
    /// over the labelled paths, named by the group's first label.
    /// </summary>
    public static List<ChangeSet> CreateChangeSets(List<ChangeGroup> groups)
    {
        List<ChangeSet> sets = new List<ChangeSet>();
        foreach (ChangeGroup group in groups)
        {
            SingleChange first = group.individualChangeSets[0];
            IndividualChangeSetLabel firstLabel = first as IndividualChangeSetLabel;
            ChangeSet set;
            if (firstLabel != null)
                set = new ChangeSet(group.MaxDateTime, first.Username, string.Empty, firstLabel.label.Label, firstLabel.label.Comment, "директория");
            else
                set = new ChangeSet(group.MaxDateTime, first.Username, ((IndividualChangeSetVersion)first).version.Comment, null, null, "файл");

            foreach (SingleChange change in group.individualChangeSets)
            {
                IndividualChangeSetVersion version = change as IndividualChangeSetVersion;
                if (version == null)
                {
                    set.changeFiles.Add(new ChangeFile(change.Spec, null, null, change.TargetFilePath));
                    continue;
                }
                VSSItem file = version.version.VSSItem;
                KrepostPackageContents.Package package = (KrepostPackageContents.Package)file.Package;
                set.changeFiles.Add(new ChangeFile(change.Spec, Path.GetFileName(package.ZipFileName),
                    VSSItem.SpecToZipFilePath(file.Spec, version.version.VersionNumber, file.Physical), change.TargetFilePath));
            }
            sets.Add(set);
        }
        return sets;
    }

    /// <summary>
    /// Writes the change sets, in order, into changeset-00000.xml, changeset-00001.xml and so on
    /// in directory, so that reading the files in name order gives them back in the same order.
    /// </summary>
    public static void WriteChangeSetFiles(List<ChangeSet> sets, string directory, Action<string> onFileWritten)
    {
        for (int i = 0; i * ChangeSetsPerFile < sets.Count; i++)
        {
            string fileName = Path.Combine(directory, string.Format("changeset-{0:D5}.xml", i));
            File.WriteAllText(fileName, JsonHelper.Serialize(sets.Skip(i * ChangeSetsPerFile).Take(ChangeSetsPerFile).ToList()), Encoding.UTF8);
            onFileWritten(fileName);
        }
    }

    /// <summary>
    /// Joins a URL and a relative path with one '/'; backslashes of the path become '/'. For
    /// example "file:///r" and "a\b\" give "file:///r/a/b/".
    /// </summary>
    public static string CombineUri(string baseUri, string relative)
    {
        return baseUri.TrimEnd('/') + "/" + relative.Replace('\\', '/').TrimStart('/');
    }

    public static string FormatDate(DateTime value)
    {
        return value.ToString("yyyy-MM-dd HH:mm:ss");
    }

    /// <summary>
    /// A timestamp that can stand in a file name.
    /// </summary>
    public static string FormatTimestamp(DateTime value)
    {
        return value.ToString("yyyyMMdd-HHmmss");
    }
}
