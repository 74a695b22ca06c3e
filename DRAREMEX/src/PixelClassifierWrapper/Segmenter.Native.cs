/*
 * Wraps a native pixel segmenter that is set up, trained and applied in steps. These steps are:
 * set parameters and feature types, add classes, compute the features of each training image by
 * index, train, then apply to channel images for labels or per-class probabilities. The trained
 * state round-trips as a byte array. Most calls guard with Check, and channel arrays become arrays
 * of native image handles through NativeOf.
 */
using System;
using System.Runtime.Serialization;

namespace DRAREMEX.PixelClassifierWrapper
{
    public unsafe partial class Segmenter
    {
        public Segmenter()
        {
            wrappedData = DRAREMEX.PixelClassifierToolCLI.Utility.NewSegmenter();
            isDisposed = false;
        }

        /// <summary>
        /// copyFeatureData is passed straight to the native clone together with the source's native
        /// pointer.
        /// </summary>
        public Segmenter(Segmenter source, bool copyFeatureData)
        {
            wrappedData = DRAREMEX.PixelClassifierToolCLI.Utility.CloneSegmenter(source.wrappedData, copyFeatureData);
            isDisposed = false;
        }

        protected Segmenter(SerializationInfo info, StreamingContext context)
        {
            // The pointer starts as null, so the restore step sees no earlier native segmenter.
            wrappedData = null;
            SetObjectData(info, context);
            isDisposed = false;
        }

        /// <summary>The trained segmenter as bytes (settings, features, class names and model).</summary>
        public byte[] GetObjectData()
        {
            if (wrappedData == null)
                throw new InvalidOperationException("Native structure is null");
            return DRAREMEX.PixelClassifierToolCLI.Utility.Segmenter_Serialize(wrappedData);
        }

        /// <summary>
        /// The bytes are deserialized before the current segmenter is released. If deserializing
        /// throws, the old native segmenter stays in place.
        /// </summary>
        public void SetObjectData(byte[] serializedData)
        {
            DRAREMEX.PixelClassifier.Segmenter* loaded = DRAREMEX.PixelClassifierToolCLI.Utility.Segmenter_Deserialize(serializedData);
            InternalReleaseUnmanagedMemory();
            wrappedData = loaded;
            isDisposed = false;
        }

        /// <summary>
        /// Reports the Trained property.
        /// </summary>
        public bool IsClassifierTrained()
        {
            return Trained;
        }

        public void SetParameters(Parameters parameters)
        {
            if (wrappedData == null)
                throw new InvalidOperationException("Native structure is null");
            // The parameters must hold a native block; its pointer is passed on as native
            // parameters.
            if (parameters == null || parameters.Native.ToPointer() == null)
                throw new ArgumentNullException("Input parameters are null");
            DRAREMEX.PixelClassifierToolCLI.Utility.Segmenter_SetParameters(wrappedData, (DRAREMEX.PixelClassifier.Parameters*)parameters.Native.ToPointer());
        }

        public void ClearFeatures()
        {
            Check();
            DRAREMEX.PixelClassifierToolCLI.Utility.Segmenter_ClearFeatures(wrappedData);
        }

        public void AddFeatureType(FeatureTypes featureType)
        {
            Check();
            DRAREMEX.PixelClassifierToolCLI.Utility.Segmenter_AddFeatureType(wrappedData, (int)featureType);
        }

        /// <summary>
        /// Converts the native integer codes back to FeatureTypes, in the order the native side
        /// returns them.
        /// </summary>
        public FeatureTypes[] FeatureTypesUsed()
        {
            Check();
            int[] used = DRAREMEX.PixelClassifierToolCLI.Utility.Segmenter_FeatureTypesUsed(wrappedData);
            FeatureTypes[] result = new FeatureTypes[used.Length];
            for (int i = 0; i < used.Length; i++)
                result[i] = (FeatureTypes)used[i];
            return result;
        }

        public void ClearClasses()
        {
            Check();
            DRAREMEX.PixelClassifierToolCLI.Utility.Segmenter_ClearClasses(wrappedData);
        }

        /// <summary>The segmenter keeps the class itself, so regions added to it later are trained on too.</summary>
        public void AddClass(Class theClass)
        {
            Check();
            if (theClass == null || theClass.Native == IntPtr.Zero)
                throw new ArgumentNullException("Class is null");
            // The native segmenter receives the class pointer itself.
            DRAREMEX.PixelClassifierToolCLI.Utility.Segmenter_AddClass(wrappedData, (DRAREMEX.PixelClassifier.Class*)theClass.Native.ToPointer());
        }

        /// <summary>
        /// Wraps the single image in a one-element channel array.
        /// </summary>
        public void ComputeFeatures(FENDEVO.SVImage image, int trainingImageIndex)
        {
            ComputeFeatures(new FENDEVO.SVImage[] { image }, trainingImageIndex);
        }

        /// <summary>Computes the features of the training image with this index, one image per channel.</summary>
        public void ComputeFeatures(FENDEVO.SVImage[] channels, int trainingImageIndex)
        {
            Check();
            // trainingImageIndex selects the training image whose features are computed. It is
            // passed along with the channel handles.
            DRAREMEX.PixelClassifierToolCLI.Utility.Segmenter_ComputeFeatures(wrappedData, NativeOf(channels), trainingImageIndex);
        }

        public void Train()
        {
            Check();
            DRAREMEX.PixelClassifierToolCLI.Utility.Segmenter_Train(wrappedData);
        }

        /// <summary>result receives the label image: class index + 1 at every pixel.</summary>
        public void Apply(FENDEVO.SVImage[] channels, FENDEVO.SVImage result)
        {
            // The segmenter is checked before the result, so a missing native segmenter is
            // reported first.
            Check();
            if (result == null)
                throw new ArgumentNullException("result");
            DRAREMEX.PixelClassifierToolCLI.Utility.Segmenter_Apply(wrappedData, NativeOf(channels), (IpImage*)result.Native.ToPointer());
        }

        /// <summary>results[k] receives the probability image of class k.</summary>
        public void ApplyForProbability(FENDEVO.SVImage[] channels, FENDEVO.SVImage[] results)
        {
            Check();
            if (results == null)
                throw new ArgumentNullException("results");
            // Both the channel array and the results array become handle arrays, and results must
            // hold one image per class.
            DRAREMEX.PixelClassifierToolCLI.Utility.Segmenter_ApplyForProbability(wrappedData, NativeOf(channels), NativeOf(results));
        }

        /// <summary>
        /// Shared guard of the calls: throws InvalidOperationException when no native segmenter
        /// exists.
        /// </summary>
        private void Check()
        {
            if (wrappedData == null)
                throw new InvalidOperationException("Native structure is null");
        }

        /// <summary>
        /// Maps each image to its native handle, in order. The array must not be null, and each
        /// element is dereferenced, so none may be null.
        /// </summary>
        private static IntPtr[] NativeOf(FENDEVO.SVImage[] images)
        {
            if (images == null)
                throw new ArgumentNullException("images");
            IntPtr[] result = new IntPtr[images.Length];
            for (int i = 0; i < images.Length; i++)
                result[i] = images[i].Native;
            return result;
        }
    }
}
