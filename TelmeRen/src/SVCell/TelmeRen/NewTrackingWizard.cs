/*
 * Runs a tracking-recipe wizard that shows a teaching image next to the parameter panel for the
 * recipe's tracking type. The constructor builds the designer layout. InitWithRecipe then creates
 * and imports a new TrackingRecipe or opens an existing one, snapshots it, sets the page path from
 * the image page to the end page, and inserts the parameter panel that matches the active
 * sub-recipe. The mode it sets (teaching, update or review-only) decides later whether cancel
 * removes, restores or flags the recipe, and what finish copies into it. A confirmed cancel and a
 * finish both end in ClosingOperation, which disposes the control.
 */
namespace SVCell.TelmeRen
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using ValbeVio.MainGUI;
    using ValbeVio.MainGUI.DotNetBar;
    using ValbeVio.MainGUI.Utility;
    using ValbeVio.MainGUI.Views.Imaging;
    using DravoNia.Imaging;
    using DravoNia.Modeling;
    using DravoNia.Utility;
    using ValbeVio.SVMeasurement.WizardRecipeViews;
    using ValbeVio.SVTracking.MotilityTracking;
    using ValbeVio.SVTracking.MotilityTracking_Cell3D;
    using ValbeVio.SVTracking.Recipes;
    using ValbeVio.SVTracking.SoftTracking;
    using ButtonItem = DevComponents.DotNetBar.ButtonItem;

    /// <summary>
    /// Wizard for creating, reviewing or updating a tracking recipe. It shows a teaching image next
    /// to the parameter panel for the recipe's tracking type.
    /// </summary>
    public class NewTrackingWizard: TelmeRenUserControl
    {
        #region Declarations

        /// <summary>
        /// Starts as AutoMode and stays so only when InitWithRecipe is never called; InitWithRecipe
        /// replaces it with teaching, update or review-only mode before any page handler reads it.
        /// </summary>
        private WizardMode wMode = WizardMode.AutoMode;
        private string imgLoadCheckMessage = "There are no images for teaching. Do you want to load images from file?";

        private WizardMeasurementConfigPanel wizardMeasurementConfigPanel;
        private MotilityTrackingMeasurementPanel trackingMeasurementGroupControl;
        /// <summary>
        /// The viewer that moveFieldViewer places on each image page together with the zoom bar; it
        /// is the active viewer unless setActiveViewer switches to another.
        /// </summary>
        private FieldViewer singleViewer;
        /// <summary>
        /// Placed on PageSelectImage once in initFieldViewer and never moved; when it becomes
        /// active, setActiveViewer zooms it to fit.
        /// </summary>
        private FieldViewer multiViewer;
        private Field teachingFOV;
        private DravoNia.Imaging.Image primeMask;
        /// <summary>
        /// The recipe the wizard edits. It is set once in InitWithRecipe, and the page, help,
        /// finish and cancel handlers all read it, so they depend on InitWithRecipe having run
        /// first.
        /// </summary>
        private TrackingRecipe mRecipe;
        private bool isMotilityRecipe;
        private FieldList teachingFovs;

        public override FieldViewer Viewer
        {
            get { return activeViewer; }
        }

        public override WizardMode Mode { get { return wMode; } }

        /// <summary>
        /// Field list for the image page. PageSelectImage_PageLoad assigns whatever it holds, null
        /// included, to the active viewer's FList, so the caller sets it before that page loads.
        /// </summary>
        public FieldList TeachingFOVs
        {
            get { return teachingFovs; }
            set { teachingFovs = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Builds only the designer controls. Viewers, the parameter panel, the mode and the recipe
        /// all come from InitWithRecipe, so a wizard made with this constructor alone has no recipe
        /// to work on.
        /// </summary>
        public NewTrackingWizard()
        {
            InitializeComponent();
            // The application image is hidden for the EnterpriseMiningSDK configuration and shown
            // for all others.
            if (GlobalInfo.ProductConfiguration != ProductConfig.EnterpriseMiningSDK)
            {
                this.pictureBox1.Image = GlobalInfo.AppImage;
            }
            else
            {
                this.pictureBox1.Image = null;
            }            
            this.pictureBox1.BorderStyle = BorderStyle.None;

        }
        /// <summary>
        /// Initialises from the given recipe, where null means a new one, and then selects the
        /// argument in the object explorer. For a null argument InitWithRecipe creates the new
        /// recipe and selects it in the recipes tree itself, but the value passed to SelectedObject
        /// here is still the null argument.
        /// </summary>
        public NewTrackingWizard(TrackingRecipe recipe) : this()
        {            
            InitWithRecipe(recipe);

            MainForm.Instance.SVCellObjectExplorer.SelectedObject = recipe;
        }

        /// <summary>
        /// Creates the two viewers and the two measurement panels, puts only the multi viewer on a
        /// page and hooks LUT toggling. Each call creates fresh viewers and adds another
        /// HandleLUTToggled subscription to the same zoom bar.
        /// </summary>
        private void initFieldViewer()
        {
            singleViewer = new FieldViewer();
            this.singleViewer.AllowDrop = true;
            this.singleViewer.Dock = DockStyle.Fill;
            this.singleViewer.Location = new Point(0, 0);
            this.singleViewer.Name = "singleViewer";
            this.singleViewer.Size = new Size(436, 496);
            this.singleViewer.TabIndex = 0;
            this.singleViewer.ShowMBar = false;
            // Only the single viewer has this hook, so only field lists set on it can switch LUT
            // windowing on.
            this.singleViewer.FListSet += this.singleViewer_FListSet;

            multiViewer = new FieldViewer();
            this.multiViewer.AllowDrop = false;
            this.multiViewer.Dock = DockStyle.Fill;
            this.multiViewer.Location = new Point(0, 0);
            this.multiViewer.Name = "multiViewer";
            this.multiViewer.Size = new Size(436, 496);
            this.multiViewer.TabIndex = 0;
            this.multiViewer.ShowMBar = false;

            // The multi viewer is put on the image page here in front of the designer controls.
            // The single viewer has no parent until moveFieldViewer adds it.
            this.PageSelectImage.Controls.Add(this.multiViewer);
            this.multiViewer.BringToFront();


            // The single viewer is the active viewer by default. The page-load, LUT and cancel
            // handlers all act on the active viewer.
            activeViewer = singleViewer;

            wizardMeasurementConfigPanel = new WizardMeasurementConfigPanel();
            this.wizardMeasurementConfigPanel.Dock = DockStyle.Fill;
            this.wizardMeasurementConfigPanel.Location = new Point(0, 0);
            this.wizardMeasurementConfigPanel.Name = "wizardMeasurementConfigPanel";
            this.wizardMeasurementConfigPanel.Size = new Size(509, 441);
            this.wizardMeasurementConfigPanel.TabIndex = 9;
            this.wizardMeasurementConfigPanel.BorderStyle = BorderStyle.FixedSingle;

            trackingMeasurementGroupControl = new MotilityTrackingMeasurementPanel();
            this.trackingMeasurementGroupControl.Dock = DockStyle.Fill;
            this.trackingMeasurementGroupControl.Location = new Point(0, 0);
            this.trackingMeasurementGroupControl.Name = "trackingMeasurementGroupControl";
            this.trackingMeasurementGroupControl.Size = new Size(509, 441);

            // Each LUT change on the zoom bar is reapplied to whichever viewer is active at that
            // moment, not to a fixed viewer.
            zoomBar.LUTToggled += HandleLUTToggled;
        }

        /// <summary>
        /// Runs when the single viewer gets a new field list. It is skipped if the viewer, the list
        /// or the zoom bar is missing.
        /// </summary>
        private void singleViewer_FListSet(object sender, EventArgs e)
        {
            var viewer = sender as FieldViewer;

            if (viewer == null || viewer.FList == null)
                return;

            if (zoomBar == null)
                return;

            // Any higher bit depth image would trigger the turn on of LUTWindowing
            if (viewer.FList.Fields.Any(field => field.BasePrecision > 8))
            {
                // LUTOn is only ever set to true here. Fields with precisions 8 and 12 turn it on,
                // while a list of only 8-bit fields leaves the current state as it was and does
                // not switch it off.
                zoomBar.LUTOn = true;
            }
        }

        /// <summary>
        /// Must run before the wizard is used. It creates the viewers, sets the mode and mRecipe,
        /// hooks the zoom bar and closing events and selects the image page, and every page handler
        /// reads the fields it sets.
        /// </summary>
        public void InitWithRecipe(TrackingRecipe recipe)
        {
            initFieldViewer();
            // A null recipe means a new procedure is being created. A non-null recipe is an
            // existing one being reviewed or updated.
            if (recipe is null) //Wizard measurement procedure creating
            {
                recipe = new TrackingRecipe();
                // The new name takes the next number after the current count of tracking recipes.
                // For example, with 2 existing recipes the new one is named "Wizard Measurement
                // Procedure 3".
                int measurementRecipes = ObjectManager.Instance.GetObjectCount(typeof(TrackingRecipe)) + 1;
                recipe.Name = "Wizard Measurement Procedure " + measurementRecipes;
                recipe.WizardCreatedRecipe = true;
                // Import the new recipe before the tree update below, so the object explorer can
                // show it and select it.
                ObjectManager.Instance.Import(recipe);

                MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.Update(recipe);
                MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.SelectedObject = recipe;
                // Teaching mode makes a confirmed cancel remove the imported recipe again. It also
                // lets the end page keep its designer text and checkbox default.
                wMode = WizardMode.TeachingMode;
            }
            else //Wizard measurement procedure updating
            {
                // An existing recipe opens in updateable mode only if it was marked updateable.
                // Otherwise it opens review-only, and cancelling will restore the snapshot.
                this.wMode = recipe.IsUpdateable ? WizardMode.UpdateMode : WizardMode.ReviewOnlyMode;
                // An existing recipe shows its name as the welcome page title. A new recipe keeps
                // the designer title.
                this.PageWelcome.Title = recipe.Name;
            }
            // The navigation bar is hidden in every mode, so only the wizard's own buttons move
            // between pages.
            wizardNavBar.Visible = false;
            this.mRecipe = recipe;
            // Snapshot the recipe before any page can edit it, so that cancelling in review-only
            // mode can put every parameter back with RestoreSnapshot.
            this.mRecipe.TakeSnapshot(recipe);
            

            // When the active channel recipe or its sub-recipe list is missing, no path is set and
            // no panel is inserted. The designer's motility panel then stays in place with no
            // Recipe, and PageSelectImage_NextClick saves nothing.
            if (mRecipe != null && mRecipe.ActiveChannelRecipe != null &&
                mRecipe.ActiveChannelRecipe.SubRecipes != null)
            {
                ITrackingSubRecipe t = mRecipe.ActiveSubRecipe.TrackingRecipe;
                // The wizard path runs straight from the image page to the end page. Only the
                // teaching image and the parameter panel are shown in between.
                setWizardPath(PageSelectImage, PageEnd);

                // Exactly one parameter panel is inserted, chosen by the sub-recipe type.
                // isMotilityRecipe only decides which help page is shown. The 3D motility and soft
                // tracking types both use the soft tracking help.
                if (t is MotilityTrackingSubRecipe)
                {
                    this.InsertMotilityTrackingPanel();
                    // Giving the panel its Recipe also decides what PageSelectImage_NextClick
                    // saves, because that handler saves from the first panel whose Recipe is not
                    // null.
                    this.motilityParamPanel.Recipe = t as MotilityTrackingSubRecipe;
                    isMotilityRecipe = true;
                }
                else if (t is MotilityTracking_Cell3D_SubRecipe)
                {
                    this.InsertMotilityTrackingCell3DPanel();
                    this.motilityCell3DParamPanel.Recipe = t as MotilityTracking_Cell3D_SubRecipe;
                    isMotilityRecipe = false;
                }                               
                else if (t is SoftTrackingSubRecipe)
                {
                    this.InsertSoftTrackingPanel();
                    this.softParamPanel.Recipe = t as SoftTrackingSubRecipe;
                    isMotilityRecipe = false;
                }
            }

            // Both toggles are hidden in every mode. Because of this, moveFieldViewer enables the
            // zoom controls each time it moves the bar.
            zoomBar.ToggleMaskVisible = false;
            zoomBar.ShowImageVisible = false;

            zoomBar.ShowImageClick += HandleShowOrigImageClick;

            // The closing prompt is hooked now if the control already sits on a form, otherwise
            // once its handle is created.
            if (this.ParentForm != null)
                this.ParentForm.FormClosing += ParentForm_FormClosing;
            else
                this.HandleCreated += HookParentFormClosing;

            // The wizard opens on the image page rather than the welcome page, and Back is
            // disabled there by the designer.
            wizardControl1.SelectedWizardPage = this.PageSelectImage;
            // Clear the flag last. The setup steps above may mark the recipe as modified, and only
            // changes the user makes after this point should count.
            this.mRecipe.Modified = false;
        }

        #endregion

        #region Private Methods

        private void PageMeasurement_PageLoad(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Puts the motility panel into row 1 of panel1 and takes out the other two, so only one
        /// parameter panel is ever shown. AdjustForNewTrackingWizard runs even when the panel is
        /// already in place.
        /// </summary>
        private void InsertMotilityTrackingPanel()
        {
            this.motilityParamPanel.AdjustForNewTrackingWizard();
            if (!this.panel1.Controls.Contains(this.motilityParamPanel))
            {
                this.panel1.Controls.Remove(this.softParamPanel);
                this.panel1.Controls.Remove(this.motilityCell3DParamPanel);
                this.motilityParamPanel.Dock = DockStyle.Fill;
                // Row 1 is the percent-sized middle row of panel1. It sits between the instruction
                // label in row 0 and the "Next" hint in row 2, so the inserted panel takes the
                // remaining height.
                this.panel1.Controls.Add(this.motilityParamPanel, 0, 1);
            }
            // Only the motility panel needs its options panel prepared after it is inserted.
            this.motilityParamPanel.PrepareOptionsPanel();
        }

        /// <summary>
        /// Does the same swap as InsertMotilityTrackingPanel for the 3D motility panel, removing
        /// the other two panels, but without the options-panel step.
        /// </summary>
        private void InsertMotilityTrackingCell3DPanel()
        {
            this.motilityCell3DParamPanel.AdjustForNewTrackingWizard();
            if(!this.panel1.Controls.Contains(this.motilityCell3DParamPanel))
            {                
                this.panel1.Controls.Remove(this.motilityParamPanel);
                this.panel1.Controls.Remove(this.softParamPanel);
                this.motilityCell3DParamPanel.Dock = DockStyle.Fill;
                this.panel1.Controls.Add(this.motilityCell3DParamPanel, 0, 1);
            }            
        }

        /// <summary>
        /// Does the same swap for the soft tracking panel. The panel is adjusted on every call,
        /// even when it is already in row 1.
        /// </summary>
        private void InsertSoftTrackingPanel()
        {
            this.softParamPanel.AdjustForNewTrackingWizard();
            if (!this.panel1.Controls.Contains(this.softParamPanel))
            {
                this.panel1.Controls.Remove(this.motilityParamPanel);
                this.panel1.Controls.Remove(this.motilityCell3DParamPanel);
                this.softParamPanel.Dock = DockStyle.Fill;
                this.panel1.Controls.Add(this.softParamPanel, 0, 1);
            }
        }

        private void HandleShowOrigImageClick(object sender, EventArgs e)
        {
            // The sender is expected to be a ButtonItem. When it is checked, the original image
            // viewer is brought forward and zoomed to fit.
            var toggleButton = sender as ButtonItem;
            if (toggleButton.Checked)
            {
                singleViewer.BringToFront();
                singleViewer.Gallery.ZoomToAll(true);
            }
            else
            {
                singleViewer.SendToBack();
            }

            // The zoom controls follow the toggle, so they are disabled while the original image
            // viewer is sent to the back.
            zoomBar.ZoomControlsEnabled = toggleButton.Checked;
        }

        /// <summary>
        /// Sends closing of the hosting form through the same Yes/No prompt as the Cancel button,
        /// so answering No cancels the form close.
        /// </summary>
        private void ParentForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            wizardControl1_Cancel(sender, e);
        }

        /// <summary>
        /// Unsubscribes itself before adding the FormClosing hook, so the hook is added once. While
        /// no parent form exists, it stays subscribed and tries again on the next handle creation.
        /// </summary>
        private void HookParentFormClosing(object sender, EventArgs e)
        {
            if (this.ParentForm == null)
                return;
            this.HandleCreated -= HookParentFormClosing;
            this.ParentForm.FormClosing += ParentForm_FormClosing;
        }

        #region Wizard Controls

        private void wizardControl1_Next(object sender, EventArgs e)
        {
        }

        private void wizardControl1_Back(object sender, EventArgs e)
        {
        }

        /// Occurs when another wizard page gets selected
        private void wizardControl1_AfterPageSelect(object sender, Syncfusion.Windows.Forms.Tools.WizardPageSelectEventArgs e)
        {
            UpdateNaveBar();
            moveFieldViewer();
        }

        /// Occurs when wizard gets canceled
        private void wizardControl1_Cancel(object sender, EventArgs e)
        {
            // This handler runs both for the wizard's Cancel button and for the parent form
            // closing, and e is whichever event arguments came with the call.
            var result = MessageBox.Show(ValbeVio.MainGUI.Views.Imaging.RecognitionFrame.WizardClosingMsg, "Wizard", MessageBoxButtons.YesNo);
            if (result == DialogResult.Yes)
            {
                if (wMode == WizardMode.TeachingMode)
                {
                    ObjectManager.Instance.Remove(this.mRecipe);

                    // The old recipe have been disposed, just for update tree node  group treeview
                    // to remove the recipe counter.
                    MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.Update(this.mRecipe);
                }
                else if (wMode == WizardMode.ReviewOnlyMode)
                {
                    // Modified is cleared after the restore so that the rolled-back recipe does
                    // not count as changed.
                    mRecipe.RestoreSnapshot();
                    mRecipe.Modified = false;

                }
                else   //Updating mode
                {
                    // Update mode keeps whatever the pages wrote into the recipe and flags it as
                    // modified, even on cancel.
                    mRecipe.Modified = true;
                }
                // Pause playback before ClosingOperation clears the galleries and disposes the
                // viewers.
                WizardBeacon.PauseMovie(activeViewer);
                ClosingOperation();
                // OnCancelClick is raised after ClosingOperation has already disposed this
                // control.
                OnCancelClick(e);
            }
            else
            {
                // Setting Cancel keeps the wizard page, or the parent form, open after the user
                // answers "No".
                if (e is CancelEventArgs)
                    ((CancelEventArgs)e).Cancel = true;
                else if (e is FormClosingEventArgs)
                    ((FormClosingEventArgs)e).Cancel = true;
            }
        }

        /// Occurs when wizard finishes
        private void wizardControl1_Finish(object sender, EventArgs e)
        {
            // Teaching and update modes copy the checkbox into IsUpdateable. The designer keeps
            // that checkbox hidden and no code here shows it, so in teaching mode this copies its
            // default Checked value, true.
            if (wMode != WizardMode.ReviewOnlyMode)
            {
                mRecipe.IsUpdateable = checkBoxEnableUpdate.Checked;
            }
            // Finishing always flags the recipe as modified, even in review-only mode.
            mRecipe.Modified = true;
            // The recipe is selected in the explorer before ClosingOperation disposes the control,
            // and before OnFinishClick is raised.
            MainForm.Instance.SVCellObjectExplorer.SelectedObject = mRecipe;
            ClosingOperation();
            OnFinishClick(e);
        }

        /// <summary>
        /// Resets the global pointer tool, empties both viewers and disposes this control. Dispose
        /// must stay last, because the control cannot be used after it.
        /// </summary>
        protected override void ClosingOperation()
        {
            var item = ToolBarAndMenuManager.Instance.GetBarItem("DefaultPointer");

            // The "DefaultPointer" bar item is cast to ButtonItem. It is clicked only when it is
            // not already checked, so the default tool ends up active.
            if (((ButtonItem)item).Checked != true)
            {
                ToolBarAndMenuManager.Instance.Click(item, false);
            }

            // Both galleries are emptied before Dispose. The Dispose override here releases only
            // the designer components container and then calls the base.
            singleViewer.Gallery.Clear();
            multiViewer.Gallery.Clear();

            Dispose();
        }

        /// <summary>
        /// Does nothing when the help file is missing. Otherwise the topic depends on the selected
        /// page's Name, the recipe type, the mode and the dash style. For example, PageSelectImage
        /// with a motility recipe and dash-delimited files gives configure-a-motilityrecipe.html.
        /// </summary>
        private void HandleHelpClick(object sender, EventArgs e)
        {
            if (File.Exists(GlobalInfo.HelpFilePath))
            {
                string helpKWord = "";
                // The help topic is chosen by the page Name. The blank page is named "Page Select
                // Measurements", so it falls through to the default topic.
                switch (wizardControl1.SelectedWizardPage.Name)
                {
                    case "PageWelcome":
                    case "PageSelectImage":
                        if(isMotilityRecipe)
                        {
                            // HelpFileDelimitedByDashes chooses between the two file-naming styles
                            // of the help topics.
                            helpKWord = (TelmeRen.HelpFileDelimitedByDashes) ? "configure-a-motilityrecipe.html" :
                                                                               "configureamotilityrecipe.html";
                        }
                        else
                        {
                            helpKWord = (TelmeRen.HelpFileDelimitedByDashes) ? "configure-a-soft-tracking-procedure.html" :
                                                                               "configure_a_soft_tracking_procedure.html";
                        }
                        break;
                    case "PageMeasurementType":
                    case "PageChoiceDerivedMeas":
                        if (wMode == WizardMode.TeachingMode)
                        {
                            helpKWord = "measurementconfigurationwizard.html";
                        }
                        else
                        {
                            helpKWord = "measurementrecipeupdatewizard.html";
                        }
                        break;
                    case "PageStdFeatures":
                        helpKWord = (TelmeRen.HelpFileDelimitedByDashes) ? @"measurement-type-selection.html" :
                                                                           @"measurementtypeselection.html";
                        break;
                    case "PageDerivedMeas":
                        helpKWord = (TelmeRen.HelpFileDelimitedByDashes) ? @"measurement-derivation.html" :
                                                                           @"measurementderivation.html";
                        break;
                    case "PageEnd":
                        helpKWord = (TelmeRen.HelpFileDelimitedByDashes) ? @"teach-a-tracking-recipe.html" :
                                                                           @"teachatrackingrecipe.html";
                        break;
                    // PageSoftTrackMeasures has no case of its own, so it also gets this
                    // mode-dependent topic.
                    default:
                        if (wMode == WizardMode.TeachingMode)
                        {
                            helpKWord = "measurementconfigurationwizard.html";
                        }
                        else
                        {
                            helpKWord = "measurementrecipeupdatewizard.html";
                        }
                        break;
                }

                HelpManager.ShowHelp(this, GlobalInfo.HelpFilePath, helpKWord, null);
            }
        }

        private void PageWelcome_PageLoad(object sender, EventArgs e)
        {

        }

        private void PageSelectImage_PageLoad(object sender, EventArgs e)
        {
            this.PageSelectImage.Title = this.mRecipe.Name;
            // The viewer shows whatever field list was set through TeachingFOVs before this page
            // loaded.
            this.activeViewer.FList = teachingFovs;
            this.activeViewer.SelectActiveFov();
            this.activeViewer.Gallery.ZoomToAll(true);
            // BringToFront lifts the active viewer above the multi viewer that initFieldViewer
            // placed on this page.
            this.activeViewer.BringToFront();
        }

        /// <summary>
        /// Reapplies the LUT windowing state from the zoom bar to the viewer that is active now.
        /// </summary>
        private void HandleLUTToggled(object sender, EventArgs e)
        {
            WizardBeacon.SetViewerLUTSettings(activeViewer, zoomBar.LUTOn);
        }

        private void HandleActiveFOVChanged(object sender, EventArgs e)
        {
            WizardBeacon.SetViewerLUTSettings(activeViewer, zoomBar.LUTOn);
        }

        /// <summary>
        /// Writes the edited parameters into the sub-recipe when leaving the image page. The checks
        /// run in the order motility, 3D motility, soft, and only the first panel with a Recipe is
        /// saved.
        /// </summary>
        private void PageSelectImage_NextClick(object sender, EventArgs e)
        {
            if (this.motilityParamPanel.Recipe != null)
            {               
                this.motilityParamPanel.SaveParamsToRecipe();
            }
            else if (this.motilityCell3DParamPanel.Recipe != null)
            {
                this.motilityCell3DParamPanel.SaveParamsToRecipe();
            }
            else if (this.softParamPanel.Recipe != null)
            {
                this.softParamPanel.SaveParamsToRecipe();
            }
        }

        private void PageEnd_PageLoad(object sender, EventArgs e)
        {
            // In teaching mode the checkbox keeps its designer default, which is checked. In the
            // other modes it shows the recipe's current setting.
            if (wMode != WizardMode.TeachingMode)
            {
                this.PageEnd.Title = "End of Procedure";
                this.PageEnd.Description = "You have finished reviewing this tracking procedure.";
                checkBoxEnableUpdate.Checked = mRecipe.IsUpdateable;
            }
            // Review-only mode shows the setting but does not allow it to be changed.
            checkBoxEnableUpdate.Enabled = !(wMode == WizardMode.ReviewOnlyMode);
        }

        private void PageEnd_ValidatePage(object sender, CancelEventArgs e)
        {
        }

        private void PageEnd_NextClick(object sender, EventArgs e)
        {
        }

        #endregion

        /// update nav bar
        private void UpdateNaveBar()
        {
        }

        /// <summary>
        /// Re-parents the one zoom bar and the single viewer onto the page just selected, so this
        /// pair of controls serves every page except welcome and end.
        /// </summary>
        private void moveFieldViewer()
        {
            // The welcome and end pages have no image area, so the viewer and zoom bar stay where
            // they are.
            if (wizardControl1.SelectedWizardPage == null || wizardControl1.SelectedWizardPage == PageWelcome || wizardControl1.SelectedWizardPage == PageEnd)
                return;

            //remove zoom bar from its parent 
            if (zoomBar.Parent != null)
            {
                // The show-image toggle is switched off each time the bar moves, so the
                // original-image state never carries over to another page.
                zoomBar.ShowImage = false;
                // Zoom controls are enabled only when the show-image toggle is hidden.
                // InitWithRecipe hides that toggle.
                zoomBar.ZoomControlsEnabled = !zoomBar.ShowImageVisible;
                zoomBar.Parent.Controls.Remove(zoomBar);
                wizardControl1.SelectedWizardPage.Controls.Add(zoomBar);
                zoomBar.BringToFront();
                zoomBar.Refresh();
            }

            //remove field viewer from all parents if any
            RemoveViewerFromParent(singleViewer);

            if (singleViewer != null)
            {
                wizardControl1.SelectedWizardPage.Controls.Add(singleViewer);
            }

            singleViewer.Gallery.ZoomToAll(true);
        }

        protected override void setActiveViewer(FieldViewer viewer, bool bringToFront)
        {
            base.setActiveViewer(viewer, bringToFront);

            // The multi-image viewer is zoomed to fit whenever it becomes the active viewer.
            if (viewer == multiViewer)
            {
                activeViewer.Gallery.ZoomToAll(true);
            }
        }

        #endregion

        #region Component Designer generated code

        private System.ComponentModel.IContainer components;
        private WizardNavBar wizardNavBar;
        public Syncfusion.Windows.Forms.Tools.WizardControl wizardControl1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private Syncfusion.Windows.Forms.Tools.GradientPanel gradientPanel1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private Syncfusion.Windows.Forms.Tools.WizardContainer wizardContainer1;
        private Syncfusion.Windows.Forms.Tools.WizardControlPage PageWelcome;
        private System.Windows.Forms.Label WelcomeLabel;
        private Syncfusion.Windows.Forms.Tools.WizardControlPage PageSelectImage;
        /// <summary>
        /// Table whose middle row holds the single parameter panel placed by the Insert methods.
        /// </summary>
        private System.Windows.Forms.TableLayoutPanel panel1;
        private System.Windows.Forms.Label labelSelectImage;
        private Syncfusion.Windows.Forms.Tools.WizardControlPage PageBlank;
        private System.Windows.Forms.TableLayoutPanel pnlBlankPageControls;
        private Syncfusion.Windows.Forms.Tools.WizardControlPage PageEnd;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.Label label7;
        private WizardZoomBar zoomBar;
        /// <summary>
        /// Hidden by the designer. wizardControl1_Finish copies its Checked value into
        /// IsUpdateable, and PageEnd_PageLoad fills it from the recipe outside teaching mode.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBoxEnableUpdate;
        private Syncfusion.Windows.Forms.Tools.WizardControlPage PageSoftTrackMeasures;
        private System.Windows.Forms.Panel panel10;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.Label label29;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.NumericUpDown sampleWindowUpDownSoftTrack;
        private System.Windows.Forms.NumericUpDown diffusionWindowSizeUpDown;
        private System.Windows.Forms.NumericUpDown outsideRingRadiusUpDown;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.Label label28;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.Label label32;
        private System.Windows.Forms.NumericUpDown secondIntensityChannelIdxUpDown;
        private System.Windows.Forms.Label label30;
        private System.Windows.Forms.NumericUpDown trackPointRadiusUpDown;
        private System.Windows.Forms.Label label31;
        private System.Windows.Forms.NumericUpDown firstIntensityChanIdxUpDown;
        /// <summary>
        /// Only one of these three panels sits in panel1 at a time, and the designer starts with
        /// the motility panel in row 1.
        /// </summary>
        private ValbeVio.SVTracking.MotilityTracking.MotilityTrackingParamsPanel motilityParamPanel;
        private ValbeVio.SVTracking.SoftTracking.SoftTrackingParamsPanel softParamPanel;
        private ValbeVio.SVTracking.MotilityTracking_Cell3D.MotilityTracking_Cell3DParamsPanel motilityCell3DParamPanel;

        /// <summary>
        /// Reached through the Dispose call in ClosingOperation. It releases the components
        /// container, which was passed to most page constructors in InitializeComponent, and then
        /// calls the base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the designer layout: a wizard control with four registered pages (welcome, image,
        /// end and soft-track measures), the blank page placed in the container but not registered,
        /// and the navigation bar docked on the left. Layout stays suspended for the whole build
        /// and is resumed at the end.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NewTrackingWizard));
            this.wizardControl1 = new Syncfusion.Windows.Forms.Tools.WizardControl();
            this.gradientPanel1 = new Syncfusion.Windows.Forms.Tools.GradientPanel();
            this.motilityParamPanel = new ValbeVio.SVTracking.MotilityTracking.MotilityTrackingParamsPanel();
            this.softParamPanel = new ValbeVio.SVTracking.SoftTracking.SoftTrackingParamsPanel();
            this.motilityCell3DParamPanel = new ValbeVio.SVTracking.MotilityTracking_Cell3D.MotilityTracking_Cell3DParamsPanel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.wizardContainer1 = new Syncfusion.Windows.Forms.Tools.WizardContainer();
            this.PageWelcome = new Syncfusion.Windows.Forms.Tools.WizardControlPage(this.components);
            this.WelcomeLabel = new System.Windows.Forms.Label();
            this.PageSelectImage = new Syncfusion.Windows.Forms.Tools.WizardControlPage(this.components);
            this.zoomBar = new WizardZoomBar();
            this.panel1 = new System.Windows.Forms.TableLayoutPanel();
            this.PageBlank = new Syncfusion.Windows.Forms.Tools.WizardControlPage();
            this.pnlBlankPageControls = new System.Windows.Forms.TableLayoutPanel();
            this.label25 = new System.Windows.Forms.Label();
            this.labelSelectImage = new System.Windows.Forms.Label();
            this.PageEnd = new Syncfusion.Windows.Forms.Tools.WizardControlPage(this.components);
            this.panel3 = new System.Windows.Forms.Panel();
            this.checkBoxEnableUpdate = new System.Windows.Forms.CheckBox();
            this.label7 = new System.Windows.Forms.Label();
            this.PageSoftTrackMeasures = new Syncfusion.Windows.Forms.Tools.WizardControlPage(this.components);
            this.panel10 = new System.Windows.Forms.Panel();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.label32 = new System.Windows.Forms.Label();
            this.secondIntensityChannelIdxUpDown = new System.Windows.Forms.NumericUpDown();
            this.label29 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.sampleWindowUpDownSoftTrack = new System.Windows.Forms.NumericUpDown();
            this.diffusionWindowSizeUpDown = new System.Windows.Forms.NumericUpDown();
            this.outsideRingRadiusUpDown = new System.Windows.Forms.NumericUpDown();
            this.label24 = new System.Windows.Forms.Label();
            this.label28 = new System.Windows.Forms.Label();
            this.label30 = new System.Windows.Forms.Label();
            this.trackPointRadiusUpDown = new System.Windows.Forms.NumericUpDown();
            this.label31 = new System.Windows.Forms.Label();
            this.firstIntensityChanIdxUpDown = new System.Windows.Forms.NumericUpDown();
            this.label22 = new System.Windows.Forms.Label();
            this.wizardNavBar = new WizardNavBar();
            ((System.ComponentModel.ISupportInitialize)(this.wizardControl1)).BeginInit();
            this.wizardControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gradientPanel1)).BeginInit();
            this.gradientPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.wizardContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageWelcome)).BeginInit();
            this.PageWelcome.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageSelectImage)).BeginInit();
            this.PageSelectImage.SuspendLayout();
            this.panel1.SuspendLayout();
            this.PageBlank.SuspendLayout();
            this.pnlBlankPageControls.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageEnd)).BeginInit();
            this.PageEnd.SuspendLayout();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageSoftTrackMeasures)).BeginInit();
            this.PageSoftTrackMeasures.SuspendLayout();
            this.panel10.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.secondIntensityChannelIdxUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sampleWindowUpDownSoftTrack)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.diffusionWindowSizeUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.outsideRingRadiusUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackPointRadiusUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.firstIntensityChanIdxUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // wizardControl1
            // 
            this.wizardControl1.BackButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.wizardControl1.BackButton.Appearance = Syncfusion.Windows.Forms.ButtonAppearance.WindowsXP;
            this.wizardControl1.BackButton.Location = new System.Drawing.Point(394, 509);
            this.wizardControl1.BackButton.Name = "backButton";
            this.wizardControl1.BackButton.Text = "<< Back";
            this.wizardControl1.BackButtonCausesValidation = false;
            this.wizardControl1.Banner = null;
            this.wizardControl1.BannerPanel = this.gradientPanel1;
            this.wizardControl1.CancelButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.wizardControl1.CancelButton.Appearance = Syncfusion.Windows.Forms.ButtonAppearance.WindowsXP;
            this.wizardControl1.CancelButton.Location = new System.Drawing.Point(549, 509);
            this.wizardControl1.CancelButton.Name = "cancelButton";
            this.wizardControl1.CancelButton.Text = "Cancel";
            this.wizardControl1.Controls.Add(this.wizardContainer1);
            this.wizardControl1.Controls.Add(this.gradientPanel1);
            this.wizardControl1.Description = this.label2;
            this.wizardControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wizardControl1.FinishButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.wizardControl1.FinishButton.Appearance = Syncfusion.Windows.Forms.ButtonAppearance.WindowsXP;
            this.wizardControl1.FinishButton.Enabled = false;
            this.wizardControl1.FinishButton.Location = new System.Drawing.Point(549, 509);
            this.wizardControl1.FinishButton.Name = "finishButton";
            this.wizardControl1.FinishButton.Text = "Finish";
            this.wizardControl1.FinishButton.Visible = false;
            this.wizardControl1.GridBagLayout.ContainerControl = this.wizardControl1;
            this.wizardControl1.HelpButton.Appearance = Syncfusion.Windows.Forms.ButtonAppearance.WindowsXP;
            this.wizardControl1.HelpButton.Location = new System.Drawing.Point(629, 509);
            this.wizardControl1.HelpButton.Name = "helpButton";
            this.wizardControl1.HelpButton.Text = "Help";
            this.wizardControl1.Location = new System.Drawing.Point(116, 0);
            this.wizardControl1.Name = "wizardControl1";
            this.wizardControl1.NextButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.wizardControl1.NextButton.Appearance = Syncfusion.Windows.Forms.ButtonAppearance.WindowsXP;
            this.wizardControl1.NextButton.Location = new System.Drawing.Point(469, 509);
            this.wizardControl1.NextButton.Name = "nextButton";
            this.wizardControl1.NextButton.Text = "Next >>";
            this.wizardControl1.SelectedWizardPage = this.PageSelectImage;
            this.wizardControl1.Size = new System.Drawing.Size(709, 537);
            this.wizardControl1.TabIndex = 1;
            this.wizardControl1.Title = this.label1;
            this.wizardControl1.WizardPageContainer = this.wizardContainer1;
            this.wizardControl1.WizardPages = new Syncfusion.Windows.Forms.Tools.WizardControlPage[] {
            this.PageWelcome,
            this.PageSelectImage,
            this.PageEnd,
            this.PageSoftTrackMeasures};
            this.wizardControl1.Help += new System.EventHandler(this.HandleHelpClick);
            this.wizardControl1.Finish += new System.EventHandler(this.wizardControl1_Finish);
            this.wizardControl1.Cancel += new System.EventHandler(this.wizardControl1_Cancel);
            this.wizardControl1.Next += new System.EventHandler(this.wizardControl1_Next);
            this.wizardControl1.Back += new System.EventHandler(this.wizardControl1_Back);
            this.wizardControl1.AfterPageSelect += new Syncfusion.Windows.Forms.Tools.Wizard.WizardPageSelectEventHandler(this.wizardControl1_AfterPageSelect);
            // 
            // gradientPanel1
            // 
            this.gradientPanel1.Border3DStyle = System.Windows.Forms.Border3DStyle.Flat;
            this.gradientPanel1.BorderColor = System.Drawing.Color.Black;
            this.gradientPanel1.BorderSides = System.Windows.Forms.Border3DSide.Bottom;
            this.gradientPanel1.Controls.Add(this.pictureBox1);
            this.gradientPanel1.Controls.Add(this.label1);
            this.gradientPanel1.Controls.Add(this.label2);
            this.gradientPanel1.Location = new System.Drawing.Point(0, 0);
            this.gradientPanel1.Name = "gradientPanel1";
            this.gradientPanel1.Size = new System.Drawing.Size(709, 70);
            this.gradientPanel1.TabIndex = 12;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(638, 4);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(61, 61);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(10, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(162, 15);
            this.label1.TabIndex = 1;
            this.label1.Text = "Select a teaching image";
            // 
            // label2
            // 
            this.label2.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(20, 30);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(0, 15);
            this.label2.TabIndex = 2;
            // 
            // wizardContainer1
            // 
            this.wizardContainer1.Controls.Add(this.PageWelcome);
            this.wizardContainer1.Controls.Add(this.PageSelectImage);
            this.wizardContainer1.Controls.Add(this.PageEnd);
            this.wizardContainer1.Controls.Add(this.PageSoftTrackMeasures);
            this.wizardContainer1.Controls.Add(this.PageBlank);
            this.wizardContainer1.Location = new System.Drawing.Point(0, 70);
            this.wizardContainer1.Name = "wizardContainer1";
            this.wizardContainer1.Size = new System.Drawing.Size(709, 426);
            this.wizardContainer1.TabIndex = 1;
            // 
            // PageWelcome
            // 
            this.PageWelcome.BackEnabled = false;
            this.PageWelcome.BorderColor = System.Drawing.Color.Black;
            this.PageWelcome.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.PageWelcome.Controls.Add(this.WelcomeLabel);
            this.PageWelcome.Description = "Welcome!";
            this.PageWelcome.FinishEnabled = false;
            this.PageWelcome.FinishVisible = false;
            this.PageWelcome.FullPage = false;
            this.PageWelcome.LayoutName = "Card1";
            this.PageWelcome.Location = new System.Drawing.Point(0, 0);
            this.PageWelcome.Name = "PageWelcome";
            this.PageWelcome.NextPage = null;
            this.PageWelcome.PreviousPage = null;
            this.PageWelcome.Size = new System.Drawing.Size(709, 426);
            this.PageWelcome.TabIndex = 0;
            this.PageWelcome.Title = "Tracking Wizard";
            this.PageWelcome.PageLoad += new System.EventHandler(this.PageWelcome_PageLoad);
            // 
            // WelcomeLabel
            // 
            this.WelcomeLabel.AutoEllipsis = true;
            this.WelcomeLabel.BackColor = System.Drawing.Color.Transparent;
            this.WelcomeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.WelcomeLabel.Location = new System.Drawing.Point(6, 3);
            this.WelcomeLabel.Name = "WelcomeLabel";
            this.WelcomeLabel.Size = new System.Drawing.Size(355, 82);
            this.WelcomeLabel.TabIndex = 3;
            this.WelcomeLabel.Text = resources.GetString("WelcomeLabel.Text");
            // 
            // PageSelectImage
            // 
            this.PageSelectImage.BorderColor = System.Drawing.Color.Black;
            this.PageSelectImage.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.PageSelectImage.Controls.Add(this.zoomBar);
            this.PageSelectImage.Controls.Add(this.panel1);
            this.PageSelectImage.Description = "";
            this.PageSelectImage.FinishEnabled = false;
            this.PageSelectImage.FinishVisible = false;
            this.PageSelectImage.FullPage = false;
            this.PageSelectImage.LayoutName = "Card2";
            this.PageSelectImage.Location = new System.Drawing.Point(0, 0);
            this.PageSelectImage.Name = "PageSelectImage";
            this.PageSelectImage.NextPage = null;
            this.PageSelectImage.PreviousPage = null;
            this.PageSelectImage.Size = new System.Drawing.Size(709, 426);
            this.PageSelectImage.TabIndex = 1;
            this.PageSelectImage.Title = "Select a teaching image";
            this.PageSelectImage.NextClick += new System.EventHandler(this.PageSelectImage_NextClick);
            this.PageSelectImage.PageLoad += new System.EventHandler(this.PageSelectImage_PageLoad);
            this.PageSelectImage.BackEnabled = false;
            // 
            // zoomBar
            // 
            this.zoomBar.Dock = System.Windows.Forms.DockStyle.Top;
            this.zoomBar.Location = new System.Drawing.Point(0, 0);
            this.zoomBar.Name = "zoomBar";
            this.zoomBar.ShowImage = false;
            this.zoomBar.ShowImageVisible = false;
            this.zoomBar.Size = new System.Drawing.Size(309, 27);
            this.zoomBar.TabIndex = 6;
            this.zoomBar.ToggleConfidenceVisible = false;
            this.zoomBar.ToggleMaskOn = false;
            this.zoomBar.ToggleMaskVisible = false;
            this.zoomBar.ViewControlsVisible = false;
            this.zoomBar.ZoomControlsEnabled = true;
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.panel1.Controls.Add(this.label25, 0, 2);
            this.panel1.Controls.Add(this.motilityParamPanel, 0, 1);
            this.panel1.Controls.Add(this.labelSelectImage, 0, 0);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel1.Location = new System.Drawing.Point(309, 0);
            this.panel1.Name = "panel1";
            this.panel1.RowCount = 1;
            this.panel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.panel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.panel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.panel1.Size = new System.Drawing.Size(600, 426);
            this.panel1.TabIndex = 5;
            // 
            // motilityParamPanel
            // 
            this.motilityParamPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            // 
            // label25
            // 
            this.label25.AutoEllipsis = true;
            this.label25.AutoSize = true;
            this.label25.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.label25.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.label25.Location = new System.Drawing.Point(3, 409);
            this.label25.Name = "label25";
            this.label25.Size = new System.Drawing.Size(392, 15);
            this.label25.TabIndex = 5;
            this.label25.Text = "When you're done, click \"Next\" to continue. ";
            // 
            // labelSelectImage
            // 
            this.labelSelectImage.AutoEllipsis = true;
            this.labelSelectImage.AutoSize = true;
            this.labelSelectImage.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelSelectImage.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.labelSelectImage.Location = new System.Drawing.Point(3, 0);
            this.labelSelectImage.Name = "labelSelectImage";
            this.labelSelectImage.Size = new System.Drawing.Size(392, 15);
            this.labelSelectImage.TabIndex = 2;
            this.labelSelectImage.Text = "Please select an image for measurement procedure teaching. \r\n";
            // 
            // PageBlank
            // 
            this.PageBlank.BorderColor = System.Drawing.Color.Black;
            this.PageBlank.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.PageBlank.Controls.Add(this.pnlBlankPageControls);
            this.PageBlank.Description = "";
            this.PageBlank.FinishEnabled = false;
            this.PageBlank.FinishVisible = false;
            this.PageBlank.FullPage = false;
            this.PageBlank.LayoutName = "Card2";
            this.PageBlank.Location = new System.Drawing.Point(0, 0);
            this.PageBlank.Name = "Page Select Measurements";
            this.PageBlank.NextPage = null;
            this.PageBlank.PreviousPage = null;
            this.PageBlank.Size = new System.Drawing.Size(709, 426);
            this.PageBlank.TabIndex = 1;
            this.PageBlank.Title = "Select your measurements";
            this.PageBlank.PageLoad += new System.EventHandler(this.PageMeasurement_PageLoad);
            // 
            // pnlBlankPageControls
            // 
            this.pnlBlankPageControls.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlBlankPageControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.pnlBlankPageControls.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlBlankPageControls.Location = new System.Drawing.Point(309, 0);
            this.pnlBlankPageControls.Name = "panel1";
            this.pnlBlankPageControls.RowCount = 1;
            this.pnlBlankPageControls.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlBlankPageControls.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.pnlBlankPageControls.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlBlankPageControls.Size = new System.Drawing.Size(400, 426);
            this.pnlBlankPageControls.TabIndex = 5;
            // 
            // PageEnd
            // 
            this.PageEnd.BorderColor = System.Drawing.Color.Black;
            this.PageEnd.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.PageEnd.CancelEnabled = false;
            this.PageEnd.CancelOverFinish = false;
            this.PageEnd.CancelVisible = false;
            this.PageEnd.Controls.Add(this.panel3);
            this.PageEnd.Description = "Congratulations! You have successfully created a measurement procedure using the wizard.";
            this.PageEnd.FullPage = false;
            this.PageEnd.LayoutName = "Card3";
            this.PageEnd.Location = new System.Drawing.Point(0, 0);
            this.PageEnd.Name = "PageEnd";
            this.PageEnd.NextEnabled = false;
            this.PageEnd.NextPage = null;
            this.PageEnd.PreviousPage = this.PageSoftTrackMeasures;
            this.PageEnd.Size = new System.Drawing.Size(709, 426);
            this.PageEnd.TabIndex = 3;
            this.PageEnd.Title = "Wizard Complete";
            this.PageEnd.NextClick += new System.EventHandler(this.PageEnd_NextClick);
            this.PageEnd.ValidatePage += new System.ComponentModel.CancelEventHandler(this.PageEnd_ValidatePage);
            this.PageEnd.PageLoad += new System.EventHandler(this.PageEnd_PageLoad);
            // 
            // panel3
            // 
            this.panel3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel3.Controls.Add(this.checkBoxEnableUpdate);
            this.panel3.Controls.Add(this.label7);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel3.Location = new System.Drawing.Point(408, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(301, 426);
            this.panel3.TabIndex = 7;
            // 
            // checkBoxEnableUpdate
            // 
            this.checkBoxEnableUpdate.AutoSize = true;
            this.checkBoxEnableUpdate.Checked = true;
            this.checkBoxEnableUpdate.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxEnableUpdate.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBoxEnableUpdate.Location = new System.Drawing.Point(6, 5);
            this.checkBoxEnableUpdate.Name = "checkBoxEnableUpdate";
            this.checkBoxEnableUpdate.Size = new System.Drawing.Size(210, 19);
            this.checkBoxEnableUpdate.TabIndex = 32;
            this.checkBoxEnableUpdate.Text = "Enable update for this procedure. ";
            this.checkBoxEnableUpdate.UseVisualStyleBackColor = true;
            this.checkBoxEnableUpdate.Visible = false;
            // 
            // label7
            // 
            this.label7.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.label7.AutoEllipsis = true;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new System.Drawing.Point(3, 401);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(281, 23);
            this.label7.TabIndex = 31;
            this.label7.Text = "Click \"Finish\" to end Wizard. ";
            // 
            // PageSoftTrackMeasures
            // 
            this.PageSoftTrackMeasures.BorderColor = System.Drawing.Color.Black;
            this.PageSoftTrackMeasures.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.PageSoftTrackMeasures.Controls.Add(this.panel10);
            this.PageSoftTrackMeasures.Description = "This page is used to select Soft Tracking measurements";
            this.PageSoftTrackMeasures.FullPage = false;
            this.PageSoftTrackMeasures.LayoutName = "Card4";
            this.PageSoftTrackMeasures.Location = new System.Drawing.Point(0, 0);
            this.PageSoftTrackMeasures.Name = "PageSoftTrackMeasures";
            this.PageSoftTrackMeasures.NextPage = this.PageEnd;
            this.PageSoftTrackMeasures.PreviousPage = null;
            this.PageSoftTrackMeasures.Size = new System.Drawing.Size(709, 426);
            this.PageSoftTrackMeasures.TabIndex = 10;
            this.PageSoftTrackMeasures.Title = "Choose Soft Tracking Measures";
            // 
            // panel10
            // 
            this.panel10.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel10.Controls.Add(this.tableLayoutPanel3);
            this.panel10.Controls.Add(this.label22);
            this.panel10.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel10.Location = new System.Drawing.Point(408, 0);
            this.panel10.Name = "panel10";
            this.panel10.Size = new System.Drawing.Size(301, 426);
            this.panel10.TabIndex = 9;
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.ColumnCount = 2;
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 115F));
            this.tableLayoutPanel3.Controls.Add(this.label32, 0, 8);
            this.tableLayoutPanel3.Controls.Add(this.secondIntensityChannelIdxUpDown, 0, 8);
            this.tableLayoutPanel3.Controls.Add(this.label29, 0, 5);
            this.tableLayoutPanel3.Controls.Add(this.label8, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.sampleWindowUpDownSoftTrack, 1, 2);
            this.tableLayoutPanel3.Controls.Add(this.diffusionWindowSizeUpDown, 1, 4);
            this.tableLayoutPanel3.Controls.Add(this.outsideRingRadiusUpDown, 1, 5);
            this.tableLayoutPanel3.Controls.Add(this.label24, 0, 2);
            this.tableLayoutPanel3.Controls.Add(this.label28, 0, 4);
            this.tableLayoutPanel3.Controls.Add(this.label30, 0, 6);
            this.tableLayoutPanel3.Controls.Add(this.trackPointRadiusUpDown, 1, 6);
            this.tableLayoutPanel3.Controls.Add(this.label31, 0, 7);
            this.tableLayoutPanel3.Controls.Add(this.firstIntensityChanIdxUpDown, 1, 7);
            this.tableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanel3.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 9;
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.Size = new System.Drawing.Size(299, 205);
            this.tableLayoutPanel3.TabIndex = 32;
            // 
            // label32
            // 
            this.label32.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label32.AutoSize = true;
            this.label32.Location = new System.Drawing.Point(3, 185);
            this.label32.Name = "label32";
            this.label32.Size = new System.Drawing.Size(157, 13);
            this.label32.TabIndex = 37;
            this.label32.Text = "Second Intensity Channel Index";
            // 
            // secondIntensityChannelIdxUpDown
            // 
            this.secondIntensityChannelIdxUpDown.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.secondIntensityChannelIdxUpDown.Location = new System.Drawing.Point(187, 182);
            this.secondIntensityChannelIdxUpDown.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.secondIntensityChannelIdxUpDown.Name = "secondIntensityChannelIdxUpDown";
            this.secondIntensityChannelIdxUpDown.Size = new System.Drawing.Size(56, 20);
            this.secondIntensityChannelIdxUpDown.TabIndex = 36;
            this.secondIntensityChannelIdxUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.secondIntensityChannelIdxUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label29
            // 
            this.label29.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label29.AutoSize = true;
            this.label29.Location = new System.Drawing.Point(3, 107);
            this.label29.Name = "label29";
            this.label29.Size = new System.Drawing.Size(104, 13);
            this.label29.TabIndex = 31;
            this.label29.Text = "Outside Ring Radius";
            // 
            // label8
            // 
            this.label8.AutoEllipsis = true;
            this.tableLayoutPanel3.SetColumnSpan(this.label8, 2);
            this.label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label8.Location = new System.Drawing.Point(3, 0);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(260, 20);
            this.label8.TabIndex = 23;
            this.label8.Text = "Measurement Options:";
            // 
            // sampleWindowUpDownSoftTrack
            // 
            this.sampleWindowUpDownSoftTrack.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.sampleWindowUpDownSoftTrack.Location = new System.Drawing.Point(187, 52);
            this.sampleWindowUpDownSoftTrack.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.sampleWindowUpDownSoftTrack.Name = "sampleWindowUpDownSoftTrack";
            this.sampleWindowUpDownSoftTrack.Size = new System.Drawing.Size(56, 20);
            this.sampleWindowUpDownSoftTrack.TabIndex = 25;
            this.sampleWindowUpDownSoftTrack.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.sampleWindowUpDownSoftTrack.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // diffusionWindowSizeUpDown
            // 
            this.diffusionWindowSizeUpDown.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.diffusionWindowSizeUpDown.Location = new System.Drawing.Point(187, 78);
            this.diffusionWindowSizeUpDown.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.diffusionWindowSizeUpDown.Name = "diffusionWindowSizeUpDown";
            this.diffusionWindowSizeUpDown.Size = new System.Drawing.Size(56, 20);
            this.diffusionWindowSizeUpDown.TabIndex = 27;
            this.diffusionWindowSizeUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.diffusionWindowSizeUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // outsideRingRadiusUpDown
            // 
            this.outsideRingRadiusUpDown.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.outsideRingRadiusUpDown.Location = new System.Drawing.Point(187, 104);
            this.outsideRingRadiusUpDown.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.outsideRingRadiusUpDown.Name = "outsideRingRadiusUpDown";
            this.outsideRingRadiusUpDown.Size = new System.Drawing.Size(56, 20);
            this.outsideRingRadiusUpDown.TabIndex = 28;
            this.outsideRingRadiusUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.outsideRingRadiusUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label24
            // 
            this.label24.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label24.AutoSize = true;
            this.label24.Location = new System.Drawing.Point(3, 55);
            this.label24.Name = "label24";
            this.label24.Size = new System.Drawing.Size(107, 13);
            this.label24.TabIndex = 29;
            this.label24.Text = "Sample Window Size";
            // 
            // label28
            // 
            this.label28.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label28.AutoSize = true;
            this.label28.Location = new System.Drawing.Point(3, 81);
            this.label28.Name = "label28";
            this.label28.Size = new System.Drawing.Size(113, 13);
            this.label28.TabIndex = 30;
            this.label28.Text = "Diffusion Window Size";
            // 
            // label30
            // 
            this.label30.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label30.AutoSize = true;
            this.label30.Location = new System.Drawing.Point(3, 133);
            this.label30.Name = "label30";
            this.label30.Size = new System.Drawing.Size(98, 13);
            this.label30.TabIndex = 33;
            this.label30.Text = "Track Point Radius";
            // 
            // trackPointRadiusUpDown
            // 
            this.trackPointRadiusUpDown.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.trackPointRadiusUpDown.Location = new System.Drawing.Point(187, 130);
            this.trackPointRadiusUpDown.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.trackPointRadiusUpDown.Name = "trackPointRadiusUpDown";
            this.trackPointRadiusUpDown.Size = new System.Drawing.Size(56, 20);
            this.trackPointRadiusUpDown.TabIndex = 32;
            this.trackPointRadiusUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.trackPointRadiusUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label31
            // 
            this.label31.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label31.AutoSize = true;
            this.label31.Location = new System.Drawing.Point(3, 159);
            this.label31.Name = "label31";
            this.label31.Size = new System.Drawing.Size(127, 13);
            this.label31.TabIndex = 35;
            this.label31.Text = "First Intensity Channel Idx";
            // 
            // firstIntensityChanIdxUpDown
            // 
            this.firstIntensityChanIdxUpDown.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.firstIntensityChanIdxUpDown.Location = new System.Drawing.Point(187, 156);
            this.firstIntensityChanIdxUpDown.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.firstIntensityChanIdxUpDown.Name = "firstIntensityChanIdxUpDown";
            this.firstIntensityChanIdxUpDown.Size = new System.Drawing.Size(56, 20);
            this.firstIntensityChanIdxUpDown.TabIndex = 34;
            this.firstIntensityChanIdxUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.firstIntensityChanIdxUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label22
            // 
            this.label22.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.label22.AutoEllipsis = true;
            this.label22.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label22.Location = new System.Drawing.Point(4, 401);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(281, 23);
            this.label22.TabIndex = 31;
            this.label22.Text = "When you're done, click \"Next\" to continue. ";
            // 
            // wizardNavBar
            // 
            this.wizardNavBar.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.wizardNavBar.Dock = System.Windows.Forms.DockStyle.Left;
            this.wizardNavBar.Location = new System.Drawing.Point(0, 0);
            this.wizardNavBar.Name = "wizardNavBar";
            this.wizardNavBar.Size = new System.Drawing.Size(116, 537);
            this.wizardNavBar.TabIndex = 0;
            // 
            // NewTrackingWizard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.wizardControl1);
            this.Controls.Add(this.wizardNavBar);
            this.Name = "NewTrackingWizard";
            this.Size = new System.Drawing.Size(825, 537);
            ((System.ComponentModel.ISupportInitialize)(this.wizardControl1)).EndInit();
            this.wizardControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gradientPanel1)).EndInit();
            this.gradientPanel1.ResumeLayout(false);
            this.gradientPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.wizardContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PageWelcome)).EndInit();
            this.PageWelcome.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PageSelectImage)).EndInit();
            this.PageSelectImage.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageBlank)).EndInit();
            this.PageBlank.ResumeLayout(false);
            this.pnlBlankPageControls.ResumeLayout(false);
            this.pnlBlankPageControls.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageEnd)).EndInit();
            this.PageEnd.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageSoftTrackMeasures)).EndInit();
            this.PageSoftTrackMeasures.ResumeLayout(false);
            this.panel10.ResumeLayout(false);
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.secondIntensityChannelIdxUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sampleWindowUpDownSoftTrack)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.diffusionWindowSizeUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.outsideRingRadiusUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackPointRadiusUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.firstIntensityChanIdxUpDown)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
