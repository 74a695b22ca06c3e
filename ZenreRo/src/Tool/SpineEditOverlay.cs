/*
 * Draws and hit-tests a SpineEditShape held in the base drawing's tag. Each query first checks
 * that a shape is attached and covers the requested z and t. It then hands bounds, painting and
 * hit testing to the shape's polygon.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

using DravoNia.Imaging;
using ValbeVio.MainGUI.Utility;

namespace SVCell.ZenreRo.Tool {
	public class SpineEditOverlay : DrawingBase, ISevenDimensional {

		/// <summary>
		/// Returns -1 when no shape is attached; Z below does the same.
		/// </summary>
		public int T { 
			get { 
				if(Shape == null) return -1;
				return Shape.T; 
			} 
		}
		
		public int Z {
			get { 
				if(Shape == null) return -1;
				return Shape.Z;
			}
		}
		
		public SpineEditShape Shape {
			// The shape is stored in the base tag. A tag of any other type reads back as null,
			// which every member treats as having no shape.
			get { return tag as SpineEditShape; }
			set { tag = value; }
		}

		public override bool Draw (Graphics g, RectangleF clip, int z, int t, float scale) {
			if(Shape == null) return false;			
			
			if(!clip.IntersectsWith(GetBounds(z, t, scale))) 
				return false;
			
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.CompositingQuality = CompositingQuality.HighSpeed;
			g.PixelOffsetMode = PixelOffsetMode.HighSpeed;
			g.InterpolationMode = InterpolationMode.NearestNeighbor;

			// Both cover settings are set to NaN and the polygon is rebuilt from its points on
			// every draw, just before it paints itself.
			Shape.Poly.MinimumAnchorCover = float.NaN;
			Shape.Poly.MinimumLineCover = float.NaN;
			Shape.Poly.UpdateFromPoints();
			Shape.Poly.Draw(g, clip, scale); // Draw the polygon of this shape
											  				
			return true;
		}

		public override RectangleF GetBounds (int z, int t, float scale) {
			if(Shape == null) return RectangleF.Empty;
			// Returns an empty rectangle on any z or t plane the shape does not cover, and when no
			// shape is attached.
			return (Shape.CoversT(t) && Shape.CoversZ(z)) ? Shape.Poly.GetBounds(scale) : RectangleF.Empty;
		}
				
		public SevenDimensional SevenDim {
			get { return Shape; }
		}
				
		/// <summary>
		/// Copies the shape through SpineEditShape.Clone, so the two overlays do not share a
		/// polygon. A shape must be attached, because Shape is dereferenced without a check.
		/// </summary>
		public SpineEditOverlay Clone () {
			SpineEditOverlay newOverlay = new SpineEditOverlay() {
				Shape = this.Shape.Clone()
			};
			return newOverlay;
		}

		public override bool HitTest (PointF pt, int z, int t, float scale, float minTarget) {
			return Visible && Shape != null && Shape.CoversT(t) && Shape.CoversZ(z) && Shape.Poly.HitTest(pt, scale, minTarget); // Implicitly checking if it is visible.
		}

		public void UpdateView () { UpdateView(true); }

		/// <summary>
		/// Passing false skips UpdateControls, so nothing is updated.
		/// </summary>
		public void UpdateView (bool refresh) {
			if (refresh) {
				UpdateControls();				
			}
		}
	}
}
