/*
 * Shows a spatial-temporal recipe in a viewer frame. Channel tabs list the recipe's channel
 * recipes, and mask tabs list the selected channel's sub-recipes; the viewer gets both lists
 * through two substitute-item callbacks. Selecting a tab pushes the active sub-recipe into the
 * parameters panel. Add, delete and drag-drop edits change the recipe, pass it to
 * ObjectManager.Instance.Update and refresh the view, and the frame also re-initializes on the
 * recipe's ObjectUpdated event. Visible toolbars are kept in one static array shared by every
 * frame, which the nested configurator reads and writes under a single key.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using DevComponents.DotNetBar;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.SVRecognition.Views;
using SVCell.SytaLor.Controls;
using SVCell.SytaLor.Recipes;
using DravoNia;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Utility;

namespace SVCell.SytaLor.Views
{
    public partial class SpatialTemporalRecipeFrame : RecognitionRecipeFrame
    {

        protected SpatialTemporalRecipe recipe;
		protected SpatialTemporalRecipeParamsPanel paramsPanel;

		#region ActiveChannelIndex (public int)
		/// <summary>
		/// An RGB field selects the viewer's combined channel; any other field, or no active FOV,
		/// gives 0.
		/// </summary>
		public int ActiveChannelIndex
		{
			get
			{
				Field @field = ActiveFov;
				if (@field == null) return 0;
				return (@field.IsRGB() ? FieldViewer.COMBINED_CHANNEL_INDEX : 0);
			}
		}
		#endregion

		#region Model (override public IModel)
		public override IModel Model
		{
			get
			{
				return (IModel)recipe;
			}

			set
			{
				// Other model types go to the base. A null value also fails this test, so recipe
				// is non-null below.
				if (!(value is SpatialTemporalRecipe))
				{
					base.Model = value;
					return;
				}
				// Detaches from the old recipe first, so a replaced recipe no longer triggers Init
				// on this frame.
				if (recipe != null)
				{
					recipe.ObjectUpdated -= new EventHandler(HandleObjectUpdated);
				}
				recipe = value as SpatialTemporalRecipe;
				if (recipe != null)
				{
					recipe.ObjectUpdated += new EventHandler(HandleObjectUpdated);
				}
				this.Title = recipe.Name;

				updateLearnedImagesList();
				this.Init(); 
			}
		}
		#endregion

		protected virtual void HandleObjectUpdated(object sender, EventArgs e)
		{
			// Updates from another thread are dropped; a UI-thread change re-initializes the frame.
			if (this.InvokeRequired) return;
			this.Init();
		}

        #region viewerPanel_ChannelMixChanged
        void viewerPanel_ChannelMixChanged(object sender, EventArgs e)
		{
            // After a channel-mix change, re-marks the tab whose channel recipe has ChannelID -1
            // as the combined tab.
            foreach (TabItem item in ((TabStrip)chanTabStrip).Tabs)
			{
                SpatialTemporalChannelRecipe channelRecipe = item.Tag as SpatialTemporalChannelRecipe;
				if(channelRecipe != null && (int)channelRecipe.ChannelID == -1)
				{
					FieldViewer.SetAsCombinedTab(item);
				}
			}
		}
        #endregion

		#region ActiveSubRecipe (public SpatialTemporalChannelSubRecipe)
		public SpatialTemporalChannelSubRecipe ActiveSubRecipe
		{ 
			get 
			{
				SpatialTemporalChannelRecipe channelRecipe = null;
                // The selected channel tab's Tag gives the channel recipe, and the selected mask
                // tab's position indexes that recipe's sub-recipes.
                if (((TabStrip)chanTabStrip).SelectedTab != null)
                    channelRecipe = ((TabStrip)chanTabStrip).SelectedTab.Tag as SpatialTemporalChannelRecipe;
                if (channelRecipe == null) return null;
                int subRecipeIndex = ((TabStrip)maskTabStrip).SelectedTabIndex;

                SpatialTemporalChannelSubRecipe subRecipe = channelRecipe[subRecipeIndex];
                if (subRecipe == null) return null;
				return subRecipe;
			}
		}
		#endregion

		#region VisibleSpatialTemporalRecipeFrameToolBars (protected static string[] )
		/// <summary>
		/// Static, so every frame shares one toolbar list. It stays empty until SaveVisibleToolBars
		/// or the configurator sets it.
		/// </summary>
		protected static string[] VisibleSpatialTemporalRecipeFrameToolBars = new string[]{};
		#endregion

        #region static RecipeFrame()
        static SpatialTemporalRecipeFrame()
        {
            // The instance is not kept; constructing it once, before the type is first used, is
            // its only effect here.
            new SpatialTemporalRecipeFrameConfigurator();
        }
        #endregion

		#region RecipeFrame()
		public SpatialTemporalRecipeFrame()
		{
			#region Gui initialization
			InitializeComponent();
			#endregion
			#region Initialize Controls Area
			paramsPanel = new SpatialTemporalRecipeParamsPanel();
			
			// The params panel becomes the config tab, which is then made the visible main tab.
			this.ConfigTabControl = paramsPanel;


            this.VisibleMainTab = MainTab.Config;
            #endregion
            //Set up the viewer
			viewer.CombinedChannelMode = FieldViewer.CombinedChannelMode_e.Enabled;
			// The viewer asks these callbacks for its channel and mask tab items instead of
			// building them from the field.
			viewer.GetSubstituteChannelTabItems = new Fun<List<IModel>>(getChannelTabItems);
			viewer.GetSubstituteMaskTabItems = new Fun<List<IModel>>(getMaskTabItems);
			viewer.ChannelMixChanged += new EventHandler(viewerPanel_ChannelMixChanged);

			#region event management
			
			// A channel tab change reloads the params panel and repaints. A mask tab change
			// reloads the panel and the learned images list.
			this.chanTabStrip.SelectedTabChanged += HandleSelectedChanTabChanged;
			this.maskTabStrip.SelectedTabChanged += HandleSelectedMaskTabChanged;
            #endregion
		}
        #endregion

        #region InitVisibleToolBars (protected override void )
        protected override void InitVisibleToolBars()
        {
            // A null or empty saved list leaves the base toolbars in place.
            if (VisibleSpatialTemporalRecipeFrameToolBars != null && VisibleSpatialTemporalRecipeFrameToolBars.Length > 0)
            {
                this.VisibleToolBars = VisibleSpatialTemporalRecipeFrameToolBars;
            }
        }
        #endregion

        #region SaveVisibleToolBars (protected override void )
        protected override void SaveVisibleToolBars()
        {
            // Written back to the shared static, so the next frame opened uses this frame's
            // toolbar set.
            VisibleSpatialTemporalRecipeFrameToolBars = this.VisibleToolBars;
        }
        #endregion

        #region UpdateToolBarItems (protected override void )
        protected override void UpdateToolBarItems()
        {
            ShowItems("SpatialTemporalToolBar", "FreehandRegion");
        }
        #endregion

		#region UpdateControlsArea (protected void )
		protected void updateControlsArea()
		{
			// EndUpdate sits in finally, so the early return when no sub-recipe is selected still
			// closes the update.
			BeginUpdate();
			try
			{
				SpatialTemporalChannelSubRecipe subRecipe = ActiveSubRecipe;
				if (subRecipe == null) return;
				//Update the new parameters panel.
				paramsPanel.Recipe = subRecipe;

			}
			finally
			{
				
				EndUpdate(true);
			}
		}
		#endregion

        /// <summary>
        /// Setting Model runs the full attach path: event hookup, title, learned images and Init.
        /// </summary>
        public SpatialTemporalRecipeFrame(SpatialTemporalRecipe recipe)
            : this()
        {
            this.Model = recipe;
        }

        private List<IModel> getChannelTabItems()
        {
            List<IModel> tabItems = new List<IModel>();
            if (recipe != null)
            {
                foreach (SpatialTemporalChannelRecipe channelRecipe in recipe.ChannelRecipes)
                {
                    // Channels without sub-recipes get no tab, which is why adding a channel also
                    // adds a default sub-recipe.
                    if (channelRecipe.SubRecipes.Length > 0)
                        tabItems.Add(channelRecipe);
                }
            }
            return tabItems;
        }

        private List<IModel> getMaskTabItems()
        {
            List<IModel> tabItems = new List<IModel>();
            // get the currently selected tag (the SpatialTemporalChannelRecipe for the selected channel)
            if (((TabStrip)chanTabStrip).SelectedTab == null) return tabItems;
            SpatialTemporalChannelRecipe channelRecipe = ((TabStrip)chanTabStrip).SelectedTab.Tag as SpatialTemporalChannelRecipe;
            if (channelRecipe == null)
            { // may be null if the channel recipe is null or there is no channel recipe
                return tabItems;
            }
            // add sub recipes as tab items.
            tabItems.AddRange(channelRecipe.SubRecipes);
            return tabItems;
        }

        #region HandleSelectedChanTabChanged (private void )
        private void HandleSelectedChanTabChanged(object sender, TabStripTabChangedEventArgs e)
        {
            updateControlsArea();
            this.Refresh();
        }
        #endregion

        #region HandleSelectedMaskTabChanged (private void )
        private void HandleSelectedMaskTabChanged(object sender, TabStripTabChangedEventArgs e)
        {
            // Skipped while the frame is updating, so tab changes made during a rebuild do not
            // reload the panel.
            if (updating) return;
            updateControlsArea();
            updateLearnedImagesList();
        }
        #endregion

        #region HandleFovListBoxSelectedIndexChanged (protected override void )
        protected override void HandleFovListBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            if (updating) return;
            updating = false;
        }
        #endregion


        #region HandleChanMaskTabStripDragDrop (protected override void )
        protected override void HandleChanMaskTabStripDragDrop(object sender, DragEventArgs e)
        {
            TabStrip tabStrip = sender as TabStrip;
            // Only drops on the mask strip are handled. The data must be a TabItem stored under
            // "FOV Viewer Tab" whose Tag is a sub-recipe.
            if (tabStrip == null || tabStrip == chanTabStrip) return;
            TabItem fromTabItem = e.Data.GetData("FOV Viewer Tab") as TabItem;
            if (fromTabItem == null) return;
            SpatialTemporalChannelSubRecipe fromSubRecipe = fromTabItem.Tag as SpatialTemporalChannelSubRecipe;
            if (fromSubRecipe == null) return;
            // The clone is what gets inserted, so the dragged source sub-recipe stays where it
            // was.
            fromSubRecipe = fromSubRecipe.Clone();

            Point mouse = tabStrip.PointToClient(new Point(e.X, e.Y));
            TabItem toTabItem = tabStrip.HitTest(mouse.X, mouse.Y);
            // Dropping a tab onto itself does nothing.
            if (toTabItem == fromTabItem) return;
            if (toTabItem != null && toTabItem.Tag is SpatialTemporalChannelSubRecipe)
            {
                //Ask if the user wants to replace the old one
                SpatialTemporalChannelSubRecipe toSubRecipe = toTabItem.Tag as SpatialTemporalChannelSubRecipe;
                DialogResult result = MessageBox.Show(String.Format("Replace {0}?", toSubRecipe.Name), "Replace?", MessageBoxButtons.YesNo);
                if (result == DialogResult.Yes)
                {
                    // Finds the target's slot by reference among its parent's sub-recipes and puts
                    // the clone there. That parent can be a different channel from the source's.
                    for (int index = 0; index < toSubRecipe.ParentRecipe.SubRecipes.Length; index++)
                    {
                        if (toSubRecipe.ParentRecipe.SubRecipes.GetValue(index) == toSubRecipe)
                        {
                            toSubRecipe.ParentRecipe.SetSubRecipe(fromSubRecipe, index);
                            // Selecting an already-selected tab raises no change event, so the
                            // handler is called directly to reload the panel with the new
                            // sub-recipe.
                            if (maskTabStrip.SelectedTab != toTabItem)
                            {
                                maskTabStrip.SelectedTab = toTabItem;
                            }
                            else
                            {
                                HandleSelectedMaskTabChanged(maskTabStrip, new TabStripTabChangedEventArgs(maskTabStrip.SelectedTab, toTabItem, eEventSource.Mouse));
                            }
                            ObjectManager.Instance.Update(recipe);
                            break;
                        }
                    }
                }
            }
            else
            {
                // A drop on empty strip space, or on a tab that is not a sub-recipe, appends the
                // clone to the selected channel's sub-recipes.
                SpatialTemporalChannelRecipe channelRecipe = ((TabStrip)chanTabStrip).SelectedTab.Tag as SpatialTemporalChannelRecipe;
                if (channelRecipe == null) return;

                channelRecipe.AddSubRecipe(fromSubRecipe, true);

                ObjectManager.Instance.Update(recipe);

                // update the views
                Refresh();
            }
        }
        #endregion

        protected override ButtonItem getTabItemContextMenu(TabItem tabItem)
        {
            // Starts from the base menu, removes the save and mask-colour entries, and relabels
            // add, delete and rename as Channel or Sub procedure according to the owning strip.
            ButtonItem buttonItem = base.getTabItemContextMenu(tabItem);
            TabStrip tabStrip = tabItem.Parent;
            if (buttonItem.SubItems.Contains("saveItem"))
                buttonItem.SubItems.Remove("saveItem");
            if (buttonItem.SubItems.Contains("addItem"))
            {
                ButtonItem bi = buttonItem.SubItems["addItem"] as ButtonItem;
                bi.Text = string.Format("Add {0} Procedure", (tabStrip == chanTabStrip ? "Channel" : "Sub"));
            }
            if (buttonItem.SubItems.Contains("maskColor"))
                buttonItem.SubItems.Remove("maskColor");
            if (buttonItem.SubItems.Contains("deleteItem"))
                buttonItem.SubItems["deleteItem"].Text = string.Format("Delete {0} Procedure", (tabStrip == chanTabStrip ? "Channel" : "Sub"));
            if (buttonItem.SubItems.Contains("renameItem"))
                buttonItem.SubItems["renameItem"].Text = string.Format("Rename {0} Procedure", (tabStrip == chanTabStrip ? "Channel" : "Sub"));
            return buttonItem;
        }

        protected override void HandleAddChannelOrMaskButtonClick(object sender, EventArgs e)
        {
            ButtonItem bi = sender as ButtonItem;
            if (bi == null) return;

            if (recipe == null) return;

            TabItem tabItem = null;
            TabStrip tabStrip = null;
            // The button's Tag is either the strip itself or a tab item; only a tab item gives a
            // position.
            if (bi.Tag is TabStrip)
            {
                tabStrip = bi.Tag as TabStrip;
            }
            else if (bi.Tag is TabItem)
            {
                tabItem = bi.Tag as TabItem;
                tabStrip = tabItem.Parent;
            }
            if (tabStrip == null) return;

            // index stays -1 when no tab was clicked, which means append. On the channel strip it
            // becomes the TabStripEx channel index instead of the tab position.
            int index = -1;
            if (tabItem != null)
                index = tabStrip.Tabs.IndexOf(tabItem);
            if (tabStrip != null && tabStrip is TabStripEx && tabStrip == chanTabStrip)
                index = (tabStrip as TabStripEx).GetChanIndex(tabItem);

            if (tabStrip == chanTabStrip)
            {
                SpatialTemporalChannelRecipe channelRecipe = new SpatialTemporalChannelRecipe();
                SpatialTemporalChannelSubRecipe defaultRecipe = new SpatialTemporalChannelSubRecipe();
                // Every new channel gets one default sub-recipe so that getChannelTabItems lists
                // it.
                channelRecipe.AddSubRecipe(defaultRecipe, true);
                if (index < 0)
                {
                    recipe.AddChannelRecipe(channelRecipe);
                }
                else
                {
                    // Inserts by building a longer array; for example, three recipes and index 1
                    // give [r0, new, r1, r2]. The ChannelRecipes setter then clears the dictionary
                    // and re-keys each element by its ChannelID, not by this array order.
                    SpatialTemporalChannelRecipe[] channelRecipes = recipe.ChannelRecipes;
                    SpatialTemporalChannelRecipe[] newChannelRecipes = new SpatialTemporalChannelRecipe[channelRecipes.Length + 1];
                    Array.Copy(channelRecipes, 0, newChannelRecipes, 0, index);
                    newChannelRecipes[index] = channelRecipe;
                    Array.Copy(channelRecipes, index, newChannelRecipes, index + 1, channelRecipes.Length - index);
                    recipe.ChannelRecipes = newChannelRecipes;
                }
            }
            else if (tabStrip == maskTabStrip)
            {
                int chanIndex = chanTabStrip.SelectedChanTabIndex;
                // The combined tab maps to key -1, which matches where ConfigureBasedOn stores the
                // combined channel recipe.
                if (FieldViewer.IsCombinedTabItem(chanTabStrip.SelectedTab))
                    chanIndex = -1;
                SpatialTemporalChannelRecipe channelRecipe = recipe[chanIndex];
                if (channelRecipe == null) return;

                SpatialTemporalChannelSubRecipe defaultSubRecipe = new SpatialTemporalChannelSubRecipe();
                if (index < 0)
                {
                    channelRecipe.AddSubRecipe(defaultSubRecipe, true);
                }
                else
                {
                    channelRecipe.AddSubRecipeAt(defaultSubRecipe, index, true);
                }

            }
            // Runs for both strips; any other strip leaves the recipe unchanged but still updates
            // and refreshes.
            ObjectManager.Instance.Update(recipe);

            // update the views
            Refresh();
        }

        public override void HandleDeleteChannelOrMaskButtonClick(object sender, EventArgs e)
        {
            ButtonItem bi = sender as ButtonItem;
            if (bi == null) return;

            TabItem tabItem = null;
            TabStrip tabStrip = null;
            if (bi.Tag is TabStrip)
            {
                tabStrip = bi.Tag as TabStrip;
            }
            else if (bi.Tag is TabItem)
            {
                tabItem = bi.Tag as TabItem;
                tabStrip = tabItem.Parent;
            }
            // Unlike add, delete needs a specific tab.
            if (tabItem == null || tabStrip == null) return;

            // Channel recipes are removed from the recipe by reference. Sub-recipes are removed
            // through their parent channel, and this is skipped if they have none.
            if (tabItem.Tag is SpatialTemporalChannelRecipe)
            {
                recipe.RemoveChannelRecipe(tabItem.Tag as SpatialTemporalChannelRecipe);
            }
            else if (tabItem.Tag is SpatialTemporalChannelSubRecipe)
            {
                SpatialTemporalChannelSubRecipe subRecipe = tabItem.Tag as SpatialTemporalChannelSubRecipe;
                SpatialTemporalChannelRecipe channelRecipe = subRecipe.ParentRecipe;
                if (channelRecipe != null)
                    channelRecipe.RemoveSubRecipe(subRecipe);
            }
            else return; // Invalid selection. Should never get here.
            ObjectManager.Instance.Update(recipe);
            Refresh();
        }

        public override void UpdateTitle()
        {
            // For example, a title of "Cells" gives the caption "Recipe - Cells".
            this.Text = String.Format("Recipe - {0}", this.Title);
        }

        /// <summary>
        /// Configurator of the <see cref="SpatialTemporalRecipeFrame"/> which configures all new instances.
        /// </summary>
        public class SpatialTemporalRecipeFrameConfigurator : Configurator
        {
            #region Keys (override public string[] )
            /// <summary>
            /// Gets the keys to the configuration locations.
            /// </summary>
            /// <value></value>
            public override string[] Keys
            {
                get
                {
                    // The only key; it matches the case labels in the indexer below.
                    return new string[] { 
						"VisibleSpatialTemporalRecipeFrameToolBars"};
                }
            }
            #endregion

            #region this[] (public override object )
            /// <summary>
            /// Gets an assemblies configuration data at the specified key.
            /// </summary>
            /// <value></value>
            public override object this[string key]
            {
                get
                {
                    // Unknown keys read as null.
                    switch (key)
                    {
                        case "VisibleSpatialTemporalRecipeFrameToolBars":
                            return VisibleSpatialTemporalRecipeFrameToolBars;
                        default:
                            break;
                    }
                    return null;
                }
                set
                {
                    // Unknown keys are ignored. A value that is not a string array throws
                    // InvalidCastException, while null is stored as is.
                    switch (key)
                    {
                        case "VisibleSpatialTemporalRecipeFrameToolBars":
                            VisibleSpatialTemporalRecipeFrameToolBars = (string[])value;
                            break;
                        default:
                            break;
                    }
                }
            }
            #endregion

            #region RecipeFrameConfigurator()
            /// <summary>
            /// Initializes a new instance of the <see cref="SpatialTemporalRecipeFrameConfigurator"/> class.
            /// </summary>
            public SpatialTemporalRecipeFrameConfigurator()
                : base("SpatialTemporalRecipeFrame")
            {
            }
            #endregion
        }
    }
}
