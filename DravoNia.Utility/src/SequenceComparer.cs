using System.Collections;
using System.Collections.Generic;

namespace DravoNia.Utility
{
    /// <summary>
    /// Compare collections sequentially using their elements' default comparer.
    /// </summary>
    /// <typeparam name="T">The element type of the sequences.</typeparam>
    public class SequenceComparer<T>:
        IComparer<IEnumerable<T>>
    {
        /// <summary>
        /// Gets how far along the sequences were until a discrepancy was found.
        /// </summary>
        public int Divergence { get { return div; } }

        /// <summary>
        /// The comparer in used on the sequence items themselves.
        /// </summary>
        public IComparer<T> ItemComparer =
            System.Collections.Generic.Comparer<T>.Default;

        /// <summary>
        /// Stays -1 until the first Compare call, so -1 means no comparison has run yet.
        /// </summary>
        private int div = -1;

        /// <summary>
        /// Create one with default comparisons.
        /// </summary>
        public SequenceComparer()
        {}

        /// <summary>
        /// Create one with a custom item comparer.
        /// </summary>
        public SequenceComparer(
            System.Collections.Generic.IComparer<T> cmp)
        {
            ItemComparer = cmp;
        }

        /// <summary>
        /// Run sequence comparison.
        /// </summary>
        public int Compare(IEnumerable<T> x, IEnumerable<T> y)
        {
            // Reset on every call, so Divergence describes only the latest comparison and the
            // comparer is not safe to share across threads.
            div = 0;

            // Handle nulls.
            if (x == null)
            {
                if (y == null)
                    return 0;

                // A null sequence sorts before any non-null one, including an empty one.
                return -1;
            }
            else if (y == null)
                return 1;

            // Handle same object.
            if ((object)x == (object)y)
                return 0;

            using (System.Collections.Generic.IEnumerator<T>
                enmx = x.GetEnumerator(),
                enmy = y.GetEnumerator())
            {

            bool hasNextx = (enmx != null && enmx.MoveNext()),
                hasNexty = (enmy != null && enmy.MoveNext());

            // Stops as soon as either sequence runs out; the remaining length difference is
            // decided after the loop.
            while (hasNextx && hasNexty != false)
            {
                // The first unequal pair decides the result; Divergence then holds the count of
                // equal leading items, e.g. 2 for {1,2,3} against {1,2,4}.
                int cmp = ItemComparer.Compare(enmx.Current, enmy.Current);
                if (cmp != 0)
                    return cmp;

                hasNextx = enmx.MoveNext();
                hasNexty = enmy.MoveNext();

                // Counts matched pairs, so on an equal or prefix result Divergence equals the
                // shorter length.
                div++;
            }

            // A longer sequence with an equal prefix sorts after the shorter one, e.g. {1,2} >
            // {1}.
            if (hasNextx)
                return 1;
            else if (hasNexty)
                return -1;

            return 0;
            }
        }
    }

    /// <summary>
    /// Compare collections sequentially using their elements' default comparer.
    /// </summary>
    public class SequenceComparer:
        IComparer<IEnumerable>, IComparer
    {
        /// <summary>
        /// The comparer in used on the sequence items themselves.
        /// </summary>
        public IComparer itemComparer;

        /// <summary>
        /// The comparer in used on the sequence items themselves.
        /// </summary>
        public IComparer ItemComparer
        {
            get
            {
                if (itemComparer == null)
                    itemComparer = System.Collections.Comparer.Default;
                return itemComparer;
            }
            set { itemComparer = value; }
        }

        /// <summary>
        /// Gets how far along the sequences were until a discrepancy was found.
        /// </summary>
        public int Divergence { get { return div; } }

        /// <summary>
        /// Stays -1 until a sequence comparison runs; the object overload on scalars leaves it
        /// untouched.
        /// </summary>
        private int div = -1;

        /// <summary>
        /// Create one with default comparisons.
        /// </summary>
        public SequenceComparer()
        {}

        /// <summary>
        /// Create one with a custom item comparer.
        /// </summary>
        public SequenceComparer(
            IComparer cmp)
        {
            // Assigns the field directly; a null here is replaced by Comparer.Default on first use
            // of ItemComparer.
            itemComparer = cmp;
        }

        /// <summary>
        /// Run object comparison that handles IEnumerables like arrays.
        /// </summary>
        public int Compare(object x, object y)
        {
            // Handle nulls.
            if (x == null)
            {
                if (y == null)
                    return 0;

                return -1;
            }
            else if (y == null)
                return 1;

            // Handle same object.
            if ((object)x == (object)y)
                return 0;

            // Non-sequences sort before sequences; two non-sequences use the default comparer.
            // Strings are IEnumerable, so they are compared character by character here.
            if (!(x is System.Collections.IEnumerable))
            {
                if (!(y is System.Collections.IEnumerable))
                    return Comparer.Default.Compare(x, y);
                return -1;
            }
            if (!(y is System.Collections.IEnumerable))
                return 1;
            // The cast selects the IEnumerable overload, which also resets Divergence.
            return Compare(
                (System.Collections.IEnumerable)x,
                (System.Collections.IEnumerable)y);
        }

        /// <summary>
        /// Run sequence comparison.
        /// </summary>
        public int Compare(System.Collections.IEnumerable x,
            System.Collections.IEnumerable y)
        {
            div = 0;

            // Handle nulls.
            if (x == null)
            {
                if (y == null)
                    return 0;

                return -1;
            }
            else if (y == null)
                return 1;

            // Handle same object.
            if ((object)x == (object)y)
                return 0;

            System.Collections.IEnumerator
                enmx = x.GetEnumerator(),
                enmy = y.GetEnumerator();

            using (enmx as System.IDisposable)
            using (enmy as System.IDisposable)
            {

            bool hasNextx = (enmx != null && enmx.MoveNext()),
                hasNexty = (enmy != null && enmy.MoveNext());

            while (hasNextx && hasNexty != false)
            {
                // Uses the property so a null comparer falls back to Comparer.Default; nested
                // sequences are compared only if the item comparer handles them.
                int cmp = ItemComparer.Compare(enmx.Current, enmy.Current);
                if (cmp != 0)
                    return cmp;

                hasNextx = enmx.MoveNext();
                hasNexty = enmy.MoveNext();

                // Same counting rule as the generic form: number of equal leading items.
                div++;
            }

            if (hasNextx)
                return 1;
            else if (hasNexty)
                return -1;

            return 0;
            }
        }
    }
}
