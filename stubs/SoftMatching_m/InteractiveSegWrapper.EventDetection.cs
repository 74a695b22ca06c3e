// Stands in for the measurement-series soft matching of SoftMatching_m.InteractiveSegWrapper that
// SVEventDetection (004) calls. The data is numMeas series of len values, one flat row per measure;
// regions are pairs of first/last frame indices.
// Plain stand-in, saying so: learning keeps each measure's mean over the want, don't-want and
// background frames (measures scaled by their spread over all frames); the confidence of a frame is its
// closeness to the want mean against the nearer of the other two: dOther / (dWant + dOther), 0..1.
using System;
using System.IO;

namespace SoftMatching_m
{
    public partial class InteractiveSegWrapper
    {
        public static bool LearnData(double[] data, int numMeas, int len, int[] want, int numWant, int[] dontWant, int numDontWant,
            int[] background, int numBackground, FeatureLearnedDataWrapper recipe)
        {
            if (data == null || recipe == null || numMeas < 1 || len < 1 || data.Length < numMeas * len) return false;
            double[] scale = new double[numMeas];
            for (int m = 0; m < numMeas; m++)
            {
                double mean = 0, sq = 0;
                for (int t = 0; t < len; t++) { double v = data[m * len + t]; mean += v; sq += v * v; }
                mean /= len;
                double sd = Math.Sqrt(Math.Max(0, sq / len - mean * mean));
                scale[m] = sd > 0 ? 1 / sd : 1;
            }
            double[] w = RegionMean(data, numMeas, len, want, numWant, scale);
            double[] d = RegionMean(data, numMeas, len, dontWant, numDontWant, scale);
            double[] b = RegionMean(data, numMeas, len, background, numBackground, scale);
            if (w == null || (d == null && b == null)) return false;
            using (var ms = new MemoryStream())
            using (var bw = new BinaryWriter(ms))
            {
                bw.Write(numMeas);
                foreach (double[] row in new[] { scale, w, d ?? b, b ?? d })
                    foreach (double v in row) bw.Write(v);
                bw.Flush();
                recipe.WrappedData = ms.ToArray();
            }
            return true;
        }

        public static bool EnhanceData(double[] data, int numMeas, int len, FeatureLearnedDataWrapper recipe, ref double[] score)
        {
            if (data == null || recipe == null || !recipe.Initialized || len < 1 || data.Length < numMeas * len) return false;
            double[][] rows = new double[4][];
            using (var br = new BinaryReader(new MemoryStream(recipe.WrappedData)))
            {
                if (br.ReadInt32() != numMeas) return false;
                for (int r = 0; r < 4; r++)
                {
                    rows[r] = new double[numMeas];
                    for (int m = 0; m < numMeas; m++) rows[r][m] = br.ReadDouble();
                }
            }
            score = new double[len];
            for (int t = 0; t < len; t++)
            {
                double dw = 0, dd = 0, db = 0;
                for (int m = 0; m < numMeas; m++)
                {
                    double v = data[m * len + t] * rows[0][m];
                    dw += Sq(v - rows[1][m]); dd += Sq(v - rows[2][m]); db += Sq(v - rows[3][m]);
                }
                double other = Math.Sqrt(Math.Min(dd, db)), near = Math.Sqrt(dw);
                score[t] = near + other > 0 ? other / (near + other) : 0.5;
            }
            return true;
        }

        static double Sq(double v) => v * v;

        // Mean of each scaled measure over the frames of the given [first, last] pairs; null when no frame falls inside.
        static double[] RegionMean(double[] data, int numMeas, int len, int[] pairs, int numPairs, double[] scale)
        {
            if (pairs == null) return null;
            double[] sum = new double[numMeas];
            int n = 0;
            for (int p = 0; p < numPairs && 2 * p + 1 < pairs.Length; p++)
                for (int t = Math.Max(0, pairs[2 * p]); t <= Math.Min(len - 1, pairs[2 * p + 1]); t++, n++)
                    for (int m = 0; m < numMeas; m++) sum[m] += data[m * len + t] * scale[m];
            if (n == 0) return null;
            for (int m = 0; m < numMeas; m++) sum[m] /= n;
            return sum;
        }
    }
}
