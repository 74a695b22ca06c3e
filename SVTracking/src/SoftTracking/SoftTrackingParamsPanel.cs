/*
 * Connects the shared wizard page to soft-tracking recipes by reading and writing the recipe's own
 * measurement selection.
 */
using ValbeVio.SVMeasurement.Recipes;
using ValbeVio.SVTracking.Controls;

namespace ValbeVio.SVTracking.SoftTracking
{
    /// <summary>Options and measurement selection of a soft-tracking recipe.</summary>
    public class SoftTrackingParamsPanel : TrackingParamsPanel
    {
        protected override TrackingMeasurementTemplate MeasurementConfig
        {
            get { SoftTrackingSubRecipe r = SubRecipe as SoftTrackingSubRecipe; return r == null ? null : r.MeasurementConfig; }
            // When SubRecipe is not a soft-tracking recipe, reads give null and writes are
            // dropped.
            set { SoftTrackingSubRecipe r = SubRecipe as SoftTrackingSubRecipe; if (r != null) r.MeasurementConfig = value; }
        }
    }
}
