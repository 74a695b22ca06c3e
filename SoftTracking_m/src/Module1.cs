/*
 * Low-level helpers work on raw native memory for the neuron-structure types: vectors of pointers
 * (skeleton nodes, spines, neuron branches, neuron spines, active zones, boutons), int, float and
 * IpPoint3D vectors, a linked node list, and locale and exception objects. Vectors are read
 * through their _Myfirst pointer. Base and At helpers turn that pointer into an iterator or an
 * element address, iterators step one element at a time and compare by raw address, and Max
 * helpers report size limits. Allocation goes to typed buffer allocators and release goes to
 * delete by start pointer alone. Delete helpers destroy an object first and free its memory only
 * when bit 0 of flags is set, while ranges of raw pointers get no per-element teardown.
 */
using System.Runtime.CompilerServices;

internal partial class Module1 {
    /// <summary>
    /// Re-runs InitializeNeuron on storage the caller already owns, using the given coordinates,
    /// and returns the same pointer so construction in place can be chained. Nothing is allocated
    /// here.
    /// </summary>
    internal static unsafe Point4AlgNeuron* ResetNeuron(Point4AlgNeuron* self, float x, float y) {
        InitializeNeuron(self, x, y);
        return self;
    }

    [SpecialName]
    internal static unsafe std._Exception_ptr* AssignExceptionPtr(std._Exception_ptr* self, std._Exception_ptr* _Rhs) {
        __ExceptionPtrCopy((void*)self, (void*)_Rhs);
        return self;
    }

    /// <summary>
    /// Placement form of allocation: the requested size is ignored and the caller-supplied address
    /// comes back unchanged. The caller must already own a block large enough for the object it is
    /// about to build there.
    /// </summary>
    internal static unsafe void* @new(ulong __unnamed000, void* _Where) {
        void* _Ptr = _Where;
        return _Ptr;
    }

    /// <summary>
    /// Release that pairs with the placement allocation above. It frees nothing, because the memory
    /// belongs to whoever supplied the address.
    /// </summary>
    internal static unsafe void delete(void* pointer, void* place) {
    }

    internal static unsafe void ReleaseIteratorBase(std._Iterator_base0* self, void* parent) {
    }

    /// <summary>
    /// Links an iterator to its container by copying the container's proxy pointer into the
    /// iterator's own proxy field.
    /// </summary>
    internal static unsafe void AttachIteratorToContainer(std._Iterator_base12* self, std._Container_base12* _Parent) {
        // A null parent leaves the iterator's existing proxy untouched rather than clearing it, so
        // the iterator keeps whatever link it had before the call.
        if (_Parent != null) {
            std._Container_proxy* proxy = _Parent->_Myproxy;
            self->_Myproxy = proxy;
        }
    }

    [SpecialName]
    internal static unsafe std.BasicFacet* AssignBasicFacet(std.BasicFacet* self, std.BasicFacet* other) {
        return self;
    }

    /// <summary>
    /// Teardown is forwarded to DestroyException through a pointer cast, which requires the
    /// exception part to sit at the start of runtime_error. DestroySystemError and
    /// DestroyIosFailure below rely on the same layout rule for their types.
    /// </summary>
    internal static unsafe void DestroyRuntimeError(std.runtime_error* self) {
        DestroyException((std.exception*)self);
    }

    [SpecialName]
    internal static unsafe std.locale* AssignLocale(std.locale* self, std.locale* _Right) {
        self->_Ptr = _Right->_Ptr;
        // AddLocaleReference runs after the copy, so it acts on the newly shared target and
        // registers self as a further user of it.
        AddLocaleReference(self->_Ptr);
        return self;
    }

    internal static unsafe void DestroySystemError(std.system_error* self) {
        DestroyException((std.exception*)self);
    }

    internal static unsafe void DestroyIosFailure(std.ios_base.failure* self) {
        DestroyException((std.exception*)self);
    }

    /// <summary>
    /// Two-stage deletion. DestroyDendrite always runs first, then bit 0 of flags decides whether
    /// the memory is also released. For example, flags 1 destroys and frees the object, while flags
    /// 0 or 2 only destroys it and leaves the storage to the caller.
    /// </summary>
    internal static unsafe void* DeleteDendrite(Dendrite* self, uint flags) {
        DestroyDendrite(self);
        if (((int)flags & 1) != 0) {
            delete((void*)self);
        }

        // The original address is returned in both cases. After a call with bit 0 set it is only
        // an address and must not be dereferenced.
        void* returnValue = self;
        return returnValue;
    }

    /// <summary>
    /// Same destroy-then-maybe-free shape as DeleteDendrite, with DestroyNeuronDendrite doing the
    /// teardown. Only bit 0 of flags is tested, so any other bits have no effect.
    /// </summary>
    internal static unsafe void* DeleteNeuronDendrite(NueronDendrite* self, uint flags) {
        DestroyNeuronDendrite(self);
        if (((int)flags & 1) != 0) {
            delete((void*)self);
        }

        void* returnValue = self;
        return returnValue;
    }

    [SpecialName]
    internal static unsafe std.NativeRange* AssignDb(std.NativeRange* self, std.NativeRange* other) {
        return self;
    }

    [SpecialName]
    internal static unsafe std.SkeletonNodeAllocator* AssignSkeletonNodeAllocator(std.SkeletonNodeAllocator* self, std.SkeletonNodeAllocator* other) {
        return self;
    }

    [SpecialName]
    internal static unsafe std.IntAllocator* AssignIntAllocator(std.IntAllocator* self, std.IntAllocator* other) {
        return self;
    }

    /// <summary>
    /// Writes the vector's first-element pointer into iterator storage supplied by the caller and
    /// returns that same storage, so no iterator is allocated. The result starts at slot 0 of the
    /// vector.
    /// </summary>
    internal static unsafe std.SkeletonNodeIterator* GetSkeletonNodeBase(std.SkeletonNodeVector* self, std.SkeletonNodeIterator* result) {
        std.SkeletonNodeIterator* returnValue;
        SkeletonNode** first = self->_Myfirst;
        result->_Ptr = first;
        returnValue = result;
        return returnValue;
    }

    internal static unsafe void DestroySkeletonNodeStorage(std.SkeletonNodeStorage* self) {
    }

    /// <summary>
    /// Same pattern as GetSkeletonNodeBase, for int vectors: result receives _Myfirst and is
    /// returned to the caller.
    /// </summary>
    internal static unsafe std.IntIterator* GetIntBase(std.IntVector* self, std.IntIterator* result) {
        std.IntIterator* returnValue;
        int* first = self->_Myfirst;
        result->_Ptr = first;
        returnValue = result;
        return returnValue;
    }

    internal static unsafe void DestroyIntStorage(std.IntStorage* self) {
    }

    [SpecialName]
    internal static unsafe std.NativeVector* AssignDj(std.NativeVector* self, std.NativeVector* other) {
        return self;
    }

    /// <summary>
    /// Returns its argument unchanged, so callers can fetch the allocator through the same accessor
    /// shape used elsewhere.
    /// </summary>
    internal static unsafe std.ListElementAllocator* GetListElementAllocator(std.ListElementAllocator* self) {
        return self;
    }

    internal static unsafe void DestroyListStorage(std.ListStorage* self) {
    }

    internal static unsafe std.EdgeDataAllocator* GetEdgeAllocator(std.EdgeDataAllocator* self) {
        return self;
    }

    [SpecialName]
    internal static unsafe std.EdgeDataAllocator* AssignEdgeAllocator(std.EdgeDataAllocator* self, std.EdgeDataAllocator* other) {
        return self;
    }

    /// <summary>
    /// Begin position for Spine pointer vectors, built the same way: _Myfirst is stored into the
    /// caller's iterator, which is then returned.
    /// </summary>
    internal static unsafe std.SpineIterator* GetSpineBase(std.SpineVector* self, std.SpineIterator* result) {
        std.SpineIterator* returnValue;
        Spine** first = self->_Myfirst;
        result->_Ptr = first;
        returnValue = result;
        return returnValue;
    }

    internal static unsafe void DestroySpineStorage(std.SpineStorage* self) {
    }

    [SpecialName]
    internal static unsafe std.SpineAllocator* AssignSpineAllocator(std.SpineAllocator* self, std.SpineAllocator* other) {
        return self;
    }

    /// <summary>
    /// Begin position for IpPoint3D vectors. Unlike the pointer vectors, the iterator here
    /// addresses whole IpPoint3D values.
    /// </summary>
    internal static unsafe std.IpPointIterator* GetIpPointBase(std.IpPointVector* self, std.IpPointIterator* result) {
        std.IpPointIterator* returnValue;
        IpPoint3D* first = self->_Myfirst;
        result->_Ptr = first;
        returnValue = result;
        return returnValue;
    }

    internal static unsafe void DestroyIpPointStorage(std.IpPointStorage* self) {
    }

    [SpecialName]
    internal static unsafe std.IpPointAllocator* AssignIpPointAllocator(std.IpPointAllocator* self, std.IpPointAllocator* other) {
        return self;
    }

    [SpecialName]
    internal static unsafe std.NativeElement* AssignEl(std.NativeElement* self, std.NativeElement* other) {
        return self;
    }

    /// <summary>
    /// Releases the buffer through delete using its start pointer alone; the element count argument
    /// is never read. The pointer passed in must therefore be exactly the one AllocateSkeletonNodes
    /// returned.
    /// </summary>
    internal static unsafe void DeallocateSkeletonNodes(std.SkeletonNodeAllocator* self, SkeletonNode** _Ptr, ulong __unnamed001) {
        delete((void*)_Ptr);
    }

    /// <summary>
    /// Forwards the element count to AllocateSkeletonNodeBuffer with 0 as the second argument. The
    /// allocator object itself is not consulted.
    /// </summary>
    internal static unsafe SkeletonNode** AllocateSkeletonNodes(std.SkeletonNodeAllocator* self, ulong _Count) {
        SkeletonNode** returnValue = AllocateSkeletonNodeBuffer(_Count, 0L);
        return returnValue;
    }

    /// <summary>
    /// Int counterpart of DeallocateSkeletonNodes; the count is ignored and only the start pointer
    /// is released.
    /// </summary>
    internal static unsafe void DeallocateInts(std.IntAllocator* self, int* _Ptr, ulong __unnamed001) {
        delete((void*)_Ptr);
    }

    /// <summary>
    /// Forwards the count to AllocateIntBuffer. DeallocateInts is the matching release.
    /// </summary>
    internal static unsafe int* AllocateInts(std.IntAllocator* self, ulong _Count) {
        int* returnValue = AllocateIntBuffer(_Count, 0L);
        return returnValue;
    }

    /// <summary>
    /// Reports the largest element count the vector accepts. The constant equals ulong.MaxValue
    /// divided by 8 and rounded down, so that count multiplied by an 8-byte element still fits in
    /// 64 bits.
    /// </summary>
    internal static unsafe ulong MaxSkeletonNodeCount(std.SkeletonNodeVector* self) {
        ulong maxCount = 2305843009213693951uL;
        ulong returnValue;
        // The comparison keeps a floor of 1, so a zero limit would become 1. With the positive
        // constant here the first branch is taken every time, and the constant itself is returned.
        if (0uL < maxCount) {
            returnValue = maxCount;
        } else {
            returnValue = 1uL;
        }

        ulong result = returnValue;
        return result;
    }

    /// <summary>
    /// Receives a range of pointer slots but writes none of them. Only a scalar-pointer tag value
    /// is copied locally.
    /// </summary>
    internal static unsafe void FillSkeletonNodeRange(std.SkeletonNodeVector* self, SkeletonNode** _First, SkeletonNode** _Last) {
        std._Scalar_ptr_iterator_tag tag;
        std._Scalar_ptr_iterator_tag copy = tag;
    }

    /// <summary>
    /// Limit for int vectors: ulong.MaxValue divided by 4 and rounded down, so count × sizeof(int)
    /// cannot exceed 64 bits. It has the same floor-of-one structure as MaxSkeletonNodeCount, and
    /// the constant is always the result.
    /// </summary>
    internal static unsafe ulong MaxIntCount(std.IntVector* self) {
        ulong maxCount = 4611686018427387903uL;
        ulong returnValue;
        if (0uL < maxCount) {
            returnValue = maxCount;
        } else {
            returnValue = 1uL;
        }

        ulong result = returnValue;
        return result;
    }

    internal static unsafe void FillIntRange(std.IntVector* self, int* _First, int* _Last) {
        std._Scalar_ptr_iterator_tag tag;
        std._Scalar_ptr_iterator_tag copy = tag;
    }

    [SpecialName]
    internal static unsafe std.ListElementAllocator* AssignListElementAllocator(std.ListElementAllocator* self, std.ListElementAllocator* other) {
        return self;
    }

    /// <summary>
    /// Frees a list node block by its start pointer; the count argument is unused.
    /// </summary>
    internal static unsafe void DeallocateNodes(std.NodeAllocator* self, std.NodeList._Node* _Ptr, ulong __unnamed001) {
        delete((void*)_Ptr);
    }

    /// <summary>
    /// Same release path for EdgeData blocks: delete on the start pointer, with the count ignored.
    /// </summary>
    internal static unsafe void DeallocateEdgeData(std.EdgeDataAllocator* self, EdgeData* _Ptr, ulong __unnamed001) {
        delete((void*)_Ptr);
    }

    /// <summary>
    /// Spine vectors also hold pointers, so they report the same limit as MaxSkeletonNodeCount.
    /// </summary>
    internal static unsafe ulong MaxSpineCount(std.SpineVector* self) {
        ulong maxCount = 2305843009213693951uL;
        ulong returnValue;
        if (0uL < maxCount) {
            returnValue = maxCount;
        } else {
            returnValue = 1uL;
        }

        ulong result = returnValue;
        return result;
    }

    internal static unsafe void FillSpineRange(std.SpineVector* self, Spine** _First, Spine** _Last) {
        std._Scalar_ptr_iterator_tag tag;
        std._Scalar_ptr_iterator_tag copy = tag;
    }

    internal static unsafe void DeallocateSpines(std.SpineAllocator* self, Spine** _Ptr, ulong __unnamed001) {
        delete((void*)_Ptr);
    }

    /// <summary>
    /// Spine buffers come from AllocateSpineBuffer, with 0 as its second argument. DeallocateSpines
    /// releases them by start pointer.
    /// </summary>
    internal static unsafe Spine** AllocateSpines(std.SpineAllocator* self, ulong _Count) {
        Spine** returnValue = AllocateSpineBuffer(_Count, 0L);
        return returnValue;
    }

    /// <summary>
    /// Limit for IpPoint3D vectors: the constant equals ulong.MaxValue divided by 12, rounded down.
    /// The floor-of-one check again always selects the constant.
    /// </summary>
    internal static unsafe ulong MaxIpPointCount(std.IpPointVector* self) {
        ulong maxCount = 1537228672809129301uL;
        ulong returnValue;
        if (0uL < maxCount) {
            returnValue = maxCount;
        } else {
            returnValue = 1uL;
        }

        ulong result = returnValue;
        return result;
    }

    internal static unsafe void DeallocateIpPoints(std.IpPointAllocator* self, IpPoint3D* _Ptr, ulong __unnamed001) {
        delete((void*)_Ptr);
    }

    /// <summary>
    /// Forwards the count to AllocateIpPointBuffer. The returned block is later released by
    /// DeallocateIpPoints.
    /// </summary>
    internal static unsafe IpPoint3D* AllocateIpPoints(std.IpPointAllocator* self, ulong _Count) {
        IpPoint3D* returnValue = AllocateIpPointBuffer(_Count, 0L);
        return returnValue;
    }

    /// <summary>
    /// Iterator constructor that stores only the position. The owning-vector argument is not
    /// recorded, so the iterator carries nothing but a raw pointer; the Int, Spine and IpPoint
    /// constructors below behave the same way.
    /// </summary>
    internal static unsafe std.SkeletonNodeIterator* InitSkeletonNodeIterator(std.SkeletonNodeIterator* self, SkeletonNode** _Parg, std._Container_base0* _Pvector) {
        self->_Ptr = _Parg;
        return self;
    }

    internal static unsafe std.IntIterator* InitIntIterator(std.IntIterator* self, int* _Parg, std._Container_base0* _Pvector) {
        self->_Ptr = _Parg;
        return self;
    }

    internal static unsafe std.SpineIterator* InitSpineIterator(std.SpineIterator* self, Spine** _Parg, std._Container_base0* _Pvector) {
        self->_Ptr = _Parg;
        return self;
    }

    internal static unsafe std.IpPointIterator* InitIpPointIterator(std.IpPointIterator* self, IpPoint3D* _Parg, std._Container_base0* _Pvector) {
        self->_Ptr = _Parg;
        return self;
    }

    /// <summary>
    /// Returns true when the two iterators address different elements. Equal pointers give samePtr
    /// 1, which is nonzero, so the byte becomes 1 and the == 0 test yields false. Unequal pointers
    /// give 0, and the result is true.
    /// </summary>
    internal static unsafe bool IsIpPointIteratorNotEqual(std.IpPointIterator* self, std.IpPointIterator* _Right) {
        int samePtr;
        if (self->_Ptr == _Right->_Ptr) {
            samePtr = 1;
        } else {
            samePtr = 0;
        }

        bool result = (byte)((samePtr != 0) ? 1u : 0u) == 0;
        return result;
    }

    /// <summary>
    /// Allocator-side limit. It equals MaxSkeletonNodeCount, so the vector and its allocator agree
    /// on the largest request.
    /// </summary>
    internal static unsafe ulong MaxSkeletonNodeAllocCount(std.SkeletonNodeAllocator* self) {
        ulong maxCount = 2305843009213693951uL;
        ulong returnValue;
        if (0uL < maxCount) {
            returnValue = maxCount;
        } else {
            returnValue = 1uL;
        }

        ulong result = returnValue;
        return result;
    }

    internal static unsafe ulong MaxIntAllocCount(std.IntAllocator* self) {
        ulong maxCount = 4611686018427387903uL;
        ulong returnValue;
        if (0uL < maxCount) {
            returnValue = maxCount;
        } else {
            returnValue = 1uL;
        }

        ulong result = returnValue;
        return result;
    }

    /// <summary>
    /// Reinterprets the node address as the address of its first field, which is then treated as
    /// the next-node link. This holds only if every _Node begins with a _Node* field.
    /// </summary>
    internal static unsafe std.NodeList._Node** GetNodePointer(std.NodeList._Node* _Pnode) {
        std.NodeList._Node** _Next = (std.NodeList._Node**)_Pnode;
        return _Next;
    }

    /// <summary>
    /// Reads the passed value into a local and then discards it. Self is returned without any of
    /// its fields being set.
    /// </summary>
    internal static unsafe std.NodeList* InitNodeList(std.NodeList* self, std.ListValue* _Parg, std.ListElementAllocator* _Al) {
        std.ListValue value = *_Parg;
        return self;
    }

    /// <summary>
    /// Node blocks come from AllocateNodeBuffer with the requested count. DeallocateNodes frees
    /// them by start pointer.
    /// </summary>
    internal static unsafe std.NodeList._Node* AllocateNodes(std.NodeAllocator* self, ulong _Count) {
        std.NodeList._Node* returnValue = AllocateNodeBuffer(_Count, 0L);
        return returnValue;
    }

    internal static unsafe ulong MaxSpineAllocCount(std.SpineAllocator* self) {
        ulong maxCount = 2305843009213693951uL;
        ulong returnValue;
        if (0uL < maxCount) {
            returnValue = maxCount;
        } else {
            returnValue = 1uL;
        }

        ulong result = returnValue;
        return result;
    }

    internal static unsafe ulong MaxIpPointAllocCount(std.IpPointAllocator* self) {
        ulong maxCount = 1537228672809129301uL;
        ulong returnValue;
        if (0uL < maxCount) {
            returnValue = maxCount;
        } else {
            returnValue = 1uL;
        }

        ulong result = returnValue;
        return result;
    }

    /// <summary>
    /// Plain address equality. The byte cast keeps 1 for true and 0 for false, so the result is
    /// exactly self-&gt;_Ptr == _Right-&gt;_Ptr.
    /// </summary>
    internal static unsafe bool IsIpPointIteratorEqual(std.IpPointIterator* self, std.IpPointIterator* _Right) {
        int samePtr;
        if (self->_Ptr == _Right->_Ptr) {
            samePtr = 1;
        } else {
            samePtr = 0;
        }

        bool result = (byte)samePtr != 0;
        return result;
    }

    /// <summary>
    /// Stores the node pointer in the iterator; the list argument is not kept.
    /// </summary>
    internal static unsafe std.NodeIterator* InitNodeIterator(std.NodeIterator* self, std.NodeList._Node* _Pnode, std.ListContainer* _Plist) {
        self->_Ptr = _Pnode;
        return self;
    }

    /// <summary>
    /// ListIterator equality compares the _Ptr field, while the base-iterator helpers further down
    /// read and write _Myptr.
    /// </summary>
    internal static unsafe bool IsListIteratorEqual(std.ListIterator* self, std.ListIterator* _Right) {
        int samePtr;
        if (self->_Ptr == _Right->_Ptr) {
            samePtr = 1;
        } else {
            samePtr = 0;
        }

        bool result = (byte)samePtr != 0;
        return result;
    }

    /// <summary>
    /// Negation of IsListIteratorEqual using the same samePtr trace: it returns true only when the
    /// two _Ptr values differ.
    /// </summary>
    internal static unsafe bool IsListIteratorNotEqual(std.ListIterator* self, std.ListIterator* _Right) {
        int samePtr;
        if (self->_Ptr == _Right->_Ptr) {
            samePtr = 1;
        } else {
            samePtr = 0;
        }

        bool result = (byte)((samePtr != 0) ? 1u : 0u) == 0;
        return result;
    }

    internal static unsafe std.ListValueHolder* InitListValue(std.ListValueHolder* self, std.ListValue _Parg) {
        return self;
    }

    internal static unsafe void ReleaseIpPointIterator(std.IpPointIterator* self, std.IpPointIterator* other) {
    }

    /// <summary>
    /// Stores the node in _Ptr and ignores the list argument. This is the field the list equality
    /// helpers above compare.
    /// </summary>
    internal static unsafe std.ListIterator* InitListIterator(std.ListIterator* self, std.NodeList._Node* _Pnode, std.ListContainer* _Plist) {
        self->_Ptr = _Pnode;
        return self;
    }

    /// <summary>
    /// Advancing is done on the base view through a pointer cast, which requires ListIterator to
    /// begin with the ListIteratorBase layout. The iterator is changed in place and returned for
    /// chaining.
    /// </summary>
    internal static unsafe std.ListIterator* IncrementListIterator(std.ListIterator* self) {
        AdvanceListIterator((std.ListIteratorBase*)self);
        std.ListIterator* returnValue = self;
        return returnValue;
    }

    /// <summary>
    /// Returns the node currently held in the base iterator's _Myptr.
    /// </summary>
    internal static unsafe std.NodeList._Node* GetListNode(std.ListIteratorBase* self) {
        std.NodeList._Node* myptr = self->_Myptr;
        return myptr;
    }

    /// <summary>
    /// Sets _Myptr, which is the field GetListNode reads back; the list argument is not stored.
    /// </summary>
    internal static unsafe std.ListIteratorBase* InitListNodeIterator(std.ListIteratorBase* self, std.NodeList._Node* _Pnode, std.ListContainer* _Plist) {
        self->_Myptr = _Pnode;
        return self;
    }

    /// <summary>
    /// Destroying a range of raw pointers does no per-element work. The objects the pointers refer
    /// to are not destroyed here, and the Int and Spine variants below behave the same way.
    /// </summary>
    internal static unsafe void DestroySkeletonNodeRange(SkeletonNode** _First, SkeletonNode** _Last, std.SkeletonNodeAllocator* _Al) {
        std._Scalar_ptr_iterator_tag tag;
        std._Scalar_ptr_iterator_tag copy = tag;
    }

    internal static unsafe void DestroyIntRange(int* _First, int* _Last, std.IntAllocator* _Al) {
        std._Scalar_ptr_iterator_tag tag;
        std._Scalar_ptr_iterator_tag copy = tag;
    }

    internal static unsafe void DestroySpineRange(Spine** _First, Spine** _Last, std.SpineAllocator* _Al) {
        std._Scalar_ptr_iterator_tag tag;
        std._Scalar_ptr_iterator_tag copy = tag;
    }

    /// <summary>
    /// Swaps two bytes through a saved copy of the left value. For example, *_Left = 5 and *_Right
    /// = -3 end up as -3 and 5. If both arguments are the same address, the byte is written back
    /// unchanged.
    /// </summary>
    internal static unsafe void SwapSBytes(sbyte* _Left, sbyte* _Right) {
        sbyte b = *_Left;
        sbyte* num = _Left;
        sbyte b2 = *_Right;
        *num = b2;
        sbyte* num2 = _Right;
        sbyte b3 = b;
        *num2 = b3;
    }

    internal static unsafe std.ListElement* GetListElementPointer(std.ListElement* _Val) {
        return _Val;
    }

    internal static unsafe void DestroyListElementAt(std.ListElementAllocator* _Alval, std.ListElement* _Pdest) {
    }

    internal static unsafe std.NodeAllocator* InitNodeAllocator(std.NodeAllocator* self, std.ListElementAllocator* other) {
        return self;
    }

    internal static unsafe void DestroyListElement(std.ListElementAllocator* self, std.ListElement* _Ptr) {
    }

    /// <summary>
    /// Builds a non-scalar pointer tag and passes it to CopySkeletonNodesTagged together with the
    /// same range, destination and allocator. The copying is done by that call, and its result is
    /// returned unchanged.
    /// </summary>
    internal static unsafe SkeletonNode** CopySkeletonNodes(std.SkeletonNodeIterator _First, std.SkeletonNodeIterator _Last, SkeletonNode** _Dest, std.SkeletonNodeAllocator* _Al) {
        std._Nonscalar_ptr_iterator_tag tag;
        std._Nonscalar_ptr_iterator_tag copy = tag;
        SkeletonNode** returnValue = CopySkeletonNodesTagged(_First, _Last, _Dest, _Al, copy);
        return returnValue;
    }

    /// <summary>
    /// Same forwarding for int ranges, with CopyIntsTagged doing the copy.
    /// </summary>
    internal static unsafe int* CopyInts(std.IntIterator _First, std.IntIterator _Last, int* _Dest, std.IntAllocator* _Al) {
        std._Nonscalar_ptr_iterator_tag tag;
        std._Nonscalar_ptr_iterator_tag copy = tag;
        int* returnValue = CopyIntsTagged(_First, _Last, _Dest, _Al, copy);
        return returnValue;
    }

    /// <summary>
    /// Same forwarding for Spine pointer ranges, with CopySpinesTagged doing the copy.
    /// </summary>
    internal static unsafe Spine** CopySpines(std.SpineIterator _First, std.SpineIterator _Last, Spine** _Dest, std.SpineAllocator* _Al) {
        std._Nonscalar_ptr_iterator_tag tag;
        std._Nonscalar_ptr_iterator_tag copy = tag;
        Spine** returnValue = CopySpinesTagged(_First, _Last, _Dest, _Al, copy);
        return returnValue;
    }

    internal static unsafe Spine** GetSpinePointer(Spine** _Arg) {
        return _Arg;
    }

    /// <summary>
    /// Same forwarding for IpPoint3D ranges, with CopyIpPointsTagged doing the copy.
    /// </summary>
    internal static unsafe IpPoint3D* CopyIpPoints(std.IpPointIterator _First, std.IpPointIterator _Last, IpPoint3D* _Dest, std.IpPointAllocator* _Al) {
        std._Nonscalar_ptr_iterator_tag tag;
        std._Nonscalar_ptr_iterator_tag copy = tag;
        IpPoint3D* returnValue = CopyIpPointsTagged(_First, _Last, _Dest, _Al, copy);
        return returnValue;
    }

    /// <summary>
    /// IpPoint3D and EdgeData ranges get the non-scalar tag, while ranges of int and of
    /// SkeletonNode, Spine, NeuronBranch, NeuronSpine, ActiveZone and Bouton pointers get the
    /// scalar tag. The returned tag carries no data, only its type.
    /// </summary>
    internal static unsafe std._Nonscalar_ptr_iterator_tag GetIpPointTag(IpPoint3D* first, IpPoint3D* last) {
        std._Nonscalar_ptr_iterator_tag tag;
        std._Nonscalar_ptr_iterator_tag copy = tag;
        return copy;
    }

    internal static unsafe std._Scalar_ptr_iterator_tag GetSkeletonNodeTag(SkeletonNode** first, SkeletonNode** last) {
        std._Scalar_ptr_iterator_tag tag;
        std._Scalar_ptr_iterator_tag copy = tag;
        return copy;
    }

    /// <summary>
    /// Scalar-tagged range destruction has an empty body, matching the untagged range helpers
    /// above.
    /// </summary>
    internal static unsafe void DestroySkeletonNodeRangeTagged(SkeletonNode** _First, SkeletonNode** _Last, std.SkeletonNodeAllocator* _Al, std._Scalar_ptr_iterator_tag __unnamed003) {
    }

    internal static unsafe std._Scalar_ptr_iterator_tag GetIntTag(int* first, int* last) {
        std._Scalar_ptr_iterator_tag tag;
        std._Scalar_ptr_iterator_tag copy = tag;
        return copy;
    }

    internal static unsafe void DestroyIntRangeTagged(int* _First, int* _Last, std.IntAllocator* _Al, std._Scalar_ptr_iterator_tag __unnamed003) {
    }

    internal static unsafe std._Nonscalar_ptr_iterator_tag GetEdgeDataTag(EdgeData* first, EdgeData* last) {
        std._Nonscalar_ptr_iterator_tag tag;
        std._Nonscalar_ptr_iterator_tag copy = tag;
        return copy;
    }

    internal static unsafe std._Scalar_ptr_iterator_tag GetSpineTag(Spine** first, Spine** last) {
        std._Scalar_ptr_iterator_tag tag;
        std._Scalar_ptr_iterator_tag copy = tag;
        return copy;
    }

    internal static unsafe void DestroySpineRangeTagged(Spine** _First, Spine** _Last, std.SpineAllocator* _Al, std._Scalar_ptr_iterator_tag __unnamed003) {
    }

    internal static unsafe sbyte* GetSBytePointer(sbyte* _Arg) {
        return _Arg;
    }

    internal static unsafe void DestroyListElementPtr(std.ListElement* _Ptr) {
    }

    /// <summary>
    /// Iterator-based tag queries yield the non-scalar tag whatever arguments are passed; neither
    /// argument is read.
    /// </summary>
    internal static unsafe std._Nonscalar_ptr_iterator_tag GetSkeletonNodeIteratorTag(std.SkeletonNodeIterator* iterator, SkeletonNode*** pointer) {
        std._Nonscalar_ptr_iterator_tag tag;
        std._Nonscalar_ptr_iterator_tag copy = tag;
        return copy;
    }

    internal static unsafe std._Nonscalar_ptr_iterator_tag GetIntIteratorTag(std.IntIterator* iterator, int** pointer) {
        std._Nonscalar_ptr_iterator_tag tag;
        std._Nonscalar_ptr_iterator_tag copy = tag;
        return copy;
    }

    internal static unsafe std._Nonscalar_ptr_iterator_tag GetSpineIteratorTag(std.SpineIterator* iterator, Spine*** pointer) {
        std._Nonscalar_ptr_iterator_tag tag;
        std._Nonscalar_ptr_iterator_tag copy = tag;
        return copy;
    }

    internal static unsafe std._Nonscalar_ptr_iterator_tag GetIpPointIteratorTag(std.IpPointIterator* iterator, IpPoint3D** pointer) {
        std._Nonscalar_ptr_iterator_tag tag;
        std._Nonscalar_ptr_iterator_tag copy = tag;
        return copy;
    }

    /// <summary>
    /// Unlike the pointer-slot helpers, IpPoint3D elements are torn down: the target address goes
    /// to ReleaseIpPoint, and the allocator argument is unused.
    /// </summary>
    internal static unsafe void DestroyIpPointAt(std.IpPointAllocator* _Alval, IpPoint3D* _Pdest) {
        ReleaseIpPoint(_Pdest);
    }

    /// <summary>
    /// Same teardown through ReleaseIpPoint, reached through the allocator-member form.
    /// </summary>
    internal static unsafe void DestroyIpPoint(std.IpPointAllocator* self, IpPoint3D* _Ptr) {
        ReleaseIpPoint(_Ptr);
    }

    /// <summary>
    /// Returns the raw slot pointer the iterator currently holds.
    /// </summary>
    internal static unsafe SkeletonNode** GetSkeletonNodePointer(std.SkeletonNodeIterator* self) {
        SkeletonNode** ptr = self->_Ptr;
        return ptr;
    }

    /// <summary>
    /// Steps one slot forward, which moves the address by the size of one SkeletonNode pointer. The
    /// iterator is changed in place and returned.
    /// </summary>
    internal static unsafe std.SkeletonNodeIterator* IncrementSkeletonNodeIterator(std.SkeletonNodeIterator* self) {
        self->_Ptr += 1;
        return self;
    }

    /// <summary>
    /// True when the positions differ, by the same samePtr trace as IsIpPointIteratorNotEqual.
    /// </summary>
    internal static unsafe bool IsSkeletonNodeIteratorNotEqual(std.SkeletonNodeIterator* self, std.SkeletonNodeIterator* _Right) {
        int samePtr;
        if (self->_Ptr == _Right->_Ptr) {
            samePtr = 1;
        } else {
            samePtr = 0;
        }

        bool result = (byte)((samePtr != 0) ? 1u : 0u) == 0;
        return result;
    }

    internal static unsafe int* GetIntPointer(std.IntIterator* self) {
        int* ptr = self->_Ptr;
        return ptr;
    }

    /// <summary>
    /// Moves to the next int, so the address grows by 4 bytes.
    /// </summary>
    internal static unsafe std.IntIterator* IncrementIntIterator(std.IntIterator* self) {
        self->_Ptr += 1;
        return self;
    }

    internal static unsafe bool IsIntIteratorNotEqual(std.IntIterator* self, std.IntIterator* _Right) {
        int samePtr;
        if (self->_Ptr == _Right->_Ptr) {
            samePtr = 1;
        } else {
            samePtr = 0;
        }

        bool result = (byte)((samePtr != 0) ? 1u : 0u) == 0;
        return result;
    }

    internal static unsafe Spine** GetSpinePointerFromIterator(std.SpineIterator* self) {
        Spine** ptr = self->_Ptr;
        return ptr;
    }

    /// <summary>
    /// Moves to the next Spine pointer slot and returns the same iterator.
    /// </summary>
    internal static unsafe std.SpineIterator* IncrementSpineIterator(std.SpineIterator* self) {
        self->_Ptr += 1;
        return self;
    }

    internal static unsafe bool IsSpineIteratorNotEqual(std.SpineIterator* self, std.SpineIterator* _Right) {
        int samePtr;
        if (self->_Ptr == _Right->_Ptr) {
            samePtr = 1;
        } else {
            samePtr = 0;
        }

        bool result = (byte)((samePtr != 0) ? 1u : 0u) == 0;
        return result;
    }

    internal static unsafe IpPoint3D* GetIpPointPointer(std.IpPointIterator* self) {
        IpPoint3D* ptr = self->_Ptr;
        return ptr;
    }

    /// <summary>
    /// Advances by one whole IpPoint3D, so the address grows by that struct's size.
    /// </summary>
    internal static unsafe std.IpPointIterator* IncrementIpPointIterator(std.IpPointIterator* self) {
        self->_Ptr += 1;
        return self;
    }

    /// <summary>
    /// True only when both iterators hold the same slot address; the byte cast keeps 1 and 0 as
    /// they are.
    /// </summary>
    internal static unsafe bool IsSkeletonNodeIteratorEqual(std.SkeletonNodeIterator* self, std.SkeletonNodeIterator* _Right) {
        int samePtr;
        if (self->_Ptr == _Right->_Ptr) {
            samePtr = 1;
        } else {
            samePtr = 0;
        }

        bool result = (byte)samePtr != 0;
        return result;
    }

    internal static unsafe bool IsIntIteratorEqual(std.IntIterator* self, std.IntIterator* _Right) {
        int samePtr;
        if (self->_Ptr == _Right->_Ptr) {
            samePtr = 1;
        } else {
            samePtr = 0;
        }

        bool result = (byte)samePtr != 0;
        return result;
    }

    internal static unsafe bool IsSpineIteratorEqual(std.SpineIterator* self, std.SpineIterator* _Right) {
        int samePtr;
        if (self->_Ptr == _Right->_Ptr) {
            samePtr = 1;
        } else {
            samePtr = 0;
        }

        bool result = (byte)samePtr != 0;
        return result;
    }

    internal static unsafe void ReleaseSkeletonNodeIterator(std.SkeletonNodeIterator* self, std.SkeletonNodeIterator* other) {
    }

    internal static unsafe void ReleaseIntIterator(std.IntIterator* self, std.IntIterator* other) {
    }

    internal static unsafe void ReleaseSpineIterator(std.SpineIterator* self, std.SpineIterator* other) {
    }

    internal static unsafe void DestroySkeletonNodeSlot(std.SkeletonNodeAllocator* _Alval, SkeletonNode** _Pdest) {
    }

    internal static unsafe void DestroyIntSlot(std.IntAllocator* _Alval, int* _Pdest) {
    }

    internal static unsafe void DestroySpineSlot(std.SpineAllocator* _Alval, Spine** _Pdest) {
    }

    /// <summary>
    /// Destroys one IpPoint3D in place through ReleaseIpPoint without freeing its memory.
    /// </summary>
    internal static unsafe void DestroyIpPointSlot(IpPoint3D* _Ptr) {
        ReleaseIpPoint(_Ptr);
    }

    /// <summary>
    /// Same destroy-then-maybe-free shape as DeleteDendrite, using ReleaseIpPoint for teardown and
    /// bit 0 of flags to decide whether to free.
    /// </summary>
    internal static unsafe void* DeleteIpPoint(IpPoint3D* self, uint flags) {
        ReleaseIpPoint(self);
        if (((int)flags & 1) != 0) {
            delete((void*)self);
        }

        void* returnValue = self;
        return returnValue;
    }

    /// <summary>
    /// Release hooks for pointer slots have empty bodies, so the pointed-to objects are left as
    /// they are.
    /// </summary>
    internal static unsafe void ReleaseSkeletonNodes(std.SkeletonNodeAllocator* self, SkeletonNode** _Ptr) {
    }

    internal static unsafe void ReleaseInts(std.IntAllocator* self, int* _Ptr) {
    }

    internal static unsafe void ReleaseSpines(std.SpineAllocator* self, Spine** _Ptr) {
    }

    /// <summary>
    /// Identity helpers: each returns its argument unchanged.
    /// </summary>
    internal static unsafe SkeletonNode** GetSkeletonNodeArg(SkeletonNode** _Arg) {
        return _Arg;
    }

    internal static unsafe int* GetIntArg(int* _Arg) {
        return _Arg;
    }

    internal static unsafe IpPoint3D* GetIpPointArg(IpPoint3D* _Arg) {
        return _Arg;
    }

    internal static unsafe void DestroySkeletonNodeSlotPtr(SkeletonNode** _Ptr) {
    }

    internal static unsafe void DestroyIntPtr(int* _Ptr) {
    }

    internal static unsafe void DestroySpinePtr(Spine** _Ptr) {
    }

    /// <summary>
    /// Reinterprets a Dendrite as its spine vector, which requires that vector to be the first
    /// member of the Dendrite layout. No data is copied, so writes through the result change the
    /// dendrite itself.
    /// </summary>
    internal static unsafe std.SpineVector* CastToSpineBase(Dendrite* self) {
        std.SpineVector* result = (std.SpineVector*)self;
        return result;
    }

    /// <summary>
    /// Pointer arithmetic scales _Pos by the element size. For example, _Pos 3 on floats is
    /// _Myfirst plus 12 bytes. No range test is made, so _Pos must be below the element count.
    /// </summary>
    internal static unsafe float* GetFloatAt(std.FloatVector* self, ulong _Pos) {
        float* result = self->_Myfirst + _Pos;
        return result;
    }

    /// <summary>
    /// Same indexing rule for Spine pointers. The result is the slot's address, so the caller
    /// dereferences it once to reach the Spine.
    /// </summary>
    internal static unsafe Spine** GetSpineAt(std.SpineVector* self, ulong _Pos) {
        Spine** result = self->_Myfirst + _Pos;
        return result;
    }

    /// <summary>
    /// Indexing over IpPoint3D values; each step of _Pos moves one whole struct.
    /// </summary>
    internal static unsafe IpPoint3D* GetIpPointAt(std.IpPointVector* self, ulong _Pos) {
        IpPoint3D* result = self->_Myfirst + _Pos;
        return result;
    }

    /// <summary>
    /// Returns the length stored in the spine's _head member.
    /// </summary>
    internal static unsafe float GetSpineValue(NeuronSpine* self) {
        float result = self->_head._length;
        return result;
    }

    /// <summary>
    /// Same indexing rule as GetFloatAt, over NeuronBranch pointers. NeuronSpine slots below use
    /// the same rule.
    /// </summary>
    internal static unsafe NeuronBranch** GetNeuronBranchAt(std.NeuronBranchVector* self, ulong _Pos) {
        NeuronBranch** result = self->_Myfirst + _Pos;
        return result;
    }

    internal static unsafe NeuronSpine** GetNeuronSpineAt(std.NeuronSpineVector* self, ulong _Pos) {
        NeuronSpine** result = self->_Myfirst + _Pos;
        return result;
    }

    internal static unsafe void DestroyNeuronBranchStorage(std.NeuronBranchStorage* self) {
    }

    internal static unsafe void DestroyNeuronSpineStorage(std.NeuronSpineStorage* self) {
    }

    internal static unsafe void FillNeuronBranchRange(std.NeuronBranchVector* self, NeuronBranch** _First, NeuronBranch** _Last) {
        std._Scalar_ptr_iterator_tag tag;
        std._Scalar_ptr_iterator_tag copy = tag;
    }

    /// <summary>
    /// NeuronBranch pointer buffers are freed by start pointer only; the count is ignored.
    /// </summary>
    internal static unsafe void DeallocateNeuronBranches(std.NeuronBranchAllocator* self, NeuronBranch** _Ptr, ulong __unnamed001) {
        delete((void*)_Ptr);
    }

    internal static unsafe void FillNeuronSpineRange(std.NeuronSpineVector* self, NeuronSpine** _First, NeuronSpine** _Last) {
        std._Scalar_ptr_iterator_tag tag;
        std._Scalar_ptr_iterator_tag copy = tag;
    }

    /// <summary>
    /// NeuronSpine pointer buffers are released the same way.
    /// </summary>
    internal static unsafe void DeallocateNeuronSpines(std.NeuronSpineAllocator* self, NeuronSpine** _Ptr, ulong __unnamed001) {
        delete((void*)_Ptr);
    }

    internal static unsafe void DestroyNeuronBranchRange(NeuronBranch** _First, NeuronBranch** _Last, std.NeuronBranchAllocator* _Al) {
        std._Scalar_ptr_iterator_tag tag;
        std._Scalar_ptr_iterator_tag copy = tag;
    }

    internal static unsafe void DestroyNeuronSpineRange(NeuronSpine** _First, NeuronSpine** _Last, std.NeuronSpineAllocator* _Al) {
        std._Scalar_ptr_iterator_tag tag;
        std._Scalar_ptr_iterator_tag copy = tag;
    }

    internal static unsafe std._Scalar_ptr_iterator_tag GetNeuronBranchTag(NeuronBranch** first, NeuronBranch** last) {
        std._Scalar_ptr_iterator_tag tag;
        std._Scalar_ptr_iterator_tag copy = tag;
        return copy;
    }

    internal static unsafe void DestroyNeuronBranchRangeTagged(NeuronBranch** _First, NeuronBranch** _Last, std.NeuronBranchAllocator* _Al, std._Scalar_ptr_iterator_tag __unnamed003) {
    }

    internal static unsafe std._Scalar_ptr_iterator_tag GetNeuronSpineTag(NeuronSpine** first, NeuronSpine** last) {
        std._Scalar_ptr_iterator_tag tag;
        std._Scalar_ptr_iterator_tag copy = tag;
        return copy;
    }

    internal static unsafe void DestroyNeuronSpineRangeTagged(NeuronSpine** _First, NeuronSpine** _Last, std.NeuronSpineAllocator* _Al, std._Scalar_ptr_iterator_tag __unnamed003) {
    }

    /// <summary>
    /// Same two-stage deletion pattern, with ReleaseBouton as the teardown step and bit 0 of flags
    /// deciding whether the memory is freed.
    /// </summary>
    internal static unsafe void* DeleteBouton(Bouton* self, uint flags) {
        ReleaseBouton(self);
        if (((int)flags & 1) != 0) {
            delete((void*)self);
        }

        void* returnValue = self;
        return returnValue;
    }

    /// <summary>
    /// Slot address for position _Pos in a Bouton pointer vector; the caller must keep _Pos within
    /// the element count.
    /// </summary>
    internal static unsafe Bouton** GetBoutonAt(std.BoutonVector* self, ulong _Pos) {
        Bouton** result = self->_Myfirst + _Pos;
        return result;
    }

    /// <summary>
    /// Begin position for ActiveZone pointer vectors: _Myfirst is copied into the caller's
    /// iterator, which is then returned.
    /// </summary>
    internal static unsafe std.ActiveZoneIterator* GetActiveZoneBase(std.ActiveZoneVector* self, std.ActiveZoneIterator* result) {
        std.ActiveZoneIterator* returnValue;
        ActiveZone** first = self->_Myfirst;
        result->_Ptr = first;
        returnValue = result;
        return returnValue;
    }

    internal static unsafe void DestroyActiveZoneStorage(std.ActiveZoneStorage* self) {
    }

    [SpecialName]
    internal static unsafe std.ActiveZoneAllocator* AssignActiveZoneAllocator(std.ActiveZoneAllocator* self, std.ActiveZoneAllocator* other) {
        return self;
    }

    internal static unsafe void DestroyBoutonStorage(std.BoutonStorage* self) {
    }

    /// <summary>
    /// Pointer-vector limit again: ulong.MaxValue divided by 8, rounded down, which is always the
    /// returned value.
    /// </summary>
    internal static unsafe ulong MaxActiveZoneCount(std.ActiveZoneVector* self) {
        ulong maxCount = 2305843009213693951uL;
        ulong returnValue;
        if (0uL < maxCount) {
            returnValue = maxCount;
        } else {
            returnValue = 1uL;
        }

        ulong result = returnValue;
        return result;
    }

    internal static unsafe void FillActiveZoneRange(std.ActiveZoneVector* self, ActiveZone** _First, ActiveZone** _Last) {
        std._Scalar_ptr_iterator_tag tag;
        std._Scalar_ptr_iterator_tag copy = tag;
    }

    /// <summary>
    /// ActiveZone buffers are released through delete by start pointer; the count is ignored.
    /// </summary>
    internal static unsafe void DeallocateActiveZones(std.ActiveZoneAllocator* self, ActiveZone** _Ptr, ulong __unnamed001) {
        delete((void*)_Ptr);
    }

    /// <summary>
    /// Forwards the count to AllocateActiveZoneBuffer with 0 as the second argument.
    /// </summary>
    internal static unsafe ActiveZone** AllocateActiveZones(std.ActiveZoneAllocator* self, ulong _Count) {
        ActiveZone** returnValue = AllocateActiveZoneBuffer(_Count, 0L);
        return returnValue;
    }

    internal static unsafe void FillBoutonRange(std.BoutonVector* self, Bouton** _First, Bouton** _Last) {
        std._Scalar_ptr_iterator_tag tag;
        std._Scalar_ptr_iterator_tag copy = tag;
    }

    internal static unsafe void DeallocateBoutons(std.BoutonAllocator* self, Bouton** _Ptr, ulong __unnamed001) {
        delete((void*)_Ptr);
    }

    internal static unsafe std.ActiveZoneIterator* InitActiveZoneIterator(std.ActiveZoneIterator* self, ActiveZone** _Parg, std._Container_base0* _Pvector) {
        self->_Ptr = _Parg;
        return self;
    }

    /// <summary>
    /// Allocator-side limit, equal to MaxActiveZoneCount.
    /// </summary>
    internal static unsafe ulong MaxActiveZoneAllocCount(std.ActiveZoneAllocator* self) {
        ulong maxCount = 2305843009213693951uL;
        ulong returnValue;
        if (0uL < maxCount) {
            returnValue = maxCount;
        } else {
            returnValue = 1uL;
        }

        ulong result = returnValue;
        return result;
    }

    internal static unsafe void DestroyActiveZoneRange(ActiveZone** _First, ActiveZone** _Last, std.ActiveZoneAllocator* _Al) {
        std._Scalar_ptr_iterator_tag tag;
        std._Scalar_ptr_iterator_tag copy = tag;
    }

    internal static unsafe void DestroyBoutonRange(Bouton** _First, Bouton** _Last, std.BoutonAllocator* _Al) {
        std._Scalar_ptr_iterator_tag tag;
        std._Scalar_ptr_iterator_tag copy = tag;
    }

    /// <summary>
    /// Builds a non-scalar tag and lets CopyActiveZonesTagged do the copy, returning that call's
    /// result unchanged.
    /// </summary>
    internal static unsafe ActiveZone** CopyActiveZones(std.ActiveZoneIterator _First, std.ActiveZoneIterator _Last, ActiveZone** _Dest, std.ActiveZoneAllocator* _Al) {
        std._Nonscalar_ptr_iterator_tag tag;
        std._Nonscalar_ptr_iterator_tag copy = tag;
        ActiveZone** returnValue = CopyActiveZonesTagged(_First, _Last, _Dest, _Al, copy);
        return returnValue;
    }

    internal static unsafe std._Scalar_ptr_iterator_tag GetActiveZoneTag(ActiveZone** first, ActiveZone** last) {
        std._Scalar_ptr_iterator_tag tag;
        std._Scalar_ptr_iterator_tag copy = tag;
        return copy;
    }

    internal static unsafe void DestroyActiveZoneRangeTagged(ActiveZone** _First, ActiveZone** _Last, std.ActiveZoneAllocator* _Al, std._Scalar_ptr_iterator_tag __unnamed003) {
    }

    internal static unsafe std._Scalar_ptr_iterator_tag GetBoutonTag(Bouton** first, Bouton** last) {
        std._Scalar_ptr_iterator_tag tag;
        std._Scalar_ptr_iterator_tag copy = tag;
        return copy;
    }

    internal static unsafe void DestroyBoutonRangeTagged(Bouton** _First, Bouton** _Last, std.BoutonAllocator* _Al, std._Scalar_ptr_iterator_tag __unnamed003) {
    }

    internal static unsafe std._Nonscalar_ptr_iterator_tag GetActiveZoneIteratorTag(std.ActiveZoneIterator* iterator, ActiveZone*** pointer) {
        std._Nonscalar_ptr_iterator_tag tag;
        std._Nonscalar_ptr_iterator_tag copy = tag;
        return copy;
    }

    internal static unsafe ActiveZone** GetActiveZonePointer(std.ActiveZoneIterator* self) {
        ActiveZone** ptr = self->_Ptr;
        return ptr;
    }

    /// <summary>
    /// Moves to the next ActiveZone pointer slot, changing the iterator in place.
    /// </summary>
    internal static unsafe std.ActiveZoneIterator* IncrementActiveZoneIterator(std.ActiveZoneIterator* self) {
        self->_Ptr += 1;
        return self;
    }

    /// <summary>
    /// True when the two ActiveZone iterators hold different slot addresses.
    /// </summary>
    internal static unsafe bool IsActiveZoneIteratorNotEqual(std.ActiveZoneIterator* self, std.ActiveZoneIterator* _Right) {
        int samePtr;
        if (self->_Ptr == _Right->_Ptr) {
            samePtr = 1;
        } else {
            samePtr = 0;
        }

        bool result = (byte)((samePtr != 0) ? 1u : 0u) == 0;
        return result;
    }

    internal static unsafe bool IsActiveZoneIteratorEqual(std.ActiveZoneIterator* self, std.ActiveZoneIterator* _Right) {
        int samePtr;
        if (self->_Ptr == _Right->_Ptr) {
            samePtr = 1;
        } else {
            samePtr = 0;
        }

        bool result = (byte)samePtr != 0;
        return result;
    }

    internal static unsafe void ReleaseActiveZoneIterator(std.ActiveZoneIterator* self, std.ActiveZoneIterator* other) {
    }

    internal static unsafe void DestroyActiveZoneSlot(std.ActiveZoneAllocator* _Alval, ActiveZone** _Pdest) {
    }

    internal static unsafe void ReleaseActiveZones(std.ActiveZoneAllocator* self, ActiveZone** _Ptr) {
    }

    internal static unsafe ActiveZone** GetActiveZoneArg(ActiveZone** _Arg) {
        return _Arg;
    }

    internal static unsafe void DestroyActiveZonePtr(ActiveZone** _Ptr) {
    }

    /// <summary>
    /// Returns the zone's _priority field as stored.
    /// </summary>
    internal static unsafe int GetActiveZoneValue(ActiveZone* self) {
        return self->_priority;
    }

    /// <summary>
    /// Indexes ActiveZone pointer slots by pointer arithmetic, with no range test.
    /// </summary>
    internal static unsafe ActiveZone** GetActiveZoneAt(std.ActiveZoneVector* self, ulong _Pos) {
        ActiveZone** result = self->_Myfirst + _Pos;
        return result;
    }

    /// <summary>
    /// _N counts 2-byte characters, so it is doubled to get the byte count memcpy needs; for
    /// example, _N 10 copies 20 bytes. As with memcpy, the two regions must not overlap, and the
    /// destination pointer memcpy returns is passed back.
    /// </summary>
    internal static unsafe char* WideMemcpy(char* _S1, char* _S2, ulong _N) {
        char* ptr = (char*)memcpy(_S1, _S2, _N * 2);
        return ptr;
    }
}
