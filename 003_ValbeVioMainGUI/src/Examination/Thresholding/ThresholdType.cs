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
        VerticalProjection
    }
}
