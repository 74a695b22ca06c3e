// Stands in for PatternMatching_m.BasicPatternMatchWrapper, the template (pattern) matching of the native
// library. Teaching keeps the template cut from the first ROI. Plain stand-in for the search, saying so:
// normalised cross-correlation at scale 1 without rotation (the rotation and scale ranges are not used);
// the best non-overlapping positions scoring at least minScore (at most maxResults) are marked in the mask.
// The template is written into the caller's SerializationInfo as "bpmWidth", "bpmHeight" and "bpmPixels".
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using FENDEVO;

namespace PatternMatching_m
{
    public class BasicPatternMatchWrapper
    {
        int width, height;
        float[] template = new float[0];

        public BasicPatternMatchWrapper() { }

        /// <summary>Keeps the pixels of the first ROI (start inclusive, end exclusive) as the template.</summary>
        public bool learnBasicPatternMatch(SVImage image, int[] startX, int[] startY, int[] endX, int[] endY, float minScale, float maxScale)
        {
            if (image == null || startX == null || startX.Length == 0) return false;
            int x0 = Math.Max(0, startX[0]), y0 = Math.Max(0, startY[0]);
            int x1 = Math.Min(image.Width, endX[0]), y1 = Math.Min(image.Height, endY[0]);
            if (x1 <= x0 || y1 <= y0) return false;
            width = x1 - x0; height = y1 - y0;
            template = new float[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++) template[y * width + x] = image.GetPixel(x0 + x, y0 + y);
            return true;
        }

        public bool applyPatternMatch(SVImage image, SVImage output, SVImage mask, float minScore, int maxResults, int rotation, float minScale, float maxScale)
        {
            if (image == null || mask == null || template.Length == 0 || width > image.Width || height > image.Height) return false;
            int w = image.Width, h = image.Height;
            float[] img = new float[w * h];
            for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) img[y * w + x] = image.GetPixel(x, y);
            double tm = 0;
            foreach (float f in template) tm += f;
            tm /= template.Length;
            double tv = 0;
            foreach (float f in template) tv += (f - tm) * (f - tm);
            List<Tuple<double, int, int>> hits = new List<Tuple<double, int, int>>();
            for (int y = 0; y + height <= h; y++)
                for (int x = 0; x + width <= w; x++)
                {
                    double m = 0;
                    for (int b = 0; b < height; b++) for (int a = 0; a < width; a++) m += img[(y + b) * w + x + a];
                    m /= template.Length;
                    double cov = 0, v = 0;
                    for (int b = 0; b < height; b++)
                        for (int a = 0; a < width; a++)
                        {
                            double d = img[(y + b) * w + x + a] - m;
                            cov += d * (template[b * width + a] - tm); v += d * d;
                        }
                    double score = tv > 0 && v > 0 ? cov / Math.Sqrt(tv * v) : (tv == 0 && v == 0 ? 1 : 0);
                    if (score >= minScore) hits.Add(Tuple.Create(score, x, y));
                }
            hits.Sort((p, q) => q.Item1.CompareTo(p.Item1));
            bool[] taken = new bool[w * h];
            int found = 0;
            int max = mask.Precision >= 31 ? int.MaxValue : (1 << mask.Precision) - 1;
            foreach (var hit in hits)
            {
                if (maxResults > 0 && found >= maxResults) break;
                if (taken[hit.Item3 * w + hit.Item2]) continue;
                found++;
                for (int b = 0; b < height; b++)
                    for (int a = 0; a < width; a++) mask.SetPixel(hit.Item2 + a, hit.Item3 + b, max);
                for (int b = Math.Max(0, hit.Item3 - height + 1); b < Math.Min(h, hit.Item3 + height); b++)
                    for (int a = Math.Max(0, hit.Item2 - width + 1); a < Math.Min(w, hit.Item2 + width); a++) taken[b * w + a] = true;
            }
            return found > 0;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("bpmWidth", width);
            info.AddValue("bpmHeight", height);
            info.AddValue("bpmPixels", template);
        }

        public void SetObjectData(SerializationInfo info, StreamingContext context)
        {
            width = info.GetInt32("bpmWidth");
            height = info.GetInt32("bpmHeight");
            template = (float[])info.GetValue("bpmPixels", typeof(float[]));
        }
    }
}
