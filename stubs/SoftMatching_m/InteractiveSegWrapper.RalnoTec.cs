// Stands in for the quick downsampling member of SoftMatching_m.InteractiveSegWrapper that 007 RalnoTec calls.
// Computed for real: the output is made percentFactor percent of the input's width and height, and each
// output pixel is the mean of the input block it covers.
using System;
using AlgStandIns;
using FENDEVO;

namespace SoftMatching_m
{
    public partial class InteractiveSegWrapper
    {
        public static bool DownsampleQuickAvg(SVRowWiseImage input, float percentFactor, SVRowWiseImage output)
        {
            if (input == null || output == null || percentFactor <= 0) return false;
            Vol v = Vol.Of(input), o = new Vol((int)(v.W * (percentFactor / 100f)), (int)(v.H * (percentFactor / 100f)), 1, output.Precision);
            double sx = (double)v.W / o.W, sy = (double)v.H / o.H;
            for (int y = 0; y < o.H; y++)
                for (int x = 0; x < o.W; x++)
                {
                    int x0 = (int)(x * sx), y0 = (int)(y * sy);
                    int x1 = Math.Max(x0 + 1, Math.Min(v.W, (int)((x + 1) * sx))), y1 = Math.Max(y0 + 1, Math.Min(v.H, (int)((y + 1) * sy)));
                    double sum = 0;
                    int n = 0;
                    for (int yy = y0; yy < y1 && yy < v.H; yy++)
                        for (int xx = x0; xx < x1 && xx < v.W; xx++) { sum += v.V[yy * v.W + xx]; n++; }
                    o.V[y * o.W + x] = n > 0 ? (float)Math.Round(sum / n) : 0;
                }
            o.To(output);
            return true;
        }
    }
}
