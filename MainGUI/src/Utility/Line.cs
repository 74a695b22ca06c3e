/*
 * Represents a straight line by coefficients A, B and C of A*x + B*y + C = 0, held in the base
 * type, together with optional endpoints p1 and p2 that make it a segment. Building from two
 * points goes through Set, which stores the endpoints and derives unit-length coefficients.
 * Building from coefficients leaves the endpoints unset. Intersection, nearest-point and
 * containment queries solve with the coefficients. Then, depending on an EndPoints policy, they
 * clip the result with Bounds and snap it onto an endpoint within MinGap. Static helpers turn a
 * point array into a closed path of segments and search two such paths for crossings.
 */
using System;
using System.Collections;
using System.Drawing;
using DC = System.ComponentModel;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Utility {

	[Serializable()]
	public class Line : FENDEVO.SVLine {

		/// <summary>
		/// Defines intersection exclusiveness.
		/// </summary>
		public enum EndPoints {
			/// <summary>
			/// Intersections on the edges of the given line segment are inclusive.
			/// </summary>
			Inclusive,
			/// <summary>
			/// Intersections on the edges of the given line segment are ignored.
			/// </summary>
			Exclusive,
			/// <summary>
			/// No checking for canonical segment.
			/// </summary>
			Ignored
		}

		/// <summary>
		/// Tolerance for snapping an intersection onto an endpoint, and padding added to the width
		/// and height in Bounds.
		/// </summary>
		public const float MinGap = 0.0009765625f;     // = 2^-10

		/// <summary>
		/// NaPointF marks an endpoint as unset; HasEndpoints, the setters and Bounds test for it
		/// with DrawUtil.IsNaPoint.
		/// </summary>
		protected PointF p1 = DrawUtil.NaPointF, p2 = DrawUtil.NaPointF;

		public bool HasEndpoints {
			get {
				return !DrawUtil.IsNaPoint(p1) && !DrawUtil.IsNaPoint(p2);
			}
		}

		#region Public Properties

		[DC.Category("Endpoints")]
		public PointF P1 {
			get { return p1; }
			set {
				// An unset value is stored without touching A, B and C; any other value rebuilds
				// the coefficients through Set, which throws if p2 is still unset.
				if (DrawUtil.IsNaPoint(value)) p1 = value;
				else Set(value.X, value.Y, p2.X, p2.Y);
			}
		}

		[DC.Category("Endpoints")]
		public PointF P2 {
			get { return p2; }
			set {
				// Mirror of P1: an unset value is stored alone, otherwise Set recomputes A, B and
				// C and throws if p1 is unset.
				if (DrawUtil.IsNaPoint(value)) p2 = value;
				else Set(p1.X, p1.Y, value.X, value.Y);
			}
		}

		[DC.Category("Endpoints")]
		public PointF MidPoint {
			get {
				return new PointF((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);
			}
		}

		[DC.Browsable(false)]
		public double Length {
			get {
				if (DrawUtil.IsNaPoint(p1) || DrawUtil.IsNaPoint(p2))
					return double.NaN;
				SizeF vec = DrawUtil.GetVector(p1, p2);
				return Math.Sqrt(vec.Width * vec.Width + vec.Height * vec.Height);
			}
		}

		[DC.Browsable(false)]
		public RectangleF Bounds {
			get {
				if (DrawUtil.IsNaPoint(this.p1) && DrawUtil.IsNaPoint(this.p2))
					return DrawUtil.MaxRectF;
				PointF p1 = DrawUtil.LCPoint(this.p1, this.p2);
				PointF p2 = DrawUtil.GCPoint(this.p1, this.p2);
				// When the two derived corners coincide although the endpoints differ, the
				// rectangle is anchored at that corner. Its width is 1 if B is 0, otherwise
				// infinite with a sign that follows B; its height is likewise 1 or infinite with a
				// sign that follows A.
				if (p1 == p2 && this.p1 != this.p2)
					return new RectangleF(p1.X, p1.Y,
						B == 0 ? 1 : (B > 0 ? float.NegativeInfinity : float.PositiveInfinity),
						A == 0 ? 1 : (A > 0 ? float.PositiveInfinity : float.NegativeInfinity));
				// MinGap pads the width and height, keeping them above zero when the two corners
				// share an x or a y.
				return new RectangleF(p1.X, p1.Y, p2.X - p1.X + MinGap, p2.Y - p1.Y + MinGap);
			}
		}

		[DC.Browsable(false)]
		public bool IsHorizontal {
			// Exact comparison with 1 identifies horizontal lines for coefficients normalized by
			// Set, where A² + B² = 1; a segment from (0,0) to (2,0) gives A = 0, B = -1.
			get { return Math.Abs(B) == 1; }
		}

		[DC.Browsable(false)]
		public bool IsVertical {
			get { return Math.Abs(A) == 1; }
		}

		/// <summary>
		/// (A, B) is the normal, so |B| &gt; |A| means the direction (-B, A) changes more in x than
		/// in y.
		/// </summary>
		[DC.Browsable(false)]
		public bool IsMoreHorizontal {
			get { return Math.Abs(B) > Math.Abs(A); }
		}

		[DC.Browsable(false)]
		public bool IsMoreVertical {
			get { return Math.Abs(A) > Math.Abs(B); }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Coefficients are stored as given, not normalized, and no endpoints are set, so Bounds
		/// returns MaxRectF for this line.
		/// </summary>
		public Line(float a, float b, float c) {
			A = a;
			B = b;
			C = c;
		}

		public Line(float x1, float y1, float x2, float y2) {
			Set(x1, y1, x2, y2);
			p1 = new PointF(x1, y1);
			p2 = new PointF(x2, y2);
		}

		public Line(FENDEVO.SVPoint p1, FENDEVO.SVPoint p2)
			: this(p1.X, p1.Y, p2.X, p2.Y) {
		}

		public Line(PointF p1, PointF p2)
			: this(p1.X, p1.Y, p2.X, p2.Y) {
		}

		public Line(FENDEVO.SVLine line)
			: this(line.A, line.B, line.C) {
		}

		/// <summary>
		/// Copies both the coefficients and the endpoints, unlike the SVLine overload, which keeps
		/// only the coefficients.
		/// </summary>
		public Line(Line line)
			: this(line.A, line.B, line.C) {
			p1 = line.P1;
			p2 = line.P2;
		}

		public Line() {
		}

		public Line(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
			SetObjectData(info, context);
		}

		#endregion

		#region Data member setters

		/// <summary>
		/// Only the endpoints are written; SetObjectData rebuilds A, B and C from them.
		/// </summary>
		public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
			info.AddValue("p1", P1);
			info.AddValue("p2", P2);
		}

		public void SetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
			p1 = (PointF)info.GetValue("p1", typeof(PointF));
			// p1 goes into the field so that Set is not called while p2 is still unset. The P2
			// setter then recomputes the coefficients, or only stores p2 if it is unset.
			P2 = (PointF)info.GetValue("p2", typeof(PointF));
		}

		public void Set(PointF p1, PointF p2) {
			Set(p1.X, p1.Y, p2.X, p2.Y);
		}

		public void Set(float x1, float y1, float x2, float y2) {
			p1 = new PointF(x1, y1);
			p2 = new PointF(x2, y2);
			// The points are stored before this check, so they stay changed even when the
			// exception is thrown.
			if (DrawUtil.IsNaPoint(p1) || DrawUtil.IsNaPoint(p2))
				throw new ApplicationException("Cannot create line from uninitialized points");
			// A and B form the unit normal (y2-y1, x1-x2)/L, and C makes both endpoints satisfy
			// the equation; for (0,0) to (3,4), L = 5, A = 0.8, B = -0.6, C = 0.
			float L = (float)Math.Sqrt((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2));
			A = (y2 - y1) / L;
			B = (x1 - x2) / L;
			C = -(A * x1 + B * y1);
		}

		public void ClearEndpoints() {
			p1 = DrawUtil.NaPointF;
			p2 = DrawUtil.NaPointF;
		}

		#endregion

		#region Point-related methods

		public int GetX(int y) {
			if (IsHorizontal) throw new NotFiniteNumberException("Line is horizontal.");
			// Solves A*x + B*y + C = 0 for x and rounds. A horizontal line (A = 0) has no single
			// x, hence the exception here, whereas the float overload returns NaN.
			return -1 * (int)Math.Round((B * y + C) / A);
		}

		public int GetY(int x) {
			if (IsVertical) throw new NotFiniteNumberException("Line is vertical.");
			return -1 * (int)Math.Round((A * x + C) / B);
		}

		public float GetX(float y) {
			if (IsHorizontal) return float.NaN;
			return -1 * (B * y + C) / A;
		}

		public float GetY(float x) {
			if (IsVertical) return float.NaN;
			return -1 * (A * x + C) / B;
		}

		public PointF[] GetPointsAlongX(float step) {
			System.Collections.Generic.List<PointF> points = new System.Collections.Generic.List<PointF>();
			float x, xE = Math.Max(p1.X, p2.X);
			// Samples x from the smaller to the larger endpoint x in steps of |step|, so step must
			// be nonzero; with x from 0 to 1 and step 0.5 it yields x = 0, 0.5 and 1. On a
			// vertical line every y is NaN.
			for (x = Math.Min(p1.X, p2.X); x <= xE; x += Math.Abs(step)) {
				points.Add(new PointF(x, GetY(x)));
			}
			return points.ToArray();
		}

		public PointF[] GetPointsAlongY(float step) {
			System.Collections.Generic.List<PointF> points = new System.Collections.Generic.List<PointF>();
			float y, yE = Math.Max(p1.Y, p2.Y);
			for (y = Math.Min(p1.Y, p2.Y); y <= yE; y += Math.Abs(step)) {
				points.Add(new PointF(GetX(y), y));
			}
			return points.ToArray();
		}

		public bool Intersects(float x, float y) {
			// For a horizontal line GetX gives NaN, so the point is tested against GetY(x)
			// instead. Otherwise x must equal the line's x exactly, and the point must also fall
			// within Bounds.
			float xLine = GetX(y);
			if ((float.IsNaN(xLine) && y != GetY(x)) || (!float.IsNaN(xLine) && x != xLine))
				return false;
			return DrawUtil.Contains(Bounds, new PointF(x, y));
		}

		public bool Intersects(float x, float y, float margin) {
			// The foot of the perpendicular from (x, y) must lie within this segment's Bounds; the
			// point then passes when each coordinate is within margin of that foot.
			PointF n = GetIntersection(GetPerpendicularLine(x, y), EndPoints.Inclusive);
			if (DrawUtil.IsNaPoint(n))
				return false;
			return Math.Abs(x - n.X) <= margin && Math.Abs(y - n.Y) <= margin;
		}

		public PointF GetIntersection(FENDEVO.SVLine line) {
			FENDEVO.SVPoint p = new FENDEVO.SVPoint();
			// The base GetIntersection fills p and reports success; no bounds are checked here, so
			// both lines are treated as infinite.
			if (GetIntersection(line, p))
				return new PointF(p.X, p.Y);
			return DrawUtil.NaPointF;
		}

		public PointF GetIntersection(Line line, EndPoints policy) {
			FENDEVO.SVPoint sp = new FENDEVO.SVPoint();
			if (GetIntersection(line, sp)) {
				PointF p = new PointF(sp.X, sp.Y);
				if (policy != EndPoints.Ignored) {
					// Unless the policy is Ignored, a point within MinGap of an endpoint on both
					// axes is snapped onto it. A point that round-off leaves just beside an
					// endpoint is then treated as that endpoint by the bounds test and the
					// Exclusive equality test.
					SizeF closeP1 = DrawUtil.Abs(DrawUtil.GetVector(p, p1));
					SizeF closeP2 = DrawUtil.Abs(DrawUtil.GetVector(p, p2));
					if (closeP1.Width < MinGap && closeP1.Height < MinGap)
						p = p1;
					else if (closeP2.Width < MinGap && closeP2.Height < MinGap)
						p = p2;
					if (!DrawUtil.Contains(Bounds, p) || !DrawUtil.Contains(line.Bounds, p)) {
						return DrawUtil.NaPointF;
					}
					// Exclusive rejects only this line's endpoints; a hit on an endpoint of the
					// other line is still returned.
					if (policy == EndPoints.Exclusive) {
						if (p.Equals(p1) || p.Equals(p2))
							return DrawUtil.NaPointF;
					}
				}
				return p;
			}
			return DrawUtil.NaPointF;
		}

		/// <summary>
		/// Get the points of intersection of the line (extrapolated infinitely in both directions)
		/// with a rectangle (defined by two points: (left, top) and (right, bottom))
		/// </summary>
		public void GetIntersection(RectangleF rect, out PointF p1, out PointF p2) {
			// Edges are tested in order: left, top, right, bottom. Right is Inclusive and relies on
			// the equality check for the top-right corner; bottom uses Exclusive so a corner
			// already found on left or right is not counted twice.
			p1 = p2 = DrawUtil.NaPointF;
			PointF[] points = new PointF[2];
			int found = 0;
			float left = rect.Left;
			float top = rect.Top;
			float right = rect.Right;
			float bottom = rect.Bottom;
			// The receiver is always the edge segment, so snapping and the Exclusive test refer to
			// rectangle corners. The edge is reshaped through P2, Set and P1 to walk the left,
			// top, right and bottom sides.
			Line line = new Line(new PointF(left, top), new PointF(left, bottom));
			points[found] = line.GetIntersection(this, EndPoints.Inclusive);
			if (!DrawUtil.IsNaPoint(points[found])) found++;
			line.P2 = new PointF(right, top);
			points[found] = line.GetIntersection(this, EndPoints.Inclusive);
			// With one point already found, a hit equal to it, such as a shared corner, is not
			// counted again.
			if (!DrawUtil.IsNaPoint(points[found]) && !points[0].Equals(points[1])) found++;
			if (found < 2) {
				line.Set(right, top, right, bottom);
				points[found] = line.GetIntersection(this, EndPoints.Inclusive);
				if (!DrawUtil.IsNaPoint(points[found]) && !points[0].Equals(points[1])) found++;
				if (found < 2) {
					line.P1 = new PointF(left, bottom);
					points[found] = line.GetIntersection(this, EndPoints.Exclusive);
					if (!DrawUtil.IsNaPoint(points[found]) && !points[0].Equals(points[1])) found++;
				}
			}
			if (found > 0) {
				p1 = points[0];
				if (found > 1)
					p2 = points[1];
			}
		}

		public double GetAngle() {
			// For a line built by Set, (-B, A) is the direction from p1 to p2; for (0,0) to (3,4)
			// it is (0.6, 0.8).
			return DrawUtil.GetAngle(-B, A);
		}

		public PointF GetNearestPoint(PointF p) {
			return GetNearestPoint(p.X, p.Y);
		}

		public PointF GetNearestPoint(float x, float y) {
			// Uses the unbounded single-argument overload, so the foot of the perpendicular may
			// lie outside the segment.
			return GetIntersection(GetPerpendicularLine(x, y));
		}

		public PointF GetNearestPoint(PointF p, EndPoints policy) {
			return GetNearestPoint(p.X, p.Y, policy);
		}

		public PointF GetNearestPoint(float x, float y, EndPoints policy) {
			if (float.IsNaN(x) || float.IsNaN(y)) return DrawUtil.NaPointF;
			if (policy == EndPoints.Ignored) return GetIntersection(GetPerpendicularLine(x, y));
			PointF p = GetIntersection(GetPerpendicularLine(x, y), EndPoints.Inclusive);
			// For Inclusive, a foot outside the segment is replaced by the closer endpoint, p1 on
			// a tie. Exclusive returns the bounded foot or NaPointF; since the lookup is
			// Inclusive, that foot may still be an endpoint.
			if (policy == EndPoints.Inclusive && DrawUtil.IsNaPoint(p)) {
				p.X = x; p.Y = y;
				if (DrawUtil.GetDist(p, this.p1) > DrawUtil.GetDist(p, this.p2))
					return this.p2;
				return this.p1;
			}
			return p;
		}

		#endregion

		#region Line-related methods

		/// <summary>
		/// Returns a perpendicular line running through the specified point on the current line.
		/// </summary>
		/// <returns>The resulting perpendicular line.</returns>
		public Line GetPerpendicularLine(PointF p) {
			return new Line(B, -A, A * p.Y - B * p.X);
		}

		/// <summary>
		/// Returns a perpendicular line running through the specified point on the current line.
		/// </summary>
		/// <returns>The resulting perpendicular line.</returns>
		public Line GetPerpendicularLine(float x, float y) {
			// The point need not lie on this line: the normal (B, -A) is at right angles to (A,
			// B), and C makes B*x - A*y + C equal 0 at (x, y).
			return new Line(B, -A, A * y - B * x);
		}

		/// <summary>
		/// Returns a parallel copy of the current line running through the specified point.
		/// </summary>
		/// <returns>The resulting parallel line.</returns>
		public Line GetShiftedLine(PointF p) {
			return new Line(A, B, -(A * p.X + B * p.Y));
		}

		/// <summary>
		/// Returns a parallel copy of the current line running through the specified point.
		/// </summary>
		/// <returns>The resulting parallel line.</returns>
		public Line GetShiftedLine(float x, float y) {
			// Keeping A and B keeps the direction; C is chosen so that (x, y) satisfies the
			// equation.
			return new Line(A, B, -(A * x + B * y));
		}

		#endregion

		#region Implementation of Object

		/// <summary>
		/// Returns a string that represents the current <c>Line</c> object.
		/// </summary>
		/// <returns>A string representation of the object.</returns>
		public override string ToString() {
			return string.Format("Line {0:0.00} {1:0.00} {2:0.00} : {3}, {4} -> {5}, {6}",
				A, B, C, P1.X, P1.Y, P2.X, P2.Y);
		}

		#endregion

		#region Class methods

		internal static LogMessenger Msg = new LogMessenger("Line");

		public static void GetIntersection(IList path1, IList path2,
				out int path1Seg, out int path2Seg, out PointF xn) {
			if (path1 == null || path1.Count < 1 || path2 == null || path2.Count < 1)
				throw new ArgumentException();
			// Segments of path1 are taken in order, each against every segment of path2, returning
			// at the first Inclusive hit. Items must be Line instances or the cast throws.
			for (path1Seg = 0; path1Seg < path1.Count; path1Seg++)
				for (path2Seg = 0; path2Seg < path2.Count; path2Seg++) {
					xn = ((Line)path1[path1Seg]).GetIntersection((Line)path2[path2Seg], EndPoints.Inclusive);
					if (!DrawUtil.IsNaPoint(xn))
						return;
				}
			path1Seg = path2Seg = -1;
			xn = DrawUtil.NaPointF;
		}

		public static void GetIntersection(IList path1, IList path2,
				out int path1Seg1, out int path2Seg1, out PointF xn1,
				out int path1Seg2, out int path2Seg2, out PointF xn2) {
			if (path1 == null || path1.Count < 1 || path2 == null || path2.Count < 1)
				throw new ArgumentException();
			// All outputs start at -1 and NaPointF, which is what the caller gets when nothing
			// crosses.
			path1Seg1 = path2Seg1 = path1Seg2 = path2Seg2 = -1;
			xn1 = xn2 = DrawUtil.NaPointF;
			for (int i = 0; i < path1.Count; i++) {
				for (int j = 0; j < path2.Count; j++) {
					PointF Pn = ((Line)path1[i]).GetIntersection((Line)path2[j], EndPoints.Inclusive);
					if (!DrawUtil.IsNaPoint(Pn)) {
						if (DrawUtil.IsNaPoint(xn1)) {
							xn1 = Pn;
							path1Seg1 = i;
							path2Seg1 = j;
						}
						else if (!Pn.Equals(xn1)) {
							// A later hit distinct from xn1 replaces xn2 when it is closer to xn1;
							// with xn1 at (0,0), a hit at (5,0) is replaced by one at (2,0).
							if (DrawUtil.IsNaPoint(xn2) || (DrawUtil.GetDist(xn1, xn2) > DrawUtil.GetDist(xn1, Pn))) {
								xn2 = Pn;
								path1Seg2 = i;
								path2Seg2 = j;
							}
						}
					}
				}
				// The search ends after the path1 segment during which a second point was found,
				// so xn2 is nearest to xn1 only among hits up to that segment.
				if (!DrawUtil.IsNaPoint(xn2)) return;
			}
		}

		public static ArrayList GetPath(PointF[] points) {
			ArrayList foo = new ArrayList();
			for (int i = 1; i < points.Length; i++) {
				foo.Add(new Line(points[i - 1], points[i]));
			}
			// A closing segment from the last point back to the first makes the path a polygon:
			// three points give three lines, while fewer than two points give an empty list.
			if (points.Length > 1)
				foo.Add(new Line(points[points.Length - 1], points[0]));
			return foo;
		}
		#endregion

	}

}
