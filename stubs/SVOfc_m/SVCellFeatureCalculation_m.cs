// Stands in for SVOfc_m.SVCellFeatureCalculation_m (native object feature calculation).
// The features are computed in plain C# from the pixels given: an object is the set of mask pixels
// equal to its gray level (or label); intensity values are read at those pixels. Feature indices
// follow DravoNia.Measurement.FeatureCalculation.OfcMeasure. Shape features come from the pixel
// set and its second moments (the "1" variants weight the moments by intensity); region features
// are order statistics of the intensities; the B* features are the maximum and standard deviation
// of the object's column (x) and row (y) intensity sums. SignalUniformity (SP) and
// SignalCompactness (SC) have no plain definition and come out NaN. Contrast boosting and robust
// measurements are plain stand-ins, described at their methods.
using System;
using System.Collections.Generic;
using System.Linq;
using FENDEVO;

namespace SVOfc_m
{
    public class SVCellFeatureCalculation_m
    {
        public bool getFeaturesOfFirstObject(int grayLevel, SVRowWiseImage mask, SVRowWiseImage intensity, int numFeatures, int[] featureIndices, double[] features)
        {
            List<int>[] objects = Collect(mask, p => p == grayLevel ? 1 : 0, 1);
            double[] all = Features(objects[1], mask.Width, intensity);
            for (int i = 0; i < numFeatures; i++)
                features[i] = Pick(all, featureIndices[i]);
            return true;
        }

        /// <summary>
        /// Row j of features holds the object labelled j (1..numObjects).
        /// </summary>
        public bool getFeaturesOfAllObjects(int numObjects, SVRowWiseImage labeledMask, SVRowWiseImage intensity, int numFeatures, int[] featureIndices, double[,] features)
        {
            return AllObjects(numObjects, labeledMask, intensity, numFeatures, featureIndices, features, false);
        }

        /// <summary>
        /// As getFeaturesOfAllObjects, over each object's boundary pixels only (those with a
        /// 4-neighbour outside the object).
        /// </summary>
        public bool getBoundaryFeaturesOfAllObjects(int numObjects, SVRowWiseImage labeledMask, SVRowWiseImage intensity, int numFeatures, int[] featureIndices, double[,] features)
        {
            return AllObjects(numObjects, labeledMask, intensity, numFeatures, featureIndices, features, true);
        }

        private bool AllObjects(int numObjects, SVRowWiseImage labeledMask, SVRowWiseImage intensity, int numFeatures, int[] featureIndices, double[,] features, bool boundary)
        {
            if (features.GetLength(0) <= numObjects)
                return false;
            List<int>[] objects = Collect(labeledMask, p => p, numObjects);
            int w = labeledMask.Width;
            for (int j = 1; j <= numObjects; j++)
            {
                List<int> pixels = objects[j];
                if (boundary)
                {
                    HashSet<int> set = new HashSet<int>(pixels);
                    pixels = pixels.Where(p => IsBoundary(p, w, set)).ToList();
                }
                double[] all = Features(pixels, w, intensity);
                for (int i = 0; i < numFeatures; i++)
                    features[j, i] = Pick(all, featureIndices[i]);
            }
            return true;
        }

        /// <summary>
        /// Pixel indices (y * width + x) of each label 1..count.
        /// </summary>
        private static List<int>[] Collect(SVRowWiseImage mask, Func<int, int> labelOf, int count)
        {
            List<int>[] objects = new List<int>[count + 1];
            for (int i = 0; i <= count; i++)
                objects[i] = new List<int>();
            for (int y = 0; y < mask.Height; y++)
                for (int x = 0; x < mask.Width; x++)
                {
                    int label = labelOf(mask.GetPixel(x, y));
                    if (label >= 1 && label <= count)
                        objects[label].Add(y * mask.Width + x);
                }
            return objects;
        }

        private static bool IsBoundary(int p, int w, HashSet<int> set)
        {
            int x = p % w;
            return x == 0 || x == w - 1 || !set.Contains(p - 1) || !set.Contains(p + 1) || !set.Contains(p - w) || !set.Contains(p + w);
        }

        private static double Pick(double[] all, int index)
        {
            return index >= 0 && index < all.Length ? all[index] : double.NaN;
        }

        /// <summary>
        /// Every feature of one object, indexed like OfcMeasure; NaN for an empty object.
        /// </summary>
        private static double[] Features(List<int> pixels, int w, SVRowWiseImage intensity)
        {
            double[] f = Enumerable.Repeat(double.NaN, 40).ToArray();
            int n = pixels.Count;
            if (n == 0)
                return f;
            bool hasIntensity = intensity != null && intensity.Width > 0;
            int[] xs = pixels.Select(p => p % w).ToArray();
            int[] ys = pixels.Select(p => p / w).ToArray();
            double[] v = pixels.Select(p => hasIntensity ? (double)intensity.GetPixel(p % w, p / w) : 0.0).ToArray();
            int x0 = xs.Min(), y0 = ys.Min();
            double width = xs.Max() - x0 + 1, height = ys.Max() - y0 + 1;
            HashSet<int> set = new HashSet<int>(pixels);
            // crack perimeter: pixel edges that border a pixel outside the object
            double perimeter = pixels.Sum(p => (p % w == 0 || !set.Contains(p - 1) ? 1 : 0) + (p % w == w - 1 || !set.Contains(p + 1) ? 1 : 0)
                + (set.Contains(p - w) ? 0 : 1) + (set.Contains(p + w) ? 0 : 1));
            double[] shape = Moments(xs, ys, null);
            double[] shape1 = Moments(xs, ys, v);
            double[] sorted = v.OrderBy(a => a).ToArray();
            double total = v.Sum(), mean = total / n;
            double std = StdDev(v);
            double[] colSums = Enumerable.Range(0, n).GroupBy(i => xs[i]).Select(g => g.Sum(i => v[i])).ToArray();
            double[] rowSums = Enumerable.Range(0, n).GroupBy(i => ys[i]).Select(g => g.Sum(i => v[i])).ToArray();

            f[1] = x0; f[2] = y0; f[3] = width; f[4] = height;
            f[5] = xs.Average(); f[6] = ys.Average();
            f[7] = perimeter;
            f[8] = n;
            f[9] = n / (width * height);
            f[10] = width * height / n;
            f[11] = perimeter * perimeter / (4 * Math.PI * n);
            f[12] = shape[1] == 0 ? 0 : shape[2] / shape[1];
            f[13] = shape1[1] == 0 ? 0 : shape1[2] / shape1[1];
            f[14] = Math.Cos(shape[0]); f[15] = Math.Sin(shape[0]);
            f[16] = Math.Cos(shape1[0]); f[17] = Math.Sin(shape1[0]);
            f[18] = Math.Abs(Math.Cos(shape[0] - shape1[0]));
            f[19] = 4 * Math.Sqrt(shape[1]);
            f[20] = 4 * Math.Sqrt(shape[2]);
            f[21] = shape[0] * 180 / Math.PI;
            f[22] = shape[2] == 0 ? double.NaN : Math.Sqrt(shape[1] / shape[2]);
            f[23] = total;
            f[24] = n % 2 == 1 ? sorted[n / 2] : (sorted[n / 2 - 1] + sorted[n / 2]) / 2;
            f[25] = mean;
            f[26] = n > 2 ? total - sorted[0] - sorted[n - 1] : total;
            f[27] = n > 2 ? (total - sorted[0] - sorted[n - 1]) / (n - 2) : mean;
            f[28] = sorted[n - 1];
            f[29] = sorted[0];
            f[30] = sorted[(int)(0.4 * (n - 1))];
            f[31] = sorted[(int)(0.6 * (n - 1))];
            f[32] = std;
            f[33] = mean == 0 ? double.NaN : std / mean;
            f[36] = colSums.Max(); f[37] = StdDev(colSums);
            f[38] = rowSums.Max(); f[39] = StdDev(rowSums);
            return f;
        }

        /// <summary>
        /// Angle of the major axis (radians) and the two eigenvalues (major, minor) of the
        /// covariance of the pixel coordinates, weighted by the values when given.
        /// </summary>
        private static double[] Moments(int[] xs, int[] ys, double[] weights)
        {
            double sw = 0, mx = 0, my = 0;
            for (int i = 0; i < xs.Length; i++)
            {
                double wt = weights == null ? 1 : weights[i];
                sw += wt; mx += wt * xs[i]; my += wt * ys[i];
            }
            if (sw == 0)
                return new double[3];
            mx /= sw; my /= sw;
            double cxx = 0, cyy = 0, cxy = 0;
            for (int i = 0; i < xs.Length; i++)
            {
                double wt = weights == null ? 1 : weights[i];
                cxx += wt * (xs[i] - mx) * (xs[i] - mx);
                cyy += wt * (ys[i] - my) * (ys[i] - my);
                cxy += wt * (xs[i] - mx) * (ys[i] - my);
            }
            cxx /= sw; cyy /= sw; cxy /= sw;
            double root = Math.Sqrt((cxx - cyy) * (cxx - cyy) / 4 + cxy * cxy);
            return new double[] { 0.5 * Math.Atan2(2 * cxy, cxx - cyy), (cxx + cyy) / 2 + root, (cxx + cyy) / 2 - root };
        }

        private static double StdDev(double[] values)
        {
            double mean = values.Average();
            return Math.Sqrt(values.Sum(a => (a - mean) * (a - mean)) / values.Length);
        }

        /// <summary>
        /// Plain stand-in: features is object-major [numObjects * numFeatures]; the first
        /// numHighObjects objects form the high group and the last numLowObjects the low group. Each
        /// score is |mean high - mean low| / (std high + std low). weightParam, normPop and
        /// weightCenter are not used.
        /// </summary>
        public bool CalculateContrastBoostingFeatureScores(int numObjects, int numFeatures, double[] features, int numHighObjects, int numLowObjects, float weightParam, int normPop, float weightCenter, float[] featureScores)
        {
            if (numHighObjects < 1 || numLowObjects < 1 || numHighObjects + numLowObjects > numObjects)
                return false;
            for (int f = 0; f < numFeatures; f++)
                featureScores[f] = Score(numObjects, numHighObjects, numLowObjects, o => features[o * numFeatures + f]);
            return true;
        }

        private static float Score(int numObjects, int numHigh, int numLow, Func<int, double> value)
        {
            double[] high = Enumerable.Range(0, numHigh).Select(value).ToArray();
            double[] low = Enumerable.Range(numObjects - numLow, numLow).Select(value).ToArray();
            double spread = StdDev(high) + StdDev(low);
            double diff = Math.Abs(high.Average() - low.Average());
            return (float)(spread == 0 ? (diff == 0 ? 0 : double.MaxValue) : diff / spread);
        }

        /// <summary>
        /// Plain stand-in: scores every feature as above, then every difference of two features
        /// (type 0, weights +1 and -1), and returns the numNewFeatures best differences.
        /// </summary>
        public bool GenerateContrastBoostingFeatures(int numObjects, int numFeatures, double[] features, int numHighObjects, int numLowObjects, float weightParam, int normPop, float weightCenter,
            float[] featureScores, int numNewFeatures, float[] newFeatureScores, int[] newFeatureTypes, int[] refFeature1Indices, float[] refFeature1Weights, int[] refFeature2Indices, float[] refFeature2Weights)
        {
            if (!CalculateContrastBoostingFeatureScores(numObjects, numFeatures, features, numHighObjects, numLowObjects, weightParam, normPop, weightCenter, featureScores))
                return false;
            var pairs = new List<Tuple<int, int, float>>();
            for (int a = 0; a < numFeatures; a++)
                for (int b = a + 1; b < numFeatures; b++)
                {
                    int fa = a, fb = b;
                    pairs.Add(Tuple.Create(a, b, Score(numObjects, numHighObjects, numLowObjects, o => features[o * numFeatures + fa] - features[o * numFeatures + fb])));
                }
            var best = pairs.OrderByDescending(p => p.Item3).Take(numNewFeatures).ToArray();
            for (int i = 0; i < best.Length; i++)
            {
                newFeatureScores[i] = best[i].Item3;
                newFeatureTypes[i] = 0;
                refFeature1Indices[i] = best[i].Item1;
                refFeature1Weights[i] = 1;
                refFeature2Indices[i] = best[i].Item2;
                refFeature2Weights[i] = -1;
            }
            return true;
        }

        /// <summary>
        /// Plain stand-in: the channel values under the non-zero mask pixels, unenhanced (the
        /// enhancement and the radii are not applied). With trimMean, the mean of the values between
        /// the lower and upper percentiles; otherwise the upper-percentile value, divided by the
        /// lower-percentile value when a lower percentile (>= 0) is given. -1 when there are no
        /// values.
        /// </summary>
        public float GetRobustMeasurements(int enhancement, SVRowWiseImage mask, SVRowWiseImage channel, float innerRadius, float middleRadius, float outerRadius, float lowerPercentile, float upperPercentile, bool trimMean)
        {
            List<double> values = new List<double>();
            for (int y = 0; y < mask.Height; y++)
                for (int x = 0; x < mask.Width; x++)
                    if (mask.GetPixel(x, y) != 0)
                        values.Add(channel.GetPixel(x, y));
            if (values.Count == 0)
                return -1;
            double[] sorted = values.OrderBy(a => a).ToArray();
            Func<float, double> at = pct => sorted[(int)Math.Round(Math.Min(100, Math.Max(0, pct)) / 100.0 * (sorted.Length - 1))];
            if (trimMean)
            {
                double lo = at(Math.Max(0, lowerPercentile)), hi = at(upperPercentile);
                return (float)sorted.Where(a => a >= lo && a <= hi).DefaultIfEmpty(double.NaN).Average();
            }
            return (float)(lowerPercentile >= 0 ? at(upperPercentile) / at(lowerPercentile) : at(upperPercentile));
        }
    }
}
