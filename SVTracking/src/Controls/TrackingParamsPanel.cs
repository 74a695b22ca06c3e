using System.Windows.Forms;

using ValbeVio.SVMeasurement.Recipes;
using ValbeVio.SVTracking.Recipes;

namespace ValbeVio.SVTracking.Controls
{
    /// <summary>
    /// A tracking type's page of the tracking wizard: its options (the tracking recipe's parameters) or its
    /// selections (the measurements to compute), shown in a property grid.
    /// </summary>
    public abstract class TrackingParamsPanel : UserControl
    {
        protected readonly PropertyGrid grid = new PropertyGrid();

        protected TrackingParamsPanel()
        {
            grid.Dock = DockStyle.Fill;
            Controls.Add(grid);
        }

        /// <summary>The tracking recipe the pages edit.</summary>
        public ITrackingSubRecipe SubRecipe { get; set; }

        /// <summary>The tracking recipe as the tracking wizard sets it: shown in the grid at once.</summary>
        public ITrackingSubRecipe Recipe { get { return SubRecipe; } set { SubRecipe = value; grid.SelectedObject = value; } }

        /// <summary>Clears the grid before the tracking wizard shows this page.</summary>
        public void AdjustForNewTrackingWizard() { grid.SelectedObject = null; }

        /// <summary>The grid edits the recipe itself; this commits the value still being edited.</summary>
        public void SaveParamsToRecipe() { ValidateChildren(); }

        /// <summary>The measurement selection of SubRecipe; null when it has none.</summary>
        protected abstract TrackingMeasurementTemplate MeasurementConfig { get; set; }

        public void PrepareOptionsPanel()
        {
            grid.SelectedObject = SubRecipe;
        }

        public void PrepareSelectionsPanel()
        {
            PrepareSelectionsPanel(false);
        }

        /// <summary>Shows the measurement selection; a new recipe (not an update) without one gets the default selection.</summary>
        public virtual void PrepareSelectionsPanel(bool isUpdate)
        {
            if (MeasurementConfig == null && !isUpdate && SubRecipe != null)
                MeasurementConfig = TrackingMeasurementCalculator.GetDefaultMeasurementConfig();
            grid.SelectedObject = MeasurementConfig;
        }
    }
}
