/*
 * Tracks navigation history as a current value plus undo and redo stacks. AddSnapShot and Home
 * push the old current onto undo, and Undo/Redo shift current between the two stacks. Values pass
 * through ObjectCopier.Clone on the way in and out, so callers only ever hold deep copies. Refresh
 * runs after each successful move.
 */
using System;
using System.Collections.Generic;
using Talderia.Dorsavan.Navigation;

namespace Talderia.Dorsavan.Navigation
{
	public class HistoryManager<T> : IHistoryManager<T> where T : IEquatable<T>
	{
		Stack<T> _undo = new Stack<T>();
		Stack<T> _redo = new Stack<T>();

		T _home;
		T _current;

		public Stack<T> UndoStack
		{
			get
			{
				return ObjectCopier.Clone(_undo);
			}
		}
		public Stack<T> RedoStack
		{
			get
			{
				return ObjectCopier.Clone(_redo);
			}
		}
		public bool CanUndo
		{
			get
			{
				return _undo.Count > 0;
			}
		}
		public bool CanRedo
		{
			get
			{
				return _redo.Count > 0;
			}
		}
		public T Current
		{
			get
			{
				return ObjectCopier.Clone(_current);
			}
		}

		public Action Refresh
		{
			get;
			set;
		}
		public Action HomeRefresh
		{
			get;
			set;
		}

		public HistoryManager(T init)
		{
			if(init == null)
				throw new ArgumentNullException("init");

			var home = ObjectCopier.Clone(init);
			_home = home;
			_current = home;
		}

		public void SetHome(T init)
		{
			_home = ObjectCopier.Clone(init);
		}
		public T GetHome()
		{
			return ObjectCopier.Clone(_home);
		}

		public void Undo()
		{
			if(CanUndo == false)
				return;

			_redo.Push(_current);
			_current = _undo.Pop();

			if(this.Refresh != null)
				this.Refresh();
		}
		public void Redo()
		{
			if(CanRedo == false)
				return;

			_undo.Push(_current);
			_current = _redo.Pop();

			if(this.Refresh != null)
				this.Refresh();
		}
		public void Home()
		{
			// Home becomes an ordinary undo step, and neither callback fires when current already
			// equals home.
			if(AddSnapShot(_home) == true)
			{
				if(this.HomeRefresh != null)
					this.HomeRefresh();

				if(this.Refresh != null)
					this.Refresh();
			}
		}

		public bool AddSnapShot(T info)
		{
			var clone = ObjectCopier.Clone(info);

			// Redo is emptied even when the snapshot matches current and false is returned.
			_redo.Clear();

			if(clone.Equals(_current))
				return false;

			_undo.Push(_current);
			_current = clone;

			return true;
		}
	}
}
