/*
 * Defines the EventArgs payloads for chart interaction. DataPointEventArgs wraps a DataPointInfo
 * built from a chart, a series (given by index or object) and a point index, and forwards its
 * point, values, series and index through read-only properties. RegionSelectedArgs carries a
 * selected area as start/end X and Y values, with optional axis labels and an optional outline
 * polygon. Its constructors all funnel into the four-value constructor, which turns zero-width
 * ranges into NaN. Both types expose a public Cancel flag that handlers can set for the raising
 * code to read.
 */
using System;
using System.Drawing;

using DravoNia.Utility;

using Dundas.Charting.WinControl;

namespace ValbeVio.MainGUI.Plots
{
	public class DataPointEventArgs : EventArgs  {
		/// <summary>
		/// Set once by a constructor; every property below reads through it.
		/// </summary>
		private DataPointInfo info;

		public bool Cancel;

		public DataPointEventArgs(DataPointInfo info)  {
			this.info=info;
		}

		public DataPointEventArgs(Chart chart, int series, int index)  {
			info=new DataPointInfo(chart, series, index);
		}

		public DataPointEventArgs(Chart chart, Series series, int index)  {
			info=new DataPointInfo(chart, series, index);
		}

		/// <summary>Convenience constructor for use of the HitTestResult obtained from chart.HitTest().</summary>
		public DataPointEventArgs(Chart chart, HitTestResult htr)  {
			// Only the hit result's series and point index are used; its other fields are ignored.
			info=new DataPointInfo(chart, htr.Series, htr.PointIndex);
		}

		public DataPointInfo Info {
			get { return info; }
		}

		public DataPoint DataPoint {
			get { return info.DataPoint; }
		}

		public double XValue {
			get { return info.XValue; }
		}

		public double YValue {
			get { return info.YValue; }
		}

		public double[] YValues {
			get { return info.YValues; }
		}

		public Series Series {
			get { return info.Series; }
		}

		public int SeriesIndex {
			get { return info.SeriesIndex; }
		}

		public int Index {
			get { return info.Index; }
		}
	}



	public class RegionSelectedArgs : EventArgs  {
		/// <summary>
		/// NaN marks an axis with no selected range; see the four-value constructor for when that
		/// happens.
		/// </summary>
		public double StartX=double.NaN, EndX=double.NaN;
		public double StartY=double.NaN, EndY=double.NaN;

		public PointF[] Poly;

		public string XLabel;
		public string YLabel;

		public bool Cancel;

		/// <summary>Constructs a RegionSelectedArgs object with axis labels only.</summary>
		public RegionSelectedArgs(string xLabel, string yLabel)  {
			XLabel=xLabel;
			YLabel=yLabel;
		}

		/// <summary>Constructs a RegionSelectedArgs object that supports shape info.</summary>
		public RegionSelectedArgs(string xLabel, string yLabel, PointF[] poly) : this(xLabel, yLabel, DrawUtil.Frame(poly))  {
			Poly=poly;
		}

		/// <summary>Convenience constructor for values from two cursors.</summary>
		public RegionSelectedArgs(string xLabel, Cursor cursorX, string yLabel, Cursor cursorY)
			: this(xLabel, cursorX.SelectionStart, cursorX.SelectionEnd, yLabel, cursorY.SelectionStart, cursorY.SelectionEnd)  {  }

		/// <summary>Convenience constructor for values from two cursors.</summary>
		public RegionSelectedArgs(Cursor cursorX, Cursor cursorY)
			: this(cursorX.SelectionStart, cursorX.SelectionEnd, cursorY.SelectionStart, cursorY.SelectionEnd)  {  }

		/// <summary>Convenience constructor for values given as a RectangleF.</summary>
		public RegionSelectedArgs(string xLabel, string yLabel, RectangleF bounds)
			: this(xLabel, bounds.X, bounds.Right, yLabel, bounds.Y, bounds.Bottom)  {  }

		/// <summary>Constructs a RegionSelectedArgs object from given values.</summary>
		public RegionSelectedArgs(string xLabel, double startX, double endX, string yLabel, double startY, double endY)
			: this(startX, endX, startY, endY)  {
			XLabel=xLabel;
			YLabel=yLabel;
		}

		/// <summary>Constructs a RegionSelectedArgs object from given values.</summary>
		public RegionSelectedArgs(double startX, double endX, double startY, double endY)  {
			// A zero-width X range collapses X to NaN. Y collapses only when its range is zero and
			// X survived, so (5,5,2,2) leaves X as NaN and Y as 2-2, while (1,3,4,4) gives X 1-3
			// and Y NaN.
			if (startX==endX) StartX=EndX=double.NaN;
			else              { StartX=startX; EndX=endX; }

			if ((startY==endY) && (!double.IsNaN(StartX))) StartY=EndY=double.NaN;
			else                                           { StartY=startY; EndY=endY; }
		}

		/// <summary>Gets the selected region represented by this object as a RectangleF.</summary>
		public RectangleF Bounds {
			get  {
				// The rectangle is built from the start/end corners with DrawUtil.Frame. When
				// DrawUtil.IsNaRect rejects it and an outline polygon exists, the polygon's frame
				// is returned instead.
				RectangleF r=DrawUtil.Frame(new PointF((float) StartX, (float) StartY), new PointF((float) EndX, (float) EndY));

				if (DrawUtil.IsNaRect(r) && Poly!=null)
					return DrawUtil.Frame(Poly);

				return r;
			}
		}

		public override string ToString()  {
			// Labels are printed only when both are set; otherwise only the type name and the raw
			// ranges are printed, NaN included.
			if ((XLabel!=null) && (YLabel!=null))
				return String.Format("{0} {1}:{2}-{3} {4}:{5}-{6}", GetType().Name, XLabel, StartX, EndX, YLabel, StartY, EndY);

			return String.Format("{0} {1}-{2} {3}-{4}", GetType().Name, StartX, EndX, StartY, EndY);
		}
	}
}
