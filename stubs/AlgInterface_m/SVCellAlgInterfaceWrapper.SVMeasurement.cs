// Stands in for the skeleton length, Fourier descriptor, peak classification and gap-returning partition
// members of AlgInterface_m.SVCellAlgInterfaceWrapper that 005 SVMeasurement calls. Computed in plain C#:
// skeleton lengths (Zhang-Suen thinning per object, links of 1 and sqrt 2 between skeleton pixels), Fourier
// descriptors of each object's centroid-distance signature (64 angle sectors, furthest pixel; DFT magnitudes
// normalised by the mean radius), DFT magnitudes/parts of a series. Plain stand-in, saying so: the peak
// classification calls a peak valid when the curve at the peak stands more than two standard deviations of
// the curve above the mean intensity outside the ring.
using System;
using AlgStandIns;
using FENDEVO;

namespace AlgInterface_m
{
    public partial class SVCellAlgInterfaceWrapper
    {
        /// <summary>As the 4-argument form; gap receives the mask pixels the partition left without a zone (1).</summary>
        public static bool AZOIPartition(SVRowWiseImage seed, SVRowWiseImage input, int method, SVRowWiseImage gap, SVRowWiseImage output)
        {
            bool ok = AZOIPartition(seed, input, method, output);
            Vol i = Vol.Of(input), o = Vol.Of(output);
            i.Mask(k => i.V[k] != 0 && o.V[k] == 0).To(gap);
            return ok;
        }

        /// <summary>Skeleton length of each 8-connected object of the mask; lengths[k] for object k (0: background).</summary>
        public static void SkeletonMeasurementsLineLength(SVImage mask, ref float[] lengths)
        {
            Vol v = Vol.Of(mask);
            int count;
            int[] labels = v.Label(true, out count);
            lengths = SkeletonLengths(v.W, v.H, labels, count);
        }

        /// <summary>Skeleton length of each labelled object; lengths[label], labels 1..objectCount.</summary>
        public static void SkeletonMeasurementsLineLengthWithLabels(SVRowWiseImage labels, ref float[] lengths, int objectCount)
        {
            Vol v = Vol.Of(labels);
            int[] l = new int[v.W * v.H];
            for (int i = 0; i < l.Length; i++)
                l[i] = v.V[i] > 0 && v.V[i] <= objectCount ? (int)v.V[i] : 0;
            lengths = SkeletonLengths(v.W, v.H, l, objectCount);
        }

        private static float[] SkeletonLengths(int w, int h, int[] labels, int count)
        {
            bool[] on = new bool[w * h];
            for (int i = 0; i < on.Length; i++) on[i] = labels[i] > 0;
            Func<int, int, bool> at = (x, y) => x >= 0 && y >= 0 && x < w && y < h && on[y * w + x];
            for (bool changed = true; changed;)
            {
                changed = false;
                for (int pass = 0; pass < 2; pass++)
                {
                    var remove = new System.Collections.Generic.List<int>();
                    for (int y = 0; y < h; y++)
                        for (int x = 0; x < w; x++)
                        {
                            if (!on[y * w + x]) continue;
                            bool[] p = { at(x, y - 1), at(x + 1, y - 1), at(x + 1, y), at(x + 1, y + 1), at(x, y + 1), at(x - 1, y + 1), at(x - 1, y), at(x - 1, y - 1) };
                            int b = 0, a = 0;
                            for (int k = 0; k < 8; k++) { if (p[k]) b++; if (!p[k] && p[(k + 1) % 8]) a++; }
                            if (b < 2 || b > 6 || a != 1) continue;
                            if (pass == 0 ? (p[0] && p[2] && p[4]) || (p[2] && p[4] && p[6]) : (p[0] && p[2] && p[6]) || (p[0] && p[4] && p[6])) continue;
                            remove.Add(y * w + x);
                        }
                    foreach (int i in remove) on[i] = false;
                    changed |= remove.Count > 0;
                }
            }
            float[] lengths = new float[count + 1];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    if (!on[y * w + x]) continue;
                    int l = labels[y * w + x];
                    if (at(x + 1, y)) lengths[l] += 1;
                    if (at(x, y + 1)) lengths[l] += 1;
                    if (at(x + 1, y + 1) && !at(x + 1, y) && !at(x, y + 1)) lengths[l] += (float)Math.Sqrt(2);
                    if (at(x - 1, y + 1) && !at(x - 1, y) && !at(x, y + 1)) lengths[l] += (float)Math.Sqrt(2);
                }
            return lengths;
        }

        /// <summary>
        /// count descriptors per object, objects one after another (object of label k at (k - 1) * count):
        /// DFT magnitudes of its centroid-distance signature divided by the mean radius.
        /// </summary>
        public static void GetFourierDescriptors(SVRowWiseImage labels, int objectCount, int count, out float[] descriptors)
        {
            const int sectors = 64;
            descriptors = new float[Math.Max(0, objectCount) * count];
            Vol v = Vol.Of(labels);
            int n = Math.Max(0, objectCount) + 1;
            double[] sx = new double[n], sy = new double[n], area = new double[n];
            for (int y = 0; y < v.H; y++)
                for (int x = 0; x < v.W; x++)
                {
                    int l = (int)v.V[y * v.W + x];
                    if (l <= 0 || l >= n) continue;
                    sx[l] += x; sy[l] += y; area[l]++;
                }
            double[,] radius = new double[n, sectors];
            for (int y = 0; y < v.H; y++)
                for (int x = 0; x < v.W; x++)
                {
                    int l = (int)v.V[y * v.W + x];
                    if (l <= 0 || l >= n) continue;
                    double dx = x - sx[l] / area[l], dy = y - sy[l] / area[l];
                    int s = (int)((Math.Atan2(dy, dx) + Math.PI) / (2 * Math.PI) * sectors) % sectors;
                    radius[l, s] = Math.Max(radius[l, s], Math.Sqrt(dx * dx + dy * dy) + 0.5);
                }
            for (int l = 1; l < n; l++)
            {
                if (area[l] == 0) continue;
                double[] signal = new double[sectors];
                for (int s = 0; s < sectors; s++) signal[s] = radius[l, s];
                float[] re, im;
                Dft(signal, count, out re, out im);
                double mean = Math.Abs(re[0]) > 0 ? Math.Abs(re[0]) : 1;
                for (int k = 0; k < count; k++)
                    descriptors[(l - 1) * count + k] = (float)(Math.Sqrt(re[k] * re[k] + im[k] * im[k]) / mean);
            }
        }

        /// <summary>Magnitudes of the first count DFT terms of the series (divided by its length).</summary>
        public static void GetFourierMagnitudes(double[] values, int count, out float[] magnitudes)
        {
            float[] re, im;
            Dft(values, count, out re, out im);
            magnitudes = new float[count];
            for (int k = 0; k < count; k++) magnitudes[k] = (float)Math.Sqrt(re[k] * re[k] + im[k] * im[k]);
        }

        /// <summary>Real and imaginary parts of the first count DFT terms of the series (divided by its length).</summary>
        public static void GetFourierComplex(double[] values, int count, out float[] real, out float[] imaginary)
        {
            Dft(values, count, out real, out imaginary);
        }

        private static void Dft(double[] values, int count, out float[] re, out float[] im)
        {
            re = new float[count];
            im = new float[count];
            int n = values == null ? 0 : values.Length;
            if (n == 0) return;
            for (int k = 0; k < count; k++)
            {
                double a = 0, b = 0;
                for (int i = 0; i < n; i++)
                {
                    double w = -2 * Math.PI * k * i / n;
                    a += values[i] * Math.Cos(w);
                    b += values[i] * Math.Sin(w);
                }
                re[k] = (float)(a / n);
                im[k] = (float)(b / n);
            }
        }

        /// <summary>1 when the curve at peakIndex is a peak (see the header), 0 otherwise.</summary>
        public static int GetPeakFittingClassification(double[] curve, double[] outsideRing, int length, int peakIndex)
        {
            if (curve == null || outsideRing == null || length <= 1 || peakIndex < 0 || peakIndex >= length)
                return 0;
            double mean = 0, background = 0;
            for (int i = 0; i < length; i++) { mean += curve[i]; background += outsideRing[i]; }
            mean /= length;
            background /= length;
            double variance = 0;
            for (int i = 0; i < length; i++) variance += (curve[i] - mean) * (curve[i] - mean);
            double sd = Math.Sqrt(variance / (length - 1));
            return curve[peakIndex] > background + 2 * sd ? 1 : 0;
        }
    }
}
