namespace ValbeVio.MainGUI.Examination.Thresholding
{
    /// <summary>
    /// Algorithm family used for thresholding; the Adaptive and Homotopic settings in IThreshold go
    /// with the modes of the same name.
    /// </summary>
    public enum ThresholdMode
    {
        Direct,
        Adaptive,
        Projection,
        Homotopic,

        // Names SVRecognition uses for the direct (global, luminance-level) mode.
        Global = Direct, Luminance = Direct
    }
}
