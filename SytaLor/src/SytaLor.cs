/*
 * Provides a module that builds spatial-temporal recipes and decomposes a field channel into a
 * grid of spatially and temporally filtered images. It then runs each sub recipe's pre- and
 * post-processing on the grid cell that sub recipe picks. Apply checks the fields and either hands
 * ApplyRecipe to MainForm.BeginTask or calls it directly. ApplyRecipe calls GenSTDChannels, which
 * caches its Image[,] grid on the source channel image under STDChannelsTag so later runs can
 * reuse it. The last selected recipe is shared state: tree selection, removal events and
 * learn-mode panel edits change it through LastSelectedRecipe, and
 * SelectSpatialTemporalChannelSubRecipe maps the frame's active channel and mask to a sub recipe.
 * Display and hide events attach and detach per-frame handlers that drive the right side parameter
 * panel, and the popup handlers keep a toolbar button's chosen levels in its Tag.
 */
#region Using directives


using System;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;

using DevComponents.DotNetBar;

using DravoNia.Utility;
using DravoNia.Imaging;
using DravoNia.Recipe;
using DravoNia.Modeling;

using FENDEVO;

using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.Examination;
using ValbeVio.MainGUI.Examination.Thresholding;
using ValbeVio.SVRecognition.PreProcessing;
using ValbeVio.SVRecognition.PostProcessing;
using ValbeVio.SVEnhancement.Controls;

using SVCell.SytaLor.Views;
using SVCell.SytaLor.Recipes;
using SVCell.SytaLor.Controls;

using Image = DravoNia.Imaging.Image;
using ToolBarAndMenuManager = ValbeVio.MainGUI.DotNetBar.ToolBarAndMenuManager;

#endregion Using directives


namespace SVCell.SytaLor
{
	/// <summary>
	/// Summary description for SytaLor.
	/// </summary>
	[ModuleAttribute("Spatial Temporal")]
	public class SytaLor : SVModule
	{		
		#region Class fields

        // Constants.
        internal static LogMessenger Msg = new LogMessenger("SytaLor");

        // Singleton instance.
        protected static SytaLor instance = null;

        // Support.
        protected PreProcessing preProcessingModule = null;
        /// <summary>
        /// Both services are created once in the constructor and shared by every field, channel
        /// recipe and sub recipe that ApplyRecipe processes.
        /// </summary>
        protected PostProcessing postProcessingModule = null;

        // Property storage.
        protected string treeViewIconsName = "Red";
        /// <summary>
        /// Backing store for LastSelectedRecipe. Null means no recipe is selected, and
        /// SelectSpatialTemporalRecipe then creates one only when asked to.
        /// </summary>
        protected SpatialTemporalRecipe lastSelectedRecipe = null;

        // Event listener delegate.
        public event EventHandler RecipeSelectionChanged;

        /// <summary>
        /// Serves two roles: it is the right side panel tab key for the parameter panel, and it is
        /// the image tag key that holds a Hashtable of the spatial level (key 0) and temporal level
        /// (key 1) on confidence channels.
        /// </summary>
        public static readonly string SpatialTemporalTag = "ST Decomp";
        /// <summary>
        /// Tag key under which the Image[,] grid from GenSTDChannels is cached on the source
        /// channel image. The grid is indexed as [spatial level, temporal level].
        /// </summary>
        public static readonly string STDChannelsTag = "STDChannels~";

		#endregion Class fields
		

		#region Constructor

		// This is the default constructor for the spatial-temporal module, which creates
		// the pre- and post-processing services and registers the event listeners.
		public SytaLor()
		{
			// Initialize singleton instance.
			instance = this;

            // Initialize services.
            preProcessingModule = new PreProcessing(false);

            // Initialize services.
            postProcessingModule = new PostProcessing();

            // Register event listeners.
            MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.SelectionChanged +=
                new SelectionChangedHandler(HandleSelectionChanged);
            // The display and hide handlers attach and detach per-frame listeners, so every
            // RecognitionFrame shown after construction gets the right side panel and tab strip
            // wiring.
            ViewManager.Instance.ObjectDisplayed +=
                new EventHandler<ObjectDisplayedEventArgs>(HandleObjectDisplayed);
            ViewManager.Instance.ObjectHidden +=
                new EventHandler<ObjectHiddenEventArgs>(HandleObjectHidden);
            ObjectManager.Instance.ObjectsRemoved +=
                new EventHandler<ObjectsEventArgs>(HandleObjectsRemoved);
		}
		#endregion Constructor
		
		#region Properties

        /// <summary>
        /// Returns the most recently constructed module. It is null until the constructor has run.
        /// </summary>
        public static SytaLor Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Key into the main form's folder and recipe image lists, which RegisterTypes uses to pick
        /// this module's tree icons.
        /// </summary>
        public override string TreeViewIconsName
        {
            get { return treeViewIconsName; }
        }

        /// <summary>
        /// Setting this always raises RecipeSelectionChanged, even when the value is unchanged or
        /// null. The recipe itself is passed as the sender, with null event data.
        /// </summary>
        public SpatialTemporalRecipe LastSelectedRecipe
        {
            get { return lastSelectedRecipe; }
            set
            {
                lastSelectedRecipe = value;

                if (RecipeSelectionChanged != null)
                    RecipeSelectionChanged(lastSelectedRecipe, null);
            }
        }

		#endregion Properties
		

		#region Interface

        /// <summary>
        /// Only the top-level recipe type gets icons and the recipes tree view. The channel and sub
        /// recipe types are registered to this module without them, so they are not listed on their
        /// own in that tree.
        /// </summary>
        protected override void RegisterTypes()
        {
            ObjectManager.Instance.Register(
                typeof(SpatialTemporalRecipe), this,
                MainForm.Instance.FolderIconsList.Images[treeViewIconsName],
                MainForm.Instance.RecipeIconsList.Images[treeViewIconsName],
                MainForm.Instance.SVCellObjectExplorer.RecipesTreeView);
            ObjectManager.Instance.Register(
                typeof(SpatialTemporalChannelRecipe), this);
            ObjectManager.Instance.Register(
                typeof(SpatialTemporalChannelSubRecipe), this);
        }

        /// <summary>
        /// Builds a SpatialTemporalRecipeFrame when no view type is requested or when the requested
        /// type's simple name matches. Any other model or view type goes to the base
        /// implementation.
        /// </summary>
        public override IView GetObjectView(IModel m, Type viewType)
        {
            if (m is SpatialTemporalRecipe)
            {
                // Compares Type.Name only, so a type with the same simple name in any namespace
                // matches too.
                if (viewType == null || viewType.Name == "SpatialTemporalRecipeFrame")
                {
                    RecognitionFrame frame =
                        new SpatialTemporalRecipeFrame((SpatialTemporalRecipe)m);
                    // FitToImage runs before the frame is returned, so callers receive a view
                    // already scaled to its image.
                    frame.FitToImage();
                    return frame;
                }
            }

            // Falls back to general handling
            return base.GetObjectView(m, viewType);
        }

        /// <summary>
        /// Returns true only for a spatial-temporal recipe with no requested view type or one named
        /// SpatialTemporalRecipeFrame. Every other combination returns false.
        /// </summary>
        public override bool CanGetObjectView(IModel m, Type viewType)
        {
            if (m is SpatialTemporalRecipe)
            {
                if (viewType == null || viewType.Name == "SpatialTemporalRecipeFrame")
                    return true;
            }

            // Falls back to general handling
            return false;
        }

        /// <summary>
        /// SpatialTemporalRecipe is the one type this module builds itself; BuildDefault below
        /// creates it.
        /// </summary>
        public override bool IsBuildable(Type type)
        {
            if (type == typeof(SpatialTemporalRecipe)) return true;

            return base.IsBuildable(type);
        }

        /// <summary>
        /// Creates a ready-to-use recipe holding one channel recipe, which holds one sub recipe.
        /// Any other type yields null.
        /// </summary>
        public override IModel BuildDefault(Type type)
        {
            // For SpatialTemporalRecipe ...
            if (type == typeof(SpatialTemporalRecipe))
            {
                // Creates a spatial-temporal recipe.
                SpatialTemporalRecipe recipe =
                    new SpatialTemporalRecipe();

                // Gives it a name.
                int count = ObjectManager.Instance.GetObjectCount(
                    typeof(SpatialTemporalRecipe)) + 1;
                // The number is one more than the registered count. With two recipes already
                // registered, the new one is named SpatialTemporal Procedure 3.
                recipe.Name = "SpatialTemporal Procedure " + count;

                // Creates a default channel recipe.
                SpatialTemporalChannelSubRecipe subRecipe =
                    new SpatialTemporalChannelSubRecipe();
                // The channel recipe receives its sub recipe before it is attached. As a result,
                // ApplyRecipe neither throws for a missing channel recipe nor skips this channel
                // for lacking sub recipes.
                SpatialTemporalChannelRecipe channelRecipe =
                    new SpatialTemporalChannelRecipe();
                channelRecipe.AddSubRecipe(subRecipe, true);

                // Add channel recipe to recipe.
                recipe.AddChannelRecipe(channelRecipe,0);

                // Finally returns it.
                return recipe;
            }

            // Falls back to general handling
            return null;
        }

        /// <summary>
        /// Returns LastSelectedRecipe. A fresh recipe is created, imported and selected only when
        /// none is selected and create is true, so the result can be null. The created recipe is
        /// always named SpatialTemporal Procedure 1, unlike BuildDefault, which numbers by count.
        /// </summary>
        public SpatialTemporalRecipe SelectSpatialTemporalRecipe(bool create)
        {
            // Checks whether there's a selected recipe.
            if (LastSelectedRecipe == null)
            {
                // Creates one if requested.
                if (create)
                {
                    // Creates a recipe.
                    SpatialTemporalRecipe newRecipe =
                        new SpatialTemporalRecipe();

                    // Gives it a name.
                    newRecipe.Name = "SpatialTemporal Procedure 1";

                    // Recipe management.
                    ObjectManager.Instance.Import(newRecipe);

                    // Selects it.
                    this.LastSelectedRecipe = newRecipe;
                    // Selecting the recipe in the tree keeps the explorer in step with
                    // LastSelectedRecipe, which was set just above and has already raised
                    // RecipeSelectionChanged.
                    MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.SelectedObject = newRecipe;
                }
            }

            // Returns the recipe.
            return LastSelectedRecipe;
        }

        /// <summary>
        /// Convenience overload that discards the resolved mask index and the tagged flag returned
        /// by the full overload.
        /// </summary>
        public SpatialTemporalChannelSubRecipe SelectSpatialTemporalChannelSubRecipe(RecognitionFrame frame, bool create)
        {
            // Delegate routine.
            int activeSubRecipeIndex = 0;
            bool taggedRecipe = false;
            return SelectSpatialTemporalChannelSubRecipe(frame, ref activeSubRecipeIndex, create, ref taggedRecipe);
        }

        /// <summary>
        /// Resolves the sub recipe for the frame's active channel and mask. It selects or creates
        /// the recipe, reconfigures it from the displayed field, picks the channel recipe by the
        /// viewer's active channel index, and then looks up the sub recipe by the active mask
        /// index. activeSubRecipeIndex receives the mask index used. With create false, any missing
        /// piece yields null.
        /// </summary>
        public SpatialTemporalChannelSubRecipe SelectSpatialTemporalChannelSubRecipe(
            RecognitionFrame frame, ref int activeSubRecipeIndex, bool create, ref bool taggedRecipe)
        {
            // taggedRecipe is reset to false and is not set anywhere else in this method, so
            // callers always get false back.
            taggedRecipe = false;

            // Checks whether there's a selected recipe.
            SpatialTemporalRecipe recipe = SelectSpatialTemporalRecipe(create);
            if (recipe == null)
                return null;

            // Synchronizes recipe to displayed field.
            recipe.ConfigureBasedOn(frame.ActiveFov);
            // Each lookup changes recipe state as a side effect: the recipe is reconfigured from
            // the active field, and its active channel recipe index moves to the viewer's channel.
            recipe.ActiveChannelRecipeIndex = frame.Viewer.ActiveChannelIndex;

            // Gets channel recipe.
            SpatialTemporalChannelRecipe channelRecipe = recipe.ActiveChannelRecipe;
            if (channelRecipe == null)
                return null;

            // Finds the correct sub recipe by mask index.
            activeSubRecipeIndex = frame.Viewer.ActiveMaskIndex;
            // A negative mask index means the channel has no active mask. With create true, a mask
            // is added to the field, the viewer's tabs are rebuilt, and the index is read again
            // from the viewer.
            if (activeSubRecipeIndex < 0)
            {
                // Adds a new mask if requested.
                if (create)
                {
                    ImagingUtility.AddMask(frame.ActiveFov, frame.Viewer.ActiveChannelIndex);
                    frame.Viewer.UpdateTabs();
                    activeSubRecipeIndex = frame.Viewer.ActiveMaskIndex;
                }
            }
            // If the index is still negative after that attempt, or create was false, no mask
            // exists and there is no sub recipe to return.
            if (activeSubRecipeIndex < 0)
                return null;

            // Uses the mask index given to locate the corresponding sub recipe.
            SpatialTemporalChannelSubRecipe subRecipe = channelRecipe.GetSubRecipe(activeSubRecipeIndex, create);
            // GetSubRecipe receives the create flag. A null result is logged as an error only when
            // creation was requested; with create false, the null is returned silently.
            if (subRecipe == null)
                if (create)
                {
                    Msg.Error("Internal error: Failed to create subRecipe.");
                    return null;
                }

            return subRecipe;
        }

		// Applies the spatial-temporal recipe to specific fields.
		public override void Apply(IRecipe model, Field[] inputs, bool asyncMode, IJobController jobController, CancelEventArgs cea)
		{
			// Takes out the recipe from the wrapper.
			if (model == null)
				return;
			// A null model returns quietly. A non-null recipe of another type throws, naming both
			// the recipe type and this module.
			SpatialTemporalRecipe recipe = model as SpatialTemporalRecipe;
			if (recipe == null)
				throw new Exception(string.Format(
					"Recipe type {0} not supported by {1}.", model.GetType().Name, this.Name));

			// Validates settings.
			if (inputs.Length == 0)
				throw new ApplicationException("Please select the field(s) to be processed.");
			// Every field is checked for compatibility before anything runs, so one incompatible
			// field stops the whole apply with nothing processed. The summed BaseSpan is scaled
			// for BeginTask below; for example, two fields with spans 10 and 5 give 15, which is
			// passed as 15 * 9000 = 135000.
			int totalSpan = 0;
			foreach (Field field in inputs)
			{
				if (!recipe.IsCompatible(field))
					throw new ApplicationException(field.Name + " is incompatible with the selected recipe.");
				totalSpan += field.BaseSpan;
			}

			// Initiates the processing.
			if (asyncMode)
			{
				// Processes them one at a time for better user responsiveness.
				bool started = MainForm.Instance.BeginTask(
					new DoWorkEventHandler(HandleApplyRecipeStart),
					new object[] { recipe, inputs, jobController }, totalSpan * 9000,
					null, new RunWorkerCompletedEventHandler(HandleApplyRecipeDone));

				// Indicates to the user if the app is busy.
				if (!started)
					throw new ApplicationException("Please wait for the current task to be " +
						"completed before applying the recipe.");
			}
			else
			{
				// Applies the recipe all at once.
				ApplyRecipe(recipe, inputs, jobController);
			}


			// Repaints all fields.
			{
				// In async mode this block runs as soon as BeginTask returns, not when the task
				// finishes. Only fields whose top view is a RecognitionFrame are refreshed.
				ArrayList frames = new ArrayList();
				foreach (Field field in inputs)
				{
					// Updates views for image changes.
					RecognitionFrame frame = ViewManager.Instance.GetTopView(field) as RecognitionFrame;
					if (frame != null)
						frames.Add(frame);
				}
				foreach (IView frame in frames)
					if (frame != null) frame.UpdateView();
			}
		}

        #endregion Interface

        #region Support methods

        // Applies a spatial-temporal recipe to the specified fields.
        protected void ApplyRecipe(SpatialTemporalRecipe recipe, Field[] fields, IJobController controller)
        {
            // Null arguments throw. An empty field list returns after the debug message.
            if (recipe == null || fields == null)
                throw new ArgumentNullException(recipe == null ? "recipe" : "fields");
            MainForm.Debug("Processing {0} fields...", fields.Length);
            if (fields.Length == 0)
                return;
            // This check sits before the try, so throwing here leaves the status text and fields
            // untouched.
            if (recipe.ChannelRecipes.Length == 0)
                throw new ApplicationException(string.Format(
                    "There're no channel recipes defined for {0}.", recipe.Name));

            // Applies each channel recipe in sequence.
            try
            {
                // The status text is set inside the try, so the finally block always replaces it
                // with the completion message, even when a later step throws.
                MainForm.Instance.SetStatusPanelText(
                    MainForm.Instance.LeftStatusPanel,
                    string.Format("Processing spatialtemporal recipe {0} ...", recipe.Name));

                // Processing is limited by two sets of planar ranges.

                // First is the ZT-range of this apply.  This is the way the application
                // to limit the range of field processing.  Only part of the field will be
                // processed.  When Z-range or T-range is null it means that full range should
                // be used.
                ZTRange zRange =
                    recipe.Tags["Recipe Apply Range"] as ZTRange;

                // Apply recipe to each field sequentially. It is assumed that each field
                // has identical spaces and processing operations.
                foreach (Field field in fields)
                {
                    // The one-element array lets the pre- and post-processing services, which take
                    // field arrays, work on just this field.
                    Field[] singletonField = new Field[] { field };

                    if (field == null)
                        continue;

                    // Gets the ZT-range to apply to this field.  This is the intersection of
                    // zRange and the ZT-extent of field.
                    ZTRange ztRange = zRange;
                    // With a recipe-level range, the field's extent is clipped to it; without one,
                    // the field's full Z and T range is used. An empty result, such as a T range
                    // that does not overlap the field, skips the field entirely.
                    if (ztRange != null)
                        ztRange = ztRange.GetIntersection(field);
                    else
                        ztRange = ZTRange.GetRange(field);

                    if (ZTRange.IsNullOrEmpty(ztRange))
                        continue;

                    // For each channel recipe ...
                    int index = 0;
                    // index counts only non-null channel recipes, so the debug "n of m" can stop
                    // short of m when some entries are null.
                    foreach (SpatialTemporalChannelRecipe channelRecipe in recipe.ChannelRecipes)
                    {
                        if (channelRecipe == null)
                            continue;
                        index++;

                        MainForm.Debug(
                            "Processing channel recipe {0} ({1} of {2}).",
                            channelRecipe, index, recipe.ChannelRecipes.Length);
                        // If there're no masks, skips the processing.
                        if (channelRecipe.SubRecipes.Length == 0)
                            continue;

                        // Figures out the source channel image channel.
                        int channelIndex = (int)channelRecipe.ChannelID;
                        // ChannelID is cast to an index into the field's channels. A missing
                        // channel skips this channel recipe without an error.
                        Image inputImage = ImagingUtility.GetChannel(field, channelIndex);
                        if (inputImage == null)
                            continue;

                        // Generate spatial/temporal decomposed channels, used by all sub recipes, if needed.
                        int maxSpatialLevel = -1;
                        // Finds the deepest spatial and temporal level that any ready sub recipe
                        // needs, so one decomposition covers all of them. If no sub recipe is
                        // ready, both stay at -1.
                        int maxTemporalLevel = -1;
                        foreach (SpatialTemporalChannelSubRecipe subRecipe in channelRecipe.SubRecipes)
                            if (subRecipe != null && subRecipe.Ready)
                            {
                                maxSpatialLevel = Math.Max(maxSpatialLevel, subRecipe.SpatialLevel);
                                maxTemporalLevel = Math.Max(maxTemporalLevel, subRecipe.TemporalLevel);
                            }
                        // Read once per channel recipe and passed to GenSTDChannels. A cached grid
                        // is reused as it is unless one of the regeneration conditions below
                        // holds.
                        bool outputFilteredOnly = channelRecipe.OutputFilteredOnly;
                        Image[,] stdChannels =
                            inputImage.Tags[STDChannelsTag] as Image[,];
                        // The grid is regenerated when none is cached, when a needed level lies
                        // outside the cached grid, or when the channel recipe forces it. For
                        // example, a cached 2x3 grid holds spatial levels 0-1 and temporal levels
                        // 0-2, so a sub recipe needing spatial level 2 (2 >= 2) triggers
                        // regeneration. Regeneration covers only this field's T range.
                        if (stdChannels == null ||
                            maxSpatialLevel >= 0 && maxSpatialLevel >= stdChannels.GetLength(0) ||
                            maxTemporalLevel >= 0 && maxTemporalLevel >= stdChannels.GetLength(1) ||
                            channelRecipe.AlwaysGenerate)
                            if (!GenSTDChannels(
                                field, channelIndex,
                                maxSpatialLevel, maxTemporalLevel, outputFilteredOnly,
                                ztRange.T.Min, ztRange.T.Max,
                                ref stdChannels))
                            {
                                // A failed decomposition skips all sub recipes of this channel
                                // recipe. Processing still continues with the next channel recipe
                                // and field.
                                Msg.Error("Failed to generate spatial/temporal channels for {0} channel {1}.",
                                    field.Name, inputImage.Name);
                                continue;
                            }
                            
                        // For each mask in channel ...
                        for (int i = 0; i < channelRecipe.SubRecipes.Length; i++)
                        {
                            // i is the sub recipe's position and doubles as the mask index passed
                            // to the pre- and post-processing services, so null or unready entries
                            // keep their slots.
                            SpatialTemporalChannelSubRecipe subRecipe = channelRecipe.SubRecipes[i];
                            if (subRecipe == null || !subRecipe.Ready)
                                continue;

                            MainForm.Debug(
                                "Processing sub recipe {0} ({1} of {2}).",
                                subRecipe, i + 1, channelRecipe.SubRecipes.Length);
                            if (!subRecipe.Ready)
                                Msg.Error("Spatial-temporal recipe is not ready.");
                            else
                            {
                                // Processes the image in the selected channel using the selected spatial-temporal channel.
                                maxSpatialLevel = subRecipe.SpatialLevel;
                                maxTemporalLevel = subRecipe.TemporalLevel;
                                // The sub recipe's own levels pick one cell of the grid; the
                                // reused variables no longer hold the maxima computed above. A
                                // null cell is logged and skipped.
                                Image processedImage = stdChannels[maxSpatialLevel,maxTemporalLevel];
                                if (processedImage == null)
                                {
                                    Msg.Error("Specified spatial-temporal channel ({0},{1}) does not exist.",
                                        maxSpatialLevel, maxTemporalLevel);
                                    continue;
                                }

                                #region Save the confidence channel image.

                                // When requested, the chosen grid image is kept in the field as a
                                // channel. It is either appended as a new channel or written over
                                // the channel recorded on the sub recipe.
                                if (subRecipe.SaveConfidenceImage)
                                {
                                    // An index of 0 or less, or one past the last channel, means
                                    // no usable channel is recorded. In that case a new channel is
                                    // appended and its index is written back, so index 0 is never
                                    // reused. For example, with 3 channels an index of 0 or 3
                                    // appends a fourth channel and stores 3.
                                    if (subRecipe.ConfidenceImageChannel <= 0 ||
                                        subRecipe.ConfidenceImageChannel >= field.Channels.Count)
                                    {
                                        // Creates a new output channel.
                                        ObjectManager.Instance.BeginObjectsRegistered();
                                        try
                                        {
                                            // The clone becomes the new channel. The Begin/End
                                            // pair around this block brackets the registration of
                                            // that channel with the object manager.
                                            Image dst = (Image)processedImage.Clone(
                                                true, false);
                                            // The tags mark the channel as derived and record
                                            // which grid cell produced it, as a Hashtable with key
                                            // 0 for the spatial level and key 1 for the temporal
                                            // level.
                                            dst.Tags["Derived"] = bool.TrueString;
                                            Hashtable table = new Hashtable();
                                            table[0] = maxSpatialLevel;
                                            table[1] = maxTemporalLevel;
                                            dst.Tags[SpatialTemporalTag] = table;
                                            field.Channels.Add(dst);
                                            subRecipe.ConfidenceImageChannel = field.Channels.Count - 1;
                                        }
                                        finally
                                        {
                                            ObjectManager.Instance.EndObjectsRegistered(false);
                                        }
                                    }
                                    else
                                    {
                                        // The recorded channel must be an Image. If the cast gives
                                        // null, the error is logged and the sub recipe still goes
                                        // on to pre- and post-processing.
                                        Image dst = field.Channels[subRecipe.ConfidenceImageChannel] as Image;
                                        if (dst != null)
                                        {
                                            Hashtable table = new Hashtable();
                                            table[0] = maxSpatialLevel;
                                            table[1] = maxTemporalLevel;
                                            dst.Tags[SpatialTemporalTag] = table;
                                            // The existing channel keeps its identity: its tag is
                                            // refreshed and its pixels are copied from the grid
                                            // image.
                                            dst.CopyFrom(processedImage, true);
                                        }
                                        else
                                            Msg.Error("Internal error: Field {0} channel {1} is null.",
                                                field.Name, subRecipe.ConfidenceImageChannel);
                                    }
                                }

                                #endregion Save the confidence channel image.

                                // Applies the pre-processing recipe.
                                PreProcessing.SetModuleInput(field, channelIndex, i, processedImage);
                                // PreProcessing keys its input and output by field, channel index
                                // and sub recipe index i. SetModuleInput must therefore run before
                                // ApplyRecipe, and GetModuleOutput reads the result for the same
                                // key.
                                PreProcessingRecipe preProcessingRecipe =
                                    subRecipe.PreProcessingRecipe as PreProcessingRecipe;
                                Image outputImage = null;
                                if (preProcessingRecipe != null)
                                {
                                    this.preProcessingModule.ApplyRecipe(
                                        singletonField, channelIndex, i,
                                        preProcessingRecipe, ztRange, controller);

                                    outputImage = PreProcessing.GetModuleOutput(
                                        field, channelIndex, i);
                                }

                                // If preprocessing was idle, use the input image as output image.
                                if (outputImage == null)
                                    outputImage = processedImage;

                                // Applies the post-processing recipe.
                                PostProcessingRecipe postProcessingRecipe =
                                    subRecipe.PostProcessingRecipe as PostProcessingRecipe;
                                // Post-processing runs only when the sub recipe holds a
                                // PostProcessingRecipe. Each call gets its own DummyJobController
                                // rather than the controller passed to this method.
                                if (postProcessingRecipe != null)
                                {
                                    // Post-processing runs here on one field at a time with a flag
                                    // of true. The second pass after the loop runs the same recipe
                                    // over this field with a flag of false.
                                    this.postProcessingModule.ApplyRecipe(
                                        singletonField, channelIndex, i,
                                        postProcessingRecipe, ztRange, true, new DummyJobController());
                                    PostProcessing.GetModuleOutput(
                                        field, channelIndex, i);
                                }

                                MainForm.Debug(
                                    "Completed processing sub recipe {0} ({1} of {2}).",
                                    subRecipe, i + 1, channelRecipe.SubRecipes.Length);
                            }
                        }

                        MainForm.Debug(
                            "Completed processing channel recipe {0} ({1} of {2}).",
                            channelRecipe, index, recipe.ChannelRecipes.Length);
                    }

                    // For each channel recipe ...
                    index = 0;
                    // The second pass starts only after every channel recipe of this field has
                    // finished the first pass. It skips the same null and unready entries as the
                    // first pass.
                    foreach (SpatialTemporalChannelRecipe channelRecipe in recipe.ChannelRecipes)
                    {
                        if (channelRecipe == null)
                            continue;
                        index++;

                        // Uses the same ChannelID-to-index cast as the first pass, so the channel
                        // and mask keys match the ones used there.
                        int channelIndex = (int)channelRecipe.ChannelID;
         
                       // For each mask in channel ...
                        for (int i = 0; i < channelRecipe.SubRecipes.Length; i++)
                        {
                            SpatialTemporalChannelSubRecipe subRecipe = channelRecipe.SubRecipes[i];
                            if (subRecipe == null || !subRecipe.Ready)
                                continue;

                            // Applies the guided-partition recipe.
                            PostProcessingRecipe guidedPartitionRecipe =
                                subRecipe.PostProcessingRecipe as PostProcessingRecipe;
                            // A missing post-processing recipe is only noted, and the loop moves
                            // on to the next sub recipe.
                            if (guidedPartitionRecipe == null)
                            {
                                Msg.Note("NOT applying guided-partition to sub recipe {0} ({1} of {2}) because not defined.",
                                    subRecipe, i + 1, channelRecipe.SubRecipes.Length);
                                continue;
                            }
                                                                      
                            // This call passes the single current field, and it uses the
                            // ztRange of that field.
                            this.postProcessingModule.ApplyRecipe(
                                singletonField, channelIndex, i,
                                guidedPartitionRecipe, ztRange, false, new DummyJobController());
                        }
                    }
                }
            }
            finally
            {
                // Manually refreshes the processed fields.
                foreach (Field field in fields)
                    if (field != null)
                        ObjectManager.Instance.Update(field);

                // Every non-null field has been passed to ObjectManager.Update before this message
                // is shown, whether or not processing succeeded.
                MainForm.Instance.SetStatusPanelText(
                    MainForm.Instance.LeftStatusPanel,
                    string.Format("SpatialTemporal recipe {0} completed.", recipe.Name));
            }
        }

        // Applies a spatial-temporal sub recipe.
        protected void ApplyRecipe(SpatialTemporalChannelSubRecipe recipe, Field[] fields)
        {
            if (recipe == null || fields == null)
                throw new ArgumentNullException(recipe == null ? "recipe" : "fields");
            MainForm.Debug("Processing {0} fields...", fields.Length);
        }

        #endregion Support methods


        #region Decompositions

        /// <summary>
        /// Downsample image by a factor of 2 in both x and y.  Can downsample a block of sub-arrays by applying
        /// the filter in series to a T-range.
        /// </summary>
        private static bool SpatialDownsample(Image channelImage,ref Image outputImage,int tStart,int tStop,int tFreq)
        {
            // Prepares the output image.
            FENDEVOManagedInterface.PrepOutput(channelImage, ref outputImage);

            // PrepOutput prepares the output from the source image, and the extent is then set to
            // half the source's width and height.
            double outputWidth = channelImage.Extent.Width / 2;
            double outputHeight = channelImage.Extent.Height / 2;
            outputImage.Extent = FourSpace.FromXY(outputWidth, outputHeight, channelImage.Extent);

            // Processes the input image plane-by-plane.
            for (int t = tStart,s = 0; t <= tStop; t += tFreq, s++)
            {
                // Only Z plane 0 is read and written, for frames tStart, tStart+tFreq and so on up
                // to tStop. The using blocks dispose each plane's temporary SVImages.
                using (SVImage srcImage = FENDEVOManagedInterface.ConvertToSVImage(channelImage, 0, t))
                using (SVImage dstImage = new SVImage(
                    outputImage.Width, outputImage.Height, outputImage.Precision))
                {
                    // The wrapper downsamples one plane with a 5x5 kernel from srcImage into
                    // dstImage, which was sized to the halved output.
                    AlgInterface_m.SVCellAlgInterfaceWrapper.SpatialDownsample5x5
                        (srcImage, dstImage);

                    // Each result plane goes back into the same frame index t of the output, so
                    // frames outside the stepped range stay as PrepOutput left them.
                    FENDEVOManagedInterface.ConvertFromSVImage(dstImage, outputImage, 0, t);
                }
            }

            // Always reports success; an exception from any step reaches the caller instead.
            return true;
        }

        /// <summary>
        /// Builds a grid of (spatialLevel+1) x (temporalLevel+1) images from one channel. Each
        /// spatial level halves the previous level's image, then a chain of temporal filters runs
        /// on it. Each cell holds either the filtered sequence (outputFilteredOnly) or the absolute
        /// difference between a temporal level's input and its filtered result, upsampled back to
        /// the input size. Returns false on too few frames, a failed filter or any exception. On
        /// success the grid is cached on the source image under STDChannelsTag.
        /// </summary>
        public static bool GenSTDChannels(
            Field field, int channelIndex,
            int spatialLevel, int temporalLevel, bool outputFilteredOnly,
            int tStart, int tStop,
            ref Image[,] stdChannels)
        {
            // Gets the input image.
            Image inputImage = ImagingUtility.GetChannel(field, channelIndex);
            if (inputImage == null)
                return false;

            // Verifies that there's enough flexibility in the t direction.
            int tMin = 3;
            // The three-frame filter needs at least three frames, so both the image's span and the
            // range tStart..tStop must have three or more. For example, tStart 4 and tStop 5 give
            // 2 frames and fail.
            if (inputImage.Span < tMin || tStop - tStart + 1 < tMin)
            {
                Msg.Error("Not enough frames to perform temporal decomposition.");
                return false;
            }

            try
            {

                #region Spatial then Temporal downsample.

                // Allocate intermediate results.
                stdChannels = new Image[spatialLevel + 1, temporalLevel + 1];

                // First channel is the source.
                int zStart = 0;

                // Walks down the sequence of spatial decompositions.
                Image seqSourceImage = inputImage;
                // spatialDownsampledImage stays null on level 0, so that level works on the input
                // image at full size. From level 1 on, it holds the previous level's source, which
                // is halved again.
                Image spatialDownsampledImage = null;
                for (int spatialIndex = 0; spatialIndex <= spatialLevel; spatialIndex++)
                {
                    // Computes the space for the next level of spatial downsampled image.
                    int outWidth = seqSourceImage.Width / 2;
                    int outHeight = seqSourceImage.Height / 2;

                    // Spatial-downsamples image to form I_L from I_{L-1}.
                    if (spatialDownsampledImage != null)
                    {
                        int tFreq = 1;
                        Msg.Debug("Spatial downsample level {0}...", spatialIndex);
                        seqSourceImage = null;
                        // Halving runs over every frame from tStart to tStop and writes into a
                        // fresh image, so level k works on an image halved k times.
                        SpatialDownsample(
                            spatialDownsampledImage, ref seqSourceImage, tStart, tStop, tFreq);

                        // Updates the new image width and height.
                        outWidth = outWidth / 2;
                        outHeight = outHeight / 2;
                    }

                    // Subsamples the input images.
                    int tStep = 1;
                    // tStart1 and tStop1 are reset for each spatial level and then move inward as
                    // temporal levels are added.
                    int tStart1 = tStart;
                    Image tmpLImage = seqSourceImage;
                    // tStop is clipped to the last frame of this level's image, so a tStop beyond
                    // the span does not read missing frames.
                    int tStop1 = (int)Math.Min(seqSourceImage.Extent.Span - 1, tStop);
                    int tLeft = 0;
                    int tWidth = 3;
                    // Each temporal level filters the previous level's filtered sequence. Level 0
                    // uses a 3-frame window, and later levels use a 5-frame window.
                    for (int tIndex = 0; tIndex <= temporalLevel; tIndex++)
                    {
                        // Doubles the width used for temporal neighbors when not the first level.
                        if (tIndex == 0)
                            tWidth = 3;
                        else
                            tWidth = 5;
                        // The half width is 1 for the 3-frame window and 2 for the 5-frame window.
                        // Adding it to tStart1 moves to the first frame that has a full window on
                        // both sides.
                        int tHalfWidth = tWidth / 2;

                        // Computes the temporal step.
                        tStep = 1;
                        tStart1 += tHalfWidth;

                        // Create working and output images.
                        Image ptmpLImage = null;
                        // ptmpLImage receives this level's filtered frames and becomes tmpLImage
                        // for the next temporal level.
                        FENDEVOManagedInterface.PrepOutput(tmpLImage, ref ptmpLImage);

                        // Temporally downsamples image to form I_H.
                        Msg.Debug("Temporal downsample level {0} {1}...", spatialIndex, tIndex);
                        // Frames are filtered only where the whole window fits inside the valid
                        // range. For example, with tStart 0 and tStop 9, level 0 filters frames 1
                        // to 8; level 1 then starts at 3 and stops at 8 - 2 = 6, so it filters
                        // frames 3 to 6.
                        for (int t = tStart1; t <= tStop1 - tHalfWidth; t += tStep)
                        {
                            // Retrieves the previous I_L.
                            SVImage[] I_LCol = new SVImage[tWidth];
                            // tC runs from -tHalfWidth to +tHalfWidth, so the window holds frames
                            // t-1..t+1 or t-2..t+2.
                            for (int tD = 0, tC = -tHalfWidth; tD < tWidth; tD++, tC++)
                            {
                                // Window frames are read from Z plane 0 of tmpLImage. That is the
                                // spatial level's source on temporal level 0 and the previous
                                // filtered sequence afterwards.
                                int tIndex1 = t + tC * tStep;
                                I_LCol[tD] = FENDEVOManagedInterface.ConvertToSVImage(
                                    tmpLImage, zStart, tIndex1);
                            }

                            // Allocates the output image.
                            SVImage ptmpHImage = new SVImage(
                                tmpLImage.Width, tmpLImage.Height, tmpLImage.Precision);
                            try
                            {
                                // Level 0 uses the 3-frame filter and later levels use the 5-frame
                                // one. If the wrapper reports failure, the whole decomposition
                                // returns false at once.
                                if (tIndex == 0)
                                {
                                    if (!AlgInterface_m.SVCellAlgInterfaceWrapper.TemporalDownsample3(
                                        I_LCol, ptmpHImage))
                                        return false;
                                }
                                else
                                {
                                    if (!AlgInterface_m.SVCellAlgInterfaceWrapper.TemporalDownsample5(
                                        I_LCol, ptmpHImage))
                                        return false;
                                }

                                // Converts the image back to Image.
                                FENDEVOManagedInterface.ConvertFromSVImage(
                                    ptmpHImage, ptmpLImage, zStart, t);
                            }
                            finally
                            {
                                // The finally block releases the filter output plane both on
                                // success and on the early return.
                                if (ptmpHImage != null)
                                    ptmpHImage.Dispose();
                            }
                            Console.WriteLine();

                            // Performs cleanup.
                            for (int i = 0; i < tWidth; i++)
                                if (I_LCol[i] != null)
                                    I_LCol[i].Dispose();
                            // tLeft records the last frame filtered. It becomes the upper bound
                            // for the subtraction and for the next temporal level.
                            tLeft = t;
                        }
                        // Lowering tStop1 to the last filtered frame shrinks the range used by the
                        // subtraction and inherited by the next temporal level.
                        tStop1 = tLeft;

                        // Creates the difference image.
                        Msg.Debug("Subtraction level {0} {1}...", spatialIndex, tIndex);
                        // For each frame, the difference image holds the absolute difference
                        // between this level's input and its filtered output, which is the part
                        // the temporal filter changed.
                        Image ptmpBImage = null;
                        FENDEVOManagedInterface.PrepOutput(tmpLImage, ref ptmpBImage);
                        // The subtraction covers the same frames that were just filtered, tStart1
                        // through tStop1.
                        for (int t = tStart1; t <= tStop1; t += tStep)
                        {
                            // Converts the previous images to SVImage.
                            SVImage LImage = FENDEVOManagedInterface.ConvertToSVImage(tmpLImage, zStart, t);
                            try
                            {
                                SVImage HImage = FENDEVOManagedInterface.ConvertToSVImage(ptmpLImage, zStart, t);
                                try
                                {
                                    // Creates the difference image.
                                    SVImage BImage = new SVImage(
                                        tmpLImage.Width, tmpLImage.Height, tmpLImage.Precision);
                                    try
                                    {
                                        // AbsoluteDifference gives |L - H| per pixel. tStep is 1
                                        // here, so the copy loop that follows runs no iterations.
                                        SVImageProcessor.Default.Subtract(LImage, HImage, BImage,
                                            ArithmeticScheme.AbsoluteDifference);

                                        // Converts the image back to Image.
                                        FENDEVOManagedInterface.ConvertFromSVImage(BImage, ptmpBImage, zStart, t);

                                        // Marches t-index up on I_H.
                                        if (t < tStop1)
                                            for (int i = 1; i < tStep; i++)
                                                FENDEVOManagedInterface.ConvertFromSVImage(
                                                    BImage, ptmpBImage, zStart, t+i);
                                    }
                                    finally
                                    {
                                        if (BImage != null)
                                            BImage.Dispose();
                                    }
                                }
                                finally
                                {
                                    if (HImage != null)
                                        HImage.Dispose();
                                }
                            }
                            finally
                            {
                                if (LImage != null)
                                    LImage.Dispose();
                            }
                        }

                        // Spatially downsamples to smooth the output.
                        Image ptmpOut1, ptmpOut2;
                        // The cell stores either the filtered sequence (name prefix L) or the
                        // difference sequence (prefix C). The choice is made once for the whole
                        // grid.
                        if (outputFilteredOnly)
                        {
                            Msg.Debug("Spatial upsample Limage level {0} {1}...", spatialIndex, tIndex);
                            ptmpOut1 = ptmpLImage;
                            ptmpOut2 = ptmpLImage;
                        }
                        else
                        {
                            Msg.Debug("Spatial upsample Bimage level {0} {1}...", spatialIndex, tIndex);
                            ptmpOut1 = ptmpBImage;
                            ptmpOut2 = ptmpBImage;
                        }
                        // Upsamples spatialIndex times, doubling width and height each time, so
                        // every cell ends at the input's size. Level 0 cells are stored without
                        // resampling.
                        for (int spatialIndex1 = 0; spatialIndex1 < spatialIndex; spatialIndex1++)
                        {
                            // Prepares the output image.
                            ptmpOut2 = null;
                            FENDEVOManagedInterface.PrepOutput(ptmpOut1, ref ptmpOut2);
                            // The new extent is built from twice the current width and height,
                            // with the current image's extent as the base.
                            ptmpOut2.Extent = FourSpace.FromXY(
                                2*ptmpOut1.Width, 2*ptmpOut1.Height, ptmpOut1.Extent);

                            // Creates output stack.
                            Image postOutImage = null;
                            for (int t = 0; t < ptmpOut2.Span; t++)
                            {
                                // Frames left empty by the temporal trimming are skipped rather
                                // than upsampled.
                                if (ptmpOut1.IsEmptyBlock(0, t))
                                    continue;

                                using (SVImage sign = FENDEVOManagedInterface.ConvertToSVImage(ptmpOut1, 0, t))
                                using (SVImage bigsignImage = new SVImage(
                                   ptmpOut2.Width, ptmpOut2.Height, ptmpOut2.Precision))
                                {
                                    SVImageProcessor.Default.UpSample(sign, bigsignImage);

                                    // *** The up-sampled image should not be distorted if the input was distorted.
                                    // If last-level spatial decomposition, has to clip to original width and height
                                    // because of the Sub() forward-difference bug.
                                    if (spatialIndex1 == spatialIndex-1 &&
                                        (ptmpOut2.Width < inputImage.Width ||
                                        ptmpOut2.Height < inputImage.Height))
                                    {
                                        // On the final doubling, if halving lost a row or column,
                                        // the upsampled frame is copied into a zero-filled image
                                        // of the input's size. For example, if a 101-pixel width
                                        // comes back as 100, column 100 stays 0.
                                        using (SVImage smallbigsignImage =
                                            new SVImage(inputImage.Width, inputImage.Height, ptmpOut2.Precision))
                                        {
                                            smallbigsignImage.ConstFill(0);
                                            // The ROI spans the upsampled image's size from the
                                            // top-left corner, so the copy lands at the same
                                            // position in the larger target.
                                            SVRoi smallRoi = new SVRoi(0, 0, ptmpOut2.Width - 1, ptmpOut2.Height - 1);
                                            SVImageProcessor.Default.CopyRoi(bigsignImage, smallRoi, smallbigsignImage, smallRoi);
                                            // postOutImage is laid out like the input image and is
                                            // created on the first frame that needs it.
                                            if (postOutImage == null) 
                                                FENDEVOManagedInterface.PrepOutput(inputImage, ref postOutImage);
                                            FENDEVOManagedInterface.ConvertFromSVImage(smallbigsignImage, postOutImage, 0, t);
                                        }
                                    }
                                    else
                                        FENDEVOManagedInterface.ConvertFromSVImage(bigsignImage, ptmpOut2, 0, t);
                                }
                            }

                            // Reallocate next ptmpOut2 image from postOutImage.
                            // This is to guard from potentially alloc nxn image, 
                            // after the SVImageSetSpace() bug, which could be n^2 times bigger than needed.
                            if (spatialIndex1 == spatialIndex - 1 && postOutImage != null)
                                ptmpOut2 = postOutImage;
                            else
                                ptmpOut1 = ptmpOut2;
                        }
                        // Frames that were never written, such as those trimmed at each end by the
                        // temporal windows, are filled so that every frame of the stored cell has
                        // data.
                        for (int t = 0; t < ptmpOut2.Span; t++)
                            if (ptmpOut2.IsEmptyBlock(0, t))
                                ptmpOut2.FillBlock(0, t);

                        // Performs cleanup.
                        ptmpOut2.Name = string.Format("{2}{0}{1}",
                            spatialIndex, tIndex + 1, 
                            outputFilteredOnly ? "L" : "C");
                        // Names read prefix, then spatial level, then temporal level plus one. For
                        // example, spatial 1 and temporal 0 with differences gives C11.
                        stdChannels[spatialIndex, tIndex] = ptmpOut2;

                        // March up the sequential source image.
                        tmpLImage = ptmpLImage;
                    }

                    // March up the sequential source image with downsampled image.
                    spatialDownsampledImage = seqSourceImage;
                }

                // Cache these temporal-spatial channels into the source channel mask.
                inputImage.Tags[STDChannelsTag] = stdChannels;

                #endregion Spatially and then temporally downsample.

            }
            catch
            {
                // Any exception yields false. stdChannels may already hold the partly filled grid,
                // and nothing is cached.
                return false;
            }

            return true;
        }

        #endregion Decompositions


        #region Event handlers

        #region RecognitionFrame panel event handlers

        /// <summary>
        /// Toggles the spatial-temporal panel for the active RecognitionFrame from a checkable
        /// toolbar button. When checked, the panel is created once per frame and stored under
        /// SpatialTemporalTag, loaded with the active channel, and the right side panel is
        /// expanded. When unchecked, the side panel is only collapsed.
        /// </summary>
        public void OnGenSTDChannels(BaseItem item)
        {
            // Validates sender.
            ButtonItem buttonItem = item as ButtonItem;
            if (buttonItem == null)
                return;

            // Gets current recognition frame.
            RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (frame == null || frame.ActiveFov == null)
                return;
            if (frame.RightSidePanel == null)
                return;

            // If checked ...
            if (buttonItem.Checked)
            {
                // Ignores if not image is displayed.
                int channelIndex = frame.Viewer.ActiveChannelIndex;
                // A negative index means no channel is displayed, so the panel is left untouched.
                if (channelIndex < 0)
                    return;

                // Creates the spatial-temporal parameter panel.
                SpatialTemporalParamsPanel stPanel =
                    frame.RightSidePanel[SpatialTemporalTag] as
                    SpatialTemporalParamsPanel;
                // The panel is looked up by tag first, so its event handlers are attached only
                // when it is created for a frame and are not added again on later toggles.
                if (stPanel == null)
                {
                    // Sets up the right side panel and make it dockable.
                    stPanel = new SpatialTemporalParamsPanel();
                    stPanel.ViewMode = FendevoOpParamsPanel.OpViewMode.AutoPreview;
                    stPanel.Dock = DockStyle.Fill;
                    stPanel.OpExecuted += new EventHandler(stPanel_OpExecuted);
                    stPanel.PreviewStateChanged += new EventHandler(thresholdPanel_OpPreviewed);
                    stPanel.ButtonClicked += new EventHandler(stPanel_ButtonClicked);
                    frame.RightSidePanel[SpatialTemporalTag] = stPanel;
                }

                // Gets the currently-selected image port and the source channel image in it.
                Image image = ImagingUtility.GetChannel(frame.ActiveFov, channelIndex);

                // Enable, Init and Visible are set on every check, so an existing panel is
                // refreshed with the current channel.
                stPanel.Enable();
                stPanel.Init(image);
                stPanel.Visible = true;

                // preview is always true, so opening the panel always turns on its preview.
                bool preview = true;
                if (preview)
                    stPanel.Preview = preview;

                // Turns on the panel.
                frame.RightSidePanelExpanded = true;
                // Selecting the tab by the same tag lets UpdateThresholdControls find this panel
                // as the selected tab later.
                frame.RightSidePanel.SelectedTabName = SpatialTemporalTag;
            }

            // If unchecked ...
            else
            {
                frame.RightSidePanelExpanded = false;
            }
        }

        /// <summary>
        /// Handles only the generateChannels button. It builds the grid over the field's whole
        /// frame range using the panel's levels and output choice, stores the grid on the source
        /// image, and refreshes the panel. In learn mode it also writes the levels into the
        /// matching sub recipe, creating one if needed.
        /// </summary>
        private void stPanel_ButtonClicked(object sender, EventArgs e)
        {
            // Validate sender.
            SpatialTemporalParamsPanel panel = sender as SpatialTemporalParamsPanel;
            DataEventArgs dataEventArgs = e as DataEventArgs;
            if (panel == null || dataEventArgs == null)
                return;
            // The event data carries the clicked control, and that control's Name selects the
            // action.
            PanelEx button = dataEventArgs.Data as PanelEx;
            if (button == null)
                return;
            if (button.Name == "generateChannels")
            {
                // Ignores if no image is displayed.
                RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
                if (frame == null || frame.ActiveFov == null)
                    return;

                // Gets the active field and channel index.
                Field op = frame.ActiveFov;
                Image[,] stdChannels = null;
                int channelIndex = frame.Viewer.ActiveChannelIndex;
                // A missing channel is reported with its index, and nothing is generated.
                Image inputImage = ImagingUtility.GetChannel(op, channelIndex);
                if (inputImage == null)
                {
                    Msg.Error("Failed to get source channel image ({0}).", channelIndex);
                    return;
                }

                // Gets parameters.
                int spatialLevel = panel.paramsPanel.SpatialLevel;
                int temporalLevel = panel.paramsPanel.TemporalLevel;
                // OutputFilteredOnly comes from the panel itself, while the levels come from its
                // nested paramsPanel.
                bool outputFilteredOnly = panel.OutputFilteredOnly;
                // tStart 0 and tStop BaseSpan - 1 cover every frame; for a 20-frame field that is
                // 0..19.
                int tStart = 0;
                int tStop = op.BaseSpan-1;

                // Sets a wait cursor.
                using (MainForm.Instance.StartCursor(Cursors.WaitCursor))
                {
                    // Generates ST channels.
                    if (!GenSTDChannels(op, channelIndex, 
                        spatialLevel, temporalLevel, outputFilteredOnly,
                        tStart, tStop, ref stdChannels))
                        return;
                }

                // Caches these temporal-spatial channels into the source channel mask.
                inputImage.Tags[STDChannelsTag] = stdChannels;
                // A failed generation returned above, so the cache and the panel controls are only
                // touched after success.
                panel.UpdateControls();

                // If in learn mode sets the ST recipe.
                if (CoreModule.InLearnMode)
                    UpdateSpatialTemporalRecipe(spatialLevel, temporalLevel, true);
            }
        }

        /// <summary>
        /// In learn mode, copies the panel's selected levels and threshold parameters into the sub
        /// recipe for the active frame's channel and mask. Outside learn mode it only checks the
        /// sender and frame.
        /// </summary>
        private void stPanel_OpExecuted(object sender, EventArgs e)
        {
            // Validate sender.
            SpatialTemporalParamsPanel panel = sender as SpatialTemporalParamsPanel;
            if (panel == null)
                return;
            // The frame found here is only checked for null; the updates below look up the active
            // MDI child themselves.
            RecognitionFrame frame = panel.FindForm() as RecognitionFrame;
            if (frame == null)
                return;

            // Updates the ST recipe if in learn mode.
            if (CoreModule.InLearnMode)
            {
                int spatialLevel = panel.SelectedSpatialLevel;
                int temporalLevel = panel.SelectedTemporalLevel;
                UpdateSpatialTemporalRecipe(spatialLevel, temporalLevel, true);
                // The level update runs first and, with create true, may create the recipe, mask
                // and sub recipe that this threshold update then reuses.
                UpdateSpatialTemporalRecipe(panel.Params, true);
            }
        }

        /// <summary>
        /// Writes the levels into the sub recipe chosen by the active frame's channel and mask.
        /// With create false nothing is created, and any missing piece makes the call a no-op.
        /// </summary>
        public void UpdateSpatialTemporalRecipe(
            int spatialLevel, int temporalLevel, bool create)
        {
            // Validate sender.
            RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (frame == null)
                return;

            // Gets the selected ST recipe.
            SpatialTemporalChannelSubRecipe recipe = SelectSpatialTemporalChannelSubRecipe(frame, create);
            if (recipe == null)
                return;

            // Synchronizes the sub recipe.
            recipe.SpatialLevel = spatialLevel;
            recipe.TemporalLevel = temporalLevel;
        }

        /// <summary>
        /// Copies threshold settings into the active sub recipe and turns thresholding on. The
        /// ThresholdParams object is created when the sub recipe has none and create is true.
        /// </summary>
        public void UpdateSpatialTemporalRecipe(
            ThresholdParams sourceThresholdParams, bool create)
        {
            // Validate sender.
            RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (frame == null)
                return;

            // Gets the selected ST recipe.
            SpatialTemporalChannelSubRecipe recipe = SelectSpatialTemporalChannelSubRecipe(frame, create);
            if (recipe == null)
                return;

            // Syncs threhsold recipe.
            ThresholdParams targetThresholdParams = recipe.ThresholdRecipe;
            if (targetThresholdParams == null)
                if (create)
                {
                    targetThresholdParams = new ThresholdParams();
                    recipe.ThresholdRecipe = targetThresholdParams;
                }
            // Re-checks the property, so with create false and no threshold recipe the method
            // returns without copying or enabling thresholding.
            if (recipe.ThresholdRecipe == null)
                return;
            ThresholdParams.CopyThresholdParams(sourceThresholdParams, recipe.ThresholdRecipe);
            // Thresholding is switched on after every copy, whatever its earlier value.
            recipe.ApplyThresholding = true;
        }

        private void thresholdPanel_OpPreviewed(object sender, EventArgs e)
        {
            // Validate sender.
            SpatialTemporalParamsPanel panel = sender as SpatialTemporalParamsPanel;
            if (panel == null || !panel.Visible)
                return;
            RecognitionFrame frame = panel.FindForm() as RecognitionFrame;
            if (frame == null)
                return;
        }

        #endregion RecognitionFrame panel event handlers

        /// <summary>
        /// Runs as the BeginTask work handler. It unpacks the recipe, fields and job controller in
        /// the order Apply packed them, and sets the field array as the task result.
        /// </summary>
        private void HandleApplyRecipeStart(
            object sender, DoWorkEventArgs e)
        {
            // Calls inheritance.
            object[] parms = (object[])e.Argument;
            ApplyRecipe(
                (SpatialTemporalRecipe)parms[0], (Field[])parms[1],
                (IJobController)parms[2]);
            e.Result = parms[1];
        }

        private void HandleApplyRecipeDone(
            object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Clears LastSelectedRecipe, which raises RecipeSelectionChanged, when the removed objects
        /// include the selected recipe. It stops at the first match.
        /// </summary>
        private void HandleObjectsRemoved(object sender, EventArgs e)
        {
            // Sanity check.
            ObjectsEventArgs oea = e as ObjectsEventArgs;
            if (e == null)
                return;
            // Objects are compared with the stored selection by reference.
            for (int i = 0; i < oea.Objects.Length; i++)
                if (oea.Objects[i] is SpatialTemporalRecipe)
                {
                    SpatialTemporalRecipe model = (SpatialTemporalRecipe)oea.Objects[i];
                    if (model == lastSelectedRecipe)
                    {
                        // Invalidates the currently-selected transform recipe.
                        this.LastSelectedRecipe = null;
                        return;
                    }
                }      
        }

        /// <summary>
        /// Wires four per-frame listeners whenever a RecognitionFrame is displayed, and
        /// HandleObjectHidden removes the same four. The direct cast throws if the event data is of
        /// another type.
        /// </summary>
        protected void HandleObjectDisplayed(object sender, EventArgs e)
        {
            ObjectDisplayedEventArgs odea = (ObjectDisplayedEventArgs)e;

            // Assign right panel only for the recognition frame.
            RecognitionFrame frame = odea.Display as RecognitionFrame;
            if (frame == null)
                return;
            // The side panel and tab listeners keep the spatial-temporal panel enabled and loaded
            // with the active channel. The drag listeners decide which drops the channel tabs
            // accept.
            frame.RightSidePanelExpandedChanged += new ExpandChangeEventHandler(
                HandleRightSidePanelExpandedChanged);
            frame.Viewer.AfterLastClickedTabItemChanged += new EventHandler(
                HandleVisibleMaskIndexChanged);

            // Registers event listeners.
            frame.Viewer.ChanTabs.DragEnter += new DragEventHandler(
                HandlePrimaryTabStripDragEnter);
            frame.Viewer.ChanTabs.DragDrop += new DragEventHandler(
                HandlePrimaryTabStripDragDrop);
        }

        /// <summary>
        /// Removing new delegate instances works because delegates to the same method and target
        /// compare equal. Each -= therefore undoes the matching += from HandleObjectDisplayed.
        /// </summary>
        protected void HandleObjectHidden(object sender, EventArgs e)
        {
            ObjectHiddenEventArgs oheargs = (ObjectHiddenEventArgs)e;
            ViewManager viewManager = sender as ViewManager;
            if (oheargs == null || viewManager == null)
                return;
            RecognitionFrame frame = viewManager.GetTopView(oheargs.Model)
                as RecognitionFrame;
            if (frame != null)
            {
                frame.RightSidePanelExpandedChanged -= new ExpandChangeEventHandler(
                    HandleRightSidePanelExpandedChanged);
                frame.Viewer.AfterLastClickedTabItemChanged -= new EventHandler(
                    HandleVisibleMaskIndexChanged);

                // Deregisters event listeners.
                frame.Viewer.ChanTabs.DragEnter -= new DragEventHandler(
                    HandlePrimaryTabStripDragEnter);
                frame.Viewer.ChanTabs.DragDrop -= new DragEventHandler(
                    HandlePrimaryTabStripDragDrop);
            }
        }

        /// <summary>
        /// Passes -1 for both the channel and the mask to UpdateThresholdControls.
        /// </summary>
        private void HandlePanelSelectionChanged(object sender, EventArgs e)
        {
            // No channels yet; update the control with invalid channel index to turn off all masks.
            UpdateThresholdControls(sender as RecognitionFrame, -1, -1, false);
        }

        /// <summary>
        /// Responds to a tab change in the viewer by reloading the panel with the viewer's active
        /// channel.
        /// </summary>
        private void HandleVisibleMaskIndexChanged(object sender, EventArgs e)
        {
            // Validates sender.
            FieldViewer viewer = sender as FieldViewer;
            if (viewer == null)
                return;
            RecognitionFrame frame = viewer.FindForm() as RecognitionFrame;
            if (frame != null)
                UpdateThresholdControls(frame, viewer.ActiveChannelIndex, viewer.ActiveMaskIndex, false);
        }

        /// <summary>
        /// Enables the stored panel when the side panel expands and disables it when it collapses.
        /// Frames without the panel are ignored.
        /// </summary>
        private void HandleRightSidePanelExpandedChanged(object sender, ExpandedChangeEventArgs e)
        {
            RecognitionFrame frame = ((Control)sender).FindForm() as RecognitionFrame;
            if (frame == null)
                return;
            if (frame.RightSidePanel == null)
                return;
            SpatialTemporalParamsPanel stPanel =
                frame.RightSidePanel[SpatialTemporalTag] as SpatialTemporalParamsPanel;
            if (stPanel == null)
                return;
            if (frame.RightSidePanelExpanded)
            {
                stPanel.Enable();
            }
            else
            {
                stPanel.Disable();
            }
        }

        /// <summary>
        /// Only the first selected object is considered. Selecting any other kind of object leaves
        /// LastSelectedRecipe as it was.
        /// </summary>
        private void HandleSelectionChanged(ObjectTreeView sender, IModel[] selected, IModel[] deselected)
        {
            // Applies to SpatialTemporalRecipe.
            if (selected != null && selected.Length > 0 &&
                selected[0] is SpatialTemporalRecipe)
            {
                // Makes the selected recipe the "Last Selected Recipe".
                this.LastSelectedRecipe = selected[0] as SpatialTemporalRecipe;
            }
        }

        /// <summary>
        /// Accepts a drag carrying an OperatorPin under the "op param" format only when it is an
        /// input pin of type Image. Anything else leaves Effect unchanged.
        /// </summary>
        private void HandlePrimaryTabStripDragEnter(object sender, DragEventArgs e)
        {
            // Validates the drag object.
            OperatorPin pin = e.Data.GetData("op param") as OperatorPin;
            if (pin == null || !pin.IsInput || !pin.Type.Equals(typeof(Image)))
                return;

            // Allows the drag-n-drop of Images against this panel.
            e.Effect = DragDropEffects.Copy;
        }

        private void HandlePrimaryTabStripDragDrop(object sender, DragEventArgs e)
        {
        }

        /// <summary>
        /// Refreshes the panel only when the side panel is expanded, exists, and currently shows
        /// the spatial-temporal tab.
        /// </summary>
        private void UpdateThresholdControls(
            RecognitionFrame frame, int channelIndex, int maskIndex, bool forceOn)
        {
            // Validates.
            if (!frame.RightSidePanelExpanded)
                return;
            if (frame.RightSidePanel == null)
                return;
            if (frame.RightSidePanel.SelectedTabName != SpatialTemporalTag)
                return;
            SpatialTemporalParamsPanel panel =
                frame.RightSidePanel[SpatialTemporalTag] as
                SpatialTemporalParamsPanel;
            if (panel == null)
                return;

            // Gets the currently-selected image port and the source channel image in it.
            Image image = ImagingUtility.GetChannel(frame.ActiveFov, channelIndex);

            // Inits and enables the panel activity flag.
            panel.Init(image);
            panel.Visible = true;
        }

        #endregion Event handlers
        
        #region Button OnPopupContainerLoad Event Handlers

        /// <summary>
        /// Fills the GenSTDChannels button's popup with a level picker and restores the two combo
        /// box indices that OnPopupContainerUnload saved in the button's Tag. Other buttons go to
        /// the base handler.
        /// </summary>
        public override void OnPopupContainerLoad(BaseItem item)
        {
            // Validate sender.
            ButtonItem buttonItem = item as ButtonItem;
            if (buttonItem == null)
                return;

            // Edit panels.
            Control editPanel = null;

            // Finds the ButtonItem's PopupContainerControl and delegate to it.
            string itemName = ToolBarAndMenuManager.Instance.GetItemBaseName(
                buttonItem.Name);

            // Initializes spatial-temporal decomposition editing UI.
            if (itemName == "GenSTDChannels")
            {
                STDParamsPanel panel = new STDParamsPanel();
                // Index 0 is the default for both combo boxes. It is replaced when the Tag holds a
                // saved int[] of {spatial, temporal}.
                panel.spatialParamComboBox.SelectedIndex = 0;
                panel.temporalParamComboBox.SelectedIndex = 0;
                if (item.Tag is int[])
                {
                    panel.spatialParamComboBox.SelectedIndex = ((int[])item.Tag)[0];
                    panel.temporalParamComboBox.SelectedIndex = ((int[])item.Tag)[1];
                }
                editPanel = panel;
            }

            // Delegates when no edit panel found.
            if (editPanel == null)
            {
                // No matching edit panel means another button, so the base class handles its
                // popup.
                base.OnPopupContainerLoad(item);
                return;
            }

            // Loads the editPanel onto the PopupContainerControl.
            PopupContainerControl popup = buttonItem.PopupContainerControl;
            popup.Controls.Add(editPanel);
            editPanel.Location = popup.ClientRectangle.Location;
            // The panel is placed at the popup's client origin, and the popup is resized to the
            // panel's size.
            popup.ClientSize = editPanel.Size;
        }

        /// <summary>
        /// Saves the combo box selections into the button's Tag as {spatial, temporal} so the next
        /// load restores them. Nothing is saved if the popup's active control is not the level
        /// panel.
        /// </summary>
        public override void OnPopupContainerUnload(BaseItem item)
        {
            // Validate inputs.
            ButtonItem buttonItem = item as ButtonItem;
            if (buttonItem == null)
                return;

            // Updates algorithm parameters according to selected tool UI.
            string itemName = ToolBarAndMenuManager.Instance.GetItemBaseName(item);
            if (itemName == "GenSTDChannels")
            {
                STDParamsPanel panel = buttonItem.PopupContainerControl.ActiveControl as STDParamsPanel;
                if (panel != null)
                    buttonItem.Tag = new int[] {
                        panel.spatialParamComboBox.SelectedIndex, 
                        panel.temporalParamComboBox.SelectedIndex};
            }
        }

        #endregion Button OnPopupContainerLoad Event Handlers
	}
}
