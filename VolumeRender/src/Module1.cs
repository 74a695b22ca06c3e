/*
 * Supplies the low-level helpers behind the native containers, strings and object handles used by
 * the renderer, plus three Windows Forms file dialogs. Cursors and iterators here are one 64-bit
 * word holding an element address. GetBegin copies a container's first word into one, Dereference
 * reads it back, Increment and AdvanceIterator add a fixed byte stride, and the equality helpers
 * compare the two words. The Construct and Delete helpers run copy construction and destruction on
 * raw memory, and a flags word with the lowest bit set also frees that memory. A GcHandleHolder
 * keeps a ScatterPlot3DPanel reachable from native code from AllocateGcHandle until FreeGcHandle.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;
using VolumeRender;

internal unsafe partial class Module1
{
    /// <summary>
    /// Copy-constructs a TrackData from _Val into the memory at _Ptr; allocator is not used. A null
    /// _Ptr skips the copy and still counts as success. The caller owns the new object on success.
    /// </summary>
    internal static unsafe void ConstructTrackData(std.TrackDataAllocator* allocator, TrackData* _Ptr, TrackData* _Val)
    {
        TrackData* target = _Ptr;
        bool constructed = false;
        try
        {
            if (_Ptr != null)
            {
                CopyTrackData(_Ptr, _Val);
            }
            // Set only after CopyTrackData returns, so the flag stays false exactly when the copy
            // threw.
            constructed = true;
        }
        finally
        {
            // On a throw, the two-argument delete receives the saved address and the same _Ptr,
            // then the exception continues to the caller.
            if (!constructed)
            {
                delete((void*)target, (void*)_Ptr);
            }
        }
    }

    /// <summary>
    /// Runs the TrackData destructor in place through DestructTrackData without freeing the memory,
    /// so the storage must be released separately; allocator is ignored.
    /// </summary>
    internal static unsafe void DestroyTrackData(std.TrackDataAllocator* allocator, TrackData* _Ptr)
    {
        DestructTrackData(_Ptr);
    }

    /// <summary>
    /// Runs the ContactData destructor in place and leaves the memory allocated; allocator is
    /// ignored.
    /// </summary>
    internal static unsafe void DestroyContactData(std.ContactAllocator* allocator, ContactData* _Ptr)
    {
        DestructContactData(_Ptr);
    }

    /// <summary>
    /// Copies the vector's first 8 bytes into result. The cursor then holds the address that
    /// Dereference(DrawCursor*) reads and that Increment moves forward 48 bytes at a time.
    /// </summary>
    internal static unsafe std.DrawCursor* CopyDrawVertexIterator(std.DrawVertexVector* vector, std.DrawCursor* result)
    {
        *(long*)(result) = *(long*)(vector);
        return result;
    }

    /// <summary>
    /// Copies the vector's first 8 bytes into result. The cursor then holds the address that
    /// Increment(TrackNodeCursor*) moves forward one byte at a time.
    /// </summary>
    internal static unsafe std.TrackNodeCursor* CopyTrackNodeIterator(std.TrackNodeVector* vector, std.TrackNodeCursor* result)
    {
        *(long*)(result) = *(long*)(vector);
        return result;
    }

    internal static unsafe void CopyMatrixBase(Eigen.MatrixBase* target, Eigen.MatrixBase* source)
    {
    }

    internal static unsafe DRAW_VERTEX* AddressOfDrawVertex(DRAW_VERTEX* _Arg)
    {
        return (_Arg);
    }

    internal static unsafe TrackData* AddressOfTrackData(TrackData* _Arg)
    {
        return (_Arg);
    }

    /// <summary>
    /// Same construct-or-release pattern as ConstructTrackData, for ContactData. A null _Pdest
    /// skips CopyContactData, and a throwing copy sends the saved address to the two-argument
    /// delete before the exception propagates.
    /// </summary>
    internal static unsafe void ConstructContactDataAt(std.ContactAllocator* _Alval, ContactData* _Pdest, ContactData* _Src)
    {
        ContactData* target = _Pdest;
        bool constructed = false;
        try
        {
            if (_Pdest != null)
            {
                CopyContactData(_Pdest, _Src);
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)target, (void*)_Pdest);
            }
        }
    }

    internal static unsafe void InitMatrixFromView(Eigen.DynamicMatrix* matrix, Eigen.MatrixView* _other)
    {
    }

    /// <summary>
    /// Copies the particles from _First up to _Last into raw memory starting at _Dest and returns
    /// what UninitializedCopy returns.
    /// </summary>
    internal static unsafe PARTICLE_VERTEX* UninitializedCopyParticles(std.ParticleCursor _First, std.ParticleCursor _Last, PARTICLE_VERTEX* _Dest, std.ParticleAllocator* _Al)
    {
        std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
        // The tag only selects the overload of UninitializedCopy. It carries no data.
        return UninitializedCopy(_First, _Last, _Dest, _Al, tag);
    }

    /// <summary>
    /// Copies the D3DXVECTOR3 range from _First up to _Last into raw memory at _Dest through the
    /// tag-selected UninitializedCopy overload.
    /// </summary>
    internal static unsafe D3DXVECTOR3* UninitializedCopyVectors(std.Vector3Iterator _First, std.Vector3Iterator _Last, D3DXVECTOR3* _Dest, std.Vector3Allocator* _Al)
    {
        std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
        return UninitializedCopy(_First, _Last, _Dest, _Al, tag);
    }

    internal static unsafe void DestroyValue(PARTICLE_VERTEX* _Ptr)
    {
    }

    internal static unsafe void DestroyValue(D3DXVECTOR3* _Ptr)
    {
    }

    internal static unsafe void DestroyValue(DRAW_VERTEX* _Ptr)
    {
    }

    internal static unsafe void DestroyValue(TrackNodeData* _Ptr)
    {
    }

    /// <summary>
    /// This overload and the ContactData one below run a real destructor. The other DestroyValue
    /// overloads leave the pointed-to memory untouched.
    /// </summary>
    internal static unsafe void DestroyValue(TrackData* _Ptr)
    {
        DestructTrackData(_Ptr);
    }

    internal static unsafe void DestroyValue(ContactData* _Ptr)
    {
        DestructContactData(_Ptr);
    }

    /// <summary>
    /// Always destroys data, and also deletes it when the lowest flag bit is set; other bits are
    /// ignored. Example: flags 1 destructs and frees, while flags 0 or 2 only destructs. The same
    /// pointer is returned either way, so after a call with bit 0 set it no longer refers to live
    /// memory.
    /// </summary>
    internal static unsafe void* DeleteTrackData(TrackData* data, uint flags)
    {
        DestructTrackData(data);
        if ((flags & 1U) != 0U)
        {
            delete((void*)data);
        }
        return (data);
    }

    /// <summary>
    /// Same flag rule as DeleteTrackData: DestructContactData always runs, and the memory is
    /// deleted only when flags has bit 0 set. The input pointer is returned unchanged.
    /// </summary>
    internal static unsafe void* DeleteContactData(ContactData* data, uint flags)
    {
        DestructContactData(data);
        if ((flags & 1U) != 0U)
        {
            delete((void*)data);
        }
        return (data);
    }

    internal static unsafe void InitMatrixSize(Eigen.DynamicMatrix* matrix, long rows, long cols)
    {
    }

    /// <summary>
    /// Copy-constructs a ContactData from _Val at _Ptr. A null _Ptr is skipped, and if
    /// CopyContactData throws, the finally block releases the address through the two-argument
    /// delete before the exception leaves.
    /// </summary>
    internal static unsafe void ConstructContactData(std.ContactAllocator* allocator, ContactData* _Ptr, ContactData* _Val)
    {
        ContactData* target = _Ptr;
        bool constructed = false;
        try
        {
            if (_Ptr != null)
            {
                CopyContactData(_Ptr, _Val);
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)target, (void*)_Ptr);
            }
        }
    }

    internal static unsafe void InitFloatStorage(Eigen.FloatStorage* storage, long size, long rows, long cols)
    {
    }

    internal static unsafe PARTICLE_VERTEX* AddressOfParticleVertex(PARTICLE_VERTEX* _Arg)
    {
        return (_Arg);
    }

    internal static unsafe DRAW_VERTEX* ForwardDrawVertex(DRAW_VERTEX* _Arg)
    {
        return (_Arg);
    }

    internal static unsafe TrackNodeData* ForwardTrackNode(TrackNodeData* _Arg)
    {
        return (_Arg);
    }

    internal static unsafe ContactData* ForwardContactData(ContactData* _Arg)
    {
        return (_Arg);
    }

    /// <summary>
    /// Ignores both arguments and returns a default tag. Its only use is choosing the matching
    /// UninitializedCopy overload.
    /// </summary>
    internal static unsafe std._Nonscalar_ptr_iterator_tag IteratorCategory(std.ParticleCursor* iterator, PARTICLE_VERTEX** pointer)
    {
        return default(std._Nonscalar_ptr_iterator_tag);
    }

    internal static unsafe std._Nonscalar_ptr_iterator_tag IteratorCategory(std.Vector3Iterator* iterator, D3DXVECTOR3** pointer)
    {
        return default(std._Nonscalar_ptr_iterator_tag);
    }

    /// <summary>
    /// Copies DRAW_VERTEX items from _First up to _Last into uninitialised memory at _Dest through
    /// the tag-selected overload.
    /// </summary>
    internal static unsafe DRAW_VERTEX* UninitializedCopyDrawVertices(std.DrawCursor _First, std.DrawCursor _Last, DRAW_VERTEX* _Dest, std.DrawVertexAllocator* _Al)
    {
        std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
        return UninitializedCopy(_First, _Last, _Dest, _Al, tag);
    }

    /// <summary>
    /// Copies TrackNodeData items from _First up to _Last into uninitialised memory at _Dest
    /// through the tag-selected overload.
    /// </summary>
    internal static unsafe TrackNodeData* UninitializedCopyTrackNodes(std.TrackNodeCursor _First, std.TrackNodeCursor _Last, TrackNodeData* _Dest, std.TrackNodeAllocator* _Al)
    {
        std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
        return UninitializedCopy(_First, _Last, _Dest, _Al, tag);
    }

    /// <summary>
    /// Returns the address stored in the cursor's first 8 bytes. The address is not checked against
    /// any end, so the caller must stop at the range end.
    /// </summary>
    internal static unsafe PARTICLE_VERTEX* Dereference(std.ParticleCursor* iterator)
    {
        return *(PARTICLE_VERTEX**)(iterator);
    }

    /// <summary>
    /// Steps 32 bytes per particle. Example: a cursor holding address A holds A+32 after one call
    /// and A+96 after three. Nothing bounds it, so a cursor past the last element may only be
    /// compared.
    /// </summary>
    internal static unsafe std.ParticleCursor* Increment(std.ParticleCursor* iterator)
    {
        *(long*)(iterator) = *(long*)(iterator) + 32;
        return iterator;
    }

    internal static unsafe D3DXVECTOR3* Dereference(std.Vector3Iterator* iterator)
    {
        return *(D3DXVECTOR3**)(iterator);
    }

    /// <summary>
    /// Steps 12 bytes, the size of the three floats in a D3DXVECTOR3. Example: three calls from
    /// base B leave B+36.
    /// </summary>
    internal static unsafe std.Vector3Iterator* Increment(std.Vector3Iterator* iterator)
    {
        *(long*)(iterator) = *(long*)(iterator) + 12;
        return iterator;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IteratorNotEqual(std.Vector3Iterator* iterator, std.Vector3Iterator* _Right)
    {
        // Compares raw stored addresses, so two cursors are equal only when they point at the same
        // byte.
        return *(long*)(iterator) != *(long*)(_Right);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IteratorEqual(std.Vector3Iterator* iterator, std.Vector3Iterator* _Right)
    {
        return *(long*)(iterator) == *(long*)(_Right);
    }

    internal static unsafe void CopyIterator(std.Vector3Iterator* target, std.Vector3Iterator* source)
    {
    }

    internal static unsafe std._Nonscalar_ptr_iterator_tag IteratorCategory(std.DrawCursor* iterator, DRAW_VERTEX** pointer)
    {
        return default(std._Nonscalar_ptr_iterator_tag);
    }

    internal static unsafe std._Nonscalar_ptr_iterator_tag IteratorCategory(std.TrackNodeCursor* iterator, TrackNodeData** pointer)
    {
        return default(std._Nonscalar_ptr_iterator_tag);
    }

    internal static unsafe DRAW_VERTEX* Dereference(std.DrawCursor* iterator)
    {
        // Returns the DRAW_VERTEX address stored in the cursor's first word without any range
        // check.
        return *(DRAW_VERTEX**)(iterator);
    }

    /// <summary>
    /// Steps 48 bytes per DRAW_VERTEX. Example: two calls from base B leave B+96.
    /// </summary>
    internal static unsafe std.DrawCursor* Increment(std.DrawCursor* iterator)
    {
        *(long*)(iterator) = *(long*)(iterator) + 48;
        return iterator;
    }

    internal static unsafe TrackNodeData* Dereference(std.TrackNodeCursor* iterator)
    {
        return *(TrackNodeData**)(iterator);
    }

    /// <summary>
    /// Adds 1 per step, so positions are counted in single bytes. ElementAt(TrackNodeVector*) uses
    /// the same unscaled offset.
    /// </summary>
    internal static unsafe std.TrackNodeCursor* Increment(std.TrackNodeCursor* iterator)
    {
        *(long*)(iterator) = *(long*)(iterator) + 1;
        return iterator;
    }

    internal static unsafe PARTICLE_VERTEX* ForwardParticleVertex(PARTICLE_VERTEX* _Arg)
    {
        return (_Arg);
    }

    internal static unsafe D3DXVECTOR3* MoveVector3(D3DXVECTOR3* _Arg)
    {
        return (_Arg);
    }

    internal static unsafe DRAW_VERTEX* MoveDrawVertex(DRAW_VERTEX* _Arg)
    {
        return (_Arg);
    }

    internal static unsafe TrackNodeData* MoveTrackNode(TrackNodeData* _Arg)
    {
        return (_Arg);
    }

    /// <summary>
    /// Shows a modal open dialog and returns the chosen path. It returns null when the dialog
    /// closes with any result other than OK, so callers must handle null.
    /// </summary>
    internal static string ShowOpenAllFormatsDialog()
    {
        OpenFileDialog fileDialog = new OpenFileDialog();
        // Each entry is a "description|patterns" pair, and entries are joined with "|". The first
        // entry, selected by default, lists .asc, .csv, .ply and .stl together. Only names are
        // filtered, and "All files" lets any name through.
        fileDialog.Filter = "All known formats (*.asc;*.csv;*.ply;*.stl)|*.asc;*.csv;*.ply;*.stl|" + "ASCII file (*.asc;*.csv)|*.asc;*.csv|" + "PLY file (*.ply)|*.ply|" + "STL file (*.stl)|*.stl|" + "All files (*.*)|*.*";

        if (fileDialog.ShowDialog() == DialogResult.OK)
        {
            return fileDialog.FileName;
        }
        return null;
    }

    /// <summary>
    /// Open dialog limited to .csv by default, with an "All files" fallback; returns null unless
    /// the user confirms with OK.
    /// </summary>
    internal static string ShowOpenCsvDialog()
    {
        OpenFileDialog fileDialog = new OpenFileDialog();
        fileDialog.Filter = "CSV file (*.csv)|*.csv|" + "All files (*.*)|*.*";

        if (fileDialog.ShowDialog() == DialogResult.OK)
        {
            return fileDialog.FileName;
        }
        return null;
    }

    /// <summary>
    /// Save dialog with the same CSV filter. It returns the entered path on OK and null otherwise;
    /// no file is created here.
    /// </summary>
    internal static string ShowSaveCsvDialog()
    {
        SaveFileDialog fileDialog = new SaveFileDialog();
        fileDialog.Filter = "CSV file (*.csv)|*.csv|" + "All files (*.*)|*.*";

        if (fileDialog.ShowDialog() == DialogResult.OK)
        {
            return fileDialog.FileName;
        }
        return null;
    }

    /// <summary>
    /// Calls StartRenderer on renderer, then deletes renderer only when flags has bit 0 set. The
    /// input pointer is returned either way.
    /// </summary>
    internal static unsafe void* DeleteRenderer(DXRenderer* renderer, uint flags)
    {
        StartRenderer(renderer);
        if ((flags & 1U) != 0U)
        {
            delete((void*)renderer);
        }
        return (renderer);
    }

    internal static unsafe D3DXMATRIX* Construct(D3DXMATRIX* matrix)
    {
        return matrix;
    }

    /// <summary>
    /// Frees the panel handle first, which also zeroes the holder's slot, then deletes the holder
    /// itself when flags has bit 0 set.
    /// </summary>
    internal static unsafe void* DeleteGcHandle(GcHandleHolder* holder, uint flags)
    {
        FreeGcHandle(holder);
        if ((flags & 1U) != 0U)
        {
            delete((void*)holder);
        }
        return (void*)holder;
    }

    internal static unsafe RecoloringRegion* AddressOfRecoloringRegion(RecoloringRegion* region)
    {
        return (region);
    }

    /// <summary>
    /// Native callback entry. data must point to a GcHandleHolder filled by AllocateGcHandle and
    /// not yet freed. The panel is recovered from the handle and receives newTransform through
    /// _UpdateSelectedEllipseFromInternal.
    /// </summary>
    internal static unsafe void ForwardEllipseChanged(void* data, EllipseChangedEventArgs* newTransform)
    {
        GetPanelFromGcHandle((GcHandleHolder*)(data))._UpdateSelectedEllipseFromInternal(newTransform);
    }

    /// <summary>
    /// Copies the vector's first word into result, giving a cursor that AdvanceIterator moves 84
    /// bytes per element.
    /// </summary>
    internal static unsafe std.RecoloringRegionCursor* GetBegin(std.RecoloringRegionVector* vector, std.RecoloringRegionCursor* result)
    {
        *(long*)(result) = *(long*)(vector);
        return (result);
    }

    /// <summary>
    /// Returns the vector's first word plus _Pos times 12. Example: _Pos 5 gives base+60. _Pos is
    /// not checked against any size.
    /// </summary>
    internal static unsafe Eigen.MatrixBase* ElementAt(std.MatrixBaseVector* vector, ulong _Pos)
    {
        return (Eigen.MatrixBase*)((long)(_Pos * 12uL) + *(long*)(vector));
    }

    /// <summary>
    /// Stores the block from AllocateNativeBuffer in the buffer's first field. The buffer owns that
    /// block until FreeNativeBuffer or DetachNativeBuffer.
    /// </summary>
    internal static unsafe msclr.interop.details.CharBuffer* InitNativeBuffer(msclr.interop.details.CharBuffer* buffer, ulong _size)
    {
        *(void**)(buffer) = AllocateNativeBuffer(_size);
        return (buffer);
    }

    internal static unsafe void FreeNativeBuffer(msclr.interop.details.CharBuffer* buffer)
    {
        // Passes the stored pointer to ReleaseNativeBuffer but does not clear the slot, so the
        // buffer must not be used afterwards.
        ReleaseNativeBuffer(*(void**)(buffer));
    }

    internal static unsafe sbyte* GetNativeBuffer(msclr.interop.details.CharBuffer* buffer)
    {
        // Returns the stored pointer and keeps ownership in the buffer.
        return *(sbyte**)(buffer);
    }

    /// <summary>
    /// Transfers ownership to the caller by returning the pointer and zeroing the slot. A later
    /// FreeNativeBuffer then receives zero instead of the caller's memory.
    /// </summary>
    internal static unsafe sbyte* DetachNativeBuffer(msclr.interop.details.CharBuffer* buffer)
    {
        sbyte* pointer = *(sbyte**)(buffer);
        *(long*)(buffer) = 0;
        return (pointer);
    }

    /// <summary>
    /// GCHandle.Alloc with the default handle type keeps panel reachable until the handle is freed.
    /// Its IntPtr value is written into the holder's first 8 bytes so native code can carry it as
    /// plain data. Every call makes a new handle, which needs its own FreeGcHandle or
    /// DeleteGcHandle.
    /// </summary>
    internal static unsafe GcHandleHolder* AllocateGcHandle(GcHandleHolder* holder, ScatterPlot3DPanel panel)
    {
        IntPtr handlePointer = (IntPtr)(GCHandle.Alloc(panel));
        *(void**)(holder) = handlePointer.ToPointer();
        return (holder);
    }

    /// <summary>
    /// Rebuilds the GCHandle from the stored value, frees it and zeroes the slot. A second call
    /// reads 0, and converting IntPtr.Zero to a GCHandle throws InvalidOperationException.
    /// </summary>
    [DebuggerStepThrough, SecurityCritical]
    internal static unsafe void FreeGcHandle(GcHandleHolder* holder)
    {
        IntPtr handlePointer = new IntPtr(*(long*)(holder));
        GCHandle handle = (GCHandle)(handlePointer);
        handle.Free();
        *(long*)(holder) = 0;
    }

    /// <summary>
    /// Leaves the holder unchanged and casts the handle's Target to the panel. This works only
    /// while the handle from AllocateGcHandle is still allocated.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe ScatterPlot3DPanel GetPanelFromGcHandle(GcHandleHolder* holder)
    {
        IntPtr handlePointer = new IntPtr(*(long*)(holder));
        GCHandle handle = (GCHandle)(handlePointer);
        return (ScatterPlot3DPanel)(handle.Target);
    }

    internal static unsafe std.WideStringAllocator* Construct(std.WideStringAllocator* allocator)
    {
        return allocator;
    }

    internal static unsafe Eigen.DynamicMatrix* Construct(Eigen.DynamicMatrix* matrix)
    {
        return matrix;
    }

    [SpecialName]
    internal static unsafe std.NativeCppStruct12* Assign(std.NativeCppStruct12* target, std.NativeCppStruct12* source)
    {
        return target;
    }

    internal static unsafe void DestroyRange(std.RecoloringRegionVector* vector, RecoloringRegion* _First, RecoloringRegion* _Last)
    {
    }

    internal static unsafe ulong MaxSize(std.MatrixBaseVector* vector)
    {
        // 1537228672809129301 is ulong.MaxValue divided by 12, rounded down. That matches the
        // 12-byte stride in ElementAt(MatrixBaseVector*), so this many elements times 12 still
        // fits in a ulong.
        return 1537228672809129301uL;
    }

    internal static unsafe void DestroyRange(std.MatrixBaseVector* vector, Eigen.MatrixBase* _First, Eigen.MatrixBase* _Last)
    {
    }

    internal static unsafe void OrphanRange(std.MatrixBaseVector* vector, Eigen.MatrixBase* first, Eigen.MatrixBase* last)
    {
    }

    internal static unsafe void Destroy(std.px* value)
    {
    }

    internal static unsafe std.MatrixBaseAllocator* Construct(std.MatrixBaseAllocator* allocator)
    {
        return allocator;
    }

    [SpecialName]
    internal static unsafe std.MatrixBaseAllocator* Assign(std.MatrixBaseAllocator* target, std.MatrixBaseAllocator* source)
    {
        return target;
    }

    /// <summary>
    /// count is ignored, and the whole block goes to delete however many elements it held.
    /// </summary>
    internal static unsafe void Deallocate(std.MatrixBaseAllocator* allocator, Eigen.MatrixBase* _Ptr, ulong count)
    {
        delete((void*)(_Ptr));
    }

    internal static unsafe std.RecoloringRegionCursor* InitIterator(std.RecoloringRegionCursor* iterator, RecoloringRegion* _Parg, std._Container_base0* _Pvector)
    {
        *(RecoloringRegion**)(iterator) = _Parg;
        return iterator;
    }

    /// <summary>
    /// Moves _Off elements of 84 bytes each, and a negative _Off moves backwards. Example: _Off 2
    /// adds 168, and _Off -1 subtracts 84.
    /// </summary>
    internal static unsafe std.RecoloringRegionCursor* AdvanceIterator(std.RecoloringRegionCursor* iterator, long _Off)
    {
        *(long*)(iterator) = *(long*)(iterator) + _Off * 84;
        return iterator;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IteratorNotEqual(std.RecoloringRegionIterator* iterator, std.RecoloringRegionIterator* _Right)
    {
        return *(long*)(iterator) != *(long*)(_Right);
    }

    internal static unsafe Eigen.FloatStorage* Construct(Eigen.FloatStorage* storage)
    {
        return storage;
    }

    [SpecialName]
    internal static unsafe std.RecoloringRegionAllocator* Assign(std.RecoloringRegionAllocator* target, std.RecoloringRegionAllocator* source)
    {
        return target;
    }

    internal static unsafe ulong MaxSize(std.MatrixBaseAllocator* allocator)
    {
        // Same limit as MaxSize(MatrixBaseVector*): ulong.MaxValue divided by 12, rounded down.
        return 1537228672809129301uL;
    }

    [SpecialName]
    internal static unsafe std.NativeCppStruct15* Assign(std.NativeCppStruct15* target, std.NativeCppStruct15* source)
    {
        return target;
    }

    /// <summary>
    /// Stores _Parg as the iterator's address; the container pointer is not used.
    /// </summary>
    internal static unsafe std.RecoloringRegionIterator* InitIterator(std.RecoloringRegionIterator* iterator, RecoloringRegion* _Parg, std._Container_base0* _Pvector)
    {
        *(RecoloringRegion**)(iterator) = _Parg;
        return iterator;
    }

    /// <summary>
    /// Same 84-byte stride as the cursor version, so an iterator and a cursor advanced by equal
    /// offsets from one start stay at the same address.
    /// </summary>
    internal static unsafe std.RecoloringRegionIterator* AdvanceIterator(std.RecoloringRegionIterator* iterator, long _Off)
    {
        *(long*)(iterator) = *(long*)(iterator) + _Off * 84;
        return iterator;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IteratorEqual(std.RecoloringRegionIterator* iterator, std.RecoloringRegionIterator* _Right)
    {
        return *(long*)(iterator) == *(long*)(_Right);
    }

    internal static unsafe void CopyIterator(std.RecoloringRegionIterator* target, std.RecoloringRegionIterator* source)
    {
    }

    internal static unsafe Eigen.MatrixBase* ForwardMatrixBase(Eigen.MatrixBase* _Val)
    {
        return _Val;
    }

    internal static unsafe Eigen.MatrixBase* AddressOfMatrixBase(Eigen.MatrixBase* _Arg)
    {
        return _Arg;
    }

    internal static unsafe void DestroyElements(RecoloringRegion* _First, RecoloringRegion* _Last, std.RecoloringRegionAllocator* _Al)
    {
    }

    internal static unsafe void DestroyElements(Eigen.MatrixBase* _First, Eigen.MatrixBase* _Last, std.MatrixBaseAllocator* _Al)
    {
    }

    internal static unsafe std._Nonscalar_ptr_iterator_tag IteratorCategory(RecoloringRegion* first, RecoloringRegion* last)
    {
        return default(std._Nonscalar_ptr_iterator_tag);
    }

    /// <summary>
    /// Copies the MatrixBase range from _First up to _Last into uninitialised memory at _Dest
    /// through the overload taking an extra long and a tag.
    /// </summary>
    internal static unsafe Eigen.MatrixBase* UninitializedCopyMatrices(Eigen.MatrixBase* _First, Eigen.MatrixBase* _Last, Eigen.MatrixBase* _Dest, std.MatrixBaseAllocator* _Al)
    {
        std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
        // The extra 0 argument goes through unchanged to UninitializedCopy together with the
        // iterator tag.
        return UninitializedCopy(_First, _Last, _Dest, _Al, 0L, tag);
    }

    internal static unsafe void DestroyElements(RecoloringRegion* _First, RecoloringRegion* _Last, std.RecoloringRegionAllocator* _Al, std._Nonscalar_ptr_iterator_tag tag)
    {
    }

    internal static unsafe std._Nonscalar_ptr_iterator_tag IteratorCategory(Eigen.MatrixBase* first, Eigen.MatrixBase* last)
    {
        return default(std._Nonscalar_ptr_iterator_tag);
    }

    internal static unsafe void DestroyElements(Eigen.MatrixBase* _First, Eigen.MatrixBase* _Last, std.MatrixBaseAllocator* _Al, std._Nonscalar_ptr_iterator_tag tag)
    {
    }

    internal static unsafe RecoloringRegion* ForwardRecoloringRegion(RecoloringRegion* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Ignores its argument and returns null.
    /// </summary>
    internal static unsafe Eigen.MatrixBase* GetNullMatrix(Eigen.MatrixBase* matrix)
    {
        return null;
    }

    internal static unsafe void ConstructElement(std.RecoloringRegionAllocator* _Alval, RecoloringRegion* _Pdest)
    {
    }

    internal static unsafe void ConstructElement(std.MatrixBaseAllocator* _Alval, Eigen.MatrixBase* _Pdest)
    {
    }

    internal static unsafe void DestroyElement(std.RecoloringRegionAllocator* allocator, RecoloringRegion* _Ptr)
    {
    }

    internal static unsafe void DestroyElement(std.MatrixBaseAllocator* allocator, Eigen.MatrixBase* _Ptr)
    {
    }

    internal static unsafe void DestroyValue(RecoloringRegion* _Ptr)
    {
    }

    internal static unsafe void DestroyValue(Eigen.MatrixBase* _Ptr)
    {
    }

    internal static unsafe ContactCreationData* Construct(ContactCreationData* data)
    {
        return data;
    }

    /// <summary>
    /// Casts the node pointer to std.ss* and passes it to DeleteNode.
    /// </summary>
    internal static unsafe void ReleaseSetNode(std.tr1.se* node)
    {
        DeleteNode((std.ss*)node);
    }

    /// <summary>
    /// Delegates to AssignBasicString and returns its result, normally target.
    /// </summary>
    internal static unsafe std.BasicString* AssignString(std.BasicString* target, std.BasicString* _Right)
    {
        return AssignBasicString(target, _Right);
    }

    internal static unsafe D3DXVECTOR3* ElementAt(std.Vector3Vector* vector, ulong _Pos)
    {
        // Address of element _Pos at 12 bytes per D3DXVECTOR3. Example: _Pos 2 gives base+24.
        // There is no bound check.
        return (D3DXVECTOR3*)((long)(_Pos * 12uL) + *(long*)(vector));
    }

    internal static unsafe TrackNodeData* ElementAt(std.TrackNodeVector* vector, ulong _Pos)
    {
        // Adds _Pos to the first word without scaling. Example: _Pos 3 gives base+3, in step with
        // Increment(TrackNodeCursor*).
        return (TrackNodeData*)(*(long*)(vector) + (long)(_Pos));
    }

    internal static unsafe int* ElementAt(std.IntVector* vector, ulong _Pos)
    {
        // Four bytes per int. Example: _Pos 10 gives base+40.
        return (int*)((long)(_Pos * 4uL) + *(long*)(vector));
    }

    internal static unsafe void ClearTrackList(std.BranchDataVector* list)
    {
        ClearBranchDataVector(list);
    }

    internal static unsafe std.ROMaskPtrCursor* GetBegin(std.ROMaskPtrVector* vector, std.ROMaskPtrCursor* result)
    {
        *(long*)(result) = *(long*)(vector);
        return (result);
    }

    internal static unsafe ROMask** ElementAt(std.ROMaskPtrVector* vector, ulong _Pos)
    {
        // Returns the address of the 8-byte slot at _Pos, not the ROMask itself. Dereference the
        // result once to get the ROMask pointer.
        return (ROMask**)((long)(_Pos * 8uL) + *(long*)(vector));
    }

    internal static unsafe std.sp* GetNodeValue(std.rn* iterator)
    {
        // Reads the node address from the iterator's first word and returns the address 16 bytes
        // past it, typed as std.sp*.
        return (std.sp*)(*(long*)(iterator) + 16);
    }

    internal static unsafe std.sp* GetNodeValueConst(std.rn* iterator)
    {
        // Same arithmetic as GetNodeValue(std.rn*): node address plus 16. The returned pointer is
        // not marked const.
        return (std.sp*)(*(long*)(iterator) + 16);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IteratorNotEqual(std.ro* iterator, std.ro* _Right)
    {
        return *(long*)(iterator) != *(long*)(_Right);
    }

    internal static unsafe D3DXVECTOR4* ElementAt(std.Vector4Vector* vector, ulong _Pos)
    {
        // Sixteen bytes per D3DXVECTOR4, four floats. Example: _Pos 3 gives base+48.
        return (D3DXVECTOR4*)((long)(_Pos * 16uL) + *(long*)(vector));
    }

    internal static unsafe void OrphanRange(std.TrackNodeVector* vector, TrackNodeData* first, TrackNodeData* last)
    {
    }

    [SpecialName]
    internal static unsafe std.SkeletonNodePtrAllocator* Assign(std.SkeletonNodePtrAllocator* target, std.SkeletonNodePtrAllocator* source)
    {
        return target;
    }

    internal static unsafe std.IntAllocator* Construct(std.IntAllocator* allocator)
    {
        return (allocator);
    }

    [SpecialName]
    internal static unsafe std.IntAllocator* Assign(std.IntAllocator* target, std.IntAllocator* source)
    {
        return target;
    }

    internal static unsafe std.SkeletonNodePtrIterator* GetBegin(std.SkeletonNodePtrVector* vector, std.SkeletonNodePtrIterator* result)
    {
        *(long*)(result) = *(long*)(vector);
        return (result);
    }

    internal static unsafe void Destroy(std.tj* value)
    {
    }

    internal static unsafe void OrphanRange(std.IntVector* vector, int* first, int* last)
    {
    }

    internal static unsafe void Destroy(std.tk* value)
    {
    }

    internal static unsafe std.FloatIterator* GetBegin(std.FloatVector* vector, std.FloatIterator* result)
    {
        *(long*)(result) = *(long*)(vector);
        return (result);
    }

    internal static unsafe void OrphanRange(std.FloatVector* vector, float* first, float* last)
    {
    }

    internal static unsafe void Destroy(std.tl* value)
    {
    }

    internal static unsafe std.FloatAllocator* Construct(std.FloatAllocator* allocator)
    {
        return (allocator);
    }

    [SpecialName]
    internal static unsafe std.FloatAllocator* Assign(std.FloatAllocator* target, std.FloatAllocator* source)
    {
        return target;
    }

    internal static unsafe void OrphanRange(std.BranchDataVector* list, BranchData* first, BranchData* last)
    {
    }

    internal static unsafe void Destroy(std.tn* value)
    {
    }

    internal static unsafe std.BranchDataAllocator* Construct(std.BranchDataAllocator* allocator)
    {
        return (allocator);
    }

    [SpecialName]
    internal static unsafe std.BranchDataAllocator* Assign(std.BranchDataAllocator* target, std.BranchDataAllocator* source)
    {
        return target;
    }

    internal static unsafe std.ROMaskPtrIterator* GetBegin(std.ROMaskPtrVector* vector, std.ROMaskPtrIterator* result)
    {
        *(long*)(result) = *(long*)(vector);
        return (result);
    }

    internal static unsafe void DestroyRange(std.ROMaskPtrVector* vector, ROMask** _First, ROMask** _Last)
    {
    }

    internal static unsafe void OrphanRange(std.ROMaskPtrVector* vector, ROMask** first, ROMask** last)
    {
    }

    internal static unsafe void Destroy(std.to* value)
    {
    }

    internal static unsafe std.ROMaskPtrAllocator* Construct(std.ROMaskPtrAllocator* allocator)
    {
        return (allocator);
    }

    [SpecialName]
    internal static unsafe std.ROMaskPtrAllocator* Assign(std.ROMaskPtrAllocator* target, std.ROMaskPtrAllocator* source)
    {
        return target;
    }

    internal static unsafe std.tq* Construct(std.tq* value)
    {
        return (value);
    }

    internal static unsafe std.tp* Construct(std.tp* value)
    {
        return (value);
    }

    internal static unsafe std.ty* Construct(std.ty* value)
    {
        return (value);
    }

    internal static unsafe std.IntKeyComparer* Construct(std.IntKeyComparer* value)
    {
        return (value);
    }

    internal static unsafe std.rn* GetBegin(std.ue* list, std.rn* result)
    {
        *(long*)(result) = *(long*)(list);
        return (result);
    }

    internal static unsafe std.uf* GetNodeValue(std.rl* iterator)
    {
        // Node address from the iterator's first word plus 16, typed as std.uf*.
        return (std.uf*)(*(long*)(iterator) + 16);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IteratorEqual(std.rm* iterator, std.rm* _Right)
    {
        return *(long*)(iterator) == *(long*)(_Right);
    }

    internal static unsafe std.sp* GetNodeValue(std.ro* iterator)
    {
        return (std.sp*)(*(long*)(iterator) + 16);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IteratorEqual(std.ro* iterator, std.ro* _Right)
    {
        return *(long*)(iterator) == *(long*)(_Right);
    }

    internal static unsafe std.ug* Construct(std.ug* value)
    {
        return (value);
    }

    internal static unsafe std.un* GetNodeValue(std.rp* iterator)
    {
        // Node address plus 16, typed as std.un*.
        return (std.un*)(*(long*)(iterator) + 16);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IteratorEqual(std.rq* iterator, std.rq* _Right)
    {
        return *(long*)(iterator) == *(long*)(_Right);
    }

    internal static unsafe std.ROMaskPtrCursor* InitIterator(std.ROMaskPtrCursor* iterator, ROMask** _Parg, std._Container_base0* _Pvector)
    {
        *(ROMask***)(iterator) = _Parg;
        return (iterator);
    }

    internal static unsafe std.ROMaskPtrCursor* AdvanceIterator(std.ROMaskPtrCursor* iterator, long _Off)
    {
        *(long*)(iterator) = *(long*)(iterator) + _Off * 8;
        return iterator;
    }

    internal static unsafe void Destroy(std.uo* value)
    {
    }

    internal static unsafe std.up* Construct(std.up* value)
    {
        return (value);
    }

    internal static unsafe std.BasicStringAllocator* GetAllocator(std.BasicString* text, std.BasicStringAllocator* result)
    {
        return (result);
    }

    internal static unsafe std.WideString* AssignWideString(std.WideString* target, std.WideString* _Right)
    {
        // Passes position 0 and ulong.MaxValue as the count, asking AssignWideSubstring for all of
        // _Right.
        return AssignWideSubstring((target), (_Right), 0uL, (ulong.MaxValue));
    }

    internal static unsafe std.WideStringAllocator* GetAllocator(std.WideString* text, std.WideStringAllocator* result)
    {
        return (result);
    }

    internal static unsafe std.Vector3Cursor* CopyVector3Pointer(std.Vector3Vector* vector, std.Vector3Cursor* result)
    {
        *(long*)(result) = *(long*)(vector);
        return (result);
    }

    internal static unsafe std.ContactIterator* GetBegin(std.ContactVector* vector, std.ContactIterator* result)
    {
        *(long*)(result) = *(long*)(vector);
        return (result);
    }

    internal static unsafe std.ContactAllocator* GetAllocator(std.ContactVector* vector, std.ContactAllocator* result)
    {
        return (result);
    }

    internal static unsafe void Deallocate(std.SkeletonNodePtrAllocator* allocator, SkeletonNode** _Ptr, ulong count)
    {
        delete((void*)(_Ptr));
    }

    internal static unsafe void Deallocate(std.IntAllocator* allocator, int* _Ptr, ulong count)
    {
        delete((void*)(_Ptr));
    }

    internal static unsafe ulong MaxSize(std.SkeletonNodePtrVector* vector)
    {
        // 2305843009213693951 is 2^61 − 1, which is ulong.MaxValue divided by 8 and rounded down.
        // It matches the 8-byte pointer slots, so count times 8 cannot overflow.
        return (2305843009213693951uL);
    }

    internal static unsafe void DestroyRange(std.SkeletonNodePtrVector* vector, SkeletonNode** _First, SkeletonNode** _Last)
    {
    }

    internal static unsafe ulong MaxSize(std.IntVector* vector)
    {
        // 4611686018427387903 is 2^62 − 1, which is ulong.MaxValue divided by 4 and rounded down,
        // for 4-byte ints.
        return (4611686018427387903uL);
    }

    internal static unsafe void DestroyRange(std.IntVector* vector, int* _First, int* _Last)
    {
    }

    internal static unsafe ulong MaxSize(std.FloatVector* vector)
    {
        // Same 2^62 − 1 limit as the int vector, since a float also takes 4 bytes.
        return (4611686018427387903uL);
    }

    internal static unsafe void DestroyRange(std.FloatVector* vector, float* _First, float* _Last)
    {
    }

    internal static unsafe void Deallocate(std.FloatAllocator* allocator, float* _Ptr, ulong count)
    {
        delete((void*)(_Ptr));
    }

    internal static unsafe ulong MaxSize(std.BranchDataVector* list)
    {
        // 384307168202282325 is ulong.MaxValue divided by 48, rounded down.
        return (384307168202282325uL);
    }

    internal static unsafe void Deallocate(std.BranchDataAllocator* allocator, BranchData* _Ptr, ulong count)
    {
        delete((void*)(_Ptr));
    }

    internal static unsafe ulong MaxSize(std.ROMaskPtrVector* vector)
    {
        return (2305843009213693951uL);
    }

    internal static unsafe void Deallocate(std.ROMaskPtrAllocator* allocator, ROMask** _Ptr, ulong count)
    {
        delete((void*)(_Ptr));
    }

    internal static unsafe std.rl* GetBegin(std.tw* list, std.rl* result)
    {
        *(long*)(result) = *(long*)(list);
        return (result);
    }

    internal static unsafe std.va._Node** NextNodeRef(std.va._Node* _Pnode)
    {
        // Reinterprets the node as a pointer to its own first 8 bytes, read as a node pointer.
        // Writing through the result changes that first field of the node.
        return (std.va._Node**)(_Pnode);
    }

    internal static unsafe void Deallocate(std.vb* allocator, std.va._Node* _Ptr, ulong count)
    {
        delete((void*)(_Ptr));
    }

    internal static unsafe void AssignCount(std.vc* container, ulong _Count, std.rl* _Val)
    {
        // Forwards to FillWithCopies with the same count and value.
        FillWithCopies(container, _Count, _Val);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool KeysDiffer(std.IntKeyComparer* comparer, int* _Keyval1, int* _Keyval2)
    {
        // Returns true when the two pointed-to ints differ; it imposes no ordering, and both
        // pointers must be valid.
        return *_Keyval1 != *_Keyval2;
    }

    internal static unsafe std.vh._Node** NextNodeRef(std.vh._Node* _Pnode)
    {
        return (std.vh._Node**)(_Pnode);
    }

    internal static unsafe std.uf* GetNodeValue(std.rm* iterator)
    {
        // Node address plus 16, the same offset as the other GetNodeValue overloads.
        return (std.uf*)(*(long*)(iterator) + 16);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IteratorNotEqual(std.rm* iterator, std.rm* _Right)
    {
        return *(long*)(iterator) != *(long*)(_Right);
    }

    internal static unsafe std.rn* InitIterator(std.rn* iterator, std.vh._Node* _Pnode, std.vg* _Plist)
    {
        *(std.vh._Node**)(iterator) = _Pnode;
        return (iterator);
    }

    internal static unsafe std.rp* GetBegin(std.um* list, std.rp* result)
    {
        *(long*)(result) = *(long*)(list);
        return (result);
    }

    internal static unsafe std.vn._Node** NextNodeRef(std.vn._Node* _Pnode)
    {
        return (std.vn._Node**)(_Pnode);
    }

    internal static unsafe void Deallocate(std.vo* allocator, std.vn._Node* _Ptr, ulong count)
    {
        delete((void*)(_Ptr));
    }

    internal static unsafe void AssignCount(std.vp* container, ulong _Count, std.rp* _Val)
    {
        // Forwards to FillWithCopies, filling container with _Count copies of _Val.
        FillWithCopies(container, _Count, _Val);
    }

    internal static unsafe std.un* GetNodeValue(std.rq* iterator)
    {
        return (std.un*)(*(long*)(iterator) + 16);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IteratorNotEqual(std.rq* iterator, std.rq* _Right)
    {
        return *(long*)(iterator) != *(long*)(_Right);
    }

    internal static unsafe std.ROMaskPtrIterator* InitIterator(std.ROMaskPtrIterator* iterator, ROMask** _Parg, std._Container_base0* _Pvector)
    {
        *(ROMask***)(iterator) = _Parg;
        return (iterator);
    }

    internal static unsafe std.ROMaskPtrIterator* AdvanceIterator(std.ROMaskPtrIterator* iterator, long _Off)
    {
        *(long*)(iterator) = *(long*)(iterator) + _Off * 8;
        return iterator;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IteratorNotEqual(std.ROMaskPtrIterator* iterator, std.ROMaskPtrIterator* _Right)
    {
        return *(long*)(iterator) != *(long*)(_Right);
    }

    internal static unsafe void DestroyRange(std.Vector4Vector* vector, D3DXVECTOR4* _First, D3DXVECTOR4* _Last)
    {
    }

    internal static unsafe void Deallocate(std.Vector4Allocator* allocator, D3DXVECTOR4* _Ptr, ulong count)
    {
        delete((void*)(_Ptr));
    }

    internal static unsafe void FreeBlock(std.vv* block)
    {
        // Deletes the pointer held in the block's first word. The block itself is not freed and
        // the word is not cleared.
        delete(*(void**)(block));
    }

    internal static unsafe void Destroy(std.vy* value)
    {
    }

    internal static unsafe std.SkeletonNodePtrIterator* InitIterator(std.SkeletonNodePtrIterator* iterator, SkeletonNode** _Parg, std._Container_base0* _Pvector)
    {
        *(SkeletonNode***)(iterator) = _Parg;
        return (iterator);
    }

    internal static unsafe std.FloatIterator* InitIterator(std.FloatIterator* iterator, float* _Parg, std._Container_base0* _Pvector)
    {
        *(float**)(iterator) = _Parg;
        return (iterator);
    }

    internal static unsafe ContactData* Dereference(std.ContactIterator* iterator)
    {
        // Returns the ContactData address stored in the iterator without a range check.
        return *(ContactData**)(iterator);
    }

    /// <summary>
    /// Steps 192 bytes per ContactData. Example: two calls from base B leave B+384.
    /// </summary>
    internal static unsafe std.ContactIterator* Increment(std.ContactIterator* iterator)
    {
        *(long*)(iterator) = *(long*)(iterator) + 192;
        return iterator;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IteratorNotEqual(std.rr* iterator, std.rr* _Right)
    {
        return *(long*)(iterator) != *(long*)(_Right);
    }

    internal static unsafe std.WideString* CopyWideString(std.WideString* target, std.WideString* _Right)
    {
        // Same whole-string request as AssignWideString: start 0 with the largest possible count.
        return AssignWideSubstring((target), (_Right), 0uL, (ulong.MaxValue));
    }

    internal static unsafe ulong MaxSize(std.SkeletonNodePtrAllocator* allocator)
    {
        // Same limit as MaxSize(SkeletonNodePtrVector*): ulong.MaxValue divided by 8, rounded
        // down.
        return (2305843009213693951uL);
    }

    internal static unsafe ulong MaxSize(std.IntAllocator* allocator)
    {
        // Same 2^62 − 1 limit as MaxSize(IntVector*), keeping the allocator and vector limits
        // equal.
        return (4611686018427387903uL);
    }

    internal static unsafe ulong MaxSize(std.FloatAllocator* allocator)
    {
        // Same 2^62 − 1 limit as MaxSize(FloatVector*).
        return (4611686018427387903uL);
    }
}
