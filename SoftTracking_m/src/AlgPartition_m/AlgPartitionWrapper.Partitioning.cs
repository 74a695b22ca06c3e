// The partition wrapper entries SVRecognition calls. Each is a plain stand-in on the engine's
// labelling (stubs/SoftTracking_m/PartitionEngine.cs): objects are the connected pieces of the
// foreground, labelled 1..n into the output.
using System;
using FENDEVO;

namespace AlgPartition_m
{
    public partial class AlgPartitionWrapper
    {
        /// <summary>Pieces of the pixels at or above startingLevel, kept when their size lies in [smallestSeed, largestSeed].</summary>
        public static void ApplyPeakBasedPartition(SVRowWiseImage src, SVRowWiseImage des, int startingLevel, int endingLevel, int largestSeed, int smallestSeed, int step)
        {
            if (src == null) throw new ArgumentNullException("src");
            if (des == null) throw new ArgumentNullException("des");
            int[,] labels = Module1.Label(Module1.Read(src), v => v >= startingLevel, true, out int count);
            Module1.Write(des, Module1.FilterBySize(labels, count, smallestSeed, largestSeed));
        }

        /// <summary>As ApplyPeakBasedPartition on the image smoothed by a smoothKernelSize box.</summary>
        public static void ApplyPeakBasedPartitionEnhanced(SVRowWiseImage src, SVRowWiseImage des, int startingLevel, int endingLevel, int largestSeed, int smallestSeed,
            int step, int smoothKernelSize, float sensitivity)
        {
            if (src == null) throw new ArgumentNullException("src");
            if (des == null) throw new ArgumentNullException("des");
            int[,] smooth = Module1.BoxMean(Module1.Read(src), Math.Max(0, smoothKernelSize / 2));
            int[,] labels = Module1.Label(smooth, v => v >= startingLevel, true, out int count);
            Module1.Write(des, Module1.FilterBySize(labels, count, smallestSeed, largestSeed));
        }

        public static void ApplyPeakBasedPartition_Speed(SVImage src, bool useDistanceTransform4, bool use4ConnectedCuts, int averageKernelSize, SVImage des)
        {
            if (src == null) throw new ArgumentNullException("src");
            if (des == null) throw new ArgumentNullException("des");
            Module1.Write(des, Module1.Label(Module1.Read(src), v => v > 0, !use4ConnectedCuts, out int count));
        }

        /// <summary>Pieces of the mask.</summary>
        public static void ApplyConfluentPartition(SVRowWiseImage src, SVRowWiseImage srcEnhanced, SVRowWiseImage srcMask, SVRowWiseImage des, int seedSize, int intensitySensitivity)
        {
            if (srcMask == null) throw new ArgumentNullException("srcMask");
            if (des == null) throw new ArgumentNullException("des");
            Module1.Write(des, Module1.Label(Module1.Read(srcMask), v => v > 0, true, out int count));
        }

        /// <summary>
        /// Blue cells are pixels where class 1 is the most probable class, red cells where class 2
        /// is; the low, medium and high detections keep pixels whose probability is at least 1/4,
        /// 1/2 and 3/4 of the image's highest. Outputs are masks of the pieces or their centroids.
        /// </summary>
        public static void ApplyCalnoLorPartitioning(SVImage class0, SVImage class1, SVImage class2, SVImage lowBlue, SVImage lowRed,
            SVImage mediumBlue, SVImage mediumRed, SVImage highBlue, SVImage highRed, bool outputCentroids)
        {
            int[,] p0 = Module1.Read(class0), p1 = Module1.Read(class1), p2 = Module1.Read(class2);
            int max = 0;
            foreach (int v in p1) max = Math.Max(max, v);
            foreach (int v in p2) max = Math.Max(max, v);
            SVImage[] outputs = { lowBlue, lowRed, mediumBlue, mediumRed, highBlue, highRed };
            for (int level = 0; level < 3; level++)
            {
                int limit = max * (level + 1) / 4;
                for (int cls = 0; cls < 2; cls++)
                {
                    int[,] me = cls == 0 ? p1 : p2, other = cls == 0 ? p2 : p1;
                    int w = me.GetLength(0), h = me.GetLength(1);
                    int[,] pick = new int[w, h];
                    for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) pick[x, y] = me[x, y] > p0[x, y] && me[x, y] > other[x, y] && me[x, y] >= limit ? 1 : 0;
                    int[,] labels = Module1.Label(pick, v => v > 0, true, out int count);
                    Module1.Write(outputs[level * 2 + cls], outputCentroids ? Module1.Centroids(labels, count) : Binary(labels));
                }
            }
        }

        private static int[,] Binary(int[,] labels)
        {
            int[,] o = new int[labels.GetLength(0), labels.GetLength(1)];
            for (int y = 0; y < o.GetLength(1); y++) for (int x = 0; x < o.GetLength(0); x++) o[x, y] = labels[x, y] > 0 ? int.MaxValue : 0;
            return o;
        }
    }
}
