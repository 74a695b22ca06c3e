/*
 * Keeps two index-aligned lists, resources and their handles, so each resource at index i owns the
 * handle at index i. Adding, inserting or assigning a non-null item creates a handle with
 * CreateRWHandle, while a null item stores a null handle to keep the indexes aligned. Removing,
 * replacing or clearing disposes the handles being dropped, and Dispose clears the list.
 * Enumeration, lookup and copying see only the resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DravoNia.Utility.RefCounting
{
    /// <summary>
    /// A list of resources; manages handles automatically.
    /// Generally, users shouldn't dispose individual Handles.
    /// Rather, they should dispose the list itself, which disposes all handles.
    /// </summary>
    internal class ResourceList<T, HT> : IList<T>, IDisposable where T : IResource<HT> where HT : Handle
    {
        /// <summary>
        /// Read-only wrapper over the internal list, so outside code cannot change resources
        /// without keeping handles in step.
        /// </summary>
        public IList<T> Resources { get { return resources.AsReadOnly(); } }
        private List<T> resources = new List<T>();


        /// <summary>
        /// Indexes match Resources; slots for null resources hold null.
        /// </summary>
        public IList<HT> Handles { get { return handles.AsReadOnly(); } }
        private List<HT> handles = new List<HT>();

        #region Constructors

        public ResourceList() { }
        public ResourceList(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                // Goes through Add so each item gets its handle; the same item listed twice gets
                // two separate handles.
                this.Add(item);
            }
        }

        #endregion

        #region IList<T> Members

        public int IndexOf(T item)
        {
            return resources.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            resources.Insert(index, item);
            if (item != null)
                handles.Insert(index, item.CreateRWHandle());
            else
                handles.Insert(index, null);
        }

        public void RemoveAt(int index)
        {
            resources.RemoveAt(index);
            // The handle is looked up before its own entry is removed; resources has already
            // shifted, but handles has not yet.
            if (handles[index] != null)
                handles[index].Dispose();
            handles.RemoveAt(index);
        }

        public T this[int index]
        {
            get { return resources[index]; }
            set
            {
                resources[index] = value;
                if (handles[index] != null)
                    handles[index].Dispose();
                // The old handle is disposed before the new value's handle is created, even if the
                // same item is assigned again.
                handles[index] = value != null ? value.CreateRWHandle() : null;
            }
        }

        #endregion

        #region ICollection<T> Members

        public void Add(T item)
        {
            resources.Add(item);
            if (item != null)
                handles.Add(item.CreateRWHandle());
            else
                handles.Add(null);
        }

        public void Clear()
        {
            resources.Clear();
            // Handles are disposed before the list is emptied; null slots are skipped.
            handles.ForEach(handle => { if (handle != null) handle.Dispose(); });
            handles.Clear();
        }

        public bool Contains(T item)
        {
            return resources.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            resources.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return resources.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(T item)
        {
            // Finds the first match with object.Equals so null items can be removed, then goes
            // through RemoveAt so the matching handle is disposed.
            int index = 0;
            bool found = false;
            foreach (T res in resources)
            {
                if (object.Equals(res, item))
                {
                    found = true;
                    break;
                }
                index++;
            }
            if (found)
            {
                this.RemoveAt(index);
            }
            return found;
        }

        #endregion

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            return resources.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return resources.GetEnumerator();
        }

        #endregion
        #region IDisposable Members

        public void Dispose()
        {
            this.Clear();
        }

        #endregion
    }
}
