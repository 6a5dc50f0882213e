using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Windows.Shapes;
using System.Windows.Shell;


namespace Dalraren.Krepost.Forms {
    /// <summary>
    /// WizardPage50
    /// </summary>
    public sealed partial class WizardPage50 : System.Windows.Controls.UserControl, IWizardPage {
        
        private MainWindow mainWindow;
        
        public WizardPage50() {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// MoveNext
        /// </summary>
        public void MoveNext() {
            // The existence check uses the untrimmed text, while the path stored below is trimmed.
            if ((Alphaleonis.Win32.Filesystem.File.Exists(this.TxtSvnClientPath.Text) == false)) {
                this.LblPathError.Text = "Executable Subversion non trouvé à l\'emplacement spécifié";
                return;
            }
            // StartsWith with a string is case-sensitive, so only this exact casing of the prefix
            // is refused.
            if (this.TxtSvnClientPath.Text.StartsWith(@"C:\Program Files")) {
                this.LblPathError.Text = "Les chemins d\'accès des exécutables ne peuvent pas débuter par \"C:\\Program Files\"";
                return;
            }
            this.LblPathError.Text = "";
            this.LblStatus.Text = "Configurer Subversion";
            string svnClientPath = this.TxtSvnClientPath.Text.Trim();
            string repositoryUrl = this.TxtRepositoryUrl.Text.Trim();
            string userName = this.TxtUserName.Text.Trim();
            // Value throws if the box is in the indeterminate state; the box must be true or false
            // here.
            this.mainWindow.Job.isActive = this.ChkOpenAfter.IsChecked.Value;
            // The target is a fixed subfolder of the job's output directory.
            this.mainWindow.Job.targetPath = Alphaleonis.Win32.Filesystem.Path.Combine(this.mainWindow.Job.GetOutputDirectory(), "ciacgui17951").Trim();
            try {
                // On failure the message is shown, the page stays, and no navigation happens.
                this.mainWindow.Job.ConfigureLabelJob(svnClientPath, repositoryUrl, userName, this.mainWindow.Job.targetPath);
            }
            catch (System.Exception exc) {
                this.LblPathError.Text = "Erreur lors de la configuration du client Subversion";
                this.LblStatus.Text = "";
                System.Windows.MessageBox.Show(exc.Message);
                return;
            }
            this.mainWindow.NavigateTo(new WizardPage60());
        }
        
        public void Initialize(MainWindow mainWindow) {
            this.mainWindow = mainWindow;
            this.mainWindow.FormTitle = "Configuration de Subversion";
            this.mainWindow.FormSubTitle = "Assurez-vous que Subversion fonctionne avant de continuer.";
            this.mainWindow.IsBackButtonEnabled = true;
            this.mainWindow.IsNextButtonEnabled = true;
            this.mainWindow.IsCancelButtonEnabled = true;
            this.mainWindow.FormStatusMessage = "Spécifiez les principaux paramètres de fonctionnement.";
            this.TxtWorkingFolder.Text = this.mainWindow.Job.GetOutputDirectory();
            this.BtnBrowse.Focus();
            this.LblStatus.Text = System.String.Empty;
            this.LblPathError.Text = System.String.Empty;
            this.UpdateFormStatus();
        }
        
        private void TxtSvnClientPath_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            this.UpdateFormStatus();
            // Runs on every keystroke. The URL and user fields are enabled only while the path
            // names an existing file.
            if (Alphaleonis.Win32.Filesystem.File.Exists(this.TxtSvnClientPath.Text)) {
                this.TxtRepositoryUrl.IsEnabled = true;
                this.TxtUserName.IsEnabled = true;
                this.TxtRepositoryUrl.Focus();
                return;
            }
            this.TxtRepositoryUrl.IsEnabled = false;
            this.TxtUserName.IsEnabled = false;
        }
        
        private void TxtRepositoryUrl_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            this.UpdateFormStatus();
        }
        
        private void TxtUserName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            this.UpdateFormStatus();
        }
        
        private void UpdateFormStatus() {
            // mainWindow is null until Initialize; TextChanged can fire earlier, during
            // InitializeComponent.
            if ((this.mainWindow == null)) {
                return;
            }
            // Next needs a client path and a URL. The user name may be empty, and whitespace-only
            // text passes this check.
            if ((System.String.IsNullOrEmpty(this.TxtSvnClientPath.Text) 
                        || (System.String.IsNullOrEmpty(this.TxtRepositoryUrl.Text) == true))) {
                this.mainWindow.IsNextButtonEnabled = false;
                return;
            }
            this.mainWindow.IsNextButtonEnabled = true;
        }
        
        private void BtnBrowse_Click(object sender, System.Windows.RoutedEventArgs e) {
            @Microsoft.Win32.OpenFileDialog dlg = new @Microsoft.Win32.OpenFileDialog();
            string initialDirectory;
            if (System.String.IsNullOrEmpty(this.TxtSvnClientPath.Text)) {
                // Location includes the file name, and the cut below strips it to the folder. For
                // example "D:\tools\svn\svn.exe" becomes "D:\tools\svn".
                initialDirectory = System.Reflection.Assembly.GetExecutingAssembly().Location;
            }
            else {
                initialDirectory = this.TxtSvnClientPath.Text;
            }
            int lastSeparator = initialDirectory.LastIndexOf(@"\");
            if (lastSeparator >= 0) {
                initialDirectory = initialDirectory.Substring(0, lastSeparator);
            }
            dlg.InitialDirectory = initialDirectory;
            dlg.Title = "Veuillez indiquer l\'emplacement du client Subversion (svn.exe)";
            dlg.Multiselect = false;
            dlg.Filter = "Subversion Client (SVN.exe)|svn.exe";
            dlg.FilterIndex = 1;
            dlg.CheckFileExists = true;
            // Restores the process's current directory after the dialog closes.
            dlg.RestoreDirectory = true;
            System.Nullable<bool> result = dlg.ShowDialog();
            // Process open file dialog box results
            if (((result == true) 
                        && (result.HasValue == true))) {
                this.TxtSvnClientPath.Text = dlg.FileName;
            }
        }
    }
}
