/*
 * Hosts segmentation recipes in the application. It registers recipe types, view models, views,
 * applicators, a toolbar button and gallery tools with the host, and sends new-recipe requests to
 * wizards. A RecognitionRecipe is applied through ApplyRecipe in three steps: it filters the
 * fields by image size, runs each channel recipe's sub recipes (pre-processing, segmentation,
 * thresholding, post-processing), then makes a second guided-partition and post-processing pass
 * before it removes or unflags duplicate channels. The constructor creates static module instances
 * that these static apply methods share, so the constructor must run before any apply. The last
 * selected recognition recipe follows tree selection and object removal; the threshold helpers
 * write the viewer's threshold into masks and into that recipe, and the region helpers rasterize
 * drawn regions or turn them into point lists.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Drawing;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Utility.WPF;
using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using ValbeVio.RalnoTec;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using System.Windows.Forms;
using ValbeVio.SVRecognition.SoftMatching;

namespace ValbeVio.SVRecognition
{
	/// <summary>
	/// A single instance is expected: the constructor stores itself in a static field and replaces
	/// the static module instances that the static apply paths use.
	/// </summary>
	[Module("Segmentation")]
	public class SVRecognition : SVModule
	{
		/// <summary>
		/// Logger for debug, warning and error messages, shared by the static apply paths and the
		/// selection helpers.
		/// </summary>
		internal static DravoNia.Utility.LogMessenger Msg = new DravoNia.Utility.LogMessenger("SVRecognition");

		/// <summary>
		/// The module instances are held statically so the static apply methods can reach them;
		/// each construction of this class replaces all of them.
		/// </summary>
		protected static SoftMatching.SoftMatching smModule = null;
		protected static PreProcessing.PreProcessing preProcessingModule = null;
		protected static PostProcessing.PostProcessing postProcessingModule = null;
		protected static ImageConditioning.ImageConditioning imageCondModule = null;
		/// <summary>
		/// Runs guided-partition sub recipes in the second pass, inside applyPostProcessingRecipes.
		/// </summary>
		protected static PostProcessing.PartitionLearning partitionLearningModule = null;

		protected static PatternEnhancement.PatternEnhancement patternEnhModule = null;
		/// <summary>
		/// Set by the constructor; Instance returns null until the module has been constructed.
		/// </summary>
		protected static SVRecognition instance = null;
		/// <summary>
		/// Backing field for LastSelectedRecipe; tree selection updates it and removal of the
		/// recipe clears it.
		/// </summary>
		protected Recipes.RecognitionRecipe lastSelectedRecipe = null;
		/// <summary>
		/// Raised by the LastSelectedRecipe setter, with the new recipe (possibly null) as sender
		/// and null event args.
		/// </summary>
		public event EventHandler RecipeSelectionChanged;
		/// <summary>
		/// Key into the host's folder and recipe icon lists, used when recipe types are registered.
		/// </summary>
		protected string treeViewIconsName = "Red";

		public static SVRecognition Instance => SVRecognition.instance;

		public override string TreeViewIconsName => this.treeViewIconsName;

		/// <summary>
		/// The recipe the selection helpers fall back to when no recipe is tagged on the viewer's
		/// selected tab.
		/// </summary>
		public Recipes.RecognitionRecipe LastSelectedRecipe
		{
			get
			{
				if (this.lastSelectedRecipe == null)
				{
					return null;
				}
				// A recipe the object manager no longer holds is dropped here, except in wizard
				// mode, where the reference is kept as is.
				if (!ObjectManager.Instance.Contains(this.lastSelectedRecipe) && !CoreModule.InWizardMode)
				{
					this.lastSelectedRecipe = null;
				}
				return this.lastSelectedRecipe;
			}
			set
			{
				this.lastSelectedRecipe = value;
				// The event fires on every assignment, even when the same recipe or null is
				// assigned again.
				if (this.RecipeSelectionChanged != null)
				{
					this.RecipeSelectionChanged(this.lastSelectedRecipe, null);
				}
			}
		}

		/// <summary>
		/// Each read returns a new list.
		/// </summary>
		public override List<string> ToolbarItemsToInclude => new List<string> { "PartitionLearningMode" };

		/// <summary>
		/// Registers the singleton and creates the shared processing modules before it subscribes
		/// to host events, so the host's main form, object manager and core module must already
		/// exist. The partition and template matching objects are created without keeping a
		/// reference, and template matching only under the INDDETECT configuration with a support
		/// license.
		/// </summary>
		public SVRecognition()
		{
			SVRecognition.instance = this;
			SVRecognition.smModule = new SoftMatching.SoftMatching();
			SVRecognition.preProcessingModule = new PreProcessing.PreProcessing();
			SVRecognition.postProcessingModule = new PostProcessing.PostProcessing();
			SVRecognition.imageCondModule = new ImageConditioning.ImageConditioning();
			SVRecognition.partitionLearningModule = new PostProcessing.PartitionLearning();
			SVRecognition.patternEnhModule = new PatternEnhancement.PatternEnhancement();
			new Partition.SVPartition();
			if(GlobalInfo.ProductConfiguration == ProductConfig.INDDETECT && Settings.IsSupportLicensed)
			{
				new TemplateMatching.SVTemplateMatching();
			}
			// Tree selection updates LastSelectedRecipe, object removal clears it, and
			// new-data-group requests are sent to the wizards.
			MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.SelectionChanged += new SelectionChangedHandler(this.HandleSelectionChanged);
			ObjectManager.Instance.ObjectsRemoved += new EventHandler<DravoNia.Modeling.ObjectsEventArgs>(this.HandleObjectsRemoved);
			CoreModule.Instance.NewDataGroup += Instance_NewDataGroup;
		}

		/// <summary>
		/// Dispatches on recipe type. Segmentation and pixel classifier recipes are applied to all
		/// inputs in one call, recognition recipes one field at a time, and any other type throws.
		/// </summary>
		[Obsolete]
		public override void Apply(DravoNia.Recipe.IRecipe model, DravoNia.Imaging.Field[] inputs, bool asyncMode, DravoNia.Utility.IJobController jobController, CancelEventArgs cea)
		{
			// A null recipe is ignored without any message.
			if(model == null)
			{
				return;
			}
			if(model is DataModels.SegmentationRecipe)
			{
				DataModels.SegmentationRecipe segRecipe = model as DataModels.SegmentationRecipe;
				// The apply range tag is cast directly, so a tag of another type throws an invalid
				// cast, while a missing tag passes null.
				if(!ValbeVio.SVRecognition.SoftMatching.SoftMatching.ApplySegmentationRecipe(inputs, segRecipe, (DravoNia.Imaging.ZTRange)segRecipe.Tags["Recipe Apply Range"], jobController))
				{
					throw new ApplicationException("Error applying segmentation recipe");
				}
				return;
			}
			if(model is PixelClassifier.PixelClassifierRecipe)
			{
				PixelClassifier.PixelClassifierRecipe pcRecipe = model as PixelClassifier.PixelClassifierRecipe;
				if(!PixelClassifier.PixelClassifier.ApplyPixelClassifierRecipe(inputs, pcRecipe, (DravoNia.Imaging.ZTRange)pcRecipe.Tags["Recipe Apply Range"], jobController))
				{
					throw new ApplicationException("Error applying pixel classifier recipe");
				}
				return;
			}
			ValbeVio.SVRecognition.Recipes.RecognitionRecipe rRecipe = model as ValbeVio.SVRecognition.Recipes.RecognitionRecipe;
			if(rRecipe == null)
			{
				throw new Exception(string.Format("Recipe type {0} not supported by {1}.", model.GetType().Name, this.Name));
			}
			// This branch uses `as`, so a missing or mistyped tag gives a null range.
			DravoNia.Imaging.ZTRange applyRange = rRecipe.Tags["Recipe Apply Range"] as DravoNia.Imaging.ZTRange;
			foreach(DravoNia.Imaging.Field iterInput in inputs)
			{
				SVRecognition.applyRecognitionRecipe(rRecipe, iterInput, jobController, applyRange);
			}
		}

		/// <summary>
		/// Checks one field and runs ApplyRecipe on it alone, so each field gets its own job and
		/// status messages.
		/// </summary>
		private static void applyRecognitionRecipe(Recipes.RecognitionRecipe recipe, DravoNia.Imaging.Field field, DravoNia.Utility.IJobController jobController, DravoNia.Imaging.ZTRange applyRange)
		{
			if (field == null)
			{
				// A null field is reported with a message that asks the user to select fields.
				throw new ApplicationException("Please select the field(s) to be processed.");
			}
			int totalMemUsage = 0;
			int _maxNumImageNeeded = 0;
			// An incompatible field stops the whole call with an exception that names the field.
			if (!recipe.IsCompatible(field))
			{
				throw new ApplicationException(field.Name + " is incompatible with the selected recipe.");
			}
			totalMemUsage += field.BaseSpan;
			_maxNumImageNeeded = Math.Max(_maxNumImageNeeded, (field.BaseGrid.Width * field.BaseGrid.Height) * 2);
			DravoNia.Imaging.ImagingUtility.GetChannelMasks(field, recipe.ActiveChannelRecipeIndex);
			// The field is wrapped in a one-element array, and ApplyRecipe may still drop it if it
			// exceeds the image size limit.
			SVRecognition.ApplyRecipe(recipe, new DravoNia.Imaging.Field[] { field }, jobController, applyRange);
		}

		/// <summary>
		/// Applicator for segmentation recipes: it applies the recipe to the single field in args
		/// with that call's range and job controller, and turns a false result into an exception.
		/// </summary>
		[Spec(550)]
		static void ApplySegmentation(DataModels.SegmentationRecipe segRecipe, DravoNia.Recipe.Models.ApplyParameters args)
		{
			if(!ValbeVio.SVRecognition.SoftMatching.SoftMatching.ApplySegmentationRecipe(new DravoNia.Imaging.Field[] { args.Field }, segRecipe, args.ApplyRange, args.JobController))
			{
				throw new ApplicationException("Error applying segmentation recipe");
			}
		}

		/// <summary>
		/// Opens the segmentation wizard for an existing or new recipe. The wizard always starts
		/// with no input fields and with channel, mask, z and t index 0. Loadable fields are
		/// cloned, so the wizard edits copies and not the caller's fields.
		/// </summary>
		public static void LaunchSegmentationWizard(DataModels.SegmentationRecipe recipeToOpen, IEnumerable<DravoNia.Imaging.Field> loadable = null, bool asDialog = false, bool newRecipeCreation = false)
		{
			int chanIndex = 0;
			int maskIndex = 0;
			int zIndex = 0;
			int tIndex = 0;
			List<DravoNia.Imaging.Field> fields = new List<DravoNia.Imaging.Field>();

			List<DravoNia.Imaging.Field> loadableList = null;
			if (loadable != null)
			{
				loadableList = new List<DravoNia.Imaging.Field>(loadable.Select(f => f.Clone()));
			}
			else
			{
				loadableList = new List<DravoNia.Imaging.Field>();
			}
			CreateSegmentationWizard(recipeToOpen, fields, loadableList, asDialog, chanIndex, maskIndex, zIndex, tIndex, newRecipeCreation);
		}

		private static void CreateSegmentationWizard(DataModels.SegmentationRecipe recipeToOpen, List<DravoNia.Imaging.Field> inputFields, List<DravoNia.Imaging.Field> loadable, bool asDialog, int chanIndex, int maskIndex, int zIndex, int tIndex, bool newRecipeCreation, List<DravoNia.Imaging.Field> fieldPickerList = null)
		{
			// A channel index of -1 is mapped to the first channel.
			if (chanIndex == -1)
			{
				chanIndex = 0;
			}
			FieldViewer viewer = null;
			List<DravoNia.Imaging.Field> copySSCMImages = new List<DravoNia.Imaging.Field>();
			foreach (var field in inputFields)
			{
				// Each input contributes a copy that holds only the chosen channel and mask at one
				// z and t.
				copySSCMImages.Add(DravoNia.Imaging.ImagingUtility.CopySingleChannelAndMask(field, zIndex, tIndex, chanIndex, maskIndex, false));
			}
			if (copySSCMImages.Count > 0)
			{
				viewer = InitViewer(copySSCMImages);
			}
			else
			{
				// With no inputs the viewer starts empty.
				viewer = InitViewer(null);
			}

			List<DravoNia.Imaging.Field> originalInputFields = null;
			// CreateSoftMatchingPanel fills originalInputFields with the recipe's teaching images.
			// It must run before the thresholding panel is built, because the next line reads that
			// list's count.
			ValbeVio.SVRecognition.Wizards.SoftMatchingPanel smPanel = CreateSoftMatchingPanel(recipeToOpen, viewer, ref originalInputFields, newRecipeCreation);
			// The total FOV count is teaching images plus copied inputs; for example, 3 samples
			// with teaching images and no inputs give 3.
			ValbeVio.SVRecognition.Wizards.Thresholding.ThresholdingPanel tPanel = CreateThresholdingPanel(recipeToOpen, viewer, copySSCMImages, originalInputFields.Count + copySSCMImages.Count, newRecipeCreation);
			List<System.Windows.Controls.UserControl> panels = new List<System.Windows.Controls.UserControl>();
			// The panels reach the wizard in this order: soft matching first, then thresholding.
			panels.Add(smPanel);
			panels.Add(tPanel);
			SVCell.TelmeRen.Wpf.WpfHostWizard wrapper = new SVCell.TelmeRen.Wpf.WpfHostWizard(viewer, copySSCMImages, originalInputFields, loadable, recipeToOpen, panels, chanIndex, maskIndex, zIndex, tIndex, newRecipeCreation);
			// The second argument is true only under the INDDETECT product configuration.
			ValbeVio.Presentation.Views.CloseDisabledWindow window = new ValbeVio.Presentation.Views.CloseDisabledWindow(wrapper, ProductConfig.INDDETECT == GlobalInfo.ProductConfiguration);
			window.Title = "Segmentation Wizard";
			// Enable keyboard input on the WPF element
			
			System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(window);
			// asDialog chooses between modal and modeless display.
			ValbeVio.MainGUI.GlobalOperations.OpenWpfWindowAtCenterApplication(window, asDialog);
			window.Focus();
		}

		/// <summary>
		/// Wraps the recipe's threshold settings in a view model. The image bounds come from the
		/// first cropped field's precision and keep the view model's defaults when there are no
		/// inputs.
		/// </summary>
		private static ValbeVio.SVRecognition.Wizards.Thresholding.ThresholdingPanel CreateThresholdingPanel(DataModels.SegmentationRecipe recipeToOpen, FieldViewer viewer, List<DravoNia.Imaging.Field> croppedInputFields, int totalFovCount, bool newRecipe)
		{
			ValbeVio.SVRecognition.Wizards.Thresholding.ThresholdingPanelViewModel vm = new ValbeVio.SVRecognition.Wizards.Thresholding.ThresholdingPanelViewModel(recipeToOpen.Threshold, viewer, totalFovCount, newRecipe);
			if (croppedInputFields.Count > 0)
			{
				vm.UpdateImageBounds(croppedInputFields[0].BasePrecision);
			}
			ValbeVio.SVRecognition.Wizards.Thresholding.ThresholdingPanel tPanel = new ValbeVio.SVRecognition.Wizards.Thresholding.ThresholdingPanel(vm);
			return tPanel;
		}

		/// <summary>
		/// Collects the recipe's teaching images into existingFields, skipping samples without one,
		/// and builds the soft matching panel over the shared viewer.
		/// </summary>
		private static ValbeVio.SVRecognition.Wizards.SoftMatchingPanel CreateSoftMatchingPanel(DataModels.SegmentationRecipe recipeToOpen, FieldViewer viewer, ref List<DravoNia.Imaging.Field> existingFields, bool newRecipe)
		{
			existingFields = new List<DravoNia.Imaging.Field>();
			foreach(var sample in recipeToOpen.Samples)
			{
				if(sample.TeachingImage != null)
				{
					existingFields.Add(sample.TeachingImage);
				}
			}
			ValbeVio.SVRecognition.Wizards.SoftMatchingPanelViewModel vm = new ValbeVio.SVRecognition.Wizards.SoftMatchingPanelViewModel(viewer, recipeToOpen, newRecipe);
			ValbeVio.SVRecognition.Wizards.SoftMatchingPanel panel = new ValbeVio.SVRecognition.Wizards.SoftMatchingPanel(vm);
			return panel;
		}

		/// <summary>
		/// Creates a viewer for wizard use. A non-null list must hold at least one field, since the
		/// first one becomes the active FOV.
		/// </summary>
		private static FieldViewer InitViewer(IList<DravoNia.Imaging.Field> fields)
		{
			FieldViewer viewer = new FieldViewer();
			#region Register the wizard fields with the viewer
			if (fields != null)
			{
				viewer.FList = new DravoNia.Imaging.FieldList(fields);
				viewer.Gallery.ActiveFov = fields[0];
			}
			#endregion
			// The z, t and mask bars are hidden; the wizard copies hold a single z and t each.
			viewer.ZBar.Visible = false;
			viewer.TBar.Visible = false;
			viewer.ShowMBar = false;
			viewer.Gallery.ObjectsController.ShowSelectedOnly = false;
			viewer.Gallery.TracksController.ShowSelectedOnly = false;
			viewer.Gallery.ShowFeatures = false;
			viewer.ChanTabs.Visible = true;
			viewer.Dock = DockStyle.Fill;
			#region SelectAllFovs
			// All FOVs are selected before the images are drawn and zoomed to fit.
			viewer.SelectAllFovs();
			#endregion
			#region UpdateImages
			viewer.UpdateImages();
			viewer.Gallery.ZoomToAll(true);
			#endregion
			#region CombinedChanTab
			viewer.CombinedChannelMode = FieldViewer.CombinedChannelMode_e.Linear;
			#endregion
			// Refresh and the tab update run last, so the tabs reflect the fields and the
			// combined-channel mode set above.
			viewer.Refresh();
			viewer.UpdateTabs();
			return viewer;
		}

		/// <summary>
		/// Toolbar handler for Save Threshold. It asks for a z/t range, then renders the gallery's
		/// threshold into the active mask of every selected field for each frame in that range.
		/// </summary>
		private void saveThreshold_Click(object sender, ToolBarButtonEventArgs e)
		{
			var viewModel = e.ViewModel.Viewer.ViewModel;
			// Each selected FOV is matched to its view model with First, which throws if a
			// selected FOV has none. The query is lazy, so each use below evaluates it again.
			IEnumerable<FieldViewModel> fields = e.ViewModel.Viewer.Gallery.SelectedFovs.Select(f => viewModel.Fields.First(fVM => fVM.Field == f));
			// With nothing selected there is no dialog and no refresh.
			if (!fields.Any()) return;

			int channelIndex = e.ViewModel.Viewer.ActiveChannelIndex;
			int maskIndex = e.ViewModel.Viewer.ActiveMaskIndex;
			var originalField = viewModel.SelectedField;
			// A negative active index, meaning nothing is selected, is clamped to 0, so channel 0
			// and mask 0 are used.
			channelIndex = Math.Max(0, channelIndex);
			maskIndex = Math.Max(0, maskIndex);

			bool madeChanges = false;

			// Null when the user closes the dialog without saving; the view refresh below runs in
			// that case too.
			var applyRange = launchSaveThresholdDialog(fields);
			if (applyRange != null) {
				var jobController = new DravoNia.Utility.Job.ProgressJobController();
				GlobalOperations.CreateAndLinkProgressDialog(jobController, viewModel.SelectedFields.Count(), 1, "Thresholdding");
				// The view model's lock scope spans the whole write of all fields.
				using (viewModel.GetLockScope())
				{
					using (DravoNia.Utility.IJob jobBase = jobController.StartJob(fields.Count(), "Processing fields"))
					{
						foreach(FieldViewModel field in fields)
						{
							// The chosen range is clipped to this field's own z and t extent.
							var ztRange = applyRange.Range.Model.GetIntersection(field.Field);

							// Creates the mask if it is missing. It must run before GetMask so
							// that a mask exists to write into.
							madeChanges |= field.EnsureMaskExists(channelIndex, maskIndex);
							var image = DravoNia.Imaging.ImagingUtility.GetChannel(field.Field, channelIndex);
							var mask = DravoNia.Imaging.ImagingUtility.GetMask(field.Field, channelIndex, maskIndex);


							using (DravoNia.Utility.IJob iterJob = jobController.StartNestedJob(ztRange.Count, "Writing segmentation"))
							{
								// Both bounds are inclusive; for example, Z 0..2 and T 0..1 give 6
								// Threshold calls, matching the ztRange.Count steps of the nested
								// job.
								for (int zIndex = ztRange.Z.Min; zIndex <= ztRange.Z.Max; ++zIndex)
								{
									for (int tIndex = ztRange.T.Min; tIndex <= ztRange.T.Max; ++tIndex)
									{
										// The gallery supplies the threshold parameters, so its
										// current threshold settings are what gets written.
										Threshold(image, mask, e.ViewModel.Viewer.Gallery, zIndex, tIndex);
										iterJob.Advance();
									}
								}
							}
						}
						jobBase.Advance();
					}
				}
			}

			e.ViewModel.Viewer.BeginUpdate();
			e.ViewModel.Viewer.UpdateMaskTabStrip();
			// Turns the threshold overlay off and shows the mask that was just written.
			viewModel.Gallery.ThresholdOn = false;
			e.ViewModel.Viewer.ShowMask(e.ViewModel.Viewer.ActiveChannelIndex, e.ViewModel.Viewer.ActiveMaskIndex, true);
			e.ViewModel.Viewer.EndUpdate();
		}

		/// <summary>
		/// Renders the threshold parameters over the channel's pixels at one z and t into the mask,
		/// using one ROI that covers the whole mask.
		/// </summary>
		public static void Threshold(DravoNia.Imaging.Image channel, DravoNia.Imaging.Image mask, MainGUI.Examination.Thresholding.IThreshold thresholdParams, int z, int t)
		{
			var roiMask = mask;

			var pixels = channel.GetPixels(z, t, true);
			Rectangle[] roisToWriteTo = new Rectangle[] { new Rectangle(0, 0, roiMask.Width, roiMask.Height) };

			MainGUI.Examination.Thresholding.Thresholding.Render(thresholdParams, pixels, z, t, roisToWriteTo, roiMask, false);
		}

		/// <summary>
		/// Builds the range dialog for the Save Threshold button. Callers must pass at least one
		/// field, since Max throws on an empty sequence.
		/// </summary>
		private ApplyRangeViewModel launchSaveThresholdDialog(IEnumerable<FieldViewModel> selectedFields)
		{
			// The upper bounds are the largest span and depth among the fields, minus one; for
			// example, spans 5 and 10 give tMax 9.
			int tMax = selectedFields.Max(f => f.Field.BaseSpan - 1);
			int zMax = selectedFields.Max(f => f.Field.BaseDepth - 1);

			var range = ApplicationStateModel.RecipeApplyRange;
			// The global apply range is clipped to 0..zMax and 0..tMax.
			range = range.GetIntersection(new DravoNia.Imaging.ZTRange(0, 0, zMax, tMax, 1, 1));

			ZTRangeViewModel zTRangeViewModel = new ZTRangeViewModel(range, zMax, tMax);
			var cropDialog = new MainGUI.Views.ZTCropDialog { ViewModel = new ApplyRangeViewModel(zTRangeViewModel), ButtonText = "Save" };

			bool apply = false;
			var win = MainGUI.GlobalOperations.CreateContentWindow(cropDialog, "Threshold Setting Dialog");
			win.Width = 400;
			win.Height = 320;
			// Only the Save button sets apply, so closing the window any other way returns null.
			cropDialog.Apply_Click += (s, e) =>
			{
				apply = true;
				win.Close();
			};

			// Blocks until the window closes.
			win.ShowDialog();
			if (!apply)
			{
				return null;
			}
			return cropDialog.ViewModel;
		}
		/// <summary>
		/// The three recognition recipe types are always registered, and the first one appears in
		/// the recipes tree with folder and recipe icons. The segmentation, fluorescent
		/// segmentation and pixel classifier types are registered, with the wizard-hat icon, only
		/// when a support license is present.
		/// </summary>
		protected override void RegisterTypes()
		{
			ObjectManager.Instance.Register(typeof(ValbeVio.SVRecognition.Recipes.RecognitionRecipe), this, MainForm.Instance.FolderIconsList.Images[treeViewIconsName], MainForm.Instance.RecipeIconsList.Images[treeViewIconsName], MainForm.Instance.SVCellObjectExplorer.RecipesTreeView);
			ObjectManager.Instance.Register(typeof(ValbeVio.SVRecognition.Recipes.RecognitionChannelRecipe), this);
			ObjectManager.Instance.Register(typeof(ValbeVio.SVRecognition.Recipes.RecognitionChannelSubRecipe), this);
			if (Settings.IsSupportLicensed)
			{
				ObjectManager.Instance.Register(typeof(DataModels.SegmentationRecipe), this, ValbeVio.SVRecognition.Properties.Resources.WizardHat, MainForm.Instance.RecipeIconsList.Images[treeViewIconsName], MainForm.Instance.SVCellObjectExplorer.RecipesTreeView);
				ObjectManager.Instance.Register(typeof(DataModels.FluorescentSegmentationRecipe), this, ValbeVio.SVRecognition.Properties.Resources.WizardHat, MainForm.Instance.RecipeIconsList.Images[treeViewIconsName], MainForm.Instance.SVCellObjectExplorer.RecipesTreeView);
				ObjectManager.Instance.Register(typeof(ValbeVio.SVRecognition.PixelClassifier.PixelClassifierRecipe), this, ValbeVio.SVRecognition.Properties.Resources.WizardHat, MainForm.Instance.RecipeIconsList.Images[treeViewIconsName], MainForm.Instance.SVCellObjectExplorer.RecipesTreeView);
			}
		}

		/// <summary>
		/// Adds Save Threshold to the segmentation toolbar. The button is enabled only while a
		/// field and a mask are selected, and it calls saveThreshold_Click.
		/// </summary>
		[Spec(502)]
		[Spec(503)]
		public override void RegisterToolBars(ToolBarSetViewModel viewer)
		{
			base.RegisterToolBars(viewer);
			ToolBarViewModel segmentation = viewer.GetBar(UIItemID.BarSegmentation);
			segmentation.Add(new ButtonViewModel(UIItemID.BtnSaveThreshold, "Save Threshold", "Save the threshold overlay onto the current mask", ValbeVio.SVRecognition.Properties.Resources.ThresholdToMask, saveThreshold_Click, UIItemEnabledState.FieldSelected | UIItemEnabledState.MaskSelected, false));
		}

		/// <summary>
		/// Maps each recipe type to a factory that wraps it in its view model; template matching is
		/// registered only under INDDETECT with a support license.
		/// </summary>
		public override void RegisterRecipeViewModels(Presentation.Interfaces.IRecipeViewModelFactory viewModelFactory)
		{
			viewModelFactory.RegisterType<ValbeVio.SVRecognition.Recipes.RecognitionRecipe>
				((recipe, factory) => new ValbeVio.SVRecognition.ViewModels.RecognitionRecipeViewModel(recipe as ValbeVio.SVRecognition.Recipes.RecognitionRecipe));

			viewModelFactory.RegisterType<DataModels.SegmentationRecipe>
				((recipe, factory) => new ViewModels.SegmentationRecipeViewModel(recipe as DataModels.SegmentationRecipe));

			viewModelFactory.RegisterType<DataModels.FluorescentSegmentationRecipe>
				((recipe, factory) => new ViewModels.FluorescentSegmentationRecipeViewModel(recipe as DataModels.FluorescentSegmentationRecipe));

			if(GlobalInfo.ProductConfiguration == ProductConfig.INDDETECT && Settings.IsSupportLicensed)
			{
				viewModelFactory.RegisterType<TemplateMatching.TemplateMatchingRecipe>
					((toWrap, factory) => new ViewModels.TemplateMatchingRecipeViewModel(toWrap as TemplateMatching.TemplateMatchingRecipe));
			}

			viewModelFactory.RegisterType<Partition.NewPartitionRecipe>
				((toWrap, factory) => new ViewModels.PartitionRecipeViewModel(toWrap as ValbeVio.SVRecognition.Partition.NewPartitionRecipe));
            viewModelFactory.RegisterType<PixelClassifier.PixelClassifierRecipe>
				((recipe, factory) => new ViewModels.PixelClassifierRecipeViewModel(recipe as ValbeVio.SVRecognition.PixelClassifier.PixelClassifierRecipe));
        }

		/// <summary>
		/// Registers data templates. Both segmentation view models share one view, and the template
		/// matching view model is shown with the partition view.
		/// </summary>
		public override void RegisterRecipeViews(Presentation.Views.RecipeViewFactory viewFactory)
		{
			viewFactory.RegisterTemplate<ViewModels.RecognitionRecipeViewModel>(
				new System.Windows.DataTemplate(typeof(ViewModels.RecognitionRecipeViewModel))
				{ VisualTree = new System.Windows.FrameworkElementFactory(typeof(Views.RecognitionRecipeView)) });
			viewFactory.RegisterTemplate<ViewModels.FluorescentSegmentationRecipeViewModel>(new System.Windows.DataTemplate(typeof(ViewModels.FluorescentSegmentationRecipeViewModel))
				{ VisualTree = new System.Windows.FrameworkElementFactory(typeof(Views.SegmentationRecipeView))
			});
			viewFactory.RegisterTemplate<ViewModels.SegmentationRecipeViewModel>(new System.Windows.DataTemplate(typeof(ViewModels.SegmentationRecipeViewModel))
			{ VisualTree = new System.Windows.FrameworkElementFactory(typeof(Views.SegmentationRecipeView)) });
			viewFactory.RegisterTemplate<ViewModels.PartitionRecipeViewModel>(new System.Windows.DataTemplate(typeof(ViewModels.PartitionRecipeViewModel))
			{ VisualTree = new System.Windows.FrameworkElementFactory(typeof(Views.PartitionRecipeView)) });
			if(GlobalInfo.ProductConfiguration == ProductConfig.INDDETECT && Settings.IsSupportLicensed)
			{
				viewFactory.RegisterTemplate<ViewModels.TemplateMatchingRecipeViewModel>(new System.Windows.DataTemplate(typeof(ViewModels.TemplateMatchingRecipeViewModel))
				{ VisualTree = new System.Windows.FrameworkElementFactory(typeof(Views.PartitionRecipeView)) });
			}
			viewFactory.RegisterTemplate<ViewModels.PixelClassifierRecipeViewModel>(new System.Windows.DataTemplate(typeof(ViewModels.PixelClassifierRecipeViewModel))
			{ VisualTree = new System.Windows.FrameworkElementFactory(typeof(Views.PixelClassifierRecipeView)) });
		}

		public override void RegisterConverters(DravoNia.Recipe.RecipeConverter converter)
		{
			base.RegisterConverters(converter);
		}

		/// <summary>
		/// Sends each recipe type to its apply path. Fluorescent recipes take the segmentation path
		/// through a cast to SegmentationRecipe, and partition recipes take the recognition path.
		/// </summary>
		public override void RegisterApplicators(DravoNia.Recipe.Interface.IRecipeApplicator applicator)
		{
			base.RegisterApplicators(applicator);
			applicator.RegisterApplicator<ValbeVio.SVRecognition.Recipes.RecognitionRecipe>(
				(recipe, args) =>
				{ SVRecognition.applyRecognitionRecipe(recipe as ValbeVio.SVRecognition.Recipes.RecognitionRecipe, args.Field, args.JobController, args.ApplyRange); });
			applicator.RegisterApplicator<ValbeVio.SVRecognition.PostProcessing.PartitionRecipe>(
				(recipe, args) =>
				{ SVRecognition.applyRecognitionRecipe(recipe as ValbeVio.SVRecognition.Recipes.RecognitionRecipe, args.Field, args.JobController, args.ApplyRange); });
			applicator.RegisterApplicator<DataModels.SegmentationRecipe>(
				(recipe, args) =>
				{ SVRecognition.ApplySegmentation(recipe as DataModels.SegmentationRecipe, args); });
			applicator.RegisterApplicator<DataModels.FluorescentSegmentationRecipe>(
				(recipe, args) =>
				{ SVRecognition.ApplySegmentation(recipe as DataModels.SegmentationRecipe, args); });
			// New partition recipes go to SVPartition with the single field from args.
			applicator.RegisterApplicator<Partition.NewPartitionRecipe>(
				(recipe, args) =>
				{ ValbeVio.SVRecognition.Partition.SVPartition.ApplyRecipe(recipe as ValbeVio.SVRecognition.Partition.NewPartitionRecipe, new DravoNia.Imaging.Field[] { args.Field }, args.ApplyRange, args.JobController); });
            applicator.RegisterApplicator<PixelClassifier.PixelClassifierRecipe>(
				(recipe, args) =>
				{ SVRecognition.ApplyPixelClassifier(recipe as PixelClassifier.PixelClassifierRecipe, args); });

        }

		/// <summary>
		/// Converts a recognition recipe to a segmentation recipe, returning null instead of
		/// throwing when the conversion fails for any reason.
		/// </summary>
		private static DataModels.SegmentationRecipe TryConversion(Recipes.RecognitionRecipe recipe)
		{
			DataModels.SegmentationRecipe result = null;
			try
			{
				result = SoftMatching.SoftMatching.Convert(recipe);
			}
			catch (Exception)
			{
			}
			return result;
		}

		/// <summary>
		/// This module supplies no object views, which matches CanGetObjectView returning false.
		/// </summary>
		public override IView GetObjectView(DravoNia.Modeling.IModel m, System.Type viewType)
		{
			return null;
		}

		public override bool CanGetObjectView(DravoNia.Modeling.IModel m, System.Type viewType)
		{
			return false;
		}

		/// <summary>
		/// Only gallery tool requests get tools, with new instances on each call; other plugin
		/// types get an empty array.
		/// </summary>
		public override System.Collections.IList GetPlugins(System.Type pluginType)
		{
			if (pluginType != typeof(IGalleryTool))
			{
				return new object[0];
			}
			return new IGalleryTool[]
			{
				new FreehandRegionTool(),
				new LineRegionTool(),
				new FreehandLineRegionTool(),
				new RectangularRegionTool(),
				new EllipseRegionTool(),
				new CircleTool(),
				new CircleRegionTool(),

			};
		}

		/// <summary>
		/// Without the segmentation license no type is buildable, not even the ones the base class
		/// would accept.
		/// </summary>
		public override bool IsBuildable(System.Type type)
		{
			if (!LicenseControl.SVLicenseControl.Instance.Check(LicenseControl.SVLicenseControl.SegmentationFeature))
			{
				return false;
			}
			else
			{
				if (type == typeof(Recipes.RecognitionRecipe))
				{
					return true;
				}
				else if (type == typeof(DataModels.SegmentationRecipe))
				{
					return true;
				}
				else if (type == typeof(DataModels.FluorescentSegmentationRecipe))
				{
					return true;
				}
				else if (type == typeof(ValbeVio.SVRecognition.PixelClassifier.PixelClassifierRecipe))
				{
					return true;
				}
				return base.IsBuildable(type);
			}
		}

		/// <summary>
		/// Only recognition recipes get a default. With 2 recognition recipes already present, for
		/// example, the new one is named Segmentation Recipe 3. It starts with one channel recipe
		/// at index 0 that holds one sub recipe.
		/// </summary>
		public override DravoNia.Modeling.IModel BuildDefault(System.Type type)
		{
			if (type == typeof(Recipes.RecognitionRecipe))
			{
				Recipes.RecognitionRecipe newRecipe = new Recipes.RecognitionRecipe();
				int newServNum = ObjectManager.Instance.GetObjectCount(typeof(Recipes.RecognitionRecipe)) + 1;
				newRecipe.Name = "Segmentation Recipe " + newServNum;
				Recipes.RecognitionChannelSubRecipe subRecipe = new Recipes.RecognitionChannelSubRecipe();
				Recipes.RecognitionChannelRecipe chanRecipe = new Recipes.RecognitionChannelRecipe();
				chanRecipe.AddSubRecipe(subRecipe, true);
				newRecipe.AddChannelRecipe(chanRecipe, 0);
				return newRecipe;
			}
			return null;
		}

		/// <summary>
		/// Intercepts new-object requests from the core module, and handled types set Cancel.
		/// Recognition, partition and template matching requests open a wizard by name.
		/// Segmentation, fluorescent segmentation and pixel classifier requests create, name and
		/// import a recipe, then open its wizard as new and modeless. Other types, and args that
		/// are not DataCancelEventArgs, are left untouched.
		/// </summary>
		[Spec(514)]
		[Spec(527)]
		[Spec(548)]
		[Spec(549)]
		void Instance_NewDataGroup(object sender, CancelEventArgs e)
		{
			DataCancelEventArgs args = e as DataCancelEventArgs;
			if (args == null)
			{
				return;
			}
			// Data must hold a System.Type; any other content throws an invalid cast.
			System.Type dataType = (System.Type)args.Data;
			if (dataType == typeof(Recipes.RecognitionRecipe))
			{
				ApplicationStateModel.WizardStringHack("Segmentation");
				args.Cancel = true;
			}
			else if (dataType == typeof(DataModels.FluorescentSegmentationRecipe))
			{
				var recipe = new DataModels.FluorescentSegmentationRecipe();
				recipe.Name = MainGUI.GlobalOperations.GetDefaultProcedureName("Fluorescent Segmentation Procedure", typeof(DataModels.FluorescentSegmentationRecipe));
				ObjectManager.Instance.Import(recipe);
				LaunchSegmentationWizard(recipe, null, false, true);
				args.Cancel = true;
			}
			else if (dataType == typeof(DataModels.SegmentationRecipe))
			{
				var recipe = new DataModels.SegmentationRecipe();
				recipe.Name = MainGUI.GlobalOperations.GetDefaultProcedureName("Segmentation Procedure", typeof(DataModels.SegmentationRecipe));
				ObjectManager.Instance.Import(recipe);
				LaunchSegmentationWizard(recipe, null, false, true);
				args.Cancel = true;
			}
			else if (dataType == typeof(Partition.NewPartitionRecipe))
			{
				ApplicationStateModel.WizardStringHack("Partition");
				args.Cancel = true;
			}
			else if (dataType == typeof(TemplateMatching.TemplateMatchingRecipe))
			{
				ApplicationStateModel.WizardStringHack("TemplateMatching");
				args.Cancel = true;
			}
			else if (dataType == typeof(PixelClassifier.PixelClassifierRecipe))
			{
				var recipe = new PixelClassifier.PixelClassifierRecipe();
				recipe.Name = MainGUI.GlobalOperations.GetDefaultProcedureName("Pixel Classifier Procedure", typeof(PixelClassifier.PixelClassifierRecipe));
				ObjectManager.Instance.Import(recipe);
				LaunchPixelClassifierWizard(recipe, null, false, true);
				args.Cancel = true;
			}
		}

		/// <summary>
		/// Returns the last selected recipe. When none is selected and create is true, it first
		/// creates, imports and selects a new one, which fires RecipeSelectionChanged; otherwise it
		/// can return null.
		/// </summary>
		public Recipes.RecognitionRecipe SelectRecognitionRecipe<T>(bool create) where T : Recipes.RecognitionRecipe
		{
			if (this.LastSelectedRecipe == null)
			{
				if (create)
				{
					Recipes.RecognitionRecipe recipe = SVRecognition.CreateRecognitionRecipe<Recipes.RecognitionRecipe>();
					ObjectManager.Instance.Import(recipe);
					this.LastSelectedRecipe = recipe;
				}
			}
			return this.LastSelectedRecipe;
		}

		/// <summary>
		/// Convenience overload that discards the sub recipe index and the tag flag.
		/// </summary>
		public Recipes.RecognitionChannelSubRecipe SelectRecognitionChannelSubRecipe<T>(FieldViewer viewer, bool create) where T : Recipes.RecognitionRecipe
		{
			int activeSubRecipeIndex = 0;
			bool taggedRecipe = false;
			return SelectRecognitionChannelSubRecipe<T>(viewer, ref activeSubRecipeIndex, create, ref taggedRecipe);
		}

		/// <summary>
		/// Finds the sub recipe for the viewer's active channel and mask. A recipe tagged on the
		/// selected tab wins over the last selected recipe; otherwise the recipe is configured from
		/// the active field and its channel recipe for the active channel is used.
		/// </summary>
		public Recipes.RecognitionChannelSubRecipe SelectRecognitionChannelSubRecipe<T>(FieldViewer viewer, ref int activeSubRecipeIndex, bool create, ref bool taggedRecipe) where T : Recipes.RecognitionRecipe
		{
			#region Honor TSL files for recipe creation
			//give priority to the recipe attached to the tabmodel
			if (viewer.SelectedTabModel != null && viewer.SelectedTabModel.Tags["Recipe"] != null)
			{
				activeSubRecipeIndex = viewer.ActiveMaskIndex;
				taggedRecipe = true;
				// The tag is cast directly, so the tab tag must hold a
				// RecognitionChannelSubRecipe.
				return (ValbeVio.SVRecognition.Recipes.RecognitionChannelSubRecipe)viewer.SelectedTabModel.Tags["Recipe"];
			}
			#endregion
			taggedRecipe = false;
			Recipes.RecognitionRecipe rRecipe = this.SelectRecognitionRecipe<T>(create);
			if (rRecipe == null)
			{
				return null;
			}
			#region ConfigureBasedOn and channel
			DravoNia.Imaging.Field field = viewer.ActiveFov;
			if (field == null)
			{
				// Without an active FOV the first field in the list is used, so the list must not
				// be empty.
				field = viewer.FList.Fields[0];
			}
			rRecipe.ConfigureBasedOn(field);
			rRecipe.ActiveChannelRecipeIndex = viewer.ActiveChannelIndex;
			#endregion
			Recipes.RecognitionChannelRecipe chanRecipe = rRecipe.ActiveChannelRecipe;
			if (chanRecipe == null)
			{
				return null;
			}
			#region Create mask if needed and get SubRecipe
			activeSubRecipeIndex = viewer.ActiveMaskIndex;
			// If no mask is selected and create is set, a new mask is acquired and its index used;
			// without create the method returns null.
			if (activeSubRecipeIndex < 0)
			{
				if (create)
				{
					viewer.AcquireMask(out activeSubRecipeIndex, true, false);
				}
			}
			if (activeSubRecipeIndex < 0)
			{
				return null;
			}
			// GetSubRecipe may create the sub recipe. A null result is logged as an error only
			// when create was asked for, and null is returned either way.
			Recipes.RecognitionChannelSubRecipe subRecipe = chanRecipe.GetSubRecipe(activeSubRecipeIndex, create);
			if (subRecipe == null)
			{
				if (create)
				{
					Msg.Error("Internal error: Failed to create subRecipe.");
					return null;
				}
			}
			#endregion
			return subRecipe;
		}

		/// <summary>
		/// Same steps as SelectRecognitionChannelSubRecipe, but without a viewer: the caller
		/// supplies the field, channel and sub recipe index, and no tab tag is consulted.
		/// </summary>
		public Recipes.RecognitionChannelSubRecipe AcquireRecognitionChannelSubRecipe(DravoNia.Imaging.Field fov, int channelIndex, int activeSubRecipeIndex, bool create)
		{
			Recipes.RecognitionRecipe rRecipe = this.SelectRecognitionRecipe<Recipes.RecognitionRecipe>(create);
			if (rRecipe == null)
			{
				return null;
			}
			#region ConfigureBasedOn and channel
			rRecipe.ConfigureBasedOn(fov);
			rRecipe.ActiveChannelRecipeIndex = channelIndex;
			#endregion
			Recipes.RecognitionChannelRecipe chanRecipe = rRecipe.ActiveChannelRecipe;
			if (chanRecipe == null)
			{
				return null;
			}
			Recipes.RecognitionChannelSubRecipe subRecipe = chanRecipe.GetSubRecipe(activeSubRecipeIndex, create);
			if (subRecipe == null)
			{
				if (create)
				{
					Msg.Error("Internal error: Failed to create subRecipe.");
					return null;
				}
			}
			return subRecipe;
		}

		void HandleApplyRecipeStart(object sender, DoWorkEventArgs e)
		{
		}

		void HandleApplyRecipeDone(object sender, RunWorkerCompletedEventArgs e)
		{
		}

		/// <summary>
		/// Estimates work as frames to process times active stages. For example, two selected
		/// fields of 5 z by 2 t with no range give 20 frames, and one sub recipe with segmentation
		/// and applied thresholding counts 2 stages, for 40. Recipes that are not recognition
		/// recipes return 0.
		/// </summary>
		public override int EstimateProcessingTime(DravoNia.Recipe.IRecipe recipe)
		{
			Recipes.RecognitionRecipe rRecipe = recipe as Recipes.RecognitionRecipe;
			if (rRecipe == null)
			{
				return 0;
			}
			//add up the total z and t
			var applyRange = recipe.Tags["Recipe Apply Range"] as DravoNia.Imaging.ZTRange;
			int totalZT = 0;
			foreach (var field in MainForm.GetSelectedFields())
			{
				if (field != null)
				{
					// Without a range tag, each field's full z/t range counts.
					totalZT += (applyRange != null ? applyRange.GetIntersection(field) : DravoNia.Imaging.ZTRange.GetRange(field)).Count;
				}
			}
			int activeChanSubRecipeCount = 0;
			foreach (var channelRecipe in rRecipe.ChannelRecipes)
			{
				if (channelRecipe != null)
				{
					foreach (var subRecipe in channelRecipe.SubRecipes)
					{
						if (subRecipe.SegmentationRecipe != null)
						{
							activeChanSubRecipeCount++;
						}
						// Thresholding counts only when ApplyThresholding is set; segmentation and
						// post-processing count whenever present.
						if (subRecipe.ThresholdRecipe != null && subRecipe.ApplyThresholding)
						{
							activeChanSubRecipeCount++;
						}
						if (subRecipe.PostProcessingRecipe != null)
						{
							activeChanSubRecipeCount++;
						}
					}
				}
			}
			return totalZT * activeChanSubRecipeCount;
		}

		/// <summary>
		/// Estimates bytes of working memory for one field: one image plane, or four times that
		/// when any active sub recipe uses soft matching, plus one more plane when any output
		/// channel or mask would have to be created. For example, 1000x1000 with soft matching and
		/// one output gives 4,000,000 + 1,000,000 = 5,000,000. The counts only matter as zero or
		/// nonzero.
		/// </summary>
		protected static long estimateMemoryUsage(Recipes.RecognitionRecipe recipe, DravoNia.Imaging.Field field)
		{
			var ztRange = recipe.Tags["Recipe Apply Range"] as DravoNia.Imaging.ZTRange;
			int numSoftMatchChannels = 0;
			int numOutputChannels = 0;
			for (int i = 0; i < recipe.ChannelRecipes.Length; i++)
			{
				var chaRecipe = recipe.ChannelRecipes[i];
				if (chaRecipe != null)
				{
					for (int j = 0; j < chaRecipe.SubRecipes.Length; j++)
					{
						var subRecipe = chaRecipe.SubRecipes[j];
						if (subRecipe != null && subRecipe.IsActive)
						{
							var ppRecipe = subRecipe.PreProcessingRecipe as PreProcessing.PreProcessingRecipe;
							if (ppRecipe != null && ppRecipe.IsActive)
							{
								if (ppRecipe.SaveCorrectedImage)
								{
									// A new output channel is counted when the target ID is 0 or
									// below, or past the last existing channel.
									if (ppRecipe.CorrectedImageChannelID <= 0 || ppRecipe.CorrectedImageChannelID >= field.Channels.Count)
										numOutputChannels++;
								}

							}
							if (subRecipe.SegmentationRecipe != null && subRecipe.SegmentationRecipe.IsActive)
							{
								if (subRecipe.SaveConfidenceImage)
								{
									if (subRecipe.ConfidenceImageChannel <= 0 || subRecipe.ConfidenceImageChannel >= field.Channels.Count)
										numOutputChannels++;
								}
								if (subRecipe.SegmentationRecipe is ValbeVio.SVRecognition.SoftMatching.SoftMatchingSegRecipe)
									numSoftMatchChannels++;
							}
							// Thresholding counts as output only when the mask it writes to does
							// not exist yet.
							if (subRecipe.ApplyThresholding && DravoNia.Imaging.ImagingUtility.GetMask(field, i, j) == null)
							{
								numOutputChannels++;
							}
						}
					}
				}
			}
			// The long factors keep the products from overflowing int; 50,000 x 50,000 pixels, for
			// example, is 2.5 billion, beyond int's range.
			long memUsed = 0;
			//soft match requires 4 times the normal memory due to the corr-coefs being float instead of byte
			if (numSoftMatchChannels > 0)
				memUsed += (4L * field.BaseGrid.Width * field.BaseGrid.Height);
			else
				memUsed += ((long)field.BaseGrid.Width * (long)field.BaseGrid.Height);

			if (numOutputChannels > 0)
				memUsed += ((long)field.BaseGrid.Width * (long)field.BaseGrid.Height);

			return memUsed;
		}

		/// <summary>
		/// Runs a recognition recipe over fields, inside one job named after the recipe. The order
		/// matters: channel recipes first, then the guided-partition and post-processing pass, then
		/// duplicate channel cleanup.
		/// </summary>
		protected static void ApplyRecipe(Recipes.RecognitionRecipe recipe,
			DravoNia.Imaging.Field[] fields, DravoNia.Utility.IJobController jobController, DravoNia.Imaging.ZTRange range)
		{
			if (recipe == null || fields == null)
			{
				// Reports the name of whichever argument is null, checking recipe first.
				throw new ArgumentNullException(recipe == null ? "recipe" : "fields");
			}
			if (fields.Length == 0)
			{
				return;
			}
			#region Memory management
			long availmem = DravoNia.Utility.Runtime.GetCurrentMemoryUsage();
			long maxReqMem = 0L;
			var qualifiedFields = new List<DravoNia.Imaging.Field>();
			foreach (var field in fields)
			{
				if (field != null)
				{
					var reqMem = estimateMemoryUsage(recipe, field);
					maxReqMem = Math.Max(reqMem, maxReqMem);
					// A field qualifies when no activity memory limit is set (zero or less), or
					// when its extent fits in MaxImageDimension squared. With a limit of 4096, for
					// example, a 5000 x 4000 field (20,000,000 pixels) exceeds 16,777,216 and is
					// dropped. Null fields are skipped.
					if (MainGUI.GlobalInfo.ActivityMemLimit <= 0 || (field.Extent.Width * field.Extent.Height) <= (MainGUI.GlobalInfo.MaxImageDimension * MainGUI.GlobalInfo.MaxImageDimension))
					{
						qualifiedFields.Add(field);
					}
				}
			}
			// If some fields were dropped, a warning is logged and processing goes on; if none are
			// left, it throws with the largest estimate and the memory figure read above.
			if ((qualifiedFields.Count > 0) && (qualifiedFields.Count < fields.Length))
			{
				Msg.Warning("Not all fields can be processed due to low-memory.");
			}
			else if (qualifiedFields.Count == 0)
			{
				throw new DravoNia.Utility.LowMemoryException(maxReqMem, availmem);
			}
			// From here on only qualified fields are processed.
			fields = qualifiedFields.ToArray();
			#endregion
			using (DravoNia.Utility.IJob job = jobController.StartJob(recipe.Name))
			{
				try
				{
					MainForm.Instance.SetStatusPanelText(MainForm.Instance.LeftStatusPanel, string.Format("Processing segmentation recipe {0} ...", recipe.Name));
					// The nested job advances once per channel recipe slot while sub recipes are
					// counted.
					using (DravoNia.Utility.IJob vMasterRecipeApplicationJob = jobController.StartNestedJob(recipe.ChannelRecipes.Length))
					{
						{
							float numSub = 0;
							for (int i = 0; i < recipe.ChannelRecipes.Length; ++i)
							{
								if (recipe.ChannelRecipes[i] != null)
								{
									for (int j = 0; j < recipe.ChannelRecipes[i].SubRecipes.Length; ++j)
									{
										if (recipe.ChannelRecipes[i].SubRecipes[j] != null)
										{
											numSub++;
										}
									}
								}
								vMasterRecipeApplicationJob.Advance();
							}
						}
						// fields and qualifiedFields hold the same fields here;
						// applyChannelRecipes keeps qualifiedFields for its blank-image check.
						applyChannelRecipes(recipe, fields, qualifiedFields, jobController, range);
						applyPostProcessingRecipes(recipe, fields, jobController, range);
						CleanupDupes(recipe, fields);
						foreach (var item in recipe.ChannelRecipes)
						{
							if (item != null && !DravoNia.Utility.ArrayUtil.IsNullOrEmpty(item.SubRecipes))
							{
								int frontChan = item.ChannelID;
								break;
							}
						}
					}
				}
				catch (OutOfMemoryException)
				{
					// Out of memory shows an error and returns without the completion status; the
					// exception is not rethrown.
					MainForm.Error("Not enough memory to process the requested operation.");
					return;
				}
				catch (DravoNia.Utility.AbortException)
				{
					// An abort sets an aborted status and returns quietly; any other exception is
					// wrapped and rethrown.
					MainForm.Instance.SetStatusPanelText(MainForm.Instance.LeftStatusPanel, string.Format("Segmentation recipe {0} aborted.", recipe.Name));
					return;
				}
				catch (Exception exc)
				{
					throw new ApplicationException("Unexpected error during recipe processing.", exc);
				}
			}
			// Reached only when processing finished without an exception.
			MainForm.Instance.SetStatusPanelText(MainForm.Instance.LeftStatusPanel, string.Format("Segmentation recipe {0} completed.", recipe.Name));
		}

		/// <summary>
		/// First pass over the channel recipes. For each one, the field list is reset to all fields
		/// and may be filtered for blank images. Then every active sub recipe runs pre-processing,
		/// segmentation, thresholding and post-processing, in that order, on the chosen channel.
		/// </summary>
		static void applyChannelRecipes(Recipes.RecognitionRecipe recipe, DravoNia.Imaging.Field[] fields, List<DravoNia.Imaging.Field> qualifiedFields, DravoNia.Utility.IJobController jobController, DravoNia.Imaging.ZTRange applyRange)
		{
			var totalNumChannelRecipe = 0;
			DravoNia.Imaging.Field[] allFields = fields;
			using (DravoNia.Utility.IJob subJob = jobController.StartNestedJob(recipe.ChannelRecipes.Length, recipe.Name))
			{
				foreach (var chanRecipe in recipe.ChannelRecipes)
				{
					if (chanRecipe != null)
					{
						totalNumChannelRecipe++;
						fields = allFields;
						if (ArrayUtil.IsNullOrEmpty(chanRecipe.SubRecipes))
						{
							continue;
						}
						// Wizard-created recipes use the wizard channel index; the others use each
						// channel recipe's own channel ID. Mask indexes below follow the same
						// rule: the wizard mask index, or the sub recipe index j.
						int frontChan = recipe.WizardCreatedRecipe ? recipe.WizardChannelIndex : chanRecipe.ChannelID;
						#region Check to see if the selected fields, if any, are blank and should be skipped
						// The blank-image check only runs for a single-frame range, or when there
						// is no range. The field list it filters applies only to this channel
						// recipe.
						if (chanRecipe.SkipIfBlankImage)
						{
							// A range with Z extent 1 and T extent 1 gives 1, so the check runs; a
							// range of 3 z-slices skips it and keeps all fields.
							if (applyRange == null || (applyRange.Z.Extent * applyRange.T.Extent == 1))
							{
								List<DravoNia.Imaging.Field> filteredFields = new List<DravoNia.Imaging.Field>();
								foreach (var field in qualifiedFields)
								{
									int maxVal = 0;
									if (frontChan >= 0)
									{
										var chanImg = DravoNia.Imaging.ImagingUtility.GetChannel(field, frontChan);
										if (chanImg == null)
										{
											// A field that lacks the front channel is left out of
											// the filtered list.
											continue;
										}
										// Only the maximum at the first frame of the range is
										// checked, or at frame 0,0 when there is no range.
										maxVal = DravoNia.Imaging.DataManager.Instance.GetPixelStats(chanImg).GetMax(applyRange == null ? 0 : applyRange.Z.Min, applyRange == null ? 0 : applyRange.T.Min);
									}
									else//if we want to check all channels
									{
										// A negative front channel checks the combined-channel
										// members and stops at the first one with a nonzero
										// maximum.
										foreach (var chan in field.Channels)
										{
											if (DravoNia.Imaging.ImagingUtility.IsCombinedChannelMember(chan))
											{
												var chanStats = DravoNia.Imaging.DataManager.Instance.GetPixelStats(chan);
												// A negative incremental maximum means none is
												// available, so the frame maximum is read instead.
												maxVal = chanStats.IncrMax;
												if (maxVal < 0)
												{
													maxVal = chanStats.GetMax(applyRange == null ? 0 : applyRange.Z.Min, applyRange == null ? 0 : applyRange.T.Min);
												}
												if (maxVal > 0)
												{
													break;
												}
											}
										}
									}
									// An all-zero maximum means a blank image, and the field is
									// skipped for this channel recipe only.
									if (maxVal == 0)
									{
										Msg.Debug("Channel recipe {0} not applied to field {1} because it is blank.", chanRecipe.Name, field.Name);
									}
									else
									{
										filteredFields.Add(field);
									}
								}
								fields = filteredFields.ToArray();
							}
						}
						#endregion
						// A channel recipe with no fields left is skipped.
						if (fields.Length == 0)
						{
							continue;
						}
						for (int j = 0; j < chanRecipe.SubRecipes.Length; ++j)
						{
							var subRecipe = chanRecipe.SubRecipes[j];
							if (subRecipe == null || !subRecipe.IsActive)
							{
								continue;
							}
							#region Pre-processing
							// Legacy pre-processing. Its output image, when one is produced,
							// becomes the input for both segmentation and thresholding on this
							// channel and mask.
							var ppRecipe = subRecipe.PreProcessingRecipe;
							if ((ppRecipe != null) && ppRecipe.IsActive)
							{
								if (ppRecipe is PreProcessing.PreProcessingRecipe)
								{
									SVRecognition.preProcessingModule.ApplyRecipe(
										fields, frontChan, j, ppRecipe as PreProcessing.PreProcessingRecipe, applyRange, jobController);
									foreach (var iterField in fields)
									{
										var output = DravoNia.Imaging.ImagingUtility.GetChannelMaskTagObject(iterField, frontChan, j, PreProcessing.PreProcessing.PreProcessingOutputTag) as DravoNia.Imaging.Image;
										if (output != null)
										{
											#region Inputs
											SetInput(iterField, frontChan, j, output);
											MainGUI.Examination.Thresholding.Thresholding.SetInput(iterField, frontChan, j, output);
											#endregion
										}
									}
								}
								else
								{
									Msg.Error("Unsupported pre-processing recipe: {0}.", ppRecipe.GetType().ToString());
								}
							}
							#endregion
							#region NewPreProcessing
							// Runs every active NewPreProcessingRecipe in the list in order.
							// Wizard-created recipes use mask index -1, both to apply and to read
							// the output.
							if (subRecipe.PreProcessingRecipes != null && subRecipe.PreProcessingRecipes.Count != 0)
							{
								Msg.Debug("Performing NEW pre-processing...");
								foreach (var preProcessingRecipe in subRecipe.PreProcessingRecipes)
								{
									if (preProcessingRecipe is ValbeVio.SVRecognition.PreProcessing.NewPreProcessingRecipe)
									{
										if (preProcessingRecipe.IsActive)
										{
											Msg.Debug("Applying NEW pre-processing recipe {0}", (preProcessingRecipe as ValbeVio.SVRecognition.PreProcessing.NewPreProcessingRecipe).Name);
											SVRecognition.preProcessingModule.ApplyRecipe(
											fields, frontChan, recipe.WizardCreatedRecipe ? -1 : j, preProcessingRecipe as ValbeVio.SVRecognition.PreProcessing.NewPreProcessingRecipe, applyRange, jobController);
										}
									}
								}
								foreach (var iterField in fields)
								{
									// The module output is read and set as thresholding input for
									// every field, even when the output is null.
									var output = ValbeVio.SVRecognition.PreProcessing.PreProcessing.GetModuleOutput(iterField, frontChan, recipe.WizardCreatedRecipe ? -1 : j);
									MainGUI.Examination.Thresholding.Thresholding.SetInput(iterField, frontChan, recipe.WizardCreatedRecipe ? -1 : j, output);
								}
							}
							#endregion
							#region Segmentation
							// Records whether segmentation or thresholding produced a result;
							// post-processing runs only when this is true.
							bool subRecipeActive = false;
							var sgRecipe = subRecipe.SegmentationRecipe;
							if (sgRecipe != null)
							{
								// A segmentation recipe that is not ready skips the rest of this
								// sub recipe, including thresholding and post-processing.
								if (!sgRecipe.Ready)
								{
									Msg.Error("Segmentation recipe is not ready.");
									continue;
								}
								if (sgRecipe is ValbeVio.SVRecognition.SoftMatching.SoftMatchingSegRecipe || sgRecipe is ValbeVio.SVRecognition.SoftMatching.MultiTypeSoftMatchingSegRecipe || sgRecipe is ValbeVio.SVRecognition.Spots.SpotsSegRecipe)
								{
									// The segmentation call's result decides subRecipeActive.
									subRecipeActive = ValbeVio.SVRecognition.SoftMatching.SoftMatching.ApplyRecipe(
										fields, frontChan, recipe.WizardCreatedRecipe ? recipe.WizardMaskIndex : j, sgRecipe, applyRange, null, jobController);
								}
								else
								{
									// An unsupported type also skips the rest of the sub recipe.
									Msg.Error("Unsupported segmentation recipe: {0}.", sgRecipe.GetType().ToString());
									continue;
								}
							}
							#endregion
							#region thesholding
							// The abort checks between stages let a cancelled job stop before the
							// next stage starts.
							subJob.AbortThrow();
							// Thresholding runs only when there is a threshold recipe and the
							// ApplyThresholding flag is set.
							if (subRecipe.ThresholdRecipe != null && subRecipe.ApplyThresholding)
							{
								try
								{
									MainGUI.Examination.Thresholding.Thresholding.Process(fields, frontChan, recipe.WizardCreatedRecipe ? recipe.WizardMaskIndex : j, subRecipe.ThresholdRecipe, applyRange, subRecipe.SingleFrameOffset, null, jobController);
									subRecipeActive = true;
									foreach (var iterField in fields)
									{
										// After thresholding, the thresholding input tag on each
										// field is cleared to null.
										MainGUI.Examination.Thresholding.Thresholding.SetInput(iterField, frontChan, recipe.WizardCreatedRecipe ? recipe.WizardMaskIndex : j, null);
									}
								}
								catch (OutOfMemoryException)
								{
									// Out-of-memory and abort are rethrown for ApplyRecipe to
									// handle. Other failures are logged and reported, and
									// processing continues.
									throw;
								}
								catch (DravoNia.Utility.AbortException)
								{
									throw;
								}
								catch (Exception exc)
								{
									Msg.Debug(exc);
									MainForm.Error("Thresholding operation failed.");
								}
							}
							else
							{
								Msg.Debug("NOT applying thresholding because recipe not applicable.");
							}
							#endregion
							subJob.AbortThrow();
							#region postprocessing
							if (subRecipeActive)
							{
								// Output overrides of zero or more send post-processing to another
								// channel or mask; negative values keep the front channel and the
								// default mask.
								int outputChannel = frontChan;
								int outputMask = recipe.WizardCreatedRecipe ? recipe.WizardMaskIndex : j;
								if (subRecipe.OutputChannelIndex >= 0)
								{
									outputChannel = subRecipe.OutputChannelIndex;
								}
								if (subRecipe.OutputMaskIndex >= 0)
								{
									outputMask = subRecipe.OutputMaskIndex;
								}
								var postProcessingRecipe = subRecipe.PostProcessingRecipe;
								if (postProcessingRecipe != null && postProcessingRecipe.IsActive)
								{
									if (postProcessingRecipe is PostProcessing.PostProcessingRecipe)
									{
										// The true flag marks this first-pass call; the second
										// pass in applyPostProcessingRecipes passes false.
										SVRecognition.postProcessingModule.ApplyRecipe(
											fields, outputChannel, outputMask, postProcessingRecipe as PostProcessing.PostProcessingRecipe, applyRange, true, jobController);
									}
									else
									{
										Msg.Error("Unsupported post-processing recipe: {0}.", postProcessingRecipe.GetType().ToString());
									}
								}
							}
							#endregion
						}
					}
				}
			}
		}

		/// <summary>
		/// Second pass, after all channel recipes. For each ready sub recipe, guided partition runs
		/// if defined, then the post-processing recipe runs again with the false flag. Channel and
		/// mask follow the same wizard rule as the first pass, except guided partition always uses
		/// mask index j.
		/// </summary>
		static void applyPostProcessingRecipes(Recipes.RecognitionRecipe recipe, DravoNia.Imaging.Field[] fields, DravoNia.Utility.IJobController jobController, DravoNia.Imaging.ZTRange applyRange)
		{
			using (var subJob = jobController.StartJob(recipe.Name + " guided partition"))
			{
				int channeOrder = 0;
				using (DravoNia.Utility.IJob channelsJob = jobController.StartNestedJob(recipe.ChannelRecipes.Length))
				{
					foreach (var channelRecipe in recipe.ChannelRecipes)
					{
						if (channelRecipe != null)
						{
							++channeOrder;
							if (ArrayUtil.IsNullOrEmpty(channelRecipe.SubRecipes))
							{
								continue;
							}
							int frontChan = recipe.WizardCreatedRecipe ? recipe.WizardChannelIndex : channelRecipe.ChannelID;
							using (DravoNia.Utility.IJob subRecipesJob = jobController.StartNestedJob(channelRecipe.SubRecipes.Length))
							{
								for (int j = 0; j < channelRecipe.SubRecipes.Length; ++j)
								{
									var subRecipe = channelRecipe.SubRecipes[j];
									// This pass checks Ready, not IsActive.
									if((subRecipe == null) || !subRecipe.Ready)
									{
										continue;
									}
									#region guided seg.
									if(subRecipe.SFPartitionRecipe != null)
									{
										SVRecognition.partitionLearningModule.ApplyRecipe(
											fields, frontChan, j, subRecipe.SFPartitionRecipe, applyRange, jobController);
									}
									#endregion
									#region Post-Processing
									var ppRecipe = subRecipe.PostProcessingRecipe;
									if (ppRecipe == null)
									{
										Msg.Debug(
											"NOT applying guided-partition to sub recipe {0} ({1} of {2}) because not defined.",
											subRecipe, j + 1, channelRecipe.SubRecipes.Length);
									}
									else
									{
										if (ppRecipe is PostProcessing.PostProcessingRecipe)
										{
											SVRecognition.postProcessingModule.ApplyRecipe(fields, frontChan, recipe.WizardCreatedRecipe ? recipe.WizardMaskIndex : j, ppRecipe as PostProcessing.PostProcessingRecipe, applyRange, false, jobController);
										}
										else
										{
											Msg.Error("Unsupported sub recipe: {0}.", ppRecipe.GetType().ToString());
											continue;
										}

										// The sub recipe progress step is taken only after a
										// supported post-processing recipe has run.
										subRecipesJob.Advance();
									}
									#endregion
								}
							}
							channelsJob.Advance();
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns false for every model. When a fixed debug config file exists on disk, a
		/// recognition recipe's soft matching regions are also written as SVG, named from the save
		/// dialog's file name without its extension.
		/// </summary>
		public override bool SaveByOwner(DravoNia.Modeling.IModel m, string path)
		{
			ValbeVio.SVRecognition.Recipes.RecognitionRecipe recipe = m as ValbeVio.SVRecognition.Recipes.RecognitionRecipe;
			if (recipe != null)
			{
				if (System.IO.File.Exists(@"C:/imagesTmp/debugOn.cfg"))
				{
					ValbeVio.SVRecognition.SoftMatching.SoftMatching.SaveSMRegionsAsSVG(recipe, Path.GetFileNameWithoutExtension(CommonFileDialog.SaveFileName));
				}
			}
			return false;
		}

		/// <summary>
		/// Clears the selection when the removed objects include the selected recognition recipe.
		/// The clearing goes through the setter, so listeners are told, and the loop stops at the
		/// first match.
		/// </summary>
		void HandleObjectsRemoved(object sender, EventArgs e)
		{
			var args = e as DravoNia.Modeling.ObjectsEventArgs;
			if (e == null)
			{
				return;
			}
			for (int i = 0; i < args.Objects.Length; ++i)
			{
				if (args.Objects[i] is ValbeVio.SVRecognition.Recipes.RecognitionRecipe)
				{
					var r = (ValbeVio.SVRecognition.Recipes.RecognitionRecipe)args.Objects[i];
					if (r == lastSelectedRecipe)
					{
						this.LastSelectedRecipe = null;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Only the first selected object is considered; selecting some other object, or
		/// deselecting, leaves the last recipe in place.
		/// </summary>
		void HandleSelectionChanged(ObjectTreeView sender, DravoNia.Modeling.IModel[] selected, DravoNia.Modeling.IModel[] deselected)
		{
			if (selected != null && selected.Length > 0 && selected[0] is ValbeVio.SVRecognition.Recipes.RecognitionRecipe)
			{
				this.LastSelectedRecipe = selected[0] as ValbeVio.SVRecognition.Recipes.RecognitionRecipe;
			}
		}

		/// <summary>
		/// Writes the gallery's active threshold into the viewer's active mask, acquiring a new
		/// mask when none is selected, and returns false when no mask can be had. Time and depth
		/// are used only when both are given; otherwise -1 is passed for both.
		/// </summary>
		[Spec(511)]
		[Spec(512)]
		public bool SaveThresholdToMask(FieldViewer viewer, int? time = null, int? depth = null)
		{
			int channel = viewer.ActiveChannelIndex;
			int mask = viewer.ActiveMaskIndex;
			int origMaskIndex = mask;
			DravoNia.Imaging.Image roiMask;
			if(mask < 0)
			{
				roiMask = viewer.AcquireMask(out mask, true, true);
			}
			else
			{
				roiMask = DravoNia.Imaging.ImagingUtility.GetMask(viewer.ActiveFov, channel, mask);
			}
			if (roiMask == null)
			{
				return false;
			}
			// When a Rois tool exists, its regions for the active FOV are passed along; otherwise
			// null is passed.
			RoiTool roiTool = viewer.Gallery.GetTool("Rois") as RoiTool;
			if(time.HasValue && depth.HasValue)
				viewer.Gallery.SaveActiveThreshold(roiMask, roiTool != null ? roiTool.GetRois(viewer.ActiveFov) : null, time.Value, depth.Value);
			else
				viewer.Gallery.SaveActiveThreshold(roiMask, roiTool != null ? roiTool.GetRois(viewer.ActiveFov) : null, -1, -1);
			// The tabs are refreshed only when a new mask was acquired.
			if (mask != origMaskIndex)
			{
				viewer.UpdateTabs();
			}
			return true;
		}

		/// <summary>
		/// Saves the threshold into masks, for the active FOV or, with applyToAllFovs, for every
		/// field. It can then store the control panel's parameters in the selected sub recipe, and
		/// it shows the mask. The threshold overlay stays visible only when hideThreshold is false.
		/// </summary>
		public void ThresholdToSegMask(FieldViewer viewer, MainGUI.Examination.Thresholding.ThresholdControlPanel thControlPanel, bool applyToAllFovs, bool updatdThreshold, bool hideThreshold = true)
		{
			if (viewer == null)
			{
				return;
			}
			#region save threshold mask
			if (applyToAllFovs)
			{
				foreach (DravoNia.Imaging.Field fov in viewer.FList.Fields)
				{
					// Switching the active FOV is how SaveThresholdToMask is pointed at each
					// field, so the last field stays active afterwards.
					viewer.ActiveFov = fov;
					SaveThresholdToMask(viewer);
				}
			}
			else
			{
				SaveThresholdToMask(viewer);
			}
			#endregion
			#region update thresholdingRecipe if needed
			MainGUI.Examination.Thresholding.ThresholdParams tp;
			if (updatdThreshold)
			{
				tp = null;
				tp = thControlPanel.ThresholdParams;
				// create is true, so a recipe, sub recipe, mask or threshold parameters may be
				// created; no snapshot is taken.
				UpdateThresholdingRecipe(viewer, tp, true, false);
			}
			viewer.BeginUpdate();
			viewer.Gallery.ThresholdOn = !hideThreshold;
			viewer.ShowMask(viewer.ActiveChannelIndex, viewer.ActiveMaskIndex, true);
			viewer.EndUpdate();
			#endregion
		}

		/// <summary>
		/// Same dialog as the field overload, but bounded by the viewer's Z and T frame counts, and
		/// shown only when there is more than one frame. One z-slice and one time point, for
		/// example, give maxima of 0, so the clipped range is returned without asking.
		/// </summary>
		[Spec(509)]
		[Spec(511)]
		[Spec(504)]
		[Spec(506)]
		ApplyRangeViewModel launchSaveThresholdDialog(FieldViewer viewer)
		{
			var range = ApplicationStateModel.RecipeApplyRange;
			range = range.GetIntersection(new DravoNia.Imaging.ZTRange(0, 0, viewer.ZBar.FrameCount - 1, viewer.TBar.FrameCount - 1, 1, 1));

			ZTRangeViewModel zTRangeViewModel = new ZTRangeViewModel(range, viewer.ZBar.FrameCount - 1, viewer.TBar.FrameCount - 1);
			var cropDialog = new MainGUI.Views.ZTCropDialog { ViewModel = new ApplyRangeViewModel(zTRangeViewModel), ButtonText = "Save" };
			
			bool apply = false;
			if (zTRangeViewModel.TRange.Maximum > 0 || zTRangeViewModel.ZRange.Maximum > 0)
			{
				System.Windows.Window win = new System.Windows.Window();
				win.Content = cropDialog;
				win.Title = "Threshold Setting Dialog";
				win.ResizeMode = System.Windows.ResizeMode.NoResize;
				win.Width = 400;
				win.Height = 320;
				cropDialog.Apply_Click += (s, e) =>
				{
					apply = true;
					win.Close();
				};

				win.ShowDialog();
			}
			else
			{
				apply = true;
			}
			if (!apply)
				return null;
			return cropDialog.ViewModel;
		}

		/// <summary>
		/// Menu command that saves the threshold to masks for every frame in the chosen range of
		/// the active recognition frame's viewer, then hides the overlay, shows the mask and
		/// unchecks the toggle button. It does nothing when there is no active recognition frame or
		/// FOV, or when the dialog is cancelled.
		/// </summary>
		[Spec(502)]
		[Spec(503)]
		[Spec(547)]
		[Spec(511)]
		[Spec(545)]
		[Spec(546)]
		public void OnThresholdToSegMask()
		{
			RecognitionFrame recog = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
			if (recog == null || recog.ActiveFov == null)
			{
				return;
			}
			FieldViewer viewer = recog.Viewer;

			var applyRange = launchSaveThresholdDialog(viewer);
			if (applyRange != null)
			{
				#region save threshold mask
				// Both bounds are inclusive; i is passed as the time and j as the depth.
				for (int i = applyRange.Range.TRange.Minimum; i < applyRange.Range.TRange.Maximum + 1; i++)
				{
					for (int j = applyRange.Range.ZRange.Minimum; j < applyRange.Range.ZRange.Maximum + 1; j++)
					{
						SaveThresholdToMask(viewer, i, j);
					}
				}
				#endregion
				#region update thresholdingRecipe if needed
				recog.BeginUpdate();
				viewer.Gallery.ThresholdOn = false;
				viewer.ShowMask(viewer.ActiveChannelIndex, viewer.ActiveMaskIndex, true);
				recog.EndUpdate();
				recog.ToolBarViewModel.GetToggleButton(UIItemID.TbtnThresholdToSegMask).IsChecked = false;
				#endregion
			}
		}

		/// <summary>
		/// Opens the template matching frame for the active recognition frame's FOV in a resizable,
		/// modeless window, so an active recognition frame must exist.
		/// </summary>
		public void OnTemplateThing(DevComponents.DotNetBar.BaseItem item)
		{
			System.Windows.Window win = new System.Windows.Window();
			TemplateMatching.TemplateMatchingRecipeFrame tmpr = new TemplateMatching.TemplateMatchingRecipeFrame(ValbeVio.MainGUI.MainForm.Instance.ActiveRecognitionFrame.ActiveFov);
			win.Content = tmpr;
			win.Height = 500;
			win.Width = 750;
			win.ResizeMode = System.Windows.ResizeMode.CanResize;
			// Keyboard interop lets the modeless WPF window take keyboard input inside the Windows
			// Forms host.
			System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(win);
			win.Show();
		}
		/// <summary>
		/// Takes the viewer from the active recognition frame and does nothing when there is none.
		/// </summary>
		public void UpdateThresholdingRecipe(MainGUI.Examination.Thresholding.ThresholdParams sourceThresholdParams, bool create, bool takeSnapshot)
		{
			RecognitionFrame recog = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
			if (recog == null)
			{
				return;
			}
			UpdateThresholdingRecipe(recog.Viewer, sourceThresholdParams, create, takeSnapshot);
		}
		/// <summary>
		/// Copies threshold parameters into the selected sub recipe's threshold recipe and turns
		/// ApplyThresholding on. Without create, a sub recipe that has no threshold parameters is
		/// left unchanged.
		/// </summary>
		public void UpdateThresholdingRecipe(FieldViewer viewer, MainGUI.Examination.Thresholding.ThresholdParams sourceThresholdParams, bool create, bool takeSnapshot)
		{
			#region get and prepare threshold recipe from selected segmentation recipe
			ValbeVio.SVRecognition.Recipes.RecognitionChannelSubRecipe sRecipe = SelectRecognitionChannelSubRecipe<ValbeVio.SVRecognition.Recipes.RecognitionRecipe>(viewer, create);
			if (sRecipe == null)
			{
				return;
			}
			MainGUI.Examination.Thresholding.ThresholdParams tRecipe = sRecipe.ThresholdRecipe;
			if (tRecipe == null)
			{
				if (create)
				{
					tRecipe = new MainGUI.Examination.Thresholding.ThresholdParams();
					sRecipe.ThresholdRecipe = tRecipe;
				}
			}
			if (sRecipe.ThresholdRecipe == null)
			{
				return;
			}
			#region For save threshold to mask it requires this for re-runs to give the same results
			if (sourceThresholdParams == null)
			{
				// With no source given, the gallery's current settings are copied instead.
				sourceThresholdParams = new MainGUI.Examination.Thresholding.ThresholdParams();
				MainGUI.Examination.Thresholding.ThresholdParams.CopyThresholdParams(viewer.Gallery, sourceThresholdParams);
			}
			// The snapshot of the sub recipe is taken on its grandparent recipe before the
			// parameters are overwritten, and only when both parents exist.
			if (takeSnapshot && sRecipe.ParentRecipe != null && sRecipe.ParentRecipe.ParentRecipe != null)
			{
				sRecipe.ParentRecipe.ParentRecipe.TakeSnapshot(sRecipe);
			}
			#endregion
			MainGUI.Examination.Thresholding.ThresholdParams.CopyThresholdParams(sourceThresholdParams, sRecipe.ThresholdRecipe);
			sRecipe.ApplyThresholding = true;
			#endregion
		}

		/// <summary>
		/// Returns early unless the sender is a toolbar item and a recipe is selected in the
		/// recipes tree.
		/// </summary>
		protected override void HandleGlobalItemClicked(object sender, EventArgs e)
		{
			DevComponents.DotNetBar.BaseItem item = sender as DevComponents.DotNetBar.BaseItem;
			if (item == null)
				return;
			if (oe.RecipesTreeView.SelectedObject == null)
				return;
			tbamm.GetItemBaseName(item);
		}

		/// <summary>
		/// Removes channels flagged as duplicates when the recipe asks for that, and otherwise
		/// clears the flag. After a deletion i steps back because the next channel moves into that
		/// index. Deleting channel 1 of 4, for example, puts the old channel 2 at index 1, which is
		/// checked next.
		/// </summary>
		internal static void CleanupDupes(Recipes.RecognitionRecipe recipe, DravoNia.Imaging.Field[] fields)
		{
			foreach (var field in fields)
			{
				for (int i = 0; (i < field.Channels.Count); ++i)
				{
					var chan = DravoNia.Imaging.ImagingUtility.GetChannel(field, i);
					if(chan.Tags[SVRecognition.DuplicateFlagTag] != null)
					{
						if(recipe.DeleteDuplicateChannels)
						{
							DravoNia.Imaging.ImagingUtility.DeleteChannel(field, i, true);
							--i;
						}
						else
						{
							chan.Tags[SVRecognition.DuplicateFlagTag] = null;
						}
					}
				}
			}
		}

		/// <summary>
		/// Names the new recipe after the type's registered name and the count of existing objects
		/// plus one, and returns null when the type is not registered. The recipe is not imported
		/// here.
		/// </summary>
		public static Recipes.RecognitionRecipe CreateRecognitionRecipe<T>() where T : Recipes.RecognitionRecipe, new()
		{
			T recipe = new T();
			DravoNia.Modeling.TypeInfo info = ObjectManager.Instance.GetTypeInfo(typeof(T));
			if(info == null)
			{
				return null;
			}
			recipe.Name = String.Format("{0} {1}", info.Name, ObjectManager.Instance.GetObjectCount(typeof(T)) + 1);
			return recipe;
		}

		/// <summary>
		/// Same naming rule, for partition recipes.
		/// </summary>
		public static PostProcessing.PartitionRecipe CreatePartitionRecipe<T>() where T : PostProcessing.PartitionRecipe, new()
		{
			T recipe = new T();
			DravoNia.Modeling.TypeInfo info = ObjectManager.Instance.GetTypeInfo(typeof(T));
			if (info == null)
			{
				return null;
			}
			recipe.Name = String.Format("{0} {1}", info.Name, ObjectManager.Instance.GetObjectCount(typeof(T)) + 1);
			return recipe;
		}

		/// <summary>
		/// Same naming rule, for template matching recipes.
		/// </summary>
		public static TemplateMatching.TemplateMatchingRecipe CreateTemplateMatchingRecipe<T>() where T : TemplateMatching.TemplateMatchingRecipe, new()
		{
			T recipe = new T();
			DravoNia.Modeling.TypeInfo info = ObjectManager.Instance.GetTypeInfo(typeof(T));
			if (info == null)
			{
				return null;
			}
			recipe.Name = String.Format("{0} {1}", info.Name, ObjectManager.Instance.GetObjectCount(typeof(T)) + 1);
			return recipe;
		}


		/// <summary>
		/// Stores the segmentation input image under a channel/mask tag on the field, and GetInput
		/// reads it back; the stored image is what pre-processing produced.
		/// </summary>
		public static void SetInput(DravoNia.Imaging.Field field, int channelIndex, int maskIndex, DravoNia.Imaging.Image input)
		{
			DravoNia.Imaging.ImagingUtility.SetChannelMaskTagObject(field, channelIndex, maskIndex, SegmentationInputTag, input, true);
		}
		public static readonly string SegmentationInputTag = "SegmentationInput";
		public static DravoNia.Imaging.Image GetInput(DravoNia.Imaging.Field field, int channelIndex, int maskIndex)
		{
			return DravoNia.Imaging.ImagingUtility.GetChannelMaskTagObject(field, channelIndex, maskIndex, SegmentationInputTag) as DravoNia.Imaging.Image;
		}

		/// <summary>
		/// SetOutput and GetOutput do the same for the segmentation output, under their own tag.
		/// </summary>
		public static void SetOutput(DravoNia.Imaging.Field field, int channelIndex, int maskIndex, DravoNia.Imaging.Image output)
		{
			DravoNia.Imaging.ImagingUtility.SetChannelMaskTagObject(field, channelIndex, maskIndex, SegmentationOutputTag, output, true);
		}
		public static readonly string SegmentationOutputTag = "SegmentationOutput";
		public static DravoNia.Imaging.Image GetOutput(DravoNia.Imaging.Field field, int channelIndex, int maskIndex)
		{
			return DravoNia.Imaging.ImagingUtility.GetChannelMaskTagObject(field, channelIndex, maskIndex, SegmentationOutputTag) as DravoNia.Imaging.Image;
		}

		/// <summary>
		/// Flag tag read by CleanupDupes; any non-null value marks a channel as a duplicate.
		/// </summary>
		public static readonly string DuplicateFlagTag = "DuplicateChannelFlag";
		public static readonly string DeleteDuplicatesTag = "DeleteDuplicates";

		/// <summary>
		/// True only when the active tool is a region tool holding at least one active region.
		/// </summary>
		public static bool HasActiveRegions(FieldViewer viewer)
		{
			return viewer.ActiveTool is RegionTool && !DravoNia.Utility.ArrayUtil.IsNullOrEmpty(((RegionTool)viewer.ActiveTool).ActiveRegions);
		}

		/// <summary>
		/// Builds a region toolbar with a freehand line tool and a freehand region tool, both set
		/// not to use the field's global regions.
		/// </summary>
		public static ToolBarViewModel GetRegionToolBar()
		{
			ToolBarViewModel region = new ToolBarViewModel(UIItemID.BarRegion, UIItemEnabledState.Always, false);
			RegionTool regionTool = new FreehandLineRegionTool();
			regionTool.UseFieldGlobalRegions = false;
			ToolViewModel toolVm = new ToolViewModel(regionTool, UIItemID.FreehandLineRegionTool, UIItemEnabledState.Always, false);
			region.Add(toolVm);
			regionTool = new FreehandRegionTool();
			regionTool.UseFieldGlobalRegions = false;
			toolVm = new ToolViewModel(regionTool, UIItemID.FreehandRegionTool, UIItemEnabledState.Always, false);
			region.Add(toolVm);
			return region;
		}

		/// <summary>
		/// These region accessors return an empty array, or type level 1, when the active tool is
		/// not a region tool.
		/// </summary>
		public static RegionDrawing[] GetActiveRegions(FieldViewer viewer)
		{
			if(!(viewer.ActiveTool is RegionTool))
			{
				return new RegionDrawing[0];
			}
			return ((RegionTool)viewer.ActiveTool).ActiveRegions;
		}

		public static RegionDrawing3D[] GetActiveVolumeRegions(FieldViewer viewer)
		{
			if (!(viewer.ActiveTool is RegionTool))
			{
				return new RegionDrawing3D[0];
			}
			return ((RegionTool)viewer.ActiveTool).ActiveVolumeRegions;
		}

		public static RegionDrawing3D[] GetAllVolumeRegions(FieldViewer viewer)
		{
			if (!(viewer.ActiveTool is RegionTool))
			{
				return new RegionDrawing3D[0];
			}
			return ((RegionTool)viewer.ActiveTool).AllVolumeRegions;
		}

		public static RegionDrawing[] GetAllRegions(FieldViewer viewer)
		{
			if (!(viewer.ActiveTool is RegionTool))
			{
				return new RegionDrawing[0];
			}
			return ((RegionTool)viewer.ActiveTool).AllRegions;
		}

		public static int GetCurrentlyVisibleTypeLevel(FieldViewer viewer)
		{
			if (!(viewer.ActiveTool is RegionTool))
			{
				return 1;
			}
			return ((RegionTool)viewer.ActiveTool).CurrentlyVisibleTypeLevel;
		}

		/// <summary>
		/// Ignored when the active tool is not a region tool.
		/// </summary>
		public static void SetCurrentlyVisibleTypeLevel(int level, FieldViewer viewer)
		{
			if (viewer.ActiveTool is RegionTool)
			{
				((RegionTool)viewer.ActiveTool).CurrentlyVisibleTypeLevel = level;
			}
		}
		#region SerializeRegions with type
		/// <summary>
		/// Flattens regions into point arrays: a 3D region adds three arrays in XY, XZ, YZ order, a
		/// 2D region adds one. Every item must be a RegionDrawingBase, or the foreach cast throws.
		/// </summary>
		internal static void SerializeRegions(System.Collections.IList regions, System.Collections.ArrayList serializedList, ValbeVio.SVRecognition.SoftMatching.SoftMatchingRegionType type)
		{
			foreach (RegionDrawingBase tempItem in regions)
			{
				RegionDrawing3D roi3D;
				RegionDrawing region;
				if (tempItem is RegionDrawing3D)
				{
					roi3D = tempItem as RegionDrawing3D;
					serializedList.Add(roi3D.DrawingXY.Shape.Points);
					serializedList.Add(roi3D.DrawingXZ.Shape.Points);
					serializedList.Add(roi3D.DrawingYZ.Shape.Points);
				}
				else
				{
					region = tempItem as RegionDrawing;
					serializedList.Add(region.Shape.Points);
				}
			}
		}

		/// <summary>
		/// Rebuilds 2D regions from point arrays, one region per array, so the three arrays of a 3D
		/// region come back as three separate regions. Arrays of more than two points become filled
		/// regions, and those of two or fewer become lines.
		/// </summary>
		internal static void DeserializeRegions(System.Collections.ArrayList serializedList, System.Collections.IList regions, ValbeVio.SVRecognition.SoftMatching.SoftMatchingRegionType type)
		{
			foreach (System.Drawing.PointF[] tempItem in serializedList)
			{
				RegionDrawing newRegion = null;
				if (tempItem.Length > 2)
				{
					newRegion = new RegionDrawing(RegionType.Filled, tempItem);
				}
				else
				{
					newRegion = new RegionDrawing(RegionType.Line, tempItem);
				}
				// The color table is indexed by the region type's numeric value, and the type
				// itself is stored as the tag.
				newRegion.Color = ValbeVio.SVRecognition.SoftMatching.SoftMatching.RegionColors[(int)type];
				newRegion.Tag = type;
				regions.Add(newRegion);
			}
		}
		#endregion
		/// <summary>
		/// ArrayList overload: it copies into a typed array, which throws if an element is not a
		/// RegionDrawing, and draws with clearing.
		/// </summary>
		internal static void DrawRegions(System.Collections.ArrayList regions, FENDEVO.SVImage img, bool labelled)
		{
			if (regions == null || regions.Count == 0)
			{
				return;
			}
			RegionDrawing[] arr = new RegionDrawing[regions.Count];
			regions.CopyTo(arr);
			DrawRegions(arr, img, labelled);
		}

		internal static void DrawRegions(IList<RegionDrawing> regions, FENDEVO.SVImage img, bool labelled)
		{
			DrawRegions(regions, img, labelled, true);
		}

		/// <summary>
		/// Rasterizes regions as polygons into the image, with bounding boxes clipped to the image.
		/// When labelled, the labels are 1..n in list order (three regions get 1, 2, 3); otherwise
		/// all are 0. The image is zeroed first when clearFirst is set, and null or empty regions
		/// return before the image is checked.
		/// </summary>
		internal static void DrawRegions(IList<RegionDrawing> regions, FENDEVO.SVImage img, bool labelled, bool clearFirst)
		{
			if (regions == null || regions.Count == 0)
			{
				return;
			}
			if (img == null || !img.IsAllocated)
			{
				throw new ArgumentException("Destination image is null or unallocated.");
			}
			FENDEVO.SVPolygon[] polys = new FENDEVO.SVPolygon[regions.Count];
			for (int i = 0; i < polys.Length; i++)
			{
				var poly = new FENDEVO.SVPolygon(regions[i].Shape.Points);
				poly.X0 = Math.Max(poly.X0, 0);
				poly.Y0 = Math.Max(poly.Y0, 0);
				poly.X1 = Math.Min(poly.X1, img.Width - 1);
				poly.Y1 = Math.Min(poly.Y1, img.Height - 1);
				poly.Label = labelled ? (i + 1) : 0;
				polys[i] = poly;
			}
			try
			{
				if (clearFirst)
				{
					img.ConstFill(0);
				}
				FENDEVO.SVImageProcessor.Default.DrawPolygons(polys, img);
			}
			finally
			{
				for (int i = 0; i < polys.Length; ++i)
				{
					polys[i].Dispose();
				}
			}
		}

		internal static void DrawRegions(System.Collections.ArrayList regions, FENDEVO.SVRowWiseImage img, bool labelled)
		{
			if (regions == null || regions.Count == 0)
			{
				return;
			}
			RegionDrawing[] arr = new RegionDrawing[regions.Count];
			regions.CopyTo(arr);
			DrawRegions(arr, img, labelled);
		}

		internal static void DrawRegions(IList<RegionDrawing> regions, FENDEVO.SVRowWiseImage img, bool labelled)
		{
			DrawRegions(regions, img, labelled, true);
		}

		/// <summary>
		/// Variant for row-wise images; the points are also bounded to the image's pixel extent
		/// before each polygon is built.
		/// </summary>
		internal static void DrawRegions(IList<RegionDrawing> regions, FENDEVO.SVRowWiseImage img, bool labelled, bool clearFirst)
		{
			if (regions == null || regions.Count == 0)
			{
				return;
			}
			if (img == null || !img.IsAllocated)
			{
				throw new ArgumentException("Destination image is null or unallocated.");
			}
			FENDEVO.SVPolygon[] polys = new FENDEVO.SVPolygon[regions.Count];
			for (int i = 0; i < polys.Length; i++)
			{
				var poly = new FENDEVO.SVPolygon(
					DravoNia.Utility.DrawUtil.GetPixelBoundedPoints(regions[i].Shape.Points, img.Width, img.Height));
				poly.X0 = Math.Max(poly.X0, 0);
				poly.Y0 = Math.Max(poly.Y0, 0);
				poly.X1 = Math.Min(poly.X1, img.Width - 1);
				poly.Y1 = Math.Min(poly.Y1, img.Height - 1);
				poly.Label = labelled ? (i + 1) : 0;
				polys[i] = poly;
			}
			try
			{
				if (clearFirst)
				{
					img.ConstFill(0);
				}
				FENDEVO.SVRowWiseImageProcessor.Default.DrawPolygons(polys, img);
			}
			finally
			{
				for (int i = 0; i < polys.Length; ++i)
				{
					polys[i].Dispose();
				}
			}
		}

		/// <summary>
		/// Draws regions into a zeroed row-wise image as bit values. A region tagged with a multi
		/// want or don't-want type of value v uses 1 &lt;&lt; (v - 1), so value 3 gives 4; other
		/// regions use 1. The fill flags are true only for filled, rectangle-filled and
		/// circle-filled regions.
		/// </summary>
		internal static void DrawMultiRegions(IList<RegionDrawing> regions, FENDEVO.SVRowWiseImage img, bool labelled)
		{
			if (regions == null || regions.Count == 0)
			{
				return;
			}
			if (img == null || !img.IsAllocated)
			{
				throw new ArgumentException("Destination image is null or unallocated.");
			}
			FENDEVO.SVPolygon[] polys = new FENDEVO.SVPolygon[regions.Count];
			for (int i = 0; i < polys.Length; i++)
			{
				var poly = new FENDEVO.SVPolygon(regions[i].Shape.Points);
				poly.X0 = Math.Max(poly.X0, 0);
				poly.Y0 = Math.Max(poly.Y0, 0);
				poly.X1 = Math.Min(poly.X1, img.Width - 1);
				poly.Y1 = Math.Min(poly.Y1, img.Height - 1);
				poly.Label = labelled ? (i + 1) : 0;
				polys[i] = poly;
			}
			try
			{
				img.ConstFill(0);
				for(int i = 0; i < polys.Length; ++i)
				{
					ValbeVio.MainGUI.Utility.RegionDrawing iterRegion = regions[i];
					int bitsThatAreOn = 1;
					if(iterRegion.Tag is SoftMatchingMultiWantRegionType)
					{
						bitsThatAreOn = 1 << ((int)(SoftMatchingMultiWantRegionType)iterRegion.Tag - 1);
					}
					else if(iterRegion.Tag is SoftMatchingMultiDontWantRegionType)
					{
						bitsThatAreOn = 1 << ((int)(SoftMatchingMultiDontWantRegionType)iterRegion.Tag - 1);
					}
					bool fillPolygon = iterRegion.RegionType == ValbeVio.MainGUI.Utility.RegionType.Filled || iterRegion.RegionType == ValbeVio.MainGUI.Utility.RegionType.RectangleFilled || iterRegion.RegionType == ValbeVio.MainGUI.Utility.RegionType.CircleFilled;
					FENDEVO.SVRowWiseImageProcessor.Default.DrawPolygon(polys[i], img, fillPolygon, fillPolygon, bitsThatAreOn);
				}
			}
			finally
			{
				for (int i = 0; i < polys.Length; ++i)
				{
					polys[i].Dispose();
				}
			}
		}

		internal static void DrawRegionOutlines(System.Collections.ArrayList regions, FENDEVO.SVRowWiseImage img, bool labelled)
		{
			if (regions == null || regions.Count == 0)
			{
				return;
			}
			RegionDrawing[] arr = new RegionDrawing[regions.Count];
			regions.CopyTo(arr);
			DrawRegionOutlines(arr, img, labelled);
		}

		internal static void DrawRegionOutlines(IList<RegionDrawing> regions, FENDEVO.SVRowWiseImage img, bool labelled)
		{
			DrawRegionOutlines(regions, img, labelled, true);
		}

		/// <summary>
		/// Draws each polygon with fill flags off and value 255, after zeroing the image when
		/// clearFirst is set.
		/// </summary>
		internal static void DrawRegionOutlines(IList<RegionDrawing> regions, FENDEVO.SVRowWiseImage img, bool labelled, bool clearFirst)
		{
			if (regions == null || regions.Count == 0)
			{
				return;
			}
			if (img == null || !img.IsAllocated)
			{
				throw new ArgumentException("Destination image is null or unallocated.");
			}
			FENDEVO.SVPolygon[] polys = new FENDEVO.SVPolygon[regions.Count];
			for (int i = 0; i < polys.Length; i++)
			{
				var poly = new FENDEVO.SVPolygon(regions[i].Shape.Points);
				poly.X0 = Math.Max(poly.X0, 0);
				poly.Y0 = Math.Max(poly.Y0, 0);
				poly.X1 = Math.Min(poly.X1, img.Width - 1);
				poly.Y1 = Math.Min(poly.Y1, img.Height - 1);
				poly.Label = labelled ? (i + 1) : 0;
				polys[i] = poly;
			}
			try
			{
				if (clearFirst)
				{
					img.ConstFill(0);
				}
				foreach (var poly in polys)
				{
					FENDEVO.SVRowWiseImageProcessor.Default.DrawPolygon(poly, img, false, false, 255);
				}
			}
			finally
			{
				for (int i = 0; i < polys.Length; ++i)
				{
					polys[i].Dispose();
				}
			}
		}

		/// <summary>
		/// Exposes the operators declared on SVRecognitionOps through the remoting proxy.
		/// </summary>
		public override List<DravoNia.Modeling.IOperator> ExtractOps()
		{
			List<DravoNia.Modeling.IOperator> ops = new List<DravoNia.Modeling.IOperator>();
			ops.AddRange(DravoNia.Modeling.RemotingProxyOperator.ExtractOps(typeof(SVRecognitionOps)));
			return ops;
		}

		/// <summary>
		/// Applicator for pixel classifier recipes: one field per call, and a false result becomes
		/// an exception.
		/// </summary>
		static void ApplyPixelClassifier(PixelClassifier.PixelClassifierRecipe pcRecipe, DravoNia.Recipe.Models.ApplyParameters args)
		{
			if (!ValbeVio.SVRecognition.PixelClassifier.PixelClassifier.ApplyPixelClassifierRecipe(new DravoNia.Imaging.Field[] { args.Field }, pcRecipe, args.ApplyRange, args.JobController))
			{
				throw new ApplicationException("Error applying Pixel Classifier recipe");
			}
		}

		/// <summary>
		/// Opens the pixel classifier wizard the same way as LaunchSegmentationWizard: no inputs,
		/// all indexes 0, and the loadable fields cloned.
		/// </summary>
		public static void LaunchPixelClassifierWizard(PixelClassifier.PixelClassifierRecipe recipeToOpen, IEnumerable<DravoNia.Imaging.Field> loadable = null, bool asDialog = false, bool newRecipeCreation = false)
		{
			int chanIndex = 0;
			int maskIndex = 0;
			int zIndex = 0;
			int tIndex = 0;
			List<DravoNia.Imaging.Field> loadableList = null;
			if (loadable != null)
			{
				loadableList = new List<DravoNia.Imaging.Field>(loadable.Select(f => f.Clone()));
			}
			else
			{
				loadableList = new List<DravoNia.Imaging.Field>();
			}
			CreatePixelClassifierWizard(recipeToOpen, new List<DravoNia.Imaging.Field>(), loadableList, asDialog, chanIndex, maskIndex, zIndex, tIndex, newRecipeCreation);
		}

		/// <summary>
		/// Unlike the segmentation wizard, only a teaching panel is added, and a channel index of
		/// -1 is not remapped.
		/// </summary>
		static void CreatePixelClassifierWizard(PixelClassifier.PixelClassifierRecipe recipeToOpen, List<DravoNia.Imaging.Field> inputFields, List<DravoNia.Imaging.Field> loadable, bool asDialog, int chanIndex, int maskIndex, int zIndex, int tIndex, bool newRecipeCreation, List<DravoNia.Imaging.Field> fieldPickerList = null)
		{
			FieldViewer viewer = null;
			List<DravoNia.Imaging.Field> copySSCMImages = new List<DravoNia.Imaging.Field>();
			foreach (var field in inputFields)
			{
				copySSCMImages.Add(DravoNia.Imaging.ImagingUtility.CopySingleChannelAndMask(field, zIndex, tIndex, chanIndex, maskIndex, false));
			}
			if (copySSCMImages.Count > 0)
			{
				viewer = InitViewer(copySSCMImages);
			}
			else
			{
				viewer = InitViewer(null);
			}

			List<DravoNia.Imaging.Field> originalInputFields = null;
			ValbeVio.SVRecognition.Wizards.PixelClassifierTeachingPanel smPanel = CreatePixelClassifierTeachingPanel(recipeToOpen, viewer, ref originalInputFields, newRecipeCreation);
			List<System.Windows.Controls.UserControl> panels = new List<System.Windows.Controls.UserControl>();
			panels.Add(smPanel);
			SVCell.TelmeRen.Wpf.WpfHostWizard wrapper = new SVCell.TelmeRen.Wpf.WpfHostWizard(viewer, copySSCMImages, originalInputFields, loadable, recipeToOpen, panels, chanIndex, maskIndex, zIndex, tIndex, newRecipeCreation);
			ValbeVio.Presentation.Views.CloseDisabledWindow window = new ValbeVio.Presentation.Views.CloseDisabledWindow(wrapper, ProductConfig.INDDETECT == GlobalInfo.ProductConfiguration);
			window.Title = "Pixel Classifier Wizard";
			// Enable keyboard input on the WPF element
			
			System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(window);
			ValbeVio.MainGUI.GlobalOperations.OpenWpfWindowAtCenterApplication(window, asDialog);
			window.Focus();
		}

		/// <summary>
		/// Collects teaching images the same way CreateSoftMatchingPanel does and builds the
		/// teaching panel over the shared viewer.
		/// </summary>
		private static ValbeVio.SVRecognition.Wizards.PixelClassifierTeachingPanel CreatePixelClassifierTeachingPanel(PixelClassifier.PixelClassifierRecipe recipeToOpen, FieldViewer viewer, ref List<DravoNia.Imaging.Field> existingFields, bool newRecipe)
		{
			existingFields = new List<DravoNia.Imaging.Field>();
			foreach (var sample in recipeToOpen.Samples)
			{
				if (sample.TeachingImage != null)
				{
					existingFields.Add(sample.TeachingImage);
				}
			}
			ValbeVio.SVRecognition.Wizards.PixelClassifierTeachingPanelViewModel vm = new ValbeVio.SVRecognition.Wizards.PixelClassifierTeachingPanelViewModel(viewer, recipeToOpen, newRecipe);
			ValbeVio.SVRecognition.Wizards.PixelClassifierTeachingPanel panel = new ValbeVio.SVRecognition.Wizards.PixelClassifierTeachingPanel(vm);
			return panel;
		}

		/// <summary>
		/// Builds a thresholding panel from the pixel classifier recipe's threshold settings, with
		/// the same image-bound rule as CreateThresholdingPanel.
		/// </summary>
		private static ValbeVio.SVRecognition.Wizards.Thresholding.ThresholdingPanel CreatePixelClassifierThresholdingPanel(PixelClassifier.PixelClassifierRecipe recipeToOpen, FieldViewer viewer, List<DravoNia.Imaging.Field> croppedInputFields, int totalFovCount, bool newRecipe)
		{
			ValbeVio.SVRecognition.Wizards.Thresholding.ThresholdingPanelViewModel vm = new ValbeVio.SVRecognition.Wizards.Thresholding.ThresholdingPanelViewModel(recipeToOpen.Threshold, viewer, totalFovCount, newRecipe);
			if (croppedInputFields.Count > 0)
			{
				vm.UpdateImageBounds(croppedInputFields[0].BasePrecision);
			}
			ValbeVio.SVRecognition.Wizards.Thresholding.ThresholdingPanel tPanel = new ValbeVio.SVRecognition.Wizards.Thresholding.ThresholdingPanel(vm);
			return tPanel;
		}
	}
}
