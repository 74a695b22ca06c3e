using ValbeVio.SVMeasurement.Recipes;
using ValbeVio.SVTracking.Controls;

namespace ValbeVio.SVTracking.MotilityTracking
{
    /// <summary>Options and measurement selection of a motility-tracking recipe (its selection is created on first read).</summary>
    public class MotilityTrackingParamsPanel : TrackingParamsPanel
    {
        protected override TrackingMeasurementTemplate MeasurementConfig
        {
            get { MotilityTrackingSubRecipe r = SubRecipe as MotilityTrackingSubRecipe; return r == null ? null : r.MeasurementConfig; }
            set { }
        }
    }
}
