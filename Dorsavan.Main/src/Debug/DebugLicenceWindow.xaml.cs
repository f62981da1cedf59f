using System.Windows;
using Licence;

namespace Talderia.Dorsavan.Main.Debug
{
    /// <summary>
    /// Debug: the licence as Licence (016) reads it, read again on request, and the licence panel
    /// and pop-up of its state.
    /// </summary>
    public partial class DebugLicenceWindow : Window
    {
        public DebugLicenceWindow()
        {
            InitializeComponent();
            ShowLicence(MainWindow.LicenceManager.LicenceInfo);
        }

        private void ShowLicence(Talderia.Dorsavan.Main.Licence.LicenceInfoModel licenceInfo)
        {
            // The fields bind to the licence info. isValid is filled in by hand because
            // LicenceUtils reports validity separately.
            DataContext = licenceInfo;
            isValid.Text = LicenceUtils.IsLicenceValidCached().ToString();
        }

        private void Reload_Click(object sender, RoutedEventArgs e)
        {
            // Reload first, so ShowLicence reads the new LicenceInfo.
            MainWindow.LicenceManager.Reload();
            ShowLicence(MainWindow.LicenceManager.LicenceInfo);
        }

        private void NotifyPanel_Click(object sender, RoutedEventArgs e)
        {
            // Reads the current LicenceInfo, not the one shown when the window opened.
            MainViewModel.Instance.LicencePanelViewModel.DisplayNotifyPanel(MainWindow.LicenceManager.LicenceInfo);
        }

        private void PopUp_Click(object sender, RoutedEventArgs e)
        {
            MainViewModel.Instance.LicencePanelViewModel.DisplayLicencePopUp(MainWindow.LicenceManager.LicenceInfo);
        }
    }
}
