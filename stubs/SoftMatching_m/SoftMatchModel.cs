// Helper of the SoftMatching_m stand-in (not a replaced type): the learned block that the learned-data
// wrappers hold as bytes, and the plain pixel operations the recognition members share.
// Plain stand-in for soft matching, saying so: each pixel is described by its intensity and its 5x5 mean
// (both scaled to 0..1); teaching sums these per class (each want type, don't-want, background); the
// confidence of a pixel is its distance to the nearest rejected class mean over the sum of that distance
// and the distance to the nearest want class mean (nearest-mean classifier).
using System;
using System.Collections.Generic;
using System.IO;
using AlgStandIns;
using FENDEVO;

namespace SoftMatching_m
{
    internal sealed class SoftMatchModel
    {
        public const int DontWant = 0, Background = 1, FirstWant = 2;
        public int AlgType;
        public bool Use3D;
        // per class: sum of intensity, sum of local mean, count
        public readonly List<double[]> Sums = new List<double[]>();

        public bool Initialized => Count(DontWant) + Count(Background) > 0 && WantClasses().Count > 0;

        double Count(int c) => c < Sums.Count ? Sums[c][2] : 0;

        List<int> WantClasses()
        {
            List<int> l = new List<int>();
            for (int c = FirstWant; c < Sums.Count; c++) if (Sums[c][2] > 0) l.Add(c);
            return l;
        }

        public byte[] ToBytes()
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                w.Write(AlgType); w.Write(Use3D); w.Write(Sums.Count);
                foreach (double[] s in Sums) { w.Write(s[0]); w.Write(s[1]); w.Write(s[2]); }
                w.Flush();
                return ms.ToArray();
            }
        }

        public static SoftMatchModel FromBytes(byte[] b)
        {
            SoftMatchModel m = new SoftMatchModel();
            if (b == null || b.Length == 0) return m;
            using (BinaryReader r = new BinaryReader(new MemoryStream(b)))
            {
                m.AlgType = r.ReadInt32(); m.Use3D = r.ReadBoolean();
                int n = r.ReadInt32();
                for (int i = 0; i < n; i++) m.Sums.Add(new[] { r.ReadDouble(), r.ReadDouble(), r.ReadDouble() });
            }
            return m;
        }

        /// <summary>Per pixel features: intensity and 5x5 mean, scaled by the image's maximum value.</summary>
        public static float[][] Features(Vol v)
        {
            Vol mean = v.BoxMean(2, 2, 0);
            float max = Math.Max(1, v.Max);
            return new[] { Array.ConvertAll(v.V, x => x / max), Array.ConvertAll(mean.V, x => x / max) };
        }

        public void Add(int cls, float[][] f, int i)
        {
            while (Sums.Count <= cls) Sums.Add(new double[3]);
            Sums[cls][0] += f[0][i]; Sums[cls][1] += f[1][i]; Sums[cls][2]++;
        }

        /// <summary>Adds the pixels of an image under label masks: want pixels by their label (type 1, 2, ...).</summary>
        public void Teach(Vol image, Vol want, Vol dontWant, Vol background, bool wantByLabel)
        {
            float[][] f = Features(image);
            for (int i = 0; i < image.N; i++)
            {
                if (want != null && want.V[i] > 0) Add(FirstWant + (wantByLabel ? Math.Max(0, (int)want.V[i] - 1) : 0), f, i);
                if (dontWant != null && dontWant.V[i] > 0) Add(DontWant, f, i);
                if (background != null && background.V[i] > 0) Add(Background, f, i);
            }
        }

        double Dist(int c, float a, float b)
        {
            double[] s = Sums[c];
            double da = a - s[0] / s[2], db = b - s[1] / s[2];
            return Math.Sqrt(da * da + db * db);
        }

        /// <summary>Confidence 0..1 per pixel of the image (all 0 when nothing has been taught).</summary>
        public float[] Confidence(Vol image)
        {
            float[] conf = new float[image.N];
            if (!Initialized) return conf;
            float[][] f = Features(image);
            List<int> want = WantClasses();
            for (int i = 0; i < image.N; i++)
            {
                double dw = double.MaxValue, dr = double.MaxValue;
                foreach (int c in want) dw = Math.Min(dw, Dist(c, f[0][i], f[1][i]));
                for (int c = DontWant; c <= Background; c++) if (Count(c) > 0) dr = Math.Min(dr, Dist(c, f[0][i], f[1][i]));
                conf[i] = dw + dr == 0 ? 0.5f : (float)(dr / (dw + dr));
            }
            return conf;
        }

        /// <summary>Marks the pixels of a polygon (inside when closed, along its edges when open) in a w x h mask.</summary>
        public static void Rasterize(SVPolygon p, Vol mask, float value)
        {
            System.Drawing.PointF[] pts = p.Points;
            if (pts == null || pts.Length == 0) return;
            int w = mask.W, h = mask.H;
            if (p.IsClosed && pts.Length > 2)
            {
                float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
                foreach (var q in pts) { x0 = Math.Min(x0, q.X); y0 = Math.Min(y0, q.Y); x1 = Math.Max(x1, q.X); y1 = Math.Max(y1, q.Y); }
                for (int y = Math.Max(0, (int)y0); y <= Math.Min(h - 1, (int)y1); y++)
                    for (int x = Math.Max(0, (int)x0); x <= Math.Min(w - 1, (int)x1); x++)
                    {
                        bool inside = false;
                        for (int i = 0, j = pts.Length - 1; i < pts.Length; j = i++)
                            if ((pts[i].Y > y) != (pts[j].Y > y) && x < (pts[j].X - pts[i].X) * (y - pts[i].Y) / (pts[j].Y - pts[i].Y) + pts[i].X)
                                inside = !inside;
                        if (inside) mask.V[y * w + x] = value;
                    }
            }
            for (int i = 0; i < pts.Length; i++)
            {
                var a = pts[i];
                var b = i + 1 < pts.Length ? pts[i + 1] : (p.IsClosed ? pts[0] : pts[i]);
                int n = (int)Math.Ceiling(Math.Max(Math.Abs(b.X - a.X), Math.Abs(b.Y - a.Y))) + 1;
                for (int k = 0; k < n; k++)
                {
                    int x = (int)Math.Round(a.X + (b.X - a.X) * k / n), y = (int)Math.Round(a.Y + (b.Y - a.Y) * k / n);
                    if (x >= 0 && y >= 0 && x < w && y < h) mask.V[y * w + x] = value;
                }
            }
        }

        /// <summary>A mask of the polygons, each marked with its label (at least 1).</summary>
        public static Vol Mask(IList<SVPolygon> polys, int w, int h)
        {
            Vol m = new Vol(w, h, 1, 8);
            if (polys != null) foreach (SVPolygon p in polys) if (p != null) Rasterize(p, m, Math.Max(1, p.Label));
            return m;
        }

        /// <summary>Writes a 0..1 confidence into an image, scaled to its maximum (allocated 8-bit like the input when empty).</summary>
        public static void Write(float[] conf, Vol like, SVRowWiseImage output)
        {
            Vol o = new Vol(like.W, like.H, 1, output.IsAllocated ? output.Precision : 8);
            for (int i = 0; i < o.N; i++) o.V[i] = conf[i] * o.Max;
            o.To(output);
        }

        /// <summary>Keeps (true) or drops the connected objects of a mask by a test on their size; returns the labels.</summary>
        public static int[] Objects(Vol mask, bool all, out int count, out int[] sizes)
        {
            int[] lab = mask.Label(all, out count);
            sizes = new int[count + 1];
            foreach (int l in lab) sizes[l]++;
            return lab;
        }

        /// <summary>Zero areas (4-connected) not touching the border whose size is below limit are filled with Max.</summary>
        public static void FillHoles(Vol mask, int limit)
        {
            Vol inv = mask.Mask(i => mask.V[i] == 0);
            int[] lab = Objects(inv, false, out int n, out int[] sizes);
            bool[] border = new bool[n + 1];
            for (int i = 0; i < mask.N; i++)
            {
                int x = i % mask.W, y = i / mask.W;
                if (x == 0 || y == 0 || x == mask.W - 1 || y == mask.H - 1) border[lab[i]] = true;
            }
            for (int i = 0; i < mask.N; i++)
                if (lab[i] > 0 && !border[lab[i]] && (limit < 0 || sizes[lab[i]] < limit)) mask.V[i] = mask.Max;
        }

        /// <summary>Drops the 8-connected objects whose size is outside [min, max] (a negative bound is open).</summary>
        public static void FilterBySize(Vol mask, int min, int max)
        {
            int[] lab = Objects(mask, true, out int n, out int[] sizes);
            for (int i = 0; i < mask.N; i++)
                if (lab[i] > 0 && ((min >= 0 && sizes[lab[i]] < min) || (max >= 0 && sizes[lab[i]] > max))) mask.V[i] = 0;
        }

        /// <summary>
        /// Splits the objects of a mask: seeds are the objects of the mask eroded by radius r (or the given seeds),
        /// grown back over the mask; pixels where two grown seeds meet are cleared.
        /// </summary>
        public static Vol Split(Vol mask, int r, Vol seeds)
        {
            Vol s = seeds ?? mask.MinMax(r, r, 0, false);
            int[] lab = s.Label(true, out int n);
            bool[] allowed = new bool[mask.N];
            for (int i = 0; i < mask.N; i++) allowed[i] = mask.V[i] > 0;
            int[] grown = mask.Flood(lab, allowed, null, false);
            Vol o = mask.Like();
            int[][] offs = o.Offsets(false);
            for (int i = 0; i < o.N; i++)
            {
                if (!allowed[i]) continue;
                bool edge = false;
                foreach (int[] d in offs) { int j = o.Step(i, d); if (j >= 0 && grown[j] != 0 && grown[i] != 0 && grown[j] < grown[i]) edge = true; }
                o.V[i] = edge ? 0 : o.Max;
            }
            return o;
        }
    }
}
