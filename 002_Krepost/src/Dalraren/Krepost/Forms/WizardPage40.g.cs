using System;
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
using System.Windows.Shell;


namespace Dalraren.Krepost.Forms {
    /// <summary>
    /// WizardPage40
    /// </summary>
    public sealed partial class WizardPage40 : System.Windows.Controls.UserControl, IWizardPage {
        
        private MainWindow Ciac;
        
        public WizardPage40() {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// MoveNext
        /// </summary>
        public void MoveNext() {
            this.Ciac.Job.RemoveCompletedListener(new System.EventHandler<ProgressEventArgs>(this.Engine_Event));
            this.Ciac.Job.RemoveCompletedListener(new System.EventHandler<System.EventArgs>(this.Engine_Done));
            this.Ciac.NavigateTo(new WizardPage08());
        }
        
        public void Initialize(MainWindow ciac) {
            this.Ciac = ciac;
            this.Ciac.FormTitle = "Création du jeu de fichiers";
            this.Ciac.FormSubTitle = "Exécution en cours";
            this.Ciac.IsBackButtonEnabled = false;
            this.Ciac.IsNextButtonEnabled = false;
            this.Ciac.IsCancelButtonEnabled = true;
            this.Ciac.FormStatusMessage = System.String.Empty;
            this.Ciac.Job.outputArchive.Reset();
            this.Ciac.Job.AddCompletedListener(new System.EventHandler<ProgressEventArgs>(this.Engine_Event));
            this.Ciac.Job.AddCompletedListener(new System.EventHandler<System.EventArgs>(this.Engine_Done));
            System.Threading.ThreadStart Ts = new System.Threading.ThreadStart(this.Ciac.Job.ExportVersions);
            System.Threading.Thread T = new System.Threading.Thread(Ts);
            T.IsBackground = true;
            T.Start();
            this.LogScroller.ScrollToEnd();
        }
        
        private void Engine_Done(object sender, System.EventArgs e) {
            this.SetDoneValue(true);
        }
        
        private void SetDoneValue(bool isDone) {
            this.Ciac.IsNextButtonEnabled = isDone;
        }
        
        private void Engine_Event(object sender, ProgressEventArgs e) {
            lock (this.Ciac.Job.outputArchive) {
                this.Ciac.Job.outputArchive.PatchWith(e.Message);
            }
            this.SafeUpdateUI(this.LblProgressLine);
        }
        
        private void SafeUpdateUI(System.Windows.Controls.TextBlock textBlock) {
            if (textBlock.Dispatcher.CheckAccess() == false) {
                this.Dispatcher.Invoke(new SetTextHandler(this.SafeUpdateUI), new object[] {
                            textBlock});
                return;
            }
            try {
                textBlock.Text = this.Ciac.Job.outputArchive.GetLastMessage();
            }
            catch (System.Exception) {
            }
        }
        
        private delegate void SetEnabledHandler(bool isEnabled);
        
        private delegate void SetTextHandler(System.Windows.Controls.TextBlock textBlock);
    }
}
