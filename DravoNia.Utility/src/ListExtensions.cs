using System.Collections.Generic;

namespace DravoNia.Utility
{
    /// <summary>Appending to a list in expression form.</summary>
    public static class ListExtensions
    {
        /// <summary>Adds the item and returns the same list.</summary>
        public static List<T> Extend<T>(this List<T> list, T item)
        {
            list.Add(item);
            return list;
        }

        /// <summary>Adds the items and returns the same list.</summary>
        public static List<T> Extend<T>(this List<T> list, IEnumerable<T> items)
        {
            list.AddRange(items);
            return list;
        }
    }
}
