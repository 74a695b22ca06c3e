namespace ValbeVio.MainGUI.Enums.GalleryViewer
{
    /// <summary>
    /// Defines placement of display overlay relative to Outside or Inside of parent control.
    /// </summary>
    public enum DisplayOverlayPlacement
    {
        /// <summary>
        /// Place overlay Inside of parent.
        /// </summary>
        Inside,

        /// <summary>
        /// Place overlay Outside of parent.
        /// </summary>
        Outside
    }
}
