/*
 * Smooths and morphologically filters one-dimensional float profiles. AverageFilter1D computes
 * everything itself. Erosion fills the array with SVImageProcessor.Default.Erode1D and then
 * rewrites the border entries itself. Closing and opening chain Dilate1D and Morph_Erode1D in
 * opposite orders. Each method returns a newly allocated array, or null when its input checks
 * fail.
 */
using FENDEVO;

namespace DravoNia.Measurement.FeatureCalculation
{
    public static class SV1DImageProcessor
    {
        /// <summary>
        /// Moving average of width kernelSize whose window shrinks at the borders, so each border
        /// output averages only the samples that exist. An even kernelSize uses a window of
        /// kernelSize + 1. Returns null for a null input, a non-positive kernel or an input
        /// shorter than the window.
        /// </summary>
        public static float[] AverageFilter1D(float[] input, int kernelSize)
        {
            // The window length is kernelSize rounded up to odd, (kernelSize / 2) * 2 + 1, so
            // kernelSize 4 needs at least 5 samples.
            if (kernelSize <= 0 || input == null || input.Length < (kernelSize / 2) * 2 + 1)
                return null;

            int Row = input.Length;
            float[] dest = new float[Row];
            int n = 0;
            int norm = kernelSize / 2;
            float sum = 0;
            // coef counts the samples held in sum; it starts at norm + 1 because the first output
            // sees only input[0..norm].
            float coef = norm + 1;
            int src_i1 = 0;
            int src_i2 = norm + 1;

            for (n = 0; n <= norm; ++n)
            {
                sum += input[n];
            }

            // For kernelSize 3 (norm 1), dest[0] = (in0 + in1) / 2; then in2 is added and coef
            // becomes 3, so the full window starts at dest[1].
            for (n = 0; n < norm; ++n)
            {
                dest[n] = sum / coef;
                sum += input[src_i2];
                src_i2++;
                coef++;
            }

            src_i1 = 0;
            src_i2 = 2 * norm + 1;
            coef = 2 * norm + 1;
            for (n = norm; n < Row - norm - 1; ++n)
            {
                dest[n] = sum / coef;
                sum -= input[src_i1];
                sum += input[src_i2];
                src_i1++;
                src_i2++;
            }
            // The middle loop stops one index short, so the last full-window output is written
            // here; this also covers an input exactly one window long, where that loop does not
            // run.
            dest[n] = sum / coef;


            src_i1 = Row - (2 * norm + 1);
            // Trailing entries drop the oldest sample and lower coef, mirroring the start: for
            // norm 1, dest[Row - 1] = (in[Row - 2] + in[Row - 1]) / 2.
            for (n = Row - norm; n < Row; ++n)
            {
                sum -= input[src_i1];
                coef--;
                dest[n] = sum / coef;
                src_i1++;
            }

            return dest;
        }

        public static float[] Morph_Erode1D(float[] input, int kernelSize)
        {
            if (kernelSize <= 0 || input == null || input.Length < kernelSize)
                return null;

            float[] dest = new float[input.Length];

            // Interior entries come from Erode1D; the loop below overwrites the first and last
            // radius entries.
            SVImageProcessor.Default.Erode1D(input, kernelSize, ref dest);
             
            int Row = input.Length;
            int radius = kernelSize / 2;
            int n = 0;
            int start = 0;
            int end = 0;
            int i = 0;
            float minValue = float.MaxValue;

            // Each border entry takes the minimum of its window clipped to the array; for
            // kernelSize 5 (radius 2), dest[0] = min(in0..in2) and dest[1] = min(in0..in3),
            // mirrored at the end.
            for (n = 0; n < radius; ++n)
            {
                start = n - radius;
                if (start < 0)
                    start = 0;

                end = n + radius;
                minValue = float.MaxValue;
                for (i = start; i <= end; ++i)
                {
                    if (input[i] < minValue)
                        minValue = input[i];
                }
                dest[n] = minValue;


                start = Row - 1 - n - radius;
                end = Row - 1 - n + radius;

                if (end >= Row)
                {
                    end = Row - 1;
                }

                minValue = float.MaxValue;
                for (i = start; i <= end; ++i)
                {
                    if (input[i] < minValue)
                        minValue = input[i];
                }
                dest[Row - n - 1] = minValue;
            }

            return dest;
        }

        /// <summary>
        /// Dilation followed by erosion with the same kernel size.
        /// </summary>
        public static float[] Morph_Close1D(float[] input, int kernelSize)
        {
            if (kernelSize <= 0 || input == null || input.Length < kernelSize)
                return null;

            float[] dilate = new float[input.Length];

            SVImageProcessor.Default.Dilate1D(input, kernelSize, ref dilate);

            // The dilated array has the input's length, so Morph_Erode1D's own checks pass.
            float[] dest = Morph_Erode1D(dilate, kernelSize);

            return dest;
        }

        /// <summary>
        /// Erosion followed by dilation with the same kernel size; returns null under the same
        /// conditions as the other filters.
        /// </summary>
        public static float[] Morph_Open1D(float[] input, int kernelSize)
        {
            if (kernelSize <= 0 || input == null || input.Length < kernelSize)
                return null;

            float[] erode = Morph_Erode1D(input, kernelSize);
            if (erode == null)
                return null;

            float[] dest = new float[input.Length];

            SVImageProcessor.Default.Dilate1D(erode, kernelSize, ref dest);
            return dest;
        }
    }
}
