/*
 * Represents one file-version change built from a SourceSafe version, filling the base change's
 * user, date, spec and kind from that version and keeping the version itself. Change-set grouping
 * adds a comment match to the base test, and equality adds a version match to the base date and
 * user test.
 */
using System;
using System.Xml.Serialization;

namespace Dalraren.Krepost.Common.SourceSafe.Merge
{
  public sealed class IndividualChangeSetVersion : SingleChange
  {
    public VSSVersion version;

    public IndividualChangeSetVersion(VSSVersion sourceVersion)
      : base(sourceVersion.Username, sourceVersion.Date, sourceVersion.VSSItem.Spec, SingleChange.ChangeKind.Version)
    {
      this.version = sourceVersion;
    }

    private IndividualChangeSetVersion()
    {
    }

    public override bool IsSameChangeSet(SingleChange other)
    {
      bool flag = base.IsSameChangeSet(other);
      if (!flag)
        return flag;
      // The base test has already confirmed both objects share a runtime type, so this cast cannot
      // fail; comments are compared with ordinal, case-sensitive equality.
      IndividualChangeSetVersion individualChangeSetVersion = (IndividualChangeSetVersion) other;
      return this.version.Comment.Equals(individualChangeSetVersion.version.Comment);
    }

    public override string ToString()
    {
      return this.version.ToString();
    }

    public override bool Equals(object obj)
    {
      bool flag = base.Equals(obj);
      if (!flag)
        return flag;
      IndividualChangeSetVersion individualChangeSetVersion = (IndividualChangeSetVersion) obj;
      return this.version.Equals((object) individualChangeSetVersion.version);
    }

    public override int GetHashCode()
    {
      return base.GetHashCode() ^ this.version.GetHashCode();
    }
  }
}
