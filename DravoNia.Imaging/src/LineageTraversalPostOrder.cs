using System;
using System.Collections.Generic;

namespace DravoNia.Imaging
{
    /// <summary>
    /// Yields children before their parent, so T values can flow upward from children to parents.
    /// </summary>
    public class LineageTraversalPostOrder<T> : IEnumerable<LineagePosition<T>>
    {
        /// <summary>
        /// The root node of the tree
        /// </summary>
        public Feature Root { get; private set; }
        ///<summary>
        /// Create a post-order lineage listing.
        ///</summary>
        public LineageTraversalPostOrder(Feature root)
        {
            Root = root;
        }

        ///<summary>
        /// Returns an Enumerator for the lineage list.
        ///</summary>
        public IEnumerator<LineagePosition<T>> GetEnumerator()
        {
            return new LineageEnumeratorPostOrder<T>(Root);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Each node stays on the stack until all of its children have been emitted. Entered marks the
    /// nodes already expanded.
    /// </summary>
    public class LineageEnumeratorPostOrder<T> : IEnumerator<LineagePosition<T>>
    {
        private int nextIndex = 0;
        /// <summary>
        /// The root node of the tree
        /// </summary>
        public Feature Root { get; private set; }

        public LineagePosition<T> Current { get; private set; }
        object System.Collections.IEnumerator.Current { get { return Current; } }
        void IDisposable.Dispose() { /* no unmanaged resources */ }

        private Stack<LineagePosition<T>> stack = new Stack<LineagePosition<T>>();

        /// <summary>
        /// Create a post-order lineage traversal enumerator.
        /// </summary>
        public LineageEnumeratorPostOrder(Feature root)
        {
            Root = root;
            Reset();
        }

        /// <summary>
        /// Resets the enumerator.  Invalidates any in-progress enumerations.
        /// </summary>
        public void Reset()
        {
            // This sentinel becomes the root's Parent, so the root's Info reads and writes the
            // sentinel's slots.
            Current = new LineagePosition<T>(null, null, -1);
            stack.Clear();
            stack.Push(new LineagePosition<T>(Root, Current, 0));
            nextIndex = 0;
        }

        /// <summary>
        /// Advances the enumerator to the next element of the collection.
        /// </summary>
        public bool MoveNext()
        {
            if (stack.Count == 0) return false;

            // Descend until terminal node
            Current = stack.Peek();
            // Expand nodes and step down to the most recently pushed child until the top of the
            // stack is a node already entered, which is a terminal node or one whose children are
            // all done.
            while (!Current.Entered)
            {
                Current.Entered = true;

                // Track child fan-out as we descend
                Current.ChildCount += Push(Current.Track.Child2);
                Current.ChildCount += Push(Current.Track.Child1);
                // ChildTotal counts direct children here. Descendant totals are added as the
                // children finish.
                Current.ChildTotal += Current.ChildCount;
                Current = stack.Peek();
            }

            // Arrived, store current top, pop it, set outgoing index
            stack.Pop();
            Current.Index = nextIndex++;

            // Flag info on parent
            if (Current.Depth > 0)
            {
                // Record this node's outgoing index in the parent's slot that matches its Track.
                // The Info property uses that slot to pick Info1 or Info2.
                if (Current.Parent.Track.Child1 == Current.Track)
                    Current.Parent.ChildIndex1 = Current.Index;
                else
                    Current.Parent.ChildIndex2 = Current.Index;

                // The subtree total rolls up to the parent, which has not yet been emitted.
                Current.Parent.ChildTotal += Current.ChildTotal;
            }

            return true;
        }

        private int Push(Feature track)
        {
            if (track == null) return 0;
            // The child holds a reference to its parent, which is still on the stack, so the
            // parent can be updated when the child completes.
            stack.Push(new LineagePosition<T>(track, Current, Current.Depth + 1));
            return 1;
        }
    }

    public class LineagePosition<T> : ALineagePosition
    {
        /// <summary>
        /// Placeholder position for the top level position
        /// </summary>
        internal LineagePosition<T> Parent;

        public int ChildIndex1 = -1, ChildIndex2 = -1;
        public int ChildTotal;
        internal bool Entered = false;

        public T Info1 { get; internal set; }
        public T Info2 { get; internal set; }

        /// <summary>
        /// Stored on the parent, not on this node: Info1 when this index is the parent's
        /// ChildIndex1, otherwise Info2. Before the parent's ChildIndex1 is set, both Index and
        /// ChildIndex1 can be -1, which selects Info1.
        /// </summary>
        public T Info
        {
            get { return Index == Parent.ChildIndex1 ? Parent.Info1 : Parent.Info2; }
            set
            {
                if (Index == Parent.ChildIndex1) 
                    Parent.Info1 = value;
                else
                    Parent.Info2 = value;
            }
        }

        /// <summary>
        /// Instantiate a one-time use recording of a position of the tree. 
        /// </summary>
        internal LineagePosition(Feature track, LineagePosition<T> parent, int depth)
        {
            Track = track;
            Parent = parent;
            Depth = depth;
        }
    }
}
