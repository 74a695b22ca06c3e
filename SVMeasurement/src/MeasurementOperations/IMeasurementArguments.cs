/*
 * Declares what a measurement argument holder exposes: a read-only object count, settable
 * intensity and mask images in two layouts (SVImage and SVRowWiseImage), and read-only measurement
 * groups. The Fourier group's methods take the concrete MeasurementArguments class and write their
 * results into double arrays that the caller passes in.
 */
using FENDEVO;

using DravoNia.Imaging;
using DravoNia.Imaging.ImageTypes;
using DravoNia.Imaging.PixelTypes;

namespace ValbeVio.SVMeasurement.MeasurementOperations
{
    public interface IMeasurementArguments
    {
        int ObjectCount
        {
            get;
        }

        SVRowWiseImage IntensitySVRowWiseImage
        {
            get;
            set;
        }

        SVImage IntensitySVImage
        {
            get;
            set;
        }

        SVRowWiseImage LabeledMask
        {
            get;
            set;
        }

        SVImage MaskSVImage
        {
            get;
            set;
        }

        IFourierDescriptors FourierMeasurements
        {
            get;
        }

        RodLikeMeasurements RodLikeMeasurements
        {
            get;
        }

        PolarCoordinateMeasurements PolarMeasurements
        {
            get;
        }
    }

    public interface IFourierDescriptors
    {
        void getMaxFourierDescriptorBin(MeasurementArguments args, double[] measurements);
        /// <summary>
        /// Returns nothing, so results for the given iteration index arrive only through the passed
        /// fourierDescriptors array.
        /// </summary>
        void getFourierDescriptors(MeasurementArguments args, int iterationIndex, double[] fourierDescriptors);
    }
    


}
