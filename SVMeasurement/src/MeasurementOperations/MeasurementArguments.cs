/*
 * Gathers what one measurement pass needs at a single z-plane and time point: the features being
 * measured, an intensity channel, mask images, and one instance of each measurement group. Each
 * constructor stores its inputs and prepares mask images, then calls initMeasurementGroups, so the
 * group properties are set afterwards. Intensity images come from FENDEVOManagedInterface on each
 * property read, using the stored z and t. Mask images are built once and released by Dispose.
 */
using System;

using FENDEVO;

using DravoNia.Imaging;
using DravoNia.Imaging.ImageTypes;
using DravoNia.Imaging.PixelTypes;


namespace ValbeVio.SVMeasurement.MeasurementOperations
{
    public class MeasurementArguments : IDisposable
    {
        /// <summary>
        /// Full is an alias of Field, so the two compare equal and cannot be told apart at run
        /// time.
        /// </summary>
        public enum MeasurementType { 
            Objects,
            Field,
            Tracks,
            Full = Field // the whole field, its mask as primary mask (SVEnhancement's user measurements)
        }

        Feature[] measureObjects;
        Image channel;
        Image mask = null;
        Image primaryMask = null;

        int z = 0;
        int t = 0;

        SVRowWiseImage labeledMask;
        SVRowWiseImage labeledPrimaryMask;
        SVImage maskSVImage;

        public int ObjectCount
        {
            get
            {
                if (measureObjects == null)
                    return 0;

                return measureObjects.Length;
            }
        }

        public MeasurementArguments.MeasurementType Type { get; private set; }
        /// <summary>
        /// Each read makes a new FENDEVOManagedInterface call, so callers that use the image
        /// several times should keep the returned value.
        /// </summary>
        public SVImage IntensitySVImage { get { return FENDEVOManagedInterface.GetSVImage(channel, z, t); } }
        public SVRowWiseImage IntensitySVRowWiseImage { get { return FENDEVOManagedInterface.GetSVRowWiseImage(channel, z, t); } }
        public SVImage MaskSVImage { get { return maskSVImage; } }
        public SVRowWiseImage PrimaryMaskSVRowWiseImage { get { return labeledPrimaryMask; } }
        public SVRowWiseImage MaskSVRowWiseImage { get { return labeledMask; } }

        public RodLikeMeasurements RodLikeMeasurements { get; private set; }
        public PolarCoordinateMeasurements PolarMeasurements { get; private set; }
        public MacroTextureMeasurements MacroTextureMeasurements { get; private set; }
        public IFourierDescriptors FourierMeasurements { get; private set; }
        public SkeletonMeasurements SkeletonMeasurements { get; private set; }
        public RobustMeasurements RobustMeasurements { get; private set; }

        /// <summary>
        /// Wraps each passed row-wise mask in a new SVRowWiseImage, which Dispose later releases;
        /// MaskSVImage stays null with this overload.
        /// </summary>
        public MeasurementArguments( Feature[] measuringFeatures, Image intensityChannel, SVRowWiseImage labeledMask, SVRowWiseImage labeledPrimaryMask, MeasurementType type, int z, int t) {
            measureObjects = measuringFeatures;
            channel = intensityChannel;
            this.z = z;
            this.t = t;
            this.Type = type;
            this.labeledMask = new SVRowWiseImage(labeledMask);
            this.labeledPrimaryMask = new SVRowWiseImage(labeledPrimaryMask);

            initMeasurementGroups();
        }

        /// <summary>
        /// Converts the single mask into both an SVImage and a row-wise image at the given z and t;
        /// PrimaryMaskSVRowWiseImage stays null.
        /// </summary>
        public MeasurementArguments(Feature[] measuringFeatures, Image intensityChannel, Image mask, MeasurementType type, int z, int t)
        {
            measureObjects = measuringFeatures;
            channel = intensityChannel;
            this.mask = mask;
            this.z = z;
            this.t = t;
            this.Type = type;

            maskSVImage = FENDEVOManagedInterface.ConvertToSVImage(mask, z, t);
            labeledMask = FENDEVOManagedInterface.ConvertToSVRowWiseImage(mask, z, t);

            initMeasurementGroups();
        }

        /// <summary>
        /// Stores the passed mask object itself, so Dispose here also disposes the caller's mask;
        /// Type is not set and keeps its default, Objects.
        /// </summary>
        public MeasurementArguments(Feature[] measuringFeatures, Image intensityChannel, SVRowWiseImage labeledMask, int z, int t)
        {
            measureObjects = measuringFeatures;
            channel = intensityChannel;
            this.labeledMask = labeledMask;
            this.z = z;
            this.t = t;

            initMeasurementGroups();
        }

        private void initMeasurementGroups()
        {
            RodLikeMeasurements = new RodLikeMeasurements();
            PolarMeasurements = new PolarCoordinateMeasurements();
            FourierMeasurements = new FourierDescriptors();
            MacroTextureMeasurements = new MacroTextureMeasurements();
            SkeletonMeasurements = new SkeletonMeasurements();
            RobustMeasurements = new RobustMeasurements();
        }

        /// <summary>
        /// The destination must be at least as long as the source, or Array.Copy throws, and an
        /// empty source makes the write to index 0 throw. For example, copying source {5,7} into a
        /// length-3 destination gives {5,7,old value} and leaves the source as {0,7}.
        /// </summary>
        public static void CopyOutputMeasurements(double[] sourceData, double[] measurementDestination)
        {
            Array.Copy(sourceData, measurementDestination, sourceData.Length);
            sourceData[0] = 0;
        }

        /// <summary>
        /// Releases only the mask images; the channel image and the features are left to their
        /// owners.
        /// </summary>
        public void Dispose()
        {
            if (maskSVImage != null) { maskSVImage.Dispose(); }
            if (labeledMask != null) { labeledMask.Dispose(); }
            if (labeledPrimaryMask != null) { labeledPrimaryMask.Dispose(); }
        }
    }
}
