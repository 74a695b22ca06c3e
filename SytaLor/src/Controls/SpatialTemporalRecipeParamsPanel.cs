// The parameter panel of SpatialTemporalRecipeFrame, declared nowhere and written from that frame (its only
// user): it shows the active channel's sub-recipe for editing.
using System.Windows.Forms;
using SVCell.SytaLor.Recipes;

namespace SVCell.SytaLor.Controls
{
    public class SpatialTemporalRecipeParamsPanel : UserControl
    {
        private readonly PropertyGrid grid = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false };

        public SpatialTemporalRecipeParamsPanel()
        {
            Controls.Add(grid);
        }

        /// <summary>The sub-recipe edited; its properties are written as they are changed.</summary>
        public SpatialTemporalChannelSubRecipe Recipe
        {
            get { return grid.SelectedObject as SpatialTemporalChannelSubRecipe; }
            set { grid.SelectedObject = value; }
        }
    }
}
