/*
 * Hosts an editor for a gating recipe inside a RecipeFrame. Both constructors hide the data and
 * image tabs, the channel and mask strips and the viewer's TBar and ZBar, then assign a recipe
 * through the Model setter, all between BeginUpdate and EndUpdate. The Model setter takes only a
 * GatingRecipe, since any other model goes to the base setter. On first use it creates a
 * GatingRecipeParamsPanel as the config tab, then passes the measurement list and the recipe into
 * it. The frame keeps the measurement list itself and copies it into the current recipe whenever
 * it is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DevComponents.DotNetBar;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.SVAnalysis.Controls;
using ValbeVio.SVAnalysis.Recipes;
using DravoNia.Modeling;

namespace ValbeVio.SVAnalysis.Views
{
    /// <summary>
    /// Frame for editing a gating recipe.
    /// </summary>
    internal class GatingRecipeFrame : RecipeFrame
    {
        #region Member variables

        /// <summary>
        /// Holds the recipe being edited, set through Model, which turns a null model into a new
        /// empty recipe.
        /// </summary>
        protected GatingRecipe recipe;
        /// <summary>
        /// Starts as an empty array, so the panel receives an empty list rather than null if none
        /// was assigned.
        /// </summary>
        protected string[] measurements = new string[0];

        public string[] Measurements
        {
            get { return measurements; }
            set
            {
                // The list is stored even when there is no recipe yet. Model later passes it to
                // the panel, but not to the recipe.
                measurements = value;
                if (recipe != null)
                    recipe.Measurements = measurements;
            }
        }
        #endregion
        #region Construction

        public GatingRecipeFrame()
        {
            Msg.Source = "GatingRecipeFrame";
            BeginUpdate();
            SetControls();

            // With no input, a blank recipe named GatingRecipe goes through Model, which also
            // builds the config panel.
            GatingRecipe newRecipe = new GatingRecipe();
            newRecipe.Name = "GatingRecipe";
            Model = newRecipe;

            EndUpdate();
            Size = new Size(685, 650);
        }

        public GatingRecipeFrame(GatingRecipe inputRecipe)
        {
            Msg.Source = "GatingRecipeFrame";
            BeginUpdate();
            SetControls();

            Model = inputRecipe;
            // After Model has built the panel, the input recipe is also passed to
            // ReplaceGatingRecice. A null input still reaches that call as null, while Model puts
            // a new recipe in its place.
            if (ConfigTabControl is GatingRecipeParamsPanel)
                (ConfigTabControl as GatingRecipeParamsPanel).ReplaceGatingRecice(inputRecipe);

            EndUpdate();
            Size = new Size(685, 650);
        }

        private void SetControls()
        {
            SizeChanged += new EventHandler(HandleWindowSizeChanged);

            dataTabItem.Visible = false;
            imagesTabItem.Visible = false;

            viewer.Controls.Remove(viewer.TBar);
            viewer.Controls.Remove(viewer.ZBar);

            chanTabStrip.AllowDrop = false;
            maskTabStrip.AllowDrop = false;
            chanTabStrip.Visible = false;
            maskTabStrip.Visible = false;

            Icon = GlobalInfo.AppIcon;
        }
        #endregion
        #region View

        protected override void InitVisibleToolBars()
        {
            // After every toolbar is hidden, the zoom and status bars are looked up by name and
            // hidden only if they are found.
            HideAllToolBars();

            Bar zoomBar = barManager.Bars["zoomToolBar"];
            if (zoomBar != null)
                zoomBar.Visible = false;

            Bar statusBar = barManager.Bars["statusBar"];
            if (statusBar != null)
                statusBar.Visible = false;
        }

        private void HandleWindowSizeChanged(object sender, EventArgs e)
        {
            // On every resize, the split position is set to the window's full height.
            vertSplitter.SplitPosition = Height;
        }
        #endregion
        #region Recipes

        public override IModel Model
        {
            get { return recipe; }
            set
            {
                // A model that is not a GatingRecipe goes to the base setter and leaves the
                // recipe, panel and title unchanged.
                if (value != null && !(value is GatingRecipe))
                {
                    base.Model = value;
                    return;
                }

                // Because a null model yields a new recipe, the recipe is never null once this
                // setter has run.
                if (value == null)
                    recipe = new GatingRecipe();
                else
                    recipe = value as GatingRecipe;

                GatingRecipeParamsPanel panel = ConfigTabControl as GatingRecipeParamsPanel;
                // The panel is created only when no GatingRecipeParamsPanel is present and is then
                // reused. Creating it also switches the visible tab to Config.
                if (panel == null)
                {
                    panel = new GatingRecipeParamsPanel();
                    ConfigTabControl = panel;
                    VisibleMainTab = RecognitionFrame.MainTab.Config;
                }
                // The panel gets the frame's measurement list before it gets the recipe.
                panel.Measurements = Measurements;
                panel.Recipe = recipe;

                // The gallery is cleared and the title is taken from the recipe name before Init
                // runs.
                gallery.Clear();
                Title = recipe.Name;
                Init();
            }
        }

        public IModel SelectedTabModel
        {
            // Always null, since this frame exposes no per-tab model.
            get { return null; }
        }
        #endregion
    }
}
