/*
 * Shows a progress window while a free licence is renewed on a background task. When the window
 * loads, it hides its close button and starts the task. The task sends the current licence number
 * and the model's email for renewal, stores the returned number and maps the outcome to an
 * EActivateResult. Back on the UI thread, it closes this window, then asks the owner to close its
 * dialog through RequestClose, and finally shows a message box for the result. Window_Closing
 * blocks every close until _allowClose is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using Talderia.Dorsavan.Main;
using Licence;
using Talderia.Dorsavan.Interfaces;
using Talderia.Dorsavan.Navigation;
using System.Windows.Interop;

namespace Talderia.Dorsavan.Main.Licence
{
    /// <summary>
    /// Interaction logic for FreeLicenceRenewalProgressWindow.xaml
    /// </summary>
    public partial class FreeLicenceRenewalProgressWindow : Window
    {
        /// <summary>
        /// Stays false until the renewal finishes, so Window_Closing cancels any close before then;
        /// only CloseProgressDialog sets it.
        /// </summary>
        bool _allowClose = false;

        /// <summary>
        /// Callback the owner sets to close the dialog that started the renewal; it is skipped when
        /// null.
        /// </summary>
        public System.Action RequestClose { get; set; }

        FreeLicenceRenewalModel _model;

        public FreeLicenceRenewalProgressWindow(FreeLicenceRenewalModel model)
        {
            InitializeComponent();

            _model = model;
        }

        /// <summary>
        /// Runs on a thread-pool thread. Dispatcher.Invoke is synchronous, so the two closes finish
        /// before the message box is shown, and this thread waits until the box is dismissed.
        /// </summary>
        private void ActivateTask()
        {
            EActivateResult activateResult = ActivateLicence();

            System.Windows.Application.Current.Dispatcher.Invoke( new Action( () => { 
                 CloseProgressDialog();
                 CloseActivateDialog();
            } ) );                                           

            // The message box is owned by the application's main window because this window is
            // already closed.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ActivateMessageBox(activateResult);
            }));  
        }

        /// <summary>
        /// The nested try separates failures: an exception while getting the new number, including
        /// reading the current licence, gives ConnectionToActivationServiceFailed, and one while
        /// saving gives SaveNewLicenceNumberFailed. Every path overwrites the initial Unknown, and
        /// no exception escapes.
        /// </summary>
        public EActivateResult ActivateLicence()
        {
            EActivateResult activateResult = EActivateResult.Unknown;
            try
            {
                string newLicenceNumber = ActivateAndGetNewLicenceNumber();
                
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

            return(activateResult); 
        }

        /// <summary>
        /// Reads the current licence number from the main window's licence manager and sends it
        /// with the model's email to LicenceUtils.RenewalFreeLicence.
        /// </summary>
        private string ActivateAndGetNewLicenceNumber()
        {
            string newLicenceNumber = null;             

            LicenceInfoModel licenceInfo = MainWindow.LicenceManager.LicenceInfo; 

            string oldLicenceNumber = licenceInfo.LicenceNumber;

            string email = _model.Email;

            newLicenceNumber = LicenceUtils.RenewalFreeLicence(oldLicenceNumber, email);

            return(newLicenceNumber);
        }

        private void ActivateMessageBox(EActivateResult activateResult)
        {
            switch (activateResult)
            {
                case EActivateResult.Ok:
                    {
                        // The expiration date in the message comes from a newly constructed
                        // LicenceInfoModel and is formatted as a short date ("d") in the current
                        // culture.
                        LicenceInfoModel licenceInfo = new LicenceInfoModel();

                        string caption = Talderia.Dorsavan.Resources.Resources.FreeLicenceRenewalWindow_MessageBox_Renewaled_Title;
                        string message = String.Format( Talderia.Dorsavan.Resources.Resources.FreeLicenceRenewalWindow_MessageBox_Renewaled_Message, licenceInfo.Expiration.Value.Date.ToString("d") );

                        MessageBox.Show(System.Windows.Application.Current.MainWindow, message, caption, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    break;


                case EActivateResult.ConnectionToActivationServiceFailed:
                    {
                        string caption = Talderia.Dorsavan.Resources.Resources.FreeLicenceRenewalWindow_MessageBox_ConnectionToServiceFailed_Title;
                        string message = Talderia.Dorsavan.Resources.Resources.FreeLicenceRenewalWindow_MessageBox_ConnectionToServiceFailed_Message;

                        MessageBox.Show(System.Windows.Application.Current.MainWindow, message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    break;


                case EActivateResult.SaveNewLicenceNumberFailed:
                    {
                        string caption = Talderia.Dorsavan.Resources.Resources.FreeLicenceRenewalWindow_MessageBox_SaveNewLicenceNumberFailed_Title;
                        string message = Talderia.Dorsavan.Resources.Resources.FreeLicenceRenewalWindow_MessageBox_SaveNewLicenceNumberFailed_Message;

                        MessageBox.Show(System.Windows.Application.Current.MainWindow, message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    break;

                // Reached only by values such as Unknown, which ActivateLicence does not return.
                default:
                    throw (new Exception());

            }
        }
        
        private void CloseProgressDialog()
        {
            // Must be set before Close, or Window_Closing would cancel this close as well.
            _allowClose = true;
            Close();
        }

        private void CloseActivateDialog()
        {
            if (RequestClose != null)
            {
                RequestClose(); 
            }
        }

        private void Window_Loaded( object sender, RoutedEventArgs e )
        {
            // Together with Window_Closing, this keeps the user from dismissing the window while
            // the renewal runs.
            Native.HideCloseButton(this);

            // The renewal runs off the UI thread, so the window can render while the network call
            // is pending.
            Task.Factory.StartNew( new Action(()=>{
                                       ActivateTask(); 
                                   })); 

        }

        private void Window_Closing( object sender, System.ComponentModel.CancelEventArgs e )
        {
            if (!_allowClose)
            {
                e.Cancel = true;
            }
        }
    }
}
