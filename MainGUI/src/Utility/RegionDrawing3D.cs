/*
 * A 3-D region is made of three linked 2-D drawings, one each for the XY, YZ and XZ views. Each
 * view is placed on a shared canvas by its view rectangle. Setters for selection, colour, fill,
 * opacity and dash style push each change to every view that is present. Whenever a drawing is
 * assigned, UpdateDrawingBounds intersects the three shapes into per-view rectangles of the common
 * volume. Draw and the volume rasteriser use these rectangles and view-aligned shapes.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using DravoNia.Utility;

namespace ValbeVio.MainGUI.Utility
{
	public partial class RegionDrawing3D : RegionDrawingBase
	{
		private const float PEN_WIDTH = 3.0f;
		private const float FILL_OPACITY = 0.4f;
		private RegionDrawing drawingXY;
		private RegionDrawing drawingYZ;
		private RegionDrawing drawingXZ;
		/// <summary>
		/// View rectangles place each 2-D view on the shared canvas. Their Location is subtracted
		/// to get view-local coordinates.
		/// </summary>
		private Rectangle viewBoundsXY = Rectangle.Empty;
		private Rectangle viewBoundsYZ = Rectangle.Empty;
		private Rectangle viewBoundsXZ = Rectangle.Empty;

		/// <summary>
		/// Per-view rectangles of the volume that all three drawings agree on, in canvas
		/// coordinates. They are computed by UpdateDrawingBounds and used by Draw.
		/// </summary>
		private Rectangle drawingBoundsXY = Rectangle.Empty;
		private Rectangle drawingBoundsYZ = Rectangle.Empty;
		private Rectangle drawingBoundsXZ = Rectangle.Empty;

		private Pen linePen = new Pen(Color.White);
		private SolidBrush fillBrush = new SolidBrush(Color.Blue);
		private float fillOpacity=FILL_OPACITY;

		private DashStyle dashStyle = DashStyle.Dash;
		private Color dashColor = Color.HotPink;

		private bool selected;

		public RegionDrawing3D()  {  }

		#region Public properties
		public RegionDrawing DrawingXY {
			get { return drawingXY; }
			set {
				drawingXY = value;

				if (value != null)  {
					drawingXY.Selected = selected;
					// Each view gets its own clone of the fill brush. FillColor later replaces
					// these clones rather than editing them.
					drawingXY.Fill = (SolidBrush) fillBrush.Clone();
					drawingXY.FillOpacity = fillOpacity;
				}

				// View bounds are read here and the Bounds setters do not recompute, so set
				// BoundsXY/YZ/XZ before assigning drawings.
				UpdateDrawingBounds();
			}
		}

		public RegionDrawing DrawingYZ {
			get { return drawingYZ; }
			set {
				drawingYZ = value;

				if (value != null)  {
					drawingYZ.Selected = selected;
					drawingYZ.Fill = (SolidBrush) fillBrush.Clone();
					drawingYZ.FillOpacity = fillOpacity;
				}

				UpdateDrawingBounds();
			}
		}

		public RegionDrawing DrawingXZ {
			get { return drawingXZ; }
			set {
				drawingXZ = value;

				if (value != null)  {
					drawingXZ.Selected = selected;
					drawingXZ.Fill = (SolidBrush) fillBrush.Clone();
					drawingXZ.FillOpacity = fillOpacity;
				}

				UpdateDrawingBounds();
			}
		}

		public Rectangle BoundsXY {
			get { return viewBoundsXY; }
			set { viewBoundsXY = value; }
		}

		public Rectangle BoundsYZ {
			get { return viewBoundsYZ; }
			set { viewBoundsYZ = value; }
		}

		public Rectangle BoundsXZ {
			get { return viewBoundsXZ; }
			set { viewBoundsXZ = value; }
		}

		public override float Opacity {
			get { return fillOpacity; }
			set {
				fillOpacity = value;

				if (drawingXY != null) drawingXY.FillOpacity = value;
				if (drawingYZ != null) drawingYZ.FillOpacity = value;
				if (drawingXZ != null) drawingXZ.FillOpacity = value;
			}
		}

		public override Color Color  {
			get { return linePen.Color; }
			set  {
				if (!value.Equals(linePen.Color))  {
					linePen.Color = value;

					if (drawingXY != null) drawingXY.Color = value;
					if (drawingYZ != null) drawingYZ.Color = value;
					if (drawingXZ != null) drawingXZ.Color = value;

					// While updating > 0, the change is recorded by setting invalidated.
					if (updating > 0)
						invalidated = true;
				}
			}
		}

		public Color FillColor {
			get { return fillBrush.Color; }
			set {
				if (!value.Equals(fillBrush.Color))  {
					fillBrush.Color = value;

					if (drawingXY != null) drawingXY.Fill = (SolidBrush) fillBrush.Clone();
					if (drawingYZ != null) drawingYZ.Fill = (SolidBrush) fillBrush.Clone();
					if (drawingXZ != null) drawingXZ.Fill = (SolidBrush) fillBrush.Clone();

					if (updating > 0)
						invalidated = true;
				}
			}
		}

		public override bool Selected  {
			get { return selected; }
			set {
				if (value != selected)  {
					selected = value;

					if (drawingXY != null) drawingXY.Selected = value;
					if (drawingYZ != null) drawingYZ.Selected = value;
					if (drawingXZ != null) drawingXZ.Selected = value;

					if (updating > 0)
						invalidated = true;

					// Raised only on an actual change, after all present views have been updated.
					if (hasSelectionChanged != null)
						hasSelectionChanged(this, new EventArgs());
				}
			}
		}

		public override DashStyle DashStyle {
			get { return dashStyle; }
			set	{
				if (value != DashStyle)  {
					dashStyle = value;

					if (drawingXY != null) drawingXY.DashStyle = value;
					if (drawingYZ != null) drawingYZ.DashStyle = value;
					if (drawingXZ != null) drawingXZ.DashStyle = value;

					if (updating > 0)
						invalidated = true;
				}
			}
		}

		public override Color DashColor {
			get { return dashColor; }
			set {
				if (value != DashColor)  {
					dashColor = value;

					if (drawingXY != null) drawingXY.DashColor = value;
					if (drawingYZ != null) drawingYZ.DashColor = value;
					if (drawingXZ != null) drawingXZ.DashColor = value;

					if (updating > 0)
						invalidated = true;
				}
			}
		}
		#endregion


		public Polygon GetViewAlignedXYShape()  {
			// Returns a copy shifted into view-local coordinates, leaving the drawing's own shape
			// untouched. The matching drawing must be set, or the call throws.
			return CopyAndShift(drawingXY.Shape, viewBoundsXY.Location);
		}

		public Polygon GetViewAlignedYZShape()  {
			return CopyAndShift(drawingYZ.Shape, viewBoundsYZ.Location);
		}

		public Polygon GetViewAlignedXZShape()  {
			return CopyAndShift(drawingXZ.Shape, viewBoundsXZ.Location);
		}

		#region Public methods
		public override bool Draw(Graphics g, RectangleF clip, int z, int t, float scale)  {
			using (SolidBrush fb = (SolidBrush) fillBrush.Clone())  {
				// Alpha comes from the opacity, so 0.4 gives 102. This translucent brush fills a
				// view's agreed bounds when that view has no drawing.
				fb.Color = Color.FromArgb((int) (fillOpacity * 255.0f), fb.Color);

				if (drawingXY != null)
					drawingXY.Draw(g, clip, z, t, scale, DrawUtil.Intersect(clip, drawingBoundsXY));
				else
					g.FillRectangle(fb, drawingBoundsXY);

				if (drawingYZ != null)
					drawingYZ.Draw(g, clip, z, t, scale, DrawUtil.Intersect(clip, drawingBoundsYZ));
				else
					g.FillRectangle(fb, drawingBoundsYZ);

				if (drawingXZ != null)
					drawingXZ.Draw(g, clip, z, t, scale, DrawUtil.Intersect(clip, drawingBoundsXZ));
				else
					g.FillRectangle(fb, drawingBoundsXZ);

				fb.Dispose();
			}

			return true;
		}

		public override void AdvanceDashes()  {
			if (drawingXY!=null)  drawingXY.AdvanceDashes();
			if (drawingYZ!=null)  drawingYZ.AdvanceDashes();
			if (drawingXZ!=null)  drawingXZ.AdvanceDashes();
		}
		#endregion


		private void UpdateDrawingBounds()  {
			// b2 holds the XZ bounds and b3 the YZ bounds. A missing drawing falls back to its
			// view rectangle, which after the offset below covers the whole view.
			RectangleF b1=viewBoundsXY, b2=viewBoundsXZ, b3=viewBoundsYZ;

			if (drawingXY!=null) b1=drawingXY.GetBounds();
			if (drawingYZ!=null) b3=drawingYZ.GetBounds();
			if (drawingXZ!=null) b2=drawingXZ.GetBounds();

			// Moves all three rectangles into view-local coordinates so their axes can be
			// compared.
			b1.Offset(-viewBoundsXY.Location.X, -viewBoundsXY.Location.Y);
			b3.Offset(-viewBoundsYZ.Location.X, -viewBoundsYZ.Location.Y);
			b2.Offset(-viewBoundsXZ.Location.X, -viewBoundsXZ.Location.Y);


			// XY spans x and y, YZ spans z (its x) and y, and XZ spans x and z (its y), which
			// matches the clamping in DrawVolumeRegions. So xMiddle and yMiddle are the shared z
			// start and end. Example: XY 10,20,30,40, XZ 15,5,20,10 and YZ 0,25,12,30 give x
			// 15-35, y 25-55 and z 5-12.
			int xLeft   = (int) Math.Max(b1.X, b2.X);
			int yTop    = (int) Math.Max(b1.Y, b3.Y);
			int xMiddle = (int) Math.Max(b3.X, b2.Y);

			int xRight  = (int) Math.Min(b1.X+b1.Width, b2.X+b2.Width);
			int yBottom = (int) Math.Min(b1.Y+b1.Height, b3.Y+b3.Height);
			int yMiddle = (int) Math.Min(b3.X+b3.Width, b2.Y+b2.Height);


			// An empty z interval empties the XY rectangle. With the example it becomes
			// 15,25,20,30, shifted back by the XY view origin.
			if (xMiddle > yMiddle)
				drawingBoundsXY = Rectangle.Empty;
			else {
				drawingBoundsXY = new Rectangle(xLeft, yTop, xRight-xLeft, yBottom-yTop);
				drawingBoundsXY.Offset(viewBoundsXY.Location);
			}


			// An empty x interval empties the YZ rectangle; otherwise it spans z by y, which is
			// 5,25,7,30 in the example.
			if (xLeft > xRight)
				drawingBoundsYZ = Rectangle.Empty;
			else {
				drawingBoundsYZ = new Rectangle(xMiddle, yTop, yMiddle-xMiddle, yBottom-yTop);
				drawingBoundsYZ.Offset(viewBoundsYZ.Location);
			}


			// An empty y interval empties the XZ rectangle; otherwise it spans x by z, which is
			// 15,5,20,7 in the example.
			if (yTop > yBottom) 
				drawingBoundsXZ = Rectangle.Empty;
			else {
				drawingBoundsXZ = new Rectangle(xLeft, xMiddle, xRight-xLeft, yMiddle-xMiddle);
				drawingBoundsXZ.Offset(viewBoundsXZ.Location);
			}
		}


		private Polygon CopyAndShift(Polygon input, Point origin)  {
			Polygon ret = new Polygon(input);
			ret.Shift(-origin.X, -origin.Y);
			return ret;
		}

		public override RectangleF GetBounds(int z, int t, float scale)  {
			// A hidden region reports DrawUtil.NaRectF. Otherwise the result is the frame around
			// all three view rectangles, whatever z, t and scale are.
			if (!Visible) return DrawUtil.NaRectF;

			return DrawUtil.Frame(DrawUtil.Frame(viewBoundsXY, viewBoundsXZ), viewBoundsYZ);
		}

		public override bool HitTest(PointF pt, int z, int t, float scale, float minTarget)  {
			bool hit=false;

			// |= does not short-circuit, so each present drawing's HitTest runs even after an
			// earlier hit.
			if (drawingXY!=null) hit |=drawingXY.HitTest(pt, z, t, scale, minTarget);
			if (drawingYZ!=null) hit |=drawingYZ.HitTest(pt, z, t, scale, minTarget);
			if (drawingXZ!=null) hit |=drawingXZ.HitTest(pt, z, t, scale, minTarget);

			return hit;
		}
		
		protected override void Cleanup()  {
			// Disposes the three drawings, the pen and the brush held here before the base cleanup
			// runs.
			if (drawingXY!=null) drawingXY.Dispose();
			if (drawingXZ!=null) drawingXZ.Dispose();
			if (drawingYZ!=null) drawingYZ.Dispose();

			linePen.Dispose();
			fillBrush.Dispose();

			base.Cleanup();
		}
	}
}
