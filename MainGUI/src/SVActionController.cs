using System;
using System.Collections.Generic;
using DravoNia.Utility.Job;

namespace ValbeVio.MainGUI
{
    /// <summary>
    /// Undo/redo keeper of the application (ApplicationStateModel.ActionController). Actions done
    /// through it go on the history; undoing moves them to the futures, redoing moves them back.
    /// Doing a new action drops the futures.
    /// </summary>
    public class SVActionController
    {
        private readonly Stack<SVAction> histories = new Stack<SVAction>();
        private readonly Stack<SVAction> futures = new Stack<SVAction>();

        /// <summary>
        /// Raised whenever the history or the futures change.
        /// </summary>
        public event EventHandler HistoriesChanged;

        public int HistoryCount { get { return histories.Count; } }

        public int FuturesCount { get { return futures.Count; } }

        /// <summary>
        /// Initializes and runs the action; it is recorded only when it did not fail.
        /// </summary>
        public void DoAction(SVAction action)
        {
            if (action == null)
                return;

            action.InitState();
            if (action.Status != SVActionStatus.Failed)
                action.Do();

            if (action.Status == SVActionStatus.Failed)
            {
                action.Dispose();
                return;
            }

            histories.Push(action);
            DisposeAll(futures);
            OnHistoriesChanged();
        }

        public void UndoLastAction()
        {
            if (histories.Count == 0)
                return;

            SVAction action = histories.Pop();
            action.Undo();
            if (action.Status == SVActionStatus.Failed)
                action.Dispose();
            else
                futures.Push(action);
            OnHistoriesChanged();
        }

        public void RedoNext()
        {
            if (futures.Count == 0)
                return;

            SVAction action = futures.Pop();
            action.Do();
            if (action.Status == SVActionStatus.Failed)
                action.Dispose();
            else
                histories.Push(action);
            OnHistoriesChanged();
        }

        /// <summary>
        /// The action the next undo would revert, or null.
        /// </summary>
        public SVAction GetLastAction()
        {
            return histories.Count > 0 ? histories.Peek() : null;
        }

        /// <summary>
        /// The action the next redo would run, or null.
        /// </summary>
        public SVAction GetNextRedoAction()
        {
            return futures.Count > 0 ? futures.Peek() : null;
        }

        /// <summary>
        /// Forgets every recorded action.
        /// </summary>
        public void Clear()
        {
            DisposeAll(histories);
            DisposeAll(futures);
            OnHistoriesChanged();
        }

        private static void DisposeAll(Stack<SVAction> actions)
        {
            while (actions.Count > 0)
                actions.Pop().Dispose();
        }

        protected virtual void OnHistoriesChanged()
        {
            EventHandler handler = HistoriesChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
