using System.Collections.Generic;
using System.Linq;

namespace ValbeVio.SVMeasurement.Tools
{
    /// <summary>
    /// Stack whose oldest items can also be removed from the bottom, for example to cap its size;
    /// the last list node is the top.
    /// </summary>
    class TrimmableStack<T>
    {
        private LinkedList<T> internalStack;

        public TrimmableStack()
        {
            this.internalStack = new LinkedList<T>();
        }

        /// <summary>
        /// Add an object to the top of the stack.
        /// </summary>
        /// <param name="item">The object to add..</param>
        public void Push(T item)
        {
            this.internalStack.AddLast(item);
        }

        /// <summary>
        /// Pops an object from the top of the stack, returning it.
        /// </summary>
        /// <returns>The object popped from the stack.</returns>
        public T Pop()
        {
            // Throws when the stack is empty because Last is null; callers must check Count first.
            T value = this.internalStack.Last.Value;
            this.internalStack.RemoveLast();
            return value;
        }

        /// <summary>
        /// Pops an object from the bottom stack.
        /// </summary>
        /// <returns>The object popped from the stack.</returns>
        public T RemoveBottom()
        {
            // Removes the oldest item; like Pop, it throws when the stack is empty.
            T value = this.internalStack.First.Value;
            this.internalStack.RemoveFirst();
            return value;
        }

        /// <summary>
        /// Clears the stack.
        /// </summary>
        public void Clear()
        {
            this.internalStack.Clear();
        }

        public int Count
        {
            get { return this.internalStack.Count; }
        }

    }
}
