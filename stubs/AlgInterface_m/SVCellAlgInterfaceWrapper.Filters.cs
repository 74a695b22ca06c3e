// Stands in for the filter, threshold and morphology members of AlgInterface_m.SVCellAlgInterfaceWrapper
// (the ITK-style filters of the native algorithm library) that DravoNia.Imaging.Processors calls.
// Computed for real in plain C# (VolumeData.cs): mean, median, grey and binary morphology with box elements,
// morphological gradient, inversion, sigmoid, Otsu and adaptive (local mean) thresholds, Laplacian sharpening,
// zero crossings of the Laplacian, binary contours, regional maxima, Perona-Malik anisotropic diffusion
// (conductance relative to the mean neighbour difference). Plain stand-ins, saying so: TubeEnhancementFilter
// and SegmentDendrite (see their comments).
using System;
using System.Collections.Generic;
using AlgStandIns;
using FENDEVO;

namespace AlgInterface_m
{
    public partial class SVCellAlgInterfaceWrapper
    {
        // ---- mean / median ----
        public static bool MeanFilter2D(SVImage input, SVImage output, int xRadius, int yRadius)
        {
            Vol.Of(input).BoxMean(xRadius, yRadius, 0).To(output);
            return true;
        }

        public static bool MeanFilter3D(SVImageStack input, SVImageStack output, int xRadius, int yRadius, int zRadius)
        {
            Vol.Of(input).BoxMean(xRadius, yRadius, zRadius).To(output);
            return true;
        }

        public static bool MedianFilter2D(SVImage input, SVImage output, int xRadius, int yRadius)
        {
            Vol.Of(input).Median(xRadius, yRadius, 0).To(output);
            return true;
        }

        public static bool MedianFilter3D(SVImageStack input, SVImageStack output, int xRadius, int yRadius, int zRadius)
        {
            Vol.Of(input).Median(xRadius, yRadius, zRadius).To(output);
            return true;
        }

        // ---- grey morphology ----
        public static bool Dilate3D(SVImageStack input, SVImageStack output, int xRadius, int yRadius, int zRadius)
        {
            Vol.Of(input).MinMax(xRadius, yRadius, zRadius, true).To(output);
            return true;
        }

        public static bool Erode3D(SVImageStack input, SVImageStack output, int xRadius, int yRadius, int zRadius)
        {
            Vol.Of(input).MinMax(xRadius, yRadius, zRadius, false).To(output);
            return true;
        }

        public static bool Open3D(SVImageStack input, SVImageStack output, int xRadius, int yRadius, int zRadius)
        {
            Vol.Of(input).MinMax(xRadius, yRadius, zRadius, false).MinMax(xRadius, yRadius, zRadius, true).To(output);
            return true;
        }

        public static bool Close3D(SVImageStack input, SVImageStack output, int xRadius, int yRadius, int zRadius)
        {
            Vol.Of(input).MinMax(xRadius, yRadius, zRadius, true).MinMax(xRadius, yRadius, zRadius, false).To(output);
            return true;
        }

        static Vol Gradient(Vol v, int rx, int ry, int rz)
        {
            Vol hi = v.MinMax(rx, ry, rz, true), lo = v.MinMax(rx, ry, rz, false);
            for (int i = 0; i < v.N; i++) hi.V[i] -= lo.V[i];
            return hi;
        }

        public static bool MorphologicalGradient2D(SVImage input, SVImage output, int xRadius, int yRadius)
        {
            Gradient(Vol.Of(input), xRadius, yRadius, 0).To(output);
            return true;
        }

        public static bool MorphologicalGradient3D(SVImageStack input, SVImageStack output, int xRadius, int yRadius, int zRadius)
        {
            Gradient(Vol.Of(input), xRadius, yRadius, zRadius).To(output);
            return true;
        }

        // ---- binary morphology: non-zero is foreground, the result is 0 / maximum ----
        static Vol Binary(SVImageStack input, int rx, int ry, int rz, params bool[] steps)
        {
            Vol v = Vol.Of(input);
            Vol m = v.Mask(i => v.V[i] != 0);
            foreach (bool dilate in steps) m = m.MinMax(rx, ry, rz, dilate);
            return m;
        }

        public static bool BinaryDilate3D(SVImageStack input, SVImageStack output, int xRadius, int yRadius, int zRadius)
        {
            Binary(input, xRadius, yRadius, zRadius, true).To(output);
            return true;
        }

        public static bool BinaryErode3D(SVImageStack input, SVImageStack output, int xRadius, int yRadius, int zRadius)
        {
            Binary(input, xRadius, yRadius, zRadius, false).To(output);
            return true;
        }

        public static bool BinaryOpen3D(SVImageStack input, SVImageStack output, int xRadius, int yRadius, int zRadius)
        {
            Binary(input, xRadius, yRadius, zRadius, false, true).To(output);
            return true;
        }

        public static bool BinaryClose3D(SVImageStack input, SVImageStack output, int xRadius, int yRadius, int zRadius)
        {
            Binary(input, xRadius, yRadius, zRadius, true, false).To(output);
            return true;
        }

        /// <summary>Pixels of foregroundValue with a face neighbour of another value keep it; all others become 0.</summary>
        public static bool BinaryContourFilter(SVImage input, SVImage output, int foregroundValue)
        {
            Vol v = Vol.Of(input), o = v.Like();
            int[][] offs = v.Offsets(false);
            for (int i = 0; i < v.N; i++)
            {
                if (v.V[i] != foregroundValue) continue;
                foreach (int[] d in offs)
                {
                    int j = v.Step(i, d);
                    if (j >= 0 && v.V[j] != foregroundValue) { o.V[i] = foregroundValue; break; }
                }
            }
            o.To(output);
            return true;
        }

        // ---- point operations ----
        public static bool Invert(SVImage input, SVImage output)
        {
            Vol v = Vol.Of(input);
            for (int i = 0; i < v.N; i++) v.V[i] = v.Max - v.V[i];
            v.To(output);
            return true;
        }

        /// <summary>(max - min) / (1 + exp(-(x - beta) / alpha)) + min.</summary>
        public static bool SigmoidFilteration(SVImage input, SVImage output, int alpha, int beta, int max, int min)
        {
            Vol v = Vol.Of(input);
            for (int i = 0; i < v.N; i++) v.V[i] = (float)((max - min) / (1 + Math.Exp(-(v.V[i] - beta) / (double)alpha)) + min);
            v.To(output);
            return true;
        }

        // ---- thresholds: foreground becomes the maximum of the precision ----
        static Vol Otsu(Vol v)
        {
            float t = v.Otsu();
            return v.Mask(i => v.V[i] > t);
        }

        public static bool OtsuThresholdFilter(SVImage input, SVImage output)
        {
            Otsu(Vol.Of(input)).To(output);
            return true;
        }

        public static bool OtsuThresholdFilter(SVImageStack input, SVImageStack output)
        {
            Otsu(Vol.Of(input)).To(output);
            return true;
        }

        /// <summary>Foreground where the voxel exceeds the mean of its box by more than offset.</summary>
        public static bool AdaptiveThresholding(SVImageStack input, SVImageStack output, int xRadius, int yRadius, int zRadius, int offset)
        {
            Vol v = Vol.Of(input), mean = v.BoxMean(xRadius, yRadius, zRadius);
            v.Mask(i => v.V[i] > mean.V[i] + offset).To(output);
            return true;
        }

        // ---- Laplacian based ----
        static Vol Sharpen(Vol v)
        {
            float[] l = v.Laplacian();
            Vol o = v.Like();
            for (int i = 0; i < v.N; i++) o.V[i] = Math.Min(v.Max, v.V[i] - l[i]);
            return o;
        }

        public static bool ITKLaplacianSharpening2D(SVImage input, SVImage output)
        {
            Sharpen(Vol.Of(input)).To(output);
            return true;
        }

        public static bool ITKLaplacianSharpening3D(SVImageStack input, SVImageStack output)
        {
            Sharpen(Vol.Of(input)).To(output);
            return true;
        }

        /// <summary>Marks the voxels where the Laplacian changes sign towards a face neighbour and is the smaller in magnitude.</summary>
        static Vol ZeroCross(Vol v)
        {
            float[] l = v.Laplacian();
            int[][] offs = v.Offsets(false);
            return v.Mask(i =>
            {
                foreach (int[] d in offs)
                {
                    int j = v.Step(i, d);
                    if (j >= 0 && ((l[i] < 0 && l[j] > 0) || (l[i] > 0 && l[j] < 0)) && Math.Abs(l[i]) <= Math.Abs(l[j])) return true;
                }
                return false;
            });
        }

        public static bool ZeroCrossFilter(SVImage input, SVImage output)
        {
            ZeroCross(Vol.Of(input)).To(output);
            return true;
        }

        public static bool ZeroCrossFilter(SVImageStack input, SVImageStack output)
        {
            ZeroCross(Vol.Of(input)).To(output);
            return true;
        }

        // ---- anisotropic diffusion (Perona-Malik, exponential conductance) ----
        static Vol Diffuse(Vol v, int iterations, float timeStep, float conductance)
        {
            int[][] offs = v.Offsets(false);
            float[] cur = (float[])v.V.Clone(), next = new float[v.N];
            for (int it = 0; it < iterations; it++)
            {
                double sum = 0; long n = 0;
                for (int i = 0; i < v.N; i++)
                    foreach (int[] d in offs) { int j = v.Step(i, d); if (j >= 0) { sum += Math.Abs(cur[j] - cur[i]); n++; } }
                double k = conductance * (n == 0 ? 1 : Math.Max(sum / n, 1e-6));
                for (int i = 0; i < v.N; i++)
                {
                    double acc = 0;
                    foreach (int[] d in offs)
                    {
                        int j = v.Step(i, d);
                        if (j < 0) continue;
                        double g = cur[j] - cur[i];
                        acc += Math.Exp(-(g / k) * (g / k)) * g;
                    }
                    next[i] = (float)(cur[i] + timeStep * acc);
                }
                float[] t = cur; cur = next; next = t;
            }
            Vol o = v.Like();
            Array.Copy(cur, o.V, v.N);
            return o;
        }

        public static bool ITKGradientAnisotropicDiffusionImageFilter(SVImage input, int numberOfIterations, float timeStep, float conductanceParameter, SVImage output)
        {
            Diffuse(Vol.Of(input), numberOfIterations, timeStep, conductanceParameter).To(output);
            return true;
        }

        public static bool ITKGradientAnisotropicDiffusionImageFilter(SVImageStack input, int numberOfIterations, float timeStep, float conductanceParameter, SVImageStack output)
        {
            Diffuse(Vol.Of(input), numberOfIterations, timeStep, conductanceParameter).To(output);
            return true;
        }

        // ---- maxima and structures ----
        /// <summary>Marks the plateaus (all neighbours) that no neighbour exceeds.</summary>
        public static bool RegionMaxFilter3D(SVImageStack input, SVImageStack output)
        {
            Vol v = Vol.Of(input);
            int[][] offs = v.Offsets(true);
            bool[] seen = new bool[v.N], isMax = new bool[v.N];
            List<int> plateau = new List<int>();
            for (int i = 0; i < v.N; i++)
            {
                if (seen[i]) continue;
                plateau.Clear();
                plateau.Add(i); seen[i] = true;
                bool maximum = true;
                for (int k = 0; k < plateau.Count; k++)
                    foreach (int[] d in offs)
                    {
                        int j = v.Step(plateau[k], d);
                        if (j < 0) continue;
                        if (v.V[j] > v.V[i]) maximum = false;
                        else if (v.V[j] == v.V[i] && !seen[j]) { seen[j] = true; plateau.Add(j); }
                    }
                if (maximum) foreach (int p in plateau) isMax[p] = true;
            }
            v.Mask(i => isMax[i]).To(output);
            return true;
        }

        /// <summary>
        /// Plain stand-in for the multi-scale tube (vesselness) filter: for each radius from minSigma to maxSigma the
        /// box mean at that radius less the box mean at twice the radius (bright thin structures stand out); the
        /// largest positive response over the radii. gamma is not used.
        /// </summary>
        public static bool TubeEnhancementFilter(SVImageStack input, int minSigma, int maxSigma, int gamma, SVImageStack output)
        {
            LineResponse(Vol.Of(input), minSigma, maxSigma, 1, false).To(output);
            return true;
        }

        internal static Vol LineResponse(Vol v, float minScale, float maxScale, float step, bool dark)
        {
            Vol o = v.Like();
            for (float s = Math.Max(1, minScale); s <= Math.Max(1, maxScale); s += Math.Max(1, step))
            {
                int r = (int)Math.Round(s), rz = v.D > 1 ? r : 0;
                Vol a = v.BoxMean(r, r, rz), b = v.BoxMean(2 * r, 2 * r, 2 * rz);
                for (int i = 0; i < v.N; i++) o.V[i] = Math.Max(o.V[i], dark ? b.V[i] - a.V[i] : a.V[i] - b.V[i]);
            }
            return o;
        }

        /// <summary>
        /// Plain stand-in for dendrite segmentation: the Otsu foreground of the stack reduced to its largest
        /// connected part (all neighbours).
        /// </summary>
        public static bool SegmentDendrite(SVImageStack input, SVImageStack output)
        {
            Vol m = Otsu(Vol.Of(input));
            int count;
            int[] lab = m.Label(true, out count);
            int[] size = new int[count + 1];
            foreach (int l in lab) size[l]++;
            int best = 0;
            for (int l = 1; l <= count; l++) if (size[l] > size[best] || best == 0) best = l;
            m.Mask(i => best > 0 && lab[i] == best).To(output);
            return true;
        }
    }
}
