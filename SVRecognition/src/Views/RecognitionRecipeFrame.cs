/*
 * Shows a recognition recipe in a viewer window with a strip of channel tabs and a strip of mask
 * tabs: each channel tab carries a channel recipe and each mask tab carries one of its
 * sub-recipes. Changing the selected tab pushes the active sub-recipe into the parameters panel.
 * The add, delete and drag-and-drop handlers change the recipe's structure, report it to
 * ObjectManager and call Init to rebuild the view. The frame subscribes to the recipe's
 * ObjectUpdated event when Model is set, and unsubscribes when the model is replaced or the frame
 * is disposed. A static toolbar list shared by all frames is exposed through a nested
 * configurator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using ValbeVio.MainGUI;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Views.Imaging;

using ValbeVio.SVRecognition.Recipes;
using ValbeVio.SVRecognition.Controls;

using DevComponents.DotNetBar;

using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Utility;

namespace ValbeVio.SVRecognition.Views
{
    /// <summary>
    /// Summary description for RecognitionRecipeFrame.
    /// </summary>
    public class RecognitionRecipeFrame : RecipeFrame
    {
        /// <summary>
        /// Set only through the Model setter, which also moves the ObjectUpdated subscription to
        /// the new recipe.
        /// </summary>
        protected RecognitionRecipe recipe;
        /// <summary>
        /// Shows the parameters of whichever sub-recipe updateControlsArea finds active.
        /// </summary>
        protected MCPMRecipeParamsPanel paramsPanel;
        protected bool updatingLastClickedTabItem;
        /// <summary>
        /// Static, so every frame of this type reads and writes the same list: SaveVisibleToolBars
        /// stores it and InitVisibleToolBars applies it.
        /// </summary>
        protected static string[] VisibleRecognitionRecipeFrameToolBars = new string[0];
        private System.ComponentModel.IContainer components;

        #region Properties

        public int ActiveChannelIndex
        {
            // Returns -1 for an RGB field of view and 0 otherwise, including when no field of view
            // is active.
            get
            {
                Field fov = ActiveFov;
                if (fov == null) return 0;

                if (fov.IsRGB())
                    return -1;
                return 0;
            }
        }

        #endregion

        #region IModelView

        public override IModel Model
        {
            get { return recipe; }
            set
            {
                // Any other kind of model goes to the base class and leaves recipe and its event
                // subscription unchanged.
                if (!(value is RecognitionRecipe))
                {
                    base.Model = value;
                    return;
                }

                // Detaching from the previous recipe first keeps that recipe's updates from
                // re-initialising this frame.
                if (recipe != null)
                    (recipe as ModelBase).ObjectUpdated -= HandleObjectUpdated;

                recipe = value as RecognitionRecipe;

                if (recipe != null)
                    (recipe as ModelBase).ObjectUpdated += HandleObjectUpdated;

                // recipe cannot be null here, because value passed the type check above.
                Title = ((ModelBase)recipe).Name;
                Init();
            }
        }

        #endregion

        // Event
        private void viewerPanel_ChannelMixChanged(object sender, EventArgs e)
        {
            // Channel recipes with ChannelID -1 stand for the combined channel, and their tabs are
            // marked as combined again whenever the viewer's channel mix changes.
            foreach (TabItem item in chanTabStrip.Tabs)
            {
                RecognitionChannelRecipe chanRecipe = item.Tag as RecognitionChannelRecipe;
                if (chanRecipe != null && chanRecipe.ChannelID == -1)
                    FieldViewer.SetAsCombinedTab(item);
            }
        }

        public RecognitionChannelSubRecipe ActiveSubRecipe
        {
            get
            {
                // The selected channel tab's Tag holds the channel recipe, and the selected mask
                // tab's index picks the sub-recipe from it. Null is returned when either step
                // finds nothing.
                RecognitionChannelRecipe chanRecipe = null;
                if (chanTabStrip.SelectedTab != null)
                {
                    chanRecipe = chanTabStrip.SelectedTab.Tag as RecognitionChannelRecipe;
                }
                if (chanRecipe == null)
                {
                    return null;
                }

                int index = maskTabStrip.SelectedTabIndex;
                RecognitionChannelSubRecipe subRecipe = chanRecipe[index];
                if (subRecipe == null) return null;

                return subRecipe;
            }
        }

        /// <summary>
        /// Exposes the shared toolbar list under one key. An unknown key reads as null, and writes
        /// to an unknown key are ignored.
        /// </summary>
        public class RecognitionRecipeFrameConfigurator : Configurator
        {
            public RecognitionRecipeFrameConfigurator()
                : base("RecognitionRecipeFrame")
            {

            }

            #region IConfigurator Members

            public override string[] Keys
            {
                get
                {
                    return new string[] { "VisibleRecognitionRecipeFrameToolBars" };
                }
            }

            public override object this[string key]
            {
                get
                {
                    switch (key)
                    {
                        case "VisibleRecognitionRecipeFrameToolBars":
                            return VisibleRecognitionRecipeFrameToolBars;
                    }

                    return null;
                }
                set
                {
                    switch (key)
                    {
                        case "VisibleRecognitionRecipeFrameToolBars":
                            // A value that is not a string array throws InvalidCastException here.
                            // Null is stored as it is, and InitVisibleToolBars then keeps the
                            // default toolbars.
                            VisibleRecognitionRecipeFrameToolBars = (string[])value;
                            break;
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Maps each channel recipe to a Hashtable from field of view to that view's Field for the
        /// channel, or to null when the view has no such channel.
        /// </summary>
        protected Hashtable channelFovs = new Hashtable();
        protected LayoutViewer layoutViewer1 = new LayoutViewer();

        #region De/Serialization

        static RecognitionRecipeFrame()
        {
            // Runs once, before the first use of this class. The configurator it creates is not
            // kept, so anything it does must happen during its construction.
            new RecognitionRecipeFrameConfigurator();
        }
        #endregion

        #region Construction/Finalization

        /// <summary>
        /// Construct a RecognitionRecipeFrame.
        /// </summary>
        public RecognitionRecipeFrame()
            : base()
        {
            // Required for Windows Form Designer support
            InitializeComponent();

            // The parameters panel becomes the frame's configuration tab, and updateControlsArea
            // later fills it with the active sub-recipe.
            paramsPanel = new MCPMRecipeParamsPanel();
            ConfigTabControl = paramsPanel;

            toolBarConfig = new string[] { "ExaminationToolBar", "RecognitionToolBar" };
            viewer.CombinedChannelMode = FieldViewer.CombinedChannelMode_e.Mix;
            // Gives the viewer callbacks that return the recipe's channel recipes and the selected
            // channel's sub-recipes for its tab strips.
            viewer.GetSubstituteChannelTabItems = getChannelTabItems;
            viewer.GetSubstituteMaskTabItems = getMaskTabItems;

            chanTabStrip.SelectedTabChanged += new TabStrip.SelectedTabChangedEventHandler(HandleSelectedChanTabChanged);
            maskTabStrip.SelectedTabChanged += new TabStrip.SelectedTabChangedEventHandler(HandleSelectedMaskTabChanged);
            viewer.ChannelMixChanged += viewerPanel_ChannelMixChanged;
        }

        public RecognitionRecipeFrame(RecognitionRecipe recipe)
            : this()
        {
            // Updates stay suspended while the model is set and the first mask tab is selected.
            // The finally block ends the suspension even if one of these steps throws.
            BeginUpdate();
            try
            {
                Model = recipe;

                maskTabStrip.SelectedTabIndex = 0;
                updateControlsArea();
                updateLearnedImagesList();
            }
            finally
            {
                EndUpdate();
            }
        }

        #endregion

        protected override void InitVisibleToolBars()
        {
            // A missing or empty saved list leaves the toolbars chosen by the base class.
            if (VisibleRecognitionRecipeFrameToolBars != null && VisibleRecognitionRecipeFrameToolBars.Length > 0)
                VisibleToolBars = VisibleRecognitionRecipeFrameToolBars;
        }

        /// <summary>
        /// Save the currently visible tool bars.
        /// </summary>
        protected override void SaveVisibleToolBars()
        {
            VisibleRecognitionRecipeFrameToolBars = VisibleToolBars;
        }

        protected override void UpdateToolBarItems()
        {
            // Shows the freehand region item on the recognition toolbar; OnBarsLoaded also clicks
            // it.
            ShowItems("RecognitionToolBar", new string[] { "FreehandRegion" });
        }

        protected virtual void updateControlsArea()
        {
            BeginUpdate();
            try
            {
                // Returning from inside try still reaches EndUpdate(true) in finally, so the
                // update suspension ends even when no sub-recipe is active.
                RecognitionChannelSubRecipe subRecipe = ActiveSubRecipe;
                if (subRecipe == null) return;

                paramsPanel.Recipe = subRecipe;
            }
            finally
            {
                EndUpdate(true);
            }
        }

        protected virtual void updateLearnedImagesList()
        {
        }

        protected virtual void ReloadFieldList()
        {
            BeginUpdate();
            try
            {
                // The map is emptied first, so any early return below leaves it empty instead of
                // holding entries from an earlier layout.
                channelFovs.Clear();
                ObjectManager om = ObjectManager.Instance as ObjectManager;
                if (om == null)
                {
                    return;
                }
                RecognitionRecipe chanRecipe = Model as RecognitionRecipe;
                if (chanRecipe == null)
                {
                    return;
                }
                LayoutInfoGlass layoutInfo = layoutViewer1.GetLayoutInfoGlass();
                if (layoutInfo == null)
                {
                    return;
                }

                // Visits every grid position of the layout and skips empty ones; for example, 3
                // columns by 4 rows gives indexes 0 to 11.
                for (int i = 0; i < layoutInfo.NumOfColumns * layoutInfo.NumOfRows; i++)
                {
                    OriginalFOV fov = layoutInfo[i];
                    if (fov != null)
                    {
                        addFovChannelMap(fov);
                    }
                }
            }
            finally
            {
                EndUpdate(false);
            }
        }

        protected virtual void addFovChannelMap(OriginalFOV fov)
        {
            // The if governs the whole foreach, so nothing is added when either the field of view
            // or the recipe is null.
            if (fov != null && recipe != null)
            foreach (RecognitionChannelRecipe chanRecipe in recipe.ChannelRecipes)
            {
                if (chanRecipe == null) continue;
                // Each channel recipe keeps its own inner map, which is created on first use and
                // stored back at the end of the loop body.
                Hashtable map = (Hashtable)channelFovs[chanRecipe];
                if (map == null)
                {
                    map = new Hashtable();
                }
                string key = fov.Channel.ToString();
                // The combined channel (ChannelID -1) looks up the field of view under the key
                // formatted from three -1 values, "-1--1--1", instead of under the channel number.
                if (chanRecipe.ChannelID == -1)
                {
                    key = string.Format("{0}-{1}-{2}", -1, -1, -1);
                }
                Field channelFov = fov[key];
                // A missing channel still records the field of view as a key, with a null value.
                if (channelFov == null)
                {
                    map[fov] = null;
                }
                else
                {
                    map[fov] = channelFov;
                }
                channelFovs[chanRecipe] = map;
            }
        }


        #region Event Handlers

        protected virtual void HandleObjectUpdated(object sender, EventArgs e)
        {
            // Updates raised on another thread are dropped, as in the other recipe frames.
            if (this.InvokeRequired) return;
            this.Init();
        }

        private void HandleSelectedChanTabChanged(object sender, TabStripTabChangedEventArgs e)
        {
            // Skipped while another update is running. The previous updating value is saved and
            // restored so that HandleSelectedMaskTabChanged ignores the mask-tab changes caused by
            // rebuilding the mask strip.
            if (updating == false && chanTabStrip.SelectedTab != null)
            {
                BeginUpdate();
                bool preUpdating = updating;
                updating = true;

                viewer.LastClickedTabItem = chanTabStrip.SelectedTab;
                // The mask strip is rebuilt only when it is empty or when the viewer is not
                // showing all masks.
                if (maskTabStrip.Tabs.Count == 0 || viewer.ShowAllMasks == false)
                {
                    viewer.UpdateMaskTabStrip();
                }
                updating = preUpdating;
                viewer.UpdateImages();

                EndUpdate();
            }

            // Runs even when the guard above skipped its block, so the parameters panel follows
            // the selection either way.
            updateControlsArea();
            Refresh();
        }

        private void HandleSelectedMaskTabChanged(object sender, TabStripTabChangedEventArgs e)
        {
            // Skipped during updates so that a mask strip being rebuilt does not reload the panel
            // partway through.
            if (updating)
            {
                return;
            }

            updateControlsArea();
            updateLearnedImagesList();
        }

        protected override void OnBarsLoaded()
        {
            base.OnBarsLoaded();

            // Clicks the freehand region button as soon as the bars exist, when that button is
            // present.
            ButtonItem fr = ToolBarAndMenuManager.Instance.GetBarItem(Bars, "FreehandRegion") as ButtonItem;
            if (fr != null)
            {
                ToolBarAndMenuManager.Instance.Click(fr, false);
            }
        }

        protected override void HandleChanMaskTabStripDragDrop(object sender, DragEventArgs e)
        {
            TabStrip tb = sender as TabStrip;
            // Ignores drops on the channel strip, drops that carry no viewer tab, and tabs that
            // carry no sub-recipe.
            if (tb == null || tb == chanTabStrip)
            {
                return;
            }
            TabItem src = e.Data.GetData("FOV Viewer Tab") as TabItem;
            if (src == null)
            {
                return;
            }
            RecognitionChannelSubRecipe subRecipe = src.Tag as RecognitionChannelSubRecipe;
            if (subRecipe == null)
            {
                return;
            }
            // The source tab's own sub-recipe is never inserted; every path below uses the Clone()
            // result.
            subRecipe = subRecipe.Clone();

            Point pt = tb.PointToClient(new Point(e.X, e.Y));
            TabItem dropTabItem = tb.HitTest(pt.X, pt.Y);
            // Dropping a tab onto itself does nothing.
            if (dropTabItem == src)
            {
                return;
            }
            // Dropping onto another sub-recipe tab replaces that sub-recipe after a Yes answer:
            // its slot j in the parent's array receives the copy, and the tab is selected so the
            // panel shows the new entry.
            if (dropTabItem != null && dropTabItem.Tag is RecognitionChannelSubRecipe)
            {
                RecognitionChannelSubRecipe dropSubRecipe = dropTabItem.Tag as RecognitionChannelSubRecipe;
                DialogResult dlr = MessageBox.Show(string.Format("Replace {0}?", dropSubRecipe.Name), "Replace?", MessageBoxButtons.YesNo); if (dlr == DialogResult.Yes)
                {
                    for (int j = 0; j < dropSubRecipe.ParentRecipe.SubRecipes.Length; j++)
                    {
                        if (dropSubRecipe.ParentRecipe.SubRecipes.GetValue(j) == dropSubRecipe)
                        {
                            dropSubRecipe.ParentRecipe.SetSubRecipe(subRecipe, j);
                            if (maskTabStrip.SelectedTab != dropTabItem)
                            {
                                maskTabStrip.SelectedTab = dropTabItem;
                            }
                            else
                            {
                                // Selecting a tab that is already selected raises no change event,
                                // so the handler is called directly to refresh the panel.
                                HandleSelectedMaskTabChanged(maskTabStrip, new TabStripTabChangedEventArgs(maskTabStrip.SelectedTab, dropTabItem, eEventSource.Keyboard));
                            }
                            ObjectManager.Instance.Update(recipe as IModel);
                            Init();
                            break;
                        }
                    }
                }
                return;
            }

            // Dropping anywhere else appends the copy to the selected channel's recipe. This
            // expects a channel tab to be selected.
            RecognitionChannelRecipe channelRecipe = chanTabStrip.SelectedTab.Tag as RecognitionChannelRecipe;
            if (channelRecipe == null)
            {
                return;
            }
            channelRecipe.AddSubRecipe(subRecipe, true);
            ObjectManager.Instance.Update(recipe as IModel);
            Init();
        }

        protected override ButtonItem getTabItemContextMenu(TabItem tabItem)
        {
            ButtonItem menu = base.getTabItemContextMenu(tabItem);
            TabStrip srcOwner = tabItem.Parent;
            // Saving and mask colour are not offered on recipe tabs. The add, delete and rename
            // labels name the channel or sub procedure depending on which strip owns the tab, for
            // example "Delete Channel Procedure".
            if (menu.SubItems.Contains("saveItem"))
            {
                menu.SubItems.Remove("saveItem");
            }
            if (menu.SubItems.Contains("addItem"))
            {
                ButtonItem addItem = menu.SubItems["addItem"] as ButtonItem;
                addItem.Text = string.Format("Add {0} Procedure", srcOwner == chanTabStrip ? "Channel" : "Sub");
            }
            if (menu.SubItems.Contains("maskColor"))
            {
                menu.SubItems.Remove("maskColor");
            }
            if (menu.SubItems.Contains("deleteItem"))
            {
                menu.SubItems["deleteItem"].Text = string.Format("Delete {0} Procedure", srcOwner == chanTabStrip ? "Channel" : "Sub");
            }
            if (menu.SubItems.Contains("renameItem"))
            {
                menu.SubItems["renameItem"].Text = string.Format("Rename {0} Procedure", srcOwner == chanTabStrip ? "Channel" : "Sub");
            }
            return menu;
        }

        #endregion

        private List<IModel> getChannelTabItems()
        {
            List<IModel> ret = new List<IModel>();
            if (recipe != null)
            {
                foreach (RecognitionChannelRecipe chanRecipe in recipe.ChannelRecipes)
                {
                    // Channels that have no sub-recipes get no tab.
                    if (chanRecipe != null && chanRecipe.SubRecipes.Length > 0)
                    {
                        ret.Add(chanRecipe);
                    }
                }
            }

            return ret;
        }

        private List<IModel> getMaskTabItems()
        {
            List<IModel> ret = new List<IModel>();

            // Without a selected channel tab, the mask strip gets an empty list.
            if (chanTabStrip.SelectedChanTab == null) return ret;
            RecognitionChannelRecipe chanRecipe = chanTabStrip.SelectedChanTab.Tag as RecognitionChannelRecipe;
            if (chanRecipe == null)
            {
                return ret;
            }
            ret.AddRange(chanRecipe.SubRecipes);

            return ret;
        }

        protected override void HandleAddChannelOrMaskButtonClick(object sender, EventArgs e)
        {
            ButtonItem bi = sender as ButtonItem;

            if (bi == null) return;

            if (recipe == null) return;

            TabItem modelTab = null;

            TabStrip bar = null;
            // The button's Tag is either a strip, which appends at the end, or a tab, which
            // inserts at that tab's position.
            if (bi.Tag is TabStrip)
            {
                bar = bi.Tag as TabStrip;
            }
            else if (bi.Tag is TabItem)
            {
                modelTab = bi.Tag as TabItem;
                bar = modelTab.Parent;
            }

            if (bar == null) return;

            int index = -1;
            if (modelTab != null)
            {
                index = bar.Tabs.IndexOf(modelTab);
            }

            if (bar != null && bar is TabStripEx && (TabStripEx)bar == chanTabStrip)
            {
                // On the channel strip, the position comes from GetChanIndex instead of from the
                // raw tab index.
                index = (bar as TabStripEx).GetChanIndex(modelTab);
            }

            if (bar == chanTabStrip)
            {
                RecognitionChannelRecipe chanRecipe = new RecognitionChannelRecipe();
                if (index < 0)
                {
                    recipe.AddChannelRecipe(chanRecipe);
                    recipe.UpdateConfiguration();
                }
                else
                {
                    // Inserts by copying around the gap; for example, channels A, B, C with index
                    // 1 become A, new, B, C.
                    RecognitionChannelRecipe[] oriOnes = recipe.ChannelRecipes;
                    RecognitionChannelRecipe[] newones = new RecognitionChannelRecipe[oriOnes.Length + 1];
                    Array.Copy(oriOnes, 0, newones, 0, index);
                    newones[index] = chanRecipe;
                    Array.Copy(oriOnes, index, newones, index + 1, oriOnes.Length - index);

                    recipe.ChannelRecipes = newones;
                    recipe.UpdateConfiguration();
                }
            }
            else if (bar == maskTabStrip)
            {
                int chanIndex = chanTabStrip.SelectedChanTabIndex;
                // A selected combined tab maps to channel index -1, which is the combined channel
                // recipe.
                if (FieldViewer.IsCombinedTabItem(chanTabStrip.SelectedTab))
                {
                    chanIndex = -1;
                }
                RecognitionChannelRecipe chanRecipe = recipe[chanIndex];
                if (chanRecipe == null) return;

                RecognitionChannelSubRecipe subRecipe = new RecognitionChannelSubRecipe();
                if (index < 0)
                {
                    chanRecipe.AddSubRecipe(subRecipe, true);
                }
                else
                {
                    RecognitionChannelSubRecipe[] oriOnes = chanRecipe.SubRecipes;
                    RecognitionChannelSubRecipe[] newones = new RecognitionChannelSubRecipe[oriOnes.Length + 1];
                    Array.Copy(oriOnes, 0, newones, 0, index);
                    newones[index] = subRecipe;
                    Array.Copy(oriOnes, index, newones, index + 1, oriOnes.Length - index);

                    chanRecipe.SubRecipes = newones;
                }
            }
            // Both branches end here, so each structural change is reported to ObjectManager and
            // the view is rebuilt by Init.
            ObjectManager.Instance.Update(recipe as IModel);
            Init();
        }

        public override void HandleDeleteChannelOrMaskButtonClick(object sender, EventArgs e)
        {
            ButtonItem bi = sender as ButtonItem;

            if (bi == null) return;

            TabItem modelTab = null;
            TabStrip bar = null;
            if (bi.Tag is TabStrip)
            {
                bar = bi.Tag as TabStrip;
            }
            else if (bi.Tag is TabItem)
            {
                modelTab = bi.Tag as TabItem;
                bar = modelTab.Parent;
            }

            // Deleting needs a tab, so a Tag that holds only a strip leaves the recipe unchanged.
            if (modelTab == null || bar == null) return;

            if (modelTab.Tag is RecognitionChannelRecipe)
            {
                recipe.RemoveChannelRecipe(modelTab.Tag as RecognitionChannelRecipe);
                recipe.UpdateConfiguration();
            }
            else if (modelTab.Tag is RecognitionChannelSubRecipe)
            {
                RecognitionChannelSubRecipe subRecipe = modelTab.Tag as RecognitionChannelSubRecipe;
                RecognitionChannelRecipe parent = subRecipe.ParentRecipe;
                // A sub-recipe without a parent is left in place, but ObjectManager is still
                // notified and the view is rebuilt.
                if (parent != null)
                    parent.RemoveSubRecipe(subRecipe);
            }
            else
            {
                return;
            }

            ObjectManager.Instance.Update(recipe as IModel);

            Init();
        }

        public override void UpdateTitle()
        {
            // For example, a Title of "Cells" is shown as "Procedure - Cells".
            Text = string.Format("Procedure - {0}", Title);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                // Unsubscribing stops the recipe's event from calling back into this disposed
                // frame.
                if (recipe != null)
                    (recipe as ModelBase).ObjectUpdated -= HandleObjectUpdated;
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RecognitionRecipeFrame));

            this.viewer.SuspendLayout();
            mainPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // RecognitionRecipeFrame
            //             
            this.ClientSize = new System.Drawing.Size(392, 384);
            this.Icon = ValbeVio.MainGUI.GlobalInfo.FrameIcon;
            this.Name = "RecognitionRecipeFrame";
            this.Title = "Recipe Viewer";
            this.viewer.ResumeLayout(false);
            mainPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
