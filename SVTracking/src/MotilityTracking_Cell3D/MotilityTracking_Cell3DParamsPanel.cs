using ValbeVio.SVMeasurement.Recipes;
using ValbeVio.SVTracking.Controls;

namespace ValbeVio.SVTracking.MotilityTracking_Cell3D
{
    /// <summary>Options and measurement selection of a 3-D motility-tracking recipe (its selection is created on first read).</summary>
    public class MotilityTracking_Cell3DParamsPanel : TrackingParamsPanel
    {
        protected override TrackingMeasurementTemplate MeasurementConfig
        {
            get { MotilityTracking_Cell3D_SubRecipe r = SubRecipe as MotilityTracking_Cell3D_SubRecipe; return r == null ? null : r.MeasurementConfig; }
            set { }
        }
    }
}
