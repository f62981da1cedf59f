/*
 * Shows the first licence step as a dialog that the user cannot close directly: the title-bar
 * close button is hidden on load, and every close is cancelled unless ForceClose has set the flag
 * first. SetVm connects the view model's three request callbacks to window actions. These are
 * closing the dialog, moving on to the computer-selection window with the same computer list, or
 * stopping the pop-up manager and shutting the application down.
 */
namespace Talderia.Dorsavan.Main.Licence
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.ComponentModel;

    public partial class Licence1SelectActionWindow : Window
    {
        /// <summary>
        /// Stays false until ForceClose runs, so Window_Closing cancels any other close attempt.
        /// </summary>
        bool _allowClose = false;

        public Licence1SelectActionWindow()
        {
            InitializeComponent();
        }

        public void SetVm(Licence1ViewModel vm)
        {
            vm.RequestCloseDialog = () =>
            {
                ForceClose();
            };

            vm.RequestContinue = () =>
            {
                // This window is closed before the next one is shown modally, so the selection
                // step takes its place.
                ForceClose();
                var win = new Licence2SelectComputersWindow();
                var vm2 = new Licence2Viewodel(vm.Computers);
                // The second view model reads each list's current selection through these
                // delegates, without holding a reference to the window.
                vm2.GetSelectedItems1 = () => win.list1.SelectedItems.Cast<ComputerData>().ToList();
                vm2.GetSelectedItems2 = () => win.list2.SelectedItems.Cast<ComputerData>().ToList();
                win.SetVm(vm2);
                win.ShowDialog();
            };

            vm.RequestTerminateApp = () =>
            {
                Main.MainWindow.LicenceManager.PopUpManager.Stop();
                ForceClose();
                Application.Current.Shutdown();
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
            // Only a close started through ForceClose gets past this check.
            if (_allowClose == false)
            {
                e.Cancel = true;
            }
        }
    }
}
