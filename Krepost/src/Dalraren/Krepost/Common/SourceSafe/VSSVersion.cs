using System;
using System.Xml.Serialization;

namespace Dalraren.Krepost.Common.SourceSafe
{
  /// <summary>
  /// One version of a file, read from its history. Reading it offers it for download: the
  /// database raises a VersionDownloadArgs for it before the file itself is reported found.
  /// </summary>
  public class VSSVersion
  {
    public enum VersionType
    {
      Created,
      CheckedIn,
      Branched,
      Rollback,
      Deleted,
      Labeled
    }

    /// <summary>
    /// The flags a version is fetched with, the same that VSSFile.DownloadVersion uses.
    /// </summary>
    internal const int GetFlags = 67111049;

    [XmlAttribute]
    public string Username;
    [XmlAttribute]
    public DateTime Date;
    [XmlAttribute]
    public int VersionNumber;
    [XmlAttribute]
    public VSSVersion.VersionType versionType;
    public string Comment;
    [XmlIgnore]
    public VSSItem VSSItem;

    private VSSVersion()
    {
    }

    /// <summary>
    /// The 2005 database knows the file's size, so the version is offered as the source to get.
    /// </summary>
    public VSSVersion(VSSItem item, Microsoft.SourceSafe2005.IVSSItem comItem, Microsoft.SourceSafe2005.IVSSVersion comVersion, bool isLabel)
      : this(item, comVersion.Username, comVersion.Date, comVersion.VersionNumber, comVersion.Action, comVersion.Comment, isLabel)
    {
      item.db.OnKreposterVersionFound(item.db, new VersionDownloadArgs(this, comItem.get_Version(this.VersionNumber), GetFlags, null, 0));
    }

    /// <summary>
    /// The VSS 6 database gives no size, so the version is offered as the difference to get, from
    /// which the size is then learnt.
    /// </summary>
    public VSSVersion(VSSItem item, Microsoft.SourceSafe6.IVSSItem comItem, Microsoft.SourceSafe6.IVSSVersion comVersion, bool isLabel)
      : this(item, comVersion.Username, comVersion.Date, comVersion.VersionNumber, comVersion.Action, comVersion.Comment, isLabel)
    {
      item.db.OnKreposterVersionFound(item.db, new VersionDownloadArgs(this, null, 0, comItem.get_Version(this.VersionNumber), GetFlags));
    }

    private VSSVersion(VSSItem item, string username, DateTime date, int versionNumber, string action, string comment, bool isLabel)
    {
      this.VSSItem = item;
      this.Username = username;
      this.Date = date;
      this.VersionNumber = versionNumber;
      this.Comment = comment ?? string.Empty;
      this.versionType = isLabel ? VSSVersion.VersionType.Labeled : VSSVersion.ParseAction(action);
    }

    /// <summary>
    /// The kind of a version from the start of its action text, e.g. "Checked in $/Proj".
    /// </summary>
    private static VSSVersion.VersionType ParseAction(string action)
    {
      if (action.StartsWith("Created", StringComparison.OrdinalIgnoreCase))
        return VSSVersion.VersionType.Created;
      if (action.StartsWith("Checked in", StringComparison.OrdinalIgnoreCase))
        return VSSVersion.VersionType.CheckedIn;
      if (action.StartsWith("Branched", StringComparison.OrdinalIgnoreCase))
        return VSSVersion.VersionType.Branched;
      if (action.StartsWith("Rollback", StringComparison.OrdinalIgnoreCase) || action.StartsWith("Rolled back", StringComparison.OrdinalIgnoreCase))
        return VSSVersion.VersionType.Rollback;
      if (action.StartsWith("Deleted", StringComparison.OrdinalIgnoreCase))
        return VSSVersion.VersionType.Deleted;
      return VSSVersion.VersionType.Labeled;
    }

    /// <summary>
    /// Writes the content of source, the database item at this version, to targetFile.
    /// </summary>
    public void DownloadVersion(int options, object source, string targetFile)
    {
      Microsoft.SourceSafe6.IVSSItem item6 = source as Microsoft.SourceSafe6.IVSSItem;
      if (item6 != null)
        item6.Get(ref targetFile, options);
      else
        ((Microsoft.SourceSafe2005.IVSSItem) source).Get(ref targetFile, options);
    }

    public override string ToString()
    {
      return (this.VSSItem == null ? string.Empty : this.VSSItem.Spec) + " (version " + this.VersionNumber + ")";
    }
  }

  /// <summary>
  /// A label found in a history: on a file, or inherited from a project when Spec names the project.
  /// Labels with the same spec, name, user and date are equal.
  /// </summary>
  public class VSSLabel
  {
    [XmlAttribute]
    public string Spec;
    [XmlAttribute]
    public string Username;
    [XmlAttribute]
    public DateTime Date;
    [XmlAttribute]
    public string Label;
    public string Comment;

    private VSSLabel()
    {
    }

    public VSSLabel(string spec, Microsoft.SourceSafe2005.IVSSVersion comVersion)
      : this(spec, comVersion.Username, comVersion.Date, comVersion.Label, comVersion.LabelComment)
    {
    }

    public VSSLabel(string spec, Microsoft.SourceSafe6.IVSSVersion comVersion)
      : this(spec, comVersion.Username, comVersion.Date, comVersion.Label, comVersion.LabelComment)
    {
    }

    private VSSLabel(string spec, string username, DateTime date, string label, string comment)
    {
      this.Spec = spec;
      this.Username = username;
      this.Date = date;
      this.Label = label ?? string.Empty;
      this.Comment = comment ?? string.Empty;
    }

    public override bool Equals(object obj)
    {
      VSSLabel other = obj as VSSLabel;
      if (other == null)
        return false;
      return this.Spec == other.Spec && this.Label == other.Label && this.Username == other.Username && this.Date == other.Date;
    }

    public override int GetHashCode()
    {
      return this.Spec.GetHashCode() ^ this.Label.GetHashCode() ^ this.Date.GetHashCode();
    }

    public override string ToString()
    {
      return this.Spec + " (label " + this.Label + ")";
    }
  }
}
