using System;
using System.Diagnostics;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Licence;
using Talderia.Dorsavan.Configuration;
using Talderia.Dorsavan.Resources;

namespace Talderia.Dorsavan.Main.Licence
{
    /// <summary>
    /// View model of InsertLicenceNumberWindow: a new licence number is checked and stored by
    /// Licence (016), which refuses a malformed one; the e-mail is kept in the configuration and
    /// the licence is registered with it at the licensing service.
    /// </summary>
    public class InsertLicenceNumberViewModel : ViewModelBase
    {
        /// <summary>
        /// The vendor's page where a licence is bought.
        /// </summary>
        private const string BUY_URL = "http://www.vendor.example/";

        private readonly DorsavanConfiguration _configuration;
        private string _email;
        private string _licenceNumber;

        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                RaisePropertyChanged(() => Email);
            }
        }

        public string LicenceNumber
        {
            get { return _licenceNumber; }
            set
            {
                _licenceNumber = value;
                RaisePropertyChanged(() => LicenceNumber);
            }
        }

        public string ComputerName { get; private set; }

        public string Line1
        {
            get { return string.Format(Resources.Resources.InsertLicenceNumber_Line1, Resources.Resources.InsertLicenceNumber_Button_Apply); }
        }

        /// <summary>
        /// Raised after a new licence number was stored and the licence read again.
        /// </summary>
        public event Action AfterLicenceNumberChangeHandler;

        public Action RequestClose { get; set; }
        public Action<string, string> RequestShowMessageBox { get; set; }

        public RelayCommand ApplyCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }

        public InsertLicenceNumberViewModel(DorsavanConfiguration configuration)
        {
            _configuration = configuration;
            _email = configuration.LoadEmail();
            ComputerName = configuration.LoadWorkstationName();

            ApplyCommand = new RelayCommand(ApplyAction);
            CancelCommand = new RelayCommand(Close);
        }

        /// <summary>
        /// Opens the page where a licence is bought.
        /// </summary>
        public static void NavigateAction()
        {
            try
            {
                Process.Start(BUY_URL);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Stores the licence number (Licence throws for a malformed one and stores nothing) and
        /// reads the licence again.
        /// </summary>
        public static void ChangeLicenceNumber(string licenceNumber)
        {
            LicenceUtils.SaveNewLicenceNumber(licenceNumber);
            ReloadLicence();
        }

        private static void ReloadLicence()
        {
            MainWindow.LicenceManager.Reload();
            if (MainViewModel.Instance != null)
            {
                MainViewModel.Instance.LicencePanelViewModel.Refresh();
            }
        }

        private void ApplyAction()
        {
            try
            {
                ChangeLicenceNumber(LicenceNumber == null ? null : LicenceNumber.Trim());
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                RequestShowMessageBox(Resources.Resources.InsertLicenceNumber_Title, Resources.Resources.InsertLicenceNumber_Line5);
                return;
            }

            _configuration.SaveEmail(Email);
            try
            {
                LicenceUtils.Register(Email);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                RequestShowMessageBox(Resources.Resources.Licence1Dialog_MessageBox_BuyLicence_Title, Resources.Resources.Licence1Dialog_MessageBox_BuyLicence_Message);
            }

            if (AfterLicenceNumberChangeHandler != null)
            {
                AfterLicenceNumberChangeHandler();
            }
            Close();
        }

        private void Close()
        {
            if (RequestClose != null)
            {
                RequestClose();
            }
        }
    }
}
