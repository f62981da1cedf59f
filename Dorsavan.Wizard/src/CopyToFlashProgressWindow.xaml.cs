using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;

namespace Talderia.Dorsavan.Wizard
{
    /// <summary>
    /// Copies the client installation to the flash disk while it shows; it closes when the copy
    /// is done.
    /// </summary>
    public partial class CopyToFlashProgressWindow : Window
    {
        private readonly string _source;
        private readonly string _target;
        private bool _allowClose;

        public bool Succeeded { get; private set; }

        public CopyToFlashProgressWindow(string source, string target)
        {
            InitializeComponent();
            _source = source;
            _target = target;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Step5ViewModel.CopyFolder(_source, _target);
                    Succeeded = true;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                }
                Dispatcher.Invoke(new Action(() =>
                {
                    _allowClose = true;
                    Close();
                }));
            });
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!_allowClose)
            {
                e.Cancel = true;
            }
        }
    }
}
