/*
 * Shows one or more fields of view in a gallery, with other renderers (DX, multi-panel, volume)
 * swapped in by view mode, and keeps channel and mask selection, Z/T/field position and frame
 * editing in step with them. FieldViewerViewModel drives most changes: its property events rebuild
 * the field list, switch view modes and pass selected fields to the gallery. Tab strip and WPF bar
 * clicks end in UpdateImages, which refreshes Gallery. BeginUpdate and EndUpdate share a nesting
 * counter that stops painting and forwards to Gallery, so every Begin needs a matching End. A
 * frame cursor (guide) ties the T, Z and M animation bars, the display model and the current view
 * to one frame position.
 */
#pragma warning disable 1591 // no documentation

using DevComponents.DotNetBar;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Windows.Forms.Integration;

using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Recipe;
using DravoNia.Utility;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.Recognition.Graphics;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Utility.WPF;
using ValbeVio.MainGUI.Viewers.Volume;
using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Views.TrackViewer;
using ValbeVio.MainGUI.ViewModels;
using VolumeRender;
using Range = DravoNia.Utility.Range;
using Image = DravoNia.Imaging.Image;
using ValbeVio.MainGUI.Views.Imaging;
using Axis = DravoNia.Imaging.Axis;

namespace ValbeVio.MainGUI.Views.Imaging {
    /// <summary>
    /// The interfaces let a frame cursor push Z/T/M seeks into Sync, let callers batch repaints
    /// through BeginUpdate/EndUpdate, let refreshes be routed through ICustomRefresher, and let the
    /// data linker deliver feature selection and update events to the handlers in the DataLink
    /// region.
    /// </summary>
    [Spec(30)]
    [Spec(28)]
    public class FieldViewer : UserControl, IFrameSynced, IBatchUpdater, DravoNia.Utility.ICustomRefresher, IDataLinkListener {

        /// <summary>
        /// Appended to the tab text of any image whose CreationType is User, both when channel and
        /// mask tabs are built and after a rename. The model's Name does not get it, so a tab
        /// reading "Mask 2*" belongs to a model named "Mask 2".
        /// </summary>
        public const string USER_CREATED_IMAGE_POSTFIX = "*";

        public const string ClipboardTab = "FOV Viewer Tab";

        public const string CHANNEL_MASK_PAIR_CALLBACK_DRAG_KEY = "Chanenl Mask Pair callback";
        public const string CHANNEL_MASK_PAIR_DRAG_KEY = "Chanenl Mask Pair";

        // Public Fields
        public bool ShowAllMasks = false;
        /// <summary>
        /// When true, UpdateTabIcons sets ImageIndex to -1 on tabs whose image holds data at the
        /// current Z and T, except the last clicked tab. When false, icons are left as they are.
        /// </summary>
        public bool ShowTabIcons = true;
        /// <summary>
        /// The strip of the tab last clicked or double-clicked. SelectedTabModel reads it to decide
        /// whether the mask tab's model or the channel tab's model is the current one.
        /// </summary>
        internal TabStrip lastSelectedTabStrip;
        /// <summary>
        /// Backing field of LastClickedTabItem. UpdateChannelTabStripWithFov sets it to null
        /// directly, bypassing the setter, so that the setter called next sees a change. setList
        /// also clears it when the new list has no fields.
        /// </summary>
        TabItem lastClickedTabItem = null;
        /// <summary>
        /// True only while HandleChanMaskTabClick runs; its finally block resets it even when the
        /// click handling throws.
        /// </summary>
        bool tabClickProcessing = false;

        bool aboutToClickMaskTab = true;

        /// <summary>
        /// Set by HandleChanMaskTabClick when the clicked tab is the same item as the last clicked
        /// one. The SelectedMaskTabActive setter uses it to raise its event on a click on a
        /// different tab, even when the active flag keeps its value.
        /// </summary>
        bool sameTab = false;

        /// <summary>
        /// Set by HandleChanMaskTabClick when the clicked tab shares a parent strip with the last
        /// clicked tab. Together with sameTab it decides whether a mask click toggles the mask or
        /// simply turns it on.
        /// </summary>
        bool sameTabstrip = false;

        /// <summary>
        /// Backing field of TabsFrozen; while it is true, UpdateTabs returns at once and leaves
        /// both strips as they are.
        /// </summary>
        bool tabsFrozen;
        /// <summary>
        /// The RGB tab built by UpdateChannelTabStripWithFov, or null when the combined mode and
        /// channel count give no such tab. It is reset to null on every rebuild. LookupTabItem(-1,
        /// -1) hands it back as is, even when it is null.
        /// </summary>
        internal TabItem combinedTab = null;

        /// <summary>
        /// True while UpdateMaskTabStripWithFov rebuilds the mask strip.
        /// HandleSelectedMaskTabChanged returns early while it is set, so a selection made during
        /// the rebuild does not mark a mask active or refresh images.
        /// </summary>
        bool updatingMaskTabStrip = false;
        /// <summary>
        /// Whether the selected mask tab should be drawn. In the tab-strip path of UpdateImages a
        /// mask override is written only when this is true and the tab's ItemData is also true.
        /// </summary>
        bool selectedMaskTabActive = false;

        /// <summary>
        /// Union of this control's bounds collected across nested BeginUpdate calls. The outermost
        /// EndUpdate invalidates the parent over this rectangle and then resets it to Empty.
        /// </summary>
        protected System.Drawing.Rectangle suspendRegion = System.Drawing.Rectangle.Empty;

        /// <summary>
        /// Guard for OnTabItemRenamed: while a rename is being applied, a nested call returns at
        /// once instead of renaming models again.
        /// </summary>
        bool renamingTabItem = false;
        /// <summary>
        /// The ActiveMaskIndex value at the last time ActiveMaskIndexChanged was raised. The click
        /// handler compares against it, so the event fires only when the index really moved.
        /// setList sets it to -1 when the list is empty.
        /// </summary>
        int lastActiveMaskIndex = -1;

        public event EventHandler LastClickedTabItemChanged;
        public event EventHandler AfterLastClickedTabItemChanged;
        public event EventHandler ChannelMaskAdded;
        public event EventHandler ChannelMaskRemoved;

        public event EventHandler ChannelMixChanged;
        public event EventHandler SelectedMaskTabActiveChanged;
        public event EventHandler ChannelRGBIncludeChanged;

        public event EventHandler<ChannelMaskRenameEventArgs> TabItemRenamed;
        public event EventHandler ActiveMaskIndexChanged;

        /// <summary>
        /// When set, getChannelTabItemsForFov returns this delegate's list and ignores its field
        /// argument; GetSubstituteMaskTabItems does the same for mask tabs.
        /// </summary>
        public Fun<List<IModel>> GetSubstituteChannelTabItems = null;
        public Fun<List<IModel>> GetSubstituteMaskTabItems = null;

        /// <summary>
        /// Backing list for setList and the FList setter; the FList getter reads the view model
        /// instead, so the two can differ until the view model's List property change reaches
        /// setList.
        /// </summary>
        FieldList flist;
        /// <summary>
        /// These four flags save bar state when updateViewMode leaves Comic, Default or MultiPanel.
        /// They are written back when switching to Comic, Default, DX or MultiPanel, but only after
        /// a first switch has happened.
        /// </summary>
        bool wasZBarVisible;
        bool wasTBarEnabled;
        bool wasMBarEnabled;
        bool wasTBarVisible;
        bool wasShowSelectedObjectOnly;
        /// <summary>
        /// General suppression flag: handlers such as UpdateAfterSelectedChanTabChanged and
        /// HandleSelectedMaskTabChanged return early while it is true. Code that sets it keeps the
        /// previous value and restores it, so nested suppressions unwind correctly.
        /// </summary>
        bool updating;
        IToolBarAndMenuManager tbamm;
        IGlobalInfo globalInfo;
        /// <summary>
        /// Cycles through 0 to 5; GetBackgroundTilePosition advances it on each call.
        /// </summary>
        int ticker;
        public System.Windows.Forms.Timer BackgroundRenderTimer;
        /// <summary>
        /// The mode updateViewMode is leaving. It stays at default(ViewMode) until the first switch
        /// completes, and several branches use that to skip restoring bar states that were never
        /// saved.
        /// </summary>
        ViewMode lastViewMode;
        public bool IsAlternateBackgroundRender;

        /// <summary>
        /// The main 2D view. It is created in the constructor with the shared DisplayModel and
        /// receives most selection, channel and mask changes. Other views are added or removed
        /// around it by updateViewMode.
        /// </summary>
        [Browsable(false)]
        public FieldGallery Gallery;
        [Browsable(false)]
        public DXRender DXViewer;
        [Browsable(false)]
        public MultiPortViewer MultiPort;
        [Browsable(false)]
        public VolumeRenderFrame VolumeRenderer;

        /// <summary>
        /// Nesting depth of BeginUpdate; painting is off while it is above zero. BeginUpdate raises
        /// it only while the handle exists and the control is visible.
        /// </summary>
        protected int suspend;

        /// <summary>
        /// Least channel count for which Auto mode adds an RGB tab; with 1 channel in Auto no RGB
        /// tab is built, with 2 one is.
        /// </summary>
        private static readonly int minNumCombinedChannels = 2;
        /// <summary>
        /// Loaded once for the class. Each consumer gets its own copy through new Bitmap(...), so
        /// disposing one view's background leaves the shared resource intact.
        /// </summary>
        private static readonly System.Drawing.Image BACKGROUND_IMAGE = Properties.Resources.ViewerBackgroundImage;


        #region Public Properties

        /// <summary>
        /// The getter reads the gallery's active channel. The setter goes through the view model
        /// instead.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int ActiveChannelIndex {
            get {
                return Gallery.ActiveChannel;
            }
            set {
                // A negative index (the combined view) is kept only when the RGB view is visible;
                // otherwise -1 becomes 0, the first channel.
                if (value < 0 && !ViewModel.IsRGBVisible) {
                    value = 0;
                }

                if (ViewModel.SelectedField == null) {
                    return;
                }

                // Only a channel that exists and is not yet selected triggers a refresh. Setting
                // the index of the channel that is already selected, or an index no channel has,
                // changes nothing and updates nothing.
                var selectedChannel = ViewModel.SelectedField.Channels.FirstOrDefault(chan => chan.Index == value);
                if (selectedChannel != null && !selectedChannel.IsSelected) {
                    selectedChannel.IsSelected = true;

                    UpdateImages();
                    UpdateTabs();
                }
            }
        }

        /// <summary>
        /// The index read here is the selected field's own selected mask index, so it is -1
        /// whenever no field is selected.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int ActiveMaskIndex {
            get {
                if (ViewModel.SelectedField == null) {
                    return -1;
                }

                return ViewModel.SelectedField.SelectedMaskIndex;
            }
            set {
                if (ViewModel.SelectedField != null) {
                    // Runs under the view model's lock scope. The mask is looked up under the
                    // field's selected channel, isolated so it is the one shown, and marked
                    // showing; if no mask exists at that index, nothing changes.
                    using (var l = ViewModel.GetLockScope()) {
                        var mask = ViewModel.SelectedField.GetMask(ViewModel.SelectedField.SelectedChannelIndex, value);
                        if (mask != null) {
                            ViewModel.SelectedField.IsolateMask(mask);
                            mask.IsShowing = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the selected mask tab's position only when that tab's ItemData, which holds its
        /// on/off state as a boxed bool, is true. Any other case, including no selection, gives -1.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public int VisibleMaskIndex {
            get {
                TabItem selectedTab = this.maskTabStrip.SelectedTab;
                if (selectedTab == null || selectedTab.ItemData == null || !(bool)(object)selectedTab.ItemData) {
                    return -1;
                }
                return maskTabStrip.SelectedTabIndex;
            }
        }

        public bool RGBSelected {
            get {
                // True only when an RGB tab exists and is the selected channel tab.
                return combinedTab != null && chanTabStrip.SelectedTab == combinedTab;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public ChannelMaskPair TopMask {
            get {
                return this.Gallery.TopMask;
            }
        }


        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TabItem LastClickedTabItem {
            get {
                return this.lastClickedTabItem;
            }
            // A null value is ignored and keeps the previous item. So is a tab whose Parent is
            // neither strip: the field stays unchanged and no event fires.
            set {
                if (value == null) {
                    return;
                }
                // Kept so the follow-up below runs only on a real change, and so the mask handler
                // can be given the old tab as its previous tab.
                TabItem previouslyClicked = lastClickedTabItem;

                if (value.Parent == chanTabStrip) {
                    this.lastClickedTabItem = value;
                    lastSelectedTabStrip = chanTabStrip;

                    // this will trigger SelectedChanTabChanged
                    if (chanTabStrip.SelectedTab != value) {
                        chanTabStrip.SelectedTab = value;
                    }
                } else if (value.Parent == maskTabStrip) {
                    this.lastClickedTabItem = value;
                    lastSelectedTabStrip = maskTabStrip;

                    // this will trigger SelectedMaskTabChanged
                    if (maskTabStrip.SelectedTab != value) {
                        maskTabStrip.SelectedTab = value;
                    }
                }

                // The follow-up updates only run when LastClickedTabItemChanged has a subscriber.
                // Without one, the field and the strip selection change, but the mask strip and
                // images are left to the strip's own SelectedTabChanged handlers.
                if (lastClickedTabItem != previouslyClicked && this.LastClickedTabItemChanged != null) {
                    if (lastClickedTabItem.Parent == chanTabStrip) {
                        UpdateAfterSelectedChanTabChanged();
                    }
                    else if (lastClickedTabItem.Parent == maskTabStrip) {
                        // Builds a tab-changed event marked as coming from code rather than the
                        // mouse, so HandleSelectedMaskTabChanged treats it as a programmatic
                        // selection and turns the mask on.
                        HandleSelectedMaskTabChanged(
                            maskTabStrip, new TabStripTabChangedEventArgs(
                                previouslyClicked, lastClickedTabItem, DevComponents.DotNetBar.eEventSource.Code));
                    }
                    LastClickedTabItemChanged(this, null);
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TabStrip LastClickedTabStrip {
            // Derived from the last clicked tab rather than stored. It can differ from
            // LastSelectedTabStrip, which double-clicks also set.
            get {
                if (this.lastClickedTabItem == null) {
                    return null;
                }
                else {
                    return lastClickedTabItem.Parent;
                }
            }
        }


        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TabStrip LastSelectedTabStrip {
            get {
                return this.lastSelectedTabStrip;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool SelectedMaskTabActive {
            get {
                return this.selectedMaskTabActive;
            }
            // The event fires when the value changes, and also whenever sameTab is false. Clicking
            // a different mask tab therefore re-notifies even when the flag was already true.
            set {
                bool wasActive = this.selectedMaskTabActive;
                this.selectedMaskTabActive = value;
                if (value != wasActive || !sameTab ) {
                    if (SelectedMaskTabActiveChanged != null) {
                        SelectedMaskTabActiveChanged(this, null);
                    }
                }
            }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public CombinedChannelMode_e CombinedChannelMode {
            get {
                return viewModel.CombinedChannelMode;
            }
            set {
                viewModel.CombinedChannelMode = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IModel SelectedTabModel {
            // The mask tab's model wins only when the mask strip was last selected, a mask tab is
            // selected and the gallery's mask layers are off. Otherwise the selected channel tab's
            // model is used, and null is returned when neither strip has a selection.
            get {
                if (this.lastSelectedTabStrip == this.maskTabStrip && this.maskTabStrip.SelectedTab != null && !Gallery.MaskLayersOn) {
                    return this.maskTabStrip.SelectedTab.Tag as IModel;
                } else if (chanTabStrip != null && chanTabStrip.SelectedTab != null) {
                    return chanTabStrip.SelectedTab.Tag as IModel;
                }

                return null;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool TabsFrozen {
            get { return tabsFrozen; }
            set { tabsFrozen = value; }
        }

        /// <summary>
        /// Called once from the constructor. Only the channel strip gets BeforeTabItemClick, which
        /// runs the memory check for the RGB tab, so mask tabs are never vetoed. Both strips share
        /// the click, double-click and rename handlers.
        /// </summary>
        void HookupChanTabStrip() {
            chanTabStrip.MouseDoubleClick += HandleChanMaskTabStripDoubleClick;
            chanTabStrip.BeforeTabItemClick += HandleBeforeChannelTabClick;
            chanTabStrip.TabItemClick += HandleChanMaskTabClick;
            chanTabStrip.SelectedTabChanged += HandleSelectedChanTabChanged;
            chanTabStrip.TabItemRenamed += HandleChanMaskTabRenamed;
        }

        void HookupMaskTabStrip() {
            maskTabStrip.MouseDoubleClick += HandleChanMaskTabStripDoubleClick;
            maskTabStrip.SelectedTabChanged += HandleSelectedMaskTabChanged;
            maskTabStrip.TabItemClick += HandleChanMaskTabClick;
            maskTabStrip.TabItemRenamed += HandleChanMaskTabRenamed;
        }

        /// <summary>
        /// Raised at the end of each channel strip rebuild, including the rebuild for an empty
        /// field, and after images are added or removed in the selected field.
        /// </summary>
        private void OnChannelMixChanged() {
            if (this.ChannelMixChanged != null)
                ChannelMixChanged(this, EventArgs.Empty);
        }

        [Obsolete("In wpf now")]
        internal void UpdateChannelTabStrip() {
            // Rebuilds only while OldTabs is true, using ActiveFov; otherwise the call does
            // nothing here.
            if (OldTabs) {
               UpdateChannelTabStripWithFov(ActiveFov);
            }
        }

        internal void UpdateChannelTabStripWithFov(Field fov) {
            // A call from another thread is marshalled to the UI thread through
            // UpdateChannelTabStrip, which rebuilds for ActiveFov and checks OldTabs, not for the
            // fov passed in.
            if (InvokeRequired)
            {
                Invoke(new Proc(UpdateChannelTabStrip));
                return;
            }
            // Selection and RGB state are captured before the strip is cleared, because clearing
            // drops the selection. They are used below to pick the tab to reselect.
            int selectedChanTabIdx = chanTabStrip.SelectedChanTabIndex;
            bool selectedFieldIsCombinedTab = IsCombinedTabItem(chanTabStrip.SelectedTab);
            int selectedmaskTabIdx = maskTabStrip.SelectedTabIndex;
            bool hadCombinedTab = combinedTab != null && chanTabStrip.SelectedTab == combinedTab;

            // An empty or null field clears the strip and raises ChannelMixChanged at once. It
            // does not return: with CombinedChannelMode Enabled an RGB tab is still built below,
            // tagged with the field itself.
            if (fov == null || fov.Channels.Count == 0) {
                chanTabStrip.Tabs.Clear();
                OnChannelMixChanged();
            }

            List<IModel> channels = this.getChannelTabItemsForFov(fov);
            BeginUpdate();
            // else keep previous chan/mask tab indices (maybe updateChannelTabstrip was called erroneously, e.g., when the gallery selection is changed, should have updated tabstrip and kept the previously selected tab there)

            bool wasUpdating = updating;
            // Clearing changes the strip's selection, so updating is raised just around Clear; the
            // selection handlers return early instead of rebuilding masks or images for a strip
            // that is being emptied.
            updating = true;
            chanTabStrip.Tabs.Clear();


            updating = wasUpdating;
            bool tabStripChanged = false;

            // When the old selection is a non-zero index that still fits the new channel count,
            // updating stays on while tabs are added. For example, selection 2 with 3 channels
            // keeps events quiet until the flag is restored below.
            if (selectedChanTabIdx > 0 && selectedChanTabIdx < channels.Count) {
                wasUpdating = updating;
                updating = true;
                tabStripChanged = true;
                // to supress update events.
            }
            combinedTab = null;
            // Condition example: Auto with 1 channel builds no tab, Auto with 3 builds one,
            // Enabled with 1 builds one. When RGBTabFirst is set, the RGB tab goes at position 0;
            // otherwise it is appended after the channels below.
            if (GlobalInfo.RGBTabFirst && combinedTab == null) {
                if ((channels.Count >= minNumCombinedChannels && CombinedChannelMode == CombinedChannelMode_e.Auto) || CombinedChannelMode == CombinedChannelMode_e.Enabled) {
                    // The combined tab's Tag is the owning field of the first channel, or the
                    // field itself when there are no channels, so its model is the field rather
                    // than an image.
                    Image comImg = channels.Count > 0 ? (Image)channels[0] : null;
                    combinedTab = new TabItem();
                    SetAsCombinedTab(combinedTab, channels.Count);
                    combinedTab.Tag = comImg != null ? comImg.Field : fov;
                    chanTabStrip.Tabs.Insert(0, combinedTab);
                    tabStripChanged = true;

                    // A hidden viewer with nothing selected, under FasterDisplayDefaults, selects
                    // position 0, which is the RGB tab just inserted.
                    if (Settings.FasterDisplayDefaults && selectedChanTabIdx == -1 && !Visible) {
                        selectedChanTabIdx = 0;
                    }
                }
            }

            // Each non-null channel gets a tab whose Tag is the channel model; LookupTabItem and
            // LookupChannelMaskIndices later match tabs back to models by this Tag.
            foreach (IModel channelObject in channels) {
                if (channelObject != null) {
                    Image img = channelObject as Image;
                    TabItem tabItem = new TabItem();
                    tabItem.Tag = channelObject;
                    // Empty names show as "Unnamed"; a single-character name is padded with
                    // spaces, so "R" becomes " R ", giving the tab more width.
                    tabItem.Text = String.IsNullOrEmpty(channelObject.Name) ? "Unnamed" : channelObject.Name;
                    if (tabItem.Text.Length == 1) {
                        tabItem.Text = String.Format(" {0} ", tabItem.Text);
                    }
                    if (img != null) {

                        // Decoration stacks in this order: a fixed-T image named "DAPI" that the
                        // user created shows as "(DAPI)*".
                        if (img.IsFixedT) {
                            tabItem.Text = "(" + tabItem.Text + ")";
                        }
                        if (img.CreationType == DravoNia.Imaging.Objects.CreationType.User) {
                            tabItem.Text = tabItem.Text + USER_CREATED_IMAGE_POSTFIX;
                        }
                    }
                    // A channel whose "Visible" tag is false gets a tab object that is never added
                    // to the strip. A missing tag counts as visible.
                    if (channelObject.Tags["Visible"] == null || (bool)channelObject.Tags["Visible"]) {
                        chanTabStrip.AddTabItem(tabItem);
                        tabStripChanged = true;
                    }


                    // Text color defaults to black. Only members of the combined channel take
                    // their overlay color, with the lookup run for the channel alone (mask -1).
                    System.Drawing.Color textColor = System.Drawing.Color.Black;
                    if (channelObject is Image && ImagingUtility.IsCombinedChannelMember((Image)channelObject)) {
                        Image channel = (Image)channelObject;
                        int cIndex = -1, mIndex = -1;

                        ImagingUtility.LookupChannelMaskIndices(channel.Field, channel, ref cIndex, ref mIndex);
                        textColor = ImageVis.GetChannelMaskOverlaySettings(channel.Field, cIndex, -1).Color;

                        // The branches are checked in order, and only the first match applies. A
                        // transparent gray such as ARGB (0,128,128,128) hits the gray rule and
                        // turns black. A transparent red (0,255,0,0) reaches the last rule and
                        // becomes opaque red.
                        if (textColor.ToArgb() == System.Drawing.Color.Lime.ToArgb()) {
                            // Special cae for lime since its super bright but too hard to see on white
                            textColor = System.Drawing.Color.Green;
                        }
                        else if (textColor.R == textColor.G && textColor.G == textColor.B) {
                            // If the color is white or some shade of gray (R==G==B), make it black
                            textColor = System.Drawing.Color.Black;
                        }
                        else if (textColor.A == 0) {
                            // If color has 0 alpha (transparent), make it opaque
                            textColor = System.Drawing.Color.FromArgb(255, textColor.R, textColor.G, textColor.B);
                        }
                    }
                    tabItem.TextColor = textColor;
                }



            }
            // Refreshes icons of the new channel tabs against the current Z and T.
            UpdateTabIcons(chanTabStrip);

            // Same rule as the RGBTabFirst branch, but the RGB tab is appended after the channel
            // tabs.
            if (!GlobalInfo.RGBTabFirst && combinedTab == null) {
                if ((channels.Count >= minNumCombinedChannels && CombinedChannelMode == CombinedChannelMode_e.Auto) || CombinedChannelMode == CombinedChannelMode_e.Enabled) {
                    combinedTab = new TabItem();
                    SetAsCombinedTab(combinedTab, channels.Count);
                    combinedTab.Tag = channels.Count > 0 ? ((Image)channels[0]).Field : fov;
                    chanTabStrip.AddTabItem(combinedTab);
                    tabStripChanged = true;
                }
            }

            // Ends the suppression started above, so the reselection below runs the normal
            // handlers.
            if (tabStripChanged) {
                updating = wasUpdating;
            }

            // Chooses the tab to reselect. A negative index becomes 0 unless RGB is first. An
            // index equal to the RGB tab's channel index moves back one when RGB was not selected
            // before. An index past the end drops to the last tab; with 3 tabs an old index 5
            // becomes 2.
            if (selectedChanTabIdx < 0 && !chanTabStrip.RGBFirst) {
                selectedChanTabIdx = 0;
            } else if (combinedTab != null && selectedChanTabIdx == chanTabStrip.GetChanIndex(combinedTab)) {
                selectedChanTabIdx = chanTabStrip.GetChanIndex(combinedTab);    // may be set if xml sets SelectedChanTabStripTab, but chanstrip is updated after xml loaded.
                if (!hadCombinedTab) {
                    selectedChanTabIdx--;
                }
            } else if (selectedChanTabIdx >= chanTabStrip.Tabs.Count) {
                selectedChanTabIdx = chanTabStrip.Tabs.Count - 1;
            }

            if (selectedChanTabIdx >= 0 && selectedChanTabIdx < chanTabStrip.Tabs.Count) {
                // Cleared so that the LastClickedTabItem assignment inside
                // UpdateAfterSelectedChanTabChanged sees a changed value and runs its follow-up.
                this.lastClickedTabItem = null;
                chanTabStrip.SelectedChanTabIndex = selectedChanTabIdx;

                UpdateAfterSelectedChanTabChanged();
            }

            // The mask strip is not rebuilt here; its old selection index is reapplied only when
            // it still fits.
            if( selectedmaskTabIdx >= 0 && selectedmaskTabIdx < maskTabStrip.Tabs.Count ) {
                maskTabStrip.SelectedTabIndex = selectedmaskTabIdx;
            }


            // Ends the batch begun above, which repaints once for the whole rebuild.
            EndUpdate();

            OnChannelMixChanged();
        }

        public void ChangeSelectedChannel(int index) {
            // The follow-up runs directly rather than through the strip's selection event, so the
            // mask strip and images follow the new channel even when that event handler returns
            // early.
            chanTabStrip.SelectedChanTabIndex = index;
            UpdateAfterSelectedChanTabChanged();
        }

        [Obsolete("In wpf now")]
        public void UpdateMaskTabStrip() {
            // Rebuilds only while OldTabs is true, using ActiveFov; otherwise nothing happens.
            if (OldTabs) {
                UpdateMaskTabStripWithFov(ActiveFov);
            }
        }

        public void RGBIncludeChanged() {
            // Raises ChannelRGBIncludeChanged with fresh EventArgs; nothing else in this control
            // reacts to it.
            if (ChannelRGBIncludeChanged != null) {
                ChannelRGBIncludeChanged(this, new EventArgs());
            }
        }

        public void UpdateMaskTabStripWithFov(Field fov) {
            // A call from another thread is marshalled through UpdateMaskTabStrip, which rebuilds
            // for ActiveFov under the OldTabs check rather than for the fov passed in.
            if (InvokeRequired)
            {
                Invoke(new Proc(UpdateMaskTabStrip));
                return;
            }

            BeginUpdate();
            // Both flags are restored in the finally block, so an exception during the rebuild
            // cannot leave selection events suppressed.
            updatingMaskTabStrip = true;

            var wasUpdating = updating;
            updating = true;
            try {

                TabItem selectedTabItem = maskTabStrip.SelectedTab;
                int selectedTabItemIndex = maskTabStrip.SelectedTabIndex;
                List<IModel> masks = getMaskTabItemsWithFov(fov);
                // No masks clears the strip and returns; the finally block still restores the
                // flags and ends the batch.
                if (masks == null || masks.Count == 0) {
                    updating = wasUpdating;
                    maskTabStrip.Tabs.Clear();
                    return;
                }


                // Each tab's ItemData (its on/off state) is saved by model before the strip is
                // cleared. When the same mask objects come back, they keep their state; new masks
                // start with none.
                var tabItemData = new Dictionary<IModel, object>();
                foreach (TabItem maskTab in maskTabStrip.Tabs) {
                    var tabItemModel = maskTab.Tag as IModel;
                    if (tabItemModel != null && maskTab.ItemData != null) {
                        tabItemData[tabItemModel] = maskTab.ItemData;
                    }
                }

                maskTabStrip.Tabs.Clear();

                bool tabItemChanged = false;

                // As in the channel rebuild, a non-zero selection that still fits keeps events
                // suppressed while tabs are added; otherwise suppression ends at once.
                if (selectedTabItemIndex > 0 && selectedTabItemIndex < masks.Count) {
                    wasUpdating = updating;
                    updating = true;
                    tabItemChanged = true;

                    // to supress update events and avoid reimplementation of some TabStrip logic.
                }else{
                    // No selected tab is so zero need for this.
                    updating = wasUpdating;
                    updatingMaskTabStrip = false;
                }

                foreach (IModel maskObject in masks) {
                    if (maskObject != null) {
                        Image img = maskObject as Image;
                        TabItem tabItem = new TabItem();
                        // Under the RGB channel tab, an entry that is the active field itself, not
                        // an image, is shown as a combined tab.
                        if (IsCombinedTabItem(chanTabStrip.SelectedTab) && maskObject == ActiveFov)
                        {
                            SetAsCombinedTab(tabItem);
                        } else
                        {
                            tabItem.Text = String.IsNullOrEmpty(maskObject.Name) ? "Unnamed" : maskObject.Name;

                        }

                        // Same decoration rules as channel tabs: " X " padding for single letters,
                        // parentheses for fixed-T images, and the "*" suffix for user-created
                        // images.
                        if (tabItem.Text.Length == 1) {
                            tabItem.Text = String.Format(" {0} ", tabItem.Text);
                        }
                        if( img != null) {
                            if( img.IsFixedT ) {
                                tabItem.Text = "(" + tabItem.Text + ")";
                            }
                            if (img.CreationType == DravoNia.Imaging.Objects.CreationType.User) {
                                tabItem.Text = tabItem.Text + USER_CREATED_IMAGE_POSTFIX;
                            }
                            int cIndex = -1, mIndex = -1;
                            // A mask's text color comes from its overlay settings only when its
                            // channel and mask indices can be found in the active field; otherwise
                            // the default color stays.
                            if (ImagingUtility.LookupChannelMaskIndices(ActiveFov, img, ref cIndex, ref mIndex)) {
                                tabItem.TextColor = ImageVis.GetChannelMaskOverlaySettings(ActiveFov, cIndex, mIndex).Color;
                            }

                        }
                        if (tabItemData != null && tabItemData.ContainsKey(maskObject)) {
                            tabItem.ItemData = tabItemData[maskObject];
                        }
                        tabItem.Tag = maskObject;
                        maskTabStrip.AddTabItem(tabItem);
                    }



                }

                UpdateTabIcons(maskTabStrip);

                if (tabItemChanged) {
                    updating = wasUpdating;
                    // stop suppressing update events now.
                }

                // An old selection that is negative or past the end falls back to position 0.
                if (selectedTabItemIndex < 0 || selectedTabItemIndex >= maskTabStrip.Tabs.Count) {
                    selectedTabItemIndex = 0;
                }

                if (maskTabStrip.Tabs.Count > 0) {
                    updating = wasUpdating;
                    updatingMaskTabStrip = false;
                    if(selectedTabItem != null){
                        // Runs only when a tab was selected before. After the clamp above the
                        // index always fits, so the old position is reselected even when a
                        // different mask now sits there.
                        if (maskTabStrip.Tabs[selectedTabItemIndex].Tag == selectedTabItem.Tag || maskTabStrip.Tabs.Count > selectedTabItemIndex ) {
                            maskTabStrip.SelectedTabIndex = selectedTabItemIndex;
                        }
                    }
                }
                // Each rebuild widens the control by one pixel, which raises a resize and layout
                // pass.
                this.Width += 1;
            } finally {
                updatingMaskTabStrip = false;
                updating = wasUpdating;

                EndUpdate();
            }
        }

        /// <summary>
        /// Shorthand for the active field; like the field version, a GetSubstituteChannelTabItems
        /// delegate overrides the result.
        /// </summary>
        private List<IModel> getChannelTabItems() {
            return this.getChannelTabItemsForFov(ActiveFov);
        }

        /// <summary>
        /// Without a substitute, the result is a fresh list of the field's channels in order; a
        /// null field gives an empty list.
        /// </summary>
        private List<IModel> getChannelTabItemsForFov(Field fov) {
            if (GetSubstituteChannelTabItems != null) {
                return GetSubstituteChannelTabItems();
            }

            List<IModel> retList = new List<IModel>();

            if (fov != null) {
                foreach (IModel channelObject in fov.Channels) {
                    retList.Add(channelObject);
                }
            }

            return retList;
        }

        private List<IModel> getMaskTabItems() {
            return getMaskTabItemsWithFov(ActiveFov);
        }

        /// <summary>
        /// Builds the model list for the mask strip. A substitute delegate wins outright; a null
        /// field gives an empty list.
        /// </summary>
        private List<IModel> getMaskTabItemsWithFov(Field fov) {
            if (GetSubstituteMaskTabItems != null) {
                return GetSubstituteMaskTabItems();
            }

            if (fov == null) {
                return new List<IModel>();
            }

            int channelCount = -1;

            channelCount = fov.Channels.Count;


            // With more than one channel, one slot is counted for the RGB tab. With 3 channels,
            // selected tab indices 0 to 3 are accepted, and 4 or more gives an empty list.
            if (channelCount > 1) {
                channelCount++; // for the Combined channel
            }


            List<IModel> retList = new List<IModel>();

            if (fov.Masks == null || chanTabStrip.SelectedChanTabIndex >= channelCount ) {
                return retList;
            }

            // ShowAllMasks lists every mask of the field. Otherwise only masks of the selected
            // channel are listed, with index -1 for the RGB tab.
            if (ShowAllMasks) {
                foreach (IModel mask in fov.Masks) {
                    retList.Add(mask);
                }
            } else {
                int selectedChannelIndex = chanTabStrip.SelectedChanTabIndex;
                if (IsCombinedTabItem(chanTabStrip.SelectedTab)) {
                    selectedChannelIndex = -1;
                }

                Image[] masksRelevantToThisFov = ImagingUtility.GetMasks(fov, selectedChannelIndex);
                // Every other selected field is checked, and the longest mask list wins. If the
                // active field has 2 masks and another selected field has 3, those 3 are shown, so
                // tabs cover the field with the most masks.
                foreach (Field field in SelectedFovs) {
                    if (field != fov) {
                        Image[] masksCandidateForRelevanceToThisFov = ImagingUtility.GetMasks(field, selectedChannelIndex);
                        if (masksCandidateForRelevanceToThisFov != null && masksCandidateForRelevanceToThisFov.Length > masksRelevantToThisFov.Length) {
                            masksRelevantToThisFov = masksCandidateForRelevanceToThisFov;
                        }
                    }
                }

                retList.AddRange(masksRelevantToThisFov);
            }

            return retList;
        }

        /// <summary>
        /// The RGB tab is recognized by its Name alone. IsCombinedTabItem compares against the same
        /// literal, so both must stay equal. A null item is ignored.
        /// </summary>
        public static void SetAsCombinedTab(TabItem tabItem) {
            if (tabItem == null) {
                return;
            }
            tabItem.Name = "CombinedTabItem";
            tabItem.Text = "RGB";
        }

        /// <summary>
        /// Under the CellQuant configuration, with exactly 2 items the tab reads "All" instead of
        /// "RGB"; the Name that marks it is unchanged.
        /// </summary>
        public static void SetAsCombinedTab(TabItem item, int numItems) {
            SetAsCombinedTab(item);
            if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuant && numItems == 2) {
                item.Text = "All";
            }
        }

        /// <summary>
        /// Null-safe; the comparison is ordinal and case-sensitive, so the Name must match exactly.
        /// </summary>
        public static bool IsCombinedTabItem(TabItem tabItem) {
            return tabItem != null && tabItem.Name.Equals("CombinedTabItem");
        }

        /// <summary>
        /// Only clears icons: a tab whose image is valid and has data at the current Z and T loses
        /// its icon, and the last clicked tab is skipped. It sets no icon in any case.
        /// </summary>
        void UpdateTabIcons(TabStripEx tabs) {
            if (ShowTabIcons) {
                Image img;
                foreach (TabItem tab in tabs.Tabs) {
                    img = tab.Tag as Image;
                    if (img != null && img.IsValid && !img.IsEmptyBlock(Z, T) && tab != lastClickedTabItem) {
                        tab.ImageIndex = -1;
                    }
                }
            }
        }

        public Image AcquireMask(out int maskIndex, bool ensureSelected, bool makeVisible) {
            // Shorthand that always fills a newly created mask at the current Z and T.
            return AcquireMask(out maskIndex, ensureSelected, makeVisible, true);
        }

        /// <summary>
        /// Returns a mask to draw on, and its index. It prefers the active mask; then the channel's
        /// first mask; otherwise it creates one. ForceMaskPropertyChanged is raised on every return
        /// path.
        /// </summary>
        public Image AcquireMask(out int maskIndex, bool ensureSelected, bool makeVisible, bool fillEmptyMask) {
            Image mask;
            int chanIndex = ActiveChannelIndex;
            maskIndex = ActiveMaskIndex;
            // An active mask is returned at once. Its tab's ItemData is set to makeVisible even
            // when ensureSelected is false.
            if (maskIndex >= 0) {
                mask = ImagingUtility.GetMask(ActiveFov, chanIndex, maskIndex);

                TabItem tabItem = null;
                if (LookupTabItem(mask, ref tabItem)) {
                    tabItem.ItemData = makeVisible;
                    UpdateImages();
                }

                ActiveFov.ForceMaskPropertyChanged();
                return mask;
            }

            if (ImagingUtility.HasMasks(ActiveFov, chanIndex)) {
                maskIndex = 0;
                mask = ImagingUtility.GetMask(ActiveFov, chanIndex, 0);
            } else {
                mask = this.AddMask(null, chanIndex, -1, out maskIndex, ensureSelected, fillEmptyMask);
                ActiveFov.ForceMaskPropertyChanged();
            }

            // Selecting the mask makes it the isolated, showing mask of the selected field; then
            // its tab's visibility is set to makeVisible.
            if (ensureSelected) {
                this.ActiveMaskIndex = maskIndex;


                TabItem tabItem = null;
                if (LookupTabItem(mask, ref tabItem)) {
                    tabItem.ItemData = makeVisible;
                    UpdateImages();
                }
            }

            ActiveFov.ForceMaskPropertyChanged();
            return mask;
        }

        // return false if invalid parameters, return true if indices exist
        // channelIndex = -1, maskIndex = -1 indicates combined channel
        public bool LookupChannelMaskIndices(TabItem tabItem, ref int _channelIndex, ref int _maskIndex) {
            // Finds which channel or mask a tab stands for, by matching its Tag against the active
            // field. On false, the ref arguments keep the caller's values.
            if (tabItem == null) {
                return false;
            }
            IModel channelObject = tabItem.Tag as IModel;
            if (channelObject == null) {
                return false;
            }
            if (tabItem.Parent == chanTabStrip) {
                // The RGB tab is reported as channel -1, mask -1.
                if (IsCombinedTabItem(tabItem)) {
                    _channelIndex = -1;
                    _maskIndex = -1;
                    return true;
                }
                for (int i = 0; i < ActiveFov.Channels.Count; ++i) {
                    if (channelObject == ActiveFov.Channels[i]) {
                        _channelIndex = i;
                        _maskIndex = -1;
                        return true;
                    }
                }
                return false;
            } else if (tabItem.Parent == maskTabStrip) {
                // The mask search starts at channel -1, the combined channel's masks, then each
                // channel. The first match gives both indices; for example, the second mask of
                // channel 1 gives (1, 1).
                for (int i = -1; i < ActiveFov.Channels.Count; ++i) {
                    Image[] masks = ImagingUtility.GetMasks(ActiveFov, i);
                    for (int j = 0; j < masks.Length; ++j) {
                        if (channelObject == masks[j]) {
                            _channelIndex = i;
                            _maskIndex = j;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        // channelIndex = -1, maskIndex = -1 indicates combined channel
        public bool LookupTabItem(int channelIndex, int maskIndex, ref TabItem tabItem) {
            // -1/-1 returns combinedTab and true even when no RGB tab exists, so the result can be
            // null.
            if (channelIndex == -1 && maskIndex == -1) {
                tabItem = combinedTab;
                return true;
            }
            Image channelObject = null;
            // A negative mask index means the channel tab itself; otherwise the mask is looked up
            // under that channel.
            if (maskIndex < 0) {
                channelObject = (Image)ActiveFov.Channels[channelIndex];
            } else {
                channelObject = (Image)ImagingUtility.GetMask(ActiveFov, channelIndex, maskIndex);
            }
            return LookupTabItem(channelObject, ref tabItem);
        }

        /// <summary>
        /// Matches by Tag reference, channel strip first, then mask strip; on a miss the ref is set
        /// to null.
        /// </summary>
        public bool LookupTabItem(Image image, ref TabItem tabItem) {

            // search channel tab strip
            foreach (TabItem item in chanTabStrip.Tabs) {
                if (item.Tag == image) {
                    tabItem = item;
                    return true;
                }
            }

            // search mask tab strip
            foreach (TabItem item in maskTabStrip.Tabs) {
                if (item.Tag == image) {
                    tabItem = item;
                    return true;
                }
            }
            tabItem = null;
            return false;
        }

        /// <summary>
        /// Rebuilds both strips and then points LastClickedTabItem at the new selected tab of the
        /// strip that was last clicked, because the rebuild replaces every TabItem.
        /// </summary>
        public void UpdateTabs() {
            if (TabsFrozen) {
                return;
            }

            // Preserve the last clicked tab strip while updating tabs.
            var lastClickedTabStrip = this.lastClickedTabItem == null ? null : lastClickedTabItem.Parent;

            UpdateChannelTabStrip();
            UpdateMaskTabStrip();

            // If no tab was clicked before, null is assigned; the setter ignores null, so
            // lastClickedTabItem keeps its old value.
            this.LastClickedTabItem = lastClickedTabStrip == null ? null : lastClickedTabStrip.SelectedTab;

            // The explorer's property grid is refreshed for the active field unless the
            // configuration is CellQuant.
            if (MainForm.Instance != null && GlobalInfo.ProductConfiguration != ProductConfig.CellQuant) {
                MainForm.Instance.SVCellObjectExplorer.ObjectPropertyGrid.DisplayProperties(ActiveFov);
            }
        }

        public void RefreshPixels() {
            RefreshPixels(false);
        }

        /// <summary>
        /// layout is passed through to the gallery; the parameterless overload uses false.
        /// </summary>
        public void RefreshPixels(bool layout) {
            Gallery.RefreshPixels(layout);
        }

        public void UpdateImages() {
            // Runs on the UI thread; a call from another thread is marshalled and returns.
            if (InvokeRequired)
            {
                Invoke(new Proc(UpdateImages));
                return;
            }
            BeginUpdate();
            try {
                int channelMaskIndex = maskTabStrip.SelectedTabIndex;
                List<ChannelMaskPair> overrideMasks = Gallery.MaskOverrides;

                // With NewTabs on, the gallery is refreshed and the override logic below is
                // skipped; the finally block still ends the batch.
                if (this.NewTabs) {
                    Gallery.RefreshPixels(true);
                    return;
                }

                if (IsCombinedTabItem(chanTabStrip.SelectedChanTab)) {
                    guide.C = -1;
                    Gallery.SetChannel(-1);

                    // Under the RGB tab, the last override slot holds the combined view's mask:
                    // the selected mask when it is active and its ItemData is true, and null
                    // otherwise.
                    if (!Gallery.MaskLayersOn && overrideMasks != null && overrideMasks.Count != 0) {
                        if (selectedMaskTabActive && channelMaskIndex >= 0 && maskTabStrip.SelectedTab.ItemData is bool && (bool)maskTabStrip.SelectedTab.ItemData) {
                            overrideMasks[overrideMasks.Count - 1] = new ChannelMaskPair(-1, channelMaskIndex);
                        } else {
                            overrideMasks[overrideMasks.Count - 1] = null;
                        }
                    }
                } else {
                    int channelIndex = chanTabStrip.SelectedChanTabIndex;
                    // A channel strip with no selection falls back to the gallery's active
                    // channel; a different selection is pushed to the gallery and to the frame
                    // cursor.
                    if (channelIndex == -1) {
                        channelIndex = ActiveChannelIndex;
                    } else if (ActiveChannelIndex != channelIndex) {
                        Gallery.SetChannel(channelIndex);
                        guide.C = channelIndex;
                    }

                    if (!Gallery.MaskLayersOn && overrideMasks != null && overrideMasks.Count != 0 && channelIndex >= 0) {
                        // The channel index is clamped to the last override slot. With 3 slots,
                        // channel 5 writes slot 2.
                        channelIndex = Math.Min(channelIndex, overrideMasks.Count - 1);

                        if (selectedMaskTabActive && channelMaskIndex >= 0 && maskTabStrip.SelectedTab.ItemData is bool && (bool)maskTabStrip.SelectedTab.ItemData) {
                            overrideMasks[channelIndex] = new ChannelMaskPair(channelIndex, channelMaskIndex);
                        } else {
                            overrideMasks[channelIndex] = null;
                        }
                    }
                }

                Gallery.RefreshPixels(true);
            } catch (Exception e) {
                MainForm.Msg.Debug(e);
            } finally {
                // EndUpdate(true) forces an immediate parent update once the outermost batch
                // closes.
                EndUpdate(true);
            }
        }

        public void ClearMasks() {
            Gallery.MaskOverrides = null;
        }


        /// <summary>
        /// Vetoes selecting the RGB tab when merging would exceed the activity memory limit. It
        /// only checks when the sender is the RGB tab and the merge mode setting is not 0.
        /// </summary>
        private void HandleBeforeChannelTabClick(object sender, CancelEventArgs e) {
            if (!IsCombinedTabItem(sender as TabItem) || Settings.CombinedChannelMergeMode == 0) {
                return;
            }

            // Check if we have enough memory to combine the channels (6 buffers with worst case FOV size)
            long byteSum = 0;
            // The estimate takes the largest field by pixel count, times 6 buffers. For a 2048 x
            // 2048 grid: 4,194,304 x 6 = 25,165,824 bytes, above the threshold. For 1024 x 1024,
            // 6,291,456 is below it and no check runs.
            foreach (Field field in this.flist.Fields) {
                System.Drawing.Size size = field.BaseGrid;
                byteSum = Math.Max(byteSum, size.Width * size.Height);
            }
            byteSum *= 6;       // estimate upper bound - this is only for the Merged tab

            // Only prompt user if this is a significant amount of memory
            if (byteSum < (10000 * 1000)) {
                return;
            }

            // The estimate is always printed; the click is cancelled, with a message, only when a
            // limit is set and current usage plus the estimate exceeds it.
            var currentUsage = Runtime.GetCurrentMemoryUsage();
            GlobalInfo.PrintMemEstimate(MainForm.Msg, "combined channel display", byteSum, currentUsage);
            if (GlobalInfo.ActivityMemLimit > 0 &&
                (currentUsage + byteSum > GlobalInfo.ActivityMemLimit)) {
                e.Cancel = true;
                MessageBox.Show(
                    GlobalInfo.GetLowMemMessage("to generate the combined channel display"),
                    "Low Memory",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Handles clicks on both strips; AddChannel and AddMask also call it with null mouse
        /// arguments. A channel click rebuilds masks and images, and a mask click toggles that mask
        /// on or off.
        /// </summary>
        private void HandleChanMaskTabClick(object sender, MouseEventArgs e) {
            TabItem tabItem = sender as TabItem;
            if (tabItem == null) {
                return;
            }

            aboutToClickMaskTab = false;
            BeginUpdate();
            tabClickProcessing = true;

            try {
                // Without a previous click, sameTab and sameTabstrip keep their earlier values.
                if (lastClickedTabItem != null) {
                    sameTab = (tabItem == lastClickedTabItem);
                    sameTabstrip = (tabItem.Parent == lastClickedTabItem.Parent);
                }

                var wasUpdating = updating;
                // updating is raised around the assignment, so the selection events it triggers
                // return early instead of duplicating the work done below.
                updating = true;
                if (sender is TabItem) {
                    this.LastClickedTabItem = sender as TabItem;
                }
                updating = wasUpdating;
                
                if (!sameTab && sameTabstrip) {
                    lastSelectedTabStrip = tabItem.Parent;
                }

                // Re-clicking the selected channel tab does nothing here. A new channel tab
                // rebuilds the mask list for that channel and refreshes images.
                if (tabItem.Parent == chanTabStrip && !sameTab) {
                    this.UpdateMaskTabStrip();
                    this.UpdateImages();
                } else if (tabItem.Parent == maskTabStrip) {
                    // ItemData holds the mask's on/off state as a boxed bool; a tab without it
                    // counts as unknown.
                    bool? active = null;
                    if (LastClickedTabItem.ItemData != null && LastClickedTabItem.ItemData is bool) {
                        active = (bool)LastClickedTabItem.ItemData;
                    }

                    bool activeNew = false;

                    // A first click, a different tab, or an unknown state turns the mask on. A
                    // repeat click on the same tab toggles it. A right-click on an active mask
                    // returns without change, and the finally block still ends the batch.
                    if (!sameTab || !sameTabstrip || active == null) {
                        activeNew = true;
                    } else {
                        if (active != null) {
                            if (e.Button == MouseButtons.Right && active == true) {
                                return;
                            }
                            activeNew = !(bool)active;
                        }
                    }

                    LastClickedTabItem.ItemData = activeNew;
                    SelectedMaskTabActive = activeNew;

                    // The mask index is taken within the gallery's active field and channel. -1
                    // means the tab's image is not a mask there. Otherwise mask layers are cleared
                    // and only this mask is set to the new state.
                    int maskIndex = ImagingUtility.GetMaskIndex(
                        Gallery.ActiveFov,
                        Gallery.ActiveChannel,
                        tabItem.Tag as Image);
                    if (maskIndex != -1) {
                        Gallery.MaskLayers.Clear();
                        Gallery.MaskController.SetMaskOn(
                            Gallery.ActiveFov,
                            Gallery.ActiveChannel,
                            maskIndex,
                            activeNew);
                    }

                    tabItem.Parent.Focus();
                }

                // ActiveMaskIndexChanged is raised only when the index differs from the one last
                // reported.
                if (ActiveMaskIndex != lastActiveMaskIndex) {
                    OnActiveMaskIndexChanged();
                }
            } catch (LowMemoryException) {
                MessageBox.Show(
                    GlobalInfo.GetLowMemMessage(
                        "to display the requested selection"),
                    "Low Memory",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
            } catch (Exception ex) {
                MainForm.Msg.InfoWithData(ex.Message, ex);
            } finally {
                tabClickProcessing = false;

                EndUpdate();
            }
        }

        /// <summary>
        /// When the newly selected tab is already the last clicked one, the click handler has done
        /// the work; otherwise the follow-up runs here. Focus and AfterLastClickedTabItemChanged
        /// happen in every case.
        /// </summary>
        private void HandleSelectedChanTabChanged(object sender, TabStripTabChangedEventArgs e) {
            if (lastClickedTabItem == null) {
                UpdateAfterSelectedChanTabChanged();
            } else {
                TabStripEx analysis = sender as TabStripEx;
                if (analysis != null && lastClickedTabItem != analysis.SelectedTab) {
                    UpdateAfterSelectedChanTabChanged();
                }
            }
            if (sender is TabStripEx) {
                ((TabStripEx)sender).Focus();
            }
            OnAfterLastClickedTabItemChanged();
        }

        /// <summary>
        /// Skips while updating, when nothing valid is selected (unless RGB), or when the index is
        /// past the end.
        /// </summary>
        private void UpdateAfterSelectedChanTabChanged() {
            if (updating || (chanTabStrip.SelectedChanTabIndex < 0 && !RGBSelected) || chanTabStrip.SelectedChanTabIndex > chanTabStrip.Tabs.Count - 1) {
                return;
            }
            if (chanTabStrip.SelectedTab != null) {
                BeginUpdate();
                bool wasUpdating = this.updating;
                this.updating = true;
                // The setter may run its own follow-up, which calls this method again; that nested
                // call returns at once because updating is true.
                LastClickedTabItem = chanTabStrip.SelectedTab;
                // Masks are rebuilt for the new channel unless ShowAllMasks is on and mask tabs
                // already exist, since that list does not depend on the channel.
                if (maskTabStrip.Tabs.Count == 0 || !this.ShowAllMasks) {
                    this.UpdateMaskTabStrip();
                }
                updating = wasUpdating;
                UpdateImages();
                EndUpdate();
            }
        }

        /// <summary>
        /// Ignored while updating, for a null tab, or for an out-of-range index, and also while the
        /// mask strip is being rebuilt.
        /// </summary>
        private void HandleSelectedMaskTabChanged(object sender, TabStripTabChangedEventArgs e) {
            if (updating || e.NewTab == null || maskTabStrip.SelectedTabIndex < 0 || maskTabStrip.SelectedTabIndex > maskTabStrip.Tabs.Count - 1) {
                return;
            }
            else if (sender is TabItem) {
                this.LastClickedTabItem = (TabItem)sender;
            }

            if (updatingMaskTabStrip) {
                return;
            }

            TabStrip tabStrip = sender as TabStrip;
            // Only selections made by code turn the mask on and refresh images here; mouse
            // selections are handled by the click handler's toggle logic.
            if (tabStrip != null && tabStrip.SelectedTab != null && e.EventSource != DevComponents.DotNetBar.eEventSource.Mouse) {
                tabStrip.SelectedTab.ItemData = true;
                SelectedMaskTabActive = true;
                tabStrip.Focus();
                UpdateImages();
            }
        }

        private void OnAfterLastClickedTabItemChanged() {
            if (this.AfterLastClickedTabItemChanged != null) {
                AfterLastClickedTabItemChanged(this, EventArgs.Empty);
            }
        }

        internal void OnActiveMaskIndexChanged() {
            // The index is stored before raising, so a listener that reads ActiveMaskIndex sees
            // the same value the next comparison will use.
            this.lastActiveMaskIndex = this.ActiveMaskIndex;
            if (ActiveMaskIndexChanged != null) {
                ActiveMaskIndexChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Double-clicking a strip, which renames a tab, makes it the last selected strip.
        /// </summary>
        void HandleChanMaskTabStripDoubleClick(object sender, MouseEventArgs e) {
            this.lastSelectedTabStrip = sender as TabStrip;
        }



        void HandleChanMaskTabRenamed(object sender, EventArgs e) {
            TabItem tabItem = sender as TabItem;
            if (tabItem == null)
                return;

            // Expects the strip to raise TabItemRenameEventArgs for this event.
            TabItemRenameEventArgs args = e as TabItemRenameEventArgs;
            OnTabItemRenamed(tabItem, args.OldName, args.NewName);
        }

        /// <summary>
        /// Writes the new tab text into the model's Name, optionally copies it to the same channel
        /// or mask in every selected field, restores the "*" suffix on the tab, and raises
        /// TabItemRenamed with the item's indices.
        /// </summary>
        void OnTabItemRenamed(TabItem tabItem, string oldName, string newName) {
            if (renamingTabItem) {
                return;
            }
            renamingTabItem = true;

            IModel obj = tabItem.Tag as IModel;
            if (obj != null) {
                obj.Name = tabItem.Text;
            }

            Image img = obj as Image;
            if (img != null) {
                bool isMask = tabItem.Parent == maskTabStrip;
                // A mask keeps its position in the mask strip as index. A channel uses the strip's
                // channel index, which leaves out the RGB tab, and then refreshes LUT chart titles
                // on a recognition frame.
                int index = tabItem.Parent.Tabs.IndexOf(tabItem);
                if (tabItem.Parent == chanTabStrip) {
                    index = ((TabStripEx)tabItem.Parent).GetChanIndex(tabItem);
                    Form form = ParentForm;
                    if (form is RecognitionFrame) {
                        ((RecognitionFrame)form).UpdateLUTChartTitles();
                    }
                }

                // Offered only when there is more than one field and more than one is selected. A
                // yes renames the item at the same index in each; a mask is looked up under the
                // active channel, e.g. mask 1 of channel 0 in every selected field.
                if (flist.Fields.Count > 1 && SelectedFovs.Count > 1) {
                    if (MainForm.AskYesNo("Rename the " + (isMask ? "mask" : "channel") + " in every selected FOV?", "Apply to all")) {
                        Image other;
                        foreach (Field fov in SelectedFovs) {
                            other = obj as Image;
                            if (isMask) {
                                other = ImagingUtility.GetMask(fov, ActiveChannelIndex, index);
                            } else {
                                other = ImagingUtility.GetChannel(fov, index);
                            }
                            if (other != null) {
                                other.Name = tabItem.Text;
                            }
                        }
                    }
                }

                // The model keeps the plain name, and the tab shows it again with the user-created
                // suffix.
                if (img.CreationType == DravoNia.Imaging.Objects.CreationType.User) {
                    tabItem.Text = tabItem.Text + USER_CREATED_IMAGE_POSTFIX;
                }
            }

            if (TabItemRenamed != null) {
                ChannelMaskRenameEventArgs e = new ChannelMaskRenameEventArgs();
                // The indices come from LookupChannelMaskIndices; if the lookup fails, the event
                // carries the args' default indices.
                LookupChannelMaskIndices(tabItem, ref e.ChannelIndex, ref e.MaskIndex);
                e.OldName = oldName;
                e.NewName = newName;
                TabItemRenamed(this, e);
            }

            renamingTabItem = false;
        }


        /// <summary>
        /// Shows or hides a mask for the given channel. With NewTabs it acts on the view model;
        /// otherwise it sets the tab's visibility and refreshes.
        /// </summary>
        public void ShowMask(int channelIndex, int maskIndex, bool visible) {
            BeginUpdate();

            try {
                if (NewTabs) {
                    // A negative mask index becomes 0. A mask missing at that position is created
                    // from the field's default for that channel and inserted there. In this path
                    // visible is not read.
                    maskIndex = Math.Max(0, maskIndex);
                    var selectedField = ViewModel.SelectedField;
                    if (selectedField != null) {
                        var mask = selectedField.GetMask(channelIndex, maskIndex);
                        if (mask == null) {
                            selectedField.Field.InsertMask(selectedField.Field.CreateDefaultMask(channelIndex), channelIndex, maskIndex);
                            mask = selectedField.GetMask(channelIndex, maskIndex);
                        }

                        if (mask != null) {
                            // A showing mask is turned off before IsolateMask is called with it.
                            if (mask.IsShowing) {
                                mask.IsShowing = false;
                            }
                            selectedField.IsolateMask(mask);
                        }
                    }
                } else {
                    TabItem tabItem = null;
                    // The tab path looks up the mask under the gallery's active channel rather
                    // than channelIndex. A missing tab does nothing.
                    this.LookupTabItem(ActiveChannelIndex, maskIndex, ref tabItem);

                    if (tabItem != null) {
                        // Showing a mask on a tab that was not the last clicked also selects that
                        // tab; hiding leaves the selection alone.
                        if (LastClickedTabItem != tabItem) {
                            if (visible) {
                                LastClickedTabItem = tabItem;
                            }
                        }
                        tabItem.ItemData = visible;
                        SelectedMaskTabActive = visible;

                        UpdateImages();
                    }
                }
            } finally {
                EndUpdate();
            }
        }


        [Obsolete("Use FieldViewModel.AddChannel, FieldViewModel.InsertChannel or Field.AddChannel")]
        public Image AddChannel(ref int channelIndex, bool selectNewTab) {
            return AddChannel(null, -1, ref channelIndex, selectNewTab);
        }

        // doesn't put new channel in gallery, but I think this is correct, channel not selected
        [Obsolete("Use FieldViewModel.AddChannel, FieldViewModel.InsertChannel or Field.AddChannel")]
        public Image AddChannel(Image newChannel, int insertIndex, ref int channelIndex, bool selectNewTab, string channelName = "") {
            // With NewTabs the view model adds or inserts. The reported index is the new last
            // index when appending, e.g. 3 after growing from 3 to 4 channels, or insertIndex when
            // inserting.
            if (NewTabs) {
                if (ViewModel.SelectedField == null) {
                    return null;
                }

                if (insertIndex < 0) {
                    ViewModel.SelectedField.AddChannel();
                }
                else {
                    ViewModel.SelectedField.Field.InsertChannel(newChannel, insertIndex, channelName);
                }
                // With no insert index, the reported index is that of the last channel after adding.
                channelIndex = insertIndex < 0 ? ViewModel.SelectedField.Field.Channels.Count - 1 : insertIndex;
                return ViewModel.SelectedField.Field.Channels[channelIndex] as Image;
            }

            Field field = ActiveFov;
            if (field == null) {
                return null;
            }

            // Without a supplied image, a new one is prepared from the first channel, filled at
            // the current Z and T, and named after the channel count before adding: a field with 3
            // channels gets "Channel 3". A field with no channels returns null.
            if (newChannel == null) {
                if (field.Channels.Count > 0) {
                    FENDEVOManagedInterface.PrepOutput((Image)field.Channels[0], ref newChannel);
                } else {
                    return null;
                }

                newChannel.FillBlock(Z, T);
                newChannel.Name = (channelName == String.Empty ? "Channel " + field.Channels.Count : channelName);
            }

            if (insertIndex < 0) {
                field.AddChannel(newChannel);
            } else {
                field.InsertChannel(newChannel, insertIndex, channelName);
                channelIndex = insertIndex;
            }
            // New channels are tagged white.
            newChannel.Tags["Color"] = System.Drawing.Color.White;
            Gallery.BeginUpdate();
            Gallery.UpdateForChannelInsertion(field, channelIndex);
            Gallery.EndUpdate(false);
            UpdateTabs();

            // Selection goes through the click handler with null mouse arguments.
            if (selectNewTab) {
                HandleChanMaskTabClick(chanTabStrip.GetChanAtIndex(channelIndex), null);
            }

            // Listeners get Add when appending and Insert when insertIndex was given, with mask
            // index -1 for a channel.
            if (ChannelMaskAdded != null) {
                ChannelMaskEventArgs args = new ChannelMaskEventArgs();
                args.Type = insertIndex < 0 ? ChannelMaskEventArgs.ChannelMaskEventType.Add : ChannelMaskEventArgs.ChannelMaskEventType.Insert;
                args.ChannelIndex = channelIndex;
                args.MaskIndex = -1;
                ChannelMaskAdded(this, args);
            }

            return newChannel;
        }

        // doesn't put new masks in gallery, but I think this is correct, because mask not selected
        public Image AddMask(int channelIndex, bool selectNewTab) {
            int maskIndex;
            return AddMask(null, channelIndex, -1, out maskIndex, selectNewTab);
        }

        public Image AddMask(int channelIndex, int insertIndex, bool selectNewTab) {
            int maskIndex;
            return AddMask(null, channelIndex, insertIndex, out maskIndex, selectNewTab);
        }

        public Image AddMask(int channelIndex, out int maskIndex, bool selectNewTab) {
            return AddMask(null, channelIndex, -1, out maskIndex, selectNewTab);
        }

        public Image AddMask(Image newMask, int channelIndex, int insertIndex, out int maskIndex, bool selectNewTab) {
            // Always fills a new empty mask at the current Z and T.
            return AddMask(newMask, channelIndex, insertIndex, out maskIndex, selectNewTab, true);
        }

        /// <summary>
        /// Adds a mask to the active field and updates the gallery and tabs. It throws when there
        /// is no active field. A new mask is named "Mask " plus its index, e.g. "Mask 2" for the
        /// third mask.
        /// </summary>
        public Image AddMask(Image newMask, int channelIndex, int insertIndex, out int maskIndex, bool selectNewTab, bool fillEmptyMask) {
            Field field = ActiveFov;
            if (field == null) {
                throw new Exception();
            }


            if (newMask == null) {
                newMask = ImagingUtility.AddMask(field, null, channelIndex, insertIndex, out maskIndex);
                if (fillEmptyMask) {
                    newMask.FillBlock(Z, T);
                }
                newMask.Name = "Mask " + maskIndex;
            } else {
                ImagingUtility.AddMask(field, newMask, channelIndex, insertIndex, out maskIndex);
            }
            OverlayImageDrawingSettings settings = ImageVis.GetChannelMaskOverlaySettings(field, channelIndex, maskIndex);
            Gallery.BeginUpdate();
            // The gallery is told the mask's position across the whole field, not its index within
            // the channel.
            Gallery.UpdateForMaskInsertion(DravoNia.Imaging.ImagingUtility.GetFovMaskIndex(field, channelIndex, maskIndex), settings);
            Gallery.EndUpdate(false);
            UpdateTabs();
            if (selectNewTab) {
                // Selecting by mask index then running the click handler turns the new mask on
                // through the same toggle logic as a user click.
                maskTabStrip.SelectedTabIndex = maskIndex;
                HandleChanMaskTabClick(maskTabStrip.SelectedTab, null);
            }

            if (ChannelMaskAdded != null) {
                // The mask model is refreshed just before ChannelMaskAdded is raised, and only
                // when that event has subscribers.
                this.Model.MaskModel.ForceRefresh();

                ChannelMaskEventArgs args = new ChannelMaskEventArgs();
                args.Type = insertIndex < 0 ? ChannelMaskEventArgs.ChannelMaskEventType.Add : ChannelMaskEventArgs.ChannelMaskEventType.Insert;
                args.ChannelIndex = channelIndex;
                args.MaskIndex = maskIndex;
                ChannelMaskAdded(this, args);
            }

            return newMask;
        }


        [Obsolete("Use FieldViewModel.Remove")]
        public Image RemoveChannel(int channelIndex) {
            // With NewTabs the view model deletes the channel; the removed channel's image is
            // returned, or null if there is no channel at that index.
            if (NewTabs) {
                var channel = ViewModel.SelectedField.GetChannel(channelIndex);
                if (channel != null) {
                    ViewModel.SelectedField.DeleteChannel(channel);
                    return channel.ChannelImage;
                }

                return null;
            }

            // Out-of-range indices or a missing field return null. Removing the only channel is
            // refused with an error message.
            Field field = ActiveFov;
            if (field == null || channelIndex < 0 || channelIndex >= field.Channels.Count) {
                return null;
            }

            if (field.Channels.Count == 1) {
                MainForm.Msg.Error("Cannot remove last channel.");
                return null;
            }

            // Mask positions are collected before the channel is deleted, so the gallery can drop
            // those masks afterward.
            int[] masksForThisChannel = ImagingUtility.GetFovMaskIndexes(field, channelIndex);
            Image removedChannel = ImagingUtility.DeleteChannel(field, channelIndex, true);
            Gallery.BeginUpdate();

            Gallery.UpdateForMaskRemoval(masksForThisChannel);
            Gallery.UpdateForChannelRemoval(field, channelIndex);
            Gallery.EndUpdate(false);

            UpdateTabs();

            if (ChannelMaskRemoved != null) {
                ChannelMaskEventArgs args = new ChannelMaskEventArgs();
                args.Type = ChannelMaskEventArgs.ChannelMaskEventType.Delete;
                args.ChannelIndex = channelIndex;
                args.MaskIndex = -1;
                ChannelMaskRemoved(this, args);
            }

            return removedChannel;
        }
        /// <summary>
        /// With fromAllFovs, each field is processed in turn. The first field that fails (bad
        /// index, single channel, or nothing removed) returns false; fields already processed stay
        /// changed. Tabs are rebuilt and ChannelMaskRemoved raised once per field.
        /// </summary>
        public bool RemoveChannel(int channelIndex, bool fromAllFovs) {
            if (fromAllFovs) {
                int[] masksForThisChannel;
                Image removedChannel;
                ChannelMaskEventArgs args;
                foreach (Field field in FList.Fields) {
                    if (field == null || channelIndex < 0 || channelIndex >= field.Channels.Count) {
                        return false;
                    }
                    if (field.Channels.Count == 1) {
                        MainForm.Msg.Error("Cannot remove last channel.");
                        return false;
                    }

                    masksForThisChannel = ImagingUtility.GetFovMaskIndexes(field, channelIndex);
                    removedChannel = ImagingUtility.DeleteChannel(field, channelIndex, true);
                    if (removedChannel == null) {
                        return false;
                    }
                    Gallery.BeginUpdate();

                    Gallery.UpdateForMaskRemoval(masksForThisChannel);
                    Gallery.UpdateForChannelRemoval(field, channelIndex);
                    Gallery.EndUpdate(false);

                    UpdateTabs();

                    if (ChannelMaskRemoved != null) {
                        args = new ChannelMaskEventArgs();
                        args.Type = ChannelMaskEventArgs.ChannelMaskEventType.Delete;
                        args.ChannelIndex = channelIndex;
                        args.MaskIndex = -1;
                        ChannelMaskRemoved(this, args);
                    }
                }
                return true;
            } else {
                return (RemoveChannel(channelIndex) != null);
            }
        }

        /// <summary>
        /// Deletes a mask of the active field. Null from the delete returns null without touching
        /// the gallery or tabs.
        /// </summary>
        public Image RemoveChannelMask(int channelIndex, int maskIndex) {
            Image removedMask = ImagingUtility.DeleteMask(ActiveFov, channelIndex, maskIndex);
            if (removedMask == null) {
                return null;
            }
            Gallery.BeginUpdate();
            Gallery.UpdateForMaskRemoval(new int[] { ImagingUtility.GetFovMaskIndex(ActiveFov, channelIndex, maskIndex) });
            Gallery.EndUpdate(false);

            UpdateTabs();

            if (ChannelMaskRemoved != null) {
                ChannelMaskEventArgs args = new ChannelMaskEventArgs();
                args.Type = ChannelMaskEventArgs.ChannelMaskEventType.Delete;
                args.ChannelIndex = channelIndex;
                args.MaskIndex = maskIndex;
                ChannelMaskRemoved(this, args);
            }

            return removedMask;
        }
        public event EventHandler<IndexChangedEventArgs> ActiveFovChanged;
        public event EventHandler FListSet;
        public event EventHandler<EventArg<ViewMode>> ViewModeChanged;
        public event EventHandler<EventArg<ViewMode>> PreviewViewModeChanged;

        private void FieldSource_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // A new list in the view model's field source is loaded through setList, and then the
            // current view mode is reapplied to the new fields.
            if (e.PropertyName == nameof(ViewModel.FieldSource.List)) {
                setList(ViewModel.FieldSource.List);
                viewModel.SetViewMode(CurrentViewMode);
            }
        }

        private void SelectedField_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Only a change of the selected channel is handled here: it refreshes the animation
            // bars and the images.
            switch (e.PropertyName) {
                case nameof(ViewModel.SelectedField.SelectedChannel):
                    UpdateAnimBars();
                    UpdateImages();
                    break;
            }
        }

        [Browsable(false)]
        public DisplayModel Model {
            get {
                // The display model is owned by the view model and shared with Gallery, MultiPort,
                // DXViewer and VolumeRenderer.
                return ViewModel.DisplayModel;
            }
        }

        [Browsable(false)]
        public TabStripEx ChanTabs {
            [System.Diagnostics.DebuggerStepThrough]
            get { return chanTabStrip; }
        }

        [Browsable(false)]
        public TabStripEx MaskTabs {
            [System.Diagnostics.DebuggerStepThrough]
            get { return maskTabStrip; }
        }


        /// <summary>
        /// Setting stores the mode on the view model; viewModel_PropertyChanged then calls
        /// updateViewMode.
        /// </summary>
        [Browsable(false)]
        public ViewMode CurrentViewMode {
            get {
                return ViewModel.ViewMode;
            }
            set {
                ViewModel.ViewMode = value;
            }
        }

        /// <summary>
        /// Swaps the hosted view for a new mode. It does nothing without fields. Otherwise it
        /// raises the preview event, removes the old mode's controls, saves or restores bar states,
        /// adds the new controls, records the last mode and raises ViewModeChanged.
        /// </summary>
        [Spec(62)]
        [Spec(64)]
        [Spec(61)]
        [Spec(63)]
        [Spec(60)]
        private void updateViewMode(ViewMode value) {
            if (this.Model.Fields.IsNullOrEmpty()) {
                return;
            }

            OnPreviewViewModeChanged(value);

            bool tbarVis = false;
            // Teardown chains by goto: VR turns off GV mode and continues as DX; Comic and DX
            // share the DX teardown, which continues into Default's gallery removal.
            switch (lastViewMode) {
                case ViewMode.MultiPanel:
                    this.Controls.Remove(this.MultiPort);
                    if (this.guide != null) {
                        this.guide.Remove(this.MultiPort);
                    }
                    break;
                case ViewMode.VR:
                    RecognitionFrame oldRF = FindForm() as RecognitionFrame;
                    if (oldRF == null) {
                        throw new NullReferenceException(@"This control's parent form shouldn't be null.");
                    }
                    oldRF.TurnOffGVMode();
                    goto case ViewMode.DX;
                case ViewMode.Comic:
                case ViewMode.DX:
                    this.Controls.Remove(this.DXViewer);

                    if (this.guide != null) {
                        this.guide.Remove(this.DXViewer);
                    }
                    this.DXViewer.PauseRendering();
                    // After clearing DXViewer, a minimap that was on is turned off and back on, so
                    // it returns under the non-DX setting.
                    if (this.Gallery.MinimapOn) {
                        this.Gallery.DXViewer = false;
                        this.Gallery.MinimapOn = false;

                        this.Gallery.MinimapOn = true;
                    }
                    this.Gallery.DXViewer = false;

                    btnMinimap.Visible = true;
    
                    goto case ViewMode.Default;
                case ViewMode.Default:
                    this.Controls.Remove(this.Gallery);

                    if (this.guide != null) {
                        this.guide.Remove(this.Gallery);
                    }
                    break;
                case ViewMode.Volume:
                    this.Controls.Remove(this.VolumeRenderer);

                    if (this.guide != null) {
                        this.guide.Remove(this.VolumeRenderer);
                    }
                    tbarVis = false;
                    
                    break;
            }
            // Saved states are read back when later switching to Comic, Default, DX or MultiPanel.
            switch (lastViewMode) {
                case ViewMode.Comic:
                    this.wasTBarEnabled = this.TBar.Enabled;
                    this.wasTBarVisible = this.TBar.Visible;
                    this.wasZBarVisible = this.ZBar.Visible;
                    break;
                case ViewMode.Default:
                case ViewMode.MultiPanel:
                    this.wasZBarVisible = this.ZBar.Visible;
                    this.wasTBarEnabled = this.TBar.Enabled;
                    this.wasMBarEnabled = this.MBar.Enabled;
                    break;
            }
            switch (value) {
                // VR shows the DX view, turns GV mode on in the parent recognition frame, and
                // syncs the gallery at low priority; it throws if the parent form is not a
                // recognition frame.
                case ViewMode.VR:
                    RecognitionFrame recognitionFrame = FindForm() as RecognitionFrame;
                    if (recognitionFrame == null) {
                        throw new NullReferenceException(@"This control's parent form shouldn't be null.");
                    }
                    recognitionFrame.TurnOnGVMode();
                    this.Controls.Add(this.DXViewer);
                    this.DXViewer.UnpauseRendering();
                    this.Gallery.DXViewer = true;
                    this.Gallery.UpdateDXCamera(false, false);
                    this.Gallery.UpdateDXCamera(false, false);
                    this.Gallery.MinimapOn = false;

                    btnMinimap.Visible = false;


                    if (this.guide != null) {
                        this.guide.Add(this.Gallery, SyncPriority.Min);
                    }
                    break;
                case ViewMode.Comic:
                    // Comic restores T bar visibility only after an earlier switch, shows the DX
                    // view with the gallery in DX mode, and then continues into Default to host
                    // the gallery.
                    if (this.lastViewMode != default(ViewMode)) {
                        this.TBar.Visible = this.wasTBarVisible;
                    }
                    this.Controls.Add(this.DXViewer);
                    this.DXViewer.UnpauseRendering();
                    if (this.Gallery.MinimapOn) {
                        this.Gallery.MinimapOn = false;
                        this.Gallery.DXViewer = true;
                        this.Gallery.MinimapOn = true;
                    }
                    this.Gallery.DXViewer = true;
                    this.Gallery.UpdateDXCamera(false, false);
                    goto case ViewMode.Default;
                case ViewMode.DX:
                    // DX hides Z and disables M, hides the minimap, and docks both the DX view and
                    // the gallery, with the gallery in front.
                    this.ZBar.Visible = false;
                    this.MBar.Enabled = false; 
                    if (this.lastViewMode != default(ViewMode)) {
                        this.TBar.Enabled = this.wasTBarEnabled;
                    }
                    this.Controls.Add(this.DXViewer);
                    this.DXViewer.UnpauseRendering();
                    this.Gallery.UpdateDXCamera(false, false);
                    this.Gallery.DXViewer = true;
                    this.Gallery.MinimapOn = false;
                    btnMinimap.Visible = false;

                    this.Controls.Add(this.Gallery);
                    if (this.guide != null) {
                        this.guide.Add(this.Gallery, SyncPriority.Min);
                    }
                    this.Gallery.BringToFront();
                    break;
                case ViewMode.Default:
                    // Restores the bar states saved when leaving Default or MultiPanel, unless
                    // this is the first switch.
                    if (this.lastViewMode != default(ViewMode)) {
                        this.ZBar.Visible = this.wasZBarVisible;
                        this.TBar.Enabled = this.wasTBarEnabled;
                        this.MBar.Enabled = this.wasMBarEnabled;
                    }
                    // Minimap should be available when not in DX and coming from other modes.
                    btnMinimap.Visible = true;

                    this.Controls.Add(this.Gallery);
                    if (this.guide != null) {
                        this.guide.Add(this.Gallery, SyncPriority.Min);
                    }
                    this.Gallery.BringToFront();
                    break;
                case ViewMode.Volume:
                    // The volume renderer is created and wired on first use only, then added and
                    // synced to the frame cursor at high priority.
                    this.InitAndDockVolumeRenderer();
                    this.ZBar.Visible = false;
                    this.MBar.Enabled = false;
                    this.Gallery.MinimapOn = false;
                    btnMinimap.Visible = false;
                    
                    this.Controls.Add(this.VolumeRenderer);
                    if (this.guide != null) {
                        this.guide.Add(this.VolumeRenderer, SyncPriority.Max);
                    }
                    this.VolumeRenderer.BringToFront();
                    tbarVis = true;
                    break;
                case ViewMode.MultiPanel:
                    if (this.lastViewMode != default(ViewMode)) {
                        this.ZBar.Visible = this.wasZBarVisible;
                        this.TBar.Enabled = this.wasTBarEnabled;
                        this.MBar.Enabled = this.wasMBarEnabled;
                    }
                    Gallery.MinimapOn = false;
                    btnMinimap.Visible = false;
                    this.Controls.Add(this.MultiPort);
                    if (this.guide != null) {
                        this.guide.Add(this.MultiPort, SyncPriority.Min);
                    }
                    this.MultiPort.BringToFront();
                    break;
            }
            // On entering Volume with a selection, the first selected field is loaded into the
            // volume renderer on a background worker, inside a channel batch scope for the active
            // channel; errors are shown in a message box. Leaving Volume pauses the renderer.
            if (tbarVis && this.VolumeRenderer != null) {
                if (this.SelectedFovs.Count > 0) {
                    this.guide.C = this.ActiveChannelIndex;
                    var worker = new BackgroundWorker();
                    worker.DoWork += delegate(object sender, DoWorkEventArgs e)
                    {
                        try {
                            using (new Field.ChannelBatchRwScope(SelectedFovs[0], ActiveChannelIndex)) {
                                VolumeRenderer.Field = SelectedFovs[0];
                                VolumeRenderer.UpdateDisplayModel(this.Model);
                            }
                        }
                        catch (Exception exception) {
                            MainForm.ShowMessageBox(
                                string.Format("Error: {0}", exception.Message),
                                "Error",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Hand,
                                MessageBoxDefaultButton.Button1);
                        }
                    };
                    worker.RunWorkerAsync();
                }
            } else if (this.VolumeRenderer != null) {
                this.VolumeRenderer.PauseRendering();
            }


            // lastViewMode is taken from the display model before the view model is given the new
            // mode.
            this.lastViewMode = this.Model.ViewMode;
       
            ViewModel.ViewMode = value;

            // Any move into or out of DX clears the gallery cache and invalidates it.
            if (lastViewMode == ViewMode.DX || value == ViewMode.DX) {
                Gallery.ClearCache();   // i know we should check for leaks, but more importantly we need to force database reads to update projections
                Gallery.Invalidate();
            }

            OnViewModeChanged(value);
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool ShowFeatures {
            get {
                return this.Model.ShowFeatures;
            }
            // Ignored when no model or gallery exists. Turning features on from off clears the
            // track controller's hidden sample IDs, so previously hidden samples reappear.
            set {
                if (this.Model == null)
                    return;
                if (Gallery == null)
                    return;

                if (!this.Model.ShowFeatures) {
                    if (value) {
                        if (this.Gallery != null && this.Gallery.TracksController != null) {
                            Gallery.TracksController.SampleIDsToHide.Clear();
                        }
                    }
                }

                this.Model.ShowFeatures = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool ShowSelected {
            get {
                return this.Model.ShowSelected;
            }
            // Same rule as ShowFeatures: switching from off to on clears the hidden sample IDs
            // first.
            set {
                if (this.Model == null)
                    return;
                if (Gallery == null)
                    return;

                if (!this.Model.ShowSelected) {
                    if (value) {
                        if (this.Gallery != null && this.Gallery.TracksController != null) {
                            Gallery.TracksController.SampleIDsToHide.Clear();
                        }
                    }
                }

                this.Model.ShowSelected = value;
            }
        }


        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Spec(30)]
        [Spec(63)]
        [Browsable(false)]
        public FieldList FList {
            get {
                return ViewModel.FieldSource.List;
            }
            // An assignment equal to the stored list is ignored. Otherwise the list goes to the
            // view model too, whose property change reaches setList and loads it.
            set {
                if (flist == value) {
                    return;
                }

                flist = ViewModel.FieldSource.List = value;
            }
        }

        /// <summary>
        /// Loads a field list into the viewer. A null list is replaced by an empty one that is
        /// imported into the object manager. An empty list also clears mask and tab memory.
        /// </summary>
        private void setList(FieldList replacement) {
            if (replacement == null) {
                replacement = FieldList.GetEmptyFieldList();
                ObjectManager.Instance.Import(replacement);
            }

            if (replacement.Fields.IsNullOrEmpty()) {
                lastActiveMaskIndex = -1;
                lastClickedTabItem = null;
            }
            // The gallery is cleared and the frame cursor reset before Reinit rebuilds fields,
            // bars and tabs; FListSet is raised last.
            Gallery.Clear();
            flist = replacement;


            animPanel.Visible = FList != null && FList.Fields.Count > 0;

            if (this.guide != null) {
                this.guide.Reset();
            }

            Reinit();

            if (FListSet != null) {
                FListSet(this, new EventArgs());
            }
        }

        public void SelectActiveFov() {
            // Does nothing when no field is active.
            if (ActiveFov != null) {
                this.SelectedFovs = new Field[] { ActiveFov };
            }
        }

        public void SelectAllFovs() {
            if (FList == null) {
                return;
            }

            // Sets the M bar's selected range and the gallery's selection to every field in the
            // list.
            this.mAnimationBar.SelectedRange = new Range(FList.Fields.Count - 1);
            this.Gallery.SelectedFovs = FList.Fields.ToArray();
        }

        /// <summary>Get or set the selected FOVs in the gallery.
        /// </summary>
        /// <value>
        /// The set of selected FOVs in the gallery.
        /// If the value to set is an empty collection, then all Fovs will be selected.
        /// Items not already in the gallery will be ignored.
        /// </value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList<Field> SelectedFovs {
            get {
                return this.Gallery.SelectedFovs;
            }
            // A null or empty value passes null to the gallery. Any other value is copied into a
            // new array first, so later changes to the caller's list do not reach the gallery.
            set {
                if (value == null || value.Count == 0) {
                    this.Gallery.SelectedFovs = null;
                    return;
                }

                Field[] valueArray = new Field[value.Count];
                value.CopyTo(valueArray, 0);
                this.Gallery.SelectedFovs = valueArray;
            }
        }

        public int[] SelectedFovsIndexes {
            get {
                return this.Gallery.SelectedFovIndexes;
            }
        }

        /// <summary>
        /// The FOV that is currently being viewed and edited in the gallery.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Field ActiveFov {
            // The view model's selected field wins; the gallery's active field is the fallback.
            get {
                if (ViewModel.SelectedField != null) {
                    return ViewModel.SelectedField.Field;
                }

                return Gallery.ActiveFov;
            }
            // Ignored with no list. Selection goes through the view model by position; a field not
            // in the list gives index -1.
            set {
                if (flist == null) {
                    return;
                }

                ViewModel.SelectFovs(new int[] { flist.Fields.IndexOf(value) });
            }
        }

        /// <summary>
        /// Get the currently active channel in the ActiveFov.
        /// </summary>
        [Browsable(false)]
        public Image ActiveChannel {
            // With an image substitution set, other than "BLANK", the tagged image for the
            // substituted channel and mask is returned; otherwise it is the selected channel's
            // image from the view model, or null.
            get {
                if(ActiveFov == null) return null;
                Image retImage = null;
                KeyValuePair<string, ChannelMaskPair> substitution = this.ImageSubstitution;
                if (substitution.Key != null && substitution.Key != "BLANK" && substitution.Value != null) {
                    retImage = ImagingUtility.GetChannelMaskTagObject(this.ActiveFov, substitution.Value.Channel, substitution.Value.Mask, substitution.Key) as Image;
                }else if(ViewModel.SelectedField != null && viewModel.SelectedField.SelectedChannel != null) {
                    retImage = viewModel.SelectedField.SelectedChannel.ChannelImage;
                }
                return retImage;
            }
        }

        /// <summary>
        /// Get and Set the currently active Overplays in the gallery.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDrawing ActiveOverlay {
            get {
                return this.Gallery.ActiveOverlay;
            }
            set {
                this.Gallery.ActiveOverlay = value;
            }
        }

        /// <summary>
        /// Retrieves the field extent bounding boxes.
        /// </summary>
        [Browsable(false)]
        public FourSpace Extent {
            get {
                return this.Gallery.Extent;
            }
        }

        /// <summary>
        /// Retrieves the field extent bounding boxes.
        /// </summary>
        [Browsable(false)]
        public FourSpace MaxExtent {
            get {
                return this.Gallery.MaxExtent;
            }
        }

        /// <summary>
        /// Retrieves the maximum Z depth of the current field of views.
        /// </summary>
        [Browsable(false)]
        public int MaxDepth {
            get {
                return this.Gallery.MaxDepth;
            }
        }

        /// <summary>
        /// Retrieves the maximum number of image frames of the current field of views.
        /// </summary>
        [Browsable(false)]
        public int MaxSpan {
            get {
                return this.Gallery.MaxSpan;
            }
        }

        /// <summary>Get or Set the tag of the _main_ FOV image in the gallery.
        /// </summary>
        /// <value>
        /// The tag of the _main_ FOV image in the gallery.
        /// Until the set operation is complete, then the gallery continues to display the
        /// originally selected tag for associated images.  (i.e. the highlighted images).
        /// </value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public string ImageSubstitutionTag {
            get {
                return this.ImageSubstitution.Key;
            }
            // The tag is paired with the current channel and mask indices at the moment it is set.
            set {
                this.ImageSubstitution = new KeyValuePair<string, ChannelMaskPair>(value, new ChannelMaskPair(this.ActiveChannelIndex, ActiveMaskIndex));
            }
        }

        /// <summary>Get or Set the channel/mask pair assigned to their tags.
        /// </summary>
        /// <value>
        /// The channel/mask pair assigned to their tags.
        /// </value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public KeyValuePair<string, ChannelMaskPair> ImageSubstitution {
            get {
                return this.Gallery.ImageSubstitution;
            }
            set {
                this.Gallery.ImageSubstitution = value;
            }
        }

        /// <summary>
        /// Gets the gallery tool object associated with the user's currently selected tool.
        /// </summary>
        [Browsable(false)]
        public IGalleryTool ActiveTool {
            get {
                return this.Gallery.ActiveTool;
            }
        }

        [Browsable(false)]
        public DisplayModel DisplayModel {
            get {
                return this.Model;
            }
        }

        #endregion Public Properties

        #region DataLink

        /// <summary>
        /// Set to true by the constructor.
        /// </summary>
        public bool DataLinkListeningEnabled {
            get;
            set;
        }

        public bool FocusLinkListeningEnabled {
            get;
            set;
        }

        /// <summary>
        /// Selection changes and both update and removal events are routed to the handlers below.
        /// </summary>
        public ValbeVio.MainGUI.Utility.DataLinkEventHandler2 DataSelectionChangedHandler {
            get { return this.HandleDataSelectionChanged; }
        }

        public ValbeVio.MainGUI.Utility.DataLinkEventHandler DataUpdatedHandler {
            get { return this.HandleDataUpdatedRemoved; }
        }

        public ValbeVio.MainGUI.Utility.DataLinkEventHandler DataRemovedHandler {
            get { return this.HandleDataUpdatedRemoved; }
        }

        public ValbeVio.MainGUI.Utility.DataLinkEventHandler GVSelectionChangedHandler { get; private set; }

        /// <summary>
        /// Updates and removals only repaint this control, the multi-panel view and the gallery.
        /// </summary>
        public void HandleDataUpdatedRemoved(object sender, DataLinkEventArgs e) {
            this.Invalidate();
            this.MultiPort.Invalidate();
            this.Gallery.Invalidate();
        }

        /// <summary>
        /// Added and removed IDs are pushed into the display model before repainting, so the views
        /// draw the new selection.
        /// </summary>
        public void HandleDataSelectionChanged(object sender, DataLinkEventArgs2 e) {
            this.Model.PushDataSelection(e.GetAddedIdArray(), e.GetRemovedIdArray());
            this.Invalidate();
            this.MultiPort.Invalidate();
            this.Gallery.Invalidate();
        }

        #endregion

        #region MVVM stuff

        public FieldViewerViewModel ViewModel {
            get {
                return viewModel;
            }
            // Handlers are moved from the old view model to the new one, so only one view model
            // drives this control.
            private set {
                if (viewModel != null) {
                    monitorProperties(viewModel, false);
                }

                viewModel = value;
                if (viewModel != null) {
                    monitorProperties(viewModel, true);
                }
            }
        }

        FieldViewerViewModel viewModel;

        public ToolBarSetViewModel ToolBar {
            get {
                return viewModel.ToolBar;
            }
        }


        /// <summary>
        /// Constant: the constructor hosts the WPF channel and mask bars when NewTabs is true, and
        /// removes the DotNetBar strips from layout when OldTabs is false.
        /// </summary>
        public bool NewTabs {
            get {
                return true;
            }
        }

        public bool OldTabs {
            get {
                return false;
            }
        }


        #endregion

        #region Constructor

        /// <summary>
        /// Uses the shared toolbar manager and global info instances.
        /// </summary>
        public FieldViewer()
            : this((IToolBarAndMenuManager)ToolBarAndMenuManager.Instance, GlobalInfo.GetIGlobalInfo()) { }

        /// <summary>
        /// Designer mode returns right after InitializeComponent, so none of the views or the view
        /// model exist there.
        /// </summary>
        public FieldViewer(IToolBarAndMenuManager tbamm, IGlobalInfo globalInfo) {
            InitializeComponent();

            this.tbamm = tbamm;
            this.globalInfo = globalInfo;

            if (FormsUtil.InDesignMode) {
                return;
            }

            // One DisplayModel is shared by the gallery and the view model, and through the view
            // model by every other view.
            var displayModel = new DisplayModel();
            Gallery = new FieldGallery(tbamm, globalInfo, displayModel);
            ViewModel = new FieldViewerViewModel(displayModel,
                (rect) => {
                    Gallery.ZoomToFOVRect(rect, true, 0);
                },
                ClearMappings,
                Gallery);
            ViewModel.ToolBar.Viewer = this;

            Gallery.Dock = DockStyle.Fill;
            this.Controls.Add(Gallery);
            Gallery.BringToFront();

            MultiPort = new MultiPortViewer(this.Model, ViewModel);
            MultiPort.Dock = DockStyle.Fill;
            MultiPort.BGImage = new Bitmap(BACKGROUND_IMAGE);
            MultiPort.AllowDrop = true;

            Gallery.CacheEnabled = false;   // always release images to prevent memory allocation failures (also resolves ghosting)

            SetDefaultBackground();

            Gallery.GalleryMarginWhenOne = false;
            Gallery.AllowDrop = true;

            chanTabStrip.Viewer = this;
            maskTabStrip.Viewer = this;

            // InitDXViewer needs Gallery, because the DX view is bound to the gallery's window
            // handle; it starts paused and runs only in DX-based modes.
            InitDXViewer();

            DXViewer.PauseRendering();

            HookupChanTabStrip();
            HookupMaskTabStrip();

            Gallery.ActiveFovChanged += HandleGalleryActiveFovChanged;
            Gallery.HandleMousePreview += HandleMousePreviewUpdate;

            // Needs MainForm.Instance at construction, since view mode changes are forwarded to
            // the explorer's tree view.
            ViewModeChanged += MainForm.Instance.SVCellObjectExplorer.OthersTreeView.GVViewModeChangedHandler;
            this.Model.EqChanged += HandleModelEqChanged;
            this.Model.SetSampleIDHandler += HandleAddSelectedSampleIDs;

            DataLinkListeningEnabled = true;
            DataLinker.Instance.AddListener(this, typeof(Feature));

			makeTBarContextMenu( this.tAnimationBar );
			makeZBarContextMenu( this.zAnimationBar );

            // Setting the default mode calls updateViewMode, which returns early here because no
            // fields are loaded yet.
            CurrentViewMode = GlobalInfo.DefaultViewMode;

            RegisterMinimapButton(this.btnMinimap);

            if (NewTabs) {
                this.channelBarHost.Child = new FieldViewerChannelBar() { ViewModel = ViewModel };
                this.maskBarHost.Child = new FieldViewerMaskBar() { ViewModel = ViewModel };
            } else {
                this.tableLayoutPanel1.Controls.Remove(this.channelBarHost);
                this.maskTabStripPanel.Controls.Remove(this.maskBarHost);
            }

            if (!OldTabs) {
                this.tableLayoutPanel1.Controls.Remove(this.chanTabStrip);
                this.tableLayoutPanel1.Controls.Remove(this.maskTabStrip);
            }
        }

        #endregion Constructor

        /// <summary>
        /// Stops and disposes any previous DX view before building a new one on the gallery's
        /// window handle, with the same display model and background image, and hands it to the
        /// gallery.
        /// </summary>
        public void InitDXViewer() {
            if (this.DXViewer != null) {
                this.DXViewer.StopRendering();
                SystemEventsLeakFixer.DisposeAndDetach(this.DXViewer);
            }
                 
            DXViewer = new DXRender(Gallery.Handle, this.Model);
            DXViewer.Model = this.Model;
            DXViewer.SetBackgroundImage(Gallery.BGImage);
          
            DXViewer.Dock = DockStyle.Fill;
            Gallery.DXRender = DXViewer;
        }

        /// <summary>
        /// Runs once; later calls return early. Fields with confocal features get volume defaults
        /// and show the volume mask. Mouse handlers are removed before being added so that repeated
        /// wiring does not duplicate them.
        /// </summary>
        private void InitAndDockVolumeRenderer() {
            if (this.VolumeRenderer != null) {
                return;
            }
            VolumeRenderer = new VolumeRenderFrame(this.Model);
            VolumeRenderer.Dock = DockStyle.Fill;
            VolumeRenderer.Mode = VolumeRenderFrame.RenderMode.Volume;
            if (ActiveFov != null && ActiveFov.HasConfocalFeatures) {
                VolumeRenderer.SetDefaultDisplaySettings(false, true);
                DisplayModel.VolumeModel.ShowVolumeMask = true;
            }

            ViewModel.VolumeViewModel = new VolumeRendererViewModel(VolumeRenderer);

            RecognitionFrame form  = MainForm.Instance.ActiveRecognitionFrame;
            if (form != null) {
                VolumeRenderer.MouseMove -= form.HandleGalleryMouseMove;
                VolumeRenderer.MouseLeave -= form.HandleGalleryMouseLeave;
                VolumeRenderer.MouseMove += form.HandleGalleryMouseMove;
                VolumeRenderer.MouseLeave += form.HandleGalleryMouseLeave;
            }
        }

        /// <summary>
        /// Acts only when this viewer's form is the active recognition frame, or none is active.
        /// The range must lie within the field list and have min no greater than max; a one-item
        /// range also moves the frame position.
        /// </summary>
        public void UpdateMBarSelection(int min, int max) {
            if (this.ParentForm != MainForm.Instance.ActiveRecognitionFrame &&
                MainForm.Instance.ActiveRecognitionFrame != null) {
                return;
            }
            if (min < 0 || max >= FList.Fields.Count || min > max) {
                return;
            }

            mAnimationBar.SelectedRange = new Range(min, max);
            if (min == max) {
                mAnimationBar.FramePosition = min;
            }
        }

        public void SetDefaultBackground() {
            Gallery.BGImage = new Bitmap(BACKGROUND_IMAGE);
        }

        /// <summary>
        /// Adds a tooltip, keeps the button image in step with the gallery's minimap state, and
        /// toggles the minimap on click.
        /// </summary>
        public void RegisterMinimapButton(System.Windows.Forms.Button minimapButton) {
            toolTips.SetToolTip(minimapButton, "Toggles the minimap.");

            this.Gallery.MinimapStateChanged += delegate(object o, EventArgs e)
            {
                UpdateMinimapButton(Gallery, minimapButton);
            };
            minimapButton.Click += delegate(object o, EventArgs e)
            {
                Gallery.MinimapOn = !Gallery.MinimapOn;
            };
            UpdateMinimapButton(Gallery, minimapButton);
        }

        /// <summary>
        /// A disabled minimap shows a grayscale image with black made transparent.
        /// </summary>
        private void UpdateMinimapButton(FieldGallery gallery, System.Windows.Forms.Button minimapButton) {

            var buttonImage = gallery.MinimapOn ? Properties.Resources.MiniMapOn : Properties.Resources.MiniMapOff;
            if (!gallery.MinimapEnabled) {
                buttonImage = DravoNia.Utility.ImageUtil.ConvertGrayscale(buttonImage, 1, 1, 1);
                buttonImage.MakeTransparent(System.Drawing.Color.Black);
            }

            minimapButton.BackgroundImage = buttonImage;
        }


        //
        // Called from setList(), from main form toolbar, and also backwards-compatibility V4.3q operations.
        //
        internal void Reinit() {
            // Only runs when the field source has fields. It repopulates the display model,
            // equalization and Z/T controls, then the active state and mask strip; the earlier
            // gallery selection is captured first and reapplied.
            if (ViewModel.FieldSource.HasFields) {
                var selected = this.SelectedFovs;

                this.Model.PopulateFields(flist.Fields);

                ImageVis.InitEq(this.Model);
                this.InitZtControl();
                // An active field with an empty base grid is replaced by the first field.
                if( ActiveFov.BaseGrid.IsEmpty)
                    this.ActiveFov = flist.Fields[0];
                this.UpdateActive();
                this.UpdateMaskTabStripWithFov(ActiveFov);
                if (selected != null && selected.Count != 0) {
                    this.SelectedFovs = selected;
                }
            }
            // Comic mode re-syncs the DX camera even when no fields are present.
            if (CurrentViewMode == ViewMode.Comic) {
                Gallery.UpdateDXCamera(false, true);
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
                if (Gallery != null) {
                    Gallery.Dispose();
                }

                if (MultiPort != null) {
                    MultiPort.Dispose();
                }

                if (DXViewer != null) {
                    DXViewer.Dispose();
                }

                if (VolumeRenderer != null) {
                    VolumeRenderer.Dispose();
                }

                // The recipe range handler subscribed in InitZtControl and the data link listener
                // are removed here, only on disposing.
                ApplicationStateModel.RecipeApplyRangeChanged -= this.HandleRecipeApplyRangeChanged;

                DataLinker.Instance.RemoveListener(this);
            }

            base.Dispose(disposing);

            // ViewModel is disposed after base.Dispose, outside the disposing check, so it runs on
            // every Dispose call that has a view model.
            if (this.ViewModel != null) {
                this.ViewModel.Dispose();
                this.monitorProperties(this.ViewModel, false);
            }
        }

     
        /// <summary>
        /// This anti ghosting fix will handle the following cases:
        /// 
        /// Comic >> Default; move RFV to non-Comic view and repaint DX.
        /// Rotate object; change to non-Comic view and scroll so DX is blanked.  Triggered force redraw, and this code fills DX in with non-rotated.
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m) {
            // On WM_PAINT the current view is refreshed before base processing paints this
            // control.
            if (m.Msg == 0x0F) // WM_PAINT
            {
                var view = this.GetCurrentView();
                if (view as Control != null) {
                    (view as Control).Refresh();
                }
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// Reacts to the view model: a mode change runs updateViewMode; a selection change passes
        /// fields to the gallery and re-subscribes to the selected field; a LUT toggle updates the
        /// renderers.
        /// </summary>
        private void viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case nameof(FieldViewerViewModel.ViewMode):
                    updateViewMode(ViewModel.ViewMode);
                    break;
                case nameof(FieldViewerViewModel.SelectedFields):
                    Gallery.SelectedFovs =
                        ViewModel.SelectedFields.Select(f => f.Field).ToArray();

                    if (ViewModel.SelectedField != null) {
                        // Sorta leaky, but simpler
                        ViewModel.SelectedField.ImagesAddedOrRemoved -= this.SelectedField_ImagesAddedOrRemoved;
                        ViewModel.SelectedField.ImagesAddedOrRemoved += this.SelectedField_ImagesAddedOrRemoved;

                        ViewModel.SelectedField.PropertyChanged -= this.SelectedField_PropertyChanged;
                        ViewModel.SelectedField.PropertyChanged += this.SelectedField_PropertyChanged;
                    }

                    UpdateAnimBars();
                    UpdateImages();
                    break;
                case nameof(FieldViewerViewModel.IsLutOn):
                    this.HandleLutToggled();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Translates view-model image changes into ChannelMaskAdded and ChannelMaskRemoved events.
        /// Nothing is raised, removals included, unless ChannelMaskAdded has a subscriber.
        /// </summary>
        private void SelectedField_ImagesAddedOrRemoved(object sender, ChannelMasksChangedEventArgs e) {
            if (ChannelMaskAdded != null) {

                BeginUpdate();
                foreach (var channel in e.NewChannels) {
                    var args = new ChannelMaskEventArgs();
                    var field = channel.Field;
                    // An index below the last position means Insert, otherwise Add. With 3
                    // channels, new index 2 is Add and index 0 is Insert; masks use the same rule
                    // within their channel.
                    args.Type = channel.Index < field.Channels.Count - 1 ? ChannelMaskEventArgs.ChannelMaskEventType.Insert : ChannelMaskEventArgs.ChannelMaskEventType.Add;
                    args.ChannelIndex = channel.Index;
                    args.MaskIndex = -1;
                    ChannelMaskAdded(this, args);
                }

                foreach (var channel in e.OldChannels) {
                    var args = new ChannelMaskEventArgs();
                    args.Type = ChannelMaskEventArgs.ChannelMaskEventType.Delete;
                    // Every removed channel reports the first entry of OldChannelIndexes; removed
                    // masks do the same with OldMaskIndexes.
                    args.ChannelIndex = e.OldChannelIndexes.First();
                    args.MaskIndex = -1;
                    if (ChannelMaskRemoved != null) {
                        ChannelMaskRemoved(this, args);
                    }
                }

                foreach (var mask in e.NewMasks) {
                    var args = new ChannelMaskEventArgs();
                    var field = mask.Parent.Field;
                    args.Type = mask.Index < field.GetMasks(mask.Parent.Index).Length - 1 ? ChannelMaskEventArgs.ChannelMaskEventType.Insert : ChannelMaskEventArgs.ChannelMaskEventType.Add;
                    args.ChannelIndex = mask.Parent.Index;
                    args.MaskIndex = mask.Index;
                    ChannelMaskAdded(this, args);
                }

                foreach (var mask in e.OldMasks) {
                    var args = new ChannelMaskEventArgs();
                    args.Type = ChannelMaskEventArgs.ChannelMaskEventType.Delete;
                    args.ChannelIndex = mask.Parent.Index;
                    args.MaskIndex = e.OldMaskIndexes.First();
                    if (ChannelMaskRemoved != null) {
                        ChannelMaskRemoved(this, args);
                    }
                }

                OnChannelMixChanged();
                EndUpdate();
            }
        }

        /// <summary>
        /// Guarded by updating so a change raised during the update is not handled twice.
        /// </summary>
        private void HandleGalleryActiveFovChanged(object sender, IndexChangedEventArgs e) {
            if (updating) {
                return;
            }
            updating = true;

            BeginUpdate();
            try {
                var field = ActiveFov;
                // An active channel past the new field's channel count moves to the last channel:
                // a field with 4 channels and active index 5 switches to 3.
                if (field != null && ActiveChannelIndex >= field.Channels.Count) {
                    Gallery.SetChannel(field.Channels.Count - 1);
                }

                this.UpdateActive();
                this.OnActiveFovChanged(e);
            } finally {
                EndUpdate(true);
                updating = false;
            }
        }

        private void HandleMousePreviewUpdate(object sender, MouseEventArgs e) {
            MainForm.Instance.SVCellObjectExplorer.UpdatePreview(sender);
        }

        protected virtual void OnViewModeChanged(ViewMode viewMode) {
            if (this.ViewModeChanged != null) {
                this.ViewModeChanged(this, new EventArg<ViewMode>(viewMode));
            }
        }

        /// <summary>
        /// ActiveFovChanged is not raised when there is no active field.
        /// </summary>
        private void OnActiveFovChanged(IndexChangedEventArgs e) {
            if (ActiveFov == null) {
                return;
            }

            if (this.ActiveFovChanged != null) {
                this.ActiveFovChanged(this, e);
            }
        }

        protected virtual void OnPreviewViewModeChanged(ViewMode viewMode) {
            if (this.PreviewViewModeChanged != null) {
                this.PreviewViewModeChanged(this, new EventArg<ViewMode>(viewMode));
            }
        }

        /// <summary>
        /// Caches the active field's timestamps for TValue, then rebuilds tabs and bars.
        /// </summary>
        private void UpdateActive() {
            this.timestamps = DataManager.Instance.GetTimeStamps(ActiveFov, null);
            this.UpdateTabs();
            this.UpdateAnimBars();
        }

        public void UpdateTrackDataVolumeRenderer() {
            if (this.VolumeRenderer != null) {
                this.VolumeRenderer.UpdateTrackDataProtected();
            }
        }

        public IGalleryTool SetActiveTool<T>(bool active) where T : class, IGalleryTool {
            return Gallery.SetActiveTool<T>(active);
        }

        public void ZoomIn() {
            this.ViewModel.ZoomIn();
        }

        public void ZoomOut() {
            this.ViewModel.ZoomOut();
        }

        #region Helpers

        /// <summary>
        /// Hooking up first unhooks, so calling it twice for the same view model never leaves
        /// double subscriptions.
        /// </summary>
        void monitorProperties(FieldViewerViewModel viewModel, bool hookUp) {
            if (hookUp) {
                monitorProperties(viewModel, false);
                viewModel.FieldSource.PropertyChanged += FieldSource_PropertyChanged;
                viewModel.PropertyChanged += viewModel_PropertyChanged;
            } else {
                viewModel.FieldSource.PropertyChanged -= FieldSource_PropertyChanged;
                viewModel.PropertyChanged -= viewModel_PropertyChanged;
            }
        }

        #endregion

        internal void SetMapping(int channel, IntensityMap intensityMap, bool forceOn) {
            // Applies the mapping to every selected field.
            this.Model.SetMapping(Gallery.SelectedFovIndexes, channel, intensityMap, forceOn);
        }

        /// <summary>
        /// Clears mappings for the selected fields and turns equalization off; the view model
        /// receives this as a callback.
        /// </summary>
        internal void ClearMappings() {
            this.Model.ClearMappings(Gallery.SelectedFovIndexes);
            this.Model.EqEnabled = false;
        }

        [Spec(48)]
        private void HandleLutToggled() {
            try {
                if( ViewModel.IsLutOn ) {
                    IntensityMap[] maps = this.Model.GetMappings(Gallery.ActiveFovIndex, false);
                    if (maps == null)
                        return;

                    for (int i = 0; i < maps.Length; ++i) {
                        DXViewer.SetMapping(i, maps[i]);
                        if (VolumeRenderer != null) {
                            VolumeRenderer.SetMapping(i, maps[i]);
                        }
                    }
               } else {
                    DXViewer.ClearMappings();
                    if (VolumeRenderer != null) {
                        VolumeRenderer.ClearMappings();
                    }
                }
            } catch {
            }
        }

        /// <summary>
        /// Only changes for the active field, or -1 for all fields, are copied to the renderers;
        /// exceptions are swallowed.
        /// </summary>
        private void HandleModelEqChanged(DisplayModel model, int fov, int chan) {
            try {
                if (fov != Gallery.ActiveFovIndex && fov != -1) {
                    return;
                }

                IntensityMap intensityMap = model.GetMapping(Gallery.ActiveFovIndex, chan, false);
                DXViewer.SetMapping(chan, intensityMap);
                if (VolumeRenderer != null) {
                    VolumeRenderer.SetMapping(chan, intensityMap);
                }
            } catch {
            }
        }

        /// <summary>
        /// Returns 1, 2, 3, 4, 5, 0, 1 ... on successive calls.
        /// </summary>
        public int GetBackgroundTilePosition() {
            ticker += 1;
            ticker = ticker % 6;
            return this.ticker;
        }

        /// <summary>
        /// Each ID is looked up as a feature, then as a volume object. With clearAll the tree's
        /// selection is replaced; otherwise new objects come first, followed by the previous
        /// selection, with no duplicate removal: 2 new plus 3 existing gives 5.
        /// </summary>
        private void HandleAddSelectedSampleIDs(bool clearAll, int[] sampleIDsToAdd) {
            IModel[] features = new IModel[sampleIDsToAdd.Length];
            for (int i = 0; i < sampleIDsToAdd.Length; ++i) {
                features[i] = DataManager.Instance.GetFeatureObject(sampleIDsToAdd[i]);
                if (features[i] == null) {
                    features[i] = (IModel)DataManager.Instance.GetObject<VolumeObject>(sampleIDsToAdd[i]);
                }
            }
            if (clearAll) {
                MainForm.Instance.SVCellObjectExplorer.OthersTreeView.SelectedObjects = features;
            } else {
                IModel[] features2 = MainForm.Instance.SVCellObjectExplorer.OthersTreeView.SelectedObjects;
                IModel[] featuresSummed = new IModel[features.Length + features2.Length];
                for (int i = 0; i < features.Length; ++i) {
                    featuresSummed[i] = features[i];
                }
                for (int i = 0; i < features2.Length; ++i) {
                    featuresSummed[i + features.Length] = features2[i];
                }
                MainForm.Instance.SVCellObjectExplorer.OthersTreeView.SelectedObjects = featuresSummed;
            }
        }

        #region BatchUpdate

        /// <summary>
        /// Setting true suspends painting only from a counter of zero on a visible control with a
        /// handle. Setting false resets the counter fully to 0, whatever the nesting, and
        /// refreshes. Unlike BeginUpdate, it does not touch the gallery.
        /// </summary>
        protected bool PaintSuspended {
            get {
                return suspend > 0;
            }
            set {

                if (value && suspend == 0 && IsHandleCreated && Visible) {
                    suspend++;

                    suspendRegion = System.Drawing.Rectangle.Union(suspendRegion, Bounds);

                    FormsUtil.AllowPaint(this, false);
                } else if (!value && suspend != 0) {
                    this.suspend = 0;
                    FormsUtil.AllowPaint(this, true);
                    FormsUtil.Refresh(this);
                }
            }
        }

        /// <summary>
        /// Counter of how many times Begin Update has been called.
        /// </summary>
        [Browsable(false)]
        public int Updating {
            get {
                return this.suspend;
            }
        }

        /// <summary>
        /// An external object may begin a batch update directly, taking responsibility for ending it.
        /// It is the responsibility of clients to call EndUpdate exactly once for each call to BeginUpdate.
        /// </summary>
        public void BeginUpdate() {
            // A hidden control or one without a handle changes nothing, and the matching EndUpdate
            // then finds the counter at zero and returns false. Only the first nested call
            // disables painting; each call also opens a gallery batch.
            if (IsHandleCreated && Visible) {
                suspendRegion = (suspendRegion.IsEmpty) ? Bounds : System.Drawing.Rectangle.Union(suspendRegion, Bounds);
                if (suspend++ == 0) {
                    FormsUtil.AllowPaint(this, false);
                }
                if (Gallery != null) {
                    Gallery.BeginUpdate();
                }
            }
        }

        /// <summary>
        /// End batch update with update.
        /// </summary>
        /// <returns>True if the client need to update after EndUpdate not called with update option.  (i.e. will clients override flags be lost if I call this method?)</returns>
        public bool EndUpdate() {
            // Same as EndUpdate(true).
            return EndUpdate(true);
        }

        /// <summary>
        /// End batch update with update.
        /// </summary>
        /// <returns>True if the client need to update after EndUpdate not called with update option.  (i.e. will clients override flags be lost if I call this method?)</returns>
        public bool EndUpdate(bool update) {
            // Returns true only for the call that closes the outermost batch: Begin, Begin, End
            // gives false, and the next End gives true.
            if (suspend != 0) {
                if (Gallery != null) {
                    Gallery.EndUpdate(update);
                }

                if (--suspend == 0) {
                    // Restore drawing and refresh only the invalid area.
                    FormsUtil.AllowPaint(this, true);

                    if (this.Parent != null) {
                        // The parent is invalidated over the collected region plus current bounds;
                        // update additionally forces an immediate paint. Without a parent the
                        // control refreshes itself.
                        this.Parent.Invalidate(suspendRegion.IsEmpty ? Bounds : System.Drawing.Rectangle.Union(suspendRegion, Bounds), true);
                        if (update) {
                            this.Parent.Update();
                        }
                    } else {
                        this.Refresh();
                    }
                    this.suspendRegion = System.Drawing.Rectangle.Empty;

                    return true;
                }
            }
            return false;
        }

        #endregion	// BatchUpdate

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Both strips are always created and hooked. When OldTabs is false, the constructor
        /// removes them from the layout panel, and the WPF bars in channelBarHost and maskBarHost
        /// are shown instead.
        /// </summary>
        protected ValbeVio.MainGUI.DotNetBar.TabStripEx chanTabStrip;
        protected ValbeVio.MainGUI.DotNetBar.TabStripEx maskTabStrip;
        protected TalridorAnimationBar mAnimationBar;
        protected TalridorAnimationBar tAnimationBar;
        protected TalridorAnimationBar zAnimationBar;
        private System.Windows.Forms.TableLayoutPanel animPanel;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Panel chanTabStripPanel;
        private System.Windows.Forms.TableLayoutPanel maskTabStripPanel;
        private ValbeVio.MainGUI.Controls.ZoomToolbarControl zoomToolbarControl1;
        private System.Windows.Forms.Button btnMinimap;
        private System.Windows.Forms.ToolTip toolTips;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Integration.ElementHost channelBarHost;
        private System.Windows.Forms.Integration.ElementHost maskBarHost;

        /// <summary>
        /// Builds the layout: the T, Z and M bars in rows 0 to 2 of a hidden animation panel; a
        /// bottom panel holding that panel and a table with the channel bar host and channel strip;
        /// and a top panel with the minimap button and mask bar host.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FieldViewer));
            this.animPanel = new System.Windows.Forms.TableLayoutPanel();
            this.tAnimationBar = new TalridorAnimationBar();
            this.zAnimationBar = new TalridorAnimationBar();
            this.mAnimationBar = new TalridorAnimationBar();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.chanTabStripPanel = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.channelBarHost = new System.Windows.Forms.Integration.ElementHost();
            this.maskBarHost = new System.Windows.Forms.Integration.ElementHost();
            this.chanTabStrip = new ValbeVio.MainGUI.DotNetBar.TabStripEx();
            this.maskTabStripPanel = new System.Windows.Forms.TableLayoutPanel();
            this.maskTabStrip = new ValbeVio.MainGUI.DotNetBar.TabStripEx();
            this.btnMinimap = new System.Windows.Forms.Button();
            this.toolTips = new System.Windows.Forms.ToolTip(this.components);
            this.zoomToolbarControl1 = new ValbeVio.MainGUI.Controls.ZoomToolbarControl();
            this.animPanel.SuspendLayout();
            this.chanTabStripPanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.maskTabStripPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // animPanel
            // 
            this.animPanel.AutoSize = true;
            this.animPanel.ColumnCount = 1;
            this.animPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.animPanel.Controls.Add(this.tAnimationBar, 0, 0);
            this.animPanel.Controls.Add(this.zAnimationBar, 0, 1);
            this.animPanel.Controls.Add(this.mAnimationBar, 0, 2);
            this.animPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.animPanel.Location = new System.Drawing.Point(0, 0);
            this.animPanel.Name = "animPanel";
            this.animPanel.RowCount = 3;
            this.animPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.animPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.animPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.animPanel.Size = new System.Drawing.Size(519, 63);
            this.animPanel.TabIndex = 0;
            this.animPanel.Visible = false;
            // 
            // tAnimationBar
            // 
            this.tAnimationBar.AllowDrop = true;
            this.tAnimationBar.Dimension = DravoNia.Imaging.FrameDims.T;
            this.tAnimationBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.tAnimationBar.Fps = 10D;
            this.tAnimationBar.FpsRealtimeValue = 0D;
            this.tAnimationBar.FrameCount = 1;
            this.tAnimationBar.Location = new System.Drawing.Point(3, 3);
            this.tAnimationBar.Name = "tAnimationBar";
            this.tAnimationBar.NavOptionsContextMenu = null;
            this.tAnimationBar.Size = new System.Drawing.Size(513, 15);
            this.tAnimationBar.TabIndex = 0;
            this.tAnimationBar.Text = "tAnimationBar";
            // 
            // zAnimationBar
            // 
            this.zAnimationBar.AllowDrop = true;
            this.zAnimationBar.Dimension = DravoNia.Imaging.FrameDims.Z;
            this.zAnimationBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.zAnimationBar.Fps = 10D;
            this.zAnimationBar.FpsRealtimeValue = 0D;
            this.zAnimationBar.FrameCount = 1;
            this.zAnimationBar.Location = new System.Drawing.Point(3, 24);
            this.zAnimationBar.Name = "zAnimationBar";
            this.zAnimationBar.NavOptionsContextMenu = null;
            this.zAnimationBar.Size = new System.Drawing.Size(513, 15);
            this.zAnimationBar.TabIndex = 1;
            this.zAnimationBar.Text = "zAnimationBar";
            // 
            // mAnimationBar
            // 
            this.mAnimationBar.AllowDrop = true;
            this.mAnimationBar.Dimension = DravoNia.Imaging.FrameDims.M;
            this.mAnimationBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.mAnimationBar.Fps = 10D;
            this.mAnimationBar.FpsRealtimeValue = 0D;
            this.mAnimationBar.FrameCount = 1;
            this.mAnimationBar.Location = new System.Drawing.Point(3, 45);
            this.mAnimationBar.Name = "mAnimationBar";
            this.mAnimationBar.NavOptionsContextMenu = null;
            this.mAnimationBar.Size = new System.Drawing.Size(513, 15);
            this.mAnimationBar.TabIndex = 2;
            this.mAnimationBar.Text = "mAnimationBar";
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "unchecked");
            this.imageList1.Images.SetKeyName(1, "checked");
            this.imageList1.Images.SetKeyName(2, "expandedUnchecked");
            this.imageList1.Images.SetKeyName(3, "expandedChecked");
            this.imageList1.Images.SetKeyName(4, "crossout");
            // 
            // chanTabStripPanel
            // 
            this.chanTabStripPanel.AutoSize = true;
            this.chanTabStripPanel.Controls.Add(this.tableLayoutPanel1);
            this.chanTabStripPanel.Controls.Add(this.animPanel);
            this.chanTabStripPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.chanTabStripPanel.Location = new System.Drawing.Point(0, 333);
            this.chanTabStripPanel.Name = "chanTabStripPanel";
            this.chanTabStripPanel.Size = new System.Drawing.Size(519, 88);
            this.chanTabStripPanel.TabIndex = 0;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.channelBarHost, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.chanTabStrip, 0, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 63);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(618, 38);
            this.tableLayoutPanel1.TabIndex = 7;
            // 
            // channelBarHost
            // 
            this.channelBarHost.Child = null;
            this.channelBarHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.channelBarHost.Location = new System.Drawing.Point(3, 34);
            this.channelBarHost.Margin = new System.Windows.Forms.Padding(0, 0, 0, 10);
            this.channelBarHost.MinimumSize = new System.Drawing.Size(1, 30);
            this.channelBarHost.Name = "channelTabHost";
            this.channelBarHost.Size = new System.Drawing.Size(1, 1);
            this.channelBarHost.TabIndex = 0;
            this.channelBarHost.Text = "elementHost1";
            // 
            // chanTabStrip
            // 
            this.chanTabStrip.AllowDrag = true;
            this.chanTabStrip.AutoHideSystemBox = true;
            this.chanTabStrip.CanReorderTabs = false;
            this.chanTabStrip.CloseButtonVisible = false;
            // 
            // 
            // 
            this.chanTabStrip.ColorScheme.TabBackground = System.Drawing.SystemColors.ControlLight;
            this.chanTabStrip.ColorScheme.TabItemBackground = System.Drawing.SystemColors.Highlight;
            this.chanTabStrip.ColorScheme.TabItemBackground2 = System.Drawing.Color.White;
            this.chanTabStrip.ColorScheme.TabItemBorder = System.Drawing.SystemColors.ControlDark;
            this.chanTabStrip.ColorScheme.TabItemBorderDark = System.Drawing.SystemColors.ControlDarkDark;
            this.chanTabStrip.ColorScheme.TabItemBorderLight = System.Drawing.SystemColors.ControlLight;
            this.chanTabStrip.ColorScheme.TabItemHotBackground = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(247)))), ((int)(((byte)(222)))));
            this.chanTabStrip.ColorScheme.TabItemHotBackground2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(207)))), ((int)(((byte)(139)))));
            this.chanTabStrip.ColorScheme.TabItemSelectedBackground = System.Drawing.SystemColors.ControlLightLight;
            this.chanTabStrip.ColorScheme.TabItemSelectedBackground2 = System.Drawing.SystemColors.Control;
            this.chanTabStrip.ColorScheme.TabItemSelectedBorder = System.Drawing.SystemColors.ControlDark;
            this.chanTabStrip.ColorScheme.TabPanelBackground = System.Drawing.SystemColors.ControlLight;
            this.chanTabStrip.ColorScheme.TabPanelBackground2 = System.Drawing.SystemColors.ControlLight;
            this.chanTabStrip.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chanTabStrip.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.chanTabStrip.ImageList = this.imageList1;
            this.chanTabStrip.Location = new System.Drawing.Point(3, 3);
            this.chanTabStrip.Name = "chanTabStrip";
            this.chanTabStrip.RenameTabItemOnDblClick = true;
            this.chanTabStrip.SelectedChanTabIndex = -1;
            this.chanTabStrip.SelectedTab = null;
            this.chanTabStrip.SelectedTabFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.chanTabStrip.ShowTabItemCheckbox = false;
            this.chanTabStrip.Size = new System.Drawing.Size(612, 25);
            this.chanTabStrip.Style = DevComponents.DotNetBar.eTabStripStyle.Office2007Document;
            this.chanTabStrip.TabIndex = 2;
            this.chanTabStrip.TabLayoutType = DevComponents.DotNetBar.eTabLayoutType.FixedWithNavigationBox;
            this.chanTabStrip.Text = "Channels";
            // 
            // maskTabStripPanel
            // 
            this.maskTabStripPanel.AutoSize = true;
            this.maskTabStripPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.maskTabStripPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.maskTabStripPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.maskTabStripPanel.Controls.Add(this.maskBarHost, 1, 0);
            this.maskTabStripPanel.Controls.Add(this.btnMinimap, 0, 0);
            this.maskTabStripPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.maskTabStripPanel.Location = new System.Drawing.Point(0, 0);
            this.maskTabStripPanel.Margin = new System.Windows.Forms.Padding(0);
            this.maskTabStripPanel.Name = "maskTabStripPanel";
            this.maskTabStripPanel.TabIndex = 6;
            // 
            // maskBarHost
            // 
            this.maskBarHost.Child = null;
            this.maskBarHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.maskBarHost.Location = new System.Drawing.Point(3, 34);
            this.maskBarHost.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.maskBarHost.MinimumSize = new System.Drawing.Size(100, 30);
            this.maskBarHost.Name = "maskBarHost";
            this.maskBarHost.Size = new System.Drawing.Size(1, 1);
            this.maskBarHost.TabIndex = 0;
            this.maskBarHost.Text = "";
            // 
            // maskTabStrip
            // 
            this.maskTabStrip.AllowDrag = true;
            this.maskTabStrip.AutoHideSystemBox = true;
            this.maskTabStrip.CanReorderTabs = false;
            this.maskTabStrip.CloseButtonVisible = false;
            // 
            // 
            // 
            this.maskTabStrip.ColorScheme.TabBackground = System.Drawing.SystemColors.ControlLight;
            this.maskTabStrip.ColorScheme.TabItemBackground = System.Drawing.SystemColors.Highlight;
            this.maskTabStrip.ColorScheme.TabItemBackground2 = System.Drawing.Color.White;
            this.maskTabStrip.ColorScheme.TabItemBorder = System.Drawing.SystemColors.ControlDark;
            this.maskTabStrip.ColorScheme.TabItemHotBackground = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(247)))), ((int)(((byte)(222)))));
            this.maskTabStrip.ColorScheme.TabItemHotBackground2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(207)))), ((int)(((byte)(139)))));
            this.maskTabStrip.ColorScheme.TabItemSelectedBackground = System.Drawing.SystemColors.ControlLightLight;
            this.maskTabStrip.ColorScheme.TabItemSelectedBackground2 = System.Drawing.SystemColors.Control;
            this.maskTabStrip.ColorScheme.TabItemSelectedBorder = System.Drawing.SystemColors.ControlDark;
            this.maskTabStrip.ColorScheme.TabItemSelectedBorderDark = System.Drawing.SystemColors.ControlDarkDark;
            this.maskTabStrip.ColorScheme.TabItemSelectedBorderLight = System.Drawing.SystemColors.ControlLight;
            this.maskTabStrip.ColorScheme.TabPanelBackground = System.Drawing.SystemColors.ControlLight;
            this.maskTabStrip.ColorScheme.TabPanelBackground2 = System.Drawing.SystemColors.ControlLight;
            this.maskTabStrip.Dock = System.Windows.Forms.DockStyle.Top;
            this.maskTabStrip.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.maskTabStrip.ImageList = this.imageList1;
            this.maskTabStrip.Location = new System.Drawing.Point(25, 0);
            this.maskTabStrip.Name = "maskTabStrip";
            this.maskTabStrip.RenameTabItemOnDblClick = true;
            this.maskTabStrip.SelectedChanTabIndex = -1;
            this.maskTabStrip.SelectedTab = null;
            this.maskTabStrip.SelectedTabFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.maskTabStrip.ShowTabItemCheckbox = false;
            this.maskTabStrip.Size = new System.Drawing.Size(494, 25);
            this.maskTabStrip.Style = DevComponents.DotNetBar.eTabStripStyle.Office2007Document;
            this.maskTabStrip.TabAlignment = DevComponents.DotNetBar.eTabStripAlignment.Bottom;
            this.maskTabStrip.TabIndex = 3;
            this.maskTabStrip.TabLayoutType = DevComponents.DotNetBar.eTabLayoutType.FixedWithNavigationBox;
            this.maskTabStrip.Text = "Masks";
            // 
            // btnMinimap
            // 
            this.btnMinimap.BackgroundImage = global::ValbeVio.MainGUI.Properties.Resources.MiniMapOn;
            this.btnMinimap.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnMinimap.Dock = System.Windows.Forms.DockStyle.Left;
            this.btnMinimap.Location = new System.Drawing.Point(0, 0);
            this.btnMinimap.Name = "btnMinimap";
            this.btnMinimap.Size = new System.Drawing.Size(25, 25);
            this.btnMinimap.TabIndex = 4;
            this.btnMinimap.UseVisualStyleBackColor = true;
            // 
            // zoomToolbarControl1
            // 
            this.zoomToolbarControl1.AutoSize = true;
            this.zoomToolbarControl1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.zoomToolbarControl1.Location = new System.Drawing.Point(316, 3);
            this.zoomToolbarControl1.Name = "zoomToolbarControl1";
            this.zoomToolbarControl1.Size = new System.Drawing.Size(200, 26);
            this.zoomToolbarControl1.TabIndex = 0;
            // 
            // FieldViewer
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.maskTabStripPanel);
            this.Controls.Add(this.chanTabStripPanel);
            this.Name = "FieldViewer";
            this.Size = new System.Drawing.Size(519, 421);
            this.animPanel.ResumeLayout(false);
            this.chanTabStripPanel.ResumeLayout(false);
            this.chanTabStripPanel.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.maskTabStripPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #region Time & Z-Related Properties

        /// <summary>
        /// Timestamps of the active field, reloaded by UpdateActive and read by TValue.
        /// </summary>
        private double[] timestamps;
        /// <summary>
        /// Cached by AllTimestampsRange on first read.
        /// </summary>
        private Range<double> allTimestampsRange;
        /// <summary>
        /// The last Z and T applied by SetZTCore.
        /// </summary>
        private int z;
        private int t;
        private IFrameCursor guide;
        /// <summary>
        /// Set just before this viewer's own bar writes the recipe range, so
        /// HandleRecipeApplyRangeChanged skips the resulting event once instead of pushing the
        /// range back into the bars.
        /// </summary>
        private bool ignoreNextRecipeApplyRangeSettingChange;
        /// <summary>
        /// True while UpdateAnimBars writes the bars, so their range-changed handlers do not write
        /// back to the recipe range.
        /// </summary>
        private bool isUpdating;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IFrameCursor Guide {
            [System.Diagnostics.DebuggerStepThrough]
            get { return this.guide; }
            set {
                // When replacing a cursor this viewer owns, the old one is disposed and the bars,
                // model and current view are registered on the new one. Otherwise the value is
                // just stored.
                if (this.guide != null && this.guide.Owner == this && value != this.guide) {
                    this.guide.Dispose();
                    value.Add(ZBar, SyncPriority.Max);
                    value.Add(TBar, SyncPriority.Max);
                    value.Add(MBar, SyncPriority.Max);
                    value.Add(this.Model, SyncPriority.Min);
                    value.Add(this.GetCurrentView(), SyncPriority.Min);
                }
                this.guide = value;
            }
        }

        #region Anim Bars

        [Browsable(false)]
        public TalridorAnimationBar TBar {
            get {
                return tAnimationBar;
            }
        }

        [Browsable(false)]
        public TalridorAnimationBar ZBar {
            get {
                return zAnimationBar;
            }
        }

        [Browsable(false)]
        public TalridorAnimationBar MBar {
            get {
                return mAnimationBar;
            }
        }

        [Browsable(false)]
        public bool ShowMBar {
            get {
                return this.animPanel.Controls.Contains(this.mAnimationBar);
            }
            // Showing adds the bar back to its row in the animation panel; hiding removes it.
            // Layout is suspended around the change.
            set {
                this.SuspendLayout();
                if (value && this.mAnimationBar != null) {
                    this.animPanel.Controls.Add(this.mAnimationBar, 0, 2);
                } else if (this.animPanel.Controls.Contains(this.mAnimationBar)) {
                    this.animPanel.Controls.Remove(this.mAnimationBar);
                }
                this.mAnimationBar.Visible = value;
                this.ResumeLayout();
            }
        }

        [Spec(35)]
        [Browsable(false)]
        public bool ShowTBar {
            get {
                return this.animPanel.Controls.Contains(this.tAnimationBar);
            }
            // Same add-or-remove rule for the T bar in row 0.
            set {
                this.SuspendLayout();
                if (value && this.tAnimationBar != null) {
                    this.animPanel.Controls.Add(this.tAnimationBar, 0, 0);
                } else if (this.animPanel.Controls.Contains(this.tAnimationBar)) {
                    this.animPanel.Controls.Remove(this.tAnimationBar);
                }
                this.tAnimationBar.Visible = value;
                this.ResumeLayout();
            }
        }

        [Spec(35)]
        [Browsable(false)]
        public bool ShowZBar {
            get {
                return this.animPanel.Controls.Contains(this.zAnimationBar);
            }
            // Same add-or-remove rule for the Z bar in row 1.
            set {
                this.SuspendLayout();
                if (value && this.zAnimationBar != null) {
                    this.animPanel.Controls.Add(this.zAnimationBar, 0, 1);
                } else if (this.animPanel.Controls.Contains(this.zAnimationBar)) {
                    this.animPanel.Controls.Remove(this.zAnimationBar);
                }
                this.zAnimationBar.Visible = value;
                this.ResumeLayout();
            }
        }

        #endregion

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int T {
            [System.Diagnostics.DebuggerStepThrough]
            get { return t; }
            // Keeps the current Z from the frame cursor when there is one, and goes through SetZT.
            set {
                SetZT(this.guide != null ? this.guide.Z : this.z, value);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int Z {
            [System.Diagnostics.DebuggerStepThrough]
            get { return z; }
            // Keeps the current T from the frame cursor when there is one, and goes through SetZT.
            set {
                SetZT(value, this.guide != null ? this.guide.T : this.t);
            }
        }

        [Browsable(false)]
        public Range<double> AllTimestampsRange {
            // Takes the minimum and maximum timestamp across all fields on first read and caches
            // them. Fields with timestamps 0 to 10 and 5 to 20 give 0 to 20; with no timestamps at
            // all, both ends are NaN.
            get {
                if (this.allTimestampsRange == null) {
                    double min = double.NaN;
                    double max = double.NaN;
                    if (FList != null && FList.Fields != null && FList.Fields.Count > 0) {
                        double[] t;
                        Statistics s;
                        foreach (var fov in FList.Fields) {
                            t = DataManager.Instance.GetTimeStamps(fov, null);
                            if (!ArrayUtil.IsNullOrEmpty(t)) {
                                s = new Statistics(t, true);
                                if (double.IsNaN(min) || s.Min < min) {
                                    min = s.Min;
                                }
                                if (double.IsNaN(max) || s.Max > max) {
                                    max = s.Max;
                                }
                            }
                        }
                    }
                    this.allTimestampsRange = new Range<double>(min, max);
                }

                return this.allTimestampsRange;
            }
        }

        [Browsable(false)]
        public double[] Timestamps {
            get {
                return this.timestamps;
            }
        }

        [Browsable(false)]
        public double TValue {
            get {
                // For T from 1 to timestamps.Length - 1 returns that frame's timestamp; otherwise,
                // including T = 0, it returns T itself.
                if (this.timestamps != null && T > 0 && T < this.timestamps.Length) {
                    return this.timestamps[T];
                }

                return T;
            }
        }

        [Browsable(false)]
        public int TFps {
            get {
                // Rounds the bar's frame rate up, so 9.2 fps reports 10.
                return (int)Math.Ceiling(this.tAnimationBar.Fps);
            }
        }

        [Browsable(false)]
        public int ZFps {
            get {
                return (int)Math.Ceiling(this.zAnimationBar.Fps);
            }
        }

        [Browsable(false)]
        public int MFps {
            get {
                return (int)Math.Ceiling(this.mAnimationBar.Fps);
            }
        }

        #endregion

        /// <summary>
        /// Default, Comic, DX and VR all use the gallery; Volume uses the volume renderer, which is
        /// null until Volume mode is first entered.
        /// </summary>
        private IFrameSynced GetCurrentView() {
            IFrameSynced current = null;
            switch (this.CurrentViewMode) {
                case ViewMode.Default:
                    current = this.Gallery;
                    break;
                case ViewMode.Comic:
                    current = this.Gallery;
                    break;
                case ViewMode.DX:
                    current = this.Gallery;
                    break;
                case ViewMode.VR:
                    current = this.Gallery;
                    break;
                case ViewMode.Volume:
                    current = this.VolumeRenderer;
                    break;
                case ViewMode.MultiPanel:
                    current = this.MultiPort;
                    break;
            }
            return current;
        }

        /// <summary>
        /// Creates the frame cursor once, sets up each bar's frame count and visibility from the
        /// field's extent, registers bars, model and current view with the cursor, and subscribes
        /// to recipe range changes.
        /// </summary>
        private void InitZtControl() {
            int span;
            int depth;

            if (this.guide == null) {
                this.guide = new FrameCursor(this);
                this.guide.Add(this, default(SyncPriority));
            }

            Field field = this.ActiveFov;

            if (this.tAnimationBar != null) {
                this.tAnimationBar.BeginUpdate();

                span = this.MaxSpan;
                if (span > 1) {
                    this.tAnimationBar.FrameCount = span;
                    this.tAnimationBar.FramePosition = this.T;

                    // Only a hidden viewer sets the realtime rate: a T resolution of 100 ms gives
                    // 1/100 = 0.01. A field tagged "FPS" uses that rate; otherwise realtime mode
                    // is turned on.
                    if (!this.Visible && field != null && field.BaseRes.TUnit != TimeUnit.None) {
                        this.tAnimationBar.FpsRealtimeValue = (float)(1.0 / FourRes.Convert(field.BaseRes.TRes, field.BaseRes.TUnit, TimeUnit.Millisecond));
                        if (field.Tags.Contains("FPS")) {
                            this.tAnimationBar.Fps = (float)field.FPS;
                        } else {
                            this.tAnimationBar.FpsRealtimeMode = true;
                        }
                    }

                    this.tAnimationBar.Enabled = true;
                    this.tAnimationBar.Visible = true;
                    this.animPanel.Visible = true;

                    this.animPanel.RowStyles[0].Height = 100f;
                } else {
                    this.tAnimationBar.FrameCount = 1;
                    this.tAnimationBar.FramePosition = 0;
                    this.tAnimationBar.Enabled = false;
                    this.tAnimationBar.Visible = false;

                    this.animPanel.RowStyles[0].Height = 0f;
                }

                this.guide.Add(this.tAnimationBar, SyncPriority.Max);

                this.tAnimationBar.EndUpdate();
                // Each call adds another handler. A user selection on the T bar becomes the recipe
                // apply range's T part, keeping its Z part.
                this.tAnimationBar.SelectedRangeChanged += (object sender, EventArgs e) =>
                    {
                        if (this.isUpdating)
                            return;

                        this.ignoreNextRecipeApplyRangeSettingChange = true;

                        ApplicationStateModel.RecipeApplyRange = 
                            new DravoNia.Imaging.ZTRange(
                                ApplicationStateModel.RecipeApplyRange.Z,
                                this.tAnimationBar.SelectedRange);
                    };
            }

            depth = this.MaxDepth;
            // A "ZHOME" tag below the maximum depth is used as home; otherwise home is the
            // midpoint of the depth. The cursor's Z starts at home, and never below 0.
            if (field != null && field.Tags.Contains("ZHOME")) {
                int tag = (int)field.Tags["ZHOME"];
                this.guide.ZHome = tag < this.MaxDepth ? tag : FrameCursor.GetMidpoint(depth);
            } else {
                this.guide.ZHome = FrameCursor.GetMidpoint(depth);
            }
            this.guide.Z = Math.Max(this.guide.ZHome, 0);

            if (this.zAnimationBar != null) {
                this.zAnimationBar.BeginUpdate();

                if (depth > 1) {
                    this.zAnimationBar.FrameCount = depth;
                    this.zAnimationBar.FramePosition = this.Z;
                    this.zAnimationBar.Enabled = true;
                    this.zAnimationBar.Visible = true;

                    this.animPanel.RowStyles[1].Height = 100f;
                } else {
                    this.zAnimationBar.FrameCount = 1;
                    this.zAnimationBar.FramePosition = 0;
                    this.zAnimationBar.Enabled = false;
                    this.zAnimationBar.Visible = false;

                    this.animPanel.RowStyles[1].Height = 0f;
                }

                this.guide.Add(this.zAnimationBar, SyncPriority.Max);

                this.zAnimationBar.EndUpdate();
                // Mirrors the T bar handler: the Z selection replaces the recipe range's Z part.
                this.zAnimationBar.SelectedRangeChanged += (object sender, EventArgs e) =>
                {
                    if (this.isUpdating)
                        return;

                    this.ignoreNextRecipeApplyRangeSettingChange = true;

                    ApplicationStateModel.RecipeApplyRange =
                        new DravoNia.Imaging.ZTRange(
                            this.zAnimationBar.SelectedRange,
                            ApplicationStateModel.RecipeApplyRange.T);
                };
            }

            if (this.mAnimationBar != null) {
                this.mAnimationBar.BeginUpdate();

                int itemCount = this.Gallery.ItemCount;
                if (itemCount > 1) {
                    this.mAnimationBar.FrameCount = itemCount;
                    this.mAnimationBar.FramePosition = (Gallery.ActiveFovIndex);
                    // Removing before adding keeps one pending idle handler.
                    Application.Idle -= HandleIdleAfterMBarInit;
                    Application.Idle += HandleIdleAfterMBarInit;

                    this.mAnimationBar.Enabled = true;
                    this.mAnimationBar.Visible = true;
                    this.animPanel.RowStyles[2].Height = 100f;
                } else {
                    this.mAnimationBar.FrameCount = 1;
                    this.mAnimationBar.FramePosition = 0;
                    this.mAnimationBar.Enabled = false;
                    this.mAnimationBar.Visible = false;

                    this.animPanel.RowStyles[2].Height = 0f;
                }

                this.guide.Add(this.mAnimationBar, SyncPriority.Max);

                this.mAnimationBar.EndUpdate();
            }

            this.guide.Add(this.Model, SyncPriority.Min);
            this.guide.Add(this.GetCurrentView(), SyncPriority.Min);

            // Unsubscribed first so repeated calls leave one subscription.
            ApplicationStateModel.RecipeApplyRangeChanged -= this.HandleRecipeApplyRangeChanged;
            ApplicationStateModel.RecipeApplyRangeChanged += this.HandleRecipeApplyRangeChanged;
        }

        private void HandleRecipeApplyRangeChanged() {
            // Skips the one change this viewer caused itself; any other change refreshes the bars.
            if (ignoreNextRecipeApplyRangeSettingChange) {
                ignoreNextRecipeApplyRangeSettingChange = false;
                return;
            }

            this.UpdateAnimBars();
        }

        /// <summary>
        /// Pushes the recipe apply range into the Z and T bars, then sizes and labels the bars from
        /// the selected fields and active field; isUpdating blocks the bars' write-back.
        /// </summary>
        [Spec(35)]
        public void UpdateAnimBars()
        {
            this.isUpdating = true;
            var range = ApplicationStateModel.RecipeApplyRange;
            zAnimationBar.SelectedRange = range.Z;
            tAnimationBar.SelectedRange = range.T;

            Field field = this.ActiveFov;
            if (field != null) {
                if (field.BaseRes.TUnit != TimeUnit.None) {
                    this.tAnimationBar.FpsRealtimeValue = (float)(1.0 / FourRes.Convert(field.BaseRes.TRes, field.BaseRes.TUnit, TimeUnit.Millisecond));
                }
                
                if (viewModel.SelectedFields.Count() > 0) {
                    // Frame counts are the largest span and depth among selected fields, so a bar
                    // covers the longest field.
                    this.tAnimationBar.FrameCount = viewModel.SelectedFields.Max(f => (int)f.Field.Extent.Span);
                    this.zAnimationBar.FrameCount = viewModel.SelectedFields.Max(f => (int)f.Field.Extent.Depth);
                }
                this.zAnimationBar.FixedFramePosition =
                    this.ActiveChannel != null && ActiveChannel.IsFixedZ ? this.guide.ZHome : -1;

                // Unit labels run from one step to the full extent: ZRes 0.5 with depth 11 gives
                // 0.5 to 5.
                this.zAnimationBar.SetUnits(field.BaseRes.ZRes, field.BaseRes.ZRes * (field.Extent.Depth - 1), field.BaseRes.AbbreviatedUnit(Axis.Z));
                this.tAnimationBar.SetUnits(field.BaseRes.TRes, field.BaseRes.TRes * (field.Extent.Span - 1), field.BaseRes.AbbreviatedUnit(Axis.T));

                this.zAnimationBar.Enabled = this.zAnimationBar.Visible = this.zAnimationBar.FrameCount > 1;
                this.tAnimationBar.Enabled = this.tAnimationBar.Visible = this.tAnimationBar.FrameCount > 1;
                this.mAnimationBar.Enabled = this.mAnimationBar.Visible = this.mAnimationBar.FrameCount > 1;

                if (SelectedFovsIndexes.Length > 0) {
                    UpdateMBarSelection(SelectedFovsIndexes.Min(), SelectedFovsIndexes.Max());
                }

                // The M bar follows the active field unless exactly Shift or exactly Control is
                // held.
                if (Keys.Shift != ModifierKeys && Keys.Control != ModifierKeys) {   // mAnimationBar makes this wrong.
                    this.mAnimationBar.FramePosition = (this.Gallery.ActiveFovIndex);
                }
            }
            this.isUpdating = false;
        }

        /// <summary>
        /// Runs once, on the first idle after the M bar is set up. With a single selected field, it
        /// selects the field at the M bar position, or the first field if that position is out of
        /// range.
        /// </summary>
        private void HandleIdleAfterMBarInit(object sender, EventArgs e) {
            Application.Idle -= HandleIdleAfterMBarInit;
            if (this.SelectedFovs.Count == 1 && this.FList.Fields.Count > 0) {
                this.SelectedFovs = new Field[] { this.FList.Fields[this.FList.Fields.Count > this.mAnimationBar.FramePosition ? this.mAnimationBar.FramePosition : 0] };
            }
        }

        /// <summary>
        /// Only user seeks are handled. An M change rebuilds channel tabs for the field at the
        /// cursor's M index and, when the M bar was clicked, selects that gallery item in the
        /// explorer; Z and T are applied afterward.
        /// </summary>
        void IFrameSynced.Sync(FrameDims dims, SeekContext context) {
            if (context != SeekContext.User) {
                return;
            }

            if ((dims & FrameDims.M) != 0) {
                if (MainForm.Instance != null) {
                    if (this.FList != null && this.FList.Fields.Count > this.guide.M) {
                        this.UpdateChannelTabStripWithFov(this.FList.Fields[this.guide.M]);
                    } 
                    if (mAnimationBar.IsMClicked) {
                        int mIndex = mAnimationBar.FramePosition;
                        if (mIndex >= 0 && mIndex < Gallery.ItemCount) {
                            MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.SelectedObject = Gallery.Items[mIndex];
                        }
                    }
                }
            }

            this.SetZTCore(this.guide.Z, this.guide.T);            
        }

        [Spec(36)]
        public void SetZT(int z, int t) {
            // With a frame cursor, the seek goes through it so every synced view follows; without
            // one it is applied here directly.
            if (this.guide != null) {
                this.guide.Set(z, t, this, SeekContext.User);
            } else {
                SetZTCore(z, t);
            }
        }

        private void SetZTCore(int z, int t) {
            // An unchanged position does nothing; otherwise it is stored and tab icons are
            // refreshed for the new frame.
            if (z == this.z && t == this.t) {
                return;
            } else {
                this.z = z;
                this.t = t;
            }

            this.UpdateTabIcons(this.chanTabStrip);
            this.UpdateTabIcons(this.maskTabStrip);
        }

		private void makeTBarContextMenu(TalridorAnimationBar tBar) {
			// Builds the T bar's menu, including the navigation options.
			makeAnimationBarContextMenu( tBar, true );
		}

		/// <summary>
		/// Builds the Z bar's menu, including the navigation options.
		/// </summary>
		private void makeZBarContextMenu( TalridorAnimationBar zBar ) {		// ZBar is normally off .. this makes its context menu ready
			makeAnimationBarContextMenu( zBar, true );
		}

		/// <summary>
		/// Nothing is built in VR mode. The keep and delete items are disabled while previewing.
		/// The real-time item is added to the navigation menu only for T.
		/// </summary>
		private void makeAnimationBarContextMenu( TalridorAnimationBar bar, bool makeNavOptionsMenu = true ) {
			if (viewModel.ViewMode == ViewMode.VR) {
				return;
			}

            ToolStripMenuItem keepItem = new ToolStripMenuItem("Keep selected frames", null, (s, e) => trimToSelectedFrames())
            {
				Enabled = !viewModel.IsPreviewing
			};
            var deleteItem = new ToolStripMenuItem("Delete selected frames", null, (s, e) => deleteSelectedFrames())
            {
				Enabled = !viewModel.IsPreviewing
			};
			bar.BarContextMenu = new ContextMenuStrip();
            bar.BarContextMenu.Items.AddRange(new ToolStripItem[] {
                new ToolStripMenuItem("Select all", null, (s, e) => selectAllFrames(bar)),
                new ToolStripSeparator(),
                keepItem,
                deleteItem});

            // Each call subscribes to the view model again. The Owner check skips items no longer
            // hosted in a menu.
            viewModel.PropertyChanged += (s, e) =>
            {
                switch (e.PropertyName) {
                    case nameof(viewModel.IsPreviewing):
                        if (keepItem.Owner != null) {
                            keepItem.Enabled = !viewModel.IsPreviewing;
                        }
                        if (deleteItem.Owner != null) {
                            deleteItem.Enabled = !viewModel.IsPreviewing;
                        }
                        break;
                }
            };

			if (makeNavOptionsMenu) {
				ContextMenu navMenu = new ContextMenu();
				MenuItem mi = new MenuItem( "Back and Forth", (sender, e) => { bar.Guide.ScanDirection = FrameAdvanceDirection.BackAndForth; } );
				mi.RadioCheck = true;
				mi.Name = "Back and Forth";
				MenuItem mi1 = new MenuItem( "Forward", ( sender, e ) => { bar.Guide.ScanDirection = FrameAdvanceDirection.Forward; } );
				mi1.RadioCheck = true;
				mi1.Name = "Forward";
				MenuItem mi2 = new MenuItem( "Backward", ( sender, e ) => { bar.Guide.ScanDirection = FrameAdvanceDirection.Backward; } );
				mi2.RadioCheck = true;
				mi2.Name = "Backward";
				MenuItem mi3 = new MenuItem( "Repeat", ( sender, e ) => { bar.Guide.ScanRepeat = !bar.Guide.ScanRepeat; (sender as MenuItem).Checked = bar.Guide.ScanRepeat; } );
				mi3.RadioCheck = true;
				mi3.Name = "Repeat";
				MenuItem mi5 = new MenuItem( "Fastest Advance", ( sender, e ) => { bar.FpsMaxMode = !bar.FpsMaxMode; (sender as MenuItem).Checked = bar.FpsMaxMode; } );
				mi5.RadioCheck = true;
				mi5.Name = "Fastest Advance";
				navMenu.MenuItems.AddRange( new MenuItem[] { mi, mi1, mi2, new MenuItem( "-" ), mi3, new MenuItem( "-" ), mi5 } );
				if (bar.Dimension == FrameDims.T) {	// only TBar ..
					MenuItem realtimeMI = new MenuItem( "Real Time", ( sender, e ) => { bar.FpsRealtimeMode = !bar.FpsRealtimeMode; (sender as MenuItem).Checked = bar.FpsRealtimeMode; } );
					realtimeMI.RadioCheck = true;
					realtimeMI.Name = "Real Time";
					navMenu.MenuItems.Add( realtimeMI );
				}
				bar.NavOptionsContextMenu = navMenu;
			}
		}

		/// <summary>
		/// Pairs the Z bar's selection with the T bar's.
		/// </summary>
		private DravoNia.Imaging.ZTRange getSelectedRange() {
			return new DravoNia.Imaging.ZTRange(
				zAnimationBar.SelectedRange,
                tAnimationBar.SelectedRange);
		}
		private void selectAllFrames( TalridorAnimationBar bar ) {
			// Selects from 0 to the bar's frame count.
			bar.SelectedRange = new Range(0, bar.FrameCount);
		}
		private void deselectAllFrames( TalridorAnimationBar bar ) {
			bar.SelectedRange = Range.Empty;
		}

        /// <summary>
        /// Keeps only the selected Z/T frames. It refuses when any field would keep no frame, picks
        /// the target list, trims it with a progress dialog, and re-bases the position when the
        /// displayed list itself changed.
        /// </summary>
        private void trimToSelectedFrames()
        {
            DravoNia.Imaging.ZTRange selected = getSelectedRange();
            if (!this.FList.Fields.TrueForAll(
                (f) => { return (f.GetFramesContainedSansInterval(selected) > 0); }))
            {
                MainForm.ShowMessageBox(
                    "You must keep at least one frame",
                    "Cannot delete whole image",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information,
                    MessageBoxDefaultButton.Button1);
                return;
            }
            FieldList list;
            if (!this.GetFListForTrimDelete(
                "All frames outside the selected range will be deleted. Continue?",
                out list))
            {
                return;
            }
            DravoNia.Utility.Job.ProgressJobController job_ctrl = new DravoNia.Utility.Job.ProgressJobController();
            GlobalOperations.CreateAndLinkProgressDialog(job_ctrl, 1, 1, "Removing Frames");
            using (IJob job = job_ctrl.StartJob(1, "Removing"))
            {
                list.TrimTo(selected, job_ctrl);
                this.BeginUpdate();
                if (Object.ReferenceEquals(list, this.FList))
                {
                    // Positions shift by the selection start: with T 5 to 9 selected and T at 7, T
                    // becomes 2.
                    T -= selected.T.Min;
                    Z -= selected.Z.Min;
                    this.selectAllFrames(this.tAnimationBar);
                    this.selectAllFrames(this.zAnimationBar);
                    this.Reinit();
                }
                this.EndUpdate();
            }
        }

        /// <summary>
        /// Deletes the selected frames. A dimension with one frame or less gets an empty range, so
        /// only real Z or T ranges are deleted.
        /// </summary>
        private void deleteSelectedFrames() {
			Range selectedRange = tAnimationBar.SelectedRange;
			if (this.FList.BaseSpan <= 1) {
				selectedRange = Range.Empty;
			}
			Range selectedRangeZ = zAnimationBar.SelectedRange;
			if (this.FList.BaseDepth <= 1) {
				selectedRangeZ = Range.Empty;
			}

			DravoNia.Imaging.ZTRange selection = this.getSelectedRange();
			// Refused when any field would lose all its frames in a dimension.
			if (!this.FList.Fields.TrueForAll( ( f ) => { return RangeIsDeletable( selection, f ); } )) {
                MainForm.ShowMessageBox(
                    "You must keep at least one frame",
                    "Cannot delete whole image",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information,
                    MessageBoxDefaultButton.Button1);
                return;
            }
            FieldList list;
            if (!this.GetFListForTrimDelete(
                "All frames inside the selected range will be deleted. Continue?",
                out list))
            {
                return;
            }
			DravoNia.Utility.Job.ProgressJobController job_ctrl = new DravoNia.Utility.Job.ProgressJobController();
			GlobalOperations.CreateAndLinkProgressDialog(job_ctrl, 1, 1, "Removing Frames");
			using (IJob job = job_ctrl.StartJob(1, "Removing")) {
				this.BeginUpdate();
                list.DeleteFrames(
                    new DravoNia.Imaging.ZTRange(selectedRangeZ, selectedRange),
                    job_ctrl);
				if (Object.ReferenceEquals(list, this.FList)) {
					// After deletion the position moves to the frame before the selection: T 4 to
					// 6 gives T = 3, and a selection starting at 0 gives 0.
					T = Math.Max(0, selectedRange.Min - 1);
					Z = Math.Max(0, selectedRangeZ.Min - 1);
					if (this.FList.BaseSpan > 1) {
						deselectAllFrames(tAnimationBar);
					}
					if (flist.BaseDepth > 1) {
						deselectAllFrames(zAnimationBar);
					}
					this.Reinit();
				}
				this.EndUpdate();
			}
		}

        /// <summary>
        /// A single-frame dimension always passes. Otherwise the selection must cover fewer frames
        /// than the field has: a field with 10 T frames fails when all 10 are selected.
        /// </summary>
        private static bool RangeIsDeletable(DravoNia.Imaging.ZTRange selection, Field f)
        {
            return
                (f.BaseSpan <= 1 ||
                    f.GetTFramesContainedSansInterval(selection.T) < f.BaseSpan) &&
                (f.BaseDepth <= 1 ||
                    f.GetZFRamesContainedSansInterval(selection.Z) < f.BaseDepth);
        }

        /// <summary>
        /// CellQuant edits the displayed list in place after a yes from the user. Other
        /// configurations never prompt: they clone every field into a new list with "_CropRange"
        /// appended to each name, import it (a single field alone), and return true.
        /// </summary>
        private bool GetFListForTrimDelete(string message, out FieldList outputList)
        {
            outputList = null;
            bool ret_val = false;
            if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuant)
            {
                if (MainForm.AskYesNo(message, "Image Modification", System.Windows.Forms.MessageBoxIcon.Warning))
                {
                    outputList = this.FList;
                    ret_val = true;
                }
            }
            else
            {
                ret_val = true;
                outputList = new FieldList(this.FList.Name + "_CropRange");
                Field newFov;
                foreach (Field f in this.FList.Fields)
                {
                    newFov = f.Clone();
                    newFov.Name = f.Name + "_CropRange";
                    outputList.Add(newFov);
                }
                if (this.FList.Fields.Count > 1)
                {
                    ObjectManager.Instance.Import(outputList);
                }
                else
                {
                    ObjectManager.Instance.Import(outputList.Fields[0]);
                }
            }
            return ret_val;
        }

        /// <summary>
        /// Routes the refresher interface to this control's Invalidate.
        /// </summary>
        void ICustomRefresher.Invalidate() {
            this.Invalidate();
        }

        /// <summary>
        /// Routes the refresher interface to this control's Update.
        /// </summary>
        void ICustomRefresher.Update() {
            this.Update();
        }

        /// <summary>Channel index of the combined (RGB) view; negative indices mean the combined view.</summary>
        public const int COMBINED_CHANNEL_INDEX = -1;

        /// <summary>
        /// Auto adds an RGB tab for two or more channels, Enabled adds one for any count, and
        /// Disabled never adds one. Mix, Linear, Combined and CombineFalseColor are equal to
        /// Enabled.
        /// </summary>
        public enum CombinedChannelMode_e {
            Auto,
            Enabled,
            Disabled,
            // Names SVRecognition uses for showing the combined channel.
            Mix = Enabled, Linear = Enabled, Combined = Enabled, CombineFalseColor = Enabled
        }
    }
}
