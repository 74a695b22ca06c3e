using System;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.InteropServices;
using DravoNia.Utility;

namespace FENDEVO
{
	/// <summary>
	/// The SVQuad class defines a quadrilateral by storing the coordinates of its 
	/// four sides. Each coordinate is a PointF. The class provides several methods 
	/// for manipulating the current quadrilateral object as well as methods to 
	/// generate new quadrilateral objects. Generally, this class is used in conjunction with SVImageTransform. 
	/// </summary>
	public class SVQuad
	{
		//! p0, p1, p2, p3 are corners of the quad.

		protected PointF p0;
		protected PointF p1;
		protected PointF p2;
		protected PointF p3;


		//! Returns the quad as an ROI if it is rectangular, otherwise null.
		[Browsable(false)]
		public SVRoi AsROI
		{
			get
			{
				// Corners are snapped to the inclusive pixels they cover. Right and bottom edges
				// are exclusive, hence Ceiling - 1: an edge at x=5.0 maps to pixel 4.
				Point p_topLeft = new Point((int)(Math.Floor(p0.X)), (int)(Math.Floor(p0.Y)));
				Point p_topRight = new Point((int)(Math.Ceiling(p1.X) - 1), (int)(Math.Floor(p1.Y)));

				Point p_bottomRight = new Point((int)(Math.Ceiling(p2.X) - 1), (int)(Math.Ceiling(p2.Y) - 1));
				Point p_bottomLeft = new Point((int)(Math.Floor(p3.X)), (int)(Math.Ceiling(p3.Y) - 1));

				// Left corners share an x, right corners share an x, top corners share a y and
				// bottom corners share a y.
				if (p_topLeft.X == p_bottomLeft.X && p_topRight.X == p_bottomRight.X
					&& p_topLeft.Y == p_topRight.Y && p_bottomRight.Y == p_bottomLeft.Y)
				{
					return new SVRoi(p_topLeft.X, p_topLeft.Y, p_bottomRight.X, p_bottomRight.Y);
				}
				return null;
			}
			set
			{
				// Inclusive ROI bounds become exclusive quad edges by adding 1. This setter does
				// not sort the corners.
				p0 = new PointF(value.X0, value.Y0);
				p1 = new PointF(value.X1 + 1, value.Y0);
				p2 = new PointF(value.X1 + 1, value.Y1 + 1);
				p3 = new PointF(value.X0, value.Y1 + 1);
			}
		}

		[Browsable(false)]
		public RectangleF Bounds
		{
			get
			{
				// Assumes p0 is the top-left and p2 the bottom-right after sorting; for a
				// non-rectangular quad this is only approximate.
				return RectangleF.FromLTRB(p0.X, p0.Y, p2.X, p2.Y);
			}
		}

		[Category("Components")]
		public PointF P0
		{
			get
			{
				return p0;
			}
			set
			{
				// Setting any one corner re-sorts all four, so the value written may not be
				// readable back from the same property.
				p0 = value;

				Sort();
			}
		}

		[Category("Components")]
		public PointF P1
		{
			get
			{
				return p1;
			}
			set
			{
				p1 = value;

				Sort();
			}
		}

		[Category("Components")]
		public PointF P2
		{
			get
			{
				return p2;
			}
			set
			{
				p2 = value;

				Sort();
			}
		}

		[Category("Components")]
		public PointF P3
		{
			get
			{
				return p3;
			}
			set
			{
				p3 = value;

				Sort();
			}
		}

		//! Constructor...take 4 PointF input args.

		public SVQuad(PointF p0,PointF p1,PointF p2,PointF p3)
		{
			Set(p0, p1, p2, p3);
		}

		//! Constructor... copy constructor - 
		//useful for maintaining a copy that will not change when the original does.

		public SVQuad(SVQuad quad)
		{
			// Copies the values, which are PointF structs, so later changes to the original do not
			// affect this copy.
			Set(quad.P0, quad.P1, quad.P2, quad.P3);
		}

		//! Default constructor sets new Quad.p0 = newly created PointF of (0, 0), etc.

		public SVQuad()
		{
			// A unit square already listed in clockwise order, so no sort is needed.
			p0 = new PointF(0, 0);
			p1 = new PointF(1, 0);
			p2 = new PointF(1, 1);
			p3 = new PointF(0, 1);
		}

		//! Set position of quad with 4 PointFs as input.

		public void Set(PointF p0,PointF p1,PointF p2,PointF p3)
		{
			this.p0 = p0;
			this.p1 = p1;
			this.p2 = p2;
			this.p3 = p3;
			Sort();
		}

		//! Set position with data from a quad.
		public void Set(SVQuad quad)
		{
			// No sort is done here; the corners keep the order of the source quad, which is
			// already sorted when set through the public API.
			p0 = quad.P0;
			p1 = quad.P1;
			p2 = quad.P2;
			p3 = quad.P3;
		}

		/// <summary>
		/// Is this corner configuration valid? 
		/// The test is that corner 0 and 2 should be on opposite sides 
		/// (all 4 positive or all 4 negative) of corner 1 and 3) and corner
		/// 1 and 3 should be on opposite sides (all 4 positive or negative) 
		/// of corner 0 and 2.  
		/// This version checks to see if 0 and 2 cross 1 and 3 within their
		/// bounding rectangle. 
		/// </summary>
		/// <param name="p0">First corner.</param>
		/// <param name="p1">Second corner.</param>
		/// <param name="p2">Third corner.</param>
		/// <param name="p3">Fourth corner.</param>
		/// <returns>True if the configuration is valid.</returns>

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsValid(PointF p0, PointF p1, PointF p2, PointF p3)
		{
			// The bounding box comes from corners 0 and 2 only.
			RectangleF bounds = RectangleF.FromLTRB(p0.X, p0.Y, p2.X, p2.Y);

			PointF line1Point = SVLine.GetIntersection(new SVLine(p0, p1), new SVLine(p2, p3));

			// The configuration is valid only when neither pair of opposite-side lines meets
			// inside the bounding box.
			if (!DrawUtil.Contains(bounds, line1Point))
			{
				PointF line2Point = SVLine.GetIntersection(new SVLine(p0, p3), new SVLine(p1, p2));
				return !DrawUtil.Contains(bounds, line2Point);
			}
			return false;
		}

		/// <summary>
		/// Is this corner configuration valid? 
		/// The test is that corner 0 and 2 should be on opposite sides 
		/// (all 4 positive or all 4 negative) of corner 1 and 3) and corner
		/// 1 and 3 should be on opposite sides (all 4 positive or negative) 
		/// of corner 0 and 2.  
		/// This version checks to see if 0 and 2 cross 1 and 3 within their
		/// bounding rectangle. 
		/// </summary>
		/// <returns>True if the configuration is valid.</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsValid()
		{
			return IsValid(p0, p1, p2, p3);
		}

		//! Sort corners in clockise fashion.

		protected void Sort()
		{
			//First sort all points clockwise.
			PointF[] inputPts = new PointF[4];
			inputPts[0] = p0;
			inputPts[1] = p1;
			inputPts[2] = p2;
			inputPts[3] = p3;

			// Keeps the rule that p0 through p3 run clockwise, which AsROI and Bounds depend on.
			PointF[] outputPts = DrawUtil.SortClockwise(inputPts);

			p0 = outputPts[0];
			p1 = outputPts[1];
			p2 = outputPts[2];
			p3 = outputPts[3];
		}
	}

}
