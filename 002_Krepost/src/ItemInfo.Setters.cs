public sealed partial class ItemInfo
{
  /// <summary>
  /// The name goes through the Name property, so its length check applies.
  /// </summary>
  private void cv(string name)
  {
    this.Name = name;
  }

  private void cw(string text)
  {
    this.text = text;
  }

  private void cx(string description)
  {
    this.description = description;
  }

  private void cu(System.Drawing.Image image)
  {
    this.image = image;
  }
}
