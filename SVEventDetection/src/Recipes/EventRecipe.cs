using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.Serialization;

using DravoNia.Recipe;
using DravoNia.Imaging;
using DravoNia.Modeling;
using ValbeVio.SVEventDetection.EventSoftMatching;

using System.Xml.Serialization;
using ValbeVio.MainGUI.Modules;

namespace ValbeVio.SVEventDetection.Recipes
{
    // This is the sub-procedure inside the Event Detection Procedure used for processing data in a single frame
    [Serializable]
    [Model(Name = "Event Detection Channel Sub Procedure" )]

    public class EventDetectionChannelSubRecipe : ModelBase
    {
        /// <summary>
        /// This back-reference is not written out; the channel's OnDeserialized sets it again
        /// through AddSubRecipe.
        /// </summary>
        [NonSerialized]
        protected EventDetectionChannelRecipe parentRecipe;
        EventSoftMatchingRecipe esmRecipe;

        #region Serializable Properties

        // By default, we are saving all the data
        [OptionalField]
        bool saveMeasurement = true;
        protected string selectedMeasure = string.Empty;
        /// <summary>
        /// -1 means this limit is not set; Ready needs at least one limit to be &gt;= 0.
        /// </summary>
        protected double minCriteria = -1;
        protected double maxCriteria = -1;

        protected int minPeriod = 1;
        protected int smoothingSize = 1;

        protected bool switchOnlyOnce;

        /// <summary>
        /// When an older file lacks this field it still loads, but the formatter does not run the
        /// initializer, so the value is 0 rather than 0.05.
        /// </summary>
        [OptionalField]
        protected float neighborhoodRange = 0.05f;

        /// <summary>
        /// Clone calls Clone on both offsets without a null check, so they must stay non-null.
        /// </summary>
        protected OffsetInfo beginOffsetInfo = new OffsetInfo();
        protected OffsetInfo endOffsetInfo = new OffsetInfo();

        protected bool allowOverlap;

        protected RecipeExecutionEventArgs noneventRecipe;

        protected RecipeExecutionEventArgs eventRecipe;

        /// <summary>
        /// May be null; the constructor leaves it unset and Clone copies null through.
        /// </summary>
        protected OffsetInfo singleFrameOffset;
        #endregion

        #region Runtime Properties (not serializable)
        public bool Ready
        {
            get
            {
                // At least one threshold must be set (0 counts as set, -1 does not) and at least
                // one procedure must be chosen. For example, min -1 and max 0 with only an event
                // recipe is ready.
                return ((minCriteria >= 0 || maxCriteria >= 0) && (noneventRecipe != null || eventRecipe != null));
            }
        }

        [ModelRelation]
        public EventDetectionChannelRecipe ParentRecipe
        {
            get { return parentRecipe; }
            set { parentRecipe = value; }
        }

        public EventSoftMatchingRecipe EventSMRecipe
        {
            get { return esmRecipe; }
            set 
            {
                // Setting a recipe points its parent at this sub-recipe. Setting null leaves the
                // previous recipe's parent untouched.
                esmRecipe = value;
                if (esmRecipe != null)
                    esmRecipe.ParentRecipe = this;
            }
        }

        /// <summary>
        /// This is the type of measurement used for discriminating events, and can be the name of
        /// an object measure or a field measure.
        /// </summary>
        [ModelProperty]
        public string SelectedMeasure
        {
            get { return selectedMeasure; }
            set { selectedMeasure = value; }
        }

        /// <summary>
        /// Minimum criteria for event detection; or whatever value the front-end was programmed to visualize.
        /// </summary>
        [ModelProperty]
        public double MinCriteria
        {
            get { return minCriteria; }
            set { minCriteria = value; }
        }

        /// <summary>
        /// Maximum criteria for event detection; or whatever value the front-end was programmed to visualize.
        /// </summary>
        [ModelProperty]
        public double MaxCriteria
        {
            get { return maxCriteria; }
            set { maxCriteria = value; }
        }

        /// <summary>
        /// Everything we consider event must last at least as long as this parameter. Frames that make less can
        /// therefore be bundled together and considered as one no-event sequence.
        /// </summary>
        [ModelProperty]
        public int MinPeriod
        {
            get { return minPeriod; }
            set { minPeriod = value; }
        }

        /// <summary>
        /// The measurement that we're using to discriminate between events must be averaged over how
        /// many frames? This prevent signal from spiking or varying too quickly. The averaging window chosen
        /// here is symmetrically centered at the frame being considered.
        /// </summary>
        [ModelProperty]
        public int SmoothingSize
        {
            get { return smoothingSize; }
            set { smoothingSize = value; }
        }


        /// <summary>
        /// This is used to decide if this sub-procedure is applied only once to an entire sequence of frames. If true, once the 
        /// criterion is satisfied by a frame in the stream, everything that comes after that will be censored by a single range
        /// as an event window. The next stream coming into the procedure will be subjected to the sub-procedure once again.
        /// </summary>
        [ModelProperty]
        public bool SwitchOnlyOnce
        {
            get { return switchOnlyOnce; }
            set { switchOnlyOnce = value; }
        }

        /// <summary>
        /// Sometime when there's variation in signal amongst a sequence of event frames, some frames are slightly over/under
        /// the threshold.  Switch only once determines the end of the window based on the first frame under the threshold; however
        /// sometimes (with powder for example) a stretch of frames with a particularly large variation in signal at the beginning
        /// might be the one end of the boundary, which will result in a shorter event sequence range than needed. The neighborhood
        /// range dictates the lower (initial value times the neighborhoodRange) of signal  value that the sequencer will classify
        /// as part of the extended event sequence.
        /// </summary>
        [ModelProperty]
        public float NeighborhoodRange
        {
            get { return neighborhoodRange; }
            set { neighborhoodRange = value; }
        }


        /// <summary>
        /// Event measurements are output with the event detection module for logging purposes. The event measurements
        /// are output as an ROI measurement data object, which logically is the only way the can be recorded.
        /// </summary>
        [ModelProperty]
        public bool SaveMeasurement
        {
            get { return true; }
            set { saveMeasurement = value; }
        }

        /// <summary>
        /// Sometime we don't want to include the frame that triggerd the event since there's variation in signal
        /// even before the event that we want to take into account. We may also want to capture the third or fourth
        /// frame when there's some delay between signal commencement and the actual event we are trying to capture.
        /// BeginOffset allows us to specify that the first "n" frames be a part of the event.
        /// </summary>
        [ModelProperty]
        // We may want to include more frames at the begining of the event frame, and this allows us to set the offset
        public OffsetInfo BeginOffset
        {
            get { return beginOffsetInfo; }
            set { beginOffsetInfo = value; }
        }

        /// <summary>
        /// The variation of signal can extend beyond the triggering event. EndOffset allows us to
        /// capture the "n"th event as the last part of the event being considered.
        /// </summary>
        [ModelProperty]
        // We may want to include more frames at the end of the event frame, and this allows us to set the offset
        public OffsetInfo EndOffset
        {
            get { return endOffsetInfo; }
            set { endOffsetInfo = value; }
        }

        /// <summary>
        /// AllowOverlap primarily applies when SwitchOnlyOnce criterion is true. This can be set to false if one wants
        /// only non-overlapping events to exist, and as frames arrive, if they lie within an event window, the processing is ignored.
        /// </summary>
        [ModelProperty]
        public bool AllowOverlap
        {
            get { return allowOverlap; }
            set { allowOverlap = value; }
        }

        /// <summary>
        /// We may want to run a vision procedure on non-event frames; this recipe is launched in this case. This recipe can be
        /// specified inside the procedure.
        /// </summary>
        [ModelProperty]
        public RecipeExecutionEventArgs NonEventRecipe
        {
            get { return noneventRecipe; }
            set { noneventRecipe = value; }
        }

        /// <summary>
        /// The recipe that is ran whenever a positive event is detected.
        /// </summary>
        [ModelProperty]
        public RecipeExecutionEventArgs EventRecipe
        {
            get { return eventRecipe; }
            set { eventRecipe = value; }
        }

        /// <summary>
        /// If we are considering what the state of the stage should be from the vantage point of a single frame, this is how the offset
        /// is specified (if at all).
        /// </summary>
        [ModelProperty]
        public OffsetInfo SingleFrameOffset
        {
            get { return singleFrameOffset; }
            set { singleFrameOffset = value; }
        }

        #endregion
        public EventDetectionChannelSubRecipe()
        {
            // Overrides the string.Empty initializer, so a new instance has a null measure.
            SelectedMeasure = null;
            MinCriteria = -1;
            MaxCriteria = -1;
            MinPeriod = 1;
            SmoothingSize = 1;
            SwitchOnlyOnce = false;
            BeginOffset = new OffsetInfo();
            EndOffset = new OffsetInfo();
            AllowOverlap = false;
            EventRecipe = null;

            name = "Sub Procedure";
        }


        /// <summary>
        /// Offsets are cloned. The event and non-event recipes and the parent are assigned as they
        /// are.
        /// </summary>
        public EventDetectionChannelSubRecipe Clone()
        {
            EventDetectionChannelSubRecipe copy = new EventDetectionChannelSubRecipe();
            copy.Name = this.Name;
            // The copy shares the parent but is not in its list; add it with AddSubRecipe if it
            // should belong there.
            copy.ParentRecipe = this.ParentRecipe;
            copy.SelectedMeasure = this.SelectedMeasure;
            copy.MinCriteria = this.MinCriteria;
            copy.MaxCriteria = this.MaxCriteria;
            copy.MinPeriod = this.MinPeriod;
            copy.SmoothingSize = this.SmoothingSize;
            copy.SwitchOnlyOnce = this.SwitchOnlyOnce;
            copy.NeighborhoodRange = this.NeighborhoodRange;
            copy.BeginOffset = this.BeginOffset.Clone() as OffsetInfo;
            copy.EndOffset = this.EndOffset.Clone() as OffsetInfo;
            copy.AllowOverlap = this.AllowOverlap;
            copy.EventRecipe = this.EventRecipe;
            copy.NonEventRecipe = this.NonEventRecipe;
            copy.SingleFrameOffset = (this.SingleFrameOffset != null ? (OffsetInfo)this.SingleFrameOffset.Clone() : null);
            return copy;
        }
    }

    [Serializable]
    [Model(Name = "Event Detection Channel Procedure")]

    public class EventDetectionChannelRecipe : ModelBase
    {
        [NonSerialized]
        protected EventDetectionRecipe parentRecipe;

        /// <summary>
        /// Not serialized; it is carried through serializedData["Derived"] instead.
        /// </summary>
        [NonSerialized]
        public bool IsDerived = false;

        List<EventDetectionChannelSubRecipe> subRecipes = new List<EventDetectionChannelSubRecipe>();

        protected object channelID;

        int activeSubRecipeIndex;

        int spatialLevel;
        int temporalLevel;

        bool alwaysGenerate;

        #region Serialized Properties

        public object ChannelID
        {
            get { return channelID; }
            set { channelID = value; }
        }

        #endregion

        #region Runtime Properties

        public EventDetectionRecipe ParentRecipe
        {
            get { return parentRecipe; }
            set { parentRecipe = value; }
        }

        #endregion

        // constructor
        public EventDetectionChannelRecipe()
        {
            // ChannelID starts as a string here, but the parent casts it to int when serializing
            // and loading. It must be set through AddChannelRecipe first, or that cast throws
            // InvalidCastException.
            channelID = "Default";
            // The name uses the ID at construction and does not follow later changes to ChannelID.
            name = channelID.ToString() + " Channel Procedure";
        }

        /// <summary>
        /// Out-of-range indexes give null rather than an exception.
        /// </summary>
        public EventDetectionChannelSubRecipe this[int index]
        {
            get
            {
                if (subRecipes != null && subRecipes.Count > 0)
                {
                    if (index >= 0 && index < subRecipes.Count)
                    {
                        return subRecipes[index];
                    }
                }
                return null;
            }

        }

        [ModelRelation(Kind = Relation.IsPartOf)]
        public EventDetectionChannelSubRecipe[] SubRecipes
        {
            get
            {
                // Returns a copy, so changing the array does not change the collection.
                return subRecipes.ToArray();
            }
            // Entries are stored directly and null ones are skipped. Unlike AddSubRecipe, this
            // does not set ParentRecipe.
            set
            {
                subRecipes.Clear();
                if (value != null)
                {
                    for (int a = 0; a < value.Length; a++)
                    {
                        if (value[a] == null) continue;
                        subRecipes.Add(value[a]);
                    }
                }
            }
        }

        public int ActiveSubRecipeIndex
        {
            get
            {
                return activeSubRecipeIndex;
            }
            set
            {
                // Clamped to 0..Count-1, so with 3 items, 5 becomes 2 and -3 becomes 0. With no
                // items the result is still 0, though no sub-recipe exists at that index.
                activeSubRecipeIndex = Math.Max(Math.Min(value, subRecipes.Count - 1), 0);
            }
        }

        /// <summary>
        /// The level of reduction on the spatial plane  = 1,2,4....
        /// </summary>
        public int SpatialLevel
        {
            get { return spatialLevel; }
            set { spatialLevel = value; }
        }

        /// <summary>
        /// The level of reduction on the temporal plane  = 1,2,4....
        /// </summary>
        public int TemporalLevel
        {
            get { return temporalLevel; }
            set { temporalLevel = value; }
        }

        /// <summary>
        /// If set, the event Channel field always returns, even if nothing was processed
        /// in that particular channel. This will generate a blank field in the field collection,
        /// and can be viewed to look at the expected dimensions of the output. Channels that
        /// throw exceptions will not get ignored.
        /// </summary>
        public bool AlwaysGenerate
        {
            get { return alwaysGenerate; }
            set { alwaysGenerate = value; }
        }


        #region Public Methods

        /// <summary>
        /// Add the given sub-recipe to a virtual collection of sub-recipes that belong to a specific channel.
        /// </summary>
        /// <param name="subRecipe"></param>
        /// <param name="setActive"></param>
        public void AddSubRecipe(EventDetectionChannelSubRecipe subRecipe, bool setActive)
        {
            if (subRecipe == null)
                return;

            subRecipes.Add(subRecipe);
            // The back-reference is what lets the sub-recipe reach its channel; the serialized
            // copy does not keep it.
            subRecipe.ParentRecipe = this;

            if (setActive)
                activeSubRecipeIndex = subRecipes.Count - 1;
        }

        /// <summary>
        /// Remove the sub-recipe at the given index from the collection of subrecipes maintained by this
        /// EventDetectionChannelRecipe.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool RemoveSubRecipe(int index)
        {
            if (index < 0 || index >= subRecipes.Count)
                return false;

            EventDetectionChannelSubRecipe sr = subRecipes[index];
            // The removed sub-recipe keeps its ParentRecipe.
            subRecipes.Remove(sr);
            return true;
        }

        /// <summary>
        /// Remove the given subrecipe from the collection of subrecipes maintained in this EventDetectionChannelRecipe.
        /// </summary>
        /// <param name="subRecipe"></param>
        /// <returns></returns>
        public bool RemoveSubRecipe(EventDetectionChannelSubRecipe subRecipe)
        {
            if (subRecipe == null || subRecipes.Contains(subRecipe) == false)
                return false;

            subRecipes.Remove(subRecipe);
            return true;
        }

        /// <summary>
        /// Get the sub-recipe at the given index; creating one if required.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="create"></param>
        /// <returns></returns>
        public EventDetectionChannelSubRecipe GetSubRecipe(int index, bool create)
        {
            // With create set, missing slots are filled up to the index. For example, with 2 items
            // and index 5, this adds "Sub-recipe 3" to "Sub-recipe 6" and returns the one at 5.
            if ((index < 0 || index >= subRecipes.Count) && create == false)
                return null;

            EventDetectionChannelSubRecipe sr = null;
            if (index >= 0 && index < subRecipes.Count)
            {
                sr = subRecipes[index];
            }
            else
            {
                // A negative index with create set maps to Count, so exactly one sub-recipe is
                // appended and returned. For example, with 2 items, index -3 becomes 2.
                index = Math.Max(index, subRecipes.Count);
            }

            if (sr == null)
            {
                if (create != false)
                {
                    for (int i = subRecipes.Count; i <= index; i++)
                    {
                        sr = new EventDetectionChannelSubRecipe();
                        sr.Name = "Sub-recipe " + (i + 1);
                        AddSubRecipe(sr, false);
                    }
                }
            }
            return subRecipes[index];
        }

        /// <summary>
        /// Replace the sub-recipe at the given index with the one given.
        /// </summary>
        /// <param name="subRecipe"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool SetSubRecipe(EventDetectionChannelSubRecipe subRecipe, int index)
        {
            if (index < 0 || index >= subRecipes.Count)
                return false;

            // Stored as given; ParentRecipe is not set here.
            subRecipes[index] = subRecipe;
            return true;
        }
        #endregion

        #region Serialization Methods
        // Before serializing for the first time, check whether we're a derived EventDetectionChannelRecipe; namely one that
        // was generated for a channel automatically because we found most of the channels in an image were not accounted for.
        // Only the first instance of serialzation should get this object as derived; the file after that will be default false. This way,
        // the differences introduced by the overrides can be undone... 
        [System.Runtime.Serialization.OnSerializing]
        private void OnSerializing(System.Runtime.Serialization.StreamingContext context)
        {
            if (IsDerived == true)
            {
                // The flag is written as a string into the inherited serializedData table.
                if (serializedData == null)
                    serializedData = new System.Collections.Hashtable();
                serializedData["Derived"] = Boolean.TrueString;
            }
        }

        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            // create the vrtual list
            if (subRecipes != null && subRecipes.Count > 0)
            {
                // The list is rebuilt through AddSubRecipe because parentRecipe is not serialized.
                // This puts the back-reference on every sub-recipe again, and AddSubRecipe drops
                // any null entries.
                List<EventDetectionChannelSubRecipe> tempList = subRecipes;
                subRecipes = new List<EventDetectionChannelSubRecipe>();
                foreach (EventDetectionChannelSubRecipe sr in tempList)
                {
                    AddSubRecipe(sr, false);
                }
            }

            if (serializedData != null && serializedData.Count > 0)
            {
                // Restores the derived flag that OnSerializing stored, because IsDerived itself is
                // not serialized.
                if (serializedData["Derived"] != null && Boolean.TrueString.Equals(serializedData["Derived"]))
                    IsDerived = true;
            }
        }
        #endregion
    }
}
