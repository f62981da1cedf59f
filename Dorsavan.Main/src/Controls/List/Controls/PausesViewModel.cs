/*
 * Drives the pause list tab by paging pause rows from MainWindow.DataProvider into
 * PauseMainViewModel.Data. It follows the same paging scheme as the domain list: LoadList rebuilds
 * from offset 0 and More appends the block after _loadedRowCount behind a trailing MoreVM row. It
 * does not use search text, a filter model, row selection or tooltips.
 */
using System;
using Talderia.Dorsavan.Navigation;
using Talderia.Dorsavan.Data;
using Talderia.Dorsavan.DataLayer;
using Talderia.Dorsavan.Interfaces;
using Talderia.Dorsavan.MyListLibrary;
using Talderia.Dorsavan.Configuration;
using System.Collections.Generic;

namespace Talderia.Dorsavan.Main.Controls.List.Controls
{
	public class PausesViewModel : LogListViewModel, IAppsViewModel
	{
		#region Properties

		public PauseMainViewModel PauseMainViewModel
		{
			get;
			private set;
		}

		public override bool IsSelectedTab
		{
			get {return ParentViewModel.SelectedTabManager.Model.IsSelectedPauseTab;}
			set
			{
				// The getter reads the tab manager's model, so the notification reports whatever
				// TryChangePauseTab left.
				ParentViewModel.SelectedTabManager.TryChangePauseTab(value);
				RaisePropertyChanged(() => IsSelectedTab);
			}
		}
		#endregion

		#region Constructor
		public PausesViewModel(MainViewModel parentViewModel)
		{
			if (parentViewModel == null)
			{
				throw new ArgumentNullException("parentViewModel");
			}
			PauseMainViewModel = new PauseMainViewModel(this);
			ParentViewModel = parentViewModel;
		}
		#endregion

		#region Members
		/// <summary>
		/// Zero means nothing is loaded, so the next LoadList starts from RowCount.
		/// </summary>
		private int _loadedRowCount = 0;
		#endregion

		#region Public Interface
		public PopModel GetPopModel()
		{
			// There is no filter model for pauses, so callers receive null.
			return null;
		}

		public override void UpdateList()
		{
			// Unlike the domain list, this refreshes no graph, so both update methods do the same
			// work.
			LoadList();
		}

		public override void UpdateListWithoutGraphs()
		{
			LoadList();
		}

		/// <summary>
		/// Left empty because this list keeps no selection to clear.
		/// </summary>
		public override void UnselectSelectedRows()
		{
		}

		public void LoadList()
		{
			LoadList(false);
		}

		public void LoadList(bool resetOffset)
		{

			// A reload without reset refetches every row already paged in, for example 70 after
			// one More of 20 on a RowCount of 50.
			if (resetOffset || _loadedRowCount == 0)
			{
				_loadedRowCount = RowCount;
			}
			var sort = (EOrderPauseByColumn)PauseMainViewModel.ColumnSortedIndex;

			var toolBarModel = ParentViewModel.ToolBarWithIntervalsViewModel.Model;
			var selectUserOrComputerViewModel = ParentViewModel.SelectUserOrComputerViewModel;

			var selectedUsers = selectUserOrComputerViewModel.SelectUserViewModel.SelectedUserList;
			var selectedComputers = selectUserOrComputerViewModel.SelectComputerViewModel.SelectedComputerList;

			var argument = GetArgumentForDbProvider(toolBarModel);

			var datasource = MainWindow.DataProvider.GetPause(_loadedRowCount, 0, argument.From, argument.To, argument.FromTime, argument.ToTime
				, toolBarModel.DayOfWeek, new List<long>(selectedUsers), selectedComputers, sort,
				PauseMainViewModel.SortKindAsc ? EOrder.Asc : EOrder.Desc);
			// Only the rows are cleared here; no selection list is reset.
			PauseMainViewModel.Data.Clear();
			foreach (var row in datasource.Data)
			{
				PauseMainViewModel.Data.Add(new PauseRowVM(PauseMainViewModel, row));
			}
			if (datasource.HasNextPage)
			{
				PauseMainViewModel.Data.Add(new MoreVM(PauseMainViewModel));
			}
		}

		public void More()
		{
			var sort = (EOrderPauseByColumn)PauseMainViewModel.ColumnSortedIndex;

			var toolBarModel = ParentViewModel.ToolBarWithIntervalsViewModel.Model;
			var selectUserOrComputerViewModel = ParentViewModel.SelectUserOrComputerViewModel;

			var selectedUsers = selectUserOrComputerViewModel.SelectUserViewModel.SelectedUserList;
			var selectedComputers = selectUserOrComputerViewModel.SelectComputerViewModel.SelectedComputerList;

			var nextRows = App.DorsavanConfiguration.LoadRowCountMore();

			var argument = GetArgumentForDbProvider(toolBarModel);
			var datasource = MainWindow.DataProvider.GetPause(nextRows, _loadedRowCount, argument.From, argument.To, argument.FromTime, argument.ToTime
				, toolBarModel.DayOfWeek, new List<long>(selectedUsers), selectedComputers, sort,
				PauseMainViewModel.SortKindAsc ? EOrder.Asc : EOrder.Desc);

			_loadedRowCount += nextRows;
			// The last item is expected to be the MoreVM placeholder from the previous load, and
			// it is replaced by the new rows.
			PauseMainViewModel.Data.RemoveAt(PauseMainViewModel.Data.Count - 1);
			foreach (var row in datasource.Data)
			{
				PauseMainViewModel.Data.Add(new PauseRowVM(PauseMainViewModel, row));
			}
			if (datasource.HasNextPage)
			{
				PauseMainViewModel.Data.Add(new MoreVM(PauseMainViewModel));
			}
		}

		public List<ITopUserItem> LoadToolTip(long id)
		{
			// The pause list offers no per-row top-user tooltip.
			throw new NotSupportedException();
		}
		#endregion
	}
}
