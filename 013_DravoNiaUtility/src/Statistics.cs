using System;
using System.Collections.Generic;
using System.Linq;

namespace DravoNia.Utility
{
    /// <summary>
    /// Plain descriptive statistics over sequences of doubles.
    /// </summary>
    public static class Statistics
    {
        public static double CalcSum(IEnumerable<double> values)
        {
            double sum = 0;
            foreach (double v in values)
                sum += v;
            return sum;
        }

        /// <summary>
        /// NaN for an empty sequence.
        /// </summary>
        public static double CalcMean(IEnumerable<double> values)
        {
            int count = 0;
            double sum = 0;
            foreach (double v in values)
            {
                sum += v;
                count++;
            }
            return count == 0 ? double.NaN : sum / count;
        }

        public static double CalcMin(IEnumerable<double> values)
        {
            return values.Any() ? values.Min() : double.NaN;
        }

        public static double CalcMax(IEnumerable<double> values)
        {
            return values.Any() ? values.Max() : double.NaN;
        }

        /// <summary>
        /// Middle value of the sorted sequence; the mean of the two middle values for an even count.
        /// </summary>
        public static double CalcMedian(IEnumerable<double> values)
        {
            double[] sorted = values.OrderBy(v => v).ToArray();
            if (sorted.Length == 0)
                return double.NaN;
            int mid = sorted.Length / 2;
            return sorted.Length % 2 == 1 ? sorted[mid] : (sorted[mid - 1] + sorted[mid]) / 2;
        }

        /// <summary>
        /// Standard deviation of the population, or of a sample (n - 1) when sample is true.
        /// </summary>
        public static double CalcStdDev(IEnumerable<double> values, bool sample)
        {
            double[] v = values.ToArray();
            int n = v.Length - (sample ? 1 : 0);
            if (n <= 0)
                return double.NaN;
            double mean = v.Average();
            double sq = 0;
            foreach (double x in v)
                sq += (x - mean) * (x - mean);
            return Math.Sqrt(sq / n);
        }

        /// <summary>
        /// Count, sum, minimum and maximum in one pass; NaN values are skipped. The sum is returned
        /// so the caller divides by the count itself.
        /// </summary>
        public static void CalcStats(IEnumerable<double> values, ref int count, ref double sum, ref double min, ref double max)
        {
            count = 0;
            sum = 0;
            min = double.NaN;
            max = double.NaN;
            foreach (double v in values)
            {
                if (double.IsNaN(v))
                    continue;
                if (count == 0 || v < min) min = v;
                if (count == 0 || v > max) max = v;
                sum += v;
                count++;
            }
        }

        /// <summary>
        /// The values from index start to end inclusive that lie within [lower, upper]. NaN values
        /// are dropped when skipNaN is set; out-of-range values are clamped to the bounds instead
        /// of dropped when clamp is set.
        /// </summary>
        public static double[] Filter(double[] values, int start, int end, double lower, double upper, bool skipNaN, bool clamp)
        {
            List<double> result = new List<double>();
            for (int i = Math.Max(0, start); i <= end && i < values.Length; i++)
            {
                double v = values[i];
                if (double.IsNaN(v))
                {
                    if (!skipNaN)
                        result.Add(v);
                }
                else if (v < lower || v > upper)
                {
                    if (clamp)
                        result.Add(v < lower ? lower : upper);
                }
                else
                    result.Add(v);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Scales the values linearly to [0, 1] from their minimum and maximum (NaN ignored); a
        /// constant series becomes all zeros.
        /// </summary>
        public static double[] Normalize(double[] values)
        {
            int count = 0;
            double sum = 0, min = 0, max = 0;
            CalcStats(values, ref count, ref sum, ref min, ref max);
            double range = max - min;
            double[] result = new double[values.Length];
            for (int i = 0; i < values.Length; i++)
                result[i] = count == 0 ? values[i] : range == 0 ? 0 : (values[i] - min) / range;
            return result;
        }
    }
}
