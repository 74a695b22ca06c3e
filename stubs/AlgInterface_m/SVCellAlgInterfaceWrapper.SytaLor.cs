// Stands in for the pyramid resampling members of AlgInterface_m.SVCellAlgInterfaceWrapper that SytaLor
// (015) calls for its spatial-temporal decomposition. Computed for real in plain C#: spatial downsampling
// by 2 in x and y after the 5x5 binomial (Gaussian) kernel [1 4 6 4 1]/16 in each direction (edges
// clamped), and temporal smoothing of a window of 3 ([1 2 1]/4) or 5 ([1 4 6 4 1]/16) frames.
using System;
using AlgStandIns;
using FENDEVO;

namespace AlgInterface_m
{
    public partial class SVCellAlgInterfaceWrapper
    {
        static readonly float[] Binomial3 = { 1, 2, 1 }, Binomial5 = { 1, 4, 6, 4, 1 };

        public static bool SpatialDownsample5x5(SVImage input, SVImage output)
        {
            if (input == null || output == null) return false;
            Vol v = Vol.Of(input);
            Vol o = new Vol(Math.Max(1, v.W / 2), Math.Max(1, v.H / 2), 1, v.Precision);
            for (int y = 0; y < o.H; y++)
                for (int x = 0; x < o.W; x++)
                {
                    float sum = 0;
                    for (int j = 0; j < 5; j++)
                    {
                        int sy = Math.Max(0, Math.Min(v.H - 1, 2 * y + j - 2));
                        for (int i = 0; i < 5; i++)
                            sum += Binomial5[j] * Binomial5[i] * v.V[sy * v.W + Math.Max(0, Math.Min(v.W - 1, 2 * x + i - 2))];
                    }
                    o.V[y * o.W + x] = sum / 256f;
                }
            o.To(output);
            return true;
        }

        public static bool TemporalDownsample3(SVImage[] frames, SVImage output) => TemporalSmooth(frames, output, Binomial3);

        public static bool TemporalDownsample5(SVImage[] frames, SVImage output) => TemporalSmooth(frames, output, Binomial5);

        static bool TemporalSmooth(SVImage[] frames, SVImage output, float[] kernel)
        {
            if (frames == null || output == null || frames.Length != kernel.Length) return false;
            Vol o = null;
            float total = 0;
            for (int k = 0; k < kernel.Length; k++)
            {
                if (frames[k] == null) return false;
                Vol v = Vol.Of(frames[k]);
                if (o == null) o = v.Like();
                else if (v.W != o.W || v.H != o.H) return false;
                for (int i = 0; i < o.N; i++) o.V[i] += kernel[k] * v.V[i];
                total += kernel[k];
            }
            for (int i = 0; i < o.N; i++) o.V[i] /= total;
            o.To(output);
            return true;
        }
    }
}
