using ValbeVio.SVMeasurement.Recipes;
using ValbeVio.SVTracking.Controls;

namespace ValbeVio.SVTracking.PluginTracking
{
    /// <summary>Page of a plug-in tracking recipe: plug-in tracking measures nothing, so its selections page shows the recipe (its parameter file).</summary>
    public class PluginTrackingParamsPanel : TrackingParamsPanel
    {
        protected override TrackingMeasurementTemplate MeasurementConfig
        {
            get { return null; }
            set { }
        }

        public override void PrepareSelectionsPanel(bool isUpdate)
        {
            grid.SelectedObject = SubRecipe;
        }
    }
}
