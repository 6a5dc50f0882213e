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
        
        private MainWindow mainWindow;
        
        public WizardPage40() {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// MoveNext
        /// </summary>
        public void MoveNext() {
            // A new delegate built from the same target and method equals the one added in
            // Initialize, so this removes it.
            this.mainWindow.Job.RemoveCompletedListener(new System.EventHandler<ProgressEventArgs>(this.Engine_Event));
            this.mainWindow.Job.RemoveCompletedListener(new System.EventHandler<System.EventArgs>(this.Engine_Done));
            this.mainWindow.NavigateTo(new WizardPage08());
        }
        
        public void Initialize(MainWindow mainWindow) {
            this.mainWindow = mainWindow;
            this.mainWindow.FormTitle = "Création du jeu de fichiers";
            this.mainWindow.FormSubTitle = "Exécution en cours";
            this.mainWindow.IsBackButtonEnabled = false;
            this.mainWindow.IsNextButtonEnabled = false;
            this.mainWindow.IsCancelButtonEnabled = true;
            this.mainWindow.FormStatusMessage = System.String.Empty;
            // The log is cleared before listeners are added and the thread starts, so lines from
            // an earlier run never show.
            this.mainWindow.Job.progressLog.Reset();
            this.mainWindow.Job.AddCompletedListener(new System.EventHandler<ProgressEventArgs>(this.Engine_Event));
            this.mainWindow.Job.AddCompletedListener(new System.EventHandler<System.EventArgs>(this.Engine_Done));
            // The export runs off the UI thread. IsBackground keeps it from holding the process
            // open once the window closes.
            System.Threading.Thread exportThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.mainWindow.Job.ExportVersions));
            exportThread.IsBackground = true;
            exportThread.Start();
            this.LogScroller.ScrollToEnd();
        }
        
        /// <summary>
        /// Next stays disabled from Initialize until the job signals that it is done.
        /// </summary>
        private void Engine_Done(object sender, System.EventArgs e) {
            this.SetDoneValue(true);
        }
        
        private void SetDoneValue(bool isDone) {
            this.mainWindow.IsNextButtonEnabled = isDone;
        }
        
        private void Engine_Event(object sender, ProgressEventArgs e) {
            // The lock serializes appends arriving from the export thread.
            lock (this.mainWindow.Job.progressLog) {
                this.mainWindow.Job.progressLog.Append(e.Message);
            }
            this.SafeUpdateUI(this.LblProgressLine);
        }
        
        private void SafeUpdateUI(System.Windows.Controls.TextBlock textBlock) {
            // When called from another thread, it re-invokes itself on the UI thread. Invoke
            // blocks the caller until the text is set.
            if (textBlock.Dispatcher.CheckAccess() == false) {
                this.Dispatcher.Invoke(new SetTextHandler(this.SafeUpdateUI), new object[] {
                            textBlock});
                return;
            }
            // A failure while reading the last message leaves the previous text in place.
            try {
                textBlock.Text = this.mainWindow.Job.progressLog.GetLastMessage();
            }
            catch (System.Exception) {
            }
        }
        
        private delegate void SetEnabledHandler(bool isEnabled);
        
        private delegate void SetTextHandler(System.Windows.Controls.TextBlock textBlock);
    }
}
