public sealed partial class ItemInfo
{
  /// <summary>
  /// The name goes through the Name property, so its length check applies.
  /// </summary>
  private void SetName(string name)
  {
    this.Name = name;
  }

  private void SetText(string text)
  {
    this.text = text;
  }

  private void SetDescription(string description)
  {
    this.description = description;
  }

  private void SetImage(System.Drawing.Image image)
  {
    this.image = image;
  }
}
