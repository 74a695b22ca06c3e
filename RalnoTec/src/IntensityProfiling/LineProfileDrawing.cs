/*
 * Draws a two-point axis line together with an optional set of open polygons (the profiles) as one
 * drawing item. Setting the axis through the Line property disposes any profiles, while SetLine
 * keeps them. Property and data setters set the invalidated flag only while updating is above
 * zero. Draw paints the axis twice, solid black and then dashed on top, followed by each profile.
 * The item is never hit by HitTest and reports an empty region.
 */
#region

using System;
using System.Drawing;
using ValbeVio.MainGUI.Utility;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;

#endregion

namespace ValbeVio.RalnoTec.IntensityProfiling {
	/// <summary>
	/// A line made of one or many lines (outlines of sparklines).
	/// </summary>
	[Spec(456)]
	[Spec(453)]
	public sealed class LineProfileDrawing : DrawingBase {



		#region Attributes

		/// <summary>
		/// Null whenever no profiles are set; DeleteProfiles disposes every entry and resets this
		/// to null.
		/// </summary>
		Polygon[] sparklines;
		Polygon line = new Polygon();

		public override float Opacity {
			get { return line.Opacity; }
			set {
				// The new opacity goes to the axis and to every current profile, so they stay in
				// step; profiles added later by SetProfiles do not get it.
				if (value != line.Opacity) {
					line.Opacity = value;
					if (sparklines != null)
						for (int i = 0; i < sparklines.Length; i++)
							sparklines[i].Opacity = value;
					if (updating > 0) invalidated = true;
				}
			}
		}

		public Color LineColor {
			get { return line.Color; }
			set {
				if (!value.Equals(line.Color)) {
					line.Color = value;
					if (updating > 0) invalidated = true;
				}
			}
		}

		/// <summary>
		/// Indicates whether the tool is valid--it has an axis line and 
		/// that line has a length of at least 1 pixel in the image.
		/// </summary>
		public bool IsValid {
			get {
				PointF[] pts = line.Points;
				// Exactly two points at least one unit apart are required; for example (0,0) and
				// (0,0.5) are invalid.
				return pts.Length == 2 && DrawUtil.GetDist(pts[0], pts[1]) >= 1.0;
			}
		}

		public Line Line {
			get {
				// Returns null instead of throwing when the axis is invalid.
				return IsValid ? new Line(line.Points[0], line.Points[1]) : null;
			}
			set {
				// Profiles are disposed first, so a newly assigned axis, or null, always starts
				// without profiles.
				DeleteProfiles();
				if (value == null)
					line.Points = null;
				else {
					if (!value.HasEndpoints)
						throw new ArgumentException("Line must have endpoints.");

					line.Points = new[] { value.P1, value.P2 };
				}
				if (updating > 0) invalidated = true;
			}
		}

		#endregion



		#region Init

		/// <summary />
		public LineProfileDrawing() {
			Init();
		}

		/// <summary />
		public LineProfileDrawing(PointF p1, PointF p2)
			: this(p1, p2, (PointF[][])null, (Color[])null) {}

		/// <summary />
		public LineProfileDrawing(PointF p1, PointF p2, PointF[][] data, Color[] colors) {
			Init();
			// The constructor throws if the two points are less than one unit apart, before any
			// profiles are created.
			line.Points = new[] { p1, p2 };
			if (!IsValid)
				throw new ArgumentException("Invalid points.");
			SetProfiles(data, colors);
		}

		/// <summary>
		/// Reapplies the default look (white, dashed, width 2) and revives a disposed axis polygon,
		/// which Resurrect relies on after Cleanup.
		/// </summary>
		void Init() {
			if (line == null) {
				line = new Polygon();
				line.Closed = false;
			}
			else if (line.IsDisposed)
				line.Resurrect();
			line.Color = Color.White;
			line.Pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
			line.Pen.Width = 2;
		}

		/// <summary />
		public void DeleteProfiles() {
			if (sparklines != null) {
				for (int i = 0; i < sparklines.Length; i++)
					if (sparklines[i] != null)
						sparklines[i].Dispose();
				sparklines = null;
			}
		}

		/// <summary>
		/// base.Cleanup runs in the finally block, so it still runs if disposing the axis or the
		/// profiles throws.
		/// </summary>
		protected override void Cleanup() {
			try {
				if (line != null)
					line.Dispose();
				DeleteProfiles();
			}
			finally {
				base.Cleanup();
			}
		}

		public override void Resurrect() {
			// Does nothing on a live drawing; otherwise it revives the base state and then
			// restores the axis through Init.
			if (!IsDisposed) return;
			base.Resurrect();
			Init();
		}

		#endregion



		#region Item preparation

		/// <summary />
		public void SetLine(PointF p1, PointF p2) {
			// Unlike the constructor, this rejects only NA points, not points closer than one
			// unit, and it leaves the profiles in place.
			if (DrawUtil.IsNaPoint(p1) || DrawUtil.IsNaPoint(p2))
				throw new ArgumentException();
			line.Points = new[] { p1, p2 };
			if (updating > 0) invalidated = true;
		}

		/// <summary />
		public void SetProfiles(PointF[][] data, Color[] colors) {
			DeleteProfiles();
			if (data == null || data.Length == 0)
				return;
			// A missing color array or one with the wrong count falls back to the shared palette;
			// with 3 profiles and 2 colors the palette is used, and i % Length wraps if the
			// palette has fewer entries than there are profiles.
			if (colors == null || colors.Length != data.Length)
				colors = DrawUtil.ContrastColorsLight;
			sparklines = new Polygon[data.Length];
			for (int i = 0; i < data.Length; i++)
				sparklines[i] = new Polygon(data[i]) { Closed = false, Color = colors[(i)%colors.Length] };
			if (updating > 0) invalidated = true;
		}

		#endregion



		#region Presentation

		public override RectangleF GetBounds(int z, int t, float scale) {
			// Bounds come from the axis alone, so Draw skips everything, profiles included, when
			// the clip misses the axis.
			return !Visible ? DrawUtil.NaRectF : line.GetBounds(z, t, scale);
		}

		/// <summary>
		/// The region is always empty, which together with HitTest returning false keeps this item
		/// from being picked.
		/// </summary>
		public override Region GetRegion(int z, int t, float scale) {
			Region result = new Region();
			result.MakeEmpty();
			return result;
		}

		public override bool HitTest(PointF pt, int z, int t, float scale, float minTarget) {
			return false;
		}

		public override bool Draw(Graphics g, RectangleF clip, int z, int t, float scale) {
			if (!clip.IntersectsWith(GetBounds(z, t, scale)))
				return false;
			// The axis is drawn once solid black and then again with its own dash style and color,
			// so the gaps between dashes show black; the pen is restored before the second pass.
			System.Drawing.Drawing2D.DashStyle ds = line.Pen.DashStyle;
			Color c = line.Pen.Color;
			line.Pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
			line.Pen.Color = Color.Black;
			line.Draw(g, clip, z, t, scale);
			line.Pen.DashStyle = ds;
			line.Pen.Color = c;
			line.Draw(g, clip, z, t, scale);
			if (sparklines != null)
				for (int i = 0; i < sparklines.Length; i++)
					sparklines[i].Draw(g, clip, z, t, scale);
			return true;
		}

		#endregion
	}
}
