/*
 * Applies a sequence of recipe steps to a field list and caches the state after each step, so a
 * later request can resume from the furthest cached state. Slot 0 holds the original image and an
 * empty variable store, and slot k+1 holds the fields and variables after step k; this is why
 * recipe indices are shifted by one throughout. ApplyRecipe runs the loop on the calling thread.
 * ApplyRecipeAsync runs the same loop on a BackgroundWorker, through DoWork, ProgressChanged and
 * RunWorkerCompleted. Both report through the finished callback. applyingIndex carries the target
 * step across the async handlers and is reset to -1 afterwards.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using DravoNia.Utility;
using DravoNia.Utility.Job;
using DravoNia.Imaging;

using ValbeVio.Presentation.Support;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Presentation.ViewModels;

using DravoNia.Recipe;
using System.Windows;

using ValbeVio.MainGUI.Interfaces;

using LOG = DravoNia.Utility.LogMessenger;


namespace ValbeVio.MainGUI.Utility
{
    public partial class RecipeApplicationCache
    {
        private const string PROGRESS_HEADER = "Applying Recipes";

        // Image local data
        private IFieldListCache imageCache;
        private StateCache<RecipeVariableStore> variableCache;
        private IRecipeViewModel[] recipes;

        // Recipe application variables
        private BackgroundWorker backgroundApplier;
        private RecipeApplyCommand applyCommand;
        private ProgressJobController mainJobController;

        // Response to events
        private Action<ApplicationCacheFinishedArgs> finished;
        private Action<float> progressUpdated;
        private Action<FieldList> sanitizeFirst;
        /// <summary>
        /// Last step index of the current run, or -1 once a run has finished.
        /// </summary>
        private int applyingIndex;

        /// <summary>
        /// The callbacks are kept for later use: sanitizeFirstClone runs on the clone of the
        /// original before step 0, progressUpdated receives percentages, and finished receives each
        /// run's outcome.
        /// </summary>
        public RecipeApplicationCache(IFieldListCache cache, RecipeApplyCommand recipeApplyCommand, Action<ApplicationCacheFinishedArgs> finished, Action<float> progressUpdated, Action<FieldList> sanitizeFirstClone)
        {
            imageCache = cache;
            this.applyCommand = recipeApplyCommand;
            this.sanitizeFirst = sanitizeFirstClone;
            this.finished = finished;
            this.progressUpdated = progressUpdated;

            // The variable cache gets a function that builds a new store from an existing one and
            // a release action that does nothing. Slot 0 is seeded with an empty store so that
            // step 0 has variables to read.
            variableCache = new StateCache<RecipeVariableStore>(
                store => new RecipeVariableStore(store),
                store => { });
            variableCache.Write(new RecipeVariableStore(), 0);

            backgroundApplier = new BackgroundWorker();
            backgroundApplier.WorkerReportsProgress = true;
            backgroundApplier.WorkerSupportsCancellation = true;
            backgroundApplier.DoWork += DoWork;
            backgroundApplier.ProgressChanged += ProgressChanged;
            backgroundApplier.RunWorkerCompleted += RunWorkerCompleted;
        }

        /// <summary>
        /// If slot applyIndex+1 is already cached, it is returned at once as uncancelled. Otherwise
        /// the run starts from the lower of CurrentState and applyIndex. For example, CurrentState
        /// 2 and applyIndex 4 read slot 2 and run steps 2, 3 and 4, so numSteps is 3.
        /// </summary>
        public void ApplyRecipe(int applyIndex)
        {
            // Step 0: immediate
            if (applyIndex + 1 <= imageCache.CurrentState)
            {
                finished(new ApplicationCacheFinishedArgs(imageCache.GetFieldList(applyIndex + 1), Steps[applyIndex], false));
                return;
            }

            // Set up normal step
            mainJobController = new ProgressJobController();
            applyingIndex = applyIndex;

            // Pick State To Start From
            int nextRecipe = Math.Min(imageCache.CurrentState, applyingIndex);
            FieldList workingList = imageCache.GetFieldListClone(nextRecipe);
            RecipeVariableStore variables = variableCache.Read(nextRecipe);
            bool wasCancelled = false;
            // Sanitizing happens only when starting from the original image, and it is applied to
            // the clone.
            if (nextRecipe == 0) sanitizeFirst(workingList);

            int numSteps = applyingIndex - nextRecipe + 1;


            // Start main controller.
            GlobalOperations.CreateAndLinkProgressDialog(mainJobController, workingList.Fields.Count, numSteps, PROGRESS_HEADER);
            using (mainJobController.StartJob(1, "Applying recipes"))
            {
                using (var cf = mainJobController.StartNestedJob(numSteps, "Processing"))
                {
                    // processStep caches each step's result before the abort flag is checked, so a
                    // cancelled run keeps the steps it has already finished.
                    while (nextRecipe <= applyingIndex)
                    {
                        try
                        {
                            var recipe = Steps[nextRecipe].RecipeModel;
                            processStep(nextRecipe, workingList, variables, recipe, mainJobController);

                            nextRecipe++;
                            cf.Advance();

                            if (mainJobController.IsAbortFlag())
                            {
                                wasCancelled = true;
                                break;
                            }
                        }
                        catch (AbortException)
                        {
                            wasCancelled = true;
                            break;
                        }
                    }
                }
            }
            // The working clone is handed back to the image cache after the loop, whether or not
            // the run was cancelled.
            imageCache.CleanUpClone(workingList);

            // finalIndex is CurrentState capped at applyingIndex+1. For example, CurrentState 3
            // and applyingIndex 4 give slot 3 and report Steps[2]; a finalIndex of 0 reports no
            // step.
            int finalIndex = Math.Min(imageCache.CurrentState, applyingIndex + 1);
            finished(new ApplicationCacheFinishedArgs(imageCache.GetFieldList(finalIndex), finalIndex > 0 ? Steps[finalIndex - 1] : null, wasCancelled));

            applyingIndex = -1;
        }

        /// <summary>
        /// Does the work associated with apply recipes
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            // Pick State To Start From
            int nextRecipe = Math.Min(imageCache.CurrentState, applyingIndex);
            // Runs on the worker thread with the same starting rule as ApplyRecipe. It relies on
            // ApplyRecipeAsync having already created mainJobController and the progress dialog.
            FieldList workingList = imageCache.GetFieldListClone(nextRecipe);
            RecipeVariableStore variables = variableCache.Read(nextRecipe);

            // Sanitize first image if nesesary
            if (nextRecipe == 0) sanitizeFirst(workingList);

            // Calculate base ticks
            int numSteps = applyingIndex - nextRecipe + 1;
            // Progress is split evenly between steps; with 3 steps the reports are about 33, 66
            // and 100, because the int cast truncates.
            float tick = 1.0f / (float)(numSteps);
            float progress = 0.0f;


            // Start main controller.
            using (mainJobController.StartJob(1, "Applying recipes"))
            {
                using (var cf = mainJobController.StartNestedJob(numSteps, "Processing"))
                {
                    while (nextRecipe <= applyingIndex)
                    {
                        try
                        {
                            var recipe = Steps[nextRecipe].RecipeModel;
                            processStep(nextRecipe, workingList, variables, recipe, mainJobController);

                            nextRecipe++;
                            progress += tick;

                            backgroundApplier.ReportProgress((int)(progress * 100));

                            if (mainJobController.IsAbortFlag())
                            {
                                // Setting e.Cancel makes RunWorkerCompleted see Cancelled. In this
                                // path cf.Advance is skipped for the step that triggered the
                                // abort.
                                e.Cancel = true;
                                break;
                            }

                            cf.Advance();
                        }
                        catch (AbortException)
                        {
                            e.Cancel = true;
                            break;
                        }
                    }
                }
            }
            imageCache.CleanUpClone(workingList);
        }

        /// <summary>
        /// When the target is already cached, this reports 100 and finishes at once. Otherwise it
        /// stores the target, reports 0, and builds the controller and dialog for DoWork. The
        /// dialog counts applyIndex - CurrentState + 1 steps, for example 3 for CurrentState 2 and
        /// applyIndex 4. RunWorkerAsync throws InvalidOperationException if the worker is still
        /// busy.
        /// </summary>
        public void ApplyRecipeAsync(int applyIndex)
        {
            // Step 0: Easy case
            if (applyIndex + 1 <= imageCache.CurrentState)
            {
                progressUpdated(100);
                finished(new ApplicationCacheFinishedArgs(imageCache.GetFieldList(applyIndex + 1), Steps[applyIndex], false));
                return;
            }

            applyingIndex = applyIndex;
            progressUpdated(0);

            mainJobController = new ProgressJobController();
            var toApply = (applyIndex - imageCache.CurrentState) + 1;
            GlobalOperations.CreateAndLinkProgressDialog(mainJobController, OriginalImage.Fields.Count, toApply, PROGRESS_HEADER);
            backgroundApplier.RunWorkerAsync();
        }

        /// <summary>
        /// Recipe index k maps to slot k+1, so -1 returns the original image.
        /// </summary>
        public FieldList GetApplicationState(int recipeIndex)
        {
            return imageCache.GetFieldList(recipeIndex + 1);
        }

        public RecipeVariableStore GetVariableStore(int recipeIndex)
        {
            return variableCache.Read(recipeIndex + 1);
        }

        /// <summary>
        /// Only clones from the single-argument GetApplicationStateClone are tracked here for
        /// ClearClones; the z, t, m overload is not tracked.
        /// </summary>
        List<FieldList> freeClones = new List<FieldList>();

        public FieldList GetApplicationStateClone(int recipeIndex)
        {
            FieldList clone = imageCache.GetFieldListClone(recipeIndex + 1);
            freeClones.Add(clone);
            return clone;
        }

        public void ClearClones()
        {
            foreach (FieldList clone in freeClones)
                imageCache.CleanUpClone(clone);
            freeClones.Clear();
        }

        public FieldList GetApplicationStateClone(int recipeIndex, int z, int t, int m)
        {
            return imageCache.GetFieldListClone(recipeIndex + 1, z, t, m);
        }

        /// <summary>
        /// Marks each applied step from recipeIndex onward as Dirty, then clears both caches from
        /// slot recipeIndex+1.
        /// </summary>
        public void ClearApplication(int recipeIndex)
        {
            for (int k = recipeIndex; k < Steps.Length; k++)
            {
                if (Steps[k].AppliedState == RecipeApplyViewState.Applied)
                {
                    Steps[k].AppliedState = RecipeApplyViewState.Dirty;
                }
            }
            imageCache.ClearCache(recipeIndex + 1);
            variableCache.Clear(recipeIndex + 1);
        }

        /// <summary>
        /// Both caches are emptied, so slot 0 is reseeded with an empty store, as in the
        /// constructor.
        /// </summary>
        public void Clear()
        {
            imageCache.ClearCache();
            variableCache.Clear();
            variableCache.Write(new RecipeVariableStore(), 0);
        }



        /// <summary>
        /// The apply-range tag is removed first, including from a SwitchableRecipe's selected
        /// recipe, so a range left on the step does not limit the full apply. The variable store is
        /// attached only while the step runs.
        /// </summary>
        void processStep(int nextRecipe, FieldList list, RecipeVariableStore variables, IRecipe step, IJobController controller)
        {
            // to handle apply range correctly
            step.Tags.Remove("Recipe Apply Range");
            var muti_step = step as SwitchableRecipe;
            if (muti_step != null && muti_step.SelectedRecipe != null)
                muti_step.SelectedRecipe.Tags.Remove("Recipe Apply Range");

            addVariableTable(variables, step);
            using (controller.StartJob(1, step.Name))
            {
                applyCommand(step, list.Fields.ToArray(), null);

                // Caching sits inside the job scope. If applyCommand throws, this slot is not
                // written and the step is not marked Applied.
                imageCache.CacheFieldList(list, nextRecipe + 1);
                variableCache.Write(variables, nextRecipe + 1);
            }
            addVariableTable(null, step);
            Steps[nextRecipe].AppliedState = RecipeApplyViewState.Applied;
        }

        /// <summary>Gives the step (each leaf of a collection) the variable store; null takes it back.</summary>
        static void addVariableTable(RecipeVariableStore variables, IRecipe step)
        {
            var collection = step as IRecipeCollection;
            if (collection != null)
                collection.PropagateVariableStore(variables);
            else if (step is RecipeBase)
                ((RecipeBase)step).TransientVariableStore = variables;
        }



        void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressUpdated(e.ProgressPercentage);
        }

        void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The same rule as the synchronous path applies, but Result is null when the run was
            // cancelled or failed.
            int finalIndex = Math.Min(imageCache.CurrentState, applyingIndex + 1);
            // An exception thrown in DoWork shows up here only as Error, and it is reported the
            // same way as a cancel, with a null Result.
            bool stopped = e.Cancelled || e.Error != null;
            finished(new ApplicationCacheFinishedArgs(
                stopped ? null : imageCache.GetFieldList(finalIndex),
                finalIndex > 0 ? Steps[finalIndex - 1] : null,
                stopped));
            applyingIndex = -1;
        }



        public bool HasCachedApplications
        {
            // True once any step result is cached beyond the original image.
            get { return imageCache.CurrentState > 0; }
        }

        public bool HasCache
        {
            get { return imageCache.CurrentState >= 0; }
        }

        /// <summary>
        /// Only a different array reference clears the cache, and it clears from slot 1, which
        /// keeps the original image.
        /// </summary>
        public IRecipeViewModel[] Steps
        {
            get { return recipes; }
            set
            {
                if (recipes != value)
                {
                    recipes = value;
                    imageCache.ClearCache(1);
                }
            }
        }

        public FieldList OriginalImage
        {
            get { return imageCache.GetFieldList(0); }
            set
            {
                // refresh cache
                imageCache.ClearCache();
                // The whole image cache is cleared before the new original is stored in slot 0.
                imageCache.CacheFieldList(value, 0);
            }
        }

        public int HighestApplication
        {
            // Index of the last step with a cached result; -1 when only the original is cached.
            get { return imageCache.CurrentState - 1; }
        }

    }

    /// <summary>
    /// Result is null after an async run that was cancelled or failed; AppliedRecipe is null when
    /// no step was reached.
    /// </summary>
    public class ApplicationCacheFinishedArgs
    {
        public ApplicationCacheFinishedArgs(FieldList result, IRecipeViewModel appliedRecipe, bool wasCancelled)
        {
            Result = result;
            AppliedRecipe = appliedRecipe;
            WasCancelled = wasCancelled;
        }

        /// <summary>
        /// Contains the state of the fields after application
        /// </summary>
        public FieldList Result { get; private set; }
        /// <summary>
        /// Contains the last recipe applied
        /// </summary>
        public IRecipeViewModel AppliedRecipe { get; private set; }
        /// <summary>
        /// Was the application process aborted before finishing?
        /// </summary>
        public bool WasCancelled { get; private set; }
    }
}
