/*
 * Runs a step-by-step recipe wizard over an image set. The top-level recipes of the assigned
 * collection become Steps, and each one is hooked so that an edit to a cache-dependent property
 * starts a delayed preview, while only one step at a time is selected or shows help. A
 * RecipeApplicationCache holds the original image and the result of each step index. Applying a
 * step runs asynchronously through that cache, and the result returns in HandleAsyncApplyFinished,
 * which swaps the displayed field list and marks steps as applied. Previews go through a
 * DispatcherTimer and an ImagePreviewer that start from the highest cached state not later than
 * the edited step. ImageView and Recipe must be set before applying, running or previewing,
 * because those paths read them without null checks.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

using GalaSoft.MvvmLight.CommandWpf;

using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Utility;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Presentation.Support;
using ValbeVio.Presentation.ViewModels;

using DravoNia.Imaging;
using DravoNia.Imaging.Tools;
using DravoNia.Mining.Mine;
using DravoNia.Mining.Mine.DataSet;
using DravoNia.Mining.Model.Vocs;
using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Recipe.Models;
using DravoNia.Recipe.Steps;
using DravoNia.Utility;
using Action = System.Action;

#endregion

namespace ValbeVio.MainGUI.ViewModels
{
    public class RecipeWizardViewModel : ViewModelBase
    {
        #region Constants and Fields

        private const long MAX_MEMORY_USAGE = 209715200L;

        /// <summary>
        /// Property name raised by CurrentStepName, exposed so listeners can match it without a
        /// literal.
        /// </summary>
        public const string CurrentStepNameKey = "CurrentStepName";

        /// <summary>
        /// Debounce interval for edits: each edit stops and restarts the timer, so a preview starts
        /// only after this long without further edits. Frame changes use a shorter 50 ms delay
        /// instead.
        /// </summary>
        private static readonly TimeSpan PREVIEW_DELAY = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// Shared static message instances. UpdateImageSize adds them to messages, so every wizard
        /// instance reuses the same objects.
        /// </summary>
        private static readonly MessageViewModel PREVIEW_DISABLED_WARNING =
            new MessageViewModel(
                "Your image set is not avialable for previewing.",
                WarningLevel.LowPriority);
        private static readonly MessageViewModel RUN_DISABLED_WARNING =
            new MessageViewModel(
                "Your image set is not avialable to run recipes on.",
                WarningLevel.LowPriority);

        /// <summary>
        /// Collection whose top-level recipes become Steps. Its PropertyChanged is subscribed only
        /// while it is assigned.
        /// </summary>
        private IRecipeCollectionViewModel recipe;

        /// <summary>
        ///     Defines the apply method for all the child recipes
        /// </summary>
        private readonly RecipeApplyCommand applyCommand;
        /// <summary>
        /// Supplied by the constructor and called by RunAll with the collection model, the chosen
        /// fields, the range and the selected channel index.
        /// </summary>
        private readonly RecipeRunAllCommand runAllCommand;

        /// <summary>
        /// Displayed field list. Its ViewFrameChanged is subscribed only while it is assigned, and
        /// its List is replaced by each successful application result.
        /// </summary>
        private IFieldListViewModel imageView;

        private string status;

        private string currentStepName;

        private bool isAnyExpanded = false;

        /// <summary>
        /// Generates previews off the current step state. It reports back through
        /// HandlePreviewGenerated, both on completion and on cancellation.
        /// </summary>
        private ImagePreviewer previewer;

        /// <summary>
        /// Step index recorded by setOffPreviewTimer and read when the timer fires. A later edit
        /// overwrites it, so only the most recent edit is previewed.
        /// </summary>
        private int previewRecipeIndex;

        private bool isAnnotationReadonly = true; // defaults to readonly

        /// <summary>
        /// True from the moment a preview timer starts until the preview is displayed or
        /// CancelPendingOps runs. While it is true, every step has CanApply turned off.
        /// </summary>
        private bool isGeneratingPreview;

        private ObservableCollection<IRecipeViewModel> steps;

        private IRecipeViewModel displayedHelpRecipe;

        /// <summary>
        /// Single source handed to the collection and to every hooked step as TargetImage. The
        /// ImageView setter copies the new view's List into it.
        /// </summary>
        private IFieldListSource recipeViewModelImageSource;

        /// <summary>
        /// Index into Channels. When the field has more than one channel, index 0 is the combined
        /// entry; otherwise it is the only channel.
        /// </summary>
        private int selectedChannelIndex;

        /// <summary>
        /// A dispatcher timer used to limit the rate at which previews are generated, so that the 
        /// preview doesn't start generating faster than it can finish.
        /// </summary>
        private DispatcherTimer previewDelayTimer = new DispatcherTimer();

        /// <summary>
        /// Starts at 100, the same value written when an asynchronous application finishes
        /// successfully.
        /// </summary>
        private float applyProgress = 100f;

        /// <summary>
        /// Keeps track of whether the preview should be regenerated; if we are currently editing a recipe
        /// we need to freeze the preview and wait until we are done editing
        /// </summary>
        private bool isPreviewUnblocked = true;

        /// <summary>
        /// Contains any messages for exceptional conditions during wiazrd functioning
        /// (eg thumbnail cannot be created because images are too close in 
        /// in size to created a detectable difference)
        /// </summary>
        private ObservableCollection<MessageViewModel> messages;
        /// <summary>
        /// Read-only wrapper over messages, so views see the entries UpdateImageSize adds but
        /// cannot change the collection.
        /// </summary>
        private ReadOnlyObservableCollection<MessageViewModel> readonlyMessages;

        /// <summary>
        ///  Caches previously applied intermediate images of the application
        /// </summary>
        private RecipeApplicationCache applicationCache;

        /// <summary>
        ///  Selectable channels valid for the current image
        /// </summary>
        private ObservableCollection<ChannelDataItem> channels = new ObservableCollection<ChannelDataItem>();

        /// <summary>
        /// Set by ApplyAll. It is called and cleared after the next successful asynchronous
        /// application; a cancelled application leaves it in place.
        /// </summary>
        private Action applyAllCallback;

        /// <summary>
        /// Cleared together with isRunEnabled when an image view with no fields is assigned, and
        /// set back by UpdateImageSize.
        /// </summary>
        private bool isPreviewEnabled = true;

        private bool isRunEnabled = true;

        /// <summary>
        /// Every preview field list handed back by the previewer, kept so ResetState can remove
        /// them from ObjectManager.
        /// </summary>
        private List<FieldList> fieldListPreviews = new List<FieldList>();

        #endregion

        #region Constructors

        /// <summary>
        /// Wires the cache, the previewer and the timer together around one apply delegate, so
        /// previews and cached applications run recipes the same way. Steps is created before
        /// applicationCache.Steps is read from it.
        /// </summary>
        public RecipeWizardViewModel(RecipeRunAllCommand runAllCommand)
        {
            this.runAllCommand = runAllCommand;

            // Applies through SVModule with a DummyJobController and a new CancelEventArgs.
            // Applications made through this delegate therefore carry no external job control.
            applyCommand = (recipe, fields, applyRange) => SVModule.ApplyByOwner(recipe, fields, applyRange, false, new DummyJobController(), new CancelEventArgs());

            FieldCache cache = new FieldCache(
                    GlobalOperations.CloneHiddenList,
                    GlobalOperations.ClearHiddenList);

            // Cleanup passed to the application cache. It forces field list 0 of the cache to be
            // computed before it deletes every feature of the given list over the infinite range.
            Action<FieldList> cleanUpPreview = vm => {
                // Make sure the cache is at least calculated
                cache.GetFieldList(0);
                FieldManagement.DeleteFeaturesInRange(vm.Fields, ZTRange.Infinite, true, true, true, true, true);
            };

            // The cache reports completion to HandleAsyncApplyFinished and progress to
            // HandleApplicationProgressChanged.
            applicationCache = new RecipeApplicationCache(
                cache, applyCommand, HandleAsyncApplyFinished, HandleApplicationProgressChanged, cleanUpPreview);

            recipeViewModelImageSource = new FieldListSource();

            Steps = new ObservableCollection<IRecipeViewModel>();
            // The cache receives an array snapshot rather than the collection, so it must be
            // reassigned whenever Steps is replaced, as the Recipe setter does.
            applicationCache.Steps = Steps.ToArray();
            messages = new ObservableCollection<MessageViewModel>();
            readonlyMessages = new ReadOnlyObservableCollection<MessageViewModel>(messages);

            // Handlers are stored once and reused for every subscribe and unsubscribe in
            // MonitorFields and UnMonitorFields.
            fieldChanged = fieldPropertyChanged;
            imageChanged = imagePropertyChanged;

            // The previewer shares applyCommand with the cache, so a preview runs recipes exactly
            // as an application does.
            previewer = new ImagePreviewer(applyCommand, HandlePreviewGenerated);

            previewDelayTimer.Interval = PREVIEW_DELAY;
            previewDelayTimer.Tick += previewDelay_Tick;
        }

        /// <summary>
        /// Builds the step list from the collection's top-level recipes. Each recipe has SaveState
        /// called before it is hooked. A null collection gives an empty list, so Steps is never
        /// null after the Recipe setter runs.
        /// </summary>
        private ObservableCollection<IRecipeViewModel> initSteps(IRecipeCollectionViewModel collection)
        {
            int stepIndex = 0;
            ObservableCollection<IRecipeViewModel> initialSteps = new ObservableCollection<IRecipeViewModel>();

            if (collection == null)
            {
                return initialSteps;
            }

            // Hook up to sub-recipes
            foreach (IRecipeViewModel subRecipe in collection.TopLevelRecipes)
            {
                subRecipe.SaveState();
                hookRecipe(subRecipe);

                initialSteps.Add(subRecipe);

                stepIndex++;
            }

            return initialSteps;
        }

        /// <summary>
        /// Detaches the wizard from each step so replaced steps stop raising preview or selection
        /// changes here.
        /// </summary>
        private void unloadSteps(IEnumerable<IRecipeViewModel> unloadingSteps)
        {
            foreach (IRecipeViewModel step in unloadingSteps)
            {
                unhookRecipe(step);
            }
        }

        #endregion

        #region Properties

        public IRecipeCollectionViewModel Recipe
        {
            get { return recipe; }

            // Order matters here: cancel pending preview work, detach the old collection, rebuild
            // and hook steps, resync the cache's steps, attach the new collection, restore the
            // original image and reset applied states. Assigning the same value does nothing.
            set
            {
                if (this.recipe != value)
                {
                    CancelPendingOps();

                    if (this.recipe != null)
                    {
                        this.recipe.PropertyChanged -= HandleRecipePropertyChanged;
                        // Drops the old collection's links to this wizard's image source and
                        // binding table.
                        this.recipe.TargetImage = null;
                        this.recipe.BindingTable = null;
                    }

                    recipe = value;
                    OnPropertyChanged("Recipe");

                    Status = string.Empty;
                    CurrentStepName = string.Empty;

                    // Unload sub-recipes
                    if (steps != null)
                    {
                        // Old steps are unhooked before Steps is replaced, so they no longer raise
                        // events here.
                        unloadSteps(steps);
                    }
                    Steps = initSteps(recipe);

                    applicationCache.Steps = Steps.ToArray();

                    // Unset display help for steps
                    if (DisplayedHelpRecipe != null)
                    {
                        DisplayedHelpRecipe.IsDisplayingHelp = false;
                    }

                    if (this.recipe != null)
                    {
                        this.recipe.PropertyChanged += HandleRecipePropertyChanged;
                        this.recipe.TargetImage = recipeViewModelImageSource;
                        this.recipe.IsViewExpanded = true;
                    }

                    if (imageView != null)
                    {
                        // If the cache holds an original image and the view shows something else,
                        // such as an applied result, the view is put back on the original.
                        if ((applicationCache.OriginalImage != null) && (ImageView.List != applicationCache.OriginalImage))
                        {
                            ImageView.List = applicationCache.OriginalImage;
                        }

                        // Redisplays images only when a preview is showing, replacing the preview.
                        if (ImageView.IsShowingPreview)
                        {
                            ImageView.DisplayImages();
                        }
                    }

                    // All steps of the new collection start with no applied state.
                    resetAppliedStatus();
                }
            }
        }

        public ObservableCollection<IRecipeViewModel> Steps
        {
            get { return steps; }

            private set
            {
                if (this.steps != value)
                {
                    steps = value;
                    OnPropertyChanged("Steps");
                }
            }
        }

        public IFieldListViewModel ImageView
        {
            get { return imageView; }

            set
            {
                // Assigning a new view cancels preview work, subscribes to frame changes and
                // clears the cache, so the next ensureFirstImageCached captures the new list as
                // the original. Setting null only detaches and resets applied states.
                if (imageView != value)
                {
                    if (imageView != null)
                    {
                        imageView.ViewFrameChanged -= HandleViewFrameChanged;
                    }

                    imageView = value;

                    // Reset the cached state of the wizard
                    if (imageView != null)
                    {
                        CancelPendingOps();

                        imageView.ViewFrameChanged += HandleViewFrameChanged;
                        applicationCache.Clear();

                        // Stop generation of previews on the old data until image is loaded in to control.
                        bool wasUnblocked = isPreviewUnblocked;
                        isPreviewUnblocked = false;
                        recipeViewModelImageSource.List = imageView.List;
                        isPreviewUnblocked = wasUnblocked;

                        // Channels come from the first field only, and index 0 is selected. A view
                        // with no fields disables both preview and run.
                        if (imageView.Fields.Length > 0)
                        {
                            // In the case of a vector image set, consider all channels
                            Channels = getChannels(imageView.Fields[0].Field);
                            SelectedChannelIndex = 0;

                            UpdateImageSize(imageView.List);
                        }
                        else
                        {
                            IsPreviewEnabled = false;
                            IsRunEnabled = false;
                        }
                    }

                    resetAppliedStatus();

                    OnPropertyChanged("ImageView");
                }
            }
        }

        public string Status
        {
            get
            {
                return status;
            }
            set
            {
                if (this.status != value)
                {
                    this.status = value;
                    OnPropertyChanged("Status");
                }
            }
        }

        public string CurrentStepName
        {
            get
            {
                return currentStepName;
            }
            set
            {
                if (this.currentStepName != value)
                {
                    this.currentStepName = value;
                    OnPropertyChanged(CurrentStepNameKey);
                }
            }
        }

        public bool IsAnnotationReadonly
        {
            get { return isAnnotationReadonly; }
            set
            {
                if (this.isAnnotationReadonly != value)
                {
                    this.isAnnotationReadonly = value;
                    OnPropertyChanged("IsAnnotationReadonly");
                }
            }
        }

        public const string DisplayedHelpRecipeKey = "DisplayedHelpRecipe";

        public IRecipeViewModel DisplayedHelpRecipe
        {
            get { return displayedHelpRecipe; }
            set
            {
                if (this.displayedHelpRecipe != value)
                {
                    displayedHelpRecipe = value;
                    OnPropertyChanged(DisplayedHelpRecipeKey);
                }
            }
        }

        public const string SelectedRecipeKey = "SelectedRecipe";

        private IRecipeViewModel selectedRecipe;

        public IRecipeViewModel SelectedRecipe
        {
            get { return selectedRecipe; }
            set
            {
                if (this.selectedRecipe != value)
                {
                    selectedRecipe = value;
                    OnPropertyChanged(SelectedRecipeKey);
                }
            }
        }

        public bool IsGeneratingPreview
        {
            get { return isGeneratingPreview; }
            // Besides notifying, this toggles CanApply on each step, so no step can be applied
            // while a preview is pending or running.
            private set
            {
                if (this.isGeneratingPreview != value)
                {
                    isGeneratingPreview = value;
                    OnPropertyChanged("IsGeneratingPreview");

                    // Step set is blocked when generating previews.
                    foreach (IRecipeViewModel step in Steps)
                    {
                        step.CanApply = !value;
                    }
                }
            }
        }

        public bool IsAnyExpanded
        {
            get
            {
                return isAnyExpanded;
            }

            // Only ExpandAll and CollapseAll recompute this value. Expanding or collapsing a
            // single step does not update it.
            private set
            {
                if (this.isAnyExpanded != value)
                {
                    this.isAnyExpanded = value;
                    OnPropertyChanged("IsAnyExpanded");
                }
            }
        }

        public float ApplyProgress
        {
            get
            {
                return applyProgress;
            }
            // Written by the cache's progress callback and set to 100 when an application
            // succeeds.
            set
            {
                if (applyProgress != value)
                {
                    applyProgress = value;
                    OnPropertyChanged("ApplyProgress");
                }
            }
        }

        public ObservableCollection<ChannelDataItem> Channels
        {
            get { return channels; }

            private set
            {
                if (channels != value)
                {
                    channels = value;
                    OnPropertyChanged("Channels");
                }
            }
        }

        public int SelectedChannelIndex
        {
            get { return selectedChannelIndex; }

            // No range check is done; the value is passed as is to runAllCommand.
            set
            {
                if (selectedChannelIndex != value)
                {
                    selectedChannelIndex = value;
                    OnPropertyChanged("SelectedChannelIndex");
                }
            }
        }

        public const string IsPreviewEnabledKey = "IsPreviewEnabled";

        public bool IsPreviewEnabled
        {
            get
            {
                return isPreviewEnabled;
            }

            private set
            {
                if (this.isPreviewEnabled != value)
                {
                    this.isPreviewEnabled = value;
                    OnPropertyChanged(IsPreviewEnabledKey);
                }
            }
        }

        public const string IsRunEnabledKey = "IsRunEnabled";

        public bool IsRunEnabled
        {
            get
            {
                return this.isRunEnabled;
            }

            private set
            {
                if (this.isRunEnabled != value)
                {
                    this.isRunEnabled = value;
                    OnPropertyChanged(IsRunEnabledKey);
                }
            }
        }

        public const string MessagesKey = "Messages";

        public ReadOnlyObservableCollection<MessageViewModel> Messages
        {
            get
            {
                return readonlyMessages;
            }

            private set
            {
                if (readonlyMessages != value)
                {
                    readonlyMessages = value;
                    OnPropertyChanged(MessagesKey);
                }
            }
        }

        public const string PreviewedRecipeKey = "PreviewedRecipe";

        private IRecipeViewModel previewedRecipe;

        public IRecipeViewModel PreviewedRecipe
        {
            get { return previewedRecipe; }
            // Set by StartPreview and cleared by CancelPendingOps.
            private set
            {
                if (previewedRecipe != value)
                {
                    previewedRecipe = value;
                    OnPropertyChanged(PreviewedRecipeKey);
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Requires ImageView to be set. It unmonitors the current list before the view's List is
        /// swapped back to the original, so handlers do not stay on result lists. Cached
        /// applications are then cleared from step 0, clones are cleared, and preview field lists
        /// are removed and forgotten.
        /// </summary>
        public void ResetState()
        {
            // Need to clear subscriptions on current field list
            UnMonitorFields(ImageView.List);

            // Remove any of the cached image data
            if (applicationCache.HasCachedApplications)
            {
                // This will always indicate that it is cleared
                applicationCache.ClearApplication(0);
                resetAppliedStatus();
            }

            if (applicationCache.OriginalImage != null)
            {
                // Return the image view to its initial state.
                ImageView.List = applicationCache.OriginalImage;
            }

            applicationCache.ClearClones();

            // Remove images generated in the preview
            ObjectManager.Instance.Remove(fieldListPreviews);
            fieldListPreviews.Clear();
        }

        /// <summary>
        /// Applies through the last step. With no steps, the index passed on is -1.
        /// </summary>
        public void ApplyAll(Action finishedCallback)
        {
            applyAllCallback = finishedCallback;

            applyRecipe(Steps.Count - 1);
        }

        /// <summary>
        /// Captures the original image if needed, then ResetState puts the view back on it before
        /// fields are chosen. Each entry in applyIndexes must be a valid index into the original's
        /// fields; for example, {0, 2} picks fields 0 and 2 in that order.
        /// </summary>
        public void RunAll(ZTRange applyRange, int[] applyIndexes)
        {
            ensureFirstImageCached(); // Caches the initial condition of the wizard if it has not been cached already.

            ResetState();

            List<Field> allFields = applicationCache.OriginalImage.Fields;
            List<Field> applyFields = new List<Field>();

            foreach (int applyIndex in applyIndexes)
            {
                applyFields.Add(allFields[applyIndex]);
            }

            runAllCommand(Recipe.RecipeModel, applyFields.ToArray(), applyRange, selectedChannelIndex);

            ImageView.DisplayImages();
        }

        #region Recipe Management

        /// <summary>
        /// Recipe must be set. IsAnyExpanded is computed from Steps alone, so with no steps it
        /// stays false and ToggleCollapse keeps calling ExpandAll.
        /// </summary>
        public void ExpandAll()
        {
            Recipe.IsViewExpanded = true;

            foreach (IRecipeViewModel recipeVM in Steps)
            {
                recipeVM.IsViewExpanded = true;
            }

            IsAnyExpanded = Steps.Any(recipeVM => recipeVM.IsViewExpanded);
        }

        public void CollapseAll()
        {
            Recipe.IsViewExpanded = false;

            foreach (IRecipeViewModel recipeVM in Steps)
            {
                recipeVM.IsViewExpanded = false;
            }

            IsAnyExpanded = Steps.Any(recipeVM => recipeVM.IsViewExpanded);
        }

        /// <summary>
        /// Chooses by IsAnyExpanded, which only reflects the last ExpandAll or CollapseAll.
        /// </summary>
        public void ToggleCollapse()
        {
            if (IsAnyExpanded)
            {
                CollapseAll();
            }
            else
            {
                ExpandAll();
            }
        }

        #endregion

        #region Apply Functionality

        /// <summary>
        /// The index is the top-level step that holds the recipe, directly or nested. It is -1 when
        /// no step holds it.
        /// </summary>
        public void Apply(IRecipeViewModel recipe)
        {
            int index = getContainingStep(recipe);

            applyRecipe(index);
        }

        /// <summary>
        /// The original is captured before anything runs. Fields are unmonitored before the
        /// asynchronous apply so that changes made by the application do not clear cached steps;
        /// HandleAsyncApplyFinished monitors the new list. The result always reports true.
        /// </summary>
        private bool applyRecipe(int applyIndex)
        {
            // Caches the initial condition of the wizard if it has not been cached already.
            ensureFirstImageCached();
            CancelPendingOps();

            Status = string.Empty;
            CurrentStepName = string.Empty;

            UnMonitorFields(ImageView.List);
            applicationCache.ApplyRecipeAsync(applyIndex);

            return true;
        }

        #endregion

        /// <summary>
        /// Builds the input image for one recipe. The cache is cleared from the containing step
        /// onward, and the steps before it are applied synchronously. A clone of state applyIndex -
        /// 1 is taken (-1 for the first step), and inside a collection step the nested recipes that
        /// come before the target are applied to that clone. viewModel must belong to a step;
        /// otherwise Steps[-1] throws.
        /// </summary>
        public FieldList GetImageForWizard(IRecipeViewModel viewModel)
        {
            CancelPendingOps();

            // Step 1: Set up the image by applying up to the target recipe
            ensureFirstImageCached();

            applicationCache.ClearClones();

            int applyIndex = getContainingStep(viewModel);

            applicationCache.ClearApplication(applyIndex);

            if (applyIndex >= 1)
            {
                applicationCache.ApplyRecipe(applyIndex - 1);
            }

            FieldList list = applicationCache.GetApplicationStateClone(applyIndex - 1);

            // Step 1.1 (optional): Set up the image for anything in the top-level steps before this recipe

            IRecipeCollection collection = Steps[applyIndex].RecipeModel as IRecipeCollection;

            if (collection != null)
            {
                // Flatten order decides what runs. For a step holding A, B and C with target C, A
                // and B are applied to the clone with a null range, and the loop stops at C.
                foreach (IRecipe recipe in collection.Flatten())
                {
                    if (viewModel.RecipeModel == recipe)
                    {
                        break;
                    }
                    else
                    {
                        applyCommand(recipe, list.Fields.ToArray(), null);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Takes the state of the highest cached application and crops it over the infinite range.
        /// </summary>
        public FieldList GetFinalImage()
        {
            return applicationCache.GetApplicationState(applicationCache.HighestApplication).Crop(ZTRange.Infinite, true, true);
        }

        /// <summary>
        /// Captures the view's list only when the cache is empty. Later calls keep the first
        /// original even after the view shows applied results.
        /// </summary>
        private void ensureFirstImageCached()
        {
            if (!applicationCache.HasCache)
            {
                applicationCache.OriginalImage = ImageView.List;
            }
        }

        /// <summary>
        /// Returns the first top-level step whose model is the recipe or holds it among its
        /// flattened sub-recipes. For example, a recipe nested in step 2 returns 2, and an unknown
        /// recipe returns -1.
        /// </summary>
        private int getContainingStep(IRecipeViewModel viewModel)
        {
            IRecipe recipe = viewModel.RecipeModel;

            for (int stepIndex = 0; stepIndex < Steps.Count; stepIndex++)
            {
                IRecipeViewModel stepViewModel = Steps[stepIndex];

                if (stepViewModel.RecipeModel == recipe)
                {
                    return stepIndex;
                }

                IRecipeCollection collection = stepViewModel.RecipeModel as IRecipeCollection;

                if (collection != null)
                {
                    foreach (IRecipe subRecipe in collection.Flatten())
                    {
                        if (subRecipe == recipe)
                        {
                            return stepIndex;
                        }
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Invalidates cached states from the edited step onward and updates applied states. It
        /// records the index for the timer and shows the status before starting the debounce.
        /// </summary>
        private void setOffPreviewTimer(int applyIndex)
        {
            // Indicate that the internal cached index should be cleared
            applicationCache.ClearApplication(applyIndex);
            markRecipeModified(applyIndex);

            // Start a timer to indicate when the preview image should be generated
            previewRecipeIndex = applyIndex;

            Status = "Generating preview of";
            CurrentStepName = Steps[applyIndex].RecipeName;
            startPreviewTimer(PREVIEW_DELAY);
        }

        /// <summary>
        /// Marks the edited step Modified and turns later Applied steps back to None, because their
        /// cached inputs are now stale. For example, [Applied, Applied, Applied] with index 1
        /// becomes [Applied, Modified, None].
        /// </summary>
        private void markRecipeModified(int modifedIndex)
        {
            Steps[modifedIndex].AppliedState = RecipeApplyViewState.Modified;

            for (int recipeIndex = modifedIndex; recipeIndex < Steps.Count; recipeIndex++)
            {
                if (Steps[recipeIndex].AppliedState == RecipeApplyViewState.Applied)
                {
                    Steps[recipeIndex].AppliedState = RecipeApplyViewState.None;
                }
            }
        }

        /// <summary>
        /// Marks steps 0 through appliedIndex as Applied. With -1, nothing is marked.
        /// </summary>
        private void updateAppliedStatus(int appliedIndex)
        {
            for (int recipeIndex = 0; recipeIndex <= appliedIndex; recipeIndex++)
            {
                Steps[recipeIndex].AppliedState = RecipeApplyViewState.Applied;
            }
        }

        public void resetAppliedStatus()
        {
            foreach (IRecipeViewModel recipeVM in Steps)
            {
                recipeVM.AppliedState = RecipeApplyViewState.None;
            }
        }

        /// <summary>
        /// Cancels only preview work, not cache applications. IsGeneratingPreview is cleared before
        /// previewer.Cancel, so a cancelled preview reaching HandlePreviewGenerated sees the flag
        /// off and does not restart the timer.
        /// </summary>
        public void CancelPendingOps()
        {
            IsGeneratingPreview = false;
            PreviewedRecipe = null;

            previewDelayTimer.Stop();
            previewer.Cancel();
        }

        /// <summary>
        /// Called when objects or pixels of the displayed result change. It drops cached states
        /// after the selected recipe's step. If the selected recipe is in no step, the index is -1
        /// and clearing starts at 0.
        /// </summary>
        private void clearAfterCurrentStep()
        {
            if ((SelectedRecipe != null) && applicationCache.HasCache)
            {
                int stepIndex = getContainingStep(SelectedRecipe);
                applicationCache.ClearApplication(stepIndex + 1);
            }
        }

        /// <summary>
        /// A field with three channels gives four items, the combined field entry first and then
        /// each channel. A single-channel field gives one item.
        /// </summary>
        private ObservableCollection<ChannelDataItem> getChannels(Field field)
        {
            ObservableCollection<ChannelDataItem> channels = new ObservableCollection<ChannelDataItem>();

            // Only add a display all option if there is more than one channel
            if (field.Channels.Count > 1)
            {
                channels.Add(new ChannelDataItem(field));
            }

            foreach (Image channel in field.Channels)
            {
                channels.Add(new ChannelDataItem(channel));
            }

            return channels;
        }

        /// <summary>
        /// True when the step holding the recipe lies between 0 and the highest cached application,
        /// inclusive.
        /// </summary>
        public bool HasCache(IRecipeViewModel recipe)
        {
            int index = getContainingStep(recipe);

            return ((index >= 0) && (index <= applicationCache.HighestApplication));
        }

        #region Preview Functionality


        /// <summary>
        /// Stopping and restarting the timer restarts the countdown, so rapid edits push the
        /// preview back. The interval set here stays in place until the next call.
        /// </summary>
        private void startPreviewTimer(TimeSpan previewDelay)
        {
            if (previewer.IsGeneratingPreview)
            {
                previewer.Cancel();
            }

            IsGeneratingPreview = true;
            previewDelayTimer.Stop();
            previewDelayTimer.Interval = previewDelay;
            previewDelayTimer.Start();
        }

        /// <summary>
        /// If a preview is still running, the tick returns with the timer still enabled, so it
        /// tries again on the next tick. startPreviewing turns the timer off.
        /// </summary>
        private void previewDelay_Tick(object sender, EventArgs e)
        {
            if (previewer.IsGeneratingPreview)
            {
                return;
            }

            startPreviewing();
        }

        /// <summary>
        /// Previews from the nearest cached state. For example, with step 1 as the highest cached
        /// state and an edit at step 3, state 1 is cloned for the view's current Z, T and M, and
        /// the previewer runs from step 2 through step 3. The stored variable state at that point
        /// is propagated into the collection first. Nothing starts when the view has no fields.
        /// </summary>
        private void startPreviewing()
        {
            ensureFirstImageCached();
            previewDelayTimer.IsEnabled = false;
            int applyChangeIndex = previewRecipeIndex;

            // Generate the preview
            if (imageView.Fields.Length > 0)
            {
                int startIndex = Math.Min(
                        applicationCache.HighestApplication,
                        applyChangeIndex);

                // Parallel evaluation does not work yet, so we need a clone of the appliction state here
                FieldList initialState = applicationCache.GetApplicationStateClone(startIndex,
                        imageView.Z,
                        imageView.T,
                        imageView.M);

                RecipeVariableStore finalVariableState = applicationCache.GetVariableStore(startIndex);

                recipe.CollectionModel.PropagateVariableStore(finalVariableState);

                previewer.Start(
                        initialState,
                        recipe.CollectionModel,
                        startIndex + 1,
                        applyChangeIndex,
                        imageView.Z,
                        imageView.T,
                        imageView.M);
            }
        }

        /// <summary>
        /// Every non-null preview is recorded for later removal, even a cancelled one. If the
        /// preview was cancelled but IsGeneratingPreview is still true, a newer request caused the
        /// cancel, so the timer restarts. If the flag is false, CancelPendingOps caused it and
        /// nothing restarts.
        /// </summary>
        private void HandlePreviewGenerated(FieldList preview, bool cancelled)
        {
            // Manage the cached state of the previewer; we do not want to permanently keep the entire image in
            // memory without the user's permission
            if (preview != null)
            {
                fieldListPreviews.Add(preview);
            }

            if (!cancelled)
            {
                imageView.DisplayPreview(preview);
                IsGeneratingPreview = false;
                Status = "Viewing preview of";
            }
            else
            {
                // This is probably being cancelled to start a new preview - if isGeneratingPreview == false,
                // we turned it off because the current recipe is being edited
                if (IsGeneratingPreview)
                {
                    startPreviewTimer(PREVIEW_DELAY);

                    return;
                }
            }
        }

        /// <summary>
        /// Re-enables running and previewing and clears earlier messages.
        /// </summary>
        private void UpdateImageSize(FieldList list)
        {
            IsRunEnabled = true;
            IsPreviewEnabled = true;
            messages.Clear();

            if (!IsRunEnabled)
            {
                messages.Add(RUN_DISABLED_WARNING);
            }
            else if (!IsPreviewEnabled)
            {
                messages.Add(PREVIEW_DISABLED_WARNING);
            }
        }

        /// <summary>
        /// Points the step at the shared image source, then subscribes to its cache-dependent
        /// changes, which drive previews, and its property changes, which drive selection and help.
        /// </summary>
        private void hookRecipe(IRecipeViewModel subRecipe)
        {
            subRecipe.TargetImage = recipeViewModelImageSource;
            subRecipe.CacheDependentPropertyChanged += HandleSubRecipeCachedDependentPropertyChanged;
            subRecipe.PropertyChanged += HandleRecipePropertyChanged;
        }

        /// <summary>
        /// Reverses hookRecipe exactly, so a replaced step no longer reaches this wizard.
        /// </summary>
        private void unhookRecipe(IRecipeViewModel subRecipe)
        {
            subRecipe.TargetImage = null;
            subRecipe.CacheDependentPropertyChanged -= HandleSubRecipeCachedDependentPropertyChanged;
            subRecipe.PropertyChanged -= HandleRecipePropertyChanged;
        }

        #endregion

        #endregion

        #region Monitoring Classification Properties

        /// <summary>
        /// Subscribes to each field and to each of its channels and masks. Removing before adding
        /// keeps repeated calls from subscribing twice.
        /// </summary>
        private void MonitorFields(FieldList list)
        {
            // Only monitor properties that are not managed by a higher level of abstraction
            foreach (Field field in list.Fields)
            {
                field.PropertyChanged -= fieldChanged;
                field.PropertyChanged += fieldChanged;

                foreach (Image image in field.ChannelsAndMasks)
                {
                    image.PropertyChanged -= imageChanged;
                    image.PropertyChanged += imageChanged;
                }
            }
        }

        /// <summary>
        /// Must be given the same list that MonitorFields was given, since only the fields of that
        /// list are detached.
        /// </summary>
        private void UnMonitorFields(FieldList list)
        {
            // Only monitor properties that are not managed by a higher level of abstraction
            foreach (Field field in list.Fields)
            {
                field.PropertyChanged -= fieldChanged;

                foreach (Image image in field.ChannelsAndMasks)
                {
                    image.PropertyChanged -= imageChanged;
                }
            }
        }
        /// <summary>
        /// Only an "Objects" change invalidates cached states after the selected step; other
        /// property names are ignored.
        /// </summary>
        private void fieldPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Objects":
                    clearAfterCurrentStep();
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Only a "Pixels" change invalidates cached states after the selected step.
        /// </summary>
        private void imagePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Pixels":
                    clearAfterCurrentStep();
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Delegates assigned once in the constructor and shared by MonitorFields and
        /// UnMonitorFields.
        /// </summary>
        private PropertyChangedEventHandler fieldChanged, imageChanged;

        #endregion

        #region Event Handling

        /// <summary>
        /// Previews start only when previewing is enabled and no ImageView assignment is in
        /// progress. The sender must be a hooked IRecipeViewModel.
        /// </summary>
        private void HandleSubRecipeCachedDependentPropertyChanged(object sender, EventArgs e)
        {
            if (isPreviewEnabled && isPreviewUnblocked)
            {
                IRecipeViewModel recipeVM = (IRecipeViewModel)sender;
                StartPreview(recipeVM);
            }
        }

        /// <summary>
        ///     Start the recipe preview here.
        /// </summary>
        public void StartPreview(IRecipeViewModel previewRecipe)
        {
            // Unlike the edit handler, this entry point ignores isPreviewUnblocked. The recipe
            // should belong to a step; an unknown one gives index -1, which setOffPreviewTimer
            // uses as an index into Steps.
            if (!isPreviewEnabled)
            {
                return;
            }

            PreviewedRecipe = previewRecipe;
            int stepIndex = getContainingStep(previewRecipe);
            setOffPreviewTimer(stepIndex);
        }

        /// <summary>
        /// Restored as the selection when an application is cancelled.
        /// </summary>
        private IRecipeViewModel lastSuccesfullyAppliedRecipe;

        /// <summary>
        /// Keeps help and selection exclusive. When a new recipe is selected, deselecting the old
        /// one re-enters this handler and sets SelectedRecipe to null, and only then is the new
        /// recipe stored.
        /// </summary>
        private void HandleRecipePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IRecipeViewModel viewModel = (IRecipeViewModel)sender;

            switch (e.PropertyName)
            {
                case "IsDisplayingHelp":

                    if (viewModel.IsDisplayingHelp)
                    {
                        if (DisplayedHelpRecipe != null)
                        {
                            DisplayedHelpRecipe.IsDisplayingHelp = false;
                        }

                        DisplayedHelpRecipe = viewModel;
                    }
                    else if (viewModel == DisplayedHelpRecipe)
                    {
                        DisplayedHelpRecipe = null;
                    }

                    break;

                case "IsSelected":

                    if (viewModel.IsSelected)
                    {
                        // Manage which view model is selected
                        if (SelectedRecipe != null)
                        {
                            SelectedRecipe.IsSelected = false;
                        }

                        SelectedRecipe = viewModel;
                    }
                    else
                    {
                        SelectedRecipe = null;
                    }

                    break;
            }
        }

        /// <summary>
        ///     The process for the async portion of applying a recipe step.
        /// </summary>
        private void HandleAsyncApplyFinished(ApplicationCacheFinishedArgs applicationResult)
        {
            // A cancelled application leaves the view unchanged and reselects the last recipe that
            // was applied. A successful one swaps monitoring from the old list to the result, so
            // later edits to the result invalidate the following steps. It then marks steps
            // applied through the containing step and calls any pending ApplyAll callback once.
            if (applicationResult.WasCancelled)
            {
                // Want to cancel only after cleaning up to the last valid image
                if (lastSuccesfullyAppliedRecipe != null)
                {
                    lastSuccesfullyAppliedRecipe.IsSelected = true;
                    this.Status = "Viewing result of";
                    this.CurrentStepName = lastSuccesfullyAppliedRecipe.RecipeName;
                }
            }
            else
            {
                UnMonitorFields(ImageView.List);
                ImageView.List = applicationResult.Result;
                ImageView.DisplayImages();
                MonitorFields(ImageView.List);
                Status = "Viewing result of";
                CurrentStepName = applicationResult.AppliedRecipe.RecipeName;
                lastSuccesfullyAppliedRecipe = applicationResult.AppliedRecipe;
                updateAppliedStatus(getContainingStep(applicationResult.AppliedRecipe));
                ApplyProgress = 100;

                if (applyAllCallback != null)
                {
                    applyAllCallback();
                    applyAllCallback = null;
                }
            }
        }

        /// <summary>
        /// Passes the cache's progress value straight through to the bound property.
        /// </summary>
        private void HandleApplicationProgressChanged(float progress)
        {
            ApplyProgress = progress;
        }

        /// <summary>
        /// When a preview is showing, a frame change regenerates it after 50 ms for the new Z, T or
        /// M, using the last previewed step index.
        /// </summary>
        private void HandleViewFrameChanged(object sender, EventArgs e)
        {
            if (imageView.IsShowingPreview)
            {
                startPreviewTimer(TimeSpan.FromMilliseconds(50));
            }
        }

        #endregion
    }
}
