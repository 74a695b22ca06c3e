// Stand-in for the native structs of the classifier tools behind DRAREMEX (ClassifierTool and PixelClassifier,
// the native side of this C++/CLI wrapper). Parameters are plain unmanaged layouts; every other native object is
// a block of unmanaged memory whose first field holds a GCHandle to its managed state (NativeState).
// IpImage is this assembly's view of FENDEVO's native image: width, height, precision, row stride, pixel data.
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct IpImage
{
    public int width, height, precision, stride;
    public byte* data;
}

namespace DRAREMEX.ClassifierTool
{
    public enum ClassifierType { RandomForest = 0, SVM = 1, SoftMaxMinimalOrthantBoosting = 2 }

    [StructLayout(LayoutKind.Sequential)]
    public struct Parameters { public int maximumTrees, maximumTreeDepth; public float desiredErrorRate; }

    public struct Class { internal IntPtr state; }
    public struct Data { internal IntPtr state; }
    public struct Classifier { internal IntPtr state; }
}

namespace DRAREMEX.PixelClassifier
{
    /// <summary>MinimumSigma must stay the first field: the wrapper reads it through a float pointer.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Parameters
    {
        public float minimumSigma, maximumSigma;
        public int maximumTrees;
        public float desiredErrorRate;
        public int maximumTreeDepth, downsampling, isColor;
    }

    public struct Class { internal IntPtr state; }
    public struct Region { internal IntPtr state; }
    public struct Segmenter { internal IntPtr state; }
}

namespace DRAREMEX
{
    /// <summary>Allocation of native objects that carry a handle to their managed state.</summary>
    internal static unsafe class NativeState
    {
        public static T* New<T>(object state) where T : unmanaged
        {
            T* p = (T*)Marshal.AllocHGlobal(sizeof(T));
            *(IntPtr*)p = GCHandle.ToIntPtr(GCHandle.Alloc(state));
            return p;
        }

        public static S Get<S>(void* p) where S : class => (S)GCHandle.FromIntPtr(*(IntPtr*)p).Target;

        /// <summary>Native clean-up: drops the handle; the memory itself goes with delete.</summary>
        public static void Release(void* p)
        {
            IntPtr h = *(IntPtr*)p;
            if (h != IntPtr.Zero) GCHandle.FromIntPtr(h).Free();
            *(IntPtr*)p = IntPtr.Zero;
        }

        public static T* Alloc<T>() where T : unmanaged
        {
            T* p = (T*)Marshal.AllocHGlobal(sizeof(T));
            *p = default(T);
            return p;
        }

        public static void delete(void* p) { if (p != null) Marshal.FreeHGlobal((IntPtr)p); }

        // ---- FENDEVO image pixels (same layout and allocator as FENDEVO's engine stand-in) ----
        static int Bpp(int precision) => precision <= 8 ? 1 : precision <= 16 ? 2 : 4;

        public static float Get(IpImage* m, int x, int y)
        {
            byte* r = m->data + (long)y * m->stride;
            switch (Bpp(m->precision)) { case 1: return r[x]; case 2: return ((ushort*)r)[x]; default: return ((int*)r)[x]; }
        }

        /// <summary>Replaces the pixels of image by a zeroed width x height buffer of the given precision.</summary>
        public static void SetBuffer(IpImage* m, int width, int height, int precision)
        {
            if (m->data != null) Marshal.FreeHGlobal((IntPtr)m->data);
            m->width = width; m->height = height; m->precision = precision; m->stride = width * Bpp(precision);
            long size = (long)m->stride * height;
            m->data = size > 0 ? (byte*)Marshal.AllocHGlobal((IntPtr)size) : null;
            for (long i = 0; i < size; i++) m->data[i] = 0;
        }

        public static void Set8(IpImage* m, int x, int y, int v) => m->data[(long)y * m->stride + x] = (byte)(v < 0 ? 0 : v > 255 ? 255 : v);

        public static string Ansi(sbyte* s) => s == null ? null : new string(s);
    }

    /// <summary>
    /// Stand-in for the learners of the classifier tools (random forest, SVM, boosting): nearest class mean on
    /// features scaled by their standard deviation over all training samples. Parameters such as tree count and
    /// depth are kept but do not change this result.
    /// </summary>
    internal sealed class NearestMean
    {
        public float[][] Means = new float[0][];
        public float[] Scale = new float[0];

        public void Train(System.Collections.Generic.IList<System.Collections.Generic.List<float[]>> perClass)
        {
            int nf = -1, n = 0;
            foreach (var c in perClass) foreach (var s in c) { nf = s.Length; n++; }
            if (n == 0) throw new MachineLearningWrapper.MLException("No training samples.");
            double[] sum = new double[nf], sq = new double[nf];
            Means = new float[perClass.Count][];
            for (int k = 0; k < perClass.Count; k++)
            {
                if (perClass[k].Count == 0) continue;
                double[] m = new double[nf];
                foreach (float[] s in perClass[k])
                    for (int f = 0; f < nf; f++) { m[f] += s[f]; sum[f] += s[f]; sq[f] += (double)s[f] * s[f]; }
                Means[k] = new float[nf];
                for (int f = 0; f < nf; f++) Means[k][f] = (float)(m[f] / perClass[k].Count);
            }
            Scale = new float[nf];
            for (int f = 0; f < nf; f++)
            {
                double var = sq[f] / n - (sum[f] / n) * (sum[f] / n);
                Scale[f] = var > 1e-12 ? (float)(1 / Math.Sqrt(var)) : 1f;
            }
        }

        /// <summary>Squared scaled distance of x to each class mean (infinite for a class without samples).</summary>
        public double[] Distances(float[] x)
        {
            double[] d = new double[Means.Length];
            for (int k = 0; k < Means.Length; k++)
            {
                if (Means[k] == null) { d[k] = double.PositiveInfinity; continue; }
                double s = 0;
                for (int f = 0; f < Scale.Length && f < x.Length; f++) { double v = (x[f] - Means[k][f]) * Scale[f]; s += v * v; }
                d[k] = s;
            }
            return d;
        }

        public int Classify(float[] x)
        {
            double[] d = Distances(x);
            int best = -1;
            for (int k = 0; k < d.Length; k++) if (best < 0 || d[k] < d[best]) best = k;
            return best;
        }

        public void Write(System.IO.BinaryWriter w)
        {
            w.Write(Scale.Length); foreach (float v in Scale) w.Write(v);
            w.Write(Means.Length);
            foreach (float[] m in Means) { w.Write(m != null); if (m != null) foreach (float v in m) w.Write(v); }
        }

        public static NearestMean Read(System.IO.BinaryReader r)
        {
            NearestMean nm = new NearestMean();
            nm.Scale = new float[r.ReadInt32()];
            for (int f = 0; f < nm.Scale.Length; f++) nm.Scale[f] = r.ReadSingle();
            nm.Means = new float[r.ReadInt32()][];
            for (int k = 0; k < nm.Means.Length; k++)
            {
                if (!r.ReadBoolean()) continue;
                nm.Means[k] = new float[nm.Scale.Length];
                for (int f = 0; f < nm.Scale.Length; f++) nm.Means[k][f] = r.ReadSingle();
            }
            return nm;
        }
    }
}
