/*
 * Keeps the learned soft-matching samples for one segmentation step and saves and restores them
 * together with an algorithm type and a 3D flag for the base wrapper. Learned images sit in an
 * ordered list, and each one is also the key of its sample in a table, so adding and removing
 * always touch both. Each sample gets delegates back to this recipe, and through them it persists
 * its regions and its image channels. On save, GetObjectData writes the base data, the samples and
 * the flags. On load, SetObjectData reads the flags, sets the base type and then reads the base
 * data, and OnDeserialized hooks every sample so it rejoins the list in ID order once it is
 * complete. Snapshots and clones rebuild a new recipe with the same algorithm type and 3D setup.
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
    /// <summary>
    /// Same learned-data handling as SoftMatchingSegRecipe, plus an algorithm type and a 3D flag
    /// that are passed to the base wrapper and persisted.
    /// </summary>
    [Serializable]
    public class MultiTypeSoftMatchingSegRecipe : SoftMatching_m.MultiTypeLearnedDataWrapper, ValbeVio.SVRecognition.Recipes.ISegmentationRecipe, ISoftMatchingSegRecipe, IRecipe, ICloneable
    {
        /// <summary>
        /// Not saved, so a loaded recipe has no parent until ParentRecipe is set. Clone and the
        /// snapshot share the reference rather than copying it.
        /// </summary>
        [NonSerialized]
        protected RecognitionChannelSubRecipe parentRecipe = null;

        /// <summary>
        /// Saved and loaded by name, and copied into clones. If a stream has no entry for it, the
        /// initializer value true remains.
        /// </summary>
        [OptionalField]
        public bool RawMultiChannelSoftmatch = true;  

        /// <summary>
        /// Holds the stored instances, which are clones for cloneable inputs. These same objects
        /// are the keys of learnedSamples, and the list order is the order callers see.
        /// </summary>
        [NonSerialized]
        protected ArrayList learnedImages = new ArrayList();

        /// <summary>
        /// Maps each stored image in learnedImages to its SoftMatchingLearnDataSample. A lookup has
        /// to use the stored instance.
        /// </summary>
        [NonSerialized]
        protected Hashtable learnedSamples = new Hashtable();

        /// <summary>
        /// Written by GetObjectData and read by SetObjectData. OnDeserialized then walks it, and
        /// the two runtime collections are rebuilt from it.
        /// </summary>
        ArrayList serializedLearnSamples;

        /// <summary>
        /// Set only through the constructor or through deserialization. The constructor that takes
        /// no arguments passes 0 to the base and sets this field to 0.
        /// </summary>
        [OptionalField]
        protected int algType = 1;

        /// <summary>
        /// Set by TakeSnapshot and cleared by RestoreSnapshot. CanRevert only checks whether it is
        /// null.
        /// </summary>
        [NonSerialized]
        protected MultiTypeSoftMatchingSegRecipe snapShot;

        /// <summary>
        /// Read-only. Only the constructors and SetObjectData change algType.
        /// </summary>
        public int AlgType
        {
            get
            {
                return algType;
            }
        }

        [OptionalField]
        public bool IsTurboModeLearned = false;

        public bool CreatesObjects => false;

        public RecognitionChannelSubRecipe ParentRecipe
        {
            get => parentRecipe;
            set => parentRecipe = value;
        }

        /// <summary>
        /// Reports the base's Initialized state.
        /// </summary>
        public bool Ready => Initialized;

        [OptionalField]
        protected bool parameterized = false;

        /// <summary>
        /// Set by the two-argument constructor and by SetObjectData. In this class it is read only
        /// to choose the base type through SetDeserializedType.
        /// </summary>
        [OptionalField]
        protected bool learned3D = false;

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
        /// The getter returns a new list with the same image objects, so reordering it does not
        /// affect the recipe. The setter ignores assignments.
        /// </summary>
        public ArrayList LearnedImages
        {
            get => new ArrayList(learnedImages);
            set { }
        }

        [OptionalField]
        protected string annotation;

        /// <summary>
        /// Always null, so IsParameterized is always false.
        /// </summary>
        public IList UserParametizedOp
        {
            get => null;
            set { }
        }

        public bool IsParameterized => !(UserParametizedOp is null);

        public bool FloatUpParams { get => false; set { } }
        public string ApplicationName { get => ""; set { } }

        /// <summary>
        /// Never returns null. An unset annotation reads as an empty string.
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
        /// Input and Output are always empty, and each read builds a new read-only collection.
        /// </summary>
        public IEnumerable<IRecipeInputPin> Input => new ReadOnlyCollection<IRecipeInputPin>(new List<IRecipeInputPin>());

        public IEnumerable<IRecipeOutputPin> Output => new ReadOnlyCollection<IRecipeOutputPin>(new List<IRecipeOutputPin>());

        private void Initialize()
        {
        }

        /// <summary>
        /// Passes 0 to the base and sets algType to 0, which overrides the field initializer value
        /// 1.
        /// </summary>
        public MultiTypeSoftMatchingSegRecipe() : base(0, false)
        {
            RawMultiChannelSoftmatch = true;
            algType = 0;
        }

        /// <summary>
        /// Use this constructor when the base must be set up for a specific algorithm type or for
        /// 3D.
        /// </summary>
        public MultiTypeSoftMatchingSegRecipe(bool use3D, int algType) : base(algType, use3D)
        {
            this.learned3D = use3D;
            this.algType = algType;
        }

        /// <summary>
        /// The base starts as 0 and non-3D. SetObjectData then resets the base type from the saved
        /// 3D flag before the base reads its own data.
        /// </summary>
        public MultiTypeSoftMatchingSegRecipe(SerializationInfo info, StreamingContext context) : base(0, false)
        {
            SetObjectData(info, context);
        }

        /// <summary>
        /// Unlike SoftMatchingSegRecipe, this checks for an earlier entry by reference. Stored
        /// entries are clones of what was passed in, so a cloneable image never matches, and
        /// re-adding it creates a second entry.
        /// </summary>
        public SoftMatchingLearnDataSample AddLearnedImage(DravoNia.Modeling.IModel learnedImage, ArrayList wantRegions, ArrayList dontwantRegions, ArrayList backgroundRegions)
        {
            // The assert is checked only in debug builds.
            System.Diagnostics.Debug.Assert(!(learnedImage is null));
            DravoNia.Modeling.IModel image = null;

            if (learnedImage is ICloneable)
            {
                image = (DravoNia.Modeling.IModel)((ICloneable)learnedImage).Clone();
            }
            else
            {
                image = learnedImage;
            }

            // The sample ID is the list count before any removal. sample_ObjectDeserialized uses
            // it to restore the order.
            SoftMatchingLearnDataSample learnedSample = new SoftMatchingLearnDataSample(image, learnedImages.Count, new ArrayList(), new ArrayList(), new ArrayList());
            // The sample calls these four delegates when it serializes or deserializes, so its
            // regions and image go through the helpers at the end of this class.
            learnedSample.RegionsSerializerMethod = new SoftMatchingLearnDataSample.RegionsSerializer(serializeRegions);
            learnedSample.RegionsDeserializerMethod = new SoftMatchingLearnDataSample.RegionsDeserializer(deserializeRegions);
            learnedSample.LearnedModelSerializerMethod = new SoftMatchingLearnDataSample.LearnedModelSerializer(serializeLearnedModel);
            learnedSample.LearnedModelDeserializerMethod = new SoftMatchingLearnDataSample.LearnedModelDeserializer(deserializeLearnedModel);

            DravoNia.Modeling.IModel oldLearnedImage = null;
            foreach (IModel img in learnedImages)
            {
                if (img == learnedImage)
                {
                    oldLearnedImage = img;
                }
            }

            // Removes the old entry from both collections before the new image is added, so the
            // list and the table stay paired.
            if (!(oldLearnedImage is null))
                RemoveLearnedImage(oldLearnedImage);

            learnedImages.Add(image);
            // The stored copy, not the caller's argument, becomes the key.
            learnedSamples[image] = learnedSample;

            // Each region list is rebuilt from the argument. The foreach casts every entry to
            // RegionDrawingBase, so an entry of another type throws InvalidCastException.
            learnedSample.WantRegions.Clear();
            foreach (RegionDrawingBase r in wantRegions)
            {
                if (!(r is null))
                {
                    learnedSample.WantRegions.Add(r);
                }
            }

            learnedSample.DontWantRegions.Clear();
            foreach (RegionDrawingBase r in dontwantRegions)
            {
                if (!(r is null))
                {
                    learnedSample.DontWantRegions.Add(r);
                }
            }

            learnedSample.BackgroundRegions.Clear();
            foreach (RegionDrawingBase r in backgroundRegions)
            {
                if (!(r is null))
                {
                    learnedSample.BackgroundRegions.Add(r);
                }
            }

            return learnedSample;
        }

        /// <summary>
        /// ArrayList.Remove removes only the first equal entry. Hashtable.Remove does nothing for a
        /// key that is not present.
        /// </summary>
        public void RemoveLearnedImage(DravoNia.Modeling.IModel learnedImage)
        {
            if (learnedImage is null)
                return;

            learnedImages.Remove(learnedImage);
            learnedSamples.Remove(learnedImage);
        }

        /// <summary>
        /// Returns null when the image is not a key, because the Hashtable indexer returns null for
        /// a missing key instead of throwing.
        /// </summary>
        public SoftMatchingLearnDataSample GetLearnedSampleData(DravoNia.Modeling.IModel learnedImage)
        {
            return learnedSamples[learnedImage] as SoftMatchingLearnDataSample;
        }

        /// <summary>
        /// The clone is built with this recipe's algType and 3D setup.
        /// </summary>
        public ISegmentationRecipe Clone()
        {
            MultiTypeSoftMatchingSegRecipe clone = new MultiTypeSoftMatchingSegRecipe(Has3DRecipe(), algType);
            clone.name = name;
            clone.parentRecipe = parentRecipe;
            // Shares the same WrappedData object for now. CopyWrappedData at the end brings the
            // clone's data in line with this recipe again.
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
            // Runs after the loop so that the data copied from this recipe is what the clone ends
            // up with.
            clone.CopyWrappedData(WrappedData);
            return clone;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public bool CanRevert => !(snapShot is null);   

        /// <summary>
        /// Passes Has3DRecipe() and algType so the snapshot's base is built with the same type as
        /// this recipe. As in SoftMatchingSegRecipe, images and samples are shared, not copied.
        /// </summary>
        public bool TakeSnapshot(object data)
        {
            // Only the wrapped data and the two containers are copied. The other fields of the
            // snapshot keep their constructor defaults.
            snapShot = new MultiTypeSoftMatchingSegRecipe(Has3DRecipe(), algType);
            snapShot.CopyWrappedData(WrappedData);
            if (!(learnedImages is null))
                snapShot.learnedImages = learnedImages.Clone() as ArrayList;
            if (!(learnedSamples is null))
                snapShot.learnedSamples = learnedSamples.Clone() as Hashtable;

            return true;
        }

        public bool RestoreSnapshot()
        {
            // Returns false when no snapshot was taken or the last one was already restored.
            if (!CanRevert)
                return false;
            CopyWrappedData(snapShot.WrappedData);
            // Takes over the snapshot's containers, so anything added or removed since
            // TakeSnapshot is gone.
            this.learnedImages = snapShot.learnedImages;
            this.learnedSamples = snapShot.learnedSamples;
            // Cleared so a snapshot can be restored only once.
            snapShot = null;

            return true;
        }

        /// <summary>
        /// Puts each deserialized sample back in ID order. A sample whose image is already listed
        /// is ignored.
        /// </summary>
        private void sample_ObjectDeserialized(object sender, EventArgs e)
        {
            SoftMatchingLearnDataSample dtSample = sender as SoftMatchingLearnDataSample;
            if (dtSample is null || dtSample.LearnedImage is null)
                return;
            // An image already in the list is skipped, so a sample that fires twice is added only
            // once.
            if (!learnedImages.Contains(dtSample.LearnedImage))
            {
                // With IDs 0 and 2 listed, ID 1 stops at index 1 and is inserted there. ID 5 finds
                // no higher ID, so index ends at count and the sample is appended.
                int index = 0, count = learnedImages.Count;
                for (index = 0; index < count; index++)
                {
                    // A list entry with no sample in the table is passed over in the comparison.
                    SoftMatchingLearnDataSample s = learnedSamples[learnedImages[index]] as SoftMatchingLearnDataSample;
                    if (!(s is null) && s.ID > dtSample.ID)
                    {
                        learnedImages.Insert(index, dtSample.LearnedImage);
                        break;
                    }
                }
                // The loop left without a break, so no higher ID exists.
                if (index >= count)
                {
                    learnedImages.Add(dtSample.LearnedImage);
                }
                learnedSamples[dtSample.LearnedImage] = dtSample;
            }
        }

        /// <summary>
        /// Subscribes each sample so it adds itself to the lists once it is fully deserialized.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // One handler instance is shared by all samples.
            EventHandler handler = new EventHandler(sample_ObjectDeserialized);
            foreach (SoftMatchingLearnDataSample dtSample in serializedLearnSamples)
            {
                if (!(dtSample is null))
                    dtSample.ObjectDeserialized += handler;
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base writes its data first, and SetObjectData reads the base after its own
            // fields.
            base.GetObjectData(info, context);

            // Learned samples are written only when the learning-history setting is on. Otherwise
            // an empty list is stored.
            serializedLearnSamples = new ArrayList();
            if (Settings.SaveRecipeLearningHistory)
            {
                serializedLearnSamples.AddRange(this.learnedSamples.Values);
            }
            // These key names must match the case labels in SetObjectData, because any unknown
            // name throws on load.
            info.AddValue("learnedSamples", serializedLearnSamples);
            info.AddValue("RawMultiChannelSoftmatch", RawMultiChannelSoftmatch);
            info.AddValue("IsTurboModeLearned", IsTurboModeLearned);
            // Stores Has3DRecipe(), not the learned3D field, so the saved flag reflects the base's
            // current state.
            info.AddValue("learned3D", Has3DRecipe());
            // Saved as an int and read back with an int cast in SetObjectData.
            info.AddValue("algType", algType);
        }

        public override void SetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Reads the 3D flag before the base. Any name not handled below throws, so a stream
            // with extra fields cannot be loaded. Missing entries keep the field defaults.
            SerializationInfoEnumerator seinfo = info.GetEnumerator();
            while (seinfo.MoveNext())
            {
                switch (seinfo.Name)
                {
                    // Each value is unboxed with an exact cast, so a stored value of another type
                    // throws InvalidCastException.
                    case "learned3D":
                        learned3D = (bool)seinfo.Value;
                        break;
                    case "RawMultiChannelSoftmatch":
                        RawMultiChannelSoftmatch = (bool)seinfo.Value;
                        break;
                    case "IsTurboModeLearned":
                        IsTurboModeLearned = (bool)seinfo.Value;
                        break;
                    case "algType":
                        algType = (int)seinfo.Value;
                        break;
                    // The case order does not matter in C#. Default only catches names that no
                    // case lists.
                    default:
                        throw new Exception("Unknown parameter serialized.");
                    // These names are accepted without change here. learnedSamples is read after
                    // the base call.
                    case "initialized":
                    case "learnedSamples":
                    case "buffer":
                        break;
                }
            }
            // The base type must be set from the 3D flag before the base reads its data.
            SetDeserializedType(learned3D);
            base.SetObjectData(info, context);
            // GetValue throws SerializationException if the stream has no learnedSamples entry.
            serializedLearnSamples = info.GetValue("learnedSamples", typeof(ArrayList)) as ArrayList;
        }

        /// <summary>
        /// Both region delegates pass straight through to the static SVRecognition helpers with the
        /// region type unchanged.
        /// </summary>
        protected void serializeRegions(System.Collections.IList regions, System.Collections.ArrayList serializedList, SoftMatchingRegionType type)
        {
            SVRecognition.SerializeRegions(regions, serializedList, type);
        }

        protected void deserializeRegions(System.Collections.ArrayList serializedList, System.Collections.IList regions, SoftMatchingRegionType type)
        {
            SVRecognition.DeserializeRegions(serializedList, regions, type);
        }

        protected void serializeLearnedModel(DravoNia.Modeling.IModel model, System.Collections.ArrayList serializedChannels, System.Collections.ArrayList serializedChannelNames, System.Collections.ArrayList serializedChannelTags)
        {
            // A Field gives one entry per channel, a plain Image gives one entry, and any other
            // model adds nothing. The three lists stay parallel by index.
            Field field;
            Image image;
            if (model is Field)
            {
                field = model as Field;
                foreach (Image img in field.Channels)
                {
                    serializedChannels.Add(FENDEVOManagedInterface.ConvertToSVImage(img, 0, 0));
                    serializedChannelNames.Add(img.Name);
                    // A missing Channel tag is written as an empty string, so the tag list keeps
                    // one entry per channel.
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
        /// One saved channel gives an Image, two or more give a Field, and zero give null. The
        /// lists are read by index in parallel, as serializeLearnedModel wrote them.
        /// </summary>
        protected DravoNia.Modeling.IModel deserializeLearnedModel(System.Collections.ArrayList serializedChannels, System.Collections.ArrayList serializedChannelNames, System.Collections.ArrayList serializedChannelTags)
        {
            DravoNia.Modeling.IModel learnedImage = null;
            if (serializedChannels.Count == 1)
            {
                // The SVImage is disposed when the using block ends, after its pixels have been
                // copied into the new image.
                using (SVImage svm = (SVImage)serializedChannels[0])
                {
                    // A single channel has no parent Field, so null is passed as the owner.
                    Image image = new Image(null, svm.Width, svm.Height, 1, 1, svm.Precision);
                    FENDEVOManagedInterface.ConvertFromSVImage(svm, image, 0, 0);
                    learnedImage = image;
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
                        // Each channel image is created with the new Field as its owner and then
                        // added to field.Channels in saved order.
                        Image image = new Image(field, svm.Width, svm.Height, 1, 1, svm.Precision);
                        // Unnamed channels become "Channel i". Index 0 becomes "Channel 0".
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
        /// Casting -1 sets every bit of the enum value. The setter ignores assignments.
        /// </summary>
        public DravoNia.Utility.Values.ParameterVisibility Visibility { get => (DravoNia.Utility.Values.ParameterVisibility)(-1); set { } }

        /// <summary>
        /// The explicit interface member returns the base's Saved.
        /// </summary>
        bool IRecipe.Saved => Saved;
    }
}
