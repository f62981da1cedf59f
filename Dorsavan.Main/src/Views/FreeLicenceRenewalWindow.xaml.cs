using System.Windows;

namespace Talderia.Dorsavan.Main.Views
{
    /// <summary>
    /// Renewal of the free licence: the e-mail to send the renewal to, or another licence number.
    /// </summary>
    public partial class FreeLicenceRenewalWindow : Window
    {
        public FreeLicenceRenewalWindow()
        {
            InitializeComponent();
            licence.DataContext = MainWindow.LicenceManager.LicenceInfo;
        }
    }
}
