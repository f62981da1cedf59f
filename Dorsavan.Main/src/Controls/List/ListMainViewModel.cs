using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Talderia.Dorsavan.DataLayer;
using Talderia.Dorsavan.Interfaces;
using Talderia.Dorsavan.Main.Controls.List.Controls;
using Talderia.Dorsavan.MyListLibrary;

namespace Talderia.Dorsavan.Main
{
    /// <summary>
    /// The rows of one list tab with its selection, sort column and direction, and type filter.
    /// The filter is the tab's own PopModel, so the header pop-up, the query and the report use
    /// one object. Sorting or filtering reloads the rows through the tab.
    /// </summary>
    public abstract class ListMainViewModel : ViewModelBase, IMyListViewModel
    {
        private readonly IAppsViewModel _owner;
        private int _columnSortedIndex;
        private bool _sortKindAsc;

        public ObservableCollection<IListItem> Data { get; private set; }

        public List<AppDomainPauseVM> SelectedRows { get; set; }

        /// <summary>
        /// Raised with all rows whenever a row's IsSelected is set.
        /// </summary>
        public event Action<List<IListItem>> DoUpdateSelection;

        public int ColumnSortedIndex
        {
            get { return _columnSortedIndex; }
            set { _columnSortedIndex = value; RaisePropertyChanged(() => ColumnSortedIndex); }
        }

        public bool SortKindAsc
        {
            get { return _sortKindAsc; }
            set { _sortKindAsc = value; RaisePropertyChanged(() => SortKindAsc); }
        }

        public PopModel FirstColumnFilter
        {
            get { return _owner.GetPopModel(); }
        }

        /// <summary>
        /// The header of the type column, with its filter pop-up.
        /// </summary>
        public GridHeaderColumnViewModel FirstColumnViewModel { get; private set; }

        /// <summary>
        /// A click on a column header (its index, as the text the button passes): the same column
        /// turns the direction round, another column sorts descending.
        /// </summary>
        public RelayCommand<string> SortCommand { get; private set; }

        protected ListMainViewModel(IAppsViewModel owner, int durationColumn)
        {
            _owner = owner;
            Data = new ObservableCollection<IListItem>();
            SelectedRows = new List<AppDomainPauseVM>();
            _columnSortedIndex = durationColumn;
            FirstColumnViewModel = new GridHeaderColumnViewModel(this);
            SortCommand = new RelayCommand<string>(column => SortAction(int.Parse(column, System.Globalization.CultureInfo.InvariantCulture)));
        }

        public IAppsViewModel Owner
        {
            get { return _owner; }
        }

        public void ReloadData()
        {
            _owner.UpdateListWithoutGraphs();
        }

        public void More()
        {
            _owner.More();
        }

        internal void UpdateSelection()
        {
            Action<List<IListItem>> handler = DoUpdateSelection;
            if (handler != null)
            {
                handler(Data.ToList());
            }
        }

        private void SortAction(int columnIndex)
        {
            if (ColumnSortedIndex == columnIndex)
            {
                SortKindAsc = !SortKindAsc;
            }
            else
            {
                ColumnSortedIndex = columnIndex;
                SortKindAsc = false;
            }
            ReloadData();
        }
    }

    public class AppMainViewModel : ListMainViewModel
    {
        public AppMainViewModel(AppsViewModel owner)
            : base(owner, (int)EOrderAppByColumn.Duration)
        {
        }
    }

    public class DomainMainViewModel : ListMainViewModel
    {
        public DomainMainViewModel(DomainsViewModel owner)
            : base(owner, (int)EOrderWebByColumn.Duration)
        {
        }
    }

    public class PauseMainViewModel : ListMainViewModel
    {
        public PauseMainViewModel(PausesViewModel owner)
            : base(owner, (int)EOrderPauseByColumn.Duration)
        {
        }
    }
}
