public sealed partial class ItemInfo
{
  
  /// <summary>
  /// Each shorter constructor passes null for the arguments it omits, ending in the four-argument
  /// constructor.
  /// </summary>
  public ItemInfo(string name) : this(name, null)
  {
  }

  
  public ItemInfo(string name, string text) : this(name, text, null)
  {
  }

  
  public ItemInfo(string name, string text, string description) : this(name, text, description, null)
  {
  }

  
  /// <summary>
  /// Hands each argument to its own setter in this order: name, text, description, image.
  /// </summary>
  public ItemInfo(string name, string text, string description, System.Drawing.Image image)
  {
    this.SetName(name);
    this.SetText(text);
    this.SetDescription(description);
    this.SetImage(image);
  }

  
  public string Name
  {
    get
    {
      return this.name;
    }
    set
    {
      // Null is accepted and only strings over 100 characters are rejected, so a 101-character
      // name throws and the old name stays in place.
      if (value != null && value.Length > 100)
      {
        // The message is formatted with the current UI culture, with 100 filled in as the limit.
        System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
        throw new System.ArgumentException(string.Format(culture, StringDecoder.DecodeString(1907187887), 100), StringDecoder.DecodeString(1907187856));
      }
      this.name = value;
    }
  }
  
  /// <summary>
  /// Enabled, visible and available start true, and the string fields start empty rather than null.
  /// </summary>
  private bool isEnabled = true;
  
  private bool isVisible = true;
  
  private string name = string.Empty;
  
  private string text = string.Empty;
  
  private bool isAvailable = true;
  
  private string description = string.Empty;
  
  private string category = string.Empty;
  
  private string tag = string.Empty;
  
  private bool isChecked;
  
  private bool isModified;
  
  private bool isHidden;
  
  private System.Drawing.Image image;
}
