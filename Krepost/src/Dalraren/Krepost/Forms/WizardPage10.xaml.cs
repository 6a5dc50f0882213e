using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Alphaleonis.Win32.Filesystem;
using Microsoft.Win32;
using AlphaFS_File = Alphaleonis.Win32.Filesystem.File;

namespace Dalraren.Krepost.Forms
{
    public partial class WizardPage10 : UserControl, IWizardPage
    {
        private MainWindow _parent = null;
        public WizardPage10()
        {
            InitializeComponent();
        }

        public void Initialize(MainWindow parent)
        {
            _parent = parent;
            _parent.FormTitle = CLocalization.STR_Page10FormTitle;
            _parent.FormSubTitle = CLocalization.STR_Page10FormSubTitle;
            _parent.IsBackButtonEnabled = false;
            _parent.IsNextButtonEnabled = true;
            _parent.IsCancelButtonEnabled = true;
            _parent.FormStatusMessage = CLocalization.STR_Page01FormStatusMessage;

            this.browseButton.Focus();
            this.progressText.Text = string.Empty;
            this.errorText.Text = string.Empty;

            // Next is recomputed here because the TextChanged handlers skip that while _parent is
            // null.
            UpdateButtonStates();
        }

        /// <summary>
        /// Next is disabled on any failure and comes back only through UpdateButtonStates, that is,
        /// after a field is edited.
        /// </summary>
        public void MoveNext()
        {
            if (!AlphaFS_File.Exists(filePathTextBox.Text))
            {
                progressText.Text = string.Empty;
                errorText.Text = CLocalization.STR_Page10NoFile;
                _parent.IsNextButtonEnabled = false;
                return;
            }

            errorText.Text = string.Empty;
            progressText.Text = CLocalization.STR_Page10PleaseWait;

            // The values go to the job in order path, userTextBox, passwordTextBox, each
            // trimmed.
            string iniPath = filePathTextBox.Text.Trim();
            string userName = userTextBox.Text.Trim();
            string password = passwordTextBox.Text.Trim();

            try
            {
                _parent.Job.Connect(iniPath, userName, password);
            }
            catch (Exception ex)
            {
                // Any failure from the job keeps the page open and shows its raw message.
                progressText.Text = string.Empty;
                errorText.Text = CLocalization.STR_WizardPage10_VSSInitializeError;

                _parent.IsNextButtonEnabled = false;

                MessageBox.Show(ex.Message);

                return;
            }

            _parent.NavigateTo(new WizardPage20());
        }

        private void filePathTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateButtonStates();

            // The credential boxes open only once the path names an existing file, and focus moves
            // to userTextBox each time that holds.
            if (AlphaFS_File.Exists(filePathTextBox.Text))
            {
                userTextBox.IsEnabled = true;
                passwordTextBox.IsEnabled = true;

                userTextBox.Focus();
            }
            else
            {
                userTextBox.IsEnabled = false;
                passwordTextBox.IsEnabled = false;
            }
        }

        private void userTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateButtonStates();
        }

        private void passwordTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateButtonStates();
        }

        private void UpdateButtonStates()
        {
            // The TextChanged handlers can fire before Initialize assigns _parent.
            if (_parent == null) return;

            // passwordTextBox may stay empty; only the path and userTextBox are required.
            if (String.IsNullOrEmpty(filePathTextBox.Text) || String.IsNullOrEmpty(userTextBox.Text))
            {
                _parent.IsNextButtonEnabled = false;
                resetButton.IsEnabled = false;
            }
            else
            {
                _parent.IsNextButtonEnabled = true;

                // The lower-cased comparison means any casing of CSSHelper.VSS_USER_ADMIN enables
                // resetButton; clearing the path or the user disables it again.
                if (userTextBox.Text.ToLower() == CSSHelper.VSS_USER_ADMIN)
                {
                    resetButton.IsEnabled = true;
                }
            }
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();

            string initialPath = string.Empty;
            if (String.IsNullOrEmpty(filePathTextBox.Text))
            {
                try
                {
                    initialPath = new FileInfo(Assembly.GetExecutingAssembly().Location).Directory.FullName;
                }
                catch (Exception)
                {                    
                }
            }
            else
            {
                initialPath = filePathTextBox.Text;
                // Keeps the folder part, e.g. "C:\VSS\srcsafe.ini" gives "C:\VSS"; text without a
                // backslash is used whole.
                if (initialPath.Contains(@"\"))
                {
                    initialPath = initialPath.Substring(0, initialPath.LastIndexOf(@"\"));
                }
            }

            // A start folder that does not exist is not passed on, so the dialog opens at its own
            // default.
            if (System.IO.Directory.Exists(initialPath))
            {
                dlg.InitialDirectory = initialPath;
            }
            dlg.Title = CLocalization.STR_Page10TitleSrcSafeIni;

            dlg.Multiselect = false;

            dlg.Filter = CSSHelper.VSS_FILTER;
            dlg.FilterIndex = 1;
            dlg.CheckFileExists = true;
            dlg.RestoreDirectory = true;

            bool? userClickedOK = dlg.ShowDialog();
            if (userClickedOK == true)
            {
                filePathTextBox.Text = dlg.FileName;
            }
        }

        private void btnClearSRCSAFE_Click(object sender, RoutedEventArgs e)
        {
            FileInfo iniFile = new FileInfo(filePathTextBox.Text);
            // The file removed is CSSHelper.VSS_SRCSAFE_INIFILE in the same folder as the chosen
            // file.
            FileInfo adminIniFile = new FileInfo(System.IO.Path.Combine(iniFile.Directory.FullName, CSSHelper.VSS_SRCSAFE_INIFILE));

            // If it is absent the button does nothing and shows no message.
            if (adminIniFile.Exists)
            {
                Logger.DeleteFile(adminIniFile.FullName);

                MessageBox.Show (CSSHelper.VSS_SRCSAFE_DELETED + adminIniFile.FullName
                    , CSSHelper.VSS_SRCSAFE_VALIDATE
                    , MessageBoxButton.OK, MessageBoxImage.Information);

                passwordTextBox.Text = string.Empty;
                UpdateButtonStates();
            }
        }
    }
}
