namespace System.Windows.Forms
{
    /// <summary>
    /// Item can expand when double click
    /// on node icon or entire item
    /// </summary>
    [Serializable]
    public enum TreeListViewExpandMethod
    {
        /// <summary>
        /// None turns double-click expansion off.
        /// </summary>
        IconDbleClick,
        EntireItemDbleClick,
        ItemOnlyDbleClick,
        None
    }
}
