namespace ValbeVio.MainGUI
{
    /// <summary>
    /// Product configurations for the Screen and QUANT applications.
    /// </summary>
    public enum ProductConfig
    {
        /// <summary>
        /// Product configurations the Screen and QUANT applications can run as; one is chosen per
        /// product.
        /// </summary>
        SVCell,
        CLQuant,
        CellQuant,
        BioStationCT,
        HCA
    }
}
