namespace ValbeVio.MainGUI.Enums.GalleryViewer
{
    /// <summary>
    /// Defines location of display overlay relative to parent control.
    /// </summary>
    public enum DisplayOverlayLocation
    {
        /// <summary>
        /// Place overlay at the top of the parent control (center).
        /// </summary>
        Top,

        /// <summary>
        /// Place overlay at the top left of the parent control.
        /// </summary>
        TopLeft,

        /// <summary>
        /// Place overlay at the top right of the parent control.
        /// </summary>
        TopRight,

        /// <summary>
        /// Place overlay at the bottom of the parent control (center).
        /// </summary>
        Bottom,

        /// <summary>
        /// Place overlay at the bottom left of the parent control.
        /// </summary>
        BottomLeft,

        /// <summary>
        /// Place overlay at the bottom right of the parent control.
        /// </summary>
        BottomRight
    }
}
