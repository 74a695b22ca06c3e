// Stands in for the members of AlgInterface_m.SVCellAlgInterfaceWrapper (and its enums) that SVRecognition
// (017) calls. Computed for real: region enhancement by box morphology (bright = white top-hat, dark =
// black top-hat, texture = local deviation, contrast = local max less local min), spot enhancement
// (top-hat / difference from the box mean), local maxima, k-means grey-level classes.
// Plain stand-ins, saying so: pattern-enhancement learning (kernel = mean size of the drawn regions times
// the filter size), overlap separation (mask split where objects grown from its erosion meet), asymmetric
// Gaussian fitting (box mean of the weight inside the mask), mixture-of-Gaussian segmentation (k-means on
// intensity, EMRuns iterations), nucleus segmentation (Otsu foreground, holes filled), boundary
// refinement (external: mask plus its dilation over bright pixels; internal: mask pixels above Otsu).
// The magnification and cell type are not used.
using System;
using System.Collections.Generic;
using AlgStandIns;
using FENDEVO;

namespace AlgInterface_m
{
    public enum Magnification_e { }

    public enum AlgCellType_e { }

    public partial class SVCellAlgInterfaceWrapper
    {
        static Vol Clamp(Vol o)
        {
            for (int i = 0; i < o.N; i++) o.V[i] = Math.Max(0, Math.Min(o.Max, o.V[i]));
            return o;
        }

        static Vol Diff(Vol a, Vol b, float scale = 1)
        {
            Vol o = a.Like();
            for (int i = 0; i < o.N; i++) o.V[i] = (a.V[i] - b.V[i]) * scale;
            return Clamp(o);
        }

        static Vol Open(Vol v, int rx, int ry) => v.MinMax(rx, ry, 0, false).MinMax(rx, ry, 0, true);
        static Vol Close(Vol v, int rx, int ry) => v.MinMax(rx, ry, 0, true).MinMax(rx, ry, 0, false);
        static int R(int size) => Math.Max(1, size / 2);

        public static bool applyGenericPatternEnhancement(SVRowWiseImage mask, ref int horzKernelSize, ref int vertKernelSize, float filterSize)
        {
            if (mask == null) return false;
            Vol m = Vol.Of(mask);
            int[] lab = m.Label(true, out int n);
            if (n == 0) return false;
            int[] x0 = new int[n + 1], x1 = new int[n + 1], y0 = new int[n + 1], y1 = new int[n + 1];
            for (int k = 1; k <= n; k++) { x0[k] = y0[k] = int.MaxValue; x1[k] = y1[k] = -1; }
            for (int i = 0; i < m.N; i++)
            {
                int k = lab[i], x = i % m.W, y = i / m.W;
                if (k == 0) continue;
                x0[k] = Math.Min(x0[k], x); x1[k] = Math.Max(x1[k], x); y0[k] = Math.Min(y0[k], y); y1[k] = Math.Max(y1[k], y);
            }
            double w = 0, h = 0;
            for (int k = 1; k <= n; k++) { w += x1[k] - x0[k] + 1; h += y1[k] - y0[k] + 1; }
            horzKernelSize = Math.Max(1, (int)Math.Round(w / n * filterSize));
            vertKernelSize = Math.Max(1, (int)Math.Round(h / n * filterSize));
            return true;
        }

        public static void applyEnhanceBrightRegion(SVRowWiseImage input, SVRowWiseImage output, int horzKernelSize, int vertKernelSize)
        {
            Vol v = Vol.Of(input);
            Diff(v, Open(v, R(horzKernelSize), R(vertKernelSize))).To(output);
        }

        public static void applyEnhanceDarkRegion(SVRowWiseImage input, SVRowWiseImage output, int horzKernelSize, int vertKernelSize)
        {
            Vol v = Vol.Of(input);
            Diff(Close(v, R(horzKernelSize), R(vertKernelSize)), v).To(output);
        }

        public static void applyEnhanceTextureRegion(SVRowWiseImage input, SVRowWiseImage output, int horzKernelSize, int vertKernelSize)
        {
            Vol v = Vol.Of(input), sq = v.Like();
            for (int i = 0; i < v.N; i++) sq.V[i] = v.V[i] * v.V[i];
            Vol m = v.BoxMean(R(horzKernelSize), R(vertKernelSize), 0), m2 = sq.BoxMean(R(horzKernelSize), R(vertKernelSize), 0);
            for (int i = 0; i < v.N; i++) m.V[i] = (float)Math.Sqrt(Math.Max(0, m2.V[i] - m.V[i] * m.V[i]));
            Clamp(m).To(output);
        }

        public static void applyEnhanceContrastRegion(SVRowWiseImage input, SVRowWiseImage output, int horzKernelSize, int vertKernelSize)
        {
            Vol v = Vol.Of(input);
            Diff(v.MinMax(R(horzKernelSize), R(vertKernelSize), 0, true), v.MinMax(R(horzKernelSize), R(vertKernelSize), 0, false)).To(output);
        }

        /// <summary>Plain stand-in (see the top of the file); type + 1 is the erosion radius. The image is not used.</summary>
        public static bool OverlapSeparation(SVImage image, SVImage mask, int type, SVImage output)
        {
            if (mask == null || output == null) return false;
            Vol m = Vol.Of(mask);
            Vol fg = m.Mask(i => m.V[i] > 0);
            int[] lab = fg.MinMax(type + 1, type + 1, 0, false).Label(true, out int n);
            bool[] allowed = new bool[m.N];
            for (int i = 0; i < m.N; i++) allowed[i] = fg.V[i] > 0;
            int[] grown = fg.Flood(lab, allowed, null, false);
            int[][] offs = fg.Offsets(false);
            Vol o = m.Like();
            for (int i = 0; i < o.N; i++)
            {
                if (!allowed[i]) continue;
                bool edge = false;
                foreach (int[] d in offs) { int j = o.Step(i, d); if (j >= 0 && grown[j] != 0 && grown[i] != 0 && grown[j] < grown[i]) edge = true; }
                o.V[i] = edge ? 0 : m.V[i];
            }
            o.To(output);
            return true;
        }

        public static void EnhanceBrightSpot(SVRowWiseImage input, SVRowWiseImage confidence, int minObjSize)
        {
            Vol v = Vol.Of(input);
            Diff(v, Open(v, R(minObjSize), R(minObjSize))).To(confidence);
        }

        public static void EnhanceBrightSpotFast(SVRowWiseImage input, SVRowWiseImage confidence, int minObjSize)
        {
            Vol v = Vol.Of(input);
            Diff(v, v.BoxMean(R(minObjSize), R(minObjSize), 0)).To(confidence);
        }

        /// <summary>
        /// Maxima: pixels equal to the maximum of their box (radius minObjSize / 2) and above the image mean by peakRate of
        /// the maximum; each maximum object is marked by one pixel in the one-dot mask. areaThreshold is not used.
        /// </summary>
        public static void DetectBrightSpot(SVRowWiseImage input, SVRowWiseImage maxima, SVRowWiseImage oneDotMask, int minObjSize, int areaThreshold, float peakRate)
        {
            Vol v = Vol.Of(input), mx = v.MinMax(R(minObjSize), R(minObjSize), 0, true);
            double mean = 0;
            foreach (float f in v.V) mean += f;
            mean /= Math.Max(1, v.N);
            Vol peaks = v.Mask(i => v.V[i] == mx.V[i] && v.V[i] > mean + peakRate * v.Max);
            peaks.To(maxima);
            int[] lab = peaks.Label(true, out int n);
            bool[] done = new bool[n + 1];
            Vol dots = v.Like();
            for (int i = 0; i < v.N; i++) if (lab[i] > 0 && !done[lab[i]]) { done[lab[i]] = true; dots.V[i] = dots.Max; }
            dots.To(oneDotMask);
        }

        /// <summary>Pixels not below any neighbour (4 or 8 by connectType) and above at least one.</summary>
        public static void FindPeaks(SVRowWiseImage input, int connectType, SVRowWiseImage peakMask)
        {
            Vol v = Vol.Of(input);
            int[][] offs = v.Offsets(connectType != 4);
            v.Mask(i =>
            {
                bool above = false;
                foreach (int[] d in offs)
                {
                    int j = v.Step(i, d);
                    if (j < 0) continue;
                    if (v.V[j] > v.V[i]) return false;
                    if (v.V[j] < v.V[i]) above = true;
                }
                return above;
            }).To(peakMask);
        }

        public static void AsymGaussianFit(SVImage mask, SVImage weight, int fittingSize, SVImage confidence, SVImage fitted)
        {
            Vol m = Vol.Of(mask), w = Vol.Of(weight);
            Vol fit = w.BoxMean(R(fittingSize), R(fittingSize), 0);
            float top = 0;
            for (int i = 0; i < m.N; i++) { if (m.V[i] == 0) fit.V[i] = 0; top = Math.Max(top, fit.V[i]); }
            fit.To(fitted);
            Vol c = new Vol(m.W, m.H, 1, confidence.IsAllocated ? confidence.Precision : 8);
            for (int i = 0; i < c.N; i++) c.V[i] = top > 0 ? fit.V[i] / top * c.Max : 0;
            c.To(confidence);
        }

        /// <summary>Plain stand-in (see the top of the file): output k-1 is the brightest class, the next output the next class.</summary>
        public static void MogSegmentation(SVImage input, int groups, int emRuns, float gamma, params SVImage[] outputs)
        {
            Vol v = Vol.Of(input);
            float lo = float.MaxValue, hi = float.MinValue;
            foreach (float f in v.V) { lo = Math.Min(lo, f); hi = Math.Max(hi, f); }
            double[] c = new double[groups];
            for (int k = 0; k < groups; k++) c[k] = lo + (hi - lo) * (k + 0.5) / groups;
            int[] cls = new int[v.N];
            for (int run = 0; run < Math.Max(1, emRuns); run++)
            {
                double[] s = new double[groups], n = new double[groups];
                for (int i = 0; i < v.N; i++)
                {
                    int best = 0;
                    for (int k = 1; k < groups; k++) if (Math.Abs(v.V[i] - c[k]) < Math.Abs(v.V[i] - c[best])) best = k;
                    cls[i] = best; s[best] += v.V[i]; n[best]++;
                }
                for (int k = 0; k < groups; k++) if (n[k] > 0) c[k] = s[k] / n[k];
            }
            for (int o = 0; o < outputs.Length; o++)
            {
                int k = groups - 1 - o;
                if (outputs[o] != null) v.Mask(i => cls[i] == k).To(outputs[o]);
            }
        }

        static Vol OtsuMask(Vol v)
        {
            float t = v.Otsu();
            return v.Mask(i => v.V[i] > t);
        }

        public static void NucleusSegmentation(SVImage input, Magnification_e magnification, SVImage output)
        {
            Vol m = OtsuMask(Vol.Of(input));
            Vol inv = m.Mask(i => m.V[i] == 0);
            int[] lab = inv.Label(false, out int n);
            bool[] border = new bool[n + 1];
            for (int i = 0; i < m.N; i++)
            {
                int x = i % m.W, y = i / m.W;
                if (x == 0 || y == 0 || x == m.W - 1 || y == m.H - 1) border[lab[i]] = true;
            }
            for (int i = 0; i < m.N; i++) if (lab[i] > 0 && !border[lab[i]]) m.V[i] = m.Max;
            m.To(output);
        }

        public static void ExternalBoundaryRefinement(SVImage image, SVImage mask, AlgCellType_e cellType, Magnification_e magnification, SVImage output)
        {
            Vol m = Vol.Of(mask), bright = OtsuMask(Vol.Of(image)), grown = m.MinMax(1, 1, 0, true);
            m.Mask(i => m.V[i] > 0 || (grown.V[i] > 0 && bright.V[i] > 0)).To(output);
        }

        public static void InternalBoundaryRefinement(SVImage image, SVImage mask, AlgCellType_e cellType, Magnification_e magnification, SVImage output)
        {
            Vol m = Vol.Of(mask), bright = OtsuMask(Vol.Of(image));
            m.Mask(i => m.V[i] > 0 && bright.V[i] > 0).To(output);
        }
    }
}
