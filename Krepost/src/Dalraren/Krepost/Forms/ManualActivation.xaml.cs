using System.Windows;

namespace Dalraren.Krepost.Forms
{
    /// <summary>
    /// There is no licence store, so this window activates nothing: closing it gives no true
    /// result to the registration dialog.
    /// </summary>
    public sealed partial class ManualActivation : Window
    {
        public ManualActivation()
        {
            InitializeComponent();
        }
    }
}
