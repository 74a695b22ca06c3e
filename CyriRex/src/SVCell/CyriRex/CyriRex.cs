/*
 * Adds a mining module that registers label templates, decision recipes and fuzzy-logic recipes,
 * opens their views, builds regulation trees from labeled FOV data, and applies trees,
 * machine-learning classifiers or fuzzy rules to objects, track points or trajectories. Creating a
 * recipe clones the labeled slices or trajectories into new FOVs, which become the recipe's
 * training list. Applying a recipe goes from Apply or the registered applicators through
 * ApplyDecisionRecipe and ApplyRegulationTree, which picks a routine for the target type that
 * writes subsets, classification masks or data series. Tree settings chosen in toolbar popups are
 * kept in instance fields that later creation calls read. Initialize must run first to hook the
 * object, popup and new-data-group events.
 */
namespace SVCell.CyriRex

{
	#region Using Directives

	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.IO;
    using DRAREMEX;
	using DravoNia.Modeling;
	using DravoNia.Modeling.Documentation;
	using DravoNia.Imaging;
	using DravoNia.Recipe;
	using DravoNia.Utility;
	using DravoNia.Mining.RTree.Objects;
	using ValbeVio.Presentation.Interfaces;
	using SVCell.CyriRex.Utility;
	using SVCell.CyriRex.Recipes;
	using SVCell.CyriRex.ViewModels;
	using SVCell.CyriRex.Views;
	using ValbeVio.MainGUI.Modules;
	using ValbeVio.MainGUI.DotNetBar;
	using ValbeVio.MainGUI.Utility;
	using ValbeVio.MainGUI;
	using ValbeVio.MainGUI.Configuration;
	using ValbeVio.MainGUI.Views.Imaging;
	using ValbeVio.MainGUI.Views;
	using ValbeVio.LicenseControl;
	using MainGUI = ValbeVio.MainGUI;
	using static ValbeVio.MainGUI.ApplicationStateModel;
	using ClassifierToolWrapper = DRAREMEX.ClassifierToolWrapper;
    using DevComponents.DotNetBar;
    using DravoNia.Recipe.Interface;
    using DravoNia.Recipe.Models;

	#endregion

	[ValbeVio.MainGUI.Modules.ModuleAttribute( "Mining" )]
	public partial class CyriRex : ValbeVio.MainGUI.Modules.SVModule
	{
		/// <summary>
		/// Inputs that the tree builders read, plus the slot they write. RTreeMeasurements marks
		/// which feature names are flagged as selected in the dataset, Template supplies the label
		/// names other than None, AllowOneSamplePerNode sets the per-label sample minimum in
		/// UpdateRegulationTree, and Tree receives the new tree. UpdateRegulationTree also reads
		/// the current Tree, so one must already be set before it is called.
		/// </summary>
		public interface IRegulationTreeArgs
		{
			string[] RTreeMeasurements
			{ get; }
			bool AllowOneSamplePerNode
			{ get; }
			LabelTemplate Template
			{ get; }
			DravoNia.Mining.RTree.Objects.RTree Tree
			{ get; set; }
		}

		/// <summary>
		/// Says how each required feature of a trajectory tree gets its value.
		/// ApplyRTreeOnTrajectories sets Ignore for blank names, TrackPoint or Trajectory for names
		/// found on the FOV, and FirstFrame for the recipe's first-frame measurement.
		/// GetEventFrameTrackPoinMeasurements reads only TrackPoint features from series and fills
		/// a FirstFrame slot from the track head.
		/// </summary>
		private enum MeasurementType
		{
			Ignore,
			Object,
			TrackPoint,
			Trajectory,
			FirstFrame,
			LastFrame,
			TrackLength,
		};

		/// <summary>
		/// Raised after a tree is applied to track points or trajectories. The sender is null, and
		/// the args carry RTreeAppliedData holding the non-null FOVs that had tracks and the
		/// temporary label template built for that run.
		/// </summary>
		public static event EventHandler RegulationTreeApplied;
		
		/// <summary>
		/// Set by the first module constructed and never cleared afterwards, so static callers
		/// always reach that first instance.
		/// </summary>
		protected static CyriRex instance = null;
		public static CyriRex Instance { get { return instance; } }		

		public override String TreeViewIconsName { get { return treeViewIconsName; } }
        public override string Name { get { return SVCell.CyriRex.Properties.Resources.ModuleName; } }
        /// <summary>
        /// Key used in RegisterTypes to pick this module's icons from the main form's image lists.
        /// </summary>
        protected String treeViewIconsName = "Orange";

		/// <summary>
		/// Shared logger, so the static apply and measurement helpers can report errors without an
		/// instance.
		/// </summary>
		internal static LogMessenger Msg = new LogMessenger( "CyriRex" );
		/// <summary>
		/// Numbers the names of recipes made from a recognition frame. Because it is static, the
		/// count is shared by all instances and goes back to 1 only when the process starts again.
		/// </summary>
		private static int decisionRecipeCounter = 1;

		/// <summary>
		/// Parameter control of the most recent tree-settings popup. OnPopupContainerLoad replaces
		/// it on each load, and the track bar and check box handlers read their values from it.
		/// </summary>
		protected Views.RTreeParameterControl rtreeParameterControl;
		//
		private bool allowMeasurementSelection;
		/// <summary>
		/// Both flags start false and change only through the popup's check boxes. They are read by
		/// the tree creation and update calls made from this module.
		/// </summary>
		private bool allowOneSamplePerNode;

		public CyriRex ()
			: base()
		{
			// Only the first instance is kept as the singleton; later instances leave Instance
			// unchanged.
			if( instance == null ) instance = this; // to keep track of singleton!
		}

		#region Methods
		/// <summary>
		/// Hooks this module into the host. The mining settings panel is added only under a support
		/// license. Object registration and removal are watched so learned images are loaded and
		/// recipe FOV lists are dropped, menu popups are adjusted as they open, and new decision
		/// data groups are rerouted to the wizard.
		/// </summary>
		protected override void Initialize( )
		{
			if( ValbeVio.MainGUI.Settings.IsSupportLicensed )
			{
				MainGUI.Configuration.ConfigurationEditor.AddPanel(
					new MiningSettingsPanel() );
			}

			ObjectManager.Instance.ObjectsRegistered += this.HandleObjectsRegistered;
			ObjectManager.Instance.ObjectsRemoved += this.HandleObjectsRemoved;
			tbamm.MainBarManager.PopupOpen += this.MainBarManager_PopupOpen;

			MainGUI.Modules.CoreModule.Instance.NewDataGroup += Instance_NewDataGroup;
		}

		private void MainBarManager_PopupOpen( object sender, PopupOpenEventArgs e )
		{
			ButtonItem item = sender as ButtonItem;
			// Only the mining menu is adjusted. Decision-recipe creation is enabled only when a
			// recognition frame is active.
			if( item == null || item.Name != "MiningMenu" )
				return;

			foreach( BaseItem i in item.SubItems )
			{
				// Menu items are matched by the name prefix up to '#', so any suffix after it is
				// accepted. Only the first matching item is updated.
				if( i.Name.StartsWith( "CreateDecisionRecipe#" ) )
				{
					i.Enabled = MainForm.Instance.ActiveMdiChild is RecognitionFrame;
					break;
				}
			}
		}

		/// <summary>
		/// Each newly registered model, whatever its type, is passed to loadLearnedImages with a
		/// fresh DummyJobController, one per model.
		/// </summary>
		private void HandleObjectsRegistered( object sender, ObjectsEventArgs e )
		{
			if( e.Objects.Length > 0 )
			{
				foreach( IModel o in e.Objects )
				{
					loadLearnedImages( o, new DummyJobController() );
				}
			}
		}

		/// <summary>
		/// When a decision recipe is removed, its FOV list is removed with it, wrapped in a new
		/// FieldList. Recipes with a null or empty list, and all other models, are passed over.
		/// </summary>
		private void HandleObjectsRemoved( object sender, ObjectsEventArgs e )
		{
			foreach( IModel o in e.Objects )
			{
				DecisionRecipe recipe = o as DecisionRecipe;
				if( recipe != null && !CollUtil.IsNullOrEmpty( recipe.FovList ) )
				{
					ObjectManager.Instance.Remove( new FieldList( recipe.FovList ) );
				}
			}
		}

		/// <summary>
		/// Registers the types this module owns. Each gets folder and item icons chosen by
		/// treeViewIconsName, plus the explorer tree view that lists it. Fuzzy-logic recipes are
		/// registered only under a support license.
		/// </summary>
		protected override void RegisterTypes()
		{
			ObjectManager.Instance.Register( typeof( LabelTemplate ),
				this,
				MainForm.Instance.FolderIconsList.Images[treeViewIconsName],
				MainForm.Instance.TemplateIconsList.Images[treeViewIconsName],
				MainForm.Instance.SVCellObjectExplorer.TemplatesTreeView );

			ObjectManager.Instance.Register( typeof(DecisionRecipe),
				this,
				MainForm.Instance.FolderIconsList.Images[treeViewIconsName],
                MainForm.Instance.RecipeIconsList.Images[treeViewIconsName],
                MainForm.Instance.SVCellObjectExplorer.RecipesTreeView );

			if( ValbeVio.MainGUI.Settings.IsSupportLicensed )
			{
				ObjectManager.Instance.Register( typeof(FuzzyLogicRecipe),
					this,
					MainForm.Instance.FolderIconsList.Images[treeViewIconsName],
                    MainForm.Instance.RecipeIconsList.Images[treeViewIconsName],
                    MainForm.Instance.SVCellObjectExplorer.RecipesTreeView );
			}
		}

        public override void RegisterRecipeViewModels( IRecipeViewModelFactory viewModelFactory )
        {
            // Decision recipes shown through the recipe view-model factory are wrapped in a
            // DecisionRecipeViewModel; the factory argument is not used by the wrapper.
            viewModelFactory.RegisterType<DecisionRecipe>(
                ( toWrap, factory ) =>
                    new DecisionRecipeViewModel( (DecisionRecipe)toWrap ) );
        }

        public override void RegisterApplicators( IRecipeApplicator applicator )
        {
            // Base registrations come first. Both recipe types are then run on the single field in
            // the args, wrapped in a one-element array, with that apply's range and job
            // controller.
            base.RegisterApplicators( applicator );

            applicator.RegisterApplicator<DecisionRecipe>( ( recipe, args ) =>
                ApplyDecisionRecipe( (DecisionRecipe)recipe,
                    new Field[] { args.Field }, args.ApplyRange,
                    args.JobController ) );
            
            applicator.RegisterApplicator<FuzzyLogicRecipe>( ( recipe, args ) =>
                ApplyFuzzyLogicRecipe( (FuzzyLogicRecipe)recipe,
                    new Field[] { args.Field }, args.ApplyRange,
                    args.JobController ) );
        }

		/// <summary>
		/// Each supported model gets its matching frame when viewType is null or names that frame.
		/// An existing top view for the model is returned as it is; otherwise a new MDI child of
		/// the main form is built and returned without being shown. Decision recipes get a view
		/// only under a support license or in wizard mode, and every other case returns null.
		/// </summary>
		public override ValbeVio.MainGUI.Views.IView GetObjectView( IModel data, Type viewType )
		{
			ValbeVio.MainGUI.Views.IView view = null;

			if( data is LabelTemplate &&
				(viewType == null ||
				viewType.Name == "MiningLabelMgrForm" ) )
			{
				MiningLabelMgrForm labelMgrForm = ViewManager.Instance.GetTopView( data ) as MiningLabelMgrForm;
				if( labelMgrForm != null ) return labelMgrForm;

				labelMgrForm = new MiningLabelMgrForm( (LabelTemplate)data );
				if( labelMgrForm != null )
				{
					labelMgrForm.MdiParent = MainForm.Instance;
					view = labelMgrForm;
				}
			}
			if( data is DecisionRecipe &&
				(ValbeVio.MainGUI.Settings.IsSupportLicensed || CoreModule.InWizardMode) &&
				(viewType == null ||
				viewType.Name == "MiningRecipeFrame") )
			{
				MiningRecipeFrame theFrame = ViewManager.Instance.GetTopView( data ) as MiningRecipeFrame;
				if( theFrame != null ) return theFrame;

				// A fresh decision frame shows object outlines, starts with labeling off and the
				// labeling toggle selected, and restores the labeled trajectory colors before it
				// is fitted to the image.
				theFrame = new MiningRecipeFrame( (DecisionRecipe)data );

				theFrame.MdiParent = MainForm.Instance;
				theFrame.ShowObjectBoundary = true;
				theFrame.EnableLabeling = false;
				theFrame.TogglePerformLabelingSelected = true;
				theFrame.RestoreLabeledTrajectoryColor();

				view = theFrame;
				theFrame.FitToImage();
			}
			if( data is FuzzyLogicRecipe &&
				(viewType == null ||
				viewType.Name == "FuzzyLogicRecipeFrame") )
			{
				FuzzyLogicRecipeFrame theFrame = ViewManager.Instance.GetTopView( data ) as FuzzyLogicRecipeFrame;
				if( theFrame != null ) return theFrame;

				theFrame = new FuzzyLogicRecipeFrame( (FuzzyLogicRecipe)data );
				if( theFrame != null )
				{
					theFrame.MdiParent = MainForm.Instance;
					theFrame.ShowObjectBoundary = true;
					theFrame.EnableLabeling = false;
					theFrame.TogglePerformLabelingSelected = true;
					view = theFrame;

					theFrame.FitToImage();
				}
			}

			return view;
		}

		/// <summary>
		/// True when the model is a label template, decision recipe or fuzzy-logic recipe and
		/// viewType is either null or names that type's frame. Any other model or view name gives
		/// false.
		/// </summary>
		public override bool CanGetObjectView( IModel m, Type viewType )
		{
			if( !(m is LabelTemplate) ||
				(viewType != null && viewType.Name != "MiningLabelMgrForm") )
			{
				if( !(m is DecisionRecipe) ||
					(viewType != null && viewType.Name != "MiningRecipeFrame") )
				{
					if( !(m is FuzzyLogicRecipe) ||
						(viewType != null && viewType.Name != "FuzzyLogicRecipeFrame") )
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Label templates and fuzzy-logic recipes are always buildable here. Decision recipes are
		/// buildable only when the decision feature license check passes, and all other types fall
		/// through to the base module.
		/// </summary>
		public override bool IsBuildable( Type type )
		{
			if( type == typeof( LabelTemplate ) ||
				type == typeof( FuzzyLogicRecipe ) ||
				(type == typeof( DecisionRecipe ) && SVLicenseControl.Instance.Check( SVLicenseControl.DecisionFeature )) )
			{
				return true;
			}

			return base.IsBuildable( type );
		}

		/// <summary>
		/// Builds named defaults for label templates and fuzzy-logic recipes. The number is the
		/// current count of that type plus one, so with two templates registered the new one is
		/// 'Label Template 3'. Any other type, decision recipes included, gives null.
		/// </summary>
		public override IModel BuildDefault( Type type )
		{
			if( type == typeof( LabelTemplate ) )
			{
				LabelTemplate labelTmpl = new LabelTemplate();

				// default name
				int id = ObjectManager.Instance.GetObjectCount( typeof( LabelTemplate ) ) + 1;
				labelTmpl.Name = "Label Template " + id;
				return labelTmpl;
			}
			if( type == typeof( FuzzyLogicRecipe ) )
			{
				FuzzyLogicRecipe recipe = new FuzzyLogicRecipe();

				// default name
				int id = ObjectManager.Instance.GetObjectCount( typeof( FuzzyLogicRecipe ) ) + 1;
				recipe.Name = "Fuzzy Logic Procedure " + id;
				return recipe;
			}
			return null;
		}
		
		/// <summary>
		/// Opens a new label manager form with no template, as an MDI child, each time it is
		/// called.
		/// </summary>
		public void OnLabelManager()
		{
			MiningLabelMgrForm form = new MiningLabelMgrForm();

			form.MdiParent = MainForm.Instance;

			form.Show();
		}

		/// <summary>
		/// Copies the checked state of the toolbar's PerformLabeling button into the active
		/// recognition frame. Nothing happens if the button or such a frame is missing.
		/// </summary>
		public void OnPerformLabeling()
		{
			ButtonItem item = ToolBarAndMenuManager.Instance.GetBarItem(
				"MiningToolBar",
				"PerformLabeling" ) as ButtonItem;

			if( item != null )
			{
				RecognitionFrame recFrame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
				if( recFrame == null ) return;

				recFrame.SetLabelingMode( item.Checked );
			}
		}

		/// <summary>
		/// This command and the next two set which kind of item the active recognition frame
		/// labels. They do nothing when another window is active.
		/// </summary>
		public void OnObjectLabeling()
		{
			RecognitionFrame recFrame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;

			if( recFrame != null )
				recFrame.LabelingType = LabelingType.Object;
		}

		public void OnTrackPtLabeling()
		{
			RecognitionFrame recFrame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;

			if( recFrame != null )
				recFrame.LabelingType = LabelingType.TrackPoint;
		}

		public void OnTrajectoryLabeling()
		{
			RecognitionFrame recFrame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;

			if( recFrame != null )
				recFrame.LabelingType = LabelingType.Trajectory;
		}

		[Spec( 2648 )]
		public void OnCreateDecisionRecipe()
		{
			RecognitionFrame recFrame =
				MainForm.Instance.ActiveMdiChild as RecognitionFrame;

			// The exact type name is tested, so subclasses such as recipe frames are refused.
			if( recFrame == null || recFrame.GetType().Name != "RecognitionFrame" )
			{
				Msg.Error( "A non-recipe window is required." );
                return;
            }

			// FOVs with trajectories go to trajectory recipe creation, which checks labeling on
			// its own.
			if( recFrame.ActiveFov.HasTrajectories )
			{
				CreateDecisionRecipeForTrjectories();
				return;
			}

			if( recFrame.LabelMgr == null )
			{
				Msg.WarningWithDialog( "Object labeling is not initialized." );
				return;
			}

			// if there is an existing decision recipe, confirm if to
			// add FOVs into the selected recipe or to create a new recipe

			DecisionRecipe theRecipe = MainForm.Instance.SVCellObjectExplorer.SelectedObject as DecisionRecipe;
			// Adding to an existing recipe needs both a decision recipe selected in the explorer
			// and a yes answer. A no answer, or no selection, leads to a new recipe.
			if( theRecipe != null &&
				MainForm.AskYesNo(
					String.Format(
						"Do you want to add FOV(s) into the selected decision procedure ({0})?\n\n" +
						"If the answer is no, a new decision procedure will be created.",
						theRecipe.Name ),
					"Decision Procedure Creation" ) )
			{
				// A failed add ends the command with nothing created.
				if( !AddFOVsToDecisionRecipe( recFrame, theRecipe ) )
					return;
			}
			else
			{
				theRecipe = new DecisionRecipe();
				// The counter goes up even when creation stops later, so numbers can skip.
				theRecipe.Name = "Decision Procedure " + decisionRecipeCounter.ToString();
				theRecipe.TargetType = LabelingType.Object;

				decisionRecipeCounter++;

				// Only Z/T slices with labeled objects are cloned into the training list. When
				// there are none, the command stops before any frame is built or any recipe is
				// imported.
				FieldList theFovList = GetFOVsWithLabeledObjects( recFrame.FList );
				if( theFovList != null && theFovList.Fields.Count > 0 )
				{
					theRecipe.SetFovList( theFovList );
				}
				else
				{
					return;
				}
				theRecipe.SetFovListName( "List of " + theRecipe.Name );

				// The recipe gets a copy of the frame's template, so later label edits on either
				// side do not reach the other.
				theRecipe.Template = recFrame.LabelMgr.Template.Clone() as LabelTemplate;

				// create the regulation tree and display the recipe
				MiningRecipeFrame miningframe = new MiningRecipeFrame( theRecipe );
				// The new frame takes the recognition frame's depth setting before the tree is
				// built. A failed build ends the command without importing the recipe.
				miningframe.MaxDecisionTreeDepth = recFrame.MaxDecisionTreeDepth;
				if( !miningframe.CreateRegulationTree( allowMeasurementSelection, allowOneSamplePerNode, new DummyJobController() ) )
					return;

				// The recipe is displayed before it is imported into the object manager.
				ViewManager.Instance.Display( theRecipe );

				ObjectManager.Instance.Import( theRecipe );
			}
		}

		/// <summary>
		/// Adds the recognition frame's labeled slices to a recipe's training FOVs through the
		/// recipe's MiningRecipeFrame. The FOVs must carry the trained tree's features, and every
		/// label of the frame's template must exist in the recipe frame's template, though the
		/// recipe may hold extra labels. Data linking is switched on before the FOVs are added and
		/// the tree is updated, and the frame is then shown. Returns false on null input, when no
		/// such frame can be acquired, or when any check fails.
		/// </summary>
		public bool AddFOVsToDecisionRecipe( RecognitionFrame recFrame, DecisionRecipe decisionRecipe )
		{
			if( recFrame == null || decisionRecipe == null )
				return false;

			IView theView = ViewManager.Instance.AcquireView( decisionRecipe, typeof( MiningRecipeFrame ) );

			if( theView != null && theView is MiningRecipeFrame )
			{
				MiningRecipeFrame miningframe = theView as MiningRecipeFrame;

				if( !CheckForRequiredMeasurements( recFrame.FList, decisionRecipe ) )
					return false;

				// label template should not be modified
				string[] labelNames = recFrame.LabelMgr.Template.GetLabelNames();
				for( int i = 0; i < labelNames.Length; i++ )
				{
					if( miningframe.LabelMgr.Template.GetLabelByName( labelNames[i] ) == null )
					{
						Msg.Error( "Label template mismatch between recognition frame and decision procedure frame." );
						return false;
					}
				}

				FieldList theFovList = GetFOVsWithLabeledObjects( recFrame.FList );
				if( theFovList == null || theFovList.Fields.Count == 0 )
				{
					Msg.Error( "Not able to add FOV(s) into the decision procedure ( " +
						decisionRecipe.Name + " ) \nthat was not loaded with images, masks, or measurements." );
					return false;
				}

				miningframe.DataLinkingEnabled = true;
				miningframe.AddFOVs( theFovList );
				miningframe.UpdateRegulationTree( allowMeasurementSelection, new DummyJobController() );

				miningframe.Show();
			}
			else
				return false;

			return true;
		}

		public void OnCreateRegulationTree()
		{
			// The 'as RecognitionFrame is MiningRecipeFrame' test passes only when the active
			// child is a MiningRecipeFrame. The tree is then rebuilt with the module's current
			// flags, and the result is not reported.
			if( MainForm.Instance.ActiveMdiChild as RecognitionFrame is MiningRecipeFrame )
			{
				MiningRecipeFrame theFrame = MainForm.Instance.ActiveMdiChild as MiningRecipeFrame;
				theFrame.CreateRegulationTree( allowMeasurementSelection, allowOneSamplePerNode, new DummyJobController() );
			}
		}

		/// <summary>
		/// Builds the base tree for the wizard at the given depth, then applies the recipe at once
		/// to every FOV of the frame, using the recipe's stored apply range. Returns the result of
		/// that apply, or false when there is no decision frame or the build fails.
		/// </summary>
		public bool DecisionWizard_CreateRegulationTree( int maxTreeDepth )
		{
			if( !( MainForm.Instance.ActiveMdiChild is MiningRecipeFrame ) )
				return false;

			// Create the decision tree.
			MiningRecipeFrame theFrame = MainForm.Instance.ActiveMdiChild as MiningRecipeFrame;
			
			if (! theFrame.CreateBaseRegulationTreeForWizard( allowMeasurementSelection, allowOneSamplePerNode, maxTreeDepth ) )
				return false;
			
			DecisionRecipe decisionRecipe = theFrame.Model as DecisionRecipe;
			// DeleteObjects is switched off while the wizard applies the recipe, so training
			// objects are not deleted, and is then restored.
			bool saveDeleteObjectFlag = decisionRecipe.DeleteObjects;
			decisionRecipe.DeleteObjects = false;
			
			// A missing 'Recipe Apply Range' tag gives null, which the object apply path treats as
			// an unlimited range.
			ZTRange recipeRange =
				decisionRecipe.Tags["Recipe Apply Range"] as ZTRange;
			Field[] selectedFOVs = theFrame.FList.Fields.ToArray();
			bool isApplied = ApplyDecisionRecipe(decisionRecipe, selectedFOVs, recipeRange, new DummyJobController());

			decisionRecipe.DeleteObjects = saveDeleteObjectFlag;
			
			// Apply it to the objects on the field.
			return isApplied;
		}

		public void DecisionWizard_CreateRegulationTree(
			int maxTreeDepth,
			int maxNumCategories,
			int minNumSamples,
			double alpha,
			double beta)
		{
			if( !( MainForm.Instance.ActiveMdiChild is MiningRecipeFrame ) )
				return;
		}

		/// <summary>
		/// Builds a tree for the given FOVs and stores it in recipe.Tree. Samples are the labeled
		/// primary objects of every FOV, and feature names come from the first FOV that reports
		/// any. Both need data linking, since without it neither is collected. Each failure logs an
		/// error and returns false, leaving recipe.Tree as it was.
		/// </summary>
		public bool CreateRegulationTree( FieldList fovList,
			int rtreeMaxDepth, bool doFeatureSelect, bool allowOneSamplePerNode, bool dataLinkingEnabled,
			IRegulationTreeArgs recipe,
			int maxTreeDepth, int maxNumCategories, int minNumSamples, double alpha, double beta )
		{
			bool labeledObjectOnly = true;
			ArrayList dataSamples = new ArrayList();
			string recipeName = String.Empty;
			string[] fovMeasurements = null;

			// load data samples from all selected FOVs
			foreach( Field field in fovList.Fields )
			{
				getFovDataSample( field, labeledObjectOnly, ref dataSamples, dataLinkingEnabled );
			}
			if( dataSamples == null || dataSamples.Count == 0 )
			{
				Msg.Error( "No labeled data samples for the regulation tree creation." );
				return false;
			}
			for( int i = 0; i < fovList.Fields.Count; i++ )
			{
				fovMeasurements = GetFovMeasurements( fovList.Fields[i], dataLinkingEnabled );
				if( fovMeasurements != null && fovMeasurements.Length > 0 )
					break;
			}
			if( fovMeasurements == null || fovMeasurements.Length == 0 )
			{
				Msg.Error( "No features are available for regulation tree creation." );
				return false;
			}
			// Flags which of the FOV's features are among the recipe's chosen measurements, in the
			// same order as fovMeasurements.
			bool[] fovSelMeasurements = getSelectedMeasurements( recipe, fovMeasurements );

			// get data samples with the required/used features only
			DravoNia.Mining.RTree.Objects.RTreeDataSample[] dataSampleArray =
				GetObjectMeasurements( dataSamples, fovMeasurements, dataLinkingEnabled, recipe );
			if( dataSampleArray == null || dataSampleArray.Length == 0 )   // there is no data samples found
			{
				Msg.Error( "No labeled data samples are available for regulation tree creation." );
				return false;
			}

			// make sure that there are at least two labeled data samples
			int dataSamplesPerNode = allowOneSamplePerNode ? 1 : 2;
			// The minimum is checked per label, not in total. With the default of 2, labels with 5
			// and 1 samples fail even though there are 6 samples in all.
			if( !validateDataSamplesCount( dataSampleArray, dataSamplesPerNode ) )
			{
				Msg.Error( "Not enough labeled data samples are available for regulation tree creation." );
				return false;
			}

			// create a dataset which contains only the required/used features
			DravoNia.Mining.RTree.Objects.RTreeDataSet dataSet =
				new DravoNia.Mining.RTree.Objects.RTreeDataSet(
				dataSampleArray, fovMeasurements, fovSelMeasurements, recipe.Template.GetLabelNamesWithoutNone() );
			dataSet.DataSetName = recipeName;

			// create the regulation tree based on the instantiated dataset
			DravoNia.Mining.RTree.Objects.RTree.RuleType_e ruleType = 
				DravoNia.Mining.RTree.Objects.RTree.RuleType_e.OverlapAllMinimum;
			DravoNia.Mining.RTree.Objects.RTree.CriteriaType_e criteriaType =
				DravoNia.Mining.RTree.Objects.RTree.CriteriaType_e.CategoryOccurrences;

			// The one-sample setting overrides the caller's minimum per node.
			if( allowOneSamplePerNode )
				minNumSamples = 1;

			// fovs need to be added one by one instead of treated as an ArrayList
			ArrayList fovs = new ArrayList();
			foreach( Field fov in fovList.Fields )
				fovs.Add( fov );

			// The category limit is raised to at least the number of categories in the data, so a
			// smaller requested value never cuts off labels.
			if( maxNumCategories < dataSet.NumCategories )
				maxNumCategories = dataSet.NumCategories;

			// The depth passed on is rtreeMaxDepth; the rule and criteria types are fixed just
			// above.
			DravoNia.Mining.RTree.Objects.RTree tree = new DravoNia.Mining.RTree.Objects.RTree(
				fovs, dataSet,
				ruleType, criteriaType,
				rtreeMaxDepth, maxNumCategories,
				alpha, beta, minNumSamples );

			recipe.Tree = tree;

			return true;
		}

		/// <summary>
		/// Returns a flag per measurement, in the same order. Example: measurements
		/// {'Area','Perimeter','Intensity'} with RTreeMeasurements {'Intensity'} give
		/// {false,false,true}. A null RTreeMeasurements makes the HashSet constructor throw.
		/// </summary>
		private static bool[] getSelectedMeasurements( IRegulationTreeArgs recipe, string[] measurements )
		{
			bool[] selectList = new bool[ measurements.Length ];

			HashSet<string> selectSet = new HashSet<string>( recipe.RTreeMeasurements );

			for( int i = 0; i < selectList.Length; i++ )
			{
				selectList[i] = selectSet.Contains( measurements[i] );
			}

			return selectList;
		}

		/// <summary>
		/// Gives null when data linking is off, so callers treat the FOV as having no features.
		/// </summary>
		private static string[] GetFovMeasurements( Field fov, bool dataLinkingEnabled )
		{
			if( !dataLinkingEnabled )
				return null;

			return FieldData.GetFOVFeatures( fov );
		}

		/// <summary>
		/// Appends the FOV's primary objects to dataSamples, using the FOV's decision label manager
		/// to keep only labeled ones when labeledObjectOnly is set. Returns false when the list is
		/// null, linking is off or the FOV has no objects. A FOV without a decision label manager
		/// returns true with nothing added.
		/// </summary>
		private static bool getFovDataSample( Field fov,
			bool labeledObjectOnly, ref ArrayList dataSamples,
			bool dataLinkingEnabled )
		{
			if( dataSamples == null || !dataLinkingEnabled )
				return false;

			if( fov == null || fov.Objects == null || fov.Objects.Count == 0 )
				return false;

			ObjectLabelManager labelMgr = DataManager.Instance.GetDecisionLabelManager( fov );
			if( labelMgr == null )
				return true;

			foreach( Feature obj in fov.Objects )
			{
				bool isPrimaryObject = (obj.Tags["PrimaryObject"] != null);
				if( isPrimaryObject )
				{
					if( !labeledObjectOnly || labelMgr.GetLabel(obj) != null )
					{
						dataSamples.Add( obj );
					}
				}
			}
			
			return true;
		}

		private static DravoNia.Mining.RTree.Objects.RTreeDataSample[] GetObjectMeasurements(
			ArrayList dataSamples, string[] feats,
			bool dataLinkingEnabled, IRegulationTreeArgs recipe )
		{
			return null;
		}

		/// <summary>
		/// Example with a requirement of 2: labels A, A, B give A=2 and B=1, so the result is
		/// false. An empty array has no labels that can fail, so it gives true.
		/// </summary>
		private static bool validateDataSamplesCount(
			DravoNia.Mining.RTree.Objects.RTreeDataSample[] dataSamples,
			int requiredSamplesPerNode )
		{
			// Counts samples per label. Labels with no samples are absent and so are never
			// checked.
			Hashtable htSamples = new Hashtable();
			foreach( DravoNia.Mining.RTree.Objects.RTreeDataSample sample in dataSamples )
			{
				int count = 0;
				if( htSamples.Contains( sample.Label ) )
				{
					count = (int)htSamples[sample.Label];
					htSamples.Remove( sample.Label );
				}

				count++;

				htSamples.Add( sample.Label, count );
			}

			foreach( int count in htSamples.Values )
			{
				if( count < requiredSamplesPerNode )
					return false;
			}

			return true;
		}

		/// <summary>
		/// Rebuilds recipe.Tree from the current FOVs while keeping samples that have no FOV. The
		/// existing tree must be set, since its training set, depth, alpha and weighting factors
		/// are reused; beta, maxNumCategories and minNumSamples come from the arguments. When the
		/// tree already holds FOV-less samples, missing FOV samples or features are not errors.
		/// </summary>
		public static bool UpdateRegulationTree( IRegulationTreeArgs recipe, FieldList fList,
			bool dataLinkingEnabled,
			int maxTreeDepth = 0, int maxNumCategories = 0, int minNumSamples = 0, double alpha = 0, double beta = 0 )
		{
			bool labeledObjectOnly = true;
			ArrayList dataSamples = new ArrayList();
			string recipeName = String.Empty;
			string[] fovMeasurements = null;

			// A tree that already holds samples without a FOV may be updated even when the current
			// FOVs give no new samples or features.
			bool hasObjsWithoutFov = (recipe.Tree != null && recipe.Tree.ContainsObjsWithoutFov);

			foreach( Field field in fList.Fields )
			{
				getFovDataSample( field, labeledObjectOnly, ref dataSamples, dataLinkingEnabled );
			}
			if( !hasObjsWithoutFov )
			{
				if( dataSamples == null || dataSamples.Count == 0 )
				{
					Msg.Error( "No labeled data samples for the regulation tree creation." );
					return false;
				}
			}
			for( int i = 0; i < fList.Fields.Count; i++ )
			{
				fovMeasurements = GetFovMeasurements( fList.Fields[i], dataLinkingEnabled );
				if( fovMeasurements != null && fovMeasurements.Length > 0 )
					break;
			}

			if( !hasObjsWithoutFov )
			{
				if( fovMeasurements == null || fovMeasurements.Length == 0 )
				{
					Msg.Error( "No features are available for regulation tree creation." );
					return false;
				}
			}
			// This line is reached with no FOV features only when the tree holds FOV-less samples;
			// the old training feature names are then reused.
			if( fovMeasurements == null || fovMeasurements.Length == 0 )
				fovMeasurements = recipe.Tree.TrainingDataSet.GetFeatureNames();
			bool[] fovSelMeasurements = getSelectedMeasurements( recipe, fovMeasurements );
			
			DravoNia.Mining.RTree.Objects.RTreeDataSample[] dataSampleArray =
				GetObjectMeasurements( dataSamples, fovMeasurements, dataLinkingEnabled, recipe );

			if( !hasObjsWithoutFov )
			{
				if( dataSampleArray == null || dataSampleArray.Length == 0 )   // there is no data samples found
				{
					Msg.Error( "No labeled data samples are available for regulation tree creation." );
					return false;
				}
			}

			// FOV-based samples are cleared and then re-added, so samples without a FOV stay in
			// the training set and FOV data is not counted twice.
			recipe.Tree.ResetDataSamplesWithFovs();
			recipe.Tree.AddDataSamplesToTrainingSet( dataSampleArray );

			// Training data after the reset and the add, FOV-less samples included. This whole set
			// is validated and then used for the new tree.
			DravoNia.Mining.RTree.Objects.RTreeDataSample[] dataSamplesAll =
				recipe.Tree.TrainingDataSet.SampleDataList.ToArray( typeof( DravoNia.Mining.RTree.Objects.RTreeDataSample ) )
				as DravoNia.Mining.RTree.Objects.RTreeDataSample[];

			// make sure that there are at leas two labeled data samples
			int dataSamplesPerNode = recipe.AllowOneSamplePerNode ? 1 : 2;
			// As in CreateRegulationTree, the minimum applies to each label's own count.
			if( !validateDataSamplesCount( dataSamplesAll, dataSamplesPerNode ) )
			{
				Msg.Error( "Not enough labeled data samples are available for regulation tree creation." );
				return false;
			}

			DravoNia.Mining.RTree.Objects.RTreeDataSet dataSet =
				new DravoNia.Mining.RTree.Objects.RTreeDataSet(
				dataSamplesAll, fovMeasurements, fovSelMeasurements,
				recipe.Template.GetLabelNamesWithoutNone() );
			dataSet.DataSetName = recipeName;

			// create the regulation tree based on the instantiated dataset
			DravoNia.Mining.RTree.Objects.RTree.RuleType_e ruleType =
				DravoNia.Mining.RTree.Objects.RTree.RuleType_e.OverlapAllMinimum;
			DravoNia.Mining.RTree.Objects.RTree.CriteriaType_e criteriaType =
				DravoNia.Mining.RTree.Objects.RTree.CriteriaType_e.CategoryOccurrences;

			// fovs need to be added one by one instead of treated as an ArrayList
			ArrayList fovs = new ArrayList();
			foreach( Field fov in fList.Fields )
				fovs.Add( fov );

			// Example: a requested limit of 0, the default, with 4 categories in the data becomes
			// 4.
			if( maxNumCategories < dataSet.NumCategories )
				maxNumCategories = dataSet.NumCategories;

			DravoNia.Mining.RTree.Objects.RTree tree = new DravoNia.Mining.RTree.Objects.RTree(
				fovs, dataSet,
				ruleType, criteriaType,
				recipe.Tree.MaxDepth, maxNumCategories,
				recipe.Tree.Alpha, beta,
				minNumSamples, recipe.Tree.ApplyWeightingFactors, recipe.Tree.WeightingFactors );

			recipe.Tree = tree;
			return true;
		}

		/// <summary>
		/// True as soon as one primary object in the FOV has a decision label. False for a null or
		/// empty FOV, or for one without a decision label manager.
		/// </summary>
		public bool CheckFovForDataSamples( Field fov )
		{
			if( fov == null || fov.Objects == null || fov.Objects.Count == 0 )
				return false;

			ObjectLabelManager labelMgr = DataManager.Instance.GetDecisionLabelManager( fov );
			bool hasLabel = false;
			if( labelMgr != null )
			{
				foreach( Feature obj in fov.Objects )
				{
					if( obj.Tags["PrimaryObject"] != null
						&& labelMgr.GetLabel(obj) != null )
					{
						hasLabel = true;
						break;
					}
				}
			}

			if( !hasLabel )
				return false;

			return true;
		}

		public void OnApplyRegulationTree()
		{
			ApplyRTree();
		}

		/// <summary>
		/// Updates the active decision frame's tree from its FOVs, then applies it over the whole
		/// time range so the labels shown match the new tree. Subsets are used only to copy labels
		/// back: each object in a subset is assigned the template label with the subset's name
		/// through its field's label manager, and the subsets themselves are not imported.
		/// </summary>
		public void OnUpdateRegulationTree()
		{
			if( MainForm.Instance.ActiveMdiChild as RecognitionFrame is MiningRecipeFrame )
			{
				MiningRecipeFrame theFrame = MainForm.Instance.ActiveMdiChild as MiningRecipeFrame;
				theFrame.UpdateRegulationTree( theFrame.FList, theFrame.MaxDecisionTreeDepth, allowMeasurementSelection );

				// Apply the updated tree immediate so that user can see the
				// current state of the model.
				if( theFrame.Model is DecisionRecipe )
				{
					DecisionRecipe recipe = theFrame.Model as DecisionRecipe;
					
					ArrayList subsets = new ArrayList();

					ArrayList fovs = new ArrayList();
					foreach( Field fov in theFrame.FList.Fields )
						fovs.Add( fov );

					// Subsets are requested only when the recipe makes subsets and does not delete
					// objects. Without them, no labels are reassigned.
					ApplyRegulationTree( recipe, fovs, ref subsets, recipe.MakeSubsets && !recipe.DeleteObjects, recipe.MakeLabeledMask, ZTRange.Infinite, new DummyJobController() );

					foreach( Subset set in subsets )
					{
						ObjectLabel label = recipe.Template.GetLabelByName( set.Name );
						foreach( Feature obj in set.Objects )
						{
							ObjectLabelManager labelMgr = DataManager.Instance.GetLabelManager( obj.Field );
							if( labelMgr != null )
							{
								DataManager.Instance.GetLabelManager( obj.Field ).Assign( obj, label );
							}
						}
					}

					theFrame.InitObjects();
				}
			}
		}

		/// <summary>
		/// Wizard form of the update. Returns false when there is no decision frame, the update
		/// fails or the model is not a decision recipe. Otherwise it re-applies the tree to every
		/// FOV of the frame and copies labels back from the resulting subsets.
		/// </summary>
		public bool DecisionWizard_OnUpdateRegulationTree( int maxTreeDepth )
		{
			if( !( MainForm.Instance.ActiveMdiChild is MiningRecipeFrame ) )
				return false;
			
			MiningRecipeFrame theFrame = MainForm.Instance.ActiveMdiChild as MiningRecipeFrame;

			if (! theFrame.UpdateRegulationTree( theFrame.FList, maxTreeDepth, allowMeasurementSelection ) )
				return false;

			// the following codes are added to reapply to all FOVs
			if (! (theFrame.Model is DecisionRecipe) )
				return false;

			DecisionRecipe decisionRecipe = theFrame.Model as DecisionRecipe;
			// DeleteObjects is held off while the tree is re-applied so objects are relabeled
			// rather than deleted; the saved value is put back at the end.
			bool saveDeleteObjectFlag = decisionRecipe.DeleteObjects;
			decisionRecipe.DeleteObjects = false;

			ArrayList subsets = new ArrayList();

			ArrayList fovs = new ArrayList();
			foreach (Field fov in theFrame.FList.Fields)
				fovs.Add(fov);

			ApplyRegulationTree(decisionRecipe, fovs, ref subsets, decisionRecipe.MakeSubsets && !decisionRecipe.DeleteObjects, decisionRecipe.MakeLabeledMask, ZTRange.Infinite, new DummyJobController());

			foreach (Subset set in subsets)
			{
				ObjectLabel label = decisionRecipe.Template.GetLabelByName( set.Name ); 
				foreach (Feature obj in set.Objects)
				{
					ObjectLabelManager labelMgr = DataManager.Instance.GetLabelManager( obj.Field );
					if (labelMgr != null) 
					{
						DataManager.Instance.GetLabelManager( obj.Field ).Assign( obj, label );
					}
				}
			}
			theFrame.InitObjects();
			
			decisionRecipe.DeleteObjects = saveDeleteObjectFlag;

			return true;
		}

		public void DecisionWizard_OnUpdateRegulationTree(
			int maxTreeDepth,
			int maxNumCategories,
			int minNumSamples,
			double alpha,
			double beta)
		{
			if( !( MainForm.Instance.ActiveMdiChild is MiningRecipeFrame ) )
				return;
		}

		/// <summary>
		/// Shows the feature selection dialog with every measurement checked and returns the ones
		/// left checked, in the original order. The dialog result is not read, so the selection is
		/// taken however the dialog was closed.
		/// </summary>
		public string[] filterMeasurements( string[] measurements )
		{
			bool[] flags = new bool[measurements.Length];
			for( int i = 0; i < flags.Length; i++ )
				flags[i] = true;

			List<string> goodList = new List<string>();
			using( FeatureSelectionForm formFeatures = new FeatureSelectionForm( measurements, flags ) )
			{
				formFeatures.ShowDialog();

				Dictionary<string,bool> selList = formFeatures.GetSelectedMeasurements();
				for( int i = 0; i < measurements.Length; i++ )
				{
					// Every measurement must be a key in the dialog's result, or the lookup
					// throws.
					if( selList[measurements[i]] ) goodList.Add( measurements[i] );
				}
				return goodList.ToArray();
			}
		}

		/// <summary>
		/// This command and the node commands after it act on the active decision frame's tree, and
		/// they do nothing when another window is active.
		/// </summary>
		public void OnDisplayTree()
		{
			MiningRecipeFrame frame = MainForm.Instance.ActiveMdiChild as MiningRecipeFrame;
			if( frame == null ) return;
			frame.DisplayTree();
		}

		public void OnAutoPrune()
		{
			MiningRecipeFrame frame = MainForm.Instance.ActiveMdiChild as MiningRecipeFrame;
			if( frame == null ) return;
			frame.AutoPrune();
		}

		public void OnRemovePrunedNodes()
		{
			MiningRecipeFrame frame = MainForm.Instance.ActiveMdiChild as MiningRecipeFrame;
			if( frame == null ) return;
			frame.RemovePrunedNodes();
		}

		public void OnRecoverPrunedNodes()
		{
			MiningRecipeFrame frame = MainForm.Instance.ActiveMdiChild as MiningRecipeFrame;
			if( frame == null ) return;
			frame.RecoverAllNodes();
		}

		public void OnChangeNodeLabel()
		{
			MiningRecipeFrame frame = MainForm.Instance.ActiveMdiChild as MiningRecipeFrame;
			if( frame == null ) return;
			frame.ChangeNodeCategory();
		}

		public void OnPruneChildNodes()
		{
			MiningRecipeFrame frame = MainForm.Instance.ActiveMdiChild as MiningRecipeFrame;
			if( frame == null ) return;
			frame.PruneChildNodes();
		}

		public void OnRecoverChildNodes()
		{
			MiningRecipeFrame frame = MainForm.Instance.ActiveMdiChild as MiningRecipeFrame;
			if( frame == null ) return;
			frame.RecoverChildNodes();
		}

		public void OnRecoverAllSubNodes()
		{
			MiningRecipeFrame frame = MainForm.Instance.ActiveMdiChild as MiningRecipeFrame;
			if( frame == null ) return;
			frame.RecoverAllSubNodes();
		}

		// display parameter inputs box when popup starts
		public override void OnPopupContainerLoad( BaseItem item )
		{
			ButtonItem popupButton = item as ButtonItem;
			if( popupButton == null ) return;

			Control popup = null;

			string itemName = ToolBarAndMenuManager.Instance.GetItemBaseName( popupButton.Name );

			// Only the decision-recipe creation and tree update items get a parameter popup. Any
			// other item leaves the container unchanged.
			if( itemName == "CreateDecisionRecipe" ||
				itemName == "UpdateRegulationTree" )
			{
                // The first control built sets the depth range to 2 through 20, with ticks every 3
                // and a start value of 7. Later popups copy only its range and tick spacing.
                if( rtreeParameterControl == null )
                {
                    rtreeParameterControl = new RTreeParameterControl();
                    if( rtreeParameterControl != null )
                    {
						SingleComboTrackBar maxDepthTrackBar = rtreeParameterControl.MaxTreeDepthTrackBar;
						if( maxDepthTrackBar != null )
						{
							maxDepthTrackBar.Minimum = 2;
							maxDepthTrackBar.Maximum = 20;
						  	maxDepthTrackBar.TickFrequency = 3;
                            maxDepthTrackBar.Value = 7;
						}
                    }
                }

				// A new control is built for each popup and becomes the shared one, so later
				// events read the control shown most recently; the track bar range is copied from
				// the first control (2..20).
				RTreeParameterControl toolBarRTreeParameterControl = new RTreeParameterControl();
				int maxDepthValue;

				SingleComboTrackBar toolsBarTrackBar = toolBarRTreeParameterControl.MaxTreeDepthTrackBar;
				SingleComboTrackBar parameterTrackBar = rtreeParameterControl.MaxTreeDepthTrackBar;
				toolsBarTrackBar.Maximum = parameterTrackBar.Maximum;
				toolsBarTrackBar.Minimum = parameterTrackBar.Minimum;
				toolsBarTrackBar.TickFrequency = parameterTrackBar.TickFrequency;

				// The popup's check boxes start from the module's current flags.
				toolBarRTreeParameterControl.AllowMeasurementSelection = allowMeasurementSelection;
				toolBarRTreeParameterControl.AllowOneSamplePerNode = allowOneSamplePerNode;
				rtreeParameterControl = toolBarRTreeParameterControl;

                RecognitionFrame theFrame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
                if( theFrame != null )
                {
                    toolsBarTrackBar.Enabled = true;
					// Handlers are attached only when a recognition frame is active, since depth
					// changes are written to that frame.
					toolsBarTrackBar.ValueChanged += rtreeMaxDepthTrackBar_ValueChanged;

					// The slider shows the active frame's current depth. Handlers are attached to
					// the new control on every load.
					maxDepthValue = theFrame.MaxDecisionTreeDepth;
					toolsBarTrackBar.Value = maxDepthValue;

			        rtreeParameterControl.AllowMeasurementSelectionCheckbox.CheckedChanged += allowMeasSelectionCheckbox_CheckedChanged;
			        rtreeParameterControl.AllowOneSamplePerNodeCheckBox.CheckedChanged += allowOneSamplePerNodeCheckBox_CheckedChanged;
                }
                else
                {
                    // With no recognition frame active, the depth slider is disabled and no
                    // handlers are attached, so check box changes in this popup do not reach the
                    // module flags.
                    toolsBarTrackBar.Enabled = false;
                }
				popup = toolBarRTreeParameterControl;
			}

			if( popup == null )
				return;

			// The control is placed at the container's client origin, and the container is sized
			// to fit it.
			PopupContainerControl popupContainer = popupButton.PopupContainerControl;

			popupContainer.Controls.Add( popup );

			popup.Location = popupContainer.ClientRectangle.Location;
			popupContainer.ClientSize = popup.Size;
		}

		/// <summary>
		/// Collects the names of every registered RTree object through om. A failing lookup, or no
		/// trees at all, gives null.
		/// </summary>
		private string[] getRTreeNames()
		{
			IModel[] objs = null;
			try
			{
				objs = (IModel[])om.GetObjects( typeof( DravoNia.Mining.RTree.Objects.RTree ) );
			}
			catch
			{
				return null;
			}
			if( objs == null || objs.Length == 0 )
			{
				return null;
			}
			string[] treeNames = new string[objs.Length];
			int index = 0;
			foreach( IModel obj in objs )
			{
				DravoNia.Mining.RTree.Objects.RTree rtree = (DravoNia.Mining.RTree.Objects.RTree)obj;
				treeNames[index] = rtree.Name;
				index++;
			}
			return treeNames;
		}

		/// <summary>
		/// Clears selDataObjs and refills it with the explorer's selected Fields, or with Subsets
		/// when isFOV is false, then returns their names in the same order. Returns null when the
		/// list is null, nothing is selected or nothing matches.
		/// </summary>
		private string[] getSelectedDataObjects( ref ArrayList selDataObjs, bool isFOV )
		{
			if( selDataObjs == null )
				return null;

			selDataObjs.Clear();
			IModel[] selObjs = MainForm.Instance.SVCellObjectExplorer.SelectedObjects;
			if( selObjs == null )
				return null;

			foreach( IModel obj in selObjs )
			{
				if( isFOV )
				{
					if( obj is Field )
						selDataObjs.Add( obj );
				}
				else if( !isFOV )
				{
					if( obj is Subset )
						selDataObjs.Add( obj );
				}
			}

			if( selDataObjs.Count <= 0 )
				return null;

			string[] dataObjNames = new string[selDataObjs.Count];
			int index = 0;
			foreach( IModel obj in selDataObjs )
			{
				dataObjNames[index] = obj.Name;
				index++;
			}

			return dataObjNames;
		}

		/// <summary>
		/// Adds the FOV's primary objects that fall in the recipe's time range. Example: BaseSpan
		/// 100 with a range of T 10 to 50 every 5 keeps objects at T 10, 15, ..., 50, plus any
		/// fixed-T objects. Returns false only for null or empty inputs; a FOV with no matching
		/// objects still returns true.
		/// </summary>
		private static bool GetDataSampleFromFOV( Field fov, ZTRange recipeTRange, ref List<Feature> dataSamples )
		{
			if( dataSamples == null || fov == null || fov.Objects == null || fov.Objects.Count == 0 )
				return false;

			int tMin = 0;
			// By default the range spans every frame of the FOV; a finite recipe range can only
			// narrow it, never widen it.
			int tMax = fov.BaseSpan - 1;

			int tInterval = 1;
			if( recipeTRange != null && !recipeTRange.T.IsInfinite )
			{
				tMin = Math.Max( tMin, recipeTRange.T.Min );
				tMax = Math.Min( tMax, recipeTRange.T.Max );
				tInterval = recipeTRange.T.Interval;
			}

			foreach( Feature obj in fov.Objects )
			{
				if( obj.Tags["PrimaryObject"] != null )
				{
					// A null or infinite time range takes every primary object without looking at
					// T.
					if( recipeTRange == null || recipeTRange.T == Range.Infinite )
					{
						dataSamples.Add( obj );
					}
					else if( (obj.Location.T >= tMin && obj.Location.T <= tMax &&
						(obj.Location.T - tMin) % tInterval == 0) || obj.IsFixedT )
					{
						dataSamples.Add( obj );
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Turns objects into tree samples holding the values of the named features. The output has
		/// one sample per input object, in the same order, which callers rely on to pair samples
		/// with objects or track points.
		/// </summary>
		private static DravoNia.Mining.RTree.Objects.RTreeDataSample[] GetObjectMeasurements(
			List<Feature> dataSamples, string[] feats )
		{
			if( dataSamples == null )
				return null;

			if( feats.Length <= 0 )
			{
				Msg.Error( "No data sample features are available." );
				return null;
			}

			// Blank feature names are skipped when values are read, but they keep their slots in
			// the sample vector.
			ArrayList useFeats = new ArrayList();
			ArrayList useIndices = new ArrayList();
			for( int i = 0; i < feats.Length; i++ )
			{
				if( !feats[i].Equals( String.Empty ) )
				{
					useFeats.Add( feats[i] );
					useIndices.Add( i );
				}
			}
			if( useFeats.Count == 0 )
				return null;

			string[] usedFeats = (string[])useFeats.ToArray( typeof( string ) );
			int[] usedIndices = (int[])useIndices.ToArray( typeof( int ) );

			DravoNia.Mining.RTree.Objects.RTreeDataSample[] dataSamplesArray = new DravoNia.Mining.RTree.Objects.RTreeDataSample[dataSamples.Count];
			// Any exception while values are read or samples are built discards the whole result
			// and returns null.
			try
			{
				for( int i = 0; i < dataSamples.Count; i++ )
				{
					Feature dataSample = dataSamples[i] as Feature;
					double[] sampleValues = DataManager.Instance.GetValues( usedFeats, dataSample );
					bool hasMeasVal = false;
					for( int j = 0; j < sampleValues.Length; j++ )
					{
						// -1 counts as a missing measurement. If every used value is -1 for any
						// one sample, the whole array is rejected, not just that sample.
						if( sampleValues[j] != -1 )
							hasMeasVal = true;
					}
					if( !hasMeasVal )
						return null;

					ObjectLabelManager labelMgr = DataManager.Instance.GetLabelManager( dataSample.Field );
					ObjectLabel label = (labelMgr == null) ? null : labelMgr.GetLabel( dataSample );
					// Values go back to their original feature positions, and blank feature names
					// keep 0. For feats {"A","","B"}, A goes to slot 0, slot 1 stays 0, and B goes
					// to slot 2.
					double[] fullLevelValues = new double[feats.Length];
					for( int j = 0; j < usedIndices.Length; j++ )
					{
						fullLevelValues[usedIndices[j]] = sampleValues[j];
					}

					// Unlabeled samples get index 0 and an empty name. The FOV GUID comes from
					// "DecisionFovOrigID" when it is present, so a sample from a cloned FOV keeps
					// the ID of its source FOV.
					dataSamplesArray[i] = new DravoNia.Mining.RTree.Objects.RTreeDataSample(
						fullLevelValues,
						(labelMgr == null || labelMgr.LabelTmpl == null || label == null) ? 0 :
						labelMgr.LabelTmpl.GetLabelIndex( label.Name ),
						(label == null) ? "" : label.Name,
						1.0,
						dataSample.ID,
						dataSample.GetUnitBounds(),
						dataSample.Field.Name,
						dataSample.Field.Tags.Contains( "DecisionFovOrigID" ) ? new Guid( (string)dataSample.Field.Tags["DecisionFovOrigID"] ) : new Guid( dataSample.Field.ID.ToString() ) );
				}
			}
			catch
			{
				return null;
			}
			return dataSamplesArray;
		}

		/// <summary>
		/// Builds samples in the same way as GetObjectMeasurements, for trajectory heads. Values
		/// are read on each head for names that the caller checks against the FOV's trajectory
		/// measurements.
		/// </summary>
		private static DravoNia.Mining.RTree.Objects.RTreeDataSample[] GetTrajectorytMeasurements(
			List<Feature> dataSamples, string[] feats )
		{
			if( dataSamples == null )
				return null;

			if( feats.Length <= 0 )
			{
				Msg.Error( "No data sample features are available." );
				return null;
			}

			ArrayList useFeats = new ArrayList();
			ArrayList useIndices = new ArrayList();
			for( int i = 0; i < feats.Length; i++ )
			{
				if( !feats[i].Equals( String.Empty ) )
				{
					useFeats.Add( feats[i] );
					useIndices.Add( i );
				}
			}
			if( useFeats.Count == 0 )
				return null;

			string[] usedFeats = (string[])useFeats.ToArray( typeof( string ) );
			int[] usedIndices = (int[])useIndices.ToArray( typeof( int ) );

			DravoNia.Mining.RTree.Objects.RTreeDataSample[] dataSamplesArray = new DravoNia.Mining.RTree.Objects.RTreeDataSample[dataSamples.Count];
			try
			{
				for( int i = 0; i < dataSamples.Count; i++ )
				{
					Feature dataSample = dataSamples[i] as Feature;
					double[] sampleValues = DataManager.Instance.GetValues( usedFeats, dataSample );
					bool hasMeasVal = false;
					for( int j = 0; j < sampleValues.Length; j++ )
					{
						if( sampleValues[j] != -1 )
							hasMeasVal = true;
					}
					if( !hasMeasVal )
						return null;

					ObjectLabelManager labelMgr = DataManager.Instance.GetLabelManager( dataSample.Field );
					ObjectLabel label = (labelMgr == null) ? null : labelMgr.GetLabel( dataSample );
					double[] fullLevelValues = new double[feats.Length];
					for( int j = 0; j < usedIndices.Length; j++ )
					{
						fullLevelValues[usedIndices[j]] = sampleValues[j];
					}

					dataSamplesArray[i] = new DravoNia.Mining.RTree.Objects.RTreeDataSample(
						fullLevelValues,
						(labelMgr == null || labelMgr.LabelTmpl == null || label == null) ? 0 :
						labelMgr.LabelTmpl.GetLabelIndex( label.Name ),
						(label == null) ? "" : label.Name,
						1.0,
						dataSample.ID,
						dataSample.GetUnitBounds(),
						dataSample.Field.Name,
						dataSample.Field.Tags.Contains( "DecisionFovOrigID" ) ? new Guid( (string)dataSample.Field.Tags["DecisionFovOrigID"] ) : new Guid( dataSample.Field.ID.ToString() ) );
				}
			}
			catch
			{
				return null;
			}
			return dataSamplesArray;
		}

		// assuming all the lists have the same lengths
		private static DravoNia.Mining.RTree.Objects.RTreeDataSample[] GetEventFrameTrackPoinMeasurements(
			List<Feature> dataSamples, string[] feats, MeasurementType[] measType, DecisionRecipe recipe )
		{
			if( dataSamples == null )
				return null;

			if( feats.Length <= 0 )
			{
				Msg.Error( "No data sample features are available." );
				return null;
			}

			ArrayList useFeats = new ArrayList();
			ArrayList useIndices = new ArrayList();
			int iFrameIndex = -1;
			for( int i = 0; i < feats.Length; i++ )
			{
				if( !feats[i].Equals( String.Empty ) && measType[i] == MeasurementType.TrackPoint )
				{
					useFeats.Add( feats[i] );
					useIndices.Add( i );
				}
				if( measType[i] == MeasurementType.FirstFrame )
				{
					iFrameIndex = i;
				}
			}
			if( useFeats.Count == 0 )
				return null;

			string[] usedFeats = (string[])useFeats.ToArray( typeof( string ) );
			int[] usedIndices = (int[])useIndices.ToArray( typeof( int ) );

			DravoNia.Mining.RTree.Objects.RTreeDataSample[] dataSamplesArray = new DravoNia.Mining.RTree.Objects.RTreeDataSample[dataSamples.Count];
			try
			{
				for( int i = 0; i < dataSamples.Count; i++ )
				{
					Feature dataSample = dataSamples[i] as Feature;
					// The event index is the last frame in the series whose value equals the
					// recipe's event value; measurements are read at that offset from the
					// trajectory's first frame. A track that never reaches the event value has
					// no event frame, so its measurements are missing (-1).
					double[] eventSeries = DataManager.Instance.GetSeries(
						recipe.EventFrameMeasurementName, dataSample );
					int eventIndex = -1;
					for( int j = 0; j < eventSeries.Length; j++ )
					{
						if( eventSeries[j] == recipe.EventFrameMeasurementValue )
							eventIndex = j;
					}

					double[] sampleValues = new double[usedFeats.Length];
					int sampleID = DataManager.Instance.GetSampleID( dataSample );
					int firsFrame = dataSample.TrajectoryHead.T;
					for( int j = 0; j < usedFeats.Length; j++ )
					{
						// Example: an event series {0,1,1,0} with an event value of 1 gives index
						// 2, and a head at T=5 then reads every feature at frame 7.
						sampleValues[j] = ( eventIndex < 0 ) ? -1 : DataManager.Instance.GetValueAt(
							usedFeats[j], sampleID, 0, eventIndex + firsFrame );
					}
					bool hasMeasVal = false;
					for( int j = 0; j < sampleValues.Length; j++ )
					{
						if( sampleValues[j] != -1 )
							hasMeasVal = true;
					}
					if( !hasMeasVal )
						return null;

					ObjectLabelManager labelMgr = DataManager.Instance.GetLabelManager( dataSample.Field );
					ObjectLabel label = (labelMgr == null) ? null : labelMgr.GetLabel( dataSample );
					double[] fullLevelValues = new double[feats.Length];
					for( int j = 0; j < usedIndices.Length; j++ )
					{
						fullLevelValues[usedIndices[j]] = sampleValues[j];
					}
					// The first-frame measurement is filled with the track head's T rather than
					// read from a series.
					if( iFrameIndex >= 0 )
					{
						fullLevelValues[iFrameIndex] = dataSample.TrajectoryHead.T;
					}

					dataSamplesArray[i] = new DravoNia.Mining.RTree.Objects.RTreeDataSample(
						fullLevelValues,
						(labelMgr == null || labelMgr.LabelTmpl == null || label == null) ? 0 :
						labelMgr.LabelTmpl.GetLabelIndex( label.Name ),
						(label == null) ? "" : label.Name,
						1.0,
						dataSample.ID,
						dataSample.GetUnitBounds(),
						dataSample.Field.Name,
						dataSample.Field.Tags.Contains( "DecisionFovOrigID" ) ? new Guid( (string)dataSample.Field.Tags["DecisionFovOrigID"] ) : new Guid( dataSample.Field.ID.ToString() ) );
				}
			}
			catch
			{
				return null;
			}
			return dataSamplesArray;
		}

		/// <summary>
		/// Applies the active decision frame's own tree and redraws the frame; nothing happens for
		/// other windows.
		/// </summary>
		private void ApplyRTree()
		{
			MiningRecipeFrame frame = MainForm.Instance.ActiveMdiChild as MiningRecipeFrame;
			if( frame == null ) return;

			frame.ApplyRegulationTree();
			frame.Refresh();
		}

		/// <summary>
		/// Checks the inputs, settles the target type, drops FOVs that have nothing to classify and
		/// sends the rest to the object, track-point or trajectory routine. Every FOV must have the
		/// same features as the first FOV for that target. A null recipe or list throws, an empty
		/// list returns true, and a first item that is not a Field throws.
		/// </summary>
		private static bool ApplyRegulationTree( DecisionRecipe recipe,
			ArrayList selFOVs, ref ArrayList classfiedSubsets,
			bool MakeSubsets, bool MakeLabeledMask, ZTRange recipeRange, IJobController controller )
		{
			if( recipe == null )
				throw new ArgumentNullException( "recipe" );

			if( selFOVs == null )
				throw new ArgumentNullException( "selFOVs" );

			if( selFOVs.Count == 0 )
				return true;

			if( !(selFOVs[0] is Field) )
				throw new ApplicationException( "Please select the FOV(s) to be processed." );

			// A trajectory FOV first in the list forces the recipe's target type to Trajectory;
			// this changes the recipe itself and lasts beyond this call.
			if( (selFOVs[0] as Field).HasTrajectories )
			{
				recipe.TargetType = LabelingType.Trajectory;
			}

			// Target type order: the recipe's own type when it is known, else track points for a
			// trajectory FOV, else objects.
			LabelingType applyTargetType = LabelingType.Object;
			if( recipe.TargetType != LabelingType.Unknown )
			{
				applyTargetType = recipe.TargetType;
			}
			else
			{
				if( (selFOVs[0] as Field).HasTrajectories )
				{
					applyTargetType = LabelingType.TrackPoint;
				}
			}

			// fovs stays the full list unless some FOVs were filtered out. In that case it becomes
			// only the ones with something to classify.
			ArrayList fovs = selFOVs;
			ArrayList checkedFovs = new ArrayList();
			foreach( Field fov in selFOVs )
			{
				if( applyTargetType == LabelingType.Object )
				{
					if( fov.Objects.Count > 0 )
						checkedFovs.Add( fov );
				}
				else
				{
					if( fov.HasTrajectories )
						checkedFovs.Add( fov );
				}
			}

			if( checkedFovs.Count == 0 )
			{
				if( applyTargetType == LabelingType.Object )
				{
					Msg.Warning( "None of the selected FOVs contain objects." );
				}
				else
				{
					Msg.Warning( "None of the selected FOVs contain trajectories." );
				}
			}

			// The warning text lists the FOVs without objects, and the run then goes on with the
			// remaining ones.
			if( checkedFovs.Count != selFOVs.Count )
			{
				String msg = "Found FOV(s) without objects:\n\n";
				if( applyTargetType != LabelingType.Object )
				{
					msg = "Found FOV(s) without trajectories:\n\n";
				}
				int i = 1;
				foreach( Field fov in selFOVs )
				{
					// The list of empty FOVs tests object counts even for trajectory targets, so
					// it may list different FOVs than the ones that were filtered out.
					if( fov.Objects.Count == 0 )
					{
						msg += String.Format( "   ({0}) {1}\n", i, fov.Name );
						i++;
					}
				}
				msg += "\n\nWould you like to continue?";
				Msg.Warning( msg );
				fovs = checkedFovs;
			}

			bool result = true;

			// With nothing left to classify, masks can still be written; with no samples every
			// listed frame is only filled.
			if( fovs.Count == 0 && recipe.MakeLabeledMask )
			{
				result = CreateClassificationMasks( selFOVs, recipe, new DravoNia.Mining.RTree.Objects.RTreeDataSample[0], recipeRange );
				return result;
			}

			// check if all the FOVs have the same available features
			LabelingType featureType = applyTargetType;
			// Event-frame trajectory recipes are checked against track-point features, since that
			// is what they measure.
			if( applyTargetType == LabelingType.Trajectory && !string.IsNullOrEmpty( recipe.EventFrameMeasurementName ) )
			{
				// the decision recipe was created for event frame trackpoints
				featureType = LabelingType.TrackPoint;
			}
			if( fovs.Count > 0 )
			{
				if( !checkAvailableFeatures( fovs, featureType ) )
					return false;
			}

			if( applyTargetType == LabelingType.Object )
			{
				result = ApplyRTreeOnObjects( fovs, recipe, ref classfiedSubsets, MakeSubsets, MakeLabeledMask, controller, recipeRange );
			}
			else if( applyTargetType == LabelingType.TrackPoint )
			{
				result = ApplyRTreeOnTrackPoints( fovs, recipe, ref classfiedSubsets, MakeSubsets, controller );
			}
			else if( applyTargetType == LabelingType.Trajectory )
			{
				result = ApplyRTreeOnTrajectories( fovs, recipe, ref classfiedSubsets, MakeSubsets, controller );
			}

			return result;
		}

		/// <summary>
		/// Decision recipes built on a regulation tree take the tree path; every other classifier
		/// type goes to the machine-learning path.
		/// </summary>
		private static bool ApplyRTreeOnObjects( ArrayList selFOVs, DecisionRecipe recipe,
			ref ArrayList classfiedSubsets, bool makeSubset, bool makeLabeledMask, IJobController controller, ZTRange recipeTRange )
		{
			if (recipe.ClassifierType == ClassifierType.RTree)
			{
				return applyRTree(selFOVs, recipe, ref classfiedSubsets, makeSubset, makeLabeledMask, controller, recipeTRange);
			}
			else
			{
				return applyMLClassifier(selFOVs, recipe, ref classfiedSubsets, makeSubset, makeLabeledMask, controller, recipeTRange);
			}
		}

		/// <summary>
		/// Classifies primary objects with the recipe's tree in three progress steps: collect the
		/// samples in range from every FOV, confirm the first FOV has each required feature, then
		/// measure, classify, and build masks and subsets. A null recipe, tree or list throws, and
		/// an empty list returns true.
		/// </summary>
		private static bool applyRTree(ArrayList selFOVs, DecisionRecipe recipe, ref ArrayList classfiedSubsets, bool makeSubset, bool makeLabeledMask,
			IJobController controller, ZTRange recipeTRange)
		{
			if( recipe == null )
				throw new ArgumentNullException( "recipe" );

			if( recipe.Tree == null )
				throw new ArgumentNullException( "recipe.Tree" );

			if( selFOVs == null )
				throw new ArgumentNullException( "selFOVs" );

			if( selFOVs.Count == 0 )
				return true;

			// A null range is treated as unlimited for sample collection and masks.
			if (recipeTRange == null)
			{
				recipeTRange = ZTRange.Infinite;
			}

			DravoNia.Mining.RTree.Objects.RTree tree = recipe.Tree;
			int numOfFovObjs = 0;
			int i = 0;

			List<Feature> dataSamples;
			using( IJob job = controller.StartNestedJob( 3 * 1.0, "Applying tree..." ) )
			{
				dataSamples = new List<Feature>();
				using( IJob subjob = controller.StartNestedJob( selFOVs.Count ) )
				{
					foreach( IModel obj in selFOVs )
					{
						Field fov = (Field)obj;
						List<Feature> fovDataSamples = new List<Feature>();
						GetDataSampleFromFOV( fov, recipeTRange, ref fovDataSamples );
						// Objects from each FOV are counted, so an all-empty selection can be
						// reported before any measurement work.
						numOfFovObjs += fovDataSamples.Count;
						dataSamples.AddRange( fovDataSamples );
						subjob.Advance();
						subjob.AbortThrow();
					}
				}
				job.Advance();
				if( numOfFovObjs == 0 )
				{
					Msg.Error( "The selected FOV(s) do not contain any data objects." );
					return false;
				}
			
				// Slots are indexed by category, so categories returned by the tree must fall
				// within 0..NumCategories-1.
				ArrayList[] objSubsets = new ArrayList[tree.TrainingDataSet.NumCategories];
				// Slots are created only when subsets are wanted. With makeSubset false the array
				// stays full of nulls and is never read.
				if( makeSubset )
				{
					for( i = 0; i < tree.TrainingDataSet.NumCategories; i++ )
					{
						objSubsets[i] = new ArrayList();
					}
				}

				Field theFOV = (Field)selFOVs[0];
				string[] fovFeatures = GetFOVFeatures( theFOV, LabelingType.Object );
				if( fovFeatures == null || fovFeatures.Length == 0 )
				{
					Msg.Error( "No features are available to apply the regulation tree." );
					return false;
				}

				string[] usedFeatures = tree.RequiredFeatures;
				if( usedFeatures == null || usedFeatures.Length == 0 )
				{
					Msg.Error( "Invalid regulation tree. No required features found." );
					return false;
				}
				using( IJob subjob = controller.StartNestedJob( usedFeatures.Length ) )
				{
					for( int usedFeatIndex = 0; usedFeatIndex < usedFeatures.Length; usedFeatIndex++ )
					{
						if( !usedFeatures[usedFeatIndex].Equals( String.Empty ) )
						{
							bool foundReqFeature = false;
							for( int fovFeatIndex = 0; fovFeatIndex < fovFeatures.Length; fovFeatIndex++ )
							{
								if( usedFeatures[usedFeatIndex].Equals( fovFeatures[fovFeatIndex] ) )
								{
									foundReqFeature = true;
									break;
								}
							}
							if( !foundReqFeature )
							{
								Msg.Error( "Failed to find required feature: " + usedFeatures[usedFeatIndex] );
								return false;
							}
						}
						subjob.Advance();
						subjob.AbortThrow();
					}
				}
				job.Advance();
				// Samples are measured with the tree's required features in the tree's order, so
				// slot positions match the training set.
				DravoNia.Mining.RTree.Objects.RTreeDataSample[] dataSampleArray =
					GetObjectMeasurements( dataSamples, usedFeatures );

				if( dataSampleArray == null )
				{
					Msg.Error( "No features are available for selected FOVs." );
					return false;
				}
				// With no samples, classification is skipped but masks are still written from the
				// empty array.
				if( dataSampleArray.Length > 0 )
				{
					// The dataset reuses the training set's category range, so ClassifiedCategory
					// lines up with the training label indices.
					DravoNia.Mining.RTree.Objects.RTreeDataSet dataSet = new DravoNia.Mining.RTree.Objects.RTreeDataSet( dataSampleArray, usedFeatures,
						tree.TrainingDataSet.MinCategoryIndex, tree.TrainingDataSet.MaxCategoryIndex,
						tree.TrainingDataSet.NumCategories );
			
					tree.ApplyRTreeOnDataSet( dataSet );

					// collect classified object IDs per category
					if( makeSubset )
					{
						for( i = 0; i < dataSet.NumSamples; i++ )
						{
							DravoNia.Mining.RTree.Objects.RTreeDataSample sample = dataSet[i];
							objSubsets[sample.ClassifiedCategory].Add( sample.ObjectID );
						}
					}
				}

				// Apply decision model to get the classification mask
				if( makeLabeledMask ) CreateClassificationMasks( selFOVs, recipe, dataSampleArray, recipeTRange );

				// create subsets if any
				if( makeSubset )
				{
					using( IJob subjob = controller.StartNestedJob( tree.TrainingDataSet.NumCategories ) )
					{
						// One subset per training category is made, even when empty, and named by
						// the training set's label names. Objects are found again by ID, and the
						// label color is tagged only when the template has that name.
						for( i = 0; i < tree.TrainingDataSet.NumCategories; i++ )
						{
							HashSet<Feature> objSet = new HashSet<Feature>();
							foreach( Guid id in objSubsets[i] )
							{
								Feature feature = ObjectManager.Instance.GetObject( typeof( Feature ), id ) as Feature;
								objSet.Add( feature );
							}

							Subset subset = new Subset( objSet );
							subset.Name = tree.TrainingDataSet.LabelNames[i];
							subset.Tags["DecisionRecipe"] = ((IModel)recipe).ID;
							subset.Tags["DecisionRecipeName"] = ((IModel)recipe).Name;
							ObjectLabel label = recipe.Template.GetLabelByName( subset.Name );
							if (label != null)
							{
								subset.Tags["LabelColor"] = label.Color;
							}

							classfiedSubsets.Add( subset );
							subjob.AbortThrow();
							subjob.Advance();
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Machine-learning counterpart of applyRTree. Sample collection and feature checks are the
		/// same, but samples are converted with the first FOV's sorted feature list and then
		/// classified one by one.
		/// </summary>
		private static bool applyMLClassifier( ArrayList selFOVs, DecisionRecipe recipe, ref ArrayList classfiedSubsets, bool makeSubset, bool makeLabeledMask,
			IJobController controller, ZTRange recipeTRange)
		{
			if( recipe == null )
				throw new ArgumentNullException( "recipe" );

			if( recipe.MLClassifier == null )
				throw new ArgumentNullException( "recipe.MLClassifier" );

			if( selFOVs == null )
				throw new ArgumentNullException( "selFOVs" );

			if( selFOVs.Count == 0 )
				return true;

			if (recipeTRange == null)
			{
				recipeTRange = ZTRange.Infinite;
			}

			ClassifierToolWrapper.Classifier classifier = recipe.MLClassifier;
			int numOfFovObjs = 0;
			int i = 0;

			ArrayList dataSamples;
			using( IJob job = controller.StartNestedJob( 3 * 1.0, "Applying Classifier..." ) )
			{
				dataSamples = new ArrayList();
				using( IJob subjob = controller.StartNestedJob( selFOVs.Count ) )
				{
					foreach( IModel obj in selFOVs )
					{
						Field fov = (Field)obj;
						List<Feature> fovDataSamples = new List<Feature>();
						GetDataSampleFromFOV( fov, recipeTRange, ref fovDataSamples );
						numOfFovObjs += fovDataSamples.Count;
						dataSamples.AddRange( fovDataSamples );
						subjob.Advance();
						subjob.AbortThrow();
					}
				}
				job.Advance();
				if( numOfFovObjs == 0 )
				{
					Msg.Error( "The selected FOV(s) do not contain any data objects." );
					return false;
				}
			
				ArrayList[] objSubsets = new ArrayList[classifier.TotalClasses];
				if( makeSubset )
				{
					for( i = 0; i < classifier.TotalClasses; i++ )
					{
						objSubsets[i] = new ArrayList();
					}
				}

				Field theFOV = (Field) selFOVs[0];
				string[] fovFeatures = GetFOVFeatures( theFOV, LabelingType.Object );
				if( fovFeatures == null || fovFeatures.Length == 0 )
				{
					Msg.Error( "No features are available to apply the regulation tree." );
					return false;
				}
				// The FOV's features are sorted so their order matches the classifier's input
				// order.
				Array.Sort(fovFeatures);

				string[] usedFeatures = recipe.RequiredFeatures;
				if( usedFeatures == null || usedFeatures.Length == 0 )
				{
					Msg.Error( "Invalid classifier. No required features found." );
					return false;
				}
				// check whether the required features exists
				using( IJob subjob = controller.StartNestedJob( usedFeatures.Length )  )
				{
					for( int usedFeatIndex = 0; usedFeatIndex < usedFeatures.Length; usedFeatIndex++ )
					{
						if( !usedFeatures[usedFeatIndex].Equals( String.Empty ) )
						{
							bool foundReqFeature = false;
							for( int fovFeatIndex = 0; fovFeatIndex < fovFeatures.Length; fovFeatIndex++ )
							{
								if( usedFeatures[usedFeatIndex].Equals( fovFeatures[fovFeatIndex] ) )
								{
									foundReqFeature = true;
									break;
								}
							}
							if( !foundReqFeature )
							{
								Msg.Error( "Failed to find required feature: " + usedFeatures[usedFeatIndex] );
								return false;
							}
						}
						subjob.Advance();
						subjob.AbortThrow();
					}
				}
				job.Advance();

				// The conversion is given the sorted FOV features, not the recipe's required list.
				// Each converted entry is paired with the sample at the same index.
				ClassifierToolWrapper.Data[] features= Utility.DecisionData.ConvertSamplesToMLData( dataSamples, fovFeatures, null);


				if( features == null )
				{
					Msg.Error( "No features are available for selected FOVs." );
					return false;
				}
			
				// Apply the Classifier.
				for( i = 0; i < features.Length; i++ )
				{
					ClassifierToolWrapper.Data dataSample = features[i];
					Feature theObject = dataSamples[i] as Feature;
					int classID = recipe.MLClassifier.Classify( dataSample );
						
					// The class ID indexes the subset slots directly and must stay below
					// TotalClasses.
					if( makeSubset )
						objSubsets[classID].Add( theObject.ID );
				}

				// create subsets if any
				if( makeSubset && recipe.Template != null)
				{
					// Subsets need a template, since their names and colors come from its labels
					// by position.
					using( IJob subjob = controller.StartNestedJob( recipe.MLClassifier.TotalClasses ) )
					{
						for( i = 0; i < recipe.MLClassifier.TotalClasses; i++ )
						{
							HashSet<Feature> objSet = new HashSet<Feature>();
							foreach( Guid id in objSubsets[i] )
							{
								Feature feature = ObjectManager.Instance.GetObject( typeof( Feature ), id ) as Feature;
								objSet.Add( feature );
							}

							// Labels are taken from the template by position, so the template
							// order must match the classifier's class order.
							ObjectLabel label = recipe.Template.Labels[i] as ObjectLabel;
							Subset subset = new Subset( objSet );
							subset.Name = label.Name;
							subset.Tags["DecisionRecipe"] = ((IModel)recipe).ID;
							subset.Tags["DecisionRecipeName"] = ((IModel)recipe).Name;
							subset.Tags["LabelColor"] = label.Color;

							classfiedSubsets.Add( subset );
							subjob.AbortThrow();
							subjob.Advance();
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Loads a model file chosen in an open dialog filtered to .dat into the recipe's existing
		/// classifier, keeping its class count. Returns false for a null recipe or classifier, or
		/// when the dialog is cancelled.
		/// </summary>
		public static bool ImportMLClassifierModel( DecisionRecipe recipe )
		{
			if( recipe == null )
				return false;

			ClassifierToolWrapper.Classifier classifier = recipe.MLClassifier;
			if( classifier == null )
				return false;
			string fileName = null;

			if( !CommonFileDialog.OpenFile( "Load model from", new string[] { "DAT", "dat" },
					false ) )
			{
				return false;
			}

			fileName = CommonFileDialog.OpenFileName;

			classifier.LoadModel( fileName, classifier.TotalClasses );

			return true;
		}

		/// <summary>
		/// Saves the recipe's classifier to a .dat file chosen in a save dialog that suggests the
		/// recipe name plus '_model'. Returns false for null input or a cancelled dialog.
		/// </summary>
		public static bool ExportMLClassifierModel( DecisionRecipe recipe )
		{
			if( recipe == null )
				return false;

			ClassifierToolWrapper.Classifier theClassifier = recipe.MLClassifier;
			if( theClassifier == null )
				return false;

			string modelPath = null;

			if( !CoreModule.AskToSave( "Save model to",
					"DAT", "dat",
					recipe.Name + "_model", out modelPath ) )
			{
				return false;
			}
			theClassifier.SaveModel( modelPath );

			return true;
		}

		/// <summary>
		/// Classifies every point of every trajectory with the tree and stores the states as a
		/// series named after the recipe. Tracks are classified one at a time, in order from the
		/// head, so each point's state can be limited by the state before it. Point states, a
		/// whole-track series and a lookup are written, the template is recorded on each FOV and
		/// head, and RegulationTreeApplied is raised.
		/// </summary>
		private static bool ApplyRTreeOnTrackPoints( ArrayList selFOVs, DecisionRecipe recipe,
			ref ArrayList classfiedSubsets, bool makeSubset, IJobController controller )
		{
			// Subsets are never made for track points or trajectories; results are written as data
			// series instead.
			makeSubset = false;

			if( recipe == null )
				throw new ArgumentNullException( "recipe" );

			if( recipe.Tree == null )
				throw new ArgumentNullException( "recipe.Tree" );

			if( selFOVs == null )
				throw new ArgumentNullException( "selFOVs" );

			if( selFOVs.Count == 0 )
				return true;

			int i = 0;

			DravoNia.Mining.RTree.Objects.RTree tree = recipe.Tree;
			ZTRange recipeRange = recipe.Tags["Recipe Apply Range"] as ZTRange;

			List<Feature> trackHeads;
			List<Field> fovs;
			using( IJob job = controller.StartJob( 5, "Applying tree..." ) )
			{
				trackHeads = new List<Feature>();
				fovs = new List<Field>();
				using( IJob subjob = controller.StartNestedJob( selFOVs.Count ) )
				{
					foreach( IModel obj in selFOVs )
					{
						Field fov = obj as Field;

						HashSet<Feature> tks = fov.GetTrajectories();
						if( tks != null && tks.Count > 0 )
						{
							trackHeads.AddRange( tks );
							fovs.Add( fov );
						}
						subjob.Advance();
						subjob.AbortThrow();
					}
				}
				job.Advance();
				if( trackHeads.Count <= 0 )
				{
					Msg.Error( "The selected FOV(s) do not contain any trajectories." );
					return false;
				}

				Feature theFeature = null;
				using( IJob subjob = controller.StartNestedJob( trackHeads.Count ) )
				{
					// The first track that has a second point supplies the measurement names; the
					// head alone is not used to probe track-point features.
					foreach( Feature headFeat in trackHeads )
					{
						Feature theTrackPoint = headFeat as Feature;
						if( theTrackPoint.Successor != null )
						{
							theFeature = theTrackPoint.Successor;
							break;
						}
						subjob.Advance();
					}
				}
				job.AbortThrow();

				job.Advance();

				// The probe point's measures stand for all points of all tracks when required
				// features are checked.
				String[] trackPointMeas = DataManager.Instance.GetAllMeasures( theFeature );
				
				if( trackPointMeas == null || trackPointMeas.Length == 0 )
				{
					Msg.Error( "No features are available to apply the regulation tree." );
					return false;
				}

				String[] usedFeatures = tree.RequiredFeatures;
				if( usedFeatures == null || usedFeatures.Length == 0 )
				{
					Msg.Error( "Invalid regulation tree. No required features found." );
					return false;
				}

				using( IJob subjob = controller.StartNestedJob( usedFeatures.Length ) )
				{
					for( int usedFeatIndex = 0; usedFeatIndex < usedFeatures.Length; usedFeatIndex++ )
					{
						if( !usedFeatures[usedFeatIndex].Equals( String.Empty ) )
						{
							bool foundReqFeature = false;
							for( int fovFeatIndex = 0; fovFeatIndex < trackPointMeas.Length; fovFeatIndex++ )
							{
								if( usedFeatures[usedFeatIndex].Equals( trackPointMeas[fovFeatIndex] ) )
								{
									foundReqFeature = true;
									break;
								}
							}
							if( !foundReqFeature )
							{
								Msg.Error( "Failed to find required feature: " + usedFeatures[usedFeatIndex] );
								return false;
							}
						}
						subjob.Advance();
					}
				}
				job.AbortThrow();
				job.Advance();

				String labelTmplLabel = recipe.Name;

				// The temporary template copies the recipe's labels in order and carries the
				// recipe name as its measure name, tying it to the series written below.
				var tempLabelTmpl = new LabelTemplateEx();
				tempLabelTmpl.Name = recipe.Template.Name;
				tempLabelTmpl.MeasureName = labelTmplLabel;
				foreach (ObjectLabel label in recipe.Template.Labels)
				{
					tempLabelTmpl.AddLabel(label);
				}

				foreach (var fov in fovs)
				{
					// Each FOV keeps the applied templates keyed by recipe name, so applying again
					// replaces the earlier entry.
					var tempTmpls = fov.Tags["Applied Label Templates"] as Hashtable;
					if( tempTmpls == null )
					{
						tempTmpls = new Hashtable();
						fov.Tags["Applied Label Templates"] = tempTmpls;
					}

					tempTmpls[labelTmplLabel] = tempLabelTmpl;
				}

				// The last label of the template is left out of the state count; points tagged
				// "BypassState" are set to that last index below.
				int stateCount = tempLabelTmpl.Labels.Count - 1;
				List<int[]> legalTransitions = new List<int[]>( stateCount );

				using( IJob subjob = controller.StartNestedJob( selFOVs.Count )  )
				{
					for( int i2 = 0; i2 < stateCount; i2++ )
					{
						// The first stateCount labels must be TrackingStateLabel, or the cast
						// throws. Example with three states: a label that allows every transition
						// gives {0,1,2}, and one that lists only 'B' gives the index of 'B'.
						var label = (TrackingStateLabel)tempLabelTmpl.Labels[i2];
						if( label.AllTransistionStatesPossible )
						{
							int[] allIndices = new int[stateCount];
							for( int j = 0; j < stateCount; j++ )
							{
								allIndices[j] = j;
							}
							legalTransitions.Add( allIndices );
						}
						else
						{
							int[] legal = new int[label.PossibleTransitionStates.Count];
							for( int j = 0; j < label.PossibleTransitionStates.Count; j++ )
							{
								legal[j] = tempLabelTmpl.GetLabelIndex( label.PossibleTransitionStates[j].Name );
							}
							legalTransitions.Add( legal );
						}
						subjob.Advance();
					}
				}
				job.AbortThrow();
				job.Advance();

				using( IJob subjob = controller.StartNestedJob( trackHeads.Count ) )
				{
					foreach( var trackHead in trackHeads )
					{
						var track = new List<Feature>();
						for( var tp = trackHead; tp != null; tp = tp.Successor )
						{
							track.Add( tp );
						}

						// A track whose measurement fails, or which has a point lacking every used
						// value, is skipped and gets no series. Otherwise the samples follow the
						// track's points one for one.
						RTreeDataSample[] samples = GetObjectMeasurements( track, usedFeatures );

						if( samples == null || samples.Length == 0 )
							continue;

						RTreeDataSet dataset =
							new RTreeDataSet( samples, usedFeatures,
								tree.TrainingDataSet.MinCategoryIndex,
								tree.TrainingDataSet.MaxCategoryIndex,
								tree.TrainingDataSet.NumCategories );

						List<double[]> appliedTrackPtVector = new List<double[]>();
						// Besides setting each sample's category, the tree fills one vector of
						// per-category outputs per sample; these are used below to pick among
						// legal states.
						tree.ApplyRTreeOnDataSet( dataset, appliedTrackPtVector );

						double[] classifiedTrackPts = new double[samples.Length];

						using( IJob tkSubjob = controller.StartNestedJob( samples.Length ) )
						{
							for( i = 0; i < samples.Length; i++ )
							{
								if( track[i] != null )
								{
									if( i == 0 )
									{
										classifiedTrackPts[i] = samples[i].ClassifiedCategory;
									}
									else
									{
										// Assign a state that is legal based on the
										// state of the previously indexed point.
										var previousPointState =
											(int)classifiedTrackPts[i - 1];

										// Each state allows only the transitions its label lists;
										// a point's state is chosen from the set allowed after the
										// previous point's state, so the track is classified in
										// order from its head.
										int[] legal = ( previousPointState < legalTransitions.Count ) ?
											legalTransitions[previousPointState] : null;
										// A previous state outside the listed states, such as the
										// bypass state, places no limit on this point.
										if( legal == null )
										{
											classifiedTrackPts[i] = samples[i].ClassifiedCategory;
										}
										// An empty legal set keeps the previous state, so a track
										// can never leave a state that has no listed transitions.
										else if( legal.Length == 0 )
										{
											classifiedTrackPts[i] = classifiedTrackPts[i - 1];
										}
										else if( legal.Length == 1 )
										{
											classifiedTrackPts[i] = legal[0];
										}
										else if( legal.Length == stateCount )
										{
											// all the states are legal, nothing special needs to be done
											classifiedTrackPts[i] = samples[i].ClassifiedCategory;
										}
										else
										{
											// When only some states are legal, the legal state
											// with the highest tree output for this point wins.
											// With legal {1,3} and outputs 0.2 for 1 and 0.5 for
											// 3, state 3 is chosen.
											double maxProb = -1;
											for (int j = 0; j < legal.Length; j++)
											{
												// find the max prob among the legal states
												if (appliedTrackPtVector[i][legal[j]] > maxProb)
												{
													maxProb = appliedTrackPtVector[i][legal[j]];
													classifiedTrackPts[i] = legal[j];
												}
											}
										}
									}

									// Bypassed points take the last template index whatever the
									// tree decided. Other points get the raw tree category as
									// their tracking state, while the series value may be the
									// transition-adjusted one.
									if( track[i].Tags["BypassState"] is Boolean && (Boolean)track[i].Tags["BypassState"] )
									{
										classifiedTrackPts[i] = ((LabelTemplate)tempLabelTmpl).Count - 1;
										track[i].TrackingState = ((LabelTemplate)tempLabelTmpl).Count - 1;
									}
									else
									{
										track[i].TrackingState = samples[i].ClassifiedCategory;
									}

									// Per-point series are written only from the second point on;
									// the head's value is stored with the whole-track series
									// below.
									if( i > 0 )
									{
										// Each point's state is stored as a one-frame series at
										// the point's own T, under the recipe's name.
										int sampleID = DataManager.Instance.AcquireSampleID( track[i] );
										DataManager.Instance.AddSeries( labelTmplLabel, sampleID,
											DataManager.GetSingleFrameRange( (int)track[i].Location.T ), new[] {classifiedTrackPts[i]},
											true ).ForClassifying = true;
									}
								}
								else
								{
									classifiedTrackPts[i] = -1;
								}
								tkSubjob.Advance();
							}
						}
						int trajID = DataManager.Instance.AcquireSampleID( trackHead );
						// The track series covers one frame per sample, starting at the head's
						// frame. A head at T=10 with 5 points covers T=10..14.
						ZTRange tkLife = new ZTRange( (int)trackHead.Location.T,
							(int)trackHead.Location.T + samples.Length - 1 );
						DataManager.Instance.AddSeries( labelTmplLabel, trajID, tkLife,
							classifiedTrackPts, true ).ForClassifying = true;
						// Values of the recipe's series are turned back into labels through the
						// temporary template's LookupValue.
						DataManager.Instance.SetSeriesLookup( labelTmplLabel,
							new DataManager.SeriesValueLookup(
								tempLabelTmpl.LookupValue ) );

						// The head is tagged with the temporary template under two keys.
						trackHead.Tags["tempLabelTemplate~"] = tempLabelTmpl;
						trackHead.Tags["Label Template"] = tempLabelTmpl;

						subjob.Advance();
						subjob.AbortThrow();
					}
				}
				job.Advance();
				if( RegulationTreeApplied != null )
				{
					// Listeners get only the FOVs that had trajectories.
					var fovList = new List<IModel>();
					foreach( Field f in fovs )
					{
						if( f != null )
							fovList.Add( f );
					}
					DataEventArgs args = new DataEventArgs( new RTreeAppliedData( fovList,
						tempLabelTmpl ) );

					RegulationTreeApplied( null, args );
				}

				RecognitionFrame recFrame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
				if( recFrame != null )
					recFrame.InitObjects();
			}
			return true;
		}

		/// <summary>
		/// Classifies whole trajectories, one sample per track head. Event-frame recipes sample
		/// track-point series at the event frame; other recipes use trajectory statistics. Each
		/// classified track gets its state, the template value of its category, written per point,
		/// over the whole track and as a statistic, all named after the recipe.
		/// </summary>
		private static bool ApplyRTreeOnTrajectories( ArrayList selFOVs, DecisionRecipe recipe,
			ref ArrayList classfiedSubsets, bool makeSubset, IJobController controller )
		{
			makeSubset = false;

			if( recipe == null )
				throw new ArgumentNullException( "recipe" );

			if( recipe.Tree == null )
				throw new ArgumentNullException( "recipe.Tree" );

			if( selFOVs == null )
				throw new ArgumentNullException( "selFOVs" );

			if( selFOVs.Count == 0 )
				return true;

			int i = 0;

			DravoNia.Mining.RTree.Objects.RTree tree = recipe.Tree;
			ZTRange recipeRange = recipe.Tags["Recipe Apply Range"] as ZTRange;

			List<Feature> trackHeads;
			List<Field> fovs;
			bool applyingToEfTkPts;
			using( IJob job = controller.StartNestedJob( 4, "Applying tree..." ) )
			{
				trackHeads = new List<Feature>();
				fovs = new List<Field>();
				using( IJob subjob = controller.StartNestedJob( selFOVs.Count ) )
				{
					foreach( IModel obj in selFOVs )
					{
						Field fov = obj as Field;
						if( fov == null )
							continue;

						HashSet<Feature> tks = fov.GetTrajectories();
						if( tks != null && tks.Count > 0 )
						{
							trackHeads.AddRange( tks );
							fovs.Add( fov );
						}
						subjob.Advance();
					}
				}
				job.Advance();
				job.AbortThrow();

				if( trackHeads.Count <= 0 )
				{
					Msg.Error( "The selected FOV(s) do not contain any trajectories." );
					return false;
				}

				// Event-frame mode is on whenever the recipe names an event-frame measurement.
				applyingToEfTkPts = !String.IsNullOrEmpty( recipe.EventFrameMeasurementName );
				Field theFov = selFOVs[0] as Field;
				// Event-frame recipes read track-point series features; other recipes read
				// trajectory statistics.
				String[] trajFeatures = GetFOVFeatures( theFov, ( !applyingToEfTkPts ) ?
					LabelingType.Trajectory : LabelingType.TrackPoint );
				
				if( trajFeatures == null || trajFeatures.Length == 0 )
				{
					Msg.Error( "No trajectory features are available to apply the regulation tree." );
					return false;
				}

				String[] usedFeatures = tree.RequiredFeatures;
				if( usedFeatures == null || usedFeatures.Length == 0 )
				{
					Msg.Error( "Invalid regulation tree. No required features found." );
					return false;
				}

				// Blank names are set to Ignore and do not advance progress.
				MeasurementType[] measTypes = new MeasurementType[usedFeatures.Length];
				using( IJob subjob = controller.StartNestedJob( usedFeatures.Length ) )
				{
					for( int usedFeatIndex = 0; usedFeatIndex < usedFeatures.Length; usedFeatIndex++ )
					{
						if( !usedFeatures[usedFeatIndex].Equals( String.Empty ) )
						{
							bool foundReqFeature = false;
							for( int fovFeatIndex = 0; fovFeatIndex < trajFeatures.Length; fovFeatIndex++ )
							{
								if( usedFeatures[usedFeatIndex].Equals( trajFeatures[fovFeatIndex] ) )
								{
									foundReqFeature = true;
									break;
								}
							}
							if( !foundReqFeature )
							{
								// A required feature missing from the FOV is allowed only when it
								// is the recipe's first-frame measurement; its value is then taken
								// from the track head's frame.
								if( usedFeatures[usedFeatIndex].Equals( recipe.FirstFrameMeasurementName ) )
								{
									measTypes[usedFeatIndex] = MeasurementType.FirstFrame;
								}
								else
								{
									Msg.Error( "Failed to find required feature: " + usedFeatures[usedFeatIndex] );
									return false;
								}
							}
							else
							{
								measTypes[usedFeatIndex] = (applyingToEfTkPts) ?
									MeasurementType.TrackPoint : MeasurementType.Trajectory;
							}
							subjob.Advance();
						}
						else
						{
							measTypes[usedFeatIndex] = MeasurementType.Ignore;
						}
					}
				}
				job.Advance();
				job.AbortThrow();

				String labelTmplLabel = recipe.Name;

				var tempLabelTmpl = new LabelTemplateEx();
				tempLabelTmpl.Name = recipe.Template.Name;
				tempLabelTmpl.MeasureName = labelTmplLabel;
				// labelMap turns a category index into the template label's value. Example: labels
				// with values 10 and 20 map category 1 to 20.
				double[] labelMap = new double[recipe.Template.Labels.Count];
				int j = 0;
				foreach( ObjectLabel label in recipe.Template.Labels )
				{
					tempLabelTmpl.AddLabel( label );
					labelMap[j] = label.Value;
					j++;
				}
				using( IJob subjob = controller.StartNestedJob( fovs.Count )  )
				{
					foreach( var fov in fovs )
					{
						var tempTmpls = fov.Tags["Applied Label Templates"] as Hashtable;
						if( tempTmpls == null )
						{
							tempTmpls = new Hashtable();
							fov.Tags["Applied Label Templates"] = tempTmpls;
						}

						tempTmpls[labelTmplLabel] = tempLabelTmpl;
						subjob.Advance();
					}
				}
				job.Advance();
				job.AbortThrow();

				DravoNia.Mining.RTree.Objects.RTreeDataSample[] dataSampleArray = null;
				if (applyingToEfTkPts)
				{
					dataSampleArray = GetEventFrameTrackPoinMeasurements( trackHeads, usedFeatures, measTypes, recipe );
				}
				else
				{
					dataSampleArray = GetTrajectorytMeasurements( trackHeads, usedFeatures );
				}

				// With no samples, nothing is classified or written, but the templates stay
				// recorded on the FOVs and RegulationTreeApplied is still raised.
				if( dataSampleArray != null && dataSampleArray.Length > 0 )
				{
					DravoNia.Mining.RTree.Objects.RTreeDataSet dataSet = 
						new DravoNia.Mining.RTree.Objects.RTreeDataSet(
						dataSampleArray, usedFeatures,
						tree.TrainingDataSet.MinCategoryIndex,
						tree.TrainingDataSet.MaxCategoryIndex,
						tree.TrainingDataSet.NumCategories );

					List<double[]> appliedTrajVector = new List<double[]>();
					tree.ApplyRTreeOnDataSet( dataSet, appliedTrajVector );
						
					// When deleting objects for event-frame recipes, only trajectories classified
					// as category 0 are removed, with every point and their track data; all other
					// trajectories are skipped without any state being written.
					List<Feature> classifiedTrajs = new List<Feature>();
					double[] classifiedTrajStates = new double[dataSampleArray.Length];
					using( IJob subjob = controller.StartNestedJob( dataSampleArray.Length )  )
					{
						for( i = 0; i < dataSampleArray.Length; i++ )
						{
							if( trackHeads[i] != null )
							{
								// With DeleteObjects set on an event-frame recipe, only category-0
								// tracks are acted on and are deleted; every other track is left
								// untouched.
								if (applyingToEfTkPts && recipe.DeleteObjects)
								{
									if (dataSampleArray[i].ClassifiedCategory != 0)
										continue;

									Field fov = trackHeads[i].Field;
									Feature trackHead = trackHeads[i].TrajectoryHead;
									if (fov == null)
										continue;
									
									// Every point after the head is removed from the FOV's
									// objects, then the head, and the track's stored data is
									// removed by label. Heads are removed from the object manager
									// together after the loop.
									for (Feature f = trackHead.Successor; f != null; f = f.Successor)
										fov.Objects.Remove(f);

									fov.Objects.Remove(trackHead);
									DataManager.Instance.RemoveTrackByLabel(fov.ID, trackHead.Label);
									classifiedTrajs.Add(trackHead);
									continue;
								}

								// The stored state is the template label's value, not the category
								// index, using labelMap built in template order.
								classifiedTrajStates[i] = labelMap[dataSampleArray[i].ClassifiedCategory];

								for (Feature f = trackHeads[i]; f != null; f = f.Successor)
								{
									int sampleID = DataManager.Instance.AcquireSampleID(f);
									DataManager.Instance.AddSeries(labelTmplLabel, sampleID,
										DataManager.GetSingleFrameRange((int)f.Location.T),
										new[] { classifiedTrajStates[i] }, true).ForClassifying = true;
								}

								// Example: a track from T=3 to T=7 gets five copies of its state.
								ZTRange trackRange = new ZTRange((int)trackHeads[i].TrajectoryHead.Location.T,
									(int)trackHeads[i].TrajectoryTail.Location.T);
								double[] trackRangStates = new double[trackRange.T.Count];
								for (int k = 0; k < trackRangStates.Length; k++)
								{
									trackRangStates[k] = classifiedTrajStates[i];
								}
								int trajID = DataManager.Instance.AcquireSampleID(trackHeads[i]);
								DataManager.Instance.AddSeries(labelTmplLabel, trajID, trackRange,
									trackRangStates, true).ForClassifying = true;

								// The state is also stored as a per-trajectory statistic flagged
								// for FOVs.
								DataManager.Instance.AddStat(labelTmplLabel, trajID, classifiedTrajStates[i]).ForFovs = true;
							}
							else
							{
								classifiedTrajStates[i] = -1;
							}

							subjob.Advance();
						}
						ObjectManager.Instance.Remove(classifiedTrajs);
					}
				}
				job.Advance();
				job.AbortThrow();

				if( RegulationTreeApplied != null )
				{
					var fovList = new List<IModel>();
					foreach( Field f in fovs )
					{
						if( f != null )
							fovList.Add( f );
					}
					DataEventArgs args = new DataEventArgs( new RTreeAppliedData( fovList,
						tempLabelTmpl ) );

					RegulationTreeApplied( null, args );
				}
				RecognitionFrame recFrame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
				if( recFrame != null )
					recFrame.InitObjects();
			}
			return true;
		}

		/// <summary>
		/// Checks the fuzzy-logic inputs. A first item that is not a Field returns false, and a
		/// list where no FOV has objects returns true with nothing done. When only some FOVs are
		/// empty, the user is asked whether to go on, and a no answer returns false.
		/// </summary>
		private bool ApplyFuzzyLogic( FuzzyLogicRecipe recipe, ArrayList selFOVs,
			ref ArrayList classfiedSubsets, bool MakeSubsets, bool MakeLabeledMask, ZTRange applyRange, IJobController controller )
		{
			if( recipe == null )
				throw new ArgumentNullException( "recipe" );

			if( selFOVs == null )
				throw new ArgumentNullException( "selFOVs" );

			if( selFOVs.Count == 0 )
				return true;

			bool applyToFOV = true;
			if( selFOVs[0] is Field )
			{
				applyToFOV = true;
			}
			else
			{
				return false;
			}

			int i = 0;
			ArrayList fovs = selFOVs;
			if( applyToFOV )
			{
				ArrayList hasObjsFovs = new ArrayList();
				foreach( Field fov in selFOVs )
				{
					if( fov.Objects.Count > 0 )
						hasObjsFovs.Add( fov );
				}

				if( hasObjsFovs.Count == 0 )
				{
					Msg.Warning( "None of selected FOVs contains objects." );
					return true;
				}

				if( hasObjsFovs.Count != selFOVs.Count )
				{
					String msg = "Found FOV(s) without objects:\n\n";
					int foundNum = 1;
					foreach( Field fov in selFOVs )
					{
						if( fov.Objects.Count == 0 )
						{
							msg += String.Format( "   ({0}) {1}\n", foundNum, fov.Name );
							foundNum++;
						}
					}
					msg += "\n\nWould you like to continue?";
					if( !MainForm.AskYesNo( msg, "Warning" ) )
						return false;
					fovs = hasObjsFovs;
				}
			}

			ArrayList dataSamples = new ArrayList();

			if( fovs.Count == 0 )
				return true;

			if( applyToFOV )
			{
				if( !ApplyFuzzyLogicOnFOVs( fovs, recipe, ref classfiedSubsets, MakeSubsets, MakeLabeledMask, applyRange, controller ) )
					return false;
			}

			return true;
		}

		/// <summary>
		/// Classifies primary objects in range with the recipe's fuzzy rules and builds one subset
		/// per label other than None. Missing rules or features, or any FOV with a trajectory, stop
		/// it with false.
		/// </summary>
		private bool ApplyFuzzyLogicOnFOVs( ArrayList selFOVs, FuzzyLogicRecipe recipe,
			ref ArrayList classfiedSubsets, bool makeSubset, bool makeLabeledMask, ZTRange applyRange, IJobController controller )
		{
			if( recipe == null )
				throw new ArgumentNullException( "recipe" );

			if( selFOVs == null )
				throw new ArgumentNullException( "selFOVs" );

			if( selFOVs.Count == 0 )
				return true;

			if( recipe.AvailableFeatures.Count == 0 || recipe.Rules.Count == 0 )
			{
				Msg.Error( "No fuzzy logic rule is defined for the recipe." );
				return false;
			}

			bool fovHasTrack = false;
			foreach( Field fov in selFOVs )
			{
				if( fov.GetArbitraryTrajectoryHead() != null )
				{
					fovHasTrack = true;
					break;
				}
			}
			// Fuzzy-logic rules apply only to FOVs with no trajectories; any track makes the whole
			// call return false.
			if( fovHasTrack )
			{
				return false;
			}

			int i = 0;
			List<Feature> dataSamples;
			using( IJob job = controller.StartJob( 1, "Applying tree..." ) )
			{
				dataSamples = new List<Feature>();
				foreach( IModel obj in selFOVs )
				{
					List<Feature> fovDataSamples = new List<Feature>();
					Field fov = (Field)obj;
					GetDataSampleFromFOV( fov, applyRange, ref fovDataSamples );
					i += fovDataSamples.Count;
					dataSamples.AddRange( fovDataSamples );
				}
				if( i == 0 )
				{
					Msg.Error( "The selected FOV(s) do not contain any data objects." );
					return false;
				}
				
				String[] labelNames = recipe.Template.GetLabelNamesWithoutNone();
				// sampleCount is the number of non-None labels. It sizes the category range and
				// the set of subsets made, while the slot array is sized by all labels.
				int sampleCount = labelNames.Length;

				// for classification labels
				ArrayList[] objSubsets = new ArrayList[recipe.Template.Labels.Count];
				if( makeSubset )
				{
					for( i = 0; i < sampleCount; i++ )
					{
						objSubsets[i] = new ArrayList();
					}
				}

				Field theFOV = (Field)selFOVs[0];
				String[] fovFeatures = GetFOVFeatures( theFOV, LabelingType.Object );
				if( fovFeatures == null || fovFeatures.Length == 0 )
				{
					Msg.Error( "No features are available to apply the regulation tree." );
					return false;
				}

				String reqMeasName = String.Empty;
				// The recipe picks the measurement names it needs from the FOV's features. On
				// failure, reqMeasName holds the missing name for the message.
				String[] usedFeatures = recipe.GetRequiredMeasurementNames( fovFeatures, ref reqMeasName );
				if( usedFeatures == null || usedFeatures.Length == 0 )
				{
					Msg.Error( "Couldn't find required measurement \"{0}\".", reqMeasName );
					return false;
				}

				DravoNia.Mining.RTree.Objects.RTreeDataSample[] dataSampleArray = GetObjectMeasurements( dataSamples, usedFeatures );

				if( dataSampleArray == null )
				{
					Msg.Error( "No features are available for selected FOVs." );
					return false;
				}
				if( dataSampleArray.Length > 0 )
				{
					// Fuzzy-logic categories run from 0 to labelCount-1 over the labels that are
					// not None.
					DravoNia.Mining.RTree.Objects.RTreeDataSet dataSet = new DravoNia.Mining.RTree.Objects.RTreeDataSet( dataSampleArray, usedFeatures, 0, sampleCount - 1, sampleCount );
					recipe.ApplyFuzzyLogicOnDataSet( dataSet );

					// collect classified object IDs per category
					if( makeSubset )
					{
						for( i = 0; i < dataSet.NumSamples; i++ )
						{
							DravoNia.Mining.RTree.Objects.RTreeDataSample sample = dataSet[i];
							objSubsets[sample.ClassifiedCategory].Add( sample.ObjectID );
						}
					}
				}

				// create the subset with the same name as the language term
				// all codes in this for loop will be skipped if makeSubset is false;
				if( makeSubset )
				{
					for( i = 0; i < sampleCount; i++ )
					{
						HashSet<Feature> objSet = new HashSet<Feature>();
						foreach( Guid id in objSubsets[i] )
						{
							Feature feature = om.GetObject( typeof( Feature ), id ) as Feature;
							objSet.Add( feature );
						}

						Subset subset = new Subset( objSet );
						subset.Name = labelNames[i];
						subset.Tags["DecisionRecipe"] = ((IModel)recipe).ID;
						subset.Tags["DecisionRecipeName"] = ((IModel)recipe).Name;
						ObjectLabel label = recipe.Template.GetLabelByName( subset.Name );
						if (label != null)
						{
							subset.Tags["LabelColor"] = label.Color;
						}
						classfiedSubsets.Add( subset );
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Writes a classification channel named after the recipe in each FOV, one frame per step
		/// of the recipe's time range, painting each object's mask area with its category plus one.
		/// Index 0 is used for every conversion and fill. Returns false on null input; an empty
		/// sample array still creates the channel and fills empty frames.
		/// </summary>
		private static bool CreateClassificationMasks(
			ArrayList selFOVs, DecisionRecipe recipe,
			DravoNia.Mining.RTree.Objects.RTreeDataSample[] dataSamples,
			ZTRange recipeTRange )
		{
			if( selFOVs == null ||
				recipe == null ||
				dataSamples == null )
				return false;

			foreach( Field fov in selFOVs )
			{
				int cIndex = 0;
				int minT = 0;
				int maxT = fov.BaseSpan - 1;
				int tInterval = 1;
				if( recipeTRange != null && !recipeTRange.T.IsInfinite )
				{
					minT = Math.Max( minT, recipeTRange.T.Min );
					maxT = Math.Min( maxT, recipeTRange.T.Max );
					tInterval = recipeTRange.T.Interval;
				}

				// Check if FOV has a classification channel for this decision
				// region; if not, add one.
				Image classChannel = null;
				Image primaryMask = null;
				List<int> fillSlices = new List<int>();

				// The classification channel is named after the recipe and reused if one by that
				// name exists, so applying again overwrites the same channel.
				for( int t = minT; t <= maxT; t += tInterval )
				{
					// The channel is looked up once per FOV, on the first frame, so a range with
					// no frames creates none.
					if( classChannel == null )
					{
						String classChName = recipe.Name;
						
						for( int chIndex = 0; chIndex < fov.Channels.Count; chIndex++ )
						{
							Image ch = fov.Channels[chIndex] as Image;
							if( classChName.Equals( ch.Name ) )
							{
								classChannel = ch;
								break;
							}
						}
						if (classChannel == null)
						{
							classChannel = ImagingUtility.AddChannel( fov );
							classChannel.Name = classChName;
						}
					}
					
					ArrayList objList = new ArrayList( dataSamples.Length );
					ArrayList objCList = new ArrayList( dataSamples.Length );
					for( int i = 0; i < dataSamples.Length; i++ )
					{
						// Every sample is checked on every frame, keeping only objects of this FOV
						// that are at frame t or have a fixed T.
						Feature theObj = ObjectManager.Instance.GetObject(
							typeof( Feature ),
							dataSamples[i].ObjectID ) as Feature;

						if( theObj == null ||
							theObj.Field != fov )
						{
							continue;
						}
						
						if( theObj.Location.T == t || theObj.IsFixedT )
						{
							objList.Add( theObj );
							// Categories are stored shifted by one so that 0 stays free for
							// background in the mask.
							objCList.Add( dataSamples[i].ClassifiedCategory + 1 );
						}
					}

					if( objList.Count > 0 )
					{
						Feature theObject = objList[0] as Feature;
						// The primary mask of the first object in the frame serves as the mask for
						// all of that frame's objects.
						primaryMask = ImagingUtility.GetPrimaryMask(
							theObject, ObjectManager.Instance );

						if( primaryMask != null && classChannel != null )
						{
							using( FENDEVO.SVRowWiseImage coloredImage = FENDEVOManagedInterface.ConvertToSVRowWiseImage(
									   primaryMask, cIndex, t ) )
							{
								using( FENDEVO.SVRowWiseImage clMask = MakeClassificationMask(
										   coloredImage, objList, objCList, t ) )
								{
									if( clMask != null )
									{
										FENDEVOManagedInterface.ConvertFromSVRowWiseImage(
											clMask, classChannel, cIndex, t );
									}
								}
							}
						}
					}
					else
					{
						fillSlices.Add( t );
					}
				}

				// Frames with no classified objects are filled only when their block is still
				// empty, so masks written on an earlier run are kept.
				if( fillSlices.Count > 0 && classChannel != null )
				{
					foreach( int z in fillSlices )
					{
						if( classChannel.IsEmptyBlock( cIndex, z ) )
							classChannel.FillBlock( cIndex, z );
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Builds an 8-bit image the size of the primary mask, in which each matched object's
		/// connected component carries its class value. Components are labeled with 8-connectivity
		/// and matched to objects by bounding box. Returns null for a null mask, no objects, or
		/// class and object lists of different lengths.
		/// </summary>
		private static FENDEVO.SVRowWiseImage MakeClassificationMask(
			FENDEVO.SVRowWiseImage primaryMask,
			ArrayList objects, ArrayList objectClassifications, int t )
		{
			if( primaryMask == null ||
				objects == null || objects.Count == 0 ||
				objectClassifications == null ||
				objectClassifications.Count != objects.Count )
				return null;

			// Create an image of the same dimensions and precision
			// as the retrieved mask image.
			FENDEVO.SVRowWiseImage newClassMask = new FENDEVO.SVRowWiseImage(
				primaryMask.Width,
				primaryMask.Height, 8 );

			using( FENDEVO.SVRowWiseImage labelImg = new FENDEVO.SVRowWiseImage() )
			{
				FENDEVO.SVConnComponentsResult ccResult = new FENDEVO.SVConnComponentsResult();
				FENDEVO.SVRowWiseImageProcessor.Default.CCLabel( 8, primaryMask, labelImg, ccResult );
				// make hashtable for component location and index
				int i = 0;
				Hashtable ccROI2IndexTab = new Hashtable( ccResult.NumCC );
				for( i = 1; i <= ccResult.NumCC; i++ )
				{
					// Components are matched to objects only by an exact bounding-box key
					// "xmin,ymin,xmax,ymax". An object whose computed box differs by one pixel is
					// not painted.
					String key = ( ccResult.CCXMin[i] ) + "," + ccResult.CCYMin[i] + "," + ccResult.CCXMax[i] + "," + ccResult.CCYMax[i];
					// Two components with the same box give the same key, and Hashtable.Add then
					// throws.
					ccROI2IndexTab.Add( key, i );
				}

				// process each core region mask, create an ROI image and assign all pixels
				int minX = 0;
				int minY = 0;
				int maxX = 0;
				int maxY = 0;

				double xDisp = 0;
				double yDisp = 0;

				for( i = 0; i < objects.Count; i++ )
				{
					Feature objCM = objects[i] as Feature;
					// The object's slice at Z 0 and the given T supplies its box; objects without
					// a Cluster slice are skipped with no message.
					Cluster objProj = objCM.GetSlice( 0, t ) as Cluster;

					if( objProj != null )
					{
						// Box half-sizes are (size-1)/2 around the object location, truncated to
						// int. Width 5 at X=10 gives x 8..12.
						xDisp = ( (double)objProj.Width - 1.0 ) / 2;
						yDisp = ( (double)objProj.Height - 1.0 ) / 2;

						minX = (int)( objProj.Location.X - xDisp );
						maxX = (int)( objProj.Location.X + xDisp );
						minY = (int)( objProj.Location.Y - yDisp );
						maxY = (int)( objProj.Location.Y + yDisp );
						String key = minX + "," + minY + "," + maxX + "," + maxY;
						if( ccROI2IndexTab.ContainsKey( key ) )
						{
							int ccIndex = (int)ccROI2IndexTab[key];
							FENDEVO.SVRoi roi = new FENDEVO.SVRoi( minX, minY, maxX, maxY );
							FENDEVO.SVRoi roiNorm = new FENDEVO.SVRoi( 0, 0, (int)( roi.Width - 1 ), (int)( roi.Height - 1 ) );

							using( FENDEVO.SVRowWiseImage roiObjectMask =
									   new FENDEVO.SVRowWiseImage( maxX - minX + 1, maxY - minY + 1, labelImg.Precision ) )
							{
								using( FENDEVO.SVRowWiseImage objMask =
									   new FENDEVO.SVRowWiseImage( maxX - minX + 1, maxY - minY + 1, labelImg.Precision ) )
								{
									using( FENDEVO.SVRowWiseImage newRoiObjMask =
									   new FENDEVO.SVRowWiseImage( maxX - minX + 1, maxY - minY + 1, labelImg.Precision ) )
									{

										// The box is cut from the component label image, and the
										// pixels of this component are picked out and given the
										// class value. The class mask already in the box is then
										// OR'd back, so objects painted earlier in the same box
										// are kept, and the result is pasted into place.
										FENDEVO.SVRowWiseImageProcessor.Default.GetRoi( labelImg, roi, roiObjectMask, 0 );
										FENDEVO.SVRowWiseImageProcessor.Default.Equals( roiObjectMask, ccIndex, objMask );

										// Component pixels take the class value, which is
										// category+1, so category 0 is painted as 1 and never as
										// background. A value of 0 or below falls back to the
										// component index.
										FENDEVO.SVRowWiseImageProcessor.Default.PixelAnd( objMask,
											( (int)objectClassifications[i] > 0 ) ? (int)objectClassifications[i]
											: ccIndex, newRoiObjMask );

										// Restore overlapped objects
										FENDEVO.SVRowWiseImageProcessor.Default.GetRoi( newClassMask, roi, objMask, 0 );
										FENDEVO.SVRowWiseImageProcessor.Default.PixelOr( objMask, newRoiObjMask, newRoiObjMask );

										FENDEVO.SVRowWiseImageProcessor.Default.CopyRoi( newRoiObjMask, roiNorm, newClassMask, roi );
									}
								}
							}
						}
						else
						{
							Msg.Debug( "Failed to find matched object of (" + minX + "," + minY + ")-(" + maxX + "," + maxY + ")." );
						}
					}
				}
			}
			return newClassMask;
		}

		/// <summary>
		/// Checks that every FOV reports the same set of feature names as the first, ignoring
		/// order. Example: {A,B} and {B,A} pass, while {A,B} and {A,C} fail. A FOV whose feature
		/// list cannot be read also fails.
		/// </summary>
		private static bool checkAvailableFeatures( ArrayList selFOVs, LabelingType targetType )
		{
			if( selFOVs == null )
				throw new ArgumentNullException( "selFOVs" );

			Field theFOV = (Field)selFOVs[0];
			ArrayList feats = new ArrayList();
			if( !GetFOVFeatureList( theFOV, targetType, ref feats ) )
			{
				Msg.Error( "Failed to get features for FOV(" + theFOV.Name + ")." );
				return false;
			}

			Field fov = null;
			foreach( IModel obj in selFOVs )
			{
				fov = (Field)obj;
				ArrayList otherFeats = new ArrayList();
				if( !GetFOVFeatureList( fov, targetType, ref otherFeats ) )
				{
					return false;
				}

				if( otherFeats.Count != feats.Count )
				{
					Msg.Error( "Field (" + theFOV.Name + ") and Field (" + fov.Name +
						") have different number of calculated features (" +
						feats.Count.ToString() + ":" + otherFeats.Count.ToString() + ")." );
					return false;
				}

				for( int i = 0; i < otherFeats.Count; i++ )
				{
					if( !feats.Contains( otherFeats[i] ) )
					{
						Msg.Error( "Field (" + theFOV.Name + ") and Field (" + fov.Name +
							") have different calculated features." );
						return false;
					}
				}
			}

			return true;
		}

		private static string[] GetFOVFeatures( Field fov, LabelingType targetType )
		{
			if( fov == null )
				return null;

			ArrayList feats = new ArrayList();
			if( !GetFOVFeatureList( fov, targetType, ref feats ) )
				return null;

			return feats.ToArray( typeof( String ) ) as String[];
		}

		/// <summary>
		/// Picks the feature source by target type; any other type, such as Unknown, gives false.
		/// </summary>
		private static bool GetFOVFeatureList( Field fov, LabelingType targetType, ref ArrayList featList )
		{
			if( targetType == LabelingType.Object )
			{
				return GetFOVObjectFeatureList( fov, ref featList );
			}
			else if( targetType == LabelingType.TrackPoint )
			{
				return GetFOVTrackPointFeatureList( fov, ref featList );
			}
			else if( targetType == LabelingType.Trajectory )
			{
				return GetFOVTrajectoryFeatureList( fov, ref featList );
			}

			return false;
		}

		/// <summary>
		/// Object features are the measures of the first primary object found. Errors are logged
		/// when the FOV has no objects or no primary object.
		/// </summary>
		private static bool GetFOVObjectFeatureList( Field fov, ref ArrayList featList )
		{
			if( fov == null || featList == null )
				return false;

			if( fov.Objects == null || fov.Objects.Count == 0 )
			{
				Msg.Error( "No object available for FOV (" + fov.Name + ")." );
				return false;
			}

			Feature obj = null;
			foreach( Feature o in fov.Objects )
			{
				if( o != null && o.Tags != null && o.Tags["PrimaryObject"] != null )
				{
					obj = o;
					break;
				}
			}

			if( obj == null )
			{
				Msg.Error( "No object available for FOV (" + fov.Name + ")." );
				return false;
			}

			String[] feats = DataManager.Instance.GetAllMeasures( obj );
			if( feats.Length <= 0 )
			{
				Msg.Error( "No object features available for classification for FOV (" + fov.Name + ")." );
				return false;
			}

			featList.AddRange( feats );
			return true;
		}

		/// <summary>
		/// Track-point features are the series measures of an arbitrary trajectory head.
		/// </summary>
		private static bool GetFOVTrackPointFeatureList( Field fov, ref ArrayList featList )
		{
			if( fov == null || featList == null )
				return false;

			if( !fov.HasTrajectories )
			{
				Msg.Error( "No trajectories available for FOV (" + fov.Name + ")." );
				return false;
			}

			String[] feats = DataManager.Instance.GetSeriesMeasures(
				fov.GetArbitraryTrajectoryHead(), false );
			if( feats.Length <= 0 )
			{
				Msg.Error( "No track point features available for classification for FOV (" + fov.Name + ")." );
				return false;
			}

			featList.AddRange( feats );
			return true;
		}

		/// <summary>
		/// Trajectory features are the statistics measures of an arbitrary trajectory head.
		/// </summary>
		private static bool GetFOVTrajectoryFeatureList( Field fov, ref ArrayList featList )
		{
			if( fov == null || featList == null )
				return false;

			if( !fov.HasTrajectories )
			{
				Msg.Error( "No trajectories available for FOV (" + fov.Name + ")." );
				return false;
			}

			String[] feats = DataManager.Instance.GetStatMeasures(
				fov.GetArbitraryTrajectoryHead(), false );
			if( feats.Length <= 0 )
			{
				Msg.Error( "No trajectory features available for classification for FOV (" + fov.Name + ")." );
				return false;
			}

			featList.AddRange( feats );
			return true;
		}

		/// <summary>
		/// For every Z/T slice of each FOV that has a labeled primary object, clones a single-slice
		/// FOV holding copies of all that slice's primary objects, their labels and their
		/// measurement values, and imports it. Example: a FOV 'A1' with a label at Z 0, T 3 gives a
		/// FOV 'A1_Z0_T3'. Each FOV must have a decision label manager. Returns null when no slice
		/// qualifies.
		/// </summary>
		public FieldList GetFOVsWithLabeledObjects( FieldList theFovList )
		{
			// count how many labeled objects
			FieldList dataFovs = new FieldList();

			foreach( Field fov in theFovList.Fields )
			{
				ObjectLabelManager labelMgr = DataManager.Instance.GetDecisionLabelManager( fov );

				for( int z = 0; z < fov.BaseDepth; z++ )
				{
					for( int t = 0; t < fov.BaseSpan; t++ )
					{
						// The primary objects of each Z/T slice are checked; only slices with at
						// least one labeled object are cloned into a FOV.
						HashSet<Feature> objs = fov.GetPrimaryObjects( z, t, true );

						if( objs != null && objs.Count > 0 )
						{
							// normally, there should be one object in each slice/timeframe
							Feature slice = null;
							foreach( Feature obj in objs )
							{
								ObjectLabel label = labelMgr.GetLabel( obj );
								if( label != null )
								{
									slice = obj;
									break;
								}
							}

							if( slice != null )
							{
								// The original FOV ID is recorded once so that samples from the
								// clones can be traced back to their source FOV.
								if( !fov.Tags.Contains( "DecisionFovOrigID" ) )
									fov.Tags["DecisionFovOrigID"] = fov.ID.ToString();
								// create FOVs for decision recipe
								// in this creation function, features, and copies of images
								// and masks are stored the fov for the decision recipe
								Field newDataFov = fov.Clone( z, t, false, false, false, true);
								newDataFov.Name = fov.Name + "_Z" +
									z + "_T" + t;

								dataFovs.Add( newDataFov );

								ObjectLabelManager newLabelMgr = DataManager.Instance.GetDecisionLabelManager( newDataFov );
								newLabelMgr.LabelTmpl = labelMgr.LabelTmpl.Clone() as LabelTemplate;

								// Measurement names come from the labeled object, and each copied
								// object is given values for those names.
								string[] measures = DataManager.Instance.GetAllMeasures( slice );
								Image theChannelImage = null;
								Image thePrimaryMask = null;
								int newObjIndex = 1;

								Feature[] featArray = new Feature[objs.Count];
								double[] featsArray = null;
								// Row 0 is left unused; object rows start at 1 to match
								// newObjIndex.
								double[,,] sampleArray = new double[objs.Count + 1, 1, measures.Length];

								foreach( Feature o in objs )
								{
									if( newObjIndex == 1 )
									{
										// The first object decides which channel and mask of the
										// clone every copied object points at.
										thePrimaryMask = ImagingUtility.GetPrimaryMask( o, ObjectManager.Instance );
										int objChannelIndex = -1;
										int objMaskIndex = -1;

										if( !ImagingUtility.LookupChannelMaskIndices( fov, thePrimaryMask, ref objChannelIndex, ref objMaskIndex )
											|| objMaskIndex < 0 )
										{
                                            // Leaving the loop here keeps the clone already added
                                            // to the list, with no objects copied into it.
                                            Msg.Warning("Unable to lookup channel and mask indices!");
                                            break;
										}

										thePrimaryMask = ImagingUtility.GetMask( newDataFov, objChannelIndex, objMaskIndex );
										if( thePrimaryMask == null )
										{
											Msg.Warning( "Primary mask is null!" );
											break;
										}

										theChannelImage = ImagingUtility.GetChannel( newDataFov, objChannelIndex );
									}

									Feature newFeature = o.Clone();
									newFeature.Field = newDataFov;

									newFeature.Tags["Mask"] = thePrimaryMask; // create and store a mask in the new FOV
									newFeature.Tags["MaskID"] = thePrimaryMask.ID;
									newFeature.Tags["ChannelImg"] = theChannelImage; // create and store a channel image in the new FOV
									// Copies are given Z and T of 0, since the clone holds a
									// single slice.
									newFeature.Location = new FourCoord( o.Location.X, o.Location.Y, 0, 0 );

									newDataFov.Objects.Add( newFeature );
									featArray[newObjIndex-1] = newFeature;

									ObjectLabel oldLabel = labelMgr.GetLabel( o );
									if( oldLabel != null )
									{
										ObjectLabel newLabel = newLabelMgr.LabelTmpl.GetLabelByName( oldLabel.Name );
										newLabelMgr.Assign( newFeature, newLabel );
									}

									int oldObjID = DataManager.Instance.GetSampleID( o );

									for( int mesIndex = 0; mesIndex < measures.Length; mesIndex++ )
									{
										featsArray = DataManager.Instance.GetSeries( measures[mesIndex], oldObjID );  // measurement in full frame

										if( featsArray != null )
										{
											// A single-value series is a per-object constant;
											// otherwise the value at frame t is taken, and one out
											// of range stays 0.
											if( featsArray.Length == 1 )
											{
												sampleArray[newObjIndex, 0, mesIndex] = featsArray[0];
											}
											else if( t < featsArray.Length )
											{
												sampleArray[newObjIndex, 0, mesIndex] = featsArray[t];
											}
										}
									}

									newObjIndex++;
								}

								// All copied objects' values are added in one call; row 0 of the
								// array has no object.
								DataManager.Instance.AddSeries( measures,
									DataManager.Instance.AcquireSampleIDs( featArray ), null, sampleArray, true );

								// register the object ID in the object manager
								ValbeVio.MainGUI.MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.IgnoreObjectsRegistered = true;
								// The FOV tree view ignores this import.
								ObjectManager.Instance.Import( newDataFov );
								ValbeVio.MainGUI.MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.IgnoreObjectsRegistered = false;

								// Once a fixed-T labeled object is handled, T is pushed past the
								// FOV's span so the time loop ends for this Z and the same fixed
								// object is not cloned again at later frames.
								if( slice.IsFixedT )
								{
									//We don't want to have more than one object from single fields that are 
									//not in the same frame, that have the same T coordinate
									//Increasing T range from base span to more than maximum span will prevent such objects from being
									//mixed.
									t = fov.BaseSpan + 9999;
								}								
							}
						}
					}
				}
			}
			// An empty result is reported as null.
			if( dataFovs.Fields.Count == 0 )
				return null;

			return dataFovs;
		}

		/// <summary>
		/// Confirms that the FOVs' objects carry every feature the recipe's tree was trained with.
		/// Only the first object found is checked, and the search then stops; a missing feature, or
		/// an object with no measures, fails. No trained tree, no FOVs or no object found gives
		/// false.
		/// </summary>
		public bool CheckForRequiredMeasurements( FieldList fovList, DecisionRecipe recipe )
		{
			if( fovList == null || fovList.Fields == null || fovList.Fields.Count == 0 )
				return false;

			String[] reqFeat = null;
			if( recipe != null &&
				recipe.Tree != null &&
				recipe.Tree.TrainingDataSet != null )
			{
				reqFeat = recipe.Tree.TrainingDataSet.GetFeatureNames();
			}

			if( reqFeat == null )
				return false;

			bool foundFeatures = false;

			foreach( Field fov in fovList.Fields )
			{
				// count how many labeled objects
				ObjectLabelManager labelMgr = DataManager.Instance.GetDecisionLabelManager( fov );
				if( labelMgr == null )
					continue;

				for( int z = 0; z < fov.BaseDepth && !foundFeatures; z++ )
				{
					for( int t = 0; t < fov.BaseSpan && !foundFeatures; t++ )
					{
						HashSet<Feature> objs = fov.GetPrimaryObjects( z, t, false );

						if( objs != null && objs.Count > 0 )
						{
							// check features with the required features
							foreach( Feature o in objs )
							{
								Feature slice = o as Feature;

								String[] featData = DataManager.Instance.GetAllMeasures( slice );

								if( featData == null || featData.Length == 0 )
								{
									Msg.Error( "Objects do not have any measurements." );
									return false;
								}
								else
								{
									Hashtable tabelFeaNum = new Hashtable();
									int i = 0;
									for( i = 0; i < featData.Length; i++ )
									{
										tabelFeaNum.Add( featData[i], true );
									}

									for( i = 0; i < reqFeat.Length; i++ )
									{
										if( tabelFeaNum[reqFeat[i]] == null )
										{
											Msg.Error( "Objects do not have required measurement (" + reqFeat[i] + ")." );
											return false;
										}
									}

									foundFeatures = true;  // at least one object is checked
									break;
								}
							}
						}
					}
				}
			}
			return foundFeatures;
		}

		protected override void HandleGlobalItemClicked( Object sender, EventArgs e )
		{
			BaseItem item = sender as BaseItem;
			if( item == null ) return;

			// Only the global ApplyRecipe item is handled here; it applies the active decision
			// frame's tree.
			switch( ToolBarAndMenuManager.Instance.GetItemBaseName( item ) )
			{
				case "ApplyRecipe":
				ApplyRTree();
				break;
			}
		}

		/// <summary>
		/// Only visible frames have their object colors rebuilt.
		/// </summary>
		private void updateRFrames( Wintellect.PowerCollections.Set<RecognitionFrame> frames )
		{
			foreach( RecognitionFrame frame in frames )
			{
				if( frame.Visible )
					frame.InitObjectColors(); // handles clusters and rectangles
			}
		}

		/// <summary>
		/// Label templates save as XML; other types give null.
		/// </summary>
		public override string[] GetSaveFileExts( Type type )
		{
			if( type == typeof( LabelTemplate ) )
			{
				return new String[] { "xml" };
			}

			return null;
		}

		[Spec( 2656 )]
		public override bool SaveByOwner( IModel m, String path )
		{
			if( m is LabelTemplate )
			{
				( (LabelTemplate)m ).SaveTemplateAsXML( path );

				return true;
			}
			return false;
		}

		/// <summary>
		/// XML files load as label templates, named after the file and imported when valid. .ptree
		/// files become decision recipes through CreateDecisionRecipeFromPTree, and anything else
		/// gives null. The out flag is always false here.
		/// </summary>
		[Spec( 2657 )]
		public override IModel LoadByOwner( String path, IJobController controller,
			out bool trustMeDontBother )
		{
			trustMeDontBother = false;

			string pLower = FileUtil.GetLastExtensionLower( path );
			if( pLower == "xml" )
			{
				LabelTemplate theTmpl = new LabelTemplate();
				if( theTmpl.LoadTemplateFromXMLFile( path ) && theTmpl.IsValidLabelTemplate )
				{
					theTmpl.Name = Path.GetFileNameWithoutExtension( path );

					ObjectManager.Instance.Import( theTmpl );

					return theTmpl;
				}
			}
			else if( pLower == "ptree" )
			{
				return CreateDecisionRecipeFromPTree( path );
			}

			return null;
		}


		/// <summary>
		/// The estimate is the number of selected fields; the recipe itself is not consulted.
		/// </summary>
		public override int EstimateProcessingTime( DravoNia.Recipe.IRecipe recipe )
		{
			return MainForm.GetSelectedFields().Length;
		}

		public override void OnBeforeApplyRecipeToList( IRecipe recipe, Field[] inputs, CancelEventArgs e )
		{
			// With subset replacement on, every subset named like one of the recipe's labels is
			// removed before the apply, whichever recipe made it.
			if(!MainGUI.Settings.ReplaceExistingSubset)
				return;

			string[] labelNames = null;

			if (recipe is DecisionRecipe)
			{
				// Assumes a decision recipe has a trained tree here.
				labelNames = ((DecisionRecipe)recipe).Tree.TrainingDataSet.LabelNamesWithoutNone;
			}

			if (recipe is FuzzyLogicRecipe)
			{
				labelNames = ((FuzzyLogicRecipe)recipe).Template.GetLabelNamesWithoutNone();
			}

			if (ArrayUtil.IsNullOrEmpty(labelNames))
				return;

			Subset[] subsets = (Subset[]) ObjectManager.Instance.GetObjects(typeof(Subset));
			List<IModel> removed = new List<IModel>();
			// Example: labels {'Live','Dead'} remove every subset named 'Live' or 'Dead'.
			for (int i = 0; i < subsets.Length; i++)
			{
				if (Array.IndexOf(labelNames, subsets[i].Name) != -1)
				{
					removed.Add(subsets[i]);
				}
			}
			
			if (removed.Count > 0)
				ObjectManager.Instance.Remove(removed);
		}

		public override void OnAfterApplyRecipeToList(IRecipe recipe, DravoNia.Imaging.Field[] inputs)
		{ }
		
		/// <summary>
		/// Collects each input's top recognition frame once, using a set, and recolors the visible
		/// ones. Always returns true.
		/// </summary>
		public override bool OnAfterApplyRecipeList( IRecipe[] list, IRecipe currentRecipe, Field[] inputs )
		{
            var frames = new Wintellect.PowerCollections.Set<RecognitionFrame>();
			foreach( Field input in inputs )
			{
				RecognitionFrame frame = ViewManager.Instance.GetTopView( input ) as RecognitionFrame;
				if( frame != null )
				{
					frames.Add( frame );
				}
			}
			updateRFrames( frames );

			return true;
		}

		/// <summary>
		/// Decision recipes finish without the base post-apply step.
		/// </summary>
		public override bool PostApply( IRecipe recipe, Field[] inputs, RecipeApplyStatus recipeApplyStatus )
		{
			if( recipe is DecisionRecipe )
				return true;
			
			return base.PostApply( recipe, inputs, recipeApplyStatus );
		}

		/// <summary>
		/// Routes a recipe to the decision or fuzzy-logic path with its 'Recipe Apply Range' tag,
		/// which is null when absent. Other recipe types throw.
		/// </summary>
		public override void Apply( IRecipe recipe, Field[] inputs, bool asyncMode,
			IJobController jobController,
			CancelEventArgs cea )
		{
			var recipeRange =
				recipe.Tags["Recipe Apply Range"] as ZTRange;

			if( recipe is DecisionRecipe )
			{
				ApplyDecisionRecipe(
					recipe as DecisionRecipe, inputs, recipeRange, jobController );
			}
			else if( recipe is FuzzyLogicRecipe )
			{
				ApplyFuzzyLogicRecipe(
					recipe as FuzzyLogicRecipe, inputs, recipeRange, jobController );
			}
			else if( recipe != null )
			{
				throw new Exception( String.Format(
					"Recipe type {0} not supported by {1}.",
					recipe.GetType().Name,
					this.Name ) );
			}
		}

		/// <summary>
		/// Applies a decision recipe to the given FOVs, then deletes objects, or merges the
		/// resulting subsets into existing ones and reassigns labels. A null recipe or inputs
		/// throw, and an empty array throws. A failed apply returns false before any deletion or
		/// subset work.
		/// </summary>
		[Spec( 2658 )]
        public static bool ApplyDecisionRecipe(DecisionRecipe recipe, Field[] inputs,
            ZTRange recipeTRange, IJobController jobController)
		{
			if( recipe == null )
				throw new ArgumentNullException( "recipe" );

			if( inputs == null )
				throw new ArgumentNullException( "inputs" );

			if( inputs.Length == 0 )
				throw new ApplicationException( "Please select the FOV(s) to be processed." );
            
            MainForm.Instance.SetStatusPanelText( MainForm.Instance.LeftStatusPanel,
				String.Format( "Processing decision recipe {0} ...", recipe.Name ) );
			bool success = true;

			try
			{
				var classifiedSubsets = new ArrayList();

				// Subsets are not built when objects are being deleted.
				success = ApplyRegulationTree(
					recipe,
					new ArrayList( inputs ),
					ref classifiedSubsets,
					recipe.MakeSubsets && !recipe.DeleteObjects, // if deleting objects, do not show subsets
					recipe.MakeLabeledMask, recipeTRange, jobController );

				if (!success)
					return false;

				// Event-frame recipes have already removed their trajectories while being applied,
				// so whole-FOV deletion is skipped for them.
				if (recipe.DeleteObjects && String.IsNullOrEmpty(recipe.EventFrameMeasurementName))
				{
					foreach (var field in inputs)
					{
						field.DeleteObjects();
					}
				}

				if( recipe.MakeSubsets )
				{
					// Existing subsets are read once, so new subsets imported in this loop are not
					// matched against each other.
					Subset[] subsets = (Subset[])ObjectManager.Instance.GetObjects( typeof( Subset ) );
					foreach( Subset newSubset in classifiedSubsets )
					{
						// When the template has no label with the subset's name, label is null,
						// and that null is what is passed to Assign below.
						ObjectLabel label = recipe.Template.GetLabelByName( newSubset.Name );
						Subset srcSubset = null;
						// look for the existing subset(s) with the same data sample(s)
						foreach (Subset subset in subsets)
						{
							// A new subset with the same contents as an existing one is merged
							// into it and retagged instead of being registered a second time.
							if (newSubset.EquivalentTo(subset))
							{
								srcSubset = subset;
								break;
							}
						}

						if (srcSubset != null)
						{
							// update the existing subset(s)
							srcSubset.Objects.UnionWith( newSubset.Objects );
							srcSubset.Tags["DecisionRecipe"] = ((IModel)recipe).ID;
							srcSubset.Tags["DecisionRecipeName"] = ((IModel)recipe).Name;
							if (label != null)
							{
								srcSubset.Tags["LabelColor"] = label.Color;
							}
						}
						else
						{
							// need to register new subsets
							newSubset.Tags["Labeled~"] = true;
							ObjectManager.Instance.Import( newSubset );
							srcSubset = newSubset;
						}

						// Every object in the kept subset gets its label re-assigned, including
						// objects it held before the merge.
						foreach( Feature obj in srcSubset.Objects )
						{
							ObjectLabelManager labelMgr = DataManager.Instance.GetLabelManager( obj.Field );
							if( labelMgr != null )
							{
								DataManager.Instance.GetLabelManager( obj.Field ).Assign( obj, label );
							}
						}
					}
				}
			}
			finally
			{
				// The status text and frame refresh run only after success; an exception leaves
				// success true and still refreshes.
				if (success)
				{
					using (DravoNia.Utility.RefCounting.LinkedStateScopeNode<Form> mss = 
						ValbeVio.MainGUI.MainForm.Instance.StartCursor(System.Windows.Forms.Cursors.WaitCursor))
					{
						MainForm.Instance.SetStatusPanelText(MainForm.Instance.LeftStatusPanel, String.Format("Decision recipe {0} completed.", recipe.Name));

						RecognitionFrame recFrame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
						if (recFrame != null)
						{
							recFrame.InitObjects();
							recFrame.InitObjectColors();
						}

						if ((recFrame != null) && !recFrame.InvokeRequired)
						{
							recFrame.VisibleMainTab = RecognitionFrame.MainTab.Data;
						}
					}
				}
			}
			return success;
		}

		/// <summary>
		/// Applies fuzzy rules with subsets on and masks off, then imports every subset as a new
		/// one, without merging it into existing subsets. Null inputs or an empty array throw.
		/// </summary>
		protected bool ApplyFuzzyLogicRecipe( FuzzyLogicRecipe recipe, Field[] inputs,
			ZTRange applyRange, IJobController jobController )
		{
			if( recipe == null )
				throw new ArgumentNullException( "recipe" );

			if( inputs == null )
				throw new ArgumentNullException( "inputs" );

			if( inputs.Length == 0 )
				throw new ApplicationException( "Please select the FOV(s) to be processed." );
			
			ArrayList classfiedSubsets = new ArrayList();

			if( !ApplyFuzzyLogic( recipe, new ArrayList( inputs ),
				ref classfiedSubsets, true, false, applyRange, jobController ) )
			{
				return false;
			}

			foreach( Subset subset in classfiedSubsets )
			{
				ObjectManager.Instance.Import( subset );
			}

			return true;
		}

		#region process RTree attributes
		/// <summary>
		/// Writes the slider value into whichever recognition frame is active when the value
		/// changes.
		/// </summary>
		private void rtreeMaxDepthTrackBar_ValueChanged( Object sender, EventArgs e )
		{
			RecognitionFrame theFrame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
			if( theFrame == null ) return;

			if( rtreeParameterControl != null )
			{
				theFrame.MaxDecisionTreeDepth = rtreeParameterControl.MaxTreeDepthTrackBar.Value;
			}
		}

		/// <summary>
		/// Copies the popup's check box into the module flag that later tree creation reads.
		/// </summary>
		private void allowMeasSelectionCheckbox_CheckedChanged( Object sender, EventArgs e )
		{
			if( rtreeParameterControl != null )
			{
				allowMeasurementSelection = rtreeParameterControl.AllowMeasurementSelection;
			}
		}

		private void allowOneSamplePerNodeCheckBox_CheckedChanged( Object sender, EventArgs e )
		{
			if( rtreeParameterControl != null )
			{
				allowOneSamplePerNode = rtreeParameterControl.AllowOneSamplePerNode;
			}
		}

		#endregion

		/// <summary>
		/// Creates a trajectory decision recipe from the active plain recognition frame. FOVs with
		/// a labeled track point are cloned with channel 0 and mask 0, the recipe gets a copy of
		/// the frame's template, and a new decision frame builds the tree and is shown. The counter
		/// is advanced even if no FOV qualifies.
		/// </summary>
		public void CreateDecisionRecipeForTrjectories()
		{
			RecognitionFrame recFrame =
				MainForm.Instance.ActiveMdiChild as RecognitionFrame;

			if( recFrame == null || recFrame.GetType().Name != "RecognitionFrame" )
			{
				Msg.Info( "A non-recipe window is required." );
				return;
			}

			if( recFrame.LabelMgr == null )
			{
				Msg.Info( "Object labeling is not initialized." );
				return;
			}


			DecisionRecipe theRecipe = new DecisionRecipe();
			theRecipe.Name = "Traj Decision Procedure " + decisionRecipeCounter.ToString();
			theRecipe.TargetType = LabelingType.Trajectory;

			decisionRecipeCounter++;

			int channelIndex = 0;
			int maskIndex = 0;

			FieldList theFovList = GetFOVsWithLabeledTrajectories( recFrame.FList, channelIndex, maskIndex, recFrame.LabelMgr.Template );
			if( theFovList != null && theFovList.Fields.Count > 0 )
			{
				theRecipe.SetFovList( theFovList );
			}
			else
			{
				return;
			}
			theRecipe.SetFovListName( "List of " + theRecipe.Name );

			theRecipe.Template = recFrame.LabelMgr.Template.Clone() as LabelTemplate;

			// create the regulation tree and display the recipe
			MiningRecipeFrame miningframe = new MiningRecipeFrame( theRecipe );
			miningframe.MdiParent = MainForm.Instance;
			miningframe.MaxDecisionTreeDepth = recFrame.MaxDecisionTreeDepth;
			miningframe.CreateRegulationTree( allowMeasurementSelection, allowOneSamplePerNode, new DummyJobController() );

			miningframe.ShowObjectBoundary = true;
			miningframe.EnableLabeling = false;
			miningframe.TogglePerformLabelingSelected = true;

			ObjectManager.Instance.Import( theRecipe );
			miningframe.FitToImage();
			miningframe.Show();
		}

		/// <summary>
		/// Track-point version of the trajectory creator. It clones with the viewer's active
		/// channel and mask, sets the TrackPoint target and uses the same name prefix.
		/// </summary>
		public void CreateDecisionRecipeForTrackPts()
		{
			RecognitionFrame recFrame =
				MainForm.Instance.ActiveMdiChild as RecognitionFrame;

			if( recFrame == null || recFrame.GetType().Name != "RecognitionFrame" )
			{
				Msg.Info( "A non-recipe window is required." );
				return;
			}

			if( recFrame.LabelMgr == null )
			{
				Msg.Info( "Object labeling is not initialized." );
				return;
			}

			DecisionRecipe theRecipe = new DecisionRecipe();
			theRecipe.Name = "Traj Decision Procedure " + decisionRecipeCounter.ToString();
			theRecipe.TargetType = LabelingType.TrackPoint;

			decisionRecipeCounter++;

			FieldList theFovList = GetFOVsWithLabeledTrajectories( recFrame.FList,
				recFrame.Viewer.ActiveChannelIndex, recFrame.Viewer.ActiveMaskIndex, recFrame.LabelMgr.Template );
			if( theFovList != null && theFovList.Fields.Count > 0 )
			{
				theRecipe.SetFovList( theFovList );
			}
			else
			{
				return;
			}
			theRecipe.SetFovListName( "List of " + theRecipe.Name );

			theRecipe.Template = recFrame.LabelMgr.Template.Clone() as LabelTemplate;

			// create the regulation tree and display the recipe
			MiningRecipeFrame miningframe = new MiningRecipeFrame( theRecipe );
			miningframe.MdiParent = MainForm.Instance;
			miningframe.MaxDecisionTreeDepth = recFrame.MaxDecisionTreeDepth;
			miningframe.CreateRegulationTree( allowMeasurementSelection, allowOneSamplePerNode, new DummyJobController() );

			miningframe.ShowObjectBoundary = true;
			miningframe.EnableLabeling = false;
			miningframe.TogglePerformLabelingSelected = true;

			ObjectManager.Instance.Import( theRecipe );
			miningframe.FitToImage();
			miningframe.Show();
		}

		/// <summary>
		/// Builds a track-point decision recipe from a saved tree file and a training dataset
		/// chosen in a parameter form prefilled from that tree. The recipe is imported before its
		/// template and tree are set, and an import exception is only logged at debug level.
		/// Cancelling the form returns null.
		/// </summary>
		public DecisionRecipe CreateDecisionRecipeFromPTree( string ptreePath )
		{
			DravoNia.Mining.RTree.Objects.RTree tree = new DravoNia.Mining.RTree.Objects.RTree( ptreePath );

			Views.RTreeParameterForm form = new Views.RTreeParameterForm();

			form.MaxCategories = tree.MaxNumCategories;
			form.MaxTreeDepth = tree.MaxDepth;
			form.Alpha = tree.Alpha;
			form.Beta = tree.Beta;
			form.IsCrispyTree = tree.ApplyAsCrispyTreeFlag;
					
			form.ShowDialog();

			if( form.IsCanceled )
			{
				return null;
			}

			string rtdPath = form.RtdPath;

			DecisionRecipe theRecipe = new DecisionRecipe();
			// The name number is the count of existing decision recipes plus one, so it can repeat
			// an existing name after a recipe is deleted.
			int id = ObjectManager.Instance.GetObjectCount( typeof( DecisionRecipe ) ) + 1;
			theRecipe.Name = "Decision Procedure " + id;
            // Recipes loaded this way are marked as not made by the wizard and not updateable.
            theRecipe.WizardCreatedRecipe = false;
            theRecipe.IsUpdateable = false;
			theRecipe.TargetType = LabelingType.TrackPoint;
			if( form.UseEventFrame )
			{
				theRecipe.EventFrameMeasurementName = form.EventFrameMeasurementName;
				theRecipe.EventFrameMeasurementValue = form.EventFrameMeasurementValue;
			}
			theRecipe.FirstFrameMeasurementName = form.FirstFrameMeasurementName;
			try
			{
				ObjectManager.Instance.Import( theRecipe );
			}
			catch( Exception ex )
			{
				Msg.Debug( ex );
			}
			// The explorer refreshes and selects the new recipe.
			MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.Update( theRecipe );
			MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.SelectedObject = theRecipe;

			DravoNia.Mining.RTree.Objects.RTreeDataSet ds = new DravoNia.Mining.RTree.Objects.RTreeDataSet( rtdPath );
			String dsName = rtdPath;
			ds.DataSetName = dsName;

			LabelTemplate template = new LabelTemplate();

			// Makes one label per dataset label name, with a value equal to its index and colors
			// reused in turn from the default list.
			for( int i = 0; i < ds.LabelNames.Length; i++ )
			{
				ObjectLabel newLabel = new ObjectLabel( ds.LabelNames[i],
					LabelTemplate.DefaultColors[i % LabelTemplate.DefaultColors.Length], (double)i,
					String.Empty );
				template.AddLabel( newLabel );
			}

			theRecipe.Template = template;

			int maxTreeDepth = form.MaxTreeDepth;
			int maxCategories = form.MaxCategories;
			int minSamplesPerNode = form.MinSamplesPerNode;
			double alpha = form.Alpha;
			double beta = form.Beta;
			DravoNia.Mining.RTree.Objects.RTree.RuleType_e ruleType =
				DravoNia.Mining.RTree.Objects.RTree.RuleType_e.OverlapAllMinimum;
			DravoNia.Mining.RTree.Objects.RTree.CriteriaType_e criteriaType =
				DravoNia.Mining.RTree.Objects.RTree.CriteriaType_e.CategoryOccurrences;

			// The one-sample-per-node setting overrides the minimum samples from the form.
			if( allowOneSamplePerNode )
				minSamplesPerNode = 1;

			// create a "fake" fov list
			ArrayList fovList = new ArrayList();

			if( maxCategories < ds.NumCategories )
				maxCategories = ds.NumCategories;

			// An empty FOV list is passed because the training data comes from the loaded dataset
			// file, not from fields.
			DravoNia.Mining.RTree.Objects.RTree tree2 = new DravoNia.Mining.RTree.Objects.RTree(
				fovList, ds, tree,
				ruleType, criteriaType,
				maxTreeDepth, maxCategories,
				alpha, beta, minSamplesPerNode );

			theRecipe.Tree = tree2;

			tree2.Name = theRecipe.Name;

			return theRecipe;
		}

		/// <summary>
		/// Clones a FOV with one channel, optionally one mask, and all its trajectories, copying
		/// each point's series, each track's statistics, labels by name and tracking state. The
		/// clone is imported, and every point is tagged with the clone's mask. A missing channel or
		/// mask returns the partial clone without importing it.
		/// </summary>
		protected Field ColoneFOVWithTrajectory( Field orgFov, int channelIndex, int maskIndex )
		{
			if( orgFov == null )
				return null;

			bool cloneData = true;
			bool srcCopy = true;
			ZTRange trange = new ZTRange( 0, orgFov.BaseSpan - 1 );

			Field newFov = orgFov.CloneBase( true );

			Image theChannelImage = ImagingUtility.GetChannel( orgFov, channelIndex );
			if( theChannelImage == null )
				return newFov;

			Image newChannelImage = theChannelImage.Clone( cloneData, srcCopy );
			ImagingUtility.AddChannel( newFov, newChannelImage );

			if( maskIndex >= 0)
			{
				Image theMaskImage = ImagingUtility.GetMask( orgFov, channelIndex, maskIndex );
				if( theMaskImage == null )
					return newFov;
				Image newMaskImage = theMaskImage.Clone( cloneData, srcCopy );
				ImagingUtility.AddMask( newFov, newMaskImage, channelIndex );
			}

			newFov.Name = orgFov.Name + "_Cloned";

			if( newFov.Tags.Contains( "Trajectories" ) )
				newFov.Tags.Remove( "Trajectories" );

			HashSet<Feature> trajectories = orgFov.GetTrajectories();
			if( trajectories == null || trajectories.Count == 0 )
				return newFov;

			ObjectLabelManager labelMgr = DataManager.Instance.GetDecisionLabelManager( orgFov );
			// The clone gets its own copy of the label template so that label objects are not
			// shared with the source FOV.
			ObjectLabelManager newLabelMgr = DataManager.Instance.GetDecisionLabelManager( newFov );
			newLabelMgr.LabelTmpl = labelMgr.LabelTmpl.Clone() as LabelTemplate;

			String[] srcSeriesMeasures = null;
			String[] srcStatMeasures = null;
			String[] dstSeriesMeasures = null;

			int i = 0;
			foreach( Feature trajectory in trajectories )
			{
				Feature trajHead = trajectory as Feature;
				Feature newTrajHead = trajHead.Clone();
				newTrajHead.Successor = null;    // no link is good for visualize multiple trajectories on a FOV
				newFov.Objects.Add( newTrajHead );
				newTrajHead.Field = newFov;
				newTrajHead.TrackingState = trajHead.TrackingState;

				int srcTrajID = DataManager.Instance.AcquireSampleID( trajHead );
				int newTrajID = DataManager.Instance.AcquireSampleID( newTrajHead );

				// Measure names are read from the first trajectory only and used for all of them.
				if( srcSeriesMeasures == null )
				{
					// get all track point measurements
					srcSeriesMeasures = DataManager.Instance.GetSeriesMeasures( srcTrajID, false );
				}
				if( srcStatMeasures == null )
				{
					// get all trajectory measurements
					srcStatMeasures = DataManager.Instance.GetStatMeasures( srcTrajID, false );
				}

				double[] srcValues = null;
				ZTRange srcRange = null;
				for( i = 0; i < srcSeriesMeasures.Length; i++ )
				{
					srcValues = DataManager.Instance.GetSeries(
						srcSeriesMeasures[i], srcTrajID, out srcRange );

					DataManager.Instance.AddSeries( srcSeriesMeasures[i],
						newTrajID, srcRange, srcValues );
				}
				// Track statistics are copied in one call.
				srcValues = DataManager.Instance.GetValues( srcStatMeasures, srcTrajID );
				DataManager.Instance.AddStats( srcStatMeasures, newTrajID, srcValues );

				ObjectLabel label = labelMgr.GetLabel( trajHead );
				if( label != null )
				{
					ObjectLabel newLabel = newLabelMgr.LabelTmpl.GetLabelByName( label.Name );
					newLabelMgr.Assign( newTrajHead, newLabel );
				}

				Feature featPos = newTrajHead;
				Feature featNeg = trajHead.Successor;
				while( featNeg != null )
				{
					// Destination names are taken once, from the first successor point. Values are
					// copied by position, so both lists must have the same order.
					if( dstSeriesMeasures == null )
					{
						dstSeriesMeasures = DataManager.Instance.GetSeriesMeasures( featNeg, false );
					}

					Feature newFeat = featNeg.Clone();
					newFov.Objects.Add( newFeat );
					newFeat.Field = newFov;
					newFeat.TrackingState = featNeg.TrackingState;

					int ffID = DataManager.Instance.AcquireSampleID( featNeg );
					int newFeatID = DataManager.Instance.AcquireSampleID( newFeat );
					
					// Cloned points are linked to the previous cloned point, rebuilding the chain
					// inside the new FOV; the clone of the head starts unlinked.
					featPos.Successor = newFeat;
					newFeat.Predecessor = featPos;

					srcRange = DataManager.GetSingleFrameRange( (int)featNeg.Location.T );

					for( i = 0; i < srcSeriesMeasures.Length; i++ )
					{
						srcValues = DataManager.Instance.GetSeries(
							srcSeriesMeasures[i], ffID );
						DataManager.Instance.AddSeries( dstSeriesMeasures[i],
							newFeatID, srcRange, srcValues );
					}

					label = labelMgr.GetLabel( featNeg );
					if( label != null )
					{
						ObjectLabel newLabel = newLabelMgr.LabelTmpl.GetLabelByName( label.Name );
						newLabelMgr.Assign( newFeat, newLabel );
					}

					featNeg = featNeg.Successor;
					featPos = newFeat;
				}
			}

			ValbeVio.MainGUI.MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.IgnoreObjectsRegistered = true;
			ObjectManager.Instance.Import( newFov );
			ValbeVio.MainGUI.MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.IgnoreObjectsRegistered = false;

			// set masks for every track
			HashSet<Feature> allTrks = newFov.GetTrajectories();
			// Every point of every cloned track points at the clone's mask; with no mask it gets
			// an empty GUID.
			Image mask = ImagingUtility.GetMask( newFov, channelIndex, maskIndex );
			Guid maskIDGuid = ( mask == null ) ? Guid.Empty : mask.ID;

			foreach( Feature trk in allTrks )
			{
				for( Feature t = trk.TrajectoryHead; t != null; t = t.Successor )
				{
					t.Tags["Mask"] = mask;
					t.Tags["MaskID"] = maskIDGuid;
				}
			}

			List<Feature> trackList = new List<Feature>( allTrks.Count );
			trackList.AddRange( allTrks );
			// The track list is stored on channel 0 and the given mask, under 'Trajectories'.
			if( trackList != null && trackList.Count > 0 )
			{
				int index = 0;
				ImagingUtility.SetChannelMaskTagObject(
					newFov, index, maskIndex, "Trajectories", trackList, false );
			}
			return newFov;
		}

		/// <summary>
		/// Handles requests for a new decision recipe data group; other requests pass through
		/// untouched.
		/// </summary>
		private void Instance_NewDataGroup( object sender, System.ComponentModel.CancelEventArgs e )
		{
			DataCancelEventArgs args = e as DataCancelEventArgs;
			if( args == null )
			{
				return;
			}

			if( args.Data != typeof( DecisionRecipe ) )
			{
				return;
			}

			// The decision wizard is opened instead, and the default new-data-group handling is
			// cancelled.
			WizardStringHack.Invoke( "Decision" );

			args.Cancel = true;
		}

		/// <summary>
		/// Clones each FOV that has at least one labeled track point, once, with the given channel
		/// and mask. FOVs without a decision label manager are skipped, and null is returned when
		/// none qualify.
		/// </summary>
		public FieldList GetFOVsWithLabeledTrajectories( FieldList theFovList, int channelIndex, int maskIndex, LabelTemplate labelTemplate )
		{
			// count how many labeled objects
			FieldList dataFovs = new FieldList();

			foreach( Field fov in theFovList.Fields )
			{
				ObjectLabelManager labelMgr = DataManager.Instance.GetDecisionLabelManager( fov );
				if( labelMgr == null )
					continue;

				foreach( Feature trjHead in fov.GetTrajectories() )
				{
					Feature trj = trjHead;
					bool fovHasDecisionTrainingDataLabel = false;
					while( trj != null )
					{
						// One labeled point anywhere in any trajectory makes the whole FOV cloned
						// once; the search then stops for this FOV.
						if( labelMgr.LabelTable.Contains( trj ) )
						{
							// create FOVs for decision recipe
							Field newDataFov = ColoneFOVWithTrajectory( fov, channelIndex, maskIndex );
							dataFovs.Add( newDataFov );
							fovHasDecisionTrainingDataLabel = true;
							break;
						}

						trj = trj.Successor;
					}

					if( fovHasDecisionTrainingDataLabel )
						break;
				}
			}

			if( dataFovs.Fields.Count == 0 )
				return null;

			return dataFovs;
		}
		#endregion
	}
}
