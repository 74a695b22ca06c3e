using System;

namespace ValbeVio.MainGUI.Examination.Thresholding
{
    /// <summary>
    /// What the threshold values select; the Projection types go with the Projection threshold
    /// mode.
    /// </summary>
    public enum ThresholdType
    {
        Range,
        BimodalOffset,
        DarkBimodalOffset,
        BrightBimodalOffset,
        HorizontalProjection,
        VerticalProjection,

        // Names SVRecognition uses: Upper keeps levels from the lower bound up, Lower those up to it.
        ArbitraryRange = Range, None = Range, Relative = Range,
        Bimodal = BimodalOffset, DarkBimodal = DarkBimodalOffset, BrightBimodal = BrightBimodalOffset,
        Upper, Lower
    }
}
