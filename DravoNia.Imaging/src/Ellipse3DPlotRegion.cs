/*
 * Pairs a 3D ellipse with a display color. The ellipse is either built from a position and scale
 * or passed in ready-made.
 */
using System.Drawing;
using DravoNia.Utility;

namespace DravoNia.Imaging {
	public struct Ellipse3DPlotRegion {
		private Ellipse3F ellipse;
		private Color color;

		public Ellipse3DPlotRegion(Point3F position, Point3F scale, Color color) {
			this.ellipse = new Ellipse3F(position, scale);
			this.color = color;
		}
		public Ellipse3DPlotRegion(Ellipse3F ellipse, Color color) {
			this.ellipse = ellipse;
			this.color = color;
		}

		public Ellipse3F Ellipse => ellipse;
		public Color Color => color;
	}
}
