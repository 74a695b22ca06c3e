using System;
using System.Drawing;
using ValbeVio.MainGUI.Utility;
using DravoNia.Imaging;
using DravoNia.Utility;

namespace ValbeVio.RalnoTec.Tools.MaskEditTool {
	/// <summary>
	/// A method of displaying editing shapes 
	/// </summary>
	public sealed class MaskEditOverlay : DrawingBase, ISevenDimensional {
		public MaskEditOverlay() { }

		private bool selected;

		public Guid MaskID {
			get {
				// With no shape the overlay reports an empty Guid, and -1 for T and Z.
				return Shape == null ? Guid.Empty : Shape.MaskID;
			}
		}

		public int T {
			get {
				return Shape == null ? -1 : Shape.T;
			}
		}

		public int Z {
			get {
				return Shape == null ? -1 : Shape.Z;
			}
		}

		public MaskEditShape Shape {
			// The shape is stored in the base tag; a tag that is not a MaskEditShape reads as
			// null.
			get { return tag as MaskEditShape; }
			set { tag = value; }
		}

		public MaskEditOverlay Clone() {
			return new MaskEditOverlay {
				selected = selected,
				Shape = Shape.Clone()
			};
		}

		/// <summary>
		/// Retrieves the bounds of the overlay where it covers a desired time and z value.
		/// </summary>
		/// <param name="z">Desired z location</param>
		/// <param name="t">Desired time point</param>
		/// <param name="scale">Current drawing scale</param>
		/// <returns>A rectangle describing the bounds of the overlay at the desired time and z location. If the desired time and z location
		/// are not covered, an empty rectangle will be returned.</returns>
		public override RectangleF GetBounds(int z, int t, float scale) {
			if (Shape == null)
				return RectangleF.Empty;

			// A shape has bounds only on the time points and z-planes it covers; elsewhere it is
			// empty, so Draw skips it.
			if (Shape.CoversT(t) && Shape.CoversZ(z))
				return Shape.Poly.GetBounds(scale);

			return RectangleF.Empty;
		}

		public bool Draw(Graphics g, RectangleF clip, int z, int t, float scale, Guid currentMask) {
			// 3D shapes are never drawn or hit-tested in 2D. Shapes of other masks are filtered
			// out before drawing.
			if (Shape.ShapeType == EditShapeType.shape3D)
				return false;

			if (currentMask != Shape.MaskID)
				return false;

			if (!visible)
				return false;

			// Updates the color before drawing, so state changes show without an explicit refresh.
			Shape.UpdateColorBasedOnState();

			return Draw(g, clip, z, t, scale);
		}

		/// <summary>
		/// Determines whether a point is contained within the overlay.
		/// </summary>
		/// <param name="pt">Point to test</param>
		/// <param name="z">Current z location</param>
		/// <param name="t">Current time point</param>
		/// <param name="scale">Current drawing scale</param>
		/// <param name="minTarget">Mimimum size of the target area in Image co-ordinates</param>
		/// <returns>True if the point is contained within the overlay, otherwise false.</returns>
		public override bool HitTest(PointF pt, int z, int t, float scale, float minTarget) {
			if (Shape.ShapeType == EditShapeType.shape3D)
				return false;

			if (!Visible)
				return false;

			if (!Shape.CoversT(t) || !Shape.CoversZ(z))
				return false;
			return Shape.Poly.HitTest(pt, scale, minTarget);
		}

		/// <summary>
		/// Draws the inner polygon into the Graphics g where covered by the clipping area.
		/// </summary>
		/// <param name="g">Graphics to draw to.</param>
		/// <param name="clip">Area to draw the polygon.</param>
		/// <param name="z">Current z location.</param>
		/// <param name="t">Current time point.</param>
		/// <param name="scale">Current drawing scale.</param>
		/// <returns>True if the drawing was performed, otherwise false.</returns>
		public override bool Draw(Graphics g, RectangleF clip, int z, int t, float scale) {
			if (Shape == null)
				return false;

			if (Shape.ShapeType == EditShapeType.shape3D)
				return false;

			if (!clip.IntersectsWith(GetBounds(z, t, scale)))
				return false;

			// quality settings
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
			g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighSpeed;
			g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;

			// Setting the minimum covers to NaN clears them before points are turned into the
			// drawn path.
			Shape.Poly.MinimumAnchorCover = Single.NaN;
			Shape.Poly.MinimumLineCover = Single.NaN;

			Shape.Poly.UpdateFromPoints();

			Shape.Poly.Draw(g, clip, scale);

			return true;
		}

		public void UpdateView() {
			UpdateView(true);
		}

		public void UpdateView(bool refresh) {
			if (refresh)
				UpdateControls();
		}

		#region IOverlay3D Members

		public bool Selected {
			get { return selected; }
			set { selected = value; }
		}

		

		public SevenDimensional SevenDim {
			get {
				return Shape;
			}
		}

		#endregion
	}
}
