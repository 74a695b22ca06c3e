using System;
using System.Collections.Generic;
using System.Linq;

using System.Drawing;
using System.Drawing.Drawing2D;

using DravoNia.Utility;

namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// Represents an ordered collection of drawing objects that can be drawn and manipulated as a group.
    /// </summary>
    public class DrawingList<D> : DrawingBase, IEnumerable<D> where D:class,IDrawing
    {
        // original design points to source list
        protected List<D> drawings;
        /// <summary>
        /// This is the index from the last hit test, or -1. Move and Reorder reset it because they
        /// shift indices.
        /// </summary>
        protected int hit = -1;

        /// <summary>
        /// Returns the number of drawings in the collection.
        /// </summary>
        public int Count
        {
            get { return drawings.Count; }
        }

        /// <summary>
        /// Returns the drawing at the specified index. Returns null if index is invalid.
        /// </summary>
        /// <param name="i">The index of the drawing.</param>
        public D this[int i]
        {
            // Indices at or past Count return null instead of throwing.
            get { return i < 0 || i >= drawings.Count ? null : drawings[i]; }
        }

        /// <summary>
        /// Returns the index of the last drawing to be hit tested (-1 if none).
        /// </summary>
        public int LastHit
        {
            get { return this.hit; }
        }

        /// <summary>
        /// The list is held, not copied, so changes here show in the caller's list and changes
        /// there show here.
        /// </summary>
        public DrawingList(List<D> source)
        {
            this.drawings = source;
        }

        #region interfaces

        /// <summary>
        /// Returns an enumerator for the drawings.
        /// </summary>
        public IEnumerator<D> GetEnumerator()
        {
            return this.drawings.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator for the drawings.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.drawings.GetEnumerator();
        }

        #endregion

        #region collection

        /// <summary>
        /// Returns the contents as an array.
        /// </summary>
        public D[] GetDrawings()
        {
            return drawings.ToArray();
        }

        /// <summary>
        /// Moves the specified element one up in the order.
        /// </summary>
        public bool MoveUp(int i)
        {
            // "Up" means toward the end of the list, which is drawn later and so on top; the last
            // element cannot move up.
            if (i < 0 || i >= drawings.Count - 1)
                return false;

            var tmp = this.drawings[i];
            this.drawings.RemoveAt(i);
            this.drawings.Insert(i + 1, tmp);

            return true;
        }

        /// <summary>
        /// Appends a drawing as the new topmost item in the collection ordering.
        /// </summary>
        /// <param name="obj"></param>
        public bool Add(D obj)
        {
            this.drawings.Add(obj);
            return true;
        }

        /// <summary>
        /// Removes the specified element.
        /// </summary>
        public bool Remove(int i)
        {
            // Indices outside the list are not removed.
            if (i < 0 || i >= drawings.Count)
                return false;

            this.drawings.RemoveAt(i);

            return true;
        }

        /// <summary>
        /// Moves the specified element one down in the order.
        /// </summary>
        public bool MoveDown(int i)
        {
            // The first element cannot move down.
            if (i < 1 || i >= drawings.Count)
                return false;

            var tmp = this.drawings[i];
            this.drawings.RemoveAt(i);
            this.drawings.Insert(i - 1, tmp);

            return true;
        }

        /// <summary>
        /// Moves the specified index to a new position in the ordering..
        /// </summary>
        /// <param name="i">The index to move.</param>
        /// <param name="dest">The index of the new position.</param>
        public bool Move(int i, int dest)
        {
            if (i < 0 || i >= drawings.Count || dest < 0 || dest >= drawings.Count || i == dest)
                return false;

            var tmp = this.drawings[i];
            this.drawings.RemoveAt(i);
            // When moving forward, RemoveAt shifts the later items back one place, so inserting at
            // dest lands exactly on dest. For example, Move(0,2) on [A,B,C,D] gives [B,C,A,D].
            this.drawings.Insert(dest, tmp);
            hit = -1;

            return true;
        }

        public bool MoveToTop(int i)
        {
            // The last index is the topmost item, because Draw paints in list order.
            return Move(i, drawings.Count - 1);
        }

        public bool MoveToBottom(int i)
        {
            return Move(i, 0);
        }

        #endregion

        /// <summary>
        /// Reorders the internal drawing list according to an ordered index array.
        /// </summary>
        public virtual void Reorder(int[] map)
        {
            // An empty list, or a null or empty map, leaves the order unchanged.
            if (drawings.Count == 0 || ArrayUtil.IsNullOrEmpty(map))
                return;

            if (map.Length != drawings.Count)
                throw new ArgumentException("Index array does not match drawing list.");

            hit = -1;
            // A copy is needed because positions are overwritten in place while map[i] names the
            // old index for position i. For example, {2,0,1} on [A,B,C] gives [C,A,B]. Duplicate
            // indices are not rejected, and an out-of-range index throws after earlier positions
            // are already written.
            var copy = this.drawings.ToArray();
            for (int i = 0; i < copy.Length; ++i)
            {
                int j = map[i];
                if (j < 0 || j >= copy.Length)
                    throw new IndexOutOfRangeException($"The drawing list does not contain the index '{j}'");

                this.drawings[i] = copy[j];
            }
        }

        #region IViewRenderer

        public override RectangleF GetBounds(int z, int t, float scale)
        {
            RectangleF r = DrawUtil.NaRectF;
            // A hidden list reports NaRectF as its bounds.
            if (!visible) return r;

            for (int i=0; i<drawings.Count; ++i)
                r = DrawUtil.Frame(r, this.drawings[i].GetBounds(z,t,scale));

            return r;
        }

        public override bool HitTest(PointF pt, int z, int t, float scale, float minTarget)
        {
            return GetDrawingIndexAt(pt, z, t, scale, minTarget) != -1;
        }

        /// <summary>
        /// Gets the drawing object under the specified location.
        /// </summary>
        /// <param name="pt">The location in image coordinates.</param>
        /// <param name="scale">The screen/image scaling factor.</param>
        /// <returns>The index of the first drawing to intersect the point, otherwise -1 if none.</returns>
        public int  GetDrawingIndexAt(PointF pt, int z, int t, float scale, float minTarget)
        {
            // The field is cleared first, so a miss or a hidden list leaves LastHit at -1.
            hit = -1;
            if (!visible) return -1;
            
            // The search starts at the last index, so among overlapping drawings the one painted last
            // (topmost) is returned.
            for (int i = drawings.Count - 1; i >= 0; --i)
            {
                var drawing = this.drawings[i];
                if (drawing.HitTest(pt, z, t, scale, minTarget))
                {
                    hit = i;
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Gets the drawing object under the specified location.
        /// </summary>
        /// <param name="pt">The location in image coordinates.</param>
        /// <param name="scale">The screen/image scaling factor.</param>
        /// <returns>The first drawing to intersect the point, otherwise null if none.</returns>
        public D GetDrawingAt(PointF pt, int z, int t, float scale, float minTarget)
        {
            // This local shadows the field; GetDrawingIndexAt has already updated the field.
            int hit = GetDrawingIndexAt(pt, z, t, scale, minTarget);
            if (hit != -1) return drawings[hit];
            return null;
        }

        /// <summary>
        /// Renders all drawings to the specified Graphics object.
        /// </summary>
        public override bool Draw(Graphics g, RectangleF clip, int z, int t, float scale)
        {
            if (!visible) return false;

            bool rendered = false;
            // Later entries paint over earlier ones, and null entries are skipped. The result is
            // true if any drawing reported rendering.
            for (int i = 0; i < drawings.Count; i++)
            {
                if (drawings[i] != null)
                    rendered |= this.drawings[i].Draw(g, clip, z, t, scale);
            }

            return rendered;
        }

        public bool Draw(int index, Graphics g, RectangleF clip, int z, int t, float scale)
        {
            if (!visible) return false;

            // The indexer returns null past the end, so an out-of-range index yields false.
            var drawing = this[index];
            return drawing == null ? false : drawing.Draw(g, clip, z, t, scale);
        }

        #endregion
    }
}
