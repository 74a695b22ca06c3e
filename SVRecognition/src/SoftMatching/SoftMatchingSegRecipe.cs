/*
 * Holds the training images for a soft-matching segmentation step. Each image is paired with a
 * sample that carries its want, don't-want and background regions, and the whole set can be
 * cloned, snapshotted and restored, and serialized. AddLearnedImage stores the image in an ordered
 * list and in a table keyed by the same image object, so the two must stay in step. On save, the
 * samples are written only when learning history saving is enabled. On load, a handler subscribed
 * to each sample's ObjectDeserialized event puts the images back in order of sample ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Utility;
using ValbeVio.SVRecognition.Recipes;

using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Recipe.Interface;

using FENDEVO;


namespace ValbeVio.SVRecognition.SoftMatching
{
    [Serializable]
    public class SoftMatchingSegRecipe : SoftMatching_m.LearnedDataWrapper, ISegmentationRecipe, ISoftMatchingSegRecipe, IRecipe, ICloneable
    {
        /// <summary>
        /// Not serialized, so it is null after loading; Clone gives the copy this same reference.
        /// </summary>
        [NonSerialized]
        protected RecognitionChannelSubRecipe parentRecipe = null;

        /// <summary>
        /// OptionalField lets older data that lacks this flag load; SetObjectData then sets it to
        /// true.
        /// </summary>
        [OptionalField]
        public bool RawMultiChannelSoftmatch = true;

        /// <summary>
        /// Ordered images whose objects are also the keys of learnedSamples. It is not serialized
        /// and is rebuilt from the samples by sample_ObjectDeserialized.
        /// </summary>
        [NonSerialized]
        protected ArrayList learnedImages = new ArrayList();

        [NonSerialized]
        protected Hashtable learnedSamples = new Hashtable();

        /// <summary>
        /// Sample list written by GetObjectData and read back by SetObjectData; OnDeserialized
        /// enumerates it to hook each sample.
        /// </summary>
        ArrayList serializedLearnSamples;

        /// <summary>
        /// Only its wrapped data and its two collections are used, by RestoreSnapshot.
        /// </summary>
        [NonSerialized]
        protected SoftMatchingSegRecipe snapShot;

        [OptionalField]
        public bool IsTurboModeLearned = false;

        public bool CreatesObjects => false;


        public RecognitionChannelSubRecipe ParentRecipe
        {
            get => parentRecipe;
            set => parentRecipe = value;
        }

        public bool Ready => Initialized;

        public bool Parameterized
        {
            get => parameterized;
            set
            {
                parameterized = value;
            }
        }

        public bool IsActive => true;

        /// <summary>
        /// A new list on each call, so callers can reorder or remove items without touching the
        /// stored order; the image objects themselves are shared.
        /// </summary>
        public System.Collections.ArrayList LearnedImages => new System.Collections.ArrayList(learnedImages);

        [OptionalField]
        protected string annotation;

        /// <summary>
        /// Always null, and assignments are discarded, so IsParameterized is always false.
        /// </summary>
        public System.Collections.IList UserParametizedOp
        {
            get => null;
            set { }
        }

        public bool IsParameterized => !(UserParametizedOp is null);

        /// <summary>
        /// Fixed values; both setters discard what they are given.
        /// </summary>
        public bool FloatUpParams { get => false; set { } }
        public string ApplicationName { get => ""; set { } }

        /// <summary>
        /// Never returns null; an unset annotation reads as an empty string.
        /// </summary>
        public string CustomAnnotation
        {
            get
            {
                if (annotation is null)
                    return string.Empty;
                return annotation;
            }
            set => annotation = value;
        }

        /// <summary>
        /// The step has no pins; each call returns a fresh, empty, read-only collection.
        /// </summary>
        public IEnumerable<IRecipeInputPin> Input => new ReadOnlyCollection<IRecipeInputPin>(new List<IRecipeInputPin>());

        public IEnumerable<IRecipeOutputPin> Output => new ReadOnlyCollection<IRecipeOutputPin>(new List<IRecipeOutputPin>());

        [OptionalField]
        protected bool parameterized;

        private void Initialize()
        {
        }

        public SoftMatchingSegRecipe() : base()
        {
            RawMultiChannelSoftmatch = true;
        }

        /// <summary>
        /// Serialization constructor; all saved values are read through SetObjectData.
        /// </summary>
        public SoftMatchingSegRecipe(SerializationInfo info, StreamingContext context) : base()
        {
            SetObjectData(info, context);
        }

        /// <summary>
        /// The image and all three region lists must be non-null, since the lists are enumerated.
        /// Every item is cast to RegionDrawing and null items are skipped. An earlier image with
        /// the same Name is replaced by the new one.
        /// </summary>
        public SoftMatchingLearnDataSample AddLearnedImage(DravoNia.Modeling.IModel learnedImage, ArrayList wantRegions, ArrayList dontwantRegions, ArrayList backgroundRegions)
        {
            System.Diagnostics.Debug.Assert(!(learnedImage is null));
            DravoNia.Modeling.IModel image = null;

            // Stores a clone when the model supports it, so the stored entry is not the caller's
            // object.
            if (learnedImage is ICloneable)
            {
                image = (DravoNia.Modeling.IModel)((ICloneable)learnedImage).Clone();
            }
            else
            {
                image = learnedImage;
            }

            // The ID is the count before any same-name image is removed. Example: with 3 images,
            // one named "A", adding another "A" gives ID 3, then the list drops to 2 and the new
            // image becomes the third, so IDs can have gaps.
            SoftMatchingLearnDataSample learnedSample = new SoftMatchingLearnDataSample(image, learnedImages.Count, new ArrayList(), new ArrayList(), new ArrayList());
            // Only samples added here get these conversion callbacks.
            learnedSample.RegionsSerializerMethod = new SoftMatchingLearnDataSample.RegionsSerializer(serializeRegions);
            learnedSample.RegionsDeserializerMethod = new SoftMatchingLearnDataSample.RegionsDeserializer(deserializeRegions);
            learnedSample.LearnedModelSerializerMethod = new SoftMatchingLearnDataSample.LearnedModelSerializer(serializeLearnedModel);
            learnedSample.LearnedModelDeserializerMethod = new SoftMatchingLearnDataSample.LearnedModelDeserializer(deserializeLearnedModel);

            DravoNia.Modeling.IModel oldLearnedImage = null;
            // If several stored images share the name, the loop keeps the last match and only that
            // one is removed.
            foreach (IModel img in learnedImages)
            {
                if (img.Name == learnedImage.Name)
                {
                    oldLearnedImage = img;
                }
            }

            if (!(oldLearnedImage is null))
                RemoveLearnedImage(oldLearnedImage);

            learnedImages.Add(image);
            learnedSamples[image] = learnedSample;

            learnedSample.WantRegions.Clear();
            foreach (RegionDrawing r in wantRegions)
            {
                if (!(r is null))
                {
                    learnedSample.WantRegions.Add(r);
                }
            }

            learnedSample.DontWantRegions.Clear();
            foreach (RegionDrawing r in dontwantRegions)
            {
                if (!(r is null))
                {
                    learnedSample.DontWantRegions.Add(r);
                }
            }

            learnedSample.BackgroundRegions.Clear();
            foreach (RegionDrawing r in backgroundRegions)
            {
                if (!(r is null))
                {
                    learnedSample.BackgroundRegions.Add(r);
                }
            }

            return learnedSample;
        }

        /// <summary>
        /// Removes the image from both collections; an image that is not stored leaves them
        /// unchanged.
        /// </summary>
        public void RemoveLearnedImage(DravoNia.Modeling.IModel learnedImage)
        {
            if (learnedImage is null)
                return;

            learnedImages.Remove(learnedImage);
            learnedSamples.Remove(learnedImage);
        }

        public SoftMatchingLearnDataSample GetLearnedSampleData(DravoNia.Modeling.IModel learnedImage)
        {
            // Returns null when the image has no sample; a null key makes the Hashtable indexer
            // throw.
            return learnedSamples[learnedImage] as SoftMatchingLearnDataSample;
        }

        /// <summary>
        /// Images are re-added through AddLearnedImage, so the copy gets new samples with IDs
        /// 0..n-1 and clones of the images where supported. The region objects are shared, and no
        /// snapshot is carried over.
        /// </summary>
        public ISegmentationRecipe Clone()
        {
            SoftMatchingSegRecipe clone = new SoftMatchingSegRecipe();
            clone.name = name;
            clone.parentRecipe = parentRecipe;
            clone.WrappedData = WrappedData;
            clone.RawMultiChannelSoftmatch = RawMultiChannelSoftmatch;
            clone.IsTurboModeLearned = IsTurboModeLearned;
            SoftMatchingLearnDataSample sample;
            foreach (var img in learnedImages)
            {
                sample = GetLearnedSampleData(img as DravoNia.Modeling.IModel);
                if (!(sample is null))
                    clone.AddLearnedImage(sample.LearnedImage, sample.WantRegions as ArrayList, sample.DontWantRegions as ArrayList, sample.BackgroundRegions as ArrayList);
            }
            clone.CopyWrappedData(WrappedData);
            return clone;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public bool CanRevert => !(snapShot is null);

        /// <summary>
        /// The argument is ignored, and any earlier snapshot is replaced. Only the collections are
        /// copied; the sample objects are shared. Adding or removing images can be undone, but
        /// edits made inside a sample's region lists stay after a restore.
        /// </summary>
        public bool TakeSnapshot(object data)
        {
            snapShot = new SoftMatchingSegRecipe();
            snapShot.CopyWrappedData(WrappedData);
            if (!(learnedImages is null))
                snapShot.learnedImages = learnedImages.Clone() as ArrayList;
            if (!(learnedSamples is null))
                snapShot.learnedSamples = learnedSamples.Clone() as Hashtable;

            return true;
        }

        /// <summary>
        /// One-shot: the snapshot is cleared, so a second call returns false until TakeSnapshot is
        /// called again.
        /// </summary>
        public bool RestoreSnapshot()
        {
            if (!CanRevert)
                return false;
            CopyWrappedData(snapShot.WrappedData);
            this.learnedImages = snapShot.learnedImages;
            this.learnedSamples = snapShot.learnedSamples;
            snapShot = null;

            return true;
        }

        /// <summary>
        /// Puts a loaded sample's image before the first stored image whose sample has a higher ID.
        /// Example: with IDs 0 and 2 stored, ID 1 goes to index 1. If no ID is higher, the loop
        /// ends with index equal to count and the image is appended.
        /// </summary>
        private void sample_ObjectDeserialized(object sender, EventArgs e)
        {
            SoftMatchingLearnDataSample dtSample = sender as SoftMatchingLearnDataSample;
            if (dtSample is null || dtSample.LearnedImage is null)
                return;
            // An image already present is left as it is, so a repeated event does not add it
            // twice.
            if (!learnedImages.Contains(dtSample.LearnedImage))
            {
                int index = 0, count = learnedImages.Count;
                for (index = 0; index < count; index++)
                {
                    // Images with no sample are passed over and do not decide the insertion point.
                    SoftMatchingLearnDataSample s = learnedSamples[learnedImages[index]] as SoftMatchingLearnDataSample;
                    if (!(s is null) && s.ID > dtSample.ID)
                    {
                        learnedImages.Insert(index, dtSample.LearnedImage);
                        break;
                    }
                }
                if (index >= count)
                {
                    learnedImages.Add(dtSample.LearnedImage);
                }
                learnedSamples[dtSample.LearnedImage] = dtSample;
            }
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            EventHandler handler = new EventHandler(sample_ObjectDeserialized);
            // Images are not added here; each one joins the collections only when its sample
            // raises ObjectDeserialized.
            foreach (SoftMatchingLearnDataSample dtSample in serializedLearnSamples)
            {
                if (!(dtSample is null))
                    dtSample.ObjectDeserialized += handler;
            }
        }

        /// <summary>
        /// When learning history saving is off, an empty list is written, so the learned images are
        /// left out of the saved data. Hashtable.Values has no fixed order; the load handler
        /// restores the order by sample ID.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            serializedLearnSamples = new ArrayList();
            if (Settings.SaveRecipeLearningHistory)
            {
                serializedLearnSamples.AddRange(this.learnedSamples.Values);
            }
            info.AddValue("learnedSamples", serializedLearnSamples);
            info.AddValue("RawMultiChannelSoftmatch", RawMultiChannelSoftmatch);
            info.AddValue("IsTurboModeLearned", IsTurboModeLearned);
        }

        public override void SetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.SetObjectData(info, context);
            // Kept so OnDeserialized can subscribe to the samples once the object graph is
            // complete.
            serializedLearnSamples = info.GetValue("learnedSamples", typeof(ArrayList)) as ArrayList;

            // Data saved without one of these flags lands in that flag's catch, and the flag gets
            // its field default.
            try
            {
                RawMultiChannelSoftmatch = (bool)info.GetValue("RawMultiChannelSoftmatch", typeof(bool));
            }
            catch
            {
                RawMultiChannelSoftmatch = true;
            }
            try
            {
                IsTurboModeLearned = (bool)info.GetValue("IsTurboModeLearned", typeof(bool));
            }
            catch
            {
                IsTurboModeLearned = false;
            }
        }

        protected void serializeRegions(System.Collections.IList regions, System.Collections.ArrayList serializedList, SoftMatchingRegionType type)
        {
            SVRecognition.SerializeRegions(regions, serializedList, type);
        }

        protected void deserializeRegions(System.Collections.ArrayList serializedList, System.Collections.IList regions, SoftMatchingRegionType type)
        {
            SVRecognition.DeserializeRegions(serializedList, regions, type);
        }

        /// <summary>
        /// The three lists grow together, one entry per channel, so index i refers to the same
        /// channel in each. A Field gives one entry per channel in channel order, an Image gives
        /// one entry, and any other model gives none. A null Channel tag is stored as an empty
        /// string.
        /// </summary>
        protected void serializeLearnedModel(DravoNia.Modeling.IModel model, System.Collections.ArrayList serializedChannels, System.Collections.ArrayList serializedChannelNames, System.Collections.ArrayList serializedChannelTags)
        {
            Field field;
            Image image;
            if (model is Field)
            {
                field = model as Field;
                foreach (Image img in field.Channels)
                {
                    serializedChannels.Add(FENDEVOManagedInterface.ConvertToSVImage(img, 0, 0));
                    serializedChannelNames.Add(img.Name);
                    serializedChannelTags.Add(img.Tags["Channel"] is null ? "" : img.Tags["Channel"].ToString());
                }
            }
            else if (model is Image)
            {
                image = (Image)model;
                serializedChannels.Add(FENDEVOManagedInterface.ConvertToSVImage(image, 0, 0));
                serializedChannelNames.Add(image.Name);
                serializedChannelTags.Add(image.Tags["Channel"] is null ? "" : image.Tags["Channel"].ToString());
            }
        }
        /// <summary>
        /// One entry gives a plain Image, more than one gives a Field, and zero gives null. A Field
        /// saved with a single channel therefore comes back as an Image. Each SVImage is disposed
        /// once it has been converted.
        /// </summary>
        protected DravoNia.Modeling.IModel deserializeLearnedModel(System.Collections.ArrayList serializedChannels, System.Collections.ArrayList serializedChannelNames, System.Collections.ArrayList serializedChannelTags)
        {
            DravoNia.Modeling.IModel learnedImage = null;
            if (serializedChannels.Count == 1)
            {
                using (SVImage svm = (SVImage)serializedChannels[0])
                {
                    Image image = new Image(null, svm.Width, svm.Height, 1, 1, svm.Precision);
                    FENDEVOManagedInterface.ConvertFromSVImage(svm, image, 0, 0);
                    learnedImage = image;
                    // A null name becomes "default".
                    learnedImage.Name = serializedChannelNames[0] is null ? "default" : serializedChannelNames[0].ToString();
                    learnedImage.Tags["Channel"] = serializedChannelTags[0] is null ? "" : serializedChannelTags[0].ToString();
                }

            }
            else if (serializedChannels.Count > 1)
            {
                Field field = new Field();
                for (int i = 0; i < serializedChannels.Count; i++)
                {
                    using (SVImage svm = (SVImage)serializedChannels[i])
                    {
                        Image image = new Image(field, svm.Width, svm.Height, 1, 1, svm.Precision);
                        // A missing name falls back to a numbered one; for example, the third
                        // channel becomes "Channel 2".
                        image.Name = serializedChannelNames.Count > 0 && !(serializedChannelNames[i] is null) ? serializedChannelNames[i].ToString() : string.Format("Channel {0}", i);
                        image.Tags["Channel"] = serializedChannelTags.Count > 0 && !(serializedChannelTags[i] is null) ? serializedChannelTags[i].ToString() : "";
                        FENDEVOManagedInterface.ConvertFromSVImage(svm, image, 0, 0);
                        field.Channels.Add(image);
                    }
                }
                learnedImage = field;
            }
            return learnedImage;
        }

        /// <summary>
        /// Fixed value of -1 cast to the enum; the setter discards what it is given.
        /// </summary>
        public DravoNia.Utility.Values.ParameterVisibility Visibility { get => (DravoNia.Utility.Values.ParameterVisibility)(-1); set { } }

        /// <summary>
        /// Explicit interface member that forwards to the inherited Saved.
        /// </summary>
        bool IRecipe.Saved => Saved;        
    }
}
