using System;

namespace DravoNia.Modeling.Storage
{
    /// <summary>
    /// Interface describing functions for stateful objects or
    /// actions that can be undone or redone at arbitrary steps.
    /// </summary>
    public interface IUndoRedo
    {
        /// <summary>
        /// Undo and Redo step back and forward through recorded states.
        /// </summary>
        void Undo();
        void Redo();
        /// <summary>
        /// Called when the current state is committed.
        /// </summary>
        void OnCommit(EventArgs e);
    }
}
