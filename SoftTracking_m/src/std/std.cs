using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace std
{
    /// <summary>
    /// Opaque 32-byte block matching the native layout; the single long field only reserves space,
    /// and the size must stay 32 for pointer arithmetic to line up.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal partial struct NativeBlock
    {
        private long data;

        [SpecialName]
        public unsafe static void CopyFrom(NativeBlock* target, NativeBlock* source)
        {
            // Copying is delegated to native code so the native copy semantics apply instead of a
            // raw byte copy.
            Module1.bws(target, source);
        }
    }

    /// <summary>
    /// The AssignFrom methods on these structs have empty bodies, so calling them copies nothing.
    /// </summary>
    internal struct NativeRange
    {
        [SpecialName]
        public unsafe static void AssignFrom(NativeRange* target, NativeRange* source)
        {
        }
    }

    internal struct NativeCursor
    {
        [SpecialName]
        public unsafe static void AssignFrom(NativeCursor* target, NativeCursor* source)
        {
        }
    }

    internal struct NativeCounter
    {
        [SpecialName]
        public unsafe static void AssignFrom(NativeCounter* target, NativeCounter* source)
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

    internal struct NativeMatrix
    {
        [SpecialName]
        public unsafe static void AssignFrom(NativeMatrix* target, NativeMatrix* source)
        {
        }
    }

    internal struct NativeIterator
    {
        [SpecialName]
        public unsafe static void AssignFrom(NativeIterator* target, NativeIterator* source)
        {
        }
    }

    internal struct NativeQueue
    {
        [SpecialName]
        public unsafe static void AssignFrom(NativeQueue* target, NativeQueue* source)
        {
        }
    }

    internal struct NativeEntry
    {
        [SpecialName]
        public unsafe static void AssignFrom(NativeEntry* target, NativeEntry* source)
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

    internal struct NativeHolder
    {
        [SpecialName]
        public unsafe static void AssignFrom(NativeHolder* target, NativeHolder* source)
        {
        }
    }

   
}
