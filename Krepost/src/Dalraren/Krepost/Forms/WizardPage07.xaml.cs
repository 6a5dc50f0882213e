using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Alphaleonis.Win32.Filesystem;
using AlphaFS_Directory = Alphaleonis.Win32.Filesystem.Directory;

namespace Dalraren.Krepost.Forms
{
    public partial class WizardPage07 : UserControl, IWizardPage
    {
        private MainWindow _parent = null;
        public WizardPage07()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both checks run before anything is stored on the job, so a rejected path leaves the job
        /// unchanged and the page stays open.
        /// </summary>
        public void MoveNext()
        {
            if (!AlphaFS_Directory.Exists(pathTextBox.Text))
            {
                statusText.Text = string.Empty;
                warningText.Text = CLocalization.STR_Page08Error1;
                return;
            }

            // Folders under CConstants.ARCHIVE_BASE are refused as the source; the test is a
            // case-sensitive prefix match on the text as typed.
            if (pathTextBox.Text.StartsWith(CConstants.ARCHIVE_BASE))
            {
                statusText.Text = string.Empty;
                warningText.Text = CLocalization.STR_Page08Error2;
                return;
            }
            this._parent.Job.SetOutputDirectory(pathTextBox.Text.Trim());

            this._parent.NavigateTo(new WizardPage08());
        }


        public void Initialize(MainWindow parent)
        {
            _parent = parent;
            _parent.FormTitle = CLocalization.STR_Page07FormTitle;
            _parent.FormSubTitle = CLocalization.STR_Page07FormSubTitle;
            _parent.IsBackButtonEnabled = true;
            _parent.IsNextButtonEnabled = true;
            _parent.IsCancelButtonEnabled = true;
            _parent.FormStatusMessage = CLocalization.STR_Page01FormStatusMessage;

            this.browseButton.Focus();
            this.statusText.Text = string.Empty;
            this.warningText.Text = string.Empty;
        }

        private void btnBrowseLocal_Click(object sender, RoutedEventArgs e)
        {
            string initialPath = Assembly.GetExecutingAssembly().Location;
            // Cuts the file name off the executable path, leaving its folder as the default start
            // point.
            initialPath = initialPath.Substring(0, initialPath.LastIndexOf(@"\"));

            // A typed folder that exists wins over that default; trailing backslashes are dropped,
            // e.g. "C:\Data\\" becomes "C:\Data".
            if (AlphaFS_Directory.Exists(pathTextBox.Text))
            {
                initialPath = pathTextBox.Text.TrimEnd(new char[] { '\\' });
            }

            FolderPickerDialog fbd = new FolderPickerDialog();
            fbd.SetDescription(CConstants.COMMON_SOURCE_FOLDER);
            fbd.SetShowNewFolderButton(true);
            fbd.SetShowEditBox(true);
            fbd.SetSelectedPath(initialPath);
            fbd.SetSelectOnInit(true);
            fbd.SetRootFolder(Environment.SpecialFolder.MyComputer);

            System.Windows.Forms.DialogResult result = fbd.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                pathTextBox.Text = fbd.GetSelectedPath();
            }
        }

        private void txtLocalArchives_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Editing the path clears a stale warning; the status line is left as it was.
            this.warningText.Text = string.Empty;
        }
    }
}
