using System;
using Dalraren.Krepost.Common.SourceSafe;

public sealed partial class VersionExporter
{
    /// <summary>
    /// Decides for each version, in the order the history offers them (newest first), whether it
    /// is stored. The rules, in order: a file whose spec ends with an excluded pattern is left out
    /// whole; a version older than the date filter or outside the version range is left out alone;
    /// a file whose size passes the per-file limit (megabytes) is left out whole; with
    /// updateLatest, only the newest version of each file is stored.
    /// </summary>
    private sealed partial class ExportFilter
    {
        public void SetFromVersion(long version)
        {
            this.fromVersion = version;
        }

        public void SetToVersion(long version)
        {
            this.toVersion = version;
        }

        public void AddVSSItemString(string spec, long minSize, long maxSize)
        {
            this.itemRules[spec] = new FileRule(spec, minSize, maxSize);
        }

        public VersionDecision ProcessFile(VSSVersion version, bool updateLatest)
        {
            VSSFile file = (VSSFile)version.VSSItem;
            if (file != this.currentFile)
            {
                this.currentFile = file;
                this.currentVersionCount = 0;
            }

            if (this.excludedSpecs.Contains(file.Spec))
                return VersionDecision.DoNotProcessAnyVersion;
            if (!this.includedSpecs.Contains(file.Spec))
            {
                foreach (FileRule rule in this.itemRules.Values)
                {
                    if (file.Spec.EndsWith(rule.pattern, StringComparison.InvariantCultureIgnoreCase)
                        && (rule.minSize == Int64.MaxValue || file.Size >= rule.minSize)
                        && (rule.maxSize == Int64.MaxValue || file.Size <= rule.maxSize))
                    {
                        this.excludedSpecs.Add(file.Spec);
                        return VersionDecision.DoNotProcessAnyVersion;
                    }
                }
                this.includedSpecs.Add(file.Spec);
            }

            // Decided before the size is asked for, so no version is downloaded only to be left out.
            if (this.filterDate.HasValue && version.Date < this.filterDate.Value)
                return VersionDecision.DoNotProcessThisRevision;
            if ((this.fromVersion != Int64.MaxValue && version.VersionNumber < this.fromVersion)
                || (this.toVersion != Int64.MaxValue && version.VersionNumber > this.toVersion))
                return VersionDecision.DoNotProcessThisRevision;

            // The size decides the next rule; -1 means it is learnt from the download.
            if (this.sizeLimit.HasValue && file.Size == -1)
                return VersionDecision.UnknownFileSize;
            if (this.sizeLimit.HasValue && file.Size > this.sizeLimit.Value * 1024 * 1024)
                return VersionDecision.DoNotProcessAnyVersion;

            this.currentVersionCount++;
            if (updateLatest && this.currentVersionCount > 1)
                return VersionDecision.DoNotProcessFurtherVersions;

            return updateLatest ? VersionDecision.ProcessOnlyThisLatestVersion : VersionDecision.ProcessAllVersions;
        }
    }
}
