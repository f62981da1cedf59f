using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Talderia.Dorsavan.Data;
using Talderia.Dorsavan.DataLayer;
using Talderia.Dorsavan.Resources;

namespace Talderia.Dorsavan.Main.Licence
{
    /// <summary>
    /// View model of Licence2SelectComputersWindow: the computers of WaDb on the left, those to
    /// remove on the right. Once enough are chosen for the licence, Continue asks for confirmation
    /// (dialog 3), removes them from WaDb (IDataProvider.DeleteWorkstation) while the progress
    /// window (dialog 4) shows, and goes on to the main window.
    /// </summary>
    public class Licence2Viewodel : ViewModelBase
    {
        private readonly IDataProvider _dataProvider;

        public ObservableCollection<ComputerData> Computers { get; private set; }
        public ObservableCollection<ComputerData> ComputersToRemove { get; private set; }
        public int LicencePcCount { get; private set; }

        /// <summary>
        /// How many more must be chosen; none left when 0 or less.
        /// </summary>
        public int CountToRemove
        {
            // Only the left list counts. For example, 12 computers and a licence for 10 give 2;
            // once 3 are moved to the right, 9 are left and the value is -1.
            get { return Computers.Count - LicencePcCount; }
        }

        public string LeftListHeader
        {
            // This is the sum of both lists, so the number stays the same however many computers
            // are moved between them.
            get { return string.Format(Resources.Resources.Licence2Dialog_LeftList_Header, "DORSAVAN", Computers.Count + ComputersToRemove.Count); }
        }

        public string Line2
        {
            // The count is clamped at 0, so the text never shows a negative number once more than
            // enough are chosen.
            get { return string.Format(Resources.Resources.Licence2Dialog_Line2, Resources.Resources.Licence2Dialog_Button_Continue, Math.Max(CountToRemove, 0)); }
        }

        public Func<List<ComputerData>> GetSelectedItems1 { get; set; }
        public Func<List<ComputerData>> GetSelectedItems2 { get; set; }
        public Action RequestClose { get; set; }
        public Action RequestTerminateApp { get; set; }
        public Func<bool> RequestShowDialog3 { get; set; }
        public Action RequestShowDialog4 { get; set; }
        public Action RequestCloseDialog4 { get; set; }

        public RelayCommand RemoveCommand { get; private set; }
        public RelayCommand ReturnCommand { get; private set; }
        public RelayCommand ContinueCommand { get; private set; }
        public RelayCommand BuyLicenceCommand { get; private set; }
        public RelayCommand TerminateApplicationCommand { get; private set; }

        public Licence2Viewodel(List<Computer> computers)
            : this(computers, MainWindow.DataProvider, MainWindow.LicenceManager.LicenceInfo.ComputerCount.GetValueOrDefault())
        {
        }

        public Licence2Viewodel(List<Computer> computers, IDataProvider dataProvider, int licencePcCount)
        {
            _dataProvider = dataProvider;
            LicencePcCount = licencePcCount;
            // Each Computer is wrapped once, and Move shifts these same wrappers between the two
            // lists.
            Computers = new ObservableCollection<ComputerData>(computers.Select(c => new ComputerData(c)));
            ComputersToRemove = new ObservableCollection<ComputerData>();

            // The view must set GetSelectedItems1 and GetSelectedItems2 before these commands run,
            // because invoking an unset delegate throws.
            RemoveCommand = new RelayCommand(() => Move(GetSelectedItems1(), Computers, ComputersToRemove));
            ReturnCommand = new RelayCommand(() => Move(GetSelectedItems2(), ComputersToRemove, Computers));
            // The predicate reads Computers and LicencePcCount. Move and the licence purchase
            // raise CanExecuteChanged after they change either one.
            ContinueCommand = new RelayCommand(ContinueAction, () => CountToRemove <= 0);
            BuyLicenceCommand = new RelayCommand(BuyLicenceAction);
            TerminateApplicationCommand = new RelayCommand(() => RequestTerminateApp());
        }

        /// <summary>
        /// Removes the chosen computers, with all that was recorded on them, from WaDb.
        /// </summary>
        public void RemoveComputers()
        {
            // Computers are deleted one call at a time, in list order. A throwing call ends the
            // loop, and the computers already deleted stay deleted.
            foreach (ComputerData computer in ComputersToRemove)
            {
                _dataProvider.DeleteWorkstation(computer.Id);
            }
        }

        private void Move(List<ComputerData> selected, ObservableCollection<ComputerData> from, ObservableCollection<ComputerData> to)
        {
            foreach (ComputerData computer in selected)
            {
                from.Remove(computer);
                to.Add(computer);
            }
            // These getters are computed and have no setters that notify, so every dependent
            // property is raised here by hand.
            RaisePropertyChanged(() => CountToRemove);
            RaisePropertyChanged(() => LeftListHeader);
            RaisePropertyChanged(() => Line2);
            ContinueCommand.RaiseCanExecuteChanged();
        }

        private void ContinueAction()
        {
            // When nothing was moved, the licence already covers every computer, so the
            // confirmation and the deletion are skipped.
            if (ComputersToRemove.Count > 0)
            {
                // If dialog 3 is declined, this window stays open with both lists as they are.
                if (RequestShowDialog3() == false)
                {
                    return;
                }

                // The worker sets this, and it is read only after dialog 4 has closed.
                bool removed = false;
                // Dialog 4 is modal: the removal runs beside it and closes it when done.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        RemoveComputers();
                        removed = true;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.ToString());
                    }
                    finally
                    {
                        // The finally block closes dialog 4 on failure too; otherwise
                        // RequestShowDialog4 would never return.
                        RequestCloseDialog4();
                    }
                });
                // This blocks until the worker closes the dialog, so removed holds its final value
                // on the next line.
                RequestShowDialog4();

                // Any failure during removal ends the application rather than going on to the main
                // window.
                if (removed == false)
                {
                    MessageBox.Show(Application.Current.MainWindow, Resources.Resources.Licence2Dialog_MessageBox_RemovePcFailed_Message,
                        Resources.Resources.Licence2Dialog_MessageBox_RemovePcFailed_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    RequestTerminateApp();
                    return;
                }
            }

            RequestClose();
            (Application.Current as Talderia.Dorsavan.Main.App).DeleteComputersCompleted();
        }

        private void BuyLicenceAction()
        {
            Licence1ViewModel.DisplayBuyLicenceDialog(() => RequestClose(), (pcCount) =>
            {
                // The count is read again from LicenceManager, not taken from pcCount. A larger
                // licence can enable Continue without moving more computers.
                LicencePcCount = MainWindow.LicenceManager.LicenceInfo.ComputerCount.GetValueOrDefault();
                RaisePropertyChanged(() => LicencePcCount);
                RaisePropertyChanged(() => CountToRemove);
                RaisePropertyChanged(() => Line2);
                ContinueCommand.RaiseCanExecuteChanged();
            });
        }
    }
}
