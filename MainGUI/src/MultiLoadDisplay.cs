namespace ValbeVio.MainGUI
{
    /// <summary>
    /// How the images of a multi-file load are displayed.
    /// </summary>
    public enum MultiLoadDisplay
    {
        /// <summary>Only the first loaded item is shown.</summary>
        ShowFirstOnly,
        /// <summary>Every loaded image is shown.</summary>
        AllImages,
        /// <summary>The first image is shown.</summary>
        FirstImage,
        /// <summary>The user is asked what to show.</summary>
        Prompt
    }
}
