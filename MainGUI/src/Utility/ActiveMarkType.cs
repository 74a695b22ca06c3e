namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// Represents which mark is active for a RangeBar.
    /// </summary>
    public enum ActiveMarkType
    {
        /// <summary>
        /// No active marks.
        /// </summary>
        None,

        /// <summary>
        /// The left mark is active.
        /// </summary>
        Left,

        /// <summary>
        /// The right mark is active.
        /// </summary>
        Right
    }
}
