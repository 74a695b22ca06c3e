using System;
using System.Collections.Generic;
using System.Linq;

namespace DravoNia.Imaging
{
    /// <summary>
    /// Each enumeration creates its own enumerator over Root, so concurrent walks share no stack
    /// state.
    /// </summary>
    public class LineageTraversal : IEnumerable<LineagePosition>
    {
        /// <summary>
        /// The root node of the tree
        /// </summary>
        public Feature Root { get; private set; }
        ///<summary>
        /// Create a pre-order lineage listing.
        ///</summary>
        public LineageTraversal(Feature root)
        {
            Root = root;
        }

        ///<summary>
        /// Returns an Enumerator for the lineage list.
        ///</summary>
        public IEnumerator<LineagePosition> GetEnumerator()
        {
            return new LineageEnumerator(Root);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Walks the tree depth-first in pre-order, visiting Child1 before Child2. Index values
    /// increase in visiting order from 0.
    /// </summary>
    public class LineageEnumerator : IEnumerator<LineagePosition>
    {
        private int nextIndex = 0;
        /// <summary>
        /// The root node of the tree
        /// </summary>
        public Feature Root { get; private set; }

        public LineagePosition Current { get; private set; }
        object System.Collections.IEnumerator.Current { get { return Current; } }
        void IDisposable.Dispose() { /* no unmanaged resources */ }

        /// <summary>
        /// Create a pre-order lineage hierarchical traversal enumerator.
        /// </summary>
        public LineageEnumerator(Feature root)
        {
            Root = root;
            Reset();
        }

        private Stack<LineagePosition> stack = new Stack<LineagePosition>();

        /// <summary>
        /// Resets the enumerator.  Invalidates any in-progress enumerations.
        /// </summary>
        public void Reset()
        {
            // Current starts as a placeholder, so reading it before the first MoveNext gives a
            // null Track.
            Current = new LineagePosition(null, -1, -1);
            stack.Clear();

            // The root is seeded with parent index -1 and depth 0.
            stack.Push(new LineagePosition(Root, -1, 0));
            nextIndex = 0;
        }

        /// <summary>
        /// Advances the enumerator to the next element of the collection.
        /// </summary>
        public bool MoveNext()
        {
            if (stack.Count == 0) return false;

            // Store current top, replace with popped value
            Current = stack.Pop();
            // Index must be assigned before Push runs, because Push records it as each child's
            // ParentIndex.
            Current.Index = nextIndex++;

            // Track child fan-out as we descend
            Current.ChildCount += Push(Current.Track.Child2);
            // Child2 is pushed before Child1 so that Child1 is popped and visited first.
            Current.ChildCount += Push(Current.Track.Child1);
            return true;
        }

        private int Push(Feature track)
        {
            // A missing child pushes nothing and adds nothing to ChildCount.
            if (track == null) return 0;
            stack.Push(new LineagePosition(track, Current.Index, Current.Depth + 1));
            return 1;
        }
    }

    public class ALineagePosition
    {
        public Feature Track;
        public int Index = -1;
        public int Depth = -1;
        public int ChildCount;
        /// <summary>
        /// ChildCount is final only after this node has been visited, because children are counted
        /// when it is expanded.
        /// </summary>
        public bool IsTerminal { get { return ChildCount == 0; } }
        public bool IsInternal { get { return ChildCount > 0; } }
        public bool HasChild1 { get { return Track != null && Track.Child1 != null; } }
        public bool HasChild2 { get { return Track != null && Track.Child2 != null; } }
    }

    public class LineagePosition : ALineagePosition
    {
        public int ParentIndex = -1;

        /// <summary>
        /// Instantiate a one-time use recording of a position of the tree. 
        /// A new object is needed for each node in the enumeration. 
        /// </summary>
        internal LineagePosition(Feature track, int parent, int depth)
        {
            Track = track;
            ParentIndex = parent;
            Depth = depth;
        }
    }
}
