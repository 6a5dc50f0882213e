/*
 * Base record of one change by a user at a time on a SourceSafe spec, with its repository path
 * derived once at construction. Change-set grouping matches the user name ignoring case plus the
 * runtime type, with no time check. Equality and hashing use the exact user name plus the
 * timestamp, and the nested comparer passes both through to the virtual overrides so subclass
 * rules apply.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dalraren.Krepost.Common.SourceSafe.Merge
{
  public partial class SingleChange
  {
    [XmlAttribute]
    public string Username;
    [XmlAttribute]
    public DateTime DateTime;
    /// <summary>
    /// Excluded from XML, so the kind does not round-trip through serialization.
    /// </summary>
    [XmlIgnore]
    public SingleChange.ChangeKind Kind;
    [XmlAttribute]
    public string Spec;
    [XmlAttribute]
    public string TargetFilePath;

    protected SingleChange(string username, DateTime dateTime, string spec, SingleChange.ChangeKind kind)
    {
      this.Username = username;
      this.DateTime = dateTime;
      this.Kind = kind;
      this.Spec = spec;
      this.TargetFilePath = VSSItem.SpecToRepositoryFilePath(this.Spec);
    }

    protected SingleChange()
    {
    }

    public virtual bool IsSameChangeSet(SingleChange other)
    {
      if (!this.Username.Equals(other.Username, StringComparison.InvariantCultureIgnoreCase))
        return false;
      return this.GetType() == other.GetType();
    }

    public override bool Equals(object obj)
    {
      if (obj == null)
        return false;
      if (this.GetType() != obj.GetType())
        return false;
      SingleChange singleChange = (SingleChange) obj;
      if (this.DateTime != singleChange.DateTime)
        return false;
      // This comparison is case-sensitive, unlike IsSameChangeSet, so changes by "USER" and "user"
      // can share a change set yet compare unequal.
      return this.Username == singleChange.Username;
    }

    public override int GetHashCode()
    {
      // Combines only the fields Equals compares, so equal changes always hash alike.
      return this.DateTime.GetHashCode() ^ this.Username.GetHashCode();
    }

    public sealed class SingleChangeComparer : IEqualityComparer<SingleChange>
    {
      public bool Equals(SingleChange first, SingleChange second)
      {
        return first.Equals((object) second);
      }

      public int GetHashCode(SingleChange change)
      {
        return change.GetHashCode();
      }
    }
  }
}
