/*
 * Drives the web-domain list tab by paging domain rows from MainWindow.DataProvider into
 * DomainMainViewModel.Data. LoadList rebuilds the list from offset 0 using the toolbar range, day
 * of week, selected users and computers, search text, filter and sort. More fetches the block
 * after _loadedRowCount and appends it. Both finish with a MoreVM row when another page exists.
 * DomainMainViewModel.SelectedRows is kept in step with each row's IsSelected flag, and it drives
 * SelectedItemSet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talderia.Dorsavan.Navigation;
using Talderia.Dorsavan.Data;
using Talderia.Dorsavan.DataLayer;
using Talderia.Dorsavan.Interfaces;
using Talderia.Dorsavan.MyListLibrary;
using Talderia.Dorsavan.Configuration;

namespace Talderia.Dorsavan.Main.Controls.List.Controls
{
	public class DomainsViewModel : LogListViewModel, IAppsViewModel
	{
		#region Properties
		public DomainMainViewModel DomainMainViewModel
		{
			get;
			private set;
		}

		public override bool IsSelectedTab
		{
			// The value comes from the tab manager's model rather than a field, so after the
			// setter raises its notification, readers see whatever state TryChangeWebTab left.
			get { return ParentViewModel.SelectedTabManager.Model.IsSelectedWebTab; }
			set
			{
				ParentViewModel.SelectedTabManager.TryChangeWebTab(value);
				RaisePropertyChanged(() => IsSelectedTab);
			}
		}
		#endregion Properties

		#region members
		/// <summary>
		/// Rows currently covered from offset 0; zero means nothing has been loaded, so the next
		/// LoadList takes RowCount.
		/// </summary>
		private int _loadedRowCount = 0;
		private PopModel _popModel = new PopModel();
		#endregion Members

		#region Constructor
		public DomainsViewModel(MainViewModel parentViewModel)
		{
			if (parentViewModel == null)
			{
				throw new ArgumentNullException("parentViewModel");
			}
			ParentViewModel = parentViewModel;

			DomainMainViewModel = new DomainMainViewModel(this);

			// Selection changes raised by DomainMainViewModel reach SelectedRows only through this
			// subscription.
			DomainMainViewModel.DoUpdateSelection += UpdateSelect;
		}
		#endregion

		#region Public Interface
		public PopModel GetPopModel()
		{
			return _popModel;
		}
		#region Select
		/// <summary>
		/// Adds or removes each AppDomainPauseVM according to its IsSelected flag; the Contains
		/// checks keep SelectedRows free of duplicates, and other item types are skipped.
		/// </summary>
		private void UpdateSelect(List<IListItem> data)
		{
			foreach (var listItem in data)
			{
				var item = listItem as AppDomainPauseVM;
				if (item == null)
				{
					continue;
				}
				if (item.IsSelected)
				{
					if (!DomainMainViewModel.SelectedRows.Contains(item))
					{
						DomainMainViewModel.SelectedRows.Add(item);
					}
				}
				else
				{
					if (DomainMainViewModel.SelectedRows.Contains(item))
					{
						DomainMainViewModel.SelectedRows.Remove(item);
					}
				}
			}
		}
		#endregion
		public override void UpdateList()
		{
			LoadList();
			// Unlike UpdateListWithoutGraphs, this also asks the parent to redraw its line graph.
			ParentViewModel.UpdateLineGraph();
		}

		public override void UpdateListWithoutGraphs()
		{
			LoadList();
		}


		public override void UnselectSelectedRows()
		{
			foreach (var row in DomainMainViewModel.Data)
			{
				row.IsSelected = false;
			}
			// Both the row flags and the list are cleared, so later selection updates start empty.
			DomainMainViewModel.SelectedRows = new List<AppDomainPauseVM>();
		}

		public void LoadList()
		{
			LoadList(false);
		}

		public void LoadList(bool resetOffset)
		{
			// A normal reload keeps the enlarged count: with RowCount 50 and two More calls of 20,
			// _loadedRowCount is 90, and LoadList(false) refetches 90 rows from offset 0.
			if (resetOffset || _loadedRowCount == 0)
			{
				_loadedRowCount = RowCount;
			}
			var sort = (EOrderWebByColumn)DomainMainViewModel.ColumnSortedIndex;

			var toolBarModel = ParentViewModel.ToolBarWithIntervalsViewModel.Model;
			var selectUserOrComputerViewModel = ParentViewModel.SelectUserOrComputerViewModel;

			var selectedUsers = selectUserOrComputerViewModel.SelectUserViewModel.SelectedUserList;
			var selectedComputers = selectUserOrComputerViewModel.SelectComputerViewModel.SelectedComputerList;

			var viewType = ApplyFilter(_popModel);

			var argument = GetArgumentForDbProvider(toolBarModel);

			// The user list is passed as a new List copy.
			var datasource = MainWindow.DataProvider.GetWeb(_loadedRowCount, 0, SearchText, argument.From, argument.To, argument.FromTime, argument.ToTime
				, toolBarModel.DayOfWeek, viewType, new List<long>(selectedUsers), selectedComputers, sort,
				DomainMainViewModel.SortKindAsc ? EOrder.Asc : EOrder.Desc);
			// The rows are rebuilt, so the selection list is replaced instead of holding rows no
			// longer in Data.
			DomainMainViewModel.SelectedRows = new List<AppDomainPauseVM>();
			DomainMainViewModel.Data.Clear();
			foreach (var row in datasource.Data)
			{
				DomainMainViewModel.Data.Add(new WebRowVM(DomainMainViewModel, row));
			}
			if (datasource.HasNextPage)
			{
				DomainMainViewModel.Data.Add(new MoreVM(DomainMainViewModel));
			}
		}

		public override void SelectedItemSet(ERowType newRowType)
		{
			foreach (var appDomainPauseVm in DomainMainViewModel.SelectedRows)
			{
				// Only rows whose type differs from newRowType are written to the data provider.
				if ((appDomainPauseVm as WebRowVM).RowType != newRowType)
				{
					MainWindow.DataProvider.SetDomainType(appDomainPauseVm.Id, newRowType);
				}
			}
		}

		/// <summary>
		/// Fetches the next page starting at offset _loadedRowCount and appends it to the list.
		/// </summary>
		public void More()
		{
			var sort = (EOrderWebByColumn)DomainMainViewModel.ColumnSortedIndex;

			var toolBarModel = ParentViewModel.ToolBarWithIntervalsViewModel.Model;
			var selectUserOrComputerViewModel = ParentViewModel.SelectUserOrComputerViewModel;

			var selectedUsers = selectUserOrComputerViewModel.SelectUserViewModel.SelectedUserList;
			var selectedComputers = selectUserOrComputerViewModel.SelectComputerViewModel.SelectedComputerList;

			var viewType = ApplyFilter(_popModel);
			var nextRows = App.DorsavanConfiguration.LoadRowCountMore();
			var argument = GetArgumentForDbProvider(toolBarModel);
			var datasource = MainWindow.DataProvider.GetWeb(nextRows, _loadedRowCount, SearchText, argument.From, argument.To, argument.FromTime, argument.ToTime
				, toolBarModel.DayOfWeek, viewType, new List<long>(selectedUsers), selectedComputers, sort,
				DomainMainViewModel.SortKindAsc ? EOrder.Asc : EOrder.Desc);

			_loadedRowCount += nextRows;
			// The last item is taken to be the MoreVM placeholder added by the previous load; with
			// _loadedRowCount 50 and nextRows 20, rows 50 to 69 are fetched and the count becomes
			// 70.
			DomainMainViewModel.Data.RemoveAt(DomainMainViewModel.Data.Count - 1);
			foreach (var row in datasource.Data)
			{
				DomainMainViewModel.Data.Add(new WebRowVM(DomainMainViewModel, row));
			}
			if (datasource.HasNextPage)
			{
				DomainMainViewModel.Data.Add(new MoreVM(DomainMainViewModel));
			}
		}

		public List<ITopUserItem> LoadToolTip(long id)
		{
			var toolBarModel = ParentViewModel.ToolBarWithIntervalsViewModel.Model;
			var selectUserOrComputerViewModel = ParentViewModel.SelectUserOrComputerViewModel;

			var selectedUsers = selectUserOrComputerViewModel.SelectUserViewModel.SelectedUserList;
			var selectedComputers = selectUserOrComputerViewModel.SelectComputerViewModel.SelectedComputerList;


			// Reads the toolbar values directly instead of GetArgumentForDbProvider, and passes no
			// search text, filter or sort.
			return MainWindow.DataProvider.GetTop5UsersForDomains(id, toolBarModel.From, toolBarModel.To, toolBarModel.FromTime, toolBarModel.ToTime,
				toolBarModel.DayOfWeek, new List<long>(selectedUsers), selectedComputers);
		}
		#endregion
	}
}
