using System;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Talderia.Dorsavan.Navigation;
using GalaSoft.MvvmLight.Command;

namespace Talderia.Dorsavan.Main.Controls
{
	/// <summary>
	/// Computer picker of the side panel. The rows belong to the parent; only the selection list is
	/// created here.
	/// </summary>
	public class SelectComputerViewModel : ViewModelBase
	{
		/// <summary>
		/// Ссылка на родителя
		/// </summary>
		private MainViewModel _parent;
		// -------------------------------------------------------------------
		#region Properties

		/// <summary>
		/// Список всех компьютеров
		/// </summary>
		public ObservableCollection<ComputerRow> ComputerList
		{
			get
			{
				return _parent.ComputerList;
			}
		}

		/// <summary>
		/// Список выбранных компьютеров
		/// </summary>
		public ComputerList SelectedComputerList { get; private set; }

		/// <summary>
		/// Модель представления кнопки сворачивания в стиле Plus-Minus
		/// </summary>
		public PlusMinusButtonViewModel PlusMinusButtonViewModel { get; set; }

		/// <summary>
		/// Выбрать все компьютеры
		/// </summary>
		public RelayCommand SelectAllComputersCommand { get; private set; }
		#endregion

		// -------------------------------------------------------------------
		#region Constructors
		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="parent"></param>
		public SelectComputerViewModel(MainViewModel parent)
		{
			_parent = parent;

			SelectedComputerList = new ComputerList();

			SelectAllComputersCommand = new RelayCommand(SelectAllComputersAction);

			// IsExpanded keeps its default of false, so the computers section starts collapsed.
			PlusMinusButtonViewModel = new PlusMinusButtonViewModel();
		}
		#endregion

		// -------------------------------------------------------------------
		/// <summary>
		/// Установить данные
		/// </summary>
		public void Set(HistorySnapShot snapShot)
		{
			// Ставим галки согласно снимку
			foreach (var computerRow in ComputerList)
			{
				// Every row is reset, so rows missing from the snapshot are cleared. An empty
				// SelectedComputers clears them all.
				if (snapShot.SelectedComputers.Contains(computerRow.Id))
				{
					computerRow.IsSelected = true;
				}
				else
				{
					computerRow.IsSelected = false;
				}
			}
			// Unlike the user picker, the property is pointed at the snapshot's list instead of
			// being filled through Set. The private setter raises no change notification.
			SelectedComputerList = snapShot.SelectedComputers;
		}

		/// <summary>
		/// Выбрать все компьютеры
		/// </summary>
		private void SelectAllComputersAction()
		{
			// Ставим все галки в true
			foreach (var computerRow in ComputerList)
			{
				computerRow.IsSelected = true;
			}

			// Получаем текущий снимок
			HistorySnapShot snapShot = _parent.NavigationHistory.Current;

			// Получаем список выделенных компьютеров
			ComputerList list = new ComputerList();
			// Every row was just checked, so this collects all computer ids.
			foreach (var computerRow in _parent.ComputerList)
			{
				if (computerRow.IsSelected)
				{
					list.Add(computerRow.Id);
				}
			}
			// Sorted so the same selection always gives the same list; picks 9 then 2 give [2, 9].
			// If AddSnapShot returns false, the rows stay checked but the list and data are not
			// refreshed.
			list.Sort();

			// Устанавливаем новый выбор компьютеров в снимок
			snapShot.SelectedComputers = list;

			// Добавляем новый снимок в историю
			if (_parent.NavigationHistory.AddSnapShot(snapShot))
			{
				// Устанавливаем новые данные для списка выбранных компьютеров
				_parent.SelectUserOrComputerViewModel.SelectComputerViewModel.SelectedComputerList = list;

				// Обновляем информацию с учётом новых данных выбора
				_parent.UpdateData();
			}
		}
	}
}
