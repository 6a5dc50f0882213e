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
        
        private MainWindow Ciac;
        
        public WizardPage50() {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// MoveNext
        /// </summary>
        public void MoveNext() {
            if ((Alphaleonis.Win32.Filesystem.File.Exists(this.TxtSourcePath.Text) == false)) {
                this.LblPathError.Text = "Executable Subversion non trouvé à l\'emplacement spécifié";
                return;
            }
            if (this.TxtSourcePath.Text.StartsWith(@"C:\Program Files")) {
                this.LblPathError.Text = "Les chemins d\'accès des exécutables ne peuvent pas débuter par \"C:\\Program Files\"";
                return;
            }
            this.LblPathError.Text = "";
            this.LblStatus.Text = "Configurer Subversion";
            string sourcePath = this.TxtSourcePath.Text.Trim();
            string label = this.TxtLabel.Text.Trim();
            string note = this.TxtNote.Text.Trim();
            this.Ciac.Job.isActive = this.ChkOpenAfter.IsChecked.Value;
            this.Ciac.Job.targetPath = Alphaleonis.Win32.Filesystem.Path.Combine(this.Ciac.Job.GetOutputDirectory(), "ciacgui17951").Trim();
            try {
                this.Ciac.Job.ConfigureLabelJob(sourcePath, label, note, this.Ciac.Job.targetPath);
            }
            catch (System.Exception exc) {
                this.LblPathError.Text = "Erreur lors de la configuration du client Subversion";
                this.LblStatus.Text = "";
                System.Windows.MessageBox.Show(exc.Message);
                return;
            }
            this.Ciac.NavigateTo(new WizardPage60());
        }
        
        public void Initialize(MainWindow ciac) {
            this.Ciac = ciac;
            this.Ciac.FormTitle = "Configuration de Subversion";
            this.Ciac.FormSubTitle = "Assurez-vous que Subversion fonctionne avant de continuer.";
            this.Ciac.IsBackButtonEnabled = true;
            this.Ciac.IsNextButtonEnabled = true;
            this.Ciac.IsCancelButtonEnabled = true;
            this.Ciac.FormStatusMessage = "Spécifiez les principaux paramètres de fonctionnement.";
            this.TxtWorkingFolder.Text = this.Ciac.Job.GetOutputDirectory();
            this.BtnBrowse.Focus();
            this.LblStatus.Text = System.String.Empty;
            this.LblPathError.Text = System.String.Empty;
            this.UpdateFormStatus();
        }
        
        private void TxtSourcePath_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            this.UpdateFormStatus();
            if (Alphaleonis.Win32.Filesystem.File.Exists(this.TxtSourcePath.Text)) {
                this.TxtLabel.IsEnabled = true;
                this.TxtNote.IsEnabled = true;
                this.TxtLabel.Focus();
                return;
            }
            this.TxtLabel.IsEnabled = false;
            this.TxtNote.IsEnabled = false;
        }
        
        private void TxtLabel_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            this.UpdateFormStatus();
        }
        
        private void TxtNote_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            this.UpdateFormStatus();
        }
        
        private void UpdateFormStatus() {
            if ((this.Ciac == null)) {
                return;
            }
            if ((System.String.IsNullOrEmpty(this.TxtSourcePath.Text) 
                        || (System.String.IsNullOrEmpty(this.TxtLabel.Text) == true))) {
                this.Ciac.IsNextButtonEnabled = false;
                return;
            }
            this.Ciac.IsNextButtonEnabled = true;
        }
        
        private void BtnBrowse_Click(object sender, System.Windows.RoutedEventArgs e) {
            @Microsoft.Win32.OpenFileDialog dlg = new @Microsoft.Win32.OpenFileDialog();
            string initialDirectory;
            if (System.String.IsNullOrEmpty(this.TxtSourcePath.Text)) {
                initialDirectory = System.Reflection.Assembly.GetExecutingAssembly().Location;
            }
            else {
                initialDirectory = this.TxtSourcePath.Text;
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
            dlg.RestoreDirectory = true;
            System.Nullable<bool> result = dlg.ShowDialog();
            // Process open file dialog box results
            if (((result == true) 
                        && (result.HasValue == true))) {
                this.TxtSourcePath.Text = dlg.FileName;
            }
        }
    }
}
