/*
 * Backs the first licence dialog by exposing how many computers are listed, how many the licence
 * covers, and the difference between them as CountToRemove. For example, 12 computers against a
 * 10-computer licence gives 2. The three commands only invoke the Request delegates that the
 * window assigns, and skip any that are null. Buying a licence opens a modal licence-number
 * window. After each number change, it re-counts the computers from the data provider and either
 * closes this dialog and reports completion to the App, or asks the caller to refresh its counts.
 */
namespace Talderia.Dorsavan.Main.Licence
{
    using System;
    using System.Windows;
    using System.Windows.Threading;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using Talderia.Dorsavan.Data;
    using GalaSoft.MvvmLight.Messaging;
    using System.Collections.Generic;

    public class Licence1ViewModel : ViewModelBase
    {
        /// <summary>
        /// Must be set before PcCountInDatabase or CountToRemove is read, because both getters
        /// dereference it.
        /// </summary>
        public List<Computer> Computers { get; set; }

        public int LicencePcCount
        {
            get
            {
                // Read on every get through the main view model, so raising PropertyChanged is
                // enough to pick up a newly entered licence.
                LicenceInfoModel licenceInfo = MainViewModel.Instance.LicencePanelViewModel.LicenceInfo;
                int lcc = licenceInfo.ComputerCount.Value;

                return lcc;
            }
        }

        public int PcCountInDatabase
        {
            get
            {
                int cc = Computers.Count;
                return cc;
            }
        }

        public int CountToRemove
        {
            get
            {
                // Negative when the licence covers more computers than are listed.
                int rm = PcCountInDatabase - LicencePcCount;
                return rm;
            }
        }

        public Action RequestContinue { get; set; }
        public Action RequestCloseDialog { get; set; }
        public Action RequestTerminateApp { get; set; }

        public RelayCommand BuyLicenceCommand { get; private set; }
        public RelayCommand ContinueCommand { get; private set; }
        public RelayCommand ExitApplicationCommand { get; private set; }

        public Licence1ViewModel()
        {
            this.BuyLicenceCommand = new RelayCommand(BuyLicenceAction);
            this.ContinueCommand = new RelayCommand(ContinueAction);
            this.ExitApplicationCommand = new RelayCommand(ExitApplicationAction);
        }

        private void BuyLicenceAction()
        {
            DisplayBuyLicenceDialog(() =>
            {
                if (RequestCloseDialog != null)
                {
                    RequestCloseDialog();
                }
            }, (pcCount) =>
            {
                // The pcCount argument is ignored; both properties are recomputed from the current
                // licence info instead.
                this.RaisePropertyChanged(() => this.LicencePcCount);
                this.RaisePropertyChanged(() => this.CountToRemove);
            });
        }

        public static void DisplayBuyLicenceDialog(Action requestCloseDialog, Action<int> requestUpdateDialog)
        {
            InsertLicenceNumberWindow window = new InsertLicenceNumberWindow();
            window.Owner = Application.Current.MainWindow;

            // Expects the window to create its own InsertLicenceNumberViewModel as its
            // DataContext; with any other DataContext the as-cast yields null.
            var vm = window.DataContext as InsertLicenceNumberViewModel;

            vm.AfterLicenceNumberChangeHandler += () =>
            {
                // Counts are taken fresh from the data provider and licence manager rather than
                // from the Computers property.
                var dp = MainWindow.DataProvider;
                var computers = dp.GetComputers();
                var licenceInfo = MainWindow.LicenceManager.LicenceInfo;
                var licencePcCount = licenceInfo.ComputerCount.Value;

                var computerCountInDatabase = computers.Count;
                // With 10 computers and a 10-computer licence this is false and the dialog closes;
                // with 12 computers it is true and 2 is passed to requestUpdateDialog.
                bool overload = computerCountInDatabase > licencePcCount;

                if (overload == false)
                {
                    // Runs on the window's dispatcher, so the close and the App callback happen on
                    // its UI thread.
                    window.Dispatcher.Invoke(new Action(() =>
                    {
                        if (requestCloseDialog != null)
                        {
                            requestCloseDialog();
                        }

                        (Application.Current as Talderia.Dorsavan.Main.App).DeleteComputersCompleted();
                    }));
                }
                else
                {
                    if (requestUpdateDialog != null)
                    {
                        requestUpdateDialog(computerCountInDatabase - licencePcCount);
                    }
                }
            };

            // Blocks until the licence-number window closes; the handler above may fire several
            // times before then.
            window.ShowDialog();
        }

        private void ContinueAction()
        {
            if (this.RequestContinue != null)
            {
                this.RequestContinue();
            }
        }

        private void ExitApplicationAction()
        {
            if (this.RequestTerminateApp != null)
            {
                this.RequestTerminateApp();
            }
        }
    }
}
