/*
 * Provides measurement operators that fill a per-object double array from native algorithm
 * results: a skeleton line length and a family of polar-coordinate shape values. Each method
 * marked as an Operator forwards to the SkeletonMeasurements or PolarMeasurements object carried
 * on the MeasurementArguments, so any state lives on that object rather than on the operator
 * instance. PolarCoordinateMeasurements calls the native polar routine once and stores every
 * output array in fields. It replaces -1e6f with zero in the per-object scalar arrays, then
 * answers each measurement by copying or reducing those cached arrays. The native arrays are
 * indexed by object label, with index 0 included.
 */
using DravoNia.Modeling;
using DravoNia.Imaging;
using DravoNia.Imaging.InfoTypes;

namespace ValbeVio.SVMeasurement.MeasurementOperations
{
    public class SkeletonMeasurements : OperatorBound
    {
        /// <summary>
        /// Operators name this constant as their Group; the attribute supplies the group's display
        /// name and description.
        /// </summary>
        [OpGroup(Name = "Skeleton Measurements Group", Description = "Measurements that measure skeletons.")]
        public const string SkeletonMeasurementsGroup = "Skeleton Measurement Group";

        public SkeletonMeasurements()
        {
        }

        /// <summary>
        /// Fills measurements from a native line-length call on whichever mask is present,
        /// preferring MaskSVImage over MaskSVRowWiseImage; only the row-wise call also receives
        /// ObjectCount. lineLengths is passed by ref, so the wrapper may replace the one-element
        /// array with a longer one; the copy then runs over its length, and measurements must be
        /// able to hold that many entries. With neither mask set, only measurements[0] is written,
        /// with 0.
        /// </summary>
        void MeasureLengthOfLine(MeasurementArguments arguments, double[] measurements)
        {
            float[] lineLengths = new float[1];

            if (arguments.MaskSVImage != null)
            {
                AlgInterface_m.SVCellAlgInterfaceWrapper.SkeletonMeasurementsLineLength(arguments.MaskSVImage, ref lineLengths);
            }
            else if (arguments.MaskSVRowWiseImage != null)
            {
                AlgInterface_m.SVCellAlgInterfaceWrapper.SkeletonMeasurementsLineLengthWithLabels(arguments.MaskSVRowWiseImage, ref lineLengths, arguments.ObjectCount);
            }

            for (int i = 0; i < lineLengths.Length; i++)
            {
                measurements[i] = lineLengths[i];
            }
        }

        /// <summary>
        /// Calls the SkeletonMeasurements object on the arguments, not this instance.
        /// </summary>
        [Operator("3C710FEB-892C-46AC-9BE2-F2AA83ACC079", Name = "LineLength", Group = SkeletonMeasurementsGroup, Category = PolarCoordinateMeasurements.ConfocalCategory)]
        public void MeasureLength(MeasurementArguments args, double[] measurements)
        {
            args.SkeletonMeasurements.MeasureLengthOfLine(args, measurements);
        }
    }

    public class PolarCoordinateMeasurements : OperatorBound
    {
        [OpCategory(Name = "Confocal", Description = "A list of measurements for a confocal application")]
        public const string ConfocalCategory = "Confocal";

        [OpGroup(Name = "Polar Coordinate Group", Description = "Measurements using polar coordinate rather than cartesian coordinate system")]
        public const string PolarCoordinateGroup = "Polar Coordinate Group";

        /// <summary>
        /// Set after the first completed native call; while true, calculatePolarMeasurements
        /// returns at once and every Measure method reads the arrays below as they are.
        /// </summary>
        bool hasMeaured = false;
        int[] numLocalMinRadii;
        /// <summary>
        /// Two-dimensional arrays are indexed [label, extremum index]; numLocalMinRadii[label] says
        /// how many entries of that row are filled, and likewise for the maxima.
        /// </summary>
        float[,] localMinRadii;
        float[,] localMinAngles;
        int[] numLocalMaxRadii;
        float[,] localMaxRadii;
        float[,] localMaxAngles;
        float[] shapeFactors;
        float[] equivRadii;
        float[] averageRadii;
        float[] maxRadii;
        float[] minRadii;

        public PolarCoordinateMeasurements()
        {
        }

        /// <summary>
        /// Every Measure method first calls calculatePolarMeasurements, so whichever runs first
        /// triggers the native computation and the rest reuse it, whatever arguments they receive
        /// later.
        /// </summary>
        public void MeasureLocalMinRadiiCounts(MeasurementArguments measArgs, double[] measurements)
        {
            calculatePolarMeasurements(measArgs);

            copySingleDimensionalArray(numLocalMinRadii, measurements);
        }

        /// <summary>
        /// iterationIndex selects a column: with iterationIndex 2, measurements[label] receives the
        /// third local minimum radius of each label.
        /// </summary>
        public void MeasureLocalMinRadii(MeasurementArguments measArgs, int iterationIndex, double[] measurements)
        {
            calculatePolarMeasurements(measArgs);

            copyMultiDimensionalArray(localMinRadii, iterationIndex, measurements);
        }

        public void MeasureLocalMinAngles(MeasurementArguments measArgs, int iterationIndex, double[] measurements)
        {
            calculatePolarMeasurements(measArgs);

            copyMultiDimensionalArray(localMinAngles, iterationIndex, measurements);
        }

        public void MeasureLocalMaxRadiiCounts(MeasurementArguments measArgs, double[] measurements)
        {
            calculatePolarMeasurements(measArgs);

            copySingleDimensionalArray(numLocalMaxRadii, measurements);
        }

        public void MeasureLocalMaxRadii(MeasurementArguments measArgs, int iterationIndex, double[] measurements)
        {
            calculatePolarMeasurements(measArgs);

            copyMultiDimensionalArray(localMaxRadii, iterationIndex, measurements);
        }

        public void MeasureLocalMaxAngles(MeasurementArguments measArgs, int iterationIndex, double[] measurements)
        {
            calculatePolarMeasurements(measArgs);

            copyMultiDimensionalArray(localMaxAngles, iterationIndex, measurements);
        }

        public void MeasureShapeFactors(MeasurementArguments measArgs, double[] measurements)
        {
            calculatePolarMeasurements(measArgs);

            copySingleDimensionalArray(shapeFactors, measurements);
        }

        public void MeasureEquivalentRadii(MeasurementArguments measArgs, double[] measurements)
        {
            calculatePolarMeasurements(measArgs);

            copySingleDimensionalArray(equivRadii, measurements);
        }

        /// <summary>
        /// Reduces each label's local minima to the smallest one; label 0 is skipped, and
        /// minimumRadiusMeasurements[0] keeps whatever it held. Example: numLocalMinRadii[2] = 3
        /// and row 2 holding 5.0, 3.5, 4.2 gives minimumRadiusMeasurements[2] = 3.5.
        /// </summary>
        public void MeasureSmallestRadius(MeasurementArguments measArgs, double[] minimumRadiusMeasurements)
        {
            calculatePolarMeasurements(measArgs);

            for (int label = 1; label < this.numLocalMinRadii.Length; label++)
            {
                // The seed comes from column 0 before the count is consulted, so a label with no
                // recorded minima reports whatever the native call left in that slot.
                double minimumRadius = this.localMinRadii[label, 0];
                int numberMins = this.numLocalMinRadii[label];

                for (int minIndex = 1; minIndex < numberMins; minIndex++)
                {
                    if (minimumRadius > this.localMinRadii[label, minIndex])
                    {
                        minimumRadius = this.localMinRadii[label, minIndex];
                    }
                }

                minimumRadiusMeasurements[label] = minimumRadius;
            }
        }

        /// <summary>
        /// Same reduction as MeasureSmallestRadius over the local maxima, keeping the largest; both
        /// work from the extremum lists rather than the maxRadii and minRadii arrays.
        /// </summary>
        public void MeasureMaximumRadius(MeasurementArguments measArgs, double[] maximumRadiusMeasurements)
        {
            calculatePolarMeasurements(measArgs);

            for (int label = 1; label < this.numLocalMaxRadii.Length; label++)
            {
                double maximumRadius = this.localMaxRadii[label, 0];
                int numberMaxs = this.numLocalMaxRadii[label];

                for (int maxIndex = 1; maxIndex < numberMaxs; maxIndex++)
                {
                    if (maximumRadius < this.localMaxRadii[label, maxIndex])
                    {
                        maximumRadius = this.localMaxRadii[label, maxIndex];
                    }
                }

                maximumRadiusMeasurements[label] = maximumRadius;
            }
        }

        public void MeasureMeanRadius(MeasurementArguments measArgs, double[] meanRadiusMeasurements)
        {
            calculatePolarMeasurements(measArgs);

            copySingleDimensionalArray(averageRadii, meanRadiusMeasurements);
        }

        /// <summary>
        /// Copies one column of a [label, index] array. The loop is bounded by the destination
        /// length, so measurementDestination may not have more entries than sourceData has rows, or
        /// the read goes out of range.
        /// </summary>
        void copyMultiDimensionalArray(float[,] sourceData, int iterationIndex, double[] measurementDestination)
        {
            for (int i = 0; i < measurementDestination.Length; i++)
            {
                measurementDestination[i] = sourceData[i, iterationIndex];
            }
        }

        /// <summary>
        /// Bounded by the source length, so the destination must be at least as long; float widens
        /// to double without loss.
        /// </summary>
        void copySingleDimensionalArray(float[] sourceData, double[] measurementDestination)
        {
            for (int i = 0; i < sourceData.Length; i++)
            {
                measurementDestination[i] = sourceData[i];
            }
        }

        /// <summary>
        /// Int overload, used for the extremum counts.
        /// </summary>
        void copySingleDimensionalArray(int[] sourceData, double[] measurementDestination)
        {
            for (int i = 0; i < sourceData.Length; i++)
            {
                measurementDestination[i] = sourceData[i];
            }
        }

        /// <summary>
        /// Runs the native polar routine on the row-wise mask with ObjectCount; every output array
        /// comes back through a ref parameter, including two that are kept only in locals here.
        /// </summary>
        void calculatePolarMeasurements(MeasurementArguments measArgs)
        {
                if (hasMeaured) return;

                float[] unused1 = null;
                float[] unused2 = null;
                AlgInterface_m.SVCellAlgInterfaceWrapper.GetPolarMeasurements(measArgs.MaskSVRowWiseImage, measArgs.ObjectCount, ref unused1, ref unused2, ref numLocalMinRadii, ref localMinRadii, ref localMinAngles, ref numLocalMaxRadii, ref localMaxRadii, ref localMaxAngles, ref shapeFactors, ref equivRadii, ref averageRadii, ref maxRadii, ref minRadii);

                // Each array holds ObjectCount + 1 entries, index 0 plus one per label; for
                // ObjectCount 3 the loop visits indices 0 to 3. An entry exactly equal to -1e6f
                // becomes 0f, so that value never reaches the copied measurements.
                for (int i = 0; i < measArgs.ObjectCount + 1; i++)
                {
                    if (unused1[i] == -1e6f)
                    {
                        unused1[i] = 0f;
                    }

                    if (unused2[i] == -1e6f)
                    {
                        unused2[i] = 0f;
                    }

                    if (shapeFactors[i] == -1e6f)
                    {
                        shapeFactors[i] = 0f;
                    }

                    if (equivRadii[i] == -1e6f)
                    {
                        equivRadii[i] = 0f;
                    }

                    if (minRadii[i] == -1e6f)
                    {
                        minRadii[i] = 0f;
                    }

                    if (averageRadii[i] == -1e6f)
                    {
                        averageRadii[i] = 0f;
                    }

                    if (maxRadii[i] == -1e6f)
                    {
                        maxRadii[i] = 0f;
                    }
                }
                // Set only after the loop, so an exception in the native call or the loop leaves
                // the flag false, and the next call runs the computation again.
                hasMeaured = true;
        }

        /// <summary>
        /// Each operator below forwards to the PolarCoordinateMeasurements object on the arguments,
        /// so results cached there are reused by every operator called with that object.
        /// </summary>
        [Operator("8D08C898-A51C-4CB5-A9F6-753A3A8FB010", Name = "Polar Local Max Radii", Group = PolarCoordinateGroup, Category = PolarCoordinateMeasurements.ConfocalCategory, Ignore = true)]
        public void PolarMaxRadiiCount(MeasurementArguments args, double[] measurements)
        {
            args.PolarMeasurements.MeasureLocalMaxRadiiCounts(args, measurements);
        }

        /// <summary>
        /// Operators taking an iteration pass it on as the column index, reordering parameters to
        /// match the Measure method's signature.
        /// </summary>
        [Operator("5B507728-E418-46D2-8388-E779024A0C6E", Name = "Polar Local Max Radius", Group = PolarCoordinateGroup, Category = PolarCoordinateMeasurements.ConfocalCategory, Description = "#M10", Ignore = true)]
        public void PolarMaxRadii(MeasurementArguments args, double[] measurements, int iteration)
        {
            args.PolarMeasurements.MeasureLocalMaxRadii(args, iteration, measurements);
        }

        [Operator("D4AE7F25-DA24-41DC-A0DC-2F41E69ABBD3", Name = "Polar Local Max Angle", Group = PolarCoordinateGroup, Category = PolarCoordinateMeasurements.ConfocalCategory, Description = "#M10", Ignore = false, SupportOnly = true)]
        public void PolarMaxAngles(MeasurementArguments args, double[] measurements, int iteration)
        {
            args.PolarMeasurements.MeasureLocalMaxAngles(args, iteration, measurements);
        }

        [Operator("BC8756A6-31F8-4BB5-B4D2-455D8F35C06A", Name = "Polar Local Min Radii", Group = PolarCoordinateGroup, Category = PolarCoordinateMeasurements.ConfocalCategory, Ignore = true)]
        public void PolarMinRadiiCount(MeasurementArguments args, double[] measurements)
        {
            args.PolarMeasurements.MeasureLocalMinRadiiCounts(args, measurements);
        }

        [Operator("4B8C00BC-06CA-4D14-AB78-1E033788DE8B", Name = "Polar Local Min Radius", Group = PolarCoordinateGroup, Category = PolarCoordinateMeasurements.ConfocalCategory, Description = "#M10", Ignore = true)]
        public void PolarMinRadii(MeasurementArguments args, double[] measurements, int iteration)
        {
            args.PolarMeasurements.MeasureLocalMinRadii(args, iteration, measurements);
        }

        [Operator("162BF7BE-FF07-4FA4-BAE6-E2416DD20C2A", Name = "Polar Local Min Angle", Group = PolarCoordinateGroup, Category = PolarCoordinateMeasurements.ConfocalCategory, Description = "#M10", Ignore = false, SupportOnly = true)]
        public void PolarMinAngles(MeasurementArguments args, double[] measurements, int iteration)
        {
            args.PolarMeasurements.MeasureLocalMinAngles(args, iteration, measurements);
        }

        [Operator("{75F980AC-97AF-49FF-BA1A-32D77E4EA1B2}", Name = "Shape Factor", Group = PolarCoordinateGroup, Category = PolarCoordinateMeasurements.ConfocalCategory, Description = "", Ignore = false, SupportOnly = true)]
        public void ShapeFactors(MeasurementArguments args, double[] measurements)
        {
            args.PolarMeasurements.MeasureShapeFactors(args, measurements);
        }

        [Operator("{CDF279C7-D126-47A7-98BE-ABB0EBBF33A7}", Name = "Equivalent Radius", Group = PolarCoordinateGroup, Category = PolarCoordinateMeasurements.ConfocalCategory, Description = "", Ignore = false, SupportOnly = true)]
        public void EquivelantRadii(MeasurementArguments args, double[] measurements)
        {
            args.PolarMeasurements.MeasureEquivalentRadii(args, measurements);
        }

        [Operator("{A8A501AC-57C8-43BC-AB18-9684939E1B5D}", Name = "Mean Radius", Group = PolarCoordinateGroup, Category = PolarCoordinateMeasurements.ConfocalCategory, Description = "", Ignore = false, SupportOnly = true)]
        public void MeanRadius(MeasurementArguments args, double[] measurements)
        {
            args.PolarMeasurements.MeasureMeanRadius(args, measurements);
        }

        /// <summary>
        /// Inner Radius is the smallest local minimum of each label.
        /// </summary>
        [Operator("{2C55A553-6E62-46A2-BBEB-9D56C27F1664}", Name = "Inner Radius", Group = PolarCoordinateGroup, Category = PolarCoordinateMeasurements.ConfocalCategory, Description = "", Ignore = false, SupportOnly = true)]
        public void InnerRadius(MeasurementArguments args, double[] measurements)
        {
            args.PolarMeasurements.MeasureSmallestRadius(args, measurements);
        }

        /// <summary>
        /// Outer Radius is the largest local maximum of each label.
        /// </summary>
        [Operator("{E49DCD59-8DFC-42B8-AD36-36E3CA5134E6}", Name = "Outer Radius", Group = PolarCoordinateGroup, Category = PolarCoordinateMeasurements.ConfocalCategory, Description = "", Ignore = false, SupportOnly = true)]
        public void OuterRadius(MeasurementArguments args, double[] measurements)
        {
            args.PolarMeasurements.MeasureMaximumRadius(args, measurements);
        }
    }
}
