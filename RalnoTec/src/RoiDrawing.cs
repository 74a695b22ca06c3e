/*
 * Draws a rectangular region of interest as a closed hot-pink polygon with a 3-pixel pen. Bounds,
 * region, hit testing and drawing are passed on to that polygon, and nothing is reported while the
 * drawing is not Visible. ROI and Poly are kept in step: setting ROI rebuilds the polygon's
 * points, and setting Poly recomputes ROI from the polygon's rounded bounds. A disabled drawing
 * shows at 60% of its Opacity.
 */
#region Namespaces

using System.Diagnostics;
using System.Drawing;
using DravoNia.Modeling.Documentation;
using ValbeVio.MainGUI.Utility;
using DravoNia.Utility;
using ValbeVio.RalnoTec.Views;

#endregion

namespace ValbeVio.RalnoTec {
	[Spec(367)]
	[Spec(373)]
	public sealed class RoiDrawing : DrawingBase {
		
		private Rectangle roi;
		private Polygon poly;
		private bool enabled;
		
		public bool Enabled {
			[DebuggerStepThrough]
			get { return enabled; }
			[DebuggerStepThrough]
			set {
				if (value != enabled) {
					enabled = value;
					// Example: Opacity 0.5 gives the polygon 0.3 when disabled and 0.5 when
					// enabled; during a batch update the change also marks the drawing
					// invalidated.
					poly.Opacity = alpha * (enabled ? 1 : 0.6F);

					if (updating > 0) invalidated = true;
				}
			}
		}

		public override float Opacity {
			[DebuggerStepThrough]
			get { return alpha; }
			[DebuggerStepThrough]
			set {
				if (value != poly.Opacity) {
					alpha = value;
					poly.Opacity = alpha * (enabled ? 1 : 0.6F);

					if (updating > 0) invalidated = true;
				}
			}
		}
		
		public Rectangle ROI {
			[DebuggerStepThrough]
			get { return roi; }
			set { roi = value; UpdatePoly(); }
		}
		
		public Polygon Poly {
			get { return poly; }
			set { poly = value; UpdateRoiFromPoly(); }
		}
		
		public bool IsEmpty {
			[DebuggerStepThrough]
			get { return roi.IsEmpty; }
		}
		
		//
		// Construction
		//
		
		public RoiDrawing(bool enabled) : this(Rectangle.Empty, enabled) { }
		
		public RoiDrawing(Rectangle roi, bool enabled) {
			this.enabled = enabled;
			this.roi = roi;
			UpdatePoly();
			// UpdatePoly has to run first because it creates the polygon this line sets.
			poly.Opacity = alpha * (enabled ? 1 : 0.6F);
		}

		public void UpdateRoiFromPoly() {
			if (poly != null) {
				Rectangle r = DrawUtil.Round(poly.GetBoundsWithoutMargin(), Rounding.NearestInt);
				roi = r;
			}
		}

		private void UpdatePoly() {
			if (poly == null) {
				poly = new Polygon();
				poly.Color = Color.HotPink;
				poly.Pen.Width = 3;
				poly.Closed = true;
			}
			else if (poly.IsDisposed) poly.Resurrect();

			// An empty ROI leaves the polygon's previous points in place.
			if (!roi.IsEmpty) {
				poly.Points = DrawUtil.GetPath((RectangleF)roi);
			}
		}

		protected override void Cleanup() {
			try {
				if (poly != null)
					poly.Dispose();
			}
			finally {
				base.Cleanup();
			}
		}

		public override void Resurrect() {
			if (!base.IsDisposed)
				return;

			// The base is revived first, then UpdatePoly revives the disposed polygon and reloads
			// its points.
			base.Resurrect();
			UpdatePoly();
		}
		
		public override RectangleF GetBounds(int z, int t, float scale) {
			if (!Visible) return DrawUtil.NaRectF;
			return poly.GetBounds(z, t, scale);
		}

		public override Region GetRegion(int z, int t, float scale) {
			if (!Visible) {
				// A hidden drawing returns a new empty Region rather than null.
				Region empty = new Region();
				empty.MakeEmpty();
				return empty;
			}

			return poly.GetRegion(scale, true);
		}

		public override bool HitTest(PointF pt, int z, int t, float scale, float minTarget) {
			if (!Visible) return false;
			return poly.HitTest(pt, z, t, scale, minTarget);
		}

		public override bool Draw(Graphics g, RectangleF clip, int z, int t, float scale) {
			if (!Visible) return false;
			return poly.Draw(g, clip, z, t, scale);
		}
	}
}
