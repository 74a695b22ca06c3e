using System.CodeDom.Compiler;
using System.ComponentModel.Design;
using System.Runtime.Serialization;
using DravoNia.Imaging.Interfaces;
using DravoNia.Modeling;
using ValbeVio.SVRecognition;
using System.Collections;
using System;

namespace ValbeVio.SVRecognition.SoftMatching
{
    /// <summary>
    /// Only id, the serialized* lists, the delegate fields and WeightFactor travel with the
    /// formatter; the image and the region lists are NonSerialized and are rebuilt from the
    /// serialized* lists in OnDeserialized.
    /// </summary>
    [Serializable]
    public class SoftMatchingLearnDataSample
            : ModelBase, ISoftMatchingLearnDataSample
    {
        int id;

        /// <summary>
        /// NonSerialized, so this list is empty on a fresh object but reset by setData after
        /// deserialization; the live regions are carried only through serializedWantRois.
        /// </summary>
        [NonSerialized]
        protected IList wantRegions = new ArrayList();

        [NonSerialized]
        protected IList dontwantRegions = new ArrayList();

        [NonSerialized]
        protected IList backgroundRegions = new ArrayList();

        [NonSerialized]
        protected IModel learnedImage = null;

        /// <summary>
        /// Copied by setData and reapplied after deserialization, because the rebuilt image takes
        /// its name from the stored channel names, not from the model.
        /// </summary>
        protected string serializedLearnImageName = null;        // used for obtaining the model's name so as to set the deserialized image's name
        protected ArrayList serializedChannels = null;           // used for storing serialized fields post serialization
        protected ArrayList serializedChannelNames = null;       // used for storing channel names post serialization      
        protected ArrayList serializedChannelTags = null;		 // used for storing channel tags all in the form of string so that we can pass one single ArrayList object to functional pointer
        protected ArrayList serializedWantRois = null;           // used for storing serialized want-ROIs post serialization
        protected ArrayList serializedDontWantRois = null;       // used for storing serialized dont-want-ROIs post serialization
        protected ArrayList serializedBackgroundRois = null;     // used for storing serialized background-ROIs post serialization

        /// <summary>
        /// Raised last in OnDeserialized, after setData, so handlers see the rebuilt image and
        /// regions.
        /// </summary>
        [NonSerialized]
        private System.EventHandler serializeSupplement;

        [OptionalField]
        public float WeightFactor = 1f;


        /// <summary>
        /// The ID of this sample
        /// </summary>
        public int ID
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// The image for learning
        /// </summary>
        public IModel LearnedImage
        {
            get { return learnedImage; }
            set { learnedImage = value; }
        }

        /// <summary>
        /// Collection of want-region
        /// </summary>
        public System.Collections.IList WantRegions
        {
            get { return wantRegions; }
            set { wantRegions = value; }
        }

        /// <summary>
        /// Collection of don't-want regions
        /// </summary>
        public System.Collections.IList DontWantRegions
        {
            get { return dontwantRegions; }
            set { dontwantRegions = value; }
        }

        /// <summary>
        /// Collection of background regions
        /// </summary>
        public System.Collections.IList BackgroundRegions
        {
            get { return backgroundRegions; }
            set { backgroundRegions = value; }
        }


        public event System.EventHandler ObjectDeserialized
        {
            add { serializeSupplement = (System.EventHandler)System.Delegate.Combine(serializeSupplement, value); }
            remove { serializeSupplement = (System.EventHandler)System.Delegate.Remove(serializeSupplement, value); }
        }

        /// 
        /// Functional pointers, functions in SoftMatchingLearnDataSample that handle serialization and deserialization
        /// Handle in this way so as to leave the implementation detail to derived classes
        ///

        public delegate void RegionsSerializer(IList regions, ArrayList serializedList, SoftMatchingRegionType type);
        public delegate void RegionsDeserializer(ArrayList serializedList, IList regions, SoftMatchingRegionType type);

        /// <summary>
        /// If these stay null while serializing, the serialized lists are written empty and the
        /// image and regions come back empty or null on load.
        /// </summary>
        public RegionsSerializer RegionsSerializerMethod = null;
        public RegionsDeserializer RegionsDeserializerMethod = null;

        public delegate void LearnedModelSerializer(IModel model, ArrayList serializedChannels, ArrayList serializedChannelNames, ArrayList serializedChannelTags);
        public delegate IModel LearnedModelDeserializer(ArrayList serializedChannels, ArrayList serializedChannelNames, ArrayList serializedChannelTags);

        /// <summary>
        /// A null serializer leaves serializedChannels empty, so deserializeLearnedModel returns
        /// null and LearnedImage is null after loading.
        /// </summary>
        public LearnedModelSerializer LearnedModelSerializerMethod = null;
        public LearnedModelDeserializer LearnedModelDeserializerMethod = null;

        /// <summary>
        /// Leaves the region lists as empty ArrayLists and LearnedImage null;
        /// serializedLearnImageName stays null until setData runs.
        /// </summary>
        public SoftMatchingLearnDataSample()
        {
            Initialize();
        }

        public SoftMatchingLearnDataSample(IModel learnedImage, int id, ArrayList wantRegions, ArrayList dontwantRegions, ArrayList backgroundRegions)
        {
            setData(learnedImage, id, wantRegions, dontwantRegions, backgroundRegions);
        }

        protected void Initialize()
        {
            Console.WriteLine("Initializing " + this.GetType());
        }

        /// <summary>
        /// Also records the image name for the next save, "Un-named" when learnedModel is null, so
        /// it must run whenever the image changes through here.
        /// </summary>
        protected void setData(IModel learnedModel, int id, ArrayList wantRegions, ArrayList dontwantRegions, ArrayList backgroundRegions)
        {
            this.LearnedImage = learnedModel;
            this.ID = id;
            this.WantRegions = wantRegions;
            this.DontWantRegions = dontwantRegions;
            this.BackgroundRegions = backgroundRegions;

            // Log down the name of the model of the image (if it is null, then set the name serializedName to "Un-named")
            this.serializedLearnImageName = (learnedModel != null) ? learnedModel.Name : "Un-named";
        }

        /// <summary>
        /// Delegated by the serializer before the object is serialized
        /// We create variable that have no subsidiary and dispose of resource that cannot be serialized here.
        /// </summary>
        /// <param name="context"></param>
        [System.Runtime.Serialization.OnSerializing]
        protected void OnSerializing(System.Runtime.Serialization.StreamingContext context)
        {
            // 1. Put the learned image into serializable form: transform it into a pixel source along with some additional properties
            // 2. Serialize all regions

            ////////////////////////////////////////////////////////////////////////////////
            // In this step we prepare for the serialization of the LearnedImage
            // 1. Serialize the field into a cloned set of channels, names and tags
            ////////////////////////////////////////////////////////////////////////////////
            serializedChannels = new ArrayList();
            serializedChannelNames = new ArrayList();
            serializedChannelTags = new ArrayList();
            // The three lists are created fresh each time so a repeated save never adds to the
            // channels of an earlier one.
            if (LearnedModelSerializerMethod != null) LearnedModelSerializerMethod(learnedImage, serializedChannels, serializedChannelNames, serializedChannelTags);

            ///////////////////////////////////////////////////////////////////////////////
            // In this step we serialize all regions
            ///////////////////////////////////////////////////////////////////////////////
            serializedWantRois = new ArrayList();
            serializedDontWantRois = new ArrayList();
            serializedBackgroundRois = new ArrayList();

            // Regions are written only when a serializer is attached; otherwise all three lists go
            // out empty.
            if (RegionsSerializerMethod != null)
            {
                RegionsSerializerMethod(wantRegions, serializedWantRois, SoftMatchingRegionType.Want);
                RegionsSerializerMethod(dontwantRegions, serializedDontWantRois, SoftMatchingRegionType.DontWant);
                RegionsSerializerMethod(backgroundRegions, serializedBackgroundRois, SoftMatchingRegionType.Background);
            }
        }

        /// <summary>
        /// Delegated by the serializer after the object is serialized
        /// We reconstruct variables that are having issues regarding serialization
        /// </summary>
        /// <param name="context"></param>
        [System.Runtime.Serialization.OnDeserialized]
        protected void OnDeserialized(StreamingContext context)
        {

            /////////////////////////////////////////////////////////////////////////////////
            // In this step we re-construct the LearnedImage
            // 1. Re-construct the field based on a collection of channels and other additional informations stored in a cloned form
            // 2. Give it the name recorded before serialization
            /////////////////////////////////////////////////////////////////////////////////
            if (LearnedModelDeserializerMethod == null) LearnedModelDeserializerMethod = new LearnedModelDeserializer(deserializeLearnedModel);
            IModel learnedImageField = LearnedModelDeserializerMethod(this.serializedChannels, this.serializedChannelNames, this.serializedChannelTags);
            if (learnedImageField != null)
            {
                // deserializeLearnedModel already sets this name; it is set again here because a
                // custom deserializer might not.
                learnedImageField.Name = serializedLearnImageName;
            }

            /////////////////////////////////////////////////////////////////////////////////
            // In this step we re-construct all regions
            /////////////////////////////////////////////////////////////////////////////////
            ArrayList wantRegions = new ArrayList();
            ArrayList dontwantRegions = new ArrayList();
            ArrayList backgroundRegions = new ArrayList();

            // Falls back to the shared SVRecognition routine, so regions can load even when no
            // deserializer is attached.
            if (RegionsDeserializerMethod == null) RegionsDeserializerMethod = new RegionsDeserializer(SVRecognition.DeserializeRegions);
            RegionsDeserializerMethod(serializedWantRois, wantRegions, SoftMatchingRegionType.Want);
            RegionsDeserializerMethod(serializedDontWantRois, dontwantRegions, SoftMatchingRegionType.DontWant);
            RegionsDeserializerMethod(serializedBackgroundRois, backgroundRegions, SoftMatchingRegionType.Background);

            //////////////////////////////////////////////////////////////////////////////////
            // In this step, we update the properties attached to the object
            //////////////////////////////////////////////////////////////////////////////////
            setData(learnedImageField, this.id, wantRegions, dontwantRegions, backgroundRegions);
            if (serializeSupplement != null) serializeSupplement(this, null);
        }

        /// <summary>
        /// One channel gives a plain Image, two or more give a Field with one Image per channel,
        /// and zero channels return null.
        /// </summary>
        protected IModel deserializeLearnedModel(ArrayList serializedChannels, ArrayList serializedChannelNames, ArrayList serializedChannelTags)
        {
            //////////////////////////////////////////////////////////////////////////////////
            // Deserialize the learned field
            //////////////////////////////////////////////////////////////////////////////////
            IModel learnedImageField = null;

            // serializedChannelNames and serializedChannelTags must hold at least one entry here,
            // or indexing [0] throws.
            if (serializedChannels.Count == 1)				// there is only 1 image, no need to construct a field for the object model
            {
                // Each stored channel is disposed once copied into a managed image, so the
                // serialized lists cannot be read again after this.
                using (FENDEVO.SVImage field = (FENDEVO.SVImage)serializedChannels[0])
                {
                    DravoNia.Imaging.Image image = new DravoNia.Imaging.Image(null, field.Width, field.Height, 1, 1, field.Precision);
                    DravoNia.Imaging.FENDEVOManagedInterface.ConvertFromSVImage(field, image, 0, 0);
                    learnedImageField = image;

                    learnedImageField.Name = serializedChannelNames[0] != null ? serializedChannelNames[0].ToString() : "default";
                    learnedImageField.Tags["Channel"] = serializedChannelTags[0] != null ? serializedChannelTags[0].ToString() : "";	
                }
            }
            else if (serializedChannels.Count > 1)		// there are multi-channel images, construct a field to represent it
            {
                DravoNia.Imaging.Field field = new DravoNia.Imaging.Field();
                
                for (int i = 0; i < serializedChannels.Count; i++)
                {
                    using (FENDEVO.SVImage each_image = (FENDEVO.SVImage)serializedChannels[i])
                    {
                        DravoNia.Imaging.Image image = new DravoNia.Imaging.Image(field, each_image.Width, each_image.Height, 1, 1, each_image.Precision);
                        ((ModelBase)image).Name = serializedChannelNames.Count > 0 && serializedChannelNames[i] != null ? serializedChannelNames[i].ToString() : "Channel " + i;
                        ((ModelBase)image).Tags["Channel"] = serializedChannelTags.Count > 0 && serializedChannelTags[i] != null ? serializedChannelTags[i].ToString() : "";

                        DravoNia.Imaging.FENDEVOManagedInterface.ConvertFromSVImage(each_image, image, 0, 0);
                        field.Channels.Add(image);
                    }
                }

                learnedImageField = field;
            }

            //////////////////////////////////////////////////////////////////////////////////
            // Give the learnImageField a name
            //////////////////////////////////////////////////////////////////////////////////
            if (learnedImageField != null) learnedImageField.Name = serializedLearnImageName;

            return learnedImageField;
        }
    }
}
