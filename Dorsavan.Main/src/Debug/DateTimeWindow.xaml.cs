using System;
using System.Windows;

namespace Talderia.Dorsavan.Main.Debug
{
    /// <summary>
    /// Debug: sets the time the viewer takes as now (its DateTimeProvider: the default range of the
    /// home screen, the data provider's "now" and the licence reminders), or goes back to the
    /// system clock.
    /// </summary>
    public partial class DateTimeWindow : Window
    {
        public DateTimeWindow()
        {
            InitializeComponent();
            now.Text = MainViewModel.Instance.DateTimeProvider.Now().ToString();
        }

        private void Set_Click(object sender, RoutedEventArgs e)
        {
            DateTime value;
            if (DateTime.TryParse(now.Text, out value))
            {
                MainViewModel.Instance.DateTimeProvider.Set(value);
                Close();
            }
        }

        private void SystemTime_Click(object sender, RoutedEventArgs e)
        {
            MainViewModel.Instance.DateTimeProvider.Set(null);
            Close();
        }
    }
}
