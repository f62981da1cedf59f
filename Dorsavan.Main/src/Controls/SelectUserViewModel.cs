using System;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
using Talderia.Dorsavan.Navigation;

namespace Talderia.Dorsavan.Main.Controls
{
	/// <summary>
	/// User picker of the side panel. The rows belong to the parent; only the selection list is
	/// created here.
	/// </summary>
	public class SelectUserViewModel : ViewModelBase
	{
		/// <summary>
		/// Ссылка на родителя
		/// </summary>
		private MainViewModel _parent;
		// -------------------------------------------------------------------
		#region Properties

		/// <summary>
		/// Список всех пользователей
		/// </summary>
		public ObservableCollection<UserRow> UserList
		{
			get
			{
				return _parent.UserList;
			}
		}

		/// <summary>
		/// Список выбранных пользователей
		/// </summary>
		public UserList SelectedUserList { get; private set; }

		/// <summary>
		/// Модель представления кнопки сворачивания в стиле Plus-Minus
		/// </summary>
		public PlusMinusButtonViewModel PlusMinusButtonViewModel { get; private set; }

		/// <summary>
		/// Выбрать всех пользователей
		/// </summary>
		public RelayCommand SelectAllUsersCommand { get; private set; }
		#endregion
		
		// -------------------------------------------------------------------
		#region Constructors
		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="parent"></param>
		public SelectUserViewModel(MainViewModel parent)
		{
			_parent = parent;

			SelectedUserList = new UserList();

			SelectAllUsersCommand = new RelayCommand(SelectAllUsersAction);

			PlusMinusButtonViewModel = new PlusMinusButtonViewModel();
			// The users section starts expanded; the computers section starts collapsed.
			PlusMinusButtonViewModel.IsExpanded = true;
		}
		#endregion

		// -------------------------------------------------------------------
		/// <summary>
		/// Установить данные
		/// </summary>
		public void Set(HistorySnapShot snapShot)
		{
			// Ставим галки согласно снимку
			foreach (var userRow in UserList)
			{
				// Every row is reset, so rows missing from the snapshot are cleared. An empty
				// SelectedUsers clears them all.
				if (snapShot.SelectedUsers.Contains(userRow.Id))
				{
					userRow.IsSelected = true;
				}
				else
				{
					userRow.IsSelected = false;
				}
			}
			// The existing SelectedUserList object is updated through Set, not replaced, so
			// bindings keep the same instance.
			SelectedUserList.Set(snapShot.SelectedUsers);
		}

		/// <summary>
		/// Выбрать всех пользователей
		/// </summary>
		private void SelectAllUsersAction()
		{
			// Ставим все галки в true
			foreach (var userRow in UserList)
			{
				userRow.IsSelected = true;
			}

			// Получаем текущий снимок
			HistorySnapShot snapShot = _parent.NavigationHistory.Current;

			// Получаем список выделенных пользователей
			UserList list = new UserList();
			// Every row was just checked, so this collects all user ids.
			foreach (var userRow in _parent.UserList)
			{
				if (userRow.IsSelected)
				{
					list.Add(userRow.Id);
				}
			}
			// Sorted so the same selection always gives the same list; picks 7 then 3 give [3, 7].
			// If AddSnapShot returns false, the rows stay checked but the list and data are not
			// refreshed.
			list.Sort();

			// Устанавливаем новый выбор пользователей в снимок
			snapShot.SelectedUsers = list;

			// Добавляем новый снимок в историю
			if (_parent.NavigationHistory.AddSnapShot(snapShot))
			{
				// Устанавливаем новые данные для списка выбранных пользователей
				_parent.SelectUserOrComputerViewModel.SelectUserViewModel.SelectedUserList.Set(list);

				// Обновляем информацию с учётом новых данных выбора
				_parent.UpdateData();
			}
		}
	}
}
