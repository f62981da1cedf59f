using System;
using System.Linq.Expressions;
using Talderia.Dorsavan.Navigation;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace Talderia.Dorsavan.Main.Controls
{
	/// <summary>
	/// Back and forward buttons over the navigation history held by the parent's Parent.
	/// </summary>
	public class NavigateViewModel : ViewModelBase
	{
		private ToolBarWithIntervalsViewModel _parent;

		/// <summary>
		/// Může navigovat dozadu
		/// </summary>
		public bool CanGoBack
		{
			// Read live from the history and not stored. UpdateButtonsState must follow any
			// history change, or bound buttons keep a stale state.
			get
			{
				return _parent.Parent.NavigationHistory.CanUndo;
			}
		}

		/// <summary>
		/// Může navigovat dopředu
		/// </summary>
		public bool CanGoNext
		{
			get
			{
				return _parent.Parent.NavigationHistory.CanRedo;
			}
		}

		/// <summary>
		/// Klik na tlačítko "Jít dozadu"
		/// </summary>
		public RelayCommand NavigateBackwardCommand { get; private set; }

		/// <summary>
		/// Klik na tlačítko "Jít dopředu"
		/// </summary>
		public RelayCommand NavigateForwardCommand { get; private set; }

		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="parent"></param>
		public NavigateViewModel(ToolBarWithIntervalsViewModel parent)
			: base()
		{
			// The parent is required, because every member dereferences it.
			if (parent == null) throw new ArgumentNullException("parent");
			_parent = parent;

			// Команды
			NavigateBackwardCommand = new RelayCommand(BackwardAction);
			// Neither command has a predicate; enabling relies on CanGoBack and CanGoNext.
			NavigateForwardCommand = new RelayCommand(ForwardAction);
		}

		#region Methods
		/// <summary>
		/// Реализация команды отмены навигации
		/// </summary>
		private void BackwardAction()
		{
			// Order: close the date panel, move through the history, then refresh both buttons.
			_parent.Parent.CloseDatePanel();
			_parent.Parent.NavigationHistory.Undo();
			UpdateButtonsState();
		}

		/// <summary>
		/// Реализация команды повтора навигации
		/// </summary>
		private void ForwardAction()
		{
			_parent.Parent.CloseDatePanel();
			_parent.Parent.NavigationHistory.Redo();
			UpdateButtonsState();
		}

		/// <summary>
		/// Обновить состояние(вкл/выкл) кнопок
		/// </summary>
		public void UpdateButtonsState()
		{
			RaisePropertyChanged(() => CanGoBack);
			RaisePropertyChanged(() => CanGoNext);
		}
		#endregion

	}
}
