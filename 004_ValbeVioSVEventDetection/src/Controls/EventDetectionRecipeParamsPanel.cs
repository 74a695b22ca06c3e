// The parameter panel of EventDetectionRecipeFrame, declared nowhere and written from that frame (its only
// user): it shows the active channel's sub-recipe for editing and raises SaveButtonClicked on Save.
using System;
using System.Windows.Forms;
using ValbeVio.SVEventDetection.Recipes;

namespace ValbeVio.SVEventDetection.Controls
{
    public class EventDetectionRecipeParamsPanel : UserControl
    {
        public event EventHandler SaveButtonClicked;

        private readonly PropertyGrid grid = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false };
        private readonly Button saveButton = new Button { Dock = DockStyle.Bottom, Text = "Save" };

        public EventDetectionRecipeParamsPanel()
        {
            Controls.Add(grid);
            Controls.Add(saveButton);
            saveButton.Click += (s, e) => SaveButtonClicked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The sub-recipe edited; its properties are written as they are changed.</summary>
        public EventDetectionChannelSubRecipe Recipe
        {
            get { return grid.SelectedObject as EventDetectionChannelSubRecipe; }
            set { grid.SelectedObject = value; }
        }
    }
}
