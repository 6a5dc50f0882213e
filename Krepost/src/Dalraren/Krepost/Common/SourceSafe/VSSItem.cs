/*
 * Base for SourceSafe items, holding identity fields read from either COM interface and optionally
 * registering each new item in the database's item cache. The live COM item is looked up again by
 * spec on every access to item2005 or item6. Equality and hashing use the type, spec, physical
 * name and CRC. Static helpers produce a random physical name and the zip and repository paths for
 * a spec.
 */
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.SourceSafe2005;
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace Dalraren.Krepost.Common.SourceSafe
{
  public partial class VSSItem
  {
    [XmlAttribute]
    public string Spec;
    [XmlAttribute]
    public string Physical = string.Empty;
    [XmlAttribute]
    public int CRC;
    [XmlIgnore]
    public int VersionNumber;
    [XmlIgnore]
    public int Type;
    [XmlIgnore]
    public string Name;
    [XmlIgnore]
    public ItemReference Parent;
    [XmlIgnore]
    public SourceSafeDatabase db;
    [XmlIgnore]
    protected SourceSafeDatabase.SourceSafeVersion vssVersion;

    protected VSSItem()
    {
    }

    private VSSItem(
      SourceSafeDatabase db,
      string Spec,
      int VersionNumber,
      int Type,
      string Name,
      ItemReference parent,
      string physical,
      int CRC)
    {
      this.db = db;
      this.vssVersion = db.Version;
      this.Spec = Spec;
      // For ItemReference items a decoded suffix is appended when missing, so this.Spec can differ
      // from the Spec argument.
      if (this is ItemReference && !Spec.EndsWith(StringDecoder.DecodeString(1907189490)))
        this.Spec += StringDecoder.DecodeString(1907189490);
      this.VersionNumber = VersionNumber;
      this.Type = Type;
      this.Name = Name;
      // The cache key is the Spec argument as passed, before any suffix; if the key already
      // exists, the item cached first stays.
      if (db.CacheItems && !db.Items.ContainsKey(Spec))
        db.Items.Add(Spec, this);
      this.Parent = parent;
      try
      {
        // If the zip library's name cleaning throws, Physical becomes the hash of the lowercased
        // name, formatted with a decoded format string.
        this.Physical = ZipEntry.CleanName(physical);
      }
      catch (Exception)
      {
        this.Physical = physical.ToLower().GetHashCode().ToString(StringDecoder.DecodeString(1907189511));
      }
      this.CRC = CRC;
      Logger.Log(string.Format(StringDecoder.DecodeString(1907189523), this.Spec, this.VersionNumber, this.Name, this.Physical, this.CRC));
    }

    protected VSSItem(
      SourceSafeDatabase db,
      IVSSItem item,
      VSSItem.PreLoadOptions preLoadOptions,
      ItemReference parent)
      : this(db, item.Spec, item.VersionNumber, item.Type, item.Name, parent, item.Physical, item.CRC)
    {
    }

    protected VSSItem(
      SourceSafeDatabase db,
      global::Microsoft.SourceSafe6.IVSSItem item,
      VSSItem.PreLoadOptions preLoadOptions,
      ItemReference parent)
      : this(db, item.Spec, item.VersionNumber, item.Type, item.Name, parent, VSSItem.NewRandomPhysical(), 0)
    {
    }

    public IVSSItem item2005
    {
      get
      {
        // Each access performs a fresh lookup by spec, so using this repeatedly in a loop repeats
        // the COM call.
        return this.db.vss2005Database.get_VSSItem(this.Spec, false);
      }
    }

    public global::Microsoft.SourceSafe6.IVSSItem item6
    {
      get
      {
        return this.db.vss6Database.get_VSSItem(this.Spec, false);
      }
    }

    public override string ToString()
    {
      return this.Spec;
    }

    public override bool Equals(object obj)
    {
      if (obj == null)
        return false;
      if (this.GetType() != obj.GetType())
        return false;
      VSSItem vssItem = (VSSItem) obj;
      if (!this.Type.Equals(vssItem.Type))
        return false;
      if (!this.Spec.Equals(vssItem.Spec))
        return false;
      if (!this.Physical.Equals(vssItem.Physical))
        return false;
      return this.CRC.Equals(vssItem.CRC);
    }

    public override int GetHashCode()
    {
      // Uses the same four fields as Equals, so equal items always hash alike.
      return this.Type.GetHashCode() ^ this.Spec.GetHashCode() ^ this.Physical.GetHashCode() ^ this.CRC.GetHashCode();
    }

    private static readonly Random random = new Random();

    /// <summary>
    /// Four uppercase letters give 26^4 = 456,976 possible names. One generator serves every call,
    /// so items made in quick succession still get different names.
    /// </summary>
    public static string NewRandomPhysical()
    {
      StringBuilder stringBuilder = new StringBuilder();
      // 'A' plus a value from 0 to 25 gives a code from 65 to 90, which Convert.ToChar turns into
      // 'A' to 'Z'; for example, 3 gives 'D'.
      stringBuilder.Append(Convert.ToChar('A' + random.Next(26)));
      stringBuilder.Append(Convert.ToChar('A' + random.Next(26)));
      stringBuilder.Append(Convert.ToChar('A' + random.Next(26)));
      stringBuilder.Append(Convert.ToChar('A' + random.Next(26)));
      return stringBuilder.ToString();
    }

    public static string SpecToZipFilePath(string Spec, int VersionNumber, string Physical)
    {
      // The last component hashes the lowercased spec, so specs that differ only in case share it.
      return string.Format(StringDecoder.DecodeString(1907189928), Physical, VersionNumber.ToString(StringDecoder.DecodeString(1907189949)), Spec.ToLower().GetHashCode());
    }

    public static string SpecToRepositoryFilePath(string Spec)
    {
      // Removes every leading '$', then every leading '/', then any trailing dots, switches to
      // backslashes and trims whitespace. For example, "$/Proj/Sub/a.cs" becomes "Proj\Sub\a.cs"
      // and "$/a/b/." becomes "a\b\". The regex then applies a decoded pattern and replacement.
      Spec = Spec.TrimStart('$').TrimStart('/').TrimEnd('.').Replace('/', '\\').Trim();
      return Regex.Replace(Spec, StringDecoder.DecodeString(1907189899), StringDecoder.DecodeString(1907189895));
    }
  }
}
