/*
 * Models a two-dimensional region as a Cluster: a set of Outline polygons whose points are kept
 * relative to the cluster's Location. Each Outline caches an axis-aligned box (X0..X1, Y0..Y1).
 * The Path setter and UpdateBounds recompute that box, while Shift and Scale adjust it in place,
 * and each of the three recurses into child outlines. Cluster.UpdateBounds unions the components'
 * cached boxes, shifts every component so the union starts at (0,0) and moves Location by the same
 * amount. Width and Height then give the extent, and GetPoints adds Location back to get absolute
 * points.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using DravoNia.Utility;

namespace DravoNia.Imaging
{
    /// <summary>
    /// A polygon with a cached bounding box; the box covers only this outline's own path, never its
    /// Children.
    /// </summary>
    [Serializable]
    public class Outline : ICloneable
    {
        /// <summary>
        /// Writing this field directly leaves X0..Y1 untouched; assigning through Path recomputes
        /// them and throws ObjectModelException on a point that fails IsNumeric.
        /// </summary>
        protected PointD[] path;

        public PointD[] Path
        {
            get { return path; }
            set { path = value; UpdateBounds(); }
        }
        public bool Outside = true;
        /// <summary>
        /// Cached bounds of path; all four are NaN while the outline is empty.
        /// </summary>
        public double X0 = Double.NaN, X1 = Double.NaN,
                      Y0 = Double.NaN, Y1 = Double.NaN;
        [System.ComponentModel.Browsable(false)]
        public bool IsEmpty
        {
            get { return path == null || path.Length == 0; }
        }

        public Outline Parent;
        public Outline[] Children;

        public Outline() { }

        public Outline(PointD[] path)
            : this(path, true, null, null)
        { }

        public Outline(PointD[] path, bool outside, Outline parent)
            : this(path, outside, parent, null) { }

        /// <summary>
        /// Parent, Children and Outside are assigned before Path so the Path setter runs last and
        /// fills X0..Y1; a null path leaves the bounds NaN.
        /// </summary>
        public Outline(PointD[] path, bool outside, Outline parent, Outline[] children)
        {
            Parent = parent;
            Children = children;
            Outside = outside;
            this.Path = path;
        }

        public Outline(PointF[] path)
        {
            Parent = null;
            Children = null;
            Outside = true;

            PointD[] pts = new PointD[path.Length];
            for (int i = 0; i < pts.Length; i++)
            {
                pts[i] = new PointD(path[i].X, path[i].Y);
            }
            Path = pts;
        }

        /// <summary>
        /// The path comes from DrawUtil.GetPathD and is written to the field directly, so the
        /// bounds come from the rectangle's size alone: X0 = Y0 = 0, X1 = Width, Y1 = Height,
        /// whatever the rectangle's X and Y.
        /// </summary>
        public Outline(RectangleF rect)
        {
            Parent = null;
            Children = null;
            Outside = true;

            path = DrawUtil.GetPathD(rect);
            X0 = Y0 = 0;
            X1 = rect.Width;
            Y1 = rect.Height;
        }

        /// <summary>
        /// Copies the points into a new array and clones every child recursively; each cloned
        /// child's Parent points at the copy, while the copy itself gets a null Parent.
        /// </summary>
        public Outline Clone()
        {
            PointD[] p = null;
            if (path != null)
            {
                p = new PointD[path.Length];
                path.CopyTo(p, 0);
            }

            Outline comp = new Outline(p, Outside, null);

            Outline[] children = null;
            if (Children != null)
            {
                children = new Outline[Children.Length];
                for (int i = 0; i < Children.Length; i++)
                {
                    children[i] = Children[i].Clone();
                    children[i].Parent = comp;
                }
            }
            comp.Children = children;

            comp.UpdateBounds();

            return comp;
        }
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// A zero shift or an empty outline returns before the arguments are checked, so
        /// non-numeric values are only rejected when there is something to move.
        /// </summary>
        public void Shift(double x, double y)
        {
            if (IsEmpty || (x == 0 && y == 0))
            {
                return;
            }

            if (!MathUtil.IsNumeric(x) || !MathUtil.IsNumeric(y))
            {
                throw new ArgumentException(string.Format("Invalid shift values ({0},{1})", x, y));
            }

            for (int i = 0; i < path.Length; i++)
            {
                path[i].X += x;
                path[i].Y += y;
            }

            // The box is moved with the points rather than rescanned, since a translation keeps
            // the extreme points extreme.
            X0 += x;
            Y0 += y;
            X1 += x;
            Y1 += y;

            if (Children != null)
            {
                for (int i = 0; i < Children.Length; i++)
                {
                    Children[i].Shift(x, y);
                }
            }
        }

        /// <summary>
        /// Scales about the coordinate origin, not about the outline's own corner, and applies the
        /// same factors to all descendants.
        /// </summary>
        public void Scale(double x, double y)
        {
            if (IsEmpty || (x == 1 && y == 1))
            {
                return;
            }

            if (!MathUtil.IsNumeric(x) || !MathUtil.IsNumeric(y))
            {
                throw new ArgumentException(string.Format("Invalid scale values ({0},{1})", x, y));
            }

            for (int i = 0; i < path.Length; i++)
            {
                path[i].X *= x;
                path[i].Y *= y;
            }

            X0 *= x;
            Y0 *= y;
            X1 *= x;
            Y1 *= y;
            // A negative factor reverses the order of the bounds, so they are swapped back: X0 =
            // 2, X1 = 5 scaled by x = -1 gives -2 and -5, stored as X0 = -5, X1 = -2.
            if (X0 > X1) { double t = X0; X0 = X1; X1 = t; }
            if (Y0 > Y1) { double t = Y0; Y0 = Y1; Y1 = t; }

            if (Children != null)
            {
                for (int i = 0; i < Children.Length; i++)
                {
                    Children[i].Scale(x, y);
                }
            }
        }

        /// <summary>
        /// Seeds the box with the first point and widens it over the whole path; an empty or null
        /// path resets all four bounds to NaN.
        /// </summary>
        public void UpdateBounds()
        {
            if (IsEmpty)
            {
                X0 = Y0 = X1 = Y1 = double.NaN;
                return;
            }

            X0 = X1 = path[0].X;
            Y0 = Y1 = path[0].Y;

            for (int i = 0; i < path.Length; i++)
            {
                if (!path[i].IsNumeric)
                {
                    throw new Modeling.ObjectModelException(string.Format("Invalid point in outline ({0},{1})", path[i].X, path[i].Y));
                }

                double x = path[i].X;
                double y = path[i].Y;
                if (x < X0)
                {
                    X0 = x;
                }
                else if (x > X1)
                {
                    X1 = x;
                }
                if (y < Y0)
                {
                    Y0 = y;
                }
                else if (y > Y1)
                {
                    Y1 = y;
                }
            }
        }

        /// <summary>
        /// Adds the caller's offset to each point, which Cluster.GetPoints supplies from its
        /// Location; an empty outline yields an empty array rather than null.
        /// </summary>
        public PointF[] GetPoints(float xOffset, float yOffset)
        {
            if (IsEmpty)
            {
                return new PointF[0];
            }

            PointF[] pts = new PointF[path.Length];
            for (int i = 0; i < pts.Length; i++)
            {
                pts[i] = new PointF(xOffset + (float)path[i].X, yOffset + (float)path[i].Y);
            }
            return pts;
        }
    }

    /// <summary>
    /// A region placed at Location whose components are stored relative to it, with Width and
    /// Height as the extent of their union.
    /// </summary>
    [Serializable]
    public class Cluster : ICloneable
    {
        public FourCoord Location = FourCoord.Origin;
        public double Width, Height;

        public Outline[] Components;
        [System.ComponentModel.Browsable(false)]
        public bool IsEmpty
        {
            get { return Components == null || Components.Length == 0; }
        }

        /// <summary>
        /// Calculates the upper left X coordinate of the cluster.
        /// </summary>
        /// <value>The X coordinate of the upper left corner of the Cluster.</value>
        /// <remarks>This calculated value differs from the Location's X value in cases where the Cluster's width has an even value.</remarks>
        public double UpperLeftX
        {
            get
            {
                if (Width <= 0)
                {
                    return Location.X;
                }

                // Steps back half the width less one from Location.X: Location.X = 10 with Width =
                // 5 gives 8, and Width = 4 gives 8.5.
                return Location.X - (Width - 1.0) / 2;
            }
        }
        /// <summary>
        /// Calculates the upper left Y coordinate of the cluster.
        /// </summary>
        /// <value>The Y coordinate of the upper left corner of the Cluster.</value>
        /// <remarks>This calculated value differs from the Location's Y value in cases where the Cluster's height has an even value.</remarks>
        public double UpperLeftY
        {
            get
            {
                if (Height <= 0)
                {
                    return Location.Y;
                }

                return Location.Y - (Height - 1.0) / 2;
            }
        }

        public Cluster()
        {
            Location = new FourCoord();
        }

        public Cluster(FourCoord loc)
            : this(loc, null)
        { }

        /// <summary>
        /// A null array becomes an empty one. UpdateBounds then normalises the passed outlines in
        /// place, which can shift their points and move Location.
        /// </summary>
        public Cluster(FourCoord loc, params Outline[] components)
        {
            Location = loc;
            Components = (components == null) ? new Outline[0] : components;
            UpdateBounds();
        }

        public Cluster(RectangleF rect, double z, double t)
        {
            Location = new FourCoord(rect.X, rect.Y, z, t);
            Width = rect.Width;
            Height = rect.Height;
            // RectangleF is a struct, so moving this copy to (0,0) leaves the caller's rectangle
            // alone and makes the single outline start at the cluster's origin.
            rect.Location = Point.Empty;
            Components = new Outline[] { new Outline(rect) };
        }

        /// <summary>
        /// Width and Height are not copied; the constructor recomputes them from the cloned
        /// components, and since those already start at (0,0) Location stays as it is.
        /// </summary>
        public Cluster Clone()
        {
            Outline[] comps = null;

            if (Components != null)
            {
                comps = new Outline[Components.Length];
                for (int i = 0; i < Components.Length; i++)
                {
                    comps[i] = Components[i].Clone();
                }
            }

            return new Cluster(Location, comps);
        }
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// Appends by copying into a new array one element longer. UpdateBounds(false) then trusts
        /// comp's cached bounds, so comp must be empty or have numeric X0..Y1; if the new union no
        /// longer starts at (0,0), every component shifts and Location moves.
        /// </summary>
        public void AddComponent(Outline comp)
        {
            if (comp == null) throw new ArgumentNullException();

            if (IsEmpty)
            {
                Components = new Outline[] { comp };
            }
            else
            {
                Outline[] comps = new Outline[Components.Length + 1];
                Array.Copy(Components, comps, Components.Length);
                comps[comps.Length - 1] = comp;
                Components = comps;
            }

            UpdateBounds();
        }

        /// <summary>
        /// Scales Location's X and Y too, so the whole cluster scales about the coordinate origin;
        /// the size is scaled even when there are no components.
        /// </summary>
        public void Scale(double x, double y)
        {
            if (x == 1 && y == 1)
            {
                return;
            }

            if (!MathUtil.IsNumeric(x) || !MathUtil.IsNumeric(y))
            {
                throw new ArgumentException(string.Format("Invalid scale values ({0},{1})", x, y));
            }

            Location = FourCoord.FromXY(Location.X * x, Location.Y * y, Location);
            Width *= x;
            Height *= y;

            if (IsEmpty)
            {
                return;
            }

            for (int i = 0; i < Components.Length; i++)
            {
                Components[i].Scale(x, y);
            }
            // A negative factor leaves components at negative coordinates, so they are
            // renormalised: a component spanning 0..10 scaled by x = -1 spans -10..0, is shifted
            // by +10, Location.X moves by -10, and Width is back to 10.
            if (x < 0 || y < 0)
            {
                UpdateBounds();
            }
        }

        public void UpdateBounds()
        {
            UpdateBounds(false);
        }
        public void UpdateBounds(bool recursive)
        {
            if (IsEmpty)
            {
                Width = Height = 0;
                return;
            }

            int k;
            // The recursive form rescans every component's points and can throw on a bad point;
            // the other form only checks that non-empty components have numeric cached bounds.
            if (recursive)
            {
                for (k = 0; k < Components.Length; k++)
                {
                    Components[k].UpdateBounds();
                }
            }
            else
            {
                for (k = 0; k < Components.Length; k++)
                {
                    if (Components[k].IsEmpty)
                    {
                    }
                    else if (!MathUtil.IsNumeric(Components[k].X0) ||
                             !MathUtil.IsNumeric(Components[k].X1) ||
                             !MathUtil.IsNumeric(Components[k].Y0) ||
                             !MathUtil.IsNumeric(Components[k].Y1))
                    {
                        throw new Modeling.ObjectModelException(string.Format("Invalid outline bounds in cluster ({0}-{1},{2}-{3})",
                            Components[k].X0, Components[k].X1,
                            Components[k].Y0, Components[k].Y1));
                    }
                }
            }

            double x0, x1, y0, y1;
            x0 = y0 = double.MaxValue;
            x1 = y1 = double.MinValue;

            for (int i = 0; i < Components.Length; i++)
            {
                if (Components[i].IsEmpty)
                {
                    continue;
                }

                if (Components[i].X0 < x0)
                {
                    x0 = Components[i].X0;
                }
                if (Components[i].X1 > x1)
                {
                    x1 = Components[i].X1;
                }
                if (Components[i].Y0 < y0)
                {
                    y0 = Components[i].Y0;
                }
                if (Components[i].Y1 > y1)
                {
                    y1 = Components[i].Y1;
                }
            }

            // Every component was empty, so the sentinels never changed.
            if (x0 == double.MaxValue)
            {
                // empty cluster
                Width = Height = 0;
                return;
            }

            // Shifting components by minus the union's corner while adding that corner to Location
            // keeps absolute positions: components spanning x 3..8, y 2..6 at Location (10, 10)
            // become 0..5, 0..4 at (13, 12), with Width 5 and Height 4.
            if (x0 != 0 || y0 != 0)
            {
                for (int i = 0; i < Components.Length; i++)
                {
                    Components[i].Shift(-x0, -y0);
                }
                Location += new FourCoord(x0, y0, 0, 0);
            }

            Width = x1 - x0;
            Height = y1 - y0;
        }

        /// <summary>
        /// An index outside Components makes the array access throw.
        /// </summary>
        public PointF[] GetPoints(int component)
        {
            if (this.IsEmpty)
            {
                return new PointF[0];
            }

            return Components[component].GetPoints((float)Location.X, (float)Location.Y);
        }
    }
}
