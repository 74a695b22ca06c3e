/*
 * Serves per-object Fourier descriptor values to measurement operators. It computes them lazily
 * from a segmentation mask through the native algorithm wrapper and caches them as one flat array
 * of 20 values per object. Both operator methods forward to the instance on
 * args.FourierMeasurements, so later operator calls that reach the same instance reuse its cache.
 * Two static helpers pick the largest bin of a magnitude or complex spectrum and leave bin 0 out.
 */
namespace ValbeVio.SVMeasurement.MeasurementOperations
{
    using SVCell.SVConfiguration;
    using ValbeVio.SVMeasurement;
    using FENDEVO;
    using DravoNia.Modeling;
    using System;

    public class FourierDescriptors : OperatorBound, IFourierDescriptors
    {
        /// <summary>
        /// Flat array with NUM_SERIES_PER_OBJECT consecutive values per object, so object k's block
        /// starts at index k * 20.
        /// </summary>
        private float[] descriptorMeasurements;
        /// <summary>
        /// Once this is true, ensureMeasured never recomputes, so later calls with a different mask
        /// or object count still read the first result.
        /// </summary>
        private bool hasMeaured;
        private const int NUM_SERIES_PER_OBJECT = 20;
        private const string NUM_SERIES_TO_STRING = "#M20";
        [OpGroup(Name="Fourier Descriptor Group", Description="Measurements to get fourier descriptors.")]
        private const string FOURIER_DESCRIPTOR_GROUP_NAME = "Fourier Descriptors";
        private const string FOURIER_DESCRIPTOR_CATEGORY_NAME = "Fourier Transforms";

        /// <summary>
        /// Supplying precomputed values marks the instance as measured, so the native computation
        /// never runs for it.
        /// </summary>
        public FourierDescriptors(float[] descriptorMeasurements)
        {
            this.descriptorMeasurements = descriptorMeasurements;
            this.hasMeaured = true;
        }

        public FourierDescriptors()
        {
        }

        [Operator("{A3B1FE73-6352-4F63-A714-820ABD9DEBA3}", Name="Fourier Descriptors", Description="#M20", Group="Fourier Descriptors", Category="Fourier Transforms", SupportOnly=true)]
        public void FourierDescriptorMeasurements(MeasurementArguments args, double[] measurements, int iteration)
        {
            args.FourierMeasurements.getFourierDescriptors(args, iteration, measurements);
        }

        /// <summary>
        /// Gathers the value at position iterationIndex from every object's block into consecutive
        /// slots. For example, iterationIndex 3 with three objects reads indices 3, 23 and 43 into
        /// slots 0, 1 and 2, so the output array needs one slot per object.
        /// </summary>
        public void getFourierDescriptors(MeasurementArguments args, int iterationIndex, double[] fourierDescriptors)
        {
            this.ensureMeasured(args.MaskSVRowWiseImage, args.ObjectCount);
            int srcIdx = iterationIndex;
            int objIdx = 0;
            while (srcIdx < this.descriptorMeasurements.Length)
            {
                fourierDescriptors[objIdx++] = this.descriptorMeasurements[srcIdx];
                srcIdx += NUM_SERIES_PER_OBJECT;
            }
        }

        public void getMaxFourierDescriptorBin(MeasurementArguments args, double[] measurements)
        {
            this.ensureMeasured(args.MaskSVRowWiseImage, args.ObjectCount);
            int slot = 0;
            for (int i = 0; i < args.ObjectCount; i++)
            {
                int maxBinInObject = this.GetMaxBinInObject(i);
                measurements[slot++] = maxBinInObject;
            }
        }

        [Operator("{52E769C5-281E-435A-9F2F-B2424BCCE96F}", Name="Maximum Descriptor Bin", Description="", Group="Fourier Descriptors", Category="Fourier Transforms", SupportOnly=true)]
        public void MaxFourierDescriptorBinMeasurement(MeasurementArguments args, double[] measurements)
        {
            args.FourierMeasurements.getMaxFourierDescriptorBin(args, measurements);
        }

        private void ensureMeasured(SVRowWiseImage mask, int objectCount)
        {
            if (!this.hasMeaured)
            {
                AlgInterface_m.SVCellAlgInterfaceWrapper.GetFourierDescriptors(mask, objectCount, NUM_SERIES_PER_OBJECT, out this.descriptorMeasurements);
                this.hasMeaured = true;
            }
        }

        public static float[] GetFourierDescriptorMagnitudes(double[] measurements, int numDescriptors, out int maxBin)
        {
            float[] numArray;
            AlgInterface_m.SVCellAlgInterfaceWrapper.GetFourierMagnitudes(measurements, numDescriptors, out numArray);
            // Starting at bin 1 and scanning from 2 leaves bin 0 out, and strict > keeps the lower
            // bin on ties: magnitudes [9, 2, 5, 5] give maxBin 2. With fewer than three entries
            // maxBin stays 1.
            maxBin = 1;
            for (int i = 2; i < numArray.Length; i++)
            {
                if (Math.Abs(numArray[i]) > Math.Abs(numArray[maxBin]))
                {
                    maxBin = i;
                }
            }
            return numArray;
        }

        private int GetMaxBinInObject(int objectIdx)
        {
            int blockStart = objectIdx * NUM_SERIES_PER_OBJECT;
            // Unlike the static helpers, this includes bin 0, and the first largest value wins, so
            // a block starting [1, 4, 4] yields 1.
            double maxValue = double.NegativeInfinity;
            int maxBin = 0;
            for (int i = 0; i < NUM_SERIES_PER_OBJECT; i++)
            {
                if (this.descriptorMeasurements[blockStart + i] > maxValue)
                {
                    maxValue = this.descriptorMeasurements[blockStart + i];
                    maxBin = i;
                }
            }
            return maxBin;
        }

        public static void GetFourierDescriptorsComplex(double[] measurements, int numDescriptors, out float[] real, out float[] imaginary, out int maxBin)
        {
            AlgInterface_m.SVCellAlgInterfaceWrapper.GetFourierComplex(measurements, numDescriptors, out real, out imaginary);
            maxBin = 1;
            // Bin 0 is skipped here as well. The modulus is the complex magnitude, so real 3 and
            // imaginary 4 give 5, and the loop is bounded by numDescriptors rather than the array
            // length.
            double maxModulus = Math.Sqrt(Math.Pow(real[1], 2.0) + Math.Pow(imaginary[1], 2.0));
            for (int i = 2; i < numDescriptors; i++)
            {
                double modulus = Math.Sqrt(Math.Pow(real[i], 2.0) + Math.Pow(imaginary[i], 2.0));
                if (modulus > maxModulus)
                {
                    maxModulus = modulus;
                    maxBin = i;
                }
            }
        }
    }
}
