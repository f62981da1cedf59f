/*
 * Drives an applications list tab by loading rows from MainWindow.DataProvider. Each load combines
 * the date and time range, selected users and computers, search text, type filter and sort column.
 * LoadList rebuilds the list from offset zero, and More appends the next page in place of the
 * trailing MoreVM item. _loadedRowCount records how many rows have been requested, so a reload
 * keeps the list's current length. Selection is mirrored into AppMainViewModel.SelectedRows, which
 * SelectedItemSet uses to write new row types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using Talderia.Dorsavan.Data;
using Talderia.Dorsavan.DataLayer;
using Talderia.Dorsavan.Interfaces;
using Talderia.Dorsavan.MyListLibrary;
using PopModel = Talderia.Dorsavan.Interfaces.PopModel;

namespace Talderia.Dorsavan.Main.Controls.List.Controls
{
    public class AppsViewModel : LogListViewModel, IAppsViewModel
    {
        #region Properties

        public AppMainViewModel AppMainViewModel { get; private set; }

        /// <summary>
        /// The same instance is returned by GetPopModel, so a caller's changes to its Show flags
        /// take effect on the next load.
        /// </summary>
        private PopModel _popModel = new PopModel();

        public override bool IsSelectedTab
        {
            get { return ParentViewModel.SelectedTabManager.Model.IsSelectedAppTab; }
            // TryChangeAppTab may refuse the change, so the notification makes bindings re-read
            // the value the manager actually kept.
            set
            {
                ParentViewModel.SelectedTabManager.TryChangeAppTab(value);
                RaisePropertyChanged(() => IsSelectedTab);
            }
        }

        /// <summary>
        /// Rows requested so far; 0 means no load has happened yet.
        /// </summary>
        private int _loadedRowCount = 0;

        #endregion Properties

        public AppsViewModel(MainViewModel parentViewModel)
        {
            if (parentViewModel == null)
            {
                throw new ArgumentNullException("parentViewModel");
            }

            ParentViewModel = parentViewModel;

            AppMainViewModel = new AppMainViewModel(this);
            AppMainViewModel.DoUpdateSelection += UpdateSelect;
        }

        public PopModel GetPopModel()
        {
            return _popModel;
        }

        /// <summary>
        /// Brings SelectedRows in line with each item's IsSelected flag; items that are not
        /// AppDomainPauseVM are skipped, and the Contains checks keep duplicates out.
        /// </summary>
        private void UpdateSelect(List<IListItem> data)
        {
            foreach (IListItem item in data)
            {
                var appRowVm = item as AppDomainPauseVM;

                if (appRowVm == null)
                {
                    continue;
                }

                if (appRowVm.IsSelected)
                {
                    if (AppMainViewModel.SelectedRows.Contains(appRowVm) == false)
                    {
                        AppMainViewModel.SelectedRows.Add(appRowVm);
                    }
                }
                else
                {
                    if (AppMainViewModel.SelectedRows.Contains(appRowVm))
                    {
                        AppMainViewModel.SelectedRows.Remove(appRowVm);
                    }
                }
            }
        }

        public override void UpdateList()
        {
            LoadList();
            ParentViewModel.UpdateLineGraph();
        }

        public override void UpdateListWithoutGraphs()
        {
            LoadList();
        }

        public override void UnselectSelectedRows()
        {
            foreach (IListItem row in AppMainViewModel.Data)
            {
                row.IsSelected = false;
            }

            // The flags are cleared first, then the selection list is replaced with a new empty
            // one.
            AppMainViewModel.SelectedRows = new List<AppDomainPauseVM>();
        }

        #region Load

        public void LoadList()
        {
            LoadList(false);
        }

        public void LoadList(bool resetOffset)
        {
            // Page size comes from RowCount on reset or first load; otherwise the reload asks for
            // every row already loaded. Example: RowCount 50 and one More of 25 give 75, so the
            // reload fetches 75 rows.
            if (resetOffset || (_loadedRowCount == 0))
            {
                _loadedRowCount = RowCount;
            }

            EOrderAppByColumn columnIndex = (EOrderAppByColumn) AppMainViewModel.ColumnSortedIndex;
            var model = ParentViewModel.ToolBarWithIntervalsViewModel.Model;

            var selectUserOrComputerViewModel = ParentViewModel.SelectUserOrComputerViewModel;

            var selectedUsers = selectUserOrComputerViewModel.SelectUserViewModel.SelectedUserList;
            var selectedComputers = selectUserOrComputerViewModel.SelectComputerViewModel.SelectedComputerList;

            DataLayer.ETypeFilter filter = ApplyFilter(_popModel);

            // In Day view with a selected time, this narrows the range to a single hour.
            var args = GetArgumentForDbProvider(model);

            DataLayer.GetApplicationResult res = MainWindow.DataProvider
						.GetApplication(_loadedRowCount, 0, SearchText, args.From, args.To, args.FromTime, args.ToTime, model.DayOfWeek, filter,
						                new List<long>(selectedUsers), selectedComputers, columnIndex,
						                AppMainViewModel.SortKindAsc ? EOrder.Asc : EOrder.Desc);

		    // Rows are rebuilt from scratch, so the old selection would point at discarded items.
		    AppMainViewModel.SelectedRows = new List<AppDomainPauseVM>();
		    AppMainViewModel.Data.Clear();

		    foreach (ApplicationRow row in res.Data)
		    {
			    AppMainViewModel.Data.Add(new AppRowVM(AppMainViewModel, row));
		    }

		    // MoreVM is appended last only when the provider reports further rows; More depends on
		    // it being the final item.
		    if (res.HasNextPage)
			    AppMainViewModel.Data.Add(new MoreVM(AppMainViewModel));
		}

		#endregion Load

		/// <summary>
		/// Only selected rows whose current RowType differs from the new type are written to the
		/// provider.
		/// </summary>
		public override void SelectedItemSet(ERowType newRowType)
        {
            foreach (AppDomainPauseVM row in AppMainViewModel.SelectedRows)
            {
                if ((row as AppRowVM).RowType != newRowType)
                {
                    MainWindow.DataProvider.SetApplicationType(row.Id, newRowType);
                }
            }
        }

        /// <summary>
        /// Fetches the next page of count rows, starting at offset _loadedRowCount, with the same
        /// filters that LoadList uses.
        /// </summary>
        public void More()
        {
            EOrderAppByColumn columnIndex = (EOrderAppByColumn) AppMainViewModel.ColumnSortedIndex;

            var model = ParentViewModel.ToolBarWithIntervalsViewModel.Model;

            var selectUserOrComputerViewModel = ParentViewModel.SelectUserOrComputerViewModel;

            var selectedUsers = selectUserOrComputerViewModel.SelectUserViewModel.SelectedUserList;
            var selectedComputers = selectUserOrComputerViewModel.SelectComputerViewModel.SelectedComputerList;

            DataLayer.ETypeFilter filter = ApplyFilter(_popModel);

            int count = App.DorsavanConfiguration.LoadRowCountMore();

            var args = GetArgumentForDbProvider(model);

            DataLayer.GetApplicationResult res = MainWindow.DataProvider
						.GetApplication(count, _loadedRowCount, SearchText, args.From, args.To, args.FromTime, args.ToTime, model.DayOfWeek, filter,
						                new List<long>(selectedUsers), selectedComputers, columnIndex,
						                AppMainViewModel.SortKindAsc ? EOrder.Asc : EOrder.Desc);

			// Example: with 50 loaded and count 25, the query starts at offset 50 and the total
			// becomes 75.
			_loadedRowCount += count;

		    // Drops the trailing MoreVM placeholder so the new rows follow the real data.
		    AppMainViewModel.Data.RemoveAt(AppMainViewModel.Data.Count - 1);

		    foreach (ApplicationRow row in res.Data)
		    {
			    AppMainViewModel.Data.Add(new AppRowVM(AppMainViewModel, row));
		    }

		    if (res.HasNextPage)
			    AppMainViewModel.Data.Add(new MoreVM(AppMainViewModel));
		}

		#region ToolTip

		/// <summary>
		/// Returns the top users for one application. Unlike the list loads, it passes the model's
		/// range directly, without narrowing to a selected hour.
		/// </summary>
		public List<ITopUserItem> LoadToolTip(long id)
        {
            var model = ParentViewModel.ToolBarWithIntervalsViewModel.Model;
            var selectUserOrComputerViewModel = ParentViewModel.SelectUserOrComputerViewModel;
            var selectedUsers = selectUserOrComputerViewModel.SelectUserViewModel.SelectedUserList;
            var selectedComputers = selectUserOrComputerViewModel.SelectComputerViewModel.SelectedComputerList;

            return MainWindow.DataProvider
                .GetTop5UsersForApplication(id,  
                    model.From, model.To, model.FromTime, model.ToTime, model.DayOfWeek, new List<long>(selectedUsers), selectedComputers);
        }

        #endregion
    }
}
