using System;
using System.Collections;
using System.Collections.Generic;

namespace DravoNia.Utility
{
    /// <summary>
    /// This means to compare strongly typed comparison functions.
    /// </summary>
    public class ComparisonComparer<T> : IComparer<T>, IComparer
    {
        private readonly Comparison<T> comparison;

        /// <param name="comparison">The function to compare the items</param>
        /// <summary>
        /// Construct a comparer from a comparison function.
        /// </summary>
        public ComparisonComparer(Comparison<T> comparison) {
            // Not checked for null; a null comparison fails only when Compare is first called.
            this.comparison = comparison;
        }

        #region IComparer<T> Members
        /// <param name="x">First item to compare.</param>
        /// <param name="y">Second item to compare.</param>
        /// <summary>
        /// Used for strongly typed comparisons.
        /// </summary>
        public int Compare(T x, T y) {
            return comparison(x, y);
        }
        /// <param name="o1">First object to compare.</param>
        /// <param name="o2">Second object to compare.</param>
        /// <summary>
        /// Used for weakly typed comparisons.
        /// </summary>
        public int Compare(object o1, object o2) {
            // The casts throw InvalidCastException for objects that are not T; a null passes the
            // cast only when T is a reference or nullable type.
            return comparison((T)o1, (T)o2);
        }
        #endregion
    }
}
