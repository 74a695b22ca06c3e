using System;
using System.Collections.Generic;
using System.Drawing;
using ValbeVio.MainGUI.Utility;
using DravoNia.Imaging;
using DravoNia.Utility;

namespace ValbeVio.RalnoTec.Tools.MaskEditTool {
	/// <summary>
	/// Encapsulates the idea of a 7D Shape used for editing masks and the operations associated with that shape.
	/// </summary>
	public class MaskEditShape : SevenDimensional {
		private int label;
		private EditShapeState shapeState;
		private EditShapeType shapeType;
		private List<int> selectedSampleIDs;

		/// <summary>
		/// Polygon holding the points of this Shape
		/// </summary>
		private Polygon poly = new Polygon();

		/// <summary>
		/// Undo stack holding old polygons.
		/// </summary>
		private List<Polygon> polyStack = new List<Polygon>();

		private List<Point3F> ipPoints = new List<Point3F>();

		/// <summary>
		/// Creates a new MaskEditShape.
		/// </summary>
		public MaskEditShape() {
			// Kept open while points are being added.
			poly.Closed = false;
			UpdateColorBasedOnState();

			// A new shape starts with one step of span and one step of depth.
			Span = 1;
			Depth = 1;
		}

		public List<Point3F> IpPoints {
			//Returns the 3D points
			get { return ipPoints; }
			//Setter for the 3D points
			set { ipPoints = value; }
		}




		public List<int> SelectedSampleIDs {
			get { return selectedSampleIDs; }
			set { selectedSampleIDs = value; }
		}

		/// <summary>
		/// The Shape type of this MaskEditShape
		/// </summary>
		public EditShapeType ShapeType {
			get { return shapeType; }
			set { shapeType = value; }
		}

		/// <summary>
		/// The Polygon holding the points of this MaskEditShape.
		/// </summary>
		public Polygon Poly {
			get { return poly; }
			set { poly = value; }
		}

		/// <summary>
		/// Stack used for undos and redos. This shape contains confirmed points and the points to be undone during Redo
		/// operations.
		/// </summary>
		public List<Polygon> PolyStack {
			get { return polyStack; }
			set { polyStack = value; }
		}

		/// <summary>
		/// The state of this MaskEditShape.
		/// </summary>
		public EditShapeState Operation {
			get { return shapeState; }
			set { shapeState = value; }
		}

		/// <summary>
		/// The current label of this MaskEditShape.
		/// </summary>
		public int Label {
			get { return label; }
			set { label = value; }
		}

		/// <summary>
		/// Creates a duplicate of this MaskEditShape.
		/// </summary>
		/// <returns>A new MaskEditShape with the same paramters as this MaskEditShape.</returns>
		public MaskEditShape Clone() {
			return new MaskEditShape() {
				FieldID = FieldID,
				MaskID = MaskID,
				ChannelID = ChannelID,
				IsFixedT = IsFixedT,
				IsFixedZ = IsFixedZ,
				location = location,
				extent = extent,
				units = units,
				shapeState = shapeState,
				poly = new Polygon(poly),
				label = label,
				shapeType = shapeType
			};
		}

		/// <summary>
		/// Updates the color and fill of this MaskEditShape based on its state.
		/// </summary>
		public void UpdateColorBasedOnState() {
			switch (shapeState) {
				case EditShapeState.Drawn:
					poly.Color = Color.PowderBlue;
					break;
				case EditShapeState.Add:
					poly.Color = Color.Green;
					break;
				case EditShapeState.Delete:
					poly.Color = Color.Red;
					break;
			}
			// The fill follows the outline color at half opacity. A state not listed in the switch
			// keeps its previous color.
			poly.Fill = new SolidBrush(poly.Color);
			poly.FillOpacity = 0.5f;
		}

		/// <summary>
		/// Adds a Point to the inner poly. Points with NaN coordinates are ignored.
		/// </summary>
		/// <param name="pt">Point to add to the Polygon</param>
		public void AddPoint(PointF pt) {
			if(float.IsNaN(pt.X) || float.IsNaN(pt.Y))
				return;
			// Add and AddForce are separate calls on the polygon; the NaN guard is the same for
			// both.
			poly.Add(pt);
		}

		/// <summary>
		/// Forces the addition of a Point to the inner poly. Points with NaN coordinates are ignored.
		/// </summary>
		/// <param name="pt">Point to add to the Polygon</param>
		public void AddPointForce(PointF pt) {
			if (float.IsNaN(pt.X) || float.IsNaN(pt.Y))
				return;
			poly.AddForce(pt);
		}
	}
}
