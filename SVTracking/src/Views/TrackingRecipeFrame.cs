/*
 * Provides a WinForms frame that edits a TrackingRecipe, with channel tabs and sub-procedure tabs
 * on top of the RecipeFrame base. The Model setter takes the recipe, subscribes to its
 * ObjectUpdated event and re-initializes the frame, while the base model is given a fresh empty
 * Field. Tab contents come from callbacks that read the recipe's channels and the selected
 * channel's sub-recipes. The add, delete and drag-drop handlers change the recipe and then call
 * ObjectManager.Instance.Update(recipe). The parameters panel always edits the first sub-recipe of
 * the first channel. Toolbar visibility is kept in a static array that the nested configurator
 * exposes under one key.
 */
using System; 
using System.Collections.Generic; 
using System.Collections; 
using System.ComponentModel; 
using System.Drawing; 
using System.Windows.Forms; 

using DevComponents.DotNetBar; 

using DravoNia.Modeling; 
using DravoNia.Imaging; 
using DravoNia.Imaging.Processors; 
using ValbeVio.SVTracking.Recipes;
using ValbeVio.SVTracking.Controls;
using ValbeVio.SVTracking.ViewModels;
using ValbeVio.SVTracking.Models;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI;
using DravoNia.Imaging.Processors.GeometricTransforms;

using ValbeVio.MainGUI.DotNetBar;

namespace ValbeVio.SVTracking.Views
{
	public class TrackingRecipeFrame : RecipeFrame
	{
		/// <summary>
		/// Exposes the static toolbar list as a single setting under the name
		/// "TrackingRecipeFrame".
		/// </summary>
		public class TrackingRecipeFrameConfigurator : DravoNia.Utility.Configurator
		{
			public TrackingRecipeFrameConfigurator() : base("TrackingRecipeFrame") {}
			public override string[] Keys
			{
				get { return new string[] { "VisibleTrackingRecipeFrameToolBars" }; }
			}
			public override object this[string key]
			{
				get 
				{ 
					switch (key)
					{
						case "VisibleTrackingRecipeFrameToolBars": return VisibleTrackingRecipeFrameToolBars;
					}

					// Unknown keys read as null.
					return null;
				}
				set
				{
					switch (key)
					{
						// Unknown keys are ignored; the value must be a string array or the cast
						// throws.
						case "VisibleTrackingRecipeFrameToolBars": VisibleTrackingRecipeFrameToolBars = (string[])value; break;
					}
				}
			}
		}

		private System.ComponentModel.IContainer components;

		protected TrackingRecipe recipe = null;
        protected OldTrackingRecipeParamsPanel paramsPanel = null;

		/// <summary>
		/// Static, so every frame shares one saved toolbar layout.
		/// </summary>
		protected static string[] VisibleTrackingRecipeFrameToolBars = new string[] {};

		protected bool isWizardMode = false;
		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Unsubscribing stops the recipe's event from holding this frame and calling Init on
            // it after disposal.
            if (disposing && recipe != null)
                recipe.ObjectUpdated -= HandleObjectUpdated;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TrackingRecipeFrame));
            this.viewer.SuspendLayout();
            this.mainPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // TrackingRecipeFrame
            // 
            this.ClientSize = new System.Drawing.Size(392, 384);
            this.Icon = GlobalInfo.FrameIcon;
            this.Name = "TrackingRecipeFrame";
            this.Title = "Recipe Viewer";
            this.viewer.ResumeLayout(false);
            this.mainPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
		#endregion

		public int ActiveChannelIndex
		{
			get
			{
				// Gives -1 when the active field is RGB and 0 otherwise, including when there is
				// no active field.
				Field @field = ActiveFov;
				if (@field == null) return 0;
				if (ImagingUtility.IsRGB(@field)) return -1;
				return 0;
			}
		}

		public override IModel Model 
		{
			get { return recipe; }
			set 
			{
				// Non-TrackingRecipe values, null included, are ignored, so recipe is never null
				// after this point and recipe.Name below is safe.
				if (!(value is TrackingRecipe)) return;
				// The old recipe is unhooked before the swap so updates to it no longer
				// re-initialize this frame.
				if (recipe != null)
					recipe.ObjectUpdated -= HandleObjectUpdated;
				recipe = value as TrackingRecipe;
				// The base frame gets an empty Field as its model, while the recipe is kept
				// separately here.
				Field @field = new Field();
				base.Model = @field;
				if (recipe != null)
					recipe.ObjectUpdated += HandleObjectUpdated;
				this.Title = recipe.Name;
				Init();
			}
		}
		public TrackingChannelSubRecipe ActiveSubRecipe
		{
			get 
			{
				// Always picks channel 0, sub-recipe 0, whatever tab or ActiveSubRecipeIndex is
				// selected, and gives null when any step of that path is missing.
				if (recipe == null || recipe.ChannelRecipes.Length == 0 || recipe.ChannelRecipes[0] == null 
					|| recipe.ChannelRecipes[0].SubRecipes.Length == 0 || recipe.ChannelRecipes[0].SubRecipes[0] == null)
					return null;
				return recipe.ChannelRecipes[0].SubRecipes[0];
			}
		}
        public OldTrackingRecipeParamsPanel TrackingPanel
        {
            get { return paramsPanel; }
        }
		public TrackingRecipeFrame()
		{
			this.InitializeComponent();
			this.viewer.CombinedChannelMode = FieldViewer.CombinedChannelMode_e.Disabled;

            mainTabControl.Size = new Size(531, 300);

            viewer.TabStop = false;
            mainTabControl.TabStop = false;

            // The parameters panel becomes the Config tab, which is then shown while the chart
            // splitter and tab strips are hidden.
            paramsPanel = new OldTrackingRecipeParamsPanel();
            ConfigTabControl = paramsPanel;
            this.VisibleMainTab = MainTab.Config;
            this.chartPanelSplitter.Visible = false;
            this.vertSplitter.Expanded = false;
            
            this.chanTabStrip.Visible = false;
            this.maskTabStrip.Visible = false;

            // The viewer asks these callbacks for its tab items instead of taking them from the
            // Field model.
            this.viewer.GetSubstituteChannelTabItems = new DravoNia.Utility.Fun<List<IModel>>(getChannelTabItems);
            this.viewer.GetSubstituteMaskTabItems = new DravoNia.Utility.Fun<List<IModel>>(getMaskTabItems);

            this.SizeChanged += HandleWindowSizeChanged;
		}
		static TrackingRecipeFrame()
		{
			// The instance is not kept; any effect comes from constructing it.
			new TrackingRecipeFrameConfigurator();
		}
		public TrackingRecipeFrame(TrackingRecipe recipe) : this()
		{
			// Model runs Init before the tab handlers are attached, and updateControlsArea then
			// loads the panel.
			Model = recipe;
			chanTabStrip.SelectedTabChanged += HandleSelectedChanTabChanged;
			maskTabStrip.SelectedTabChanged += HandleSelectedMaskTabChanged;
			updateControlsArea();
		}
		public void SaveToolbars()
		{
            // Saves the panel's parameters first, then copies the current toolbar visibility into
            // the shared static list.
            TrackingPanel.SaveTrackingParams();
			SaveVisibleToolBars();
		}
		protected override void InitVisibleToolBars()
		{
			// Starts from a fully hidden layout and restores the saved list only when it has
			// entries.
			HideAllToolBars();
			Bar statusBar = barManager.Bars["statusBar"];
			if (statusBar != null) statusBar.Visible = false;

			if (VisibleTrackingRecipeFrameToolBars != null && VisibleTrackingRecipeFrameToolBars.Length > 0)
				VisibleToolBars = VisibleTrackingRecipeFrameToolBars;
		}
		protected override void SaveVisibleToolBars()
		{
            VisibleTrackingRecipeFrameToolBars = VisibleToolBars;
		}
		protected override void UpdateToolBarItems()
		{
		}
		protected virtual void HandleObjectUpdated(object sender, EventArgs e)
		{
			// Updates raised on another thread are dropped rather than marshalled, so Init only
			// runs on the UI thread.
			if (InvokeRequired) return;
			Init();
		}

        private void HandleWindowSizeChanged(object sender, EventArgs e)
        {
            // Pins the vertical splitter to the window height on every resize.
            this.vertSplitter.SplitPosition = this.Height;
        }

		public void SetWizardMode()
		{
			isWizardMode = true;
            paramsPanel.SetWizardMode();
		}

		private List<IModel> getChannelTabItems()
		{
			List<IModel> items = new List<IModel>();
			// don't show channels that have no sub procedure
			if (recipe != null)
				foreach (TrackingChannelRecipe child in recipe.ChannelRecipes)
					if (child.SubRecipes.Length > 0)
						items.Add(child);
			return items;
		}
		private List<IModel> getMaskTabItems()
		{
			// Null means no channel is selected, while an empty list means the selected tab is not
			// a channel recipe.
			if (chanTabStrip == null || chanTabStrip.SelectedTab == null) return null;
			List<IModel> items = new List<IModel>();
			TrackingChannelRecipe channelRecipe = chanTabStrip.SelectedTab.Tag as TrackingChannelRecipe;
			if (channelRecipe == null) return items;
			items.AddRange(channelRecipe.SubRecipes);
			return items;
		}
		protected void updateControlsArea()
		{
			// The try/finally ensures EndUpdate runs even on the early return.
			BeginUpdate();
			try
			{
				TrackingChannelSubRecipe subRcp = ActiveSubRecipe;
                // Returning inside try skips the resize below, so the window is only resized when
                // a sub-recipe exists.
                if (subRcp == null)
                    return;
                paramsPanel.Recipe = subRcp;
			}
			finally
			{
				EndUpdate(true);
			}
            this.Size = new Size(685, 650);
		}
		private void HandleSelectedChanTabChanged(object sender, TabStripTabChangedEventArgs e)
		{
			updateControlsArea();
			this.Refresh();
		}
		private void HandleSelectedMaskTabChanged(object sender, TabStripTabChangedEventArgs e)
		{
			// Tab changes made while the base frame is updating are ignored.
			if (updating) return;
			updateControlsArea();
		}
		protected override void HandleChanMaskTabStripDragDrop(object sender, DragEventArgs e)
		{
			TabStrip tabStrip = sender as TabStrip;
			// Drops onto the channel strip are ignored; only the sub-procedure strip accepts tabs.
			if (tabStrip == null || tabStrip == chanTabStrip) return;

			TabItem tabItem = e.Data.GetData("FOV Viewer Tab") as TabItem;
			if (tabItem == null) return;
			TrackingChannelSubRecipe subRecipe = tabItem.Tag as TrackingChannelSubRecipe;
			if (subRecipe == null) return;
			// The dropped sub-recipe is cloned so the source tab's recipe is left unchanged.
			subRecipe = subRecipe.Clone() as TrackingChannelSubRecipe;

			Point pt = tabStrip.PointToClient(new Point(e.X, e.Y));
			TabItem destTabItem = tabStrip.HitTest(pt.X, pt.Y);
			if (destTabItem == tabItem) return;
			if (destTabItem != null && destTabItem.Tag is TrackingChannelSubRecipe)
			{
				TrackingChannelSubRecipe destSubRecipe = destTabItem.Tag as TrackingChannelSubRecipe;
				DialogResult result = MessageBox.Show(string.Format("Replace {0}?", destSubRecipe.Name), "Replace?", MessageBoxButtons.YesNo);
				if (result == DialogResult.Yes)
				{
					// Finds the target's slot by reference in its parent channel, then replaces it
					// in place.
					for (int index = 0; index < destSubRecipe.ParentRecipe.SubRecipes.Length; index++)
					{
						if (destSubRecipe.ParentRecipe.SubRecipes.GetValue(index) == destSubRecipe)
						{
							destSubRecipe.ParentRecipe.SetSubRecipe(subRecipe, index);
							// Selecting the tab refreshes the panel through the change event; if
							// it is already selected the handler is called directly so the panel
							// still refreshes.
							if (maskTabStrip.SelectedTab != destTabItem)
								maskTabStrip.SelectedTab = destTabItem;
							else
								HandleSelectedMaskTabChanged(maskTabStrip, new TabStripTabChangedEventArgs(maskTabStrip.SelectedTab, destTabItem, eEventSource.Code));
							ObjectManager.Instance.Update(recipe);
							break;
						}
					}
				}
			}
			else
			{
				TrackingChannelRecipe channelRecipe = chanTabStrip.SelectedTab.Tag as TrackingChannelRecipe;
				if (channelRecipe == null) return;
				// Dropping on empty space or a non-sub tab appends the copy to the selected
				// channel and makes it active.
				channelRecipe.AddSubRecipe(subRecipe, true);
				ObjectManager.Instance.Update(recipe);
				viewer.UpdateImages();
			}
		}
		public System.Collections.IList getDisplayedImageRegions(bool create)
		{
			ArrayList regions = new ArrayList();
			TrackingChannelSubRecipe subRecipe = ActiveSubRecipe;
			if (subRecipe == null) return regions;
			// Always returns an empty list.
			return regions;
		}
		protected override void HandleFovListBoxSelectedIndexChanged(object sender, EventArgs e)
		{
		}

		protected override ButtonItem getTabItemContextMenu(TabItem tabItem)
		{
			ButtonItem menu = base.getTabItemContextMenu(tabItem);
			TabStrip tabStrip = tabItem.Parent;
			// Removes save and mask-colour items and relabels the rest as Channel or Sub Procedure
			// by the strip the tab belongs to.
			if (menu.SubItems.Contains("saveItem"))
				menu.SubItems.Remove("saveItem");
			if (menu.SubItems.Contains("maskColor"))
				menu.SubItems.Remove("maskColor");
			if (menu.SubItems.Contains("addItem"))
				menu.SubItems["addItem"].Text = string.Format("Insert {0} Procedure", (tabStrip == chanTabStrip) ? "Channel" : "Sub");
			if (menu.SubItems.Contains("deleteItem"))
				menu.SubItems["deleteItem"].Text = string.Format("Delete {0} Procedure", (tabStrip == chanTabStrip) ? "Channel" : "Sub");
			if (menu.SubItems.Contains("renameItem"))
				menu.SubItems["renameItem"].Text = string.Format("Rename {0} Procedure", (tabStrip == chanTabStrip) ? "Channel" : "Sub");
			return menu;
		}

		protected override ButtonItem getTabStripContextMenu(TabStrip tabStrip)
		{
			if (tabStrip == null) return null;
			ButtonItem menu = base.getTabStripContextMenu(tabStrip);
			if (menu.SubItems.Contains("addCombinedItem"))
				menu.SubItems.Remove("addCombinedItem");
			if (menu.SubItems.Contains("addItem"))
				menu.SubItems["addItem"].Text = string.Format("Add {0} Procedure", (tabStrip == chanTabStrip) ? "Channel" : "Sub");
			if (menu.SubItems.Contains("renameItem"))
				menu.SubItems["renameItem"].Text = string.Format("Rename {0} Procedure", (tabStrip == chanTabStrip) ? "Channel" : "Sub");
			return menu;
		}
        protected override void HandleAddChannelOrMaskButtonClick(object sender, EventArgs e)
        {
            ButtonItem button = sender as ButtonItem;
            if (button == null) return;
            if (recipe == null) return;

            TabItem tabItem = null;
            TabStrip tabStrip = null;
            // A strip-level menu leaves tabItem null, meaning append; a tab-level menu gives the
            // tab whose position is used for insertion.
            if (button.Tag is TabStrip)
            {
                tabStrip = button.Tag as TabStrip;
            }
            else if (button.Tag is TabItem)
            {
                tabItem = button.Tag as TabItem;
                tabStrip = tabItem.Parent;
            }
            if (tabStrip == null) return;
            int tabIndex = -1;
            if (tabItem != null)
                tabIndex = tabStrip.Tabs.IndexOf(tabItem);
            // For the channel strip the position comes from GetChanIndex rather than the raw tab
            // index.
            if (tabStrip != null && tabStrip is TabStripEx && tabStrip == chanTabStrip)
                tabIndex = (tabStrip as TabStripEx).GetChanIndex(tabItem);

            if (tabStrip == chanTabStrip)
            {
                TrackingChannelRecipe channelRecipe = new TrackingChannelRecipe();
                TrackingChannelSubRecipe subRecipe = new TrackingChannelSubRecipe();
                // A new channel starts with one sub-recipe, so getChannelTabItems lists it.
                channelRecipe.AddSubRecipe(subRecipe, true);
                if (tabIndex < 0) tabIndex = recipe.ChannelRecipes.Length; 
                TrackingChannelRecipe[] _recipes = recipe.ChannelRecipes;
                // Builds a one-longer array around the insert point, e.g. 3 channels inserted at 1
                // gives old0, new, old1, old2.
                TrackingChannelRecipe[] recipes = new TrackingChannelRecipe[_recipes.Length + 1];
                if (tabIndex > 0)
                    Array.Copy(_recipes, 0, recipes, 0, tabIndex);
                recipes[tabIndex] = channelRecipe;
                Array.Copy(_recipes, tabIndex, recipes, tabIndex + 1, _recipes.Length - tabIndex);
                // Renumbers ChannelID by position so IDs stay 0..n-1 after the insert.
                for (int index = 0; index < recipes.Length; index++)
                    if (recipes[index] != null)
                        recipes[index].ChannelID = index;
                recipe.ChannelRecipes = recipes;
            }
            else if (tabStrip == maskTabStrip)
            {
                int channelIndex = chanTabStrip.SelectedChanTabIndex;
                // A combined channel tab maps to channel index -1, and the recipe's indexer
                // decides whether that yields a channel.
                if (FieldViewer.IsCombinedTabItem(chanTabStrip.SelectedTab)) channelIndex = -1;
                TrackingChannelRecipe channelRecipe = recipe[channelIndex];
                if (channelRecipe == null) return;
                TrackingChannelSubRecipe subRecipe = new TrackingChannelSubRecipe();
                // With no tab index the sub-recipe is appended; otherwise it is inserted before
                // the clicked tab, and AddSubRecipeAt ignores an out-of-range index.
                if (tabIndex < 0)
                    channelRecipe.AddSubRecipe(subRecipe, true);
                else
                    channelRecipe.AddSubRecipeAt(subRecipe, tabIndex, true);
            }

            ObjectManager.Instance.Update(recipe);
        }

        public override void HandleDeleteChannelOrMaskButtonClick(object sender, EventArgs e)
        {
            ButtonItem button = sender as ButtonItem;
            if (button == null) return;

            TabItem tabItem = null;
            TabStrip tabStrip = null;
            if (button.Tag is TabStrip)
            {
                tabStrip = button.Tag as TabStrip;
            }
            else if (button.Tag is TabItem)
            {
                tabItem = button.Tag as TabItem;
                tabStrip = tabItem.Parent;
            }
            // Needs a specific tab, so strip-level menus delete nothing.
            if (tabItem == null || tabStrip == null) return;
            // The last tab in a strip is never deleted.
            if (tabStrip.Tabs.Count <= 1) return;
            int tabIndex = tabStrip.SelectedTabIndex;

            if (tabItem.Tag is TrackingChannelRecipe)
            {
                recipe.RemoveChannelRecipe(tabItem.Tag as TrackingChannelRecipe);
                TrackingChannelRecipe[] recipes = recipe.ChannelRecipes;
                // Renumbers the remaining channels so ChannelID matches position again.
                for (int index = 0; index < recipes.Length; index++)
                    if (recipes[index] != null) recipes[index].ChannelID = index;
                recipe.ChannelRecipes = recipes;
            }
            else if (tabItem.Tag is TrackingChannelSubRecipe)
            {
                TrackingChannelSubRecipe subRecipe = tabItem.Tag as TrackingChannelSubRecipe;
                TrackingChannelRecipe channelRecipe = subRecipe.ParentRecipe;
                if (channelRecipe != null)
                    channelRecipe.RemoveSubRecipe(subRecipe);
            }
            else
            {
                // Tabs tagged with anything else return without notifying ObjectManager.
                return;
            }
            ObjectManager.Instance.Update(recipe);
        }
		protected void deleteLearnedImage()
		{
		}
		public override void UpdateTitle()
		{
            // Shows an empty name when no recipe is set.
            this.Text = string.Format("Procedure - {0}", (recipe == null) ? "" : recipe.Name);
		}

        protected override void OnBarsLoaded()
        {
            base.OnBarsLoaded();

            // Runs after the base loads the bars, so the zoom toolbar exists to hide.
            Bar barZoomToolBar = barManager.Bars["zoomToolBar"];
            if (barZoomToolBar != null)
                barZoomToolBar.Visible = false;
        }


		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing (e);
		}
	}
}
