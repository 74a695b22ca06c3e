// Stand-in for the native PixelClassifierToolCLI functions that DRAREMEX's PixelClassifierWrapper calls (the
// native pixel classifier: teaching regions, per-pixel features, a trainable segmenter, BMP helpers).
// Real: regions rasterised from polygons or BMP masks, bookkeeping, BMP load/overlay, buffers.
// Plain stand-in: the per-pixel features are, for each channel, the intensity, the Sobel gradient magnitude
// (Sobel) and, for every other feature type, the mean over a box of radius MinimumSigma; the learner is the
// nearest class mean of NativeStructs.cs (NearestMean) whatever the classifier type.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using DRAREMEX.ClassifierTool;
using DRAREMEX.MachineLearningWrapper;
using PClass = DRAREMEX.PixelClassifier.Class;
using PParameters = DRAREMEX.PixelClassifier.Parameters;
using PRegion = DRAREMEX.PixelClassifier.Region;
using PSegmenter = DRAREMEX.PixelClassifier.Segmenter;

namespace DRAREMEX.PixelClassifierToolCLI
{
    /// <summary>A region of a teaching image: its bounding box and the pixels inside it.</summary>
    internal sealed class RegionState { public int ImageIndex = -1, X0, Y0, Width, Height; public bool[] Mask = new bool[0]; }

    internal sealed class PixelClassState { public string Name; public int Index = -1; public List<IntPtr> Regions = new List<IntPtr>(); }

    /// <summary>Feature planes of one image: Planes[f][y * Width + x].</summary>
    internal sealed class FeatureImage { public int Width, Height; public float[][] Planes; }

    internal sealed class SegmenterState
    {
        public ClassifierType Type = ClassifierType.RandomForest;
        public PParameters Params;
        public bool LowMemoryMode;
        public List<int> Features = new List<int>();
        public List<PixelClassState> Classes = new List<PixelClassState>();
        public int TotalChannels;
        public Dictionary<int, FeatureImage> Computed = new Dictionary<int, FeatureImage>();
        public NearestMean Model;
    }

    internal static unsafe class Utility
    {
        const int FormatVersion = 1;
        const int Intensity = 1, Sobel = 4;   // values of PixelClassifierWrapper.FeatureTypes

        static SegmenterState S(PSegmenter* p) => NativeState.Get<SegmenterState>(p);
        static PixelClassState C(PClass* p) => NativeState.Get<PixelClassState>(p);
        static RegionState R(void* p) => NativeState.Get<RegionState>(p);

        public static void delete(void* p) => NativeState.delete(p);

        // ---- Parameters ----
        public static PParameters* New_Parameters()
        {
            PParameters* p = NativeState.Alloc<PParameters>();
            p->minimumSigma = 1; p->maximumSigma = 16; p->maximumTrees = 100; p->desiredErrorRate = 0.01f;
            p->maximumTreeDepth = 20; p->downsampling = 1;
            return p;
        }
        public static void MinimumSigma_set(PParameters* p, float v) => p->minimumSigma = v;
        public static void MaximumSigma_set(PParameters* p, float v) => p->maximumSigma = v;
        public static void MaximumTrees_set(PParameters* p, int v) => p->maximumTrees = v;
        public static void DesiredErrorRate_set(PParameters* p, float v) => p->desiredErrorRate = v;
        public static void MaximumTreeDepth_set(PParameters* p, int v) => p->maximumTreeDepth = v;
        public static void Downsampling_set(PParameters* p, int v) => p->downsampling = v;
        public static void IsColor_set(PParameters* p, bool v) => p->isColor = v ? 1 : 0;

        // ---- Region ----
        /// <summary>A closed outline covers its inside (even-odd rule), an open one the pixels along its lines.</summary>
        public static PRegion* New_Region(PointF[] points, bool closed, int imageIndex)
        {
            RegionState r = new RegionState { ImageIndex = imageIndex };
            if (points != null && points.Length > 0)
            {
                float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
                foreach (PointF p in points) { minX = Math.Min(minX, p.X); minY = Math.Min(minY, p.Y); maxX = Math.Max(maxX, p.X); maxY = Math.Max(maxY, p.Y); }
                r.X0 = (int)Math.Floor(minX); r.Y0 = (int)Math.Floor(minY);
                r.Width = (int)Math.Floor(maxX) - r.X0 + 1; r.Height = (int)Math.Floor(maxY) - r.Y0 + 1;
                r.Mask = new bool[r.Width * r.Height];
                if (closed && points.Length > 2)
                {
                    for (int y = 0; y < r.Height; y++)
                        for (int x = 0; x < r.Width; x++)
                            r.Mask[y * r.Width + x] = Inside(points, r.X0 + x + 0.5f, r.Y0 + y + 0.5f) || Inside(points, r.X0 + x, r.Y0 + y);
                }
                for (int i = 0; i < points.Length; i++)
                {
                    PointF a = points[i], b = points[i + 1 < points.Length ? i + 1 : (closed ? 0 : i)];
                    int n = (int)Math.Ceiling(Math.Max(Math.Abs(b.X - a.X), Math.Abs(b.Y - a.Y))) + 1;
                    for (int k = 0; k <= n; k++)
                    {
                        int x = (int)Math.Floor(a.X + (b.X - a.X) * k / n) - r.X0, y = (int)Math.Floor(a.Y + (b.Y - a.Y) * k / n) - r.Y0;
                        if (x >= 0 && y >= 0 && x < r.Width && y < r.Height) r.Mask[y * r.Width + x] = true;
                    }
                }
            }
            return NativeState.New<PRegion>(r);
        }

        static bool Inside(PointF[] poly, float x, float y)
        {
            bool inside = false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
                if ((poly[i].Y > y) != (poly[j].Y > y) && x < (poly[j].X - poly[i].X) * (y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X)
                    inside = !inside;
            return inside;
        }

        public static void Delete_Region(PRegion* p) => NativeState.Release(p);

        /// <summary>target becomes the region's bounding box as an 8-bit mask (255 inside).</summary>
        public static void Region_GetCroppedMaskCopy(IpImage* target, IpImage* region)
        {
            RegionState r = R(region);
            NativeState.SetBuffer(target, r.Width, r.Height, 8);
            for (int y = 0; y < r.Height; y++)
                for (int x = 0; x < r.Width; x++)
                    if (r.Mask[y * r.Width + x]) NativeState.Set8(target, x, y, 255);
        }

        // ---- Class ----
        public static PClass* New_Class(string name) => NativeState.New<PClass>(new PixelClassState { Name = name });
        public static int Class_classIndex_get(PClass* p) => C(p).Index;

        /// <summary>The class takes over the region.</summary>
        public static void Class_AddRegion(PClass* c, PRegion* r) => C(c).Regions.Add((IntPtr)r);

        /// <summary>Adds the non-zero pixels of a single-channel BMP as one region of the training image.</summary>
        public static void Class_AddRegions(PClass* c, sbyte* path, int trainingImageIndex)
        {
            IpImage img = default(IpImage);
            LoadSingleChannelBMP(&img, path);
            RegionState r = new RegionState { ImageIndex = trainingImageIndex, Width = img.width, Height = img.height, Mask = new bool[img.width * img.height] };
            for (int y = 0; y < img.height; y++)
                for (int x = 0; x < img.width; x++)
                    r.Mask[y * img.width + x] = NativeState.Get(&img, x, y) != 0;
            if (img.data != null) Marshal.FreeHGlobal((IntPtr)img.data);
            C(c).Regions.Add((IntPtr)NativeState.New<PRegion>(r));
        }

        /// <summary>Releases the class and the regions it took over.</summary>
        public static void Delete_Class(PClass* p)
        {
            foreach (IntPtr r in C(p).Regions) { NativeState.Release((void*)r); delete((void*)r); }
            C(p).Regions.Clear();
            NativeState.Release(p);
        }

        // ---- Segmenter ----
        public static PSegmenter* NewSegmenter()
        {
            PParameters* p = New_Parameters();
            SegmenterState s = new SegmenterState { Params = *p };
            delete(p);
            return NativeState.New<PSegmenter>(s);
        }

        public static PSegmenter* CloneSegmenter(PSegmenter* source, bool copyFeatureData)
        {
            SegmenterState a = S(source);
            SegmenterState b = new SegmenterState
            {
                Type = a.Type, Params = a.Params, LowMemoryMode = a.LowMemoryMode, TotalChannels = a.TotalChannels, Model = a.Model,
                Features = new List<int>(a.Features), Classes = new List<PixelClassState>(a.Classes),
            };
            if (copyFeatureData) b.Computed = new Dictionary<int, FeatureImage>(a.Computed);
            return NativeState.New<PSegmenter>(b);
        }

        public static void DeleteSegmenter(PSegmenter* p) => NativeState.Release(p);
        public static bool Segmenter_lowMemoryMode_get(PSegmenter* p) => S(p).LowMemoryMode;
        public static void Segmenter_lowMemoryMode_set(PSegmenter* p, bool v) => S(p).LowMemoryMode = v;
        public static bool Segmenter_trained_get(PSegmenter* p) => S(p).Model != null;
        public static ClassifierType Segmenter_ClassifierType_get(PSegmenter* p) => S(p).Type;
        public static void Segmenter_ClassifierType_set(PSegmenter* p, ClassifierType t) => S(p).Type = t;
        public static int Segmenter_totalClasses_get(PSegmenter* p) => S(p).Classes.Count;
        public static int Segmenter_totalChannels_get(PSegmenter* p) => S(p).TotalChannels;
        public static void Segmenter_SetParameters(PSegmenter* p, PParameters* prm) => S(p).Params = *prm;
        public static void Segmenter_ClearFeatures(PSegmenter* p) { S(p).Features.Clear(); S(p).Computed.Clear(); S(p).Model = null; }
        public static void Segmenter_AddFeatureType(PSegmenter* p, int featureType) { if (!S(p).Features.Contains(featureType)) S(p).Features.Add(featureType); }
        public static int[] Segmenter_FeatureTypesUsed(PSegmenter* p) => S(p).Features.ToArray();
        public static void Segmenter_ClearClasses(PSegmenter* p) { S(p).Classes.Clear(); S(p).Model = null; }

        public static void Segmenter_AddClass(PSegmenter* p, PClass* c)
        {
            C(c).Index = S(p).Classes.Count;
            S(p).Classes.Add(C(c));
            S(p).Model = null;
        }

        public static void Segmenter_ComputeFeatures(PSegmenter* p, IntPtr[] channels, int imageIndex)
        {
            S(p).Computed[imageIndex] = Features(S(p), channels);
            S(p).TotalChannels = channels.Length;
        }

        /// <summary>Trains on the pixels of every class's regions in the images whose features were computed.</summary>
        public static void Segmenter_Train(PSegmenter* p)
        {
            SegmenterState s = S(p);
            if (s.Classes.Count < 2) throw new MLException("At least two classes are needed for training.");
            List<List<float[]>> perClass = new List<List<float[]>>();
            foreach (PixelClassState c in s.Classes)
            {
                List<float[]> samples = new List<float[]>();
                foreach (IntPtr rp in c.Regions)
                {
                    RegionState r = R((void*)rp);
                    FeatureImage fi;
                    if (!s.Computed.TryGetValue(r.ImageIndex, out fi)) continue;
                    for (int y = 0; y < r.Height; y++)
                        for (int x = 0; x < r.Width; x++)
                        {
                            int ix = r.X0 + x, iy = r.Y0 + y;
                            if (r.Mask[y * r.Width + x] && ix >= 0 && iy >= 0 && ix < fi.Width && iy < fi.Height)
                                samples.Add(Vector(fi, iy * fi.Width + ix));
                        }
                }
                perClass.Add(samples);
            }
            NearestMean m = new NearestMean();
            m.Train(perClass);
            s.Model = m;
            if (s.LowMemoryMode) s.Computed.Clear();
        }

        /// <summary>result becomes an 8-bit label image: class index + 1 at every pixel.</summary>
        public static void Segmenter_Apply(PSegmenter* p, IntPtr[] channels, IpImage* result)
        {
            SegmenterState s = Trained(p);
            FeatureImage fi = Features(s, channels);
            NativeState.SetBuffer(result, fi.Width, fi.Height, 8);
            for (int i = 0; i < fi.Width * fi.Height; i++)
                NativeState.Set8(result, i % fi.Width, i / fi.Width, s.Model.Classify(Vector(fi, i)) + 1);
        }

        /// <summary>outputs[k] becomes the 8-bit probability (0..255) of class k: softmax of minus half the squared distances.</summary>
        public static void Segmenter_ApplyForProbability(PSegmenter* p, IntPtr[] channels, IntPtr[] outputs)
        {
            SegmenterState s = Trained(p);
            FeatureImage fi = Features(s, channels);
            foreach (IntPtr o in outputs) NativeState.SetBuffer((IpImage*)o, fi.Width, fi.Height, 8);
            for (int i = 0; i < fi.Width * fi.Height; i++)
            {
                double[] d = s.Model.Distances(Vector(fi, i));
                double min = double.PositiveInfinity, sum = 0;
                foreach (double v in d) min = Math.Min(min, v);
                double[] e = new double[d.Length];
                for (int k = 0; k < d.Length; k++) sum += e[k] = Math.Exp(-(d[k] - min) / 2);
                for (int k = 0; k < d.Length && k < outputs.Length; k++)
                    NativeState.Set8((IpImage*)outputs[k], i % fi.Width, i / fi.Width, (int)Math.Round(255 * e[k] / sum));
            }
        }

        static SegmenterState Trained(PSegmenter* p)
        {
            if (S(p).Model == null) throw new MLException("The segmenter is not trained.");
            return S(p);
        }

        static float[] Vector(FeatureImage fi, int i)
        {
            float[] v = new float[fi.Planes.Length];
            for (int f = 0; f < v.Length; f++) v[f] = fi.Planes[f][i];
            return v;
        }

        static FeatureImage Features(SegmenterState s, IntPtr[] channels)
        {
            if (channels == null || channels.Length == 0) throw new MLException("No input images.");
            IpImage* first = (IpImage*)channels[0];
            FeatureImage fi = new FeatureImage { Width = first->width, Height = first->height };
            List<int> types = s.Features.Count == 0 ? new List<int> { Intensity } : s.Features;
            int radius = Math.Max(1, (int)Math.Round(s.Params.minimumSigma));
            List<float[]> planes = new List<float[]>();
            foreach (IntPtr c in channels)
            {
                IpImage* m = (IpImage*)c;
                if (m->width != fi.Width || m->height != fi.Height) throw new MLException("Input images differ in size.");
                float[] v = new float[fi.Width * fi.Height];
                for (int y = 0; y < fi.Height; y++)
                    for (int x = 0; x < fi.Width; x++) v[y * fi.Width + x] = NativeState.Get(m, x, y);
                foreach (int t in types)
                    planes.Add(t == Intensity ? v : t == Sobel ? SobelMagnitude(v, fi.Width, fi.Height) : BoxMean(v, fi.Width, fi.Height, radius));
            }
            fi.Planes = planes.ToArray();
            return fi;
        }

        static float At(float[] v, int w, int h, int x, int y) => v[Math.Min(h - 1, Math.Max(0, y)) * w + Math.Min(w - 1, Math.Max(0, x))];

        static float[] SobelMagnitude(float[] v, int w, int h)
        {
            float[] o = new float[v.Length];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    float gx = At(v, w, h, x + 1, y - 1) + 2 * At(v, w, h, x + 1, y) + At(v, w, h, x + 1, y + 1)
                             - At(v, w, h, x - 1, y - 1) - 2 * At(v, w, h, x - 1, y) - At(v, w, h, x - 1, y + 1);
                    float gy = At(v, w, h, x - 1, y + 1) + 2 * At(v, w, h, x, y + 1) + At(v, w, h, x + 1, y + 1)
                             - At(v, w, h, x - 1, y - 1) - 2 * At(v, w, h, x, y - 1) - At(v, w, h, x + 1, y - 1);
                    o[y * w + x] = (float)Math.Sqrt(gx * gx + gy * gy);
                }
            return o;
        }

        static float[] BoxMean(float[] v, int w, int h, int r)
        {
            float[] o = new float[v.Length];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    double s = 0; int n = 0;
                    for (int yy = Math.Max(0, y - r); yy <= Math.Min(h - 1, y + r); yy++)
                        for (int xx = Math.Max(0, x - r); xx <= Math.Min(w - 1, x + r); xx++) { s += v[yy * w + xx]; n++; }
                    o[y * w + x] = (float)(s / n);
                }
            return o;
        }

        // ---- segmenter buffers (the trained model, not the teaching regions) ----
        public static byte[] Segmenter_Serialize(PSegmenter* p)
        {
            SegmenterState s = S(p);
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                w.Write(FormatVersion);
                w.Write((int)s.Type);
                PParameters q = s.Params;
                w.Write(q.minimumSigma); w.Write(q.maximumSigma); w.Write(q.maximumTrees); w.Write(q.desiredErrorRate);
                w.Write(q.maximumTreeDepth); w.Write(q.downsampling); w.Write(q.isColor);
                w.Write(s.LowMemoryMode);
                w.Write(s.Features.Count); foreach (int f in s.Features) w.Write(f);
                w.Write(s.TotalChannels);
                w.Write(s.Classes.Count); foreach (PixelClassState c in s.Classes) w.Write(c.Name ?? "");
                w.Write(s.Model != null);
                if (s.Model != null) s.Model.Write(w);
                w.Flush();
                return ms.ToArray();
            }
        }

        public static PSegmenter* Segmenter_Deserialize(byte[] buffer)
        {
            if (buffer == null) throw new MLException("No segmenter data.");
            SegmenterState s = new SegmenterState();
            using (BinaryReader r = new BinaryReader(new MemoryStream(buffer)))
            {
                if (r.ReadInt32() != FormatVersion) throw new MLException("Unknown segmenter data version.");
                s.Type = (ClassifierType)r.ReadInt32();
                s.Params.minimumSigma = r.ReadSingle(); s.Params.maximumSigma = r.ReadSingle(); s.Params.maximumTrees = r.ReadInt32();
                s.Params.desiredErrorRate = r.ReadSingle(); s.Params.maximumTreeDepth = r.ReadInt32(); s.Params.downsampling = r.ReadInt32();
                s.Params.isColor = r.ReadInt32();
                s.LowMemoryMode = r.ReadBoolean();
                int nf = r.ReadInt32();
                for (int i = 0; i < nf; i++) s.Features.Add(r.ReadInt32());
                s.TotalChannels = r.ReadInt32();
                int nc = r.ReadInt32();
                for (int k = 0; k < nc; k++) s.Classes.Add(new PixelClassState { Name = r.ReadString(), Index = k });
                if (r.ReadBoolean()) s.Model = NearestMean.Read(r);
            }
            return NativeState.New<PSegmenter>(s);
        }

        // ---- BMP helpers ----
        /// <summary>target becomes an 8-bit image of the file's first (red) channel.</summary>
        public static void LoadSingleChannelBMP(IpImage* target, sbyte* path)
        {
            using (Bitmap bmp = new Bitmap(NativeState.Ansi(path)))
            {
                NativeState.SetBuffer(target, bmp.Width, bmp.Height, 8);
                for (int y = 0; y < bmp.Height; y++)
                    for (int x = 0; x < bmp.Width; x++) NativeState.Set8(target, x, y, bmp.GetPixel(x, y).R);
            }
        }

        /// <summary>Writes a BMP of the intensity image (stretched to 0..255) with each labelled pixel blended
        /// towards its label's colour by opacity; onlyLabel -1 shows every label.</summary>
        public static void CreateOverlayImage(IpImage* intensity, IpImage* labels, sbyte* path, float opacity, int onlyLabel)
        {
            Color[] colors = { Color.Red, Color.Lime, Color.Blue, Color.Yellow, Color.Magenta, Color.Cyan, Color.Orange, Color.Purple };
            float max = 1;
            for (int y = 0; y < intensity->height; y++)
                for (int x = 0; x < intensity->width; x++) max = Math.Max(max, NativeState.Get(intensity, x, y));
            using (Bitmap bmp = new Bitmap(intensity->width, intensity->height))
            {
                for (int y = 0; y < intensity->height; y++)
                    for (int x = 0; x < intensity->width; x++)
                    {
                        float g = 255 * NativeState.Get(intensity, x, y) / max;
                        int label = x < labels->width && y < labels->height ? (int)NativeState.Get(labels, x, y) : 0;
                        float r = g, gr = g, b = g;
                        if (label > 0 && (onlyLabel < 0 || label == onlyLabel))
                        {
                            Color c = colors[(label - 1) % colors.Length];
                            r = g + (c.R - g) * opacity; gr = g + (c.G - g) * opacity; b = g + (c.B - g) * opacity;
                        }
                        bmp.SetPixel(x, y, Color.FromArgb((int)r, (int)gr, (int)b));
                    }
                bmp.Save(NativeState.Ansi(path), System.Drawing.Imaging.ImageFormat.Bmp);
            }
        }
    }
}
