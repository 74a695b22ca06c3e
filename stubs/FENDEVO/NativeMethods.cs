// Stand-in for the native image engine's exported entry points (NativeFENDEVO_max_*) that SVImageProcessor calls.
// Each forwards to the plain C# engine in X86ImageProcessor.cs; the stand-ins among them are marked there
// (skeletons, spines, decomposition, tracing, adaptive ZOI) or here.
internal static unsafe class NativeMethods
{
    internal static void* @new(int size) => Module1.@new((ulong)size);
    internal static void delete(void* p) => Module1.delete(p);
    internal static X86ImageProcessor* CreateX86ImageProcessor(X86ImageProcessor* p) => Module1.CreateX86ImageProcessor(p);
    internal static GrayConnComponentsResult* CreateGrayConnComponentsResult(GrayConnComponentsResult* p) => p;
    internal static void ReleaseGrayConnComponentsResult(GrayConnComponentsResult* p) => Module1.ReleaseGrayConnComponentsResult(p);
    internal static int GetProcessorThreadCount(X86ImageProcessor* p) => Module1.GetProcessorThreadCount(p);

    /// <summary>The step tables are lookup tables of the native engine; the stand-in computes without them.</summary>
    internal static void NativeFENDEVO_max_CreateStepTable512(X86ImageProcessor* p) { }
    internal static void NativeFENDEVO_max_CreateStepTable1024(X86ImageProcessor* p) { }

    internal static bool NativeFENDEVO_max_transposeImage(X86ImageProcessor* p, NativeImage* a, NativeImage* o) => p->Transpose(a, o);
    internal static bool NativeFENDEVO_max_convertImageDepths(X86ImageProcessor* p, IpImage* a, int srcMin, int dstMin, int srcMax, int dstMax, IpImage* o) => p->ConvertImageDepths(a, srcMin, dstMin, srcMax, dstMax, o);
    internal static bool NativeFENDEVO_max_convertImageDepthsWithMappingType(X86ImageProcessor* p, IpImage* a, int mapping, IpImage* o) => p->ConvertImageDepths(a, mapping, o);
    internal static bool NativeFENDEVO_max_convertRgbToHsi(X86ImageProcessor* p, IpImage* r, IpImage* g, IpImage* b, IpImage* h, IpImage* s, IpImage* i) => p->ConvertRgbToHsi(r, g, b, h, s, i);
    internal static bool NativeFENDEVO_max_getRoi(X86ImageProcessor* p, IpImage* a, Roi* roi, IpImage* o, int fill, bool f) => p->GetRoi(a, roi, o, fill, f);
    internal static bool NativeFENDEVO_max_setRoi(X86ImageProcessor* p, IpImage* o, Roi* roi, int c) => p->SetRoi(o, roi, c);
    internal static bool NativeFENDEVO_max_copyRoi(X86ImageProcessor* p, IpImage* a, IpImage* o, Roi* dest) => p->CopyRoi(a, o, dest);
    internal static bool NativeFENDEVO_max_copyRoi(X86ImageProcessor* p, IpImage* a, Roi* src, IpImage* o, Roi* dest) => p->CopyRoi(a, src, o, dest);

    internal static bool NativeFENDEVO_max_ccLabel(X86ImageProcessor* p, int connect, IpImage* mask, IpImage* background, IpImage* o, GrayConnComponentsResult* r,
        int labelBpp, int maxObjects, int minSize, int maxSize, float minMean, float maxMean, float minStd, float maxStd, int minSum, int maxSum, bool limit)
        => p->CCLabelGray(connect, mask, background, o, r, labelBpp, maxObjects, minSize, maxSize, minMean, maxMean, minStd, maxStd, minSum, maxSum, limit);

    internal static bool NativeFENDEVO_max_createObjectCentroidMask(X86ImageProcessor* p, IpImage* a, IpImage* o, int v, int connect) => p->CreateObjectCentroidMask(a, o, v, connect);
    internal static bool NativeFENDEVO_max_createFieldCentroidMask(X86ImageProcessor* p, IpImage* a, IpImage* o, int v, int connect) => p->CreateFieldCentroidMask(a, o, v, connect);
    internal static bool NativeFENDEVO_max_groupObjects(X86ImageProcessor* p, IpImage* r, IpImage* m, bool zoi, IpImage* o) => p->GroupObjects(r, m, zoi, o);
    internal static bool NativeFENDEVO_max_removeOverlappedObjects(X86ImageProcessor* p, IpImage* a, IpImage* b, int c, IpImage* o) => p->RemoveOverlappedObjects(a, b, c, o);
    internal static bool NativeFENDEVO_max_removeNonOverlappedObjects(X86ImageProcessor* p, IpImage* a, IpImage* b, int c, IpImage* o) => p->RemoveNonOverlappedObj(a, b, c, o);
    internal static bool NativeFENDEVO_max_propagateZoi8Labels(X86ImageProcessor* p, IpImage* a, IpImage* o, bool bounded) => p->PropagateZoi8Labels(a, o, bounded);
    internal static bool NativeFENDEVO_max_computeZoi4(X86ImageProcessor* p, IpImage* a, IpImage* o, bool bounded) => p->ComputeZoi4(a, o, bounded, 0);
    internal static bool NativeFENDEVO_max_computeZoi8(X86ImageProcessor* p, IpImage* a, IpImage* o, bool bounded) => p->ComputeZoi8(a, o, bounded, 0);
    internal static bool NativeFENDEVO_max_computeZoiEuclidian(X86ImageProcessor* p, IpImage* a, IpImage* o, bool bounded, bool doNotLabel) => p->ComputeZoiEuclidian(a, o, bounded, doNotLabel);
    internal static bool NativeFENDEVO_max_computeZoiAdaptive(X86ImageProcessor* p, IpImage* a, IpImage* bg, IpImage* dist, IpImage* o, float minW, float maxW, float bounded, bool f1, bool f2, bool f3, void* unused)
        => p->ComputeZoiAdaptive(a, bg, dist, o, minW, maxW, bounded, f1, f2, f3, 0);
    internal static bool NativeFENDEVO_max_computeZoiAdaptive(X86ImageProcessor* p, IpImage* a, IpImage* bg, IpImage* o, float minW, float maxW, bool bounded, bool f) => p->ComputeZoiAdaptive(a, bg, o, minW, maxW, bounded, f);
    internal static bool NativeFENDEVO_max_distanceXform8(X86ImageProcessor* p, IpImage* a, IpImage* o, bool f1, bool f2) => p->DistanceXform(a, o, 8, 0);

    /// <summary>Stand-in: 3-D zones of influence are computed slice by slice (8-connected in each slice).</summary>
    internal static bool NativeFENDEVO_max_computeZoi3D8(X86ImageProcessor* p, NativeImageStack* a, NativeImageStack* o, bool bounded)
    {
        X86ImageProcessor e = default;
        return X86ImageProcessor.PerSlice(a, null, o, (x, y, z) => e.ComputeZoi8((void*)x, (void*)z, bounded, 0));
    }

    /// <summary>Stand-in: the 3-D distance transform is computed slice by slice (chessboard in each slice).</summary>
    internal static bool NativeFENDEVO_max_distanceXform3D8(X86ImageProcessor* p, NativeImageStack* a, NativeImageStack* o, bool bounded)
    {
        X86ImageProcessor e = default;
        return X86ImageProcessor.PerSlice(a, null, o, (x, y, z) => e.DistanceXform((void*)x, (void*)z, 8, 0));
    }

    internal static bool NativeFENDEVO_max_labeling3D(NativeImageStack* a, NativeImageStack* o, int type, float ryx, float rzx, ConnComponentsResult3D* r,
        bool moments, bool ellipsoid, int maxObjects, int minSize, int maxSize) => X86ImageProcessor.Label3D(a, o, type, r, maxObjects, minSize, maxSize);

    internal static bool NativeFENDEVO_max_drawPolygon(X86ImageProcessor* p, IpPolygon* poly, IpImage* o, bool fill, int value) => p->DrawPolygon(poly, o, fill, true, value);
    internal static bool NativeFENDEVO_max_rotateBack2Orthogonal(X86ImageProcessor* p, IpImage* a, IpRect rect, int xc, int yc, int w, float angle, int interp, IpImage* o) => p->RotateBack2Orthogonal(a, rect, xc, yc, w, angle, interp, o);

    /// <summary>Scales every slice by scale in x and y; the slice count stays.</summary>
    internal static bool NativeFENDEVO_max_reSample3D(X86ImageProcessor* p, NativeImageStack* a, NativeImageStack* o, int count, float scale)
    {
        X86ImageProcessor e = default;
        return X86ImageProcessor.PerSlice(a, null, o, (x, y, z) => e.Scale((void*)x, scale, scale, 1, (void*)z));
    }

    internal static bool NativeFENDEVO_max_upperThreshold(X86ImageProcessor* p, IpImage* a, int t, IpImage* o) => p->UpperThreshold(a, t, o);
    internal static bool NativeFENDEVO_max_lowerThreshold(X86ImageProcessor* p, IpImage* a, int t, IpImage* o) => p->LowerThreshold(a, t, o);
    internal static bool NativeFENDEVO_max_between(X86ImageProcessor* p, IpImage* a, int lo, int hi, IpImage* o) => p->Between(a, lo, hi, o);
    internal static bool NativeFENDEVO_max_thresholdProjection(X86ImageProcessor* p, Ip1DProjection* j, uint lo, uint hi, IpImage* o) => p->ThresholdProjection(j, lo, hi, o);
    internal static bool NativeFENDEVO_max_normalizedThresholdProjection(X86ImageProcessor* p, Ip1DProjection* j, double lo, double hi, IpImage* o) => p->NormalizedThresholdProjection(j, lo, hi, o);

    static bool Slices(NativeImageStack* a, NativeImageStack* b, NativeImageStack* o, System.Func<System.IntPtr, System.IntPtr, System.IntPtr, bool> op) => X86ImageProcessor.PerSlice(a, b, o, op);
    internal static bool NativeFENDEVO_max_equals3D(X86ImageProcessor* p, NativeImageStack* a, NativeImageStack* b, NativeImageStack* o) { X86ImageProcessor e = default; return Slices(a, b, o, (x, y, z) => e.Equals((void*)x, (void*)y, (void*)z)); }
    internal static bool NativeFENDEVO_max_equals3D(X86ImageProcessor* p, NativeImageStack* a, int c, NativeImageStack* o) { X86ImageProcessor e = default; return Slices(a, null, o, (x, y, z) => e.Equals((void*)x, c, (void*)z)); }
    internal static bool NativeFENDEVO_max_add3D1(X86ImageProcessor* p, NativeImageStack* a, ushort c, NativeImageStack* o, int scheme) { X86ImageProcessor e = default; return Slices(a, null, o, (x, y, z) => e.Add((void*)x, c, (void*)z, scheme)); }
    internal static bool NativeFENDEVO_max_add3D2(X86ImageProcessor* p, NativeImageStack* a, NativeImageStack* b, NativeImageStack* o) { X86ImageProcessor e = default; return Slices(a, b, o, (x, y, z) => e.Add((void*)x, (void*)y, (void*)z, 0)); }
    internal static bool NativeFENDEVO_max_subtract3D1(X86ImageProcessor* p, NativeImageStack* a, ushort c, NativeImageStack* o, int scheme) { X86ImageProcessor e = default; return Slices(a, null, o, (x, y, z) => e.Subtract((void*)x, c, (void*)z, scheme)); }
    internal static bool NativeFENDEVO_max_subtract3D2(X86ImageProcessor* p, NativeImageStack* a, NativeImageStack* b, NativeImageStack* o) { X86ImageProcessor e = default; return Slices(a, b, o, (x, y, z) => e.Subtract((void*)x, (void*)y, (void*)z, 0)); }
    internal static bool NativeFENDEVO_max_pixelAnd3D(X86ImageProcessor* p, NativeImageStack* a, int c, NativeImageStack* o) { X86ImageProcessor e = default; return Slices(a, null, o, (x, y, z) => e.PixelAnd((void*)x, c, (void*)z)); }
    internal static bool NativeFENDEVO_max_pixelAnd3D(X86ImageProcessor* p, NativeImageStack* a, NativeImageStack* b, NativeImageStack* o) { X86ImageProcessor e = default; return Slices(a, b, o, (x, y, z) => e.PixelAnd((void*)x, (void*)y, (void*)z)); }
    internal static bool NativeFENDEVO_max_logicalAnd3D(X86ImageProcessor* p, NativeImageStack* a, int c, NativeImageStack* o) { X86ImageProcessor e = default; return Slices(a, null, o, (x, y, z) => e.LogicalAnd((void*)x, c, (void*)z)); }
    internal static bool NativeFENDEVO_max_logicalAnd3D(X86ImageProcessor* p, NativeImageStack* a, NativeImageStack* b, NativeImageStack* o) { X86ImageProcessor e = default; return Slices(a, b, o, (x, y, z) => e.LogicalAnd((void*)x, (void*)y, (void*)z)); }

    internal static bool NativeFENDEVO_max_dilate3D(NativeImageStack* a, int kx, int ky, int kz, NativeImageStack* o) => X86ImageProcessor.Morph3D(a, kx, ky, kz, o, true);
    internal static bool NativeFENDEVO_max_erode3D(NativeImageStack* a, int kx, int ky, int kz, NativeImageStack* o) => X86ImageProcessor.Morph3D(a, kx, ky, kz, o, false);
    internal static bool NativeFENDEVO_max_open3D(NativeImageStack* a, int kx, int ky, int kz, NativeImageStack* o) => X86ImageProcessor.Morph3D(a, kx, ky, kz, o, false) && X86ImageProcessor.Morph3D(o, kx, ky, kz, o, true);
    internal static bool NativeFENDEVO_max_close3D(NativeImageStack* a, int kx, int ky, int kz, NativeImageStack* o) => X86ImageProcessor.Morph3D(a, kx, ky, kz, o, true) && X86ImageProcessor.Morph3D(o, kx, ky, kz, o, false);

    /// <summary>Dilation residue: the 3-D dilation minus the input.</summary>
    internal static bool NativeFENDEVO_max_dilateRes3D(NativeImageStack* a, NativeImageStack* o, int k)
    {
        if (!X86ImageProcessor.Morph3D(a, k, k, k, o, true)) return false;
        X86ImageProcessor e = default;
        return Slices(o, a, o, (x, y, z) => e.Subtract((void*)x, (void*)y, (void*)z, 0));
    }

    internal static bool NativeFENDEVO_max_dilateRes3D(NativeImageStack* a, NativeImageStack* o, int k, bool unused) => NativeFENDEVO_max_dilateRes3D(a, o, k);

    internal static bool NativeFENDEVO_max_histogram(X86ImageProcessor* p, IpImage* a, Roi* roi, IpImage* mask, IpHistogram* h, int min, int max, float lo, float hi, bool weighted) => p->Histogram(a, roi, mask, h, min, max, lo, hi, weighted);
    internal static bool NativeFENDEVO_max_histogram(X86ImageProcessor* p, IpImage* a, Roi* roi, IpHistogram* h, int min, int max, float lo, float hi) => p->Histogram(a, roi, h, min, max, lo, hi);
    internal static bool NativeFENDEVO_max_histogramEqualize(X86ImageProcessor* p, IpImage* a, int n, IpImage* o) => p->HistogramEqualize(a, n, o);
    internal static bool NativeFENDEVO_max_histogramEqualize(X86ImageProcessor* p, IpImage* a, IpImage* o) => p->HistogramEqualize(a, o);
    internal static bool NativeFENDEVO_max_histogramNormalization2nd(X86ImageProcessor* p, IpImage* a, IpImage* o) => p->HistogramNormalization2nd(a, o);
    internal static bool NativeFENDEVO_max_bimodalThreshold(X86ImageProcessor* p, IpImage* a, IpImage* o, void* mask, int min, int max, int f) => p->BimodalThreshold(a, o, mask, min, max, f);
    internal static bool NativeFENDEVO_max_addGaussianNoise(X86ImageProcessor* p, IpImage* a, int mean, int sd, IpImage* o) => p->AddGaussianNoise(a, mean, sd, o);

    internal static bool NativeFENDEVO_max_multiDirDecompose(X86ImageProcessor* p, IpImage* a, int n, int len, int wid, int f, IpImage* v, IpImage* h) => p->MultiDirDecompose(a, n, len, wid, v, h);
    /// <summary>Stand-in: the skeleton's pieces are split by direction (see X86ImageProcessor); the size limits are unused.</summary>
    internal static bool NativeFENDEVO_max_multiDirDecomposeSkeleton(X86ImageProcessor* p, IpImage* a, IpImage* v, IpImage* h, int n, int len, int wid, int f)
        => p->MultiDirDecomposeSkeleton(a, n, v, h);
    internal static bool NativeFENDEVO_max_Extract2Major(X86ImageProcessor* p, IpImage* h, IpImage* v, IpImage* o) => p->Extract2Major(h, v, o);
    internal static bool NativeFENDEVO_max_SoftTraceSegments(X86ImageProcessor* p, IpImage* seg, IpImage* a, IpImage* mask, IpImage* o, int i1, int i2, int i3, int i4, float f1, int i5,
        float f2, int i6, float f3, float f4, float f5, int i7, float f6, int i8, int i9, int i10) => p->SoftTraceSegments(seg, a, mask, o);
    internal static bool NativeFENDEVO_max_crossPointDetection(X86ImageProcessor* p, IpImage* mask, IpImage* trace, int k, int type, IpImage* o, int f) => p->CrossPoints(trace, o);
    internal static bool NativeFENDEVO_max_findEndPointsFromSkeleton(X86ImageProcessor* p, IpImage* s, IpImage* o) => p->FindEndPoints(s, o);
    internal static bool NativeFENDEVO_max_detectSkeleton(X86ImageProcessor* p, IpImage* a, IpImage* o, int smoothing, int n, bool f) => X86ImageProcessor.Skeleton(a, o);
    internal static bool NativeFENDEVO_max_detectSkeleton_fast(X86ImageProcessor* p, IpImage* a, IpImage* o, int smoothing, int n, bool f) => X86ImageProcessor.Skeleton(a, o);

    /// <summary>Stand-in: the voxels above threshold are kept and the 3-D skeleton is taken slice by slice.</summary>
    internal static bool NativeFENDEVO_max_detect3DSkeleton(NativeImageStack* a, NativeImageStack* o, int threshold) { X86ImageProcessor e = default; return Slices(a, null, o, (x, y, z) => e.GreaterThan((void*)x, threshold, (void*)z) && X86ImageProcessor.Skeleton((void*)z, (void*)z)); }
    /// <summary>Stand-in: the longest 3-D skeleton is the largest 26-connected part of the slice-wise skeleton.</summary>
    internal static bool NativeFENDEVO_max_detectLongest3DSkeleton(NativeImageStack* a, NativeImageStack* o, int threshold)
    {
        if (!NativeFENDEVO_max_detect3DSkeleton(a, o, threshold) || !X86ImageProcessor.Label3D(o, o, 26, null, -1, -1, -1)) return false;
        int[] v = X86ImageProcessor.ReadStack(o, out int w, out int h, out int d);
        var n = new System.Collections.Generic.Dictionary<int, int>(); int best = 0, bestN = 0;
        foreach (int l in v) if (l != 0) { n[l] = n.TryGetValue(l, out int c) ? c + 1 : 1; if (n[l] > bestN) { bestN = n[l]; best = l; } }
        return X86ImageProcessor.WriteStack(o, w, h, d, 1, i => v[i] == best && best != 0 ? 1 : 0);
    }

    internal static bool NativeFENDEVO_max_detectIntrinsicStructure(X86ImageProcessor* p, IpImage* a, IpImage* o, int t, float f) => p->DetectIntrinsicStructure(a, o, t, f);
}
