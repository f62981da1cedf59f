using System.Windows;

namespace Talderia.Dorsavan.Wizard
{
    /// <summary>
    /// The configuration wizard; its view model is made here (a caller may choose the page).
    /// </summary>
    public partial class WizardWindow : Window
    {
        public WizardWindow()
        {
            InitializeComponent();

            WizardViewModel vm = new WizardViewModel();
            vm.RequestClose = () => Close();
            vm.Step5ViewModel.Owner = this;
            DataContext = vm;
        }
    }
}
