// Stands in for SVOfc_m.TauCalculation_m (native decay-constant fit).
// Plain stand-in: fits value = A + B * exp(-(time - time[start]) / tau) over the indices start..end,
// taking A as the value at end and B as value[start] - A, and tau from a least-squares line through
// ln((value - A) / B) against elapsed time for the points where that ratio is positive.
using System;

namespace SVOfc_m
{
    public class TauCalculation_m
    {
        /// <summary>
        /// Writes tau, A and B into result[0..2]; tau is NaN when no point allows the fit.
        /// </summary>
        public void calculateTau(double[] values, double[] time, int start, int end, double[] result)
        {
            double a = values[end], b = values[start] - a;
            double sx = 0, sy = 0, sxx = 0, sxy = 0;
            int n = 0;
            for (int i = start; i <= end; i++)
            {
                double ratio = b == 0 ? 0 : (values[i] - a) / b;
                if (ratio <= 0)
                    continue;
                double x = time[i] - time[start], y = Math.Log(ratio);
                sx += x; sy += y; sxx += x * x; sxy += x * y;
                n++;
            }
            double slope = n < 2 || n * sxx - sx * sx == 0 ? double.NaN : (n * sxy - sx * sy) / (n * sxx - sx * sx);
            result[0] = -1 / slope;
            result[1] = a;
            result[2] = b;
        }
    }
}
