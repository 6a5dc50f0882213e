/// <summary>
/// Texts of the key/value file messages and of the sample project tree.
/// </summary>
public static class Localization
{
    public static string Krepost_Message_CRIInvalidPath = "The path of the key/value file is not valid.";
    public static string Krepost_Message_CRINotFound = "The key/value file was not found.";
    public static string Krepost_Message_CRIMalformedException = "The key/value file is malformed.";
    /// <summary>
    /// The {0} placeholder is filled with the property name through string.Format.
    /// </summary>
    public static string Krepost_Message_CRIPropertyNotFound = "The property {0} was not found in the key/value file.";

    /// <summary>
    /// The field names spell each entry's place in the tree; for example
    /// Controls_ComboBox_ComboButton sits under Controls_ComboBox.
    /// </summary>
    public static string Krepost_ProjectBranch_Controls = "Controls";
    public static string Krepost_ProjectBranch_Controls_ComboBox = "ComboBox";
    /// <summary>
    /// The ComboBox text appears twice, once as the branch and once as a leaf under it.
    /// </summary>
    public static string Krepost_ProjectBranch_Controls_ComboBox_ComboBox = "ComboBox";
    public static string Krepost_ProjectBranch_Controls_ComboBox_ComboDropDown = "ComboDropDown";
    public static string Krepost_ProjectBranch_Controls_ComboBox_ComboButton = "ComboButton";
    public static string Krepost_ProjectBranch_Controls_ListBox = "ListBox";
    public static string Krepost_ProjectBranch_Controls_ListBox_ListView = "ListView";
    public static string Krepost_ProjectBranch_Controls_ListBox_ListViewItem = "ListViewItem";
    public static string Krepost_ProjectBranch_Controls_ListBox_TextBox = "TextBox";
    public static string Krepost_ProjectBranch_Controls_Tabs = "Tabs";
    public static string Krepost_ProjectBranch_Controls_Tabs_TabControl = "TabControl";
    public static string Krepost_ProjectBranch_Controls_Tabs_TabItem = "TabItem";
    public static string Krepost_ProjectBranch_Controls_Tabs_TabPanel = "TabPanel";
}
