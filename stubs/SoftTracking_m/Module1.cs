// Stand-in for the native side of the tracking and neuron engine behind SoftTracking_m's C++/CLI
// wrappers (the Module1 members the decompiled wrappers and std plumbing call). Plain C# on
// unmanaged memory: allocation, copies, math, parameter blocks. The engine algorithms are plain
// stand-ins, each marked where it is written (NeuronEngine.cs, SegmentationEngine.cs).
using System;
using System.Runtime.InteropServices;
using System.Text;

internal static unsafe partial class Module1
{
    // ---- memory ----
    /// <summary>Zeroed unmanaged storage, freed with delete.</summary>
    internal static void* Allocate(ulong size)
    {
        if (size == 0) size = 1;
        byte* p = (byte*)Marshal.AllocHGlobal((IntPtr)(long)size);
        for (ulong i = 0; i < size; i++) p[i] = 0;
        return p;
    }

    internal static void delete(void* p)
    {
        if (p != null) Marshal.FreeHGlobal((IntPtr)p);
    }

    internal static void* memcpy(void* dst, void* src, ulong count)
    {
        // Buffer.MemoryCopy copies correctly even when the source and destination overlap, as
        // memmove does, while the C memcpy this imitates leaves overlapping ranges undefined.
        Buffer.MemoryCopy(src, dst, (long)count, (long)count);
        return dst;
    }

    private static T* AllocateArray<T>(ulong count) where T : unmanaged => (T*)Allocate(count * (ulong)sizeof(T));
    internal static SkeletonNode** AllocateSkeletonNodeBuffer(ulong count, long hint) => (SkeletonNode**)Allocate(count * (ulong)sizeof(void*));
    internal static int* AllocateIntBuffer(ulong count, long hint) => AllocateArray<int>(count);
    internal static Spine** AllocateSpineBuffer(ulong count, long hint) => (Spine**)Allocate(count * (ulong)sizeof(void*));
    internal static IpPoint3D* AllocateIpPointBuffer(ulong count, long hint) => AllocateArray<IpPoint3D>(count);
    internal static ActiveZone** AllocateActiveZoneBuffer(ulong count, long hint) => (ActiveZone**)Allocate(count * (ulong)sizeof(void*));
    internal static std.NodeList._Node* AllocateNodeBuffer(ulong count, long hint) => AllocateArray<std.NodeList._Node>(count);

    // ---- copies over iterator ranges ----
    internal static SkeletonNode** CopySkeletonNodesTagged(std.SkeletonNodeIterator first, std.SkeletonNodeIterator last, SkeletonNode** dest, std.SkeletonNodeAllocator* al, std._Nonscalar_ptr_iterator_tag tag)
    {
        for (SkeletonNode** p = first._Ptr; p != last._Ptr; p++) *dest++ = *p;
        return dest;
    }

    internal static int* CopyIntsTagged(std.IntIterator first, std.IntIterator last, int* dest, std.IntAllocator* al, std._Nonscalar_ptr_iterator_tag tag)
    {
        for (int* p = first._Ptr; p != last._Ptr; p++) *dest++ = *p;
        return dest;
    }

    internal static Spine** CopySpinesTagged(std.SpineIterator first, std.SpineIterator last, Spine** dest, std.SpineAllocator* al, std._Nonscalar_ptr_iterator_tag tag)
    {
        for (Spine** p = first._Ptr; p != last._Ptr; p++) *dest++ = *p;
        return dest;
    }

    internal static IpPoint3D* CopyIpPointsTagged(std.IpPointIterator first, std.IpPointIterator last, IpPoint3D* dest, std.IpPointAllocator* al, std._Nonscalar_ptr_iterator_tag tag)
    {
        for (IpPoint3D* p = first._Ptr; p != last._Ptr; p++) *dest++ = *p;
        return dest;
    }

    internal static ActiveZone** CopyActiveZonesTagged(std.ActiveZoneIterator first, std.ActiveZoneIterator last, ActiveZone** dest, std.ActiveZoneAllocator* al, std._Nonscalar_ptr_iterator_tag tag)
    {
        for (ActiveZone** p = first._Ptr; p != last._Ptr; p++) *dest++ = *p;
        return dest;
    }

    internal static void CopySpineVector(std.SpineVector* target, std.SpineVector* source) => *target = *source;

    // ---- std runtime pieces ----
    internal static void __ExceptionPtrCopy(void* target, void* source) => *(std._Exception_ptr*)target = *(std._Exception_ptr*)source;
    internal static void DestroyException(std.exception* self)
    {
        if (self->_Mydofree != 0) delete(self->_Mywhat);
        self->_Mywhat = null;
    }
    internal static void AddLocaleReference(void* impl)
    {
        if (impl != null) ((std.BasicFacet*)impl)->_Refs++;
    }
    internal static void AdvanceListIterator(std.ListIteratorBase* self) => self->_Myptr = self->_Myptr->_Next;

    // ---- neuron, point and ROI structs ----
    internal static void InitializeNeuron(Point4AlgNeuron* self, float x, float y)
    {
        self->x = x;
        self->y = y;
        self->z = 0;
        self->w = 0;
    }

    internal static void ReleaseIpPoint(IpPoint3D* self) { }
    internal static void DestroyIpPoint3D(IpPoint3D* self) => ReleaseIpPoint(self);

    /// <summary>Frees the dendrite's spine pointer buffer (the spines belong to the engine).</summary>
    internal static void DestroyDendrite(Dendrite* self)
    {
        delete(self->_spines._Myfirst);
        self->_spines._Myfirst = null;
    }

    internal static void DestroyNeuronDendrite(NueronDendrite* self)
    {
        delete(self->_spines._Myfirst);
        self->_spines._Myfirst = null;
    }

    internal static void ReleaseBouton(Bouton* self) => self->id = 0;

    internal static void CloneRoi(Roi* target, Roi* source) => *target = *source;
    internal static void ReleaseRoi(Roi* target) => *target = default(Roi);

    // ---- math ----
    internal static double sqrt(double v) => Math.Sqrt(v);
    internal static double cos(double v) => Math.Cos(v);
    internal static double sin(double v) => Math.Sin(v);

    // ---- logging ----
    internal static int verbosity;
    internal static void setVerbosity(int level) => verbosity = level;

    // ---- parameter blocks ----
    internal static byte[] ReadBlock(void* block, int size)
    {
        byte[] data = new byte[size];
        Marshal.Copy((IntPtr)block, data, 0, size);
        return data;
    }

    internal static void WriteBlock(void* block, int size, byte[] data)
    {
        if (data == null) throw new ArgumentNullException(nameof(data));
        Marshal.Copy(data, 0, (IntPtr)block, Math.Min(size, data.Length));
    }

    /// <summary>The block as 32-bit words, for the wrappers' Display.</summary>
    internal static string DescribeBlock(void* block, int size)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i + 4 <= size; i += 4)
        {
            sb.AppendFormat("[{0}] {1}", i, ((int*)block)[i / 4]).AppendLine();
        }
        return sb.ToString();
    }

    internal static void SetTrackZone(TrackZoneParams* zone, bool enabled, double minorAxisFactor, double majorAxisFactor, double upperLimit, double lowerLimit)
    {
        zone->enabled = enabled ? 1 : 0;
        zone->minorAxisFactor = (float)minorAxisFactor;
        zone->majorAxisFactor = (float)majorAxisFactor;
        zone->upperLimit = (float)upperLimit;
        zone->lowerLimit = (float)lowerLimit;
    }

    internal static void SetDefaultSoftTrackingParams(SoftTrackingLearnedParams* p)
    {
        *p = default(SoftTrackingLearnedParams);
        ResetLearnedSoftTrackingParams(p);
        p->trackPointRadius = 5;
        p->outsideRingRadius = 10;
        p->trackZoneWindowSize = 10;
        p->eventDetectionMaskIndex = -1;
        p->numSect = -1;
        p->maxMomentantSkippedFrames = 1;
        SetTrackZone(&p->append, true, 1.0, 0.5, 10.0, 5.0);
        SetTrackZone(&p->association, true, 1.0, 1.0, 6.0, 2.0);
        SetTrackZone(&p->disassociation, true, 0.75, 0.25, 6.0, 2.0);
        SetTrackZone(&p->division, true, 1.0, 1.0, 6.0, 2.0);
    }

    internal static void ResetLearnedSoftTrackingParams(SoftTrackingLearnedParams* p)
    {
        p->xSearchRange = 10;
        p->ySearchRange = 10;
        p->minMeanIntensity = 50;
        p->newObjConfThreshold = 0;
        p->potentialObjConfThreshold = 0;
    }

    internal static void ReleaseSoftTrackingData(SoftTrackingData* p) => p->count = 0;
    internal static void ReleaseMotilityTrackingData(MotilityTracking_Data* p) => p->count = 0;
}

internal static unsafe partial class Module1
{
    // ---- motility trajectories ----
    internal static int GetTrajectoryLength(MotilityTracking_Trajectory* t) => t->length;
    internal static int GetTrajectoryStart(MotilityTracking_Trajectory* t) => t->startFrame;
    internal static int GetTrajectoryEnd(MotilityTracking_Trajectory* t) => t->startFrame + t->length - 1;

    /// <summary>The point of absolute frame frameNum, or null outside the track's span.</summary>
    internal static MotilityTracking_TrackPoint* GetTrackPointAtFrame(MotilityTracking_Trajectory* t, int frameNum)
    {
        int i = frameNum - t->startFrame;
        return (t->points == null || i < 0 || i >= t->length) ? null : t->points + i;
    }

    internal static void SetDefaultLineageTrackingParams(LineageTrackingParams* p)
    {
        p->maxSearchRange = 20;
        p->minTrajectoryLength = 3;
        p->maxGapFrames = 1;
        p->divisionDistance = 15.0f;
    }

    internal static void SetDefaultSpotsLearnedData(SpotsLearnedData* p)
    {
        p->wantSizeP1 = 1;
        p->wantT = 128;
    }
}

internal static unsafe partial class Module1
{
    /// <summary>Element of a fixed native array, with the range check the native accessors make.</summary>
    internal static float Element(float* values, int count, int index)
    {
        if (index < 0 || index >= count) throw new ArgumentOutOfRangeException(nameof(index));
        return values[index];
    }

    internal static double Element(double* values, int count, int index)
    {
        if (index < 0 || index >= count) throw new ArgumentOutOfRangeException(nameof(index));
        return values[index];
    }
}
