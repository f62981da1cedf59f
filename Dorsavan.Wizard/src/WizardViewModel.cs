using System;
using System.Diagnostics;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Licence;
using Talderia.Dorsavan.Configuration;

namespace Talderia.Dorsavan.Wizard
{
    /// <summary>
    /// View model of WizardWindow: the configuration wizard that puts the client installation
    /// (the folder local.setup.installLocationClientFolder) on a flash disk for the other
    /// computers, and the licence page.
    /// </summary>
    public class WizardViewModel : ViewModelBase
    {
        private readonly DorsavanConfiguration _configuration;
        private EActiveStep _activeStep = EActiveStep.Step1;

        public EActiveStep ActiveStep
        {
            get { return _activeStep; }
            set
            {
                _activeStep = value;
                RaisePropertyChanged(() => ActiveStep);
                RaisePropertyChanged(() => IsStep1);
                RaisePropertyChanged(() => IsStep2);
                RaisePropertyChanged(() => IsStep4);
                RaisePropertyChanged(() => IsStep5);
                RaisePropertyChanged(() => IsStep6);
                RaisePropertyChanged(() => IsStepMyLicence);
                RaisePropertyChanged(() => IsLastStep);
                BackCommand.RaiseCanExecuteChanged();
                NextCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsStep1 { get { return ActiveStep == EActiveStep.Step1; } }
        public bool IsStep2 { get { return ActiveStep == EActiveStep.Step2; } }
        public bool IsStep4 { get { return ActiveStep == EActiveStep.Step4; } }
        public bool IsStep5 { get { return ActiveStep == EActiveStep.Step5; } }
        public bool IsStep6 { get { return ActiveStep == EActiveStep.Step6; } }
        public bool IsStepMyLicence { get { return ActiveStep == EActiveStep.StepMyLicence; } }

        /// <summary>
        /// A page that ends the wizard with OK.
        /// </summary>
        public bool IsLastStep
        {
            get { return !IsStep1 && !IsStep2; }
        }

        public Step5ViewModel Step5ViewModel { get; private set; }

        public string LicenceNumber { get; private set; }
        public string LicenceValidTo { get; private set; }
        public string ComputerCount { get; private set; }

        public Action RequestClose { get; set; }

        public RelayCommand BackCommand { get; private set; }
        public RelayCommand NextCommand { get; private set; }
        public RelayCommand OkCommand { get; private set; }

        public WizardViewModel()
        {
            _configuration = new DorsavanConfiguration();
            Step5ViewModel = new Step5ViewModel(_configuration);
            Step5ViewModel.RequestCompleted = () => ActiveStep = EActiveStep.Step4;

            BackCommand = new RelayCommand(BackAction, () => IsStep2 || IsStep4 || IsStep5 || IsStep6);
            NextCommand = new RelayCommand(NextAction, () => IsStep1 || IsStep2);
            OkCommand = new RelayCommand(() => RequestClose());

            try
            {
                LicenceInfo info = LicenceUtils.GetLicenceInfo();
                LicenceNumber = info.LicenceNumber;
                LicenceValidTo = info.LicenceExpiration.ToString("d");
                ComputerCount = info.ComputersCount.ToString();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                LicenceNumber = Resources.Resources.LicenceInfo_LicenceState_Undefined;
            }
        }

        private void NextAction()
        {
            if (IsStep1)
            {
                ActiveStep = EActiveStep.Step2;
            }
            else if (Step5ViewModel.IsClientPackageReady(_configuration.LoadInstallLocationClientFolder()))
            {
                ActiveStep = EActiveStep.Step5;
            }
            else
            {
                ActiveStep = EActiveStep.Step6;
            }
        }

        private void BackAction()
        {
            if (IsStep2)
            {
                ActiveStep = EActiveStep.Step1;
            }
            else if (IsStep4)
            {
                ActiveStep = EActiveStep.Step5;
            }
            else
            {
                ActiveStep = EActiveStep.Step2;
            }
        }
    }
}
