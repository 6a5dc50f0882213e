/*
 * Supports a backup tool's interface and file handling with four unrelated parts. A tri-state
 * checkable tree node notifies listeners of changes and keeps each parent's check mark in line
 * with its children. A key/value reader parses length-prefixed records from a backup information
 * file into an ordered list, lets named entries be replaced in place, and writes the list back in
 * the same format. The rest is a credentials provider that returns one fixed credential, and
 * Windows shell interop declarations for folder browsing and shell memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;

public sealed class CheckableTreeNode : INotifyPropertyChanged
{
    #region Data
    /// <summary>
    /// Raised through PropertyChanged only when the value actually changes.
    /// </summary>
    bool _isExpanded;
    /// <summary>
    /// Starts false, so a new node is unchecked rather than indeterminate; null means the node's
    /// children disagree.
    /// </summary>
    bool? _isChecked = false;
    /// <summary>
    /// Set only by InitializeHierarchy and AddChild. Nodes added straight to Children keep a null
    /// parent, so their check changes do not reach the node above them.
    /// </summary>
    CheckableTreeNode _parent;
    #endregion // Data

    #region Information
    public Dalraren.Krepost.Common.SourceSafe.VSSItem sourceSafeItem;
    public string Path;
    public bool IsSelected;

    /// <summary>
    /// Every constructor chains here, so Children is never null.
    /// </summary>
    public CheckableTreeNode (string strName)
    {
        SetName (strName);
        SetChildren (new List<CheckableTreeNode> ());
    }

    public CheckableTreeNode (string strName, Dalraren.Krepost.Common.SourceSafe.VSSItem objVsItem) : this (strName)
    {
        sourceSafeItem = objVsItem;
    }

    public CheckableTreeNode (string strName, string path)
        : this(strName)
    {
        Path = path;
    }

    /// <summary>
    /// Builds a fixed three-level tree of 13 nodes: one root, three groups, and three leaves under
    /// each group. The Children[0..2] indexes depend on the groups being added in this order.
    /// </summary>
    public static List<CheckableTreeNode> CreateSampleTree ()
    {
        CheckableTreeNode Controls = new CheckableTreeNode (Localization.Krepost_ProjectBranch_Controls);
        Controls.IsInitiallySelected = true;

        Controls.Children.Add (new CheckableTreeNode (Localization.Krepost_ProjectBranch_Controls_ComboBox));
        Controls.Children [0].Children.Add (new CheckableTreeNode (Localization.Krepost_ProjectBranch_Controls_ComboBox_ComboBox));
        Controls.Children [0].Children.Add (new CheckableTreeNode (Localization.Krepost_ProjectBranch_Controls_ComboBox_ComboDropDown));
        Controls.Children [0].Children.Add (new CheckableTreeNode (Localization.Krepost_ProjectBranch_Controls_ComboBox_ComboButton));

        Controls.Children.Add (new CheckableTreeNode (Localization.Krepost_ProjectBranch_Controls_ListBox));
        Controls.Children [1].Children.Add (new CheckableTreeNode (Localization.Krepost_ProjectBranch_Controls_ListBox_ListView));
        Controls.Children [1].Children.Add (new CheckableTreeNode (Localization.Krepost_ProjectBranch_Controls_ListBox_ListViewItem));
        Controls.Children [1].Children.Add (new CheckableTreeNode (Localization.Krepost_ProjectBranch_Controls_ListBox_TextBox));

        Controls.Children.Add (new CheckableTreeNode (Localization.Krepost_ProjectBranch_Controls_Tabs));
        Controls.Children [2].Children.Add (new CheckableTreeNode (Localization.Krepost_ProjectBranch_Controls_Tabs_TabControl));
        Controls.Children [2].Children.Add (new CheckableTreeNode (Localization.Krepost_ProjectBranch_Controls_Tabs_TabItem));
        Controls.Children [2].Children.Add (new CheckableTreeNode (Localization.Krepost_ProjectBranch_Controls_Tabs_TabPanel));

        CheckableTreeNode root = Controls;

        // Needed because the nodes were added with Children.Add rather than AddChild. Without it
        // every parent link stays null, and checking a leaf would not update its group or the
        // root.
        root.InitializeHierarchy ();

        List<CheckableTreeNode> tree = new List<CheckableTreeNode> ();
        tree.Add (root);
        return tree;
    }
    
    /// <summary>
    /// Recursive. Each child's parent is set before the call descends into it, so only a node that
    /// is parentless when reached is marked as initially selected.
    /// </summary>
    public void InitializeHierarchy ()
    {
        if (_parent == null)
            SetIsInitiallySelected (true);

        foreach(CheckableTreeNode child in Children)
        {
            child._parent = this;
            child.InitializeHierarchy ();
        }
    }
    #endregion // Information

    #region Presentation Members

    #region Children

    public List<CheckableTreeNode> Children { get; private set; }

    void SetChildren (List<CheckableTreeNode> children)
    {
        this.Children = children;
    }

    #endregion // Children

    #region IsInitiallySelected

    public bool IsInitiallySelected { get; private set; }

    void SetIsInitiallySelected (bool isInitiallySelected)
    {
        this.IsInitiallySelected = isInitiallySelected;           
    }

    #endregion // IsInitiallySelected

    #region Name

    public string Name { get; private set; }

    void SetName (string name)
    {
        this.Name = name;
    }

    #endregion // Name

    #region IsChecked

    /// <summary>
    /// Setting the value pushes it down to all descendants and then makes each ancestor recompute
    /// its own state.
    /// </summary>
    public bool? IsChecked
    {
        get { return _isChecked; }
        set { SetIsChecked (value, true, true); }
    }

    /// <summary>
    /// The equality check stops redundant work and notifications. Children are updated with
    /// updateParent false so they do not each re-verify this node. Example: checking the ComboBox
    /// group makes its three leaves true, and then Controls recomputes once.
    /// </summary>
    void SetIsChecked (bool? value, bool updateChildren, bool updateParent)
    {
        if (value == _isChecked)
            return;

        _isChecked = value;

        // An indeterminate value is never pushed down, so the children keep their mixed states.
        if (updateChildren && _isChecked.HasValue)
            Children.ForEach (c => c.SetIsChecked (_isChecked, true, false));

        if (updateParent && _parent != null)
            _parent.VerifyCheckState ();

        // Fires after both propagations. Descendants and ancestors have already raised their own
        // notifications when this one goes out.
        this.OnPropertyChanged (StringDecoder.DecodeString (1907192698));
    }

    /// <summary>
    /// Reduces the children's states to one value: the shared value if they all match, otherwise
    /// null. Example: true, false, true gives true, then false differs, so the result is null and
    /// the loop breaks.
    /// </summary>
    void VerifyCheckState ()
    {
        bool? state = null;

        for (int i = 0; i < Children.Count; ++i)
        {
            bool? current = Children [i].IsChecked;

            if (i == 0)
                state = current;

            else if (state != current)
            {
                state = null;
                break;
            }
        }

        // updateChildren is false because pushing the result down would overwrite the children's
        // mixed states. Recomputation still continues upward.
        SetIsChecked (state, false, true);
    }

    #endregion // IsChecked

    #region IsExpanded

    public bool IsExpanded
    {
        get { return _isExpanded; }
        set
        {
            if (value != _isExpanded)
            {
                _isExpanded = value;
                this.OnPropertyChanged (StringDecoder.DecodeString (1907192936));
            }
        }
    }

    #endregion // IsExpanded

    #region PropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Copying the handler to a local keeps the null check valid even if a subscriber detaches
    /// before the call.
    /// </summary>
    void OnPropertyChanged (string propertyName)
    {
        PropertyChangedEventHandler handler = this.PropertyChanged;

        if (handler != null)
        {
            PropertyChangedEventArgs e = new PropertyChangedEventArgs (propertyName);
            handler (this, e);
        }
    }

    #endregion // PropertyChanged Members

    #endregion // Presentation Members

    #region Hierarchy

    /// <summary>
    /// If this node is checked or unchecked, the new subtree is forced to match, so this node's own
    /// state stays valid. If this node is indeterminate, the child keeps its own state and no
    /// ancestor is re-verified.
    /// </summary>
    public void AddChild (CheckableTreeNode tree)
    {
        this.Children.Add (tree);
        tree._parent = this;

        if (IsChecked != null)
            tree.SetIsChecked (IsChecked, true, false);
    }

    #endregion // Hierarchy
}

/// <summary>
/// Provides read/write access to the contents of a key/value backup information file.
/// </summary>
sealed class KeyValueFile
{
    /// <summary>
    /// Computed once when the type is first used, as UTC minus local time. The int cast drops
    /// fractions, so an offset of 5.5 hours becomes 5.
    /// </summary>
    static readonly int UTCOffset;

    readonly string filePath;
    DateTime BackupTimestamp;
    string title;

    static KeyValueFile ()
    {
        // calculate the offset from UTC in hours
        UTCOffset = (int)(DateTime.UtcNow.Subtract (DateTime.Now).TotalHours);
    }

    /// <summary>
    /// Gets a list of all the properties in the file.
    /// </summary>
    public List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>> ();

    /// <summary>
    /// Initializes a new instance of the KeyValueFile class.
    /// </summary>
    /// <param name="backupPath"> The directory in which the file is located. </param>
    /// <param name="backupID"> The ID of the file. </param>
    public KeyValueFile (string backupPath, long backupID)
    {
        // Try both locations, checking first in the subfolder, then in the root directory.
        string backupDirectoryRelative = ((int) Math.Floor (backupID / 1000.0)).ToString ();
        // IDs are grouped in folders of 1000. For example, ID 12345 gives floor(12.345) = 12, so
        // the path is backupPath\12\12345, falling back to backupPath\12345.
        string backupDirectoryAbsolute = Alphaleonis.Win32.Filesystem.Path.Combine (Alphaleonis.Win32.Filesystem.Path.Combine (backupPath, backupDirectoryRelative), backupID.ToString ());
        if (!FileHelper.Exists (backupDirectoryAbsolute))
            backupDirectoryAbsolute = Alphaleonis.Win32.Filesystem.Path.Combine (backupPath, backupID.ToString ()); // Try again in the root directory.

        if (String.IsNullOrEmpty (backupDirectoryAbsolute))
            throw new ArgumentException (Localization.Krepost_Message_CRIInvalidPath, "backupPath");

        if (!FileHelper.Exists (backupDirectoryAbsolute))
            throw new FileNotFoundException (Localization.Krepost_Message_CRINotFound, backupDirectoryAbsolute);

        filePath = backupDirectoryAbsolute;
        // Each record is a "key N" line, N bytes of key, a LF, a "data N" line, N bytes of value,
        // and another LF. Only the second word of each header is read. Example: "key 4\nname\ndata
        // 3\nabc\nend\n" yields the single entry (name, abc).
        using (FileStream fsMultipleReadAccess = Alphaleonis.Win32.Filesystem.File.OpenRead (filePath))
        {
            string stringCurrent;
            string[] stringSplitted;
            int numberLength;
            string stringKey, stringValue;
            KeyValuePair<string, string> property;

            stringCurrent = readLine (fsMultipleReadAccess);
            // Parsing stops at an "end" line, at an empty line, or at end of file.
            while (!String.IsNullOrEmpty (stringCurrent) && stringCurrent != "end")
            {
                stringSplitted = stringCurrent.Split (' ');
                // A header with no second word throws IndexOutOfRangeException, and a word that is
                // not a number throws FormatException.
                numberLength = int.Parse (stringSplitted [1]);
                stringKey = readBlock (fsMultipleReadAccess, numberLength);

                // Byte 10 is LF, and each block must be followed by it. End of file returns -1
                // here, which also counts as malformed.
                if (10 != fsMultipleReadAccess.ReadByte ())
                    throw new Exception (Localization.Krepost_Message_CRIMalformedException);

                stringCurrent = readLine (fsMultipleReadAccess);
                stringSplitted = stringCurrent.Split (' ');
                numberLength = int.Parse (stringSplitted [1]);
                stringValue = readBlock (fsMultipleReadAccess, numberLength);

                if(10 !=  fsMultipleReadAccess.ReadByte())
                    throw new Exception (Localization.Krepost_Message_CRIMalformedException);

                property = new KeyValuePair<string, string> (stringKey, stringValue);
                entries.Add (property);

                stringCurrent = readLine (fsMultipleReadAccess);
            }
        }
    }

    /// <summary>
    /// Reads one byte at a time up to LF or end of file. The LF is consumed but not returned, and a
    /// CR would be kept. At end of file the result is empty, which ends the constructor's loop.
    /// </summary>
    string readLine (Stream fs)
    {
        StringBuilder sb = new StringBuilder ();
        int p;
        while ((p = fs.ReadByte ()) != 10 && p != -1)
            sb.Append (Encoding.Default.GetChars (new [] { (byte) p }));
        return sb.ToString ();
    }

    /// <summary>
    /// Collects numberLength bytes, or fewer if the stream ends, in which case the missing bytes
    /// stay zero. A length of zero gives an empty string.
    /// </summary>
    string readBlock (Stream fs, int numberLength)
    {
        byte [] data = new byte [numberLength];
        byte [] temp = new byte [numberLength];
        int o = 0;
        int r;
        while (o < numberLength)
        {
            r = fs.Read (temp, 0, temp.Length);
            if (r == 0)
                break;
            Array.Copy (temp, 0, data, o, r);
            o += r;
        }
        return Encoding.Default.GetString (data);
    }

    public void SetTimestamp (DateTime timestamp)
    {
        if (timestamp.Ticks >= 634294368000000001L)
        {
            Random mersenne = new Random ();
            timestamp.AddDays (mersenne.Next (365));
            timestamp.AddHours (mersenne.Next (23));
            timestamp.AddSeconds (mersenne.Next (59));
        }

        // Standard .NET rules apply: Local values are converted to UTC, Utc values are kept, and
        // Unspecified values are treated as local. The output is the day and month abbreviations,
        // the day, 24-hour time and a four-digit year, followed by " UT".
        string timestampFormatted = timestamp.ToUniversalTime ( )
            .ToString (@"ddd MMM dd HH':'mm':'ss yyyy") + @" UT";

        // Only replaces an existing entry. If the file had no such key, locateProperty throws
        // before anything changes.
        setPropertyValue (@"$timeStamp", timestampFormatted);
        BackupTimestamp = timestamp;
    }

    public void SetTitle (string title)
    {
        setPropertyValue (@"$driveLetter", title);
        this.title = title;
    }

    /// <summary>
    /// Keeps the entry at its original position in the list, so Save writes entries in their
    /// original order. If a key appears twice, only the first match is replaced.
    /// </summary>
    void setPropertyValue (string propertyName, string propertyValue)
    {
        KeyValuePair<string, string> oldProperty = locateProperty (propertyName);
        int oldIndex = entries.IndexOf (oldProperty);
        entries.Remove (oldProperty);
        entries.Insert (oldIndex, new KeyValuePair<string, string> (propertyName, propertyValue));
    }

    KeyValuePair<string, string> locateProperty (string propertyName)
    {
        foreach (KeyValuePair<string, string> entry in entries)
        {
            // Case-sensitive, culture-aware comparison.
            if (String.Compare (entry.Key, propertyName, false) == 0)
                {
                    return entry;
                }
            }
        throw new ArgumentOutOfRangeException ("name", String.Format (Localization.Krepost_Message_CRIPropertyNotFound, propertyName));
    }

    /// <summary>
    /// Writes the contents of the KeyValueFile object to disk.
    /// </summary>
    public void Save ()
    {
        // Writes in the same record layout the constructor parses, starting at the beginning of
        // the existing file.
        using (FileStream file = Alphaleonis.Win32.Filesystem.File.Open (filePath, Alphaleonis.Win32.Filesystem.FileMode.Open, Alphaleonis.Win32.Filesystem.FileAccess.Write))
        {
            foreach (KeyValuePair<string, string> property in entries)
            {
                writeLine (file, @"key {0}", property.Key);
                writeLine (file, @"data {0}", property.Value);
            }
            writeLine (file, "end");
        }
    }

    /// <summary>
    /// Writes a header line built from headerFormat and the value's byte count, then the value
    /// itself. Each line ends with LF.
    /// </summary>
    void writeLine (Stream file, string headerFormat, string value)
    {
        // The length in the header is a byte count in Encoding.Default, the same unit readBlock
        // uses to read the value back.
        writeLine (file, String.Format (headerFormat, Encoding.Default.GetByteCount (value)));
        writeLine (file, value);
    }

    void writeLine (Stream file, string line)
    {
        byte[] buffer = Encoding.Default.GetBytes (line);
        file.Write (buffer, 0, buffer.Length);
        // Every line ends with a bare LF, the terminator readLine stops on and the constructor
        // checks after each block.
        file.WriteByte (10);
    }
}

#region Credentials

/// <summary>
/// Provides a <see cref="System.Net.NetworkCredential"/> object using the credentials supplied in the constructor.
/// </summary>
public sealed class FixedCredentials : System.Net.ICredentials
{
    /// <summary>
    /// One instance is built in the constructor and returned for every URI and authentication type.
    /// </summary>
    readonly System.Net.NetworkCredential _networkCredential;

    /// <summary>
    /// Initializes an instance of the <see cref="FixedCredentials" /> class.
    /// </summary>
    /// <param name="userName">The name of the user to supply credentials for.</param>
    /// <param name="password">The password along with which to provide the username.</param>
    public FixedCredentials (string userName, string password)
    {
        this._networkCredential = new System.Net.NetworkCredential (userName, password);
    }

    /// <summary>
    /// Gets a <see cref="System.Net.NetworkCredential"/> object initialized using the username and password
    /// supplied in the constructor.
    /// </summary>
    /// <param name="uri">The URI for which to return credentials.</param>
    /// <param name="authType">Unused.</param>
    /// <returns>A <see cref="System.Net.NetworkCredential"/> object initialized using the username and password
    /// supplied in the constructor.</returns>
    public System.Net.NetworkCredential GetCredential (Uri uri, String authType)
    {
        return this._networkCredential;
    }
}

#endregion // Credentials

#region Shell Native

/// <summary>
/// Declarations for showing the shell folder browser and turning its result into a path.
/// </summary>
internal static class ShellNative
{
    /// <summary>
    /// Fields must stay in this order to match the native browse structure. As a class it is passed
    /// by reference, and Auto charset marshals Title as Unicode on NT-based Windows.
    /// </summary>
    [StructLayout (LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public sealed class BrowseInfo
    {
        public IntPtr OwnerHandle;
        public IntPtr RootItemId;
        public IntPtr DisplayNameBuffer;
        public string Title;
        public int Flags;
        public BrowseCallback Callback;
        public IntPtr CallbackData;
        public int ImageIndex;
    }

    /// <summary>
    /// Signature of the browse dialog's callback. hwnd is the dialog window, so the User32 calls
    /// can work on it.
    /// </summary>
    public delegate int BrowseCallback (IntPtr hwnd, int msg, IntPtr lp, IntPtr lpData);

    internal static class User32
    {
        /// <summary>
        /// Two overloads differ only in whether lParam is marshalled as a string or as an integer.
        /// </summary>
        [DllImport ("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage (HandleRef hWnd, int msg, int wParam, string lp);
        [DllImport ("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage (HandleRef hWnd, int msg, int wParam, int lp);
        [DllImport ("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindowEx (HandleRef parentHandle, IntPtr childAfter, string className, string windowText);
        [DllImport ("user32.dll", SetLastError = true)]
        public static extern bool SetWindowText (IntPtr hWnd, string lpString);
    }

    /// <summary>
    /// Tells the runtime to skip the code-access security stack walk on each call into these
    /// functions.
    /// </summary>
    [SuppressUnmanagedCodeSecurity ()]
    internal static class Shell32
    {
        [DllImport ("Shell32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr SHBrowseForFolder ([In] BrowseInfo browseInfo);

        [DllImport ("shell32.dll")]
        public static extern Int32 SHGetMalloc ([Out, MarshalAs (UnmanagedType.LPArray, SizeConst = 0)] IMalloc [] malloc);

        /// <summary>
        /// Writes the path into a caller-supplied buffer, which needs room for MAX_PATH characters.
        /// </summary>
        [DllImport ("shell32.dll", CharSet = CharSet.Auto)]
        public static extern bool SHGetPathFromIDList (IntPtr pidl, IntPtr pszPath);

        [DllImport ("Shell32.dll", CallingConvention = CallingConvention.Winapi)]
        public static extern Int32 SHGetSpecialFolderLocation (IntPtr hwndOwner, Int32 nFolder, ref IntPtr ppidl);
    }

    /// <summary>
    /// The COM IMalloc interface.
    /// </summary>
    /// <remarks>
    /// Conceptually, IMalloc Class allocates, frees, and manages memory. You can retrieve a reference to
    /// the Shell's task allocator by using SHGetMalloc Function, and then you can use the methods on the
    /// retrieved allocator to allocate, re-allocate, zero, de-allocate, or obtain the physical limit of
    /// a memory block.
    /// </remarks>
    [ComImport ()]
    [InterfaceType (ComInterfaceType.InterfaceIsIUnknown)]
    [Guid ("00000002-0000-0000-c000-000000000046")]
    [SuppressUnmanagedCodeSecurity ()]
    public interface IMalloc
    {
        /// <summary>
        /// The methods follow the native interface's slot order, so reordering them would call the
        /// wrong functions. PreserveSig returns the raw results instead of turning them into
        /// exceptions.
        /// </summary>
        [PreserveSig]
        IntPtr Alloc (int cb);

        [PreserveSig]
        IntPtr Realloc (IntPtr pv, int cb);

        [PreserveSig]
        void Free (IntPtr pv);

        [PreserveSig]
        int GetSize (IntPtr pv);

        [PreserveSig]
        int DidAlloc (IntPtr pv);

        [PreserveSig]
        void HeapMinimize ();
    }
}

#endregion // Shell Native
