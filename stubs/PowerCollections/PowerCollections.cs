// Stands in for Wintellect.PowerCollections: the members the tree calls, handing on to the .NET collections.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Wintellect.PowerCollections
{
    /// <summary>An unordered set of distinct items (a HashSet).</summary>
    [Serializable]
    public class Set<T> : HashSet<T>
    {
        /// <summary>
        /// Unlike the library's Set&lt;T&gt;, which keeps its own hash table and is not a
        /// HashSet&lt;T&gt;, this stub inherits every HashSet&lt;T&gt; member.
        /// </summary>
        public Set() { }
        public Set(IEnumerable<T> collection) : base(collection) { }
        public Set(IEqualityComparer<T> comparer) : base(comparer) { }
        protected Set(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public T[] ToArray()
        {
            T[] array = new T[Count];
            CopyTo(array);
            return array;
        }
    }

    [Serializable]
    public struct Pair<TFirst, TSecond>
    {
        public TFirst First;
        public TSecond Second;

        public Pair(TFirst first, TSecond second)
        {
            First = first;
            Second = second;
        }
    }

    public static class Algorithms
    {
        public static IList<T> ReadOnly<T>(IList<T> list)
        {
            return list == null ? null : new ReadOnlyCollection<T>(list);
        }

        public static IDictionary<TKey, TValue> ReadOnly<TKey, TValue>(IDictionary<TKey, TValue> dictionary)
        {
            return dictionary == null ? null : new ReadOnlyDictionary<TKey, TValue>(dictionary);
        }
    }
}
