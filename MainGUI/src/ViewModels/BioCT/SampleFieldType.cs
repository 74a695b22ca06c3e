namespace ValbeVio.MainGUI.ViewModels.BioCT
{
    /// <summary>
    /// Captures the type of sample fields possible.
    /// </summary>
    public enum SampleFieldType
    {
        /// <summary>
        /// Represents a single point sample field.
        /// </summary>
        Point,

        /// <summary>
        /// Represents a tiled sample field.
        /// </summary>
        Tiled,

        /// <summary>
        /// Represents a full scan sample field.
        /// </summary>
        FullScan,

        /// <summary>
        /// Quick variant of the full scan.
        /// </summary>
        FullScan_Quick,

        /// <summary>
        /// Represents a well scan sample field. IN BioStation terms, this is "Fine Focused".
        /// </summary>
        FullScan_Fine
    }
}
