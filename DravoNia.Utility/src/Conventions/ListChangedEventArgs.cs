using System;

namespace DravoNia.Utility.Conventions
{
    /// <summary>
    /// Event parameters for tracking object changes within a list.
    /// </summary>
    /// <typeparam name="T">Type of object being listed.</typeparam>
    public class ListChangedEventArgs<T> : EventArgs where T : class
    {
        /// <summary>
        /// The newly added objects.
        /// </summary>
        public T[] objectsAdded;

        /// <summary>
        /// The indices of the newly added objects.
        /// </summary>
        public int[] objectsAddedIndices;

        /// <summary>
        /// The objects being removed.
        /// </summary>
        public T[] objectsRemoved;

        /// <summary>
        /// The removed objects indices.
        /// </summary>
        public int[] objectsRemovedIndices;

        /// <summary>
        /// Initializes a new changed event.
        /// </summary>
        public ListChangedEventArgs()
        {
            // Empty arrays by default so handlers can iterate without null checks.
            objectsAdded = new T[0];
            objectsAddedIndices = new int[0];
            objectsRemoved = new T[0];
            objectsRemovedIndices = new int[0];
        }
    }
}
