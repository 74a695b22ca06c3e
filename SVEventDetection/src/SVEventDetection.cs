/*
 * Registers two recipe kinds with the object manager, builds their views and default instances,
 * and runs them over fields. An event-detection recipe holds channel recipes, and each of those
 * holds one sub-recipe per mask. For each z/t frame of a field, a sub-recipe reads a stored
 * measurement series, compares it, optionally smoothed, with min/max bounds, and runs its event or
 * non-event action recipe on that single frame. A subregion-processing recipe labels the connected
 * regions of a mask, runs an action recipe on a cropped temporary field for each region, and
 * merges the resulting features and masks back into the source field. The most recently selected
 * event-detection recipe is shared state, kept current by tree-selection and object-removal
 * handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using DevComponents.DotNetBar;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.SVEventDetection.EventSoftMatching;
using ValbeVio.SVEventDetection.Recipes;
using ValbeVio.SVEventDetection.Views;

using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Utility;
using System.Drawing;

using FENDEVO;

using Image = DravoNia.Imaging.Image;

namespace ValbeVio.SVEventDetection
{
    /// <summary>
    /// Beginning of event-detection module, from which new types of visualization and activity can be added.
    /// </summary>
    [Module("Event Detection")]
    public class SVEventDetection
      : SVModule
    {
        /// <summary>
        /// Raised by every assignment to LastSelectedRecipe, including null, with the new recipe as
        /// sender and null event arguments.
        /// </summary>
        public event EventHandler RecipeSelectionChanged;

        #region Fields

        protected EventSoftMatching.EventSoftMatching esmModule;
        /// <summary>
        /// Key used to look up both the folder icon and the recipe icon in RegisterTypes;
        /// TreeViewIconsName also returns it.
        /// </summary>
        protected string treeViewIconsName = "Orange";

        public bool InvokeAfterSearchDone = true;

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public SVEventDetection()
        {
            // Each construction overwrites the static instance, so Instance returns the most
            // recently constructed module.
            instance = this;
            esmModule = new EventSoftMatching.EventSoftMatching();
            // Tree selection keeps LastSelectedRecipe current, and object removal clears it.
            // MainForm.Instance and its object explorer must already exist when the module is
            // constructed.
            MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.SelectionChanged +=
                new SelectionChangedHandler(HandleSelectionChanged);

            ObjectManager.Instance.ObjectsRemoved +=
                new EventHandler<ObjectsEventArgs>(HandleObjectsRemoved);
        }

        #region Properties

        /// <summary>
        /// User interface to the event-detection module
        /// </summary>
        public static SVEventDetection Instance
        {
            get { return instance; }
        }

        public override string TreeViewIconsName
        {
            get { return treeViewIconsName; }
        }

        /// <summary>
        /// The setter raises RecipeSelectionChanged even when the value is unchanged. Assign
        /// through this property rather than the field so that listeners are told.
        /// </summary>
        public EventDetectionRecipe LastSelectedRecipe
        {
            get { return lastSelectedRecipe; }

            set
            {
                lastSelectedRecipe = value;

                if (RecipeSelectionChanged != null)
                {
                    RecipeSelectionChanged(lastSelectedRecipe, null);
                }
            }
        }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Opens the event-detection procedure for the channel and mask shown in the active frame.
        /// </summary>
        /// <param name="item"></param>
        public void OnEventDetection(BaseItem item)
        {
            // Does nothing outside learn mode, when the item is not a button, or when the active
            // window is not a recognition frame with an active field.
            if (!CoreModule.InLearnMode)
            {
                return;
            }

            ButtonItem button = item as ButtonItem;

            if (button == null)
            {
                return;
            }

            RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;

            if (frame == null || frame.ActiveFov == null)
            {
                return;
            }

            // With create set to true, this may import a new recipe and add a mask to the active
            // channel before returning a sub-recipe.
            EventDetectionChannelSubRecipe subRecipe = SelectEventDetectionChannelSubRecipe(frame, true);

            // A sub-recipe's parent is its channel recipe, and that recipe's parent is the
            // event-detection recipe that gets displayed.
            if (subRecipe != null && subRecipe.ParentRecipe != null && subRecipe.ParentRecipe.ParentRecipe != null)
            {
                EventDetectionRecipe recipe = subRecipe.ParentRecipe.ParentRecipe;
                EventDetectionRecipeFrame view = ViewManager.Instance.Display(recipe) as EventDetectionRecipeFrame;

                if (view != null)
                {
                    // Copies the source frame's channel and mask selection, so the recipe view
                    // opens on the sub-recipe that was just selected or created.
                    view.Viewer.ActiveChannelIndex = frame.Viewer.ActiveChannelIndex;
                    view.Viewer.ActiveMaskIndex = frame.Viewer.ActiveMaskIndex;
                }
            }
        }

        /// <summary>
        /// Only the two top-level recipe types get icons and a place in the recipes tree. Channel
        /// recipes and sub-recipes are registered to this module without them.
        /// </summary>
        protected override void RegisterTypes()
        {
            MainForm mf = MainForm.Instance;
            ValbeVio.MainGUI.ObjectManager om = MainGUI.ObjectManager.Instance;

            om.Register(typeof(EventDetectionRecipe), this,
                mf.FolderIconsList.Images[treeViewIconsName],
                mf.RecipeIconsList.Images[treeViewIconsName],
                mf.SVCellObjectExplorer.RecipesTreeView);

            om.Register(typeof(EventDetectionChannelRecipe), this);
            om.Register(typeof(EventDetectionChannelSubRecipe), this);
            om.Register(typeof(SubregionProcessingRecipe), this,
                mf.FolderIconsList.Images[treeViewIconsName],
                mf.RecipeIconsList.Images[treeViewIconsName],
                mf.SVCellObjectExplorer.RecipesTreeView);
        }

        protected override void RegisterToolBars()
        {
            // The "SMEvent" toolbar item is shown only if the bar manager already has it;
            // otherwise nothing changes before the base registration.
            DevComponents.DotNetBar.ButtonItem item = tbamm.GetBarItem("SMEvent") as ButtonItem;

            if (item != null)
            {
                item.Visible = true;
            }

            base.RegisterToolBars();
        }

        /// <summary>
        /// A null view type asks for the default view. Requested types are matched by simple type
        /// name only, and any other pair falls through to the base module.
        /// </summary>
        public override IView GetObjectView(IModel m, Type viewType)
        {
            if (m is EventDetectionRecipe)
            {
                if (viewType == null || viewType.Name == "EventDetectionRecipeFrame")
                {
                    EventDetectionRecipeFrame view = new EventDetectionRecipeFrame((EventDetectionRecipe)m);
                    return view;
                }
            }

            if (m is SubregionProcessingRecipe)
            {
                if (viewType == null || viewType.Name == "SubregionProcessingRecipeFrame")
                {
                    SubregionProcessingRecipeFrame view = new SubregionProcessingRecipeFrame((SubregionProcessingRecipe)m);
                    return view;
                }
            }

            return base.GetObjectView(m, viewType);
        }

        /// <summary>
        /// Applies the same conditions as GetObjectView, so the two methods must be kept in step
        /// when a view type is added.
        /// </summary>
        public override bool CanGetObjectView(IModel m, Type viewType)
        {
            return (m is EventDetectionRecipe && (viewType == null || viewType.Name == "EventDetectionRecipeFrame"))
                || (m is SubregionProcessingRecipe && (viewType == null || viewType.Name == "SubregionProcessingRecipeFrame"));
        }

        public override bool IsBuildable(Type type)
        {
            if (type == typeof(EventDetectionRecipe) || type == typeof(SubregionProcessingRecipe))
            {
                return true;
            }

            return base.IsBuildable(type);
        }

        /// <summary>
        /// Numbers new recipes by the count of existing recipes of that type plus one; with two
        /// event-detection recipes already registered, the new one is named "EventDetection
        /// Procedure 3". Other types return null.
        /// </summary>
        public override IModel BuildDefault(Type type)
        {
            if (type == typeof(EventDetectionRecipe))
            {
                EventDetectionRecipe recipe = new EventDetectionRecipe();

                int count = MainGUI.ObjectManager.Instance.GetObjectCount(typeof(EventDetectionRecipe)) + 1;
                recipe.Name = "EventDetection Procedure " + count;

                // The default event-detection recipe starts with one channel recipe at index 0
                // that holds one sub-recipe, which is the minimal shape that
                // SelectEventDetectionChannelSubRecipe and ApplyRecipe walk.
                EventDetectionChannelSubRecipe subRecipe = new EventDetectionChannelSubRecipe();
                EventDetectionChannelRecipe channelRecipe = new EventDetectionChannelRecipe();
                channelRecipe.AddSubRecipe(subRecipe, true);

                recipe.AddChannelRecipe(channelRecipe, 0);

                return recipe;
            }
            else if (type == typeof(SubregionProcessingRecipe))
            {
                SubregionProcessingRecipe recipe = new SubregionProcessingRecipe();

                int count = MainGUI.ObjectManager.Instance.GetObjectCount(typeof(SubregionProcessingRecipe)) + 1;
                recipe.Name = "SubregionProcessing Procedure " + count;

                return recipe;
            }

            return null;
        }

        /// <summary>
        /// Gets the current event-detection recipe.  Creates one if 'create' is true and
        /// one is not avalable.
        /// </summary>
        /// <param name="create"></param>
        /// <returns></returns>
        public EventDetectionRecipe SelectEventDetectionRecipe(bool create)
        {
            // An existing last-selected recipe is returned as is. A new one is created only when
            // none exists and create is true; otherwise the result may be null.
            if (LastSelectedRecipe == null)
            {
                if (create)
                {
                    EventDetectionRecipe recipe = new EventDetectionRecipe();
                    // Unlike BuildDefault, this name is fixed and does not depend on how many
                    // recipes exist.
                    recipe.Name = "EventDetection Procedure 1";

                    // The recipe is imported before it is selected, so the tree view already holds
                    // it. Selecting it in the tree may set LastSelectedRecipe a second time
                    // through HandleSelectionChanged.
                    ObjectManager.Instance.Import(recipe);
                    LastSelectedRecipe = recipe;
                    MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.SelectedObject = recipe;
                }
            }

            return LastSelectedRecipe;
        }

        /// <summary>
        /// Gets the current subrecipe for the channel displayed in the specified frame.
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="create"></param>
        /// <returns></returns>
        public EventDetectionChannelSubRecipe SelectEventDetectionChannelSubRecipe(RecognitionFrame frame, bool create)
        {
            int subRecipeIndex = 0;
            bool taggedRecipe = false;
            // Convenience overload that discards the resolved mask index and the tag flag.
            return SelectEventDetectionChannelSubRecipe(frame, ref subRecipeIndex, create, ref taggedRecipe);
        }

        /// <summary>
        /// On the untagged path, activeSubRecipeIndex is left as the caller passed it whenever the
        /// method returns null before the mask index is read. taggedRecipe is set on both paths.
        /// </summary>
        public EventDetectionChannelSubRecipe SelectEventDetectionChannelSubRecipe(RecognitionFrame frame, ref int activeSubRecipeIndex, bool create, ref bool taggedRecipe)
        {
            // A field can carry its own sub-recipe under the "Recipe" tag. That takes precedence
            // over the last selected recipe and ignores create, and the cast throws if the tag
            // holds another type.
            if (frame.ActiveFov != null && frame.ActiveFov.Tags["Recipe"] != null)
            {
                activeSubRecipeIndex = frame.Viewer.ActiveMaskIndex;
                taggedRecipe = true;
                return (EventDetectionChannelSubRecipe)frame.ActiveFov.Tags["Recipe"];
            }
            else
            {
                taggedRecipe = false;

                EventDetectionRecipe recipe = SelectEventDetectionRecipe(create);

                if (recipe == null)
                {
                    return null;
                }

                // The shared last-selected recipe is reconfigured from the active field, and its
                // active channel recipe is chosen by the viewer's active channel index.
                recipe.ConfigureBasedOn(frame.ActiveFov);
                recipe.ActiveChannelRecipeIndex = frame.Viewer.ActiveChannelIndex;
                EventDetectionChannelRecipe channelRecipe = recipe.ActiveChannelRecipe;

                if (channelRecipe == null)
                {
                    return null;
                }

                activeSubRecipeIndex = frame.Viewer.ActiveMaskIndex;

                // A negative index means the active channel has no selected mask. With create set,
                // a mask is added and the tabs are refreshed so that ActiveMaskIndex reports the
                // new mask.
                if (activeSubRecipeIndex < 0)
                {
                    if (create)
                    {
                        ImagingUtility.AddMask(frame.ActiveFov, frame.Viewer.ActiveChannelIndex);
                        frame.Viewer.UpdateTabs();
                        activeSubRecipeIndex = frame.Viewer.ActiveMaskIndex;
                    }
                }

                if (activeSubRecipeIndex < 0)
                {
                    return null;
                }

                // Sub-recipes are indexed by mask index: mask i of the channel pairs with
                // sub-recipe i, the same pairing ApplyRecipe uses when it walks SubRecipes.
                EventDetectionChannelSubRecipe subRecipe = channelRecipe.GetSubRecipe(activeSubRecipeIndex, create);

                if (subRecipe == null)
                {
                    // A null result is reported as an error only when creation was requested;
                    // without create, null just means no sub-recipe exists yet.
                    if (create)
                    {
                        Msg.Error("Internal error: Failed to create subRecipe.");
                        return null;
                    }
                }

                return subRecipe;
            }
        }

        public override void Apply(IRecipe model, Field[] inputs, bool asyncMode, IJobController jobController, CancelEventArgs cea)
        {
            // A null model returns quietly, whereas an unsupported recipe type or an empty field
            // list throws.
            if (model == null)
            {
                return;
            }

            if (!(model is EventDetectionRecipe) && !(model is SubregionProcessingRecipe))
            {
                throw new Exception(string.Format("Procedure type {0} not supported by {1}.", model.GetType().Name, Name));
            }

            if (inputs.Length == 0)
            {
                throw new ApplicationException("Please select the field(s) to be processed.");
            }

            IRecipe recipe = model;
            int totalJobs = inputs.Length;

            // The argument array order (recipe, fields, job controller) must match the indices
            // that HandleApplyRecipeStart unpacks. The third argument scales with the field count;
            // three fields give 27000.
            if (asyncMode)
            {
                // passing model and fov to async method

                if (!MainForm.Instance.BeginTask(
                      HandleApplyRecipeStart,
                      new object[] { recipe, inputs, jobController },
                      totalJobs * 9000,
                      null,
                      HandleApplyRecipeDone))
                {
                    // BeginTask returning false is treated as another task already running.
                    throw new ApplicationException("Please wait for the current task to be completed before applying the recipe.");
                }
            }
            else
            {
                if (recipe is EventDetectionRecipe)
                {
                    ApplyRecipe((EventDetectionRecipe)recipe, inputs, jobController, cea);
                }
                else if (recipe is SubregionProcessingRecipe)
                {
                    ApplyRecipe((SubregionProcessingRecipe)recipe, inputs, jobController, cea);
                }
            }

            // Refreshes the topmost recognition view of each processed field. In async mode this
            // runs right after the task is started, while the completion handler does nothing.
            ArrayList updateList = new ArrayList();

            foreach (Field fov in inputs)
            {
                RecognitionFrame frame = ViewManager.Instance.GetTopView(fov) as RecognitionFrame;

                if (frame != null)
                {
                    updateList.Add(frame);
                }
            }

            foreach (IView frame in updateList)
            {
                if (frame != null)
                {
                    frame.UpdateView();
                }
            }
        }

        /// <summary>
        /// Walks fields, then channel recipes, then sub-recipes in mask order. A "Recipe Apply
        /// Range" tag on the recipe, such as the single-frame range set before invoking an action
        /// recipe, limits which frames are processed.
        /// </summary>
        protected void ApplyRecipe(EventDetectionRecipe recipe, Field[] fields, IJobController jobController, CancelEventArgs cea)
        {
            if (recipe == null || fields == null)
            {
                throw new ArgumentNullException((recipe == null) ? "recipe" : "fields");
            }

            // The tag may be absent, in which case each field's full z/t range is used.
            ZTRange restrictToZTRange = recipe.Tags["Recipe Apply Range"] as ZTRange;

            MainForm.Debug("Processing {0} fields...", fields.Length);

            // An empty field list returns before the channel-recipe check, so it never throws for
            // a recipe without channel recipes.
            if (fields.Length == 0)
            {
                return;
            }

            if (recipe.ChannelRecipes.Length == 0)
            {
                throw new ApplicationException(string.Format("There're no channel recipes defined for {0}.", recipe.Name));
            }

            try
            {
                MainForm.Instance.SetStatusPanelText(MainForm.Instance.LeftStatusPanel, string.Format("Processing Event Detection procedure {0} ...", recipe.Name));

                foreach (Field fov in fields)
                {
                    if (fov != null)
                    {
                        ZTRange range = ZTRange.GetRange(fov);
                        if (restrictToZTRange != null)
                        {
                            // A field whose range does not intersect the restriction becomes empty
                            // and is skipped.
                            range = range.GetIntersection(restrictToZTRange);
                        }

                        if (!range.IsEmpty)
                        {
                            // The range is rebuilt from its T bounds only before the frame loops
                            // run.
                            range = new ZTRange(range.T.Min, range.T.Max);

                            int channelCount = 0;

                            foreach (EventDetectionChannelRecipe channelRecipe in recipe.ChannelRecipes)
                            {
                                if (channelRecipe != null)
                                {
                                    ++channelCount;

                                    MainForm.Debug("Processing channel recipe {0} ({1} of {2}).",
                                        channelRecipe, channelCount, recipe.ChannelRecipes.Length);

                                    if (channelRecipe.SubRecipes.Length > 0)
                                    {
                                        // The channel recipe's ChannelID is used directly as the
                                        // field's channel index; a field that lacks that channel
                                        // is skipped for this channel recipe.
                                        int channelIndex = (int)channelRecipe.ChannelID;
                                        Image channel = ImagingUtility.GetChannel(fov, channelIndex);

                                        if (channel != null)
                                        {
                                            for (int maskIndex = 0; maskIndex < channelRecipe.SubRecipes.Length; ++maskIndex)
                                            {
                                                EventDetectionChannelSubRecipe subRecipe = channelRecipe.SubRecipes[maskIndex];

                                                if (subRecipe != null)
                                                {
                                                    // A learned event soft-matching procedure first gives the field its
                                                    // confidence series, which the sub-procedure may test.
                                                    if (subRecipe.EventSMRecipe != null)
                                                    {
                                                        // Soft matching runs whether or not the sub-recipe
                                                        // is Ready, and it runs before the event test for
                                                        // this field.
                                                        EventSoftMatching.EventSoftMatching.ApplyRecipe(new Field[] { fov }, channelIndex, maskIndex, subRecipe.EventSMRecipe, range, jobController);
                                                    }

                                                    if (subRecipe.Ready)
                                                    {
                                                        ApplyRecipe(subRecipe, fov, channelIndex, maskIndex, range, jobController, cea);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // Runs even when processing throws, so every non-null field is pushed to the
                // object manager and the status text always reports completion.
                foreach (Field fov in fields)
                {
                    if (fov != null)
                    {
                        ObjectManager.Instance.Update(fov);
                    }
                }

                MainForm.Instance.SetStatusPanelText(MainForm.Instance.LeftStatusPanel, string.Format("EventDetection recipe {0} completed.", recipe.Name));
            }
        }

        /// <summary>
        /// Evaluates one sub-recipe frame by frame and runs the event or non-event action recipe on
        /// each frame separately, restricted to that single z/t point.
        /// </summary>
        protected void ApplyRecipe(EventDetectionChannelSubRecipe recipe, Field field, int channelIndex, int maskIndex, ZTRange range, IJobController jobController, CancelEventArgs cea)
        {
            if (recipe == null || field == null)
            {
                throw new ArgumentNullException((recipe == null) ? "recipe" : "field");
            }

            bool eventTriggered = false;

            // Frames are visited z-outer, t-inner, stepping by each axis's interval.
            for (int z = range.Z.Min; z <= range.Z.Max; z += range.Z.Interval)
            {
                for (int t = range.T.Min; t <= range.T.Max; t += range.T.Interval)
                {
                    // With SwitchOnlyOnce, the first triggered frame latches the result. The flag
                    // is not reset per z, so every later frame, including those of later z planes,
                    // uses the event recipe. For example, a trigger at z=0, t=3 makes t=4, 5, and
                    // so on use EventRecipe without testing.
                    if (!recipe.SwitchOnlyOnce || !eventTriggered)
                    {
                        eventTriggered = IsEventTriggered(recipe, field, channelIndex, maskIndex, range, z, t);
                    }

                    RecipeExecutionEventArgs execRcp = null;

                    if (eventTriggered)
                    {
                        Msg.Debug("Event detected at frame Z={0}, T={1}.", z, t);
                        execRcp = recipe.EventRecipe;
                    }
                    else
                    {
                        execRcp = recipe.NonEventRecipe;
                    }

                    // A branch with no action recipe configured skips only this frame.
                    if (execRcp == null)
                    {
                        Msg.Debug("No recipe selected.");
                        continue;
                    }

                    IRecipe actionRecipe = ObjectManager.Instance.Find(execRcp.RecipeType, execRcp.RecipeName) as IRecipe;

                    // A missing action recipe ends the whole walk, not just this frame.
                    if (actionRecipe == null)
                    {
                        Msg.Error("Failed to get specified action recipe: {0}", execRcp.RecipeName);
                        return;
                    }

                    // Guards against direct recursion through the owning channel recipe or
                    // event-detection recipe, since the invoked recipe would re-enter this method.
                    if (actionRecipe == recipe.ParentRecipe || actionRecipe == recipe.ParentRecipe.ParentRecipe)
                    {
                        Msg.Error("An event-detection recipe cannot invoke itself.");
                        return;
                    }

                    // The single-point range keeps the axis intervals and travels through the
                    // action recipe's "Recipe Apply Range" tag, which the ApplyRecipe overloads
                    // read as their restriction. The call is synchronous, so frames run in order.
                    ZTRange restriction = new ZTRange(z, t, z, t, range.Z.Interval, range.T.Interval);
                    actionRecipe.Tags["Recipe Apply Range"] = restriction;

                    Msg.Debug("Invoking recipe {0} on {1} over {2}...", actionRecipe.Name, field.Name, restriction);
                    SVModule.ApplyByOwner(actionRecipe, new Field[] { field }, false, jobController, cea);
                }
            }
        }

        /// <summary>
        /// Tests the field's stored series for the selected measure at time t. It yields false when
        /// the series is missing, when z or t falls outside the series range, or when no smoothing
        /// sample exists.
        /// </summary>
        private bool IsEventTriggered(EventDetectionChannelSubRecipe recipe, Field field, int channelIndex, int maskIndex, ZTRange range, int z, int t)
        {
            double[] series = null;
            ZTRange seriesZT = null;

            series = DataManager.Instance.GetSeries(recipe.SelectedMeasure, field, out seriesZT);

            if (series == null)
            {
                Msg.Error("The field {0} does not contain the measurement specified for event detection.", field);
                return false;
            }

            // Skip calculation if the measurement range doesn't overlap with the specified z-t point.

            if (!seriesZT.T.Overlaps(t) || !seriesZT.Z.Overlaps(z))
            {
                return false;
            }

            // The series is indexed from its own first time point; a series starting at T=5 stores
            // frame t=7 at index 2.
            int seriesFirstT = (seriesZT != null) ? seriesZT.T.Min : 0;
            double measure = series[t - seriesFirstT];

            // Smoothing averages up to SmoothingSize samples, walking backwards from the current
            // one in steps of the frame interval and stopping before index 0. With size 3,
            // interval 1 and index 1, only indices 1 and 0 exist, so the mean of two samples is
            // used.
            if (recipe.SmoothingSize > 1)
            {
                int seriesIndex = t - seriesFirstT;
                List<double> neighbors = new List<double>();

                for (int i = 0; i < recipe.SmoothingSize; ++i)
                {
                    if (seriesIndex < 0)
                    {
                        break;
                    }

                    neighbors.Add(series[seriesIndex]);
                    seriesIndex -= range.T.Interval;
                }

                if (neighbors.Count == 0)
                {
                    return false;
                }

                double[] samples = new double[neighbors.Count];
                neighbors.CopyTo(samples);

                measure = DravoNia.Utility.Statistics.CalcMean(samples);

                #region Debug Output

                if (Msg.DebugOn)
                {
                    Msg.Debug("Frame {0}: samples: ", t);

                    foreach (double d in samples)
                    {
                        Msg.Debug("{0} ", d);
                    }

                    Msg.Debug("Avg = {0}", measure);
                }

                #endregion // Debug Output
            }

            bool eventFound = false;

            // Both bounds are inclusive, and a negative bound is disabled. With MinCriteria 10 and
            // MaxCriteria -1, a measure of 12 triggers and 9 does not.
            if (recipe.MinCriteria < 0 || measure >= recipe.MinCriteria)
            {
                if (recipe.MaxCriteria < 0 || measure <= recipe.MaxCriteria)
                {
                    eventFound = true;
                }
            }

            return eventFound;
        }

        #endregion // Methods

        #region Event Handling Methods

        /// <summary>
        /// Runs the recipe in the background task.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleApplyRecipeStart(object sender, DoWorkEventArgs e)
        {
            // Unpacks the array built in Apply by position. The CancelEventArgs is new and not
            // linked to the caller's, so nothing set on it here reaches Apply.
            object[] args = (object[])e.Argument;
            CancelEventArgs cancle = new CancelEventArgs();

            if (args[0] is EventDetectionRecipe)
            {
                ApplyRecipe((EventDetectionRecipe)args[0], (Field[])args[1],
                    (IJobController)args[2], cancle);
            }
            else if (args[0] is SubregionProcessingRecipe)
            {
                ApplyRecipe((SubregionProcessingRecipe)args[0], (Field[])args[1],
                    (IJobController)args[2], cancle);
            }

            // The processed fields become the background result.
            e.Result = args[1];
        }

        private void HandleApplyRecipeDone(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// When a recipe is removed, it can't be set as the "latest recipe"
        /// anymore.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleObjectsRemoved(object sender, EventArgs e)
        {
            // Clears the last selected recipe if it is among the removed objects, which raises
            // RecipeSelectionChanged with null, and stops at the first match.
            ObjectsEventArgs objs = e as ObjectsEventArgs;
            if (e == null)
            {
                return;
            }

            for (int i = 0; i < objs.Objects.Length; i++)
            {
                if (objs.Objects[i] is EventDetectionRecipe)
                {
                    EventDetectionRecipe recipe = (EventDetectionRecipe)objs.Objects[i];
                    if (recipe == lastSelectedRecipe)
                    {
                        LastSelectedRecipe = null;
                        return;
                    }
                }
            }
        }

        private void HandleSelectionChanged(ObjectTreeView sender, IModel[] selected, IModel[] deselected)
        {
            // Only the first selected object is considered. Selecting anything other than an
            // event-detection recipe leaves the last selected recipe unchanged.
            if (selected != null && selected.Length > 0 && selected[0] is EventDetectionRecipe)
            {
                LastSelectedRecipe = selected[0] as EventDetectionRecipe;
            }
        }


        #endregion // Event Handling Methods

        /// <summary>
        /// Collects the features of one z/t frame that a subregion recipe would act on. Both output
        /// lists are created first, so they are non-null on every return. A false result means a
        /// failure was reported, and no path here adds to unmatchedObjects.
        /// </summary>
        protected bool getFeaturesToProcess(SubregionProcessingRecipe recipe, Field field, int z, int t, out List<Feature> matchedObjects, out List<Feature> unmatchedObjects)
        {
            matchedObjects = new List<Feature>();
            unmatchedObjects = new List<Feature>();

            if (recipe == null || field == null)
            {
                return false;
            }

            Image mask = ImagingUtility.GetMask(field, recipe.ChannelIndex, recipe.MaskIndex);

            HashSet<Feature> objects = null;

            // In Mask mode with extraction turned on, the objects are the connected regions of the
            // mask at this frame.
            if (recipe.FilterType == SubregionProcessingRecipe.FilterType_e.None && recipe.ExtractObjectsFromMask)
            {
                // This mode needs mask content at this exact frame; a missing or empty mask is an
                // error.
                if (mask == null || mask.IsEmptyBlock(z, t))
                {
                    Msg.Error("The specified mask does not exist or is empty.");
                    return false;
                }

                using (SVImage maskImage = FENDEVOManagedInterface.ConvertToSVImage(mask, z, t))
                {
                    objects = new HashSet<Feature>(ImagingUtility.ExtractObjectsFromImage(maskImage, z, t));
                }
            }
            else
            {
                if (mask != null)
                {
                    // Otherwise the objects are the field's features at this frame, limited to the
                    // mask when one exists. Finding none is only a warning and returns true with
                    // both lists empty.
                    objects = field.GetObjects(mask, z, t, true);
                }
                else
                {
                    objects = field.GetObjects(z, t, true);
                }

                if (objects == null || objects.Count == 0)
                {
                    Msg.Warning("There are no features at Z/T frame {0}/{1}", z, t);
                    return true;
                }
            }

            // Unfiltered mode matches every object. Measurement and Advanced filters fail, and any
            // other filter type returns true with nothing matched.
            if (recipe.FilterType == SubregionProcessingRecipe.FilterType_e.None)
            {
                matchedObjects.AddRange(objects.OfType<Feature>());
            }
            else if (recipe.FilterType == SubregionProcessingRecipe.FilterType_e.Measurement)
            {
                Msg.Error("Simple filtering is not currently supported.");
                return false;
            }
            else if (recipe.FilterType == SubregionProcessingRecipe.FilterType_e.Advanced)
            {
                Msg.Error("Advanced filtering is not currently supported.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// For one z/t frame, labels each connected region of the recipe's mask and crops it, with
        /// padding, into a temporary field. The action recipe runs there, and the resulting
        /// features are copied back and the masks are ORed into an 8-bit image that is written to
        /// the output mask at the end. Returns false if the images are missing or the action recipe
        /// cannot be used.
        /// </summary>
        protected bool processSubregions(SubregionProcessingRecipe recipe, Field field, int z, int t, IJobController jobController, CancelEventArgs cea)
        {
            Image channel = ImagingUtility.GetChannel(field, recipe.ChannelIndex);
            Image procChannel = channel;

            Image mask = ImagingUtility.GetMask(field, recipe.ChannelIndex, recipe.MaskIndex);

            if (procChannel == null || mask == null)
            {
                Msg.Error("Failed to get channel and/or mask image.");
                return false;
            }

            SVConnComponentsResult ccResult = new SVConnComponentsResult();
            SVRowWiseImage labelImage = new SVRowWiseImage();

            // Fills ccResult with the component count, areas and bounding boxes, and fills
            // labelImage with one label value per component.
            MaskConversion.LabelObjectMask(mask, z, t, ref ccResult, ref labelImage);

            SizeF scale = SizeF.Empty;

            // When the channel has an original, the processing image switches to it, and scale
            // holds the original-to-current size ratio. For example, a 2048-pixel-wide original
            // over a 512-pixel channel gives a width scale of 4. Otherwise scale stays empty and
            // no rescaling happens.
            if (recipe.UseOriginalResolution)
            {
                Image origImage = procChannel.GetOriginalImg();

                if (origImage != null)
                {
                    scale.Width = (float)origImage.Width / procChannel.Width;
                    scale.Height = (float)origImage.Height / procChannel.Height;

                    procChannel = origImage;
                }
            }

            int channelIndex = field.Channels.IndexOf(procChannel);
            int maskIndex = 0;
            // The output mask belongs to the channel actually processed. maskIndex starts at 0 and
            // is passed by reference, so the helper may change it.
            Image sedOutputMask = ImagingUtility.GetMask(field, channelIndex, ref maskIndex, true);

            // Accumulates each region's resulting mask at processing-image size and is committed
            // to the output mask once, after the loop.
            SVRowWiseImage subimageModifications = new SVRowWiseImage(procChannel.Width, procChannel.Height, 8);

            // Event raising and object registration are held back while many temporary fields are
            // created and removed; both are restored after the loop, and before an early return
            // from inside it.
            ObjectManager.Instance.SuppressEvents = true;
            // The previous tree-view flag is saved in old so that it can be restored on both exit
            // paths.
            ObjectManager.Instance.BeginObjectsRegistered();

            bool old = MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.IgnoreObjectsRegistered;

            // Negative padding is treated as none.
            int paddingSize = Math.Max(0, recipe.PaddingSize);

            MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.IgnoreObjectsRegistered = true;

            // Labels run from 1 to NumCC, and label 0 is the background.
            for (int labelVal = 1; labelVal <= ccResult.NumCC; ++labelVal)
            {
                // With the Size filter, components whose area falls outside the bounds are
                // skipped, and a negative bound is disabled. With MinSizeCriteria 50, a 30-pixel
                // component is skipped.
                if ((recipe.FilterType == SubregionProcessingRecipe.FilterType_e.Size) &&
                    ((recipe.MinSizeCriteria >= 0 && ccResult.CCArea[labelVal] < (uint)recipe.MinSizeCriteria) ||
                     (recipe.MaxSizeCriteria >= 0 && ccResult.CCArea[labelVal] > (uint)recipe.MaxSizeCriteria)))
                {
                    continue;
                }

                // region of interest, corresponding to object's bounding box (enlarged by padding, if any) 

                int xMin = Math.Max(0, ccResult.CCXMin[labelVal] - paddingSize);
                // The padded box is clamped to the processing image so that the crop stays inside
                // it.
                int yMin = Math.Max(0, ccResult.CCYMin[labelVal] - paddingSize);
                int xMax = Math.Min(procChannel.Width - 1, ccResult.CCXMax[labelVal] + paddingSize);
                int yMax = Math.Min(procChannel.Height - 1, ccResult.CCYMax[labelVal] + paddingSize);

                SVRoi roi = new SVRoi(xMin, yMin, xMax, yMax);

                // The box is scaled only when the original resolution is used, then rounded to
                // whole pixels for cropping.
                RectangleF bboxOriginalResolution = new RectangleF(roi.X0, roi.Y0, roi.Width, roi.Height);

                if (!scale.IsEmpty)
                {
                    bboxOriginalResolution = DrawUtil.Scale(bboxOriginalResolution, scale);
                }

                Rectangle targetBBox = DrawUtil.Round(bboxOriginalResolution, Rounding.Default);

                // ZT range is current point, bounding box is relative to original image.

                Image srcSubimage = procChannel.Clone(ZTRange.GetPointRange(z, t), targetBBox, true);

                // roiNeg is an 8-bit buffer the size of the box, and roiView receives the labels
                // under the box.
                SVRowWiseImage roiView = new SVRowWiseImage();
                SVRowWiseImage roiNeg = new SVRowWiseImage(roi.Width, roi.Height, 8);

                SVRowWiseImageProcessor.Default.GetRoi(labelImage, roi, roiView, 0);

                // keep only the foreground in thresholded image

                SVRowWiseImageProcessor.Default.Equals(roiView, labelVal, roiNeg);

                // Pixels equal to this label are kept, so neighbouring components that fall inside
                // the padded box are left out of the mask.
                Image dstMask = new Image();

                // convert rowWise to Image

                FENDEVOManagedInterface.ConvertFromSVRowWiseImage(roiNeg, dstMask, 0, 0);

                // At original resolution the mask is smaller than the crop and is resampled to
                // match, so channel and mask align in the temporary field.
                if (dstMask.Size != srcSubimage.Size)
                {
                    dstMask.Resample(srcSubimage.Size, -1, null, null);
                }

                // The temporary field holds the crop as channel 0 and the component mask as mask
                // 0, at a single frame.
                Field modifiedFov = new Field();

                ImagingUtility.AddChannel(modifiedFov, srcSubimage);
                ImagingUtility.AddMask(modifiedFov, dstMask, 0);

                // Apply the action recipe on the extracted subimage

                RecipeExecutionEventArgs execRcp = recipe.MatchedRecipe;
                // Every component uses the same MatchedRecipe action.
                IRecipe actionRecipe = ObjectManager.Instance.Find(execRcp.RecipeType, execRcp.RecipeName) as IRecipe;

                // Both early returns remove the temporary field and restore the suspended flags.
                // Merges from earlier components are not written to the output mask on these
                // paths.
                if (actionRecipe == null)
                {
                    Msg.Error("Failed to get specified action recipe: {0}", execRcp.RecipeName);
                    ObjectManager.Instance.Remove(modifiedFov);
                    MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.IgnoreObjectsRegistered = old;
                    ObjectManager.Instance.EndObjectsRegistered();
                    ObjectManager.Instance.SuppressEvents = false;
                    return false;
                }

                // Only direct self-invocation is refused here.
                if (actionRecipe == recipe)
                {
                    Msg.Error("An event-detection recipe cannot invoke itself.");
                    ObjectManager.Instance.Remove(modifiedFov);
                    MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.IgnoreObjectsRegistered = old;
                    ObjectManager.Instance.EndObjectsRegistered();
                    ObjectManager.Instance.SuppressEvents = false;
                    return false;
                }

                // The temporary field holds a single frame, so the action recipe is restricted to
                // point 0,0 whatever the source frame is.
                int frameZ = 0;
                int frameT = 0;

                ZTRange restriction = ZTRange.GetPointRange(frameZ, frameT);
                actionRecipe.Tags["Recipe Apply Range"] = restriction;

                // It's much too verbose for logging to get turned on in each invocation.

                Level old_lv = DravoNia.Utility.Logger.BaseVerbosity;
                // BaseVerbosity is reset after the status text is updated, and only when
                // ApplyByOwner returns normally.
                DravoNia.Utility.Logger.BaseVerbosity = Level.Log;

                SVModule.ApplyByOwner(actionRecipe, new Field[] { modifiedFov }, false, jobController, cea);

                MainForm.Instance.SetStatusPanelText(MainForm.Instance.LeftStatusPanel,
                    string.Format("Processed object {0}/{1} of frame {2},{3}", labelVal, ccResult.NumCC, z, t));

                DravoNia.Utility.Logger.BaseVerbosity = old_lv;

                // copy objects back to current fov and update mask.

                Point originalBBoxPos = new Point(roi.X0, roi.Y0);

                // The box origin is mapped to processing-image coordinates; a roi X0 of 100 with
                // scale 4 becomes 400.
                if (!scale.IsEmpty)
                {
                    originalBBoxPos = DrawUtil.Round(DrawUtil.Scale((PointF)originalBBoxPos, scale));
                }

                // Features left in the temporary field by the action recipe are copied to the
                // source field at the real z/t. Each copy is shifted by the box origin and named
                // after its label, so every feature from one component shares a name.
                HashSet<Feature> modifiedObjects = modifiedFov.GetObjects(frameZ, frameT, true);
                foreach (Feature modifiedObject in modifiedObjects)
                {
                    Feature fo = CopyFeatureToAnotherFOV(modifiedObject, field, procChannel, sedOutputMask, z, t);

                    fo.Shift(originalBBoxPos.X, originalBBoxPos.Y, z, t, true);

                    fo.Name = string.Format("Object_{0}", labelVal);
                }

                // copy subimage modifications to temp image

                if (subimageModifications != null)
                {
                    // Covers the crop's footprint at the box origin, sized by the mask, which
                    // after resampling matches the crop.
                    SVRoi targetRegion = new SVRoi(originalBBoxPos.X, originalBBoxPos.Y,
                        originalBBoxPos.X + dstMask.Width - 1, originalBBoxPos.Y + dstMask.Height - 1);

                    SVRowWiseImageProcessor.Default.GetRoi(subimageModifications, targetRegion, roiView, 0);

                    // Re-reads mask 0 from the temporary field so that changes made by the action
                    // recipe are picked up. The OR with what is already accumulated keeps earlier
                    // results where padded boxes overlap.
                    dstMask = ImagingUtility.GetMask(modifiedFov, 0, 0);

                    roiNeg = FENDEVOManagedInterface.ConvertToSVRowWiseImage(dstMask, frameZ, frameT);

                    SVRowWiseImageProcessor.Default.LogicalOr(roiNeg, roiView, roiNeg);

                    SVRowWiseImageProcessor.Default.CopyRoi(roiNeg, subimageModifications, targetRegion);
                }

                // Each temporary field is removed before the next component, while registration
                // and events are still suspended.
                ObjectManager.Instance.Remove(modifiedFov);
            }

            // commit temp image to current frame.

            if (subimageModifications != null && !subimageModifications.Size.IsEmpty)
            {
                // Writes the merged masks into the output mask at this frame only.
                FENDEVOManagedInterface.ConvertFromSVRowWiseImage(subimageModifications, sedOutputMask, z, t);
            }

            MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.IgnoreObjectsRegistered = old;
            ObjectManager.Instance.EndObjectsRegistered();
            ObjectManager.Instance.SuppressEvents = false;

            return true;
        }

        /// <summary>
        /// Clones a feature into another field at a single destination frame, copying its series
        /// and statistic measurements and its decision label. The copy is tagged with the
        /// destination channel and mask.
        /// </summary>
        public Feature CopyFeatureToAnotherFOV(Feature srcFeature, Field destFOV, Image destChannel, Image destMask, int destZ, int destT)
        {
            DravoNia.Imaging.ObjectLabelManager srcMgr = DataManager.Instance.GetDecisionLabelManager(srcFeature.Field);
            DravoNia.Imaging.ObjectLabelManager destMgr = DataManager.Instance.GetDecisionLabelManager(destFOV);

            // A destination with no template gets a copy of the source's, so the label copied
            // below can be found in it; a destination that has one keeps its own.
            if (destMgr != null && destMgr.LabelTmpl == null && srcMgr != null && srcMgr.LabelTmpl != null)
            {
                // The template is cloned so that the two fields do not share one label template
                // object.
                destMgr.LabelTmpl = srcMgr.LabelTmpl.Clone() as DravoNia.Imaging.LabelTemplate;
            }

            Feature destFeature = srcFeature.Clone();

            // This does NOT update the destination's field
            destFOV.AddFeature(destFeature);

            // To have the destination field's features update their field ref.
            destFeature.Field = destFOV;

            // -----------------------------------------------------------------
            int featureSID = DataManager.Instance.AcquireSampleID(srcFeature);
            // Sample IDs key the measurement data: the source feature's ID is read, and the
            // clone's ID receives the copies.
            int fovSID = DataManager.Instance.AcquireSampleID(destFeature);

            double[] series = null;

            string[] meaSeriesNames = DataManager.Instance.GetSeriesMeasures(featureSID, false);
            string[] meaStatsNames = DataManager.Instance.GetStatMeasures(featureSID, false);

            // ------------------------------------------------------------------
            // Copy series first
            ZTRange currentZTRange = null;
            ZTRange destZTRange = ZTRange.GetPointRange(destZ, destT);

            // The source series range is not carried over; every series is stored under the single
            // destination point.
            for (int si = 0; si < meaSeriesNames.Length; ++si)
            {
                series = DataManager.Instance.GetSeries(meaSeriesNames[si], featureSID, out currentZTRange);
                DataManager.Instance.AddSeries(meaSeriesNames[si], fovSID, destZTRange, series, true);
            }

            // ------------------------------------------------------------------
            // Copy stats secnods
            series = DataManager.Instance.GetValues(meaStatsNames, featureSID);
            DataManager.Instance.AddStats(meaStatsNames, fovSID, series);

            // ------------------------------------------------------------------
            // Copy label
            ObjectLabel label = (srcMgr != null) ? srcMgr.GetLabel(srcFeature) : null;
            // The label is matched by name in the destination's template, so a copied template
            // keeps the names aligned.
            if (label != null)
            {
                ObjectLabel destLabel = destMgr.LabelTmpl.GetLabelByName(label.Name);
                destMgr.Assign(destFeature, destLabel);
            }

            // -----------------------------------------------------------------
            destFeature.Tags["ChannelImg"] = destChannel;
            // MaskID is stored alongside the mask itself.
            destFeature.Tags["Mask"] = destMask;
            destFeature.Tags["MaskID"] = destMask.ID;

            // -----------------------------------------------------------------

            return destFeature;
        }

        /// <summary>
        /// Same field and range handling as the event-detection overload, but it runs
        /// processSubregions for every z/t frame. Its false result is ignored, so a failing frame
        /// does not stop later frames or fields.
        /// </summary>
        protected void ApplyRecipe(SubregionProcessingRecipe recipe, Field[] fields, IJobController jobController, CancelEventArgs cea)
        {
            if (recipe == null || fields == null)
            {
                throw new ArgumentNullException((recipe == null) ? "recipe" : "fields");
            }

            ZTRange restrictToZTRange = recipe.Tags["Recipe Apply Range"] as ZTRange;

            MainForm.Debug("Processing {0} fields...", fields.Length);

            if (fields.Length == 0)
            {
                return;
            }

            try
            {
                MainForm.Instance.SetStatusPanelText(MainForm.Instance.LeftStatusPanel,
                    string.Format("Processing Event Detection procedure {0} ...", recipe.Name));

                foreach (Field fov in fields)
                {
                    if (fov != null)
                    {
                        ZTRange range = ZTRange.GetRange(fov);
                        if (restrictToZTRange != null)
                        {
                            range = range.GetIntersection(restrictToZTRange);
                        }

                        if (!range.IsEmpty)
                        {
                            range = new ZTRange(range.T.Min, range.T.Max);

                            for (int z = range.Z.Min; z <= range.Z.Max; z += range.Z.Interval)
                            {
                                for (int t = range.T.Min; t <= range.T.Max; t += range.T.Interval)
                                {
                                    // Times each frame for the timing log.
                                    DateTime now = DateTime.Now;

                                    Msg.Debug("Processing {2} on frame {0},{1}", z, t, recipe.Name);

                                    processSubregions(recipe, fov, z, t, jobController, cea);

                                    Msg.Timing("Recipe {2} frame {0},{1} processing time = {3}",
                                        z, t, recipe.Name, PrettyPrinter.FormatTimeSpanInMilliseconds(DateTime.Now.Subtract(now).Ticks));
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // Runs even if processing throws, so every non-null field is updated and
                // completion is always reported.
                foreach (Field fov in fields)
                {
                    if (fov != null)
                    {
                        ObjectManager.Instance.Update(fov);
                    }
                }

                MainForm.Instance.SetStatusPanelText(MainForm.Instance.LeftStatusPanel,
                    string.Format("SubregionProcessing recipe {0} completed.", recipe.Name));
            }
        }

        /// <summary>
        /// Shared logger, also used by the static calls in this class.
        /// </summary>
        internal static LogMessenger Msg = new LogMessenger("SVEventDetection");

        /// <summary>
        /// Backing field for LastSelectedRecipe; writing it directly skips RecipeSelectionChanged.
        /// </summary>
        protected EventDetectionRecipe lastSelectedRecipe;

        // Can only have one instance
        protected static SVEventDetection instance = null;

        public static readonly string EventDetectionTag = "EventDetection";
    }
}
