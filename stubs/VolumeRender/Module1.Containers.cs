// Stand-in for the native memory, container and synchronisation helpers of VolumeRender's C++/CLI Module1
// (operator new/delete, the standard-library element copies and assignments, critical sections).
// Plain C# on unmanaged memory: containers are {first, last, end} pointer triples, elements are copied bytewise.
using System;
using System.Runtime.InteropServices;
using System.Threading;

internal unsafe partial class Module1
{
    // ---- memory ----
    internal static void* @new(ulong size)
    {
        byte* p = (byte*)Marshal.AllocHGlobal((IntPtr)(long)size);
        for (ulong i = 0; i < size; i++) p[i] = 0;
        return p;
    }

    internal static void delete(void* p)
    {
        if (p != null) Marshal.FreeHGlobal((IntPtr)p);
    }

    /// <summary>Placement delete: the storage belongs to the container, nothing is freed.</summary>
    internal static void delete(void* storage, void* p) { }

    internal static void* AllocateNativeBuffer(ulong size) => @new(size);
    internal static void ReleaseNativeBuffer(void* p) => delete(p);

    // ---- element construction (copies) and destruction (the elements own no memory) ----
    static T* CopyRange<T>(T* first, T* last, T* dest) where T : unmanaged
    {
        while (first != last) *dest++ = *first++;
        return dest;
    }

    internal static void CopyContactData(ContactData* dest, ContactData* source) => *dest = *source;
    internal static void CopyTrackData(TrackData* dest, TrackData* source) => *dest = *source;
    internal static void DestructTrackData(TrackData* data) { }
    internal static void DestructContactData(ContactData* data) { }

    internal static PARTICLE_VERTEX* UninitializedCopy(std.ParticleCursor first, std.ParticleCursor last, PARTICLE_VERTEX* dest, std.ParticleAllocator* al, std._Nonscalar_ptr_iterator_tag tag)
        => CopyRange(*(PARTICLE_VERTEX**)&first, *(PARTICLE_VERTEX**)&last, dest);
    internal static D3DXVECTOR3* UninitializedCopy(std.Vector3Iterator first, std.Vector3Iterator last, D3DXVECTOR3* dest, std.Vector3Allocator* al, std._Nonscalar_ptr_iterator_tag tag)
        => CopyRange(*(D3DXVECTOR3**)&first, *(D3DXVECTOR3**)&last, dest);
    internal static DRAW_VERTEX* UninitializedCopy(std.DrawCursor first, std.DrawCursor last, DRAW_VERTEX* dest, std.DrawVertexAllocator* al, std._Nonscalar_ptr_iterator_tag tag)
        => CopyRange(*(DRAW_VERTEX**)&first, *(DRAW_VERTEX**)&last, dest);
    internal static TrackNodeData* UninitializedCopy(std.TrackNodeCursor first, std.TrackNodeCursor last, TrackNodeData* dest, std.TrackNodeAllocator* al, std._Nonscalar_ptr_iterator_tag tag)
        => CopyRange(*(TrackNodeData**)&first, *(TrackNodeData**)&last, dest);
    internal static Eigen.MatrixBase* UninitializedCopy(Eigen.MatrixBase* first, Eigen.MatrixBase* last, Eigen.MatrixBase* dest, std.MatrixBaseAllocator* al, long unused, std._Nonscalar_ptr_iterator_tag tag)
        => CopyRange(first, last, dest);

    // ---- strings: assignment copies the string object ----
    internal static std.WideString* AssignWideSubstring(std.WideString* target, std.WideString* source, ulong offset, ulong count)
    {
        if (target != source) *target = *source;
        return target;
    }

    internal static std.BasicString* AssignBasicString(std.BasicString* target, std.BasicString* source)
    {
        if (target != source) *target = *source;
        return target;
    }

    // ---- containers ----
    internal static void DeleteNode(std.ss* node) => delete(node);

    /// <summary>Empties the list (last = first); its storage stays.</summary>
    internal static void ClearBranchDataVector(std.BranchDataVector* list) => ((long*)list)[1] = ((long*)list)[0];

    /// <summary>Makes the container hold count copies of the 8-byte value.</summary>
    static void Fill(void* container, ulong count, long value)
    {
        long* c = (long*)container;
        delete((void*)c[0]);
        long* data = (long*)@new(count * 8);
        for (ulong i = 0; i < count; i++) data[i] = value;
        c[0] = (long)data; c[1] = (long)(data + count); c[2] = c[1];
    }

    internal static void FillWithCopies(std.vc* container, ulong count, std.rl* value) => Fill(container, count, *(long*)value);
    internal static void FillWithCopies(std.vp* container, ulong count, std.rp* value) => Fill(container, count, *(long*)value);

    // ---- critical sections: the block holds a handle to a lock object ----
    internal static void InitializeCriticalSection(_RTL_CRITICAL_SECTION* section)
        => *(IntPtr*)section = GCHandle.ToIntPtr(GCHandle.Alloc(new object()));

    internal static void DeleteCriticalSection(_RTL_CRITICAL_SECTION* section)
    {
        IntPtr h = *(IntPtr*)section;
        if (h != IntPtr.Zero) GCHandle.FromIntPtr(h).Free();
        *(IntPtr*)section = IntPtr.Zero;
    }

    internal static void EnterCriticalSection(_RTL_CRITICAL_SECTION* section)
        => Monitor.Enter(GCHandle.FromIntPtr(*(IntPtr*)section).Target);

    internal static void LeaveCriticalSection(_RTL_CRITICAL_SECTION* section)
        => Monitor.Exit(GCHandle.FromIntPtr(*(IntPtr*)section).Target);
}
