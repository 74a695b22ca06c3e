// Stands in for AlgInterface_m.SVCellAlgInterfaceWrapper.ComputeClosestNeighbor (called by 008 SVAnalysis and
// 018 SVTracking). Computed for real: for each point, the distance (Euclidean, truncated to a whole number, as the
// int outputs hold it) to its closest and to its furthest other point, and the ratio of the closest distance to
// the furthest (0 when all points coincide). A lone point gets 0 for all three.
using System;

namespace AlgInterface_m
{
    public partial class SVCellAlgInterfaceWrapper
    {
        public static bool ComputeClosestNeighbor(float[] x, float[] y, int count, int[] minDistances, int[] maxDistances, float[] minMaxRatios)
        {
            if (x == null || y == null || minDistances == null || maxDistances == null || minMaxRatios == null || count < 0
                || x.Length < count || y.Length < count || minDistances.Length < count || maxDistances.Length < count || minMaxRatios.Length < count)
                return false;
            for (int i = 0; i < count; i++)
            {
                double min = double.MaxValue, max = 0;
                for (int j = 0; j < count; j++)
                {
                    if (j == i) continue;
                    double dx = x[j] - x[i], dy = y[j] - y[i];
                    double d = Math.Sqrt(dx * dx + dy * dy);
                    min = Math.Min(min, d);
                    max = Math.Max(max, d);
                }
                if (min == double.MaxValue) min = 0;
                minDistances[i] = (int)min;
                maxDistances[i] = (int)max;
                minMaxRatios[i] = max > 0 ? (float)(min / max) : 0f;
            }
            return true;
        }
    }
}
