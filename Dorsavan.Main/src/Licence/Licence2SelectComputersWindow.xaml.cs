/*
 * Shows the second licence step, where computers are chosen for removal. Like the first step, it
 * hides the close button and refuses to close until ForceClose is called. SetVm gives the view
 * model callbacks to close, shut the application down, ask for confirmation in a modal third
 * window, and open and later close a modal progress window.
 */
namespace Talderia.Dorsavan.Main.Licence
{
    using System.Windows;
    using System.Windows.Controls;
    using System.ComponentModel;

    public partial class Licence2SelectComputersWindow : Window
    {
        bool _allowClose = false;

        public Licence2SelectComputersWindow()
        {
            InitializeComponent();
        }

        public void SetVm(Licence2Viewodel vm)
        {
            vm.RequestClose = () =>
            {
                ForceClose();
            };

            vm.RequestTerminateApp = () =>
            {
                Main.MainWindow.LicenceManager.PopUpManager.Stop();
                ForceClose();
                Application.Current.Shutdown();
            };

            vm.RequestShowDialog3 = () =>
            {
                // This window stays disabled after an accepted confirmation, and is re-enabled
                // only when the user declines.
                this.IsEnabled = false;
                Licence3RemoveConfirmWindow win3 = new Licence3RemoveConfirmWindow();
                win3.Owner = this;
                var dr = win3.ShowDialog();
                // A null dialog result, for example from closing without setting it, counts as
                // declining.
                bool accept = dr.HasValue && dr.Value == true;
                if (accept == false)
                {
                    this.IsEnabled = true;
                }
                return accept;
            };

            // Captured by both progress callbacks, so the closing callback can reach the window
            // that the opening callback created.
            Licence4ProgressWindow win4 = null;

            vm.RequestShowDialog4 = () =>
            {
                win4 = new Licence4ProgressWindow();
                win4.Owner = this;
                win4.ShowDialog();
            };

            vm.RequestCloseDialog4 = () =>
            {
                // Polls every 100 ms until RequestShowDialog4 has created the progress window. The
                // caller must therefore not be the thread blocked in that ShowDialog, and it keeps
                // waiting if the window is never shown.
                while (win4 == null)
                {
                    System.Threading.Thread.Sleep(100);
                }

                win4.ForceClose();
            };

            this.DataContext = vm;
        }

        public void ForceClose()
        {
            _allowClose = true;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Native.HideCloseButton(this);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (_allowClose == false)
            {
                e.Cancel = true;
            }
        }
    }
}
