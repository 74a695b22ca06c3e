namespace DravoNia.Imaging.History
{
    /// <summary>
    /// Whether an edit action is being done (None/Normal), undone, redone or committed; the
    /// editors name the same states in different casings.
    /// </summary>
    public enum UndoRedoStatus
    {
        None = 0,
        NONE = None,
        NEITHER = None,
        Normal = None,
        Undo,
        UNDO = Undo,
        Redo,
        REDO = Redo,
        Commit
    }
}
