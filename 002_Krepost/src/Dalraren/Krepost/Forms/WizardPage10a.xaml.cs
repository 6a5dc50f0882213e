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
            LabelCheckNext();
        }

        /// <summary>
        /// Next is disabled on any failure and comes back only through LabelCheckNext, that is,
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

            // The values go to the job in order path, passwordTextBox, confirmTextBox, each
            // trimmed.
            string _libvissXexe = filePathTextBox.Text.Trim();
            string _libvissXuser = passwordTextBox.Text.Trim();
            string _libvissXpass = confirmTextBox.Text.Trim();

            try
            {
                _parent.Job.Connect(_libvissXexe, _libvissXuser, _libvissXpass);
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

        private void txtCLSeedPath_TextChanged(object sender, TextChangedEventArgs e)
        {
            LabelCheckNext();

            // The credential boxes open only once the path names an existing file, and focus moves
            // to passwordTextBox each time that holds.
            if (AlphaFS_File.Exists(filePathTextBox.Text))
            {
                passwordTextBox.IsEnabled = true;
                confirmTextBox.IsEnabled = true;

                passwordTextBox.Focus();
            }
            else
            {
                passwordTextBox.IsEnabled = false;
                confirmTextBox.IsEnabled = false;
            }
        }

        private void txtCLSeedUser_TextChanged(object sender, TextChangedEventArgs e)
        {
            LabelCheckNext();
        }

        private void txtCLSeedPass_TextChanged(object sender, TextChangedEventArgs e)
        {
            LabelCheckNext();
        }

        private void LabelCheckNext()
        {
            // The TextChanged handlers can fire before Initialize assigns _parent.
            if (_parent == null) return;

            // confirmTextBox may stay empty; only the path and passwordTextBox are required.
            if (String.IsNullOrEmpty(filePathTextBox.Text) || String.IsNullOrEmpty(passwordTextBox.Text))
            {
                _parent.IsNextButtonEnabled = false;
                resetButton.IsEnabled = false;
            }
            else
            {
                _parent.IsNextButtonEnabled = true;

                // The lower-cased comparison means any casing of CSSHelper.VSS_USER_ADMIN enables
                // resetButton; clearing the path or the user disables it again.
                if (passwordTextBox.Text.ToLower() == CSSHelper.VSS_USER_ADMIN)
                {
                    resetButton.IsEnabled = true;
                }
            }
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fbd = new OpenFileDialog();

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
                fbd.InitialDirectory = initialPath;
            }
            fbd.Title = CLocalization.STR_Page10TitleCLSeedEXE;

            fbd.Multiselect = false;

            fbd.Filter = CSSHelper.VSS_FILTER;
            fbd.FilterIndex = 1;
            fbd.CheckFileExists = true;
            fbd.RestoreDirectory = true;

            bool? userClickedOK = fbd.ShowDialog();
            if (userClickedOK == true)
            {
                filePathTextBox.Text = fbd.FileName;
            }
        }

        private void btnClearSRCSAFE_Click(object sender, RoutedEventArgs e)
        {
            FileInfo ii = new FileInfo(filePathTextBox.Text);
            // The file removed is CSSHelper.VSS_SRCSAFE_INIFILE in the same folder as the chosen
            // file.
            FileInfo ii2 = new FileInfo(System.IO.Path.Combine(ii.Directory.FullName, CSSHelper.VSS_SRCSAFE_INIFILE));

            // If it is absent the button does nothing and shows no message.
            if (ii2.Exists)
            {
                Logger.DeleteFile(ii2.FullName);

                MessageBox.Show (CSSHelper.VSS_SRCSAFE_DELETED + ii2.FullName
                    , CSSHelper.VSS_SRCSAFE_VALIDATE
                    , MessageBoxButton.OK, MessageBoxImage.Information);

                confirmTextBox.Text = string.Empty;
                LabelCheckNext();
            }
        }
    }
}
