// Stands in for the image-conditioning members of SoftMatching_m.InteractiveSegWrapper that
// DravoNia.Imaging.Processors calls. Computed for real: the co-occurrence texture measures (over a kernel
// window, horizontal neighbour pairs, quantised grey levels; the trim variant quantises between the trim
// and 1 - trim quantiles), rescaled to the output's range.
// Plain stand-ins, saying so: coherence-enhancing diffusion (Perona-Malik diffusion with conductance C),
// ridge enhancement (multi-scale box-mean difference), graph cut (Otsu foreground) and the Gabor filter
// (largest oriented line mean over TotalAngles directions less the local mean, times Amplification).
using System;
using System.Collections.Generic;
using AlgStandIns;
using FENDEVO;

namespace SoftMatching_m
{
    public partial class InteractiveSegWrapper
    {
        static SVRowWiseImage Out(ref SVRowWiseImage output) => output ?? (output = new SVRowWiseImage());

        public static bool GECOMatrixTextureGen(SVRowWiseImage input, ref SVRowWiseImage output, GECoTextureType textureType, int quantLevels, int kernelSize)
        {
            return GECOMatrixTrimTextureGen(input, ref output, textureType, quantLevels, kernelSize, 0);
        }

        public static bool GECOMatrixTrimTextureGen(SVRowWiseImage input, ref SVRowWiseImage output, GECoTextureType textureType, int quantLevels, int kernelSize, float trim)
        {
            if (input == null || quantLevels < 2 || kernelSize < 2) return false;
            Vol v = Vol.Of(input), o = v.Like();
            float[] sorted = (float[])v.V.Clone();
            Array.Sort(sorted);
            float lo = sorted[(int)((sorted.Length - 1) * Math.Max(0, trim))], hi = sorted[(int)((sorted.Length - 1) * Math.Min(1, 1 - trim))];
            int[] q = new int[v.N];
            for (int i = 0; i < v.N; i++)
                q[i] = hi <= lo ? 0 : Math.Max(0, Math.Min(quantLevels - 1, (int)((v.V[i] - lo) / (hi - lo) * quantLevels)));
            double[] m = new double[v.N];
            double[,] p = new double[quantLevels, quantLevels];
            int r = kernelSize / 2;
            for (int y = 0; y < v.H; y++)
                for (int x = 0; x < v.W; x++)
                {
                    Array.Clear(p, 0, p.Length);
                    int n = 0;
                    for (int b = Math.Max(0, y - r); b <= Math.Min(v.H - 1, y + r); b++)
                        for (int a = Math.Max(0, x - r); a < Math.Min(v.W - 1, x + r); a++) { p[q[b * v.W + a], q[b * v.W + a + 1]]++; n++; }
                    m[y * v.W + x] = n == 0 ? 0 : Measure(p, n, quantLevels, textureType);
                }
            double mMin = double.MaxValue, mMax = double.MinValue;
            foreach (double d in m) { mMin = Math.Min(mMin, d); mMax = Math.Max(mMax, d); }
            for (int i = 0; i < v.N; i++) o.V[i] = mMax > mMin ? (float)((m[i] - mMin) / (mMax - mMin) * o.Max) : 0;
            o.To(Out(ref output));
            return true;
        }

        static double Measure(double[,] counts, int n, int levels, GECoTextureType type)
        {
            double r = 0, mi = 0, mj = 0, si = 0, sj = 0;
            for (int i = 0; i < levels; i++)
                for (int j = 0; j < levels; j++) { double p = counts[i, j] / n; mi += i * p; mj += j * p; }
            for (int i = 0; i < levels; i++)
                for (int j = 0; j < levels; j++)
                {
                    double p = counts[i, j] / n;
                    if (p == 0) continue;
                    switch (type)
                    {
                        case GECoTextureType.Contrast: r += (i - j) * (i - j) * p; break;
                        case GECoTextureType.Energy: r += p * p; break;
                        case GECoTextureType.Entropy: r -= p * Math.Log(p); break;
                        case GECoTextureType.Homogeneity: r += p / (1 + Math.Abs(i - j)); break;
                        default: r += (i - mi) * (j - mj) * p; si += (i - mi) * (i - mi) * p; sj += (j - mj) * (j - mj) * p; break;
                    }
                }
            return type == GECoTextureType.Correlation ? (si > 0 && sj > 0 ? r / Math.Sqrt(si * sj) : 0) : r;
        }

        /// <summary>Plain stand-in (see the top of the file): Perona-Malik diffusion, sigma is not used.</summary>
        public static bool ApplyCoherenceEnhancingDiffusion(SVRowWiseImage input, ref SVRowWiseImage output, float sigma, int iterations, double timestep, float C)
        {
            if (input == null) return false;
            Vol v = Vol.Of(input);
            int[][] offs = v.Offsets(false);
            float[] cur = (float[])v.V.Clone(), next = new float[v.N];
            double k = Math.Max(C, 1e-6);
            for (int it = 0; it < iterations; it++)
            {
                for (int i = 0; i < v.N; i++)
                {
                    double acc = 0;
                    foreach (int[] d in offs)
                    {
                        int j = v.Step(i, d);
                        if (j >= 0) { double g = cur[j] - cur[i]; acc += Math.Exp(-(g / k) * (g / k)) * g; }
                    }
                    next[i] = (float)(cur[i] + timestep * acc);
                }
                float[] t = cur; cur = next; next = t;
            }
            Array.Copy(cur, v.V, v.N);
            v.To(Out(ref output));
            return true;
        }

        /// <summary>Plain stand-in (see the top of the file): beta and C are not used.</summary>
        public static bool ApplyRidgeEnhancementFilter(SVRowWiseImage input, ref SVRowWiseImage output, float beta, float C, float scale_min, float scale_max, float scale_step, bool enhance_dark_ridge)
        {
            if (input == null) return false;
            Vol v = Vol.Of(input), o = v.Like();
            for (float s = Math.Max(1, scale_min); s <= Math.Max(1, scale_max); s += Math.Max(1, scale_step))
            {
                int r = (int)Math.Round(s);
                Vol a = v.BoxMean(r, r, 0), b = v.BoxMean(2 * r, 2 * r, 0);
                for (int i = 0; i < v.N; i++) o.V[i] = Math.Max(o.V[i], enhance_dark_ridge ? b.V[i] - a.V[i] : a.V[i] - b.V[i]);
            }
            o.To(Out(ref output));
            return true;
        }

        /// <summary>Plain stand-in (see the top of the file): the flux and boundary settings are not used.</summary>
        public static bool ApplyGraphCutSegmentation(SVRowWiseImage input, ref SVRowWiseImage output, float flux_radius, float boundary_term_weight, float boundary_gaussian_sigma, bool use_flux, bool use_assymetric_boundary_cos)
        {
            if (input == null) return false;
            Vol v = Vol.Of(input);
            float t = v.Otsu();
            v.Mask(i => v.V[i] > t).To(Out(ref output));
            return true;
        }

        /// <summary>Plain stand-in (see the top of the file): the line is Length * Sigma long each side; Period and phase are not used.</summary>
        public static bool ApplyGaborFilter(SVRowWiseImage input, ref SVRowWiseImage output, float Length, float Sigma, float Period, float phase, float Amplification, int TotalAngles, bool useThinStructuringElement)
        {
            if (input == null || TotalAngles < 1) return false;
            Vol v = Vol.Of(input), o = v.Like();
            int half = Math.Max(1, (int)Math.Round(Length * Sigma));
            Vol local = v.BoxMean(half, half, 0);
            for (int a = 0; a < TotalAngles; a++)
            {
                double th = Math.PI * a / TotalAngles, cx = Math.Cos(th), cy = Math.Sin(th);
                for (int y = 0; y < v.H; y++)
                    for (int x = 0; x < v.W; x++)
                    {
                        double s = 0; int n = 0;
                        for (int k = -half; k <= half; k++)
                        {
                            int px = x + (int)Math.Round(k * cx), py = y + (int)Math.Round(k * cy);
                            if (px >= 0 && py >= 0 && px < v.W && py < v.H) { s += v.V[py * v.W + px]; n++; }
                        }
                        int i = y * v.W + x;
                        o.V[i] = Math.Max(o.V[i], (float)((s / n - local.V[i]) * Amplification));
                    }
            }
            o.To(Out(ref output));
            return true;
        }
    }
}
