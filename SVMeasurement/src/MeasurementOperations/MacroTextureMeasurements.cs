/*
 * Computes a group of texture features once per instance and hands them out one feature at a time.
 * Each public method first calls ensureMeasured, which runs the shared SVMacroTexture measurement
 * only while it does not yet report IsMeasured. The method then either copies one of five
 * directional arrays (East, 2East, SouthEast, South, SouthWest) for Energy, Entropy, Inertia,
 * Homogony or Correlation into the caller's array, or folds those five arrays into a per-entry
 * maximum, minimum, mean or max-to-mean ratio. The caller supplies the output array, and its
 * length sets how many entries are written.
 */
using System;
using System.Linq;

using FENDEVO;

namespace ValbeVio.SVMeasurement.MeasurementOperations
{
    /// <summary>
    /// The purpose of this class is to organize together a set of 5 macro texture measurement.
    /// The name stands for
    /// - Macro = measurements at different distances
    /// - Texture = oriented on texture
    /// </summary>
    public class MacroTextureMeasurements
    {
        /// <summary>
        /// Shared result holder for every method below; it is measured at most once through
        /// ensureMeasured, and every later call reads the arrays it already holds.
        /// </summary>
        private SVMacroTexture macroMeasurements = new SVMacroTexture();
        /// <summary>
        /// Number of directional arrays per feature, used as the divisor in the Mean methods; it
        /// must match the five arrays each aggregate reads.
        /// </summary>
        const int MeasuresPerGroup = 5;

        /// <summary>
        /// Runs the measurement that fills macroMeasurements, choosing the whole-field or
        /// per-object variant from measArgs.Type.
        /// </summary>
        private void ensureMeasured(MeasurementArguments measArgs)
        {
            // Once the holder reports IsMeasured, measArgs is not examined at all, so later calls
            // with different images or object counts still get the first results.
            if (macroMeasurements.IsMeasured)
                return;

            // Only the Field and Objects types start a measurement; for any other type the switch
            // does nothing and the holder is left as it was.
            switch (measArgs.Type)
            {
                case MeasurementArguments.MeasurementType.Field:
                    // Field mode measures the masked intensity image as a whole, passing the
                    // row-wise intensity and mask images.
                    macroMeasurements.MeasureField(measArgs.IntensitySVRowWiseImage, measArgs.MaskSVRowWiseImage);
                    break;

                case MeasurementArguments.MeasurementType.Objects:
                    // Objects mode also passes ObjectCount, presumably giving one value per object
                    // in each output array.
                    macroMeasurements.MeasureObjects(measArgs.IntensitySVRowWiseImage, measArgs.MaskSVRowWiseImage, measArgs.ObjectCount);
                    break;
            }      
        }

        /// <summary>
        /// Returns the East energy values; the same pattern of measure-if-needed and then copy
        /// through MeasurementArguments.CopyOutputMeasurements repeats for every single-direction
        /// method below.
        /// </summary>
        public void MeasureEnergyEast(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);
            MeasurementArguments.CopyOutputMeasurements(macroMeasurements.EnergyEast, measurements);
        }

        /// <summary>
        /// Same as MeasureEnergyEast but reads the 2East array; the five Energy direction methods
        /// differ only in the source array.
        /// </summary>
        public void MeasureEnergy2East(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);
            MeasurementArguments.CopyOutputMeasurements(macroMeasurements.Energy2East, measurements);
        }

        public void MeasureEnergySouthEast(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);
            MeasurementArguments.CopyOutputMeasurements(macroMeasurements.EnergySouthEast, measurements);
        }

        public void MeasureEnergySouth(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);
            MeasurementArguments.CopyOutputMeasurements(macroMeasurements.EnergySouth, measurements);
        }

        public void MeasureEnergySouthWest(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);
            MeasurementArguments.CopyOutputMeasurements(macroMeasurements.EnergySouthWest, measurements);
        }


        /// <summary>
        /// Entropy group: five single-direction copies in the same order as the Energy group.
        /// </summary>
        public void MeasureEntropyEast(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);
            MeasurementArguments.CopyOutputMeasurements(macroMeasurements.EntropyEast, measurements);
        }

        public void MeasureEntropy2East(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);
            MeasurementArguments.CopyOutputMeasurements(macroMeasurements.Entropy2East, measurements);
        }

        public void MeasureEntropySouthEast(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);
            MeasurementArguments.CopyOutputMeasurements(macroMeasurements.EntropySouthEast, measurements);
        }

        public void MeasureEntropySouth(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);
            MeasurementArguments.CopyOutputMeasurements(macroMeasurements.EntropySouth, measurements);
        }

        public void MeasureEntropySouthWest(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);
            MeasurementArguments.CopyOutputMeasurements(macroMeasurements.EntropySouthWest, measurements);
        }


        /// <summary>
        /// Inertia group: five single-direction copies, same pattern and order.
        /// </summary>
        public void MeasureInertiaEast(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);
            MeasurementArguments.CopyOutputMeasurements(macroMeasurements.InertiaEast, measurements);
        }

        public void MeasureInertia2East(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);
            MeasurementArguments.CopyOutputMeasurements(macroMeasurements.Inertia2East, measurements);
        }

        public void MeasureInertiaSouthEast(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);
            MeasurementArguments.CopyOutputMeasurements(macroMeasurements.InertiaSouthEast, measurements);
        }

        public void MeasureInertiaSouth(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);
            MeasurementArguments.CopyOutputMeasurements(macroMeasurements.InertiaSouth, measurements);
        }

        public void MeasureInertiaSouthWest(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);
            MeasurementArguments.CopyOutputMeasurements(macroMeasurements.InertiaSouthWest, measurements);
        }


        /// <summary>
        /// Homogony group: five single-direction copies, same pattern and order.
        /// </summary>
        public void MeasureHomogonyEast(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);
            MeasurementArguments.CopyOutputMeasurements(macroMeasurements.HomogonyEast, measurements);
        }

        public void MeasureHomogony2East(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);
            MeasurementArguments.CopyOutputMeasurements(macroMeasurements.Homogony2East, measurements);
        }

        public void MeasureHomogonySouthEast(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);
            MeasurementArguments.CopyOutputMeasurements(macroMeasurements.HomogonySouthEast, measurements);
        }

        public void MeasureHomogonySouth(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);
            MeasurementArguments.CopyOutputMeasurements(macroMeasurements.HomogonySouth, measurements);
        }

        public void MeasureHomogonySouthWest(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);
            MeasurementArguments.CopyOutputMeasurements(macroMeasurements.HomogonySouthWest, measurements);
        }


        /// <summary>
        /// Correlation group: five single-direction copies, same pattern and order.
        /// </summary>
        public void MeasureCorrelationEast(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);
            MeasurementArguments.CopyOutputMeasurements(macroMeasurements.CorrelationEast, measurements);
        }

        public void MeasureCorrelation2East(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);
            MeasurementArguments.CopyOutputMeasurements(macroMeasurements.Correlation2East, measurements);
        }

        public void MeasureCorrelationSouthEast(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);
            MeasurementArguments.CopyOutputMeasurements(macroMeasurements.CorrelationSouthEast, measurements);
        }

        public void MeasureCorrelationSouth(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);
            MeasurementArguments.CopyOutputMeasurements(macroMeasurements.CorrelationSouth, measurements);
        }

        public void MeasureCorrelationSouthWest(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);
            MeasurementArguments.CopyOutputMeasurements(macroMeasurements.CorrelationSouthWest, measurements);
        }


        /// <summary>
        /// Per entry, the largest of the five Energy direction values; Math.Max returns NaN when
        /// either argument is NaN, so one NaN direction makes that entry NaN.
        /// </summary>
        public void MeasureEnergyMax(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);

            // The loop runs to the caller's array length, so every direction array must hold at
            // least measurements.Length entries or indexing throws.
            for (int i = 0; i < measurements.Length; i++)
            {
                // Seeding with the East value instead of a sentinel such as MinValue means the
                // result is always one of the five actual values.
                double max = macroMeasurements.EnergyEast[i];

                max = Math.Max(max, macroMeasurements.Energy2East[i]);
                max = Math.Max(max, macroMeasurements.EnergySouthEast[i]);
                max = Math.Max(max, macroMeasurements.EnergySouth[i]);
                max = Math.Max(max, macroMeasurements.EnergySouthWest[i]);

                measurements[i] = max;
            }
        }
        /// <summary>
        /// Per entry, the smallest of the five direction values. A NaN in any direction gives NaN.
        /// </summary>
        public void MeasureEnergyMin(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);

            for (int i = 0; i < measurements.Length; i++)
            {
                // Seeded from the East value like the Max methods, so the result is one of the
                // five direction values unless a NaN is present.
                double min = macroMeasurements.EnergyEast[i];

                min = Math.Min(min, macroMeasurements.Energy2East[i]);
                min = Math.Min(min, macroMeasurements.EnergySouthEast[i]);
                min = Math.Min(min, macroMeasurements.EnergySouth[i]);
                min = Math.Min(min, macroMeasurements.EnergySouthWest[i]);

                measurements[i] = min;
            }
        }
        /// <summary>
        /// Per entry, the arithmetic mean of the five Energy directions.
        /// </summary>
        public void MeasureEnergyMean(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);

            for (int i = 0; i < measurements.Length; i++)
            {
                // Each term is divided by 5 before summing; the arrays hold doubles, so this is
                // floating-point division. Example: 10, 20, 30, 40, 50 gives 2 + 4 + 6 + 8 + 10 =
                // 30.
                double mean = (macroMeasurements.EnergyEast[i] / MeasuresPerGroup +
                               macroMeasurements.Energy2East[i] / MeasuresPerGroup +
                               macroMeasurements.EnergySouthEast[i] / MeasuresPerGroup +
                               macroMeasurements.EnergySouth[i] / MeasuresPerGroup +
                               macroMeasurements.EnergySouthWest[i] / MeasuresPerGroup);
                
                measurements[i] = mean;
            }
        }
        /// <summary>
        /// Per entry, the ratio of the largest direction value to the mean, showing how far the
        /// strongest direction stands above the average.
        /// </summary>
        public void MeasureEnergyNormal(MeasurementArguments measArgs, double[] measurements)
        {
            // Max and Mean also call ensureMeasured themselves; this first call just makes sure
            // measurement happens before the scratch arrays are filled.
            ensureMeasured(measArgs);

            // Scratch arrays are sized to the output so that Max and Mean write exactly the
            // entries needed here.
            double[] max = new double[measurements.Length];
            double[] mean = new double[measurements.Length];

            // Reuses the Max and Mean methods instead of repeating their loops, so changes to
            // either aggregate also change this ratio.
            MeasureEnergyMax(measArgs, max);
            MeasureEnergyMean(measArgs, mean);
            for (int i = 0; i < measurements.Length; i++)
            {
                // An exactly zero mean gives 0 rather than a division result. Example: max 50 and
                // mean 30 give 50 / 30 ≈ 1.667. A negative mean is not guarded and yields a ratio
                // with its sign flipped.
                measurements[i] = (mean[i] == 0.0 ? 0.0 : max[i] / mean[i]);
            }
        }


        /// <summary>
        /// Per-entry maximum over the five Entropy directions, with the same NaN behaviour as
        /// MeasureEnergyMax.
        /// </summary>
        public void MeasureEntropyMax(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);

            for (int i = 0; i < measurements.Length; i++)
            {
                double max = macroMeasurements.EntropyEast[i];

                max = Math.Max(max, macroMeasurements.Entropy2East[i]);
                max = Math.Max(max, macroMeasurements.EntropySouthEast[i]);
                max = Math.Max(max, macroMeasurements.EntropySouth[i]);
                max = Math.Max(max, macroMeasurements.EntropySouthWest[i]);

                measurements[i] = max;
            }
        }
        /// <summary>
        /// Per-entry minimum over the five Entropy directions; the local named max holds the
        /// running minimum here.
        /// </summary>
        public void MeasureEntropyMin(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);

            for (int i = 0; i < measurements.Length; i++)
            {
                double max = macroMeasurements.EntropyEast[i];

                max = Math.Min(max, macroMeasurements.Entropy2East[i]);
                max = Math.Min(max, macroMeasurements.EntropySouthEast[i]);
                max = Math.Min(max, macroMeasurements.EntropySouth[i]);
                max = Math.Min(max, macroMeasurements.EntropySouthWest[i]);

                measurements[i] = max;
            }
        }
        /// <summary>
        /// Per-entry mean of the five Entropy directions, each divided by 5 before summing.
        /// </summary>
        public void MeasureEntropyMean(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);

            for (int i = 0; i < measurements.Length; i++)
            {
                double mean = (macroMeasurements.EntropyEast[i] / MeasuresPerGroup +
                               macroMeasurements.Entropy2East[i] / MeasuresPerGroup +
                               macroMeasurements.EntropySouthEast[i] / MeasuresPerGroup +
                               macroMeasurements.EntropySouth[i] / MeasuresPerGroup +
                               macroMeasurements.EntropySouthWest[i] / MeasuresPerGroup);
                
                measurements[i] = mean;
            }
        }
        /// <summary>
        /// Entropy max-to-mean ratio, built from MeasureEntropyMax and MeasureEntropyMean; a zero
        /// mean gives 0.
        /// </summary>
        public void MeasureEntropyNormal(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);

            double[] max = new double[measurements.Length];
            double[] mean = new double[measurements.Length];

            MeasureEntropyMax(measArgs, max);
            MeasureEntropyMean(measArgs, mean);
            for (int i = 0; i < measurements.Length; i++)
            {
                measurements[i] = (mean[i] == 0.0 ? 0.0 : max[i] / mean[i]);
            }
        }


        /// <summary>
        /// Per-entry maximum over the five Inertia directions, seeded from InertiaEast.
        /// </summary>
        public void MeasureInertiaMax(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);

            for (int i = 0; i < measurements.Length; i++)
            {
                double max = macroMeasurements.InertiaEast[i];

                max = Math.Max(max, macroMeasurements.Inertia2East[i]);
                max = Math.Max(max, macroMeasurements.InertiaSouthEast[i]);
                max = Math.Max(max, macroMeasurements.InertiaSouth[i]);
                max = Math.Max(max, macroMeasurements.InertiaSouthWest[i]);

                measurements[i] = max;
            }
        }
        /// <summary>
        /// Per-entry minimum over the five Inertia directions; the local named max holds the
        /// running minimum.
        /// </summary>
        public void MeasureInertiaMin(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);

            for (int i = 0; i < measurements.Length; i++)
            {
                double max = macroMeasurements.InertiaEast[i];

                max = Math.Min(max, macroMeasurements.Inertia2East[i]);
                max = Math.Min(max, macroMeasurements.InertiaSouthEast[i]);
                max = Math.Min(max, macroMeasurements.InertiaSouth[i]);
                max = Math.Min(max, macroMeasurements.InertiaSouthWest[i]);

                measurements[i] = max;
            }
        }
        /// <summary>
        /// Per-entry mean of the five Inertia directions, each divided by 5 before summing.
        /// </summary>
        public void MeasureInertiaMean(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);

            for (int i = 0; i < measurements.Length; i++)
            {
                double mean = (macroMeasurements.InertiaEast[i] / MeasuresPerGroup +
                               macroMeasurements.Inertia2East[i] / MeasuresPerGroup +
                               macroMeasurements.InertiaSouthEast[i] / MeasuresPerGroup +
                               macroMeasurements.InertiaSouth[i] / MeasuresPerGroup +
                               macroMeasurements.InertiaSouthWest[i] / MeasuresPerGroup);
                
                measurements[i] = mean;
            }
        }
        /// <summary>
        /// Inertia max-to-mean ratio; it depends on MeasureInertiaMax and MeasureInertiaMean, and a
        /// zero mean gives 0.
        /// </summary>
        public void MeasureInertiaNormal(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);

            double[] max = new double[measurements.Length];
            double[] mean = new double[measurements.Length];

            MeasureInertiaMax(measArgs, max);
            MeasureInertiaMean(measArgs, mean);
            for (int i = 0; i < measurements.Length; i++)
            {
                measurements[i] = (mean[i] == 0.0 ? 0.0 : max[i] / mean[i]);
            }
        }


        /// <summary>
        /// Per-entry maximum over the five Homogony directions, seeded from HomogonyEast.
        /// </summary>
        public void MeasureHomogonyMax(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);

            for (int i = 0; i < measurements.Length; i++)
            {
                double max = macroMeasurements.HomogonyEast[i];

                max = Math.Max(max, macroMeasurements.Homogony2East[i]);
                max = Math.Max(max, macroMeasurements.HomogonySouthEast[i]);
                max = Math.Max(max, macroMeasurements.HomogonySouth[i]);
                max = Math.Max(max, macroMeasurements.HomogonySouthWest[i]);

                measurements[i] = max;
            }
        }
        /// <summary>
        /// Per-entry minimum over the five Homogony directions; the local named max holds the
        /// running minimum.
        /// </summary>
        public void MeasureHomogonyMin(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);

            for (int i = 0; i < measurements.Length; i++)
            {
                double max = macroMeasurements.HomogonyEast[i];

                max = Math.Min(max, macroMeasurements.Homogony2East[i]);
                max = Math.Min(max, macroMeasurements.HomogonySouthEast[i]);
                max = Math.Min(max, macroMeasurements.HomogonySouth[i]);
                max = Math.Min(max, macroMeasurements.HomogonySouthWest[i]);

                measurements[i] = max;
            }
        }
        /// <summary>
        /// Per-entry mean of the five Homogony directions, each divided by 5 before summing.
        /// </summary>
        public void MeasureHomogonyMean(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);

            for (int i = 0; i < measurements.Length; i++)
            {
                double mean = (macroMeasurements.HomogonyEast[i] / MeasuresPerGroup +
                               macroMeasurements.Homogony2East[i] / MeasuresPerGroup +
                               macroMeasurements.HomogonySouthEast[i] / MeasuresPerGroup +
                               macroMeasurements.HomogonySouth[i] / MeasuresPerGroup +
                               macroMeasurements.HomogonySouthWest[i] / MeasuresPerGroup);
                
                measurements[i] = mean;
            }
        }
        /// <summary>
        /// Homogony max-to-mean ratio from MeasureHomogonyMax and MeasureHomogonyMean; a zero mean
        /// gives 0.
        /// </summary>
        public void MeasureHomogonyNormal(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);

            double[] max = new double[measurements.Length];
            double[] mean = new double[measurements.Length];

            MeasureHomogonyMax(measArgs, max);
            MeasureHomogonyMean(measArgs, mean);
            for (int i = 0; i < measurements.Length; i++)
            {
                measurements[i] = (mean[i] == 0.0 ? 0.0 : max[i] / mean[i]);
            }
        }


        /// <summary>
        /// Per-entry maximum over the five Correlation directions; values can be negative, and the
        /// comparison handles that without special cases.
        /// </summary>
        public void MeasureCorrelationMax(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);

            for (int i = 0; i < measurements.Length; i++)
            {
                double max = macroMeasurements.CorrelationEast[i];

                max = Math.Max(max, macroMeasurements.Correlation2East[i]);
                max = Math.Max(max, macroMeasurements.CorrelationSouthEast[i]);
                max = Math.Max(max, macroMeasurements.CorrelationSouth[i]);
                max = Math.Max(max, macroMeasurements.CorrelationSouthWest[i]);

                measurements[i] = max;
            }
        }
        /// <summary>
        /// Per-entry minimum over the five Correlation directions; the local named max holds the
        /// running minimum.
        /// </summary>
        public void MeasureCorrelationMin(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);

            for (int i = 0; i < measurements.Length; i++)
            {
                double max = macroMeasurements.CorrelationEast[i];

                max = Math.Min(max, macroMeasurements.Correlation2East[i]);
                max = Math.Min(max, macroMeasurements.CorrelationSouthEast[i]);
                max = Math.Min(max, macroMeasurements.CorrelationSouth[i]);
                max = Math.Min(max, macroMeasurements.CorrelationSouthWest[i]);

                measurements[i] = max;
            }
        }
        /// <summary>
        /// Per-entry mean of the five Correlation directions; positive and negative directions can
        /// cancel. Example: 0.5, -0.5, 0.2, -0.2, 0 gives 0.
        /// </summary>
        public void MeasureCorrelationMean(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);

            for (int i = 0; i < measurements.Length; i++)
            {
                double mean = (macroMeasurements.CorrelationEast[i] / MeasuresPerGroup +
                               macroMeasurements.Correlation2East[i] / MeasuresPerGroup +
                               macroMeasurements.CorrelationSouthEast[i] / MeasuresPerGroup +
                               macroMeasurements.CorrelationSouth[i] / MeasuresPerGroup +
                               macroMeasurements.CorrelationSouthWest[i] / MeasuresPerGroup);
                
                measurements[i] = mean;
            }
        }
        /// <summary>
        /// Correlation max-to-mean ratio from MeasureCorrelationMax and MeasureCorrelationMean,
        /// with the same zero-mean rule as the other groups.
        /// </summary>
        public void MeasureCorrelationNormal(MeasurementArguments measArgs, double[] measurements)
        {
            ensureMeasured(measArgs);

            double[] max = new double[measurements.Length];
            double[] mean = new double[measurements.Length];

            MeasureCorrelationMax(measArgs, max);
            MeasureCorrelationMean(measArgs, mean);
            for (int i = 0; i < measurements.Length; i++)
            {
                // Because correlation means can be near zero or negative, this ratio can become
                // very large or negative. Example: max 0.5 and mean 0.01 give 50, while only an
                // exact 0.0 mean is replaced by 0.
                measurements[i] = (mean[i] == 0.0 ? 0.0 : max[i] / mean[i]);
            }
        }
    }
}
