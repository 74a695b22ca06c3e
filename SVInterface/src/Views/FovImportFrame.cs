/*
 * Lets the user build an import recipe by picking image files or path lists per channel and mask,
 * choosing how they are loaded, and then either running the import or saving the edits back into
 * an existing recipe. The Model setter turns the recipe into a placeholder field whose channel and
 * mask tabs mirror the recipe, then loads every option control from it. While the shared updating
 * flag is set, control events are ignored; otherwise importParametersChanged writes each option
 * back into the recipe. The path list box always shows the paths of the selected channel and mask,
 * and populateListBox and updateCurrentList keep it and the recipe in step. The Import or Save
 * button finalises the recipe, and cancelling or closing restores the channels table from a
 * snapshot taken when an existing recipe was opened.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows.Forms;

using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using DravoNia.Utility.Job;
using DravoNia.Imaging;
using DevComponents.DotNetBar;

using ValbeVio.MainGUI;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.SVInterface.Recipes;
using ValbeVio.SVInterface.Utility;
using SVInterface.Views.SupportControls;

namespace ValbeVio.SVInterface.Views
{
    [Spec(138)]
    [Spec(135)]
    [Spec(136)]
    [Spec(137)]
    public class FovImportFrame : RecipeFrame
    {
        /// <summary>
        /// Holds the root path box, the relative-path checkbox, the sort combo, the replicate
        /// checkbox and the path list box for the selected channel and mask.
        /// </summary>
        private FovIOPanel fovIOPanel;
        /// <summary>
        /// Holds the load-mode radio buttons, the all-channels and folder-name checkboxes, the 3D
        /// order controls and the follow-up procedure combo.
        /// </summary>
        private OptionsPanel optionsPanel;
        /// <summary>
        /// Supplies the Import or Save button and the Cancel button, docked under the main panel.
        /// </summary>
        private BottomPanel bottomPanel;

        /// <summary>
        /// The recipe being edited, and the target of every option setter below; it is null only
        /// until the constructor first assigns Model.
        /// </summary>
        protected FovImportRecipe recipe = null;
        /// <summary>
        /// Snapshot cloned from a recipe passed in for editing, and null for a new import. While
        /// set, Apply saves instead of importing, and closing restores the channels table from it.
        /// </summary>
        protected FovImportRecipe recipeToUpdate;

        protected bool isExecuteRecipe;

        /// <summary>
        /// Exposes the recipe itself, while the base frame receives a placeholder field built from
        /// it.
        /// </summary>
        public override IModel Model
        {
            get { return recipe; }
            set
            {
                // Models that are not import recipes go straight to the base frame, and the recipe
                // and controls stay as they were.
                if (value != null && !(value is FovImportRecipe))
                {
                    base.Model = value;
                    return;
                }

                // A null value starts a fresh, empty recipe, so the rest of the setter always has
                // one.
                recipe = (FovImportRecipe)(value ?? new FovImportRecipe());

                Field @field = new Field();
                Image channel, mask;

                foreach (int ch_i in recipe.GetChannelIndices())
                {
                    channel = new Image(@field, 1, 1, 1, 1, 8);
                    channel.Name = (string)(recipe[ch_i, -1, FovIOParam.Name]) ?? string.Format("Channel {0}", ch_i);
                    @field.Channels.Add(channel);
                    foreach (int mask_i in recipe.GetMaskIndices(ch_i))
                    {
                        // Index -1 is skipped here, and masks whose recipe slot is null get no
                        // tab.
                        if (mask_i != -1
                            && recipe[ch_i, mask_i] != null)
                        {
                            mask = new Image(@field, 1, 1, 1, 1, 8);
                            mask.Name = (string)(recipe[ch_i, mask_i, FovIOParam.Name]) ?? string.Format("Mask {0}", mask_i);
                            ImagingUtility.AddMask(@field, mask, ch_i);
                        }
                    }
                }

                base.Model = @field;

                // The updating flag keeps the control changes below from firing
                // importParametersChanged and writing half-loaded values back into the recipe.
                updating = true;
                {
                    string path = (recipe[FovIOParam.RootPath] as string) ?? string.Empty;
                    this.fovIOPanel.pathTextBox.Text = path;

                    this.fovIOPanel.pathCheckBox.Checked = ((bool?)(recipe[FovIOParam.IsRelativePath]) ?? false);
                    if (((bool?)(recipe[FovIOParam.ReverseOrder]) ?? false))
                    {
                        fovIOPanel.sortChoiceComboBox.SelectedItem = "Descending";
                    }

                    string movieType = recipe[FovIOParam.ListType] as string;
                    // A missing list type counts as list mode; in this branch the assigned
                    // expression is always true, so the list radio button is selected.
                    if ((movieType == null || movieType == "FOV"))
                    {
                        this.IsFovList = (movieType == null || movieType == "FOV");
                    }
                    else
                    {
                        this.MovieType = movieType;
                    }
                    this.UseFolderName = ((bool?)(recipe[FovIOParam.IsUseFolderName]) ?? false);

                    int[] channelIndices = recipe.GetChannelIndices();
                    // A recipe with more than one channel cannot load all channels from each
                    // image, so the option is turned off and locked. With one channel, an unset
                    // value defaults to true.
                    if (channelIndices != null && channelIndices.Length > 1)
                    {
                        IsAllChannelsMasks = false;
                        optionsPanel.allChannelsCheckBox.Enabled = false;
                    }
                    else
                    {
                        IsAllChannelsMasks = ((bool?)(recipe[FovIOParam.IsAllChannelsMasks]) ?? true);
                    }


                    // A stored follow-up procedure checks the option and selects it in the combo,
                    // first adding it as an item when the combo doesn't list it, so the saved
                    // choice is never lost.
                    optionsPanel.executeRecipeAfterLoading.Checked = recipe[FovIOParam.ActionRecipe] != null;
                    optionsPanel.cbbProcedures.Enabled = optionsPanel.executeRecipeAfterLoading.Checked;
                    if (optionsPanel.executeRecipeAfterLoading.Checked)
                    {
                        if (optionsPanel.cbbProcedures.Items.Contains(recipe[FovIOParam.ActionRecipe]))
                        {
                            int index = optionsPanel.cbbProcedures.Items.IndexOf(recipe[FovIOParam.ActionRecipe]);
                            optionsPanel.cbbProcedures.SelectedIndex = index;
                        }
                        else
                        {
                            optionsPanel.cbbProcedures.Items.Add(recipe[FovIOParam.ActionRecipe]);
                            int index = optionsPanel.cbbProcedures.Items.IndexOf(recipe[FovIOParam.ActionRecipe]);
                            optionsPanel.cbbProcedures.SelectedIndex = index;

                        }
                    }
                    // Fills the path list for the selected channel and mask; it sets and clears
                    // updating itself.
                    populateListBox();

                    // Init runs only after updating is cleared and the title is set.
                    this.updating = false;
                    this.Title = recipe.Name;

                    Init();
                }
            }
        }

#region TabStrip Handling

        /// <summary>
        /// After the base handler switches tabs, the path list is reloaded for the newly selected
        /// channel or mask.
        /// </summary>
        protected override void HandleLastClickedTabItemChanged(object sender, EventArgs e)
        {
            base.HandleLastClickedTabItemChanged(sender, e);

            // With more than one channel tab, all-channels loading is unchecked and locked.
            // Unchecking raises CheckedChanged, which also stores false in the recipe unless
            // updating is set.
            if (chanTabStrip.Tabs.Count > 1)
            {
                optionsPanel.allChannelsCheckBox.Checked = false;
                optionsPanel.allChannelsCheckBox.Enabled = false;
            }
            else
            {
                optionsPanel.allChannelsCheckBox.Enabled = true;
            }

            populateListBox();
        }

        /// <summary>
        /// Overridden with an empty body, so the base handler does not run when a mask tab becomes
        /// active.
        /// </summary>
        protected override void HandleSelectedMaskTabActiveChanged(object sender, EventArgs e) { }

#endregion // TabStrip Handling

        /// <summary>
        /// The getter reads the selected channel tab, while the setter only forwards the value to
        /// the viewer.
        /// </summary>
        public int ActiveChannelIndex
        {
            get { return chanTabStrip.SelectedChanTabIndex; }
            set { viewer.ActiveChannelIndex = value; }
        }
        public int ActiveMaskIndex
        {
            get { return maskTabStrip.SelectedTabIndex; }
            set { viewer.ActiveMaskIndex = value; }
        }

        /// <summary>
        /// Reads the recipe flag, where a missing value means false. The setter updates the
        /// checkbox only while it is enabled, but always stores the value in a non-null recipe.
        /// </summary>
        public bool IsAllChannelsMasks
        {
            get
            {
                if (recipe == null) { return false; }
                return (recipe[FovIOParam.IsAllChannelsMasks] != null &&
                        (bool)recipe[FovIOParam.IsAllChannelsMasks]);
            }
            set
            {
                if (optionsPanel.allChannelsCheckBox.Enabled)
                { optionsPanel.allChannelsCheckBox.Checked = value; }

                if (recipe == null) { return; }
                recipe[FovIOParam.IsAllChannelsMasks] = value;
            }
        }
        /// <summary>
        /// The getter returns null when there is no recipe.
        /// </summary>
        public string MovieType
        {
            get
            {
                if (recipe == null) { return null; }
                return recipe[FovIOParam.ListType].ToString();
            }
            set
            {
                if (recipe == null) { return; }

                // Any value other than "Z", "T" or "3D" is normalised to "FOV" before it is
                // stored.
                if (!value.Equals("Z") &&
                    !value.Equals("T") &&
                    !value.Equals("3D"))
                {
                    value = "FOV";
                }
                recipe[FovIOParam.ListType] = value;

                int[] orders = null;
                if (value.Equals("Z"))
                {
                    optionsPanel.loadMovieOverZRadioButton.Checked = true;
                }
                else if (value.Equals("T"))
                {
                    optionsPanel.loadMovieOverTRadioButton.Checked = true;
                }
                else if (value.Equals("3D") && Settings.IsSupportLicensed)
                {
                    optionsPanel.load3DMovieRadioButton.Checked = true;
                    // Saved 3D settings are read back only in 3D mode. They use the same
                    // two-element layout that applyButton_Click writes: combo index, then
                    // dimension.
                    orders = recipe[FovIOParam.DataFor3D] as int[];
                }
                else
                {
                    optionsPanel.loadListRadioButton.Checked = true;
                }

                // A missing or malformed array falls back to {0, 1}. For example, a stored {1, 3}
                // selects the second order entry and sets the dimension to 3, while {0, 1} selects
                // the first entry and sets the dimension to 1.
                if (orders == null || orders.Length != 2)
                {
                    orders = new int[2] { 0, 1 };
                }
                optionsPanel.ztOrderComboBox.SelectedIndex = (orders[0] == 0) ? 0 : 1;
                optionsPanel.ztDimUpDown.Value = orders[1];
            }
        }
        /// <summary>
        /// True when the recipe has no list type or the list type is "FOV", and false when there is
        /// no recipe.
        /// </summary>
        public bool IsFovList
        {
            get { return (recipe != null &&
                         (recipe[FovIOParam.ListType] == null ||
                          recipe[FovIOParam.ListType].ToString() == "FOV")); }
            set
            {
                optionsPanel.loadListRadioButton.Enabled = true;
                optionsPanel.loadListRadioButton.Checked = value;

                if (recipe != null)
                {
                    // Clearing the flag stores "T" as the list type; MovieType can then refine it
                    // to "Z" or "3D".
                    recipe[FovIOParam.ListType] = (value) ? "FOV" :
                        "T";
                }
            }
        }
        /// <summary>
        /// Mirrors the checkbox and the recipe flag; a missing flag reads as false.
        /// </summary>
        public bool UseFolderName
        {
            get
            {
                if (recipe == null) { return false; }
                return (recipe[FovIOParam.IsUseFolderName] != null &&
                        (bool)recipe[FovIOParam.IsUseFolderName]);
            }
            set
            {
                optionsPanel.useFolderNameCheckBox.Checked = value;

                if (recipe == null) { return; }
                recipe[FovIOParam.IsUseFolderName] = value;
            }
        }

        /// <summary>
        /// Reads the checkbox directly. Setting it rebuilds the path list so every entry is shown
        /// again in the new relative or absolute form.
        /// </summary>
        protected bool IsRelativePath
        {
            get { return fovIOPanel.pathCheckBox.Checked; }
            set
            {
                fovIOPanel.pathCheckBox.Checked = value;

                // Items are copied out first because the box is cleared before they are re-added.
                // Null entries are dropped.
                ArrayList list = new ArrayList(fovIOPanel.pathListBox.Items);
                fovIOPanel.pathListBox.BeginUpdate();
                fovIOPanel.pathListBox.Items.Clear();
                foreach (PathEx path in list)
                {
                    if (path == null) { continue; }
                    // IsRelativePath reads the checkbox that was just set, so it already reflects
                    // the new value.
                    path.DisplayMode = (IsRelativePath ? PathEx.PathDisplayMode.Relative : PathEx.PathDisplayMode.Absolute);
                    fovIOPanel.pathListBox.Items.Add(path);
                }
                fovIOPanel.pathListBox.EndUpdate();

                // There is no null check here, so recipe must already be assigned when this runs.
                recipe[FovIOParam.IsRelativePath] = value;
            }
        }

        public FovImportFrame() : base()
        {
            RecognitionFrame.Msg.Source = "FovImportFrame";
            // BeginUpdate and EndUpdate bracket the layout changes below so the frame is not
            // redrawn part way through.
            base.BeginUpdate();

            this.fovIOPanel = new FovIOPanel();
            base.ImagesTabControl = this.fovIOPanel;
            this.optionsPanel = new OptionsPanel();
            base.ConfigTabControl = this.optionsPanel;

            this.imagesTabItem.Visible = true;
            this.dataTabItem.Visible = false;
            base.VisibleMainTab = MainTab.Images;

            // The time and Z bars are removed from the viewer, and dropping onto the tab strips is
            // turned off.
            this.viewer.Controls.Remove(this.viewer.TBar);
            this.viewer.Controls.Remove(this.viewer.ZBar);
            this.chanTabStrip.AllowDrop = false;
            this.maskTabStrip.AllowDrop = false;

            this.bottomPanel = new BottomPanel();
            this.bottomPanel.Dock = DockStyle.Bottom;
            this.bottomPanel.ApplyLabelStyle();
            this.bottomPanel.applyButton.Text = "Import";
            this.bottomPanel.applyButton.Click += new EventHandler(this.applyButton_Click);
            this.bottomPanel.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            // The right panel and its splitter are removed and added back after the bottom panel.
            // WinForms docks controls in reverse collection order, so the order of these calls
            // decides how the bottom panel and the right panel share the space.
            if (this.rightSidePanel != null)
            {
                this.mainPanel.Controls.Remove(this.rightSidePanel);
                this.mainPanel.Controls.Remove(this.rightSidePanelSplitter);
                this.mainPanel.Controls.Add(this.bottomPanel);
                this.mainPanel.Controls.Add(this.rightSidePanelSplitter);
                this.mainPanel.Controls.Add(this.rightSidePanel);
            }
            this.chartPanelSplitter.Visible = false;
            this.vertSplitter.Expanded = false;

            // The default recipe is loaded before any option events are wired, so loading it
            // cannot trigger importParametersChanged.
            this.Model = new FovImportRecipe() { Name = "Fov Import Recipe" };

            this.fovIOPanel.ParametersChanged += new EventHandler(this.importParametersChanged);
            this.fovIOPanel.sortChoiceComboBox.SelectedIndexChanged += new EventHandler(this.sortChoiceChanged);
            this.fovIOPanel.addButton.Click += new EventHandler(this.addButton_Click);
            this.fovIOPanel.clearButton.Click += new EventHandler(this.clearButton_Click);
            this.fovIOPanel.pathListBox.DragEnter += new DragEventHandler(this.HandlePathListBoxDragEnter);
            this.fovIOPanel.pathListBox.DragDrop += new DragEventHandler(this.HandlePathListBoxDragDrop);
            this.fovIOPanel.pathListBox.KeyUp += new KeyEventHandler(this.HandlePathListBoxKeyUp);
            // Every load-mode radio button and option checkbox sends its change to the same
            // handler, which rewrites all options into the recipe at once.
            foreach (ButtonBase option in new ButtonBase[] { optionsPanel.loadListRadioButton, optionsPanel.loadMovieOverTRadioButton,
                optionsPanel.loadMovieOverZRadioButton, optionsPanel.load3DMovieRadioButton, optionsPanel.useFolderNameCheckBox,
                optionsPanel.allChannelsCheckBox, optionsPanel.executeRecipeAfterLoading })
            {
                if (option is RadioButton) ((RadioButton)option).CheckedChanged += new EventHandler(this.importParametersChanged);
                else ((CheckBox)option).CheckedChanged += new EventHandler(this.importParametersChanged);
            }

            base.EndUpdate();

            this.viewer.TabItemRenamed += new EventHandler<ChannelMaskRenameEventArgs>(viewerPanel_TabItemRenamed);
        }

        /// <summary>
        /// Editing mode: the clone keeps the channels table as it was for CancelUnsavedChanges,
        /// while the passed-in recipe itself becomes the model and takes the edits directly.
        /// </summary>
        public FovImportFrame(FovImportRecipe recipe) : this()
        {
            recipeToUpdate = recipe.Clone() as FovImportRecipe;

            this.fovIOPanel.pathCheckBox.Visible = true;
            this.fovIOPanel.pathCheckBox.Enabled = true;

            // The sort order is set from the recipe's reverse flag here and again inside the Model
            // setter.
            if (((bool?)recipe[FovIOParam.ReverseOrder] ?? false))
            {
                fovIOPanel.sortChoiceComboBox.SelectedItem = "Descending";
            }


            this.Model = recipe;

            // In editing mode the button saves; applyButton_Click then skips the import and only
            // closes the frame.
            this.bottomPanel.applyButton.Text = "Save";
        }

        public override void UpdateTitle()
        {
            // Shows "List" when the list type is FOV mode and "FOV" otherwise, followed by the
            // frame title.
            this.Text = string.Format("Import {0} - {1}",
                (this.IsFovList ? "List" : "FOV"), this.Title);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Every close reverts the channels table while a snapshot is still held; a successful
            // save clears the snapshot first, so its changes survive.
            base.OnClosing(e);

            CancelUnsavedChanges();
        }

        private void viewerPanel_TabItemRenamed(object sender, ChannelMaskRenameEventArgs e)
        {
            // Renaming a tab stores the name under that channel and mask, which is where the Model
            // setter reads tab names from.
            recipe[e.ChannelIndex, e.MaskIndex, FovIOParam.Name] = e.NewName;
        }

        protected override ButtonItem getTabItemContextMenu(TabItem tabItem)
        {
            // The save, load and mask colour entries are removed by name from the base tab menu,
            // and only those that are present.
            ButtonItem buttonItemList = base.getTabItemContextMenu(tabItem);
            if (buttonItemList.SubItems.Contains("saveItem")) { buttonItemList.SubItems.Remove("saveItem"); }
            if (buttonItemList.SubItems.Contains("loadItem")) { buttonItemList.SubItems.Remove("loadItem"); }
            if (buttonItemList.SubItems.Contains("maskColor")) { buttonItemList.SubItems.Remove("maskColor"); }

            return buttonItemList;
        }
        protected override ButtonItem getTabStripContextMenu(TabStrip tabStrip)
        {
            ButtonItem buttonItemList = base.getTabStripContextMenu(tabStrip);
            // The combined-channel entry is likewise dropped from the tab strip menu.
            if (buttonItemList.SubItems.Contains("addCombinedItem")) { buttonItemList.SubItems.Remove("addCombinedItem"); }

            return buttonItemList;
        }

        /// <summary>
        /// Overridden with an empty body, so the base frame's list set-up does not run here.
        /// </summary>
        protected override void InitFovListBox() { }

        /// <summary>
        /// Ignored while updating. Otherwise it copies every option control into the recipe, so the
        /// order of the assignments below matters.
        /// </summary>
        private void importParametersChanged(object sender, EventArgs e)
        {
            if (updating) { return; }

            int chanIndex = viewer.ViewModel.SelectedField.SelectedChannelIndex;
            int maskIndex = viewer.ViewModel.SelectedField.SelectedMaskIndex;

            // The replicate setting is stored per channel and mask, using the tab currently
            // selected in the viewer.
            recipe[chanIndex, maskIndex, FovIOParam.ApplyToAllTFrames] = fovIOPanel.replicateCheckBox.Checked;

            // Setting IsFovList first stores "FOV" or "T". If list mode is off but no movie radio
            // button is checked, the list type stays "T".
            this.IsFovList = optionsPanel.loadListRadioButton.Checked;
            if (!this.IsFovList)
            {
                if (optionsPanel.loadMovieOverZRadioButton.Checked)
                {
                    this.MovieType = "Z";
                }
                else if (optionsPanel.loadMovieOverTRadioButton.Checked)
                {
                    this.MovieType = "T";
                }
                else if (optionsPanel.load3DMovieRadioButton.Checked)
                {
                    this.MovieType = "3D";
                }
            }
            else
            {
                MovieType = "FOV";
            }

            UseFolderName = optionsPanel.useFolderNameCheckBox.Checked;

            IsAllChannelsMasks = optionsPanel.allChannelsCheckBox.Checked;

            // Reassigning the same value still rebuilds the path list and stores the flag in the
            // recipe.
            IsRelativePath = fovIOPanel.pathCheckBox.Checked;

            optionsPanel.cbbProcedures.Enabled = optionsPanel.executeRecipeAfterLoading.Checked;
        }

    #region Path ListBox Handling

        /// <summary>
        /// Reorders the displayed paths, records whether the order is descending, and writes the
        /// resulting list back for the selected channel and mask.
        /// </summary>
        private void sortChoiceChanged(object sender, EventArgs e)
        {
            string sortChoice = fovIOPanel.sortChoiceComboBox.SelectedItem.ToString();
            switch (sortChoice)
            {
                case "No Sort":
                    break;
                case "Ascending":
                    sortList();
                    break;
                case "Descending":
                    sortList();
                    reverseListItems();
                    break;
            }

            // Only "Descending" sets the reverse flag, so "No Sort" and "Ascending" both store
            // false.
            recipe[FovIOParam.ReverseOrder] = sortChoice.Equals("Descending");

            updateCurrentList();
        }

        /// <summary>
        /// Turning Sorted on sorts the current items by their display text, and turning it off
        /// again stops later additions from being re-sorted.
        /// </summary>
        private void sortList()
        {
            fovIOPanel.pathListBox.Sorted = true;
            fovIOPanel.pathListBox.Sorted = false;
        }
        private void reverseListItems()
        {
            object temp;
            // Swaps from both ends toward the middle. With four items it swaps 0 with 3, then 1
            // with 2; with an odd count the middle item stays where it is.
            for (int i = 0, j = fovIOPanel.pathListBox.Items.Count - 1; i < j; i++, j--)
            {
                temp = fovIOPanel.pathListBox.Items[i];
                fovIOPanel.pathListBox.Items[i] = fovIOPanel.pathListBox.Items[j];
                fovIOPanel.pathListBox.Items[j] = temp;
            }
        }

        /// <summary>
        /// Copies the displayed paths into a new list and stores it for the selected channel and
        /// mask. A descending display is reversed first, so the stored list keeps ascending order
        /// and the reverse flag records the display order.
        /// </summary>
        private void updateCurrentList()
        {
            ArrayList paths = new ArrayList();
            foreach (object path in fovIOPanel.pathListBox.Items)
            {
                paths.Add(path);
            }
            if (fovIOPanel.sortChoiceComboBox.SelectedItem.Equals("Descending"))
            {
                paths.Reverse();
            }

            int chIndex = viewer.ViewModel.SelectedField.SelectedChannelIndex;
            int mIndex = viewer.ViewModel.SelectedField.SelectedMaskIndex;

            recipe[chIndex, mIndex, FovIOParam.UserSpecifiedPaths] = paths;
            // Recomputes the loading options whenever the stored path list changes.
            UpdateAvailableOptionsForFileTypes();
        }

        public void UpdateAvailableOptionsForFileTypes()
        {
            // True when any listed path has one of the edge-case extensions. Such files force list
            // mode with all channels, and the controls that could change that are locked.
            bool allEdgeCase = containsEdgeCaseExtensions(fovIOPanel.GetFilePathExtensions());
            optionsPanel.loadingOptionGroupBox.Enabled = !allEdgeCase;
            optionsPanel.allChannelsCheckBox.Enabled = !allEdgeCase;
            if (allEdgeCase)
            {
                optionsPanel.loadListRadioButton.Checked = true;
                optionsPanel.allChannelsCheckBox.Checked = true;
            }
        }

        private void clearButton_Click(object sender, EventArgs e)
        {
            int chanIndex = viewer.ViewModel.SelectedField.SelectedChannelIndex;
            int maskIndex = viewer.ViewModel.SelectedField.SelectedMaskIndex;

            // Null is passed for the paths. The last argument is the inverse of the relative-path
            // checkbox, here and in the Delete key handler.
            recipe.DeletePaths(chanIndex, maskIndex, null, !this.IsRelativePath);
            populateListBox();
        }
        protected void HandlePathListBoxKeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                // Only the Delete key with at least one selected item removes paths.
                if (fovIOPanel.pathListBox.SelectedItems.Count == 0) { return; }

                int chanIndex = viewer.ViewModel.SelectedField.SelectedChannelIndex;
                int maskIndex = viewer.ViewModel.SelectedField.SelectedMaskIndex;

                // The list box holds PathEx entries, as populateListBox adds them, so the
                // selection copies straight into a PathEx array.
                PathEx[] paths = new PathEx[fovIOPanel.pathListBox.SelectedItems.Count];
                fovIOPanel.pathListBox.SelectedItems.CopyTo(paths, 0);

                recipe.DeletePaths(chanIndex, maskIndex, paths, !this.IsRelativePath);
                populateListBox();
            }
        }

#region DragDrop event handling
        /// <summary>
        /// Always null for this frame.
        /// </summary>
        public IModel SelectedTabModel
        {
            get { return null; }
        }

        private void HandlePathListBoxDragDrop(object sender, DragEventArgs e)
        {
            // The main form is activated first and then this frame, which leaves this frame in
            // front after a drop from outside the application.
            MainForm.Instance.Activate();
            this.Activate();
            string[] paths = e.Data.GetData(DataFormats.FileDrop) as string[];
            addPaths(paths);
    }
        private void HandlePathListBoxDragEnter(object sender, DragEventArgs e)
        {
            // Only file drops get the Copy effect. Other data keeps the default effect, so it
            // cannot be dropped.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
        }
#endregion // DragDrop event handling

        /// <summary>
        /// Adds plain image paths or folders to the selected channel and mask. Null or empty input
        /// is ignored.
        /// </summary>
        private void addImportList(string[] paths)
        {
            if (paths == null || paths.Length == 0)
            {
                return;
            }

            // Sorted with the object explorer's text comparer, so the added paths follow the same
            // order as the object explorer's text sorting.
            Array.Sort(paths, MainForm.Instance.SVCellObjectExplorer.TextComparer);

            if (Settings.QuellUppercaseExtensions)
            {
                paths = FileUtil.QuellUppercaseExtension(paths);
            }

            // Filtering runs only when known extensions are available; with none, every path is
            // accepted.
            string[] knownExtensions = ImageFormatUtil.KnownExtensions;
            if (!ArrayUtil.IsNullOrEmpty(knownExtensions))
            {
                List<string> validExtensions = new List<string>(knownExtensions);
                List<string> validPaths = new List<string>();
                bool hadInvalidPaths = false;

                string ext;
                foreach (string path in paths)
                {
                    // Extensions are lowercased before the check, so "a.TIF" is matched as "tif".
                    // Folders pass whatever their name.
                    ext = FileUtil.GetLastExtension(path).ToLower();
                    if(Directory.Exists(path) || validExtensions.Contains(ext) ) 
                    {
                        validPaths.Add(path);
                    }
                    else
                    {
                        hadInvalidPaths = true;
                    }
                }
                if (hadInvalidPaths)
                {
                    // One warning covers all rejected files, and the remaining valid paths are
                    // still added.
                    Msg.Warning("One or more files are not supported and are excluded from the list.");
                }

                paths = validPaths.ToArray();
            }

            int chanIndex = viewer.ViewModel.SelectedField.SelectedChannelIndex;
            int maskIndex = viewer.ViewModel.SelectedField.SelectedMaskIndex;

            recipe.AddPaths(chanIndex, maskIndex, paths, true);
            populateListBox();
        }

        /// <summary>
        /// Reloads the replicate checkbox, the root path and the path list from the recipe for the
        /// selected channel and mask, with updating set so none of these changes are written back
        /// as user edits.
        /// </summary>
        protected void populateListBox()
        {
            updating = true;

            int chanIndex = viewer.ViewModel.SelectedField.SelectedChannelIndex;
            int maskIndex = viewer.ViewModel.SelectedField.SelectedMaskIndex;

            if (recipe[chanIndex, maskIndex, FovIOParam.ApplyToAllTFrames] != null)
            {
                fovIOPanel.replicateCheckBox.Checked = (bool)recipe[chanIndex, maskIndex, FovIOParam.ApplyToAllTFrames];
            }
            else
            {
                fovIOPanel.replicateCheckBox.Checked = false;
            }


            string path = (recipe[FovIOParam.RootPath] as string) ?? string.Empty;
            fovIOPanel.pathTextBox.Text = path;

            fovIOPanel.pathListBox.BeginUpdate();
            fovIOPanel.pathListBox.Items.Clear();
            ArrayList paths = recipe[chanIndex, maskIndex, FovIOParam.UserSpecifiedPaths] as ArrayList;

            // Import or Save is enabled only while the selected channel and mask have at least one
            // path.
            bottomPanel.applyButton.Enabled = !ArrayUtil.IsNullOrEmpty(paths);

            if (paths != null)
            {
                foreach (PathEx item in paths)
                {
                    if (item == null)
                    {
                        continue;
                    }

                    // Each entry gets the current relative or absolute display mode before it is
                    // shown.
                    item.DisplayMode = (IsRelativePath ? PathEx.PathDisplayMode.Relative : PathEx.PathDisplayMode.Absolute);

                    fovIOPanel.pathListBox.Items.Add(item);
                }
            }

            // update combo box and re-sort list
            sortChoiceChanged(null, null);

            fovIOPanel.pathListBox.EndUpdate();


            updating = false;
        }

#endregion // Path ListBox Handling

#region Channel/Mask TabStrip Handling

        /// <summary>
        /// Finalises the recipe from the controls, then either runs the import (new recipe) or only
        /// closes the frame (editing).
        /// </summary>
        private void applyButton_Click(object sender, EventArgs e)
        {
            recipe.UpdateAll();

            // 3D settings are stored as {order combo index, dimension}, the layout that the
            // MovieType setter reads back. Outside 3D mode, null clears any stored value.
            int[] list = null;
            if (MovieType == "3D")
            {
                list = new int[]
                {
                    optionsPanel.ztOrderComboBox.SelectedIndex,
                    (int)optionsPanel.ztDimUpDown.Value,
                };
            }
            recipe[FovIOParam.DataFor3D] = list;

            // The selected procedure is kept only while the follow-up option is checked; otherwise
            // the stored procedure is cleared.
            if (optionsPanel.executeRecipeAfterLoading.Checked)
            {
                recipe[FovIOParam.ActionRecipe] = optionsPanel.cbbProcedures.SelectedItem;
            }
            else
            {
                recipe[FovIOParam.ActionRecipe] = null;
            }

            IModel modelAfterApply = null;
            CancelEventArgs cancelEventArgs = new CancelEventArgs();

            if (recipeToUpdate == null)
            {
                // In learn mode, the recipe is named with the current count of import recipes and
                // registered with the object manager before the import runs.
                if (CoreModule.InLearnMode)
                {
                    recipe.Name = string.Format("Fov Import Procedure {0}", ObjectManager.Instance.GetObjectCount(typeof(FovImportRecipe)));
                    ObjectManager.Instance.Import(recipe);
                }

                // A single-step progress job wraps the import. The import receives
                // cancelEventArgs, so a cancelled run can be told apart from an empty result.
                ProgressJobController jobController = new ProgressJobController();
                GlobalOperations.CreateAndLinkProgressDialog(jobController, 1, 1, "Importing");
                using (jobController.StartJob(1, "Processing"))
                {
                    modelAfterApply = FovImporterExporter.ApplyRecipe(recipe, true, jobController, cancelEventArgs);
                }
            }

            // if the images were imported ok, close the window
            if (recipeToUpdate != null || modelAfterApply != null)
            {
                recipeToUpdate = null;
                this.Close();
            }
            else
            {
                // The "no images" message is shown only when the import returned nothing and was
                // not cancelled.
                if (!cancelEventArgs.Cancel)
                {
                    MessageBox.Show("No images selected for import.", "Import FOV",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }

        private void addButton_Click(object sender, EventArgs e)
        {
            string[] paths = null;
            // Opens a multi-select file dialog. Paths are added only when the dialog returns true.
            if (CommonFileDialog.OpenFile("Select FOV(s)", "FOV(s)", null, true))
            {
                if (CommonFileDialog.OpenFileNames.Length > 0)
                {
                    paths = CommonFileDialog.OpenFileNames;
                }

                addPaths(paths);
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            CancelUnsavedChanges();
            this.Close();
        }
        /// <summary>
        /// Copies the snapshot's channels table back into the edited recipe; it does nothing for a
        /// new import.
        /// </summary>
        private void CancelUnsavedChanges()
        {
            // reset the channels back to their original values
            if (recipeToUpdate != null)
            {
                recipe.ChannelsTable = recipeToUpdate.ChannelsTable;
            }
        }

        /// <summary>
        /// Lowercase extensions without a dot, matched against the lowercased extensions of the
        /// chosen files.
        /// </summary>
        public static readonly string[] EDGE_CASE_EXTENSIONS = new string[] { "csv", "stk", "nd2", "ics", "lsm", "ome", "sea", "lax", "mco", "ord" };
        /// <summary>
        /// The loop exits as soon as one listed extension is found, so the result is true when the
        /// collection contains any of them. An empty collection gives false.
        /// </summary>
        public bool containsEdgeCaseExtensions(ICollection<string> extensions)
        {
            bool allEdgeCase = false;
            for (int i = 0; i < EDGE_CASE_EXTENSIONS.Length && !allEdgeCase; allEdgeCase = extensions.Contains(EDGE_CASE_EXTENSIONS[i]), i++) ;
            return allEdgeCase;
        }

        /// <summary>
        /// Handles each chosen or dropped path in turn, then stores the selected channel's full
        /// path list once at the end.
        /// </summary>
        private void addPaths(string[] paths)
        {
            foreach (string path in paths)
            {
                string ext = FileUtil.GetLastExtension(path).ToLower();
                List<string> checkedExtensions = new List<string>();
                // The prompt appears only when all-channels loading or list mode is off. Cancel
                // skips that path, and OK turns both options on before the path is added.
                if (!optionsPanel.allChannelsCheckBox.Checked || !optionsPanel.loadListRadioButton.Checked)
                {
                    if (containsEdgeCaseExtensions(new string[] { ext }) && !checkedExtensions.Contains(ext))
                    {
                        string msg = string.Format("In order to load {0} files, ", ext.ToUpper()) + "the \"Load all channels of multi-channel images\" option must be enabled and the load format must be \"Load as FOVs\".  Do you want to enable these options automatically?";
                        DialogResult res = MessageBox.Show(msg,
                            "File not supported", MessageBoxButtons.OKCancel);
                        if (res == DialogResult.Cancel)
                        {
                            checkedExtensions.Add(ext);
                            continue;
                        }
                        else if (res == DialogResult.OK)
                        {
                            this.IsAllChannelsMasks = true;
                            optionsPanel.loadListRadioButton.Checked = true;
                        }
                    }
                }

                // Files ending in list, lst or txt are read as lists of paths, and every other
                // path is added as it is.
                if (ext == "list" || ext == "lst" || ext == "txt")
                {
                    this.addImportList(FileUtil.ReadList(path));
                }
                else
                {
                    this.addImportList(new string[] { path });
                }
            }
            updateCurrentList();
        }

        /// <summary>
        /// Maps a context menu button back to the strip and tab index it was opened on, returning
        /// -1 when the button, the recipe or the strip cannot be resolved.
        /// </summary>
        private int GetTabIndexFromMenuButton(ButtonItem clickedButton, out TabStrip clickedStrip)
        {
            clickedStrip = null;
            // this should never happen, but let's be safe
            if (clickedButton == null) { return (-1); }

            if (recipe == null) { return (-1); }

            TabItem clickedTabItem = null;
            // The button's Tag is either the strip itself, when the menu was opened on the strip,
            // or a tab whose parent is the strip.
            if (clickedButton.Tag is TabStrip)
            {
                clickedStrip = clickedButton.Tag as TabStrip;
            }
            else if (clickedButton.Tag is TabItem)
            {
                clickedTabItem = clickedButton.Tag as TabItem;
                clickedStrip = clickedTabItem.Parent as TabStrip;
            }
            // if there's no context menu or the clicked item was unknown, return
            if (clickedStrip == null) { return (-1); }

            // find index to tab, if clickedTabItem is null, then use the current for 
            // whatever tab strip it came from
            int clickedTabIndex = -1;
            // For a mask tab the index is the tab's position in the strip. A tab that is not
            // found, or a menu opened on the strip background, gives -1.
            if (clickedTabItem != null)
            {
                clickedTabIndex = clickedStrip.Tabs.IndexOf(clickedTabItem);
            }
            if (clickedStrip != null)
            {
                if (clickedStrip is TabStripEx)
                {
                    // On the channel strip the position is replaced by the channel index that
                    // GetChanIndex returns for the tab, which may differ from its position.
                    if (clickedStrip == chanTabStrip)
                    {
                        clickedTabIndex = (clickedStrip as TabStripEx).GetChanIndex(clickedTabItem);
                    }
                }
            }

            return clickedTabIndex;
        }

        /// <summary>
        /// Removes the channel or mask from the recipe before the base handler removes its tab; the
        /// base handler also runs when no index was resolved.
        /// </summary>
        public override void HandleDeleteChannelOrMaskButtonClick(object sender, EventArgs e)
        {
            TabStrip clickedStrip;
            int clickedTabIndex = GetTabIndexFromMenuButton(sender as ButtonItem, out clickedStrip);
            if (clickedTabIndex >= 0)
            {
                bool isChannel = (clickedStrip == chanTabStrip);
                // delete the actual tab item and it's corresponding FOVs and associated internal data
                if (isChannel)
                {
                    recipe.DeleteChannel(clickedTabIndex);
                }
                else
                {
                    // Masks are deleted under the active channel, since the mask strip shows only
                    // that channel's masks.
                    recipe.DeleteMask(ActiveChannelIndex, clickedTabIndex);
                }
            }

            base.HandleDeleteChannelOrMaskButtonClick(sender, e);
        }

#endregion // Channel/Mask TabStrip Handling
    }
}
