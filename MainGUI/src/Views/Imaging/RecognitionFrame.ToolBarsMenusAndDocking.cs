/*
 * Builds and drives the frame's tool bars, main menu, docked panels and mask overlay menu, and
 * routes their clicks to zoom, view-mode and overlay actions. LoadToolBars copies template bars
 * from the shared ToolBarAndMenuManager onto the right dock site. For each bar it also adds a
 * "<name>CheckItem" entry to the config bar's menu, which barManager_ItemClick and ShowToolBar
 * later use to hide or show that bar. When the overlay button's popup opens, buildOverlayMenu
 * rebuilds one submenu per channel that has masks and tags each mask entry with a ChannelMaskPair.
 * HandleToggleItemClicked reads that pair to add or remove layers in gallery.MaskLayers. Most
 * handlers act only when this frame is the active MDI child, and several item lists depend on
 * whether the product configuration is CellQuant and support is licensed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using DravoNia.Imaging;
using DravoNia.Modeling.Documentation;
using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using static ValbeVio.MainGUI.ViewModels.UIViewModels.GlobalToggleState;
using GalaSoft.MvvmLight.Messaging;
using System.Collections;
using DravoNia.Modeling;
using DravoNia.Utility;
using ValbeVio.MainGUI.Dialogs;
using Image = DravoNia.Imaging.Image;

namespace ValbeVio.MainGUI.Views.Imaging
{
    public partial class RecognitionFrame : Form, IView, IBarContainer, IViewerForm, IFrameSynced, IDataLinkListener
    {
        /// <summary>
        /// Returns the enhancement bar and Enhance item IDs only outside the CellQuant
        /// configuration and with a support license; otherwise it returns an empty array, so
        /// callers have nothing to show.
        /// </summary>
        public static IEnumerable<UIItemID> GetEnhancementItemIDs()
        {
            if ((GlobalInfo.ProductConfiguration != ProductConfig.CellQuant) && (Settings.IsSupportLicensed))
                return new UIItemID[] { UIItemID.EnhancementToolBar, UIItemID.Enhance };
            else
                return new UIItemID[] { };
        }

        /// <summary>
        /// Unlike the enhancement and confocal lists, the tracking IDs are returned under every
        /// configuration.
        /// </summary>
        public static IEnumerable<UIItemID> GetTrackingItemIDs()
        {                      
            return new UIItemID[] { UIItemID.TrackingToolBar, UIItemID.TrackEditTool, UIItemID.TrackSettings };
        }

        /// <summary>
        /// Uses the same gating as GetEnhancementItemIDs: outside CellQuant and with a support
        /// license it returns the confocal bar and its mask-measure button, otherwise an empty
        /// array.
        /// </summary>
        public static IEnumerable<UIItemID> GetConfocalItemIDs()
        {
            if ((GlobalInfo.ProductConfiguration != ProductConfig.CellQuant) && (Settings.IsSupportLicensed))
                return new UIItemID[] { UIItemID.ConfocalToolBar, UIItemID.MeasureNeruonFromMaskButtton };
            else
                return new UIItemID[] { };
        }
        /// <summary>
        /// Base names of the measurement bar's tools; a new array is built on each call.
        /// </summary>
        public static string[] GetMeasurementToolBarItems()
        {
            return new string[]
            {
                "AnnotationTool", "CaliperTool", "FreehandAnnotationTool", "AngleCaliperTool", "MeasurementTool"
            };
        }


        #region Utility methods

        /// <summary>
        /// Builds the confocal bar's item names. Under CellQuant the list is empty; under other
        /// configurations it holds "MeasureSpinesMask" only when support is licensed, so the result
        /// has zero or one entry.
        /// </summary>
        private static string[] getConfocalToolBarItems()
        {
            string[] _configTb;
            List<string> config_list;

            if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuant)
            {
                config_list = new List<string>();
            }
            else
            {
                config_list = new List<string>();
                if (Settings.IsSupportLicensed)
                    config_list.Add("MeasureSpinesMask");
            }

            _configTb = config_list.ToArray();
            return _configTb;
        }
        #endregion


        #region Methods

        /// <summary>
        /// Every listed item found on this form's bars is set to enabled, and the manager's own
        /// copy of that item is updated too when its state differs. Items missing from this form's
        /// bars are skipped together with their manager copies. Returns at once while the bar
        /// manager is null.
        /// </summary>
        protected virtual void UpdateToolBarItemsEnabledState()
        {
            if (barManager == null) return;

            bool enabled = true;

            string[] items = new string[] { "Gate", "CreateDecisionRecipe", "LabelManager", "PerformLabeling" };
            ToolBarAndMenuManager tbamm = ToolBarAndMenuManager.Instance;
            foreach (string i in items)
            {
                BaseItem item = tbamm.GetBarItem(Bars, i);
                if (item != null)
                {
                    item.Enabled = enabled;

                    BaseItem tbItem = tbamm.GetBarItem(i);
                    if (tbItem != null && tbItem.Enabled != enabled)
                        tbItem.Enabled = enabled;
                }
            }
        }


        /// <summary>
        /// Assigning VisibleToolBars does the work; HideAllToolBars passes null through the same
        /// property.
        /// </summary>
        public virtual void ShowToolBars(params string[] barNames)
        {
            VisibleToolBars = barNames;
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException when the bar is missing, then keeps the config bar's
        /// menu in step. The first item of "configToolBar" holds one "&lt;barName&gt;CheckItem" per
        /// bar loaded by LoadToolBars, and that entry's Checked state is set to match the bar's
        /// visibility.
        /// </summary>
        protected virtual void ShowToolBar(string barName, bool visible)
        {
            Bar bar = barManager.Bars[barName];
            if (bar == null) throw new ArgumentOutOfRangeException("Toolbar " + barName + " is not available.");
            bar.Visible = visible;

            bar = barManager.Bars["configToolBar"];
            // The config bar's first item is cast directly to ButtonItem, so that bar must start
            // with a button.
            ButtonItem cfgTbMenu = bar == null ? null : (ButtonItem)bar.Items[0];
            if (cfgTbMenu != null)
            {
                cfgTbMenu = cfgTbMenu.SubItems[barName + "CheckItem"] as ButtonItem;
                if (cfgTbMenu != null)
                    cfgTbMenu.Checked = visible;
            }
        }

        /// <summary>
        /// Only a true value changes anything: it makes every item of the named bar visible, while
        /// false leaves the items as they are.
        /// </summary>
        protected void ShowItems(string barName, bool visible)
        {
            if (visible)
                foreach (BaseItem item in barManager.Bars[barName].Items)
                    item.Visible = true;
        }

        /// <summary>
        /// Shows exactly the named items of the bar and hides the rest.
        /// </summary>
        public void ShowItems(string barName, params string[] itemNames)
        {
            ShowItems(barName, true, itemNames);
        }

        /// <summary>
        /// Hides the named items of the bar and shows the rest.
        /// </summary>
        protected void ShowItemsExcept(string barName, params string[] itemNames)
        {
            ShowItems(barName, false, itemNames);
        }

        /// <summary>
        /// Sets each item's visibility to including XOR "not listed". With including true, a listed
        /// item gets true ^ false, so it is visible, and an unlisted one gets true ^ true, so it is
        /// hidden; with including false both results flip. A bar name that isn't found is ignored.
        /// </summary>
        private void ShowItems(string barName, bool including, params string[] itemNames)
        {
            if (barManager.Bars[barName] == null)
                return;
            foreach (BaseItem item in barManager.Bars[barName].Items)
            {
                // Compares the base name from the manager, not the raw item name.
                item.Visible = including ^ (Array.IndexOf(itemNames, ToolBarAndMenuManager.Instance.GetItemBaseName(item)) == -1);
                // When the name test hides an item and the item has a non-empty string Tag, the
                // Tag is tested the same way and its result replaces the name result.
                if (!item.Visible && item.Tag != null && !String.IsNullOrEmpty((string)item.Tag))
                {
                    // try the tag if the item name doesn't match
                    item.Visible = including ^ (Array.IndexOf(itemNames, (string)item.Tag) == -1);
                }
            }
        }

        public virtual void HideAllToolBars()
        {
            VisibleToolBars = null;
        }

        /// <summary>
        /// Shrinking the right dock site by one pixel and then restoring it leaves the size
        /// unchanged but makes the site lay out and repaint again.
        /// </summary>
        public void RedrawToolbarMenu()
        {
            barRightDockSite.Height -= 1;
            barRightDockSite.Height += 1;
        }

        /// <summary>
        /// Rebuilds the right-docked tool bars from config, a list of bar names known to
        /// ToolBarAndMenuManager. Bars from an earlier load are removed first. Each name with a
        /// non-empty template then gets a new Bar carrying that template's definition, plus a
        /// checked "&lt;name&gt;CheckItem" entry in the config bar's menu. Unknown or empty names
        /// are logged and skipped. The method ends by applying saved visibility and refreshing item
        /// states.
        /// </summary>
        protected virtual void LoadToolBars(string[] config)
        {
            ArrayList arrItems = new ArrayList();

            Bar toolbarCfg = barManager.Bars["configToolBar"];
            ButtonItem cfgTbMenu = toolbarCfg == null ? null : (ButtonItem)toolbarCfg.Items[0];

            // Remove existing toolbars
            List<Bar> toolbars = new List<Bar>();
            // Only right-docked bars tagged "ToolBar" are removed, which are the ones this method
            // creates. They are collected first because the Bars collection can't be changed while
            // it is being enumerated.
            foreach (Bar bar in barManager.Bars)
            {
                if ((bar.DockSide == eDockSide.Right) && bar.Tag != null && (bar.Tag.ToString() == "ToolBar"))
                    toolbars.Add(bar);
            }
            foreach (Bar bar in toolbars)
                barManager.Bars.Remove(bar);

            // Clear out lingering tools
            if (cfgTbMenu != null)
                cfgTbMenu.SubItems.Clear();

            // Load in the toolbars requested
            for (int i = config.Length - 1; i >= 0; i--)
            {
                // config is walked from its last name to its first.
                string barName = config[i];
                Bar bar = ToolBarAndMenuManager.Instance.GetBar(barName);
                if (bar == null || bar.Items.Count == 0)
                {
                    Msg.Debug("No bar or items found for {0} bar", barName);
                    continue;
                }

                // GetAvailableToolbar always adds a new empty Bar to the bar manager and returns
                // it.
                Bar toolbar = GetAvailableToolbar();
                if (toolbar == null)
                {
                    Msg.Debug("Unable to find space for " + barName);
                    continue;
                }

                // Copying the template's definition gives the new bar its items; the settings that
                // follow override its docking and look.
                toolbar.Definition = bar.Definition;
                toolbar.DockSide = eDockSide.Right;

                if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuant)
                    toolbar.DockLine = 0;
                else if (toolbar.Name.StartsWith("Examination"))
                    toolbar.DockLine = 0;
                else
                    toolbar.DockLine = 1;

                toolbar.DockOffset = 0;
                toolbar.DockOrientation = eOrientation.Vertical;
                // Only the font family changes; the size and style are kept from the definition.
                toolbar.Font = new Font("Microsoft Sans Serif", toolbar.Font.SizeInPoints, toolbar.Font.Style);
                toolbar.GrabHandleStyle = eGrabHandleStyle.None;
                toolbar.Text = "";
                // This tag is what the removal pass above looks for on the next load.
                toolbar.Tag = "ToolBar";
                toolbar.Visible = true;

                // Toggle buttons that come back checked from the definition are cleared, so a
                // freshly loaded bar starts with no toggle active.
                foreach (BaseItem item in toolbar.Items)
                {
                    ButtonItem bi = item as ButtonItem;
                    if (bi != null)
                    {
                        if (ToolBarAndMenuManager.Instance.IsToggleItem(bi) && bi.Checked) 
                            bi.Checked = false;
                    }
                }

                if (cfgTbMenu != null)
                {
                    // The entry's Tag holds the template bar's name, which barManager_ItemClick
                    // passes to ShowToolBar when the entry is clicked. AutoCollapseOnClick is
                    // false so the menu stays open and several bars can be switched in a row.
                    ButtonItem tbItem = new ButtonItem(bar.Name + "CheckItem", bar.Text + " Tools");
                    tbItem.Tag = bar.Name;
                    tbItem.AutoCollapseOnClick = false;
                    tbItem.Checked = true;
                    cfgTbMenu.SubItems.Add(tbItem);
                }
            }

            if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuant)
            {
                if (toolbarCfg != null)
                {
                    toolbarCfg.Visible = false; // Hide the toolbar
                    arrItems.Remove(toolbarCfg);
                }
            }
            else // Change the visibility configtoolbar
            {
                if (toolbarCfg != null)
                {
                    toolbarCfg.DockLine = 0;
                    arrItems.Add(toolbarCfg);
                }
            }

            // Runs after all bars exist so that saved visibility can be applied to them.
            InitVisibleToolBars();
            UpdateToolBarItems();
        }

        /// <summary>
        /// config is not read. The main menu gets a clone of each item of the manager's
        /// FrameMenuBar, appended after its existing items, so the shared FrameMenuBar keeps its
        /// own items. Does nothing when this form has no "MainMenu" bar.
        /// </summary>
        protected virtual void LoadMenuBars(string[] config)
        {
            Bar mainMenuBar = barManager.Bars["MainMenu"];
            if (mainMenuBar == null) return;

            try
            {
                // Merge the FrameMenuBar items into this bar
                foreach (BaseItem toCopyItem in ToolBarAndMenuManager.Instance.FrameMenuBar.Items)
                {
                    BaseItem mainItem = toCopyItem.Clone() as BaseItem;

                    // Add this item to our main menu
                    mainMenuBar.Items.Add(mainItem);
                }
            }
            finally
            {
                // Runs even if cloning throws, so an empty main menu is never left visible.
                if (mainMenuBar.Items.Count == 0)
                    mainMenuBar.Visible = false;
            }
        }

        /// <summary>
        /// Returns null when there is no bar named "MainMenu".
        /// </summary>
        public DevComponents.DotNetBar.Bar GetMainMenuBar()
        {
            Bar mainMenuBar = Bars["MainMenu"];
            return mainMenuBar;
        }
        public void HideRecipeExecutorMenu()
        {

            // Hides and disables the main menu bar so none of its items can be reached.
            Bar mainMenuBar = GetMainMenuBar();
            mainMenuBar.Visible = false;
            mainMenuBar.Enabled = false;
        }
        /// <summary>
        /// Sets the main menu font to 9.75 points, and does nothing if there is no main menu.
        /// </summary>
        public void JapanifyMenuFont()
        {
            if (GetMainMenuBar() != null)
            {
                GetMainMenuBar().Font = new Font("Microsoft Sans Serif", 9.75F);
            }
        }

        /// <summary>
        /// Never returns null: it always creates a new Bar and registers it with the bar manager
        /// before returning it.
        /// </summary>
        protected Bar GetAvailableToolbar()
        {
            Bar bar = new Bar();
            barManager.Bars.Add(bar);
            return bar;
        }

        /// <summary>
        /// The Conditional attribute drops calls to this method from builds that don't define
        /// DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        protected void PrintBarInfo(string source)
        {
            Bars bars = barManager.Bars;
        }

        #endregion


        #region Events

        /// <summary>
        /// Raised when the bar manager finishes loading a definition. The frame's own OnBarsLoaded
        /// runs before any BarsLoaded subscribers, and neither runs when the load left no bars.
        /// </summary>
        private void barManager_DefinitionLoaded(object sender, EventArgs e)
        {
            // If the bar has been initialized, go to "normal" route.
            if (barManager.Bars != null && barManager.Bars.Count > 0)
            {
                OnBarsLoaded();
                if (BarsLoaded != null)
                    BarsLoaded(this, e);
            }
        }

        #endregion


        #region Docking
        /// <summary>
        /// Returns the first dock-container bar on the given side, or null if there is none.
        /// </summary>
        protected virtual Bar getDockingBar(eDockSide dockSide)
        {
            foreach (Bar b in Bars)
                if (b.LayoutType == eLayoutType.DockContainer && b.DockSide == dockSide)
                    return b;
            return null;
        }
        /// <summary>
        /// Reuses the first container item on that side's dock bar that holds no control, or else
        /// appends a new empty one. Returns null only when the side has no dock-container bar.
        /// </summary>
        protected virtual DockContainerItem getAvailableDockItem(eDockSide dockSide)
        {
            Bar bar = getDockingBar(dockSide);
            DockContainerItem item = null;
            if (bar != null)
            {
                foreach (DockContainerItem dci in bar.Items)
                    if (dci != null && dci.Control == null)
                        return dci;

                item = new DockContainerItem();
                bar.Items.Add(item);
            }
            return item;
        }

        /// <summary>
        /// Puts control into a free container item on the given side and makes both that item and
        /// its dock bar visible. Logs an error and returns null when the side has no dock bar.
        /// </summary>
        protected virtual DockContainerItem addDockableControl(Control control, eDockSide dockSide)
        {
            DockContainerItem dci = getAvailableDockItem(dockSide);
            if(dci == null)
            {
                Msg.Error("No available dock items.");
                return null;
            }

            dci.Visible = true;
            dci.Control = control;

            Bar bar = getDockingBar(dockSide);
            if (bar != null && !bar.Visible)
                bar.Visible = true;

            return dci;
        }


        #endregion

        #region Overlays and masks
        /// <summary>
        /// Setup the mask overlays
        /// </summary>
        protected void HandleBarManagersPopupShowing(object sender, EventArgs e)
        {
            // add this small redraw line because the buttons don't seem to redraw on their own
            FormsUtil.Refresh(barRightDockSite);

            // Only process this event in the active frame
            if (MainForm.Instance.ActiveMdiChild != this) return;

            // The sender must be a button with sub-items whose base name is "ToggleOverlay"; any
            // other popup is ignored here. This way the overlay menu is rebuilt each time it
            // opens.
            ButtonItem item = sender as ButtonItem;
            if (item != null && item.SubItems.Count > 0)
            {
                // Check if the buttonitem is the overlay menu
                string baseName = ToolBarAndMenuManager.Instance.GetItemBaseName(item);
                if (baseName == "ToggleOverlay")
                {
                    buildOverlayMenu(item);
                }
            }
        }

        /// <summary>
        /// Fills channelItem with one toggle entry per mask of the given channel in field. Entries
        /// left from the last build are reused by position and any extras are dropped. Each entry
        /// is checked when gallery.MaskLayers already holds its channel and mask pair.
        /// </summary>
        protected void buildChannelOverlayMenu(ButtonItem channelItem, Field field, int channelIndex)
        {
            // Get the mask combinations we have already toggled...
            List<ChannelMaskPair> layers = gallery.MaskLayers;

            Image[] masks = ImagingUtility.GetMasks(field, channelIndex);
            {
                string name;
                string maskName;

                int i = 0;
                {
                    for (i = 0; i < masks.Length; i++)
                    {
                        Image mask = masks[i];

                        name = mask.Name;
                        // For channel 2 and mask 0 this gives "ToggleOverlayMask#2#0#Toggle". The
                        // name starts with "ToggleOverlay", the prefix HandleToggleItemClicked
                        // tests for.
                        maskName = "ToggleOverlayMask#" + channelIndex + '#' + i + "#Toggle";

                        ButtonItem maskItem = null;
                        if (i < channelItem.SubItems.Count)
                        {
                            // A reused entry has its own sub-items cleared, because a mask entry
                            // is a leaf toggle.
                            maskItem = (ButtonItem) channelItem.SubItems[i];
                            maskItem.SubItems.Clear();
                        }
                        else
                        {
                            maskItem = new ButtonItem();
                            // Keeps the menu open after a click so several masks can be toggled in
                            // one visit.
                            maskItem.AutoCollapseOnClick = false;
                            channelItem.SubItems.Add(maskItem);
                        }
                        maskItem.Name = maskName;
                        maskItem.Text = name;
                        maskItem.Checked = false;

                        foreach (ChannelMaskPair cmp in layers)
                        {
                            if (cmp.Channel == channelIndex && cmp.Mask == i)
                            {
                                maskItem.Checked = true;
                                break;
                            }
                        }

                        // HandleToggleItemClicked reads this pair to learn which layer the entry
                        // controls.
                        maskItem.Tag = new ChannelMaskPair(channelIndex, i);
                    }
                }

                // See if we have too many masks from the last time the user clicked on the menu
                for (int j = channelItem.SubItems.Count - 1; j >= i; j--)
                {
                    // After the loop, i equals masks.Length, so entries from that index up are
                    // stale. With five old entries and three masks, indices 4 and 3 are removed.
                    channelItem.SubItems.RemoveAt(j);
                }
            }
        }

        /// <summary>
        /// Rebuilds the overlay button's submenu with one entry per channel tab that has masks,
        /// each filled by buildChannelOverlayMenu and reusing old entries by position. The button
        /// must have at least one sub-item. That first entry acts as a placeholder and becomes a
        /// disabled "None" entry when there is no field, no channel, or no channel with masks.
        /// </summary>
        public void buildOverlayMenu(ButtonItem mainButton)
        {
            if (mainButton == null) return;
            int i;

            //clear out any old menu items
            
            if (ActiveFov == null || ActiveFov.Channels.Count <= 0)
            {
                mainButton.SubItems[0].SubItems.Clear();
                mainButton.SubItems[0].Text = "None";
                mainButton.SubItems[0].Enabled = false;

                // Keeps only the placeholder at index 0.
                for (i = mainButton.SubItems.Count - 1; i >= 1; i--)
                {
                    mainButton.SubItems.RemoveAt(i);
                }
                return;
            }

            ButtonItem channelItem = null;
            string name = null;
            string channelName = null;
            int itemIndex = 0;
            int channelIndex;
            // When the RGB tab comes first, the walk starts at index -1 and so visits one more tab
            // than ChanCount.
            int tabIndex = chanTabStrip.RGBFirst ? -1 : 0;
            for (int j = tabIndex; j < chanTabStrip.ChanCount; ++j)
            {

                // Get the Field-based index.
                channelIndex = -1;
                int mask = -1;
                // Maps the tab to the field's channel index; the mask index filled in here is not
                // used.
                viewer.LookupChannelMaskIndices(chanTabStrip.GetChanAtIndex(j),
                    ref channelIndex, ref mask);

                // Set up masks
                Image[] masks = ImagingUtility.GetMasks(ActiveFov, channelIndex);
                // Tabs whose channel has no masks get no entry and don't advance itemIndex.
                if (ArrayUtil.IsNullOrEmpty(masks))
                    continue;

                //PERT-1114: Changing to use the tab item to determine which action to take.
                TabItem tab = chanTabStrip.GetChanAtIndex(j);
                // A combined tab builds its submenu with channel index -1, even though the mask
                // check above used the looked-up index.
                if (FieldViewer.IsCombinedTabItem(tab))
                    channelIndex = -1;

                channelName = tab.Name;
                name = tab.Text;

                //reuse an existsing menu item if possible
                if (itemIndex < mainButton.SubItems.Count)
                {
                    channelItem = (ButtonItem) mainButton.SubItems[itemIndex];
                }
                else
                {
                    channelItem = new ButtonItem();
                    channelItem.AutoCollapseOnClick = false;
                    mainButton.SubItems.Add(channelItem);
                }
                channelItem.Name = channelName;
                channelItem.Text = name;
                channelItem.Enabled = true;

                buildChannelOverlayMenu(channelItem, ActiveFov, channelIndex); 

                // itemIndex counts the entries written so far, so it is also the next position to
                // reuse.
                itemIndex++;
            }

            // See if we have too many channels from the last time the user clicked on the menu
            while (mainButton.SubItems.Count > Math.Max(itemIndex, 1))
            {
                // Trims entries left from an earlier build but keeps at least one, the
                // placeholder. With four old entries and two channels, two entries are removed.
                mainButton.SubItems.RemoveAt(mainButton.SubItems.Count - 1);
            }
            // No channel had masks, so the kept entry becomes the disabled "None" placeholder.
            if (itemIndex == 0 && mainButton.SubItems.Count > 0)
            {
                mainButton.SubItems[0].SubItems.Clear();
                mainButton.SubItems[0].Text = "None";
                mainButton.SubItems[0].Enabled = false;
            }
        }
        #endregion

        #region Toolbar events
        /// <summary>
        /// Routes a bar item click by the item's base name. Zoom, LUT reset, view-mode and volume
        /// actions are handled here and return. "CheckItem" entries switch tool bars on or off.
        /// Anything else goes to ToolBarAndMenuManager.Click after the CellQuant-specific handling.
        /// Nothing happens while the viewer has no field list or no fields.
        /// </summary>
        protected void barManager_ItemClick(object sender, EventArgs e)
        {
            if (viewer.FList == null || viewer.FList.Fields.Count < 1)
                return;

            // All toolbar clicks should only be processed by the active frame.
            BaseItem bi = sender as BaseItem;
            if (bi == null) return;
            string itemName = ToolBarAndMenuManager.Instance.GetItemBaseName(bi);

            {
                switch (itemName)
                {
                    case "ZoomOut":
                        ZoomOut();
                        return;

                    case "ZoomIn":
                        ZoomIn();
                        return;
                    case "ZoomToSelected":
                        ZoomToSelected();
                        return;

                    case "ZoomFitToWindow":
                        ZoomFitToWindow();
                        return;

                    case "ZoomBestFit":
                        ZoomBestFit();
                        return;

                    case "ZoomActualPixels":
                        ZoomActualPixels();
                        return;

                    case "ResetLUT":
                        this.Viewer.ClearMappings();
                        return;
                    case "FieldView":
                        CurrentViewMode = ViewMode.Field;
                        return;
                    case "MIPView":
                        CurrentViewMode = ViewMode.MaximumIntensityProjection;
                        return;
                    // GVModeToggleBtnStr and MainViewBtnStr are constants, as case labels require.
                    case GVModeToggleBtnStr:
                        ToggleBetweenEditingMode();
                        return;
                    case "VolumeView":
                        bool cancelView = false;

                        // Bpp 2 marks a 16-bit channel, and a single such channel is enough to
                        // raise the warning below.
                        foreach (DravoNia.Imaging.Image img in MainForm.Instance.ActiveRecognitionFrame.ActiveFov.Channels)
                            if (img.Bpp == 2) // Display the 16 bit pixel warning dialog if 16 bit images exists
                                cancelView = true;
                        // The warning is skipped under CellQuant; choosing Cancel leaves the view
                        // mode unchanged.
                        if (cancelView && GlobalInfo.ProductConfiguration != ProductConfig.CellQuant)
                        {
                            DialogResult result = MessageBox.Show("Warning this image contains 16 bit images/masks which is still in development, press OK to continue.",
                                "Warning", MessageBoxButtons.OKCancel);
                            if (result == DialogResult.Cancel)
                                return;
                        }

                        CurrentViewMode = ViewMode.Volume;
                        // This Fires UpdateDescriptionText().
                        viewer.DisplayModel.VolumeModel.ModelChanged(viewer.DisplayModel.VolumeModel);
                        return;
                    case "MultiView":
                        CurrentViewMode = ViewMode.MultiView;
                        return;
                    case MainViewBtnStr:
                        CurrentViewMode = ViewMode.DataSheet;
                        return;
                    case "VolumeSettings":
                        DisplayVolumeSettings();
                        return;
                    // Resets the volume camera along the Z axis; viewer.VolumeRenderer must be a
                    // Render3DFrame for the cast to succeed.
                    case "XYViewButton":
                        ((VolumeRender.Render3DFrame)viewer.VolumeRenderer).ResetCamera(VolumeRender.Axis.Z);
                        return;
                    default:
                        break;
                }

                bool guiChanged = false; // 1/15/2010 New logic to only toggle items forwards on a GUI event

                // Handles the config menu entries built by LoadToolBars. The bar named in the
                // entry's Tag is set to the opposite of the entry's Checked state, and the new set
                // of visible bars is saved.
                if (itemName.EndsWith("CheckItem"))
                {
                    ShowToolBar((string) bi.Tag, !((ButtonItem) bi).Checked);
                    SaveVisibleToolBars();
                    return;
                }

                // Clicks that arrive while updating is set go no further than this point.
                if (!updating)
                {
                    if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuant)
                    {
                        ToolViewModel toolViewModel = null;

                        // Under CellQuant, the pointer and magnifier buttons flip their tool view
                        // model's IsActive and return without reaching the manager.
                        if (bi.Name.Contains("DefaultPointer"))
                        {
                            toolViewModel = ToolBarViewModel.GetTool(UIItemID.PointerTool);
                        }
                        else if (bi.Name.Contains("Magnifier"))
                        {
                            toolViewModel = ToolBarViewModel.GetTool(UIItemID.MagnifierTool);
                        }
                        else if (bi.Name.Contains("MaskDisplayOptions"))
                        {
                            // The mask and track display buttons flip a global toggle view model
                            // instead, and guiChanged then keeps the same click from also going to
                            // the manager.
                            GlobalToggleButtonViewModel vm = ToolBarViewModel.GetGlobalToggleButtonViewModel(
                                UIItemID.MaskDisplayOptions);
                            vm.IsChecked = !vm.IsChecked;
                            guiChanged = true;
                        }
                        else if (bi.Name.Contains("TrackDisplayOptions"))
                        {
                            GlobalToggleButtonViewModel vm2andCount = ToolBarViewModel.GetGlobalToggleButtonViewModel(
                                UIItemID.TrackSettings);
                            vm2andCount.IsChecked = !vm2andCount.IsChecked;
                            guiChanged = true;
                        }

                        if (toolViewModel != null)
                        {
                            toolViewModel.IsActive = !toolViewModel.IsActive;
                            return;
                        }
                    }

                    // Focus is requested before the active-frame check below; the click is
                    // forwarded only if this frame is the active MDI child at that point.
                    if (!IsActiveMdiChild)
                        this.Focus();

                    // WARNING: This can invoke events related to the menu system...
                    if (!guiChanged && IsActiveMdiChild)
                        ToolBarAndMenuManager.Instance.Click(bi);
                }
            }
        }

        /// <summary>
        /// Opens a settings dialog for the viewer's display model and shows it modeless.
        /// </summary>
        public void DisplayVolumeSettings()
        {
            ViewerSettingsDialog vsd = new ViewerSettingsDialog(this.viewer.DisplayModel, this);

            MainForm.Instance.AddOwnedForm(vsd);
            vsd.Show(this);
        }


        /// <summary>
        /// Only switches into GalleryView; when that mode is already current, nothing happens.
        /// </summary>
        private void ToggleBetweenEditingMode()
        {

            if (viewer.CurrentViewMode != ViewMode.GalleryView)
            {
                SwitchToGVMode();
            }
        }

        private void SwitchToGVMode()
        {
            // GalleryView needs at least one selected object in the explorer tree; otherwise a
            // message is shown and the mode stays unchanged.
            if (MainForm.Instance.SVCellObjectExplorer.OthersTreeView.SelectedSamples.Length == 0)
            {
                System.Windows.Forms.MessageBox.Show("GalleryView Mode can't be launched when no objects are selected. "
                                                     + "Please select some objects either in FOV, plots, or datasheet first. ");
                return;
            }
            this.viewer.CurrentViewMode = ViewMode.GalleryView;
        } 

        /// <summary>
        /// Each explicit zoom clears both fit toggles so neither stays checked once the scale
        /// changes. Actual pixels sets the scale to 1.
        /// </summary>
        private void ZoomActualPixels()
        {
            ToolBarAndMenuManager.Instance.SetItemCheckedState("ZoomFitToWindow", false);
            ToolBarAndMenuManager.Instance.SetItemCheckedState("ZoomBestFit", false);
            ScaleFactor = 1;
        }

        private void ZoomBestFit()
        {
            // isZoomFitting is true only while FitImageToForm runs. Best fit passes false and
            // fit-to-window passes true, and each keeps the two fit toggles mutually exclusive.
            isZoomFitting = true;
            ToolBarAndMenuManager.Instance.SetItemCheckedState("ZoomFitToWindow", false);
            ToolBarAndMenuManager.Instance.SetItemCheckedState("ZoomBestFit", true);
            FitImageToForm(false);
            isZoomFitting = false;
        }

        private void ZoomFitToWindow()
        {
            isZoomFitting = true;
            ToolBarAndMenuManager.Instance.SetItemCheckedState("ZoomFitToWindow", true);
            ToolBarAndMenuManager.Instance.SetItemCheckedState("ZoomBestFit", false);
            FitImageToForm(true);
            isZoomFitting = false;
        }

        private void ZoomIn()
        {
            ToolBarAndMenuManager.Instance.SetItemCheckedState("ZoomFitToWindow", false);
            ToolBarAndMenuManager.Instance.SetItemCheckedState("ZoomBestFit", false);
            viewer.ZoomIn();
        }

        private void ZoomToSelected()
        {
            gallery.ZoomToSelectedObjects();
        }

        private void ZoomOut()
        {
            ToolBarAndMenuManager.Instance.SetItemCheckedState("ZoomFitToWindow", false);
            ToolBarAndMenuManager.Instance.SetItemCheckedState("ZoomBestFit", false);
            viewer.ZoomOut();
        }

        public void ZoomToAll()
        {
            gallery.ZoomToAll();
        }

        /// <summary>
        /// Makes the overlay state match visible. If the toggle already shows that state, the click
        /// handler runs directly to reapply it without flipping it. Otherwise, and only in the
        /// active frame, a manager click flips it. For visible true and Checked false the button is
        /// clicked; for true and true the handler just runs again.
        /// </summary>
        public void SetOverlayVisibleState(bool visible)
        {
            if (ToggleOverlayButton.Checked == visible)
                this.HandleToggleItemClicked(ToggleOverlayButton, EventArgs.Empty);
            else if (IsActiveMdiChild)
                ToolBarAndMenuManager.Instance.Click(ToggleOverlayButton);
        }


        /// <summary>
        /// Handles toggle clicks in the active frame, choosing by the item's base name among object
        /// boundaries, overlay mask layers and LUT enabling.
        /// </summary>
        protected void HandleToggleItemClicked(object sender, EventArgs e)
        {
            // All toolbar clicks should only be processed by the active frame.
            ButtonItem i = sender as ButtonItem;
            if (i == null || MainForm.Instance.ActiveMdiChild != this)
                return;

            string itemName = ToolBarAndMenuManager.Instance.GetItemBaseName(i);
            //Toggling Object Boundary
            if (itemName == "ToggleAllObjectBoundary")
            {
                ShowObjectBoundary = !ShowObjectBoundary;
            }
            else if (itemName.StartsWith("ToggleOverlay"))
            {
                // The top overlay button carries no ChannelMaskPair, so clicking it only redraws
                // the images.
                ChannelMaskPair cmp = i.Tag as ChannelMaskPair;
                if (cmp == null)
                {
                    viewer.UpdateImages();
                    return;
                }

                // Get the mask combinations we have already toggled...
                List<ChannelMaskPair> layers = new List<ChannelMaskPair>(gallery.MaskLayers);
                // See if we have already toggled on this mask,
                int index = 0;
                // Finds the pair's position in the list; index equals layers.Count when the pair
                // is not present.
                for (; index < layers.Count; index++)
                {
                    if (layers[index].Channel == cmp.Channel && layers[index].Mask == cmp.Mask)
                        break;
                }

                //   if so, remove it (so later we can append to the front)
                if (index < layers.Count)
                    layers.RemoveAt(index);

                //   otherwise, this is a new layer, append to list
                if (i.Checked)
                {
                    // The pair goes to the end of the list. With layers (0,1),(1,0), checking
                    // (0,1) gives (1,0),(0,1), and unchecking it gives (1,0).
                    layers.Add(cmp);

                    // update the parent buttonItem
                    BaseItem rootItem = ToolBarAndMenuManager.Instance.FindRootBaseItem(i);
                    // Turning on a mask also turns on the top overlay button if it is off, by
                    // clicking it through the manager.
                    if (rootItem != null && !((ButtonItem)rootItem).Checked)
                        ToolBarAndMenuManager.Instance.Click(rootItem);
                }

                // Update the mask combinations...
                gallery.MaskLayers = layers;
            }
            // Prompt the user if they're trying to turn on an LUT with an image that's too large.
            else if (itemName.StartsWith("ToggleLUT"))
            {
                // Compares the image area with the square of the maximum dimension. With a maximum
                // of 1000, a 1200 by 900 image (1,080,000 pixels) exceeds 1,000,000 and triggers
                // the prompt. Only turning the LUT on is checked.
                if (i.Checked && ActiveFov != null && ActiveFov.Extent.Width * ActiveFov.Extent.Height > GlobalInfo.MaxRecipeSupportedImageDimension * GlobalInfo.MaxRecipeSupportedImageDimension)
                {
                    DialogResult r = MessageBox.Show("The current image is too large and could cause unstable behavior.  Do you wish to proceed?", "Warning", MessageBoxButtons.YesNo);
                    if (r != DialogResult.Yes)
                    {
                        // Declining unchecks the item and returns, so EqEnabled keeps its previous
                        // value.
                        tbamm.SetItemCheckedState(i.Name, false);
                        return;
                    }
                }
                viewer.Model.EqEnabled = i.Checked;
            }
        }

        #endregion
    }
}
