namespace ValbeVio.RalnoTec.Tools.MaskEditTool
{
    /// <summary>
    /// How new mask shapes are drawn (MaskEditPanel buttons, MaskEditTool.switchEditingMode).
    /// </summary>
    public enum MaskEditDrawMode
    {
        FreeFormPolygon,
        Polygon,
        Line,
        FreeFormLine
    }

    /// <summary>
    /// Kind of a mask edit shape: drawn in 2-D, a 3-D shape from the tracking view, or an image
    /// processing operation on a plane, the whole mask or the selected objects.
    /// </summary>
    public enum EditShapeType
    {
        shape2D,
        shape3D,
        imageProcessingOperationPlane,
        imageProcessingOperation,
        imageProcessingOperationSelectedObjects
    }

    /// <summary>
    /// State of a shape: only drawn, or to be added to / cut from the mask
    /// (MaskEditCommandArgs.op gives it as a number).
    /// </summary>
    public enum EditShapeState
    {
        Drawn,
        Add,
        Delete
    }

    /// <summary>
    /// 3-D command shapes sent by the tracking view (MaskEditCommandArgs.shape gives it as a number).
    /// </summary>
    public enum EditShape3DType
    {
        Sphere,
        Cube,
        Plane,
        DilateErodeWholeMask,
        DilateErodeSelectedObjects
    }

    /// <summary>
    /// What an undoable mask edit did (named in the history by MaskEditActions.GetActionString).
    /// </summary>
    public enum MaskEditActionType
    {
        None,
        MaskDrawnAdd,
        MaskDrawnRemove,
        MaskAdd,
        MaskRemove
    }

    /// <summary>
    /// Undo/redo state of a mask edit. A new edit (NONE) is done by MaskEditSVAction as Normal, an
    /// undone one (UNDO) as Undo.
    /// </summary>
    public enum UndoRedoStatus
    {
        NONE,
        UNDO,
        REDO,
        Commit,
        Normal = NONE,
        Undo = UNDO
    }
}
