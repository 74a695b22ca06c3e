/*
 * Keeps a soft-matching recipe's set of learned images, each paired with a learn-data sample that
 * holds its want, don't-want and background ranges and its measure names. AddLearnedImage fills
 * two parallel stores, an ordered image list and a table from image to sample, and every other
 * member reads or rewrites those two together. To serialize, the samples are written as one list;
 * on load they are read back into a holding list, given their region and model serializer
 * delegates, and return to the stores one by one as each sample reports it is fully deserialized.
 * Clone rebuilds the stores through AddLearnedImage, while the snapshot methods swap shallow
 * copies of them in and out.
 */
namespace ValbeVio.SVEventDetection.EventSoftMatching
{
    #region Using Directives

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.Serialization;

    using ValbeVio.SVEventDetection.Recipes;
    using ValbeVio.SVRecognition.SoftMatching;

    using DravoNia.Imaging;
    using DravoNia.Modeling;
    using DravoNia.Recipe;
    using DravoNia.Recipe.Interface;
    using DravoNia.Utility;
    using DravoNia.Utility.Values;

    #endregion

    #region Public Classes

    /// <summary>
    /// Defines a structural image matching recipe.
    /// </summary>
    [Serializable]
    public class EventSoftMatchingRecipe : SoftMatching_m.FeatureLearnedDataWrapper, IRecipe, IModel, ICloneable, ISerializable
    {
        #region Protected Fields

        /// <summary>
        /// Not serialized, so a deserialized recipe has no parent until one is assigned; Clone
        /// shares the same parent reference.
        /// </summary>
        [NonSerialized]
        protected ValbeVio.SVEventDetection.Recipes.EventDetectionChannelSubRecipe parentRecipe;

        /// <summary>
        /// Learned images in sample ID order; each entry is also a key in learnedSamples, and both
        /// stores are changed together.
        /// </summary>
        [NonSerialized]
        protected System.Collections.ArrayList learnedImages = new System.Collections.ArrayList();

        /// <summary>
        /// Maps each stored image object to its learn-data sample; rebuilt after deserialization
        /// from serializedLearnSamples.
        /// </summary>
        [NonSerialized]
        protected Hashtable learnedSamples = new Hashtable();

        protected List<string> learnedMeasures = new List<string>();

        #endregion

        #region Private Fields

        /// <summary>
        /// Holds the samples only while serializing: filled from learnedSamples in GetObjectData
        /// and read back in SetObjectData, then walked in OnDeserialized.
        /// </summary>
        private ArrayList serializedLearnSamples;

        /// <summary>
        /// Not serialized; null means there is nothing to revert to.
        /// </summary>
        [NonSerialized]
        protected EventSoftMatchingRecipe snapShot;

        protected string annotation;

        #endregion

        #region Public Properties

        bool DravoNia.Recipe.IRecipe.Saved 
        {
            get 
            {
                return base.Saved;
            }
        }

        public bool CreatesObjects 
        {
            get
            {
                return false;
            }
        }

        public ValbeVio.SVEventDetection.Recipes.EventDetectionChannelSubRecipe ParentRecipe
        {
            get 
            {
                return this.parentRecipe;
            }

            set 
            {
                this.parentRecipe = value;
            }
        }

        public bool Ready
        {
            get 
            {
                return Initialized;
            }
        }

        /// <summary>
        /// Returns a new ArrayList each call, so adding or removing entries in it leaves the
        /// recipe's own list unchanged.
        /// </summary>
        public System.Collections.ArrayList LearnedImages
        {
            get 
            {
                return new ArrayList(this.learnedImages);
            }
        }

        public System.Collections.Generic.List<string> LearnedMeasures
        {
            get
            {
                // Builds the union of every sample's measure names, skipping null samples and
                // repeats; order follows Hashtable enumeration, which is not insertion order.
                // Example: samples with {A,B} and {B,C} give three names.
                List<string> measures = new List<string>();
                foreach (EventSoftMatchingLearnDataSample sample in this.learnedSamples.Values)
                {
                    if (sample != null)
                    {
                        foreach (string measurename in sample.LearnedMeasures)
                        {
                            if (!measures.Contains(measurename))
                            {
                                measures.Add(measurename);
                            }
                        }
                    }
                }
                return measures;
            }
        }

        public System.Collections.IList UserParametizedOp
        {
            get 
            {
                return null;
            }
            set
            {
            }
        }

        public bool IsParameterized
        {
            get 
            {
                // UserParametizedOp always returns null here, so this is always false.
                return this.UserParametizedOp != null;
            }
        }

        public bool FloatUpParams
        {
            get
            {
                return false;
            }
            set 
            { 
            } 
        }

        public string ApplicationName
        {
            get 
            {
                return "";
            }
            set 
            {
                
            }
        }

        public string CustomAnnotation
        {
            get
            {
                // A null annotation reads back as an empty string, so callers never see null.
                if (this.annotation == null)
                {
                    return string.Empty;
                }
                else
                {
                    return this.annotation;
                }
            }

            set 
            { 
                this.annotation = value; 
            }
        }

        public System.Collections.Generic.IEnumerable<IRecipeInputPin> Input
        {
            get 
            {
                // The recipe exposes no pins; a new empty read-only collection is built on each
                // access.
                return new ReadOnlyCollection<IRecipeInputPin>(new List<IRecipeInputPin>());
            }
        }

        public System.Collections.Generic.IEnumerable<IRecipeOutputPin> Output
        {
            get 
            {
                return new ReadOnlyCollection<IRecipeOutputPin>(new List<IRecipeOutputPin>());
            }
        }

        public ParameterVisibility Visibility 
        {
            get
            {
                return ParameterVisibility.Default;
            }

            set
            {
            }
        }

        #endregion

        #region Private Methods

        private void Initialize()
        {
            Console.WriteLine("Initializing " + GetType());
        }

        #endregion

        #region Constructors

        public EventSoftMatchingRecipe()
            : base()
        {
        }

        /// <summary>
        /// Deserialization constructor: field initializers still create the empty image list and
        /// sample table, then SetObjectData only stores the serialized samples; the stores are
        /// filled later by OnDeserialized and the per-sample events.
        /// </summary>
        public EventSoftMatchingRecipe(SerializationInfo info, StreamingContext context)
            : base()
        {
            SetObjectData(info, context);
        }

        #endregion

        #region Public Methods

        public SoftMatchingLearnDataSample AddLearnedImage(IModel learnedImage, List<Range<double>> wantRegions, List<Range<double>> dontwantRegions,
            List<Range<double>> backgroundRegions, List<string> learnedMeasures)
        {
            // An ICloneable image is stored as a clone, so later changes to the caller's image do
            // not reach the recipe; other images are stored by reference.
            IModel real_learnImage = null;

            if (learnedImage is ICloneable)
            {
                real_learnImage = (IModel)((ICloneable)learnedImage).Clone();

            }
            else 
            { 
                real_learnImage = learnedImage; 
            }

            //create a learnDataSample to record the information of region and learnd image
            SoftMatchingLearnDataSample learnDataSample = new EventSoftMatchingLearnDataSample(real_learnImage, this.learnedImages.Count, new ArrayList(),
                new ArrayList(), new ArrayList(), learnedMeasures);
            // These delegates decide how the sample writes its regions (as double pairs) and its
            // image (as converted channels); OnDeserialized sets the same four on loaded samples.
            learnDataSample.RegionsSerializerMethod = new SoftMatchingLearnDataSample.RegionsSerializer(serializeRegions);
            learnDataSample.RegionsDeserializerMethod = new SoftMatchingLearnDataSample.RegionsDeserializer(deserializeRegions);
            learnDataSample.LearnedModelSerializerMethod = new SoftMatchingLearnDataSample.LearnedModelSerializer(serializeLearnedModel);
            learnDataSample.LearnedModelDeserializerMethod = new SoftMatchingLearnDataSample.LearnedModelDeserializer(deserializeLearnedModel);

            // The sample ID is the list count before this add. Example: with two images held, the
            // new sample gets ID 2, which sample_ObjectDeserialized later uses to restore order.
            this.learnedImages.Add(real_learnImage);
            this.learnedSamples[real_learnImage] = learnDataSample;
            // Add given ranges to the data item
            foreach (Range<double> range in wantRegions)
                if (range != null)
                    learnDataSample.WantRegions.Add(new Range<double>(range.Min, range.Max));
            // Null ranges are skipped and the rest are copied into new Range objects, so the
            // caller's ranges are not shared with the sample.
            foreach (Range<double> range in dontwantRegions)
                if (range != null)
                    learnDataSample.DontWantRegions.Add(new Range<double>(range.Min, range.Max));
            foreach (Range<double> range in backgroundRegions)
                if (range != null)
                    learnDataSample.BackgroundRegions.Add(new Range<double>(range.Min, range.Max));

            return learnDataSample;
        }

        public void RemoveLearnedImage(IModel learnedImage)
        {
            // Removes the image from both stores; IDs of the remaining samples are left as they
            // were.
            this.learnedImages.Remove(learnedImage);
            this.learnedSamples.Remove(learnedImage);
        }

        public SoftMatchingLearnDataSample GetLearnedSampleData(IModel learnedImage)
        {
            // An image that was never added gives null, since a Hashtable lookup of a missing key
            // returns null.
            return this.learnedSamples[learnedImage] as SoftMatchingLearnDataSample;
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Returns a cloned copy of this instance.
        /// </summary>
        /// <returns>A cloned copy of this instance.</returns>
        public object Clone()
        {
            // Name and parent are copied by reference; learned images are then re-added in list
            // order, so the clone's sample IDs run from zero and its cloneable images are cloned
            // again.
            EventSoftMatchingRecipe clone = new EventSoftMatchingRecipe();

            clone.name = this.name;
            clone.parentRecipe = this.parentRecipe;

            clone.WrappedData = base.WrappedData;

            foreach (IModel learnedImage in this.learnedImages)
            {
                EventSoftMatchingLearnDataSample learnDataSample = this.GetLearnedSampleData(learnedImage) as EventSoftMatchingLearnDataSample;
                // Samples that are not EventSoftMatchingLearnDataSample are left out of the clone.
                if (learnDataSample != null)
                {
                    // AddLearnedImage stores the regions in ArrayLists; they are copied into lists.
                    clone.AddLearnedImage(learnDataSample.LearnedImage, learnDataSample.WantRegions.Cast<Range<double>>().ToList(), 
                        learnDataSample.DontWantRegions.Cast<Range<double>>().ToList(), learnDataSample.BackgroundRegions.Cast<Range<double>>().ToList(), learnDataSample.LearnedMeasures);
                }
            }
            // Runs after the learned images are re-added, following the WrappedData assignment
            // above.
            clone.CopyWrappedData(this.WrappedData);

            return clone;
        }

        #endregion

        #region ISnapshotUndoable Members

        public bool CanRevert
        {
            get
            {
                return snapShot != null;
            }
        }

        public bool TakeSnapshot(object data)
        {
            // Replaces any earlier snapshot; always returns true.
            snapShot = new EventSoftMatchingRecipe();
            snapShot.CopyWrappedData(this.WrappedData);

            if (this.learnedImages != null)
            {
                // ArrayList.Clone and Hashtable.Clone are shallow, so the snapshot keeps the same
                // image and sample objects: a restore brings back which images were learned, not
                // edits made inside a sample.
                snapShot.learnedImages = this.learnedImages.Clone() as ArrayList;
            }

            if (this.learnedSamples != null)
            {
                snapShot.learnedSamples = this.learnedSamples.Clone() as Hashtable;
            }
            return true;
        }

        /// <summary>
        /// Returns false when no snapshot exists; otherwise swaps the saved stores back in and
        /// discards the snapshot, so a second call without a new TakeSnapshot returns false.
        /// </summary>
        public bool RestoreSnapshot()
        {
            if (!CanRevert)
            {
                return false;
            }

            CopyWrappedData(snapShot.WrappedData);
            this.learnedImages = snapShot.learnedImages;
            this.learnedSamples = snapShot.learnedSamples;

            snapShot = null;

            return true;
        }

        /// <summary>
        /// Called by each sample once its learned image has loaded; a sample with no image, or one
        /// whose image is already held, is ignored, which keeps duplicates out.
        /// </summary>
        private void sample_ObjectDeserialized(object sender, EventArgs e)
        {
            SoftMatchingLearnDataSample sample = sender as SoftMatchingLearnDataSample;
            if (sample == null || sample.LearnedImage == null) return;

            if (!this.learnedImages.Contains(sample.LearnedImage))
            {
                // Add the new learned image in the order of the ID
                int i = 0, count = this.learnedImages.Count;
                // Inserts before the first held sample with a larger ID. Example: held IDs 0 and
                // 2, new ID 1: i=0 fails (0 > 1 is false), i=1 matches, so it goes in at index 1.
                // New ID 3 matches nothing, i ends at count and the image is appended.
                for (i = 0; i < count; i++)
                {
                    SoftMatchingLearnDataSample currentSample = this.learnedSamples[this.learnedImages[i]] as SoftMatchingLearnDataSample;
                    if (currentSample != null && currentSample.ID > sample.ID)
                    {
                        this.learnedImages.Insert(i, sample.LearnedImage);
                        break;
                    }
                }
                if (i >= count)
                    this.learnedImages.Add(sample.LearnedImage);

                // The table entry is added only on this path, so the image list and the table stay
                // paired.
                this.learnedSamples[sample.LearnedImage] = sample;
            }
        }


        #endregion

        #region Base Class Overridden Methods

        #region Serialization

        /// <summary>
        /// Runs once the object graph is deserialized; the samples' images may still be incomplete
        /// then, so the stores are not filled here but from each sample's ObjectDeserialized event.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Add event handler for when actually the sample has been completely deserialized.
            // To get around the issue of the delayed deserialization of LearnedImage in each
            // EventSoftMatchingLearnDataSample instance.
            EventHandler deserialized = new EventHandler(sample_ObjectDeserialized);
            foreach (SoftMatchingLearnDataSample sample in this.serializedLearnSamples)
            {
                if (sample != null)
                {
                    // These delegates are not serialized with the samples, so each loaded sample
                    // needs them set again before it can serialize or rebuild its image.
                    sample.RegionsSerializerMethod = new SoftMatchingLearnDataSample.RegionsSerializer(serializeRegions);
                    sample.RegionsDeserializerMethod = new SoftMatchingLearnDataSample.RegionsDeserializer(deserializeRegions);
                    sample.LearnedModelSerializerMethod = new SoftMatchingLearnDataSample.LearnedModelSerializer(serializeLearnedModel);
                    sample.LearnedModelDeserializerMethod = new SoftMatchingLearnDataSample.LearnedModelDeserializer(deserializeLearnedModel);
                    sample.ObjectDeserialized += deserialized;
                }
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The table's values are copied into an ArrayList under the key "learnedSamples", the
            // key SetObjectData reads back.
            this.serializedLearnSamples = new ArrayList();
            this.serializedLearnSamples.AddRange(this.learnedSamples.Values);
            info.AddValue("learnedSamples", this.serializedLearnSamples);
        }

        public override void SetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.SetObjectData(info, context);
            this.serializedLearnSamples = info.GetValue("learnedSamples", typeof(ArrayList)) as ArrayList;
        }

        protected void serializeRegions(IList regions, ArrayList serializedList, SoftMatchingRegionType type)
        {
            // Each range becomes a two-element array {Min, Max}; Range(0.2, 0.8) is written as
            // [0.2, 0.8].
            foreach (Range<double> range in regions)
                serializedList.Add(new double[] { range.Min, range.Max });
        }

        protected void deserializeRegions(ArrayList serializedList, IList regions, SoftMatchingRegionType type)
        {
            foreach (double[] serializedElement in serializedList)
            {
                // Reverses serializeRegions: index 0 is Min and index 1 is Max.
                Range<double> range = new Range<double>(serializedElement[0], serializedElement[1]);
                regions.Add(range);
            }
        }

        protected void serializeLearnedModel(IModel model, ArrayList serializedChannels, ArrayList serializedChannelNames, ArrayList serializedChannelTags)
        {
            // A Field writes one entry per channel into the three lists, an Image writes one
            // entry, and any other model writes nothing; the channel extent is stored as the tag.
            if (model is Field)
            {
                Field field = model as Field;
                foreach (Image channel in field.Channels)
                {
                    serializedChannels.Add(FENDEVOManagedInterface.ConvertToSVImage(channel, 0, 0));
                    serializedChannelNames.Add(channel.Name);
                    serializedChannelTags.Add(channel.Extent);
                }
            }
            else if (model is Image)
            {
                Image channel = (Image)model;
                serializedChannels.Add(FENDEVOManagedInterface.ConvertToSVImage(channel, 0, 0));
                serializedChannelNames.Add(channel.Name);
                serializedChannelTags.Add(channel.Extent);
            }
        }

        protected IModel deserializeLearnedModel(ArrayList serializedChannels, ArrayList serializedChannelNames, ArrayList serializedChannelTags)
        {
            IModel model = null;
            // The channel count picks the model type: one entry gives a standalone Image, several
            // give a Field, and zero gives null.
            if (serializedChannels.Count == 1)
            {
                // The using block disposes the SVImage once its pixels are copied into the managed
                // Image.
                using (FENDEVO.SVImage svChannel = (FENDEVO.SVImage)serializedChannels[0])
                {
                    Image channel = new Image(null, svChannel.Width, svChannel.Height, 1, 1, svChannel.Precision);
                    FENDEVOManagedInterface.ConvertFromSVImage(svChannel, channel, 0, 0);
                    model = channel;
                    // A missing name becomes "default", and the stored extent is turned into a
                    // string under the "Channel" tag.
                    model.Name = (serializedChannelNames[0] == null) ? "default" : serializedChannelNames[0].ToString();
                    model.Tags["Channel"] = (serializedChannelTags[0] == null) ? "" : serializedChannelTags[0].ToString();
                }
            }
            else if (serializedChannels.Count > 1)
            {
                Field field = new Field();

                for (int i = 0; i < serializedChannels.Count; i++)
                {
                    using (FENDEVO.SVImage svChannel = (FENDEVO.SVImage)serializedChannels[i])
                    {
                        // The channel is created with the field as its owner and added to
                        // field.Channels once its pixels are converted.
                        Image channel = new Image(field, svChannel.Width, svChannel.Height, 1, 1, svChannel.Precision);

                        // A missing name falls back to the channel's position; for i = 2 it
                        // becomes "Channel 2".
                        channel.Name = (serializedChannelNames.Count > 0 && serializedChannelNames[i] != null) ?
                            serializedChannelNames[i].ToString() : "Channel " + i;
                        channel.Tags["Channel"] = (serializedChannelTags.Count > 0 && serializedChannelTags[i] != null) ?
                            serializedChannelTags[i].ToString() : "";

                        FENDEVOManagedInterface.ConvertFromSVImage(svChannel, channel, 0, 0);
                        field.Channels.Add(channel);
                    }
                }
                model = field;
            }

            return model;
        }

        #endregion

        #endregion
    }

    #endregion
}
