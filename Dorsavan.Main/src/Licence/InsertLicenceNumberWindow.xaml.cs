using System.Windows;

namespace Talderia.Dorsavan.Main.Licence
{
    /// <summary>
    /// Enters a new licence number; its view model (the DataContext) is made here, so callers can
    /// subscribe to AfterLicenceNumberChangeHandler before showing it.
    /// </summary>
    public partial class InsertLicenceNumberWindow : Window
    {
        public InsertLicenceNumberWindow()
        {
            InitializeComponent();

            var vm = new InsertLicenceNumberViewModel(App.DorsavanConfiguration);
            vm.RequestClose = () => Close();
            vm.RequestShowMessageBox = (title, message) => MessageBox.Show(this, message, title, MessageBoxButton.OK, MessageBoxImage.Stop);
            DataContext = vm;
        }
    }
}
