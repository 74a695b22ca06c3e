/*
 * Editing frame for one EventDetectionRecipe. Setting Model subscribes to the recipe's
 * ObjectUpdated event, clears the gallery, sets the title and calls Init. The params panel is
 * bound to the first sub-recipe of the active channel recipe. The add and delete tab buttons
 * insert or remove channel recipes, renumber ChannelID to match array positions, and report the
 * change through ObjectManager.Instance.Update. Visible toolbar names are kept in a static array
 * shared by every frame of this type, which the nested configurator reads and writes by key.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using DevComponents.DotNetBar;

using SVCell;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Utility;

using DravoNia.Modeling;
using DravoNia.Utility;
using DravoNia.Imaging;

using ValbeVio.SVEnhancement;
using ValbeVio.SVEnhancement.Recipes;
using ValbeVio.SVEnhancement.Controls;
using ValbeVio.SVRecognition.Views;
using ValbeVio.SVRecognition.Recipes;
using ValbeVio.SVRecognition.Controls;
using ValbeVio.SVEventDetection.Recipes;
using ValbeVio.SVEventDetection.Controls;

namespace ValbeVio.SVEventDetection.Views
{
	public class EventDetectionRecipeFrame : RecipeFrame
	{
        /// <summary>
        /// Handles one key only. Other keys return null on get and are ignored on set. The setter
        /// casts to string[], so a value of any other non-null type throws InvalidCastException.
        /// </summary>
        public class EventDetectionRecipeFrameConfigurator : Configurator
        {
            public EventDetectionRecipeFrameConfigurator() : base("EventDetectionRecipeFrame") { }
            public override string[] Keys { get { var keys = new string[] { "VisibleEventDetectionRecipeFrameToolBars" }; return keys; } }
            public override object this[string key]
            {
                get
                {
                    switch (key)
                    {
                        case "VisibleEventDetectionRecipeFrameToolBars": return VisibleEventDetectionRecipeFrameToolBars;
                    }
                    return null;
                }
                set
                {
                    switch (key)
                    {
                        case "VisibleEventDetectionRecipeFrameToolBars": VisibleEventDetectionRecipeFrameToolBars = (string[])value; break;
                    }
                }
            }
        }
        /// <summary>
        /// Runs once before the class is first used and creates the configurator; the instance
        /// isn't stored here.
        /// </summary>
        static EventDetectionRecipeFrame() { new EventDetectionRecipeFrameConfigurator(); }



        protected EventDetectionRecipe recipe = null;
        protected EventDetectionRecipeParamsPanel paramsPanel;

        /// <summary>
        /// Shared by all instances, and empty until SaveVisibleToolBars or the configurator assigns
        /// it.
        /// </summary>
        protected static string[] VisibleEventDetectionRecipeFrameToolBars = new string[] { };

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// -1 when the active field is RGB, otherwise 0, including when there is no active field.
        /// </summary>
        public int ActiveChannelIndex
        {
            get
            {
                Field @field = this.ActiveFov;
                if (@field == null) return 0;
                if (ImagingUtility.IsRGB(@field)) return -1;
                return 0;
            }
        }

        public override IModel Model
        {
            get { return this.recipe; }

            set
            {
                // Null and non-EventDetectionRecipe values are ignored, so the current recipe and
                // its subscription stay unchanged.
                if (!(value is EventDetectionRecipe)) return;

                // Unsubscribe before replacing the recipe, otherwise updates to the old recipe
                // would keep re-running Init on this frame.
                if (this.recipe != null) this.recipe.ObjectUpdated -= HandleObjectUpdated;
                this.recipe = value as EventDetectionRecipe;
                Field dummyImg = new Field();

                // The base frame gets a new empty Field rather than the recipe; the recipe is held
                // only in this.recipe.
                base.Model = dummyImg;


                if (this.recipe != null) this.recipe.ObjectUpdated += HandleObjectUpdated;

                //ClearUp
                this.gallery.Clear();

                // The recipe can't be null here, because the check above rejects null.
                this.Title = this.recipe.Name;
                Init();
            }
        }

        protected virtual void HandleObjectUpdated(object sender, EventArgs e)
        {
            // Notifications raised off the UI thread are dropped rather than marshalled, so only
            // UI-thread updates re-run Init.
            if (this.InvokeRequired) return;
            this.Init();
        }

        /// <summary>
        /// Builds the params panel, whose Save button closes the frame, shows it as the config tab,
        /// and hides the chart splitter.
        /// </summary>
        public EventDetectionRecipeFrame()
		{
			// Windows Form Designer 支持所必需的
			InitializeComponent();

            this.viewer.CombinedChannelMode = FieldViewer.CombinedChannelMode_e.Disabled;
            this.mainTabControl.Size = new System.Drawing.Size(531, 300);

            this.viewer.TabStop = false;
            this.mainTabControl.TabStop = false;

            this.paramsPanel = new EventDetectionRecipeParamsPanel();
            this.paramsPanel.SaveButtonClicked += new System.EventHandler(this.paramsPanel_SaveButtonClicked);
            this.ConfigTabControl = this.paramsPanel;
            this.VisibleMainTab = MainTab.Config;

            this.chartPanelSplitter.Visible = false;
            this.vertSplitter.Expanded = false;
        }

        private void paramsPanel_SaveButtonClicked(object sender, System.EventArgs e)
        {
            this.Close();
        }


        /// <summary>
        /// Save And Restore
        /// </summary>
        protected override void InitVisibleToolBars()
        {
            // Only a non-empty saved list replaces the toolbars set by the base, so the first
            // frame opened keeps the default set.
            if (VisibleEventDetectionRecipeFrameToolBars != null && VisibleEventDetectionRecipeFrameToolBars.Length > 0)
                this.VisibleToolBars = VisibleEventDetectionRecipeFrameToolBars;
        }
        protected override void SaveVisibleToolBars()
        {
            // Writing to the static field lets the next frame of this type restore these toolbars
            // through InitVisibleToolBars.
            VisibleEventDetectionRecipeFrameToolBars = this.VisibleToolBars;
        }


        /// <summary>
		/// updates the visibility for the toolbar items that is controlled by the state of model.
		/// </summary>
		protected override void UpdateToolBarItems()
        {
            ShowItems("RecognitionToolBar");
            this.chartPanelSplitter.Expanded = false;
            // Keeps 180 pixels below the splitter; for example, a height of 600 places it at 420.
            this.vertSplitter.SplitPosition = this.Height - 180;
        }


        /// <summary>
        /// After the recipe is set, the viewer's T and Z bars and its M bar are hidden, then the
        /// params panel is bound.
        /// </summary>
        public EventDetectionRecipeFrame(EventDetectionRecipe recipe)
            : this()
        {
            this.Model = recipe;

            this.viewer.TBar.Visible = false;
            this.viewer.ZBar.Visible = false;
            this.viewer.ShowMBar = false;

            this.updateControlsArea();
        }

        #region TabStrip Control
        /// <summary>
        /// Lists the channel recipes that have at least one sub-recipe, in recipe order; without a
        /// recipe the list is empty.
        /// </summary>
        private List<IModel> getChannelTabItems()
        {
            List<IModel> tabItems = new List<IModel>();
            if (this.recipe != null)
            {
                foreach (EventDetectionChannelRecipe channelRecipe in this.recipe.ChannelRecipes)
                {
                    if (channelRecipe.SubRecipes.Length > 0) tabItems.Add(channelRecipe);
                }
            }
            return tabItems;
        }

        protected void updateControlsArea()
        {
            this.BeginUpdate();
            try
            {
                // The early return still runs the finally block, so EndUpdate always pairs with
                // BeginUpdate.
                if (this.recipe == null) return;
                EventDetectionChannelSubRecipe channelRecipe = this.recipe.ActiveChannelRecipe.GetSubRecipe(0, true);
                paramsPanel.Recipe = channelRecipe;
            }
            finally
            {
                this.EndUpdate(true);
            }
        }

        /// <summary>
        /// Neither tabs nor the tab strip offer a context menu.
        /// </summary>
        protected override ButtonItem getTabItemContextMenu(TabItem tabItem) { return null; }

        protected override ButtonItem getTabStripContextMenu(TabStrip tabStrip) { return null; }

        /// <summary>
        /// The button's Tag is either a TabStrip, which appends, or a TabItem, which inserts at
        /// that tab's position; any other Tag does nothing.
        /// </summary>
        protected override void HandleAddChannelOrMaskButtonClick(object sender, EventArgs e)
        {
            ButtonItem buttonItem = sender as ButtonItem;
            if (buttonItem == null) return;
            if (this.recipe == null) return;

            TabItem tabPage = null;
            TabStrip tabStrip = null;
            if (buttonItem.Tag is TabStrip)
            {
                tabStrip = buttonItem.Tag as TabStrip;
            }
            else if (buttonItem.Tag is TabItem)
            {
                tabPage = buttonItem.Tag as TabItem;
                tabStrip = tabPage.Parent;
            }
            if (tabStrip == null) return;

            int index = -1;
            if (tabPage != null) index = tabStrip.Tabs.IndexOf(tabPage);

            if (tabStrip != null && tabStrip is TabStripEx && tabStrip == this.chanTabStrip)
            {
                TabStripEx chanTabStrip = tabStrip as TabStripEx;
                index = chanTabStrip.GetChanIndex(tabPage);
            }

            if (tabStrip == this.chanTabStrip)
            {
                // A new channel recipe starts with exactly one sub-recipe.
                EventDetectionChannelRecipe channelRecipe = new EventDetectionChannelRecipe();

                EventDetectionChannelSubRecipe channelSubRecipe = new EventDetectionChannelSubRecipe();
                channelRecipe.AddSubRecipe(channelSubRecipe, true);

                // A negative index means append after the last channel.
                if (index < 0)
                {
                    index = this.recipe.ChannelRecipes.Length;
                }

                // Array insert: with 3 channels and index 1, dst has length 4; dst[0] is old[0],
                // dst[1] is the new channel, and old[1..2] move to dst[2..3] (copy length 3 - 1 =
                // 2).
                EventDetectionChannelRecipe[] recipe = this.recipe.ChannelRecipes;
                EventDetectionChannelRecipe[] dst = new EventDetectionChannelRecipe[recipe.Length + 1];
                if (index > 0) Array.Copy(recipe, 0, dst, 0, index);
                dst[index] = channelRecipe;
                Array.Copy(recipe, index, dst, index + 1, recipe.Length - index);
                // ChannelID is renumbered to match the array position; in that example, the new
                // channel gets 1 and the old channels 1 and 2 become 2 and 3.
                for (int i = 0; i < dst.Length; i++)
                    if (dst[i] != null) dst[i].ChannelID = i;
                this.recipe.ChannelRecipes = dst;
            }
            // This runs even when the strip isn't the channel strip and nothing was changed.
            ObjectManager.Instance.Update(this.recipe);
        }

        /// <summary>
        /// Needs a tab page, and refuses when its strip has one tab or fewer. The Tag decides what
        /// is removed: a whole channel recipe, or one sub-recipe from its parent. Any other Tag
        /// returns without an update.
        /// </summary>
        public override void HandleDeleteChannelOrMaskButtonClick(object sender, EventArgs e)
        {
            ButtonItem buttonItem = sender as ButtonItem;
            if (buttonItem == null) return;

            TabItem tabPage = null;
            TabStrip tabStrip = null;
            if (buttonItem.Tag is TabStrip)
            {
                tabStrip = buttonItem.Tag as TabStrip;
            }
            else if (buttonItem.Tag is TabItem)
            {
                tabPage = buttonItem.Tag as TabItem;
                tabStrip = tabPage.Parent;
            }

            if (tabPage == null || tabStrip == null) return;

            if (tabStrip.Tabs.Count <= 1) return;

            int index = tabStrip.SelectedTabIndex;
            if (tabPage.Tag is EventDetectionChannelRecipe)
            {
                this.recipe.RemoveChannelRecipe(tabPage.Tag as EventDetectionChannelRecipe);
                EventDetectionChannelRecipe[] r = this.recipe.ChannelRecipes;
                // Renumbers the remaining channels; removing channel 1 from 0, 1, 2 leaves IDs 0
                // and 1.
                for (int i = 0; i < r.Length; i++)
                    if (r[i] != null) r[i].ChannelID = i;
                this.recipe.ChannelRecipes = r;
            }
            else if (tabPage.Tag is EventDetectionChannelSubRecipe)
            {
                EventDetectionChannelSubRecipe channelSubRecipe = tabPage.Tag as EventDetectionChannelSubRecipe;
                EventDetectionChannelRecipe channelRecipe = channelSubRecipe.ParentRecipe;
                // A sub-recipe without a parent is left in place, but the update still runs.
                if (channelRecipe != null)
                {
                    channelRecipe.RemoveSubRecipe(channelSubRecipe);
                }
            }
            else return;

            ObjectManager.Instance.Update(this.recipe);
        }
        #endregion

        public override void UpdateTitle()
        {
            this.Text = string.Format("Recipe - {0}", this.Title);
        }

        protected override void OnBarsLoaded()
        {
            base.OnBarsLoaded();
            // The bar may not exist, hence the null check; when present, the zoom toolbar is
            // hidden after the bars load.
            DevComponents.DotNetBar.Bar bar = this.barManager.Bars["zoomToolBar"];
            if (bar != null) bar.Visible = false;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
        }

        /// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				// Detaching the handler stops the recipe's event from holding this disposed frame
				// and calling Init on it.
				if (this.recipe != null) this.recipe.ObjectUpdated -= HandleObjectUpdated;
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EventDetectionRecipeFrame));
            this.viewer.SuspendLayout();
            this.mainPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // EventDetectionRecipeFrame
            // 
            this.ClientSize = new System.Drawing.Size(392, 384);
            this.Icon = ValbeVio.MainGUI.GlobalInfo.FrameIcon;
            this.Name = "EventDetectionRecipeFrame";
            this.Title = "Recipe Viewer";
            this.viewer.ResumeLayout(false);
            this.mainPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

	}
}
