using System;

namespace FENDEVO
{
    /// <summary>
    /// 1-D grey-level erosion and dilation: each output sample is the minimum (maximum) of the
    /// input over a window of kernelSize samples centred on it, clipped at both ends.
    /// </summary>
    public partial class SVImageProcessor
    {
        public void Erode1D(float[] input, int kernelSize, ref float[] output) { output = Window1D(input, kernelSize, -1); }

        public void Dilate1D(float[] input, int kernelSize, ref float[] output) { output = Window1D(input, kernelSize, 1); }

        public void Erode1D(ushort[] input, int kernelSize, ref ushort[] output) { output = Window1D(input, kernelSize, -1); }

        public void Dilate1D(ushort[] input, int kernelSize, ref ushort[] output) { output = Window1D(input, kernelSize, 1); }

        private static T[] Window1D<T>(T[] input, int kernelSize, int sign) where T : IComparable<T>
        {
            T[] output = new T[input.Length];
            int radius = kernelSize / 2;
            for (int n = 0; n < input.Length; n++)
            {
                T best = input[n];
                for (int i = Math.Max(0, n - radius); i <= Math.Min(input.Length - 1, n + radius); i++)
                    if (input[i].CompareTo(best) * sign > 0)
                        best = input[i];
                output[n] = best;
            }
            return output;
        }
    }
}
