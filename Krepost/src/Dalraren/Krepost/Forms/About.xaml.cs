using System.Windows;

namespace Dalraren.Krepost.Forms
{
    public sealed partial class About : Window
    {
        /// <summary>
        /// The window's content and layout come from the XAML loaded by InitializeComponent.
        /// </summary>
        public About()
        {
            InitializeComponent();
        }
    }
}
