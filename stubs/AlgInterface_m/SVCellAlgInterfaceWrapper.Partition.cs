// Stands in for the labelling, watershed, partition, distance-map and shading members of
// AlgInterface_m.SVCellAlgInterfaceWrapper that DravoNia.Imaging.Processors calls.
// Computed for real in plain C#: connected-component labelling, marker watershed (priority flooding),
// Euclidean distance map with voxel sizes (separable exact transform), grey-weighted distance (shortest paths).
// Plain stand-ins, saying so: the zone-of-influence partitions (seeds grown through the mask, by breadth or
// by confidence; boundaries between zones cut out) and the shading images (top-hat over a box of maxSize).
using System;
using System.Collections.Generic;
using AlgStandIns;
using FENDEVO;

namespace AlgInterface_m
{
    public partial class SVCellAlgInterfaceWrapper
    {
        // ---- labelling and watershed ----
        public static bool LabelFilter(SVImageStack input, SVImageStack output, bool useDiagonal)
        {
            Vol v = Vol.Of(input), o = v.Like();
            int count;
            int[] lab = v.Label(useDiagonal, out count);
            for (int i = 0; i < v.N; i++) o.V[i] = lab[i];
            o.To(output);
            return true;
        }

        /// <summary>The connected parts of the marker flood the input from its lowest values; the output holds their labels.</summary>
        static Vol Watershed(Vol input, Vol marker)
        {
            if (marker.N != input.N) throw new ArgumentException("Marker and input differ in size.");
            int count;
            int[] lab = input.Flood(marker.Label(true, out count), null, input.V, false);
            Vol o = input.Like();
            for (int i = 0; i < o.N; i++) o.V[i] = lab[i];
            return o;
        }

        public static bool Watersheds(SVImage input, SVImage marker, SVImage output)
        {
            Watershed(Vol.Of(input), Vol.Of(marker)).To(output);
            return true;
        }

        public static bool Watersheds(SVImageStack input, SVImageStack marker, SVImageStack output)
        {
            if (marker.NumImages != input.NumImages) return false;
            Watershed(Vol.Of(input), Vol.Of(marker)).To(output);
            return true;
        }

        // ---- partitions (plain stand-in, see the top of the file) ----
        /// <summary>
        /// Splits the objects of mask whose area lies in [minSize, maxSize] (maxSize &lt;= 0: no upper limit) into the
        /// zones of influence of the seeds inside them; voxels bordering a zone of a lower label are cut (0). Objects
        /// without a seed stay whole. The result is 0 / maximum.
        /// </summary>
        static Vol Partition(Vol mask, Vol seeds, Vol confidence, bool fourConnected, int minSize, int maxSize)
        {
            if (seeds.N != mask.N || (confidence != null && confidence.N != mask.N)) throw new ArgumentException("Images differ in size.");
            int count, seedCount;
            int[] obj = mask.Label(!fourConnected, out count);
            int[] area = new int[count + 1];
            foreach (int l in obj) area[l]++;
            bool[] allowed = new bool[mask.N];
            for (int i = 0; i < mask.N; i++)
                allowed[i] = obj[i] > 0 && area[obj[i]] >= minSize && (maxSize <= 0 || area[obj[i]] <= maxSize);
            Vol inMask = seeds.Like();
            for (int i = 0; i < mask.N; i++) inMask.V[i] = allowed[i] ? seeds.V[i] : 0;
            int[] zones = mask.Flood(inMask.Label(!fourConnected, out seedCount), allowed, confidence == null ? null : confidence.V, !fourConnected);
            int[][] offs = mask.Offsets(!fourConnected);
            return mask.Mask(i =>
            {
                if (obj[i] == 0) return false;
                if (zones[i] == 0) return true;
                foreach (int[] d in offs)
                {
                    int j = mask.Step(i, d);
                    if (j >= 0 && zones[j] != 0 && zones[j] < zones[i]) return false;
                }
                return true;
            });
        }

        public static bool AZOIPartition(SVRowWiseImage seed, SVRowWiseImage input, int method, SVRowWiseImage output)
        {
            Partition(Vol.Of(input), Vol.Of(seed), null, method == 4, 0, 0).To(output);
            return true;
        }

        public static bool AZOIPartition(SVImage seed, SVImage input, int method, SVImage output)
        {
            Partition(Vol.Of(input), Vol.Of(seed), null, method == 4, 0, 0).To(output);
            return true;
        }

        public static bool AZOIPartitionXL(SVRowWiseImage seed, SVRowWiseImage input, int connectedness, SVRowWiseImage output)
        {
            Partition(Vol.Of(input), Vol.Of(seed), null, connectedness == 4, 0, 0).To(output);
            return true;
        }

        /// <summary>The zones grow in the order of the confidence image, so they meet where it is highest.</summary>
        public static bool GuidedPartitionUsingGZOI(SVRowWiseImage input, SVRowWiseImage confidence, SVRowWiseImage seed, int minSize, int maxSize, bool fourConnected, SVRowWiseImage output)
        {
            Partition(Vol.Of(input), Vol.Of(seed), Vol.Of(confidence), fourConnected, minSize, maxSize).To(output);
            return true;
        }

        /// <summary>Partitions with the large seeds, then the result with the small seeds, then with the adaptive seeds.</summary>
        public static bool MultiGuidedPartition(SVRowWiseImage input, SVRowWiseImage largeSeed, SVRowWiseImage smallSeed, SVRowWiseImage adaptiveSeed, int minSize, int maxSize, bool fourConnected, SVRowWiseImage output)
        {
            Vol r = Vol.Of(input);
            foreach (SVRowWiseImage s in new[] { largeSeed, smallSeed, adaptiveSeed })
                r = Partition(r, Vol.Of(s), null, fourConnected, minSize, maxSize);
            r.To(output);
            return true;
        }

        public static bool MultiGuidedPartitionUsingGZOI(SVRowWiseImage input, SVRowWiseImage confidence, SVRowWiseImage largeSeed, SVRowWiseImage smallSeed, SVRowWiseImage adaptiveSeed, int minSize, int maxSize, bool fourConnected, SVRowWiseImage output)
        {
            Vol r = Vol.Of(input), c = Vol.Of(confidence);
            foreach (SVRowWiseImage s in new[] { largeSeed, smallSeed, adaptiveSeed })
                r = Partition(r, Vol.Of(s), c, fourConnected, minSize, maxSize);
            r.To(output);
            return true;
        }

        // ---- distance maps ----
        /// <summary>Euclidean distance of every voxel to the nearest non-zero voxel (0 on them), voxel sizes x, y, z (null: 1).</summary>
        public static bool DanielssonDistanceMap3D(SVImageStack input, SVImageStack output, float[] voxelDimensions)
        {
            Vol v = Vol.Of(input), o = v.Like();
            float[] sp = voxelDimensions ?? new float[] { 1, 1, 1 };
            double[] f = new double[v.N];
            for (int i = 0; i < v.N; i++) f[i] = v.V[i] != 0 ? 0 : 1e12;
            int[] n = { v.W, v.H, v.D }, stride = { 1, v.W, v.W * v.H };
            for (int a = 0; a < 3; a++)
            {
                if (n[a] <= 1) continue;
                double w2 = (double)sp[a] * sp[a];
                for (int s = 0; s < v.N; s++)
                {
                    if (s / stride[a] % n[a] != 0) continue;   // line starts only
                    double[] line = new double[n[a]];
                    for (int k = 0; k < n[a]; k++) line[k] = f[s + k * stride[a]];
                    double[] d = Edt1D(line, w2);
                    for (int k = 0; k < n[a]; k++) f[s + k * stride[a]] = d[k];
                }
            }
            for (int i = 0; i < v.N; i++) o.V[i] = f[i] >= 1e11 ? o.Max : (float)Math.Sqrt(f[i]);
            o.To(output);
            return true;
        }

        /// <summary>Lower envelope of parabolas: d[k] = min_j (w2 (k - j)^2 + f[j]).</summary>
        static double[] Edt1D(double[] f, double w2)
        {
            int n = f.Length, k = 0;
            int[] z = new int[n];
            double[] b = new double[n + 1], d = new double[n];
            z[0] = 0; b[0] = double.NegativeInfinity; b[1] = double.PositiveInfinity;
            for (int q = 1; q < n; q++)
            {
                double s = Meet(f, w2, q, z[k]);
                while (s <= b[k]) { k--; s = Meet(f, w2, q, z[k]); }
                k++; z[k] = q; b[k] = s; b[k + 1] = double.PositiveInfinity;
            }
            k = 0;
            for (int q = 0; q < n; q++)
            {
                while (b[k + 1] < q) k++;
                d[q] = w2 * (q - z[k]) * (q - z[k]) + f[z[k]];
            }
            return d;
        }

        static double Meet(double[] f, double w2, int q, int p) => ((f[q] + w2 * q * q) - (f[p] + w2 * p * p)) / (2 * w2 * (q - p));

        /// <summary>Grey-weighted distance: the least sum of intensities along a path (all neighbours) from a zero voxel.</summary>
        public static bool GrayWeightedDT(SVImageStack input, SVImageStack output)
        {
            Vol v = Vol.Of(input), o = v.Like();
            int[][] offs = v.Offsets(true);
            double[] dist = new double[v.N];
            SortedSet<(double, int)> q = new SortedSet<(double, int)>();
            for (int i = 0; i < v.N; i++) { dist[i] = v.V[i] == 0 ? 0 : double.PositiveInfinity; if (v.V[i] == 0) q.Add((0, i)); }
            while (q.Count > 0)
            {
                var top = q.Min; q.Remove(top);
                foreach (int[] d in offs)
                {
                    int j = v.Step(top.Item2, d);
                    if (j < 0) continue;
                    double nd = top.Item1 + v.V[j] * Math.Sqrt(d[0] * d[0] + d[1] * d[1] + d[2] * d[2]);
                    if (nd < dist[j]) { if (!double.IsInfinity(dist[j])) q.Remove((dist[j], j)); dist[j] = nd; q.Add((nd, j)); }
                }
            }
            for (int i = 0; i < v.N; i++) o.V[i] = (float)Math.Min(o.Max, dist[i]);
            o.To(output);
            return true;
        }

        // ---- shading (plain stand-in, see the top of the file) ----
        /// <summary>The image less its grey opening with a box of radius maxSize / 2 (the background shading).</summary>
        static Vol TopHat(Vol v, int maxSize)
        {
            int r = Math.Max(1, maxSize / 2);
            Vol bg = v.MinMax(r, r, 0, false).MinMax(r, r, 0, true), o = v.Like();
            for (int i = 0; i < v.N; i++) o.V[i] = v.V[i] - bg.V[i];
            return o;
        }

        public static bool CreateShadingConfidenceImage(SVImage input, int maxSize, float gridPercentage, float maxImageSizePercentage, SVImage output)
        {
            TopHat(Vol.Of(input), maxSize).To(output);
            return true;
        }

        /// <summary>Foreground where the top-hat, smoothed over halfFilterSize, exceeds valueToSubtract.</summary>
        public static bool CreateShadingMask(SVImage input, int maxSize, float gridPercentage, float maxImageSizePercentage, int halfFilterSize, int halfKalmanFilterSize, int valueToSubtract, SVImage output)
        {
            Vol t = TopHat(Vol.Of(input), maxSize).BoxMean(halfFilterSize, halfFilterSize, 0);
            t.Mask(i => t.V[i] - valueToSubtract > 0).To(output);
            return true;
        }
    }
}
