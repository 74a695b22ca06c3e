/*
 * Runs recipes over FOVs for the main GUI and handles FOV import, export, auto-save and
 * stitched-image caching. A UI action (OnApplyRecipe, ApplyRecipes, batch apply) reaches
 * StartRecipeApply or StartMultiRangeRecipeApply, which queue HandleApplyRecipeStart as a
 * background task. That task calls ApplyRecipeTopLevel, then ApplyRecipe and ApplySingleRecipe,
 * which loop over fields, Z/T frames and flattened recipes and pass each recipe to its owning
 * module. HandleApplyRecipeDone and the completion lambdas refresh the views afterwards. Static
 * state is shared across these paths: the singleton instance, BatchApplyMode, the per-thread
 * overwrite answer, the stitching prompt flags and the last stitching settings.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Configuration;
using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Views.BioCT;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.ViewModels.BioCT;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using ValbeVio.SVInterface.Recipes;
using ValbeVio.SVInterface.Stitching;
using ValbeVio.SVInterface.Utility;
using ValbeVio.SVInterface.Views;
using DravoNia.Imaging;
using DravoNia.Imaging.Codecs;
using DravoNia.Imaging.Readers;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Recipe;
using DravoNia.Utility;
using DravoNia.Utility.Job;
using Image = DravoNia.Imaging.Image;
using WindowsMediaDecoder = System.Windows.Media.Imaging.BitmapDecoder;
using ProgressProc = DravoNia.Utility.Proc<DravoNia.Utility.Job.ProgressJobController, int, int, string>;

namespace ValbeVio.SVInterface
{
    [Spec(2618)]
	[ValbeVio.MainGUI.Modules.Module("Interface")]
    [Spec(2614)]
	[Spec(2615)]
	[Spec(2616)]
	[Spec(2617)]
	[Spec(2611)]
	[Spec(2612)]
	[Spec(2613)]
	public class SVInterface : ValbeVio.MainGUI.Modules.SVModule
	{
        internal static LogMessenger Msg = new LogMessenger(typeof(SVInterface).Name);

		/// <summary>
		/// Key into the folder and recipe icon lists used when RegisterTypes registers
		/// FovImportRecipe; also returned by TreeViewIconsName.
		/// </summary>
		protected string treeViewIconsName = "Brown";

		/// <summary>
		/// Win32 error codes compared against the low 16 bits of an IOException's HRESULT in
		/// AutoSaveFOV, to detect a full disk and offer a retry.
		/// </summary>
		private const long ERROR_HANDLE_DISK_FULL = 39;
		private const long ERROR_DISK_FULL = 112;

		/// <summary>
		/// Singleton
		/// </summary>
		static SVInterface instance = null;

		private static string MissingValueString = double.NaN.ToString();

		protected BackgroundWorker[] recipeProcessors;
		protected static int numThreads = -1;
		protected bool isProcessingRecipe;

		/// <summary>
		/// Settings keys for auto-saving results: the master switch, the output folder, and one
		/// switch for each output that SaveAndDeleteAfterFieldProcessed can write.
		/// </summary>
		public static ConfigKey AutoSaveResultCfgKey = new ConfigKey("SVInterface: AutoSaveResultCfgKey");
		public static ConfigKey AutoSavePathCfgKey = new ConfigKey("SVInterface: AutoSavePathCfgKey");
		public static ConfigKey AutoSaveFOVCfgKey = new ConfigKey("SVInterface: AutoSaveFOVCfgKey");
		public static ConfigKey AutoSavePrintToExcelCfgKey = new ConfigKey("SVInterface: AutoSavePrintToExcelCfgKey");
		public static ConfigKey AutoSavePrintTracksToExcelCfgKey = new ConfigKey("SVInterface: AutoSavePrintTracksToExcelCfgKey");
		public static ConfigKey AutoSaveTrackLocationsToCSVCfgKey = new ConfigKey("SVInterface: AutoSaveTrackLocationsToExcelCfgKey");
		public static ConfigKey AutoSaveTrackMeasurementsToCSVCfgKey = new ConfigKey("SVInterface: AutoSaveTrackMeasurementsToExcelCfgKey");

		private static bool batchApplyMode = false;

		/// <summary>
		/// Export overwrite answer, kept per thread: null means not yet asked, true means overwrite
		/// without asking, and false means the user declined, so any later clash aborts. DoExport
		/// resets it to null at the start of each export run.
		/// </summary>
		[ThreadStatic]
		private static bool? overwrite;

		/// <summary>
		/// Remembered stitching choices, reused while the prompt is suppressed by apply-to-all and
		/// persisted through StitchingConfigurator.
		/// </summary>
		public static int LastStitchingOverlap = 50;
		public static ZTRange LastStitchingRange = ZTRange.FirstIndex;

		/// <summary>
		/// Raised with a null sender after each recipe runs on each frame in ApplySingleRecipe, so
		/// a handler may fire many times during one apply.
		/// </summary>
		public static event EventHandler RecipeExecuted;

		/// <summary>
		/// When any handler is attached, HandleApplyRecipeDone calls it and skips its own view
		/// refresh.
		/// </summary>
		public event RecipeApplyDoneHandler RecipeApplyDone;

		/// <summary>
		/// While true, HandleApplyRecipeDone releases the batch view model's data and
		/// ApplySingleRecipe skips the per-field auto-save.
		/// </summary>
		public static bool BatchApplyMode
		{
			get { return batchApplyMode; }
			set { batchApplyMode = value; }
		}

		public static SVInterface Instance
		{
			get { return instance; }
		}

		public override string TreeViewIconsName
		{
			get { return treeViewIconsName; }
		}

		public bool IsProcessingRecipe
		{
			get { return isProcessingRecipe; }
		}

		/// <summary>
		/// Registers this object as the singleton returned by Instance; a later construction
		/// replaces it.
		/// </summary>
		public SVInterface()
		{
			instance = this;

			// The menu import/export hooks and the Measure-tab refresh are wired only outside the
			// BioCellCanopy configuration; the handlers below them are wired in every
			// configuration.
			if (GlobalInfo.ProductConfiguration != ProductConfig.BioCellCanopy)
			{
				ValbeVio.MainGUI.Views.MainMenu main = MainForm.Instance.MainMenu;
				main.Import = () => { Import_Click(false); };
				main.Export = OnExport;

				MainForm.Instance.SVCellObjectExplorer.SelectedTabChanging += (object sender, ValbeVio.MainGUI.Controls.SVCellObjectExplorer.TabChangingEventArgs e
					) =>
					{
						if (e.NewTab.Text == "Measure")
						{
							updateMeasureTab(false);
						}
					};
			}

            MainForm.Instance.SVCellObjectExplorer.SelectionChanged += new ValbeVio.MainGUI.Controls.SelectionChangedHandler(SVCellObjectExplorer_SelectionChanged);
			MainForm.Instance.SVCellObjectExplorer.ZTMControls.ApplyButtonClicked += new EventHandler(ZTMControls_ApplyButtonClicked);
			MainForm.Instance.BioCTBatchApplyView.ApplyButtonClicked += new EventHandler(HandleBioCTBatchApplyButtonClicked);
			PropertyTreeListViewUpdate.ItemEdited += new EventHandler(PropertyTreeListViewUpdate_ItemEdited);
			ObjectManager.Instance.ObjectsLoaded += Instance_ObjectsLoaded;

			ConfigurationEditor.AddPanel(new RecipeSettingsPanel());
		}

		/// <summary>
		/// A fresh load clears the stitching override; through its setter this also turns the
		/// stitching prompt back on.
		/// </summary>
		private void Instance_ObjectsLoaded(object sender, DravoNia.Modeling.ObjectsEventArgs e)
		{
			SVInterface.OverrideStitchingPrompt = false;
		}



		/// <summary>
		/// Estimated time needed to process current recipe
		/// </summary>
		/// <returns>Estimated time in ms</returns>
		public override int EstimateProcessingTime(IRecipe inRecipe)
		{
			// Only a FovIORecipe gets an estimate. The cost is one unit per frame for each valid
			// channel plus one per frame for each of its masks. Example: a 10-frame apply range
			// with two valid channels of three masks each gives 2 × (10 + 30) = 80.
			FovIORecipe recipe = inRecipe as FovIORecipe;
			if (recipe == null)
			{
				return 0;
			}

			int[] chIdxs = recipe.GetChannelIndices();

			// Get most frames
			int frameMax = 0;
			// An explicit apply range sets the frame count; otherwise the largest number of
			// resolved paths over the valid channels is used.
			var frameRange = ((ModelBase)recipe).Tags["Recipe Apply Range"] as ZTRange;
			if (frameRange != null)
			{
				frameMax = frameRange.Count;
			}
			else
			{
				int count = 0;
				for (int i = 0; i < chIdxs.Length; i++)
				{
					if (chIdxs[i] >= 0)
					{
						string[] paths = FovImporterExporter.ResolvePaths(recipe, chIdxs[i], -1, ref count, null, true);
						if (paths != null && paths.Length > frameMax)
						{
							frameMax = paths.Length;
						}
					}
				}
			}

			// Calculate time needed
			int time = 0;
			for (int i = 0; i < chIdxs.Length; i++)
			{
				int ch = chIdxs[i];
				if (ch >= 0)
				{
					time += frameMax; // 1ms per frame

					// for each mask
					int[] mIdxs = recipe.GetMaskIndices(ch); // don't include count mask at -1
					time += frameMax * mIdxs.Length; // 1ms per frame
				}
			}

			return time;
		}

		/// <summary>
		/// Hanlder for starting to apply a recipe
		/// </summary>
		[Spec(2619)]
		void HandleApplyRecipeStart(object sender, DoWorkEventArgs e)
		{
			// The MDI children are captured once here. The same snapshot is re-enabled in finally,
			// so frames opened during the apply are not touched.
			Form[] mdiKids = MainForm.Instance.MdiChildren;
			// Argument layout built by StartRecipeApply and StartMultiRangeRecipeApply: recipes,
			// fields, a ZTRange or a ZTRange[], an unused job slot, and the progress controller.
			object[] args = (object[])e.Argument;
			ProgressJobController progressController = args[4] as ProgressJobController;
			RecipeApplyStatus success = RecipeApplyStatus.Ok;

			ApplicationStateModel.RecipeDisplayModifications.Clear();

			try
			{
				DateTime startTime = DateTime.Now;
				foreach (Form kid in mdiKids)
				{
					if (kid != null && kid is RecognitionFrame)
					{
						// Prevent the recognition frames from updating till we're done
						((RecognitionFrame)kid).SetEnabled(false);
					}
				}

				IRecipe[] recipes = args[0] as IRecipe[];
				Field[] fields = args[1] as Field[];
				e.Result = args[1];
				// Import recipes create their own FOVs, so a field selection is required only when
				// the first recipe is not an import.
				if ((recipes.Length > 0) && !(recipes[0] is FovImportRecipe))
				{
					if ((fields == null) || (fields.Length == 0))
					{
						MainForm.ShowMessageBox("No FOV Selected.", "Apply Recipe",
							System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.None,
							System.Windows.Forms.MessageBoxDefaultButton.Button1);
						return;
					}
				}

				isProcessingRecipe = true;
				// Several ranges run one after another with the same recipes; the first Cancelled
				// or Error result stops the rest.
				if (args[2] is ZTRange[])
				{
					ZTRange[] ranges = args[2] as ZTRange[];
					foreach (var range in ranges)
					{
						ZTRange r = range;
						success = Instance.ApplyRecipeTopLevel(recipes, fields, r, false, progressController);
						if (success == RecipeApplyStatus.Cancelled || success == RecipeApplyStatus.Error)
						{
							break;
						}
					}
				}
				else
				{
					ZTRange range = args[2] as ZTRange;
					success = Instance.ApplyRecipeTopLevel(recipes, fields, range, false, progressController);
				}


				Msg.Timing("Recipe {0} processing time = {1}", recipes[0].Name,
					PrettyPrinter.FormatTimeSpanInMilliseconds(DateTime.Now.Subtract(startTime).Ticks));
			}
			finally
			{
				// The finally block overwrites e.Result with the last status. So the early return
				// for an empty selection still completes with Ok, and the frames are re-enabled
				// even when a recipe throws.
				isProcessingRecipe = false;
				if (progressController != null)
				{
					progressController.KillAllJobs();
				}
				foreach (Form kid in mdiKids)
				{
					if (kid != null && kid is RecognitionFrame)
					{
						((RecognitionFrame)kid).SetEnabled(true);
					}
				}
				e.Result = success;
			}
		}

		/// <summary>
		/// Replaces an infinite Z or T axis with 0 up to the largest last index over the fields.
		/// Example: fields of depth 4 and 7 with an infinite Z give Z 0..6 with step 1; a finite
		/// axis is kept as it is.
		/// </summary>
		private void ResolveApplyRange(Field[] fields, ref ZTRange range)
		{
			if (range.Z == Range.Infinite)
			{
				int max = 0;
				foreach (var field in fields)
				{
					max = Math.Max(max, field.BaseDepth - 1);
				}
				range = new ZTRange(new Range(0, max, 1, true), range.T);
			}

			if (range.T == Range.Infinite)
			{
				int max = 0;
				foreach (var field in fields)
				{
					max = Math.Max(max, field.BaseSpan - 1);
				}
				range = new ZTRange(range.Z, new Range(0, max, 1, true));
			}

		}

		/// <summary>
		/// Main handler for applying recipes to FOVs.
		/// </summary>
		[Spec(1578)]
		void HandleApplyRecipeDone(object sender, RunWorkerCompletedEventArgs e)
		{
			// In batch mode completion only releases the batch models. Otherwise the views of the
			// selected fields are re-hooked and refreshed.
			if (BatchApplyMode)
			{
				BatchApplyView cogView = MainForm.Instance.BioCTBatchApplyView;
				if (cogView != null)
				{
					ValbeVio.MainGUI.ViewModels.BioCT.BatchApplyViewModel cogViewModel =
						cogView.DataContext as ValbeVio.MainGUI.ViewModels.BioCT.BatchApplyViewModel;

					if (cogViewModel != null)
					{
						FinishBioCTBatchApply(cogViewModel);
					}
				}
			}
			else
			{
				// A subscriber takes over completion handling entirely.
				if (RecipeApplyDone != null)
				{
					RecipeApplyDone(this, e);
					return;
				}

				// Several selected fields may share one frame; the handled list makes sure each
				// frame is refreshed once.
				List<Form> handled = new List<Form>();
				// A recipe that asked to suppress applying the user field view makes
				// ReHookActiveField receive false.
				bool didRecipe = !ApplicationStateModel.RecipeDisplayModifications.Contains(ApplicationStateModel.RecipeDisplayModification.SuppressApplyUserFieldView);
				foreach (var v in MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.SelectedObjectsList)
				{
					var vs = ViewManager.Instance.GetViews(v);
					// Not all fields have views.
					if (vs != null && vs.Length > 0)
					{
						var frame = vs[0] as RecognitionFrame;
						if (frame != null && !handled.Contains(frame))
						{
							handled.Add(frame);
							frame.ViewerVM.ChannelMaskController.ReHookActiveField((RecognitionFrame)frame, didRecipe);
							frame.SetEnabled(true);

							// Fixing: Masks Are Not Displayed After Recipe is Applied
							((IView)frame).UpdateView();
							((UIItemViewModel)frame.ToolBarViewModel.GetToggleButton(UIItemID.ToggleObjects)).IsChecked = frame.FList.Fields.Any(field => (field.Objects.Count > 0));  //Also restores DisplayInvalidObjects button to accureate state: Turn on if there are objects to display, otherwise off.

							frame.Viewer.UpdateTrackDataVolumeRenderer();
						}
					}
				}

				if (MainForm.Instance.AppForm != null && MainForm.Instance.AppForm is RecognitionFrame)
				{
					((IView)MainForm.Instance.AppForm).UpdateView();
				}
			}
		}

		/// <summary>
		/// Removes the field lists and the recipe that StartBioCTBatchApply imported into the
		/// object manager, and clears them on the model so a repeated finish has nothing left to
		/// remove.
		/// </summary>
		private void FinishBioCTBatchApply(ValbeVio.MainGUI.ViewModels.BioCT.BatchApplyViewModel model)
		{
			// Don't want to keep the model around after we are finished
			if (model.FieldLists != null)
			{
				foreach (var fieldList in model.FieldLists)
				{
					((TransientModelManager)ObjectManager.Instance).Remove(fieldList);
				}
				model.FieldLists = null;
			}
			if (model.Recipe != null)
			{
				((TransientModelManager)ObjectManager.Instance).Remove(model.Recipe);
				model.Recipe = null;
			}
		}

		#region Recipe Operations
		/// <summary>
		/// Invoked when the "Apply" button is clicked.
		/// </summary>
		public void OnApplyRecipe()
		{
			IRecipe[] recipes = MainForm.GetSelectedRecipes();
			if (recipes.Length == 0)
			{
				MessageBox.Show(MainForm.Instance,
					"Please select a recipe to be applied.",
					"Select Recipe");
				return;
			}
			Field[] fields = MainForm.GetSelectedFields();

			ApplyRecipes(recipes, fields, ApplicationStateModel.RecipeApplyRange);
		}

		/// <summary>
		/// Apply recipe to selected field(s).
		/// </summary>
		/// <param name="recipes">Recipes to be applied to selected field(s).</param>
		[Spec(2621)]
		public void ApplyRecipes(IRecipe[] recipes, Field[] selectedFields, ZTRange applyRange)
		{
            // Warns once per RecipeList that holds a recipe whose owning module is missing or not
            // registered. The warning does not stop the apply.
            RecipeList rl;
            IRecipe[] flatRecipeList;
            SVModule om;

            foreach (IRecipe rec in recipes)
            {
                if (rec is RecipeList)
                {
                    rl = rec as RecipeList;
                    flatRecipeList = rl.Flatten();
                    foreach (IRecipe subRecipe in flatRecipeList)
                    {
                        om = ObjectManager.Instance.GetOwner(subRecipe.GetType());
                        if (om == null || !ModuleManager.Instance.IsRegisteredModule(om))
                        {
                            MessageBox.Show(String.Format("{0} contains recipes that the current version of the program is not licensed for and they will not be run.", rl.Name), "Unlicensed recipe");
                            break;
                        }
                    }
                }
            }

            // Unless the recipe is applied to all frames, a range with no Z or no T frames is
            // rejected before any work starts.
            if (!ApplicationStateModel.ApplyRecipeToAll && applyRange != null)
			{
				if (applyRange.T.Extent <= 0 || applyRange.Z.Extent <= 0)
				{
					Msg.Error("At least one frame must be selected before the recipe may be applied.");
					return;
				}
			}

			if (!Object.Equals(selectedFields, null)) 
			{
				// Recipes are refused while the top view of any selected field is animating.
				foreach (var field in selectedFields)
				{
					RecognitionFrame frame = ViewManager.Instance.GetTopView(field) as RecognitionFrame;
					if (frame != null && frame.IsAnimating)
					{
						Msg.Error("Cannot apply recipe while FOV is animating.");
						return;
					}
				}
			}
			
			// Toggle me to run recipe here or elsewhere.

			bool runFromHere = true;
			if (runFromHere)		
			{
				// StartRecipeApply runs the work as a background task.
				StartRecipeApply(recipes, selectedFields, applyRange, null);
			} 
			else
			{
				ApplyRecipeTopLevel(recipes, selectedFields, applyRange, false);
			}
		}


		/// <summary>
		/// Group adjacent BP and RD methods that are "enabled" into separate rc's.  These will
		/// be run in "Apply Incrementally" mode.
		/// </summary>
		/// <param name="recipeList"></param>
		/// <returns></returns>
		protected IRecipe[] groupSubRecipes(RecipeList recipeList)
		{
			// Consecutive recipes with the same incremental mode are gathered into one RecipeList,
			// and a user-disabled template recipe closes the open group and is emitted alone. A
			// nested RecipeList decides its own mode only when the parent is not incremental.
			// Example, with a non-incremental parent and children A, L (an incremental list) and
			// B: A opens a group. L's mode differs, so that one-item group is flushed as A itself,
			// and L opens a new group. B then flushes the group as L and opens another. The final
			// flush emits that last group as a RecipeList holding B.
			if (recipeList == null)
			{
				return new IRecipe[0];
			}

			bool incrementMode = recipeList.ApplyIncrementally;

			List<IRecipe> outrecipes = new List<IRecipe>();
			RecipeList newList = null;
			bool subListMode;
            foreach (IRecipe recipe in recipeList.Recipes)
			{
                if (recipe is ITemplateRecipe && ((ITemplateRecipe)recipe).TemplateCanBeDisabledByUser && !((ITemplateRecipe)recipe).TemplateEnabled)
				{
					// disabled template methods
					if (newList != null)
					{
						outrecipes.Add(newList);
					}

					outrecipes.Add(recipe);
					newList = null;
				}
				else
				{
					subListMode = (recipe is RecipeList && !incrementMode) ? ((RecipeList)recipe).ApplyIncrementally : incrementMode;

					if (newList != null)
					{
						// Incremental calls must be grouped separately, since
						// they depend on adjacent fov analysis.
						if (newList.ApplyIncrementally != subListMode)
						{
							// When a group closes on a mode change, a one-item group is unwrapped
							// to its recipe; the final flush after the loop does not unwrap.
							if (newList.Recipes.Count == 1)
							{
								outrecipes.Add(newList.Recipes[0] as IRecipe);
							}
							else if (newList.Recipes.Count > 1)
							{
							    outrecipes.Add(newList);
							}

					    	newList = null;
						}
						else
						{
							newList.Recipes.Add(recipe);
							continue;
						}
					}

					if (newList == null)
					{
						newList = new RecipeList();
						newList.Add(recipe);
						newList.ApplyIncrementally = subListMode;
					}
				}
			}

			if (newList != null)
			{
				outrecipes.Add(newList);
			}

			return outrecipes.ToArray();			
		}

		/// <summary>
		/// This is the externally-visible call to ApplyRecipe.
		/// It starts a progress controller and calls the recursive ApplyRecipeTopLevel.
		/// </summary>
		public RecipeApplyStatus ApplyRecipeTopLevel(IRecipe[] recipes, Field[] selectedFields, ZTRange recipeParams, bool suppressInteraction)
		{
			// Creates a one-step progress dialog and job, so callers without a controller still
			// get progress and abort support.
			ProgressJobController progressController = new ProgressJobController();

			GlobalOperations.CreateAndLinkProgressDialog(progressController, 1, 1, "Applying Recipe");

			using (progressController.StartJob(1, "Processing"))
			{
				return ApplyRecipeTopLevel(recipes, selectedFields, recipeParams, suppressInteraction, progressController);
			}
		}

		/// <summary>
		/// Applies each recipe in turn to the selected fields, sharing one variable store,
		/// then updates the fields and notifies the owners of the recipes.
		/// </summary>
		/// <param name="recipes"></param>
		/// <param name="selectedFields"></param>
		/// <param name="recipeParams"></param>
		/// <returns></returns>
		[Spec(2620)]
		public RecipeApplyStatus ApplyRecipeTopLevel(IRecipe[] recipes, Field[] selectedFields, ZTRange recipeParams, bool suppressInteraction, IJobController controller)
		{
			// Results are auto-saved only when the config key is set; a missing value counts as
			// false.
			bool autoSaveResult = (bool?)ConfigurationManager.Instance.Lookup(AutoSaveResultCfgKey) ?? false;

			// One variable store is shared by every recipe in the call, so values set by one
			// recipe are visible to the recipes applied after it.
			RecipeVariableStore vars = new RecipeVariableStore();
			RecipeApplyStatus result = RecipeApplyStatus.Ok;

			foreach (IRecipe irec in recipes)
			{
				if (irec is IRecipeCollection)
				{
					(irec as IRecipeCollection).PropagateVariableStore(vars);
				}
				else if (irec is RecipeBase)
				{
					(irec as RecipeBase).TransientVariableStore = vars;
				}

				IRecipe[] temp = null;
				temp = new IRecipe[] { irec };

				if (!ArrayUtil.IsNullOrEmpty(temp))
				{
					// Each recipe is applied on its own. A Cancelled or Error status stops the
					// remaining recipes, but the field updates and owner notifications below still
					// run.
					result = ApplyRecipe(temp, selectedFields, recipeParams, autoSaveResult, suppressInteraction, controller);
					if (result == RecipeApplyStatus.Cancelled || result == RecipeApplyStatus.Error)
					{
						break;
					}

					// Between recipes the progress is reset. When running off the UI thread, a new
					// dialog titled with the finished recipe's name is linked through Invoke.
					if (irec != recipes.Last())
					{
						if (controller == null)
						{
							controller = new ProgressJobController();
						}
						else
						{
							controller.ResetProgress();
						}

						if (MainForm.Instance.InvokeRequired)
						{
							MainForm.Instance.Invoke(new ProgressProc(GlobalOperations.CreateAndLinkProgressDialog), controller as ProgressJobController, selectedFields.Count(), 1, irec.Name);
						}
					}
				}
			}

			// Events are switched on for the field updates and post-apply calls, and the previous
			// setting is restored afterwards.
			bool old = ((TransientModelManager)ObjectManager.Instance).SuppressEvents;
			((TransientModelManager)ObjectManager.Instance).SuppressEvents = false;

			foreach (Field fov in selectedFields)
			{
				if (fov != null)
				{
					// Fields no longer in the object manager, such as those removed by
					// AutoSaveFOV, are skipped.
					if (((TransientModelManager)ObjectManager.Instance).Contains(fov))
					{
						fov.UpdateDims();
						((TransientModelManager)ObjectManager.Instance).Update(fov);
					}
				}
			}

			foreach (IRecipe irec in recipes)
			{
				// Every recipe's owner is told the final status, not the status of its own recipe.
				ValbeVio.MainGUI.Modules.SVModule.PostApplyByOwner(irec, selectedFields, result);
			}

			((TransientModelManager)ObjectManager.Instance).SuppressEvents = old;

			return result;
		}

		/// <summary>
		/// Queues the same background work as StartRecipeApply, but passes an array of ranges,
		/// which HandleApplyRecipeStart runs in order. A supplied callback runs before
		/// HandleApplyRecipeDone. Throws when MainForm refuses the task because another one is
		/// running.
		/// </summary>
		public void StartMultiRangeRecipeApply(IRecipe[] recipes, Field[] selectedFields, ZTRange[] recipeRanges, RunWorkerCompletedEventHandler completeCallback = null)
		{
			bool success = false;
			ProgressJobController progressController = new ProgressJobController();
			GlobalOperations.CreateAndLinkProgressDialog(progressController, selectedFields.Length, recipes.Length, "Applying Recipe");
			IJob job = null;

			if (completeCallback != null)
			{
				success = ValbeVio.MainGUI.MainForm.Instance.BeginTask(HandleApplyRecipeStart, new object[] { recipes, selectedFields, recipeRanges, job, progressController }, 0, null, (sender, e) => { completeCallback(sender, e); HandleApplyRecipeDone(sender, e); });
			}
			else
			{
				success = ValbeVio.MainGUI.MainForm.Instance.BeginTask(HandleApplyRecipeStart, new object[] { recipes, selectedFields, recipeRanges, job, progressController }, 0, null, HandleApplyRecipeDone);
			}

			if (!success)
			{
				throw new ApplicationException("Please wait for the current task to be completed before applying the recipe.");
			}
		}

		public void StartRecipeApply(IRecipe[] recipes, Field[] selectedFields, ZTRange recipeParams, RunWorkerCompletedEventHandler completeCallback = null)
		{
			bool success = false;
			ProgressJobController progressController = new ProgressJobController();
			IJob job = null;

			// The active channel and mask tabs are remembered so that the completion handler can
			// select them again.
			RecognitionFrame frame = MainForm.Instance.ActiveRecognitionFrame;
			int activeChannelIndex = 0;
			int activeMaskIndex = 0;

			if (frame != null)
			{
				activeMaskIndex = frame.Viewer.ActiveMaskIndex;
				activeChannelIndex = frame.Viewer.ActiveChannelIndex;
			}

			GlobalOperations.CreateAndLinkProgressDialog(progressController, selectedFields.Length, recipes.Length, "Applying Recipe");

			Field[] clonedFields = null;
			Field[] fieldsToProcess = selectedFields;
			// With CloneImagesOnApply the recipes run on full copies. The originals are replaced
			// only on an Ok result; otherwise the copies are removed.
			if (Settings.CloneImagesOnApply)
			{
				clonedFields = new Field[selectedFields.Length];
				for (int i = 0; i < selectedFields.Length; i++)
				{
					clonedFields[i] = selectedFields[i].Crop(ZTRange.Infinite, true);
				}
				fieldsToProcess = clonedFields;
			}

			success = ValbeVio.MainGUI.MainForm.Instance.BeginTask(HandleApplyRecipeStart, new object[] { recipes, fieldsToProcess, recipeParams, job, progressController },
				0, null, (sender, e) =>
				{
					if (e.Result is RecipeApplyStatus)
					{
						RecipeApplyStatus result = (RecipeApplyStatus)e.Result;

						if (Settings.CloneImagesOnApply)
						{
							if (result == RecipeApplyStatus.Ok)
							{
								for (int i = 0; i < selectedFields.Length; i++)
								{
									GlobalOperations.ReplaceFov(selectedFields[i], clonedFields[i]);
								}
							}
							else
							{
								foreach (Field clone in clonedFields)
								{
									((TransientModelManager)ObjectManager.Instance).Remove(clone);
								}
							}
						}
					}

					HandleApplyRecipeDone(sender, e);

					SVModule.NotifyAfterApplyRecipeList(recipes, selectedFields);
					SVModule.NotifyAfterApplyTopLevelRecipe(recipes, selectedFields);

					if (completeCallback != null)
					{
						completeCallback(sender, e);
					}

					// View indices are restored only when FOV auto-save is off
					// (CheckAutoSaveFovState returns true). An index past the current tab count
					// falls back to 0; for example, a saved mask index 3 with two mask tabs
					// selects tab 0.
					if (frame != null && CheckAutoSaveFovState())
					{
						if (activeMaskIndex >= 0)
						{
							if (!ApplicationStateModel.RecipeDisplayModifications.Contains(ApplicationStateModel.RecipeDisplayModification.SuppressApplyUserFieldView))
							{
								frame.Viewer.ActiveMaskIndex = (activeMaskIndex < frame.Viewer.MaskTabs.ChanCount) ? activeMaskIndex : 0;
							}
						}
						if (!ApplicationStateModel.RecipeDisplayModifications.Contains(ApplicationStateModel.RecipeDisplayModification.LockCurrentView))
						{
							frame.Viewer.ActiveChannelIndex = (activeChannelIndex < frame.Viewer.ChanTabs.ChanCount) ? activeChannelIndex : 0;
						}
					}
					// Clearing here resets the display flags that recipes set during this apply;
					// HandleApplyRecipeStart also clears them when it starts.
					ApplicationStateModel.RecipeDisplayModifications.Clear();
				});

			if (!success)
			{
				throw new ApplicationException("Please wait for the current task to be completed before applying the recipe.");
			}
		}

		/// <summary>
		/// True when FOV auto-save is off or not set.
		/// </summary>
		public bool CheckAutoSaveFovState()
		{
			return !((bool?)ConfigurationManager.Instance.Lookup(AutoSaveFOVCfgKey) ?? false);
		}


		/// <summary>
		/// Moves the chosen channel to position 0 for the recipe (channelIndex &gt; 0), or inserts
		/// a temporary intensity image there (channelIndex &lt; 0). It then starts the apply in the
		/// background and returns Ok at once, so the real status reaches only the callback. The
		/// callback undoes the change. Example: channels A, B, C with channelIndex 2 become C, A,
		/// B, and the callback moves C back to index 2.
		/// </summary>
		public static RecipeApplyStatus ApplyRecipe(IRecipe recipe, Field[] selectedFields, ZTRange[] recipeRanges, int channelIndex, IJobController controller)
		{
			FieldList modifiedFields = null;
			List<int> modifiedChannels = new List<int>();

			using (IJob temp = controller.StartNestedJob(2)) // Add two iterations to jobController
			{
				using (IJob trackRecip = controller.StartNestedJob(selectedFields.Count())) // Add an amount of progress equal to selectedFields.Count
				{
					foreach (Field field in selectedFields)
					{
						// Original channels are made read-only, while the intensity image below is
						// left writable; the callback uses this to tell the temporary channel
						// apart.
						foreach (Image img in field.Channels)
						{
							img.ReadOnly = true;
						}

						if (MainForm.Instance != null && MainForm.Instance.ActiveRecognitionFrame != null && MainForm.Instance.ActiveRecognitionFrame.Viewer != null)
						{
							// Tabs stay frozen while channels are rearranged and are unfrozen by
							// the completion callback.
							MainForm.Instance.ActiveRecognitionFrame.Viewer.TabsFrozen = true;
						}

						if (channelIndex > 0)
						{
							Image channel = ImagingUtility.GetChannel(field, channelIndex);

							if (channel != null)
							{
								field.Channels.RemoveAt(channelIndex);
								field.Channels.Insert(0, channel);
								ImagingUtility.FixupMaskAssignments(field);

								if (modifiedFields == null)
								{
									modifiedFields = new FieldList();
								}

								modifiedFields.Fields.Add(field);
							}
						}
						else if (channelIndex < 0)
						{
							using (var Ive = controller.StartJob(1, "Generating intensity image")) // Add one iteration to jobController, inside trackRecip
							{
								Image intensityImage = ImageVis.GetCombinedGrayscaleImage(field, GrayscaleMethod.Intensity);

								if (intensityImage != null)
								{
									intensityImage.ReadOnly = false;
									ImagingUtility.AddChannel(field, intensityImage, 0);

									if (modifiedFields == null)
									{
										modifiedFields = new FieldList();
									}

									modifiedFields.Fields.Add(field);
								}
							}
						}

						// The callback reads this list at the same position as modifiedFields to
						// learn how each field was changed.
						modifiedChannels.Add(channelIndex);
					}
				}

				Instance.StartMultiRangeRecipeApply(new IRecipe[] { recipe }, selectedFields, recipeRanges,
					(sender, args) =>
					{
						if (modifiedFields != null)
						{
							Field field = null;
							for (int i = 0; i < modifiedFields.Fields.Count; i++)
							{
								field = modifiedFields.Fields[i];
								if (modifiedChannels[i] > 0)
								{
									// Swap back first channel
									if (field.Channels.Count > 1)
									{
										Image firstChannel = ImagingUtility.GetChannel(field, 0);
										field.Channels.RemoveAt(0);
										field.Channels.Insert(modifiedChannels[i], firstChannel);
										ImagingUtility.FixupMaskAssignments(field);
									}
								}
								else if (modifiedChannels[i] < 0)
								{
									// Remove intensity channel
									Image bwChannel = ImagingUtility.GetChannel(field, 0);
									// Only a writable channel at position 0 is treated as the
									// inserted intensity image. Its masks are re-added with index
									// -1 before the channel is deleted.
									if (bwChannel != null && !bwChannel.ReadOnly)
									{
										Image[] masks = ImagingUtility.GetMasks(field, 0);

										foreach (Image mask in masks)
										{
											ImagingUtility.AddMask(field, mask, -1);
										}

										ImagingUtility.DeleteChannel(field, 0, false);
									}
								}
							}
						}

						if (MainForm.Instance != null && MainForm.Instance.ActiveRecognitionFrame != null && MainForm.Instance.ActiveRecognitionFrame.Viewer != null)
						{
							MainForm.Instance.ActiveRecognitionFrame.Viewer.TabsFrozen = false;
						}
					});
			}

			return RecipeApplyStatus.Ok;
		}


		/// <summary>
		/// Convenience wrapper: adds a one-step dialog and job and turns off both interactive
		/// prompts and auto-save.
		/// </summary>
		public static RecipeApplyStatus ApplyRecipe(IRecipe[] recipes, Field[] selectedFields, ZTRange recipeParams, ProgressJobController progressController = null)
		{
			if (progressController == null)
			{
				progressController = new ProgressJobController();
			}

			GlobalOperations.CreateAndLinkProgressDialog(progressController, 1, 1, "Applying Recipe");

			using (progressController.StartJob(1, "Processing"))
			{
				return ApplyRecipe(recipes, selectedFields, recipeParams, false, true, progressController);
			}
		}

		/// <summary>
		/// Runs without progress reporting by passing a DummyJobController.
		/// </summary>
		public static RecipeApplyStatus ApplyRecipe(IEnumerable<IRecipe> recipes, IEnumerable<Field> fovs, ZTRange range, bool autoSaveResults, bool suppressInteraction)
		{
			return ApplyRecipe(recipes, fovs, range, autoSaveResults, suppressInteraction, new DummyJobController());
		}

		/// <summary>
		/// Apply recipe(s) to (a) selected field(s).
		/// </summary>
		/// <param name="recipes">Recipes to be applied to selected fields(s).</param>
		/// <param name="fovs">Selected field(s).</param>
		/// <param name="autoSaveResults"></param>
		public static RecipeApplyStatus ApplyRecipe(IEnumerable<IRecipe> recipes, IEnumerable<Field> fovs, ZTRange range, bool autoSaveResults, bool suppressInteraction, IJobController controller)
		{
			// Null recipes or null fields fall back to the current selection in the main form.
			IRecipe[] recipeArray = null;
			if (recipes == null)
			{
				recipeArray = MainForm.GetSelectedRecipes();
			}
			else
			{
				recipeArray = recipes.ToArray();
			}
			if (fovs == null)
			{
				fovs = MainForm.GetSelectedFields();
			}

			if (!suppressInteraction)
			{
				if (recipeArray.Length == 0)
				{
					MessageBox.Show(MainForm.Instance,
						"Please select a recipe to be applied.",
						"Select Recipe");
					return RecipeApplyStatus.Ok;
				}

				foreach (Field field in fovs)
				{
					// The all-Z-planes question is asked at most once, for the first multi-plane
					// field whose range is null or whose Z intersection with new Range(depth − 1)
					// equals that range. A "no" cancels the whole apply.
					if (field.BaseDepth > 1)
					{
						if (range == null || range.Z.GetIntersection(new Range(field.BaseDepth - 1)) == new Range(field.BaseDepth - 1))
						{
							if (!MainForm.AskYesNo("Recipe(s) will be applied to all Z planes.  Proceed?", "Apply All"))
							{
								return RecipeApplyStatus.Cancelled;
							}
							break;
						}
					}
				}

				// Recipes that create objects first go through PromptDeleteFeatures; declining
				// cancels.
				if (recipeArray.Any(rec => rec.CreatesObjects))
				{
                    if (!FieldManagement.PromptDeleteFeatures(fovs, range))
					{
                        return RecipeApplyStatus.Cancelled;
                    }
				}
			}

			RecognitionFrame frame = MainForm.Instance?.ActiveRecognitionFrame;
			if (frame != null)
			{
				// Gallery painting is off during the apply. It is turned back on in finally,
				// followed by the UI-thread display refresh.
				frame.Gallery.PaintEnabled = false;
			}
			RecognitionFrame.SuppressUpdates = false;
			try
			{
				foreach (var recipe in recipeArray)
				{
					Msg.Debug("Apply recipe {0} to {1} fields...", recipe.Name, fovs.Count());
					// When ApplySingleRecipe sets shouldReturn, as it does when a pre-apply
					// notification cancels, the loop ends with that status.
					RecipeApplyStatus status = ApplySingleRecipe(recipe, fovs, range, autoSaveResults, controller, out bool shouldReturn);

					Msg.Debug("Done applying recipe {0}.", recipe.Name);
					if (shouldReturn)
					{
						return status;
					}
				}
			}
			catch (Exception e1)
			{
				// DealWithException sets shouldReturn on every path, so any exception caught here
				// ends the call with Error or Cancelled.
				RecipeApplyStatus status = DealWithException(e1, out var shouldReturn);
				if (shouldReturn)
				{
					return status;
				}
			}
			finally
			{
				RecognitionFrame.SuppressUpdates = false;
				if (frame != null)
				{
					frame.Gallery.PaintEnabled = true;
				}
				DoThreadedDisplayChanges();
			}

			// After the loop, FrameManager storage is defragmented with 25 passes and the freed
			// bytes are logged in MB (bytes / 1,000,000).
			int temp = Environment.TickCount;
			FrameManager fm = FrameManager.Default;
			int gcPasses = 25;
			long freed = fm.Defrag(gcPasses);
			Msg.Timing("...Defrag took {0:N}s, freed {1:0.##} MB", (Environment.TickCount - temp) / 1000d, freed / 1000000d);
			return RecipeApplyStatus.Ok;
		}

		[Spec(1578)]
		private static void DoThreadedDisplayChanges()
		{
			// Re-invokes itself on the UI thread when called from a worker. It shows object
			// boundaries only when some field in the active frame has objects, and in that case
			// selects an arbitrary trajectory head in the Others tree. Errors are logged at debug
			// level.
			MainForm mainForm = ValbeVio.MainGUI.MainForm.Instance;
			if (mainForm.InvokeRequired)
			{
				mainForm.Invoke(new Proc(DoThreadedDisplayChanges));
				return;
			}

			RecognitionFrame frame = mainForm.ActiveRecognitionFrame;
			if (frame != null)
			{
				try
				{
					int count = frame.FList.Fields.Count(field => (field.Objects.Count > 0));
					frame.Viewer.Gallery.ToggleObjectBoundaryHack((count > 0));

					if (count > 0)
					{
						ValbeVio.MainGUI.MainForm.Instance.SVCellObjectExplorer.OthersTreeView.SelectedObject
							= (IModel)frame.ActiveFov.GetArbitraryTrajectoryHead();
					}
				}
				catch (Exception e)
				{
					Msg.Debug(e.ToString());
				}
			}
		}

		/// <summary>
		/// The procedure-level notice goes first, then one notice per recipe. The first
		/// cancellation stops further notices and is left set in cea.
		/// </summary>
		private static void NotifyBeforeApply(Field[] fieldsToProcess, IRecipe[] recipesToApply, IRecipe recipeProcedure, DataCancelEventArgs cea)
		{
			// notify main about the list of recipes to apply at once..

			NotifyBeforeApplyProcedureToField(recipeProcedure, fieldsToProcess, cea);


			foreach (IRecipe notifyme in recipesToApply)
			{
				// notify main about this particular recipe
				NotifyBeforeApplyRecipeToList(notifyme, fieldsToProcess, cea);
				if (cea.Cancel)
				{
					Msg.Info("Recipe {0} cancelled.", notifyme.Name);
					return;
				}
			}
		}

		/// <summary>
		/// Flattens one recipe, then for each field runs every flattened recipe on every frame of
		/// the field's range, and records, auto-saves and notifies per field. With
		/// ApplyIncrementally set, recipes run frame by frame on single-point ranges; otherwise
		/// each field gets one pass with the full range passed in the recipe tags. An import recipe
		/// may restart the loop with the fields it selected. Exceptions other than aborts are
		/// rethrown as a plain Exception with the same message, after auto-saved FOVs are reloaded.
		/// </summary>
		[Spec(2622)]
		private static RecipeApplyStatus ApplySingleRecipe(IRecipe currRecipe, IEnumerable<Field> fovs, ZTRange recipeParams, bool autoSaveResults, IJobController controller, out bool shouldReturn)
		{
			shouldReturn = false;
			bool asyncMode = false;
			// With auto-save on and several fields, the Others tree ignores object registration
			// until the finally block.
			if (autoSaveResults && fovs.Count() > 1)
			{
				ValbeVio.MainGUI.MainForm.Instance.SVCellObjectExplorer.OthersTreeView.IgnoreObjectsRegistered = true;
			}

			bool applyRecipesFrameOrder = currRecipe is RecipeList && ((RecipeList)currRecipe).ApplyIncrementally;

			Field[] inputFields = fovs.ToArray();
			Field[] selectedFields = inputFields;

            List<FieldList> fieldLists = ValbeVio.MainGUI.MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.GetParentCollections<FieldList>(selectedFields);
            // Names the list that auto-saved FOVs are reloaded into: a single parent list named
            // 'Cells' gives 'Cells_Processed'; otherwise the name is 'Processed'.
            string proc_fovlist_name = (fieldLists.Count == 1 && fieldLists[0] != null) ? fieldLists[0].Name + "_Processed" : "Processed";

			List<IRecipe> recipesList = GetFlatList(currRecipe);
			IRecipe[] recipesToApply = recipesList.ToArray();

            // Listeners can cancel before any field is touched; the method then returns Cancelled
            // with shouldReturn set.
            DataCancelEventArgs cea = new DataCancelEventArgs(false, recipesList);
            NotifyBeforeApplyRecipeList(recipesList, selectedFields, cea);
            if (cea.Cancel)
            {
                shouldReturn = true;
                return RecipeApplyStatus.Cancelled;
            }

			List<string> autoSavedFields = null;

			bool startOver = true;
			bool errorInLoop = false;
			string loopErrorMessage = string.Empty;
			try
			{
                // The outer loop repeats only when a non-incremental import recipe has replaced
                // the recipe list and the field selection.
                while (startOver && !ArrayUtil.IsNullOrEmpty(recipesToApply))
				{
					startOver = false;

					int processedFields = 0;
					NotifyBeforeApply(selectedFields, recipesToApply, currRecipe, cea);

					#region Recipe Apply Loop
					int ticks0 = Environment.TickCount;

					int ticks1 = Environment.TickCount;
					using (IJob progress = controller.StartJob(selectedFields.Length, "Processing Fields"))
					{
						do
						{
							int ticks = Environment.TickCount;
							Field currentField = null;

							if (!ArrayUtil.IsNullOrEmpty(selectedFields) && (processedFields < selectedFields.Length))
							{
								currentField = selectedFields[processedFields];
							}

							if (currentField != null)
							{
								Msg.Note("Processing FIELD {0}/{1}: {2}", processedFields + 1, selectedFields.Length, currentField.Name);
							}

							// A field whose range comes out empty is skipped without being
							// recorded or saved.
							ZTRange currRange = ComputeApplyRange(recipeParams, applyRecipesFrameOrder, recipesToApply, currentField);

							// A leading import in incremental mode runs with no current field;
							// after it runs, the field is taken from the new selection.
							if (applyRecipesFrameOrder && recipesToApply[0] is FovImportRecipe)
							{
								// Don't allow "merging" of new
								currentField = null;
							}

							if (currRange.IsEmpty)
							{
								processedFields++;
								continue;
							}

							cea = new DataCancelEventArgs(false, null);

							using (IJob jobCtr = controller.StartNestedJob(currRange.Count, "Processing frames..."))
							{
								// Z is the outer loop and T the inner one, each stepping by its
								// own interval.
								for (int zi = currRange.Z.Min; zi <= currRange.Z.Max; zi += currRange.Z.Interval)
								{
									for (int ti = currRange.T.Min; ti <= currRange.T.Max; ti += currRange.T.Interval)
									{
										startOver = false;

										using (IJob recipeCtr = controller.StartNestedJob(recipesToApply.Length))
										{
											for (int i = 0; i < recipesToApply.Length; i++)
											{
												IRecipe irec = recipesToApply[i];
												if (irec != null)
												{
													// Runs the recipe unless it is a template that the
													// user can disable and has switched off.
													if ((irec is ITemplateRecipe && ((ITemplateRecipe)irec).TemplateCanBeDisabledByUser && ((ITemplateRecipe)irec).TemplateEnabled) || !(irec is ITemplateRecipe && ((ITemplateRecipe)irec).TemplateCanBeDisabledByUser))
													{
														
														// In incremental mode each recipe gets a single (z,
														// t) point, plus the whole user range for reference.
														// Otherwise it gets the full recipeParams, except
														// import recipes, which keep their own range tag.
														if (applyRecipesFrameOrder)
														{
															irec.Tags["Recipe Apply Range"] = ZTRange.GetPointRange(zi, ti);
															irec.Tags["User-specified Range"] = currRange;
														}
														else
														{
															if (!(irec is FovImportRecipe))
															{
																irec.Tags["Recipe Apply Range"] = recipeParams;
															}
															irec.Tags["User-specified Range"] = null;
														}

														if (irec is FovImportRecipe)
														{
															if (applyRecipesFrameOrder)
															{
																irec.Tags["MergeFov~"] = currentField;
															}
														}

														// The owning module applies the recipe to this one
														// field and may set cea.Cancel to stop.
														SVModule.ApplyByOwner(irec, new Field[] { currentField }, asyncMode, controller, cea);

														
														if (cea.Cancel)
														{
															break;
														}

														if (currentField != null)
														{
				                                            currentField.Modified = true;
				                                        }
				
				                                        if (RecipeExecuted != null)
				                                        {
				                                            RecipeExecutionEventArgs rexArgs = new RecipeExecutionEventArgs(irec);
                                                            RecipeExecuted(null, rexArgs);
				                                        }

														// After an import the field selection is re-read and
														// the field count restarts at 0.
														if (irec is FovImportRecipe)
														{
															selectedFields = MainForm.GetSelectedFields();
															processedFields = 0;

															if (applyRecipesFrameOrder)
															{
																currentField = (ArrayUtil.IsNullOrEmpty(selectedFields)) ? null : selectedFields[processedFields];
															}
															else
															{
																// Drop out of loop and restart with the new file list.
																// Applying something to a fov created by an import recipe isn't supported, since we wouldn't
																// have a ticket to it.
																IRecipe[] newRecipesToApply = new IRecipe[recipesToApply.Length - 1 - i];
																// Keeps only the recipes after the import. Example:
																// four recipes with the import at i = 1 leave
																// recipes 2 and 3 in an array of length 4 − 1 − 1 =
																// 2.
																Array.Copy(recipesToApply, i + 1, newRecipesToApply, 0, newRecipesToApply.Length);
																recipesToApply = newRecipesToApply;
																startOver = true;
																break;
															}
														}
														// Checking for abort between recipes lets a user
														// abort stop inside a frame; the AbortException is
														// rethrown unchanged below.
														recipeCtr.AbortThrow();
														recipeCtr.Advance();
													}
												}
											}
										}
										if (cea.Cancel)
										{
											break;
										}
										jobCtr.Advance();
									}
                                    if (cea.Cancel)
									{
										break;
									}
								}
							}

							// A cancel or a restart leaves the field without updating, recording
							// or auto-saving it.
							if (cea.Cancel || startOver)
							{
								break;
							}

							Msg.Timing("...took {0:N}s", (Environment.TickCount - ticks) / 1000d);
							currentField.UpdateDims();
							((TransientModelManager)ObjectManager.Instance).Update(currentField);

							// The recorded range is the field's full range, narrowed to the user
							// range when one was given.
							ZTRange frange = ZTRange.GetRange(currentField);
							if (recipeParams != null)
							{
								frange = frange.GetIntersection(recipeParams);
							}
							RecipeApplicator.RecordRecipeApply(new Field[] { currentField }, currRecipe, frange);
							if (!BatchApplyMode)
							{
								// When FOV auto-save is on, SaveAndDeleteAfterFieldProcessed may
								// remove the field from the object manager.
								SaveAndDeleteAfterFieldProcessed(inputFields, autoSaveResults, ref autoSavedFields, currentField, controller);
							}
							NotifyAfterApplyRecipeListToField(currRecipe, currentField);

							++processedFields;

							// Storage is defragmented at most about once every 100 seconds of
							// processing (100 × 1000 ms of tick count).
							if (Environment.TickCount - ticks1 > 100 * 1000)
							{
								int temp = Environment.TickCount;
								FrameManager fm = FrameManager.Default;
								int gcPasses = 25;
								fm.Defrag(gcPasses);
								ticks1 = Environment.TickCount;
								Msg.Timing("...Defrag took {0:N}s", (Environment.TickCount - temp) / 1000d);
							}

							progress.Advance();
						} while (processedFields < selectedFields.Length);
					}
					ticks0 = Environment.TickCount - ticks0;
					// Math.Max keeps the per-FOV average from dividing by zero when no fields were
					// selected.
					Msg.Timing("Recipe time {0} ms ({1} ms per fov)", ticks0, ticks0 / Math.Max(selectedFields.Length, 1));
					#endregion
                }
            }
			catch (AbortException ae)
			{
				throw ae;
			}
			catch (Exception ex)
			{
				errorInLoop = true;
				loopErrorMessage = ex.Message;
			}
			finally
			{
				if (autoSaveResults)
				{
					ValbeVio.MainGUI.MainForm.Instance.SVCellObjectExplorer.OthersTreeView.IgnoreObjectsRegistered = false;
				}
				// Reloading happens whether the loop ended normally, was cancelled or threw, so
				// auto-saved FOVs that were removed come back in the named list.
				ReloadFOVsRemovedDuringProcessingIfAny(proc_fovlist_name, autoSavedFields);

				if (errorInLoop)
				{
					throw new Exception(loopErrorMessage);
				}
			}
			return RecipeApplyStatus.Ok;
		}

		/// <summary>
		/// In incremental mode the range is the user range narrowed to the field's extent, or to
		/// the import recipe's extent when the first recipe imports; with no user range the extent
		/// is used as it is. Otherwise the range is a single (0, 0) point, so the frame loops run
		/// once per field and the recipes get the frames through their tags.
		/// </summary>
		private static ZTRange ComputeApplyRange(ZTRange recipeParams, bool applyRecipesFrameOrder, IRecipe[] recipesToApply, Field currentField)
		{
			ZTRange currRange;
			if (applyRecipesFrameOrder)
			{
				currRange = recipeParams;
				ZTRange fieldRange = null;
				if (recipesToApply[0] is FovImportRecipe)
				{
					fieldRange = GetImportRecipeExtent(recipesToApply[0] as FovImportRecipe);
				}
				else
				{
					fieldRange = ZTRange.GetRange(currentField);
				}
				if (currRange != null)
				{
					currRange = currRange.GetIntersection(fieldRange);
				}
				else
				{
					currRange = fieldRange;
				}
			}
			else
			{
				currRange = ZTRange.GetPointRange(0, 0);
				if (recipesToApply[0] is FovImportRecipe)
				{
					GetImportRecipeExtent(recipesToApply[0] as FovImportRecipe);
				}
				else
				{
					ZTRange.GetRange(currentField);
				}
			}

			return currRange;
		}

		/// <summary>
		/// Unwraps a TargetInvocationException, or any exception whose inner one is an abort. It
		/// then maps low memory to Error and an abort to Cancelled, each with a message box; other
		/// exceptions give Error with no box.
		/// </summary>
		private static RecipeApplyStatus DealWithException(Exception x, out bool shouldReturn)
		{
			shouldReturn = false;

			Msg.Debug(x);
			if (x.InnerException != null)
			{
				if (x is TargetInvocationException || x.InnerException is AbortException)
				{
					x = x.InnerException;
				}
			}

			if (x is LowMemoryException)
			{
				GlobalInfo.PrintMemEstimate(Msg, "recipe", (LowMemoryException)x);
				MainForm.ShowMessageBox(GlobalInfo.GetLowMemMessage("to apply the recipe"), "Low Memory",
					MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
				shouldReturn = true;
				return RecipeApplyStatus.Error;
			}
			if (x is AbortException)
			{
				// The library's default abort text is replaced by a shorter message; a custom
				// message is shown as it is.
				MainForm.ShowMessageBox((x.Message == AbortException.DefaultMessage) ? "Recipe aborted." : x.Message, "Apply Recipe",
					MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
				shouldReturn = true;
				return RecipeApplyStatus.Cancelled;
			}

			shouldReturn = true;
			return RecipeApplyStatus.Error;
		}

		/// <summary>
		/// Loads the auto-saved paths back as one list named listName and displays it; a null list
		/// means nothing was saved.
		/// </summary>
		private static void ReloadFOVsRemovedDuringProcessingIfAny(string listName, List<string> autoSavedFields)
		{
			if (autoSavedFields != null)
			{
				ViewManager.Instance.Display(ObjectManager.Instance.Load(
					autoSavedFields.ToArray(), ObjectManager.Instance.ErrorPolicy, true, listName));
			}
		}

		/// <summary>
		/// Forces a full collection first so that the storage and memory figures reflect live data.
		/// </summary>
		private static void PrintStats()
		{
			Runtime.GCFullCollect();
			Msg.Debug("...storage: {0}", FrameManager.Default);
			Msg.Debug("...    mem: {0,3} MB", Runtime.GetCurrentMemoryUsageMB());
		}

		/// <summary>
		/// RecipeList and SuperRecipe are expanded with Flatten; any other recipe becomes a
		/// one-item list.
		/// </summary>
		public static List<IRecipe> GetFlatList(IRecipe currRecipe)
		{
			List<IRecipe> recipesList = new List<IRecipe>();
			if (currRecipe is RecipeList)
			{
				recipesList.AddRange((currRecipe as RecipeList).Flatten());
			}
			else if (currRecipe is SuperRecipe)
			{
				recipesList.AddRange((currRecipe as SuperRecipe).Flatten());
			}
			else
			{
				recipesList.Add(currRecipe);
			}

			return recipesList;
		}

		/// <summary>
		/// Each export runs only when its config key is true; a missing key counts as false. The
		/// FOV save comes last because, with a non-empty field selection, it removes the field, and
		/// the exports before it still read that field.
		/// </summary>
		private static void SaveAndDeleteAfterFieldProcessed(Field[] selectedFields, bool autoSaveResults, ref List<string> autoSavedFields, Field currentField, IJobController controller)
		{
			if (autoSaveResults && currentField != null)
			{
				string path = SVInterface.GetAutoSavePath();

				bool defaultValue = false;
				if ((bool?)ConfigurationManager.Instance.Lookup(AutoSavePrintToExcelCfgKey) ?? defaultValue)
				{
					SVInterface.AutoSavePrintToExcel(selectedFields, currentField, path, controller);
				}
				if ((bool?)ConfigurationManager.Instance.Lookup(AutoSavePrintTracksToExcelCfgKey) ?? defaultValue)
				{
					SVInterface.AutoSavePrintTracksToExcel(selectedFields, currentField, path, controller);
				}
				if ((bool?)ConfigurationManager.Instance.Lookup(AutoSaveTrackLocationsToCSVCfgKey) ?? defaultValue)
				{
					SVInterface.AutoSaveTrackLocationsToCSV(selectedFields, currentField, path, controller);
				}
				if ((bool?)ConfigurationManager.Instance.Lookup(AutoSaveTrackMeasurementsToCSVCfgKey) ?? defaultValue)
				{
					SVInterface.AutoSaveTrackMeasurementsToCSV(selectedFields, currentField, path, controller);
				}
				if ((bool?)ConfigurationManager.Instance.Lookup(AutoSaveFOVCfgKey) ?? defaultValue)
				{
					SVInterface.AutoSaveFOV(selectedFields, ref autoSavedFields, currentField, path, currentField.Name + "_Processed", controller);
				}
			}
		}

		/// <summary>
		/// Falls back to an Output folder under the user path when the setting is missing or empty.
		/// </summary>
		public static string GetAutoSavePath()
		{
			string path = (string)ConfigurationManager.Instance.Lookup(AutoSavePathCfgKey) ?? string.Empty;
			if (string.IsNullOrEmpty(path))
			{
				path = Path.Combine(GlobalInfo.UserPath, "Output");
			}
			return path;
		}

		public static void AutoSaveFOV(Field[] selectedFields, ref List<string> autoSavedFields, Field currentField, string savePath, IJobController controller)
		{
			AutoSaveFOV(selectedFields, ref autoSavedFields, currentField, savePath, null, controller);
		}

		/// <summary>
		/// Writes the field as '&lt;saveName&gt;.tif' under savePath, with saveName defaulting to
		/// the field name, and creates the folder if needed. When selectedFields is non-empty, the
		/// path is recorded, the field is removed from the object manager and memory is collected;
		/// ReloadFOVsRemovedDuringProcessingIfAny loads the recorded paths later. Returns the full
		/// path even when saving failed, or null for a null field.
		/// </summary>
		public static string AutoSaveFOV(Field[] selectedFields, ref List<string> autoSavedFields, Field currentField, string savePath, string saveName, IJobController controller)
		{
			if (currentField == null)
			{
				return null;
			}

			if (string.IsNullOrEmpty(saveName))
			{
				saveName = currentField.Name;
			}
			savePath = Path.Combine(savePath, saveName + ".tif");
			try
			{
				string saveDir = Path.GetDirectoryName(savePath);
				if (!Directory.Exists(saveDir))
				{
					Directory.CreateDirectory(saveDir);
				}

				Msg.Info("Saving {0} ...", saveName);
				Msg.Debug(savePath);
				int ticks2 = Environment.TickCount;
				// Compression follows the default setting: any type other than None turns it on.
				MultiSaveOp.Encode(currentField, savePath, Settings.DefaultCompression != CompressionType.None, 1, false, true, ObjectManager.Instance, controller);
				Msg.Info("Done.");
				Msg.Timing("...Save took {0:N}s", (Environment.TickCount - ticks2) / 1000d);
				int ticks3 = Environment.TickCount;
				if (!ArrayUtil.IsNullOrEmpty(selectedFields))
				{
					if (autoSavedFields == null)
					{
						autoSavedFields = new List<string>();
					}

					autoSavedFields.Add(savePath);

					Msg.Info("Removing {0} ...", saveName);
					((TransientModelManager)ObjectManager.Instance).Remove(currentField);
					Msg.Info("Done.");
					GC.Collect();
				}
				Msg.Timing("...Remove took {0:N}s", (Environment.TickCount - ticks3) / 1000d);
			}
			catch (IOException ex)
			{
				// The low 16 bits of the HRESULT hold the Win32 error code, which is compared with
				// the disk-full constants.
				long hr = Marshal.GetHRForException(ex) & 0xffff;
				if (hr == ERROR_HANDLE_DISK_FULL || hr == ERROR_DISK_FULL)
				{
					// The retry prompt is shown on the UI thread through Invoke. Retry calls this
					// method again with the same folder and name; Cancel throws AbortException to
					// stop processing.
					if ((DialogResult)MainForm.Instance.Invoke(new Func<string, string, MessageBoxButtons, DialogResult>(ShowRetryMessageBox),
							"One or more of the disks used for processing are full.\nPress retry after space has been cleared.\nCancel to quit processing.",
							"Disk space full", MessageBoxButtons.RetryCancel
						) == DialogResult.Retry)
					{
						AutoSaveFOV(selectedFields, ref autoSavedFields, currentField, Path.GetDirectoryName(savePath), saveName, controller);
					}
					else
					{
						throw new AbortException();
					}
				}
				else
				{
					// Other IO failures, and all other exceptions below, are only logged, and the
					// caller continues.
					Msg.Debug(ex);
					Msg.Error("Failed to save result to {0}.", savePath);
				}
			}
			catch (Exception e)
			{
				Msg.Debug(e);
				Msg.Error("Failed to save result to {0}.", savePath);
			}

			return savePath;
		}

		public static DialogResult ShowRetryMessageBox(string message, string title, MessageBoxButtons buttons)
		{
			return MessageBox.Show(message, title, buttons);
		}

		/// <summary>
		/// Re-invokes itself on the UI thread when needed. Without an active recognition frame, a
		/// temporary view is acquired and disposed after the export. Otherwise the workbook is
		/// written only when currentField is the last FOV selected in the frame of its first view.
		/// </summary>
		private static void AutoSavePrintToExcel(Field[] selectedFields, Field currentField, string savePath, IJobController controller)
		{
			if (MainForm.Instance.InvokeRequired)
			{
				MainForm.Instance.Invoke( (Proc) ( () => AutoSavePrintToExcel(selectedFields, currentField, savePath, controller)) );
				return;
			}

			// Example: a field named 'Well1' gives 'Well1_Processed_PrintToExcel.' followed by the
			// Excel extension.
			savePath = Path.Combine(savePath, currentField.Name + "_Processed_PrintToExcel." + MeasurementExportUtil.ExcelFileExt);
			try
			{
				string saveDir = Path.GetDirectoryName(savePath);
				if (!Directory.Exists(saveDir))
				{
					Directory.CreateDirectory(saveDir);
				}

				Msg.Info("Saving FOV {0} ...", currentField.Name);
				Msg.Debug(savePath);
				int ticks2 = Environment.TickCount;
				if (MainForm.Instance.ActiveRecognitionFrame == null)
				{
					IView tempView = ViewManager.Instance.AcquireView(currentField, typeof(RecognitionFrame), false);
					using (RecognitionFrame frame = tempView as RecognitionFrame)
					{
						ExportUtility.PrintToExcelNoDialog(frame, savePath);
					}
				}
				else
				{
					IView[] views = ViewManager.Instance.GetViews(currentField);
					RecognitionFrame frame = views[0] as RecognitionFrame;
					if (currentField == frame.SelectedFovs[frame.SelectedFovs.Count - 1])
					{
						ExportUtility.PrintToExcelNoDialog(frame, savePath);
					}
				}
				Msg.Info("Done.");
				Msg.Timing("...Save took {0:N}s", (Environment.TickCount - ticks2) / 1000d);
			}
			catch (Exception e)
			{
				Msg.Debug(e);
				Msg.Error("Failed to save result to {0}.", savePath);
			}
		}

		/// <summary>
		/// Uses the same UI-thread marshalling and error logging as AutoSavePrintToExcel and writes
		/// the field's tracks to '&lt;name&gt;_Processed_Tracks' with the Excel extension.
		/// </summary>
		private static void AutoSavePrintTracksToExcel(Field[] selectedFields, Field currentField, string savePath, IJobController controller)
		{
			if (MainForm.Instance.InvokeRequired)
			{
                MainForm.Instance.Invoke((Proc)(() => AutoSavePrintTracksToExcel(selectedFields, currentField, savePath, controller))); 
                return;
			}

			savePath = Path.Combine(savePath, currentField.Name + "_Processed_Tracks." + MeasurementExportUtil.ExcelFileExt);
			try
			{
				string saveDir = Path.GetDirectoryName(savePath);
				if (!Directory.Exists(saveDir))
				{
					Directory.CreateDirectory(saveDir);
				}

				Msg.Info("Saving {0} ...", currentField.Name);
				Msg.Debug(savePath);
				int ticks2 = Environment.TickCount;
				ExportUtility.PrintTracksToExcel(new[] { currentField }, savePath);
				Msg.Info("Done.");
				Msg.Timing("...Save took {0:N}s", (Environment.TickCount - ticks2) / 1000d);
			}
			catch (Exception e)
			{
				Msg.Debug(e);
				Msg.Error("Failed to save result to {0}.", savePath);
			}
		}

		/// <summary>
		/// Writes the current field's track locations to
		/// '&lt;name&gt;_Processed_TrackLocations.csv' on the UI thread; failures are logged, not
		/// thrown.
		/// </summary>
		[Spec(2595)]
		private static void AutoSaveTrackLocationsToCSV(Field[] selectedFields, Field currentField, string savePath, IJobController controller)
		{
			if (MainForm.Instance.InvokeRequired)
			{
				MainForm.Instance.Invoke( (Proc)(() => AutoSaveTrackLocationsToCSV(selectedFields, currentField, savePath, controller)));
				return;
			}

			savePath = Path.Combine(savePath, currentField.Name + "_Processed_TrackLocations.csv");
			try
			{
				string saveDir = Path.GetDirectoryName(savePath);
				if (!Directory.Exists(saveDir))
				{
					Directory.CreateDirectory(saveDir);
				}
				Msg.Info("Saving {0} ...", currentField.Name);
				Msg.Debug(savePath);
				int ticks2 = Environment.TickCount;
				ExportUtility.ExportTrackLocationsCsv(currentField, savePath);
				Msg.Info("Done.");
				Msg.Timing("...Save took {0:N}s", (Environment.TickCount - ticks2) / 1000d);
			}
			catch (Exception e)
			{
				Msg.Debug(e);
				Msg.Error("Failed to save result to {0}.", savePath);
			}
		}

        /// <summary>
        /// Writes the current field's track measurements to
        /// '&lt;name&gt;_Processed_TrackMeasurements.csv' on the UI thread; failures are logged,
        /// not thrown.
        /// </summary>
        [Spec(2596)]
		private static void AutoSaveTrackMeasurementsToCSV(Field[] selectedFields, Field currentField, string savePath, IJobController controller)
		{
			if (MainForm.Instance.InvokeRequired)
			{
				MainForm.Instance.Invoke( (Proc)(() => AutoSaveTrackMeasurementsToCSV(selectedFields, currentField, savePath, controller)));
				return;
			}

			savePath = Path.Combine(savePath, currentField.Name + "_Processed_TrackMeasurements.csv");
			try
			{
				string saveDir = Path.GetDirectoryName(savePath);
				if (!Directory.Exists(saveDir))
				{
					Directory.CreateDirectory(saveDir);
				}
				Msg.Info("Saving {0} ...", currentField.Name);
				Msg.Debug(savePath);
				int ticks2 = Environment.TickCount;
				// Only the current field is written to this path.
				ExportUtility.ExportTrackMeasurementsCsv(currentField, savePath);
				Msg.Info("Done.");
				Msg.Timing("...Save took {0:N}s", (Environment.TickCount - ticks2) / 1000d);
			}
			catch (Exception e)
			{
				Msg.Debug(e);
				Msg.Error("Failed to save result to {0}.", savePath);
			}
		}


		/// <summary>
		/// Import recipes bypass the base pre-apply handling; other recipes go through it, which
		/// may cancel through e.
		/// </summary>
		public override void OnBeforeApplyRecipeToField(IRecipe recipe, Field input, System.ComponentModel.CancelEventArgs e)
		{
			if (recipe is FovImportRecipe)
			{
				return;
			}
			base.OnBeforeApplyRecipeToField(recipe, input, e);
		}

		/// <summary>
		/// Handles the two recipe types this module owns. An import runs through
		/// FovImporterExporter and selects its result in the FOV tree; an export is applied to each
		/// input field and needs at least one. The status panel is updated in finally even if the
		/// recipe throws. Any other non-null recipe type throws, and a null model does nothing.
		/// </summary>
		public override void Apply(IRecipe model, Field[] inputs, bool asyncMode, IJobController jobController, System.ComponentModel.CancelEventArgs cea)
		{
			if (model is FovImportRecipe)
			{
				try
				{
					MainForm.Instance.SetStatusPanelText(MainForm.Instance.LeftStatusPanel, string.Format("Processing import recipe {0} ...", model.Name));
					IModel ret = FovImporterExporter.ApplyRecipe((FovImportRecipe)model, false, jobController, cea);

					if (ret == null)
					{
						Msg.Debug("FovImport recipe return null.");
						return;
					}

					MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.SelectedObject = ret;
				}
				finally
				{
					MainForm.Instance.SetStatusPanelText(MainForm.Instance.LeftStatusPanel, string.Format("Import recipe {0} completed.", model.Name));
				}
			}
			else if (model is FovExportRecipe)
			{
				if (inputs.Length == 0)
				{
					throw new ApplicationException("Please select the field(s) to be saved.");
				}

				try
				{
					MainForm.Instance.SetStatusPanelText(MainForm.Instance.LeftStatusPanel, string.Format("Processing export recipe {0} ...", model.Name));

					foreach (Field fov in inputs)
					{
						FovImporterExporter.ApplyRecipe((FovExportRecipe)model, fov);
					}
				}
				finally
				{
					MainForm.Instance.SetStatusPanelText(MainForm.Instance.LeftStatusPanel, string.Format("Export recipe {0} completed.", model.Name));
				}
			}
			else if (model != null)
			{
				throw new Exception(string.Format("Recipe type {0} not supported by {1}.", model.GetType().Name, Name));
			}
		}
		#endregion

		protected override void HandleGlobalItemClicked(object sender, EventArgs e)
		{
			BaseItem item = sender as BaseItem;
			if (item == null)
			{
				return;
			}

			// Menu items are matched by base name, so any instance of the item triggers the same
			// import.
			string baseName = ToolBarAndMenuManager.Instance.GetItemBaseName(item);
			switch (baseName)
			{
				case "FileImportFOV":
					Import_Click(false);
					break;
				case "FileImportFOVList":
					Import_Click(true);
					break;
			}
		}

		#region UI Measures
		/// <summary>
		/// Opens a new import frame as an MDI child; isList switches it to importing a FOV list.
		/// </summary>
		[Spec(135)]
		static private void Import_Click(bool isList)
		{
			FovImportFrame chiFrame = new FovImportFrame();
			if (isList)
			{
				chiFrame.IsFovList = true;
			}
			chiFrame.MdiParent = MainForm.Instance;
			chiFrame.UpdateTitle();
			chiFrame.AutoLayout();
			chiFrame.Show();
		}

		#endregion

		#region Module registration

		protected override void RegisterTypes()
		{
			// FovImportRecipe is registered with icons looked up by treeViewIconsName and shown in
			// the recipes tree.
			om.Register(typeof(FovImportRecipe), this, MainForm.Instance.FolderIconsList.Images[treeViewIconsName], MainForm.Instance.RecipeIconsList.Images[treeViewIconsName], MainForm.Instance.SVCellObjectExplorer.RecipesTreeView);

			char shortcutKeyExport = 'e';
			string shortcutKeyExportStr = shortcutKeyExport.ToString();
			// The export shortcut becomes 'e' followed by the runtime type name in braces; the
			// import shortcut stays 'i'.
			shortcutKeyExportStr = shortcutKeyExport + "{" + GetType().Name + "}";

			char shortcutKeyImport = 'i';
			string shortcutKeyImportStr = shortcutKeyImport.ToString();

			// The Channels/Masks export is offered only when Settings.IsSupportLicensed is true.
			if (Settings.IsSupportLicensed)
			{
				om.AddExportMethod(typeof(Field), "Channels/Masks", "ExportChannelsMasks", shortcutKeyImportStr, shortcutKeyExportStr);
			}

			om.AddExportMethod(typeof(FieldList), "FOV", "ExportFOV", shortcutKeyImportStr, shortcutKeyExportStr);
			om.AddExportMethod(typeof(Field), "FOV", "ExportFOV", shortcutKeyImportStr, shortcutKeyExportStr);
			om.AddExportMethod(typeof(FieldList), "Measurements", "ExportMeasurements", shortcutKeyImportStr, shortcutKeyExportStr);
			om.AddExportMethod(typeof(Field), "Measurements", "ExportMeasurements", shortcutKeyImportStr, shortcutKeyExportStr);
		}

		/// <summary>
		/// Gives import and export recipes their editing frames when no view type, or the matching
		/// frame name, is requested; everything else goes to the base.
		/// </summary>
		public override IView GetObjectView(IModel m, Type viewType)
		{
			if (m is FovImportRecipe)
			{
				if (viewType == null || viewType.Name == "FovImportFrame")
				{
					FovImportFrame frame = new FovImportFrame((FovImportRecipe)m);
					return frame;
				}
			}
			if (m is FovExportRecipe)
			{
				if (viewType == null || viewType.Name == "FovExportFrame")
				{
					FovExportFrame frame = new FovExportFrame((FovExportRecipe)m);
					return frame;
				}
			}

			return base.GetObjectView(m, viewType);
		}

		/// <summary>
		/// Mirrors the conditions of GetObjectView for the two recipe types only; other models
		/// return false here without asking the base.
		/// </summary>
		public override bool CanGetObjectView(IModel m, Type viewType)
		{
			return ((m is FovImportRecipe) && (viewType == null || viewType.Name == "FovImportFrame")
				|| (m is FovExportRecipe) && (viewType == null || viewType.Name == "FovExportFrame"));
		}

		public override bool IsBuildable(Type type)
		{
			if (type == typeof(FovImportRecipe) || type == typeof(FovExportRecipe))
			{
				return true;
			}
			return base.IsBuildable(type);
		}

		/// <summary>
		/// Names new recipes by count: with two import recipes already loaded, the new one is 'Fov
		/// Import Procedure 3'. Unknown types give null.
		/// </summary>
		public override IModel BuildDefault(Type type)
		{
			if (type == typeof(FovImportRecipe))
			{
				FovImportRecipe recipe = new FovImportRecipe();
				int currType = ObjectManager.Instance.GetObjectCount(typeof(FovImportRecipe)) + 1;
				recipe.Name = "Fov Import Procedure " + currType;
				return recipe;
			}
			else if (type == typeof(FovExportRecipe))
			{
				FovExportRecipe recipe = new FovExportRecipe();
				int currType = ObjectManager.Instance.GetObjectCount(typeof(FovExportRecipe)) + 1;
				recipe.Name = "Fov Export Procedure " + currType;
				return recipe;
			}
			return null;
		}
		#endregion

		#region Global BIOSVS menu functionality

		/// <summary>
		/// Opens an export frame for the first Field among the selected tree objects.
		/// </summary>
		public void OnExportChannelsMasks()
		{
			ObjectTreeView treeView = MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView;
			Field img = null;
			foreach (IModel m in treeView.SelectedObjects)
			{
				if (m is Field)
				{
					img = m as Field;
					break;
				}
			}
			if (img == null)
			{
				Msg.Error("Please select an FOV to be exported.");
				return;
			}

			FovExportFrame frame = new FovExportFrame();
			frame.SetTemplate(img);
			frame.MdiParent = MainForm.Instance;
			frame.FitToImage();
			frame.Show();
		}
		#endregion

		#region Global toolbar/popup toolbar functions

		/// <summary>
		/// Fills a toolbar popup with a range control. Export items seed it from the first selected
		/// field and the last chosen exportRange. Save items take a range from the button tag and
		/// limits from the largest depth and span over the selected fields. Other items fall
		/// through to the base.
		/// </summary>
		public override void OnPopupContainerLoad(BaseItem item)
		{
			ButtonItem itemButton = item as ButtonItem;
			if (itemButton == null)
			{
				return;
			}

			Control control = null;

			string itemBase = ToolBarAndMenuManager.Instance.GetItemBaseName(itemButton.Name);
			if (itemBase == "ExportFOV" || itemBase == "ExportMeasurements")
			{
				Field[] selectedFields = MainForm.GetSelectedFields();
				// With no field selected, the popup is left empty.
				if (selectedFields.Length == 0)
				{
					return;
				}

				ZTRangeControl rangeControl = new ZTRangeControl(selectedFields[0]);
				if (exportRange != null)
				{
					rangeControl.Ranges = exportRange;
				}

				control = rangeControl;
			}

			//==BEGIN IMPORT FOV LIST==
			//File | Save (file list), FOV Data Node called "FOV Lists" in RIGHT TOP tree view | "Save"
			else if (itemBase == "FileSave" || itemBase == "DataNodeSave")
			{
				IModel selectedObject = MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.SelectedObject;

				ZTRangeControl rangeControl = new ZTRangeControl();
				if (itemButton.Tag is ZTRange)
				{
					rangeControl.Ranges = (ZTRange)itemButton.Tag;                                        // identify selected level. This is overwritten later to max dimensions.
				}

				// Example: selected fields of depth 5 and 12 and span 1 and 30 give ZMax 11 and
				// TMax 29.
				int zMax = 0;
				int tMax = 0;
				Field[] selectedFields = MainForm.GetSelectedFields();
				foreach (Field field in selectedFields)
				{
					zMax = Math.Max(zMax, field.BaseDepth - 1);                     // Get Max Depth of the selected field list.

					tMax = Math.Max(tMax, field.BaseSpan - 1);
				}
				rangeControl.ZMax = zMax;
				rangeControl.TMax = tMax;

				control = rangeControl;
			}
			//==END IMPORT FOV LIST==

			if (control == null)
			{
				base.OnPopupContainerLoad(item);
				return;
			}

			PopupContainerControl popupContainer = itemButton.PopupContainerControl;
			popupContainer.Controls.Add(control);

			// The control is placed at the popup's client origin and the popup is sized to fit it.
			control.Location = popupContainer.ClientRectangle.Location;
			popupContainer.ClientSize = control.Size;
		}

		/// <summary>
		/// Saves the range the user chose in an export popup into exportRange, which DoExport
		/// reads.
		/// </summary>
		public override void OnPopupContainerUnload(BaseItem item)
		{
			ButtonItem itemButton = item as ButtonItem;
			if (itemButton == null)
			{
				return;
			}

			string itemBase = ToolBarAndMenuManager.Instance.GetItemBaseName(itemButton.Name);
			if (itemBase == "ExportFOV" || itemBase == "ExportMeasurements")
			{
				ZTRangeControl rangeControl = itemButton.PopupContainerControl.ActiveControl as ZTRangeControl;
				if (rangeControl != null)
				{
					exportRange = rangeControl.Ranges;
				}
			}
		}

		/// <summary>
		/// Save FOV to disk as a set of tiffs (channels and masks) and a header containing properties.
		/// </summary>
		/// <param name="item"></param>
		public void OnExportFOV(BaseItem item)
		{
			// Holding Ctrl and Shift together exports through FieldCsv.ExportFov instead of as
			// TIFF frames.
			tbamm.CollapseItem(item);

			ProgressJobController temp = new ProgressJobController();
			GlobalOperations.CreateAndLinkProgressDialog(temp, 1, 1, "Saving");
			using (temp.StartJob(1, "Saving Fov"))
			{
				if (((Control.ModifierKeys & Keys.Control) != 0) && ((Control.ModifierKeys & Keys.Shift) != 0))
				{
					DoExport(FieldCsv.ExportFov, "", temp);
				}
				else
				{
					DoExport(ExportImageFrames, "", temp);
				}
			}
		}

		/// <summary>
		/// Export the current FOV or measurements to disk, depending on the parameter
		/// </summary>
		/// <param name="exportingFOV"></param>
		[Spec(139)]
		public void OnExport(bool exportingFOV, ZTRange applyRange)
		{
			// The given range replaces exportRange for this export and later ones.
			exportRange = applyRange;
			ProgressJobController temp = new ProgressJobController();
			GlobalOperations.CreateAndLinkProgressDialog(temp, 1, 1, "Saving");
			using (temp.StartJob(1, "Saving Fov"))
			{
				if (exportingFOV)
				{
					DoExport(ExportImageFrames, "", temp);
				}
				else
				{
					DoExport(FieldCsv.ExportAllMeasurements, " (measurements only)", temp);
				}
			}
		}

		/**
		 * Exports images to Tiff files using a naming convention which supports multiple channels and masks, z and t.
		 */
		public static void ExportImageFrames(Field fov, ZTRange range, string folderPath, Action<string[]> pathCheck, IJobController controller)
		{
			// Writes one TIFF per channel, time point and plane, then one per mask, with names
			// built from the FOV name, the indices and the image name. The t and z counters in the
			// names count exported frames from 0 and are not source indices: with T from 10 in
			// steps of 2, frame 14 is written as t002.
			if (fov == null)
			{
				return;
			}
			// A null range exports the whole FOV. Otherwise the range is clipped to the FOV, and
			// an empty result stops with a message.
			if (range == null)
			{
				range = ZTRange.GetRange(fov);
			}
			else
			{
				range = range.GetIntersection(fov);
			}
			if (ZTRange.IsNullOrEmpty(range))
			{
				MessageBox.Show("No frames selected.", "Export FOV");
				return;
			}

			using (IJob allType = controller.StartNestedJob(2))
			{
				// If the FOV name appears to have the export roundtrip naming convention, offer to strip it.
				string firstPart = fov.Name + "_";
				// Matches an underscore, one of z, t, c or m, digits, and then an underscore or a
				// dot. Example: 'cells_t003' becomes 'cells_t003_', which is stripped to 'cells_'
				// if the user agrees.
				if (Regex.Matches(firstPart, "_[ztcm]\\d+[_\\.]").Count > 0 && MainForm.AskYesNo("The base FOV name appears to contain export index markers.\n\nOkay to strip them out?", "Export FOV"))
				{
					firstPart = Regex.Replace(firstPart, "_[ztcm]\\d+_", "_");
					firstPart = Regex.Replace(firstPart, "_[ztcm]\\d+\\.", ".");
				}

				firstPart = Path.Combine(folderPath, firstPart);
				if (!Directory.Exists(folderPath))
				{
					Directory.CreateDirectory(folderPath);
				}
				else if (overwrite != true)
				{
					// Unless overwrite is already true, any existing file whose name starts with
					// the output prefix prompts once. Declining, or an earlier decline, sets
					// overwrite to false and aborts.
					string[] files = Directory.GetFiles(folderPath);
					foreach (string fname in files)
					{
						if (fname.StartsWith(firstPart))
						{
							if (overwrite == false || !MainForm.AskYesNo("Exported files might already exist.\n\nOkay to overwrite?", "Export FOV"))
							{
								overwrite = false;
								throw new AbortException();
							}
							overwrite = true;
							break;
						}
					}
				}

				// Index parts appear only for axes with more than one frame. Example: prefix
				// 'cells_', channel 1 named GFP, five T frames and one Z plane give
				// 'cells_c1_t002.GFP.tif' for the third frame.
				string namePattern = "{0}c{1}";
				if (range.T.Count > 1)
				{
					namePattern += "_t{2:000}";
				}
				if (range.Z.Count > 1)
				{
					namePattern += "_z{3:00}";
				}
				namePattern += "{4}";
				int t, z;
				using (IJob jobProgress = controller.StartNestedJob(fov.Channels.Count * range.Count))
				{
					for (int c = 0; c < fov.Channels.Count; c++)
					{
						Image chan = (Image)fov.Channels[c];
						string ext;
						if (chan.Name == null || chan.Name.Trim() == "")
						{
							ext = ".tif";
						}
						else
						{
							ext = string.Format(".{0}.tif", chan.Name);
						}
						t = 0;
						for (int ti = range.T.Min; ti <= range.T.Max; ti += range.T.Interval)
						{
							z = 0;
							for (int zi = range.Z.Min; zi <= range.Z.Max; zi += range.Z.Interval)
							{
								string path = string.Format(namePattern, firstPart, c, t, z, ext);
								// FileMode.Create truncates any existing file of the same name.
								using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Write))
								{
									QuickTiff.Write(chan.GetPixels(zi, ti, true), chan.Width, chan.Height, chan.Precision, stream);
								}
								// Abort is checked after every frame written.
								jobProgress.AbortThrow();
								jobProgress.Advance();
								z++;
							}
							t++;
						}
					}
				}
				allType.AbortThrow();
				allType.Advance();

				//============= MASK ==============
				{
					namePattern = "{0}m{1}";
					if (range.T.Count > 1)
					{
						namePattern += "_t{2:000}";
					}
					if (range.Z.Count > 1)
					{
						namePattern += "_z{3:00}";
					}
					// Mask names also carry the index of the channel the mask belongs to. Example:
					// an unnamed mask 0 of channel 1 with single frames gives 'cells_m0.c1.tif'.
					namePattern += ".c{4}{5}";
					// The nested mask job is skipped when there are no masks or no frames.
					if (fov.Masks.Count * range.Count > 0)
					{
						using (IJob jobProgress = controller.StartNestedJob(fov.Masks.Count * range.Count))
						{
							for (int c = 0; c < fov.Masks.Count; c++)
							{
								Image chan = (Image)fov.Masks[c];
								string ext;
								if (chan.Name == null || chan.Name.Trim() == "")
								{
									ext = ".tif";
								}
								else
								{
									ext = string.Format(".{0}.tif", chan.Name);
								}

								int cIdx = -1;
								int mIdx = -1;
								// The indices start at -1 and are filled in by the lookup; cIdx
								// goes into the file name.
								ImagingUtility.LookupChannelMaskIndices(fov, chan, ref cIdx, ref mIdx);
								t = 0;
								for (int ti = range.T.Min; ti <= range.T.Max; ti += range.T.Interval)
								{
									z = 0;
									for (int zi = range.Z.Min; zi <= range.Z.Max; zi += range.Z.Interval)
									{
										string path = string.Format(namePattern, firstPart, c, t, z, cIdx, ext);
										using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Write))
										{
											QuickTiff.Write(chan.GetPixels(zi, ti, true), chan.Width, chan.Height, chan.Precision, stream);
										}
										jobProgress.AbortThrow();
										jobProgress.Advance();
										z++;
									}
									t++;
								}
							}
						}
					}
				}
			}
		}
		#endregion

		#region Export Measurements
		/// <summary>
		/// Save measurements (.csv) and histograms (.png) to disk for all currently loaded
		/// FOVs, channels, masks, ranges of Z (and T) planes, and annotations.
		/// </summary>
		/// <param name="item"></param>
		public void OnExportMeasurements(BaseItem item)
		{
			tbamm.CollapseItem(item);

			ProgressJobController temp = new ProgressJobController();
			GlobalOperations.CreateAndLinkProgressDialog(temp, 1, 1, "Saving");
			using (temp.StartJob(1, "Saving Fov"))
			{
				DoExport(FieldCsv.ExportAllMeasurements, " (measurements only)", temp);
			}
		}

		/// <summary>
		/// Passed to the export methods to vet output paths. Once overwrite is true it returns at
		/// once. If any path exists and the answer is false or the user declines, it records false
		/// and throws AbortException, which DoExport reports as an abort.
		/// </summary>
		private static void PathCheck(string[] paths)
		{
			if (overwrite == true)
			{
				return;
			}
			if (Array.IndexOf<bool>(Array.ConvertAll(paths, s => File.Exists(s) || Directory.Exists(s)), true) != -1)
			{
				if (overwrite == false || !MainForm.AskYesNo("Exported files already exist at this location.\n\nOverwrite?", "Existing Files"))
				{
					overwrite = false;
					throw new AbortException();
				}
				overwrite = true;
			}
		}

		/// <summary>
		/// Asks for a folder, then runs method on each selected field with the shared exportRange
		/// and PathCheck. On an error the user can retry the same field, ignore it, or stop;
		/// AbortRetryIgnore is offered except for the last field, which gets RetryCancel. An
		/// AbortException stops the whole export.
		/// </summary>
		[Spec(140)]
		[Spec(139)]
		private void DoExport(Action<Field, ZTRange, string, Action<string[]>, IJobController> method, string suffix, IJobController controller)
		{
			Field[] selected = MainForm.GetSelectedFields();
			if (selected.Length <= 0)
			{
				MessageBox.Show("No FOVs selected.", "Export FOVs" + suffix);
				return;
			}

			string message;
			if (selected.Length > 1)
			{
				message = string.Format("Select the folder in which to export the {0} FOVs{1}.", selected.Length, suffix);
			}
			else
			{
				message = "Select the folder in which to export " + selected[0].Name + suffix + ".";
			}

			string path = MainForm.AskForFolder(message, true);
			if (string.IsNullOrEmpty(path))
			{
				return;
			}

			using (IJob progress = controller.StartJob(selected.Length, "Exporting..."))
			{
				// The overwrite answer is cleared for each export run, so each run asks again.
				overwrite = null;
				foreach (Field fov in selected)
				{
					bool ignored = false;
					while (true)
					{
						try
						{
							method(fov, exportRange, path, PathCheck, controller);
						}
						catch (AbortException)
						{
							MessageBox.Show("Export operation aborted.", "Abort");
							return;
						}
						catch (Exception e)
						{
							Msg.Debug(e);
							if (MainForm.IsWithinUserContext(e))
							{
								message = String.Format("Failed to export {0}{1}:  {2}", fov.Name, suffix, e.Message);
							}
							else
							{
								message = String.Format("Failed to export {0}{1}.  Unexpected error.", fov.Name, suffix);
							}
							DialogResult choice = MessageBox.Show(
								message,
								"Error", (Array.IndexOf(selected, fov) < selected.Length - 1) ? MessageBoxButtons.AbortRetryIgnore : MessageBoxButtons.RetryCancel,
								MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1
							);
							switch (choice)
							{
								case DialogResult.Retry:
									continue;
								case DialogResult.Ignore:
									ignored = true;
									break;
								default:
									Msg.Info("Done.");
									return;
							}
						}
						break;
					}
					// An ignored field does not advance the progress.
					if (ignored)
					{
						continue;
					}
					progress.Advance();
					progress.AbortThrow();
				}
			}
		}

		/// <summary>
		/// Returns the import range from the paths resolved for channel 0. A null recipe, or a list
		/// type of FOV or none, gives an empty range. T lists give a T range and Z lists a Z range,
		/// each built from the last frame index, so 10 paths give new Range(9). No paths, or
		/// another list type, give null.
		/// </summary>
		public static ZTRange GetImportRecipeExtent(FovImportRecipe recipe)
		{
			if (recipe == null)
			{
				return ZTRange.Empty;
			}
			ZTRange ret = null;
			bool isAllChMask = recipe[FovIOParam.IsAllChannelsMasks] == null ? false : (bool)recipe[FovIOParam.IsAllChannelsMasks];
			int cIdx = 0;
			int nc = 0;
			string[] frames = FovImporterExporter.ResolvePaths(recipe, cIdx, -1, ref nc, null, true);
			if (!ArrayUtil.IsNullOrEmpty(frames))
			{
				if (recipe[FovIOParam.ListType] == null || recipe[FovIOParam.ListType].ToString() == "FOV")
				{
					ret = ZTRange.Empty;
				}
				else if (recipe[FovIOParam.ListType].ToString() == "T")
				{
					ret = new ZTRange(null, new Range(frames.Length - 1));
				}
				else if (recipe[FovIOParam.ListType].ToString() == "Z")
				{
					ret = new ZTRange(new Range(frames.Length - 1), null);
				}
			}
			return ret;
		}

		#endregion

		private void ZTMControls_ApplyButtonClicked(object sender, EventArgs e)
		{
			OnApplyRecipe();
		}

		#region Batch Apply to Header
		/// <summary>
		/// Starts a batch apply from the view's model when the sender is a BatchApplyView with the
		/// expected data context.
		/// </summary>
		private void HandleBioCTBatchApplyButtonClicked(object sender, System.EventArgs e)
		{
			BatchApplyView cogView = sender as BatchApplyView;

			if (cogView != null)
			{
				ValbeVio.MainGUI.ViewModels.BioCT.BatchApplyViewModel cogViewModel = cogView.DataContext as ValbeVio.MainGUI.ViewModels.BioCT.BatchApplyViewModel;

				if (cogViewModel != null)
				{
					StartBioCTBatchApply(cogViewModel);
				}
			}
		}

		/// <summary>
		/// Sets BatchApplyMode, imports the header's field lists and loads the recipe. Fields of
		/// the model's type are deduplicated by sample position and sample id, and the recipe is
		/// applied to the rest over the infinite range.
		/// </summary>
		private void StartBioCTBatchApply(ValbeVio.MainGUI.ViewModels.BioCT.BatchApplyViewModel model)
		{
			if (model.GetAllPathsValid())
			{
				BatchApplyMode = true;

				// First load the FOV
				FieldList[] fieldLists = DravoNia.Imaging.Codecs.BioCt.LoadJson(model.HeaderPath, Settings.DelayLoading);
				if (fieldLists != null && fieldLists.Length > 0)
				{
					foreach (FieldList fl in fieldLists)
					{
						((TransientModelManager)ObjectManager.Instance).Import(fl);
					}
					model.FieldLists = fieldLists;
				}

				// Then load the recipe
				IRecipe recipe = ObjectManager.Instance.Load(model.RecipePath) as IRecipe;
				// The recipe is stored before the null checks, so FinishBioCTBatchApply can remove
				// whatever was loaded even when this method returns early.
				model.Recipe = recipe;

				if (fieldLists == null || fieldLists.Length == 0)
				{
					LogMessenger.Default.Error("Unable to load FOV.");
					return;
				}

				if (recipe == null)
				{
					LogMessenger.Default.Error("Unable to load recipe.");
					return;
				}

				// Get a list of the fovs that we want to apply the recipe to
				List<Field> allFieldsInFieldLists = new List<Field>();
				foreach (FieldList fieldList in fieldLists)
				{
					allFieldsInFieldLists.AddRange(fieldList.Fields.FindAll(f => BioCTUtil.FindFieldType(f) == model.FieldType));
				}

				// In case the header file contains multiple fields with the same sample position and ID, only load the first distinct set
				Dictionary<Tuple<string, string>, Field> fields = new Dictionary<Tuple<string, string>, Field>();
				int skippedFields = 0;

				foreach (Field field in allFieldsInFieldLists)
				{
					string samplePos = field.Tags.Contains("sample position") ? field.Tags["sample position"].ToString() : string.Empty;
					string sampleId = field.Tags.Contains("sample id") ? field.Tags["sample id"].ToString() : string.Empty;

					Tuple<string, string> tup = new Tuple<string, string>(samplePos, sampleId);

					// A field missing either tag, or repeating an earlier pair, is skipped and
					// counted. Example: the pairs (A1, 7), (A1, 7) and (empty, 8) keep one field
					// and skip two.
					if (samplePos != string.Empty && sampleId != string.Empty && 
						!fields.ContainsKey(tup))
					{
						fields[tup] = field;
					}
					else
					{
						skippedFields++;
					}
				}

				if (skippedFields > 0)
				{
					LogMessenger.Default.Warning("{0} FOVs with missing or duplicate IDs skipped", skippedFields);
				}

				if (fields.Count > 0)
				{
					ApplyRecipes(new IRecipe[] { recipe }, fields.Values.ToArray(), ZTRange.Infinite);
					return;
				}

				LogMessenger.Default.Error("The header file contains no FOVs of the given type.");
				return;
			}

			LogMessenger.Default.Error("Please specify a valid image path, recipe path, and output path.");
		}
		#endregion

		/// <summary>
		/// Last range chosen for export. OnExport and OnPopupContainerUnload set it; DoExport and
		/// the export popup read it.
		/// </summary>
		private ZTRange exportRange;

		/// <summary>
		/// Outside BioCellCanopy, the Measure tab is refreshed only while the Z/T/M controls are
		/// visible.
		/// </summary>
		private void SVCellObjectExplorer_SelectionChanged(ValbeVio.MainGUI.Controls.ObjectTreeView sender, IModel[] selected, IModel[] deselected)
		{
			if (GlobalInfo.ProductConfiguration != ProductConfig.BioCellCanopy &&
				!MainForm.Instance.SVCellObjectExplorer.ZTMControls.Visible)
			{
				return;
			}
			updateMeasureTab(false);
		}

		/// <summary>
		/// Sets the range control limits to the combined range of the selected fields and, when
		/// asked, resets the apply range to those limits. Apply is enabled only when at least one
		/// recipe is selected.
		/// </summary>
		[Spec(1580)]
		[Spec(1579)]
		protected void updateMeasureTab(bool resetRanges)
		{
			List<Field> selectedFovs = new List<Field>();
			foreach (IModel model in MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.SelectedObjects)
			{
				if (model is Field)
				{
					selectedFovs.Add(model as Field);
				}
			}
			ZTMRange limits = ZTMRange.GetRange(selectedFovs);
			ValbeVio.MainGUI.Controls.ZTMRangeControl ztmControls = MainForm.Instance.SVCellObjectExplorer.ZTMControls;
			ztmControls.Limits = limits;
			if (resetRanges)
			{
				ApplicationStateModel.RecipeApplyRange = limits;
			}

			List<IRecipe> selectedRecipes = new List<IRecipe>();
			foreach (IModel model in MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.SelectedObjects)
			{
				if (model is IRecipe)
				{
					selectedRecipes.Add(model as IRecipe);
				}
			}

			ztmControls.ApplyButtonEnabled = selectedRecipes.Count > 0;
		}


		/// <summary>
		/// Applies a recipe property edited in the property tree list view (license ID,
		/// application name, generated-by type, and the settings of recipe lists).
		/// </summary>
		private void PropertyTreeListViewUpdate_ItemEdited(object sender, EventArgs e)
		{
			// The data is expected as [model, edited tree item, new value]; anything else is
			// ignored.
			DataEventArgs de = e as DataEventArgs;
			if (de == null || !(de.Data is object[]))
			{
				return;
			}

			object[] inout = de.Data as object[];

			if (inout[0] is IRecipe)
			{
				IRecipe recipe = inout[0] as IRecipe;
				System.Windows.Forms.TreeListViewItem item = inout[1] as System.Windows.Forms.TreeListViewItem;
				switch (item.Text)
				{
					// License ID treats a null value as an empty string; the other properties call
					// ToString on the value directly.
					case "License ID":
						recipe.LicenseID = (inout[2] == null) ? "" : inout[2].ToString();
						ObjectManager.Instance.Update(recipe);
						break;
					case "Application Name":
						recipe.ApplicationName = inout[2].ToString();
						ObjectManager.Instance.Update(recipe);
						break;
					case "Generated by":
						// Choosing Super makes the recipe its own parent by copying its ID; any
						// other type clears the parent.
						if (recipe is SuperRecipe)
						{
							SuperRecipe srDebug = (SuperRecipe)recipe;
							srDebug.recipeGeneratedType = (RecipeGeneratedType)Enum.Parse(typeof(RecipeGeneratedType), inout[2].ToString());
							if (srDebug.recipeGeneratedType == RecipeGeneratedType.Super)
							{
								srDebug.ParentGuid = (recipe as SuperRecipe).ID;
							}
							else
							{
								srDebug.ParentGuid = Guid.Empty;
							}
							ObjectManager.Instance.Update(recipe);
						}
						break;
				}
			}

			// A SuperRecipe's list settings are edited on its promoted recipe list.
			RecipeList inlist = null;
			if (inout[0] is RecipeList)
			{
				inlist = inout[0] as RecipeList;
			}
			else if (inout[0] is SuperRecipe)
			{
				inlist = (inout[0] as SuperRecipe).PromotedRecipe;
			}

			if (inlist != null)
			{
				System.Windows.Forms.TreeListViewItem item = inout[1] as System.Windows.Forms.TreeListViewItem;
				if (item.Text.Equals("Apply Incrementally"))
				{
					// Only 'true' or 'false', in any case, changes the flag; other text leaves it
					// as it is, though Update still runs.
					if (inout[2].ToString().ToLower().Equals("true"))
					{
						inlist.ApplyIncrementally = true;
					}
					else if (inout[2].ToString().ToLower().Equals("false"))
					{
						inlist.ApplyIncrementally = false;
					}
					ObjectManager.Instance.Update(inlist);
				}
				else if (item.Text.Equals("Require Teaching Fields"))
				{
					if (inout[2].ToString().ToLower().Equals("true"))
					{
						inlist.DontRequireFields = false;
					}
					else if (inout[2].ToString().ToLower().Equals("false"))
					{
						inlist.DontRequireFields = true;
					}
					ObjectManager.Instance.Update(inlist);
				}
				else if (item.Text.Equals("ID") && item.Parent != null && item.Parent.Text.Equals("Version"))
				{
					string vString = inout[2].ToString();
					try
					{
						// A rejected version string shows an error; no Update is issued on this
						// path.
						inlist.VersionString = vString;
					}
					catch
					{
						MainForm.Error("Invalid version format.");
					}
				}
			}
		}

		#region StitchingControlPanel

		/// <summary>
		/// The dialog is created on first use and reset for later prompts.
		/// </summary>
		protected static Stitching.StitchingOptionDialog stitchingDialog;
        public static bool PromptForStitchParams
        {
			get
			{
				// The override takes precedence over the stored flag.
				if (overrideStitchingPrompt)
				{
					return false;
				}
				return promptForStitchParams;
			}
			set
			{
				// clear: used to suppress a prompt that has been canceled
				// set: used to remember a prompt that was interrupted (Ctrl+UnZip)
				promptForStitchParams = value;
			}
        }

		private static bool overrideStitchingPrompt = false;
		private static bool promptForStitchParams = true;

		/// <summary>
		/// Setting the override also sets the prompt flag to its opposite, so clearing the override
		/// turns the prompt back on.
		/// </summary>
		public static bool OverrideStitchingPrompt
		{
			get
			{
				return overrideStitchingPrompt;
			}
			set
			{
				overrideStitchingPrompt = value;
				promptForStitchParams = !overrideStitchingPrompt;
			}
		}

		protected Form stitchingForm;
		/// <summary>
		/// Hosts the stitching control panel in a new MDI child form sized to the panel.
		/// </summary>
		public void OnStitchFOVs(BaseItem item)
        {
			this.stitchingForm = new System.Windows.Forms.Form();
			this.stitchingForm.MdiParent = MainForm.Instance;
			global::SVInterface.Stitching.FOVStitchingControlPanel stitching = new global::SVInterface.Stitching.FOVStitchingControlPanel();
			stitching.Dock = System.Windows.Forms.DockStyle.Fill;
			this.stitchingForm.Size = stitching.Size;
			this.stitchingForm.Controls.Add(stitching);
			this.stitchingForm.Show();
		}

		/// <summary>
		/// Don't throw from this, since the load should be able to continue in
		/// the presence of missing files, e.g.
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public override IModel LoadByOwner(string path, IJobController controller, out bool trustMeDontBother)
		{
			// Picks a reader by the last extension: bioct, aer, csv (skipping paths that contain
			// _Index) or zip. A .json file is read as bioct when the main form allows showing and
			// as aer otherwise. Loaded fields with an undefined time unit take their calibration
			// from time stamps, then stitching acceleration starts or the stitching folder is
			// cleaned up. Other extensions return null.
			trustMeDontBother = false;
			try
			{
				FieldList flist = null;

				string ext = FileUtil.GetLastExtensionLower(path);
				if (ext == "json")
				{
					// We used to be able to know whether a .JSON file was produced by AE
					// just from the encoding of the file.  Now it might be a BioCt header
					// or AE output.  We'll use the program type to guess what's being passed
					// unless we can figure it out this way -- not perfect since the BioCt header
					// might be in the input directory while we're running AE.
					ext = (MainForm.Instance.AllowVisible) ? "bioct" : "aer";
				}

				if (ext == "bioct")
				{
					FieldList[] result = BioCt.LoadJson(path, true); // So that we do not use up physical memory...
					flist = ArrayUtil.IsNullOrEmpty(result) ? null : result[0];
				}
				else if (ext == "aer")
				{
					flist = new FieldList(DravoNia.Imaging.Codecs.AeJson.AeJson.Load(path, 1, true));
				}
				else if (ext == "csv" && !path.Contains("_Index"))    // Don't include _Index files. 
				{
					flist = BioCt.LoadCsv(path, CoreModule.StitchingMode, Settings.DelayLoading, Settings.QuellUppercaseExtensions, Settings.LoadSaveObjectsAndData,
						new BioCt.YesNoPrompt(AskIgnore),
						new BioCt.YesNoPrompt(AskIgnoreAll),
						new BioCt.StitchingOverridesPrompt(AskForStitchingOverrides),
						controller); // throw exceptions
				}
				else if (ext == "zip")
				{
					flist = BioCt.LoadZip(path, Settings.DelayLoading, Settings.QuellUppercaseExtensions, Settings.LoadSaveObjectsAndData, controller);
				}

				if (flist != null)
				{
					foreach (Field field in flist.Fields)
					{
						if (field.BaseRes.TUnit == TimeUnit.Undefined)
						{
							DataManager.Instance.ApplyTimeStampsToFovCalibration(field);
						}
					}

					if (Settings.AutoSaveStitchedData)
					{
						StartAccel(flist, path);
					}
					else
					{
						TryCleanupAccel();
					}
				}

				return flist;
			}
			finally
			{
				// If there was an exception, later binds should prompt again.
				if (Runtime.InException)
				{
					PromptForStitchParams = true;
				}
			}
		}

		/// <summary>
		/// Used as the ignore prompt for csv loading and shows a warning icon; AskIgnoreAll uses
		/// the default icon.
		/// </summary>
		private static bool AskIgnore(string title, string message)
		{
			return MainForm.AskYesNo(message, title, MessageBoxIcon.Exclamation);
		}

		private static bool AskIgnoreAll(string title, string message)
		{
			return MainForm.AskYesNo(message, title);
		}

		/// <summary>
		/// Supplies stitching overrides for csv loading. While the prompt is off, it reuses the
		/// last overlap and range if the dialog was set to apply to all, or the defaults otherwise,
		/// and returns true without showing anything. Otherwise it shows the dialog: OK stores the
		/// choices as the last values, and apply-to-all turns the prompt off for later loads.
		/// Cancel returns false.
		/// </summary>
		private static bool AskForStitchingOverrides(int pathsPerFrame, ref bool checks, ref int overlapPixels, ref ZTRange range)
		{
			int defaultOverlap = overlapPixels;
			ZTRange defaultRange = range;

			if (!SVInterface.PromptForStitchParams)
			{
				overlapPixels = stitchingDialog != null && stitchingDialog.IsApplyToAll ? SVInterface.LastStitchingOverlap : defaultOverlap;
				range = stitchingDialog != null && stitchingDialog.IsApplyToAll ? SVInterface.LastStitchingRange : defaultRange;
				return true;
			}

			bool stitchingMode = CoreModule.StitchingMode == StitchAlignment.User;
			// The label text for the default behaviour depends on the stitching mode; the first
			// value is kept for any other mode.
			string defaultBehavior = StringUtil.With("Default overlap ({})", defaultOverlap);

			switch (CoreModule.StitchingMode)
			{
				case StitchAlignment.Fixed:
					defaultBehavior = StringUtil.With("Fixed overlap ({})", defaultOverlap);
					break;
				case StitchAlignment.User:
					defaultBehavior = "User input mode";
					break;
				case StitchAlignment.Auto:
					defaultBehavior = "Automatic overlap";	// this might not ever happen
								break;
			}

			if (stitchingDialog == null)
			{
				stitchingDialog = new Stitching.StitchingOptionDialog(
					defaultBehavior, defaultRange,
					defaultOverlap,
					stitchingMode,
					Settings.MultiFrameStitching,
					pathsPerFrame);
			}
			else
			{
				stitchingDialog.ResetStitchingOptionDialog(
					defaultBehavior, defaultRange,
					defaultOverlap,
					stitchingMode,
					Settings.MultiFrameStitching,
					pathsPerFrame);
			}

			// Path verification is offered in every mode except automatic.
			stitchingDialog.VerifyPathsEnabled = (CoreModule.StitchingMode != StitchAlignment.Auto);

			DialogResult result = stitchingDialog.ShowDialog();
			if (result == DialogResult.OK)
			{
				checks = stitchingDialog.VerifyPaths;
				overlapPixels = stitchingDialog.OverlapPixels;
				if (stitchingDialog.ApplyRange != null)
				{
					range = stitchingDialog.ApplyRange;
				}
				SVInterface.LastStitchingOverlap = overlapPixels;
				// A null range is stored as infinite.
				SVInterface.LastStitchingRange = range ?? ZTRange.Infinite;
				SVInterface.OverrideStitchingPrompt = stitchingDialog.IsApplyToAll;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Exposes the stitching mode and the last overlap and range under three keys. The range is
		/// written as text with Format and read back with Parse. Unknown keys read as null and are
		/// ignored on write.
		/// </summary>
		public class StitchingConfigurator : Configurator
		{
			public StitchingConfigurator() : base("Stitching")
			{
			}
			public override string[] Keys
			{
				get { return new string[] { "StitchingMode", "LastStitchingOverlap", "LastStitchingRange" }; }
			}

			public override object this[string key]
			{
				get
				{
					switch (key)
					{
						case "StitchingMode":
							return CoreModule.StitchingMode;
						case "LastStitchingOverlap":
							return SVInterface.LastStitchingOverlap;
						case "LastStitchingRange":
							return SVInterface.LastStitchingRange.Format();
					}

					return null;
				}
				set
				{
					switch (key)
					{
						case "StitchingMode":
							CoreModule.StitchingMode = (StitchAlignment)value;
							break;
						case "LastStitchingOverlap":
							SVInterface.LastStitchingOverlap = (int)value;
							break;
						case "LastStitchingRange":
							SVInterface.LastStitchingRange = ZTRange.Parse(value.ToString());
							break;
					}
				}
			}
		}
		/// <summary>
		/// Creates the configurator once, when the type is first used; the instance is not kept
		/// here.
		/// </summary>
		static SVInterface()
		{
			new StitchingConfigurator();
		}
#endregion

#region Serial Accelerator

		/// <summary>
		/// A 'stitching' folder inside the parent of the frame manager's session folder.
		/// </summary>
		public static string StitchingFolder
		{
			get
			{
				string temp = FileUtil.GetParentDirectory(DravoNia.Imaging.FrameManager.Default.Config.SessionFolder);
				return Path.Combine(temp, "stitching");
			}
		}

		/// <summary>
		/// Deletes the stitching folder and its contents. Returns true when the folder was already
		/// absent; any exception gives false.
		/// </summary>
		public static bool TryCleanupAccel()
		{
			try
			{
				DirectoryInfo di = new DirectoryInfo(StitchingFolder);
				if (!di.Exists)
				{
					return true;
				}
				di.Delete(true);
				return !di.Exists;
			}
			catch
			{
			}

			return false;
		}

		/// <summary>
		/// Total size in bytes of every file under the stitching folder, or 0 when the folder does
		/// not exist.
		/// </summary>
		public static long GetStitchingFolderBytes()
		{
			string folderPath = StitchingFolder;
			if (!Directory.Exists(folderPath))
			{
				return 0;
			}

			return Directory.EnumerateFiles(folderPath, "*", SearchOption.AllDirectories).Select(path => new FileInfo(path).Length).Sum();
		}

		/// <summary>
		/// True when the drive holding the stitching folder has more than 5e9 bytes free; errors
		/// give false.
		/// </summary>
		private static bool CheckDiskAvail()
		{
			try
			{
				var driveInfo = new DriveInfo((new DirectoryInfo(StitchingFolder)).Root.Name);
				if (driveInfo.TotalFreeSpace > 5e9)
				{
					return true;
				}
			}
			catch
			{
			}
			Msg.Debug("CheckDiskAvail: false");
			return false;
		}

		private static ConcurrentQueue<FieldList> accelQueue = new ConcurrentQueue<FieldList>();

		/// <summary>
		/// Points every stitching reader of every channel at a per-field subfolder of the stitching
		/// folder, so field 2 uses '&lt;subfolder&gt;/2', then renders in the background. The
		/// subfolder name comes from the load path, or from the list's first load path when none is
		/// given. Errors are logged at debug level only.
		/// </summary>
		private static void StartAccel(FieldList flist, string path)
		{
			try
			{
				if (string.IsNullOrWhiteSpace(path))
				{
					path = flist.LoadPaths.First();
				}
				if (string.IsNullOrWhiteSpace(path))
				{
					Msg.Note("Unable to autosave: missing path information");
					return;
				}

				string subFolder = FileUtil.ConvertPathToFileName(path, StitchingFolder.Length, "_", "_", "_");
				string outputFolder = Path.Combine(StitchingFolder, subFolder);
				if (!Directory.Exists(outputFolder))
				{
					Directory.CreateDirectory(outputFolder);
				}
				for (int i = 0; i < flist.Fields.Count; i++)
				{
					for (int j = 0; j < flist.Fields[i].Channels.Count; j++)
					{
						Image image = (Image)flist.Fields[i].Channels[j];

						StitchingReader sreader = image.TransientTags["stitching reader"] as StitchingReader;

						if (sreader != null)
						{
							// Both the reader kept in the transient tags and the frame set's
							// reader get the same base path.
							sreader.AccelPathBase = Path.Combine(outputFolder, i.ToString());
						}
						sreader = image.FrameSet.Reader as StitchingReader;
						if (sreader != null)
						{
							sreader.AccelPathBase = Path.Combine(outputFolder, i.ToString());
						}
					}
				}

				// Accelerate runs on a thread-pool task that is not awaited; its own try block
				// logs any failure.
				Task.Factory.StartNew(() => { Accelerate(flist); });
			}
			catch (Exception e)
			{
				Msg.Debug(e);
			}
		}

		/// <summary>
		/// The first pass renders only the first index, through each frame set's reader. The second
		/// pass renders every frame, through the reader in the image's transient tags.
		/// </summary>
		public static void Accelerate(FieldList flist)
		{
			try
			{
				// This will be slow if it is randomized by layer.  Sequence it
				// by fov first, then make a second pass by layer.
				for (int f = 0; f < flist.Fields.Count; f++)
				{
					bool pendingOnly = true;
					Accelerate(flist.Fields[f], ZTRange.FirstIndex, pendingOnly);
				}

				for (int fld = 0; fld < flist.Fields.Count; fld++)
				{
					bool pendingOnly = false;
					Accelerate(flist.Fields[fld], ZTRange.Infinite, pendingOnly);
				}
			}
			catch (Exception e)
			{
				Msg.Debug(e);
			}
		}

		private static void Accelerate(Field fov, ZTRange zt, bool pendingOnly)
		{
			for (int j = 0; j < fov.Channels.Count; j++)
			{
				Accelerate((Image)fov.Channels[j], j, zt, pendingOnly);
			}
		}

		/// <summary>
		/// pendingOnly picks the frame set's reader, otherwise the one kept in the transient tags;
		/// the range is clipped to the image.
		/// </summary>
		private static void Accelerate(Image image, int layer, ZTRange zt, bool pendingOnly)
		{
			StitchingReader sreader = null;
			if (pendingOnly)
			{
				sreader = image.FrameSet.Reader as StitchingReader;
			}
			else
			{
				sreader = image.TransientTags["stitching reader"] as StitchingReader;
			}

			if (sreader != null)
			{
				Accelerate(sreader, layer, zt.GetIntersection(image));
			}
		}

		/// <summary>
		/// Pre-renders each non-missing frame of an 8-bit layer to its stitching path. A frame is
		/// skipped when its file or its '~' temp file exists, or when free space is 5e9 bytes or
		/// less. Rendering goes to path + '~' and the file is then renamed, so the final name never
		/// holds a partial file.
		/// </summary>
		private static void Accelerate(StitchingReader reader, int layer, ZTRange zt)
		{
			if (reader.Info.Precision != 8)
			{
				return;
			}

			for (int tf = zt.T.Min; tf <= zt.T.Max; tf += zt.T.Interval)
			{
				for (int zi = zt.Z.Min; zi <= zt.Z.Max; zi += zt.Z.Interval)
				{
					if (reader.StitchInfo.IsMissing(zi, tf, layer))
					{
						continue;
					}
					string path = reader.GetStitchingPath(zi, tf, layer);
					string tempFile = path + "~";
					if (!File.Exists(path) && !File.Exists(tempFile) && FileUtil.TryGetDiskAvail(StitchingFolder, true) > 5e9)
					{
						Stitch(reader.StitchInfo, layer, ZTRange.GetPointRange(zi, tf), tempFile);
						var temp = new FileInfo(tempFile);
						temp.MoveTo(path);
					}
				}
			}
		}

		/// <summary>
		/// Writes raw 8-bit frames back to back, Width × Height bytes each, and places every tile
		/// of the grid at its offset row by row. Example: a 2048 × 2048 frame takes 4,194,304
		/// bytes, so the second non-missing frame starts at that byte. At the end the file length
		/// is set to exactly the bytes of the frames written.
		/// </summary>
		public static void Stitch(IStitchInfo stitchInfo, int layer, ZTRange zt, string path)
		{
			using (FileStream fos = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None))
			{
				byte[] srcBuf = null;
				long offsetFrame = 0;
				for (int tf = zt.T.Min; tf <= zt.T.Max; tf += zt.T.Interval)
				{
					for (int zi = zt.Z.Min; zi <= zt.Z.Max; zi += zt.Z.Interval)
					{
						if (stitchInfo.IsMissing(zi, tf, layer))
						{
							continue;
						}

						for (int r = 0; r < stitchInfo.NumRows; r++)
						{
							for (int c = 0; c < stitchInfo.NumCols; c++)
							{
								string srcFile = StitchingReader.GetPathFull(stitchInfo, zi, tf, layer, c, r, false);
								if (srcFile != null)
								{
									Point l = stitchInfo.GetOffset(zi, tf, layer, c, r);
									Rectangle roi;
									long offsetIPS4;
									if (LoadShot(srcFile, l.X, l.Y, stitchInfo.Width, stitchInfo.Height, out roi, out offsetIPS4, ref srcBuf))
									{
										// Each ROI row is written at its destination, and the
										// offset then moves down one full frame row.
										offsetIPS4 += offsetFrame;
										for (int rr = 0; rr < roi.Height; rr++)
										{
											fos.Position = offsetIPS4;
											fos.Write(srcBuf, rr * roi.Width, roi.Width);
											offsetIPS4 += stitchInfo.Width;
										}
									}
								}
							}
						}

						offsetFrame += stitchInfo.Width * stitchInfo.Height;
					}
				}
				if (fos.Length != offsetFrame)
				{
					fos.SetLength(offsetFrame);
				}
			}
		}

		/// <summary>
		/// Decodes the first frame of an image file and clips it against the destination frame;
		/// GetClip may adjust roi, dstX and dstY through its ref arguments. The pixels are copied
		/// into buf, which grows when needed. Returns false when nothing overlaps. offset is the
		/// destination byte index dstY × dstW + dstX, e.g. 3 × 1000 + 20 = 3020.
		/// </summary>
		private static bool LoadShot(string path, int dstX, int dstY, int dstW, int dstH, out Rectangle roi, out long offset, ref byte[] buf)
		{
			offset = -1L;

			using (FileStream fis = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				WindowsMediaDecoder temp = WindowsMediaDecoder.Create(fis, System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreColorProfile, System.Windows.Media.Imaging.BitmapCacheOption.None);
				var frame = temp.Frames[0];
				roi = new Rectangle(0, 0, frame.PixelWidth, frame.PixelHeight);
				if (!ImageUtil.GetClip(ref roi, roi.Width, roi.Height, ref dstX, ref dstY, dstW, dstH))
				{
					return false;
				}

				int srcBytesPerPixel = frame.Format.BitsPerPixel / 8;
				int bufLen = frame.PixelWidth * frame.PixelHeight * srcBytesPerPixel;
				if (buf == null || buf.Length < bufLen)
				{
					buf = new byte[bufLen];
				}
				bufLen = roi.Width * srcBytesPerPixel;
				var rgn = new System.Windows.Int32Rect(roi.X, roi.Y, roi.Width, roi.Height);
				frame.CopyPixels(rgn, buf, bufLen, 0);
				// Multi-byte pixels are narrowed in place to their first byte, so rows hold one
				// byte per pixel. Example: with 2 bytes per pixel, bytes 0, 2, 4 and so on move to
				// 0, 1, 2.
				if (srcBytesPerPixel != 1)
				{
					for (int a = 0, b = 0; a < bufLen * roi.Height; a += srcBytesPerPixel, b++)
					{
						buf[b] = buf[a];
					}
				}
			}

			offset = dstY * dstW + dstX;
			return true;
		}

#endregion
	}
}
