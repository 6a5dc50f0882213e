/*
 * The wizard's last step. Initialize turns off Back and Cancel, turns on Next and gives it new
 * text, so Next is the only way out, and its MoveNext shuts down the application. Hyperlinks on
 * the page open their target URI in an external process.
 */
#pragma warning disable 1591

namespace Dalraren.Krepost.Forms {
    
    
    /// <summary>
    /// WizardPage99
    /// </summary>
    public sealed partial class WizardPage99 : System.Windows.Controls.UserControl, IWizardPage {
        
        private MainWindow mainWindow;
        
        /// <summary>
        /// WizardPage99
        /// </summary>
        public WizardPage99() {
            this.InitializeComponent();
        }
        
        public void MoveNext() {
            System.Windows.Application.Current.Shutdown();
        }
        
        public void Initialize(MainWindow mainWindow) {
            this.mainWindow = mainWindow;
            // Title, subtitle, status and button text are set on the window itself, so they stay
            // shown for as long as this page is current.
            this.mainWindow.FormTitle = StringDecoder.DecodeString(1907194110);
            this.mainWindow.FormSubTitle = StringDecoder.DecodeString(1907194048);
            this.mainWindow.IsBackButtonEnabled = false;
            this.mainWindow.IsNextButtonEnabled = true;
            this.mainWindow.IsCancelButtonEnabled = false;
            this.mainWindow.FormStatusMessage = StringDecoder.DecodeString(1907193892);
            this.mainWindow.NextButton.Content = StringDecoder.DecodeString(1907193856);
        }
        
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e) {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marking the event handled stops WPF from processing the navigation request any
            // further.
            e.Handled = true;
        }
    }
}
#pragma warning restore 1591
