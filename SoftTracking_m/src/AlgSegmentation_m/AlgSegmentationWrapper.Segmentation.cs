// The segmentation wrapper entries ZenreRo and SVRecognition call besides z-correction. They
// hand the images to the engine (stand-ins in stubs/SoftTracking_m/PartitionEngine.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using FENDEVO;
using GarraNor;

namespace AlgSegmentation_m
{
    public partial class AlgSegmentationWrapper
    {
        public static void TubeEnhancement(SVRowWiseImage inputImage, SVRowWiseImage outputImage, int scaleMin, int scaleMax, int iterations)
        {
            // Both images are checked before anything is read, so a null argument throws before
            // the output is written.
            if (inputImage == null) throw new ArgumentNullException("inputImage");
            if (outputImage == null) throw new ArgumentNullException("outputImage");
            Module1.Write(outputImage, Module1.EnhanceTubes(Module1.Read(inputImage), scaleMax, iterations));
        }

        public static void BranchRule(SVImage skeletonImage, SVImage outputImage, int maxLen, int minLen)
        {
            // As above, a null skeleton or output throws before any branch cutting.
            if (skeletonImage == null) throw new ArgumentNullException("skeletonImage");
            if (outputImage == null) throw new ArgumentNullException("outputImage");
            Module1.Write(outputImage, Module1.CutBranches(Module1.Read(skeletonImage), maxLen, minLen));
        }

        public static void ApplyPhaseReconstruction(SVRowWiseImage inputImage, SVRowWiseImage outputImage, double angle)
        {
            if (inputImage == null) throw new ArgumentNullException("inputImage");
            if (outputImage == null) throw new ArgumentNullException("outputImage");
            // An unallocated output is treated as 8-bit, and values are capped at the output's
            // largest value: precision 12 gives 4095. At 32 bits or more the cap is int.MaxValue,
            // because (1L << 32) - 1 would not fit an int.
            int precision = outputImage.IsAllocated ? outputImage.Precision : 8;
            Module1.Write(outputImage, Module1.IntegrateAlong(Module1.Read(inputImage), angle, precision >= 32 ? int.MaxValue : (1L << precision) - 1));
        }

        /// <summary>
        /// Boutons are the 26-connected pieces of the junction stack; each holds the active zones
        /// (pieces of the active zone stack) that overlap it most. The masks receive the kept
        /// zones and boutons. Null when there is no bouton.
        /// </summary>
        public unsafe static BoutonWrapper[] BoutonExtraction(SVImageStack activeZoneStack, SVImage distanceMap, ref float[] edgePoints,
            SVImageStack junctionStack, SVImageStack activeZoneMask, SVImageStack junctionMask, int clusteringDensity, float[] resolution)
        {
            // Any nonzero voxel counts as foreground, in both the active-zone stack and the
            // junction stack.
            bool[,,] zones = Module1.ReadMask((DataBlock*)activeZoneStack.Native.ToPointer(), v => v > 0);
            bool[,,] junctions = Module1.ReadMask((DataBlock*)junctionStack.Native.ToPointer(), v => v > 0);
            int[,,] boutonLabels = Module1.Label3D(junctions, out int boutonCount);
            int[,,] zoneLabels = Module1.Label3D(zones, out int zoneCount);
            // With no bouton, both masks are left unwritten and null is returned rather than an
            // empty array.
            if (boutonCount == 0)
            {
                return null;
            }

            int w = zones.GetLength(0), h = zones.GetLength(1), d = zones.GetLength(2);
            // The per-label arrays are sized count + 1 so that label numbers index them directly.
            // Index 0, the background, stays empty.
            var boutonVoxels = new List<int[]>[boutonCount + 1];
            var zoneVoxels = new List<int[]>[zoneCount + 1];
            var overlap = new Dictionary<int, int>[zoneCount + 1];
            for (int i = 0; i <= boutonCount; i++) boutonVoxels[i] = new List<int[]>();
            for (int i = 0; i <= zoneCount; i++) { zoneVoxels[i] = new List<int[]>(); overlap[i] = new Dictionary<int, int>(); }
            for (int z = 0; z < d; z++) for (int y = 0; y < h; y++) for (int x = 0; x < w; x++)
            {
                int b = boutonLabels[x, y, z], a = zoneLabels[x, y, z];
                if (b > 0) boutonVoxels[b].Add(new[] { x, y, z });
                if (a > 0)
                {
                    zoneVoxels[a].Add(new[] { x, y, z });
                    // overlap[a][b] counts the voxels shared by zone a and bouton b. A zone with 5
                    // voxels in bouton 1 and 2 in bouton 3 gets {1:5, 3:2}.
                    if (b > 0) overlap[a][b] = overlap[a].TryGetValue(b, out int n) ? n + 1 : 1;
                }
            }

            var zonesOf = new List<ActiveZoneWrapper>[boutonCount + 1];
            for (int i = 0; i <= boutonCount; i++) zonesOf[i] = new List<ActiveZoneWrapper>();
            bool[,,] keptZones = new bool[w, h, d];
            for (int a = 1; a <= zoneCount; a++)
            {
                // A zone that touches no bouton is left out of every bouton and out of the
                // kept-zone mask.
                if (overlap[a].Count == 0) continue;
                // The bouton with the most shared voxels wins, so the {1:5, 3:2} zone goes to
                // bouton 1. OrderByDescending is stable, so a tie goes to the bouton first met in
                // the z, y, x scan.
                int b = overlap[a].OrderByDescending(e => e.Value).First().Key;
                // The surface count is tested against the mask of all zones. A voxel bordered only
                // by other zone voxels therefore counts as interior.
                int surface = zoneVoxels[a].Count(v => OnSurface(zones, v));
                zonesOf[b].Add(new ActiveZoneWrapper(a, zoneVoxels[a], surface));
                foreach (int[] v in zoneVoxels[a]) keptZones[v[0], v[1], v[2]] = true;
            }

            Module1.WriteMask((DataBlock*)activeZoneMask.Native.ToPointer(), keptZones);
            // Every junction voxel is written, since every bouton is kept.
            Module1.WriteMask((DataBlock*)junctionMask.Native.ToPointer(), junctions);
            // boutons[b - 1] holds label b, so the array follows the labelling order.
            BoutonWrapper[] boutons = new BoutonWrapper[boutonCount];
            for (int b = 1; b <= boutonCount; b++)
            {
                boutons[b - 1] = new BoutonWrapper(b, boutonVoxels[b], zonesOf[b].ToArray());
            }
            return boutons;
        }

        /// <summary>
        /// A voxel is on the surface when any of its six face neighbours lies outside the stack or
        /// off the mask. A lone voxel returns true at the first step.
        /// </summary>
        private static bool OnSurface(bool[,,] mask, int[] v)
        {
            int[][] steps = { new[] { 1, 0, 0 }, new[] { -1, 0, 0 }, new[] { 0, 1, 0 }, new[] { 0, -1, 0 }, new[] { 0, 0, 1 }, new[] { 0, 0, -1 } };
            foreach (int[] s in steps)
            {
                int x = v[0] + s[0], y = v[1] + s[1], z = v[2] + s[2];
                if (x < 0 || y < 0 || z < 0 || x >= mask.GetLength(0) || y >= mask.GetLength(1) || z >= mask.GetLength(2) || !mask[x, y, z]) return true;
            }
            return false;
        }

        /// <summary>
        /// Stand-in vessel fit: the ellipse of the second moments of the bright pixels (at or above
        /// the region mean) of the user mask. result receives semi-major, semi-minor, angle in
        /// degrees, centre x and centre y; the ellipse outline is drawn into ellipseMask.
        /// </summary>
        public unsafe static ResultMessageWrapper BloodVesselMeasurement(SVImage inputImage, SVImage userDefinedMask, SVImage ellipseMask, SVRoi roi,
            float tolerance, float[] fitParams, float[] result, int timeIndex, int accumulationSize)
        {
            int[,] img = Module1.Read(inputImage), mask = Module1.Read(userDefinedMask);
            var region = new List<int[]>();
            for (int y = 0; y < img.GetLength(1); y++) for (int x = 0; x < img.GetLength(0); x++) if (mask[x, y] > 0) region.Add(new[] { x, y });
            if (region.Count == 0)
            {
                // An empty region returns a failed message and leaves result and ellipseMask
                // unwritten.
                return Message("The user-defined region is empty.", false);
            }
            double mean = region.Average(p => img[p[0], p[1]]);
            // The region's largest pixel is never below the mean, so bright always holds at least
            // one pixel and the averages below have input.
            var bright = region.Where(p => img[p[0], p[1]] >= mean).ToList();
            double cx = bright.Average(p => p[0]), cy = bright.Average(p => p[1]);
            // These are the second moments of the bright pixels about their centroid: the
            // variances sxx and syy and the covariance sxy.
            double sxx = bright.Average(p => (p[0] - cx) * (p[0] - cx)), syy = bright.Average(p => (p[1] - cy) * (p[1] - cy));
            double sxy = bright.Average(p => (p[0] - cx) * (p[1] - cy));
            // l1 and l2 are the eigenvalues of the covariance matrix, with l2 floored at 0. For
            // sxx 4, syy 1 and sxy 0, root is 1.5, so l1 is 4 and l2 is 1.
            double root = Math.Sqrt((sxx - syy) * (sxx - syy) / 4 + sxy * sxy);
            double l1 = (sxx + syy) / 2 + root, l2 = Math.Max(0, (sxx + syy) / 2 - root);
            // This is the major axis's angle from the x axis in radians. With sxy 0 and sxx
            // greater than syy it is 0.
            double angle = 0.5 * Math.Atan2(2 * sxy, sxx - syy);
            // Each semi-axis is twice the standard deviation along its axis: l1 4 and l2 1 give 4
            // and 2.
            result[0] = (float)(2 * Math.Sqrt(l1));
            result[1] = (float)(2 * Math.Sqrt(l2));
            result[2] = (float)(angle * 180.0 / Math.PI);
            result[3] = (float)cx;
            result[4] = (float)cy;

            int[,] outline = new int[img.GetLength(0), img.GetLength(1)];
            // The outline is sampled at 360 one-degree steps of the parametric ellipse. Points
            // falling off the image are skipped.
            for (int k = 0; k < 360; k++)
            {
                double t = k * Math.PI / 180.0;
                // Each point is the axis-aligned point (a·cos t, b·sin t), rotated by angle and
                // shifted to the centroid.
                int x = (int)Math.Round(cx + result[0] * Math.Cos(t) * Math.Cos(angle) - result[1] * Math.Sin(t) * Math.Sin(angle));
                int y = (int)Math.Round(cy + result[0] * Math.Cos(t) * Math.Sin(angle) + result[1] * Math.Sin(t) * Math.Cos(angle));
                if (x >= 0 && y >= 0 && x < outline.GetLength(0) && y < outline.GetLength(1)) outline[x, y] = int.MaxValue;
            }
            Module1.Write(ellipseMask, outline);
            // On success the message text is empty.
            return Message("", true);
        }

        private unsafe static ResultMessageWrapper Message(string text, bool success)
        {
            // StringToHGlobalAnsi copies the text into unmanaged ANSI memory, which is passed on
            // as an sbyte pointer. This method does not free it.
            return new ResultMessageWrapper((sbyte*)Marshal.StringToHGlobalAnsi(text).ToPointer(), success);
        }
    }
}
