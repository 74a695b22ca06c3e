/*
 * Values count from 0 in declaration order, so inserting a member shifts the value of every member
 * after it.
 */
namespace ValbeVio.MainGUI
{
    /// <summary>
    /// Product configurations for the Screen and QUANT applications.
    /// </summary>
    public enum ProductConfig
    {
        SVCell,
        CLQuant,
        CellQuant,
        BioStationCT,
        HCA,
        Advanced,
        Basic,
        Core,
        /// <summary>
        /// Distinct from Core above: the two names differ only in case, and their values are 7 and
        /// 8.
        /// </summary>
        CORE,
        ArrayScan,
        BioCellCanopy,
        CellQuantProGUI,
        CellVision,
        EnterpriseMiningSDK,
        Geno,
        INDDETECT,
        MC,
        Measurement,
        Partition,
        ROSA3,
        SV6100S,
        SVInspect,
        SVRecognition,
        StepTech,
        Viewer,
        VisualInspection
    }
}
