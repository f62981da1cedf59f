using System;
using System.Windows;
using System.Threading.Tasks;
using Licence;
using Talderia.Dorsavan.Main.Licence;

namespace Talderia.Dorsavan.Main.Views
{
    /// <summary>
    /// Runs the activation of the current licence number at the licensing service (Licence's
    /// LicenceUtils.Activate), stores the licence number it returns and tells the outcome; like
    /// FreeLicenceRenewalProgressWindow it can only be closed when the call is done.
    /// </summary>
    public partial class ActivateProgressWindow : Window
    {
        bool _allowClose = false;

        public System.Action RequestClose { get; set; }

        ActivateModel _model;

        public ActivateProgressWindow(ActivateModel model)
        {
            InitializeComponent();

            _model = model;
        }

        private void ActivateTask()
        {
            EActivateResult activateResult = ActivateLicence();

            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                CloseProgressDialog();
                if (RequestClose != null)
                {
                    RequestClose();
                }
                ActivateMessageBox(activateResult);
            }));
        }

        public EActivateResult ActivateLicence()
        {
            EActivateResult activateResult;
            try
            {
                string oldLicenceNumber = MainWindow.LicenceManager.LicenceInfo.LicenceNumber;
                string newLicenceNumber = LicenceUtils.Activate(oldLicenceNumber, _model.Email, _model.NameAndSurname, _model.Company);
                try
                {
                    InsertLicenceNumberViewModel.ChangeLicenceNumber(newLicenceNumber);
                    activateResult = EActivateResult.Ok;
                }
                catch
                {
                    activateResult = EActivateResult.SaveNewLicenceNumberFailed;
                }
            }
            catch
            {
                activateResult = EActivateResult.ConnectionToActivationServiceFailed;
            }
            return activateResult;
        }

        private void ActivateMessageBox(EActivateResult activateResult)
        {
            string caption;
            string message;
            MessageBoxImage image = MessageBoxImage.Error;
            switch (activateResult)
            {
                case EActivateResult.Ok:
                    caption = Talderia.Dorsavan.Resources.Resources.ActivateProgressWindow_MessageBox_Activated_Title;
                    message = Talderia.Dorsavan.Resources.Resources.ActivateProgressWindow_MessageBox_Activated_Message;
                    image = MessageBoxImage.Information;
                    break;
                case EActivateResult.ConnectionToActivationServiceFailed:
                    caption = Talderia.Dorsavan.Resources.Resources.ActivateProgressWindow_MessageBox_ConnectionToServiceFailed_Title;
                    message = Talderia.Dorsavan.Resources.Resources.ActivateProgressWindow_MessageBox_ConnectionToServiceFailed_Message;
                    break;
                default:
                    caption = Talderia.Dorsavan.Resources.Resources.ActivateProgressWindow_MessageBox_SaveNewLicenceNumberFailed_Title;
                    message = Talderia.Dorsavan.Resources.Resources.ActivateProgressWindow_MessageBox_SaveNewLicenceNumberFailed_Message;
                    break;
            }
            MessageBox.Show(System.Windows.Application.Current.MainWindow, message, caption, MessageBoxButton.OK, image);
        }

        private void CloseProgressDialog()
        {
            _allowClose = true;
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Native.HideCloseButton(this);
            Task.Factory.StartNew(new Action(ActivateTask));
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!_allowClose)
            {
                e.Cancel = true;
            }
        }
    }
}
