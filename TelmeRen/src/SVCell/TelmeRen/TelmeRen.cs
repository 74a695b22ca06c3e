using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Controls;
using SVCell.TelmeRen;

using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using ValbeVio.Presentation.Interfaces;
using SVCell.TelmeRen.Controls;
using SVCell.TelmeRen.ViewModels;
using SVCell.TelmeRen.Views;
using ValbeVio.TelmeRen;
using ValbeVio.TelmeRen.Views;
using ValbeVio.Presentation.ViewModels;
using ValbeVio.Presentation.Support;


using DravoNia.Modeling;
using Action = System.Action;
using DravoNia.Modeling.Documentation;
using DravoNia.Recipe;
using DravoNia.Utility;
using DravoNia.Imaging;

using ValbeVio.LicenseControl;
using ValbeVio.SVEnhancement.ViewModels;
using ValbeVio.Presentation.Views;

using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Utility.WPF;
using ValbeVio.MainGUI.ViewModels.BioCT;
using SVCell.TelmeRen.PartitionWizard;
using SVCell.CyriRex.Recipes;
using ValbeVio.SVInterface;

namespace SVCell.TelmeRen
{
	[Module("Wizard")]
	[Spec(2650)]
	public class TelmeRen : SVModule
	{
		internal static LogMessenger Msg = new LogMessenger("TelmeRen");

		public static bool HelpFileDelimitedByDashes = false;

		#region Constants

		/// <summary>
		/// Maximum size of the images in pixels
		/// </summary>
		public const int MAX_TEACHING_IMAGE_SIZE = 400000000;

		/// <summary>
		/// Maximum number of non-empty channels
		/// </summary>
		public const int MAX_TEACHING_CHANNEL_COUNT = 32;

		/// <summary>
		/// Maximum number of channel bytes of a teaching image.
		/// </summary>
		public const long MAX_TEACHING_CHANNEL_BYTES = 4000000000L;

		/// <summary>
		/// Channel bytes estimate for FOV set wizard decompression.
		/// </summary>
		public const long MAX_TEACHING_FOV_SET_CHANNEL_BYTES = MAX_TEACHING_CHANNEL_BYTES * 90;

		/// <summary>
		/// Maximum number of Z Stacks
		/// </summary>
		public const int MAX_Z_STACKS = 300;

		#endregion

		#region Private Members

		static TelmeRen instance = null;

		private WizardLaunchDialog wizardLaunchPad;

		// This object contains the TelmeRen control panel user control.
		protected TelmeRenUserControl wizardPanel = null;

		// A Wizard is an MDI child of the main image view.
		protected TelmeRenForm activeWizardForm = null;

		// The WPF versions of new wizards get displayed in this form
		protected Controls.TelmeRenWpfForm activeWpfWizardForm = null;

		private static RecipeWizardDisplayFrame wizardDisplayFrame;

		#endregion

		#region Events

		/// <summary>
		/// Raised when the wizard panel is closed.
		/// </summary>
		public event EventHandler OnApplicationWizardClose;

		#endregion

		/// <summary>
		/// Display frame of the docked recipe wizard.
		/// </summary>
		public static RecipeWizardDisplayFrame WizardDisplayFrame
		{
			get { return wizardDisplayFrame; }
			set { wizardDisplayFrame = value; }
		}

		/// <summary>
		/// The registered instance of this module.
		/// </summary>
		public static TelmeRen Instance
		{
			get { return instance; }
		}

		public override string TreeViewIconsName
		{
			get { return "Brown"; }
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public TelmeRen()
		{
			tbamm.MainBarManager.PopupOpen += new DevComponents.DotNetBar.DotNetBarManager.PopupOpenEventHandler(this.MainBarManager_PopupOpen);

			// Launch Tracking Wizard when a new data group comes
			CoreModule.Instance.NewDataGroup += new CancelEventHandler(Instance_NewDataGroup);

			// Register the instance of this class.
			instance = this;

			// Change Wizard Launch Menu function 
			if (GlobalInfo.ProductConfiguration != ProductConfig.ArrayScan)
			{
			MainForm.Instance.MainMenu.LaunchWizards = OnWizardLaunchMenu;
			}

			ApplicationStateModel.WizardStringHack = dnbLaunchHack;
		}

		#region Wizards called when New Start, used to be in statics file.

		/// <summary>
		/// Used to verify if a new Wizard interaction can be started.
		/// </summary>
		/// <returns>True if a wizard session is already active and a new one cannot be started.</returns>
		public static bool FindActiveWizardSession()
		{
			MainForm _mainForm = MainForm.Instance;

			// The session checks run in order: teaching or learn mode first, then open application
			// wizard panels, then MDI wizard forms, and finally any FOV animation. The first match
			// stops the launch.
			if ((CoreModule.InWizardMode || CoreModule.InLearnMode))
			{
				Msg.Error("Cannot start a new Wizard session because there is already an active teaching session.");
				return true;
			}

			// If there are wizard user controls active then exit:
			foreach (Control control in _mainForm.WizardPanel.Controls)
			{
				if (control is ApplicationWizard &&	(ApplicationWizard)control != null && !((ApplicationWizard)control).IsDisposed)
				{
					Msg.Error("Cannot start a new Wizard session because there is already an active teaching session.");
					return true;
				}
			}

			// If there are wizard windows active then exit:
			foreach (Form child in _mainForm.MdiChildren)
			{
				if (child is TelmeRenForm)
				{
					Msg.Error("Cannot start a new Wizard session because there is one currently active.");
					return true;
				}
				// Disable apply when FOV is animating
				else if (child is RecognitionFrame)
				{
					RecognitionFrame frame = (RecognitionFrame)child;

					if (frame != null && frame.IsAnimating)
					{
						Msg.Error("Cannot apply recipe while FOV is animating.");
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Used when current session was canceled from code but active wizard form could be disposed later.
		/// </summary>
		public static void CloseActiveWizardSession()
		{
			MainForm _mainForm = MainForm.Instance;
			foreach (Control control in _mainForm.WizardPanel.Controls)
			{
				if (control is ApplicationWizard &&
					(ApplicationWizard)control != null && !((ApplicationWizard)control).IsDisposed)
				{
					((ApplicationWizard)control).CloseWizard();
				}
			}
		}

		#endregion Wizards called when New Start, used to be in statics file.

		void Instance_NewDataGroup(object sender, System.ComponentModel.CancelEventArgs e)
		{
			DataCancelEventArgs eventArgs = e as DataCancelEventArgs;
			if (eventArgs == null)
			{ return; }

			// A new tracking data group launches the tracking wizard. The event is cancelled so
			// the default handling does not also run.
			if (eventArgs.Data == typeof(ValbeVio.SVTracking.Recipes.TrackingRecipe))
			{
				this.OnTrackingWizard();
				eventArgs.Cancel = true;
			}
		}


		public void OnWizardLaunchMenu()
		{
			if (wizardLaunchPad == null || wizardLaunchPad.IsDisposed)
			{
				wizardLaunchPad = new WizardLaunchDialog();
				wizardLaunchPad.LaunchClicked += wizardLaunchPad_LaunchClicked;
			}

			// If the measurement check leaves valid false, the error message changes. The list
			// always holds Enhancement, though, so it is never empty.
			bool valid = true;
			List<string> lst = new List<string>();
			if (SVLicenseControl.Instance.Check(SVLicenseControl.SegmentationFeature))
			{
				lst.Add("Segmentation");
				lst.Add("Partition");
			}

			if (SVLicenseControl.Instance.Check(SVLicenseControl.MeasurementFeature, out valid))
			{
				lst.Add("Measurement");
			}
			if (SVLicenseControl.Instance.Check(SVLicenseControl.DecisionFeature))
			{
				lst.Add("Decision");
			}
			if (SVLicenseControl.Instance.Check(SVLicenseControl.TrackingFeature))
			{
				lst.Add("Tracking");
			}
			lst.Add("Enhancement");

			if (lst.Count > 0)
			{
				this.wizardLaunchPad.PopulateWizardCollection(lst.ToArray());
				this.wizardLaunchPad.ShowDialog(MainForm.Instance);
			}
			else
			{
				if (valid)
				{
					Msg.Error("No valid HASP detected.");
				}
				else
				{
					Msg.Error("There are no wizards supported by the current license.");
				}
			}

		}

		void wizardLaunchPad_LaunchClicked(object sender, DataEventArgs e)
		{
			if (e == null) { return; }
			string item = e.Data.ToString();
			this.dnbLaunchHack(item);
		}

		private void dnbLaunchHack(string wizardName)
		{
			switch (wizardName)
			{
				case "Segmentation":
					this.OnSegmentationWizard();
					break;

				case "Partition":
					this.OnPartitionWizard();
					break;

				 case "Measurement":
					 this.OnMeasurementWizard();
					 break;

				case "Enhancement":
					this.OnEnhancementWizard();
					break;

				case "Tracking":
					this.OnTrackingWizard();
					break;

				case "Decision":
					this.OnDecisionWizard();
					break;

				case "TemplateMatching":
					this.OnTemplateMatchingWizard();
					break;
			}
		}

		/// <summary>
		/// PopupOpen event handler for MainForm Window menu.
		/// </summary>
		private void MainBarManager_PopupOpen(object sender, DevComponents.DotNetBar.PopupOpenEventArgs e)
		{
			// Enable/disable the wizard menu depending on which mdi window is current.
			DevComponents.DotNetBar.ButtonItem menuItem = sender as DevComponents.DotNetBar.ButtonItem;
			if (menuItem == null) { return; }

			if (menuItem.Name != "ToolsMenu") { return; }
			// Get wizard lauch and show item
			DevComponents.DotNetBar.BaseItem barItem = tbamm.GetBarItem(menuItem, "WizardLaunchMenu");
			// The wizard launch menu is enabled only with a segmentation or measurement license
			// and only while the active MDI child is not a wizard form.
			if (SVLicenseControl.Instance.Check(SVLicenseControl.SegmentationFeature) ||
				SVLicenseControl.Instance.Check(SVLicenseControl.MeasurementFeature))
			{
				if (!(MainForm.Instance.ActiveMdiChild is TelmeRenForm))
				{
					barItem.Enabled = true;
				}
				else
				{
					barItem.Enabled = false;
				}
			}
			else
			{
				barItem.Enabled = false;
			}
		}

		/// <summary>
		/// Handles the item clicked event to open up a specific wizard.
		/// </summary>
		protected override void HandleGlobalItemClicked(object sender, EventArgs e)
		{
			DevComponents.DotNetBar.BaseItem baseItem = sender as DevComponents.DotNetBar.BaseItem;

			if (baseItem == null)
			{ return; }

			String name = ToolBarAndMenuManager.Instance.GetItemBaseName(baseItem);
			IModel recipe = oe.RecipesTreeView.SelectedObject;
			if (name.Contains("Wizard"))
			{
				// The convert wizard does not have a recipe launcher (obviously), but we need to interrupt the process here.
				if (name == "WizardConvert" && recipe is IUpdatableRecipe && !(recipe as IUpdatableRecipe).WizardCreatedRecipe)
				{
					ConvertRecipe(recipe);
					return;
				}
				// Every wizard launch below requires that no other teaching session, wizard panel
				// or wizard form is active.
				if (FindActiveWizardSession())
				{ return; }
				if (name == "LaunchRecipeWizard" && recipe is IRecipeCollection)
				{
					LaunchApplicationWizard((IRecipeCollection)recipe);
					return;
				}


				if (recipe is IUpdatableRecipe)
				{
					// GetUpdateWizard returns null for recipe types it opens through other routes
					// or does not handle. In that case the decision, tracking and template
					// matching branches below get a chance.
					activeWizardForm = GetUpdateWizard(name, recipe as IUpdatableRecipe);

					if (activeWizardForm != null)
					{
						// Set up event handling and create the Wizard Form window.
						SetUpHandlers(activeWizardForm);

						CoreModule.InWizardMode = true;

						WizardBeacon.DisplayAndDockWizard(activeWizardForm, MainForm.Instance);
					}
					else if (recipe is DecisionRecipe)
					{
						LaunchDecisionWizard(recipe as IRecipe);
					}
					else if (recipe is ValbeVio.SVTracking.Recipes.TrackingRecipe)
					{
						LaunchTrackingWizard(recipe as IRecipe, false);
					}
					else if (recipe is ValbeVio.SVRecognition.TemplateMatching.TemplateMatchingRecipe)
					{
						LaunchTemplateMatchingWizard(recipe as IRecipe);
					}
				}

			}
			else if (name == "LaunchRecipeConsole")
			{
				if(recipe is IRecipeCollection)
				{
					launchRecipeConsole((IRecipeCollection)recipe);
				}
			}
		}

		[Spec(554)]
		private TelmeRenForm GetUpdateWizard(String itemName, IUpdatableRecipe recipe)
		{
			// Any menu item name containing "Edit" selects edit mode. Every other name selects
			// update mode, which only the segmentation form uses.
			bool editing = itemName.Contains("Edit");

			WizardMode wizardMode = editing ? WizardMode.EditMode : WizardMode.UpdateMode;

			TelmeRenForm wizardForm = null;

			if (recipe is ValbeVio.SVMeasurement.WizardRecipes.WizardMeasurementRecipe)
			{
				wizardForm = new MeasurementWizardForm((ValbeVio.SVMeasurement.WizardRecipes.WizardMeasurementRecipe)recipe,	FieldList.GetEmptyFieldList());
			}
			
			else if (recipe is ValbeVio.SVRecognition.Recipes.RecognitionRecipe)
			{
				wizardForm = new SegmentationWizardForm((ValbeVio.SVRecognition.Recipes.RecognitionRecipe)recipe, wizardMode);
			}
			else if (recipe is ValbeVio.SVEnhancement.Recipes.EnhancementRecipe)
			{
				// Only developers get the enhancement wizard form. Everyone else gets the recipe
				// displayed, and the method returns null.
				if (Settings.IsDeveloper)
				{
					wizardForm = new EnhancementWizardForm((ValbeVio.SVEnhancement.Recipes.EnhancementRecipe)recipe, getLoadedImages(), WizardMode.UpdateMode);
				}
				else
				{
					ViewManager.Instance.Display((ValbeVio.SVEnhancement.Recipes.EnhancementRecipe)recipe);
				}
			}
			else if (recipe is ValbeVio.SVRecognition.Partition.NewPartitionRecipe)
			{
				wizardForm = new PartitionWizard.PartitionWizardForm(recipe as ValbeVio.SVRecognition.Partition.NewPartitionRecipe, getLoadedImages(), WizardMode.UpdateMode);
			}
			else if (recipe is ValbeVio.SVRecognition.DataModels.SegmentationRecipe)
			{
				ValbeVio.SVRecognition.SVRecognition.LaunchSegmentationWizard(recipe as ValbeVio.SVRecognition.DataModels.SegmentationRecipe, null, false, false);
			}
			else if (recipe is ValbeVio.SVRecognition.PixelClassifier.PixelClassifierRecipe)
			{
				ValbeVio.SVRecognition.SVRecognition.LaunchPixelClassifierWizard(recipe as ValbeVio.SVRecognition.PixelClassifier.PixelClassifierRecipe, null, false, false);
			}
			return wizardForm;
		}

		/// <summary>
		/// Collects all fields loaded in the FOV tree, excluding experiment lists.
		/// </summary>
		private static FieldList getLoadedImages()
		{
			// can't Clone fields, because it is later used to replace a field in a measurement wizard.
			// hence any operation with a cloned field can't be seen in the measurement wizard it self
			List<Field> list = MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.GetObjects<Field>();

			List<FieldList> flists = MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.GetObjects<FieldList>();

			foreach (FieldList flist in flists)
			{
				if (!BioCTUtil.IsExperimentList(flist))
				{
					foreach (Field field in flist.Fields)
					{
						if (!list.Contains(field))
						{
							list.Add(field);
						}
					}
				}
			}

			return new FieldList(list);
		}

		/// <summary>
		/// Updates an older recognition recipe to a recipe with all parameters initialized. 
		/// </summary>
		/// <param name="convertingModel"></param>
		private bool ConvertRecipe(IModel convertingModel)
		{
			if (convertingModel is ValbeVio.SVRecognition.Recipes.RecognitionRecipe)
			{
				DialogResult result = System.Windows.Forms.MessageBox.Show("To use the wizard on this older recipe, it must be converted.  Continue?", "Convert recipe", MessageBoxButtons.OKCancel);
				if (result == DialogResult.Cancel)
					return false;
				ValbeVio.SVRecognition.Recipes.RecognitionRecipe convertingRecipe = convertingModel as ValbeVio.SVRecognition.Recipes.RecognitionRecipe;

				// When the recipe has no learning set, the user is asked to load a teaching image.
				// If the learning set is still empty afterwards, the conversion is abandoned.
				if (convertingRecipe.LearningSet.Fields.Count <= 0)
					UpdateLearningSet(convertingRecipe);

				if (convertingRecipe.LearningSet.Fields.Count <= 0)
				{
					System.Windows.Forms.MessageBox.Show("Conversion cancelled");
					return false;
				}
				bool update_from_scratch = false;

				result = System.Windows.Forms.MessageBox.Show("Do you want to require update from scratch for this recipe?", "Update from scratch", MessageBoxButtons.YesNo);
				if (result == DialogResult.Yes)
					update_from_scratch = true;

				ValbeVio.SVRecognition.Recipes.RecognitionRecipe currentRecipe1 = convertingModel as ValbeVio.SVRecognition.Recipes.RecognitionRecipe;
				ValbeVio.SVRecognition.Recipes.RecognitionChannelRecipe crRecipe = currentRecipe1.ActiveChannelRecipe;
				// Only the active channel recipe's sub-recipes are parameterized and get the
				// update-from-scratch flag.
				foreach (ValbeVio.SVRecognition.Recipes.RecognitionChannelSubRecipe subRecipe in crRecipe.SubRecipes)
				{
					if (!subRecipe.ThresholdRecipe.Parameterized)
						subRecipe.ThresholdRecipe.Parameterized = true;
					subRecipe.UpdateFromScratch = update_from_scratch;
				}

				setConvertedRecipeWizardValues(convertingRecipe);

				return true;
			}
			else
			{
				System.Windows.Forms.MessageBox.Show("Recipe is out of date and no conversion exists");
				return false;
			}
		}

		private static void setConvertedRecipeWizardValues(ValbeVio.SVRecognition.Recipes.RecognitionRecipe convertingRecipe)
		{
			convertingRecipe.WizardCreatedRecipe = true;
			convertingRecipe.IsUpdateable = true;

			bool found = false;
			int channelIndex = 0;
			int maskIndex = 0;

			// This finds the first channel and mask that have a threshold recipe. If none has one,
			// both indices end at the array lengths rather than at a valid slot.
			for (channelIndex = 0; channelIndex < convertingRecipe.ChannelRecipes.Length; channelIndex++)
			{
				ValbeVio.SVRecognition.Recipes.RecognitionChannelRecipe channelRecipe = convertingRecipe.ChannelRecipes[channelIndex];

				for (maskIndex = 0; maskIndex < channelRecipe.SubRecipes.Length; maskIndex++)
				{
					ValbeVio.SVRecognition.Recipes.RecognitionChannelSubRecipe subRecipe = channelRecipe.SubRecipes[maskIndex];
					found = (subRecipe.ThresholdRecipe != null);
					if (found)
						break;
				}
				if (found)
					break;
			}
			convertingRecipe.WizardChannelIndex = channelIndex;
			convertingRecipe.WizardMaskIndex = maskIndex;
		}

		private void UpdateLearningSet(IUpdatableRecipe needsLearningSet)
		{
			Field measurementField = null;

			IModel[] fovs = MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.Objects;

			foreach (IModel model in fovs)
			{
				if (model is Field)
				{
					measurementField = model as Field;
					break;
				}
			}

			// The prompt repeats until a field is loaded or the user answers No. Answering No
			// leaves the learning set unchanged.
			while (measurementField == null)
			{
				if (System.Windows.Forms.MessageBox.Show("You need to load a teaching image in order to convert.\nWould you like to continue?", "Enhancement Recipe", MessageBoxButtons.YesNo) == DialogResult.Yes)
				{
					if (CommonFileDialog.OpenFiles())
					{
						IModel[] added = ObjectManager.Instance.Load(CommonFileDialog.OpenFileNames);
						foreach (IModel model in added)
						{
							if (model is FieldList)
							{
								// When a field list is loaded, only its first field is used. An
								// empty list would fail here.
								measurementField = (model as FieldList).Fields[0];
								break;
							}
							else if (model is Field)
							{
								measurementField = model as Field;
								break;
							}
						}
					}
				}
				else
				{
					return;
				}
			}
			// The learning set holds a clone of the field, so the field in the FOV tree is left
			// alone.
			needsLearningSet.LearningSet = new FieldList(measurementField.Clone(0, 0, true, false, false, true));
		}

		#region Launch Wizards
		public void LaunchApplicationWizard(IRecipeCollection list)
		{
			if (FindActiveWizardSession())
			{ return; }

			showWizardPanel(new ApplicationWizard(list, MainForm.Instance, getLoadedImages()));
		}

		[Spec(2648)]
		[Spec(2649)]
		public void LaunchDecisionWizard(IRecipe recipe)
		{
			if (TelmeRen.FindActiveWizardSession())
			{ return; }

			TelmeRenUserControl decisionWizard = null;

			if (recipe is DecisionRecipe)
			{
				decisionWizard = new DecisionWizard((DecisionRecipe)recipe);
			}
			else
			{
				decisionWizard = new DecisionWizard((DecisionRecipe)null);
			}
			showWizardPanel(decisionWizard);
		}

		public void LaunchTrackingWizard(IRecipe recipeList, bool fromLaunchDialog)
		{
			if (FindActiveWizardSession())
			{ return; }

			showWizardPanel(new TrackingWizard(recipeList, fromLaunchDialog, WizardMode.TeachingMode));
		}

		public void LaunchTemplateMatchingWizard(IRecipe recipeList)
		{
			if (FindActiveWizardSession())
			{ return; }

			activeWpfWizardForm = new SVCell.TelmeRen.Controls.TelmeRenWpfForm(new ValbeVio.SVRecognition.TemplateMatching.TemplateMatchingRecipeFrame(recipeList));

			CoreModule.InWizardMode = true;

			WizardBeacon.DisplayAndDockWizard(activeWpfWizardForm, MainForm.Instance);
		}

		// Display panel in the tabbed window which will hold it.
		private void showWizardPanel( TelmeRenUserControl newPanel)
		{
			wizardPanel = newPanel;
			wizardPanel.Dock = DockStyle.Fill;
			wizardPanel.Disposed += new EventHandler(HandleWizardPanelDisposed);

			// Set up global flags:
			CoreModule.InWizardMode = true;

			// Put the wizard panel on the form:
			if (!MainForm.Instance.WizardPanel.Controls.Contains(wizardPanel))
			{
				MainForm.Instance.WizardPanel.Controls.Add(wizardPanel);
			}
			// The layout is saved after the panel is assigned, because the panel width depends on
			// whether wizardPanel is an ApplicationWizard.
			saveLayoutSettings();
			WizardBeacon.IsMainMenuBarVisible = false;

			wizardPanel.BringToFront();
            WizardBeacon.SetFrameIconIfNeeded();
            WizardBeacon.GetMainForm().WizardPanel.BringToFront();
		}
		#endregion Launch Wizards

		#region The Obvious Wizards

		/// <summary>
		/// PopUp Menu event to launch the Application Wizard.
		/// </summary>
		public void OnApplicationWizard()
		{
			LaunchApplicationWizard(null);
		}

		public void OnDecisionWizard()
		{
			LaunchDecisionWizard(null);
		}

		/// <summary>
		/// PopUp Menu event to launch the Segmentation Wizard.
		/// </summary>
		public void OnSegmentationWizard()
		{
			if (FindActiveWizardSession())
			{ return; }

			// A new segmentation procedure, imported before 017's segmentation wizard teaches it.
			var recipe = new ValbeVio.SVRecognition.DataModels.SegmentationRecipe();
			recipe.Name = WizardBeacon.GetDefaultProcedureName("Segmentation Procedure", typeof(ValbeVio.SVRecognition.DataModels.SegmentationRecipe));
			ObjectManager.Instance.Import(recipe);
			ValbeVio.SVRecognition.SVRecognition.LaunchSegmentationWizard(recipe, null, false, true);
		}

		public void OnTemplateMatchingWizard()
		{
			if (FindActiveWizardSession())
			{ return; }

			activeWpfWizardForm = new SVCell.TelmeRen.Controls.TelmeRenWpfForm(new ValbeVio.SVRecognition.TemplateMatching.TemplateMatchingRecipeFrame());
			CoreModule.InWizardMode = true;
			WizardBeacon.DisplayAndDockWizard(activeWpfWizardForm, MainForm.Instance);
		}

		/// <summary>
		/// PopUp Menu event to launch the Enhancement Wizard.
		/// </summary>
		public void OnEnhancementWizard()
		{
			if (SVLicenseControl.Instance.Check(SVLicenseControl.BaseConfigurationFeature))
			{
				if (FindActiveWizardSession())
				{ return; }
				activeWizardForm = new EnhancementWizardForm(getLoadedImages());
				SetUpHandlers(activeWizardForm);
				CoreModule.InWizardMode = true;
				WizardBeacon.DisplayAndDockWizard(activeWizardForm, MainForm.Instance);
			}

			// Else give someone the default enhancement recipe
			else
			{
				IModel model = ObjectManager.Instance.BuildDefault(typeof(ValbeVio.SVEnhancement.Recipes.EnhancementRecipe));

				if (model == null || !(model is ValbeVio.SVEnhancement.Recipes.EnhancementRecipe))
				{ return; }

				ValbeVio.SVEnhancement.Recipes.EnhancementRecipe rcp = (model as ValbeVio.SVEnhancement.Recipes.EnhancementRecipe);
				ObjectManager.Instance.Import(rcp);
				MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.Update(rcp);
				ValbeVio.SVEnhancement.SVEnhancement.Instance.LastSelectedRecipe = rcp;
				MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.SelectedObject = rcp;
			}
		}

		/// <summary>
		/// PopUp Menu event to launch the Measurement Wizard.
		/// </summary>
		public void OnMeasurementWizard()
		{
			if (FindActiveWizardSession())
			{ return; }

			activeWizardForm = new MeasurementWizardForm((ValbeVio.SVMeasurement.WizardRecipes.WizardMeasurementRecipe)null, FieldList.GetEmptyFieldList());

			// Set up event handling and create the Wizard Form window.
			SetUpHandlers(activeWizardForm);

			CoreModule.InWizardMode = true;

			WizardBeacon.DisplayAndDockWizard(activeWizardForm, MainForm.Instance);
		}

		/// <summary>
		/// PopUp Menu event to launch the Partition Wizard.
		/// </summary>
		public void OnPartitionWizard()
		{
			if (FindActiveWizardSession())
			{ return; }

			activeWizardForm = new PartitionWizard.PartitionWizardForm();

			// Set up event handling and create the Wizard Form window.
			SetUpHandlers(activeWizardForm);

			CoreModule.InWizardMode = true;
			
			WizardBeacon.DisplayAndDockWizard(activeWizardForm, MainForm.Instance);
		}

		/// <summary>
		/// PopUp Menu event to launch the Tracking Wizard.
		/// </summary>
		public void OnTrackingWizard()
		{
			if (FindActiveWizardSession())
			{ return; }

			ValbeVio.SVTracking.Recipes.TrackingRecipe recipe = (ValbeVio.SVTracking.Recipes.TrackingRecipe)ValbeVio.SVTracking.SVTracking.Instance.BuildDefault(typeof(ValbeVio.SVTracking.Recipes.TrackingRecipe));
			LaunchTrackingWizard(recipe, true);
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Sets up the event handling process for handling when a Wizard is created.
		/// Puts this wizard class into hook to receive notification when the wizard window 
		/// is destroyed (disposed).
		/// </summary>
		private void SetUpHandlers(Control wizardControl)
		{
			wizardControl.Disposed += new EventHandler(HandleWizardDisposed);
		}

		/// <summary>
		/// Processes a notification that one of the Wizard forms is being destroyed.
		/// </summary>
		private void HandleWizardDisposed(Object sender, EventArgs e)
		{
			// Remove the event handler:
			activeWizardForm.Disposed -= new EventHandler(HandleWizardDisposed);

			// Reset wizard flags:
			CoreModule.InWizardMode = false;

			activeWizardForm = null;
			WizardBeacon.IsMainMenuBarVisible = true;
		}

		private Size originalExpandablePanelSize = new Size();

		private bool originalSplitterExpanded;
		private bool originalSplitterExpandable;

		FormWindowState originalWindowState;

		/// <summary>
		/// Processes a notification that the TelmeRen container form is being destroyed.
		/// </summary>
		private void HandleWizardPanelDisposed(Object sender, EventArgs e)
		{
			hideWizard();
		}

		private void hideWizard()
		{
			MainForm.Instance.WizardPanel.SendToBack();
			MainForm.Instance.WizardPanel.Controls.Remove(wizardPanel);

			wizardPanel = null;

			// Reset wizard flags:
			restoreLayoutSettings();
			CoreModule.InWizardMode = false;

			if (OnApplicationWizardClose != null)
			{
				OnApplicationWizardClose(null, null);
			}

			WizardBeacon.IsMainMenuBarVisible = true;
		}

		private void restoreLayoutSettings()
		{
			// This assumes saveLayoutSettings ran first. It restores the size, splitter flags and
			// window state captured there.
			var stamp = MainForm.Instance.DataExplorerPanelSplitter.ExpandableControl as Panel;
			stamp.Size = new System.Drawing.Size(originalExpandablePanelSize.Width, originalExpandablePanelSize.Height);

			MainForm.Instance.DataExplorerPanelSplitter.Expandable = originalSplitterExpandable;
			MainForm.Instance.DataExplorerPanelSplitter.Expanded = originalSplitterExpanded;

			if (MainForm.Instance.ActiveMdiChild != null)
				MainForm.Instance.ActiveMdiChild.WindowState = originalWindowState;
		}

		private void saveLayoutSettings()
		{
			// This can be called off the UI thread. In that case the call is posted to the tree
			// view's thread and this call returns before anything is saved.
			if (MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.InvokeRequired)
			{
				MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.BeginInvoke(new Action(saveLayoutSettings));
				return;
			}

			var stamp = MainForm.Instance.DataExplorerPanelSplitter.ExpandableControl as Panel;

			originalExpandablePanelSize = new Size(stamp.Size.Width, stamp.Size.Height);

			int width = 400;

			if (wizardPanel != null &&
				wizardPanel is ApplicationWizard)
			{
				width = 610;
			}

			// The data explorer panel gets a fixed size while a wizard runs: 400 wide, or 610 for
			// the application wizard, and always 668 high. The previous size is kept so
			// restoreLayoutSettings can put it back.
			stamp.Size = new System.Drawing.Size(width, 668);

			originalSplitterExpandable = MainForm.Instance.DataExplorerPanelSplitter.Expandable;
			// The splitter is locked open for the wizard. Its previous Expandable and Expanded
			// values are saved first so they can be restored.
			MainForm.Instance.DataExplorerPanelSplitter.Expandable = false;

			originalSplitterExpanded = MainForm.Instance.DataExplorerPanelSplitter.Expanded;

			MainForm.Instance.DataExplorerPanelSplitter.Expanded = true;

			// The window state is captured only when an MDI child is active. Otherwise the value
			// saved last time stays in place and may be restored later.
			if (MainForm.Instance.ActiveMdiChild != null)
				originalWindowState =
					MainForm.Instance.ActiveMdiChild.WindowState;
		}

		#endregion

		#region recipe console graphics

		private static RecognitionFrame createRecipeConsoleFrame(MainForm main)
		{
			/* setup the face region */
			RecognitionFrame consoleFrame = GlobalOperations.createDockedFrame(main);
			consoleFrame.ToolBarViewModel.SetState(false, false);
			consoleFrame.ToolBarViewModel.OnAll(
				delegate(UIItemViewModel item)
				{
					item.IsVisible = item.IsEnabled = true;
				}, UIItemID.FileOpen, UIItemID.FileBar);
			return consoleFrame;
		}

		private void launchRecipeConsole(IRecipeCollection list)
		{

			if (list != null)
			{
				// A collection with no sub-recipes is rejected. A null collection passes this
				// check.
				if (list.SubRecipes.Length == 0)
				{
					System.Windows.Forms.MessageBox.Show("Cannot update an empty procedure list.", "Error",
						 MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
			}

			MainForm main = MainForm.Instance;
			DockedWizardComponents dockedComponents = new DockedWizardComponents()
			{
				DockedFrame = createRecipeConsoleFrame(main),
				WizardPanel = main.WizardPanel,
				Recipe = list
			};

			// now we know what this solution is suppose to do, and can tell the various
			// handlers what this solution is suppose to do as well.
			dockedComponents.Finished = delegate()
			{
				List<Field> oldFields = dockedComponents.WizardInputFields.Fields;
				List<Field> newFields = dockedComponents.ResultingImage.Fields;
				RecipeWizardViewModel viewModel = dockedComponents.ViewModel.WizardViewModel;
				viewModel.CancelPendingOps();
				viewModel.ResetState();
				// need the display to have an empty image
				viewModel.ImageView = new FieldListViewModel(new FieldList());

				var replaceables = new Dictionary<RecognitionFrame, FieldList>();
				// The old and new field lists are paired by index, so newFields must hold at least
				// as many entries as oldFields. Each frame that shows an old field gets its own
				// list of the matching new fields.
				for (int i = 0; i < oldFields.Count; i++)
				{
					RecognitionFrame frame = ViewManager.Instance.GetTopView<RecognitionFrame>(oldFields[i]);
					if (frame != null)
					{
						if (!replaceables.ContainsKey(frame))
						{ replaceables.Add(frame, new FieldList(frame.FList.Name)); }

						FieldList temp = replaceables[frame];
						temp.Add(newFields[i]);
					}
				}

				// The frames are closed before the fields are replaced and are reopened with the
				// new lists afterwards, so no open view still points at a field that is being
				// swapped out.
				foreach (RecognitionFrame frame in replaceables.Keys)
				{
					frame.Close();
				}

				for (int i = 0; i < oldFields.Count; i++)
				{
					GlobalOperations.ReplaceFov(oldFields[i], newFields[i]);
				}

				foreach (RecognitionFrame frame in replaceables.Keys)
				{
					ViewManager.Instance.Display(replaceables[frame]);
				}
			};


			FieldList fieldList = getLoadedImages();
			dockedComponents.DockedFrame.FList = fieldList;

			var inputSelect = new DockedWizardImageSelectPage(dockedComponents, displayRecipePage);
			ElementHost host = HostControl(inputSelect);

			// The same delegate serves cancel and finish of a subwizard launched from the console,
			// so either button clears wizard mode and redisplays the docked components.
			cancelSubWiz = delegate()
			{
				CoreModule.InWizardMode = false;
				dockedComponents.Display();
			};
			finishSubWiz = cancelSubWiz;

			dockedComponents.DockedFrame.ViewerVM.DisableViewMode(ViewMode.TuningMode);
			// A snapshot of the recipe is taken before the console is shown.
			dockedComponents.Recipe.TakeSnapshot(null);

			dockedComponents.WizardPanel.Controls.Clear();
			dockedComponents.WizardPanel.Controls.Add(host);
			dockedComponents.Display();
		}

		private ElementHost HostControl(System.Windows.UIElement control)
		{
			return new ElementHost() { Dock = DockStyle.Fill, Child = control };
		}

		private void displayRecipePage(DockedWizardComponents dockedComponents)
		{
			MainForm mainForm = MainForm.Instance;
			WizardBeacon.WrapInFrozenState(delegate()
			{
				FieldList fileInput = new FieldList(dockedComponents.DockedFrame.SelectedFovs);
				dockedComponents.WizardInputFields = fileInput;
				WizardDockViewModel viewModel = CreateDockViewModel(mainForm);
				RecipeWizardDock wizard = new RecipeWizardDock(dockedComponents)
				{
					ViewModel = viewModel
				};
				dockedComponents.ViewModel = viewModel;


				var target = mainForm.ViewModelFactory.CreateViewModel(dockedComponents.Recipe) as IRecipeCollectionViewModel;

				wizard.ViewModel.RecipeSet.SelectedRecipe = target;
				wizard.ViewModel.WizardViewModel.Recipe = target;
				wizard.ViewModel.OriginalImageView = new FieldListViewModel(fileInput);
				// first calculation image to avoid confusion/errors
				dockedComponents.DockedFrame.T = 0;
				dockedComponents.DockedFrame.Z = 0;
				dockedComponents.DockedFrame.FList = wizard.ViewModel.WizardViewModel.ImageView.List;
				WizardDisplayFrame = new RecipeWizardDisplayFrame(dockedComponents.DockedFrame, wizard.ViewModel.WizardViewModel.ImageView);
				dockedComponents.WizardPanel.Controls.Clear();
				dockedComponents.WizardPanel.Controls.Add(HostControl(wizard));
				dockedComponents.DockedFrame.ZoomToAll();
			});
		}
		#endregion

		#region subrecipe Launch
		/// <summary>
		/// Creates the view model of the docked recipe wizard.
		/// </summary>
		/// <param name="mainForm">The main form supplying the factories.</param>
		public static WizardDockViewModel CreateDockViewModel(MainForm mainForm)
		{
			WizardDockViewModel model = new WizardDockViewModel();
			// this means that the wizard will create new recipe frames when running stuff
			model.ViewModelFactory = mainForm.ViewModelFactory;
			model.ViewFactory = mainForm.ViewFactory;
			model.SubWizardFactory = mainForm.WizardFactory;
			model.WizardViewModel = createRecipeWizardViewModel(mainForm, null);
			// now someone else will worry about setting this, but the model can't be empty...blow up.
			model.OriginalImageView = new FieldListViewModel(new FieldList());
			// Each new dock view model replaces the shared SubWizardKludge, so only the most
			// recently created model is refreshed when a subwizard finishes.
			SubWizardKludge = delegate()
			{
				model.WizardViewModel.Recipe.RefreshProperties();
				model.WizardViewModel.Recipe.IsModified = true;
			};

			return model;
		}

		private static RecipeWizardViewModel createRecipeWizardViewModel(MainForm mainForm,
														IRecipeCollectionViewModel recipeViewModel)
		{
			RecipeRunAllCommand sharedCommand = new RecipeRunAllCommand(
									 (IRecipe recipe, Field[] fields, ZTRange range, int channelIndex) =>
									 {
										 ValbeVio.SVInterface.SVInterface.ApplyRecipe(recipe, fields, new ZTRange[] { range },
												 channelIndex, new DummyJobController());
									 });

			// setup the wizard view model so that model changes are delegated to IRecipeCollectionViewModel
			RecipeWizardViewModel viewModel = new RecipeWizardViewModel(sharedCommand);
			viewModel.Recipe = recipeViewModel;

			// The first step is expanded when any steps exist.
			if (viewModel.Steps.Count > 0)
			{
				viewModel.Steps[0].IsViewExpanded = true;
			}
			return viewModel;
		}


		/// <summary>
		///  Set if you want the subwizard's cancel or done button to perform this action.
		/// </summary>
		static Action cancelSubWiz = null;
		static Action finishSubWiz = null;

		/// <summary>
		///  Use this to tell the application wizard models they were modified.
		/// </summary>
		public static Action SubWizardKludge;


		public static WizardDock ActingWizard { get; set; }


		#endregion subrecipe Launch

		#region BEGIN SUBWIZARD DISPLAY AND CALLBACKS

		/* view registration for subwizards */

		/// <summary>
		/// Registers the subwizards launched for the various recipe view models.
		/// </summary>
		/// <param name="viewFactory"></param>
		public override void RegisterRecipeViews(RecipeViewFactory viewFactory)
		{
			MainForm mainform = MainForm.Instance;
			IWizardFactory wizardFactory = mainform.WizardFactory;

			WizardInstantiator callback = (recipe, args) =>
			{
				// this is used by subwizard's cancel event to correctly close viewmodel changes
				subWizardViewModel = recipe;
				SegmentationWizardForm wizard = new SegmentationWizardForm(
					(ValbeVio.SVRecognition.Recipes.RecognitionRecipe)recipe.RecipeModel, args.TeachingSet);
				displaySubWizard(wizard, mainform);
				return wizard;
			};
			wizardFactory.RegisterType<ValbeVio.SVRecognition.ViewModels.RecognitionRecipeViewModel>(callback);

			/* do segmentation wizard hookups for the various types of segmentation recipes */
			WizardInstantiator launchCallback = (recipe, args) =>
			{
				var segmentationRecipe =
					((ValbeVio.SVRecognition.ViewModels.SegmentationRecipeViewModel)recipe).RecipeModel as ValbeVio.SVRecognition.DataModels.SegmentationRecipe;
				ValbeVio.SVRecognition.SVRecognition.LaunchSegmentationWizard(segmentationRecipe, args.TeachingSet.Fields, true, false);
				recipe.IsModified = true;
				recipe.RefreshProperties();
				return null;
			};
			wizardFactory.RegisterType<ValbeVio.SVRecognition.ViewModels.FluorescentSegmentationRecipeViewModel>(launchCallback);
			wizardFactory.RegisterType<ValbeVio.SVRecognition.ViewModels.SegmentationRecipeViewModel>(launchCallback);

			/* tracking wizard */
			wizardFactory.RegisterType<ValbeVio.SVTracking.ViewModels.TrackingRecipeViewModel>((recipe, args) =>
			{
				subWizardViewModel = recipe;
				NewTrackingWizardForm wizard = new NewTrackingWizardForm(recipe.RecipeModel as ValbeVio.SVTracking.Recipes.TrackingRecipe,
												 args.TeachingSet);
				displaySubWizard(wizard, mainform);
				return null;
			});

			/* partition wizard */
			wizardFactory.RegisterType<ValbeVio.SVRecognition.ViewModels.PartitionRecipeViewModel>((recipe, args) =>
			{
				subWizardViewModel = recipe;
				FieldList fieldInput;
				// When FOVs are selected in the active frame, the partition wizard receives only
				// those teaching-set fields, picked by the viewer's selected indexes.
				if (mainform.ActiveRecognitionFrame.SelectedFovs.Count > 0)
				{
					fieldInput = new FieldList();
					foreach (int selected in mainform.ActiveRecognitionFrame.Viewer.SelectedFovsIndexes)
					{
						fieldInput.Add(args.TeachingSet.Fields[selected]);
					}
				}
				else
				{
					fieldInput = args.TeachingSet;
				}
				PartitionWizard.PartitionWizardForm wizard =
					new PartitionWizard.PartitionWizardForm(recipe.RecipeModel as ValbeVio.SVRecognition.Partition.NewPartitionRecipe,
									 fieldInput, WizardMode.UpdateMode);
				displaySubWizard(wizard, mainform);
				return null;
			});

			/* measurement wizard */
			wizardFactory.RegisterType<ValbeVio.SVMeasurement.ViewModels.MeasurementRecipeViewModel>((recipe, args) =>
			{
				subWizardViewModel = recipe;
				MeasurementWizardForm wizard = new MeasurementWizardForm(
					recipe.RecipeModel as ValbeVio.SVMeasurement.WizardRecipes.WizardMeasurementRecipe, args.TeachingSet);
				displaySubWizard(wizard, mainform);
				return null;
			});
		}

		/* displays a subwizard */
		private void displaySubWizard(TelmeRenForm wizard, MainForm mainform)
		{
			if (mainform.ActiveRecognitionFrame.ToolBarViewModel.ActiveTool != null)
			{
				mainform.ActiveRecognitionFrame.ToolBarViewModel.ActiveTool.IsActive = false;
			}

			WizardBeacon.DisplayAndDockWizard(wizard, mainform);
			wizard.CancelClick += new EventHandler(HandleSubwizardCancelClick);
			wizard.FinishClick += new EventHandler(HandleSubwizardFinishClick);

			// stay in wizard mode while the subwizard runs
			CoreModule.InWizardMode = true;

			// tell layouter to make the dock collapse for a moment to make viewer more visible
			mainform.DataExplorerPanelSplitter.Expanded = false;
		}

		private void HandleSubwizardCancelClick(object sender, EventArgs e)
		{
			// order of reset and call to cancel is important, because
			// sleepwizard invoked by handlesubwizardcancel can (and usually does) trigger isStateUpdated event
			if (cancelSubWiz != null) cancelSubWiz();
			subWizardViewModel.SaveState();

			CoreModule.InWizardMode = false;

			// this make sure appform comes back.If appform is not their , then main form get hidden.
			if (ValbeVio.MainGUI.GlobalInfo.ProductConfiguration == ProductConfig.ArrayScan)
			{
				MainForm.Instance.AppForm.Show();
			}
		}

		private void HandleSubwizardFinishClick(object sender, EventArgs e)
		{
			// order of reset and call to finish is important, because
			// sleepwizard invoked by handlesubwizardfinish can (and usually does) trigger isStateUpdated event
			if (finishSubWiz != null) finishSubWiz();
			subWizardViewModel.SaveState();
			if (SubWizardKludge != null)
			{
				SubWizardKludge();
			}
			CoreModule.InWizardMode = false;
			// this make sure appform comes back.
			if (ValbeVio.MainGUI.GlobalInfo.ProductConfiguration == ProductConfig.ArrayScan)
			{
				MainForm.Instance.AppForm.Show();
			}
		}

		private ValbeVio.Presentation.Interfaces.IRecipeViewModel subWizardViewModel;

		#endregion


		#region crop utilities

		/// <summary>Displays a dialog which allows the user to crop an image.</summary>
		/// <param name="inputField">The input field to be cropped.</param>
		/// <param name="croppedField">The cropped image.</param>
		/// <returns>Whether or not the input field was able be cropped.</returns>
		public static bool DoCropDialog(Field inputField, out Field croppedField)
		{
			DialogResult doCrop;
			string dialogMessage;
			SimpleCropDialog cropImageDialog;
			// By default the range covers the full depth and span of the field.
			ZTRange range = new ZTRange(0, 0, (int)inputField.Extent.Depth, (int)inputField.Extent.Span, 1, 1);

			dialogMessage = string.Format("Your selected image {0} contains {1}. Would you like to specify a sample range?",
				inputField.Name, GetExtentMessage(inputField));
			doCrop = System.Windows.Forms.MessageBox.Show(dialogMessage, "Image cropping", System.Windows.Forms.MessageBoxButtons.YesNo);
			if (doCrop == DialogResult.Yes)
			{
				// The crop dialog limits are the highest indices, one less than the base span and
				// base depth.
				cropImageDialog = new SimpleCropDialog(inputField.BaseSpan - 1, inputField.BaseDepth - 1);
				doCrop = cropImageDialog.ShowDialog(WizardBeacon.GetMainForm());
				range = cropImageDialog.SelectedRange;
			}
			// When the user answers No, the full range is cloned. Cancelling the crop dialog
			// clones the whole field instead. The method returns true in every case.
			if (doCrop != DialogResult.Cancel)
			{
				croppedField = inputField.Clone(range, false, true, true, true);
			}
			else
			{
				croppedField = inputField.Clone();
			}
			return true;
		}

		/// <summary>Gets the image extent selected by the user.</summary>
		/// <param name="image">The input image for which the dialog message will be created.</param>
		/// <returns>The extent selected by the user</returns>
		public static string GetExtentMessage(Field image)
		{
			var list = new List<string>();

			// A single-frame image returns an empty string, which leaves the extent phrase blank
			// in the crop prompt.
			if (image.FrameCount <= 1)
			{ return string.Empty; }

			if (image.BaseSpan > 1)
			{ list.Add("time(t)"); }


			if (image.BaseDepth > 1)
			{ list.Add("depth(z)"); }

			// For example, a field with several times and several depths produces "time(t) and
			// depth(z) extent".
			return DravoNia.Utility.StringUtil.FormatList(list, " and ") + " extent";
		}

		/// <summary>Gets the extent the user has selected.</summary>
		/// <param name="image">The input image.</param>
		/// <returns>The message to be displayed to the user.</returns>
		public static string GetCroppedSelectionMessageForExtent(Field image)
		{
			var list = new List<string>();

			if (image.FrameCount <= 1)
			{ return string.Empty; }

			if (image.BaseSpan > 1)
			{ list.Add("first t"); }

			if (image.BaseDepth > 1)
			{ list.Add("middle z"); }

			return DravoNia.Utility.StringUtil.FormatList(list, " and ");
		}

		#endregion

		/// <summary>
		/// Creates a collection for all possible enumeration values based on requirements of wizards.
		/// </summary>
		/// <param name="viewModel">The tool bar view model to return enum values for.</param>
		/// <returns>The enumerable collection of all possible enum values.</returns>
		public static IEnumerable<UIItemID> GetWizardToolBarItems(ToolBarSetViewModel viewModel)
		{
			HashSet<UIItemID> hset = new HashSet<UIItemID>();
			hset.Add(UIItemID.FileBar);
			foreach (UIItemViewModel model in viewModel.GetBar(UIItemID.FileBar).Items)
			{
				hset.Add(model.ID);
			}
			hset.Add(UIItemID.FaceMenu);
			foreach (UIItemViewModel model in viewModel.GetBar(UIItemID.FaceMenu).Items)
			{
				hset.Add(model.ID);
			}
			// Apply, scope and recipe page items are removed from the file and face bars while a
			// wizard is running.
			hset.Remove(UIItemID.SelectInspectionScope);
			hset.Remove(UIItemID.ApplyConfirmationBar);
			hset.Remove(UIItemID.ApplyRecipe);
			hset.Remove(UIItemID.ApplyRecipeAllFovs);
			hset.Remove(UIItemID.ApplyRecipeThisFov);
			hset.Remove(UIItemID.ApplyRecipeThisTime);
			hset.Remove(UIItemID.ApplyRecipeAllTimes);
			hset.Remove(UIItemID.ApplyRecipeTuning);
			hset.Remove(UIItemID.LaunchRecipePage);
			hset.Remove(UIItemID.DisplayRecipeParameters);
			hset.Remove(UIItemID.DisplayRecipeDetail);
			return hset;

		}

	}


}
