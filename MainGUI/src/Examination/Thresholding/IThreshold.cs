/*
 * Contract for thresholding settings: mode, type and scale, lower and upper bounds with their
 * limits, kernel sizes for the adaptive and homotopic modes, and on/off switches. Listeners learn
 * of edits through ThresholdParamsChanged.
 */
using System;

namespace ValbeVio.MainGUI.Examination.Thresholding
{
    public interface IThreshold
    {
        ThresholdMode ThresholdMode { get; set; }
        ThresholdType ThresholdType { get; set; }
        ThresholdScale ThresholdScale { get; set; }
        double LowerThreshold { get; set; }
        double UpperThreshold { get; set; }
        int AdaptiveKernelSize { get; set; }
        int HomotopicKernelSize { get; set; }
        int HomotopicMinimum { get; set; }
        bool HomotopicInverted { get; set; }
        bool ExcludeZero { get; set; }
        bool ThresholdOn { get; set; }
        /// <summary>
        /// Read-only, unlike ThresholdOn, so whether thresholding is allowed is left to the
        /// implementer.
        /// </summary>
        bool AllowThreshold { get; }
        double LowerThresholdLimit { get; set; }
        double UpperThresholdLimit { get; set; }
        bool ProtectLower { get; set; }
        int IntensityRange { get; set; }

        event EventHandler ThresholdParamsChanged;
    }
}
