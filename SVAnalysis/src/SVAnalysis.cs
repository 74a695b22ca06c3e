/*
 * Adds an analysis module to the main GUI: it builds a toolbar of analysis buttons, answers ribbon
 * and popup events for object and trajectory display, registers gating recipes with the object
 * explorer, and applies those recipes to fields. A recipe's rules are split into groups joined by
 * OR, each group a chain of AND rules, and every object, track point or track is tested against
 * values fetched from DataManager by sample ID. Passing items can become a subset, a per-frame
 * count series, a gate mask, a classification statistic, location-map tags or cropped, saved track
 * fields. Checking the rules button builds a GatingRecipeParamsPanel on the frame and wires its
 * gate button, the frame's ModelChanging event and the static RecipeExecuted event; the last two
 * tear the panel down again. The WPF popup for the trajectory window size reuses one host, control
 * and container held in fields across loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using DevComponents.DotNetBar;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.Examination.Thresholding;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.Presentation.Support;
using ValbeVio.SVAnalysis.Controls;
using ValbeVio.SVAnalysis.Recipes;
using ValbeVio.SVAnalysis.Views;
using FENDEVO;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Recipe;
using DravoNia.Utility;
using DravoNia.Utility.Job;
using Image = DravoNia.Imaging.Image;
using Action = System.Action;

namespace ValbeVio.SVAnalysis
{
    /// <summary>
    /// Represents the track analysis module.
    /// </summary>
    [ValbeVio.MainGUI.Modules.ModuleAttribute("Analysis")]
    public class SVAnalysis : SVModule
    {
        /// <summary>
        /// Created lazily in OnPopupContainerLoad and kept for the module's lifetime, so every
        /// later opening of the TrajWindowSize popup reuses the same host, TrackDisplayOptions
        /// control and container; the locals with these names in Initialize are separate throwaway
        /// objects.
        /// </summary>
        private System.Windows.Forms.Integration.ElementHost wpfHost;
        private ValbeVio.SVAnalysis.Controls.TrackDisplayOptions wpfControl;
        private System.Windows.Forms.UserControl userControl;

        /// <summary>
        /// The name of the icons used in the tree views.
        /// </summary>
        protected string treeViewIconsName = "Blue";

        /// <summary>
        /// Static logger shared by the whole module; gating problems and the WPF preload failure
        /// are reported through it rather than thrown.
        /// </summary>
        internal static LogMessenger Msg = new LogMessenger("SVAnalysis");

        /// <summary>
        /// Gets the name of the module.
        /// </summary>
        /// <value>The name of the module.</value>
        public override string Name
        {
            get { return Properties.Resources.ModuleName;}
        }


        /// <summary>
        /// Gets or sets the name of the icon.
        /// </summary>
        /// <value>The name of the icon.</value>
        public override string TreeViewIconsName
        {
            get
            {
                // The same key is used in RegisterTypes to pick the folder and recipe icons from
                // the main form's image lists, so it has to match a key there.
                return treeViewIconsName;

            }

        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected override void Initialize()
        {
            // preload WPF assemblies
            Thread wpfPreloadingThread = new Thread(delegate()
                {
                    // The thread builds a TrackDisplayOptions, an ElementHost and a UserControl
                    // and then drops them, so that their assemblies are already loaded when the
                    // first popup needs them; any exception is logged and otherwise ignored.
                    try
                    {

                        ValbeVio.SVAnalysis.Controls.TrackDisplayOptions wpfControl = new ValbeVio.SVAnalysis.Controls.TrackDisplayOptions();

                        ElementHost wpfHost = new ElementHost();

                        System.Windows.Forms.UserControl userControl = new System.Windows.Forms.UserControl();
                        userControl.Controls.Add(wpfHost);
                    }
                    catch
                    {
                        Msg.Error("Could not preload WPF assembilies");
                    }
                });

            // WPF elements can only be created on a single-threaded apartment thread, so the
            // apartment state has to be set before Start; the thread is never joined, so
            // Initialize carries on while preloading runs.
            wpfPreloadingThread.SetApartmentState(ApartmentState.STA);
            wpfPreloadingThread.Start();

            // The recipe manager launcher is handed to the main menu in every product
            // configuration except CORE.
            if (MainGUI.GlobalInfo.ProductConfiguration != ProductConfig.CORE)
            {
                MainForm.Instance.MainMenu.LaunchRecipeManager = launchRecipeManager;

            }

        }

        /// <summary>
        /// Overrides base method called by the main form.
        /// Adds any specialized behavior for this module.
        /// </summary>
        protected override void RegisterToolBars()
        {
            base.RegisterToolBars();

            // The TrajWindowSize item is looked up in the base class's toolbar manager; when it is
            // absent the popup side is left unchanged.
            ButtonItem bi = tbamm.GetBarItem("TrajWindowSize") as ButtonItem;
            if (bi != null) bi.PopupSide = ePopupSide.Bottom;

        }


        /// <summary>
        /// Registers the tool bars to display for this module.
        /// </summary>
        /// <param name="viewer">The viewer to register with.</param>
        /// <specdoc id="491,492">Trajectories: Trajectory analysis modules shall provide a new tab with the recipe for colony navigation, labeling and tracking.</specdoc>
        /// <specdoc id="492">Trajectories: On loading an existing experiment, or establishing a new experiment, dataset creation shall proceed as described in section #.# above.</specdoc>
        [SpecAttribute(492)]
        [SpecAttribute(491)]
        public override void RegisterToolBars(ToolBarSetViewModel viewer)
        {
            base.RegisterToolBars(viewer);

            // Every button below goes into this one popup-container bar, which is added to the
            // viewer only at the end of the method.
            ToolBarViewModel analysisBar = new ToolBarViewModel(UIItemID.MM_PopupContainer, UIItemEnabledState.DataOn, false) { Icon = WPFUtil.CreateBitmapSource(Properties.Resources.folder_grey) };

            ToggleButtonViewModel thresholdButton = new ToggleButtonViewModel(UIItemID.MM_ShowThresholdOverlay, Properties.Resources.ThresholdIcon, UIItemEnabledState.DataOn, false) { Name = "Toggle Threshold Overlay", ToolTip = "Toggle the display of the threshold overlay" };
            // This button is watched through PropertyChanged rather than IsCheckedChanged, so its
            // handler receives every property change and has to filter for IsChecked itself.
            thresholdButton.PropertyChanged += HandleThresholdCheckChanged;
            analysisBar.Add(thresholdButton);

            ToggleButtonViewModel toggleObjectsButton = new ToggleButtonViewModel(UIItemID.MM_ToggleObjectBoundary, Properties.Resources.ToggleObjectsDisplay, UIItemEnabledState.DataOn, false) { Name = "Toggle Objects", ToolTip = "Toggle the display of bounding box objects or tracks" };
            toggleObjectsButton.IsCheckedChanged += HandleToggleObjectCheckChanged;
            analysisBar.Add(toggleObjectsButton);
            ToggleButtonViewModel toggleSelectedObjectsButton = new ToggleButtonViewModel(UIItemID.MM_ToggleSelectedObjectBoundary, Properties.Resources.ToggleSelectedObjectsDisplay, UIItemEnabledState.DataOn, false) { Name = "Toggle Selected Objects", ToolTip = "Toggle the display of the selected bounding box objects or tracks" };
            toggleSelectedObjectsButton.IsCheckedChanged += HandleToggleSelectedObjectCheckChanged;
            analysisBar.Add(toggleSelectedObjectsButton);

            
            // The two boundary buttons are passed to a ToggleButtonGroup that is not kept in a
            // variable; each handler below still reads the other button's IsChecked when its own
            // button is unchecked.
            new ToggleButtonGroup(new ToggleButtonViewModel[] { toggleObjectsButton, toggleSelectedObjectsButton });

            // Gate requires the DataOnDataOnImageReady state, a stricter condition than the DataOn
            // state of the display toggles.
            ButtonViewModel gateButton = new ButtonViewModel(UIItemID.MM_Gate, Properties.Resources.Gate, UIItemEnabledState.DataOnDataOnImageReady, false) { Name = "Gate", ToolTip = "Group selected objects into a subset" };
            gateButton.Click += HandleGateClicked;
            analysisBar.Add(gateButton);
            ToggleButtonViewModel gateByRulesButton = new ToggleButtonViewModel(UIItemID.MM_GateByRules, Properties.Resources.GateByRules, UIItemEnabledState.DataOnDataOnImageReady, true) { Name = "Gate by Rules", ToolTip = "Create a set of rules to group objects into subsets" };
            gateByRulesButton.IsCheckedChanged += HandleGateByRulesCheckChanged;
            analysisBar.Add(gateByRulesButton);
            analysisBar.Add(new ButtonViewModel(UIItemID.MM_ShowLabeling, "Show Labeling", "Display labeling options", Properties.Resources.LabelingIcon, labelingButton_Click, UIItemEnabledState.DataLoaded, false));

            // Two extra buttons that delete data are offered only while this setting is on; both
            // use the application image as their icon.
            if (MainGUI.Settings.AreSecretOptionsEnabled)
            {
                analysisBar.Add(new ButtonViewModel(UIItemID.MM_BurnDownflistToPixels, "Burn down flist to pixels", "Remove everything but the channel images", (Bitmap)MainGUI.GlobalInfo.AppImage, (o, e)=>
                {
                    // The action applies only when the toolbar's viewer sits on a
                    // RecognitionFrame; otherwise the click does nothing.
                    RecognitionFrame rf = e.ViewModel.Viewer.ParentForm as RecognitionFrame;
                    if (rf == null)
                    {
                        return;
                    }

                    // Annotations, objects and masks are removed from every field in the frame's
                    // list, leaving only the channel images; Reinit then rebuilds the frame from
                    // the reduced fields.
                    foreach (Field field in rf.FList.Fields)
                    {
                        field.DeleteAnnotations();
                        field.DeleteObjects();
                        field.DeleteMasks();
                    }

                    rf.Reinit();


                }, UIItemEnabledState.DataOn, false));
                analysisBar.Add(new ButtonViewModel(UIItemID.MM_NukeAllMeasurements, "Nuke ALL measurements", "Remove every measurement from all images", (Bitmap)MainGUI.GlobalInfo.AppImage, (o, e) =>
                {
                    // Clearing DataManager removes measurements for all loaded data, not just this
                    // frame, so every open RecognitionFrame re-initialises its data controls
                    // afterwards.
                    DataManager.Instance.Clear();

                    foreach (var form in System.Windows.Forms.Application.OpenForms)
                    {
                        if (form is RecognitionFrame)
                        {
                            ((RecognitionFrame)form).InitDataControls();
                        }
                    }

                }, UIItemEnabledState.DataOn, false));
            }
            viewer.AddBar(analysisBar);

        }



        /// <summary>
        /// Toolbar handler for the labeling button; it recolours objects only on a visible
        /// RecognitionFrame, the same work OnShowLabeling does for the ribbon.
        /// </summary>
        private void labelingButton_Click(object sender, ToolBarButtonEventArgs e)
        {
            RecognitionFrame rf = e.ViewModel.Viewer.ParentForm as RecognitionFrame;

            if (rf != null && rf.Visible)
                rf.InitObjectColors();
        }


        #region UI events

        #region Threshold Events
        /// <summary>
        /// Called when the value of IsChecked property for toggle button to display threshold overlay changes.
        /// </summary>
        [SpecAttribute(491)]
        [SpecAttribute(492)]
        [SpecAttribute(493)]
        [SpecAttribute(541)]
        private void HandleThresholdCheckChanged(object sender, PropertyChangedEventArgs e)
        {
            // PropertyChanged fires for every property of the button, so only an IsChecked change
            // acts here.
            if (e.PropertyName.Equals("IsChecked"))
            {
                ToggleButtonViewModel btn = (ToggleButtonViewModel)sender;

                // The threshold panel belongs to CoreModule and is shared by all frames; each
                // check retargets it to the frame that owns this toolbar.
                ThresholdControlPanel thrCP = CoreModule.ThrCP;
                RecognitionFrame rf = btn.Viewer.ParentForm as RecognitionFrame;

                if (btn.IsChecked)
                {
                    // The panel is switched on only when the explorer's control tab can be reset
                    // and the panel shown in it; if either call returns false, the button stays
                    // checked while the panel stays off. TargetFrame is set before
                    // UpdateFromTarget so the update reads this frame, and On is set last.
                    if (MainForm.Instance.SVCellObjectExplorer.ForceResetControlTab() && MainForm.Instance.SVCellObjectExplorer.DisplayControl(CoreModule.Instance, thrCP, "Thresholding",System.Drawing.Icon.FromHandle(Properties.Resources.ThresholdIcon.GetHicon())))
                    {
                        thrCP.Enabled = true;
                        thrCP.TargetFrame = rf;
                        thrCP.UpdateFromTarget();
                        thrCP.On = true;
                    }
                }
                else
                {                    
                    // Unchecking turns the overlay off before disabling the panel, and leaves its
                    // TargetFrame as it was.
                    thrCP.On = false;
                    thrCP.Enabled = false;
                }
            }
        }
        #endregion

        #region ToggleObjectBoundary Events

        /// <summary>
        /// Handler for the all-objects boundary toggle: checking shows the boundaries of every
        /// object; unchecking keeps boundaries visible only while the selected-objects toggle is
        /// still checked.
        /// </summary>
        [SpecAttribute(67)]
        private void HandleToggleObjectCheckChanged(object sender, ToggleButtonEventArgs e)
        {
            // Without a view model or a viewer there is no frame to update, so the event is
            // ignored.
            if (e.ViewModel == null || e.ViewModel.Viewer == null)
                return;
            RecognitionFrame rf = e.ViewModel.Viewer.ParentForm as RecognitionFrame;
            var ToggleToll = e.ViewModel;
            if (rf != null)
            {
                if (ToggleToll.IsChecked == true)
                {
                    // If no field in the frame's list holds any object, the check is undone and
                    // both display flags are cleared, so the button cannot stay checked with
                    // nothing to draw.
                    bool any = rf.FList.Fields.Any(field => field.Objects.Count > 0);
                    if (any == false)
                    {
                        ToggleToll.IsChecked = false; 
                        rf.ShowObjectBoundary = false;
                        rf.ShowSelectedObjectsOnly = false; 
                        return;
                    }

                    // ShowSelectedObjectsOnly is cleared before ShowObjectBoundary is set, so the
                    // frame draws every object rather than only the selected ones.
                    rf.ShowSelectedObjectsOnly = false;
                    rf.ShowObjectBoundary = true;
                }
                else
                {
                    // Boundaries stay visible when the selected-objects toggle on the same toolbar
                    // is still checked; otherwise they are turned off.
                    ToolBarSetViewModel view = rf.ToolBarViewModel;
                    ToggleButtonViewModel toggleSelectedObjectButtonVm = view.GetToggleButton(UIItemID.MM_ToggleSelectedObjectBoundary);
                    rf.ShowObjectBoundary = toggleSelectedObjectButtonVm.IsChecked;
                }
            }
        }
        #endregion

        #region ToggleSelectedObjectBoundary Events
        /// <summary>
        /// Handler for the selected-objects boundary toggle. It mirrors
        /// HandleToggleObjectCheckChanged, except that a check sets ShowSelectedObjectsOnly to true
        /// and an uncheck keeps boundaries on only while the all-objects toggle is checked.
        /// </summary>
        [SpecAttribute(68)]
        private void HandleToggleSelectedObjectCheckChanged(object sender, ToggleButtonEventArgs e)
        {
            RecognitionFrame rf = e.ViewModel.Viewer.ParentForm as RecognitionFrame;
            var toggleButton = e.ViewModel;
            if (rf != null)
            {
                if (toggleButton.IsChecked == true)
                {
                    // The same empty-data rule as the all-objects toggle applies: with no object
                    // in any field, the check is reverted and both flags are cleared.
                    bool any = rf.FList.Fields.Any(field => field.Objects.Count > 0);
                    if (any == false)
                    {
                        toggleButton.IsChecked = false;
                        rf.ShowObjectBoundary = false;
                        rf.ShowSelectedObjectsOnly = false;
                        return;
                    }

                    rf.ShowSelectedObjectsOnly = true;
                    rf.ShowObjectBoundary = true;
                }
                else
                {
                    ToolBarSetViewModel view = rf.ToolBarViewModel;

                    ToggleButtonViewModel toggleAllObjectButtonVm = view.GetToggleButton(UIItemID.MM_ToggleObjectBoundary);
                    rf.ShowObjectBoundary = toggleAllObjectButtonVm.IsChecked;
                }
            }
        }
        #endregion

        /// <summary>
        /// Handles the ValueChanged event of the GateByRulesCheckbox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void HandleGateByRulesCheckChanged(object sender, ToggleButtonEventArgs e)
        {
            // Toolbar route to rule gating; the ribbon route, OnGateByRules, does the same work
            // with a smaller choice of gate types.
            ToggleButtonViewModel btn = e.ViewModel;
            RecognitionFrame rf = e.ViewModel.Viewer.ParentForm as RecognitionFrame;

            if (btn.IsChecked)
            {
                // A panel already in the frame's config tab is reused as it is: the config tab is
                // shown and the panel is relinked to the scatter plot, so its rules and gate type
                // carry over from the last use.
                GatingRecipeParamsPanel gatingParams = rf.ConfigTabControl as GatingRecipeParamsPanel;
                if (gatingParams != null)
                {
                    rf.VisibleMainTab = RecognitionFrame.MainTab.Config;
                    gatingParams.LinkToScatterPlot();
                }
                else
                {
                    //all the measurements names at this z, t
                    string[] measNames = null;
                    GatingRecipe.GateRuleType g = Recipes.GatingRecipe.GateRuleType.GateOnObjects;
                    // The gate type decides both the rule kind and the list of measurements
                    // offered. With trajectories outside the Trajectories view, the user chooses
                    // in a modal GateTypeForm: tracks use statistic measures, while track points
                    // and the remaining choice, track points by track, use series measures. In the
                    // Trajectories view, tracks are gated without asking; without trajectories,
                    // objects are gated on series measures.
                    if (rf.ActiveFov.HasTrajectories)
                    {
                        if (rf.CurrentViewMode != ViewMode.Trajectories)
                        {
                            GateTypeForm gateTypeForm = new GateTypeForm();
                            gateTypeForm.StartPosition = FormStartPosition.CenterParent;
                            gateTypeForm.ShowDialog();
                            if (gateTypeForm.GateOnTracks)
                            {
                                measNames = DataManager.Instance.GetStatMeasures(DataManager.Instance.GetSampleIDs(rf.ActiveFov.GetPrimaryObjects()), false);
                                g = Recipes.GatingRecipe.GateRuleType.GateOnTracks;
                            }
                            else if (gateTypeForm.GateOnTrackPoints)
                            {
                                measNames = DataManager.Instance.GetSeriesMeasures(DataManager.Instance.GetSampleIDs(rf.ActiveFov.GetPrimaryObjects()), false);
                                g = Recipes.GatingRecipe.GateRuleType.GateOnTrackPoints;
                            }
                            else
                            {
                                measNames = DataManager.Instance.GetSeriesMeasures(DataManager.Instance.GetSampleIDs(rf.ActiveFov.GetPrimaryObjects()), false);
                                g = Recipes.GatingRecipe.GateRuleType.GateOnTrackPointsByTrack;
                            }
                        }
                        else
                        {
                            measNames = DataManager.Instance.GetStatMeasures(DataManager.Instance.GetSampleIDs(rf.ActiveFov.GetPrimaryObjects()), false);
                            g = Recipes.GatingRecipe.GateRuleType.GateOnTracks;
                        }
                    }
                    else
                    {
                        measNames = DataManager.Instance.GetSeriesMeasures(DataManager.Instance.GetSampleIDs(rf.ActiveFov.GetPrimaryObjects()), false);
                        g = Recipes.GatingRecipe.GateRuleType.GateOnObjects;
                    }

                    // With no measurements there is nothing to write rules against, so the error
                    // is logged and the button is unchecked instead of opening an empty panel.
                    if (ArrayUtil.IsNullOrEmpty(measNames))
                    {
                        Msg.Error("The selected FOV does not contain any measurements.");
                        btn.IsChecked = false;
                        return;
                    }
                    else
                    {
                        // Names are sorted so the panel lists them in order, independent of the
                        // order DataManager returns them in.
                        Array.Sort(measNames);
                    }

                    // Add gating parameters panel to the rf's tab control
                    gatingParams = new GatingRecipeParamsPanel(measNames, g);

                    // The panel follows range changes from the frame's rule linker; this
                    // subscription is made once for each newly built panel.
                    rf.gatingRuleLinker.GatingRangeChanged += gatingParams.HandleGatingRangeChanged;
                    rf.ConfigTabControl = gatingParams;
                    rf.VisibleMainTab = RecognitionFrame.MainTab.Config;
                    // Each handler is removed before it is added, so it stays attached exactly
                    // once however often a panel is rebuilt for the same frame; RecipeExecuted is
                    // a static event, so this keeps the module to one subscription across all
                    // frames.
                    gatingParams.GateButtonClicked -= gatingPanel_GateButtonClicked;
                    gatingParams.GateButtonClicked += gatingPanel_GateButtonClicked;

                    rf.ModelChanging -= frame_ModelChanging;
                    rf.ModelChanging += frame_ModelChanging;
                    SVInterface.SVInterface.RecipeExecuted -= SVInterface_RecipeExecuted;
                    SVInterface.SVInterface.RecipeExecuted += SVInterface_RecipeExecuted;
                }
            }
            else
            {
                // Remove list data from list control.
                GatingRecipeParamsPanel gatingParams = rf.ConfigTabControl as GatingRecipeParamsPanel;
                // Unchecking only unlinks the panel from the scatter plot and returns to the
                // images tab; the panel stays in ConfigTabControl, so a later check reuses it.
                if (gatingParams != null)
                {
                    gatingParams.UnlinkToScatterPlot();
                }

                rf.VisibleMainTab = RecognitionFrame.MainTab.Images;
            }
        }

        #endregion
        #region ObjectExplorer Related

        /// <summary>
        /// Registers the supported object types for this module with the ObjectExplorer.
        /// </summary>
        protected override void RegisterTypes()
        {
            // Gating recipes are registered under the explorer's recipes tree only when support is
            // licensed; both icons come from the image key held in treeViewIconsName.
            if (MainGUI.Settings.IsSupportLicensed)
            {
                ObjectManager.Instance.Register(typeof(GatingRecipe), this, MainForm.Instance.FolderIconsList.Images[this.treeViewIconsName],
                    MainForm.Instance.RecipeIconsList.Images[this.treeViewIconsName], MainForm.Instance.SVCellObjectExplorer.RecipesTreeView);
            }
        }

        /// <summary>
        /// Gets the view to display the specified model.
        /// </summary>
        /// <param name="m">The model to display.</param>
        /// <param name="viewType">The view type.</param>
        /// <returns>The view.</returns>
        public override IView GetObjectView(IModel m, Type viewType)
        {
            // A GatingRecipe gets a new GatingRecipeFrame when no view type is requested or the
            // requested type's simple Name is GatingRecipeFrame; any other model or view type goes
            // to the base module.
            if (m is GatingRecipe)
            {
                // Check if view type pass with type GatingRecipeForm
                if (viewType == null || viewType.Name == "GatingRecipeFrame")
                {
                    GatingRecipeFrame view = new GatingRecipeFrame((GatingRecipe)m);
                    return view;
                }
            }

            return base.GetObjectView(m, viewType);
        }

        /// <summary>
        /// Determines whether this module can get an object view for the specified model.
        /// </summary>
        /// <param name="m">The model to display.</param>
        /// <param name="viewType">The view type.</param>
        /// <returns>
        /// 	<c>true</c> if this module can get the specified object view; otherwise, <c>false</c>.
        /// </returns>
        public override bool CanGetObjectView(IModel m, Type viewType)
        {
            // Uses the same test as GetObjectView but never asks the base class, so models the
            // base could display still get false here.
            return m is GatingRecipe &&
                   (viewType == null || viewType.Name == "GatingRecipeFrame");
        }
        
        /// <summary>
        /// Determines whether the specified object type is buildable by this module.
        /// </summary>
        /// <param name="type">The object type in question.</param>
        /// <returns>
        /// 	<c>true</c> if [is buildable] [the specified type]; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsBuildable(Type type)
        {
            // Only GatingRecipe is claimed here; every other type is left to the base class.
            if (type == typeof(GatingRecipe))
                return true;
            else
            return base.IsBuildable(type);
        }


        /// <summary>
        /// Builds a default object of the specified type.
        /// </summary>
        /// <param name="type">The object type.</param>
        /// <returns>If the object type is buildable, a default model of the object type; otherwise, null.</returns>
        public override IModel BuildDefault(Type type)
        {
            if (type == typeof(GatingRecipe))
            {
                // Count one more recipe in the list
                GatingRecipe recipe = new GatingRecipe();
                // The number is the current count of gating recipes plus one, so with two recipes
                // registered the new one is named "Gating Procedure 3". The recipe is returned
                // without being imported into the ObjectManager.
                int nRecipeNum = ObjectManager.Instance.GetObjectCount(typeof(GatingRecipe)) + 1;
                recipe.Name = "Gating Procedure " + nRecipeNum;

                return recipe;
            }
            // Unlike IsBuildable, this method does not pass other types to the base, so they yield
            // null.
            return null;
        }
        #endregion

        #region Ribbon Toolbar Events
        
        #region ObjectBoundary Buttons
        /// <summary>
        /// Ribbon version of the all-objects toggle: a check unchecks the selected-objects button
        /// under the same parent, and the active frame's boundary display then follows this
        /// button's state.
        /// </summary>
        public void OnToggleAllObjectBoundary(ButtonItem button)
        {
            if (button == null)
            {
                return;
            }

            if (button.Checked)
            {
                ButtonItem selectedButton = tbamm.GetBarItem(button.Parent, "ToggleSelectedObjectBoundary") as ButtonItem;

                if (selectedButton != null)
                {
                    tbamm.SetItemCheckedState(selectedButton, false, false);
                }
            }

            // The frame is reached through the form of the active recognition frame's gallery
            // rather than through ActiveMdiChild; it is null when there is no active frame or that
            // form is not a RecognitionFrame.
            RecognitionFrame rf = MainForm.Instance.ActiveRecognitionFrame == null ? null : MainForm.Instance.ActiveRecognitionFrame.Gallery.FindForm() as RecognitionFrame;
            if (rf != null)
            {
                rf.ShowSelectedObjectsOnly = false;
                rf.ShowObjectBoundary = button.Checked;

                // The display flags are set first; afterwards, if there is no viewer, no active
                // FOV, or the FOV has no objects, only the button is unchecked.
                if (rf.Viewer == null || rf.Viewer.ActiveFov == null || rf.Viewer.ActiveFov.Objects.Count == 0)
                {
                    button.Checked = false;
                }
            }
        }

        /// <summary>
        /// Ribbon version of the selected-objects toggle: a check unchecks the all-objects button,
        /// and the frame then shows only selected objects, with boundaries on or off to match the
        /// button.
        /// </summary>
        public void OnToggleSelectedObjectBoundary(ButtonItem button)
        {
            if (button == null)
            {
                return;
            }

            if (button.Checked)
            {
                ButtonItem allButton = tbamm.GetBarItem(button.Parent, "ToggleAllObjectBoundary") as ButtonItem;

                if (allButton != null)
                {
                    tbamm.SetItemCheckedState(allButton, false, false);
                }
            }

            // Unlike OnToggleAllObjectBoundary, this handler takes the frame from the main form's
            // active MDI child.
            RecognitionFrame rf = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (rf != null)
            {
                rf.ShowSelectedObjectsOnly = true;
                rf.ShowObjectBoundary = button.Checked;
            }
        }
        #endregion
        #region Subset/Analysis
        /// <summary>
        /// Creates a subset from the current selection. In the Trajectories view it uses the source
        /// features of the gallery's gated items; otherwise it uses the objects selected in the
        /// explorer's Others tree. The subset gets a default name, and object colours are refreshed
        /// afterwards.
        /// </summary>
        public void HandleGateClicked(object sender, ToolBarButtonEventArgs e)
        {
            Feature[] gatedObjs;

            RecognitionFrame rf = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (rf != null && rf.CurrentViewMode == ViewMode.Trajectories && rf.GalleryViewerVm != null)
            {
                gatedObjs = rf.GalleryViewerVm.GatedGVData.Select(g => g.Src).ToArray();
            }
            else
            {
                List<IModel> objs =
                    MainForm.Instance.SVCellObjectExplorer.OthersTreeView.SelectedObjectsList;
                // Each selected model is cast to Feature, so a selection that contains any other
                // model type throws InvalidCastException here.
                gatedObjs = new Feature[objs.Count];
                for (int i = 0; i < gatedObjs.Length; i++)
                    gatedObjs[i] = (Feature)objs[i];
            }

            // A null name makes createNewSubset number the subset from the current subset count.
            createNewSubset(gatedObjs, null);
            if (rf != null) rf.InitObjectColors();
        }
        #endregion
        #region Objects Coloring Related
        /// <summary>
        /// Switches the active frame's object colouring to the per-FOV mode; nothing happens
        /// without an active RecognitionFrame.
        /// </summary>
        public void OnColorByFov()
        {
            RecognitionFrame rf = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (rf != null)
            {
                rf.SetObjectColoring(ObjectColoringMode.ByFov, true);
            }
        }

        /// <summary>
        /// Same as OnColorByFov, but selects the per-subset colouring mode.
        /// </summary>
        public void OnColorBySubset()
        {
            RecognitionFrame rf = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (rf != null)
            {
                rf.SetObjectColoring(ObjectColoringMode.BySubset, true);
            }
        }


        /// <summary>
        /// Ribbon labeling command; it recolours objects only when the active frame is visible.
        /// </summary>
        public void OnShowLabeling(BaseItem button)
        {
            RecognitionFrame rf = MainForm.Instance.ActiveMdiChild as RecognitionFrame;

            if (rf != null && rf.Visible)
                rf.InitObjectColors();

        }
        #endregion
        #region Track Analysis
        /// <summary>
        /// Shared by the OnColorTraj handlers: the mode changes only when the clicked item is a
        /// checked ButtonItem, so unchecking a colouring option leaves the current mode in place.
        /// </summary>
        private void ChangeTrajectoryColoringMode(BaseItem item, TrackColoringMode colorSetting)
        {
            ButtonItem button = item as ButtonItem;
            if (button == null || !button.Checked)
            {
                return;
            }

            // ActiveRecognitionFrame is used here rather than ActiveMdiChild.
            RecognitionFrame rf = MainForm.Instance.ActiveRecognitionFrame;
            if (rf != null)
            {
                rf.TrajectoryColoring = colorSetting;
            }
        }

        /// <summary>
        /// Each of these handlers passes its item and one TrackColoringMode to
        /// ChangeTrajectoryColoringMode.
        /// </summary>
        public void OnColorTrajByState(BaseItem item)
        {
            ChangeTrajectoryColoringMode(item, TrackColoringMode.TrackState);
        }

        public void OnColorTrajByDir(BaseItem item)
        {
            ChangeTrajectoryColoringMode(item, TrackColoringMode.Directionality);
        }
        public void OnColorTrajByLineage(BaseItem item)
        {
            ChangeTrajectoryColoringMode(item, TrackColoringMode.Lineage);
        }



        public void OnColorTrajByTrackNumber(BaseItem item)
        {
            ChangeTrajectoryColoringMode(item, TrackColoringMode.TrackNumber);
        }

        /// <summary>
        /// Flips the frame's hide-minima-and-maxima flag regardless of the button's own check
        /// state, then sets the button's check to the flag's new value, keeping button and frame in
        /// step.
        /// </summary>
        public void OnHideMinMax(BaseItem item)
        {
            ButtonItem casted = item as ButtonItem;
            if (casted == null)
            {
                return;
            }

            RecognitionFrame activeRf = MainForm.Instance.ActiveRecognitionFrame;
            if (activeRf != null)
            {
                activeRf.TrajectoryHideMinamaMaxima = !activeRf.TrajectoryHideMinamaMaxima;
                tbamm.SetItemCheckedState(casted, activeRf.TrajectoryHideMinamaMaxima, false);
            }
        }

        /// <summary>
        /// Toggles feature colouring: from None it becomes ByLabel, and from any other mode it
        /// becomes None; the button ends up checked only for ByLabel.
        /// </summary>
        public void OnColorFeaturesByLabel(BaseItem item)
        {
            ButtonItem casted = item as ButtonItem;
            if (casted == null)
            {
                return;
            }

            RecognitionFrame activeRf = MainForm.Instance.ActiveRecognitionFrame;
            if (activeRf != null)
            {
                activeRf.FeatureColoring = (activeRf.FeatureColoring == FeatureColoringMode.None) ? FeatureColoringMode.ByLabel : FeatureColoringMode.None;
                tbamm.SetItemCheckedState(casted, activeRf.FeatureColoring == FeatureColoringMode.ByLabel, false);
            }
        }
        #endregion
        #region Gating
        /// <summary>
        /// Ribbon counterpart of HandleGateByRulesCheckChanged. It differs in three ways: any FOV
        /// with trajectories shows the GateTypeForm whatever the view mode; the only outcomes are
        /// tracks, on statistic measures, or track points, on series measures; and when
        /// measurements are missing, the ribbon item is not unchecked.
        /// </summary>
        protected void OnGateByRules(BaseItem clickedItem)
        {
            RecognitionFrame rf = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (rf == null) return;

            // A non-button item or an unchecked button takes the else branch, which hides the
            // panel.
            ButtonItem item = clickedItem as ButtonItem;
            if (item != null && item.Checked)
            {
                GatingRecipeParamsPanel gatingParams = rf.ConfigTabControl as GatingRecipeParamsPanel;
                if (gatingParams != null)
                {
                    rf.VisibleMainTab = RecognitionFrame.MainTab.Config;
                    gatingParams.LinkToScatterPlot();
                }
                else
                {
                    //all the measurements names at this z, t
                    string[] measNames = null;
                    GatingRecipe.GateRuleType g = Recipes.GatingRecipe.GateRuleType.GateOnObjects;
                    if (rf.ActiveFov.HasTrajectories)
                    {

                            GateTypeForm gateTypeForm = new GateTypeForm();
                            gateTypeForm.StartPosition = FormStartPosition.CenterParent;
                            gateTypeForm.ShowDialog();
                            if (gateTypeForm.GateOnTracks)
                            {
                                measNames = DataManager.Instance.GetStatMeasures(DataManager.Instance.GetSampleIDs(rf.ActiveFov.GetPrimaryObjects()), false);
                                g = Recipes.GatingRecipe.GateRuleType.GateOnTracks;
                            }
                            else
                            {
                                measNames = DataManager.Instance.GetSeriesMeasures(DataManager.Instance.GetSampleIDs(rf.ActiveFov.GetPrimaryObjects()), false);
                                g = Recipes.GatingRecipe.GateRuleType.GateOnTrackPoints;
                            }
                    }
                    else
                    {
                        measNames = DataManager.Instance.GetSeriesMeasures(DataManager.Instance.GetSampleIDs(rf.ActiveFov.GetPrimaryObjects()), false);
                        g = Recipes.GatingRecipe.GateRuleType.GateOnObjects;
                    }

                    if (ArrayUtil.IsNullOrEmpty(measNames))
                    {
                        Msg.Error("The selected FOV does not contain any measurements.");
                        return;
                    }
                    else
                    {
                        Array.Sort(measNames);
                    }

                    // Add gating parameters panel to the rf's tab control
                    gatingParams = new GatingRecipeParamsPanel(measNames, g);

                    rf.gatingRuleLinker.GatingRangeChanged += gatingParams.HandleGatingRangeChanged;
                    rf.ConfigTabControl = gatingParams;
                    rf.VisibleMainTab = RecognitionFrame.MainTab.Config;
                    gatingParams.GateButtonClicked -= gatingPanel_GateButtonClicked;
                    gatingParams.GateButtonClicked += gatingPanel_GateButtonClicked;

                    rf.ModelChanging -= frame_ModelChanging;
                    rf.ModelChanging += frame_ModelChanging;
                    SVInterface.SVInterface.RecipeExecuted -= SVInterface_RecipeExecuted;
                    SVInterface.SVInterface.RecipeExecuted += SVInterface_RecipeExecuted;
                }
            }
            else
            {
                // Remove list data from list control.
                GatingRecipeParamsPanel gatingParams = rf.ConfigTabControl as GatingRecipeParamsPanel;
                if (gatingParams != null)
                {
                    gatingParams.UnlinkToScatterPlot();
                }

                rf.VisibleMainTab = RecognitionFrame.MainTab.Images;
            }
        }
        /// <summary>
        /// RecipeExecuted can arrive on another thread. In that case the panel is removed through
        /// BeginInvoke on the main form's thread, which queues the work and does not wait for it.
        /// </summary>
        private void SVInterface_RecipeExecuted(object sender, EventArgs e)
        {
            if (MainForm.Instance.InvokeRequired)
            {
                MainForm.Instance.BeginInvoke(new Proc(delegate
                {
                    DestroyGatingPanel();
                }));
            }
            else
            {
                DestroyGatingPanel();
            }
        }

        /// <summary>
        /// A frame that changes its model loses its gating panel, because the panel was built from
        /// the measurement names of the data loaded at that time.
        /// </summary>
        private void frame_ModelChanging(object sender, DataEventArgs e)
        {
            RecognitionFrame rf = sender as RecognitionFrame;
            if (rf != null)
            {
                DestroyGatingPanel(rf);
            }
        }

        /// <summary>
        /// Without a frame argument, the main form's AppForm is used, and nothing happens when that
        /// is not a RecognitionFrame. Work is done only when a gating panel sits in the config tab:
        /// the tab is emptied, the images tab is shown, and a checked GateByRules ribbon item is
        /// unchecked.
        /// </summary>
        private void DestroyGatingPanel(RecognitionFrame rf = null)
        {
            // Get target frame
            if (rf == null)
            {
                rf = MainForm.Instance.AppForm as RecognitionFrame;
                if (rf == null)
                {
                    return;
                }
            }

            GatingRecipeParamsPanel thrParams = rf.ConfigTabControl as GatingRecipeParamsPanel;
            if (thrParams != null)
            {
                // Destroy the Gating params panel.
                rf.ConfigTabControl = null;
                rf.VisibleMainTab = RecognitionFrame.MainTab.Images;

                // Mark button state to unchecked.
                ButtonItem gatingButton = tbamm.GetBarItem("GateByRules") as ButtonItem;
                // The ribbon item is changed only if it is found and checked; the toolbar toggle
                // button is not reset here.
                if (gatingButton != null && gatingButton.Checked)
                {
                    tbamm.SetItemCheckedState(gatingButton, false, false);
                }
            }
        }

        /// <summary>
        /// Applies the rules of the gating panel to the active field when its gate button is clicked.
        /// </summary>
        /// <param name="sender">The gating parameters panel.</param>
        /// <param name="e">The event data holding the range to gate.</param>
        private void gatingPanel_GateButtonClicked(object sender, EventArgs e)
        {
            // Only a GatingRecipeParamsPanel sender, an active RecognitionFrame and DataEventArgs
            // let the gate run. A missing or empty ZTRange falls back to the full range of the
            // active FOV, and a recipe without rules only logs an error.
            GatingRecipeParamsPanel gatingParams = sender as GatingRecipeParamsPanel;
            if (gatingParams == null)
            {
                return;
            }

            RecognitionFrame rf = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (rf == null)
            {
                return;
            }

            DataEventArgs dataArgs = e as DataEventArgs;
            if (dataArgs == null)
            {
                return;
            }

            ZTRange range = dataArgs.Data as ZTRange;
            if (range == null || range.IsEmpty)
            {
                range = ZTRange.GetRange(rf.ActiveFov);
            }

            GatingRecipe recipe = gatingParams.Recipe;
            if (recipe == null || recipe.GatingRules == null || recipe.GatingRules.Count == 0)
            {
                Msg.Error("No gating rules defined.");
                return;
            }

            // The progress dialog is created and linked to the controller before the single
            // "Gating" job starts, so the nested jobs of the gating workers report into it; the
            // job is disposed when gating returns or throws.
            ProgressJobController controller = new ProgressJobController();
            MainGUI.GlobalOperations.CreateAndLinkProgressDialog(controller, 1, 1, "Creating Teaching Data");
            using (controller.StartJob(1, "Gating"))
            {
                // The frame's current view mode lets applyGatingRecipe choose between object,
                // track and point gating.
                applyGatingRecipe(recipe, rf.ActiveFov, range, rf.CurrentViewMode, controller);
            }

            // Tabs are refreshed on the viewer's thread; Invoke waits for that update to finish
            // before the colours are reinitialised.
            if (rf.Viewer.InvokeRequired)
            {
                rf.Viewer.Invoke(new Action(rf.Viewer.UpdateTabs));
            }
            else
            {
                rf.Viewer.UpdateTabs();
            }

            rf.InitObjectColors();
        }
        #endregion
        #region Menu Item Events
        /// <summary>
        /// Syncs menu state when a popup opens. For a menu whose name starts with
        /// ToggleAllObjectBoundary#, it enables the first TrajWindowSize# sub-item only when an
        /// active frame with an active FOV exists. For a menu titled Miscellaneous, it sets the
        /// HideMinMax and ColorFeaturesByLabel checks from the active frame.
        /// </summary>
        void updateMenuItems(BaseItem menu)
        {
            if (menu == null) return;

            if (menu.Name.StartsWith("ToggleAllObjectBoundary#"))
            {
                foreach (BaseItem item in menu.SubItems)
                {
                    if (item.Name.StartsWith("TrajWindowSize#"))
                    {
                        item.Enabled = MainForm.Instance.ActiveRecognitionFrame != null && MainForm.Instance.ActiveRecognitionFrame.ActiveFov != null;
                        // Returning here ends the method, so the Miscellaneous check below is
                        // skipped for this menu.
                        return;
                    }
                }
            }


            if (menu.Text.Equals("Miscellaneous"))
            {
                RecognitionFrame rf = MainForm.Instance.ActiveRecognitionFrame;
                if (rf != null)
                {
                    ButtonItem hideMinMaxItem = ToolBarAndMenuManager.Instance.GetSubItem(menu, "HideMinMax") as ButtonItem;
                    hideMinMaxItem.Checked = rf.TrajectoryHideMinamaMaxima;

                    ButtonItem colorByLabelItem = ToolBarAndMenuManager.Instance.GetSubItem(menu, "ColorFeaturesByLabel") as ButtonItem;
                    colorByLabelItem.Checked = rf.FeatureColoring == FeatureColoringMode.ByLabel;
                }
            }
        }


        /// <summary>
        /// Popup-open handler that passes a ButtonItem sender to updateMenuItems and ignores any
        /// other sender.
        /// </summary>
        private void MainBarManager_PopupOpen(object sender, PopupOpenEventArgs e)
        {
            ButtonItem clickedItem = sender as ButtonItem;
            if (clickedItem == null)
            {
                return;
            }

            updateMenuItems(clickedItem);
        }

        /// <summary>
        /// Override hook for a popup that is about to show; a null item is ignored.
        /// </summary>
        public override void OnPopupShowing(BaseItem item)
        {
            if (item == null)
            {
                return;
            }

            updateMenuItems(item);
        }

        #region ToolBar events
        /// <summary>
        /// Fills the TrajWindowSize popup with the WPF track display options for the active frame.
        /// Any other item, or this item without an active frame and FOV, goes to the base class.
        /// </summary>
        public override void OnPopupContainerLoad(BaseItem item)
        {
            ButtonItem casted = item as ButtonItem;
            if (casted == null)
            {
                return;
            }

            PopupContainerControl popupControl = casted.PopupContainerControl;
            System.Windows.Forms.Control innerControl = null;

            // The item is matched on the base name from the toolbar manager, not on the raw item
            // name.
            string itemBaseName = ToolBarAndMenuManager.Instance.GetItemBaseName(casted.Name);
            RecognitionFrame rf = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (itemBaseName == "TrajWindowSize" && rf != null && rf.ActiveFov != null)
            {
                // The host, the control and the container are created once and reused afterwards;
                // on reuse, the control is only repointed at the current frame.
                wpfHost = wpfHost ?? new ElementHost();
                wpfControl = wpfControl ?? new ValbeVio.SVAnalysis.Controls.TrackDisplayOptions(rf);
                // DataModel is set only when the frame differs, so reopening the popup on the same
                // frame keeps the control's current binding.
                if (!ReferenceEquals(wpfControl.DataModel, rf)) wpfControl.DataModel = rf;
                wpfHost.Child = wpfControl;
                userControl = userControl ?? new System.Windows.Forms.UserControl();
                userControl.BringToFront();
                wpfControl.ComboBox_VisibleLength.BringIntoView();
                // The container has a fixed size of 228 by 312; the host copies it a few lines
                // below, and the popup's client area copies it at the end.
                userControl.Size = new System.Drawing.Size(228, 312);
                userControl.Controls.Add(wpfHost);

                innerControl = userControl;
                // The host is placed at the container's location and given its size, so it fills
                // the container.
                wpfHost.Location = userControl.Location;
                wpfHost.Size = userControl.Size;
            }

            // When no control was built above, the base class handles the popup.
            if (innerControl == null)
            {
                base.OnPopupContainerLoad(item);
                return;
            }

            // The container is placed at the popup's client origin, and the popup's client area is
            // resized to match the container.
            popupControl.Controls.Add(innerControl);

            innerControl.Location = popupControl.ClientRectangle.Location;
            popupControl.ClientSize = innerControl.Size;
        }


        /// <summary>
        /// Clears the TrajWindowSize popup, which detaches the shared container so the next load
        /// can add it again, then commits the active frame's track display settings through its
        /// TracksController.
        /// </summary>
        public override void OnPopupContainerUnload(BaseItem item)
        {
            ButtonItem casted = item as ButtonItem;
            if (casted == null)
            {
                return;
            }

            // Unlike OnPopupContainerLoad, this method asks for the base name of the item itself
            // rather than of its Name string.
            string itemBaseName = ToolBarAndMenuManager.Instance.GetItemBaseName(item);
            if (itemBaseName == "TrajWindowSize")
            {
                PopupContainerControl popupControl = casted.PopupContainerControl;
                popupControl.Controls.Clear();
                RecognitionFrame rf = MainForm.Instance.ActiveMdiChild as RecognitionFrame;

                // The commit runs only when the active frame has a gallery with a tracks
                // controller.
                if (rf != null && rf.Gallery != null && rf.Gallery.TracksController != null)
                {
                    rf.Gallery.TracksController.commitToXML();
                }
            }
        }

        #endregion

        #region Recipe Manager
        public void OnRecipeManager(BaseItem item)
        {
            launchRecipeManager();
        }


        /// <summary>
        /// Opens the recipe manager in a modeless WPF window owned by the main form; this is also
        /// the delegate handed to the main menu in Initialize.
        /// </summary>
        void launchRecipeManager()
        {
            
            Window window = new Window();

            // The static validation hook is replaced, so the manager accepts every recipe.
            ValbeVio.MainGUI.Controls.NewRecipeManager.ValidateRecipeLicense = returnTrue;

            var recipeManager = new ValbeVio.MainGUI.Controls.NewRecipeManager();

            // Needed so that keyboard input reaches a modeless WPF window shown from a Windows
            // Forms application.
            ElementHost.EnableModelessKeyboardInterop(window);

            window.Content = recipeManager;
            window.ResizeMode = ResizeMode.CanResizeWithGrip;
            window.Title = "Recipe Manager";

            // Setting the owner to the main form's handle ties the WPF window to the main form, so
            // it stays above the form and is minimised with it.
            WindowInteropHelper helper = new WindowInteropHelper(window);
            helper.Owner = MainForm.Instance.Handle;


            // Show returns at once, and the window lives on after this method ends.
            window.Show();

        }

        /// <summary>
        /// License hook that accepts every recipe by returning one true per recipe: three recipes
        /// give [true, true, true], and an empty array gives an empty result.
        /// </summary>
        private bool[] returnTrue(ValbeVio.MainGUI.Controls.RecipeManager.RecipeTreeViewItem[] recipes)
        {
            List<bool> bList = new List<bool>();

            for (int i = 0; i < recipes.Count(); i++)
            {
                bList.Add(true);
            }
            return bList.ToArray();
        }



        #endregion

        #endregion

        #endregion

        /// <summary>
        /// Performs the specified operation using a given recipe.
        /// </summary>
        /// <param name="model">The recipe.</param>
        /// <param name="inputs">The inputs.</param>
        /// <param name="asyncMode">if set to <c>true</c> [async mode].</param>
        /// <param name="jobController">The job controller.</param>
        /// <param name="cea">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        public override void Apply(IRecipe model, Field[] inputs, bool asyncMode, IJobController jobController, CancelEventArgs cea)
        {
            // A null recipe is ignored silently, a non-gating recipe throws with its type name,
            // and an empty field list throws before any work starts.
            if (model == null)
                return;

            GatingRecipe recipe = model as GatingRecipe;
            if (recipe == null)
            {
                throw new Exception(string.Format("Recipe type {0} not supported by {1}.", model.GetType().Name, Name));
            }
            if (inputs.Length == 0)
                throw new ApplicationException("Please select the field(s) to be processed.");

            // Every field is gated first; the views are refreshed only afterwards.
            ApplyRecipe(recipe, inputs, jobController);




            // One entry is added for each field whose top view is a RecognitionFrame, so a frame
            // showing several input fields is listed, and updated, more than once.
            ArrayList viewers = new ArrayList();
            foreach (Field field in inputs)
            {
                RecognitionFrame rf = ViewManager.Instance.GetTopView(field) as RecognitionFrame;
                if (rf != null)
                    viewers.Add(rf);
            }




            foreach (IView view in viewers)
            {
                if (view != null)
                    view.UpdateView();
            }





        }


        /// <summary>
        /// Applies the specified gating recipe to the given fields.
        /// </summary>
        /// <param name="recipe">The recipe.</param>
        /// <param name="fields">The fields.</param>
        /// <param name="controller">The job controller.</param>
        protected void ApplyRecipe(GatingRecipe recipe, Field[] fields, IJobController controller)
        {
            // Rejects null arguments by naming the one that is null; an empty field list returns
            // before the status text is set.
            if (recipe == null || fields == null)
            {
                throw new ArgumentNullException(recipe == null ? "recipe" : "fields");
            }

            if (fields.Length == 0)
            {
                return;
            }

            MainForm.Debug("Processing {0} fields...", fields.Length);
            try
            {
                MainForm.Instance.SetStatusPanelText(MainForm.Instance.LeftStatusPanel,
                    string.Format("Processing gating procedure {0} ...", recipe.Name));

                // The apply range comes from the recipe's Tags. A value that is not a ZTRange
                // becomes null, and each field is then gated over its whole range.
                ZTRange range = recipe.Tags["Recipe Apply Range"] as ZTRange;

                foreach (Field field in fields)
                {
                    if (field == null)
                    {
                        continue;
                    }

                    ZTRange newRange = range;

                    if (newRange != null)
                    {
                        // Restrict the recipe's apply range to the field
                        newRange = newRange.GetIntersection(field);
                    }
                    else
                    {
                        newRange = ZTRange.GetRange(field);
                    }

                    // A field whose range is null or empty at this point is skipped without an
                    // error.
                    if (ZTRange.IsNullOrEmpty(newRange))
                    {
                        continue;
                    }

                    // The view mode comes from whichever frame is active, not from a frame showing
                    // this field, and it is Undefined when no frame is active.
                    RecognitionFrame activeRecognitionFrame =
                        MainForm.Instance.ActiveMdiChild as RecognitionFrame;

                    ViewMode currentViewMode = activeRecognitionFrame != null ? activeRecognitionFrame.CurrentViewMode : ViewMode.Undefined;

                    this.applyGatingRecipe(recipe, field, newRange, currentViewMode, controller);
                }
            }
            finally
            {
                // In the finally block, every non-null field is pushed to the ObjectManager and
                // the completion text is set, even when gating threw part way through.
                foreach (Field field in fields)
                {
                    if (field != null)
                    {
                        ObjectManager.Instance.Update(field);
                    }

                }

                MainForm.Instance.SetStatusPanelText(MainForm.Instance.LeftStatusPanel,
                    string.Format("Gating procedure {0} completed.", recipe.Name));
            }
        }

        /// <summary>
        /// Chooses the worker from the field and the recipe. With trajectories, GateOnTracks and
        /// GateOnObjects gate whole tracks, GateOnTrackPointsByTrack gates tracks by their points,
        /// and any other type gates single track points. Without trajectories, the Trajectories
        /// view gates the active frame's gallery objects at its current frame; otherwise every
        /// frame of the range is gated.
        /// </summary>
        protected bool applyGatingRecipe(GatingRecipe recipe, Field field, ZTRange range, ViewMode viewMode, IJobController controller)
        {
            if (field.HasTrajectories)
            {
                if(recipe.GateType == Recipes.GatingRecipe.GateRuleType.GateOnTracks || recipe.GateType == Recipes.GatingRecipe.GateRuleType.GateOnObjects)
                return applyGatingRecipeOnTrajectories(recipe, field, range, controller);
                else if (recipe.GateType == Recipes.GatingRecipe.GateRuleType.GateOnTrackPointsByTrack)
                return applyGatingRecipeOnTrajectoriesUsingPoints(recipe, field, range, controller);
                else
                return applyGatingRecipeOnTrackPoints(recipe, field, range, controller);
            }
            else
            {
                if (viewMode == ViewMode.Trajectories)
                {
                    RecognitionFrame rf = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
                    if (rf == null)
                        return false;
                    // In the Trajectories view, the objects come from the active frame's gallery
                    // and the frame's own T and Z are used, so the range argument plays no part on
                    // this path.
                    Feature[] objects = rf.GalleryViewerVm.GatedGVData.Select(g => g.Src).ToArray();
                    // The worker takes tIndex before zIndex, which is why T is passed first here.
                    return applyGatingRecipeOnObjects(recipe, field, objects, rf.T, rf.Z, controller);
                }
                else
                    return applyGatingRecipeOnObjects(recipe, field, range, controller);
            }

        }
        #region Utility
        /// <summary>
        /// Builds a subset from the objects and names it either with the given name or as "Object
        /// Set N", where N is one more than the current subset count, so two existing subsets give
        /// "Object Set 3". The subset is imported into the ObjectManager, and the active frame's
        /// data controls are refreshed.
        /// </summary>
        protected Subset createNewSubset(Feature[] objs, string subsetName)
        {
            Subset subset = new Subset(objs);
            subset.Name = !string.IsNullOrEmpty(subsetName) ? subsetName : string.Format("Object Set {0}", ObjectManager.Instance.GetObjectCount(typeof(Subset)) + 1);
            ObjectManager.Instance.Import(subset);

            RecognitionFrame rf = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (rf != null)
            {
                rf.InitDataControls();
            }

            return subset;
        }

        /// <summary>
        /// Stores one statistic value per sample ID under the given name; nothing is written when
        /// either array is null.
        /// </summary>
        protected void saveClassificationResult(string measName, int[] ids, double[] vals)
        {
            if (ids == null || vals == null)
            {
                return;
            }

            DataManager.Instance.AddStats(measName, ids, vals);
        }

        /// <summary>
        /// Fills the gate mask at one z and t with the primary-mask regions that hold gated
        /// objects. The primary mask plane is labelled with CCLabel. Each object takes the label
        /// under its X and Y or, when that pixel is background, the first label met while stepping
        /// outward along fixed offsets. Every label that is hit is mapped to the gate mask's
        /// maximum pixel value, and those regions are written into the gate mask.
        /// </summary>
        protected bool createGateByRuleMask(Image primaryMask, Image gateByRuleMask, int zIndex, int tIndex, List<Feature> objs)
        {
            // With no objects, no labelling is done and false is returned; false also comes back
            // when the primary mask plane cannot be converted.
            if (objs.Count <= 0)
                return false;
            // label the primary objects
            SVRowWiseImage primaryImage = FENDEVOManagedInterface.ConvertToSVRowWiseImage(primaryMask, zIndex, tIndex);

            if (primaryImage == null)
            {
                return false;
            }

            SVRowWiseImage labelImg = new SVRowWiseImage();
            SVConnComponentsResult ccRes = new SVConnComponentsResult();
            SVRowWiseImageProcessor.Default.CCLabel(8, primaryImage, labelImg, ccRes, 16, false, false, ushort.MaxValue, -1, -1, -1, -1, false, BoundaryObjectsTreatmentType.IncludeBoundaryObjects);

            // The two arrays are used together by index, adjs as the x step and djds as the y
            // step; the search loop reads only the first eight pairs.
            int[] adjs = { -1, 0, 1, 1, 0, 1, 0, -1, -1 };
            int[] djds = { -1, -1, -1, 0, 0, 1, 1, 1, 0 };

            // One slot per label plus slot 0 for background, so labels index the array directly;
            // slot 0 stays zero, which keeps background pixels out of the output.
            int[] checkObjLabel = new int[ccRes.NumCC + 1];
            // Gated regions are written with the mask's maximum value, so if MaxPixelValue is 255,
            // every gated region becomes 255.
            int maxPv = (int)gateByRuleMask.MaxPixelValue;
            int pixV = 0;
            foreach (Feature obj in objs)
            {
                pixV = labelImg.GetPixel(obj.X, obj.Y);
                // A zero label means the object's point lies outside every labelled region, so a
                // labelled pixel nearby is searched for.
                if (pixV == 0) // find a not labeled object, find the first pixel and trace its neighbors
                {
                    int axis = labelImg.Height > labelImg.Width ? labelImg.Height : labelImg.Width;
                    int X1 = obj.X;
                    int Y1 = obj.Y;
                    int pixV2 = 0;

                    // The radius i grows from 0 up to the larger image side. At each radius the
                    // offsets are scaled by i and tried in order, and the outer loop stops once a
                    // non-zero label is found; at radius 0 every offset lands on the object's own
                    // point.
                    for (int i = 0; i < axis && pixV == 0; i++) // trace outwards in 8 directions until a labeled pixel is found
                        for (int dirs = 0; dirs < 8; dirs++)
                        {
                            pixV2 = labelImg.GetPixel(X1 + i * adjs[dirs], Y1 + i * djds[dirs]);
                            if (pixV2 > 0)
                            {
                                pixV = pixV2;
                                break;
                            }
                        }

                }
                // Labels outside 1 to NumCC are ignored. For example, with NumCC 3 and objects
                // landing on labels 1 and 3, slots 1 and 3 receive the maximum value and component
                // 2 stays out of the mask.
                if (pixV > 0 && pixV <= ccRes.NumCC)
                    checkObjLabel[pixV] = maxPv;
            }

            // The output is built at the gate mask's size and precision.
            SVRowWiseImage outLabelIMG = new SVRowWiseImage(gateByRuleMask.Width, gateByRuleMask.Height, gateByRuleMask.Precision);
            // The output plane has the gate mask's width, height and precision; each pixel whose
            // label is marked gets the mapped value.
            for (int yi = 0; yi < outLabelIMG.Height; yi++)
                for (int xi = 0; xi < outLabelIMG.Width; xi++)
                {
                    pixV = checkObjLabel[labelImg.GetPixel(xi, yi)];
                    if (pixV > 0)
                        outLabelIMG.SetPixel(xi, yi, pixV);

                }

            // The finished plane replaces the gate mask's plane at the same z and t.
            FENDEVOManagedInterface.ConvertFromSVRowWiseImage(outLabelIMG, gateByRuleMask, zIndex, tIndex);
            return true;
        }
        /// <summary>
        /// Returns distinct measurement names in first-seen order, so rules on A, B and A give [A,
        /// B]. Value arrays fetched for this list line up with it, which is how each rule finds its
        /// value through IndexOf.
        /// </summary>
        protected List<string> getMeasurementsByRules(List<GatingRule> rules)
        {
            List<string> measurements = new List<string>();

            foreach (GatingRule rule in rules)
                    if (!measurements.Contains(rule.MeasureName))
                        measurements.Add(rule.MeasureName);

            return measurements;
        }

        /// <summary>
        /// Splits the rules into AND groups: a rule whose CompoundOp is And joins the group being
        /// built, any other op starts a new group, and the first rule always starts a group
        /// whatever its op. A, And B, Or C, And D, Or E gives [[A, B], [C, D], [E]], and an empty
        /// list yields no groups.
        /// </summary>
        protected List<List<GatingRule>> getCombinedRules(List<GatingRule> rules)
        {
            List<List<GatingRule>> andRuleGroups = new List<List<GatingRule>>();

            for (int i = 0; i < rules.Count; )
            {
                List<GatingRule> andGroup = new List<GatingRule>();
                do
                {
                    andGroup.Add(rules[i]);
                    i++;
                }
                while (i < rules.Count && rules[i].CompoundOp == GatingCompoundOp.And);

                andRuleGroups.Add(andGroup);
            }

            return andRuleGroups;
        }

        /// <summary>
        /// Loads the existing count series for the sample so that earlier counts survive. When none
        /// exists, a fresh array of baseSpan NaNs is made (a baseSpan of 5 gives five NaNs), and zt
        /// keeps whatever GetSeries returned. Callers overwrite single entries by t and then save
        /// the whole series.
        /// </summary>
        protected void keepObjCountByFrame(out ZTRange zt, out double[] objCountMeasVals, int fid, string objCountMeasName, int baseSpan)
        {
            objCountMeasVals = DataManager.Instance.GetSeries(objCountMeasName, fid, out zt, null); 
            if (ArrayUtil.IsNullOrEmpty(objCountMeasVals))
            {
                objCountMeasVals = new double[baseSpan]; // new measurments
                for (int i = 0; i < objCountMeasVals.Length; i++) objCountMeasVals[i] = double.NaN;
            }
        }

        /// <summary>
        /// When the recipe asks for a mask, a default mask is added to the field, and the last
        /// entry of GetMask(0, Count - 1) is taken as the new mask and named after the recipe.
        /// Otherwise null is returned, which switches off mask creation downstream.
        /// </summary>
        protected Image getMaskByRecipe(GatingRecipe recipe, Field field)
        {
            Image gateMask = null;
            if (recipe.GenerateMask)
            {
                field.AddMask(field.CreateDefaultMask(0), 0);
                gateMask = field.GetMask(0, field.Masks.Count - 1);
                gateMask.Name = recipe.Name;
            }

            return gateMask;
        }


        /// <summary>
        /// Keeps the objects that satisfy the recipe at one z and t. Each object's values are
        /// fetched by the sample ID of its trajectory head, in the order of the measurements list,
        /// and the object passes when any AND group has all its rules met. With a gate mask, a
        /// gotPrimaryMask that is still true, and at least one passing object, the mask plane is
        /// filled from the primary mask.
        /// </summary>
        private List<Feature> getFilteredObjs(IEnumerable<Feature> allObjs, List<string> measurements, int zIndex, int tIndex, List<List<GatingRule>> andRuleGroups, Image mask, ref bool gotPrimaryMask)
        {
            // Arguments are checked in this order, and the first failure throws: a null source, a
            // null measurement list, a negative z or t, or null rule groups.
            if (allObjs == null)
            {
                throw new ArgumentNullException("Object source can not be null.");
            }
            else if (measurements == null)
            {
                throw new ArgumentNullException("Measurements can not be null.");
            }
            else if (zIndex < 0)
            {
                throw new ArgumentException("Z index can not be < 0");
            }
            else if (tIndex < 0)
            {
                throw new ArgumentException("T index can not be < 0 ");
            }
            else if (andRuleGroups == null)
            {
                throw new ArgumentNullException("Rules can not be null.");
            }

            List<Feature> filteredObjs = new List<Feature>();

            foreach (Feature obj in allObjs)
            {
                // Null entries in the object source are skipped.
                if (obj == null)
                {
                    continue;
                }

                int sampleId = DataManager.Instance.GetSampleID(obj.TrajectoryHead);
                double[] vals = DataManager.Instance.GetValuesAt(measurements, sampleId, zIndex, tIndex);

                bool addThisObj = false;

                // OR across groups and AND within a group: the inner loop stops at the first
                // failing rule, and the outer loop stops at the first group that passes
                // completely.
                foreach (List<GatingRule> andGroup in andRuleGroups)
                {
                    bool andResult = true;

                    foreach (GatingRule andRule in andGroup)
                    {
                        int ruleMeasIndex = measurements.IndexOf(andRule.MeasureName);
                        andResult &= andRule.CriteriaMet(vals[ruleMeasIndex]);

                        if (!andResult)
                        {
                            break;
                        }
                    }

                    if (andResult)
                    {
                        addThisObj = true;
                        break;
                    }
                }

                if (addThisObj)
                {
                    filteredObjs.Add(obj);
                }
            }

            // The primary mask is looked up from the first passing object only. gotPrimaryMask is
            // passed by ref, so once the lookup fails it stays false, and later calls in the same
            // run skip the mask work.
            if (gotPrimaryMask && mask != null && filteredObjs.Count > 0)
            {
                // get primaryMask
                Image maskP = ImagingUtility.GetPrimaryMask(filteredObjs[0], ObjectManager.Instance);
                if (maskP == null)
                {
                    Msg.Error("Failed to find primary mask for gate by rule mask creation. \n");
                    gotPrimaryMask = false;
                }

                // The alias at z and t is created before the gate mask plane is written.
                mask.CreateAlias(zIndex, tIndex);
                createGateByRuleMask(maskP, mask, zIndex, tIndex, filteredObjs);
            }


            return filteredObjs;
        }

        #region Workers
        /// <summary>
        /// Gates a given set of objects at a single z and t, which is how the gallery's objects are
        /// handled in the Trajectories view. The recipe flags decide the outputs: a count series, a
        /// gate mask, a subset that replaces the field's earlier subsets, and optionally the
        /// deletion of all the field's objects.
        /// </summary>
        protected bool applyGatingRecipeOnObjects(GatingRecipe recipe, Field field, IEnumerable<Feature> allObjs, int tIndex, int zIndex, IJobController controller)
        {

            if (field == null)
                return false;

            // Extraction of information from recipe
            if (recipe == null || recipe.GatingRules == null || recipe.GatingRules.Count == 0)
            {
                Msg.Error("No gating rules defined.");
                return false;
            }

            // Both helpers read the same rule list, so every group refers to names present in
            // measurements.
            List<string> measurements = getMeasurementsByRules(recipe.GatingRules);
            List<List<GatingRule>> andRuleGroups = getCombinedRules(recipe.GatingRules);

            // prepare those data which will be generated
            int sampleId = DataManager.Instance.AcquireSampleID(field);

            ZTRange prevCountRange = null;
            double[] prevCountVals = null;
            // The count series is named after the recipe with a _GateCount# suffix, so recipe "R"
            // writes "R_GateCount#".
            string objCountMeasName = string.Format("{0}_GateCount#", recipe.Name);

            if (recipe.GenerateCount)
            {
                keepObjCountByFrame(out prevCountRange, out prevCountVals, sampleId, objCountMeasName, field.BaseSpan);
            }

            // New gate mask
            Image gateMask = getMaskByRecipe(recipe, field);

            bool gotPrimaryMask = true;
            // filter those objects
            List<Feature> filteredObjs = getFilteredObjs(allObjs, measurements, zIndex, tIndex, andRuleGroups, gateMask, ref gotPrimaryMask);

            using (IJob gateJob = controller.StartNestedJob(1))
            {
                // data output (measurement) works
                if (recipe.GenerateCount)
                {
                    // Save meas values to the fov.

                    DataManager.Instance.AddSeries(objCountMeasName, sampleId, prevCountRange, prevCountVals, true);
                    ObjectManager.Instance.Update(field);
                }

                // data output (object set/subset) works
                if (recipe.GenerateSubset)
                {
                    // Clear the data if gate subset exist
                    ObjectLabelManager index = DataManager.Instance.GetLabelManager(field);
                    // Before the new subset is made, the field's label manager is cleared and its
                    // subsets and label managers are deleted, so this recipe's subset replaces
                    // them for the field.
                    if (index != null)
                    {
                        index.ClearAll();
                    }

                    DataManager.Instance.DeleteSubsetsAndLabelManagers(field);
                    createNewSubset(filteredObjs.ToArray(), recipe.Name);
                }

                // remove output features from the original image for the input FOV
                if (recipe.DeleteAllObjects)
                {
                    // Deletion comes last, after the count and the subset have been produced from
                    // the objects.
                    field.DeleteObjects();
                }
            }



            return true;
        }

        /// <summary>
        /// Gates every frame of the range on a field without trajectories; a field with
        /// trajectories is handed to the track worker instead. The nested job has one step per
        /// frame of the range, so the run can be aborted after any frame.
        /// </summary>
        protected bool applyGatingRecipeOnObjects(GatingRecipe recipe, Field field, ZTRange range, IJobController controller)
        {
            if(field == null)
                return false;

            if (field.HasTrajectories)
            {
                return applyGatingRecipeOnTrajectories(recipe, field, range, controller);
            }


            // Extraction of information from recipe
            if (recipe == null || recipe.GatingRules == null || recipe.GatingRules.Count == 0)
            {
                Msg.Error("No gating rules defined.");
                return false;
            }

            List<string> measurements = getMeasurementsByRules(recipe.GatingRules);
            List<List<GatingRule>> andRuleGroups = getCombinedRules(recipe.GatingRules);


            // prepare those data which will be generated
            int sampleId = DataManager.Instance.AcquireSampleID(field);

            ZTRange prevCountRange = null;
            double[] prevCountVals = null;
            string objCountMeasName = string.Format("{0}_GateCount#", recipe.Name);

            if (recipe.GenerateCount)
            {
                keepObjCountByFrame(out prevCountRange, out prevCountVals, sampleId, objCountMeasName, field.BaseSpan);
            }

            // New gate mask
            Image gateMask = getMaskByRecipe(recipe, field);



            using (IJob gateJob = controller.StartNestedJob(range.Count))
            {
                List<Feature> filteredObjs = new List<Feature>();
                bool gotPrimaryMask = true;

                // Frames are visited z by z, each over all t, stepping by the range's intervals; a
                // T range of 0 to 4 with interval 2 visits t = 0, 2 and 4.
                for (int z = range.Z.Min; z <= range.Z.Max; z += range.Z.Interval)
                {
                    for (int t = range.T.Min; t <= range.T.Max; t += range.T.Interval)
                    {
                        // filter objects
                        IEnumerable<Feature> objs = field.GetPrimaryObjects(z, t, true);
                        List<Feature> objsMatchesThisTZ = getFilteredObjs(objs, measurements, z, t, andRuleGroups, gateMask, ref gotPrimaryMask);

                        filteredObjs.AddRange(objsMatchesThisTZ);

                        // keep objectCount ID-wised
                        if (recipe.GenerateCount && !ArrayUtil.IsNullOrEmpty(prevCountVals))
                        {
                            // The count array is indexed by t alone, so t has to lie within the
                            // field's base span; with several z slices, a later slice replaces the
                            // count an earlier slice stored at the same t.
                            prevCountVals[t] = objsMatchesThisTZ.Count;
                        }


                        // AbortThrow is checked before Advance, so a cancelled job stops before
                        // the frame is counted as done.
                        gateJob.AbortThrow();
                        gateJob.Advance();
                    }

                    // data output (measurement) works
                    if (recipe.GenerateCount)
                    {
                        // Save meas values to the fov.

                        DataManager.Instance.AddSeries(objCountMeasName, sampleId, prevCountRange, prevCountVals, true);

                        // The series is saved after every z slice rather than once at the end, so
                        // the stored values always reflect the slices processed so far.
                        ObjectManager.Instance.Update(field);
                    }

                }

                // data output (object set/subset) works
                if (recipe.GenerateSubset)
                {
                    // Clear the data if gate subset exist
                    ObjectLabelManager index = DataManager.Instance.GetLabelManager(field);
                    if (index != null)
                    {
                        index.ClearAll();
                    }

                    DataManager.Instance.DeleteSubsetsAndLabelManagers(field);

                    createNewSubset(filteredObjs.ToArray(), recipe.Name);
                }

                // remove output features from the original image for the input FOV
                if (recipe.DeleteAllObjects)
                {
                    field.DeleteObjects();
                }
            }



            return true;
        }


        /// <summary>
        /// Gates single track points frame by frame: each primary object at z and t is tested with
        /// its values at that z and t, using the sample ID of its trajectory head. Passing points
        /// are counted per t and collected into one subset. Unlike the object worker, this method
        /// makes no mask, keeps existing subsets and deletes no objects.
        /// </summary>
        protected bool applyGatingRecipeOnTrackPoints(GatingRecipe recipe, Field field, ZTRange range, IJobController controller)
        {
            if (field == null)
                return false;

            // Extraction of information from recipe
            if (recipe == null || recipe.GatingRules == null || recipe.GatingRules.Count == 0)
            {
                Msg.Error("No gating rules defined.");
                return false;
            }

            List<string> measurements = getMeasurementsByRules(recipe.GatingRules);
            List<List<GatingRule>> andRuleGroups = getCombinedRules(recipe.GatingRules);


            // prepare those data which will be generated
            int sampleId = DataManager.Instance.AcquireSampleID(field);

            ZTRange prevCountRange = null;
            double[] prevCountVals = null;
            string objCountMeasName = string.Format("{0}_GateCount#", recipe.Name);

            if (recipe.GenerateCount)
            {
                keepObjCountByFrame(out prevCountRange, out prevCountVals, sampleId, objCountMeasName, field.BaseSpan);
            }



            using (IJob gateJob = controller.StartNestedJob(range.Count))
            {
                List<Feature> filteredObjs = new List<Feature>();

                for (int z = range.Z.Min; z <= range.Z.Max; z += range.Z.Interval)
                {
                    for (int t = range.T.Min; t <= range.T.Max; t += range.T.Interval)
                    {
                        // filter objects
                        List<Feature> gatedFeaturePoints = new List<Feature>();
                        HashSet<Feature> objs = field.GetPrimaryObjects(z, t, true);

                        // Each frame opens a nested job with one step per object; here Advance
                        // comes before AbortThrow.
                        using (IJob gateTrajJob = controller.StartNestedJob(objs.Count))
                        {
                            // Objects are reached by position through ElementAt, since the frame's
                            // objects come as a HashSet; the index is advanced at the bottom of
                            // the loop, so null entries still move it on.
                            for (int i = 0; i < objs.Count;)
                            {
                                // filter those objects
                                Feature refObj = objs.ElementAt(i);
                                if (refObj != null)
                                {
                                    int sampleID = DataManager.Instance.GetSampleID(refObj.TrajectoryHead);

                                    double[] vals = DataManager.Instance.GetValuesAt(measurements, sampleID, z, t);

                                    bool addThisObj = false;

                                    foreach (List<GatingRule> andGroup in andRuleGroups)
                                    {
                                        bool andResult = true;

                                        foreach (GatingRule andRule in andGroup)
                                        {
                                            int ruleMeasIndex = measurements.IndexOf(andRule.MeasureName);
                                            andResult &= andRule.CriteriaMet(vals[ruleMeasIndex]);

                                            if (!andResult)
                                            {
                                                break;
                                            }
                                        }

                                        if (andResult)
                                        {
                                            addThisObj = true;
                                            break;
                                        }
                                    }

                                    if (addThisObj)
                                    {
                                        gatedFeaturePoints.Add(refObj);
                                    }
                                }

                                // Increment
                                i++;
                                gateTrajJob.Advance();
                                gateTrajJob.AbortThrow();
                            }

                            filteredObjs.AddRange(gatedFeaturePoints);

                            // keep objectCount ID-wised
                            if (recipe.GenerateCount && !ArrayUtil.IsNullOrEmpty(prevCountVals))
                            {
                                // The same t-indexed count as in the object worker; each frame's
                                // entry holds the number of its passing points.
                                prevCountVals[t] = gatedFeaturePoints.Count;
                            }

                        }

                        gateJob.Advance();
                        gateJob.AbortThrow();
                    }


                    if (recipe.GenerateCount)
                    {
                        // Save meas values to the fov.

                        DataManager.Instance.AddSeries(objCountMeasName, sampleId, prevCountRange, prevCountVals, true);

                        ObjectManager.Instance.Update(field);
                    }
                }

                // data output (object set/subset) works
                if (recipe.GenerateSubset)
                {
                    // The subset holds every passing point from all frames and is named after the
                    // recipe.
                    createNewSubset(filteredObjs.ToArray(), recipe.Name);
                }

            }



            return true;
        }



        /// <summary>
        /// Gates whole tracks, taken from the gallery in the Trajectories view and otherwise from
        /// all trajectories of the field. Each rule reads either a track-level value or, when it
        /// has a time offset, the value at the head's T plus that offset. Passing tracks are tagged
        /// Gated, can be cropped and saved, and feed the subset, classification and location-map
        /// outputs; failing tracks are either deleted at once or untagged.
        /// </summary>
        protected bool applyGatingRecipeOnTrajectories(GatingRecipe recipe, Field field, ZTRange range, IJobController controller)
        {
            if (field == null)
                return false;

            // Extraction of information from recipe
            if (recipe == null || recipe.GatingRules == null || recipe.GatingRules.Count == 0)
            {
                Msg.Error("No gating rules defined.");
                return false;
            }

            // Make a copy of all measurements names
            List<string> measurements = new List<string>();
            foreach (GatingRule rule in recipe.GatingRules)
            {
                if (!measurements.Contains(rule.MeasureName))
                {
                    measurements.Add(rule.MeasureName);
                }
            }

            // Split AND rules into groups by OR rules
            // e.g. rules, A and B or C and D or E, grouped to ((A and B) or (C and D) or (E))
            // A group, e.g. A and B, should have all rules matched to pass the filter
            // The group(s), rules that link with OR, are expected to have at least one pass the test.
            List<List<GatingRule>> andRuleGroups = new List<List<GatingRule>>();

            // Same grouping as getCombinedRules.
            for (int i = 0; i < recipe.GatingRules.Count; )
            {
                List<GatingRule> andGroup = new List<GatingRule>();
                do
                {
                    andGroup.Add(recipe.GatingRules[i]);
                    i++;
                }
                while (i < recipe.GatingRules.Count && recipe.GatingRules[i].CompoundOp == GatingCompoundOp.And);

                andRuleGroups.Add(andGroup);
            }

            List<Feature> filteredObjs = new List<Feature>();
            List<Feature> trajGatedObjs = new List<Feature>();

            RecognitionFrame activeRecognitionFrame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (activeRecognitionFrame != null && activeRecognitionFrame.CurrentViewMode == ViewMode.Trajectories)
            {
                // In the Trajectories view, only the gallery's current gated items are gated.
                Feature[] alltrajs = activeRecognitionFrame.GalleryViewerVm.GatedGVData.Select(g => g.Src).ToArray();
                trajGatedObjs.AddRange(alltrajs);
            }
            else
            {
                trajGatedObjs = field.GetTrajectories().ToList();
            }


            string[] locMapMeasurements = new string[2];
            bool generateLocationMap = false;
            List<double> locX = null;
            List<double> locY = null;
            List<int> locMapIDs = null;
            // The location map is built only when its flag is set and both the X and Y measurement
            // names are given; otherwise the lists stay null.
            if (recipe.GenerateLocationMap == true && !String.IsNullOrEmpty(recipe.LocationMapXMeas) && !String.IsNullOrEmpty(recipe.LocationMapYMeas))
            {
                locMapMeasurements[0] = recipe.LocationMapXMeas;
                locMapMeasurements[1] = recipe.LocationMapYMeas;
                generateLocationMap = true;
                locX = new List<double>();
                locY = new List<double>();
                locMapIDs = new List<int>();
            }

            bool setTime = recipe.SetTime;
            // Without a time measurement name, setTime is turned off whatever the recipe says.
            if (String.IsNullOrEmpty(recipe.TimeMeas))
            {
                setTime = false;
            }

            // The per-track arrays are sized to the track list; gateFeqByTrack exists only for
            // classification, and sampleIDsByTrack for classification or the location map.
            double[] gateFeqByTrack = null;
            int[] sampleIDsByTrack = null;
            if (recipe.GenerateClassificationMeas == true)
            {
                gateFeqByTrack = new double[trajGatedObjs.Count];
            }
            if (recipe.GenerateClassificationMeas == true || generateLocationMap)
            {
                sampleIDsByTrack = new int[trajGatedObjs.Count];
            }

            using (IJob gateJob = controller.StartNestedJob(trajGatedObjs.Count))
            {
                List<Feature> gatedTracks = new List<Feature>();
                // index counts only non-null tracks, so it always points at the next free slot in
                // the per-track arrays; when the list contains null tracks, the last slots keep
                // their zero defaults.
                int index = 0;

                for (int i = 0; i < trajGatedObjs.Count; )
                {
                    Feature refObj = trajGatedObjs[i];
                    if (refObj != null)
                    {
                        // Values are sampled on the track; a rule with a time offset samples at that frame
                        Feature trajectoryHead = refObj.TrajectoryHead;
                        int sampleId = DataManager.Instance.GetSampleID(trajectoryHead);
                        // Check
                        bool addthisRefObj = false;
                        // Check recipe passes;
                        foreach (List<GatingRule> andGroup in andRuleGroups)
                        {
                            bool andRuleResult = true;

                            // Check all and rulegroup
                            foreach (GatingRule andRule in andGroup)
                            {
                                // A timeFrame of -1 means no offset, and the rule tests the
                                // track's single value. Any other value reads the series at z 0
                                // and t equal to the head's T plus timeFrame, so a head at T 3
                                // with an offset of 2 reads t 5.
                                if (andRule.timeFrame != -1)
                                {
                                    // Check based on time offset
                                    List<string> measureNames = new List<string>();
                                    measureNames.Add(andRule.MeasureName);
                                    double tempVal = DataManager.Instance.GetValuesAt(measureNames, sampleId, 0, andRule.timeFrame + trajectoryHead.T)[0];
                                    andRuleResult &= andRule.CriteriaMet(tempVal);
                                }
                                else
                                {
                                    // Time offset is -1, use regular check
                                    double measValue = DataManager.Instance.GetValue(andRule.MeasureName, sampleId);
                                    andRuleResult &= andRule.CriteriaMet(measValue);
                                }

                                if (!andRuleResult)
                                {
                                    break; //  Break loop when checking individual rules
                                }
                            }

                            if (andRuleResult)
                            {
                                addthisRefObj = true;
                                break; // Break loop  when checking rulegroups
                            }
                        }

                        // Add valid objects to gated list
                        if (addthisRefObj)
                        {
                            // A passing track's head gets Gated set to -1; when setTime is on,
                            // that value is replaced further down by the accepted time.
                            gatedTracks.Add(refObj);

                            // Add this tag to trajectory head.
                            ((ModelBase)trajectoryHead).Tags["Gated"] = -1;

                            if (recipe.CropTrackDuringApply)
                            {
                                int trackCount;
                                List<int> sampleIds;
                                // The box covers every node of the track, padded by one pixel;
                                // GetTrackBoundingBoxAndIds shows a worked example.
                                Rectangle cropArea = GetTrackBoundingBoxAndIds(trajectoryHead, out trackCount, out sampleIds);
                                // The crop keeps the field's whole base span and the sample IDs of
                                // the track's nodes; the new field's name gets the crop origin
                                // appended, such as _X9_Y19.
                                Field trackFov = field.Crop(new ZTRange(field.BaseSpan), cropArea, true, sampleIds);
                                trackFov.Name += String.Format("_X{0}_Y{1}", cropArea.X, cropArea.Y);
                                ObjectManager.Instance.Update(trackFov);
                                #region Draw the track into new FOV                                    
                                // The mask value is read at a point inside the track's feature.
                                // Then every z and t plane of the cropped field's matching mask is
                                // passed through SVRowWiseImageProcessor.Equals with that value
                                // and written back.
                                PointF maskpoint = ImagingUtility.GetFeaturePointWithinMask(refObj, false, 25);
                                Image trackMask = ImagingUtility.GetFeatureMask(refObj);
                                ChannelMaskPair cmp = ImagingUtility.LookupChannelMaskIndices(field, trackMask);
                                int maskIndex = cmp.Mask;
                                int channelIndex = cmp.Channel;
                                // Mask drawing and saving happen only when the track's mask is
                                // found among the field's channels and masks.
                                if (maskIndex != -1 && channelIndex != -1)
                                {
                                    int maskIntensity = trackMask.GetPixel((int)maskpoint.X, (int)maskpoint.Y, refObj.Z, refObj.T);
                                    Image destMask = ImagingUtility.GetMasks(trackFov, channelIndex)[maskIndex];
                                    if (destMask != null)
                                    {
                                        for (int i2 = 0; i2 < destMask.Depth; i2++)
                                        {
                                            for (int j = 0; j < destMask.Span; j++)
                                            {
                                                using (SVRowWiseImage rwi = FENDEVOManagedInterface.ConvertToSVRowWiseImage(destMask, i2, j))
                                                {
                                                    SVRowWiseImageProcessor.Default.Equals(rwi, maskIntensity, rwi);
                                                    FENDEVOManagedInterface.ConvertFromSVRowWiseImage(rwi, destMask, i2, j);
                                                }
                                            }
                                        }
                                    }
                                    // Add Trajectories tag to mask
                                    List<Feature> trajectories = new List<Feature>();
                                    foreach (var item in trackFov.GetTrajectories())
                                    {
                                        trajectories.Add(item);
                                    }
                                    // The cropped field's own trajectories are attached to its
                                    // mask under the Trajectories tag.
                                    ImagingUtility.SetChannelMaskTagObject(trackFov, channelIndex, maskIndex, "Trajectories", trajectories, false);

                                    #region Save & Close all cropping
                                    if (recipe.SaveCropTrackDuringApply)
                                    {
                                        // Save track fov to folder
                                        string dstFolderPath = field.LoadPath.Split('.')[0];

                                        // Crops are saved into a folder named after the field's
                                        // load path, cut at its first dot, so a field loaded from
                                        // data\exp1.tif saves into data\exp1; the folder is
                                        // created if missing.
                                        if (!Directory.Exists(dstFolderPath))
                                        {
                                            Directory.CreateDirectory(dstFolderPath);
                                        }

                                        int overWrite = 0;
                                        string fileName = trackFov.Name; // file name, not include extension or the path
                                        // If name.tif already exists, name(0), then name(1) and so
                                        // on are tried until a free name is found.
                                        while (File.Exists(Path.Combine(dstFolderPath, fileName) + ".tif"))
                                        {
                                            fileName = string.Format("{0}({1})", trackFov.Name, overWrite++);
                                        }
                                        trackFov.Name = fileName;
                                        // After saving with ErrorPolicy.Ask, the crop is removed
                                        // from the ObjectManager; crops that are not saved stay
                                        // registered.
                                        MainGUI.Modules.CoreModule.Instance.SaveList(new FieldList(trackFov), dstFolderPath, ErrorPolicy.Ask, controller);
                                        ObjectManager.Instance.Remove(trackFov);
                                    }
                                    #endregion
                                }
                                #endregion
                            }


                        }
                        else if (recipe.DeleteTrackOnRuleFail)
                        {
                            // The failing track is removed from the field, DataManager and
                            // ObjectManager while the loop is still running; the loop walks its
                            // own list, not the field's objects.
                            removeEntireTrajectory(field, refObj);
                        }
                        else
                        {
                            ((ModelBase)trajectoryHead).Tags.Remove("Gated");
                        }


                        #region setTime
                        if (setTime)
                        {
                            if (addthisRefObj)
                            {
                                // The accepted time is this track's value of the recipe's time
                                // measurement, truncated to int and stored in Gated in place of
                                // -1; failing tracks lose the tag.
                                int timeAccepted = (int)DataManager.Instance.GetValue(recipe.TimeMeas, sampleId);
                                ((ModelBase)trajectoryHead).Tags["Gated"] = timeAccepted;
                            }
                            else
                            {
                                ((ModelBase)trajectoryHead).Tags.Remove("Gated");
                            }
                        }
                        #endregion

                        // Store the map information.
                        if (gateFeqByTrack != null)
                        {
                            // 1 marks a passing track and 0 a failing one, paired by slot with its
                            // sample ID for the classification statistic.
                            gateFeqByTrack[index] = addthisRefObj ? 1 : 0;
                            sampleIDsByTrack[index] = sampleId;
                        }

                        #region  Location Map  
                        // Every track gets LocMapX and LocMapY tags when values exist, but only
                        // passing tracks are collected for the neighbor distance step.
                        if (generateLocationMap)
                        {
                            sampleIDsByTrack[index] = sampleId;
                            if (addthisRefObj)
                            {
                                double[] vals2 = DataManager.Instance.GetValues(locMapMeasurements, sampleId);
                                if (vals2 != null)
                                {
                                    ((ModelBase)trajectoryHead).Tags["LocMapX"] = vals2[0];
                                    ((ModelBase)trajectoryHead).Tags["LocMapY"] = vals2[1];

                                    // keep the values for the neighbor distance analysis
                                    locX.Add(vals2[0]);
                                    locY.Add(vals2[1]);
                                    locMapIDs.Add(sampleId);
                                }
                            }
                            else
                            {
                                double[] vals2 = DataManager.Instance.GetValues(locMapMeasurements, sampleId);
                                if (vals2 != null)
                                {
                                    ((ModelBase)trajectoryHead).Tags["LocMapX"] = vals2[0];
                                    ((ModelBase)trajectoryHead).Tags["LocMapY"] = vals2[1];
                                }
                            }
                        }
                        #endregion

                        index++;
                    }


                    // Increment
                    i++;
                    // Every list entry, null or not, advances the job by one step, and
                    // cancellation is checked after the step.
                    gateJob.Advance();
                    gateJob.AbortThrow();
                }

                filteredObjs.AddRange(gatedTracks);
            }

            #region ClassificationMeas
            if (gateFeqByTrack != null)
            {
                // The statistic is named after the recipe with a "#%" suffix, or "Gated Type#%"
                // when the recipe has no name.
                string measName = string.IsNullOrEmpty(recipe.Name) ? "Gated Type#%" : string.Format("{0}#%", recipe.Name);
                saveClassificationResult(measName, sampleIDsByTrack, gateFeqByTrack);
            }
            #endregion

            #region Location Map
            if (generateLocationMap)
            {
                // Neighbor distances are computed over the passing tracks only, while
                // sampleIDsByTrack covers all tracks, so failing tracks keep the -1 default.
                getMaxMinDistanceToNeighbors(field, locX, locY, locMapIDs, sampleIDsByTrack);
            }
            #endregion

            // data output (object set/subset) works
            if (recipe.GenerateSubset)
            {
                // The subset is created without deleting earlier subsets, unlike in the object
                // worker.
                createNewSubset(filteredObjs.ToArray(), recipe.Name);
            }



            return true;
        }

        /// <summary>
        /// Gates whole tracks by their points: a track passes if, at any t from its range's T.Min
        /// to T.Max, some AND group has all its rules met, with each rule reading its measurement
        /// at z 0 and t plus its offset. The outputs match applyGatingRecipeOnTrajectories, except
        /// that failing tracks are removed only after the loop.
        /// </summary>
        protected bool applyGatingRecipeOnTrajectoriesUsingPoints(GatingRecipe recipe, Field field, ZTRange range, IJobController controller)
        {
            if (field == null)
                return false;

            // Extraction of information from recipe
            if (recipe == null || recipe.GatingRules == null || recipe.GatingRules.Count == 0)
            {
                Msg.Error("No gating rules defined.");
                return false;
            }

            // Make a copy of all measurements names
            List<string> measurements = new List<string>();
            foreach (GatingRule rule in recipe.GatingRules)
            {
                if (!measurements.Contains(rule.MeasureName))
                {
                    measurements.Add(rule.MeasureName);
                }
            }

            // Split AND rules into groups by OR rules
            List<List<GatingRule>> andRuleGroups = new List<List<GatingRule>>();

            for (int i = 0; i < recipe.GatingRules.Count; )
            {
                List<GatingRule> andGroup = new List<GatingRule>();
                do
                {
                    andGroup.Add(recipe.GatingRules[i]);
                    i++;
                }
                while (i < recipe.GatingRules.Count && recipe.GatingRules[i].CompoundOp == GatingCompoundOp.And);

                andRuleGroups.Add(andGroup);
            }

            List<Feature> filteredObjs = new List<Feature>();
            List<Feature> trajGatedObjs = new List<Feature>();

            RecognitionFrame activeRecognitionFrame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (activeRecognitionFrame != null && activeRecognitionFrame.CurrentViewMode == ViewMode.Trajectories)
            {
                Feature[] alltrajs = activeRecognitionFrame.GalleryViewerVm.GatedGVData.Select(g => g.Src).ToArray();
                trajGatedObjs.AddRange(alltrajs);
            }
            else
            {
                trajGatedObjs = field.GetTrajectories().ToList();
            }

            string[] locMapMeasurements = new string[2];
            bool generateLocationMap = false;
            List<double> locX = null;
            List<double> locY = null;
            List<int> locMapIDs = null;
            if (recipe.GenerateLocationMap == true && !String.IsNullOrEmpty(recipe.LocationMapXMeas) && !String.IsNullOrEmpty(recipe.LocationMapYMeas))
            {
                locMapMeasurements[0] = recipe.LocationMapXMeas;
                locMapMeasurements[1] = recipe.LocationMapYMeas;
                generateLocationMap = true;
                locX = new List<double>();
                locY = new List<double>();
                locMapIDs = new List<int>();
            }

            bool setTime = recipe.SetTime;
            if (String.IsNullOrEmpty(recipe.TimeMeas))
            {
                setTime = false;
            }

            double[] gateFeqByTrack = null;
            int[] sampleIDsByTrack = null;
            if (recipe.GenerateClassificationMeas == true)
            {
                gateFeqByTrack = new double[trajGatedObjs.Count];
            }
            if (recipe.GenerateClassificationMeas == true || generateLocationMap)
            {
                sampleIDsByTrack = new int[trajGatedObjs.Count];
            }

            // Failing tracks are collected here and deleted after the loop, so the field is not
            // changed while its tracks are being walked.
            List<Feature> tracksToRemove = new List<Feature>();

            using (IJob gateJob = controller.StartNestedJob(trajGatedObjs.Count))
            {
                List<Feature> gatedTracks = new List<Feature>();
                int index = 0;

                for (int i = 0; i < trajGatedObjs.Count; )
                {
                    Feature track = trajGatedObjs[i];
                    if (track != null)
                    {
                        int sampleId = DataManager.Instance.GetSampleID(track.TrajectoryHead);
                        bool addThisTrack = false;

                        // A track passes when the rules are met at any of its time points
                        for (int t = track.GetTrackRange().T.Min; t <= track.GetTrackRange().T.Max; t++)
                        {
                            foreach (List<GatingRule> andGroup in andRuleGroups)
                            {
                                bool andRuleResult = true;

                                foreach (GatingRule andRule in andGroup)
                                {
                                    List<string> measureNames = new List<string>();
                                    measureNames.Add(andRule.MeasureName);
                                    // The offset shifts the sampled frame: for a track spanning t
                                    // 3 to 5 with an offset of 2, the rule reads t 5, 6 and 7,
                                    // while an offset of -1 reads each frame itself.
                                    double tempVal = DataManager.Instance.GetValuesAt(measureNames, sampleId, 0, t + (andRule.timeFrame != -1 ? andRule.timeFrame : 0))[0];
                                    andRuleResult &= andRule.CriteriaMet(tempVal);

                                    if (!andRuleResult)
                                    {
                                        break;
                                    }
                                }

                                if (andRuleResult)
                                {
                                    addThisTrack = true;
                                    break;
                                }
                            }
                        }

                        // The t loop keeps testing later frames after a pass, but addThisTrack can
                        // only turn true, so one passing frame decides the track.
                        if (addThisTrack)
                        {
                            gatedTracks.Add(track);
                            ((ModelBase)track.TrajectoryHead).Tags["Gated"] = -1;

                            if (recipe.CropTrackDuringApply)
                            {
                                int trackCount;
                                List<int> sampleIds;
                                Rectangle cropArea = GetTrackBoundingBoxAndIds(track.TrajectoryHead, out trackCount, out sampleIds);
                                Field trackFov = field.Crop(new ZTRange(field.BaseSpan), cropArea, true, sampleIds);
                                trackFov.Name += String.Format("_X{0}_Y{1}", cropArea.X, cropArea.Y);
                                ObjectManager.Instance.Update(trackFov);
                                #region Draw the track into new FOV
                                PointF maskpoint = ImagingUtility.GetFeaturePointWithinMask(track, false, 25);
                                Image trackMask = ImagingUtility.GetFeatureMask(track);
                                ChannelMaskPair cmp = ImagingUtility.LookupChannelMaskIndices(field, trackMask);
                                int maskIndex = cmp.Mask;
                                int channelIndex = cmp.Channel;
                                if (maskIndex != -1 && channelIndex != -1)
                                {
                                    int maskIntensity = trackMask.GetPixel((int)maskpoint.X, (int)maskpoint.Y, track.Z, track.T);
                                    Image destMask = ImagingUtility.GetMasks(trackFov, channelIndex)[maskIndex];
                                    if (destMask != null)
                                    {
                                        for (int i2 = 0; i2 < destMask.Depth; i2++)
                                        {
                                            for (int j = 0; j < destMask.Span; j++)
                                            {
                                                using (SVRowWiseImage rwi = FENDEVOManagedInterface.ConvertToSVRowWiseImage(destMask, i2, j))
                                                {
                                                    SVRowWiseImageProcessor.Default.Equals(rwi, maskIntensity, rwi);
                                                    FENDEVOManagedInterface.ConvertFromSVRowWiseImage(rwi, destMask, i2, j);
                                                }
                                            }
                                        }
                                    }
                                    // Add Trajectories tag to mask
                                    List<Feature> trajectories = new List<Feature>();
                                    foreach (var item in trackFov.GetTrajectories())
                                    {
                                        trajectories.Add(item);
                                    }
                                    ImagingUtility.SetChannelMaskTagObject(trackFov, channelIndex, maskIndex, "Trajectories", trajectories, false);

                                    #region Save & Close all cropping
                                    if (recipe.SaveCropTrackDuringApply)
                                    {
                                        // Save track fov to folder
                                        string dstFolderPath = field.LoadPath.Split('.')[0];

                                        if (!Directory.Exists(dstFolderPath))
                                        {
                                            Directory.CreateDirectory(dstFolderPath);
                                        }

                                        int overWrite = 0;
                                        string fileName = trackFov.Name; // file name, not include extension or the path
                                        while (File.Exists(Path.Combine(dstFolderPath, fileName) + ".tif"))
                                        {
                                            fileName = string.Format("{0}({1})", trackFov.Name, overWrite++);
                                        }
                                        trackFov.Name = fileName;
                                        MainGUI.Modules.CoreModule.Instance.SaveList(new FieldList(trackFov), dstFolderPath, ErrorPolicy.Ask, controller);
                                        ObjectManager.Instance.Remove(trackFov);
                                    }
                                    #endregion
                                }
                                #endregion
                            }
                        }
                        else if (recipe.DeleteTrackOnRuleFail)
                        {
                            tracksToRemove.Add(track);
                        }
                        else
                        {
                            ((ModelBase)track.TrajectoryHead).Tags.Remove("Gated");
                        }

                        #region setTime
                        if (setTime)
                        {
                            if (addThisTrack)
                            {
                                int timeAccepted = (int)DataManager.Instance.GetValue(recipe.TimeMeas, sampleId);
                                ((ModelBase)track.TrajectoryHead).Tags["Gated"] = timeAccepted;
                            }
                            else
                            {
                                ((ModelBase)track.TrajectoryHead).Tags.Remove("Gated");
                            }
                        }
                        #endregion

                        // Store the map information.
                        if (gateFeqByTrack != null)
                        {
                            gateFeqByTrack[index] = addThisTrack ? 1 : 0;
                            sampleIDsByTrack[index] = sampleId;
                        }

                        #region  Location Map
                        if (generateLocationMap)
                        {
                            sampleIDsByTrack[index] = sampleId;
                            if (addThisTrack)
                            {
                                double[] vals2 = DataManager.Instance.GetValues(locMapMeasurements, sampleId);
                                if (vals2 != null)
                                {
                                    ((ModelBase)track.TrajectoryHead).Tags["LocMapX"] = vals2[0];
                                    ((ModelBase)track.TrajectoryHead).Tags["LocMapY"] = vals2[1];

                                    // keep the values for the neighbor distance analysis
                                    locX.Add(vals2[0]);
                                    locY.Add(vals2[1]);
                                    locMapIDs.Add(sampleId);
                                }
                            }
                            else
                            {
                                double[] vals2 = DataManager.Instance.GetValues(locMapMeasurements, sampleId);
                                if (vals2 != null)
                                {
                                    ((ModelBase)track.TrajectoryHead).Tags["LocMapX"] = vals2[0];
                                    ((ModelBase)track.TrajectoryHead).Tags["LocMapY"] = vals2[1];
                                }
                            }
                        }
                        #endregion

                        index++;
                    }

                    // Increment
                    i++;
                    gateJob.Advance();
                    gateJob.AbortThrow();
                }

                filteredObjs.AddRange(gatedTracks);
            }

            // Tracks are collected only when DeleteTrackOnRuleFail is set, and every collected
            // track is removed here after gating has finished.
            if (recipe.DeleteTrackOnRuleFail)
            {
                foreach (Feature trajectory in tracksToRemove)
                {
                    removeEntireTrajectory(field, trajectory);
                }
            }

            #region ClassificationMeas
            if (gateFeqByTrack != null)
            {
                string measName = string.IsNullOrEmpty(recipe.Name) ? "Gated Type#%" : string.Format("{0}#%", recipe.Name);
                saveClassificationResult(measName, sampleIDsByTrack, gateFeqByTrack);
            }
            #endregion

            #region Location Map
            if (generateLocationMap)
            {
                getMaxMinDistanceToNeighbors(field, locX, locY, locMapIDs, sampleIDsByTrack);
            }
            #endregion

            // data output (object set/subset) works
            if (recipe.GenerateSubset)
            {
                createNewSubset(filteredObjs.ToArray(), recipe.Name);
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Removes the entire trajectory.
        /// </summary>
        /// <param name="trajFov">The traj fov.</param>
        /// <param name="traj">The traj.</param>
        /// <returns></returns>
        private bool removeEntireTrajectory(Field trajFov, Feature traj)
        {
            // Removes a whole track, starting from the head of whatever node is passed in: every
            // successor is removed from the field's objects, then the head, then the track's data
            // by field ID and head label, and finally the head from the ObjectManager. Null
            // arguments return false.
            if (trajFov == null || traj == null)
            {
                return false;
            }

            // Remove entier trajectory including all its decendants
            Feature trajHead = traj.TrajectoryHead;
            // Only the Successor chain is followed, one node after another.
            for (Feature track = trajHead.Successor; track != null; track = track.Successor)
            {
                trajFov.Objects.Remove(track);
            }

            trajFov.Objects.Remove(trajHead);
            DataManager.Instance.RemoveTrackByLabel(trajFov.ID, trajHead.Label);
            ObjectManager.Instance.Remove(trajHead);
            return true;
        }

        /// <summary>
        /// Walks from the given node along Successor, joining the best bounding boxes, counting
        /// nodes and collecting distinct sample IDs in first-seen order; the starting node must not
        /// be null. The union is padded by one pixel on each side, so left 10.3, top 20, right 30.2
        /// and bottom 40.5 give a rectangle at (9, 19) with width 22 and height 23.
        /// </summary>
        private static Rectangle GetTrackBoundingBoxAndIds(Feature iter, out int trackCount, out List<int> sampleIds)
        {            
            float top = float.MaxValue,
                left = float.MaxValue,
                right = float.MinValue,
                bottom = float.MinValue;
            sampleIds = new List<int>();
            trackCount = 0;

            do
            {
                RectangleF bb = iter.GetBestBoundingBox();
                top = Math.Min(top, bb.Top);
                left = Math.Min(left, bb.Left);
                bottom = Math.Max(bottom, bb.Bottom);
                right = Math.Max(right, bb.Right);
                trackCount++;
                if (!sampleIds.Contains(iter.SampleID))
                {
                    sampleIds.Add(iter.SampleID);
                }
                iter = iter.Successor;
            }
            while (iter != null);

            // Left and top are floored and reduced by one; width and height are rounded up and
            // increased by two.
            return new Rectangle((int)Math.Floor(left) - 1, (int)Math.Floor(top) - 1, (int)Math.Ceiling(right - left) + 2, (int)Math.Ceiling(bottom - top) + 2);
        }

        
        /// <summary>
        /// Writes two statistics for the location-map points of gated tracks: normalized
        /// nearest-neighbor and farthest-neighbor distances. Every track ID first gets -1 in both;
        /// the passing points then go through ComputeClosestNeighbor, and the results, divided by a
        /// spacing factor, are written for their IDs. It returns false without writing anything
        /// when an input is null or empty or the X and Y counts differ.
        /// </summary>
        protected bool getMaxMinDistanceToNeighbors(Field fov, List<double> locX, List<double> locY, List<int> locMapIds, int[] trajIds)
        {
            if (fov == null || locX == null || locY == null || trajIds == null || locMapIds == null)
                return false;

            if (locX.Count == 0 || locY.Count == 0 || locX.Count != locY.Count || locMapIds.Count == 0 || trajIds.Length == 0)
                return false;

            // create new measurement names

            double[] valsNA = new double[trajIds.Length];
            int i;
            // -1 is the value left for tracks that did not pass, because only the IDs of passing
            // tracks are written again below.
            for (i = 0; i < trajIds.Length; i++)
                valsNA[i] = -1;

            string measureNameMax = "Normalized Max Distance to Neighbors";
            string measureNameMin = "Normalized Min Distance to Neighbors";

            DataManager.Instance.AddStats(measureNameMax, trajIds, valsNA);
            DataManager.Instance.AddStats(measureNameMin, trajIds, valsNA);

            float[] targetX = new float[locX.Count];
            float[] targetY = new float[locY.Count];
            int[] minDifCellIds = new int[locX.Count];
            int[] maxDifCellIds = new int[locX.Count];
            float[] adjLocMapDistance = new float[locX.Count];
            int[] pIDs = new int[locX.Count];

            int j;
            // The location lists are copied into float arrays for the algorithm call, keeping each
            // point's index paired with its sample ID in pIDs.
            for (j = 0; j < locX.Count; j++)
            {
                targetX[j] = (float)locX[j];
                targetY[j] = (float)locY[j];
                pIDs[j] = locMapIds[j];
            }

            // Get the min and max between all pairs by using this alg func.
            AlgInterface_m.SVCellAlgInterfaceWrapper.ComputeClosestNeighbor(targetX, targetY, targetX.Length, minDifCellIds, maxDifCellIds, adjLocMapDistance);

            // Get the average cell touching distance
            double means = 1;
            // The spacing factor is the diameter of a circle whose area is the image area shared
            // among the points, so a 100 by 100 image with 4 points gives 2 × sqrt(10000 / (π ×
            // 4)) ≈ 56.4. Without a usable channel 0 image the factor stays 1, and the values are
            // written unscaled.
            Image img = ImagingUtility.GetChannel(fov, 0);
            if (img != null && img.Width > 0 && img.Height > 0)
            {
                means = img.Width * img.Height;
                means = 2 * Math.Sqrt(means / (Math.PI * targetX.Length));// area of a circle
            }

            // Normalize values
            double[] normalizedDis = new double[locX.Count];
            // Each of the algorithm's minimum outputs is divided by the factor; the maximum
            // outputs are treated the same way below, reusing the same array after the minimum
            // values have been stored.
            for (int k = 0; k < locX.Count; k++)
            {
                normalizedDis[k] = minDifCellIds[k] / means;
            }

            // write values to min and max states
            DataManager.Instance.AddStats(measureNameMin, pIDs, normalizedDis);

            for (int k = 0; k < locX.Count; k++)
            {
                normalizedDis[k] = maxDifCellIds[k] / means;
            }
            // write values to min and max states
            DataManager.Instance.AddStats(measureNameMax, pIDs, normalizedDis);

            return true;
        }
        #endregion
    }

}
