/*
 * Names the three stages of composing: started, picking an end point, and finished.
 */
namespace ValbeVio.SVMeasurement.Tools
{
    public enum CompositionState
    {
        StartedComposing,
        PickingEndPoint,
        FinishedComposing
    }
}
