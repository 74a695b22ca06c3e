// Stand-in for the native image engine's lifecycle and accessor functions that FENDEVO's wrapper classes call
// (the C++/CLI Module1 of the native side). Plain C# on unmanaged memory: allocation, copy, pixel access, stacks,
// projections, histograms results, ROIs, polygons, lines. Saving writes a plain PGM (P5) file.
using System;
using System.IO;
using System.Runtime.InteropServices;
using Point = FENDEVO.Native.Point;
using Line = FENDEVO.Native.Line;

internal static unsafe partial class Module1
{
    // ---- memory ----
    internal static void* @new(ulong size)
    {
        IntPtr p = Marshal.AllocHGlobal((IntPtr)(long)size);
        byte* b = (byte*)p;
        // Every byte of the block is zeroed here, so all allocations, and all structs made by
        // Create, start cleared. Plain C++ operator new leaves raw storage uninitialised.
        for (ulong i = 0; i < size; i++) b[i] = 0;
        return (void*)p;
    }

    internal static void delete(void* p)
    {
        if (p != null) Marshal.FreeHGlobal((IntPtr)p);
    }

    internal static T* Create<T>() where T : unmanaged => (T*)@new((ulong)sizeof(T));

    // ---- images ----
    internal static NativeImage* Img(void* p) => (NativeImage*)p;

    internal static int Bpp(int precision) => precision <= 8 ? 1 : precision <= 16 ? 2 : 4;

    internal static long MaxValue(int precision) => precision >= 32 ? int.MaxValue : precision <= 0 ? 0 : (1L << precision) - 1;

    /// <summary>(Re)initialises the image header in place and allocates zeroed pixels.</summary>
    internal static bool SetBuffer(void* image, int width, int height, int precision)
    {
        NativeImage* m = Img(image);
        if (m == null || width < 0 || height < 0 || precision <= 0 || precision > 32) return false;
        FreePixels(m);
        m->width = width; m->height = height; m->precision = precision; m->stride = width * Bpp(precision);
        if (width * height > 0) m->data = (byte*)@new((ulong)((long)m->stride * height));
        return true;
    }

    internal static void FreePixels(NativeImage* m)
    {
        if (m == null) return;
        delete(m->data);
        m->data = null; m->width = 0; m->height = 0; m->stride = 0;
    }

    internal static bool IsAllocated(void* image) => image != null && Img(image)->data != null;

    internal static int Get(NativeImage* m, int x, int y)
    {
        byte* r = m->data + (long)y * m->stride;
        switch (Bpp(m->precision)) {
            case 1: return r[x];
            case 2: return ((ushort*)r)[x];
            default: return ((int*)r)[x];
        }
    }

    internal static void Set(NativeImage* m, int x, int y, long v)
    {
        long max = MaxValue(m->precision);
        int c = (int)(v < 0 ? 0 : v > max ? max : v);
        byte* r = m->data + (long)y * m->stride;
        switch (Bpp(m->precision)) {
            case 1: r[x] = (byte)c; break;
            case 2: ((ushort*)r)[x] = (ushort)c; break;
            default: ((int*)r)[x] = c; break;
        }
    }

    internal static IpImage* InitImage(IpImage* self, int width, int height, int precision)
    {
        if (!SetBuffer(self, width, height, precision)) throw new NullReferenceException();
        return self;
    }

    /// <summary>Copy-constructs self from source (pixels are copied).</summary>
    internal static IpImage* InitImage(IpImage* self, IpImage* source)
    {
        CopyImage(self, source);
        return self;
    }

    internal static IpImage* InitImage(IpImage* self, IpRowWiseImage* source)
    {
        CopyImage(self, source);
        return self;
    }

    internal static bool CopyImage(void* dst, void* src)
    {
        NativeImage* s = Img(src), d = Img(dst);
        if (s == null || d == null) return false;
        if (s == d) return true;
        if (!SetBuffer(d, s->width, s->height, s->precision)) return false;
        Buffer.MemoryCopy(s->data, d->data, (long)d->stride * d->height, (long)s->stride * s->height);
        return true;
    }

    internal static IpRowWiseImage* InitRowWiseImage(IpRowWiseImage* self, int width, int height, int precision)
    {
        if (!SetBuffer(self, width, height, precision)) throw new NullReferenceException();
        return self;
    }

    internal static IpRowWiseImage* CreateRowWiseImage(IpRowWiseImage* self) => self;
    internal static IpImage* CreateImage(IpImage* self) => self;

    internal static void SetRowWiseImageBuffer(IpRowWiseImage* self, int width, int height, int precision) => SetBuffer(self, width, height, precision);

    /// <summary>Sets every pixel to value.</summary>
    internal static void SetRowWiseImageSingleRow(IpRowWiseImage* self, uint value) => Fill(self, (int)value);

    internal static void Fill(void* image, int value)
    {
        NativeImage* m = Img(image);
        if (!IsAllocated(m)) return;
        for (int y = 0; y < m->height; y++)
            for (int x = 0; x < m->width; x++) Set(m, x, y, value);
    }

    internal static void CopyRowWiseImage(IpRowWiseImage* dst, IpRowWiseImage* src) => CopyImage(dst, src);
    internal static void AddImages(IpImage* dst, IpImage* src) => CopyImage(dst, src);
    internal static void ResetRowWiseImage(IpRowWiseImage* self) => FreePixels(Img(self));
    internal static void UninitializeRowWiseImage(IpRowWiseImage* self) => FreePixels(Img(self));
    internal static void ReleaseRowWiseImage(IpRowWiseImage* self) => FreePixels(Img(self));
    internal static void ReleaseImage(IpImage* self) => FreePixels(Img(self));
    internal static void IsImageValid(IpImage* self) { }

    internal static int GetImageWidth(void* image) => Img(image)->width;
    internal static int GetImageHeight(void* image) => Img(image)->height;
    internal static int GetImagePrecision(void* image) => Img(image)->precision;
    internal static int GetImageStride(void* image) => Img(image)->stride;

    internal static int GetImagePixelValue(IpImage* image, int row, int col) => Get(Img(image), col, row);
    internal static void SetImagePixelValue(IpImage* image, int row, int col, int value) => Set(Img(image), col, row, value);
    internal static int GetRowWisePixel(IpRowWiseImage* image, int row, int col) => Get(Img(image), col, row);
    internal static void FillRowWiseImage(IpRowWiseImage* image, int row, int col, int value) => Set(Img(image), col, row, value);

    internal static byte* GetImageData(IpImage* image) => Img(image)->data;
    internal static byte* GetRowData(void* image, int row) => Img(image)->data + (long)row * Img(image)->stride;

    /// <summary>Number of non-zero pixels (SVImage.GetCount).</summary>
    internal static int GetImageBitDepth(IpImage* image)
    {
        NativeImage* m = Img(image);
        int n = 0;
        for (int y = 0; y < m->height; y++)
            for (int x = 0; x < m->width; x++) if (Get(m, x, y) != 0) n++;
        return n;
    }

    /// <summary>Sum of the pixel values (SVImage.GetSum).</summary>
    internal static long GetImageDataSize(IpImage* image)
    {
        NativeImage* m = Img(image);
        long n = 0;
        for (int y = 0; y < m->height; y++)
            for (int x = 0; x < m->width; x++) n += Get(m, x, y);
        return n;
    }

    internal static long GetRowWiseImageCost(RawRowWiseImage* image) => (long)Img(image)->stride * Img(image)->height;

    internal static bool WriteData(void* image, void* source, int width, int height, int bytesPerPixel)
    {
        NativeImage* m = Img(image);
        if (!IsAllocated(m) || width != m->width || height != m->height || bytesPerPixel != Bpp(m->precision)) return false;
        Buffer.MemoryCopy(source, m->data, (long)m->stride * m->height, (long)width * height * bytesPerPixel);
        return true;
    }

    internal static bool WriteImageData(IpImage* image, uint* data, int width, int height) => WriteData(image, data, width, height, 4);
    internal static bool WriteImageData(IpImage* image, ushort* data, int width, int height) => WriteData(image, data, width, height, 2);
    internal static bool WriteImageData(IpImage* image, byte* data, int width, int height, int precision) => WriteData(image, data, width, height, Bpp(precision));
    internal static bool WriteRowWiseImageData(IpRowWiseImage* image, uint* data, int width, int height) => WriteData(image, data, width, height, 4);
    internal static bool WriteRowWiseImageData(IpRowWiseImage* image, ushort* data, int width, int height) => WriteData(image, data, width, height, 2);
    internal static bool WriteRowWiseImageData(IpRowWiseImage* image, byte* data, int width, int height) => WriteData(image, data, width, height, Bpp(Img(image)->precision));

    /// <summary>Writes the image as a binary PGM (8 or 16 bits; wider values are clipped to 16 bits).</summary>
    internal static bool SaveImage(IpImage* image, sbyte* path) => SavePgm(new string(path), &image, 1);
    internal static bool SaveRowWiseImage(IpRowWiseImage* image, sbyte* path) => SaveImage((IpImage*)image, path);
    internal static bool SaveStack(NativeImageStack* stack, sbyte* path) => stack != null && SavePgm(new string(path), (IpImage**)stack->images, stack->count);

    private static bool SavePgm(string path, IpImage** images, int count)
    {
        try {
            using (var w = new BinaryWriter(File.Create(path))) {
                for (int i = 0; i < count; i++) {
                    NativeImage* m = Img(images[i]);
                    if (!IsAllocated(m)) return false;
                    bool wide = m->precision > 8;
                    w.Write(System.Text.Encoding.ASCII.GetBytes($"P5\n{m->width} {m->height}\n{(wide ? 65535 : 255)}\n"));
                    for (int y = 0; y < m->height; y++)
                        for (int x = 0; x < m->width; x++) {
                            int v = Get(m, x, y);
                            if (wide) { v = Math.Min(v, 65535); w.Write((byte)(v >> 8)); }
                            w.Write((byte)v);
                        }
                }
            }
            return true;
        }
        catch (IOException) { return false; }
        catch (UnauthorizedAccessException) { return false; }
    }

    // ---- stacks (NativeImageStack and RawRowWiseImageStack share one layout) ----
    private static NativeImageStack* S(void* p) => (NativeImageStack*)p;

    internal static bool AllocateStack(void* stack, int numImages)
    {
        NativeImageStack* s = S(stack);
        if (s == null || numImages < 0 || s->count > 0) return false;
        s->images = (NativeImage**)@new((ulong)(sizeof(void*) * Math.Max(1, numImages)));
        for (int i = 0; i < numImages; i++) s->images[i] = Create<NativeImage>();
        s->count = numImages;
        return true;
    }

    internal static bool AllocateStack(void* stack, int width, int height, int depth, int numImages)
    {
        if (stack == null || width <= 0 || height <= 0) return false;
        ClearStack(stack);
        if (!AllocateStack(stack, numImages)) return false;
        for (int i = 0; i < numImages; i++)
            if (!SetBuffer(S(stack)->images[i], width, height, depth)) return false;
        return true;
    }

    internal static bool ClearStack(void* stack)
    {
        NativeImageStack* s = S(stack);
        if (s == null) return false;
        for (int i = 0; i < s->count; i++) { FreePixels(s->images[i]); delete(s->images[i]); }
        delete(s->images);
        s->images = null; s->count = 0;
        return true;
    }

    internal static bool StackHasImages(NativeImageStack* stack) => stack->count > 0;
    internal static int GetStackCount(void* stack) => S(stack)->count;
    internal static IpImage* GetStackImage(NativeImageStack* stack, int index) => (IpImage*)StackImage(stack, index);
    internal static IpRowWiseImage* GetRowWiseStackImage(RawRowWiseImageStack* stack, int index) => (IpRowWiseImage*)StackImage(stack, index);

    internal static NativeImage* StackImage(void* stack, int index)
    {
        NativeImageStack* s = S(stack);
        if (index < 0 || index >= s->count) throw new ArgumentOutOfRangeException(nameof(index));
        return s->images[index];
    }

    internal static int GetStackDepth(NativeImageStack* stack, int index) => StackImage(stack, index)->precision;
    internal static int GetStackWidth(NativeImageStack* stack, int index) => StackImage(stack, index)->width;
    internal static int GetStackHeight(NativeImageStack* stack, int index) => StackImage(stack, index)->height;
    internal static int GetRowWiseStackDepth(RawRowWiseImageStack* stack, int index) => StackImage(stack, index)->precision;
    internal static int GetRowWiseStackWidth(RawRowWiseImageStack* stack, int index) => StackImage(stack, index)->width;
    internal static int GetRowWiseStackHeight(RawRowWiseImageStack* stack, int index) => StackImage(stack, index)->height;
    internal static bool AllocateRowWiseStack(RawRowWiseImageStack* stack, int width, int height, int depth, int numImages) => AllocateStack(stack, width, height, depth, numImages);
    internal static bool AllocateRowWiseStack(RawRowWiseImageStack* stack, int numImages) => AllocateStack(stack, numImages);
    internal static bool AllocateStack(NativeImageStack* stack, int width, int height, int depth, int numImages) => AllocateStack((void*)stack, width, height, depth, numImages);
    internal static bool AllocateStack(NativeImageStack* stack, int numImages) => AllocateStack((void*)stack, numImages);
    internal static bool ClearStack(NativeImageStack* stack) => ClearStack((void*)stack);

    /// <summary>Whether the row-wise stack holds images (SVRowWiseImageStack.IsAllocated).</summary>
    internal static bool IsGzEmpty(RawRowWiseImageStack* stack) => stack->count > 0;

    /// <summary>Releases the row-wise stack's images (SVRowWiseImageStack.Deallocate).</summary>
    internal static bool IsGzNonEmpty(RawRowWiseImageStack* stack) => ClearStack(stack);

    /// <summary>Sets every pixel of every image to value (SVRowWiseImageStack.Clear).</summary>
    internal static void IsGzValid(RawRowWiseImageStack* stack, int value)
    {
        for (int i = 0; i < stack->count; i++) Fill(stack->images[i], value);
    }

    // ---- projections ----
    /// <summary>Sums pixels along rows (axis 0: one value per row) or columns (axis 1: one per column).</summary>
    internal static bool ComputeImageProjection(NativeImage* image, int axis, Ip1DProjection* proj, bool unused)
    {
        if (!IsAllocated(image) || proj == null) return false;
        int n = axis == 0 ? image->height : image->width;
        delete(proj->values);
        proj->values = (double*)@new((ulong)(sizeof(double) * Math.Max(1, n)));
        proj->type = axis; proj->length = n;
        for (int y = 0; y < image->height; y++)
            for (int x = 0; x < image->width; x++) proj->values[axis == 0 ? y : x] += Get(image, x, y);
        return true;
    }

    internal static bool ComputeRowWiseProjection(RawRowWiseImage* image, int axis, Ip1DProjection* proj, bool unused) => ComputeImageProjection(Img(image), axis, proj, unused);

    /// <summary>Projects a stack along z: 0 min, 1 max, 2 median, 3 mean, 4 mask (any non-zero).</summary>
    internal static bool Compute3DProjection(RawRowWiseImageStack* stack, IpRowWiseImage* output, int function)
    {
        NativeImageStack* s = S(stack);
        if (s == null || s->count == 0 || output == null) return false;
        NativeImage* f = s->images[0];
        NativeImage* o = Img(output);
        if (!IsAllocated(o) || o->width != f->width || o->height != f->height)
            if (!SetBuffer(o, f->width, f->height, function == 4 ? 1 : f->precision)) return false;
        int[] v = new int[s->count];
        for (int y = 0; y < f->height; y++)
            for (int x = 0; x < f->width; x++) {
                long sum = 0;
                for (int i = 0; i < s->count; i++) { v[i] = Get(s->images[i], x, y); sum += v[i]; }
                Array.Sort(v);
                long r = function == 0 ? v[0] : function == 1 ? v[v.Length - 1] : function == 2 ? v[v.Length / 2]
                    : function == 3 ? sum / v.Length : (v[v.Length - 1] != 0 ? MaxValue(o->precision) : 0);
                Set(o, x, y, r);
            }
        return true;
    }

    // ---- labelling results ----
    internal static GrayConnComponentsResult* CreateGrayConnComponentsResult(GrayConnComponentsResult* self) => self;

    internal static void ReleaseConnComponentsResult(ConnComponentsResult* self) { delete(self->items); self->items = null; self->numCC = 0; }
    internal static void ReleaseGrayConnComponentsResult(GrayConnComponentsResult* self) => ReleaseConnComponentsResult((ConnComponentsResult*)self);

    internal static bool AllocateConnComponents3D(void* self, int count) => AllocateConnComponents3D(self, count, count);

    internal static bool AllocateConnComponents3D(void* self, int count, int actualCount)
    {
        ConnComponentsResult3D* c = (ConnComponentsResult3D*)self;
        if (c == null || count < 0 || actualCount > count) return false;
        delete(c->items);
        c->items = (ConnComponent3D*)@new((ulong)(sizeof(ConnComponent3D) * Math.Max(1, count)));
        c->capacity = count; c->numCC = actualCount;
        return true;
    }

    internal static bool DeallocateConnComponents3D(void* self)
    {
        ConnComponentsResult3D* c = (ConnComponentsResult3D*)self;
        if (c == null) return false;
        delete(c->items); c->items = null; c->numCC = c->capacity = 0;
        return true;
    }

    /// <summary>Writes each component's bounding box and volume to the console; the result is left as it is.</summary>
    internal static void DisplayConnComponentsResult3D(ConnComponentsResult3D* self)
    {
        for (int i = 0; i < self->numCC; i++) {
            ConnComponent3D c = self->items[i];
            Console.WriteLine("{0}: x {1}-{2} y {3}-{4} z {5}-{6} volume {7}", i + 1, c.xMin, c.xMax, c.yMin, c.yMax, c.zMin, c.zMax, c.volume);
        }
    }

    /// <summary>The bounding box of component label (1-based) as a 3-D ROI.</summary>
    internal static bool GetConnComponentObjectRoi3D(ConnComponentsResult3D* self, int label, Roi3D* roi)
    {
        if (self == null || roi == null || label < 1 || label > self->numCC) return false;
        ConnComponent3D c = self->items[label - 1];
        *roi = new Roi3D { x0 = c.xMin, y0 = c.yMin, z0 = c.zMin, x1 = c.xMax, y1 = c.yMax, z1 = c.zMax };
        return true;
    }

    // ---- ROIs, rectangles, polygons, ellipses, lines ----
    internal static bool isValid(Roi3D* r) => r != null && r->x0 <= r->x1 && r->y0 <= r->y1 && r->z0 <= r->z1;

    /// <summary>Grows the ROI by val on every side, clamped to the given bounds.</summary>
    internal static void pad(Roi3D* r, int val, int minX, int minY, int minZ, int maxX, int maxY, int maxZ)
    {
        r->x0 = Math.Max(minX, r->x0 - val); r->y0 = Math.Max(minY, r->y0 - val); r->z0 = Math.Max(minZ, r->z0 - val);
        r->x1 = Math.Min(maxX, r->x1 + val); r->y1 = Math.Min(maxY, r->y1 + val); r->z1 = Math.Min(maxZ, r->z1 + val);
    }

    internal static void pad(Roi3D* r, int val) => pad(r, val, int.MinValue / 2, int.MinValue / 2, int.MinValue / 2, int.MaxValue / 2, int.MaxValue / 2, int.MaxValue / 2);

    internal static void ReleaseRoi3D(Roi3D* r) { }
    internal static void ReleaseRect(IpRect* r) { }

    internal static void ReleasePolygon(IpPolygon* p) { delete(p->points); p->points = null; p->numPoints = 0; }

    /// <summary>Stores the points and their bounding box.</summary>
    internal static void SetPolygonPoints(IpPolygon* p, System.Drawing.PointF[] points)
    {
        ReleasePolygon(p);
        int n = points == null ? 0 : points.Length;
        p->points = (System.Drawing.PointF*)@new((ulong)(sizeof(System.Drawing.PointF) * Math.Max(1, n)));
        p->numPoints = n;
        p->x0 = p->y0 = int.MaxValue; p->x1 = p->y1 = int.MinValue;
        for (int i = 0; i < n; i++) {
            p->points[i] = points[i];
            p->x0 = Math.Min(p->x0, (int)Math.Floor(points[i].X)); p->x1 = Math.Max(p->x1, (int)Math.Ceiling(points[i].X));
            p->y0 = Math.Min(p->y0, (int)Math.Floor(points[i].Y)); p->y1 = Math.Max(p->y1, (int)Math.Ceiling(points[i].Y));
        }
        if (n == 0) p->x0 = p->y0 = p->x1 = p->y1 = 0;
    }

    internal static void setIpEllipse(IpEllipse* e, int semiMajor, int semiMinor, int xCenter, int yCenter, float angle)
    {
        if (e == null) return;
        *e = new IpEllipse { semiMajor = semiMajor, semiMinor = semiMinor, xCenter = xCenter, yCenter = yCenter, angle = angle };
    }

    /// <summary>The slope -a/b of the line a*x + b*y + c = 0 (SVLine.Slope).</summary>
    internal static float GetLineLength(Line* l) => -l->a / l->b;

    internal static bool LineIntersects(Line* l1, Line* l2) => Math.Abs(l1->a * l2->b - l2->a * l1->b) > 1e-9f;

    internal static bool LineGetIntersection(Line* l1, Line* l2, Point* pt)
    {
        float det = l1->a * l2->b - l2->a * l1->b;
        if (Math.Abs(det) <= 1e-9f || pt == null) return false;
        pt->X = (l1->b * l2->c - l2->b * l1->c) / det;
        pt->Y = (l2->a * l1->c - l1->a * l2->c) / det;
        return true;
    }

    // ---- engine objects ----
    internal static X86ImageProcessor* CreateX86ImageProcessor(X86ImageProcessor* self) { self->threadCount = Environment.ProcessorCount; return self; }
    internal static int GetProcessorThreadCount(X86ImageProcessor* self) => self->threadCount;
    internal static IpMacroTexture* CreateMacroTexture(IpMacroTexture* self) => self;
}
