using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
using System.Windows;
using System.Linq.Expressions;

namespace Talderia.Dorsavan.Main.Controls
{
	/// <summary>
	/// Модель представления кнопки сворачивания в стиле Plus-Minus
	/// </summary>
	public class PlusMinusButtonViewModel : ViewModelBase
	{
		/// <summary>
		/// Развёрнута
		/// </summary>
		private bool _isExpanded;
		/// <summary>
		/// Starts false unless the owner sets it. Equal values are ignored, so PropertyChanged
		/// fires only on a real change.
		/// </summary>
		public bool IsExpanded 
		{
			get 
			{
				return _isExpanded;
			}
			set 
			{
				if (_isExpanded == value)
				{
					return;
				}


				_isExpanded = value;
				RaisePropertyChanged(() => IsExpanded);
			}
		}

		/// <summary>
		/// Нажатие Plus или Minus
		/// </summary>
		public RelayCommand PlusMinusCommand { get; private set; }

		// -------------------------------------------------------------------
		/// <summary>
		/// Конструктор
		/// </summary>
		public PlusMinusButtonViewModel()
		{
			// Команды
			PlusMinusCommand = new RelayCommand(PlusMinusAction);
		}

		/// <summary>
		/// Реализация команды Plus или Minus
		/// </summary>
		private void PlusMinusAction()
		{
			// Инвертируем
			IsExpanded = !IsExpanded;
		}
	}
}
