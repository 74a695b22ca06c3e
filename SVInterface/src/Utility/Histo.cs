using System;

namespace ValbeVio.SVInterface.Utility
{
    /// <summary>
    /// Counts values into integer bins: value v falls into bin (int)v, clamped to 0..NumBins-1.
    /// The combined-colour export uses it over packed 24-bit RGB values.
    /// </summary>
    public class Histo
    {
        private readonly int[] counts;
        private long total;

        public Histo(int numBins, double[] data)
        {
            counts = new int[Math.Max(1, numBins)];
            AddData(data);
        }

        public int NumBins { get { return counts.Length; } }

        public long Count(int bin)
        {
            return counts[bin];
        }

        public void AddData(double[] data)
        {
            if (data == null) return;
            foreach (double v in data)
            {
                if (double.IsNaN(v)) continue;
                counts[(int)Math.Max(0, Math.Min(counts.Length - 1, v))]++;
                total++;
            }
        }

        /// <summary>
        /// The first bin at which the running count reaches the given fraction (0..1) of all values;
        /// with ignoreZero, bin 0 is left out of both the count and the total.
        /// </summary>
        public int GetPercentileBin(double fraction, bool ignoreZero)
        {
            int first = ignoreZero ? 1 : 0;
            long n = ignoreZero ? total - counts[0] : total;
            if (n <= 0) return first;
            double target = fraction * n;
            long sum = 0;
            for (int bin = first; bin < counts.Length; bin++)
            {
                sum += counts[bin];
                if (sum >= target && sum > 0) return bin;
            }
            return counts.Length - 1;
        }
    }
}
