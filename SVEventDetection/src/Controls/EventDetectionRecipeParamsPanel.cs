// The parameter panel of EventDetectionRecipeFrame, declared nowhere and written from that frame (its only
// user): it shows the active channel's sub-recipe for editing, lets the user choose its event and non-event
// procedures among the procedures of the object explorer (as SubregionProcessingRecipeParamsPanel does), and
// on Save writes those two and raises SaveButtonClicked.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DravoNia.Modeling;
using DravoNia.Recipe;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.Modules;
using ValbeVio.SVEventDetection.Recipes;

namespace ValbeVio.SVEventDetection.Controls
{
    public class EventDetectionRecipeParamsPanel : UserControl
    {
        public event EventHandler SaveButtonClicked;

        private readonly PropertyGrid grid = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false };
        public readonly ComboBox EventRecipeComboBox = new ComboBox { Dock = DockStyle.Bottom, DropDownStyle = ComboBoxStyle.DropDownList };
        public readonly ComboBox NonEventRecipeComboBox = new ComboBox { Dock = DockStyle.Bottom, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly Button saveButton = new Button { Dock = DockStyle.Bottom, Text = "Save" };

        public EventDetectionRecipeParamsPanel()
        {
            Controls.AddRange(new Control[] { grid, new Label { Dock = DockStyle.Bottom, Text = "Event procedure:" }, EventRecipeComboBox,
                new Label { Dock = DockStyle.Bottom, Text = "Non-event procedure:" }, NonEventRecipeComboBox, saveButton });
            saveButton.Click += (s, e) => { SaveParamsToRecipe(); SaveButtonClicked?.Invoke(this, EventArgs.Empty); };
        }

        /// <summary>The procedures offered for both choices, after "&lt;none&gt;"; each choice goes back to "&lt;none&gt;".</summary>
        public IRecipe[] ActionList
        {
            set
            {
                foreach (ComboBox box in new[] { EventRecipeComboBox, NonEventRecipeComboBox })
                {
                    box.Items.Clear();
                    box.Items.Add("<none>");
                    if (value != null) box.Items.AddRange(value);
                    box.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// The sub-recipe edited; the grid writes its properties as they are changed. Setting it lists the
        /// object explorer's unlocked procedures but the sub-recipe's own (none where the window has no explorer)
        /// and chooses its event and non-event procedures.
        /// </summary>
        public EventDetectionChannelSubRecipe Recipe
        {
            get { return grid.SelectedObject as EventDetectionChannelSubRecipe; }
            set
            {
                grid.SelectedObject = value;
                if (value == null) return;
                List<IRecipe> candidates = new List<IRecipe>(), listed = new List<IRecipe>();
                SVCellObjectExplorer explorer = MainForm.Instance.SVCellObjectExplorer;
                if (explorer != null)
                    foreach (IModel m in explorer.RecipesTreeView.Objects)
                        if (m is IRecipe && (value.ParentRecipe == null || m != value.ParentRecipe.ParentRecipe))
                            candidates.Add((IRecipe)m);
                RecipeList.FilterOutLockedRecipeContents(candidates, listed);
                ActionList = listed.ToArray();
                Choose(EventRecipeComboBox, value.EventRecipe);
                Choose(NonEventRecipeComboBox, value.NonEventRecipe);
            }
        }

        /// <summary>Writes the chosen event and non-event procedures into the sub-recipe (null for "&lt;none&gt;").</summary>
        public void SaveParamsToRecipe()
        {
            if (Recipe == null) return;
            Recipe.EventRecipe = EventRecipeComboBox.SelectedItem is IRecipe ? new RecipeExecutionEventArgs((IRecipe)EventRecipeComboBox.SelectedItem) : null;
            Recipe.NonEventRecipe = NonEventRecipeComboBox.SelectedItem is IRecipe ? new RecipeExecutionEventArgs((IRecipe)NonEventRecipeComboBox.SelectedItem) : null;
        }

        /// <summary>Chooses the procedure named by args, added when it is not listed; keeps "&lt;none&gt;" when it is not found.</summary>
        private static void Choose(ComboBox box, RecipeExecutionEventArgs args)
        {
            IRecipe r = args == null ? null : args.LookupRecipe();
            if (r == null) return;
            if (!box.Items.Contains(r)) box.Items.Add(r);
            box.SelectedItem = r;
        }
    }
}
