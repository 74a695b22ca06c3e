using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace DravoNia.Utility
{
    /// <summary>
    /// Extension methods and other utility helper methods related to array data structures.
    /// </summary>
    public static class ArrayUtil
    {
        #region Methods

        /// <summary>
        /// Creates a new 0-element array and returns it as object[] instead of object.
        /// </summary>
        public static object[] Wrap()
        {
            return new object[0];
        }

        /// <summary>
        /// Wraps an object within a 1-element array and returns it as object[].
        /// </summary>
        public static object[] Wrap(object obj)
        {
            return new object[] { obj };
        }

        /// <summary>
        /// Type-safe array Fill.
        /// </summary>
        public static void Fill<T>(T[] array, T item)
        {
            if (array == null)
            {
                return;
            }

            for (int a = 0; a < array.Length; a++)
            {
                array[a] = item;
            }
        }

        /// <summary>
        /// Type-safe array Fill (create & fill array in one.)
        /// </summary>
        public static T[] Fill<T>(int count, T item)
        {
            T[] ret = new T[count];
            ArrayUtil.Fill(ret, item);
            return ret;
        }

        /// <summary>
        /// Checks if the array is null or empty.
        /// </summary>
        public static bool IsNullOrEmpty(this Array array)
        {
            return array == null || array.Length == 0;
        }

        /// <summary>
        /// Checks if the array is null or empty.
        /// </summary>
        public static bool IsNullOrEmpty(ArrayList array)
        {
            return array == null || array.Count == 0;
        }

        /// <summary>
        /// Checks if the array is null or empty.
        /// </summary>
        public static bool IsNullOrEmpty(IList array)
        {
            return array == null || array.Count == 0;
        }

        /// <summary>
        /// Returns the number of elements in the array (aka. the length of the array), or 0 if the array is null.
        /// </summary>
        public static int CountElements(this Array array)
        {
            return array == null ? 0 : array.Length;
        }

        /// <summary>
        /// Returns a count of the number of elements which are not null.
        /// </summary>
        public static int CountNotNull<T>(this T[] array) where T : class
        {
            if (ArrayUtil.IsNullOrEmpty(array))
            {
                return 0;
            }
            int count = 0;
            for (int a = 0; a < array.Length; a++)
            {
                if (array[a] != null)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Returns the count of the number of items in array equal to item.
        /// </summary>
        public static int Count(byte[] array, byte item)
        {
            if (ArrayUtil.IsNullOrEmpty(array))
            {
                return 0;
            }
            int count = 0;
            for (int a = 0; a < array.Length; a++)
            {
                if (array[a] == item)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Returns the first element of the array; default(T) if empty or null.
        /// </summary>
        public static T First<T>(T[] array)
        {
            return ArrayUtil.IsNullOrEmpty(array) ? default(T) : array[0];
        }

        /// <summary>
        /// Returns the first element of the array that is not null; default(T) (or null if T is a reference type) if none are found or array is empty/null.
        /// </summary>
        public static T FirstNotNull<T>(this T[] array) where T : class
        {
            if (ArrayUtil.IsNullOrEmpty(array))
            {
                return default(T);
            }
            for (int a = 0; a < array.Length; a++)
            {
                if (array[a] != null)
                {
                    return array[a];
                }
            }
            return default(T);
        }

        /// <summary>
        /// Returns the first element of the array that is not null at a given starting index; default(T) (or null if T is a reference type) if none are found or array is empty/null.
        /// </summary>
        public static T FirstNotNull<T>(T[] array, int start) where T : class
        {
            if (ArrayUtil.IsNullOrEmpty(array))
            {
                return default(T);
            }
            // start is not validated. A negative value throws IndexOutOfRangeException.
            for (int a = start; a < array.Length; a++)
            {
                if (array[a] != null)
                {
                    return array[a];
                }
            }
            return default(T);
        }

        /// <summary>
        /// Returns the first element of regions that is not null; null if none are found.
        /// </summary>
        public static object FirstNotNull(IList regions)
        {
            // regions must not be null, because foreach on it throws.
            foreach (object region in regions)
            {
                if (region != null)
                {
                    return region;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the second element of the array.
        /// </summary>
        public static T Second<T>(this T[] array)
        {
            return array != null && array.Length >= 2 ? array[1] : default(T);
        }

        /// <summary>
        /// Returns the last element of the array; default(T) if empty or null.
        /// </summary>
        public static T Last<T>(T[] array)
        {
            return ArrayUtil.IsNullOrEmpty(array) ? default(T) : array[array.Length - 1];
        }

        /// <summary>
        /// If the index is in bounds of the array, gets the item at that index; otherwise, returns the value produced by <paramref name="generator"/>.
        /// </summary>
        public static T GetOrCreate<T>(this T[] array, int index, Func<T> generator)
        {
            // The generator runs only when the index is out of range or the array is null.
            return array != null && index >= 0 && index < array.Length ? array[index] : generator();
        }

        /// <summary>
        /// If the the index is in bounds of the array, gets that value; otherwise, returns the default(<typeparamref name="T"/>).
        /// </summary>
        public static T GetOrCreateDefault<T>(this T[] array, int index)
        {
            return array != null && index >= 0 && index < array.Length ? array[index] : default(T);
        }

        /// <summary>
        /// If the the index is in bounds of the array, gets that value; otherwise, returns the given value.
        /// </summary>
        public static T GetOrUseDefault<T>(this T[] array, int index, T value)
        {
            return array != null && index >= 0 && index < array.Length ? array[index] : value;
        }

        /// <summary>
        /// Checks the array to see if it contains the item.
        /// </summary>
        public static bool Contains<T>(this T[] array, T item)
        {
            if (array == null)
            {
                return false;
            }

            int index = Array.IndexOf(array, item);
            return !(index == -1);
        }

        /// <summary>
        /// Checks he array to see if it contains the item and ensures the item does not appear more than once in the array.
        /// </summary>
        public static bool ContainsOnce<T>(this T[] array, T item)
        {
            if (array == null)
            {
                return false;
            }

            int index = Array.IndexOf(array, item);
            // The second search is skipped when the first hit is the last element, since nothing
            // can follow it.
            return index != -1 && (index == array.Length - 1 || Array.IndexOf(array, item, index + 1) == -1);
        }

        /// <summary>
        /// Returns an array of the specific type containing those elements of array of that type.
        /// </summary>
        public static T[] GetElementsOfType<T>(object[] array)
        {
            if (array == null)
            {
                return new T[0];
            }
            List<T> list = new List<T>();
            for (int a = 0; a < array.Length; a++)
            {
                if (array[a] is T)
                {
                    list.Add((T)array[a]);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Checks to see if the contents of array1 is the same as the contents of array2. If the arrays vary in size or number of dimensions, returns false.
        /// </summary>
        public static bool ContentsAreSame(Array array1, Array array2)
        {
            if (array1 == null)
            {
                return array2 == null;
            }
            if (array2 == null)
            {
                return false;
            }
            if (array1.Rank != array2.Rank)
            {
                return false;
            }
            if (array1.Length != array2.Length)
            {
                return false;
            }
            IEnumerator enum1 = array1.GetEnumerator(), enum2 = array2.GetEnumerator();
            bool next1 = enum1 != null && enum1.MoveNext(), next2 = enum2 != null && enum2.MoveNext();
            while (next1 && next2 != false)
            {
                if (enum1.Current == null)
                {
                    if (enum2.Current != null)
                    {
                        return false;
                    }
                }
                else if (!enum1.Current.Equals(enum2.Current))
                {
                    // Elements that are not Equal still match when both are arrays whose contents
                    // match recursively. This lets nested arrays compare by value.
                    if (!(enum1.Current is Array && enum2.Current is Array && (ContentsAreSame((Array)enum1.Current, (Array)enum2.Current))))
                    {
                        return false;
                    }
                }
                next1 = enum1.MoveNext();
                next2 = enum2.MoveNext();
            }
            // Both enumerators must end together. With equal lengths checked above, this only
            // confirms full traversal.
            return !next1 && !next2;
        }

        /// <summary>
        /// Gets a hash of the array by taking the bitwise exclusive OR of the salt, the element hashes and the length.
        /// </summary>
        public static int GetHashCode<T>(T[] array, int salt = 168956585)
        {
            if (array == null)
            {
                return salt;
            }
            int hash = salt;
            for (int a = 0; a < array.Length; a++)
            {
                if (array[a] != null)
                {
                    // XOR is order-insensitive, so permuted arrays hash alike. Pairs of equal
                    // elements cancel out, and null elements contribute nothing.
                    hash ^= array[a].GetHashCode();
                }
            }

            return hash ^ array.Length;
        }

        /// <summary>
        /// Flattens an array of arrays into one list of <typeparamref name="T"/>.
        /// </summary>
        public static T[] Flatten<T>(this T[][] array)
        {
            if (array == null)
            {
                return null;
            }
            List<T> flat = new List<T>();
            for (int a = 0; a < array.Length; a++)
            {
                // A null inner array makes AddRange throw. GetFlatLength instead skips null inner
                // arrays.
                flat.AddRange(array[a]);
            }
            return flat.ToArray();
        }

        /// <summary>
        /// Given an array of arrays, returns the the sum of the lengths of each component array.
        /// </summary>
        public static int GetFlatLength<T>(this T[][] array)
        {
            if (array == null)
            {
                throw new ArgumentNullException();
            }

            int length = 0;
            for (int a = 0; a < array.Length; a++)
            {
                if (array[a] != null)
                {
                    length += array[a].Length;
                }
            }

            return length;
        }

        /// <summary>
        /// Given an array of arrays and a specific item, returns the index of that item as if
        /// the arrays were concatenated end-to-end into one conceptual array. Index offset will
        /// begin at array[0][0], wrap around to array[1][0] after exhausting array[0], etc.
        /// </summary>
        public static int GetFlatOffset<T>(T[][] array, T item)
        {
            if (array == null)
            {
                throw new ArgumentNullException();
            }

            int flatPos = 0;
            for (int outerIndex = 0; outerIndex < array.Length; outerIndex++)
            {
                if (array[outerIndex] != null)
                {
                    for (int innerIndex = 0; innerIndex < array[outerIndex].Length; innerIndex++)
                    {
                        if (Object.Equals(array[outerIndex][innerIndex], item))
                        {
                            return flatPos;
                        }
                        flatPos++;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Resizes an array, creating a copy of the array in memory.
        /// </summary>
        public static T[] Resize<T>(T[] buffer, int size)
        {
            T[] newBuffer = new T[size];

            if (buffer == null || size == 0)
            {
                return newBuffer;
            }

            if (typeof(T).IsPrimitive)
            {
                // The primitive path copies raw bytes. Capping the count at the smaller byte
                // length handles both shrinking and growing.
                Buffer.BlockCopy(buffer, 0, newBuffer, 0, Math.Min(Buffer.ByteLength(buffer), Buffer.ByteLength(newBuffer)));
            }
            else
            {
                Array.Copy(buffer, 0, newBuffer, 0, Math.Min(buffer.Length, size));
            }

            return newBuffer;
        }

        /// <summary>
        /// Returns <paramref name="a"/> with <paramref name="item"/> appended.
        /// </summary>
        public static T[] Extend<T>(this T[] a, T item)
        {
            if (a == null || a.Length == 0)
            {
                return new T[] { item };
            }

            int aLength = a.Length;
            T[] newA = new T[aLength + 1];

            if (typeof(T).IsPrimitive)
            {
                Buffer.BlockCopy(a, 0, newA, 0, Buffer.ByteLength(a));
            }
            else
            {
                Array.Copy(a, 0, newA, 0, aLength);
            }

            newA[aLength] = item;
            return newA;
        }

        /// <summary>
        /// Extends <paramref name="a"/> by appending all the elements of <paramref name="b"/>.
        /// </summary>
        public static T[] Extend<T>(T[] a, T[] b)
        {
            if (a == null)
            {
                // When one side is null the other array itself is returned, not a copy.
                return b;
            }
            if (b == null)
            {
                return a;
            }

            int len1, len2;
            T[] c = new T[(len1 = a.Length) + (len2 = b.Length)];

            if (typeof(T).IsPrimitive)
            {
                len1 = Buffer.ByteLength(a);
                Buffer.BlockCopy(a, 0, c, 0, len1);
                // The second block starts at byte offset len1, because len1 now holds a's byte
                // length, not its element count.
                Buffer.BlockCopy(b, 0, c, len1, Buffer.ByteLength(b));
                return c;
            }

            Array.Copy(a, 0, c, 0, len1);
            Array.Copy(b, 0, c, len1, len2);
            return c;
        }

        /// <summary>
        /// Extends <paramref name="a"/> by appending <paramref name="item"/> if it does not exist in <paramref name="a"/>.
        /// </summary>
        public static T[] Merge<T>(T[] a, T item)
        {
            return a == null || a.Length == 0 ? new T[] { item } : Array.IndexOf(a, item) == -1 ? Extend(a, item) : a;
        }

        /// <summary>
        /// Extends <paramref name="a"/> by appending all the elements of <paramref name="b"/> that do not exist in <paramref name="a"/>; the resulting set does not contain duplicates.
        /// </summary>
        public static T[] Merge<T>(T[] a, T[] b)
        {
            if (a == null)
            {
                return b;
            }
            if (b == null)
            {
                return a;
            }

            // The HashSet also drops duplicates already inside a. The order of the result follows
            // HashSet enumeration and is not guaranteed to match input order.
            HashSet<T> hs = new HashSet<T>(a);
            hs.UnionWith(b);
            return hs.ToArray();
        }

        /// <summary>
        /// Inserts an elements into the copy of <paramref name="a"/> at <paramref name="index"/>.
        /// </summary>
        public static T[] Insert<T>(T[] a, int index, T item)
        {
            if (a == null || index < 0 || index > a.Length)
            {
                return a;
            }

            int stepLength = 0;
            T[] newA = new T[a.Length + 1];

            if (typeof(T).IsPrimitive)
            {
                // The per-element byte size comes from dividing the total byte length by the
                // count. newA is measured because it always holds at least one element.
                stepLength = Buffer.ByteLength(newA) / newA.Length;
                Buffer.BlockCopy(a, 0, newA, 0, index * stepLength);
                newA[index] = item;
                // When appending at the end there is no tail to shift.
                if (index == a.Length)
                {
                    return newA;
                }
                Buffer.BlockCopy(a, index * stepLength, newA, (index + 1) * stepLength, (a.Length - index) * stepLength);
                return newA;
            }

            Array.Copy(a, 0, newA, 0, index);
            newA[index] = item;
            if (index == a.Length)
            {
                return newA;
            }
            Array.Copy(a, index, newA, index + 1, a.Length - index);
            return newA;
        }

        /// <summary>
        /// Removes the element of <paramref name="a"/> at <paramref name="index"/>.
        /// </summary>
        public static T[] Remove<T>(this T[] a, int index, bool nullIfEmpty = false)
        {
            if (a == null || index < 0 || index >= a.Length)
            {
                return a;
            }
            // With nullIfEmpty set, removing the only element returns null instead of an empty
            // array.
            if (nullIfEmpty && a.Length == 1)
            {
                return null;
            }

            int stepLength = 0;
            T[] newA = new T[a.Length - 1];

            if (typeof(T).IsPrimitive)
            {
                stepLength = Buffer.ByteLength(a) / a.Length;
                Buffer.BlockCopy(a, 0, newA, 0, index * stepLength);
                if (index == newA.Length)
                {
                    return newA;
                }
                Buffer.BlockCopy(a, (index + 1) * stepLength, newA, index * stepLength, (newA.Length - index) * stepLength);
                return newA;
            }

            Array.Copy(a, 0, newA, 0, index);
            if (index == newA.Length)
            {
                return newA;
            }
            Array.Copy(a, index + 1, newA, index, newA.Length - index);
            return newA;
        }

        /// <summary>
        /// Removes the element of <paramref name="a"/> that equals <paramref name="item"/>, If <paramref name="a"/> does not contain such an item, nothing is changed.
        /// </summary>
        public static T[] Remove<T>(T[] a, T item, bool nullIfEmpty = false)
        {
            // When item is absent, IndexOf returns -1, which Remove treats as out of range and
            // returns a unchanged.
            return a == null ? a : Remove(a, Array.IndexOf(a, item), nullIfEmpty);
        }

        /// <summary>
        /// Copies the elements of an array from <paramref name="start"/> index offset through but not including <paramref name="stop"/> index.
        /// </summary>
        public static T[] Copy<T>(this T[] a, int start, int? stop)
        {
            // Negative start and stop count from the end, as in Python, and a null stop means the
            // end. After adjusting, both are clamped to the array length.
            int length = a.Length, effectiveStop = stop ?? 0;
            if (start < 0)
            {
                start += length;
            }
            if (stop == null)
            {
                effectiveStop = length;
            }
            else if (effectiveStop < 0)
            {
                effectiveStop += length;
            }

            start = MathUtil.Clamp(start, length);
            effectiveStop = MathUtil.Clamp(effectiveStop, length);

            if (effectiveStop - start < 1)
            {
                return new T[0];
            }

            T[] copy = new T[effectiveStop - start];

            int bytesPerItem = 0;
            if (typeof(T).IsPrimitive)
            {
                // length is nonzero here, because an empty a makes effectiveStop - start zero and
                // returns early above.
                bytesPerItem = Buffer.ByteLength(a) / length;
                Buffer.BlockCopy(a, start * bytesPerItem, copy, 0, copy.Length * bytesPerItem);
            }
            else
            {
                Array.Copy(a, start, copy, 0, copy.Length);
            }

            return copy;
        }

        /// <summary>
        /// Converts a multi-dimensional set of dimension lengths (spaces) to a set of offsets (such as used by IndexToCoordinates(int, int[]), etc.)
        /// </summary>
        public static int[] SpacesToOffsets(int[] spaces)
        {
            if (spaces == null)
            {
                throw new ArgumentNullException("spaces");
            }

            int[] offsets = new int[spaces.Length];
            if (spaces.Length > 0)
            {
                // Offsets are row strides with dimension 0 varying fastest. For spaces [4, 3, 2]
                // the offsets are [1, 4, 12]. The last space never enters the strides and only
                // limits the range of its coordinate.
                offsets[0] = 1;
            }

            for (int a = 1; a < offsets.Length; a++)
            {
                // The products are int and unchecked, so very large dimension products wrap
                // silently.
                offsets[a] = offsets[a - 1] * spaces[a - 1];
            }

            return offsets;
        }

        /// <summary>
        /// Converts a multi-dimensional array of coordinates to a 1-dimensional index, in the order coordinates, then spaces.
        /// </summary>
        public static int CoordinatesToIndex(params int[] args)
        {
            if (args.Length == 0 || args.Length % 2 != 0)
            {
                throw new ArgumentException("Expected the same number of coordinates and sizes.");
            }
            int half = args.Length / 2;
            // Argument layout is all coordinates first, then all sizes. For example, (1, 2, 4, 3)
            // means pos [1, 2] in spaces [4, 3], which gives 1 + 2 * 4 = 9.
            return CoordinatesToIndex(Slice(args, half), Slice(args, half, null));
        }

        /// <summary>
        /// Converts a multi-dimensional array of coordinates to a 1-dimensional index, in the order coordinates, then spaces.
        /// </summary>
        public static long CoordinatesToIndexL(params int[] args)
        {
            if (args.Length == 0 || args.Length % 2 != 0)
            {
                throw new ArgumentException("Expected the same number of coordinates and sizes.");
            }
            int half = args.Length >> 1;
            return CoordinatesToIndexL(Slice(args, half), Slice(args, half, null));
        }

        /// <summary>
        /// Converts a multi-dimensional array of coordinates to a 1-dimensional index, given the length of each dimension.
        /// </summary>
        public static int CoordinatesToIndex(int[] pos, int[] spaces)
        {
            if (pos == null)
            {
                throw new ArgumentNullException("pos");
            }
            int[] offsets = SpacesToOffsets(spaces);
            int idx = 0;
            for (int a = 0; a < pos.Length; a++)
            {
                // Each coordinate is range-checked against its dimension. Only pos.Length
                // dimensions are read, so spaces may be longer than pos but not shorter.
                if (pos[a] < 0 || pos[a] >= spaces[a])
                {
                    throw new ArgumentException(String.Format("Dimension {0} coordinate ({1}) is outside the range [0,{2}].", a, pos[a], spaces[a] - 1));
                }

                idx += offsets[a] * pos[a];
            }

            return idx;
        }

        /// <summary>
        /// Converts a multi-dimensional array of coordinates to a 1-dimensional index, given the length of each dimension.
        /// </summary>
        public static long CoordinatesToIndexL(int[] pos, int[] spaces)
        {
            if (pos == null)
            {
                throw new ArgumentNullException("pos");
            }
            int[] offsets = SpacesToOffsets(spaces);
            long idx = 0;
            for (int a = 0; a < pos.Length; a++)
            {
                if (pos[a] < 0 || pos[a] >= spaces[a])
                {
                    throw new ArgumentException(String.Format("Dimension {0} coordinate ({1}) is outside the range [0,{2}].", a, pos[a], spaces[a] - 1));
                }
                // The arithmetic is widened to long so large indexes do not wrap. The offsets
                // themselves are still int products from SpacesToOffsets.
                idx += (long)offsets[a] * (long)pos[a];
            }

            return idx;
        }

        /// <summary>
        /// Converts a multi-dimensional array of coordinates to a 1-dimensional index, given the length and offset of each dimension.
        /// </summary>
        public static int CoordinatesToIndex(int[] pos, int[] spaces, int[] offsets)
        {
            if (pos == null)
            {
                throw new ArgumentNullException("pos");
            }
            if (spaces == null)
            {
                throw new ArgumentNullException("spaces");
            }
            if (offsets == null)
            {
                throw new ArgumentNullException("offsets");
            }

            int idx = 0;
            for (int a = 0; a < pos.Length; a++)
            {
                if (pos[a] < 0 || pos[a] >= spaces[a])
                {
                    throw new ArgumentException(String.Format("Dimension {0} coordinate ({1}) is outside the range [0,{2}].", a, pos[a], spaces[a] - 1));
                }
                idx += offsets[a] * pos[a];
            }

            return idx;
        }

        /// <summary>
        /// Converts a multi-dimensional array of coordinates to a 1-dimensional index, given the length and offset of each dimension.
        /// </summary>
        public static long CoordinatesToIndexL(int[] pos, int[] spaces, int[] offsets)
        {
            if (pos == null)
            {
                throw new ArgumentNullException("pos");
            }
            if (spaces == null)
            {
                throw new ArgumentNullException("spaces");
            }
            if (offsets == null)
            {
                // A null offsets array falls back to strides derived from spaces. The int overload
                // throws instead.
                return CoordinatesToIndexL(pos, spaces);
            }

            long idx = 0;
            for (int a = 0; a < pos.Length; a++)
            {
                if (pos[a] < 0 || pos[a] >= spaces[a])
                {
                    throw new ArgumentException(String.Format("Dimension {0} coordinate ({1}) is outside the range [0,{2}].", a, pos[a], spaces[a] - 1));
                }
                idx += (long)offsets[a] * (long)pos[a];
            }

            return idx;
        }

        /// <summary>
        /// Converts a 1-dimensional index to a multi-dimensional array position.
        /// </summary>
        public static int[] IndexToCoordinates(int index, int[] spaces)
        {
            int[] offsets = SpacesToOffsets(spaces);
            int[] pos = new int[spaces.Length];
            for (int a = 0; a < pos.Length; a++)
            {
                // Coordinates are peeled from the lowest dimension up. The remainder modulo the
                // next stride gives this dimension's part, and the last dimension takes everything
                // left. For example, index 7 with spaces [2, 3] has offsets [1, 2], giving 7 % 2 =
                // 1, so pos[0] is 1. Then 6 / 2 = 3, so pos[1] is 3. The index is not
                // range-checked, so values past the total size overflow into the last coordinate.
                int rem = a < pos.Length - 1 ? index % offsets[a + 1] : index;
                pos[a] = rem / offsets[a];
                index -= rem;
            }

            return pos;
        }

        /// <summary>
        /// Creates a sequence of coordinates, starting from 0 running through <paramref name="spaces"/>.
        /// </summary>
        public static IEnumerable<int[]> GetCoordinatesSeq(int[] spaces)
        {
            return GetCoordinatesSeq(spaces, 0, GetTotalSize(spaces));
        }

        /// <summary>
        /// Creates a sequence of coordinates, starting from <paramref name="offset"/> running through <paramref name="spaces"/>.
        /// </summary>
        public static IEnumerable<int[]> GetCoordinatesSeq(int[] spaces, int offset, int run)
        {
            // run is capped so the sequence never passes the last cell. A negative or oversized
            // offset is not otherwise checked.
            run = Math.Min(run, GetTotalSize(spaces) - offset);
            var offsets = SpacesToOffsets(spaces);
            var pos = new int[spaces.Length];

            for (int i = 0; i < run; i++)
            {
                int rem = offset + i;
                for (int a = 0; a < pos.Length; a++)
                {
                    int div = a < pos.Length - 1 ? rem % offsets[a + 1] : rem;
                    pos[a] = div / offsets[a];
                    rem -= div;
                }

                // The same pos array instance is yielded every time and overwritten on the next
                // step. Callers that keep coordinates must copy them before advancing.
                yield return pos;
            }
        }

        /// <summary>
        /// Gets the total size (product) of all the given dimensions.
        /// </summary>
        public static int GetTotalSize(int[] spaces)
        {
            if (spaces == null)
            {
                throw new ArgumentNullException("spaces");
            }
            int size = 1;
            for (int a = 0; a < spaces.Length; a++)
            {
                // An empty spaces array yields 1, and any zero dimension yields 0. The product is
                // unchecked int multiplication.
                size *= spaces[a];
            }

            return size;
        }

        /// <summary>
        /// Gets the inverse map of <paramref name="map"/>.
        /// </summary>
        public static int[] GetInverseMap(int[] map, bool tolerant = false, int len = -1)
        {
            if (map == null)
            {
                throw new ArgumentNullException("map");
            }

            if (len < 0)
            {
                len = map.Length;
            }

            int[] inverse = new int[len];

            for (int i = 0; i < len; i++)
            {
                // Positions no entry maps to stay -1, so callers can detect holes in a partial
                // map.
                inverse[i] = -1;
            }

            if (tolerant)
            {
                for (int i = 0; i < map.Length; i++)
                {
                    // In tolerant mode, entries that fall outside [0, len) are skipped. In strict
                    // mode such an entry throws IndexOutOfRangeException. If two entries map to
                    // the same target, the later index wins.
                    if (CollUtil.CanIndex(map[i], len))
                    {
                        inverse[map[i]] = i;
                    }
                }
            }
            else
            {
                for (int i = 0; i < map.Length; i++)
                {
                    inverse[map[i]] = i;
                }
            }

            return inverse;
        }

        /// <summary>
        /// Given an array of mappings where not all keys are unique, converts it to a
        /// one-to-one, onto mapping (such as a permutation of its own indexes) giving each
        /// value its rank; equal values are ranked in the order in which they were encountered.
        /// 
        /// Example: [3, 4, 2, 1, 4, 6, 2] -> [3, 4, 1, 0, 5, 6, 2]
        /// </summary>
        public static int[] NormalizeMap(int[] map)
        {
            if (map == null)
            {
                throw new ArgumentNullException("map");
            }
            if (map.Length < 2)
            {
                // With fewer than two elements the input array itself is returned, not a copy. An
                // entry in a one-element map is returned unchanged, whatever its value.
                return map;
            }

            // NormalizeMap ranks by two stable sorts. Sorting indexes by map gives the original
            // positions in rank order, and sorting a fresh 0..n-1 by those positions inverts that
            // permutation. For [3, 4, 2, 1, 4, 6, 2], the first sort yields [3, 2, 6, 0, 1, 4, 5],
            // and the second sort yields the ranks [3, 4, 1, 0, 5, 6, 2]. The caller's map array
            // is not reordered, because StableSort sorts a wrapped copy of its keys.
            int[] indexes = GetIndexes(map.Length);

            StableSort(map, indexes);
            // map is rebound to a new identity array here, so the returned ranks are a fresh array
            // and never alias the caller's input.
            map = GetIndexes(map.Length);
            StableSort(indexes, map);

            return map;
        }

        /// <summary>
        /// Creates an array of integers with values corresponding to their indexes.
        /// </summary>
        public static int[] GetIndexes(int count)
        {
            int[] indexes = new int[count];
            for (int a = 0; a < count; a++)
            {
                indexes[a] = a;
            }
            return indexes;
        }

        /// <summary>
        /// Given an array of mappings which contains a one-to-one onto mapping (such as a permutation of itself),
        /// returns a copy of the array in which each element is placed at the index given by its mapping.
        /// </summary>
        public static T[] Reorder<T>(T[] array, int[] map)
        {
            if (array == null || map == null)
            {
                throw new ArgumentNullException(array == null ? "array" : "map");
            }
            if (array.Length != map.Length)
            {
                throw new ArgumentException("Value and mapping arrays must be the same length");
            }

            T[] result = new T[array.Length];
            try
            {
                for (int a = 0; a < result.Length; a++)
                {
                    result[map[a]] = array[a];
                }
            }
            catch (IndexOutOfRangeException)
            {
                // Out-of-range mapping values surface as ArgumentException. Duplicate values do
                // not throw; they overwrite and leave default(T) holes.
                throw new ArgumentException("Mapping array values must be some permutation of its own indices.");
            }

            return result;
        }

        /// <summary>
        /// Given a flattened multi-dimensional array with dimension lengths <paramref name="dims"/>,
        /// returns a copy of it with its dimensions rearranged according to <paramref name="dimsMap"/>.
        /// </summary>
        public static T[] Reorder<T>(T[] array, int[] dims, int[] dimsMap)
        {
            if (array == null)
            {
                return null;
            }
            if (array.Length == 0)
            {
                // An empty array returns an empty clone before dims is even validated.
                return (T[])array.Clone();
            }
            if (dims == null)
            {
                throw new ArgumentNullException("dims");
            }
            if (dimsMap == null)
            {
                throw new ArgumentNullException("dimsMap");
            }
            if (dimsMap.Length != dims.Length)
            {
                throw new ArgumentException("Dimension mapping does not match number of dimensions.");
            }

            int totalLen = 1, offset = 0;
            // isOntoMap has one slot per dimension plus a sentinel at each end. A map entry d
            // marks slot d + 1 after clamping. The sentinels are preset to true, so out-of-range
            // entries land on them and mark no real dimension. As a result, any unmarked interior
            // slot means some dimension is never targeted.
            bool[] isOntoMap = new bool[dimsMap.Length + 2];
            isOntoMap[0] = isOntoMap[isOntoMap.Length - 1] = true;
            int i;
            for (i = 0; i < dims.Length; i++)
            {
                if (dims[i] < 1)
                {
                    throw new ArgumentException("Dimensions must be at least 1.");
                }

                totalLen *= dims[i];
                // offset counts dimensions that map to themselves. When all of them do, the
                // reorder is the identity and a plain clone is returned.
                if (dimsMap[i] == i)
                {
                    offset++;
                }
                isOntoMap[MathUtil.Clamp(dimsMap[i] + 1, dims.Length)] = true;
            }

            if (totalLen != array.Length)
            {
                throw new ArgumentException(String.Format("The dimensions ({0}) do not match the length of the array ({1}).", StringUtil.FormatList(dims, "x"), array.Length));
            }

            // The identity check comes before the one-to-one check, so an identity map
            // short-circuits without building the offset tables.
            if (offset == dims.Length)
            {
                return (T[])array.Clone();
            }

            if (Array.IndexOf(isOntoMap, false) != -1)
            {
                throw new ArgumentException("The dimension mapping is not one-to-one: " + StringUtil.FormatList(dimsMap));
            }

            // mDims is built in three steps. First the dimension lengths are permuted into output
            // order. Then they are turned into output strides. Finally the strides are permuted
            // back into input-dimension order, so steps[d] is the output stride for input
            // dimension d. For example, with dims [2, 3] and dimsMap [1, 0], the output dims are
            // [3, 2], the output strides are [1, 3], and the steps are [3, 1].
            int[] mDims = Reorder(dims, dimsMap);
            mDims = SpacesToOffsets(mDims);
            mDims = Reorder(mDims, GetInverseMap(dimsMap));

            T[] result = new T[array.Length];
            offset = 0;

            // The input is read sequentially through the ref counter offset, so it must start at
            // 0. Each recursion level places elements using the output strides.
            ReorderLoop(array, result, dims, mDims, ref offset, 0, dims.Length);

            return result;
        }

        /// <summary>
        /// Performs a recursive index resorting (indirection) operation.
        /// </summary>
        private static void ReorderLoop<T>(T[] array1, T[] array2, int[] dims, int[] steps, ref int index1, int index2, int dim)
        {
            // Dimension 0 is the fastest-varying one, matching SpacesToOffsets where offsets[0] is
            // 1. The innermost loop therefore walks dims[0] consecutive input elements.
            dim--;

            int end, k;
            if (dim == 0)
            {
                // The end of the run is fixed before index1 advances, so exactly dims[0] elements
                // are copied in this run.
                end = index1 + dims[0];
                while (index1 < end)
                {
                    array2[index2] = array1[index1++];
                    index2 += steps[dim];
                }
            }
            else
            {
                for (k = 0; k < dims[dim]; k++)
                {
                    // index1 is passed by ref so every recursive call continues reading where the
                    // previous one stopped. index2 is passed by value because each call computes
                    // its own output base.
                    ReorderLoop(array1, array2, dims, steps, ref index1, index2 + (k * steps[dim]), dim);
                }
            }
        }

        /// <summary>
        /// Replicates Python-style slicing ([:stop]) for <paramref name="array"/>.
        /// </summary>
        public static T[] Slice<T>(this T[] array, int? stop)
        {
            return Slice(array, 0, stop);
        }

        /// <summary>
        /// Replicates Python-style slicing ([start:stop]) for <paramref name="array"/>.
        /// </summary>
        public static T[] Slice<T>(T[] array, int? start, int? stop)
        {
            return Slice(array, start, stop, 1);
        }

        /// <summary>
        /// Replicates Python-style slicing ([start:stop:step]) for <paramref name="array"/>.
        /// </summary>
        public static T[] Slice<T>(T[] array, int? start, int? stop, int? step)
        {
            if (array == null || array.Length < 1)
            {
                return new T[0];
            }

            int length = array.Length;
            int effectiveStart = start.GetValueOrDefault();
            int effectiveStop = stop.GetValueOrDefault();
            int effectiveStep = step.GetValueOrDefault(1);

            if (start == null)
            {
                // Following Python, a missing start begins at the end when stepping backwards and
                // at the front when stepping forwards.
                effectiveStart = effectiveStep < 0 ? length - 1 : 0;
            }
            else if (effectiveStart < 0)
            {
                effectiveStart += length;
                if (effectiveStart < 0)
                {
                    if (effectiveStep < 0)
                    {
                        return new T[0];
                    }
                    effectiveStart = 0;
                }
            }
            else if (effectiveStart > length - 1)
            {
                if (effectiveStep > 0)
                {
                    return new T[0];
                }
                effectiveStart = length - 1;
            }

            if (stop == null)
            {
                // A missing stop on a negative step is -1, so index 0 is included. Otherwise it is
                // length.
                effectiveStop = effectiveStep < 0 ? -1 : length;
            }
            else if (effectiveStop < 0)
            {
                effectiveStop += length;
                if (effectiveStop < 0)
                {
                    if (effectiveStep > 0)
                    {
                        return new T[0];
                    }
                    // A stop still negative after wrapping becomes -1 on a backward slice, so the
                    // slice runs through index 0.
                    effectiveStop = -1;
                }
            }
            else if (effectiveStop > length)
            {
                if (effectiveStep < 0)
                {
                    return new T[0];
                }
                effectiveStop = length;
            }

            if (effectiveStep == 0 || (effectiveStep > 0 && effectiveStart >= effectiveStop) || (effectiveStep < 0 && effectiveStart <= effectiveStop))
            {
                return new T[0];
            }

            int dist = Math.Abs(effectiveStop - effectiveStart);
            if (dist == 0)
            {
                return new T[0];
            }

            int absStep = Math.Abs(effectiveStep);
            // The slice length is the ceiling of dist / |step|. For example, with length 10,
            // start 0, stop 10 and step 3, the length is 4 and the loop visits 0, 3, 6 and 9.
            T[] slice = new T[absStep > dist ? 1 : (dist + absStep - 1) / absStep];

            if (effectiveStep < 0)
            {
                for (int i = effectiveStart, j = 0; i > effectiveStop; i += effectiveStep)
                {
                    slice[j++] = array[i];
                }
            }
            else
            {
                for (int i = effectiveStart, j = 0; i < effectiveStop; i += effectiveStep)
                {
                    slice[j++] = array[i];
                }
            }

            return slice;
        }

        /// <summary>
        /// Gets the count of the samples that would be provided for the given indexes.
        /// </summary>
        public static int GetSampleCount(int start, int stop, int step)
        {
            // Both start and stop are inclusive, hence the + 1. For example, start 2, stop 8 and
            // step 3 give ceil(7 / 3) = 3 samples, namely 2, 5 and 8.
            return (int)Math.Ceiling((stop - start + 1) / (double)step);
        }

        /// <summary>
        /// Given <paramref name="array"/>, returns an array for which every <paramref name="step"/>th sample of that array starting at index <paramref name="start"/> and ending at index <paramref name="stop"/>.
        /// </summary>
        public static T[] SliceThru<T>(T[] array, ref int start, ref int stop, int step)
        {
            if (array == null || array.Length < 1 || stop < start || start >= array.Length || stop < 0)
            {
                return new T[0];
            }

            // A negative step is treated as its magnitude, because SliceThru always walks forward.
            if (step < 0)
            {
                step = -step;
            }
            else if (step == 0)
            {
                throw new ArgumentOutOfRangeException("step", 0, "Step must be greater than zero.");
            }

            int index;

            if (start < 0)
            {
                index = start;
                // A negative start is advanced by whole steps until it is at or past 0, so the
                // sampling phase is kept. For example, start -5 with step 2 becomes 1. start and
                // stop are ref parameters, so the caller sees the adjusted bounds.
                start += (int)Math.Ceiling((double)(-start) / step) * step;
                if (start > stop || start >= array.Length)
                {
                    // On the empty result the caller's start is restored to its original value.
                    start = index;
                    return new T[0];
                }
            }

            if (stop >= array.Length)
            {
                // An over-long stop is first snapped onto the step grid from start, then walked
                // back whole steps until it is inside the array. For example, length 10, start 1,
                // stop 20 and step 4 gives 17 and then 9.
                stop = (stop - start) / step * step + start;
                stop -= (int)Math.Ceiling((double)(stop - array.Length + 1) / step) * step;
            }

            int idx_ret;
            T[] ret = new T[GetSampleCount(start, stop, step)];
            for (index = start, idx_ret = 0; index <= stop; index += step, idx_ret++)
            {
                ret[idx_ret] = array[index];
            }

            return ret;
        }

        /// <summary>
        /// Copies the whole row <paramref name="row"/> from the 2D array <paramref name="array"/>.
        /// </summary>
        public static T[] CopyRow<T>(T[,] array, int row)
        {
            return ArrayUtil.CopyRow(array, row, 0, array.GetLength(1));
        }

        /// <summary>
        /// Copies a row of the 2D array from index <paramref name="offset"/> and ending at the end of the row.
        /// </summary>
        public static T[] CopyRow<T>(T[,] array, int row, int offset)
        {
            return ArrayUtil.CopyRow(array, row, offset, array.GetLength(1));
        }

        /// <summary>
        /// Copies a row of the 2D array from index <paramref name="offset"/>, continuing for a length of <paramref name="length"/>.
        /// </summary>
        public static T[] CopyRow<T>(T[,] array, int row, int offset, int length)
        {
            if (array == null)
            {
                throw new ArgumentNullException();
            }

            if (row < 0 || row >= array.GetLength(0))
            {
                throw new ArgumentOutOfRangeException();
            }

            // The row offset is clamped into the row, and the length is clamped to what remains
            // after it. Out-of-range values are trimmed instead of throwing.
            offset = MathUtil.Clamp(offset, 0, array.GetLength(1) - 1);
            length = MathUtil.Clamp(length, 0, array.GetLength(1) - offset);

            T[] slice = new T[length];

            for (int a = 0; a < slice.Length; a++)
            {
                slice[a] = array[row, a + offset];
            }

            return slice;
        }

        /// <summary>
        /// Copies a column of the 2D array, starting at the top and stopping at the end of the column.
        /// </summary>
        public static T[] CopyCol<T>(T[,] array, int col)
        {
            return ArrayUtil.CopyCol(array, col, 0, array.GetLength(0));
        }

        /// <summary>
        /// Copies a column of the 2D array from index <paramref name="offset"/>, to the end of the column. 
        /// </summary>
        public static T[] CopyCol<T>(T[,] array, int col, int offset)
        {
            return ArrayUtil.CopyCol(array, col, offset, array.GetLength(0));
        }

        /// <summary>
        /// Copies a column of the 2D array from index <paramref name="offset"/>, continuing for a length of <paramref name="length"/>. 
        /// </summary>
        public static T[] CopyCol<T>(T[,] array, int col, int offset, int length)
        {
            return ArrayUtil.CopyCol(array, col, offset, 1, length);
        }

        /// <summary>
        /// Copies a column of the 2D array from index <paramref name="offset"/> with an given interval for a given count. 
        /// </summary>
        public static T[] CopyCol<T>(T[,] array, int col, int offset, int interval, int count)
        {
            if (array == null)
            {
                throw new ArgumentNullException();
            }

            if (col < 0 || col >= array.GetLength(1))
            {
                throw new ArgumentOutOfRangeException();
            }

            if (count < 0)
            {
                // A negative count means take as many as fit.
                count = Int32.MaxValue;
            }

            offset = MathUtil.Clamp(offset, 0, array.GetLength(0) - 1);
            interval = MathUtil.Clamp(interval, 0, array.GetLength(0) - offset);
            // count is capped at the ceiling of (rows - offset) / interval. An interval clamped
            // to 0 makes this divide by zero.
            count = MathUtil.Clamp(count, (array.GetLength(0) - offset + interval - 1) / interval);

            T[] slice = new T[count];

            for (int a = 0; a < slice.Length; a++)
            {
                slice[a] = array[offset + (a * interval), col];
            }

            return slice;
        }

        /// <summary>
        /// Finds the position <paramref name="val"/> would have in the sorted array <paramref name="array"/>.
        /// If clamp is true, val will take the closest value within the array bounds if it does not already exist within them. (Otherwise returns -1 if value out-of-bounds.)
        /// </summary>
        public static double FindOffset(this double[] array, double val, bool clamp)
        {
            if (clamp)
            {
                if (array == null)
                {
                    throw new ArgumentNullException();
                }
                if (array.Length == 0)
                {
                    return -1;
                }

                // Clamping val to the first and last elements makes the bounds check in FindOffset
                // pass, so -1 is returned only for an empty array.
                val = MathUtil.Clamp(val, array[0], array[array.Length - 1]);
            }

            return ArrayUtil.FindOffset(array, val);
        }

        /// <summary>
        /// Finds the position <paramref name="val"/> would have in the sorted array <paramref name="array"/>.
        /// Returns -1 if value out-of-bounds or the array is empty.
        /// </summary>
        public static double FindOffset(this double[] array, double val)
        {
            if (array == null)
            {
                throw new ArgumentNullException();
            }

            if (array.Length == 0 || val < array[0] || val > array[array.Length - 1])
            {
                return -1;
            }

            // The last element is handled here because FindIndex below would find no larger item
            // for it and return -1.
            if (val == array[array.Length - 1])
            {
                return array.Length - 1;
            }

            // idx is the last element not greater than val. The bounds check above guarantees idx
            // >= 0 and idx + 1 < Length.
            int idx = Array.FindIndex(array, item => item > val) - 1;

            if (val == array[idx])
            {
                return idx;
            }

            if (array[idx] > array[idx + 1])
            {
                throw new ArgumentException("Array not sorted.");
            }

            // The position is interpolated linearly between neighbours. For example, array [0, 10,
            // 20] with val 15 gives 1 + 5 / 10 = 1.5.
            return idx + (val - array[idx]) / (array[idx + 1] - array[idx]);
        }

        /// <summary>
        /// Finds the position <paramref name="val"/> would have in the sorted array <paramref name="array"/>.
        /// If clamp is true, val will take the closest value within the array bounds if it does not already exist within them. (Otherwise returns -1 if value out-of-bounds.)
        /// </summary>
        public static double FindOffset(int[] array, double val, bool clamp)
        {
            if (clamp)
            {
                if (array == null)
                {
                    throw new ArgumentNullException();
                }
                if (array.Length == 0)
                {
                    return -1;
                }

                val = MathUtil.Clamp(val, array[0], array[array.Length - 1]);
            }

            return ArrayUtil.FindOffset(array, val);
        }

        /// <summary>
        /// Finds the position <paramref name="val"/> would have in the sorted array <paramref name="array"/>.
        /// Returns -1 if value out-of-bounds or the array is empty.
        /// </summary>
        public static double FindOffset(int[] array, double val)
        {
            if (array == null)
            {
                throw new ArgumentNullException();
            }

            if (array.Length == 0 || val < array[0] || val > array[array.Length - 1])
            {
                return -1;
            }

            if (val == array[array.Length - 1])
            {
                return array.Length - 1;
            }

            int idx = Array.FindIndex(array, item => item > val) - 1;

            if (val == array[idx])
            {
                return idx;
            }

            if (array[idx] > array[idx + 1])
            {
                throw new ArgumentException("Array not sorted.");
            }

            // val is a double, so the division here is floating point even though the elements are
            // ints.
            return idx + (val - array[idx]) / (array[idx + 1] - array[idx]);
        }

        /// <summary>
        /// Performs a stable sort on keys and items, using the default comparer of <typeparamref name="TKey"/> for comparison/sorting.
        /// Sorting is performed on the keys argument; modification to the keys array will follow items in the items arguments.
        /// </summary>
        public static void StableSort<TKey, TValue>(TKey[] keys, TValue[] items)
        {
            StableSort(keys, items, null);
        }

        /// <summary>
        /// Performs a stable sort on keys and items, using the given comparison; Sorting is performed on the keys argument; modification to the keys array will follow items in the items argument.
        /// </summary>
        public static void StableSort<TKey, TValue>(TKey[] keys, TValue[] items, Comparison<TKey> comparison)
        {
            KeyValuePair<int, TKey>[] wrappedKeys = new KeyValuePair<int, TKey>[keys.Length];
            for (int a = 0; a < keys.Length; a++)
            {
                wrappedKeys[a] = new KeyValuePair<int, TKey>(a, keys[a]);
            }
            // Array.Sort is not stable, so each key is wrapped with its original index and ties on
            // the key fall back to that index, which keeps equal keys in their starting order.
            // Only wrappedKeys is reordered, not keys, so the keys array passed in keeps its order
            // while items is permuted to follow the sorted keys.
            Array.Sort(wrappedKeys, items, new StabilizingComparer<TKey>(comparison));
        }

        /// <summary>
        /// Wraps a <see cref="Comparison{T}">comparison</see> delegate such that a tag which identifies
        /// the initial index and which will stabilize the sort will also be applied.
        /// </summary>
        private sealed class StabilizingComparer<T> : IComparer<KeyValuePair<int, T>>
        {
            private readonly Comparison<T> comparison;

            /// <summary>
            /// Creates a new instance of <see cref="StabilizingComparer{T}"/>.
            /// </summary>
            public StabilizingComparer(Comparison<T> comparison)
            {
                // A null comparison falls back to the default comparer of T, so callers can pass
                // null to get natural ordering.
                this.comparison = comparison ?? Comparer<T>.Default.Compare;
            }

            /// <remarks>
            /// Used to sort a <see cref="T:KeyValuePair<int,T>"/> in a stabilized fashion.
            /// </remarks>
            public int Compare(KeyValuePair<int, T> x, KeyValuePair<int, T> y)
            {
                int rv = comparison(x.Value, y.Value);
                // Two wrapped keys never compare equal because their indexes are distinct, which
                // is what makes the unstable Array.Sort produce a stable order.
                return rv == 0 ? x.Key.CompareTo(y.Key) : rv;
            }
        }

        #endregion
    }
}
