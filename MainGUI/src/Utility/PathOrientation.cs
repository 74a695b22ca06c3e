namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// Represents orientation of path drawn by the user.
    /// </summary>
    public enum PathOrientation
    {
        /// <summary>
        /// The path is oriented clockwise.
        /// </summary>
        Clockwise,

        /// <summary>
        /// The path is oriented counter clockwise.
        /// </summary>
        CounterClockwise,

        /// <summary>
        /// The orientation could not be determined.
        /// </summary>
        Invalid
    }
}
