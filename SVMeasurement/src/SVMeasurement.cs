/*
 * Measures image features and hosts the measurement templates and recipes. At startup it registers
 * unit degrees for measurement names, annotation view models, model types, gallery tools, toolbars
 * and recipe applicators. Building a recipe clones the active or selected FOV into a newly
 * imported Field, and the shared MeasRecipeCounter numbers both the clone and the recipe. Apply
 * and the registered applicators pick a per-field loop by recipe type, and PostApply queues UI
 * refresh on the main form's thread. GetObjectView reuses an open top view before creating a form,
 * and toolbar handlers keep the Create Annotations toggle in step with the caliper, freehand and
 * angle tools.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using DevComponents.DotNetBar;
using DravoNia.Utility;
using DravoNia.Utility.LabWrapping;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Imaging;
using DravoNia.Imaging.Interfaces;
using DravoNia.Imaging.Masking;
using DravoNia.Imaging.Processors;
using DravoNia.Recipe;
using DravoNia.Recipe.Views;
using DravoNia.Recipe.Interface;
using DravoNia.Recipe.RecipeManager;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.Presentation;
using ValbeVio.Presentation.Views;
using ValbeVio.Presentation.Support;
using ValbeVio.Presentation.Controls;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.LicenseControl;
using ObjectManager = ValbeVio.MainGUI.ObjectManager;
using ValbeVio.SVMeasurement.ViewModels;
using ValbeVio.SVMeasurement.Recipes;
using ValbeVio.SVMeasurement.WizardRecipes;
using ValbeVio.SVMeasurement.Views;
using ValbeVio.SVMeasurement.WizardRecipeViews;
using ValbeVio.SVInterface;
using ValbeVio.SVMeasurement.Tools;
using DravoNia.Utility.Boxes;
using System.Collections.Generic;

namespace ValbeVio.SVMeasurement
{
    /// <summary>
    /// Module that is responsible for measurement operations on <see cref="Field"> FOV's</see>.
    /// </summary>
    [Hotkey( ConsoleKey.F7, ConsoleModifiers.Shift, "Switch to Freehand Region Tool", "RecognitionFrame" )]
    [Hotkey( ConsoleKey.F7, ConsoleModifiers.Control, "Switch to Angle Tool", "" )]
    [Hotkey( ConsoleKey.E, ConsoleModifiers.Control | ConsoleModifiers.Alt, "Bring up the Annotations Panel in the Recognition Frame", "RecognitionFrame" )]
    [Hotkey( ConsoleKey.F7, 0, "Switch to Caliper Tool", "RecognitionFrame" )]
    [Documentation( "SVMeasurement", Summary = "Module that implements methods for measuring values in an image.", Category = "Modules" )]
    [ModuleAttribute("Measurement")]
    public partial class SVMeasurement : SVModule
    {
        /// <summary>
        /// Category name under which the measurement tools are documented; the attribute gives the
        /// same string as its category title.
        /// </summary>
        [DocumentCategory( "Measurement Tools", Summary = "Tools used to measure image features.", Categories = "Tools" )]
        public const string MEASUREMENT_TOOL_CATEGORY = "Measurement Tools";
        /// <summary>
        /// Logger for catching error messages from this module.
        /// </summary>
        internal static LogMessenger Msg = new LogMessenger( "SVMeasurement" );

        /// <summary>
        /// Shared instance of this class, hack for use by the recognition frame while it is out of SVInterface
        /// </summary>
        protected static SVMeasurement instance = null;

        /// <summary>
        /// Panel built for the most recent frame in GetDynamicCornerControls; each call replaces
        /// the previous panel, and this class never adds it to the returned corner controls.
        /// </summary>
        private MeasurementAnnotationPanel _measurementAnnotation;

        /// <summary>
        /// Toggling it will load/unload object contour when they come into/go out of view.
        /// </summary>
        public static bool ToggleMontageSelected
        {
            get
            {
                return false;
            }

            set
            {
            }
        }

        /// <summary>
        /// Key used by RegisterTypes to pick this module's images out of the main form's recipe,
        /// folder and template icon lists.
        /// </summary>
        public override string TreeViewIconsName { get { return treeViewIconsName; } }

        /// <summary>
        /// Holds "Green"; it is an image key into the icon lists, not a color value, so it must
        /// match an entry in those lists.
        /// </summary>
        protected string treeViewIconsName = "Green";


        /// <summary>
        /// Toggling it will load/unload object contour when they come into/go out of view.
        /// </summary>
        public static bool ToggleObjectBoundarySelected
        {
            get
            {
                // The state lives on the toolbar item rather than in a field, so reading it
                // reflects whatever the user last clicked on the analysis toolbar.
                return ToolBarAndMenuManager.Instance.GetToolBarToggleItemState( "AnalysisToolBar", "ToggleAllObjectBoundary" );
            }

            set
            {
                // Writing the property changes the toolbar item itself; GetObjectView sets it to
                // true each time it opens a configuration or setup form.
                ToolBarAndMenuManager.Instance.SetToolBarToggleItemState( "AnalysisToolBar", "ToggleAllObjectBoundary", value );
            }
        }

        /// <summary>
        /// Shared instance of this class, hack for use by the recognition frame while it is out of SVInterface
        /// </summary>
        public static SVMeasurement Instance
        {
            get
            {
                // Returns the instance most recently constructed, because the constructor
                // overwrites the static field; before any construction it returns null.
                return instance;
            }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SVMeasurement()
        {
            // Set before the event subscription so that handlers reached through
            // Instance_NewDataGroup can already find this object through Instance.
            instance = this;

            // hack
            CoreModule.Instance.NewDataGroup += new CancelEventHandler( Instance_NewDataGroup );
        }

        /// <summary>
        /// Since SVCell modules are classes, do pre-model-loading initializations here (not constructor).
        /// This method is called post-loading of static and dynamic modules, and prior to loading any models
        /// </summary>
        protected override void Initialize()
        {
            // Subscribes to ObjectManager so registrations and removals reach this module before
            // any models are loaded.
            ObjectManager.Instance.ObjectsRegistered += HandleObjectsRegistered;
            ObjectManager.Instance.ObjectsRemoved += HandleObjectsRemoved;
            // Degree hints must exist before models load, because derived measurements look up
            // their operands' degrees when they register.
            RegisterStandardCalibration();
            // Each registration maps an annotation model type to a factory that casts the model
            // back to its concrete type; a model of a type not registered here gets no view model
            // from these entries.
            AnnotationViewModelFactory.RegisterType<Objects.AngleAnnotation>((IAnnotationRegion model) =>
            {
                return new AngleAnnotationViewModel((Objects.AngleAnnotation)model);
            });
            AnnotationViewModelFactory.RegisterType<Objects.LineAnnotation>((IAnnotationRegion model) =>
            {
                return new LineAnnotationViewModel((Objects.LineAnnotation)model);
            });
            AnnotationViewModelFactory.RegisterType<Objects.FreehandAnnotation>((IAnnotationRegion model) =>
            {
                return new FreehandAnnotationViewModel((Objects.FreehandAnnotation)model);
            });
            AnnotationViewModelFactory.RegisterType<Objects.GVAngleAnnotation>((IAnnotationRegion model) =>
            {
                return new GVAngleAnnotationViewModel((Objects.GVAngleAnnotation)model);
            });
            AnnotationViewModelFactory.RegisterType<Objects.GVLineAnnotation>((IAnnotationRegion model) =>
            {
                return new GVLineAnnotationViewModel((Objects.GVLineAnnotation)model);
            });
            AnnotationViewModelFactory.RegisterType<Objects.GVFreehandAnnotation>((IAnnotationRegion model) =>
            {
                return new GVFreehandAnnotationViewModel((Objects.GVFreehandAnnotation)model);
            });
        }

        /// <summary>
        /// Register degree combos for standard quantities (for now, that isn't degrees or dimensionless).
        /// </summary>
        [Spec(2591)]
        protected void RegisterStandardCalibration()
        {
            // Length
            String[] lengthKeys =
            {
                "X0", "Y0",
                "RoiWidth", "RoiHeight", "CentroidX", "CentroidY",
                "Perimeter", "MajorAxis", "MinorAxis",
                "Width", "Height", "Length", "LineLength"
            };
            // Every fixed geometric key is a plain length (distance exponent 1); these hints are
            // set first so measurements registered below that use them as operands resolve to a
            // length.
            Array.ForEach(lengthKeys, (key) => { DataManager.SetDegreeHint(key, DegreeCombo.Length); });
            // Area
            DataManager.SetDegreeHint("Area", DegreeCombo.Area);
            // register calibration overrides the precise degree, so loop registration is wrong

            // Load measurements and register their degrees
            foreach (SingleMeasurement sm in ((MeasurementTemplate)BuildMeasurementTemplateObject()).GetMeasures())
                RegisterCalibration(sm);
            // Load tracking measurements (new format) and register their degrees
            foreach (SingleMeasurement sm in ((TrackingMeasurementTemplate)BuildTrackingMeasurementTemplateObject()).GetMeasures())
                RegisterCalibration(sm);
            // Load tracking measurements (old format) and register their degrees
            TrackingMeasurementCalculator.RegisterDegrees();
        }

        /// <summary>
        /// Register additional degrees from a new measurement.
        /// </summary>
        [Spec(2591)]
        public static void RegisterCalibration(SingleMeasurement meas)
        {
            // A null measurement is ignored rather than registered under an empty name.
            if (meas == null) return;
            // Turns the measurement into primitives: the unit type becomes a distance flag, and
            // the two features become the operand names whose degrees are looked up.
            RegisterCalibration(
                meas.Name,
                meas.UnitType == MeasurementUnitType.Distance,
                meas.UnitDegree, meas.OperationTypeDecoded, meas.Feature1, meas.Feature2);
        }
        /// <summary>
        /// Register additional degrees from a wizard measurement.
        /// </summary>
        [Spec(2591)]
        public static void RegisterCalibration(WizardDerivedMeasurement meas)
        {
            // Like the overload above, a null wizard measurement registers nothing.
            if (meas == null) return;
            // Operand names come from the referenced measurements; a missing reference passes
            // null, so only the present operand contributes a known degree.
            RegisterCalibration(
                meas.Name,
                meas.UnitType == WizardMeasurementUnitType.Distance,
                meas.UnitDegree, meas.OperationTypeDecoded,
                meas.Measurement1 == null ? null : meas.Measurement1.MeasurementName,
                meas.Measurement2 == null ? null : meas.Measurement2.MeasurementName);
        }
        /// <summary>
        /// Register using primitive types (to account for new and old models).
        /// </summary>
        public static void RegisterCalibration(String name, Boolean distance, int exponent, OperandFunction op, String operand1, String operand2)
        {
            // Both operand degrees are read up front, even for one-operand functions, so operands
            // must be registered before this measurement to be resolved.
            var d1 = DataManager.GetDegreeHint(operand1);
            var d2 = DataManager.GetDegreeHint(operand2);
            // The function decides how operand degrees combine into this measurement's degree; the
            // distance flag and exponent only matter in the default case.
            switch(op)
            {
                // Identity copies the first operand's degree unchanged; a measurement that just
                // renames "Perimeter" becomes a length.
                case OperandFunction.Identity:
                    DataManager.SetDegreeHint(name, d1);
                    break;
                // Square, exp and log go through ResolveLogOpDegree with the first operand's
                // degree, so the rule for each function lives in DataManager.
                case OperandFunction.Sqr:
                    DataManager.SetDegreeHint(name, DataManager.ResolveLogOpDegree(Degree.Sq, d1));
                    break;
                case OperandFunction.Exp:
                    DataManager.SetDegreeHint(name, DataManager.ResolveLogOpDegree(Degree.PowE, d1));
                    break;
                case OperandFunction.Log:
                    DataManager.SetDegreeHint(name, DataManager.ResolveLogOpDegree(Degree.LogE, d1));
                    break;
                // Power, comparison and logical functions keep the first operand's degree only
                // when both operands share distance and time exponents; for example length against
                // length stays a length, while length against area becomes Empty.
                case OperandFunction.Pow:
                case OperandFunction.Gt: case OperandFunction.Ge: case OperandFunction.Lt: case OperandFunction.Le:
                case OperandFunction.And: case OperandFunction.Or: case OperandFunction.Nand:
                    // two different units together are considered dimensionless for our purposes, unless units are same
                    DegreeCombo result = DegreeCombo.Empty;
                    // if distance, keep, if time, keep
                    if (d1.Distance.Exponent == d2.Distance.Exponent && d1.Time.Exponent == d2.Time.Exponent)
                        result = d1;
                    // The hint is written even when the result is Empty, so a previous hint for
                    // the same name is replaced.
                    DataManager.SetDegreeHint(name, result);
                    break;
                // Exponents add: Width (distance 1) times Height (distance 1) gives distance 2,
                // time 0, an area.
                case OperandFunction.Multiply:
                    DataManager.SetDegreeHint(name, DegreeCombo.FromExponent(
                        d1.Distance.Exponent + d2.Distance.Exponent,
                        d1.Time.Exponent + d2.Time.Exponent));
                    break;
                // Exponents subtract first minus second: Area (2) divided by Perimeter (1) gives
                // distance 1; a length per time unit gives distance 1, time -1.
                case OperandFunction.Divide:
                    DataManager.SetDegreeHint(name, DegreeCombo.FromExponent(
                        d1.Distance.Exponent - d2.Distance.Exponent,
                        d1.Time.Exponent - d2.Time.Exponent));
                    break;
                // Reverses the subtraction: with operand1 a length (1) and operand2 an area (2),
                // the result is distance 2 - 1 = 1.
                case OperandFunction.InverseDivide:
                    DataManager.SetDegreeHint(name, DegreeCombo.FromExponent(
                        d2.Distance.Exponent - d1.Distance.Exponent,
                        d2.Time.Exponent - d1.Time.Exponent));
                    break;
                // Any other function uses the measurement's own unit; a distance unit with degree
                // 2 becomes distance 2, time 0, and a non-distance unit leaves any existing hint
                // untouched.
                default:
                    if (distance)
                        DataManager.SetDegreeHint(name, DegreeCombo.FromExponent(exponent, 0));
                    break;
            }
        }

        /// <summary>
        /// Register all types derived from ModelBase that will be managed by ObjectManager.
        /// Note that this method is called prior to loading any old-type models.
        /// </summary>
        protected override void RegisterTypes()
        {
            // Recipes for the older measurement form are registered unconditionally and shown
            // under the recipes tree with the same icon as folder and item.
            om.Register( typeof( NewMeasurementRecipe ), this, null, MainForm.Instance.RecipeIconsList.Images[ treeViewIconsName ],
                MainForm.Instance.SVCellObjectExplorer.RecipesTreeView );
            // Measurement templates, tracking templates and robust recipes are only registered
            // when the support license flag is set; otherwise ObjectManager does not know these
            // types at all.
            if ( Settings.IsSupportLicensed )
            {
                om.Register( typeof( MeasurementTemplate ), this,
                    MainForm.Instance.FolderIconsList.Images[ treeViewIconsName ],
                    MainForm.Instance.TemplateIconsList.Images[ treeViewIconsName ],
                    MainForm.Instance.SVCellObjectExplorer.TemplatesTreeView );
            }
            om.Register( typeof( WizardMeasurementRecipe ), this,
                MainForm.Instance.FolderIconsList.Images[ treeViewIconsName ],
                MainForm.Instance.RecipeIconsList.Images[ treeViewIconsName ],
                MainForm.Instance.SVCellObjectExplorer.RecipesTreeView );
            if ( Settings.IsSupportLicensed )
            {
                // Tracking templates are registered without icons or a tree view, so they get no
                // explorer entry from this call.
                om.Register( typeof( TrackingMeasurementTemplate ), this );
            }
            if ( Settings.IsSupportLicensed )
            {
                om.Register( typeof( RobustMeasurementRecipe ), this,
                    MainForm.Instance.FolderIconsList.Images[ treeViewIconsName ],
                    MainForm.Instance.RecipeIconsList.Images[ treeViewIconsName ],
                    MainForm.Instance.SVCellObjectExplorer.RecipesTreeView );

            }
        }

        /// <summary>
        /// Get an instance of a plugin provided by this module.
        /// </summary>
        /// <param name="pluginType">the type of plugin to get (must be something the module is providing)</param>
        /// <returns>a list of plugin objects that provide the requested plugin</returns>
        [Spec(2597)]
        public override IList GetPlugins( Type pluginType )
        {
            // Any plugin type other than IGalleryTool gets an empty array, not null.
            if ( pluginType != typeof( IGalleryTool ) )
                return new object[] { };
            // yay, it's a pointable thingee
            var group = new MeasurementToolGroup(ApplicationStateModel.ActionController);
            // A new tool group is made per call and shared by the three tools, so tools from
            // separate calls do not share state.
            return new IGalleryTool[] { new CaliperTool( group ), new FreehandAnnotationTool( group ), new AngleTool( group ) };
        }
        
        /// <summary>
        /// Clears everything held by the shared DataManager instance, not just this module's
        /// measurements.
        /// </summary>
        public void OnNukeAllMeasurements()
        {
            DataManager.Instance.Clear();
        }

        /// <summary>
        /// Export all measurements.
        /// </summary>
        protected void OnExportMeasurements( BaseItem item )
        {
            // Export is delegated to the SVInterface instance; when none exists the click has no
            // effect.
            SVInterface.SVInterface svi = SVInterface.SVInterface.Instance;
            if ( svi != null )
            {
                svi.OnExportMeasurements( item );
            }
        }

        /// <summary>
        /// Applies the recipe of the active setup form to every selected Field in the object
        /// explorer, then refreshes ROI selections for the first of them.
        /// </summary>
        [Spec(2587)]
        public void OnApplyMeasurementRecipe()
        {
            // Only acts when the active MDI child is a measurement setup form; any other active
            // window makes this a no-op.
            MeasurementSetupForm mForm = MainForm.Instance.ActiveMdiChild as MeasurementSetupForm;

            if ( mForm != null )
            {
                IModel[] models = MainForm.Instance.SVCellObjectExplorer.SelectedObjects;
                ArrayList arrFov = new ArrayList();

                // Non-Field selections are skipped, so selecting only non-Field objects also ends
                // here at the count check.
                if ( models == null ) return;

                // Get all the selected fields
                foreach ( IModel model in models )
                {
                    if ( model is Field )
                    {
                        arrFov.Add( model );
                    }
                }

                // Returns without applying when no Field is selected or the form has no recipe.
                if ( arrFov.Count <= 0 ) return;
                if ( mForm.Recipe == null ) return;

                string errorString = string.Empty;

                // Process each FOV
                foreach ( Field fov in arrFov )
                {
                    // Each FOV runs with its own DummyJobController; a failure is logged and the
                    // loop continues with the next FOV.
                    if ( !mForm.Recipe.ApplyMeasurementRecipe( fov, new DummyJobController(), ref errorString ) )
                    {
                        Msg.Error( "Failed to calculate measurements for FOV: " + fov.Name + "). \nReason: " +
                        errorString );
                    }
                }

				// The ROI selection is refreshed only for the first selected Field, using the
				// recipe's primary configuration name.
				string cfgName = mForm.Recipe.GetPrimaryConfigName();
                mForm.SetupROISelections( arrFov[ 0 ] as Field, cfgName );
            }
        }

        /// <summary>
        /// Builds a template from the embedded configuration, registers it with ObjectManager, then
        /// opens it in a view.
        /// </summary>
        public void OnSetupMeasurementTemplate()
        {
            MeasurementTemplate template = BuildMeasurementTemplateObject() as MeasurementTemplate;
            if ( template != null )
            {
                ObjectManager.Instance.Import( template );
                ViewManager.Instance.Display( template );
            }
        }

        /// <summary>
        /// Same steps as for measurement templates, using the tracking template builder.
        /// </summary>
        public void OnSetupTrackingMeasurementTemplate()
        {
            TrackingMeasurementTemplate template = BuildTrackingMeasurementTemplateObject() as TrackingMeasurementTemplate;
            if ( template != null )
            {
                ObjectManager.Instance.Import( template );
                ViewManager.Instance.Display( template );
            }
        }

        
        /// <summary>
        /// Opens or hides the floating measurement window from a menu button; a frame whose active
        /// FOV has at least one mask is required.
        /// </summary>
        public void OnMeasurementTool(BaseItem item)
        {
            
            // The check covers a missing frame, missing FOV, null mask list and empty mask list
            // alike, and shows the same message box for all of them.
            RecognitionFrame recognitionFrame = MainForm.Instance.ActiveRecognitionFrame;
            if (recognitionFrame == null || recognitionFrame.ActiveFov == null || recognitionFrame.ActiveFov.Masks == null || recognitionFrame.ActiveFov.Masks.Count == 0)
            {
                MainForm.ShowMessageBox("Cannot open Measurement Tool without a mask. Please execute a recipe to add a mask.", "Cannot Open Measurement Tool", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                return;
            }


            // The button is read below without a type check, so the item passed in is expected to
            // be a ButtonItem.
            ButtonItem currentMeasurementToolButton = item as ButtonItem;
            IFloatingWindow measurementWindow = MainForm.getFloatingWindow(typeof(WizardMeasurementFloating));
            
            Form measurementTools = measurementWindow as Form;
    
            //if this is the first time, construct the floating windows.
            if (measurementTools == null || measurementTools.IsDisposed)
            {
                // The floating window is built only when none exists or the old one was disposed,
                // so the event handlers below are attached once per window.
                WizardMeasurementFloating wzMeasurementTool = new WizardMeasurementFloating();
                wzMeasurementTool.Name = "Measurement Tool";
                measurementWindow = MainForm.addFloatingWindowWinForm(wzMeasurementTool, wzMeasurementTool,
                               typeof(WizardMeasurementFloating));
                measurementTools = measurementWindow as Form;
                measurementTools.Size = new System.Drawing.Size(300,530);
                
                // Keeps the "MeasurementTool" menu item's checked state in step with the window's
                // visibility, including when it is closed by the user.
                measurementTools.VisibleChanged +=
                    (o, e) =>
                    tbamm.SetItemCheckedState("MeasurementTool", measurementWindow.Visible, false);
                measurementTools.FormClosing +=
                    (o, e) =>
                    tbamm.SetItemCheckedState("MeasurementTool", false, false);
            }
            // Sets the item's checked state to the opposite of the button's current state; the
            // button's Checked value is then read to choose between showing and hiding.
            tbamm.SetItemCheckedState("MeasurementTool", !currentMeasurementToolButton.Checked, false);
            if (currentMeasurementToolButton.Checked)
            {
                // ShowDialog opens the window modally, so this call blocks until it is closed.
                measurementTools.ShowDialog();
            }
            else
            {
                measurementWindow.Hide();
            }
             
        }

        /// <summary>
        /// Called when the tool for annotations in the measurement module is clicked.
        /// </summary>
        /// <param name="item">the pressed item</param>
        public void OnAnnotationTool (BaseItem item)
        {
            // switch selected tool to an active annotation tool
            RecognitionFrame rf = MainForm.Instance.ActiveRecognitionFrame;
            ButtonItem bi = item as ButtonItem;
            // Needs both a ButtonItem and a frame with a gallery; otherwise nothing happens.
            if (bi == null || rf == null || rf.Gallery == null) return;

            // Force the annotation tool button to be pressed
            bi.Checked = true;

            // An already active caliper, angle or freehand tool is kept; any other active tool is
            // replaced by the gallery's caliper tool.
            if (!(rf.Gallery.ActiveTool is CaliperTool) && !(rf.Gallery.ActiveTool is AngleTool) &&
                !(rf.Gallery.ActiveTool is FreehandAnnotationTool))
            {
                // Refactoring : Updated to MVVM Tool initialisation
                rf.Gallery.ActiveTool = rf.Gallery.GetTool<CaliperTool>();
            }
        }

        private void setOwnerEnabled( Form baseForm, Boolean state )
        {
            if ( baseForm.Owner != null )
            {
                baseForm.Owner.Enabled = state;
            }
        }

        public void OnContrastBoosting( ButtonItem button )
        {
            // The three contrast-boosting handlers only act when a measurement setup form is the
            // active MDI child.
            MeasurementSetupForm mForm = MainForm.Instance.ActiveMdiChild as MeasurementSetupForm;
            if ( mForm != null )
            {
                mForm.SetContrastBoostingEnabled( button.Checked );
            }
        }

        public void OnCalculateContrastBoostingScores( ButtonItem button )
        {
            MeasurementSetupForm mForm = MainForm.Instance.ActiveMdiChild as MeasurementSetupForm;
            if ( mForm != null )
            {
                mForm.RankContrastBoostingFeatures( false );
            }
        }

        public void OnCreateContrastBoostingFeatures( ButtonItem button )
        {
            MeasurementSetupForm mForm = MainForm.Instance.ActiveMdiChild as MeasurementSetupForm;
            if ( mForm != null )
            {
                mForm.CreateContrastBoostingFeatures( false );
            }
        }

        /// <summary>
        /// Handles global menu and toolbar clicks by item base name; only "ApplyRecipe" is handled
        /// here.
        /// </summary>
        protected override void HandleGlobalItemClicked(object sender, EventArgs e)
        {
            BaseItem item = sender as BaseItem;
            if ( item == null ) return;

            // The base name is looked up from the toolbar manager, so the switch compares names
            // rather than item instances.
            string itemBaseName = ToolBarAndMenuManager.Instance.GetItemBaseName(item);
            object selectedObject = oe.RecipesTreeView.SelectedObject;

            switch (itemBaseName)
            {
                case "ApplyRecipe":
                    {
                        MeasurementSetupForm mForm = MainForm.Instance.ActiveMdiChild as MeasurementSetupForm;

                        if (mForm != null)
                        {
                            string errorString = string.Empty;
                            // Applies the active setup form's recipe; a failure is logged with the
                            // recipe name and the reason filled in by the form.
                            if (!mForm.ApplyMeasurementRecipe(true, ref errorString))
                            {
                                string message = "Failed to apply measurement recipe (" + mForm.Recipe.Name +
                                                 "). \nReason: " + errorString;
                                Msg.Error(message);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Dispatches a recipe to the loop for its type and reports progress in the left status
        /// panel; a null model returns before any status text is set.
        /// </summary>
        public override void Apply(IRecipe model, Field[] inputs, bool asyncMode, IJobController jobController,
            CancelEventArgs cea)
        {
            if (model == null) return;

            try
            {

                // Types are tested in order New, Wizard, Robust; a recipe of any other type runs
                // nothing but still gets the completion text.
                if (model is NewMeasurementRecipe)
                {
                    NewMeasurementRecipe mRecipe = model as NewMeasurementRecipe;

                    if (mRecipe == null)
                    {
                        throw new Exception(string.Format("Recipe type {0} not supported by {1}.", mRecipe.GetType().Name, Name));
                    }

                    MainForm.Instance.SetStatusPanelText(MainForm.Instance.LeftStatusPanel, string.Format("Processing measurement recipe {0} ...", model.Name));

                    ApplyMeasurementRecipe(mRecipe, inputs, jobController);
                }
                else if (model is WizardMeasurementRecipe)
                {
                    WizardMeasurementRecipe mRecipe = model as WizardMeasurementRecipe;

                    if (mRecipe == null)
                    {
                        throw new Exception(string.Format("Recipe type {0} not supported by {1}.", mRecipe.GetType().Name, Name));
                    }

                    MainForm.Instance.SetStatusPanelText(MainForm.Instance.LeftStatusPanel, string.Format("Processing measurement recipe {0} ...", model.Name));

                    // Refactoring: Get range of Z's to process. (If applying to all, it will be null)
                    ZTRange applyRange = model.Tags["Recipe Apply Range"] as ZTRange;

                    // The range is read from the "Recipe Apply Range" tag; a null range is passed
                    // on to mean all planes.
                    ApplyWizardMeasurementRecipe(mRecipe, inputs, jobController, applyRange);

                }
                else if (model is RobustMeasurementRecipe)
                {
                    RobustMeasurementRecipe mRecipe = model as RobustMeasurementRecipe;

                    if (mRecipe == null)
                    {
                        throw new Exception(string.Format("Recipe type {0} not supported by {1}.", mRecipe.GetType().Name, Name));
                    }

                    MainForm.Instance.SetStatusPanelText(MainForm.Instance.LeftStatusPanel, string.Format("Processing robust measurement recipe {0} ...", model.Name));

                    // Refactoring: Get range of Z's to process. (If applying to all, it will be null)
                    ZTRange applyRange = model.Tags["Recipe Apply Range"] as ZTRange;

                    // Robust recipes read the same tag as wizard recipes for their Z range.
                    ApplyRobustMeasurementRecipe(mRecipe, inputs, jobController, applyRange);

                }
            }
            finally
            {
                // Runs in finally, so the completion message replaces the progress text even when
                // a recipe throws.
                MainForm.Instance.SetStatusPanelText(MainForm.Instance.LeftStatusPanel, string.Format("Measurement recipe {0} completed.", model.Name));
            }
        }

        /// <summary>
        /// Schedules UI refresh after a successful apply of New or Wizard recipes and returns
        /// whether it scheduled anything.
        /// </summary>
        public override bool PostApply(IRecipe recipe, Field[] inputs, RecipeApplyStatus recipeApplyStatus)
        {
            // Failed or cancelled applies, and any null recipe, return false without touching the
            // UI.
            if (recipe == null || recipeApplyStatus != RecipeApplyStatus.Success) return false;
            if (!(recipe is NewMeasurementRecipe || recipe is WizardMeasurementRecipe)) return false;

            // BeginInvoke queues the work on the main form's thread, so this method returns true
            // before the refresh has run.
            MainForm.Instance.BeginInvoke(new Proc(() =>
            {
                // Only NewMeasurementRecipe updates ROI selections, and only on the first input
                // Field in the active recognition frame.
                if (recipe is NewMeasurementRecipe)
                {
                    using (MainForm.Instance.StartCursor(Cursors.WaitCursor))
                    {
                        RecognitionFrame recognitionFrame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
                        if (recognitionFrame != null)
                        {
                        string configName = ((NewMeasurementRecipe)recipe).GetPrimaryConfigName();
                        recognitionFrame.SetupROISelections(inputs[0], configName);

						}
                    }
                }

                // Each input Field whose top view is a recognition frame reloads its objects and
                // switches to the annotations tab and corner control.
                foreach (Field fov in inputs)
                {
                    RecognitionFrame frame = ViewManager.Instance.GetTopView(fov) as RecognitionFrame;
                    if (frame != null)
                    {
                        frame.InitObjects();
                        frame.VisibleMainTab = RecognitionFrame.MainTab.AnnotationsTab;
                        frame.VisibleCornerControl = RecognitionFrame.CornerControl.Annotations;
                    }
                }
            }));

            // True means the refresh was queued, not that it has completed.
            return true;
        }

        /// <summary>
        /// Check if the specified model type can be built.
        /// </summary>
        /// <param name="type">model type</param>
        /// <returns>true if model can be built, false otherwise</returns>
        public override bool IsBuildable( Type type )
        {
            // A wizard recipe can be built only when the segmentation feature is licensed; without
            // it the method returns false before the list below.
            if ( type == typeof( WizardMeasurementRecipe ) )
            {
                if ( !SVLicenseControl.Instance.Check( SVLicenseControl.SegmentationFeature ) )
                    return false;
            }
            // The five measurement types are buildable; any other type is left to the base module.
            if ( type == typeof( MeasurementTemplate )
                || type == typeof( TrackingMeasurementTemplate )
                || type == typeof( NewMeasurementRecipe ) 
                || type == typeof( WizardMeasurementRecipe )
                || type == typeof( RobustMeasurementRecipe ) )
            {
                return true;
            }

            // Unknown types defer to the base class's answer.
            return base.IsBuildable( type );
        }

        /// <summary>
        /// Build an instance of the specified model type.
        /// </summary>
        /// <param name="type">model type</param>
        /// <returns>model instance</returns>
        public override IModel BuildDefault( Type type )
        {
            // Stays null for types this module does not build and when a builder rejects its
            // input, so callers must check the result.
            IModel model = null;

            if ( type == typeof( MeasurementTemplate ) )
            {
                model = BuildMeasurementTemplateObject();
            }
            else if ( type == typeof( TrackingMeasurementTemplate ) )
            {
                model = BuildTrackingMeasurementTemplateObject();
            }
            else if ( type == typeof( NewMeasurementRecipe ) )
            {
                model = BuildMeasurementRecipe();
            }
            else if ( type == typeof( WizardMeasurementRecipe ) )
            {
                model = BuildWizardMeasurementRecipe();
            }
            else if ( type == typeof( RobustMeasurementRecipe ) )
            {
                // Robust recipes need no input FOV, so they are created empty and imported
                // straight away.
                model = new RobustMeasurementRecipe();
                ObjectManager.Instance.Import( model as RobustMeasurementRecipe);
            }

            return model;
        }

        /// <summary>
        /// Shared by both recipe builders and incremented after each import, so recipes and their
        /// FOV copies are numbered in one sequence across the two kinds.
        /// </summary>
        internal static int MeasRecipeCounter = 1;

        /// <summary>
        /// Creates a recipe for the older measurement form from the active frame's FOV at its
        /// current Z and T, or from the explorer's selected Field at plane 0, 0.
        /// </summary>
        protected IModel BuildMeasurementRecipe()
        {
            // Determine the cell to use as input.
            Field fov = null;

            int z = 0;
            int t = 0;

            // The active MDI child is preferred; the explorer selection is used only when no
            // recognition frame is active.
            RecognitionFrame recognitionFrame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (recognitionFrame != null)
            {
                fov = recognitionFrame.ActiveFov;
                z = recognitionFrame.Z;
                t = recognitionFrame.T;
            }
            else
            {
                fov = MainForm.Instance.SVCellObjectExplorer.GetSelectedObject( typeof( Field ) ) as Field;
                z = 0;
                t = 0;
            }
            
            // Returns null without any message when there is no FOV, but logs an error when the
            // FOV lacks channels or masks.
            if ( fov == null )
            {
                return null;
            }

            // Validate input.
            if ( fov.Channels.Count <= 0 )
            {
                Msg.Error( "The FOV does not have any channel images available for mapping." );
                return null;
            }

            if ( fov.Masks.Count <= 0 )
            {
                Msg.Error( "The FOV does not have any masks available for mapping." );
                return null;
            }

            // Create template
            MeasurementTemplate template = new MeasurementTemplate();
            template.LoadTemplateFromXMLString( Properties.Resources.CellMeasurementConfig );
            template.Name = "Default Configuration";

            NewMeasurementRecipe recipe = new NewMeasurementRecipe( template, null, null );

            // Create copy of input that will be used as input.
            Field inputFov = fov.Clone( z, t, false, false, false, true );

            // With FOV "Plate1" and counter 3 the copy becomes "Plate1-M3", and the next step
            // appends the last two characters of the recipe's initial name.
            inputFov.Name = fov.Name + "-M" + MeasRecipeCounter;
            if ( recipe.Name.Length > 0 )
            {
                // The suffix is taken from the name given by the recipe constructor, before the
                // recipe is renamed below.
                inputFov.Name = inputFov.Name + recipe.Name.Substring( recipe.Name.Length - 2, 2 );
            }

            // The import is bracketed by Begin and End so registration notifications are grouped;
            // finally makes sure End runs even if the import throws.
            ObjectManager.Instance.BeginObjectsRegistered();
            try
            {
                ObjectManager.Instance.Import( inputFov );
            }
            finally
            {
                ObjectManager.Instance.EndObjectsRegistered( false );
            }

            // The recipe points at the new copy, so applying it works on that copy rather than on
            // the source FOV.
            recipe.Fov = inputFov;
            
            // Point to Input FOV directly!
            recipe.Name = "Measurement recipe " + MeasRecipeCounter;
            // The recipe is imported after its name is set, so it is registered under "Measurement
            // recipe N".
            ObjectManager.Instance.Import(recipe);
            // The counter moves only after a successful build; early returns leave it unchanged.
            MeasRecipeCounter++;
            return recipe;
        }

        /// <summary>
        /// Builds a wizard recipe the same way, but first describes every mask and channel of the
        /// FOV so the recipe can refer to them.
        /// </summary>
        protected IModel BuildWizardMeasurementRecipe()
        {
            // Determine the cell to use as input.
            Field fov = null;

            int z = 0;
            int t = 0;

            RecognitionFrame recognitionFrame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (recognitionFrame != null)
            {
                fov = recognitionFrame.ActiveFov;
                z = recognitionFrame.Z;
                t = recognitionFrame.T;
            }
            else
            {
                fov = MainForm.Instance.SVCellObjectExplorer.GetSelectedObject( typeof( Field ) ) as Field;
                z = 0;
                t = 0;
            }

            if ( fov == null )
            {
                return null;
            }

            // Validate input.
            if ( fov.Channels.Count <= 0 )
            {
                Msg.Error( "The FOV does not have any channel images available for mapping." );
                return null;
            }

            if ( fov.Masks.Count <= 0 )
            {
                Msg.Error( "The FOV does not have any masks available for mapping." );
                return null;
            }

            // Gather input info.
            int idx = 0;
            // One entry per mask in the FOV's mask order; each records the mask name, its index
            // and the index and name of its channel.
            MaskInfo[] maskInfoArray = new MaskInfo[ fov.Masks.Count ];
            foreach ( Image mask in fov.Masks )
            {
                maskInfoArray[ idx ] = new MaskInfo();
                maskInfoArray[ idx ].Name = mask.Name;

                int ch = 0;
                int mh = 0;
                // The lookup fills the channel and mask indices through ref arguments; the mask's
                // own index goes to Index, the channel index to ChannelInfo.Index.
                ImagingUtility.LookupChannelMaskIndices( fov, mask, ref ch, ref mh );

                maskInfoArray[ idx ].Index = mh;

                maskInfoArray[ idx ].ChannelInfo.Index = ch;

                // The channel name comes from the image that the mask belongs to, not from the
                // mask itself.
                Image maskChannel = ImagingUtility.GetMaskChannel( fov, mask );
                maskInfoArray[ idx ].ChannelInfo.Name = maskChannel.Name;

                idx++;
            }

            // find the primary mask
            MaskInfo primaryMaskInfo;
            // The first mask in the FOV becomes the primary mask, copied into its own MaskInfo
            // instead of reusing the array entry.
            primaryMaskInfo = new MaskInfo();
            primaryMaskInfo.Index = maskInfoArray[ 0 ].Index;
            primaryMaskInfo.Name = maskInfoArray[ 0 ].Name;
            primaryMaskInfo.ChannelInfo.Index = maskInfoArray[ 0 ].ChannelInfo.Index;
            primaryMaskInfo.ChannelInfo.Name = maskInfoArray[ 0 ].ChannelInfo.Name;

            idx = 0;
            // Channels are described by name and by the channel index from the same lookup; the
            // mask index it returns is discarded.
            ChannelInfo[] channelArray = new ChannelInfo[ fov.Channels.Count ];
            foreach ( Image channel in fov.Channels )
            {
                channelArray[ idx ] = new ChannelInfo();

                int c = 0;
                int m = 0;
                ImagingUtility.LookupChannelMaskIndices( fov, channel, ref c, ref m );

                channelArray[ idx ].Name = channel.Name;
                channelArray[ idx ].Index = c;

                idx++;
            }

            // The recipe receives the mask and channel descriptions and the primary mask before
            // the FOV copy exists.
            WizardMeasurementRecipe recipe = new WizardMeasurementRecipe( maskInfoArray, channelArray, primaryMaskInfo );

            // Create copy of input that will be used as input.
            Field inputFov = fov.Clone( z, t, false, false, false, true );

            // Naming follows the other builder, so a wizard recipe built right after "Measurement
            // recipe 3" uses counter 4.
            inputFov.Name = fov.Name + "-M" + MeasRecipeCounter;
            if ( recipe.Name.Length > 0 )
            {
                inputFov.Name = inputFov.Name + recipe.Name.Substring( recipe.Name.Length - 2, 2 );
            }

            ObjectManager.Instance.BeginObjectsRegistered();
            try
            {
                ObjectManager.Instance.Import( inputFov );
            }
            finally
            {
                ObjectManager.Instance.EndObjectsRegistered( false );
            }

            // As with the other builder, the recipe works on the imported copy.
            recipe.Fov = inputFov;

            // Point to Input FOV directly!
            recipe.Name = "Wizard Measurement Procedure " + MeasRecipeCounter;
            ObjectManager.Instance.Import(recipe);
            MeasRecipeCounter++;

            return recipe;
        }

        /// <summary>
        /// Creates a measurement template from the embedded cell configuration without importing
        /// it; RegisterStandardCalibration uses it only to read the measures.
        /// </summary>
        protected IModel BuildMeasurementTemplateObject()
        {
            MeasurementTemplate template = new MeasurementTemplate();
        
            if ( template != null )
            {
                // Refactoring : This took way too long to implement properly! Was simplified by removing template options
                MeasurementTemplate newTemplate = new MeasurementTemplate();
                // If the embedded XML fails to load, the blank template made above is kept and
                // still named and configured below.
                if ( newTemplate.LoadTemplateFromXMLString( Properties.Resources.CellMeasurementConfig ) )
                {
                    template = newTemplate.Clone() as MeasurementTemplate;
                }

                // Numbers by the templates already registered: with two existing the new one is
                // "Measurement Template 3", and the name can repeat if one was removed.
                int count = ObjectManager.Instance.GetObjectCount(typeof(MeasurementTemplate)) + 1;
                template.Name = "Measurement Template " + count;
                template.IsReadOnly = false;
                template.IsFieldMeasurement = false;
                // Don't select anything when new measurement template is created.
                template.Config.DeselectAllFeatures();  
            }

            return template;
        }

        /// <summary>
        /// Tracking counterpart of the template builder, loading the embedded tracking
        /// configuration; it too does not import the result.
        /// </summary>
        protected IModel BuildTrackingMeasurementTemplateObject()
        {
            TrackingMeasurementTemplate template = new TrackingMeasurementTemplate();

            if (template != null)
            {
                // Refactoring : This took way too long to implement properly! Was simplified by removing template options
                TrackingMeasurementTemplate newTemplate = new TrackingMeasurementTemplate();
                // A failed load keeps the blank template; a successful one replaces it with a
                // clone of the loaded template.
                if (newTemplate.LoadTemplateFromXMLString(Properties.Resources.TrackingMeasurementConfig))
                {
                    template = newTemplate.Clone();
                }   

                // With no tracking templates registered the first one is named "Tracking Meas
                // Template 1".
                int count = ObjectManager.Instance.GetObjectCount(typeof(TrackingMeasurementTemplate)) + 1;
                template.Name = "Tracking Meas Template " + count;
                template.IsReadOnly = false;
            }

            return template;
        }

        /// <summary>
        /// Only the two template types are saved here, as XML at the given path.
        /// </summary>
        public override bool SaveByOwner( IModel m, string path )
        {
            if ( m is MeasurementTemplate )
            {
                (( MeasurementTemplate )m).SaveTemplateAsXML( path );
                return true;
            }
            else if ( m is TrackingMeasurementTemplate )
            {
                (( TrackingMeasurementTemplate )m).SaveTemplateAsXML( path );
                return true;
            }

            // False tells the caller that this module did not save the model.
            return false;
        }

        /// <summary>
        /// Loads a Field from an index CSV or a template from XML, and returns null for other
        /// files.
        /// </summary>
        public override IModel LoadByOwner(string path, IJobController controller, out bool trustMeDontBother)
        {
            trustMeDontBother = false;

            try
            {
                // Only the last extension counts, in lower case, so "a.tar.CSV" is treated as csv.
                String ext = FileUtil.GetLastExtensionLower(path);

                // A csv file is handled only when its path contains "_Index"; other csv files fall
                // through and return null.
                if ( ext == "csv" && path.Contains("_Index") )
                {
                    // Index module does this for us for new format
                    Field field = SVInterface.FieldCsv.ImportIndexFile(path, controller);
                    // A null Field sets trustMeDontBother to true for the caller, and null is
                    // still returned.
                    if (field == null)
                        trustMeDontBother = true;
                    
					// Both overlay objects are created once and assigned to every matching object,
					// so all nuclei share one settings instance and all other primary objects
					// share the other.
					var nucleusOverlay = new FeatureOverlaySettings ();
                    nucleusOverlay.OutlineColor = System.Drawing.Color.Aqua;
                    nucleusOverlay.FillColor = System.Drawing.Color.Aqua;
                    nucleusOverlay.FillColorOpacity = 0.4f;
                    nucleusOverlay.Activated = true;
                                                
                    var bodyOverlay = new FeatureOverlaySettings ();
                    bodyOverlay.OutlineColor = System.Drawing.Color.Gold;
                    bodyOverlay.FillColor = System.Drawing.Color.Gold;
                    bodyOverlay.FillColorOpacity = 0.4f;
                    bodyOverlay.Activated = true;
                                                
                    // Only objects tagged "PrimaryObject" get settings; "ROI Type" equal to
                    // "Nucleus" chooses the aqua overlay, any other value the gold one.
                    if (field != null)
                    {
                        foreach (var obj in field.Objects)
                        {
                            if(obj != null && obj.Tags.Contains("PrimaryObject"))
                            {
                                if("Nucleus".Equals(obj.Tags["ROI Type"]))
                                    obj.Tags["ROI Settings"] = nucleusOverlay;
                                else
                                    obj.Tags["ROI Settings"] = bodyOverlay;
                            }
                        }
                    }

                    return field;
                }
                else if ( ext == "xml" )
                {
                    {
                        // An XML file is tried as a measurement template first; a tracking
                        // template is tried only if that load succeeded but the config was missing
                        // or of Custom type.
                        MeasurementTemplate m = new MeasurementTemplate();
                        if ( m.LoadTemplateFromXMLFile( path ) ) 
                        {
                            // A custom-type config is not accepted as a measurement template, so
                            // the same file goes on to be tried as a tracking template.
                            if ( m.Config != null && m.ConfigType != MeasurementConfigType.Custom )
                            {
                                m.Name = Path.GetFileNameWithoutExtension( path );
                                ObjectManager.Instance.Import( m );
                                return m;
                            }

                            // The tracking template is kept only when it has at least one group,
                            // and is named after the file without its extension.
                            TrackingMeasurementTemplate tm = new TrackingMeasurementTemplate(); 
                            if ( tm.LoadTemplateFromXMLFile( path ) )
                            {
                                if ( tm.Groups != null && tm.Groups.Count > 0 )
                                {
                                    tm.Name = Path.GetFileNameWithoutExtension( path );
                                    ObjectManager.Instance.Import( tm );
                                    return tm;
                                }
                            }
                        }
                    }
                }
            }
            catch ( ArgumentException e ) 
            {
                // Argument errors during loading are rethrown as IOException, keeping the original
                // as the inner exception.
                throw new IOException( e.Message, e );
            }

            // Reached for unknown extensions and for XML that matches neither template kind.
            return null;
        }

        private void loadLearnedImages( NewMeasurementRecipe recipe )
        {
            if (recipe == null) return;

            Dictionary<NewMeasurementRecipe, List<String>> recipesToImagePaths = new Dictionary<NewMeasurementRecipe, List<string>>();
            int totalCount = 0;

            String uri = recipe.Tags[ "Uri" ] as String;

            if ( recipe != null && recipe.learnedImageSavePaths != null && recipe.learnedImageSavePaths.Count > 0 && recipe.Fov == null && ! String.IsNullOrEmpty( uri ) )
            {
                recipesToImagePaths [ recipe ] = new List<string>();
                String dirPath = Path.GetDirectoryName(FileUtil.UrlToPath(uri));
                foreach ( string lis in recipe.learnedImageSavePaths )
                {
                    String imagePath = Path.Combine(dirPath, lis);
                    if ( File.Exists( imagePath ) )
                    {
                        recipesToImagePaths[ recipe ].Add( imagePath );
                        totalCount ++;
                    }
                }
            }

            if ( totalCount == 0 ) return;

            IJobController jc = new DummyJobController();

            using ( IJob job = jc.StartJob( "Loading training data..." ) )
            {
                ObjectManager.Instance.BeginObjectsRegistered();
                bool oldApplyLoadRestrictions = ObjectManager.Instance.ApplyLoadRestrictions;
                ObjectManager.Instance.ApplyLoadRestrictions = false;

                try
                {
                    foreach ( KeyValuePair<NewMeasurementRecipe, List<string>> recipeMap in recipesToImagePaths )
                        foreach ( string uriPath in recipeMap.Value )
                        {
                            using ( IJob innerJob = jc.StartNestedJob( 1.0 / totalCount, "Loading training data..." ) )
                            {
                                Field f = ObjectManager.Instance.Load( uriPath, ErrorPolicy.SkipAndReport ) as Field;
                                if ( f != null )
                                {
                                    recipeMap.Key.Fov = f;
                                    break;
                                }
                            }
                        }
                }
                finally
                {
                    ObjectManager.Instance.ApplyLoadRestrictions = oldApplyLoadRestrictions;
                    ObjectManager.Instance.EndObjectsRegistered( false );
                }
            }
        }

        /// <summary>
        /// Registers degrees for each derived measurement in config order, so a measurement can use
        /// one listed before it as an operand.
        /// </summary>
        public void RegisterDerivedMeasures( WizardMeasurementRecipe wmr )
        {
            // A missing recipe, config or derived list registers nothing.
            if ( wmr == null || wmr.Config == null || wmr.Config.DerivedMeasurements == null )
                return;
            foreach ( WizardDerivedMeasurement dm in wmr.Config.DerivedMeasurements )
                RegisterCalibration(dm);
        }

        private void HandleObjectsRemoved( object sender, ObjectsEventArgs e )
        {
        }

        /// <summary>
        /// Both template kinds save as xml; null means this module offers no save format for the
        /// type.
        /// </summary>
        public override string[] GetSaveFileExts( Type type )
        {
            if ( type == typeof( MeasurementTemplate ) )
            {
                return new string[] { "xml" };
            }
            else if ( type == typeof( TrackingMeasurementTemplate ) )
            {
                return new string[] { "xml" };
            }

            return null;
        }

        /// <summary>
        /// Returns an open or new view for a measurement model, reusing the top view when one
        /// exists.
        /// </summary>
        public override IView GetObjectView( IModel m, Type viewType )
        {
            // Without the support license no view is produced, not even the base class's.
            if (!Settings.IsSupportLicensed)
            {
                return null;
            }

            // A null view type means "default view"; otherwise the type's short name has to match
            // the form class name.
            if (m is MeasurementTemplate && (viewType == null || viewType.Name == "MeasurementConfigForm"))
            {
                // An existing top view is returned as it is, so opening the same model twice
                // brings back one form.
                MeasurementConfigForm configForm = ViewManager.Instance.GetTopView(m) as MeasurementConfigForm;
                if (configForm != null) return configForm;

                configForm = new MeasurementConfigForm((MeasurementTemplate)m);
                if (configForm != null)
                {
                    configForm.MdiParent = MainForm.Instance;
                    configForm.Show();
                    // Opening a configuration or setup form turns on the object boundary toggle.
                    ToggleObjectBoundarySelected = true;
                    return configForm;
                }
            }
            else if (m is TrackingMeasurementTemplate && (viewType == null || viewType.Name == "TrackingMeasurementConfigForm"))
            {
                TrackingMeasurementConfigForm configForm = ViewManager.Instance.GetTopView(m) as TrackingMeasurementConfigForm;
                if (configForm != null) return configForm;

                configForm = new TrackingMeasurementConfigForm((TrackingMeasurementTemplate)m);
                if (configForm != null)
                {
                    configForm.MdiParent = MainForm.Instance;
                    configForm.Show();
                    ToggleObjectBoundarySelected = true;
                    return configForm;
                }
            }
            else if (m is NewMeasurementRecipe && (viewType == null || viewType.Name == "MeasurementSetupForm"))
            {
                MeasurementSetupForm mForm = ViewManager.Instance.GetTopView(m) as MeasurementSetupForm;
                if (mForm != null) return mForm;

                NewMeasurementRecipe mRecipe = m as NewMeasurementRecipe;
                if (mRecipe == null) return base.GetObjectView(m, viewType);

                // The setup form gets the recipe together with its FOV copy, so a recipe whose FOV
                // is null opens without an image.
                mForm = new MeasurementSetupForm(mRecipe, mRecipe.Fov);
                if (mForm != null)
                {
                    mForm.MdiParent = MainForm.Instance;
                    ToggleObjectBoundarySelected = true;
                    mForm.FitToImage();
                    return mForm;
                }
            }
            else if (m is WizardMeasurementRecipe && (viewType == null || viewType.Name == "WizardMeasurementRecipeForm"))
            {
                WizardMeasurementRecipeForm mForm = ViewManager.Instance.GetTopView(m) as WizardMeasurementRecipeForm;
                if (mForm != null) return mForm;

                WizardMeasurementRecipe mRecipe = m as WizardMeasurementRecipe;
                if (mRecipe == null) return base.GetObjectView(m, viewType);

                mForm = new WizardMeasurementRecipeForm(mRecipe, mRecipe.Fov);
                if (mForm != null)
                {
                    mForm.MdiParent = MainForm.Instance;
                    ToggleObjectBoundarySelected = true;
                    mForm.FitToImage();
                    return mForm;
                }
            }
            else if (m is RobustMeasurementRecipe)
            {
                // Robust recipes show a separate properties window only when the default view is
                // asked for, then still fall through to the base view.
                if ( viewType == null )
                    DisplayRobustMeasurementProperties( m as RobustMeasurementRecipe );
            }

            // Types and view names that match none of the branches are handled by the base class.
            return base.GetObjectView(m, viewType);
        }
        /// <summary>
        /// Single flag shared across all instances; while it is true no further robust properties
        /// window is opened.
        /// </summary>
        private static bool isRobustWindowOpen = false;

        #region New Robust Window
        /// <summary>
        /// Shows a modeless WPF window for a robust recipe's properties, at most one at a time.
        /// </summary>
        public void DisplayRobustMeasurementProperties ( RobustMeasurementRecipe recipe )
        {

            // A second call while the window is open does nothing, even for a different recipe.
            if( !isRobustWindowOpen )
            {
                isRobustWindowOpen = true;
                RecognitionFrame rf = MainForm.Instance.ActiveRecognitionFrame;
                 
                var rmView = new RobustMeasureView();
                // The view model comes from the recipe, and ApplyRobustMeasurementRecipe makes one
                // the same way.
                RobustMeasureViewModel rvm = recipe.CreateViewModel();
                rvm.UseIndexes = true;
                rmView.DataContext =  rvm;
                var window = new System.Windows.Window();
                window.Title = "Robust Measurement Properties";
                window.WindowStyle = System.Windows.WindowStyle.ToolWindow;
                window.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
                window.ResizeMode = System.Windows.ResizeMode.NoResize;
                window.ShowInTaskbar = false;
                window.MinWidth = 324;
                window.MinHeight = 650;
                window.Content = rmView;

                // The window is shown before an owner is set; the owner is the active recognition
                // frame when there is one.
                window.Show();
                if (rf != null)
                {
                    WPFUtil.SetOwner( window, rf );
                }
                else if ( GlobalInfo.ProductConfiguration == ProductConfig.ROSA3 )
                {
                    // Without an active frame, only the ROSA3 product configuration makes the main
                    // form the owner; other configurations leave the window unowned.
                    WPFUtil.SetOwner( window, MainForm.Instance );
                }
                // Needed for a WPF window opened from a WinForms application to receive keyboard
                // input while it is modeless.
                System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(window);
                // The flag is cleared on Closing, so a new window can open once this one starts to
                // close.
                window.Closing += (closeSender, closeArgs) =>
                {
                    isRobustWindowOpen = false;
                };
            }            
        }
        #endregion
        /// <summary>
        /// Mirrors the checks in GetObjectView for the four form-backed types; robust recipes give
        /// false here.
        /// </summary>
        public override bool CanGetObjectView( IModel m, Type viewType )
        {
            if (!Settings.IsSupportLicensed)
            {
                return false;
            }

            // The "as" casts reject null models and other types, and a null view type counts as a
            // match.
            if (((m as MeasurementTemplate) != null && (viewType == null || viewType.Name == "MeasurementConfigForm"))
                || ((m as TrackingMeasurementTemplate) != null && (viewType == null || viewType.Name == "TrackingMeasurementConfigForm"))
                || ((m as NewMeasurementRecipe) != null && (viewType == null || viewType.Name == "MeasurementSetupForm"))
                || ((m as WizardMeasurementRecipe) != null && (viewType == null || viewType.Name == "WizardMeasurementRecipeForm")))
            {
                return true;
            }

            return false;
        }

		/// <summary>
		/// Maps wizard recipes to MeasurementRecipeViewModel in the recipe view model factory.
		/// </summary>
		[Spec(2585)]
        public override void RegisterRecipeViewModels(IRecipeViewModelFactory viewModelFactory)
        {
            viewModelFactory.RegisterType<WizardMeasurementRecipe>((toWrap, factory) => new MeasurementRecipeViewModel((WizardMeasurementRecipe)toWrap));
        }

		[Spec(2585)]
        public override void RegisterRecipeViews(RecipeViewFactory viewFactory)
        {
            // Pairs that view model with MeasurementRecipeView through a generated template, so
            // the factory can render it.
            viewFactory.RegisterTemplate<MeasurementRecipeViewModel>(WPFUtil.createViewModelTemplate(typeof(MeasurementRecipeViewModel), typeof(MeasurementRecipeView)));
        }

        #region ViewModel Refactoring

        /// <summary>
        /// Builds the measurement toolbar for a recognition frame viewer: launcher, annotation
        /// toggles and the annotation tools.
        /// </summary>
        [Spec(544)]
        public override void RegisterToolBars( ToolBarSetViewModel viewer )
        {
            // The base toolbars are registered first, and the measurement bar is added after them.
            base.RegisterToolBars( viewer );

            // Create Toolbar
            ToolBarViewModel bar = new ToolBarViewModel( UIItemID.ToolBarMeasurementTools, UIItemEnabledState.Image | UIItemEnabledState.Text, false );
            
            // Measurements Launcher
            bar.Add( new ButtonViewModel( UIItemID.MeasurementTool, "Measurement Tool", "Measure the image", Properties.Resources.MeasurementsTool, HandleMeasureClick, UIItemEnabledState.Text | UIItemEnabledState.Image, false ) );

            // Annotation Creator ToggleButton
            ToggleButtonViewModel vm = new ToggleButtonViewModel( UIItemID.CreateAnnotations, Properties.Resources.Annotations, UIItemEnabledState.ToolTip | UIItemEnabledState.Image, false );
            vm.Name = "Create Annotations";
            vm.ToolTip = "Add annotations for displaying measurements directly on the image";
            // Turning this toggle on or off activates or deactivates the measurement tools through
            // annotationsTool_IsCheckedChanged.
            vm.IsCheckedChanged += annotationsTool_IsCheckedChanged;
            bar.Add( vm );
            
            // One group is shared by every tool on this bar; CreateAnnotationsPanel reads it from
            // the first measurement tool found.
            MeasurementToolGroup group = new MeasurementToolGroup(ApplicationStateModel.ActionController);
            
            //Caliper tool
			ToolViewModel tvm = new ToolViewModel( new CaliperTool( group ), UIItemID.CaliperTool, UIItemEnabledState.Text | UIItemEnabledState.Image, false );
            // Only the caliper, freehand and angle tools report activation back to the Create
            // Annotations toggle.
            tvm.PropertyChanged += annotationsTool_PropertyChanged;
            bar.Add( tvm );
            //Freehand tool
            tvm = new ToolViewModel( new FreehandAnnotationTool( group ), UIItemID.FreehandTool, UIItemEnabledState.Text | UIItemEnabledState.Image, false ) ;
            tvm.PropertyChanged += annotationsTool_PropertyChanged;
            bar.Add( tvm );
            //Angle tool
            tvm = new ToolViewModel( new AngleTool( group ), UIItemID.AngleTool, UIItemEnabledState.Text | UIItemEnabledState.Image, false ) ;
            tvm.PropertyChanged += annotationsTool_PropertyChanged;
            bar.Add( tvm );
            
            

            // This toggle gets no handler here, unlike the Create Annotations toggle.
            ToggleButtonViewModel TBvm = new ToggleButtonViewModel( UIItemID.MeasurementAnnotations, Properties.Resources.Annotations, UIItemEnabledState.Image, false );
            TBvm.Name = "Measurement Annotations";
            TBvm.ToolTip = "Add measurement annotations for displaying measurements directly on the image";
            ToggleButtonViewModel temp = TBvm;
            bar.Add( temp );

            // The GV tools share the same group but are not wired to the toggle handlers, so
            // activating them leaves Create Annotations unchanged.
            ToolViewModel tool = new ToolViewModel(new GVCaliperTool(group), UIItemID.GVCaliperTool, UIItemEnabledState.Text | UIItemEnabledState.Image, false);
            bar.Add(tool);
            tool = new ToolViewModel(new GVAngleTool(group), UIItemID.GVAngleTool, UIItemEnabledState.Text | UIItemEnabledState.Image, false);
            bar.Add(tool);
            tool = new ToolViewModel(new GVFreeHandTool(group), UIItemID.GVFreeHandTool, UIItemEnabledState.Text | UIItemEnabledState.Image, false);
            bar.Add(tool);
            //  Registers the Measurement toolbar with the Toolbar Viewer for the window.
            viewer.AddBar( bar );
        }

        /// <summary>
        /// Lets the recipe applicator run wizard and robust recipes on one Field by wrapping it in
        /// a one-element array.
        /// </summary>
        public override void RegisterApplicators( IRecipeApplicator applicator )
        {
            base.RegisterApplicators( applicator );
            
            // The applicator's apply range is passed through, so a null range means all planes
            // here too.
            applicator.RegisterApplicator<WizardMeasurementRecipe>(
                (recipe, args) =>
                    ApplyWizardMeasurementRecipe(recipe as WizardMeasurementRecipe, new[] { args.Field }, args.JobController, args.ApplyRange));
            applicator.RegisterApplicator<RobustMeasurementRecipe>(
                (recipe, args) =>
                    ApplyRobustMeasurementRecipe(recipe as RobustMeasurementRecipe, new [] {args.Field}, args.JobController, args.ApplyRange));
        }

        #region Hack Code
        private void AddHackMeasureWindow( object sender, EventArgs e )
        {
            RecognitionFrame rf = MainForm.Instance.ActiveRecognitionFrame;
            if ( rf != null && !isRobustWindowOpen ) // Robust window doesn't have this check for some reason
            {
                isRobustWindowOpen = true;
                var measureView = new QuickMeasureView();
                QuickMeasureViewModel qvm = new QuickMeasureViewModel();
                qvm.RegisterFrame( rf );
                measureView.DataContext = qvm;
                quickMeasure = new System.Windows.Window();
                quickMeasure.Title = "Special Measurements";
                quickMeasure.WindowStyle = System.Windows.WindowStyle.ToolWindow;
                quickMeasure.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
                quickMeasure.ResizeMode = System.Windows.ResizeMode.NoResize;
                quickMeasure.ShowInTaskbar = false;
                quickMeasure.MinWidth = 324;
                quickMeasure.MinHeight = 650;
                quickMeasure.Content = measureView;
                quickMeasure.Closing += measureView.HandleClosing;
                qvm.PopulateMeasurements();
                quickMeasure.Show();
                WPFUtil.SetOwner( quickMeasure, rf );
                System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop( quickMeasure );
                rf.FormClosing += ( closeSender, closeArgs ) => quickMeasure.Close() ;

                quickMeasure.Closing += ( closeSender, closeArgs ) =>
                {
                    isRobustWindowOpen = false;
                };
            }
        }

        private System.Windows.Window quickMeasure;
        #endregion 
        
        /// <summary>
        /// Builds the annotations corner control for a frame; with no frame or no measurement tools
        /// its control stays null.
        /// </summary>
        protected RecognitionFrame.DynamicCornerControl CreateAnnotationsPanel( RecognitionFrame frame )
        {
            RecognitionFrame.DynamicCornerControl cornerControl = new RecognitionFrame.DynamicCornerControl();
            cornerControl.name = "Annotations";
            cornerControl.type = RecognitionFrame.CornerControl.Annotations;
            // Index -1 and a null control are the defaults returned when no panel can be built.
            cornerControl.index = -1;
            cornerControl.control = null;

            if ( frame != null )
            {
                // The tools are found on this frame's measurement toolbar, which RegisterToolBars
                // adds.
                List<MeasurementTool> measTools = GetMeasurementTools( frame );
                if ( measTools.Count > 0 )
                {
                    // The first tool's group is used; since RegisterToolBars gives all its tools
                    // one group, the panel serves all of them.
                    MeasurementToolGroup toolGroup = measTools[ 0 ].ToolGroup;
                    // The WPF panel is stored on the group and wrapped in a WinForms host that
                    // fills the corner area.
                    toolGroup.AnnotationsDisplay = new AnnotationsPanel(frame.Gallery);
                    KeyInteropElementHost cornerControlInteropHost = new KeyInteropElementHost()
                    {
                        Child = toolGroup.AnnotationsDisplay,
                        Dock = DockStyle.Fill
                    };
                    cornerControl.control = cornerControlInteropHost;
                    // Key presses in the panel are forwarded to the frame's WPF key handler.
                    toolGroup.AnnotationsDisplay.KeyDown += frame.HandleWPFKeyDown;
                }
            }

            return cornerControl;
        }

        /// <summary>
        /// Collects the measurement tools on a frame's measurement toolbar in bar order; a null
        /// frame gives an empty list.
        /// </summary>
        internal List<MeasurementTool> GetMeasurementTools(RecognitionFrame frame)
        {
            List<MeasurementTool> ret = new List<MeasurementTool>();
            if (frame != null)
            {
                ToolBarViewModel bar = null;
                // Takes the first toolbar whose ID is ToolBarMeasurementTools.
                foreach (ToolBarViewModel tbvm in frame.Viewer.ToolBar.ToolBars)
                {
                    if (tbvm.ID == UIItemID.ToolBarMeasurementTools)
                    {
                        bar = tbvm;
                        break;
                    }
                }
                // Buttons and toggles are skipped; only tool items whose tool is a MeasurementTool
                // are kept.
                foreach (UIItemViewModel itemvm in bar.Items)
                {
                    ToolViewModel tool = itemvm as ToolViewModel;
                    if (tool != null)
                    {
                        MeasurementTool mTool = tool.Tool as MeasurementTool;
                        if (mTool != null)
                        {
                            ret.Add(mTool);
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Gives the frame a single dynamic corner control, the annotations panel.
        /// </summary>
        public override List<RecognitionFrame.DynamicCornerControl> GetDynamicCornerControls(RecognitionFrame frame)
        {
            List<RecognitionFrame.DynamicCornerControl> ret = new List<RecognitionFrame.DynamicCornerControl>();

            ret.Add(CreateAnnotationsPanel(frame));

            // The measurement annotation panel is created for the same frame and kept in a field,
            // but not added to the returned list.
            _measurementAnnotation = new MeasurementAnnotationPanel( frame );
            _measurementAnnotation.Width = 350;
            return ret;
        }

        /// <summary>
        /// Toolbar version of OnMeasurementTool: it always opens the floating measurement window
        /// modally after checking for a mask.
        /// </summary>
        private void HandleMeasureClick(object sender, ToolBarButtonEventArgs args)
        {
            ButtonViewModel button = args.ViewModel;
            // The frame is found through the button's viewer control and that control's parent
            // form; any other parent gives null and the mask message.
            RecognitionFrame recognitionFrame = ((ContainerControl)((UIItemViewModel)button).Viewer).ParentForm as RecognitionFrame;

            if (recognitionFrame == null || recognitionFrame.ActiveFov == null || recognitionFrame.ActiveFov.Masks == null || recognitionFrame.ActiveFov.Masks.Count == 0)
            {
                MainForm.ShowMessageBox("Cannot open Measurement Tool without a mask. Please execute a recipe to add a mask.", "Cannot Open Measurement Tool", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                return;
            }

            // An existing floating window is reused; a new one is built only when none exists or
            // it has been disposed.
            IFloatingWindow measurementWindow = MainForm.getFloatingWindow(typeof(WizardMeasurementFloating));

            Form measurementTools = measurementWindow as Form;

            //if this is the first time, construct the floating windows.
            if (measurementTools == null || measurementTools.IsDisposed)
            {
                // The handlers below are attached only when the window is first built, so they are
                // not added again on later clicks.
                WizardMeasurementFloating wzMeasurementTool = new WizardMeasurementFloating();
                wzMeasurementTool.Name = "Measurement Tool";
                measurementWindow = MainForm.addFloatingWindowWinForm(wzMeasurementTool, wzMeasurementTool,
                               typeof(WizardMeasurementFloating));
                measurementTools = measurementWindow as Form;
                measurementTools.Size = new System.Drawing.Size(300, 530);

                measurementTools.VisibleChanged +=
                    (o, e) =>
                    tbamm.SetItemCheckedState("MeasurementTool", measurementWindow.Visible, false);
                measurementTools.FormClosing +=
                    (o, e) =>
                    tbamm.SetItemCheckedState("MeasurementTool", false, false);
            }
            // The pane updates its mask reference before each showing, so it follows the frame's
            // current masks.
            WizardMeasurementFloating measurementPane = measurementWindow.Target as WizardMeasurementFloating;
            if (measurementPane != null)
            {
                measurementPane.UpdateMaskReference();
            }
            // Shown modally; control returns here only after the window closes.
            measurementTools.ShowDialog();
        }

        /// <summary>
        /// Keeps the Create Annotations toggle checked exactly while the caliper, freehand or angle
        /// tool is active.
        /// </summary>
        [Spec(2598)]
        private void annotationsTool_PropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
        {
            // Only IsActive changes matter; other property changes are ignored.
            if ( e.PropertyName.Equals( "IsActive" ) )
            {
                ToolViewModel tvm = ( ToolViewModel )sender;
                ToolBarSetViewModel tbsvm = tvm.ToolBarSet;

                // The toggle is recomputed from all three tools, so switching from caliper to
                // angle leaves it checked.
                bool isTrue = tbsvm.GetTool( UIItemID.CaliperTool ).IsActive
                    || tbsvm.GetTool( UIItemID.FreehandTool ).IsActive
                    || tbsvm.GetTool( UIItemID.AngleTool ).IsActive;
                ( ( UIItemViewModel )tbsvm.GetToggleButton( UIItemID.CreateAnnotations ) ).IsChecked = isTrue;
            }
        }

        /// <summary>
        /// Turns the annotation tools on or off to follow the Create Annotations toggle.
        /// </summary>
        private void annotationsTool_IsCheckedChanged( object sender, ToggleButtonEventArgs e )
        {
            ToolBarSetViewModel tbsvm = e.ViewModel.ToolBarSet;
            // Checking activates the caliper only if none of the three tools is already active, so
            // an active angle tool stays selected.
            if ( e.ViewModel.IsChecked )
            {
                bool isTrue = tbsvm.GetTool( UIItemID.CaliperTool ).IsActive
                    || tbsvm.GetTool( UIItemID.FreehandTool ).IsActive
                    || tbsvm.GetTool( UIItemID.AngleTool ).IsActive;
                // Activating the caliper raises IsActive, and annotationsTool_PropertyChanged then
                // confirms the toggle as checked.
                if ( !isTrue ) tbsvm.GetTool( UIItemID.CaliperTool ).IsActive = true;
            }
            else
            {
                // Unchecking deactivates the active tool only when it is a measurement tool; other
                // tools are left alone.
                if ( tbsvm.ActiveTool.Tool is MeasurementTool ) tbsvm.ActiveTool.IsActive = false;
            }
        }

        #endregion

        #region Old Recipe Methods

        /// <summary>
        /// Applies an older-form recipe to each field in turn and stops at the first failure.
        /// </summary>
        [Obsolete]
        private void ApplyMeasurementRecipe( NewMeasurementRecipe measRecipe, Field[] selectedFields, IJobController jobController )
        {
            // A null recipe returns quietly, while an empty field list throws for the caller to
            // report.
            if (measRecipe == null) 
                return;

            if (selectedFields.Length == 0)
                throw new ApplicationException("Please select the field(s) to be processed.");

            if (GlobalInfo.ActivityMemLimit > 0)
            {
                var fovs = new List<Field>();
                    
                foreach (Field fov in selectedFields)
                    fovs.Add(fov);

                if (fovs.Count > 0 && fovs.Count < selectedFields.Length)
                    Msg.Warning("Not all fields can be processed due to low-memory.");
                else if (fovs.Count == 0)
                    throw new LowMemoryException();

                selectedFields = fovs.ToArray();
            }

            // Records only the first failing field and its error; fields after it are not
            // processed.
            bool fail = false;
            string error = string.Empty;
            string name = string.Empty;
            foreach (Field fov in selectedFields)
            {
                using (MainForm.Instance.StartCursor(Cursors.WaitCursor))
                {
                    // The wait cursor is held per field and released after each apply.
                    if (!measRecipe.ApplyMeasurementRecipe(fov, jobController, ref error))
                    {
                        fail = true;
                        name = fov.Name;
                        break;
                    }
                }
            }
            // One error names the recipe, the failing field and the reason.
            if (fail)
                Msg.Error("Failed to apply measurement recipe ({0}) on FOV ({1}).\nReason: {2}",
                    measRecipe.Name, name, error);
        }

        /// <summary>
        /// Wizard counterpart of the loop above; it also reports progress and passes the Z/T range
        /// to the recipe.
        /// </summary>
        private void ApplyWizardMeasurementRecipe(WizardMeasurementRecipe measRecipe, Field[] selectedFields, IJobController jobController, ZTRange applyRange )
        {
            if (measRecipe == null)
                return;

            if ( selectedFields.Length == 0 )
                throw new ApplicationException( "Please select the field(s) to be processed." );

            if (GlobalInfo.ActivityMemLimit > 0)
            {
                var fovs = new List<Field>();
                foreach (Field fov in selectedFields)
                {
                    fovs.Add(fov);

                }
                if (fovs.Count > 0 && fovs.Count < selectedFields.Length)
                    Msg.Warning("Not all fields can be processed due to low-memory.");
                else if (fovs.Count == 0)
                    throw new LowMemoryException();

                selectedFields = fovs.ToArray();
            }

            bool fail = false;
            string error = string.Empty;
            string name = string.Empty;
            // The nested job spans one unit per field, for example 4 units for 4 fields, advanced
            // once after each.
            using (IJob job = jobController.StartNestedJob((double)selectedFields.Length, "Calculating Measurements..."))
            {
                foreach (Field fov in selectedFields)
                {
                    using (MainForm.Instance.StartCursor(Cursors.WaitCursor))
                    {
                        // The range is passed on; a null range means all planes.
                        if ( !measRecipe.ApplyMeasurementRecipe( fov, jobController, applyRange, ref error ) )
                        {
                            fail = true;
                            name = fov.Name;
                            break;
                        }
                    }
                    // Not reached for a failing field, because the loop breaks before advancing.
                    job.Advance();
                }
            }
            // As in the older loop, only the first failure is logged.
            if (fail)
                Msg.Error("Failed to apply measurement recipe ({0}) on FOV ({1}).\nReason: {2}",
                    measRecipe.Name, name, error);
        }


        #endregion

        #region helper methods
        /// <summary>
        /// Creates an unimported wizard recipe of type T named after its registered type, for
        /// example "Name 3" when two already exist.
        /// </summary>
        public static WizardMeasurementRecipe CreateWizardMeasurementRecipe<T>() where T : WizardMeasurementRecipe, new()
        {
            WizardMeasurementRecipe recipe = new T();
            var typeInfo = ObjectManager.Instance.GetTypeInfo(typeof(T));
            // A type not registered with ObjectManager gives null instead of an unnamed recipe.
            if (typeInfo == null)
                return null;

            recipe.Name = string.Format("{0} {1}", typeInfo.Name, ObjectManager.Instance.GetObjectCount(typeof(T)) + 1);
            return recipe;
        }
        /// <summary>
        /// Takes over "new data group" requests for the wizard and robust recipe types and cancels
        /// the default handling.
        /// </summary>
        private void Instance_NewDataGroup( object sender, CancelEventArgs e )
        {
            // Events without data are ignored and keep their default handling.
            DataCancelEventArgs dce = e as DataCancelEventArgs;
            if (dce == null)
                return;
                
            // hack
            if ( dce.Data == typeof( WizardMeasurementRecipe ) )
            {
                // Wizard recipes start the wizard flow for "Measurement" instead of the default
                // creation.
                ApplicationStateModel.WizardStringHack( "Measurement" );
                dce.Cancel = true;
            }
            else if ( dce.Data == typeof( RobustMeasurementRecipe ) )
            {
                // Robust recipes are built and imported through BuildDefault, then shown in the
                // properties window.
                this.DisplayRobustMeasurementProperties( BuildDefault( typeof( RobustMeasurementRecipe ) ) as RobustMeasurementRecipe );
                dce.Cancel = true;
            }
        }

        /// <summary>
        /// Generates robustness data for each field with a single view model made from the recipe.
        /// </summary>
        private void ApplyRobustMeasurementRecipe(RobustMeasurementRecipe measRecipe, Field[] selectedFields, IJobController jobController, ZTRange applyRange )
        {
            // The view model is made once and reused for every field in the loop.
            RobustMeasureViewModel rmvm = measRecipe.CreateViewModel();
            foreach ( Field fov in selectedFields )
                RobustMeasureViewModel.GenerateRobustnessData( fov, rmvm, applyRange );
        }

        /// <summary>
        /// Records, on the FOV, which displayed names map to which measurement names and unit
        /// degrees.
        /// </summary>
        public static void UpdateMeasurementNameMapping(Field fov, ArrayList measInfoList)
        {
            // A null or empty list leaves the FOV's map unchanged.
            if (ArrayUtil.IsNullOrEmpty(measInfoList))
                return;

            // An existing map is extended rather than replaced, so earlier renames are kept.
            var nameMap = ImagingUtility.GetModelTagObject(fov, -1, -1, GlobalOperations.MeasurementNameMappingTag) as Dictionary<string, KeyValuePair<string, int>>;
            if (nameMap == null)
                nameMap = new Dictionary<string, KeyValuePair<string, int>>();

            // Only renamed measures are stored: Name "Area" given as "Nucleus Area" with degree 2
            // adds "Nucleus Area" mapped to ("Area", 2), and a repeated given name overwrites the
            // earlier entry.
            foreach (WizardMeasureInfo mi in measInfoList)
                if (!mi.Name.Equals(mi.GivenName))
                    nameMap[mi.GivenName] = new KeyValuePair<string, int>(mi.Name, mi.UnitDegree);

            // The map is written back even when it was already stored, so a newly created map is
            // attached to the FOV.
            ImagingUtility.SetModelTagObject(fov, -1, -1, GlobalOperations.MeasurementNameMappingTag, nameMap);
        }

        #endregion
    }
}
