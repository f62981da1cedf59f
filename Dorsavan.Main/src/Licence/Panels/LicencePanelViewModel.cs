/*
 * Backs the licence notification UI: it exposes one boolean per licence state so the view can show
 * the matching panel, plus validity days, computer count and standalone values. DisplayNotifyPanel
 * and DisplayLicencePopUp both call Set. Set writes the given state onto the shared LicenceInfo
 * held by MainWindow.LicenceManager, and Refresh then raises the change events. DisplayNotifyPanel
 * shows the inline panel with its hide button, while DisplayLicencePopUp hides it and opens a
 * modal notify window. Every command except CloseNotifyPanelCommand first closes the inline panel
 * and any popup through CloseNotifyPanelOrPopUpWindow, and most then open their own modal dialog
 * owned by the main window.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Talderia.Dorsavan.Wizard;
using Talderia.Dorsavan.Main.ServiceReference;
using Talderia.Dorsavan.Main.Views;

namespace Talderia.Dorsavan.Main.Licence.Panels
{
    public class LicencePanelViewModel : ViewModelBase
    {
        private bool _isNotifyPanelVisible;
        private int _licenceValidityDays;
        /// <summary>
        /// Held as text so that a missing count can show the &lt;undef&gt; placeholder instead of a
        /// number.
        /// </summary>
        private string _computersCount;
        private bool _isStandalone;
        private bool _isVisibleHidePanelButton;

        /// <summary>
        /// Read from the manager on every access, so all state flags below reflect whatever
        /// LicenceInfo the manager holds at that moment.
        /// </summary>
        public LicenceInfoModel LicenceInfo
        {
            get { return MainWindow.LicenceManager.LicenceInfo; }
        }

        /// <summary>
        /// Each Is...Control flag compares LicenceState with a single value and raises no change
        /// event of its own, so Refresh must run after the state changes.
        /// </summary>
        public bool IsLicenceExpired30Control
        {
            get { return LicenceInfo.LicenceState == ELicenceStateAdvanced.Expired30; }
        }

        public bool IsLicenceExpiredFullControl
        {
            get { return LicenceInfo.LicenceState == ELicenceStateAdvanced.ExpiredFull; }
        }

        public bool IsLicenceExpiredSalesControl
        {
            get { return LicenceInfo.LicenceState == ELicenceStateAdvanced.ExpiredSales; }
        }

        public bool IsLicenceExpiredTrialControl
        {
            get { return LicenceInfo.LicenceState == ELicenceStateAdvanced.ExpiredTrial; }
        }

        public bool IsLicenceSalesControl
        {
            get { return LicenceInfo.LicenceState == ELicenceStateAdvanced.Sales; }
        }
        public bool IsLicenceTrialControl
        {
            get { return LicenceInfo.LicenceState == ELicenceStateAdvanced.Trial; }
        }

        public bool IsLicenceFreeControl
        {
            get { return LicenceInfo.LicenceState == ELicenceStateAdvanced.Free; }
        }

        public bool IsLicenceExpiredFree30Control
        {
            get { return LicenceInfo.LicenceState == ELicenceStateAdvanced.ExpiredFree40; }
        }

        public bool IsLicenceExpiredFreeControl
        {
            get { return LicenceInfo.LicenceState == ELicenceStateAdvanced.ExpiredFree; }
        }

        /// <summary>
        /// Unlike the other setters, this one skips the change event when the value is unchanged.
        /// </summary>
        public bool IsNotifyPanelVisible
        {
            get { return _isNotifyPanelVisible; }
            set
            {
                if (_isNotifyPanelVisible == value)
                    return;

                _isNotifyPanelVisible = value;
                RaisePropertyChanged(() => IsNotifyPanelVisible);
            }
        }

        public int LicenceValidityDays
        {
            get { return _licenceValidityDays; }
            set
            {
                _licenceValidityDays = value;
                RaisePropertyChanged(() => LicenceValidityDays);
            }
        }

        public string ComputersCount
        {
            get { return _computersCount; }
            set
            {
                _computersCount = value;
                RaisePropertyChanged(() => ComputersCount);
            }
        }

        /// <summary>
        /// Recomputed by Set only for the Trial state; for any other state it keeps its previous
        /// value.
        /// </summary>
        public bool IsStandalone
        {
            get { return _isStandalone; }
            set
            {
                _isStandalone = value;
                RaisePropertyChanged(() => IsStandalone);
            }
        }

        /// <summary>
        /// Optional callback run by CloseNotifyPanelOrPopUpWindow so that a command can also close
        /// a hosting popup; when left null it is skipped.
        /// </summary>
        public Action RequestClosePopUp { get; set; }

        public bool IsVisibleHidePanelButton
        {
            get { return _isVisibleHidePanelButton; }
            set
            {
                _isVisibleHidePanelButton = value;
                RaisePropertyChanged(() => IsVisibleHidePanelButton);
            }
        }

        #region Commands
        public RelayCommand ExtendLicenceCommand { get; private set; }
        public RelayCommand InsertNewLicenceNumberCommand { get; private set; }
        public RelayCommand CloseNotifyPanelCommand { get; private set; }
        public RelayCommand ActivateLicenceCommand { get; private set; }
        public RelayCommand UninstallCommand { get; private set; }
        public RelayCommand BuyLicenceCommand { get; private set; }

        /// <summary>
        /// Wires each command to its private action; DisplayWizardMoreCommand is declared further
        /// down but is also created here.
        /// </summary>
        public LicencePanelViewModel()
        {
            ExtendLicenceCommand = new RelayCommand(ExtendLicenceAction);
            InsertNewLicenceNumberCommand = new RelayCommand(InsertNewLicenceNumberAction);
            CloseNotifyPanelCommand = new RelayCommand(CloseNotifyPanelAction);
            ActivateLicenceCommand = new RelayCommand(ActivateLicenceAction);
            UninstallCommand = new RelayCommand(UninstallAction);
            BuyLicenceCommand = new RelayCommand(BuyLicenceAction);
            DisplayWizardMoreCommand = new RelayCommand(DisplayWizardMoreAction);
        }

        /// <summary>
        /// Only the state is taken from the argument; the figures shown come from the manager's
        /// LicenceInfo, onto which Set writes that state.
        /// </summary>
        public void DisplayNotifyPanel(LicenceInfoModel licenceInfo)
        {
            Set(licenceInfo.LicenceState);
            IsVisibleHidePanelButton = true;
            IsNotifyPanelVisible = true;
        }

        public void DisplayLicencePopUp(LicenceInfoModel licenceInfo)
        {
            Set(licenceInfo.LicenceState);
            // Hides the inline panel and its button so the state is shown only in the modal
            // window.
            IsVisibleHidePanelButton = false;
            IsNotifyPanelVisible = false;

            // Invoke runs on the UI thread and waits, and ShowDialog blocks, so this method
            // returns only after the notify window is closed.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                var notifyWindow = new LicenceNotifyWindow { Owner = Application.Current.MainWindow };
                notifyWindow.ShowDialog();
            }));
        }

        public void CloseNotifyPanel()
        {
            IsNotifyPanelVisible = false;
        }

        /// <summary>
        /// Opens the free renewal dialog with the stored email prefilled. View model errors appear
        /// as Stop message boxes owned by the dialog. A requested progress window is shown modally
        /// over the dialog.
        /// </summary>
        private void ExtendLicenceAction()
        {
            CloseNotifyPanelOrPopUpWindow();

            var window = new FreeLicenceRenewalWindow();
            var activateModel = new FreeLicenceRenewalModel();
            activateModel.Email = App.DorsavanConfiguration.LoadEmail();

            var viewModel = new ActivateFreeViewModel(activateModel);
            viewModel.RequestShowMessageBox = (title, message) => { MessageBox.Show(window, message, title, MessageBoxButton.OK, MessageBoxImage.Stop); };
            viewModel.RequestShowProgress = () =>
            {
                var progressWindow = new FreeLicenceRenewalProgressWindow(activateModel);
                // Closing the progress window also closes the renewal dialog, which ends the whole
                // flow and lets the outer ShowDialog return.
                progressWindow.RequestClose += () => { window.Close(); };

                progressWindow.Owner = window;
                progressWindow.ShowDialog();
            };

            viewModel.RequestClose = () => { window.Close(); };
            window.DataContext = viewModel;
            window.Owner = Application.Current.MainWindow;
            window.ShowDialog();
        }

        private void InsertNewLicenceNumberAction()
        {
            CloseNotifyPanelOrPopUpWindow();

            var window = new InsertLicenceNumberWindow();
            window.Owner = Application.Current.MainWindow;
            window.ShowDialog();
        }

        private void CloseNotifyPanelAction()
        {
            CloseNotifyPanel();
        }

        /// <summary>
        /// Follows the same flow as ExtendLicenceAction, but uses the activation window, model,
        /// view model and progress window.
        /// </summary>
        private void ActivateLicenceAction()
        {
            CloseNotifyPanelOrPopUpWindow();

            var window = new ActivateWindow();
            var activateModel = new ActivateModel();
            activateModel.Email = App.DorsavanConfiguration.LoadEmail();

            var viewModel = new ActivateViewModel(activateModel);
            viewModel.RequestShowMessageBox = (title, message) => { MessageBox.Show(window, message, title, MessageBoxButton.OK, MessageBoxImage.Stop); };
            viewModel.RequestShowProgress = () =>
            {
                var progressWindow = new ActivateProgressWindow(activateModel);
                progressWindow.RequestClose += () =>
                {
                    window.Close();
                };
                progressWindow.Owner = window;
                progressWindow.ShowDialog();
            };

            viewModel.RequestClose = () =>
            {
                window.Close();
            };

            window.DataContext = viewModel;
            window.Owner = Application.Current.MainWindow;
            window.ShowDialog();
        }

        private void UninstallAction()
        {
            CloseNotifyPanelOrPopUpWindow();
        }

        private void BuyLicenceAction()
        {
            CloseNotifyPanelOrPopUpWindow();
            InsertLicenceNumberViewModel.NavigateAction();
        }

        public RelayCommand DisplayWizardMoreCommand { get; private set; }
        private void DisplayWizardMoreAction()
        {
            CloseNotifyPanelOrPopUpWindow();

            // The wizard's DataContext must be a WizardViewModel or the cast throws; the wizard
            // opens directly on StepMyLicence.
            var window = new WizardWindow();
            ((WizardViewModel)window.DataContext).ActiveStep = EActiveStep.StepMyLicence;
            window.Owner = Application.Current.MainWindow;
            window.ShowDialog();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Raises change events for all nine state flags and recomputes the displayed values; call
        /// it whenever LicenceInfo changes, because the flags are computed getters.
        /// </summary>
        public new void Refresh()
        {
            RaisePropertyChanged(() => IsLicenceExpired30Control);
            RaisePropertyChanged(() => IsLicenceExpiredFullControl);
            RaisePropertyChanged(() => IsLicenceExpiredSalesControl);
            RaisePropertyChanged(() => IsLicenceExpiredTrialControl);
            RaisePropertyChanged(() => IsLicenceSalesControl);
            RaisePropertyChanged(() => IsLicenceTrialControl);
            RaisePropertyChanged(() => IsLicenceFreeControl);
            RaisePropertyChanged(() => IsLicenceExpiredFree30Control);
            RaisePropertyChanged(() => IsLicenceExpiredFreeControl);

            LicenceValidityDays = LicenceInfo.LicenceValidityDays.Days;

            // ComputerCount is nullable: a count of 5 shows as "5", and a missing count shows the
            // literal <undef>.
            if (LicenceInfo.ComputerCount != null)
                ComputersCount = LicenceInfo.ComputerCount.Value.ToString();
            else
                ComputersCount = "<undef>";
        }

        /// <summary>
        /// Writes the state onto the shared LicenceInfo before calling Refresh, so the flags that
        /// Refresh announces already read the new state.
        /// </summary>
        private void Set(ELicenceStateAdvanced type)
        {
            LicenceInfo.LicenceState = type;
            Refresh();

            // For Trial only, IsStandalone becomes true when the stored client communication type
            // is exactly "none", using an ordinal, case-sensitive string comparison.
            if (type == ELicenceStateAdvanced.Trial)
            {
                var communicationType = App.DorsavanConfiguration.LoadClientCommunicationType();
                IsStandalone = communicationType == "none";
            }
        }

        /// <summary>
        /// Closes the inline panel and then runs RequestClosePopUp if one is set, so that opening a
        /// dialog dismisses both.
        /// </summary>
        private void CloseNotifyPanelOrPopUpWindow()
        {
            CloseNotifyPanel();

            if (RequestClosePopUp != null)
                RequestClosePopUp();
        }
        #endregion
    }
}
