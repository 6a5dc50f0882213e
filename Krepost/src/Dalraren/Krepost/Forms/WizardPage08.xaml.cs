using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Diagnostics;
using Alphaleonis.Win32.Filesystem;
using AlphaFS_Directory = Alphaleonis.Win32.Filesystem.Directory;

namespace Dalraren.Krepost.Forms
{
    public partial class WizardPage08 : UserControl, IWizardPage
    {
        private MainWindow _parent = null;
        private FileInfo[] _packageFiles = null;
        public WizardPage08()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on entry and again after deletion. With no matching files it forwards straight to
        /// WizardPage10, so this page stays only while backups exist.
        /// </summary>
        public void Initialize(MainWindow parent)
        {
            _parent = parent;
            _parent.FormTitle = CLocalization.STR_Page09FormTitle;
            _parent.FormSubTitle = CLocalization.STR_Page09FormSubTitle;
            _parent.IsBackButtonEnabled = false;
            _parent.IsNextButtonEnabled = true;
            _parent.IsCancelButtonEnabled = true;
            _parent.FormStatusMessage = CLocalization.STR_Page09FormStatusMessage;

            this.learnMoreLink.NavigateUri = new Uri(_parent.Job.GetOutputDirectory());
            this.summaryText.Text = string.Empty;
            this.detailText.Text = string.Empty;

            this._parent.Job.LoadLastRunTime();

            // WizardPage07 only stores folders that existed when Next was pressed, so a missing
            // folder here is raised as an exception rather than a warning.
            if (!AlphaFS_Directory.Exists(_parent.Job.GetOutputDirectory()))
            {
                throw new Exception(CConstants.FILE_ARCHIVE_NODIR);
            }
            DirectoryInfo info = new DirectoryInfo(_parent.Job.GetOutputDirectory());
            // Only the top folder is searched for the CConstants.VSS_NAME_ARCHIVE pattern; the
            // list is kept for the delete button.
            _packageFiles = info.GetFiles(CConstants.VSS_NAME_ARCHIVE);

            if (_packageFiles.Count() > 0)
            {
                this.countText.Text = _packageFiles.Count().ToString();
            }
            else
            {
                _parent.NavigateTo(new WizardPage10());
            }
        }

        public void MoveNext()
        {
            _parent.NavigateTo(new WizardPage50());
        }

        private void skipButton_Click(object sender, RoutedEventArgs e)
        {
            _parent.NavigateTo(new WizardPage10());
        }

        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show(string.Format(CConstants.COMMON_BACKUP_DELETE
                , _packageFiles.Count()),
                CLocalization.STR_Page09TDeleteCaption,
                MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No);

            if (result == MessageBoxResult.Yes)
            {
                foreach (FileInfo fi in _packageFiles)
                {
                    fi.Delete();
                }

                // Rescans after deleting; with the files gone this normally forwards to
                // WizardPage10.
                this.Initialize(_parent);
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the archive folder in the shell; marking the event handled keeps WPF from
            // navigating itself.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

    }
}
