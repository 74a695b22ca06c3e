/*
 * An editable open polygon filled with half-opaque powder blue, with Span and Depth set to 1.
 * Points are truncated toward zero before they are added, so (3.7, -2.4) becomes (3, -2). Points
 * with a NaN coordinate are dropped.
 */
using System;

using System.Drawing;
using ValbeVio.MainGUI.Utility;
using DravoNia.Imaging;
using System.Drawing.Imaging;

namespace SVCell.ZenreRo.Tool {
	public sealed class SpineEditShape : SevenDimensional {
		
		public Polygon Poly { get; private set; }
		
		public SpineEditShape() {
			this.Poly = new Polygon() {
				Closed = false
			};
			
			initPolyColor();

			this.Span = 1;
			this.Depth = 1;
		}
		
		private void initPolyColor() {
			Poly.Color = Color.PowderBlue;
			Poly.Fill = new SolidBrush(Poly.Color);
			Poly.FillOpacity = 0.5F;
		}

		public void AddPoint(PointF pt) {
			if(!float.IsNaN(pt.X) && !float.IsNaN(pt.Y)) {
				pt.X = (float) ((int)pt.X);
				pt.Y = (float) ((int)pt.Y);
				Poly.Add(pt);
			}
		}
		
		/// <summary>
		/// Same NaN check and truncation as AddPoint, but the point goes through the polygon's
		/// AddForce.
		/// </summary>
		public void AddPointForce (PointF pt) {
			if (!float.IsNaN(pt.X) && !float.IsNaN(pt.Y)) {
				pt.X = (float) ((int) pt.X);
				pt.Y = (float) ((int) pt.Y);
				Poly.AddForce(pt);
			}
		}

		/// <summary>
		/// Copies the field, mask and channel IDs, the fixed flags, position, extent and units. The
		/// copy gets its own Polygon built from this one.
		/// </summary>
		public SpineEditShape Clone () {
			SpineEditShape newShape = new SpineEditShape() {
				FieldID = this.FieldID,
				MaskID = this.MaskID,
				ChannelID = this.ChannelID,
				IsFixedT = this.IsFixedT,
				IsFixedZ = this.IsFixedZ,
				location = this.location,
				extent = this.extent,
				units = this.units,
				Poly = new Polygon(this.Poly)
			};
			
			return newShape;
		}
	}
}
