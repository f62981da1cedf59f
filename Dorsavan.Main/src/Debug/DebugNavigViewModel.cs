using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Talderia.Dorsavan.Navigation;

namespace Talderia.Dorsavan.Main.Debug
{
    /// <summary>
    /// View model of DebugNavig: the main view model's navigation history, the snapshots to go
    /// back to, the current one and those to go forward to, each as one line.
    /// </summary>
    public class DebugNavigViewModel : ViewModelBase
    {
        private readonly MainViewModel _parentVM;

        public List<string> UndoList { get; private set; }
        public string Current { get; private set; }
        public List<string> RedoList { get; private set; }

        public Action RequestClose { get; set; }

        public RelayCommand RefreshCommand { get; private set; }
        public RelayCommand CloseCommand { get; private set; }

        public DebugNavigViewModel(MainViewModel parentVM)
        {
            _parentVM = parentVM;
            RefreshCommand = new RelayCommand(Refresh);
            // RequestClose must be set before Close is used; it is called without a null check.
            CloseCommand = new RelayCommand(() => RequestClose());
            Refresh();
        }

        private void Refresh()
        {
            IHistoryManager<HistorySnapShot> history = _parentVM.NavigationHistory;
            // Copies of the stacks: the window shows the history as of the last Refresh, not live.
            UndoList = history.UndoStack.Select(Describe).ToList();
            Current = Describe(history.Current);
            RedoList = history.RedoStack.Select(Describe).ToList();
            RaisePropertyChanged(() => UndoList);
            RaisePropertyChanged(() => Current);
            RaisePropertyChanged(() => RedoList);
        }

        private static string Describe(HistorySnapShot snapShot)
        {
            // Invariant culture, so dates read the same on any locale. A null SelectedTime prints
            // as empty text, and an empty selection prints as "[]".
            return string.Format(CultureInfo.InvariantCulture, "{0} {1:yyyy-MM-dd}..{2:yyyy-MM-dd} {3}-{4} {5} {6} {7} {8} users [{9}] computers [{10}]",
                snapShot.MainScreenMode, snapShot.From, snapShot.To, snapShot.FromTime, snapShot.ToTime, snapShot.SelectedInterval, snapShot.SelectedTime, snapShot.SelectedDays, snapShot.GraphType,
                string.Join(",", snapShot.SelectedUsers), string.Join(",", snapShot.SelectedComputers));
        }
    }
}
