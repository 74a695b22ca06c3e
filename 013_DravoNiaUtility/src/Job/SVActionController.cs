using System;
using System.Collections.Generic;

namespace DravoNia.Utility.Job
{
	/// <summary>
	/// Undo and redo history of SVActions. DoAction runs an action and records it when it
	/// succeeds; undoing moves it to the redo list, and a new action clears that list.
	/// </summary>
	public class SVActionController
	{
		readonly Stack<SVAction> history = new Stack<SVAction>();
		readonly Stack<SVAction> futures = new Stack<SVAction>();

		/// <summary>Raised whenever the undo or redo list changes.</summary>
		public event EventHandler HistoriesChanged;

		public int HistoryCount { get { return history.Count; } }
		public int FuturesCount { get { return futures.Count; } }

		/// <summary>Runs the action (initialising it first if needed); true when it was executed and recorded.</summary>
		public bool DoAction(SVAction action)
		{
			if (action == null) throw new ArgumentNullException("action");
			if (action.Status == SVActionStatus.NotInitialized) action.InitState();
			if (action.Status == SVActionStatus.Failed) return false;
			action.Do();
			if (action.Status != SVActionStatus.Executed) return false;
			history.Push(action);
			ClearFutures();
			OnHistoriesChanged();
			return true;
		}

		/// <summary>Undoes the last action and makes it the next redo; false when there is none or the undo failed.</summary>
		public bool UndoLastAction()
		{
			if (history.Count == 0) return false;
			SVAction action = history.Pop();
			action.Undo();
			bool ok = action.Status != SVActionStatus.Failed;
			if (ok) futures.Push(action);
			else action.Dispose();
			OnHistoriesChanged();
			return ok;
		}

		/// <summary>Does the last undone action again; false when there is none or it failed.</summary>
		public bool RedoNext()
		{
			if (futures.Count == 0) return false;
			SVAction action = futures.Pop();
			action.Do();
			bool ok = action.Status == SVActionStatus.Executed;
			if (ok) history.Push(action);
			else action.Dispose();
			OnHistoriesChanged();
			return ok;
		}

		/// <summary>The action the next undo would undo, or null.</summary>
		public SVAction GetLastAction() { return history.Count > 0 ? history.Peek() : null; }

		/// <summary>The action the next redo would do, or null.</summary>
		public SVAction GetNextRedoAction() { return futures.Count > 0 ? futures.Peek() : null; }

		/// <summary>Forgets both lists.</summary>
		public void Clear()
		{
			foreach (var a in history) a.Dispose();
			history.Clear();
			ClearFutures();
			OnHistoriesChanged();
		}

		void ClearFutures()
		{
			foreach (var a in futures) a.Dispose();
			futures.Clear();
		}

		protected virtual void OnHistoriesChanged()
		{
			var h = HistoriesChanged;
			if (h != null) h(this, EventArgs.Empty);
		}
	}
}
