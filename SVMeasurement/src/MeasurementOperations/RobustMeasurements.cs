using System;
using System.Collections.Generic;
using System.Linq;
using DravoNia.Imaging;
using FENDEVO;
using SVOfc_m;
using DravoNia.Measurement.FeatureCalculation;
using System.Drawing;
using ValbeVio.SVMeasurement.Objects;
using Image = DravoNia.Imaging.Image;
using Enhancement = ValbeVio.SVMeasurement.Objects.RobustMeasurementViewModel.RobustEnhancement;

namespace ValbeVio.SVMeasurement.MeasurementOperations
{
    public class RobustMeasurements
    {
        /// <summary>
        /// One calculator instance is created on first use and shared by every call in the process.
        /// </summary>
        private static SVCellFeatureCalculation_m _ofc = null;
        private static SVCellFeatureCalculation_m ofc
        {
            get
            {
                if (_ofc == null)
                {
                    _ofc = new SVCellFeatureCalculation_m();
                }

                return _ofc;
            }
        }

        /// <summary>
        /// Create a list of double[] corresponding to each measurement under a given frame (t)
        /// for all objects (objs). So, the double[] has one measurement for each object at this
        /// frame and each array element is for a different RobustMeasurement.
        /// </summary>
        /// <param name="objs">the features (objects)</param>
        /// <param name="channel">the image being measured</param>
        /// <param name="mask">the mask of cells in the channel</param>
        /// <param name="measures">RobustMeasurements</param>
        /// <param name="z">the z plane containing the channel image and the mask</param>
        /// <param name="t">the frame containing the channel image and the mask</param>
        /// <returns></returns>
        public static List<double[]> GenerateRobustnessData(
            Feature[] objs,
            Image channel,
            Image mask,
            List<RobustMeasurementViewModel> measures,
            int z,
            int t
        )
        {
            // Holds one array per measure, in the order of measures; each array has one slot per
            // object, in the order of objs.
            List<double[]> results = new List<double[]>();
            Rectangle sourceArea = new Rectangle(0, 0, channel.Width, channel.Height);

            foreach (RobustMeasurementViewModel measure in measures)
            {
                // Objects with no trajectory point at frame t, or whose crop falls wholly outside
                // the image, keep NaN in their slot.
                double[] dataByObj = new double[objs.Length];

                for (int i = 0; i < objs.Length; i++)
                {
                    var obj = objs[i].GetTrajectoryPointAt(t);
                    dataByObj[i] = double.NaN;

                    if (obj != null)
                    {
                        // Half-size of the crop around the object centre, scaled by the outer
                        // radius but never by less than 1. For example, an OuterRadius of 1.5 and
                        // a width of 20 give ceil(1.5 * 20 / 2) + 1 = 16, so the crop is 32 pixels
                        // wide.
                        int w = (int)Math.Ceiling(Math.Max(1, measure.OuterRadius) * obj.Width / 2) + 1;
                        int h = (int)Math.Ceiling(Math.Max(1, measure.OuterRadius) * obj.Height / 2) + 1;
                        Rectangle cropArea = new Rectangle(obj.X - w, obj.Y - h, w * 2, h * 2);
                        // Clipping to the image keeps GetPixels inside the channel bounds; near an
                        // edge the crop is smaller and no longer centred on the object.
                        cropArea.Intersect(sourceArea);

                        if (cropArea.Width > 0 && cropArea.Height > 0)
                        {
                            // The channel and mask crops share one rectangle, so their pixels line
                            // up one to one.
                            var channelCrop = new SVRowWiseImage(channel.GetPixels(cropArea, z, t, true), cropArea.Width, cropArea.Height);
                            var maskCrop = new SVRowWiseImage(mask.GetPixels(cropArea, z, t, true), cropArea.Width, cropArea.Height);
                            var ringRatio = measure.UseRingRatio ? measure.MiddleRadius : float.NaN;
                            var midRad = measure.UseRingRatio ? measure.OuterRadius : float.NaN;
                            var upperPer = measure.UsePercentileRatio ? measure.LowerPercentile : float.NaN;
                            dataByObj[i] = CalculateRobustMeasurement(channelCrop, maskCrop, measure.Enhancement, measure.InnerRadius, ringRatio, midRad, measure.UpperPercentile, upperPer, measure.UseTrimMean);
                        }
                    }
                }

                results.Add(dataByObj);
            }

            return results;
        }


        /// <summary>
        /// Use SVOfc_m.SVCellFeatureCalculation_m to calculate specified 
        /// robust statistics measurement for the ROI area within the
        /// channelCrop image.
        /// </summary>
        /// <param name="maskCrop">cell mask within the given crop</param>
        /// <param name="channelCrop">extracted robust measurement ROI from the channel</param>
        /// <param name="enhancement">What kind of enhancement is being used.</param>
        /// <param name="innerRadius">fractional radius of the inner circle. 
        /// Used by inner and outer and rings.</param>
        /// <param name="middleRadius">fractional radius of the middle circle.
        /// Used by inner and outer and rings.</param>
        /// <param name="outerRadius">fractional radius of the outer circle.
        /// Used by inner and outer and rings.</param>
        /// <param name="upperPercentile">upper percent (0-100)
        /// Used by trim mean.</param>
        /// <param name="lowerPercentile">lower percent (0-100)
        /// Used by trim mean.</param>
        /// <param name="trimMean">should the calculated result be the trim mean</param>
        /// <returns></returns>
        public static double CalculateRobustMeasurement(
            SVRowWiseImage channelCrop,
            SVRowWiseImage maskCrop,
            Enhancement enhancement,
            float innerRadius,
            float middleRadius,
            float outerRadius,
            float upperPercentile,
            float lowerPercentile,
            bool trimMean
        )
        {
            // Any NaN radius or lower percentile becomes -1 before it is passed on, so the
            // calculator receives -1 rather than NaN for an unused setting.
            float resultValue = -1;
            innerRadius = float.IsNaN(innerRadius) ? -1 : innerRadius;
            middleRadius = float.IsNaN(middleRadius) ? -1 : middleRadius;
            outerRadius = float.IsNaN(outerRadius) ? -1 : outerRadius;
            lowerPercentile = float.IsNaN(lowerPercentile) ? -1 : lowerPercentile;
            resultValue = ofc.GetRobustMeasurements(
                (int)enhancement,
                maskCrop,
                channelCrop,
                innerRadius,
                middleRadius,
                outerRadius,
                lowerPercentile,
                upperPercentile,
                trimMean);

            return resultValue;
        }
    }
}
