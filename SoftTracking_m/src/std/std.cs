/*
 * Opaque fixed-layout types for native container and allocator values. SpineVector is 32 bytes and
 * copies through the native CopySpineVector. Every other type's AssignFrom has an empty body, so
 * calling it leaves target unchanged.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace std
{
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal partial struct SpineVector
    {
        /// <summary>
        /// This field only fixes the layout; the 32 bytes are handled by native code and are not
        /// read here.
        /// </summary>
        private long data;

        [SpecialName]
        public unsafe static void CopyFrom(SpineVector* target, SpineVector* source)
        {
            // target and source must both point at valid native vectors, because the copy itself
            // happens in CopySpineVector.
            Module1.CopySpineVector(target, source);
        }
    }

    internal struct NativeRange
    {
        /// <summary>
        /// The body is empty, so assignment leaves target as it was and copying this type carries
        /// no state.
        /// </summary>
        [SpecialName]
        public unsafe static void AssignFrom(NativeRange* target, NativeRange* source)
        {
        }
    }

    internal struct SkeletonNodeAllocator
    {
        /// <summary>
        /// Also empty, as are the AssignFrom methods of the remaining types below.
        /// </summary>
        [SpecialName]
        public unsafe static void AssignFrom(SkeletonNodeAllocator* target, SkeletonNodeAllocator* source)
        {
        }
    }

    internal struct IntAllocator
    {
        [SpecialName]
        public unsafe static void AssignFrom(IntAllocator* target, IntAllocator* source)
        {
        }
    }

    internal struct NativeVector
    {
        [SpecialName]
        public unsafe static void AssignFrom(NativeVector* target, NativeVector* source)
        {
        }
    }

    internal struct EdgeDataAllocator
    {
        [SpecialName]
        public unsafe static void AssignFrom(EdgeDataAllocator* target, EdgeDataAllocator* source)
        {
        }
    }

    internal struct SpineAllocator
    {
        [SpecialName]
        public unsafe static void AssignFrom(SpineAllocator* target, SpineAllocator* source)
        {
        }
    }

    internal struct IpPointAllocator
    {
        [SpecialName]
        public unsafe static void AssignFrom(IpPointAllocator* target, IpPointAllocator* source)
        {
        }
    }

    internal struct ListElementAllocator
    {
        [SpecialName]
        public unsafe static void AssignFrom(ListElementAllocator* target, ListElementAllocator* source)
        {
        }
    }

    internal struct NativeElement
    {
        [SpecialName]
        public unsafe static void AssignFrom(NativeElement* target, NativeElement* source)
        {
        }
    }

    internal struct ActiveZoneAllocator
    {
        [SpecialName]
        public unsafe static void AssignFrom(ActiveZoneAllocator* target, ActiveZoneAllocator* source)
        {
        }
    }

   
}
