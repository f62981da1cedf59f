using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace Talderia.Dorsavan.Main.ViewModels
{
    /// <summary>
    /// View model of ReportsWindow: writes the report of what the main window shows (HTML and PDF,
    /// MainViewModel.GenerateReport) and closes.
    /// </summary>
    public class ReportsViewModel : ViewModelBase
    {
        public event EventHandler RequestCloseReportsDialog;

        public RelayCommand GenerateCommand { get; private set; }
        public RelayCommand CloseCommand { get; private set; }

        public ReportsViewModel()
        {
            GenerateCommand = new RelayCommand(GenerateAction);
            CloseCommand = new RelayCommand(Close);
        }

        private void GenerateAction()
        {
            Close();
            MainViewModel.Instance.GenerateReport();
        }

        private void Close()
        {
            if (RequestCloseReportsDialog != null)
            {
                RequestCloseReportsDialog(this, EventArgs.Empty);
            }
        }
    }
}
