using System;
using System.Xml.Serialization;

namespace Dalraren.Krepost.Common.SourceSafe
{
  public partial class VSSItem
  {
    /// <summary>
    /// How an item is loaded: DontCache plain, FileHistory reads a file's history at once,
    /// AsContained for an item listed by its project, Deleted includes deleted items in a walk and
    /// Rollback marks an item that was deleted.
    /// </summary>
    [Flags]
    public enum PreLoadOptions
    {
      DontCache = 0,
      FileHistory = 1,
      AsContained = 2,
      Deleted = 4,
      Rollback = 8
    }

    /// <summary>
    /// The package that holds this item's versions, set when a package is read back.
    /// </summary>
    [XmlIgnore]
    public object Package;
  }
}
