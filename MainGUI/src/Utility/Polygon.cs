using System;
using System.Drawing;
using System.Windows;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using DravoNia.Utility;
namespace ValbeVio.MainGUI.Utility
{
    public class Polygon : DrawingBase, ICloneable
	{
        #region constructors

        /// <summary>
		/// Initializes a new instance of the Polygon class.
		/// </summary>
		public Polygon() {
			pen.LineJoin = LineJoin.Round;
			pen.StartCap = pen.EndCap = LineCap.Round;
			Points = new PointF[0];
		}

		/// <summary>
		/// Initializes a new instance of the Polygon class.
		/// </summary>
		/// <param name="vertices">The vertices forming the path.</param>
		public Polygon(Vertex[] vertices) {
			pen.LineJoin = LineJoin.Round;
			pen.StartCap = pen.EndCap = LineCap.Round;
			Vertices = vertices;
		}

		/// <summary>
		/// Initializes a new instance of the Polygon class.
		/// </summary>
		/// <param name="points">The vertex locations forming the path.</param>
		public Polygon(PointF[] points) {
			pen.LineJoin = LineJoin.Round;
			pen.StartCap = pen.EndCap = LineCap.Round;
			Points = points;
		}

		/// <summary>
		/// Initializes a new instance of the Polygon class.
		/// </summary>
		/// <param name="rectangle">A rectangle to use as the polygon.</param>
		public Polygon(Rectangle rectangle) {
			pen.LineJoin = LineJoin.Round;
			pen.StartCap = pen.EndCap = LineCap.Round;
			Points = new PointF[] {
				new PointF(rectangle.X, rectangle.Y),
				new PointF(rectangle.X + rectangle.Width, rectangle.Y),
				new PointF(rectangle.X + rectangle.Width, rectangle.Y + rectangle.Height),
				new PointF(rectangle.X, rectangle.Y + rectangle.Height)
			};
		}

		/// <summary>
		/// Initializes a new instance of the Polygon class.
		/// </summary>
		/// <param name="rectangle">A rectangle to use as the polygon.</param>
		public Polygon(RectangleF rectangle) {
			pen.LineJoin = LineJoin.Round;
			pen.StartCap = pen.EndCap = LineCap.Round;
			Points = new PointF[] {
				new PointF(rectangle.X, rectangle.Y),
				new PointF(rectangle.X + rectangle.Width, rectangle.Y),
				new PointF(rectangle.X + rectangle.Width, rectangle.Y + rectangle.Height),
				new PointF(rectangle.X, rectangle.Y + rectangle.Height)
			};
		}

		/// <summary>
		/// Initializes a new instance of the Polygon class.
		/// </summary>
		/// <param name="source">The Polygon to duplicate.</param>
		public Polygon(Polygon source) : this() {
			if(source == null) return; // get defaults
			path = source.path == null ? null : (GraphicsPath)source.path.Clone();
			closed = source.closed;
			pen = source.pen == null ? null : (Pen)source.pen.Clone();
			fill = source.fill == null ? null : (SolidBrush)source.fill.Clone();
			minlnbg = source.minlnbg;
			points = source.points == null ? null : (PointF[])source.points.Clone();
			if(source.vertices == null) vertices = null;
			else {
				vertices = new Vertex[source.vertices.Length];
				for(int i=0; i<vertices.Length; i++) if(source.vertices[i] != null) vertices[i] = new Vertex(source.vertices[i]);
			}
			vertexStyle = (source.vertexStyle == null) ? null : new Vertex(source.vertexStyle);
			startLineFade = source.startLineFade;
			startVertexFade = source.startVertexFade;
			endLineFade = source.endLineFade;
			endVertexFade = source.endVertexFade;
			lineFade = source.lineFade;
			vertexFade = source.vertexFade;
			lineFadeStep = source.lineFadeStep;
			vertexFadeStep = source.vertexFadeStep;
			uniformVertices = source.uniformVertices;
			fillAlpha = source.fillAlpha;
			firstDrawnPoint = source.firstDrawnPoint;
			lastDrawnPoint = source.lastDrawnPoint;
			VectorColoration = source.VectorColoration;
			gradientBlend = source.gradientBlend;
			gradientStartColor = source.gradientStartColor;
			gradientEndColor = source.gradientEndColor;
		}

		#endregion constructors

		#region fields
		protected GraphicsPath path = new GraphicsPath();
		protected bool closed = true;
		protected Pen pen = new Pen(Color.Red, 0);
		protected SolidBrush fill;
		protected float fillAlpha = 1;
		protected float minlnbg = float.NaN;
		protected PointF[] points;
		protected Vertex[] vertices;
		protected Vertex vertexStyle;
		protected int startLineFade = int.MaxValue;
		protected int startVertexFade = int.MaxValue;
		protected int endLineFade = int.MaxValue;
		protected int endVertexFade = int.MaxValue;
		protected float lineFade = -1;
		protected float vertexFade = -1;
		protected float lineFadeStep;
		protected float vertexFadeStep;
		protected int firstDrawnPoint;
		protected int lastDrawnPoint = int.MaxValue;
		protected RectangleF cachedBounds = DrawUtil.NaRectF;
		protected float cachedBoundsScale = -1;
		protected bool uniformVertices = true;
		public bool VectorColoration = false;
		private bool gradientBlend = false;
		private Color gradientStartColor = Color.Red;
		private Color gradientEndColor = Color.Blue;
		
        public static Color[] VectorColors = DrawUtil.BlendColors(new Color[] { Color.Red, Color.Cyan, Color.Lime, Color.Gold }, 64);
		#endregion fields

		#region properties

		/// <summary>
		/// Gets or sets the specified vertex.
		/// </summary>
		public Vertex this[int i] {
			get {
				if(vertices != null && i >= 0 && i < vertices.Length) {
					// Handing out a vertex lets the caller change its style, so vertices are no
					// longer assumed uniform. With fewer than two vertices they are trivially
					// uniform.
					uniformVertices = vertices.Length < 2;
					return vertices[i];
				}
				return null;
			}
			set {
				if(vertices != null && i >= 0 && i < vertices.Length) {
                    // The polygon owns its vertices, so the replaced vertex is disposed.
                    if (vertices[i] != null) vertices[i].Dispose();
					vertices[i] = value;
					// When points exist, only the changed slot is updated. A null value throws
					// here after the old vertex has already been disposed.
					if(points == null) GetPoints(vertices, ref points);
					else points[i] = value.Location;
					UpdatePath();
					cachedBoundsScale = -1;
					uniformVertices = vertices.Length < 2;
				}
			}
		}
		/// <summary>
		/// Gets the number of lines forming the path.
		/// </summary>
		public int LineCount {
			get {
				if(points == null || points.Length < 2) return 0;
				if(points.Length == 2) return 1;
				if(closed) return points.Length;
				return points.Length - 1;
			}
		}
		/// <summary>
		/// Gets or sets the Vertices that make up the path.
		/// </summary>
		public Vertex[] Vertices {
			get {
				// The getter exposes the live array, so the same assumption is dropped here.
				uniformVertices = vertices == null || vertices.Length < 2;
				return vertices == null ? new Vertex[0] : vertices;
			}
			set {
				if(value != vertices) {
					// The old vertices are disposed, so the caller must not reuse them after
					// assigning a new array.
					Dispose(vertices);
					vertices = value;
					UpdateFromVertices();
					uniformVertices = value == null || value.Length < 2;
				}
			}
		}
		/// <summary>
		/// Gets the vertex locations that make up the path.
		/// </summary>
		public PointF[] Points {
			get {
				// This returns a copy, so changing the result does not change the polygon.
				if(points == null || points.Length == 0) return new PointF[0];
				PointF[] copy = new PointF[points.Length];
				points.CopyTo(copy, 0);
				return copy;
			}
			set {
				// The caller's array is kept without copying unless duplicates are found. Later
				// in-place edits such as Shift then write into it.
				points = value;
				// Removes consecutive duplicate points from the data.
				if(value.Length > 1) {
					// This finds the first consecutive duplicate. Nothing is copied when there are
					// none, which is the common case.
					int i = 1;
					for( ; i < value.Length; i++) {
						if(value[i] == value[i-1]) {
							break;
						}
					}
					if(i < value.Length) {
						PointF[] copy = new PointF[value.Length];
						Array.Copy(value, copy, i);
						// Element i is a duplicate and is skipped. j is the next write slot, and
						// the scan continues from i+1. For example, A,A,B,B,C becomes A,B,C.
						int j = i++;
						for( ; i < value.Length; i++) {
							if(value[i] != value[i-1]) {
								copy[j++] = value[i];
							}
						}
						points = new PointF[j];
						Array.Copy(copy, points, j);
					}
				}
				UpdateFromPoints();
			}
		}
		/// <summary>
		/// Gets the CADD points to acutally draw (ignoring the hidden CADD points).
		/// </summary>
		public PointF[] VisiblePoints {
			get {
				if(points == null || points.Length == 0) return new PointF[0];
				int first, last;
				GetDrawRange(out first, out last);
				// lastDrawnPoint can be int.MaxValue, and GetDrawRange clamps it to the last
				// index. If first is past last, n is zero or negative, and a negative n throws.
				int n = last - first + 1;
				PointF[] pts = new PointF[n];
				Array.Copy(points, first, pts, 0, n);
				return pts;
			}
		}
		/// <summary>
		/// Gets whether the path contains any Vertices.
		/// </summary>
		public bool IsEmpty {
			get {
				return points == null || points.Length == 0;
			}
		}
		/// <summary>
		/// Get the end CADD point
		/// </summary>
		public PointF EndPoint {
			get {
				if(!IsEmpty) return points[points.Length-1];
				return DrawUtil.NaPointF;
			}
		}
		/// <summary>
		/// Gets or sets the first point to draw.
		/// </summary>
		public int FirstDrawnPoint {
			get {
				return firstDrawnPoint;
			}
			set {
				if(value != firstDrawnPoint) {
					firstDrawnPoint = value;
					UpdatePath();
					cachedBoundsScale = -1;
				}
			}
		}
		/// <summary>
		/// Gets or sets the last point to draw.
		/// </summary>
		public int LastDrawnPoint {
			get {
				return lastDrawnPoint;
			}
			set {
				if(value != lastDrawnPoint) {
					lastDrawnPoint = value;
					UpdatePath();
					cachedBoundsScale = -1;
				}
			}
		}
		/// <summary>
		/// Gets or sets whether the path is closed.
		/// </summary>
		public bool Closed {
			get {
				return closed;
			}
			set {
				closed = value;
			}
		}
		/// <summary>
		/// Gets or sets the fill object for the object.
		/// </summary>
		public SolidBrush Fill {
			get {
				return fill;
			}
			set {
				if(value != fill) {
					if(fill != null) fill.Dispose();
					fill = value;
				}
			}
		}
		/// <summary>
		/// Gets or sets the opacity of the polyogon's fill. Must be between 0 and 1.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">Opacity is not between 0 and 1.</exception>
		public virtual float FillOpacity {
			get {
				return fillAlpha;
			}
			set {
				if(value < 0 || value > 1) throw new ArgumentOutOfRangeException("FillOpacity", value, "FillOpacity must be between 0 and 1.");
				if(fillAlpha != value) {
					fillAlpha = value;
					if(updating > 0) invalidated = true;
				}
			}
		}
		/// <summary>
		/// Gets or sets the color that makes up the path.
		/// </summary>
		/// <exception cref="ObjectDisposedException">The polygon has been disposed.</exception>
		public Color Color {
			get {
				if(isDisposed) throw new ObjectDisposedException("Polygon");
				return pen.Color;
			}
			set {
				if(isDisposed) throw new ObjectDisposedException("Polygon");
				pen.Color = value;
			}
		}
		/// <summary>
		/// Gets or sets the Vertex style used by the polygon when creating new vertex objects. Changing
		/// properties of this style does not change the existing vertices.
		/// </summary>
		/// <exception cref="ObjectDisposedException">The polygon has been disposed.</exception>
		public Vertex VertexStyle {
			get {
				if(vertexStyle == null) vertexStyle = new Vertex();
				return vertexStyle;
			}
			set {
				if(vertexStyle != null) {
					vertexStyle.Dispose();
					vertexStyle = null;
				}
				if(value != null) vertexStyle = new Vertex(value);
				UpdateVertexStyles();
			}
		}
		/// <summary>
		/// Gets or sets whether the path changes color as it is drawn.
		/// </summary>
		public bool GradientBlend {
			get {
				return gradientBlend;
			}
			set {
				gradientBlend = value;
			}
		}
		/// <summary>
		/// Gets or sets the first color in the gradient.
		/// </summary>
		public Color GradientStartColor {
			get {
				return gradientStartColor;
			}
			set {
				gradientStartColor = value;
			}
		}
		/// <summary>
		/// Gets or sets the second color in the gradient.
		/// </summary>
		public Color GradientEndColor {
			get {
				return gradientEndColor;
			}
			set {
				gradientEndColor = value;
			}
		}
		/// <summary>
		/// Gets or sets the type of anchor used for the Vertices in the polygon.
		/// </summary>
		/// <exception cref="ObjectDisposedException">The polygon has been disposed.</exception>
		public AnchorStyle AnchorsStyle {
			get {
				if(vertices != null && vertices.Length > 0) return vertices[0].AnchorStyle;
				return AnchorStyle.None;
			}
			set {
				if(vertexStyle == null) vertexStyle = new Vertex();
				vertexStyle.AnchorStyle = value;
				if(vertices != null) {
					for(int i=0; i<vertices.Length; i++) vertices[i].AnchorStyle = value;
				} else if(value != AnchorStyle.None) {
					// Slots are left null here. UpdateFromPoints then fills them through
					// GetVertices, because the lengths match and null entries are created.
					vertices = new Vertex[points.Length];
					UpdateFromPoints();
				}
			}
		}
		/// <summary>
		/// Gets or sets the pen used to draw the path.
		/// </summary>
		public Pen Pen {
			get {
				return pen;
			}
			set {
				if(value != pen) {
					if(pen != null) pen.Dispose();
					pen = value;
					cachedBoundsScale = -1;
				}
			}
		}
		/// <summary>
		/// Get or set the minimum width of the polygon's line. If not NaN, the line width will always be predicated w/ the scale.
		/// </summary>
		public float MinimumLineCover {
			get {
				return minlnbg;
			}
			set {
				if(value != minlnbg) {
					minlnbg = value;
					cachedBoundsScale = -1;
				}
			}
		}
		/// <summary>
		/// Gets or sets the minimum coverage (ie. diameter at 100%) of Vertices
		/// </summary>
		public float MinimumAnchorCover {
			get {
				return VertexStyle.MinimumCover;
			}
			set {
				if(vertices != null) {
					for(int i=0; i<vertices.Length; i++) {
						vertices[i].MinimumCover = value;
					}
				}
				VertexStyle.MinimumCover = value;
				cachedBoundsScale = -1;
			}
		}
		/// <summary>
		/// Gets whether any of the vertices intended for drawing would be visible.
		/// </summary>
		protected bool VerticesVisible {
			get {
				int n = Math.Max(0, firstDrawnPoint);
				// When vertices are uniform, the first drawn vertex stands for all of them.
				// Otherwise some vertex may be visible, so true is assumed.
				return
					vertices != null && vertices.Length > n
					&& (!uniformVertices || vertices[n].Visible);
			}
		}

        #endregion properties

		#region methods

		/// <summary>
		/// Creates a copy of the object.
		/// </summary>
		/// <returns>A copy of the Polygon.</returns>
		public object Clone() {
			return new Polygon(this);
		}

		/// <summary>
		/// Releases the unmanaged resources used by the Polygon, and optionally releases the managed resources.
		/// </summary>
		protected override void Cleanup() {
			try {
				Dispose(vertices);
				if(vertexStyle != null) vertexStyle.Dispose();
				if(path != null) {
					path.Dispose();
					path = null;
				}
				if(pen != null) {
					pen.Dispose();
					pen = null;
				}
				if(fill != null) {
					fill.Dispose();
					fill = null;
				}
			} catch {
			} finally {
				base.Cleanup();
			}
		}

        /// <summary>
        /// Dispose array of drawing objects.
        /// </summary>
        protected static void Dispose(Vertex[] vertices) {
			if(vertices == null) return;
			for(int i=0; i<vertices.Length; i++) if(vertices[i] != null) vertices[i].Dispose();
        }

		/// <summary>
		/// Initialize the record object from a disposed state.
		/// </summary>
		public override void Resurrect() {
			if(!isDisposed) return;
			base.Resurrect();
			UpdateFromPoints();
			if(vertices != null) {
				for(int i=0; i<vertices.Length; i++) {
					if(vertices[i] != null) vertices[i].Resurrect();
				}
			}
			pen = new Pen(Color.Red, 0);
		}

		/// <summary>
        /// Updates the rest of the object to be consistent with the points.
        /// </summary>
		public void UpdateFromPoints() {
			// Vertices are only rebuilt when vertex mode is already on. A null array means the
			// polygon draws lines only.
			if(vertices != null) GetVertices(points, vertexStyle, ref vertices);
			UpdatePath();
			// Every vertex is restyled or recreated from the same style, so they become uniform
			// again.
			uniformVertices = true;
			cachedBoundsScale = -1;
		}

		/// <summary>
		/// Updates the rest of the object to be consistent with Vertices.
		/// </summary>
		public void UpdateFromVertices() {
			GetPoints(vertices, ref points);
			UpdatePath();
			cachedBoundsScale = -1;
		}

		/// <summary>
		/// Updates the graphics path to match the vertex coordinates.
		/// </summary>
		private void UpdatePath() {
			if(path == null) path = new GraphicsPath();
			else path.Reset();
			// A first point that is an NA point marks an unusable path, and the path is left
			// empty. Only the drawn range is added.
			if(points != null && points.Length > 1 && !DrawUtil.IsNaPoint(points[0])) path.AddLines(VisiblePoints);
		}

		/// <summary>
		/// Update the anchor styles of all vertices.
		/// </summary>
		private void UpdateVertexStyles() {
			if(vertexStyle != null) {
				if(vertices != null) {
					for(int i=0; i<vertices.Length; i++) {
						vertices[i].AnchorStyle = vertexStyle.AnchorStyle;
						vertices[i].Color = vertexStyle.Color;
						vertices[i].Fill = vertexStyle.Fill;
						vertices[i].Width = vertexStyle.Width;
						vertices[i].MinimumCover = vertexStyle.MinimumCover;
					}
				} else if(vertexStyle.AnchorStyle != AnchorStyle.None) {
					// Turning on anchors for a polygon that has no vertex objects creates them
					// from the points.
					vertices = new Vertex[points.Length];
					UpdateFromPoints();
				}
			}
		}

		/// <summary>
		/// Gets the index of the given vertex in the array of vertices.
		/// </summary>
		/// <param name="vertex">The Vertex to search for.</param>
		/// <returns>The index of the Vertex in the array, or -1 if the vertex is not an element of the vertices array.</returns>
		public int IndexOf(Vertex vertex) {
			if(vertices != null) return Array.IndexOf(vertices, vertex);
			return -1;
		}

		/// <summary>
		/// Gets the Vertex preceeding the one specified, or null if the vertex is at the beginning of the array.
		/// </summary>
		public Vertex Previous(Vertex vertex) {
			int i = IndexOf(vertex);
			if(i < 0) return null;
			if(i == 0) {
				if(Closed) return vertices[vertices.Length-1];
				return null;
			}
			return vertices[i-1];
		}

		public Vertex Next(Vertex vertex) {
			int i = IndexOf(vertex);
			if(i < 0) return null;
			if(i == vertices.Length-1) {
				if(Closed) return vertices[0];
				return null;
			}
			return vertices[i+1];
		}
		
		/// <summary>
        /// Find width with accordance to scale. Width won't be less than one printer's pixel.
        /// </summary>
        /// <param name="scale"></param>
        protected float GetPenWidth(float scale) {
            // The result is in user coordinates.
            return GetPenWidthScaled(scale) / scale;
        }

        protected float GetPenWidthScaled(float scale) {
			// The pen width is clamped against the minimum cover scaled to the device and kept at
			// least 1 device pixel. GetPenWidth divides back to user units. For example, at scale
			// 4 a device width of 1 gives 0.25.
			return Math.Max(1, DrawUtil.Constrain(pen.Width, minlnbg * scale));
		}

		protected float GetPenWidthScaled(float scale, float min) {
			// This variant also respects the hit target, so a thin line can still be picked.
			return Math.Max(Math.Max(1, min), DrawUtil.Constrain(pen.Width, minlnbg * scale));
		}

		/// <summary>
		/// Gets the points from amongst firstDrawnPoint and lastDrawnPoint.
		/// </summary>
		protected void GetDrawRange(out int first, out int last) {
			first = Math.Max(0, firstDrawnPoint);
			last = lastDrawnPoint;
			if(points != null) last = Math.Min(last, points.Length-1);
		}

		/// <summary>
		/// Gets a rectangle that contains the structure's bounds.
		/// </summary>
		public override RectangleF GetBounds() {
			if(cachedBoundsScale != -1 && !DrawUtil.IsNaRect(cachedBounds)) return cachedBounds;
			return GetBounds(1, true);
		}

		/// <summary>
		/// Returns the smallest rectangle (excluding anchors) that can enclose the path.
		/// </summary>
		public override RectangleF GetBounds(int z, int t, float scale) {
			return GetBounds(scale, true);
		}

		/// <summary>
		/// Returns the smallest rectangle (excluding anchors) that can enclose the path.
		/// </summary>
		public RectangleF GetBounds(float scale) {
			return GetBounds(scale, true);
		}

        /// <summary>
        /// 返回顶点范围.
        /// </summary>
        public RectangleF GetBoundsWithoutMargin() {
            float minX = float.MaxValue;
            float maxX = float.MinValue;
            float minY = float.MaxValue;
            float maxY = float.MinValue;
            for (int i = 0; i < points.Length; i++) {
                minX = Math.Min(points[i].X, minX);
                maxX = Math.Max(points[i].X, maxX);
                minY = Math.Min(points[i].Y, minY);
                maxY = Math.Max(points[i].Y, maxY);
            }
            RectangleF rect = new RectangleF(new PointF(minX, minY), new SizeF(maxX - minX, maxY - minY));
            return rect;
        }

		/// <summary>
		/// Returns the smallest rectangle (excluding anchors) that can enclose the path.
		/// </summary>
		public RectangleF GetBounds(float scale, bool includeAnchors) {
			// The cache only applies to bounds with anchors. A call without anchors sets
			// cachedBoundsScale to -1, so the next call with anchors recomputes.
			if(includeAnchors && scale == cachedBoundsScale) return cachedBounds;
			cachedBoundsScale = (includeAnchors) ? scale : -1;
			if(points == null || points.Length == 0) {
				// Empty bounds are cached for this scale even when includeAnchors is false.
				cachedBoundsScale = scale;
				cachedBounds = DrawUtil.NaRectF;
				return cachedBounds;
			}
			RectangleF bounds = DrawUtil.NaRectF;
			float vwidth = float.NaN;
			int first, last;
			GetDrawRange(out first, out last);
			if(includeAnchors && VerticesVisible) {
				vwidth = GetPenWidth(scale);	// calc vertex width
				bool allvis = true;
				if(uniformVertices) {
					for(int i=first; i<=last; i++) bounds = DrawUtil.Frame(bounds, vertices[i].Location);
					// Uniform vertices all share the first vertex's size, so one radius inflates
					// the whole frame.
					vwidth = Math.Max(vwidth, vertices[first].GetRadius(scale));
				} else {
					for(int i=first; i<=last; i++) {
						if(!vertices[i].Visible) allvis = false;
						else if(vertices[i].Width > vwidth) bounds = DrawUtil.Frame(bounds, vertices[i].GetBounds(scale));
						else bounds = DrawUtil.Frame(bounds, vertices[i].Location);	// no extended glyph
					}
				}
				// For non-uniform vertices this inflates by the pen width only. Vertices wider
				// than the pen already added their full glyph bounds above.
				bounds.Inflate(vwidth, vwidth);
				if(allvis) {
					// If every vertex is drawn and they cover the whole drawn range, their frame
					// already contains the lines, so the line pass is skipped.
					if(lineFade != -1 || (first == 0 && last == vertices.Length-1)) {
						// all vertices are visible, don't need to look at line bounds
						cachedBounds = bounds;
						return bounds;
					}
				}
			}
			// Without a fade, the full point array is framed even when only part of it is drawn.
			if(lineFade == -1 || first == 0 && last >= points.Length-1) bounds = DrawUtil.Frame(bounds, points);
			else bounds = DrawUtil.Frame(bounds, VisiblePoints);
			// vwidth is NaN only when the vertex branch did not run, so the pen width is added
			// exactly once.
			if(Single.IsNaN(vwidth)) {
				vwidth = GetPenWidth(scale);
				bounds.Inflate(vwidth, vwidth);
			}
			cachedBounds = bounds;
			return bounds;
		}

		public RectangleF GetBounds(float scale, float minSize, bool includeAnchors) {
			RectangleF bounds = GetBounds(scale, includeAnchors);
			// The bounds are grown symmetrically so each side reaches at least minSize. This gives
			// tiny shapes a usable hit box.
			if(bounds.Width < minSize || bounds.Height < minSize) bounds.Inflate(Math.Max(0, (minSize-bounds.Width)/2), Math.Max(0, (minSize-bounds.Height)/2));
			return bounds;
		}

		/// <summary>
		/// Determines whether the specified point is inside the structure.
		/// </summary>
		/// <param name="pt">The CADD point that is tested.</param>
		/// <param name="z">The Z depth of the point.</param>
		/// <param name="t">The T index of the point.</param>
		/// <param name="scale">The resolution of the drawing surface on which the shape will be drawn.</param>
		/// <param name="minTarget">The closest the user needs to be to get a hit at 100% in CADD.</param>
		/// <returns>Returns <c>true</c> if the specified CADD point is contained within the structure, otherwise <c>false</c>.</returns>
		public override bool HitTest(PointF pt, int z, int t, float scale, float minTarget) {
			return HitTest(pt, scale, minTarget);
		}
		/// <summary>
		/// Determines whether the specified point is inside the structure.
		/// </summary>
		/// <param name="pt">The CADD point that is tested.</param>
		/// <param name="scale">Scaling factor of the view from current to user coordinates.</param>
		/// <param name="minTarget">The closest the user needs to be to get a hit at 100% in CADD.</param>
		/// <returns>Returns <c>true</c> if the specified CADD point is contained within the structure, otherwise <c>false</c>.</returns>
		public bool HitTest(PointF pt, float scale, float minTarget) {
			if(isDisposed) throw new ObjectDisposedException("Polygon");
			// This cheap rejection uses the cached bounds, grown to the target size, before any
			// GDI+ path work is done.
			if(!GetBounds(scale, minTarget, true).Contains(pt)) return false;
			// Handles are tested before lines so a vertex wins over the line under it.
			if(VerticesVisible) {	// try for handles first
				int first, last;
				GetDrawRange(out first, out last);
				for(int i=first; i<=last; i++) if(vertices[i].HitTest(pt, scale, minTarget)) return true;
			}
			if(LineCount > 0) {
				PointF[] pts = VisiblePoints;
				// The points are scaled to device space so that the pen width, which is in device
				// pixels, matches them.
				if(scale != 1) {
					DrawUtil.Scale(pts, scale);
					pt = DrawUtil.Scale(pt, scale);
					minTarget *= scale;
				}
				using(GraphicsPath path = new GraphicsPath()) {
					using(Pen hitPen = (Pen)pen.Clone()) {
						hitPen.Width = GetPenWidthScaled(scale, minTarget);
						if(!closed || LineCount == 1) {	// just a polyline, not a polygon
							path.AddLines(pts);
							return path.IsOutlineVisible(pt, hitPen);
						} else {
							if(fill == null) {	// no fill, just need the outline
								path.AddPolygon(pts);
								return path.IsOutlineVisible(pt, hitPen);
							} else {	// get the interior and the proper hit region for the outline (stuff that would get drawn)
								path.AddPolygon(pts);
								Region reg = new Region(path);	// fill region
								path.Widen(hitPen);
								Region border = new Region(path);
								reg.Exclude(border);
								// The interior minus the widened outline, plus the outline again,
								// gives the filled area with the full stroke on top. This matches
								// what Draw paints.
								reg.Union(border);	// make like the new border was drawn on top
								return reg.IsVisible(pt);
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Converts the structure to a region made from the specified depth and resolution.
		/// </summary>
		/// <param name="z">The Z index at which to find separate regions.</param>
		/// <param name="t">The T index at which to find separate regions.</param>
		/// <param name="scale">Scaling factor of the view from current to user coordinates.</param>
		/// <returns>Returns a graphics region that could be drawn on the specified scale.</returns>
		public override Region GetRegion(int z, int t, float scale) {
			return GetRegion(scale, fill != null);
		}

		/// <summary>
		/// Converts the structure to a region made from the specified depth and resolution.
		/// </summary>
		/// <param name="scale">Scaling factor of the view from current to user coordinates.</param>
		/// <returns>Returns a graphics region that could be drawn on the specified scale.</returns>
		public Region GetRegion(float scale) {
			return GetRegion(scale, fill != null);
		}

		/// <summary>
		/// Converts the structure to a region made from the specified depth and resolution.
		/// </summary>
		/// <param name="scale">Scaling factor of the view from current to user coordinates.</param>
		/// <param name="fill">Whether to include the region to the fill of the Polygon is contained within (as opposed to just the outline).</param>
		/// <returns>Returns a graphics region that could be drawn on the specified scale.</returns>
		public Region GetRegion(float scale, bool fill) {
			if(isDisposed) throw new ObjectDisposedException("Polygon");
			Region reg = null;
			try {
				if(!visible || IsEmpty) {
					reg = new Region();
					reg.MakeEmpty();
					return reg;
				}
				if(LineCount > 0) {	// get outlines
					PointF[] pts = VisiblePoints;
					using(GraphicsPath path = new GraphicsPath()) {
						using(Pen wide = (Pen)pen.Clone()) {
							wide.Width = GetPenWidth(scale);
							// Two points cannot form a polygon, so they are always treated as a
							// polyline.
							if(pts.Length > 2 && (closed || fill)) {
								path.AddPolygon(pts);
								if(fill) {
									reg = new Region(path);
									path.Widen(wide);
									using(Region border = new Region(path)) {
										reg.Exclude(border);
										reg.Union(border);	// make like the new border was drawn on top
									}
								} else {
									path.Widen(wide);
									reg = new Region(path);
								}
							} else {
								path.AddLines(pts);
								path.Widen(wide);
								reg = new Region(path);
							}
						}
					}
				}
				if(VerticesVisible) {
					for(int i=0; i<vertices.Length; i++) {
						if(vertices[i].Visible) {
							if(reg == null) {
								reg = vertices[i].GetRegion(scale);
							} else {
								using(Region anchrg = vertices[i].GetRegion(scale)) {
									reg.Exclude(anchrg);
									reg.Union(anchrg);
								}
							}
						}
					}
				}
			} catch(Exception) {
				reg = null;
			}
			if(reg == null) {
				reg = new Region();
				reg.MakeEmpty();
			}
			return reg;
		}

        /// <summary>
        /// Draw records.
        /// </summary>
        public override bool Draw(Graphics g, RectangleF clip, int z, int t, float scale) {
			return Draw(g, clip, scale);
		}

		/// <summary>
		/// Draws the record in CADD.
		/// </summary>
		/// <param name="g">The graphics device contect.</param>
		/// <param name="clip">The user coordinate system clipping rectangle.</param>
		/// <param name="scale">The scale of the graphics device (see <c>CADD.GetScale</c>).</param>
		/// <returns>Returns a boolean indicating whether the graphic was drawn within the clipping rectangle.</returns>
		public bool Draw(Graphics g, RectangleF clip, float scale) {
			if(isDisposed) throw new ObjectDisposedException("Polygon");
			// Returns false without drawing when the shape lies outside the clip.
			if(!clip.IntersectsWith(GetBounds(scale, true))) return false;
			g.SetClip(clip);
			float a;
			if(this.LineCount > 0) {
				using(Pen drawing = (Pen)pen.Clone()) {
					drawing.Width = GetPenWidth(scale);
					if(this.gradientBlend) {
						PointF pointForColor1 = DrawUtil.NaPointF;
						PointF pointForColor2 = DrawUtil.NaPointF;
						a = this.lineFade;
						int first = Math.Max(0, firstDrawnPoint);
						int last = Math.Min(points.Length-1, lastDrawnPoint);
                        // The blend factors run from 0 to 1 across the drawn range. If d is 0 the
                        // loop does not run.
                        int d = last - first;
						for(int i=first+1; i<=last; i++) {
							pointForColor1 = points[i - 1];
							pointForColor2 = points[i];
							if(!DrawUtil.IsNaPoint(pointForColor2)) {
								float f1 = (float)(i-1-first)/d, f2 = (float)(i-first)/d;
								Color color1 = Color.FromArgb((int)(this.gradientStartColor.R - (this.gradientStartColor.R - gradientEndColor.R) * f1),
									(int)(gradientStartColor.G - (gradientStartColor.G - gradientEndColor.G) * f1),
									(int)(gradientStartColor.B - (gradientStartColor.B - gradientEndColor.B) * f1));
								Color color2 = Color.FromArgb((int)(this.gradientStartColor.R - (this.gradientStartColor.R - gradientEndColor.R) * f2),
									(int)(gradientStartColor.G - (gradientStartColor.G - gradientEndColor.G) * f2),
									(int)(gradientStartColor.B - (gradientStartColor.B - gradientEndColor.B) * f2));
								LinearGradientBrush gradient = new LinearGradientBrush(pointForColor1, pointForColor2, color1, color2);
								// The gradient brush is set on the clone 'drawing', which draws
								// the line.
								drawing.Brush = gradient;
								g.DrawLine(drawing, pointForColor1, pointForColor2);
							}
						}
					} else if(lineFade == -1) {	// don't need to do anything special with colors, because draw the whole line in one call
						using(GraphicsPath selection = (GraphicsPath)path.Clone()) {
							using(SolidBrush bg = (fill == null) ? null : (SolidBrush)fill.Clone()) {
								// Only the polygon-wide alpha applies in this branch. lineFade of
								// -1 means no fading.
								drawing.Color = Color.FromArgb((int)(255*alpha), pen.Color);
								if(!closed || LineCount == 1) g.DrawPath(drawing, selection);
								else if(bg == null) {
									selection.CloseFigure();
									g.DrawPath(drawing, selection);
								} else {
									selection.CloseFigure();
                                    // have to subtract the lines so they don't cross over
									bg.Color = Color.FromArgb((int)(255*alpha*fillAlpha), bg.Color);
									// When the fill and outline colours match, the stroke is
									// merged into the fill region so that overlapping alpha is not
									// painted twice.
									if(!Equals(bg.Color, drawing.Color)) {	// outline and fill are different colors, don't bother with fancy operation (which doesn't work anyway)
										Region reg = new Region(selection);
										g.FillRegion(bg, reg);
										g.DrawPath(drawing, selection);
									} else {
										Region reg = new Region(selection);
										selection.Widen(drawing);
										Region stroke = new Region(selection);
										reg.Exclude(stroke);
										reg.Union(stroke);	// make like the new border was drawn on top
										g.FillRegion(bg, reg);
									}
								}
							}
						}
					} else {	// change colors
						PointF pt1 = DrawUtil.NaPointF, pt2 = DrawUtil.NaPointF;
						a = this.lineFade;
						int first = Math.Max(0, firstDrawnPoint);
						int last = Math.Min(points.Length-1, lastDrawnPoint);
						for(int i=first+1; i<=last; i++) {
							pt1 = points[i-1];
							pt2 = points[i];
							if(!DrawUtil.IsNaPoint(pt2)) {
								// Each segment takes the current fade level. The level is stepped
								// only inside startLineFade..endLineFade and is capped at 1 by
								// Clamp.
								drawing.Color = Color.FromArgb((int)(255*alpha*a), VectorColoration ? DrawUtil.GetVectorColor(pt1, pt2, VectorColors) : pen.Color);
								if(i >= this.startLineFade && i <= this.endLineFade) a = MathUtil.Clamp(a + lineFadeStep, 1);
								// Fully transparent segments are skipped.
								if(drawing.Color.A > 0) g.DrawLine(drawing, pt1, pt2);
							}
						}
					}
				}
				g.ResetClip();
			}
			if(VerticesVisible) {	// draw the vertices on top of the line
				Vertex vert = null;
				int first, last;
				GetDrawRange(out first, out last);
				if(vertexFade == -1) {
					for(int i=first; i<=last; i++) {
						vert = vertices[i];
						if(vert.Visible) {
							a = vert.Opacity;
							// The vertex opacity is changed only for this draw and then restored,
							// so the polygon's alpha does not build up across repaints.
							vert.Opacity *= alpha;
							vert.Draw(g, clip, scale);
							vert.Opacity = a;
						}
					}
					return true;
				} else {
					a = vertexFade;
					for(int i=first; i<=last; i++) {
						vert = vertices[i];
						if(vert.Visible) {
							float opacity = vert.Opacity;
							vert.Opacity *= alpha * a;
							vert.Draw(g, clip, scale);
							vert.Opacity = opacity;
							// The vertex fade range excludes endVertexFade, while the line fade
							// range includes endLineFade.
							if(i >= this.startVertexFade && i < this.endVertexFade) a = MathUtil.Clamp(a + vertexFadeStep, 1);
						}
					}
					return true;
				}
			}
			return true;
		}

		/// <summary>
		/// Makes the lines into a color gradient, for CADD fading functionality.
		/// </summary>
		public void SetLineFade(float startOpacity, float step) {
			SetLineFade(startOpacity, step, 0, int.MaxValue);
		}

		/// <summary>
		/// Makes the lines into a color gradient, for CADD fading functionality.
		/// </summary>
		public void SetVertexFade(float startOpacity, float step) {
			SetVertexFade(startOpacity, step, 0, int.MaxValue);
		}

		/// <summary>
		/// Makes the lines into a color gradient, for CADD fading functionality.
		/// </summary>
		public void SetWholeFade(float startOpacity, float step) {
			SetWholeFade(startOpacity, step, 0, int.MaxValue);
		}

		/// <summary>
		/// Makes the lines into a color gradient, for CADD fading functionality.
		/// </summary>
		public void SetLineFade(float startOpacity, float step, int startIndex, int end) {
			// The start opacity is capped at 1. Any value other than -1 turns on
			// segment-by-segment drawing.
			lineFade = MathUtil.Clamp(startOpacity, 1);
			lineFadeStep = step;
			startLineFade = startIndex;
			endLineFade = end;
		}

		/// <summary>
		/// Makes the vertices into a color gradient, for CADD fading functionality.
		/// </summary>
		public void SetVertexFade(float startOpacity, float step, int startIndex, int end) {
			vertexFade = MathUtil.Clamp(startOpacity, 1);
			vertexFadeStep = step;
			startVertexFade = startIndex;
			endVertexFade = end;
		}

		/// <summary>
		/// Makes the lines and verteces into a color gradient, for CADD fading functionality.
		/// </summary>
		public void SetWholeFade(float startOpacity, float step, int startIndex, int end) {
			vertexFade = lineFade = MathUtil.Clamp(startOpacity, 1);
			vertexFadeStep = lineFadeStep = step;
			startVertexFade = startLineFade = startIndex;
			endVertexFade = endLineFade = end;
		}

		/// <summary>
		/// Adds a CADD point to the path.
		/// </summary>
		/// <param name="p">The CADD point to add to the path if it is forming a new line, or to change the position of the last CADD point otherwise.</param>
		public void Add(PointF p) {
			// Add ignores a point equal to the last one, which keeps the no-consecutive-duplicate
			// rule.
			if(IsEmpty) points = new PointF[] { p };
			else if(p != points[points.Length-1]) {
				PointF[] newpoints = new PointF[points.Length+1];
				Array.Copy(points, newpoints, points.Length);
				newpoints[newpoints.Length-1] = p;
				points = newpoints;
			}
			UpdateFromPoints();
		}

		/// <summary>
		/// Adds a CADD point to the path.
		/// </summary>
		/// <param name="p">The CADD point to add to the path if it is forming a new line, or to change the position of the last CADD point otherwise.</param>
		public void AddForce(PointF p) {
			// AddForce skips the duplicate check. On an empty polygon the point is stored twice.
			if(IsEmpty) points = new PointF[] { p };
			PointF[] newpoints = new PointF[points.Length + 1];
			Array.Copy(points, newpoints, points.Length);
			newpoints[newpoints.Length - 1] = p;
			points = newpoints;
			UpdateFromPoints();
		}


        /// <summary>
		/// Removes the last CADD point from the path.
		/// </summary>
		public PointF Pop() {
			// Returns PointF.Empty, not an NA point, when there is nothing to remove.
			if(IsEmpty) return PointF.Empty;
			PointF p = points[points.Length-1];
			PointF[] newpts = new PointF[points.Length - 1];
			Array.Copy(points, newpts, points.Length - 1);
			points = newpts;
			UpdateFromPoints();
			return p;
		}

		/// <summary>
		/// Shifts all points in the line by the given x and y values.
		/// </summary>
		public void Shift(float xOffset, float yOffset) {
			if(IsEmpty) return;
			for(int i=0; i<points.Length; i++) points[i] = DrawUtil.Add(points[i], xOffset, yOffset);
			UpdateFromPoints();
		}

		/// <summary>
        /// Reverses the order of points in the line.
        /// </summary>
		public void Reverse() {
			if(IsEmpty) return;
			ArrayList reversable = new ArrayList(points);
			reversable.Reverse();
			points = (PointF[])reversable.ToArray(typeof(PointF));
			UpdateFromPoints();
		}

		/// <summary>
		/// Reverses the order of CADD points in the closed region if its orientation is not clockwise.
		/// </summary>
		/// <exception cref="ApplicationException">The closed region is not a valid polygon.</exception>
		public void MakeClockwise() {
			if(IsEmpty) return;
			PathOrientation orien = GetOrientation();
			// A zero determinant means the path cannot be oriented.
			if(orien == PathOrientation.CounterClockwise) Reverse();
			else if(orien == PathOrientation.Invalid) throw new ApplicationException("Path is not a valid polygon.");
		}

		/// <summary>
		/// Combine parallel lines to reduce the number of vertices.
		/// </summary>
		public void ReduceVertices() {
			ReduceVertices(0.00005f);
		}

		/// <summary>
		/// Combine parallel lines to reduce the number of vertices.
		/// </summary>
		public void ReduceVertices(float slopeDifference) {
			if(points == null || points.Length < 4) return;
			ArrayList ptsA = new ArrayList(points);
			// A repeated closing point is dropped so the wrap-around check compares real
			// neighbours.
			if(ptsA[0].Equals(ptsA[ptsA.Count-1])) ptsA.RemoveAt(ptsA.Count-1);
			int N = ptsA.Count;
			ArrayList ptsB = new ArrayList(N);
			PointF p1 = (PointF)ptsA[0];
			for(int i=1, j=2; i<N; i++, j++) {
				PointF p3 = (PointF)ptsA[i];
				if(!p1.Equals(p3)) {	//if it's not a duplicate
					Line l13 = new Line(p1, p3);
					// p3 is dropped when p1→p3 and p1→next have nearly equal slopes, meaning p3
					// lies on the line from p1 onward. The next point wraps modulo N.
					Line l14 = new Line(p1, (PointF)ptsA[j % N]);
					if(System.Math.Abs(l13.Slope-l14.Slope) > slopeDifference) {
						ptsB.Add(p1);
						p1 = p3;
					}
				}
			}
			// The last kept anchor is always added.
			ptsB.Add(p1);
			points = (PointF[])ptsB.ToArray(typeof(PointF));
			UpdateFromPoints();
		}

		/// <summary>
		/// <para>This method shouldn't be called unless the shape is actually complicated and you are sure the results are necessary.</para>
		/// <para>
		/// Looks for extraneous loops in the closed area.
		/// The implementation simply makes a new path with a smaller loop for every intersection.
		/// </para>
		/// </summary>
		public void UntangleLoops() {
			if(points == null || points.Length < 4) return;
			Fun<bool, PointF, PointF, PointF, PointF> isect = (a1, a2, b1, b2)
				 =>  !DrawUtil.IsNaPoint(new Line(a1, a2).GetIntersection(new Line(b1, b2), Line.EndPoints.Inclusive));
            var lines = GetLines();
            Line li, lj;
            PointF pi, pj, pk, pl, p = DrawUtil.NaPointF;
            var polynew = new Polygon();
            var changed = false;
            for (var i = 0; i < lines.Count; i++) {
                li = lines[i];
                pi = lines[(i+1) % lines.Count].P2;
                pj = lines[(i+lines.Count-1) % lines.Count].P1;
                // When i is 0, j starts one line earlier, because line 0 and the last line share
                // the closing vertex and always touch.
                for (var j = i == 0 ? lines.Count-2 : lines.Count-1; j >= i+2; j--) {	// if first and last lines intersect don't do anythig
                    lj = lines[j];
                    pk = lines[(j+1) % lines.Count].P2;
                    pl = lines[(j+lines.Count-1) % lines.Count].P1;
                    p = li.GetIntersection(lj, Line.EndPoints.Inclusive);
                    if(!DrawUtil.IsNaPoint(p)) {
                        // A crossing that lands exactly on a shared end point counts only if the
                        // neighbouring segments also cross there. This keeps a touch at a corner
                        // from being treated as a loop.
                        if(!p.Equals(li.P1) || (!p.Equals(lj.P1) || isect(pj, li.P2, pl, lj.P2)) && (!p.Equals(lj.P2) || isect(pj, li.P2, lj.P1, pk)))
                        if(!p.Equals(li.P2) || (!p.Equals(lj.P1) || isect(li.P1, pi, pl, lj.P2)) && (!p.Equals(lj.P2) || isect(li.P1, pi, lj.P1, pk))) {
                            // The lines between i and j are turned into points, reversed, and
                            // framed by li.P1 and lj.P2, so the loop's inner part is walked
                            // backwards and the crossing is removed.
                            GetPoints(lines.GetRange(i+1, j+1-(i+1)), ref polynew.points);
                            var pointsNew = new List<PointF>(polynew.points);
                            pointsNew.Reverse();
                            pointsNew.Insert(0, li.P1);
                            pointsNew.Add(lj.P2);
                            polynew.points = pointsNew.ToArray();

                            lines.RemoveRange(i, j+1-i);
                            lines.InsertRange(i, polynew.GetLines());
                            // InsertRange also adds the closing line from polynew's last point
                            // back to its first. That line is not part of the original chain, so
                            // it is removed here.
                            lines.RemoveAt(i+polynew.points.Length-1);
                            changed = true;
                            break;
                        }
                    }
                }
            }
            // The result is only taken when a loop was spliced in. If nothing was spliced in, the
            // points stay as they were.
            if (changed) {  // false 表示没加过线段,没变化
                GetPoints(lines, ref points);
                UpdateFromPoints();
            }
		}

		/// <summary>
		/// Removes extraneous loops and single strand lines in the closed area.
		/// </summary>
		public void RemoveLoops() {
			RemoveLoops(true);
		}

		/// <summary>
		/// <para>
		/// Removes extraneous loops and single strand lines in the closed or open area.
		/// The current implementation is fairly hueristic.
		/// </para>
		/// Set closedPath == false when using open polyline (polygon) for better performance.
		/// </summary>
		public void RemoveLoops(bool closedPath) {
			if(points == null || points.Length < 4) return;
			List<PointF> pts = new List<PointF>(points);
			// A repeated closing point is dropped so that the closing line is not counted twice.
			if(pts[0].Equals(pts[pts.Count-1])) pts.RemoveAt(pts.Count-1);	// run as closed
			int N = pts.Count;
			if(N > 2) {
				List<Line> lines = new List<Line>(N);
				GetLines(pts, ref lines);
				// For an open path the closing line added by GetLines is removed, so the last and
				// first points are never tested as a segment.
				if(!closedPath) lines.RemoveAt(lines.Count-1);
				N = lines.Count;
				// remove extraneous loops
				// restart since the most common case (intersect other line) involves two removing points and 2 lines,
				// so loop has to start over to see if it's intersecting something else
				for(int i=0; i < N; ) {
					Line l1 = lines[i];
					Line l2 = lines[(i+1) % N];
					// With exclusive end points, adjacent lines only meet here if they overlap
					// past their shared vertex. In that case the middle point is dropped and the
					// scan stays at the same i.
					if(!DrawUtil.IsNaPoint(l1.GetIntersection(l2, Line.EndPoints.Exclusive))) { //neighbor intersections don't matter because the one line may be one vertex
						lines.RemoveAt((i+1) % N);	// remove the l2=lines[i+1] but keep the intersection point (p2 of l1)
						// Points are offset by one from lines: line k runs from pts[k] to
						// pts[k+1]. So removing line i+1 means removing point i+2. Both indices
						// wrap modulo N.
						pts.RemoveAt((i+2) % N);
						// Fewer than three lines cannot enclose an area, so the whole shape is
						// cleared.
						if(--N < 3) {
							pts.Clear();
							break;
						}
						if(i == N) --i; // wrap around because the index is now off the end of the array
					} else {
						PointF intsect = DrawUtil.NaPointF;
						bool restart = false;
						for(int j = (i == 0 ? N-2 : N-1); j >= i+2; j--) {	// if first and last lines intersect don't do anythig
							l2 = lines[j];
							intsect = l1.GetIntersection(l2, Line.EndPoints.Inclusive);
							if(!DrawUtil.IsNaPoint(intsect)) {	// got intersection, make a smaller polygon (at the spot of the intersection) and recurse
                                // figure out which piece wants to be smaller
								if(j - i < N/2) { // take the up to the intersection of the two lines
									lines.RemoveRange(i, j+1-i); // j+1-i lines need to be removed
									lines.Insert(i, new Line(l1.P1, intsect));
									lines.Insert(i+1, new Line(intsect, l2.P2));
									pts.RemoveRange(i+1, (j+1)-(i+1)); // remove all the points from i+1 to j (as is j == original j+1, but the same
									pts.Insert(i+1, intsect);
								} else { 	// take anything but from the lines apart
									// The end is cut before the front so that index j still refers
									// to the unshifted list.
									lines.RemoveRange(j, lines.Count-j);	// cut off the end of the array first
									lines.RemoveRange(0, i+1);
									lines.Insert(0, new Line(intsect, l1.P2));
									lines.Add(new Line(l2.P1, intsect));
									pts.RemoveRange(j+1, pts.Count-(j+1));	// end first
									pts.RemoveRange(0, i+1);
									pts.Insert(0, intsect);
									i = 0;
								}
								N = lines.Count;
                                if (N < 3) {
                                    pts.Clear();
                                    points = pts.ToArray();
                                    UpdateFromPoints();
                                    return;
                                }

                                // After the lists shrink, i is clamped so that lines[i] stays in
                                // range when the scan restarts.
                                if (i >= N) i = N - 1;
								restart = true;
								break;
							}
						}
						if(!restart) ++i;
					}
				}
			}
			points = pts.ToArray();
			UpdateFromPoints();
		}

		/// <summary>
		/// Gets whether the polygon is in sorted order.
		/// </summary>
		public PathOrientation GetOrientation() {
			if(points.Length < 3) return PathOrientation.Invalid;
			// find left-most, lowest point
			int i = 0;
			PointF min = points[i];
			PointF p;
			for(int j=0; j<points.Length; j++) {
				p = points[j];
				if(p.Y < min.Y || (p.Y == min.Y && p.X < min.X)) {
					i = j;
					min = p;
				}
			}
			// get that point and the ones ajacent it
			int n = points.Length;
			// The lowest point, with the leftmost one winning ties, is always convex. So the turn
			// through it and its two neighbours gives the winding of the whole polygon.
			PointF a = points[(i+n-1) % n];
			p = points[(i+1) % n];
			// get the determinent of a modified vandermonde matrix
			float det = a.X * min.Y - a.Y * min.X + a.Y * p.X - a.X * p.Y + min.X * p.Y - p.X * min.Y;
			// can use >,<, and == on determinants to see the type of rotation
			if(det > 0) return PathOrientation.Clockwise;
			if(det < 0) return PathOrientation.CounterClockwise;
			return PathOrientation.Invalid;
		}

		/// <summary>
		/// Gets the centroid of the polygon.
		/// </summary>
		public PointF GetCentroid() {
			if(IsEmpty) return DrawUtil.NaPointF;
			float sumx = 0.0f; // Sum over x of f(x)
			float sumy = 0.0f; // Sum over y of f(y)
			float cfact = 0;
			for(int i = 0; i < points.Length; i++) {
				int j = (i + 1) % points.Length;
				cfact = points[i].X * points[j].Y - points[j].X * points[i].Y;
				sumx += (points[i].X + points[j].X) * cfact;
				sumy += (points[i].Y + points[j].Y) * cfact;
			}
			// If the area is zero (collinear or fewer than 3 points), this divides by zero and the
			// centroid becomes NaN or infinity. GetCentroidOrCenter falls back to the centre of
			// the bounds in that case.
			cfact = 1 / ((float)GetArea() * 6);
			sumx *= cfact;
			sumy *= cfact;
			// GetArea is unsigned while the sums carry the winding sign. Abs corrects a
			// counter-clockwise winding, but it assumes the centroid has non-negative coordinates.
			sumx = Math.Abs(sumx);
			sumy = Math.Abs(sumy);
			return new PointF(sumx, sumy);
		}

		/// <summary>
		/// Get the centroid of the polygon. If it is Empty (NaN) value, display the centroid is the center of bounding rectangle.
		/// </summary>
		public PointF GetCentroidOrCenter() {
			PointF centroid = GetCentroid();
			if (!DrawUtil.IsNumeric(centroid)) {
				RectangleF bounds = GetBounds();
				centroid = new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
			}
			return centroid;
		}

		/// <summary>
		/// Gets the area of the polygon.
		/// </summary>
		public double GetArea() {
			if(points == null || points.Length < 3) return 0;
			double area = 0;
			for(int i = 0; i < points.Length; i++) {
				int j = (i + 1) % points.Length;
				area += points[i].X * points[j].Y;
				area -= points[i].Y * points[j].X;
			}
			area /= 2.0;
			// This is the shoelace formula. It is accumulated in double and returned unsigned. For
			// example, the square (0,0),(2,0),(2,2),(0,2) gives 8/2 = 4.
			return (area < 0 ? -area : area);
		}

        #region static methods

        /// <summary>
        /// Gets an array of vertex locations from an array of vertices (all same size).
        /// </summary>
        private static void GetPoints(Vertex[] vertices, ref PointF[] points) {
			if(vertices == null || vertices.Length == 0) {
				points = new PointF[0];
				return;
			}
			if(points == null || points.Length != vertices.Length) points = new PointF[vertices.Length];
			for(int i=0; i<vertices.Length; i++) points[i] = vertices[i].Location;
		}

        /// <summary>
        /// Gets an array of line start points from a list of lines (all same size).
        /// </summary>
        private static void GetPoints(List<Line> lines, ref PointF[] points) {
            if (lines == null || lines.Count == 0) {
                points = new PointF[0];
                return;
            }
            if (points == null || points.Length != lines.Count) points = new PointF[lines.Count];
            for (int i=0; i<lines.Count; i++) points[i] = lines[i].P1;
		}

        /// <summary>
        /// Gets an array of vertices from an array of vertex locations (all same size).
        /// </summary>
        private static void GetVertices(PointF[] points, Vertex style, ref Vertex[] vertices) {
			if(points == null || points.Length == 0) {
				Dispose(vertices);
				vertices = new Vertex[0];
				return;
			}
			if(vertices == null || vertices.Length != points.Length) {
				Dispose(vertices);
				vertices = new Vertex[points.Length];
				for(int i=0; i<points.Length; i++) vertices[i] = new Vertex(points[i], style);
			} else if(style != null) {
				for(int i=0; i<points.Length; i++) {
					if(vertices[i] == null) vertices[i] = new Vertex(points[i], style);
					else {
						vertices[i].Location = points[i];
						vertices[i].CopyStyle(style);
					}
				}
			} else { for(int i=0; i<points.Length; i++) {
				if(vertices[i] == null) vertices[i] = new Vertex(points[i]);
				else vertices[i].Location = points[i];
			}
			}
		}

        /// <summary>
        /// Gets an array of lines from an array of CADD points between consecutive pairs.
        /// </summary>
        private static void GetLines(IList<PointF> points, ref List<Line> lines) {
            if (points == null || points.Count < 2) {
                lines = new List<Line>();
                return;
            }
            // n starts as one past the point count. Below, it becomes the number of existing slots
            // that are overwritten in place before new lines are appended.
            var n = points.Count + 1;
            if (lines == null) {
                lines = new List<Line>(n);
                n = 1;
            } else if (lines.Count > n) {
                lines.RemoveRange(n, n-lines.Count);
                n = points.Count;
            } else n = lines.Count + 1;
            // Each line i goes from point i to point i+1.
            for (int i=1; i<n; i++) lines[i-1] = new Line(points[i-1], points[i]);
            for (int i=n; i<points.Count; i++) lines.Add(new Line(points[i-1], points[i]));
            // The closing line from the last point back to the first is always added, so an
            // n-point list yields n lines.
            lines.Add(new Line(points[points.Count-1], points[0]));
        }

        #endregion static methods

        /// <summary>
        /// Get the points in `pts` as lines, each line i being pt[i]->pt[i+1]. The last line goes from the end point back to the start.
        /// </summary>
        public List<Line> GetLines() {
            var lines = new List<Line>(points.Length);
			// 在polygon中去寻找lines
			GetLines(points, ref lines);
            return lines;
        }

		/// <summary>
		/// 对polygon位置进行调整. 
		/// </summary>
		public void MovePolygon(float offsetX, float offsetY) {
			// Like Shift, this refreshes the path, vertices and cached bounds.
			for (int i = 0; i < points.Length; i++) {
				points[i].X += offsetX;
				points[i].Y += offsetY;
			}
			UpdateFromPoints();
		}

		/// <summary>
		/// 对polygon进行缩放.
		/// </summary>
		public void ScalePolygon(RectangleF rectangleToFit, PointF anchorPoint, bool scaleX, bool scaleY) {
			RectangleF originalRectangle = GetBoundsWithoutMargin();
			Matrix matrix = new Matrix();

			float originalWidth = originalRectangle.Width;
			float targetWidth = rectangleToFit.Width;
			float originalHeight = originalRectangle.Height;
			float targetHeight = rectangleToFit.Height;

			PointF[] relativePoints = new PointF[points.Length];

			// Map each point to its position relative to the anchor point
			for (int i = 0; i < relativePoints.Length; i++)
			{
				relativePoints[i] = new PointF(points[i].X - anchorPoint.X, points[i].Y - anchorPoint.Y);
			}

			// Apply scaling relative to the anchor point
			matrix.Scale(targetWidth / originalWidth, targetHeight / originalHeight, MatrixOrder.Append);
			matrix.TransformPoints(relativePoints);

			// Convert back to absolute coordinates
			for (int i = 0; i < points.Length; i++)
			{
				// An axis that is not scaled keeps its original coordinate, even though both axes
				// were transformed.
				if (scaleX) {
					points[i].X = relativePoints[i].X + anchorPoint.X;
				} 
				if (scaleY) {
					points[i].Y = relativePoints[i].Y + anchorPoint.Y;
				}
			}
			UpdateFromPoints();

		}

        /// <summary>
		/// Rotates the CADD points on the given angle around centroid.
		/// </summary>
		public void Rotate(float angle) {
			PointF centroid;
			// Closed shapes with more than 3 points rotate about the centre of their bounds.
			// Others rotate about the mean of their points, and an empty array divides by zero.
			if(points.Length > 3 && closed) {
				var bounds = GetBounds();
				centroid = new PointF((bounds.Right + bounds.Left) / 2, (bounds.Top + bounds.Bottom) / 2);
			} else {
				float sumx = 0f;
				float sumy = 0f;
				for (int i = 0; i < points.Length; i++) {
					sumx += points[i].X;
					sumy += points[i].Y;
				}
				centroid = new PointF(sumx/points.Length, sumy/points.Length);
			}
			Matrix mat = new Matrix();
			mat.RotateAt(angle, centroid);
			mat.TransformPoints(points);
			UpdateFromPoints();
        }

        #endregion methods
    }
}
