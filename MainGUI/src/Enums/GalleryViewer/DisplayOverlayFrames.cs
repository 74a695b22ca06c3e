namespace ValbeVio.MainGUI.Enums.GalleryViewer
{
    /// <summary>
    /// How display overlays should rendered in relation to time.
    /// </summary>
    public enum DisplayOverlayFrames
    {
        /// <summary>
        /// Don't display any overlay.
        /// </summary>
        None,

        /// <summary>
        /// Display overlays for all frames.
        /// </summary>
        All,

        /// <summary>
        /// Display overlays for the first frame only.
        /// </summary>
        First,

        /// <summary>
        /// Display overlays for the last frame only.
        /// </summary>
        Last,

        /// <summary>
        /// Display overlays for the first and last frames only.
        /// </summary>
        FirstAndLast
    }
}
