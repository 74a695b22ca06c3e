using System;
using System.Collections.Generic;
using System.Linq;
using DravoNia.Imaging;
using DravoNia.Imaging.Interfaces;
using ValbeVio.MainGUI;
using System.Drawing;
using System.Runtime.Serialization;
using ValbeVio.SVRecognition;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Utility;

namespace ValbeVio.SVRecognition.SoftFitting
{
    /// <summary>
    /// The field image and the polygon lists are NonSerialized; they go out as a byte array and
    /// point arrays, and come back in OnDeserialized.
    /// </summary>
    [Serializable]
    public class SoftFittingTeachingSample
        : ICloneable, ISoftFittingTeachingSample
    {
        #region Constants
        private const float DEFAULT_SERIALIZED_WEIGHT = 1f;
        private const string REGION_TAG = "Regions~";
        #endregion

        [NonSerialized]
        private IField teachingImage;
        public IField TeachingImage { get { return teachingImage; } }


        [NonSerialized]
        private List<Polygon> keepRegions;           // Polygon of those regions to be kept
        [NonSerialized]
        private List<Polygon> cutRegions;                    // Polygon of those regions to be cut

        private byte[] serializedTeachingImage = null;      // Teaching-image in a byte array

        private PointF[][] savedKeepRegions = null;         // Polygon of those regions to be kept, after serialization
        private PointF[][] savedCutRegions = null;			// Polygon of those regions to be cut, after serialization

        [OptionalField]
        private float[] savedKeepWeights = null;            // Weights of those keep-regions
        [OptionalField]
        private float[] savedCutWeights = null;				// Weights of those cut-regions

        public float[] SavedCutWeights { get { return savedCutWeights; } set { savedCutWeights = value; } }
        public float[] SavedKeepWeights { get { return savedKeepWeights; } set { savedKeepWeights = value; } }

        public Polygon[] KeepRegions { get { return keepRegions.ToArray(); } set { keepRegions = new List<Polygon>(value); } }
        public Polygon[] CutRegions { get { return cutRegions.ToArray(); } set { cutRegions = new List<Polygon>(value); } }


        [OptionalField]
        private float weightFactor = 1f;
        public float WeightFactor { get { return weightFactor; } set { weightFactor = value; } }


        /// <summary>
        /// Constructor of the teaching class
        /// </summary>
        /// <param name="teachingImage"></param>
        public SoftFittingTeachingSample(IField teachingImage)
        {
            // The sample keeps its own copy, and the mask tags are then cleared on the caller's
            // image, not on the copy.
            this.teachingImage = (teachingImage as ICloneable).Clone() as IField;

            ImagingUtility.ClearChannelMaskTags(teachingImage);

            this.keepRegions = new List<Polygon>();
            this.cutRegions = new List<Polygon>();
        }

        public SoftFittingTeachingSample(IField teachingImage, Polygon[] cutRegions, Polygon[] keepRegions)
        {
            this.teachingImage = (teachingImage as ICloneable).Clone() as Field;

            ImagingUtility.ClearChannelMaskTags(teachingImage);

            this.keepRegions = new List<Polygon>(keepRegions);
            this.cutRegions = new List<Polygon>(cutRegions);
        }


        /// <summary>
        /// Regions are deep-cloned, but the weight arrays are shared with oldOne, so changing an
        /// element shows in both samples; weightFactor is not copied and returns to 1.
        /// </summary>
        public SoftFittingTeachingSample(SoftFittingTeachingSample oldOne)
        {
            teachingImage = (oldOne.teachingImage as ICloneable).Clone() as Field;

            ImagingUtility.ClearChannelMaskTag(teachingImage, REGION_TAG);

            keepRegions = new List<Polygon>();
            cutRegions = new List<Polygon>();

			oldOne.cutRegions.ForEach(ct => cutRegions.Add(ct.Clone() as Polygon)); 
			oldOne.keepRegions.ForEach(kp => keepRegions.Add(kp.Clone() as Polygon));

            savedCutWeights = oldOne.savedCutWeights;
            savedKeepWeights = oldOne.savedKeepWeights;
        }

        /// <summary>
        /// Add a region to the list of regions-to-be-kept
        /// </summary>
        /// <param name="keepRegion">The region to be added to the list</param>
        public void AddKeepRegion(Polygon keepRegion)
        {
            keepRegions.Add(keepRegion);
        }

        /// <summary>
        /// Add a region to the list of regions-to-be-cut
        /// </summary>
        /// <param name="cutRegion">The region to be added to the list</param>
        public void AddCutRegion(Polygon cutRegion)
        {
            cutRegions.Add(cutRegion);
        }

        #region ICloneable Members

        public object Clone()
        {
            return new SoftFittingTeachingSample(this);
        }

        #endregion

        public override string ToString()
        {
            return string.Format("KeepRegions: {0} CutRegions: {1}", keepRegions.Count, cutRegions.Count);
        }

        #region Internal Workers
        /// <summary>
        /// Stores each polygon's Points reference without copying; one PointF array per polygon, in
        /// list order.
        /// </summary>
        private static PointF[][] serializeRegionSet(List<Polygon> regions)
        {
            PointF[][] serialized = new PointF[regions.Count][];

            for (int i = 0; i < regions.Count; ++i)
            {
                serialized[i] = regions[i].Points;
            }

            return serialized;
        }

        private static List<Polygon> deserializeRegionSet(PointF[][] serializedRegions)
        {
            List<Polygon> deserialized = new List<Polygon>(serializedRegions.Length);

            for (int i = 0; i < serializedRegions.Length; ++i)
            {
                Polygon d = new Polygon(serializedRegions[i]);
                deserialized.Add(d);
            }

            return deserialized;
        }
        #endregion

        /// <summary>
        /// Little explanation: OnSerializing will be called by C# when it is trying to serialize this object. If you define any object that
        /// is non-serializable (such as unmanaged DLLs), write their serialization into this method.
        /// </summary>
        /// <param name="context">The context where C# serializing this object</param>
        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            // Serializing Images
            bool succeeded = CoreModule.SerializeFov(teachingImage as Field, out serializedTeachingImage);
            if (!succeeded)
            {
                serializedTeachingImage = null;
                // The byte field is cleared first so a failed save leaves no image bytes from an
                // earlier save behind.
                throw new Exception("Error serializing the teaching image.");
            }

            // Serializing Regions
            savedKeepRegions = serializeRegionSet(keepRegions);
            savedCutRegions = serializeRegionSet(cutRegions);
        }


        /// <summary>
        /// Little explanation: OnDeserialized will be called by C# when it is trying to deserialize this object. If you define any object that
        /// is non-serializable (such as unmanaged DLLs), write their deserialization into this method.
        /// </summary>
        /// <param name="context">The context where C# deserializing this object</param>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Deserializing Image
            Field deserializedTeachingImage;
            bool succeeded = CoreModule.DeserializeFov(serializedTeachingImage, out deserializedTeachingImage);
            if (!succeeded)
            {
                teachingImage = null;
                throw new Exception("Error deserializing the teaching image.");
            }
            teachingImage = deserializedTeachingImage;
            // Dropped once rebuilt so the sample does not hold the image twice.
            serializedTeachingImage = null;

            // Deserializing Regions
            keepRegions = deserializeRegionSet(savedKeepRegions);
            cutRegions = deserializeRegionSet(savedCutRegions);

            // Deserializing Weights
            if (savedKeepWeights == null && savedCutWeights == null)
            {
                savedKeepWeights = new float[keepRegions.Count];
                for (int i = 0; i < savedKeepWeights.Length; ++i)
                {
                    savedKeepWeights[i] = DEFAULT_SERIALIZED_WEIGHT;
                }

                savedCutWeights = new float[cutRegions.Count];
                for (int i = 0; i < savedCutWeights.Length; ++i)
                {
                    savedCutWeights[i] = DEFAULT_SERIALIZED_WEIGHT;
                }
            }
        }



        private void invariants()
        {

        }
    }
}
