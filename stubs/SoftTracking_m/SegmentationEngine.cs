// Stand-in for the native segmentation, z-correction, dendrite and deconvolution entries of the
// engine behind SoftTracking_m. FENDEVO's image stacks hand their native NativeImageStack through
// Native; these read and write it directly (pixel access is real). The algorithms are plain
// stand-ins, each described where it is written: dendrite detection thresholds the median image
// against the threshold image, trace smoothing keeps the trace, z-correction levels each slice's
// foreground mean to the first slice's, the PSF is a Gaussian from the optics, deconvolution
// returns its input.
using System;

internal static unsafe partial class Module1
{
    /// <summary>Engine instances the wrappers pass as first argument (the stand-in keeps no state in them).</summary>
    internal static readonly void* AlgNeuronEngine = Allocate(16);
    internal static readonly void* AlgSegmentationEngine = Allocate(16);

    // ---- pixel access on FENDEVO's native stacks ----
    internal static NativeImageStack* Stack(DataBlock* block) => (NativeImageStack*)block;
    internal static int Planes(DataBlock* block) => block == null ? 0 : Stack(block)->count;
    internal static NativeImage* Plane(DataBlock* block, int z) => Stack(block)->images[z];

    internal static int GetValue(NativeImage* m, int x, int y)
    {
        byte* r = m->data + (long)y * m->stride;
        if (m->precision <= 8) return r[x];
        if (m->precision <= 16) return ((ushort*)r)[x];
        return ((int*)r)[x];
    }

    internal static void SetValue(NativeImage* m, int x, int y, long v)
    {
        long max = m->precision >= 32 ? int.MaxValue : (1L << m->precision) - 1;
        v = Math.Max(0, Math.Min(max, v));
        byte* r = m->data + (long)y * m->stride;
        if (m->precision <= 8) r[x] = (byte)v;
        else if (m->precision <= 16) ((ushort*)r)[x] = (ushort)v;
        else ((int*)r)[x] = (int)v;
    }

    private static void CheckSameSize(DataBlock* a, DataBlock* b)
    {
        if (a == null || b == null) throw new ArgumentNullException("stack");
        if (Planes(a) != Planes(b)) throw new ArgumentException("The stacks differ in plane count.");
        for (int z = 0; z < Planes(a); z++)
        {
            if (Plane(a, z)->width != Plane(b, z)->width || Plane(a, z)->height != Plane(b, z)->height)
                throw new ArgumentException("The stacks differ in plane size.");
        }
    }

    private static void CopyPlanes(DataBlock* from, DataBlock* to)
    {
        CheckSameSize(from, to);
        for (int z = 0; z < Planes(from); z++)
        {
            NativeImage* a = Plane(from, z), o = Plane(to, z);
            for (int y = 0; y < a->height; y++)
                for (int x = 0; x < a->width; x++)
                    SetValue(o, x, y, GetValue(a, x, y));
        }
    }

    /// <summary>Stand-in dendrite detection: a voxel is dendrite (max value) where the median image exceeds the threshold image.</summary>
    internal static void ApplyDendriteDetection3D(void* engine, DataBlock* median, DataBlock* threshold, DataBlock* output)
    {
        CheckSameSize(median, threshold);
        CheckSameSize(median, output);
        for (int z = 0; z < Planes(median); z++)
        {
            NativeImage* m = Plane(median, z), t = Plane(threshold, z), o = Plane(output, z);
            for (int y = 0; y < m->height; y++)
                for (int x = 0; x < m->width; x++)
                    SetValue(o, x, y, GetValue(m, x, y) > GetValue(t, x, y) ? long.MaxValue : 0);
        }
    }

    /// <summary>Stand-in trace smoothing: the trace is written to the output unchanged.</summary>
    internal static void SmoothTrace(void* engine, DataBlock* skeleton, DataBlock* output, float alpha, float beta, float tolerance, int zFactor)
    {
        CopyPlanes(skeleton, output);
    }

    /// <summary>
    /// Stand-in z-correction preprocessing: the confidence image is the input, and the background
    /// mask marks voxels below the background intensity threshold.
    /// </summary>
    internal static bool ZCorrectionPreprocessing(void* engine, DataBlock* input, int backgroundRemovalFactor, int noiseFilterSize, int backgroundIntensityThreshold,
        int backgroundMaskEdgeSmoothingFactor, DataBlock* confidence, DataBlock* backgroundMasks)
    {
        CopyPlanes(input, confidence);
        CheckSameSize(input, backgroundMasks);
        for (int z = 0; z < Planes(input); z++)
        {
            NativeImage* a = Plane(input, z), b = Plane(backgroundMasks, z);
            for (int y = 0; y < a->height; y++)
                for (int x = 0; x < a->width; x++)
                    SetValue(b, x, y, GetValue(a, x, y) < backgroundIntensityThreshold ? long.MaxValue : 0);
        }
        return true;
    }

    /// <summary>
    /// Stand-in z-correction: every slice is scaled so that the mean of its foreground (voxels not
    /// in the background mask) equals that of the first slice; the masks are passed through.
    /// </summary>
    internal static bool ZCorrection(void* engine, DataBlock* input, DataBlock* confidence, DataBlock* backgroundMasks, DataBlock* corrected, DataBlock* correctedMasks)
    {
        CheckSameSize(input, backgroundMasks);
        CheckSameSize(input, corrected);
        CopyPlanes(backgroundMasks, correctedMasks);
        double reference = -1;
        for (int z = 0; z < Planes(input); z++)
        {
            NativeImage* a = Plane(input, z), b = Plane(backgroundMasks, z), o = Plane(corrected, z);
            double sum = 0;
            int n = 0;
            for (int y = 0; y < a->height; y++)
                for (int x = 0; x < a->width; x++)
                    if (GetValue(b, x, y) == 0) { sum += GetValue(a, x, y); n++; }
            double mean = n > 0 ? sum / n : 0;
            if (reference < 0) reference = mean;
            double gain = mean > 0 ? reference / mean : 1.0;
            for (int y = 0; y < a->height; y++)
                for (int x = 0; x < a->width; x++)
                    SetValue(o, x, y, (long)Math.Round(GetValue(a, x, y) * gain));
        }
        return true;
    }

    // ---- deconvolution ----
    /// <summary>
    /// Stand-in PSF: a 3-D Gaussian centred in the stack, lateral sigma 0.21 lambda / NA and axial
    /// sigma 0.66 lambda n / NA^2 (in pixels and slices), peak at the stack's maximum value.
    /// </summary>
    internal static void GenerateGaussianPsf(double na, double lambda, double n, double pixelSize, double axialResolution, FENDEVO.SVRowWiseImageStack output)
    {
        if (na <= 0 || lambda <= 0 || pixelSize <= 0 || axialResolution <= 0) throw new ArgumentException("The optics must be positive.");
        double sxy = 0.21 * lambda / na / pixelSize;
        double sz = 0.66 * lambda * n / (na * na) / axialResolution;
        int planes = output.NumImages;
        for (int z = 0; z < planes; z++)
        {
            using (FENDEVO.SVRowWiseImage plane = output.GetRowWiseImage(z))
            {
                long max = plane.Precision >= 32 ? int.MaxValue : (1L << plane.Precision) - 1;
                double cx = (plane.Width - 1) / 2.0, cy = (plane.Height - 1) / 2.0, cz = (planes - 1) / 2.0;
                for (int y = 0; y < plane.Height; y++)
                    for (int x = 0; x < plane.Width; x++)
                    {
                        double e = (x - cx) * (x - cx) / (2 * sxy * sxy) + (y - cy) * (y - cy) / (2 * sxy * sxy) + (z - cz) * (z - cz) / (2 * sz * sz);
                        plane.SetPixel(x, y, (int)Math.Round(max * Math.Exp(-e)));
                    }
                output.SetRowWiseImage(plane, z);
            }
        }
    }

    internal static void CopyStack(FENDEVO.SVRowWiseImageStack from, FENDEVO.SVRowWiseImageStack to)
    {
        if (from.NumImages != to.NumImages) throw new ArgumentException("The stacks differ in plane count.");
        for (int z = 0; z < from.NumImages; z++)
        {
            using (FENDEVO.SVRowWiseImage plane = from.GetRowWiseImage(z))
            {
                to.SetRowWiseImage(plane, z);
            }
        }
    }
}

internal static unsafe partial class Module1
{
    /// <summary>The voxels of a native stack that pass the test, as [x, y, z].</summary>
    internal static bool[,,] ReadMask(DataBlock* block, Func<int, bool> test)
    {
        if (block == null || Planes(block) == 0) throw new ArgumentException("The stack holds no planes.");
        NativeImage* first = Plane(block, 0);
        bool[,,] mask = new bool[first->width, first->height, Planes(block)];
        for (int z = 0; z < Planes(block); z++)
        {
            NativeImage* m = Plane(block, z);
            for (int y = 0; y < m->height; y++)
                for (int x = 0; x < m->width; x++)
                    mask[x, y, z] = test(GetValue(m, x, y));
        }
        return mask;
    }

    internal static void WriteMask(DataBlock* block, bool[,,] mask)
    {
        for (int z = 0; z < Planes(block); z++)
        {
            NativeImage* m = Plane(block, z);
            for (int y = 0; y < m->height; y++)
                for (int x = 0; x < m->width; x++)
                    SetValue(m, x, y, mask[x, y, z] ? long.MaxValue : 0);
        }
    }

    /// <summary>
    /// Stand-in dendrite body segmentation: voxels of the input above zero within maxRadius
    /// (chessboard, in the slice) of a skeleton voxel.
    /// </summary>
    internal static void SegmentDendriteBody(DataBlock* input, DataBlock* skeleton, DataBlock* output, int maxRadius)
    {
        CheckSameSize(input, skeleton);
        CheckSameSize(input, output);
        bool[,,] skel = ReadMask(skeleton, v => v > 0);
        bool[,,] fore = ReadMask(input, v => v > 0);
        int w = skel.GetLength(0), h = skel.GetLength(1), d = skel.GetLength(2);
        bool[,,] body = new bool[w, h, d];
        for (int z = 0; z < d; z++)
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    if (!skel[x, y, z]) continue;
                    for (int v = Math.Max(0, y - maxRadius); v <= Math.Min(h - 1, y + maxRadius); v++)
                        for (int u = Math.Max(0, x - maxRadius); u <= Math.Min(w - 1, x + maxRadius); u++)
                            if (fore[u, v, z]) body[u, v, z] = true;
                }
        WriteMask(output, body);
    }

    /// <summary>Thins every slice of the mask (see NeuronEngine.cs).</summary>
    internal static bool[,,] ThinSlices(bool[,,] mask)
    {
        int w = mask.GetLength(0), h = mask.GetLength(1), d = mask.GetLength(2);
        bool[,,] skel = new bool[w, h, d];
        for (int z = 0; z < d; z++)
        {
            bool[,] slice = new bool[w, h];
            for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) slice[x, y] = mask[x, y, z];
            Thin(slice);
            for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) skel[x, y, z] = slice[x, y];
        }
        return skel;
    }
}

internal static unsafe partial class Module1
{
    /// <summary>Stand-in 3-D cell preprocessing: the confidence image is the input; the mask marks voxels at or above the threshold.</summary>
    internal static bool Mt3dPreProcessing(DataBlock* input, int intensityThreshold, DataBlock* confidence, DataBlock* mask)
    {
        CopyPlanes(input, confidence);
        CheckSameSize(input, mask);
        WriteMask(mask, ReadMask(input, v => v >= intensityThreshold));
        return true;
    }
}
