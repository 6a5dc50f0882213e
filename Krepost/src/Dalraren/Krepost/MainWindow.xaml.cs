/*
 * Hosts the wizard in one window. PageHost shows a single IWizardPage at a time, and the header
 * text, status text and button states are bindable properties that each page sets in its
 * Initialize. NavigateTo pushes a page onto a history stack, shows it and initializes it. Back
 * pops the current page and initializes again the page now on top. Next hands control to the
 * current page's MoveNext, which chooses what comes next. The constructor wires the buttons and
 * shows a modal splash screen, and Window_Loaded binds the window to itself and opens the first
 * page.
 */
using Dalraren.Krepost.Forms;

#pragma warning disable 1591

namespace Dalraren.Krepost {
    using System;
    
    
    
    /// <summary>
    /// Interaction logic for MainWindow
    /// </summary>
    public sealed partial class MainWindow : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged {
        
        public static DateTime LaunchTime;
        
        /// <summary>
        /// Pages reach the exporter only through this field, as mainWindow.Job.
        /// </summary>
        public VssExporter Job = VssExporter.GetInstance();
        
        /// <summary>
        /// Holds every page navigated to, with the current page on top. For example, after
        /// NavigateTo(A) and NavigateTo(B), Back pops B and Peek returns A.
        /// </summary>
        private System.Collections.Generic.Stack<IWizardPage> _pageHistoryStack = new System.Collections.Generic.Stack<IWizardPage>();
        
        private IWizardPage _currentWizardPage;
        
        private string _formTitle;
        
        private string _formSubTitle;
        
        private string _formStatusMessage;
        
        private bool _isBackButtonEnabled;
        
        private bool _isNextButtonEnabled;
        
        private bool _isCancelButtonEnabled;
        
        /// <summary>
        /// MainWindow
        /// </summary>
        public MainWindow() {
            this.InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(this.Window_Loaded);
            this.NextButton.Click += new System.Windows.RoutedEventHandler(this.NextButton_Click);
            this.BackButton.Click += new System.Windows.RoutedEventHandler(this.BackButton_Click);
            this.CancelButton.Click += new System.Windows.RoutedEventHandler(this.CancelButton_Click);

            SplashScreen splashScreen = new SplashScreen();
            // ShowDialog blocks the constructor until the splash is dismissed, so the wizard
            // window cannot load before that.
            splashScreen.ShowDialog();
            splashScreen.Close();
        }
        
        private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Application.Current.Shutdown();
        }
        
        private void BackButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Needs at least two entries, because after the pop Peek throws
            // InvalidOperationException on an empty stack.
            this._pageHistoryStack.Pop();
            this._currentWizardPage = this._pageHistoryStack.Peek();
            this.PageHost.Child = ((System.Windows.UIElement)(this._currentWizardPage));
            // Initialize runs again because the title, status and button states belong to the
            // window and were overwritten by the later page.
            this._currentWizardPage.Initialize(this);
        }
        
        private void NextButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Next never navigates by itself; each page's MoveNext decides, for example by calling
            // NavigateTo or by shutting down.
            this._currentWizardPage.MoveNext();
        }
        
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            // XAML bindings resolve against this window's properties, so pages update the view
            // just by setting them.
            this.DataContext = this;
            this.NavigateTo(new WizardPage05());
        }
        
        public void NavigateTo(IWizardPage newPage) {
            this._currentWizardPage = newPage;
            this._pageHistoryStack.Push(this._currentWizardPage);
            // The cast requires every IWizardPage to be a UIElement; any other implementation
            // throws InvalidCastException here.
            this.PageHost.Child = ((System.Windows.UIElement)(this._currentWizardPage));
            // Initialize runs after the page is pushed and shown, and it hands the page this
            // window for its later callbacks.
            this._currentWizardPage.Initialize(this);
        }
        
        /// <summary>
        /// Each setter raises PropertyChanged with a name that must match the property exactly, and
        /// it raises it even when the value has not changed.
        /// </summary>
        public string FormTitle {
            get {
                return this._formTitle;
            }
            set {
                this._formTitle = value;
                this.RaisePropertyChanged("FormTitle");
            }
        }
        
        public string FormSubTitle {
            get {
                return this._formSubTitle;
            }
            set {
                this._formSubTitle = value;
                this.RaisePropertyChanged("FormSubTitle");
            }
        }
        
        public string FormStatusMessage {
            get {
                return this._formStatusMessage;
            }
            set {
                this._formStatusMessage = value;
                this.RaisePropertyChanged("FormStatusMessage");
            }
        }
        
        public bool IsBackButtonEnabled {
            get {
                return this._isBackButtonEnabled;
            }
            set {
                this._isBackButtonEnabled = value;
                this.RaisePropertyChanged("IsBackButtonEnabled");
            }
        }
        
        public bool IsNextButtonEnabled {
            get {
                return this._isNextButtonEnabled;
            }
            set {
                this._isNextButtonEnabled = value;
                this.RaisePropertyChanged("IsNextButtonEnabled");
            }
        }
        
        public bool IsCancelButtonEnabled {
            get {
                return this._isCancelButtonEnabled;
            }
            set {
                this._isCancelButtonEnabled = value;
                this.RaisePropertyChanged("IsCancelButtonEnabled");
            }
        }
        
        /// <summary>
        /// PropertyChanged event
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Raise the PropertyChanged event
        /// </summary>
        protected void RaisePropertyChanged(string name) {
            // With no subscribers nothing is raised; any handlers run on whatever thread called
            // the setter.
            if ((this.PropertyChanged != null)) {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
        
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e) {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marking the event handled stops WPF from processing the navigation request any
            // further.
            e.Handled = true;
        }
        
        private void OnAboutButtonClicked(object sender, System.Windows.RoutedEventArgs e) {
            About aboutForm = new About();
            // The About form is modal and blocks the wizard until it is closed.
            aboutForm.ShowDialog();
        }
        
        private void OnHelpButtonClicked(object sender, System.Windows.RoutedEventArgs e) {
            // Opens a fixed help address in an external process.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://krepost.example/SOP/install/"));
        }
    }
}
#pragma warning restore 1591
