using System;
using System.ComponentModel;
using System.Windows;

namespace Talderia.Dorsavan.Main.Licence
{
    /// <summary>
    /// Shown while the chosen computers are removed; only ForceClose closes it, from any thread.
    /// </summary>
    public partial class Licence4ProgressWindow : Window
    {
        /// <summary>
        /// Only ForceClose sets this flag, so every other close request, by the user or otherwise,
        /// is cancelled.
        /// </summary>
        bool _allowClose = false;

        public Licence4ProgressWindow()
        {
            InitializeComponent();
        }

        public void ForceClose()
        {
            // The worker thread calls this method, so the flag and Close run on the window's own
            // thread through Invoke.
            Dispatcher.Invoke(new Action(() =>
            {
                _allowClose = true;
                Close();
            }));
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
