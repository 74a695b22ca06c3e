/*
 * Anchors an interval to the data origin, min, max, mid or mean, to padded bounds, or to vessel
 * bounds.
 */
namespace ValbeVio.MainGUI.Plots
{
    public enum IntervalAlignment
    {
        DataOrigin,
        DataMin,
        DataMax,
        DataMid,
        DataMean,
        PaddedMin,
        PaddedMax,
        PaddedMid,
        VesselMin,
        VesselMax,
        VesselMid
    }
}
