namespace ValbeVio.MainGUI.Enums.GalleryViewer
{
    /// <summary>
    /// Enumeration to hold the scale mode for the bitmaps.
    /// </summary>
    public enum ScaleMode
    {
        /// <summary>
        /// Grab the source bitmaps at their actual size.
        /// </summary>
        ActualSize,

        /// <summary>
        /// Grab the source bitmaps at their size to fit in the control.
        /// </summary>
        FitToWindow
    }
}
