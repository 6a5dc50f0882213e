/*
 * Wraps the shell's SHBrowseForFolder dialog as a WinForms CommonDialog. The option setters only
 * store fields. RunDialog turns them into BIF flags in _dialogMode, resolves a root item ID list
 * into _selection, and passes both, with the Callback delegate, to the native call. It then reads
 * the chosen path or display name back into _browseFilePath. While the dialog is open, Callback
 * preselects _browseFilePath at start; on each selection change it enables or disables OK and
 * copies the path to the edit box and status text. The two factory methods switch the dialog to
 * printer or computer browsing, where results are display names, not file-system paths.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Forms;

public sealed class FolderPickerDialog : CommonDialog
{
    /// <summary>
    /// Callback handles only INITIALIZED and SELCHANGED; the other three are messages sent back to
    /// the dialog window. 1124, 1125 and 1127 are WM_USER (1024) plus 100, 101 and 103.
    /// </summary>
    private const int BFFM_INITIALIZED = 1;
    private const int BFFM_SELCHANGED = 2;
    private const int BFFM_SETSTATUSTEXTA = 1124;
    private const int BFFM_ENABLEOK = 1125;
    private const int BFFM_SETSELECTIONW = 1127;

    /// <summary>
    /// Flag bits for BrowseInfo.Flags, combined into _dialogMode. USENEWUI (0x50) is EDITBOX (0x10)
    /// plus NEWDIALOGSTYLE (0x40), so setting it turns on both bits whatever _showEditBox and
    /// _newDialogStyle say.
    /// </summary>
    private const int BIF_DONTGOBELOWDOMAIN = 0x0002;
    private const int BIF_STATUSTEXT = 0x0004;
    private const int BIF_EDITBOX = 0x0010;
    private const int BIF_NEWDIALOGSTYLE = 0x0040;
    private const int BIF_USENEWUI = 0x0050;
    private const int BIF_NONEWFOLDERBUTTON = 0x0200;
    private const int BIF_BROWSEFORCOMPUTER = 0x1000;
    private const int BIF_BROWSEFORPRINTER = 0x2000;
    private const int BIF_BROWSEINCLUDEFILES = 0x4000;

    /// <summary>
    /// Shell special-folder IDs used as the roots for printer and computer browsing.
    /// </summary>
    private const int CSIDL_PRINTERS = 4;
    private const int CSIDL_NETWORK = 18;

    // Methods
    public FolderPickerDialog() 
    {
        // Reset does not touch _dialogMode, _selectOnInit or _useNewUi. RunDialog clears the
        // option flags it sets before setting them again, so later runs follow the options.
        this.Reset();
    }
    
    public void AddHelpRequestHandler(EventHandler value) 
    {
        this.HelpRequest += value;
    }

    public void RemoveHelpRequestHandler(EventHandler value) 
    {
        this.HelpRequest -= value;
    }

    public static FolderPickerDialog CreateNewStylePicker() 
    {
        FolderPickerDialog dialog = new FolderPickerDialog();
        dialog.ConfigurePrinterBrowsing();
        return dialog;
    }

    public static FolderPickerDialog CreateLegacyPicker() 
    {
        FolderPickerDialog dialog = new FolderPickerDialog();
        dialog.ConfigureComputerBrowsing();
        return dialog;
    }

    /// <summary>
    /// Adds the printer-browse bit, roots the dialog at the printers folder and hides the
    /// new-folder button and edit box.
    /// </summary>
    private void ConfigurePrinterBrowsing() 
    {
        // Uses += rather than |=. This runs once, right after the constructor, while _dialogMode
        // is still zero.
        this._dialogMode += BIF_BROWSEFORPRINTER;
        this.SetDescription("Рабочий стол");
        ShellNative.Shell32.SHGetSpecialFolderLocation(IntPtr.Zero, CSIDL_PRINTERS, ref this._selection);
        this.SetShowNewFolderButton(false);
        this.SetShowEditBox(false);
    }

    /// <summary>
    /// Same as ConfigurePrinterBrowsing, but for computers, rooted at the network folder.
    /// </summary>
    private void ConfigureComputerBrowsing()
    {
        this._dialogMode += BIF_BROWSEFORCOMPUTER;
        this.SetDescription("Рабочий стол");
        ShellNative.Shell32.SHGetSpecialFolderLocation(IntPtr.Zero, CSIDL_NETWORK, ref this._selection);
        this.SetShowNewFolderButton(false);
        this.SetShowEditBox(false);
    }

    /// <summary>
    /// The shell calls this on the dialog's thread while SHBrowseForFolder runs. It reads the
    /// option fields and the _dialogMode that RunDialog set just before. It keeps _editHandle from
    /// INITIALIZED for later SELCHANGED messages, and returns 0 for every message.
    /// </summary>
    private int Callback(IntPtr hwnd, int msg, IntPtr lParam, IntPtr lpData)
    {
        switch (msg)
        {
            case BFFM_INITIALIZED:
                if (_browseFilePath.Length != 0)
                {
                    // wParam 1 tells the dialog that lParam is a path string, not an item ID list,
                    // so the saved path is preselected.
                    ShellNative.User32.SendMessage(new HandleRef(null, hwnd), BFFM_SETSELECTIONW, 1, _browseFilePath);
                    if (_showEditBox && _selectOnInit)
                    {
                        // Looks up the edit box as a direct child of the dialog window by class
                        // name. The handle is kept so SELCHANGED can keep the box in step, and
                        // SELCHANGED checks that it is non-zero.
                        _editHandle = ShellNative.User32.FindWindowEx(new HandleRef(null, hwnd), IntPtr.Zero, StringDecoder.DecodeString(1907192769), null);
                        ShellNative.User32.SetWindowText(_editHandle, _browseFilePath);
                    }
                }
                break;
            case BFFM_SELCHANGED:
                // For SELCHANGED, lParam is the item ID list of the newly selected item.
                IntPtr itemId = lParam;
                if (itemId != IntPtr.Zero)
                {
                    // Printer and computer items have no path, so OK is always enabled in these
                    // modes.
                    if ((_dialogMode & BIF_BROWSEFORPRINTER) == BIF_BROWSEFORPRINTER ||
                        (_dialogMode & BIF_BROWSEFORCOMPUTER) == BIF_BROWSEFORCOMPUTER)
                        ShellNative.User32.SendMessage(new HandleRef(null, hwnd), BFFM_ENABLEOK, 0, 1);
                    else
                    {
                        // MAX_PATH characters, for example 260 × 2 = 520 bytes where the system
                        // character size is 2. The buffer is freed before any window text is sent,
                        // because the path is already copied into a managed string.
                        IntPtr pathBuffer = Marshal.AllocHGlobal(MAX_PATH * Marshal.SystemDefaultCharSize);
                        bool retVal = ShellNative.Shell32.SHGetPathFromIDList(itemId, pathBuffer);
                        string folderPath = retVal ? Marshal.PtrToStringAuto(pathBuffer) : null;
                        Marshal.FreeHGlobal(pathBuffer);
                        // OK is enabled only when the item resolves to a file-system path, so
                        // virtual folders without one cannot be chosen.
                        ShellNative.User32.SendMessage(new HandleRef(null, hwnd), BFFM_ENABLEOK, 0, retVal ? 1 : 0);
                        if (retVal && !string.IsNullOrEmpty(folderPath))
                        {
                            if (_showEditBox && _selectOnInit && _editHandle != IntPtr.Zero)
                            {
                                ShellNative.User32.SetWindowText(_editHandle, folderPath);
                            }
                            if ((_dialogMode & BIF_STATUSTEXT) == BIF_STATUSTEXT)
                            {
                                ShellNative.User32.SendMessage(new HandleRef(null, hwnd), BFFM_SETSTATUSTEXTA, 0, folderPath);
                            }
                        }
                    }
                }
                break;
        }
        return 0;
    }

    /// <summary>
    /// SHGetMalloc fills a one-element array with the shell's allocator. RunDialog uses it to free
    /// the item ID lists the shell allocated.
    /// </summary>
    private static ShellNative.IMalloc GetSHMalloc()
    {
        ShellNative.IMalloc[] malloc = new ShellNative.IMalloc[1];
        ShellNative.Shell32.SHGetMalloc(malloc);
        return malloc[0];
    }

    /// <summary>
    /// Restores defaults for the shown options and clears the path, its permission flag, the edit
    /// handle and the root pidl. On a dialog from a factory method this turns the new-folder button
    /// and edit box back on, while the printer or computer bit in _dialogMode stays.
    /// </summary>
    public override void Reset()
    {
        _rootFolder = Environment.SpecialFolder.Desktop;
        _description = string.Empty;
        _browseFilePath = string.Empty;
        _restoreRequested = false;
        _showNewFolderButton = true;
        _showEditBox = true;
        _newDialogStyle = true;
        _includeFiles = false;
        this._editHandle = IntPtr.Zero;
        this._selection = IntPtr.Zero;
    }

    /// <summary>
    /// Returns true only when an item was chosen. The steps run in order: resolve the root pidl,
    /// rebuild the flags, check the apartment, allocate buffers, call SHBrowseForFolder, read the
    /// result, then free everything in finally.
    /// </summary>
    protected override bool RunDialog(IntPtr hwndOwner)
    {
        bool result = false;
        if (_selection == IntPtr.Zero)
        {
            // Printer and computer modes root again at their own folder; otherwise falls back to
            // the desktop (CSIDL 0) and throws if that also fails.
            int rootFolder = (_dialogMode & BIF_BROWSEFORPRINTER) == BIF_BROWSEFORPRINTER ? CSIDL_PRINTERS
                : (_dialogMode & BIF_BROWSEFORCOMPUTER) == BIF_BROWSEFORCOMPUTER ? CSIDL_NETWORK : (int)_rootFolder;
            ShellNative.Shell32.SHGetSpecialFolderLocation(hwndOwner, rootFolder, ref _selection);
            if (_selection == IntPtr.Zero)
            {
                ShellNative.Shell32.SHGetSpecialFolderLocation(hwndOwner, 0, ref _selection);
                if (_selection == IntPtr.Zero)
                {
                    throw new InvalidOperationException("Folder browse initialisation failed");
                }
            }
        }
        // Cleared so the callback never uses an edit control from an earlier run; INITIALIZED sets
        // it again when needed.
        this._editHandle = IntPtr.Zero;
        // The mask also covers both bits of USENEWUI, so turning _useNewUi off takes effect. The
        // printer, computer and status-text bits lie outside the mask and are kept.
        _dialogMode &= ~(BIF_BROWSEINCLUDEFILES | BIF_NEWDIALOGSTYLE | BIF_NONEWFOLDERBUTTON | BIF_EDITBOX);
        if (_includeFiles) _dialogMode |= BIF_BROWSEINCLUDEFILES;
        if (_newDialogStyle) _dialogMode |= BIF_NEWDIALOGSTYLE;
        if (!_showNewFolderButton) _dialogMode |= BIF_NONEWFOLDERBUTTON;
        if (_showEditBox) _dialogMode |= BIF_EDITBOX;
        if (_useNewUi) _dialogMode |= BIF_USENEWUI;
        // SHBrowseForFolder needs a single-threaded COM apartment. OleRequired initializes OLE on
        // this thread and returns its apartment state. The check runs only while cross-thread call
        // checking is on.
        if (Control.CheckForIllegalCrossThreadCalls && Application.OleRequired() != System.Threading.ApartmentState.STA)
        {
            throw new ThreadStateException("DebuggingModalDialog_STAThread Property Change Failed");
        }
        IntPtr pidlRet = IntPtr.Zero;
        IntPtr displayName = IntPtr.Zero;
        IntPtr pszPath = IntPtr.Zero;
        try
        {
            var browseInfo = new ShellNative.BrowseInfo();
            displayName = Marshal.AllocHGlobal(MAX_PATH * Marshal.SystemDefaultCharSize);
            pszPath = Marshal.AllocHGlobal(MAX_PATH * Marshal.SystemDefaultCharSize);
            // Held in a field during the native call so the garbage collector cannot collect the
            // delegate while the shell still calls it; finally drops it.
            this._callbackProc = new ShellNative.BrowseCallback(this.Callback);

            browseInfo.RootItemId = this._selection;
            browseInfo.OwnerHandle = hwndOwner;
            browseInfo.DisplayNameBuffer = displayName;
            browseInfo.Title = this._description;
            browseInfo.Flags = this._dialogMode;
            browseInfo.Callback = this._callbackProc;
            browseInfo.CallbackData = IntPtr.Zero;
            browseInfo.ImageIndex = 0;

            // Blocks until the user closes the dialog. Returns the chosen item's ID list, or zero
            // on cancel.
            pidlRet = ShellNative.Shell32.SHBrowseForFolder(browseInfo);

            // Printer and computer items have no file-system path, so these modes take the display
            // name instead. A cancelled dialog returns no item and leaves the path as it was.
            if (pidlRet != IntPtr.Zero
                && ((_dialogMode & BIF_BROWSEFORPRINTER) == BIF_BROWSEFORPRINTER
                || (_dialogMode & BIF_BROWSEFORCOMPUTER) == BIF_BROWSEFORCOMPUTER))
            {
                this._browseFilePath = Marshal.PtrToStringAuto(browseInfo.DisplayNameBuffer);
                result = true;
            }
            else if (pidlRet != IntPtr.Zero)
            {
                // The return value is not checked. Setting _restoreRequested makes the next
                // GetSelectedPath demand path-discovery permission for the new path.
                ShellNative.Shell32.SHGetPathFromIDList(pidlRet, pszPath);
                this._restoreRequested = true;
                this._browseFilePath = Marshal.PtrToStringAuto(pszPath);
                result = true;
            }
        }
        finally
        {
            // The root pidl is always freed and cleared. A second ShowDialog therefore resolves
            // the root again, the printers or network folder in those modes.
            ShellNative.IMalloc malloc = GetSHMalloc();
            malloc.Free(this._selection);
            this._selection = IntPtr.Zero;
            if (pidlRet != IntPtr.Zero)
            {
                malloc.Free(pidlRet);
            }
            if (pszPath != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pszPath);
            }
            if (displayName != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(displayName);
            }
            this._callbackProc = null;
        }
        return result;
    }

    public string GetDescription()
    {
        return _description;
    }

    /// <summary>
    /// Null becomes empty. The text is passed to the dialog as BrowseInfo.Title.
    /// </summary>
    public void SetDescription(string value)
    {
        _description = value == null ? string.Empty : value;
    }

    public Environment.SpecialFolder GetRootFolder()
    {
        return _rootFolder;
    }

    /// <summary>
    /// Accepts only defined SpecialFolder values. RunDialog casts the value to int and uses it as a
    /// CSIDL root, and only when neither the printer nor the computer bit is set.
    /// </summary>
    public void SetRootFolder(Environment.SpecialFolder value)
    {
        if (!Enum.IsDefined(typeof(Environment.SpecialFolder), value))
        {
            throw new InvalidEnumArgumentException(@"custom\value", (int)value, typeof(Environment.SpecialFolder));
        }
        _rootFolder = value;
    }

    public string GetSelectedPath()
    {
        // The permission demand runs once per newly set or chosen path, then the flag is cleared.
        // An empty path is returned without any demand.
        if (_browseFilePath != null && _browseFilePath.Length != 0 && _restoreRequested)
        {
            new FileIOPermission(FileIOPermissionAccess.PathDiscovery, _browseFilePath).Demand();
            _restoreRequested = false;
        }
        return _browseFilePath;
    }

    public void SetSelectedPath(string value)
    {
        // This is also the path that Callback preselects when the dialog starts. Setting it
        // re-arms the demand in GetSelectedPath.
        _browseFilePath = value == null ? string.Empty : value;
        _restoreRequested = true;
    }

    public bool GetShowNewFolderButton()
    {
        return _showNewFolderButton;
    }

    public void SetShowNewFolderButton(bool value)
    {
        _showNewFolderButton = value;
    }

    public bool GetShowEditBox()
    {
        return _showEditBox;
    }

    public void SetShowEditBox(bool value)
    {
        _showEditBox = value;
    }

    public bool GetNewDialogStyle()
    {
        return _newDialogStyle;
    }

    public void SetNewDialogStyle(bool value)
    {
        _newDialogStyle = value;
    }

    public bool GetIncludeFiles()
    {
        return _includeFiles;
    }

    public void SetIncludeFiles(bool value)
    {
        _includeFiles = value;
    }

    public bool GetSelectOnInit()
    {
        return _selectOnInit;
    }

    /// <summary>
    /// Read only by Callback: while the edit box is shown, it makes INITIALIZED and SELCHANGED copy
    /// the path into the box.
    /// </summary>
    public void SetSelectOnInit(bool value)
    {
        _selectOnInit = value;
    }

    public bool GetUseNewUi()
    {
        return _useNewUi;
    }

    public void SetUseNewUi(bool value)
    {
        _useNewUi = value;
    }

    private static readonly int MAX_PATH = 260;
    private ShellNative.BrowseCallback _callbackProc;
    private string _description;
    private Environment.SpecialFolder _rootFolder;
    private string _browseFilePath;
    private bool _restoreRequested;
    private bool _showNewFolderButton;
    private bool _showEditBox;
    private bool _useNewUi;
    private bool _includeFiles;
    /// <summary>
    /// BIF flags passed to SHBrowseForFolder. It also holds the printer or computer bit set by the
    /// factory methods, which RunDialog and Callback test.
    /// </summary>
    private int _dialogMode;
    private IntPtr _editHandle;
    /// <summary>
    /// Root item ID list for the next run. SHGetSpecialFolderLocation allocates it and RunDialog's
    /// finally frees it.
    /// </summary>
    private IntPtr _selection;
    /// <summary>
    /// Reset also sets _newDialogStyle. It leaves _selectOnInit and _useNewUi alone, so only their
    /// initial values and setters change them.
    /// </summary>
    private bool _newDialogStyle = true;
    private bool _selectOnInit = true;
}
