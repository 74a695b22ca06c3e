using System.Collections;
using System.Collections.Generic;

namespace DravoNia.Utility
{
    /// <summary>
    /// Wraps a strongly typed <see cref="IComparer{T}" />
    /// as an <see cref="IComparer" /> version.
    /// </summary>
    /// <typeparam name="T">The item type of the collection.</typeparam>
    public sealed class ComparerAdapter<T>:
        IComparer
    {
        private System.Collections.Generic.IComparer<T> comparer;
        /// <summary>
        /// Construct one with a strong typed comparer.
        /// </summary>
        public ComparerAdapter(System.Collections.Generic.IComparer<T> comparer)
        {
            // No null check; a null comparer fails at the first Compare.
            this.comparer = comparer;
        }

        /// <summary>
        /// Compare two items via the strongly typed comparer.
        /// </summary>
        public int Compare(object x, object y)
        {
            // Unboxing casts throw for mismatched objects, and a null cannot be cast when T is a
            // non-nullable value type.
            return comparer.Compare((T)x, (T)y);
        }
    }
}
