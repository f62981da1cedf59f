using System.Windows;

namespace Talderia.Dorsavan.Main.Licence
{
    /// <summary>
    /// The stored licence: number, state, expiration and computers; a new licence number can be
    /// entered from here.
    /// </summary>
    public partial class LicenceInfoWindow : Window
    {
        public LicenceInfoWindow()
        {
            InitializeComponent();
            DataContext = MainWindow.LicenceManager.LicenceInfo;
        }

        private void InsertNew_Click(object sender, RoutedEventArgs e)
        {
            InsertLicenceNumberWindow window = new InsertLicenceNumberWindow();
            window.Owner = this;
            window.ShowDialog();
            DataContext = MainWindow.LicenceManager.LicenceInfo;
        }
    }
}
