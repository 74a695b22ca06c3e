namespace ValbeVio.MainGUI.Plots
{
    /// <summary>
    /// Types of thresholding visual indicators.
    /// </summary>
	public enum LimitDisplayType
	{
        /// <summary>
        /// Hide thresholds.
        /// </summary>
        Hide,

        /// <summary>
        /// Show no indicators (i.e. just limit lines).
        /// </summary>
        Show_NoMark,

        /// <summary>
        /// Show only markers with lower limit marker at far end.
        /// </summary>
        Show_MarkLess,

        /// <summary>
        /// Show only markers with upper limit marker at far end.
        /// </summary>
        Show_MarkMore,

        /// <summary>
        /// Show markers on both limits.
        /// </summary>
        Show_MarkBoth
	}
}
