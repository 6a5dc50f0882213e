using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dalraren.Krepost.Common.SourceSafe
{
  /// <summary>
  /// A project. Its child projects and files are read on the first GetItems call, in the order the
  /// database lists them, and loaded with this project's options.
  /// </summary>
  public class ItemReference : VSSItem
  {
    [XmlIgnore]
    public bool Deleted;
    private VSSItem.PreLoadOptions preLoadOptions;
    private List<VSSItem> items;

    public ItemReference(SourceSafeDatabase db, Microsoft.SourceSafe2005.IVSSItem item, VSSItem.PreLoadOptions preLoadOptions, ItemReference parent)
      : base(db, item, preLoadOptions, parent)
    {
      this.preLoadOptions = preLoadOptions;
      this.Deleted = item.Deleted;
    }

    public ItemReference(SourceSafeDatabase db, Microsoft.SourceSafe6.IVSSItem item, VSSItem.PreLoadOptions preLoadOptions, ItemReference parent)
      : base(db, item, preLoadOptions, parent)
    {
      this.preLoadOptions = preLoadOptions;
      this.Deleted = item.Deleted;
    }

    /// <summary>
    /// Deleted children are listed only when the project was loaded with the Deleted option.
    /// </summary>
    public List<VSSItem> GetItems()
    {
      if (this.items == null)
      {
        List<VSSItem> children = new List<VSSItem>();
        bool withDeleted = (this.preLoadOptions & VSSItem.PreLoadOptions.Deleted) == VSSItem.PreLoadOptions.Deleted;
        if (this.vssVersion == SourceSafeDatabase.SourceSafeVersion.VSS6)
        {
          foreach (Microsoft.SourceSafe6.IVSSItem child in this.item6.get_Items(withDeleted))
            children.Add(this.db.PopulateCorrectWrapper(child, this.preLoadOptions, this));
        }
        else if (this.vssVersion == SourceSafeDatabase.SourceSafeVersion.VSS2005)
        {
          foreach (Microsoft.SourceSafe2005.IVSSItem child in this.item2005.get_Items(withDeleted))
            children.Add(this.db.PopulateCorrectWrapper(child, this.preLoadOptions, this));
        }
        else
          throw new NotSupportedException();
        this.items = children;
      }
      return this.items;
    }
  }
}
