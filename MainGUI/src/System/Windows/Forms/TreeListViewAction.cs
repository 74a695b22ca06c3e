namespace System.Windows.Forms
{
    /// <summary>
    /// Items can expand by keyboard or
    /// by mouse
    /// </summary>
    [Serializable]
    public enum TreeListViewAction
    {
        /// <summary>
        /// Records what caused an expand or collapse; Unknown when the cause cannot be told.
        /// </summary>
        ByKeyboard,
        ByMouse,
        Collapse,
        Expand,
        Unknown,
    }
}
