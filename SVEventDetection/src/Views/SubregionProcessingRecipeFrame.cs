/*
 * Edits a SubregionProcessingRecipe in a recipe viewer window. Assigning Model moves the
 * ObjectUpdated subscription to the new recipe, fills the parameters panel with candidate recipes
 * and field and object measures, hands it the recipe, gives the base viewer an empty Field and
 * calls Init. Later ObjectUpdated events rerun Init, but only when they are raised on the frame's
 * own thread. A nested configurator exposes the static visible-toolbar list under one key, and the
 * frame reads it when setting up toolbars and writes it back when saving them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using DevComponents.DotNetBar;

using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Utility;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.Views.Imaging;

using ValbeVio.SVEventDetection.Recipes;
using ValbeVio.SVEventDetection.Controls;
using ValbeVio.SVEventDetection;

namespace ValbeVio.SVEventDetection.Views
{
    /// <summary>
    /// Description of RecipeFrame.
    /// </summary>
    public class SubregionProcessingRecipeFrame : RecipeFrame
    {
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Unsubscribing here stops the recipe from keeping the disposed frame alive and calling
		/// HandleObjectUpdated on it; removing with a new delegate works because delegate equality
		/// compares target and method.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				components.Dispose();
				if (this.recipe != null)
					this.recipe.ObjectUpdated -= new EventHandler(this.HandleObjectUpdated);
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// The viewer and mainPanel are inherited, so their layout is suspended alongside the
		/// frame's own while the size, icon, name and title are set.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SubregionProcessingRecipeFrame));
			this.viewer.SuspendLayout();
			this.mainPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// RecipeFrame
			// 
			this.ClientSize = new System.Drawing.Size(392, 384);
			this.Icon = ValbeVio.MainGUI.GlobalInfo.FrameIcon;
			this.Name = "SubregionProcessingRecipeFrame";
			this.Title = "Recipe Viewer";
			this.viewer.ResumeLayout(false);
			this.mainPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}		

	
		protected SubregionProcessingRecipe recipe;
        protected SubregionProcessingRecipeParamsPanel paramsPanel;
        /// <summary>
        /// Static, so every frame of this type shares it; it starts empty, which makes
        /// InitVisibleToolBars keep the base class toolbars.
        /// </summary>
        protected static string[] VisibleSubregionProcessingRecipeFrameToolBars = new string[0];

        public override DravoNia.Modeling.IModel Model
        {
            get
            {
                return this.recipe;
            }

            set
            {
                // Any other type, including null, is ignored and leaves the current recipe and
                // subscription as they were, so the recipe is non-null from here on.
                if (!(value is SubregionProcessingRecipe))
                    return;

                // Detaching from the old recipe first keeps a replaced recipe from still
                // refreshing this frame.
                if (this.recipe != null)
                    this.recipe.ObjectUpdated -= new EventHandler(this.HandleObjectUpdated);

                this.recipe = value as SubregionProcessingRecipe;
                // The action and measure lists are filled before the panel receives the recipe.
                this.updateControlsArea();

                this.paramsPanel.Recipe = this.recipe;

                // The viewer's base model is a fresh empty Field, not the recipe itself.
                Field @field = new Field();
                base.Model = @field;

                if (this.recipe != null)
                    this.recipe.ObjectUpdated += new EventHandler(this.HandleObjectUpdated);
                this.gallery.Clear();
                base.Title = this.recipe.Name;
                this.Init();
            }
        }

        protected virtual void HandleObjectUpdated(object sender, EventArgs e)
        {
            // Calls from another thread are dropped rather than marshalled, so such an update is
            // not shown until a later one arrives on the UI thread.
            if (this.InvokeRequired)
                return;

            this.Init();
        }

        #region Configurator
        /// <summary>
        /// Maps its single key to the shared toolbar array; unknown keys return null on get and are
        /// ignored on set, and setting a non-null value that is not a string array throws
        /// InvalidCastException.
        /// </summary>
        public class SubregionProcessingRecipeFrameConfigurator : Configurator
        {
            public SubregionProcessingRecipeFrameConfigurator()
                : base("SubregionProcessingRecipeFrame")
            {
            }

            public override string[] Keys
            {
                get
                {
                    string[] keys = new string[] { "VisibleSubregionProcessingRecipeFrameToolBars"};
                    return keys;
                }
            }

            public override object this[string key]
            {
                get
                {
                    switch (key)
                    {
                        case "VisibleSubregionProcessingRecipeFrameToolBars":
                            return SubregionProcessingRecipeFrame.VisibleSubregionProcessingRecipeFrameToolBars;
                        default:
                            return null;
                    }
                }
                set
                {
                    switch (key)
                    {
                        case "VisibleSubregionProcessingRecipeFrameToolBars":
                            SubregionProcessingRecipeFrame.VisibleSubregionProcessingRecipeFrameToolBars = (string[])value;
                            break;
                    }
                }
            }
        }


        static SubregionProcessingRecipeFrame()
        {
            // Runs once for the type; the created instance is not kept by this class.
            new SubregionProcessingRecipeFrameConfigurator();
        }
        #endregion

        public SubregionProcessingRecipeFrame() : base()
        {
            this.InitializeComponent();

            this.viewer.CombinedChannelMode = FieldViewer.CombinedChannelMode_e.Enabled;
            this.mainTabControl.Size = new System.Drawing.Size(531, 300);

            this.viewer.TabStop = false;
            this.mainTabControl.TabStop = false;

            // The panel must exist before the Model setter runs, which is why the recipe
            // constructor chains to this one first.
            this.paramsPanel = new SubregionProcessingRecipeParamsPanel();
            this.paramsPanel.Dock = DockStyle.Fill;

            this.ConfigTabControl = this.paramsPanel;
            this.VisibleMainTab = RecognitionFrame.MainTab.Config;

            this.chartPanelSplitter.Visible = false;
            this.vertSplitter.Expanded = false;            
        }
        
        void paramsPanel_SaveButtonClicked(object sender, EventArgs e)
        {
            this.Close();
        }

        protected override void InitVisibleToolBars()
        {
            // A null or empty stored list leaves the default visible toolbars in place.
            if ((SubregionProcessingRecipeFrame.VisibleSubregionProcessingRecipeFrameToolBars != null) && (SubregionProcessingRecipeFrame.VisibleSubregionProcessingRecipeFrameToolBars.Length > 0))
            {
                this.VisibleToolBars = SubregionProcessingRecipeFrame.VisibleSubregionProcessingRecipeFrameToolBars;
            }
        }
        protected override void SaveVisibleToolBars()
        {
            // Whichever frame saves last decides the toolbars for the next frame opened.
            SubregionProcessingRecipeFrame.VisibleSubregionProcessingRecipeFrameToolBars = this.VisibleToolBars;
        }

        protected override void UpdateToolBarItems()
        {
            this.chartPanelSplitter.Expanded = false;
            // Places the vertical split 180 pixels above the bottom edge; a frame 400 pixels high
            // gets 220.
            this.vertSplitter.SplitPosition = this.Height - 180;

        }

        public SubregionProcessingRecipeFrame(SubregionProcessingRecipe recipe)
            : this()
        {
            // The recipe is assigned only after the parameterless constructor has built the panel;
            // a null recipe is ignored by the setter.
            this.Model = recipe;

            this.viewer.TBar.Visible = false;
            this.viewer.ZBar.Visible = false;
            this.viewer.ShowMBar = false;
        }
		
        protected void updateControlsArea()
        {

            // The try/finally makes sure EndUpdate runs even if one of the populate calls throws.
            this.BeginUpdate();
            try
            {

                this.populateRecipes();
                this.populateFieldMeasures();
                this.populateObjectMeasures();
            }
            finally
            {
                this.EndUpdate(true);
            }
        }

        protected void populateRecipes()
        {
            List<IRecipe> excluded = new List<IRecipe>();
            List<IRecipe> candidates = new List<IRecipe>();

            // we can only refer to recipes at the current or shallower hierarchical levels...
            foreach (IModel m in MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.Objects)
            {
                // Leaving out the edited recipe keeps it from being offered as an action of
                // itself.
                if ((m is IRecipe) && (m != this.recipe))
                    candidates.Add(m as IRecipe);
            }

            RecipeList.FilterOutLockedRecipeContents(candidates, excluded);

            // The panel receives the list that FilterOutLockedRecipeContents fills as its second
            // argument.
            paramsPanel.ActionList = excluded.ToArray();
        }

        protected void populateFieldMeasures()
        {
            // The boolean argument to FindMeasures chooses the list: true here for field measures,
            // false below for object measures.
            this.paramsPanel.FieldMeasuresList = DataManager.Instance.FindMeasures(true).ToArray();
        }

        protected void populateObjectMeasures()
        {
            this.paramsPanel.ObjectMeasuresList = DataManager.Instance.FindMeasures(false).ToArray();
        }

        /// <summary>
        /// No context menu is supplied for tab items or, below, for the tab strip.
        /// </summary>
        protected override ButtonItem getTabItemContextMenu(TabItem tabItem)
        {
            return null;
        }

        protected override ButtonItem getTabStripContextMenu(TabStrip tabStrip)
        {
            return null;
        }

        public override void UpdateTitle()
        {
            // A base title of "Blob" gives "Recipe - Blob".
            this.Text = string.Format("Recipe - {0}", base.Title);
        }
        protected override void OnBarsLoaded()
        {
            base.OnBarsLoaded();

            DevComponents.DotNetBar.Bar bar;


            // Looked up by name after the base class has loaded the bars; if no bar has that name,
            // nothing is hidden.
            bar = this.barManager.Bars["zoomToolBar"];
            if (bar != null)
                bar.Visible = false;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
        }
	}
}
