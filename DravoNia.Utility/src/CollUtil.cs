using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DravoNia.Utility
{
	/// <summary>
	/// Small helpers on collections.
	/// </summary>
	public static class CollUtil
	{
		/// <summary>True when index is in [0, count).</summary>
		public static bool CanIndex(int index, int count)
		{
			return index >= 0 && index < count;
		}

		/// <summary>True when the collection is not null and index is in [0, its count).</summary>
		public static bool CanIndex(int index, IEnumerable collection)
		{
			if (collection == null || index < 0) return false;
			var c = collection as ICollection;
			return index < (c != null ? c.Count : collection.Cast<object>().Count());
		}

		public static bool IsNullOrEmpty<T>(IEnumerable<T> collection)
		{
			return collection == null || !collection.Any();
		}

		public static bool IsNullOrEmpty(IEnumerable collection)
		{
			return collection == null || !collection.GetEnumerator().MoveNext();
		}

		/// <summary>The first item, or the default when there is none.</summary>
		public static T First<T>(IEnumerable<T> collection)
		{
			if (collection != null)
				foreach (T item in collection) return item;
			return default(T);
		}

		/// <summary>The first item that is not null, or null.</summary>
		public static T FirstNotNull<T>(IEnumerable<T> collection) where T : class
		{
			if (collection != null)
				foreach (T item in collection)
					if (item != null) return item;
			return null;
		}

		/// <summary>The position of the first item that matches, or -1.</summary>
		public static int FindIndex<T>(this IEnumerable<T> collection, Predicate<T> match)
		{
			int i = 0;
			foreach (T item in collection)
			{
				if (match(item)) return i;
				i++;
			}
			return -1;
		}

		public static void AddRange<T>(ICollection<T> dst, IEnumerable<T> src)
		{
			foreach (T item in src) dst.Add(item);
		}

		public static bool In<T>(this T item, IEnumerable<T> collection)
		{
			return collection != null && collection.Contains(item);
		}

		/// <summary>True when both hold the same items in the same order (or both are null).</summary>
		public static bool ContentsAreSame<T>(IEnumerable<T> a, IEnumerable<T> b)
		{
			if (a == null || b == null) return a == null && b == null;
			return a.SequenceEqual(b);
		}

		public static bool ContainsDuplicates<T>(IEnumerable<T> collection)
		{
			var seen = new HashSet<T>();
			foreach (T item in collection)
				if (!seen.Add(item)) return true;
			return false;
		}

		/// <summary>Removes the item at index and returns it.</summary>
		public static T ExtractAt<T>(this IList<T> list, int index)
		{
			T item = list[index];
			list.RemoveAt(index);
			return item;
		}

		/// <summary>Removes the last item and returns it.</summary>
		public static T Pop<T>(this IList<T> list)
		{
			if (list.Count == 0) throw new InvalidOperationException("The list is empty.");
			return list.ExtractAt(list.Count - 1);
		}

		/// <summary>The value stored under key; when there is none, value is stored and returned.</summary>
		public static T GetOrAdd<T>(IDictionary dictionary, object key, T value)
		{
			if (dictionary.Contains(key)) return (T)dictionary[key];
			dictionary[key] = value;
			return value;
		}
	}
}
