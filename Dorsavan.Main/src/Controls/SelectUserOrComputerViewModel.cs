using System;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
using Talderia.Dorsavan.Navigation;

namespace Talderia.Dorsavan.Main.Controls
{
	/// <summary>
	/// Side panel view model. It holds the user and computer pickers and applies history snapshots
	/// to both.
	/// </summary>
	public class SelectUserOrComputerViewModel : ViewModelBase
	{
		/// <summary>
		/// Ссылка на родителя
		/// </summary>
		private MainViewModel _parent;
		public MainViewModel Parent
		{
			get
			{
				return _parent;
			}
		}

		/// <summary>
		/// Панель "Выбор пользователя"
		/// </summary>
		public SelectUserViewModel SelectUserViewModel { get; private set; }

		/// <summary>
		/// Панель "Выбор компьютера"
		/// </summary>
		public SelectComputerViewModel SelectComputerViewModel { get; private set; }

		/// <summary>
		/// Прикрепить панель
		/// </summary>
		public RelayCommand DockCommand { get; private set; }

		/// <summary>
		/// Выбрать всех 
		/// </summary>
		public RelayCommand SelectAllUsersAndComputersCommand { get; private set; }

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="parent"></param>
		public SelectUserOrComputerViewModel(MainViewModel parent)
			: base()
		{
			// The parent is required; both child view models are built from it.
			if (parent == null) throw new ArgumentNullException("parent");
			_parent = parent;

			// Команды
			DockCommand = new RelayCommand(DockCore);
			SelectAllUsersAndComputersCommand = new RelayCommand(SelectAllUsersAndComputersAction);

			// Модели для списков пользователя и компьютера
			SelectUserViewModel = new SelectUserViewModel(parent);
			SelectComputerViewModel = new SelectComputerViewModel(parent);
		}

		#region Methods
		/// <summary>
		/// Закрепление и открепление боковой панели
		/// </summary>
		private void DockCore()
		{
			// The docking state lives on the parent; this only flips it.
			_parent.IsDockedPanel = !_parent.IsDockedPanel;
		}

		/// <summary>
		/// Установить данные
		/// </summary>
		public void Set(HistorySnapShot snapShot)
		{
			// Users first, then computers; both read the same snapshot.
			SelectUserViewModel.Set(snapShot);
			SelectComputerViewModel.Set(snapShot);
		}

		/// <summary>
		/// Выбрать всех пользователей и компьютеры
		/// </summary>
		private void SelectAllUsersAndComputersAction()
		{
			// Each command adds its own snapshot and may call UpdateData. One click on Select all
			// can therefore create two history entries and two updates.
			SelectUserViewModel.SelectAllUsersCommand.Execute(null);
			SelectComputerViewModel.SelectAllComputersCommand.Execute(null);
		}	
		#endregion


	}
}
