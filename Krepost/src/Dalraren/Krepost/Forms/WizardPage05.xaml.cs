using System.Windows;
using System.Windows.Controls;

namespace Dalraren.Krepost.Forms
{
    public partial class WizardPage05 : UserControl, IWizardPage
    {
        private MainWindow _parent = null;
        public WizardPage05()
        {
            InitializeComponent();
        }

        public void MoveNext()
        {
            _parent.NavigateTo(new WizardPage07());
        }


        /// <summary>
        /// Back is disabled and Next runs no checks, so this page can only be left forward to
        /// WizardPage07 or by cancelling.
        /// </summary>
        public void Initialize(MainWindow parent)
        {
            _parent = parent;
            _parent.FormTitle = CLocalization.STR_Page05FormTitle;
            _parent.FormSubTitle = CLocalization.STR_Page05FormSubTitle;
            _parent.IsBackButtonEnabled = false;              
            _parent.IsNextButtonEnabled = true;              
            _parent.IsCancelButtonEnabled = true;
            _parent.FormStatusMessage = CLocalization.STR_Page01FormStatusMessage;
        }
    }
}
