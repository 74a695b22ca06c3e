/*
 * Holds a soft-fitting recipe's wrapped parameters together with its learning set: the images
 * trained on, each mapped to a sample that records want, don't-want and background regions.
 * AddLearnedImage clones the image when it can, replaces any earlier entry with the same name, and
 * connects the sample's region and image serializers to this class. Saving writes all samples as
 * one list, and only when learning history saving is enabled. On loading, each sample raises an
 * event once it is rebuilt, and the handler puts its image back into the learned list in ascending
 * sample ID. Clone, TakeSnapshot and RestoreSnapshot copy and restore the wrapped data and the
 * learning set.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Utility;
using ValbeVio.SVRecognition;
using ValbeVio.SVRecognition.SoftMatching;
using SoftFitting_m;

using DravoNia.Modeling;
using DravoNia.Utility;
using DravoNia.Utility.Values;
using DravoNia.Imaging;
using DravoNia.Recipe;
using DravoNia.Recipe.Interface;

namespace ValbeVio.SVRecognition.SoftFitting
{
    [Serializable]
    public class SoftFittingRecipe : SoftFittingRecipeWrapper, IRecipe, ISubRecipe
    {
        /// <summary>
        /// Not serialized, so it is null after loading until the owner sets ParentRecipe again.
        /// PartitionLearning reads it as a RecognitionChannelSubRecipe.
        /// </summary>
        [NonSerialized]
        protected IModel parentRecipe = null;
        /// <summary>
        /// The learned images in order. LearnedImages hands out a copy, so callers cannot change
        /// this list through it.
        /// </summary>
        [NonSerialized]
        protected ArrayList learnedImages = new ArrayList();
        /// <summary>
        /// Maps each stored learned image to its SoftMatchingLearnDataSample. AddLearnedImage and
        /// RemoveLearnedImage keep it in step with learnedImages.
        /// </summary>
        [NonSerialized]
        protected Hashtable learnedSamples = new Hashtable();
        /// <summary>
        /// Filled by GetObjectData and read back by SetObjectData. OnDeserialized hooks every
        /// sample in it.
        /// </summary>
        private ArrayList serializedLearnSamples = null;
        /// <summary>
        /// The Clone made by TakeSnapshot. CanRevert is true while it exists, and RestoreSnapshot
        /// uses it up.
        /// </summary>
        [NonSerialized]
        protected SoftFittingRecipe snapShot = null;
        [OptionalField]
        public bool SaveConfidenceImage = true;
        protected string annotation = null;
        [OptionalField]
        protected bool parameterized = false;

        public bool CreatesObjects { get { return false; } }
        /// <summary>
        /// Mirrors the wrapper's Initialized state.
        /// </summary>
        public bool Ready { get { return Initialized; } }
        public bool IsActive { get { return true; } }
        public bool Parameterized { get { return parameterized; } set { parameterized = value; } }
        public IModel ParentRecipe { get { return parentRecipe; } set { parentRecipe = value; } }

        /// <summary>
        /// Gets the learned images.
        /// </summary>
        /// <value>The learned images.</value>
        public ArrayList LearnedImages
        {
            get
            {
                // A shallow copy: the list is new, but the images in it are shared.
                return new ArrayList(learnedImages);
            }
        }

        // ISubRecipe
        // Is NOT a member of Recipe recipe list
        public IList UserParametizedOp { get { return null; } set { } }
        /// <summary>
        /// Always false, because UserParametizedOp always returns null.
        /// </summary>
        public bool IsParameterized { get { return (UserParametizedOp != null); } }
        public bool FloatUpParams { get { return false; } set { } }

        public string ApplicationName { get { return ""; } set { } }

        // IAnnotatable
        public string CustomAnnotation
        {
            // Never returns null; an unset annotation reads as an empty string.
            get { return (annotation == null) ? string.Empty : annotation; }
            set { annotation = value; }
        }

        private void Initialize()
        {
        }

        public SoftFittingRecipe()
        {
        }

        /// <summary>
        /// Field initializers still run here, so learnedImages and learnedSamples start empty and
        /// are refilled by sample_ObjectDeserialized.
        /// </summary>
        public SoftFittingRecipe(SerializationInfo info, StreamingContext context)
        {
            SetObjectData(info, context);
        }

        /// <summary>
        /// Add a image as a new learning data.
        /// </summary>
        /// <param name="learnedImage">The image to learn data.</param>
        /// <param name="wantRegions">The want regions list of learning data.</param>
        /// <param name="dontwantRegions">The dont want regions list of learning data.</param>
        /// <param name="backgroundRegions">The background regions list of learning data.</param>
        /// <returns>The result learning data sample.</returns>
        public SoftMatchingLearnDataSample AddLearnedImage(IModel learnedImage,
            ArrayList wantRegions, ArrayList dontwantRegions, ArrayList backgroundRegions)
        {
            // Cloneable images are copied, so later edits to the caller's image leave the learning
            // set alone. The sample ID is the learned count taken before any same-name entry is
            // removed. For example, with three learned images, re-adding one of them by name gives
            // the new sample ID 3, and the list still ends with three entries.
            IModel inputImage = null;
            if (learnedImage is ICloneable)
            {
                inputImage = (learnedImage as ICloneable).Clone() as IModel;
            }
            else
            {
                inputImage = learnedImage;
            }

            // Null region lists are treated as empty.
            if (wantRegions == null)
            {
                wantRegions = new ArrayList();
            }
            if (dontwantRegions == null)
            {
                dontwantRegions = new ArrayList();
            }
            if (backgroundRegions == null)
            {
                backgroundRegions = new ArrayList();
            }

            SoftMatchingLearnDataSample sample = new SoftMatchingLearnDataSample(inputImage,
                learnedImages.Count, new ArrayList(), new ArrayList(), new ArrayList());
            // register learn image serializer and deserializer
            sample.RegionsSerializerMethod = new SoftMatchingLearnDataSample.RegionsSerializer(serializeRegions);
            sample.RegionsDeserializerMethod = new SoftMatchingLearnDataSample.RegionsDeserializer(deserializeRegions);
            sample.LearnedModelSerializerMethod = new SoftMatchingLearnDataSample.LearnedModelSerializer(
                serializeLearnedModel);
            sample.LearnedModelDeserializerMethod = new SoftMatchingLearnDataSample.LearnedModelDeserializer(
                deserializeLearnedModel);

            // delete the same image as input from learned data set first
            IModel deleteImage = null;
            // Matches by Name, not by reference, so a previously cloned copy of the same image is
            // found. If several entries share the name, the last one wins.
            foreach (IModel learnData in learnedImages)
            {
                if (learnData.Name == learnedImage.Name)
                {
                    deleteImage = learnData;
                }
            }
            if (deleteImage != null)
            {
                RemoveLearnedImage(deleteImage);
            }

            // add to learn data set
            learnedImages.Add(inputImage);
            // Keyed by the stored image, which may be a clone. GetLearnedSampleData and
            // RemoveLearnedImage need that instance, not the caller's original.
            learnedSamples[inputImage] = sample;

            // add the tags of all regions and update the learn set
            sample.WantRegions.Clear();
            // Only non-null entries are copied. Each element is cast to RegionDrawing by the
            // foreach, so any other item type throws.
            foreach (RegionDrawing rd in wantRegions)
            {
                if (rd != null)
                {
                    sample.WantRegions.Add(rd);
                }
            }
            sample.DontWantRegions.Clear();
            foreach (RegionDrawing rd in dontwantRegions)
            {
                if (rd != null)
                {
                    sample.DontWantRegions.Add(rd);
                }
            }
            sample.BackgroundRegions.Clear();
            foreach (RegionDrawing rd in backgroundRegions)
            {
                if (rd != null)
                {
                    sample.BackgroundRegions.Add(rd);
                }
            }

            return sample;
        }

        /// <summary>
        /// Remove a image from learning data set.
        /// </summary>
        /// <param name="learnedImage">The image to remove.</param>
        public void RemoveLearnedImage(IModel learnedImage)
        {
            // Null is ignored. Removal uses the equality of the list and the hashtable, so the
            // stored instance must be passed.
            if (learnedImage == null)
            {
                return;
            }

            learnedImages.Remove(learnedImage);
            learnedSamples.Remove(learnedImage);
        }

        /// <summary>
        /// Gets the learned sample data of a learned image. Contains all step results.
        /// </summary>
        /// <param name="learnedImage">The learned image.</param>
        /// <returns>The learned sample data.</returns>
        public SoftMatchingLearnDataSample GetLearnedSampleData(IModel learnedImage)
        {
            // Returns null for an image that is not in the set.
            return learnedSamples[learnedImage] as SoftMatchingLearnDataSample;
        }

        /// <summary>
        /// Clone this instance and all learned data.
        /// </summary>
        /// <returns>A new instance of this soft fitting recipe.</returns>
        public ISubRecipe Clone()
        {
            // Copies only the name, the parent, the learning set and the wrapped data. The
            // learning set is rebuilt through AddLearnedImage, so cloneable images are cloned
            // again and samples get new IDs from 0 in list order. Region lists that are not
            // ArrayLists become empty in the copy.
            SoftFittingRecipe newInstance = new SoftFittingRecipe();
            newInstance.name = this.name;
            newInstance.parentRecipe = this.parentRecipe;
            foreach (IModel learnedModel in learnedImages)
            {
                SoftMatchingLearnDataSample sample = GetLearnedSampleData(learnedModel);
                if (sample != null)
                {
                    newInstance.AddLearnedImage(sample.LearnedImage,
                        sample.WantRegions as ArrayList,
                        sample.DontWantRegions as ArrayList,
                        sample.BackgroundRegions as ArrayList);
                }
            }
            newInstance.CopyWrappedData(WrappedData);
            return newInstance;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        // IRevertible
        public bool CanRevert { get { return (snapShot != null); } }

        public bool TakeSnapshot(object data)
        {
            // The snapshot is a full Clone, so later edits to this recipe do not reach it. The
            // data argument is ignored.
            snapShot = this.Clone() as SoftFittingRecipe;
            return true;
        }

        public bool RestoreSnapshot()
        {
            if (!CanRevert) return false;
            // Restores the wrapped data and takes over the snapshot's lists directly. The snapshot
            // is then dropped, so a second restore returns false.
            CopyWrappedData(snapShot.WrappedData);
            learnedImages = snapShot.learnedImages;
            learnedSamples = snapShot.learnedSamples;
            snapShot = null;
            return true;
        }

        private void sample_ObjectDeserialized(object sender, EventArgs e)
        {
            SoftMatchingLearnDataSample sample = sender as SoftMatchingLearnDataSample;
            // Runs once for each rebuilt sample. Samples without an image, or whose image is
            // already listed, change nothing.
            if (sample == null || sample.LearnedImage == null)
            {
                return;
            }

            // learnedImages list was deserialized with blank some while
            // learnedSamples hashtable list was deserialized with blank some while
            // the deserializing sequence may not in order of learn sample ID
            // we manually sort the learnedImages list
            if (!learnedImages.Contains(sample.LearnedImage))
            {
                int i = 0, count = learnedImages.Count;
                // Inserts before the first image whose sample has a larger ID, or appends if there
                // is none. For example, with IDs 0 and 2 present, a sample with ID 1 is inserted
                // at index 1.
                for (i = 0; i < count; ++i)
                {
                    // we guarantee all learned images are in ascending order of ID
                    SoftMatchingLearnDataSample sampleCur = learnedSamples[learnedImages[i]]
                        as SoftMatchingLearnDataSample;
                    if (sampleCur != null && sampleCur.ID > sample.ID)
                    {
                        learnedImages.Insert(i, sample.LearnedImage);
                        break;
                    }
                }
                if (i >= count)
                {
                    learnedImages.Add(sample.LearnedImage);
                }
                learnedSamples[sample.LearnedImage] = sample;
            }
        }

        [OnDeserialized()]
        private void OnDeserialized(StreamingContext context)
        {
            // trigger our custom event_handler to resort learn images
            object handlerMethod = new EventHandler(sample_ObjectDeserialized);
            // Hooks each sample's ObjectDeserialized event instead of reading the samples here.
            // The handler skips a sample until its LearnedImage is set.
            foreach (SoftMatchingLearnDataSample sample in serializedLearnSamples)
            {
                if (sample != null)
                {
                    sample.ObjectDeserialized += handlerMethod as EventHandler;
                }
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // serialize learn samples
            serializedLearnSamples = new ArrayList();
            // Samples are written in hashtable order, which is why loading sorts them by ID again.
            // With history saving off an empty list is written, so the reloaded recipe has no
            // learned images.
            if (Settings.SaveRecipeLearningHistory)
            {
                serializedLearnSamples.AddRange(learnedSamples.Values);
            }
            info.AddValue("learnedSamples", serializedLearnSamples);
        }

        public override void SetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.SetObjectData(info, context);

            // deserialize learn samples
            serializedLearnSamples = info.GetValue("learnedSamples", typeof(ArrayList)) as ArrayList;
        }

        // Serializer and Deserializer of custom stuff
        protected void serializeRegions(IList regions, ArrayList serializedList,
            SoftMatchingRegionType type)
        {
            // Delegates to SVRecognition's region serializer and passes the region type through.
            SVRecognition.SerializeRegions(regions, serializedList, type);
        }

        protected void deserializeRegions(ArrayList serializedList, IList regions,
            SoftMatchingRegionType type)
        {
            SVRecognition.DeserializeRegions(serializedList, regions, type);
        }

        protected void serializeLearnedModel(IModel model, ArrayList serializedChannels,
            ArrayList serializedChannelNames, ArrayList serializedChannelTags)
        {
            // Writes three parallel lists with one entry per channel: the plane at z=0, t=0 as an
            // SVImage, the channel name, and the "Channel" tag as text or empty. A Field adds all
            // its channels and an Image adds one; any other model adds nothing.
            if (model is Field)
            {
                Field fieldCur = model as Field;
                foreach (Image image in fieldCur.Channels)
                {
                    serializedChannels.Add(FENDEVOManagedInterface.ConvertToSVImage(image, 0, 0));
                    serializedChannelNames.Add(image.Name);
                    serializedChannelTags.Add(image.Tags["Channel"] != null ? image.Tags["Channel"].ToString() : "");
                }
            }
            else if (model is Image)
            {
                Image image = (Image)model;
                serializedChannels.Add(FENDEVOManagedInterface.ConvertToSVImage(image, 0, 0));
                serializedChannelNames.Add(image.Name);
                serializedChannelTags.Add(image.Tags["Channel"] != null ? image.Tags["Channel"].ToString() : "");
            }
        }

        protected IModel deserializeLearnedModel(ArrayList serializedChannels,
            ArrayList serializedChannelNames, ArrayList serializedChannelTags)
        {
            // The entry count picks the result: one entry becomes a standalone Image with no
            // parent field, more entries become a Field with one channel each, and zero entries
            // return null. Each SVImage is disposed after its pixels are copied into a
            // single-plane image.
            IModel model = null;
            if (serializedChannels.Count == 1)
            {
                using (FENDEVO.SVImage svImage = (FENDEVO.SVImage)serializedChannels[0])
                {
                    Image channel = new Image(null, svImage.Width, svImage.Height, 1, 1, svImage.Precision);
                    FENDEVOManagedInterface.ConvertFromSVImage(svImage, channel, 0, 0);
                    model = channel;
                    model.Name = serializedChannelNames[0] != null ? serializedChannelNames[0].ToString() : "default";
                    model.Tags["Channel"] = (serializedChannelTags[0] != null ? serializedChannelTags[0].ToString(): "");
                }
            }
            else if (serializedChannels.Count > 1)
            {
                Field fieldLearnedImageSuper = new Field();
                for (int i = 0; i < serializedChannels.Count; ++i)
                {
                    using (FENDEVO.SVImage svImage = (FENDEVO.SVImage)serializedChannels[i])
                    {
                        Image channel = new Image(fieldLearnedImageSuper, svImage.Width, svImage.Height, 1, 1, svImage.Precision);
                        // A missing name falls back to "Channel i"; for example, the third unnamed
                        // channel becomes "Channel 2".
                        channel.Name = (((serializedChannelNames.Count > 0) &&
                            (serializedChannelNames[i] != null)) ?
                            serializedChannelNames[i].ToString() : "Channel " + i);
                        channel.Tags["Channel"] = ((serializedChannelTags.Count > 0) &&
                            (serializedChannelTags[i] != null) ? serializedChannelTags[i].ToString() : "");
                        FENDEVOManagedInterface.ConvertFromSVImage(svImage, channel, 0, 0);
                        fieldLearnedImageSuper.Channels.Add(channel);
                    }
                }
                model = fieldLearnedImageSuper;
            }
            return model;
        }

        #region IRecipe Members

        public IEnumerable<IRecipeInputPin> Input
        {
            // Always empty: this sub-recipe exposes no input pins, and Output exposes no output
            // pins.
            get { return new System.Collections.ObjectModel.ReadOnlyCollection<IRecipeInputPin>(new List<IRecipeInputPin>()); }
        }

        public IEnumerable<IRecipeOutputPin> Output
        {
            get { return new System.Collections.ObjectModel.ReadOnlyCollection<IRecipeOutputPin>(new List<IRecipeOutputPin>()); }
        }

        public DravoNia.Utility.Values.ParameterVisibility Visibility
        {
            // Always FullByPriority; the setter discards the value.
            get { return ParameterVisibility.FullByPriority; }
            set { }
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the wrapper's Saved.
        /// </summary>
        bool IRecipe.Saved { get { return base.Saved; } }
        #endregion
    }
}
