/*
 * Estimates the dominant hue, saturation and lightness of a feature's pixels. ComputeDominant
 * reads the masked pixels of the feature's frame and channel from the first three field channels
 * and converts each RGB triple to HSL. It then passes each component array to GetDominant, which
 * returns the position of the fullest bin of the histogram that GetHist builds between the array's
 * minimum and maximum.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using DravoNia.Utility;

namespace DravoNia.Imaging {
    public static class HslCalc {

        public const string DominantHue = "Dominant Hue";
        public const string DominantSaturation = "Dominant Saturation";
        public const string DominantLightness = "Dominant Lightness";

        /// <summary>
        /// With fewer than three channels or no pixels found, the arrays stay empty and all three
        /// outputs come back NaN. Each channel value is divided by 255 before the in-place HSL
        /// conversion.
        /// </summary>
        public static void ComputeDominant(Feature f, int mask, out double dH, out double dS, out double dL) {
            int frame = f.Z;
            int channel = f.T;
            List<Point> points = new List<Point>();
            Image[] channels = f.Field == null ? new Image[0] : f.Field.Channels.Cast<Image>().Take(3).ToArray();
            bool valid = channels.Length >= 3;
            if (valid) points = ImagingUtility.FindFeaturePixels(f.Field.Masks[mask], f, frame, channel) ?? points;
            double[]
                hues = new double[points.Count],
                saturations = new double[points.Count],
                lightnesses = new double[points.Count];
            for (int i = 0; i < hues.Length; i++) {
                hues[i] = channels[0].GetPixel(points[i].X, points[i].Y, frame, channel) / 255d;
                saturations[i] = channels[1].GetPixel(points[i].X, points[i].Y, frame, channel) / 255d;
                lightnesses[i] = channels[2].GetPixel(points[i].X, points[i].Y, frame, channel) / 255d;
                ImageUtil.ConvertRgbWeightsToHsl(ref hues[i], ref saturations[i], ref lightnesses[i]); // convert
            }

            // Sorting saturations with hues as paired items orders the hues by ascending
            // saturation. Reversing and keeping the first Length - Length/4 drops the least
            // saturated quarter, so 10 pixels keep the 8 most saturated hues. Saturation and
            // lightness still use every value.
            if (hues.Length > 4) {
                Array.Sort(saturations, hues);
                Array.Reverse(hues);
                hues = ArrayUtil.Copy(hues, 0, hues.Length - hues.Length / 4);
            }
            
            dH = GetDominant(hues);
            dS = GetDominant(saturations);
            dL = GetDominant(lightnesses);
        }

        private static double GetDominant(double[] vals) {
            if (vals == null || vals.Length == 0) return double.NaN;

            Statistics s = new Statistics(vals);
            if (s.Count < 3 || MathUtil.AlmostEquals(s.Min, s.Max)) return s.Mean;
            double min = s.Min, max = s.Max;

            int[] hist = GetHist(vals, min, max);

            // Ties go to the later bin because of the >= comparison.
            int idx = 0;
            for (int i = 1; i < hist.Length; i++) {
                if (hist[i] >= hist[idx]) idx = i;
            }

            return MathUtil.Remap(idx, 0, hist.Length - 1, min, max);
        }

        private static int[] GetHist(double[] vals, double min, double max) {
            // The bin count is ceil(sqrt(n)) limited to 2..500, so 10 values give 4 bins.
            // Remapping onto 0..c puts the maximum value at c, and the clamp folds it into the
            // last bin.
            int c = MathUtil.Clamp((int)Math.Ceiling(Math.Sqrt(vals.Length)), 2, 500);
            int[] hist = new int[c];
            for (int i = 0; i < vals.Length; i++) {
                int n = (int)MathUtil.Remap(vals[i], min, max, 0, c);
                n = MathUtil.Clamp(n, c - 1);
                hist[n]++;
            }

            return hist;
        }
    }
}
