namespace Dalraren.Krepost.Common.SourceSafe.Merge
{
  public partial class SingleChange
  {
    public enum ChangeKind
    {
      Version,
      Label
    }

    /// <summary>
    /// Whether other records the same change as this one, as read from another package: the same
    /// type, spec, user and time.
    /// </summary>
    public virtual bool DoEquals(SingleChange other)
    {
      if (this.GetType() != other.GetType())
        return false;
      if (!this.Spec.Equals(other.Spec))
        return false;
      return this.DateTime == other.DateTime && this.Username == other.Username;
    }
  }
}
