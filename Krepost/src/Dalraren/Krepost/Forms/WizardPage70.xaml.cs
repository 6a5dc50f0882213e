/*
 * Runs the export as one wizard step and shows its progress. Initialize stores the host window,
 * sets the header, turns off Back and Next, empties the shared progress log, subscribes two
 * handlers to the job and then starts the export on a worker thread. Each progress message is
 * appended to the log under a lock, and the newest message is shown in StatusText through the
 * dispatcher. The finish handler turns on Next, and MoveNext then opens the closing page.
 */
#pragma warning disable 1591

namespace Dalraren.Krepost.Forms {
    
    
    /// <summary>
    /// WizardPage70
    /// </summary>
    public sealed partial class WizardPage70 : System.Windows.Controls.UserControl, IWizardPage {
        
        /// <summary>
        /// Assigned only in Initialize, so MoveNext and the job handlers rely on NavigateTo having
        /// run Initialize first.
        /// </summary>
        private MainWindow mainWindow;
        
        /// <summary>
        /// WizardPage70
        /// </summary>
        public WizardPage70() {
            this.InitializeComponent();
        }
        
        public void MoveNext() {
            this.mainWindow.NavigateTo(new WizardPage99());
        }
        
        public void Initialize(MainWindow mainWindow) {
            this.mainWindow = mainWindow;
            mainWindow.FormTitle = StringDecoder.DecodeString(1907193926);
            mainWindow.FormSubTitle = StringDecoder.DecodeString(1907194280);
            mainWindow.IsBackButtonEnabled = false;
            mainWindow.IsNextButtonEnabled = false;
            mainWindow.IsCancelButtonEnabled = true;
            mainWindow.FormStatusMessage = string.Empty;
            // The log is emptied before the handlers are added and the thread starts, so it holds
            // only this run's messages.
            mainWindow.Job.progressLog.Reset();
            mainWindow.Job.AddCheckoutCompletedListener(new System.EventHandler<ProgressEventArgs>(this.Job_MessagesChanged));
            mainWindow.Job.AddCheckoutCompletedListener(new System.EventHandler<System.EventArgs>(this.Job_Finished));
            // With IsBackground set, the export thread does not keep the process alive once the
            // application shuts down, for example after Cancel.
            System.Threading.Thread importThread = new System.Threading.Thread(new System.Threading.ThreadStart(mainWindow.Job.ExportLabels));
            importThread.IsBackground = true;
            importThread.Start();
            this.ContentScroller.ScrollToEnd();
        }

        private void Job_Finished(object sender, System.EventArgs e) {
            this.SetNextButtonState(true);
        }

        private void Job_MessagesChanged(object sender, ProgressEventArgs e) {
            // The lock on the shared log object keeps appends from separate callers from running
            // at the same time.
            lock (this.mainWindow.Job.progressLog) {
                this.mainWindow.Job.progressLog.Append(e.Message);
            }
            this.SetBlockText(this.StatusText);
        }

        private void SetNextButtonState(bool state) {
            this.mainWindow.IsNextButtonEnabled = state;
        }

        private void SetBlockText(System.Windows.Controls.TextBlock textBlock) {
            // Off the UI thread, the method calls itself again synchronously on the dispatcher
            // with the same TextBlock and returns; that second pass does the assignment.
            if (!textBlock.Dispatcher.CheckAccess()) {
                this.Dispatcher.Invoke(new SetTextBlockDelegate(this.SetBlockText), new object[] {
                            textBlock});
                return;
            }
            // An exception while reading or setting the last message leaves the text as it was.
            try {
                textBlock.Text = this.mainWindow.Job.progressLog.GetLastMessage();
            }
            catch (System.Exception) {
            }
        }

        private delegate void SetTextBlockDelegate(System.Windows.Controls.TextBlock textBlock);
    }
}
#pragma warning restore 1591
