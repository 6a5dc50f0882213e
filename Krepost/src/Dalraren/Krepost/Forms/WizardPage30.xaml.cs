using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Windows.Shell;


namespace Dalraren.Krepost.Forms {
    /// <summary>
    /// WizardPage30
    /// </summary>
    public sealed partial class WizardPage30 : System.Windows.Controls.UserControl, IWizardPage {
        
        private MainWindow mainWindow;
        
        public WizardPage30() {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// MoveNext
        /// </summary>
        public void MoveNext() {
            // Patterns are split on ';' and only trailing dots are trimmed. For example
            // "obj.;*.tmp" gives "obj" and "*.tmp", "a;;b" keeps an empty entry, and "a; b" keeps
            // the leading space of " b".
            System.Collections.Generic.List<String> excludedExtensions = new System.Collections.Generic.List<String>();
            try {
                string exclExtText = this.TxtExcludePatterns.Text;
                if (exclExtText.Trim().Length > 0) {
                    string[] exclExts = exclExtText.Trim().Split(new char[] {
                                ';'});
                    for (int i = 0; (i < exclExts.Length); i = (i + 1)) {
                        excludedExtensions.Add(exclExts[i].TrimEnd(new char[] {
                                    '.'}));
                    }
                }
            }
            catch (System.Exception exc) {
                this.LblErrorText.Text = "Erreur de traitement du suffixe de fichier";
                this.LblErrorDetail.Text = "";
                return;
            }
            // Assigned even when the text is empty, so an empty box replaces earlier exclusions
            // with an empty list.
            this.mainWindow.Job.excludedPaths = excludedExtensions;
            try {
                // Each value is parsed only when its box is checked; an unchecked box leaves the
                // job's earlier value. Empty or non-numeric text throws, the catch shows an error
                // and the page stays. Fields assigned before the failure keep their new values.
                if ((this.ChkLimitStartRevision.IsChecked == true)) {
                    this.mainWindow.Job.fromVersion = System.Int64.Parse(this.TxtStartRevision.Text);
                }
                if ((this.ChkLimitEndRevision.IsChecked == true)) {
                    this.mainWindow.Job.toVersion = System.Int64.Parse(this.TxtEndRevision.Text);
                }
            }
            catch (System.Exception exc) {
                this.LblErrorText.Text = "Erreur de convertion de la taille telle qu\'elle a été spécifiée";
                this.LblErrorDetail.Text = "";
                return;
            }
            this.mainWindow.Job.updateLatest = (this.ChkAllowOverwrite.IsChecked == true);
            this.mainWindow.Job.preserveFileTimes = (this.ChkPreserveTimes.IsChecked == true);
            // One of the three options must be checked; otherwise the exception is not caught here
            // and leaves MoveNext.
            if ((this.RbRetain5Days.IsChecked == true)) {
                this.mainWindow.Job.mergeWindowDays = 5;
            }
            else if ((this.RbRetain15Days.IsChecked == true)) {
                this.mainWindow.Job.mergeWindowDays = 15;
            }
            else if ((this.RbRetain30Days.IsChecked == true)) {
                this.mainWindow.Job.mergeWindowDays = 30;
            }
            else {
                throw new System.Exception("Unknown charge code identification mode");
            }
            try {
                if ((this.ChkFilterByDate.IsChecked == true)) {
                    // SelectedDate.Value throws when no date is picked. The catch below then
                    // reports it with the size message.
                    this.mainWindow.Job.sinceDate = this.DpFromDate.SelectedDate.Value;
                }
                if ((this.ChkFilterBySize.IsChecked == true)) {
                    // The size text is parsed as a whole Int32, so "2048" gives 2048 and "1.5"
                    // fails.
                    this.mainWindow.Job.maxFileSize = System.Int32.Parse(this.TxtMaxSizeMb.Text);
                }
            }
            catch (System.Exception exc) {
                this.LblErrorText.Text = "Erreur de convertion de la taille telle qu\'elle a été spécifiée";
                this.LblErrorDetail.Text = "";
                return;
            }
            // Navigation happens only after every setting has been written to the job.
            this.mainWindow.NavigateTo(new WizardPage40());
        }
        
        public void Initialize(MainWindow mainWindow) {
            this.mainWindow = mainWindow;
            this.mainWindow.FormTitle = "Création des fichiers de conditionnement";
            this.mainWindow.FormSubTitle = "Spécifiez les critères d\'exclusion que vous souhaitez appliquer.";
            this.mainWindow.IsBackButtonEnabled = false;
            this.mainWindow.IsNextButtonEnabled = true;
            this.mainWindow.IsCancelButtonEnabled = true;
            this.mainWindow.FormStatusMessage = System.String.Empty;
        }
        
        private void ChkLimitStartRevision_Checked(object sender, System.Windows.RoutedEventArgs e) {
            this.UpdateUI();
        }
        
        private void ChkLimitEndRevision_Checked(object sender, System.Windows.RoutedEventArgs e) {
            this.UpdateUI();
        }
        
        private void ChkLimitEndRevision_Unchecked(object sender, System.Windows.RoutedEventArgs e) {
            this.UpdateUI();
        }
        
        private void ChkLimitStartRevision_Unchecked(object sender, System.Windows.RoutedEventArgs e) {
            this.UpdateUI();
        }
        
        /// <summary>
        /// Checked events can fire while InitializeComponent is still creating controls, so any of
        /// them may still be null. The range group is enabled when either limit is checked.
        /// </summary>
        private void UpdateUI() {
            if (this.GrpRevisionRange == null) {
                return;
            }
            this.GrpRevisionRange.IsEnabled = (((this.ChkLimitStartRevision != null && this.ChkLimitStartRevision.IsChecked.HasValue && this.ChkLimitStartRevision.IsChecked.Value) 
                        || (this.ChkLimitEndRevision != null && this.ChkLimitEndRevision.IsChecked.HasValue && this.ChkLimitEndRevision.IsChecked.Value)));
        }
    }
}
