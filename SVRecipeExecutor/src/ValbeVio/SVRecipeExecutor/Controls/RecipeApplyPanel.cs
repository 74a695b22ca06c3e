/*
 * Hosts a recipe picker and a Z/T/M range control, and passes their button clicks and parameter
 * edits on as events. The recipe list lives in the combo box as RecipeView wrappers, which the
 * Recipes and SelectedRecipe properties unwrap. The shown range is kept in step with
 * ApplicationStateModel.RecipeApplyRange both ways: edits in the control are written back to it,
 * and its change event reloads the control. Choosing a recipe also mirrors the selection into the
 * main form's recipe tree. The static-event subscription made in the constructor is released in
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Controls;

using DravoNia.Imaging;
using DravoNia.Recipe;

namespace ValbeVio.SVRecipeExecutor.Controls
{
    public partial class RecipeApplyPanel : UserControl
    {
        #region Control interface

        public event EventHandler ApplyButtonClicked;

        public event EventHandler RecipeManagerButtonClicked;

        public event EventHandler RangeChanged;

        public event EventHandler ParamsChanged;

        /// <summary>
        /// The panel itself is always enabled; the flag only toggles the combo box and the range
        /// control's apply button and checkbox, and leaves the manager button untouched.
        /// </summary>
        public void SetVisibility(bool whether)
        {
            const bool isTop = true;
            this.Enabled = isTop;

            // isTop is the constant true, so case !isTop matches false, which locks the inputs,
            // and case isTop matches true, which unlocks them.
            switch (whether)
            {
                case !isTop:
                    this.recipesComboBox.Enabled = false;
                    this.ztRangeControl.ApplyButtonEnabled = false;
                    this.ztRangeControl.ApplyCheckboxEnabled = false;
                    break;
                case isTop:
                    this.recipesComboBox.Enabled = true;
                    this.ztRangeControl.ApplyButtonEnabled = true;
                    this.ztRangeControl.ApplyCheckboxEnabled = true;
                    break;
            }
        }

        /// <summary>
        /// The getter builds a new list on every call and skips any combo item that is not a
        /// RecipeView.
        /// </summary>
        public List<IRecipe> Recipes
        {
            get
            {
                List<IRecipe> recipes = new List<IRecipe>();
                foreach (object obj in recipesComboBox.Items)
                {
                    if (obj is RecipeView)
                        recipes.Add(((RecipeView)obj).Recipe);
                }

                return recipes;
            }
            set
            {
                SuspendLayout();

                // Read before Clear so that the old position survives the reload.
                int index = this.recipesComboBox.SelectedIndex;
                recipesComboBox.Items.Clear();

                // Null leaves the list empty and does not touch the enabled states set below.
                if (value == null)
                {
                    ResumeLayout();
                    return;
                }

                foreach (IRecipe recipe in value)
                    recipesComboBox.Items.Add(new RecipeView(recipe));

                if (this.recipesComboBox.Items.Count > 0)
                {
                    // Clamps the old index into the new list: old index 5 with 3 new items gives
                    // 2, and old index -1 (nothing selected) gives 0, so the first recipe is
                    // picked. Changing the selection here can raise SelectedValueChanged, which
                    // updates the recipe tree.
                    index = Math.Max(Math.Min(index, this.recipesComboBox.Items.Count - 1), 0);
                    this.recipesComboBox.SelectedIndex = index;
                }

                this.ztRangeControl.ApplyButtonEnabled = true;
                this.ztRangeControl.Enabled = true;
                this.recipeManagerButton.Enabled = true;
                
                ResumeLayout();
                Refresh();
            }
        }

        /// <summary>
        /// The getter casts the selected item straight to RecipeView, so it relies on every item
        /// having been added through the Recipes setter.
        /// </summary>
        public IRecipe SelectedRecipe
        {
            get
            {
                if (recipesComboBox.SelectedItem != null)
                    return ((RecipeView)this.recipesComboBox.SelectedItem).Recipe;
                else return null;
            }
            set
            {
                // Linear search by Equals that selects the first match; with no match the current
                // selection stays as it is.
                for (int i = 0; i < recipesComboBox.Items.Count; i++)
                {
                    if (((RecipeView)recipesComboBox.Items[i]).Recipe.Equals(value))
                    {
                        recipesComboBox.SelectedIndex = i;
                        return;
                    }
                }
            }
        }


        #endregion Control interface

        #region Construction

        public RecipeApplyPanel()
        {
            InitializeComponent();

            // This is a static event, so the subscription keeps the panel referenced until Dispose
            // removes it.
            ApplicationStateModel.RecipeApplyRangeChanged +=
                HandleRecipeApplyRangeChanged;

            ztRangeControl.ApplyButtonClicked += applyButton_Click;
            ztRangeControl.ParamsChanged += ztRangeControl_ParamsChanged;
            recipeManagerButton.Click += recipeManagerButton_Click;
            this.recipesComboBox.SelectedValueChanged +=recipesComboBox_SelectedValueChanged;

            // Loads the current shared range so the control starts in step with application state.
            UpdateRangeControl();
        }

        void recipesComboBox_SelectedValueChanged(object sender, EventArgs e)
        {
            // Null when the list was cleared or nothing is chosen; nothing is mirrored then.
            var selected = this.SelectedRecipe;
            if (selected == null)
                return;
            // Clears the tree first so that only the chosen recipe ends up selected there.
            MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.clearAllSelection();
            MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.SetSelected(selected, true);
        }

        private void HandleRecipeApplyRangeChanged()
        {
            UpdateRangeControl();
        }

        private void UpdateRangeControl()
        {
            ZTRange ranges = ApplicationStateModel.RecipeApplyRange;
            // Only Z and T come from shared state; M is always reset to an infinite range.
            ztRangeControl.Ranges = new ZTMRange(ranges.Z, ranges.T, DravoNia.Utility.Range.Infinite);
        }

        private void ztRangeControl_ParamsChanged(object sender, EventArgs e)
        {
            // Stores the edited Z and T ranges in shared state before notifying listeners, so
            // handlers of ParamsChanged already find the new range there.
            ApplicationStateModel.RecipeApplyRange = new ZTRange(ztRangeControl.ZRange, ztRangeControl.TRange);
            if (ParamsChanged != null)
                ParamsChanged(this, new EventArgs());
        }

        #endregion Construction
        #region Event handler

        void recipeManagerButton_Click(object sender, EventArgs e)
        {
            // Both forwarding handlers raise their events with the panel as sender and null event
            // args, so subscribers must not read e.
            if (RecipeManagerButtonClicked != null)
                RecipeManagerButtonClicked(this, null);
        }

        void applyButton_Click(object sender, EventArgs e)
        {
            if (ApplyButtonClicked != null)
                ApplyButtonClicked(this, null);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Unsubscribed whether or not disposing is true, so a disposed panel stops reacting to
            // range changes.
            ApplicationStateModel.RecipeApplyRangeChanged -=
                HandleRecipeApplyRangeChanged;
            base.Dispose(disposing);
        }
        #endregion Event handler

        #region Designer
        private IContainer components = null;

        public ComboBox recipesComboBox;
        private Label label1;
        public ZTMRangeControl ztRangeControl;
        private Panel panel1;

        public Button recipeManagerButton;
        #endregion Designer
    }
}
