/*
 * Contract for an undo/redo history of T values with a resettable home value, Refresh and
 * HomeRefresh callbacks, and read access to both stacks.
 */
using System;
using System.Collections.Generic;
using Talderia.Dorsavan.Navigation;

namespace Talderia.Dorsavan.Navigation
{
	public interface IHistoryManager<T>
	{
		bool CanUndo
		{
			get;
		}
		bool CanRedo
		{
			get;
		}
		T Current
		{
			get;
		}
		Action Refresh
		{
			get;
			set;
		}
		Action HomeRefresh
		{
			get;
			set;
		}
		Stack<T> UndoStack
		{
			get;
		}
		Stack<T> RedoStack
		{
			get;
		}

		void Undo();
		void Redo();
		void Home();

		bool AddSnapShot(T info);

		T GetHome();
		void SetHome(T init);
	}
}
