/*
 * Keeps a 3-D scatter plot held by the native renderer in step with a managed list of gating
 * ellipses. The constructor wraps the panel in a native-held GC handle, creates the plot with it
 * and adds the plot to the panel's renderer; FinalizePanel undoes these steps in reverse order.
 * Data, point counts and axis ranges go straight to or from the native plot. Each ellipse change
 * is stored in the managed list and also sent as a RecoloringRegion, so list index i and the
 * plot's ellipse i stay the same ellipse.
 */
using System.Collections.Generic;
using System.Drawing;
using DravoNia.Imaging;
using DravoNia.Utility;

namespace VolumeRender
{
	public partial class ScatterPlot3DPanel
	{
		public unsafe ScatterPlot3DPanel()
		{
			ellipses = new List<Ellipse3DPlotRegion>();
			// The holder block is allocated here and handed with this panel to AllocateGcHandle;
			// the plot is created with the resulting handle.
			nativeHandle = Module1.AllocateGcHandle((GcHandleHolder*)Module1.@new((ulong)sizeof(GcHandleHolder)), this);
			plotObj = Module1.CreateScatterPlot(nativeHandle);
			Module1.AddRenderable(GetRenderer(), (Renderable*)plotObj);
		}

		private unsafe void FinalizePanel()
		{
			if (plotObj != null)
			{
				if (GetRenderer() != null)
					Module1.RemoveRenderable(GetRenderer(), (Renderable*)plotObj);
				Module1.DeleteScatterPlot(plotObj);
				plotObj = null;
			}
			if (nativeHandle != null)
			{
				Module1.DeleteGcHandle(nativeHandle, 1U);
				nativeHandle = null;
			}
		}

		public unsafe int PointCount
		{
			get { return Module1.GetScatterPointCount(plotObj); }
		}

		public unsafe Point3F ChartRangeStart
		{
			// Axes 0, 1 and 2 are X, Y and Z; the last argument picks the end of the range (true)
			// or its start (false).
			get { return new Point3F(Module1.GetScatterRange(plotObj, 0, false), Module1.GetScatterRange(plotObj, 1, false), Module1.GetScatterRange(plotObj, 2, false)); }
		}

		public unsafe Point3F ChartRangeEnd
		{
			get { return new Point3F(Module1.GetScatterRange(plotObj, 0, true), Module1.GetScatterRange(plotObj, 1, true), Module1.GetScatterRange(plotObj, 2, true)); }
		}

		/// <summary>One array per group for each axis; point i of group g is (x[g][i], y[g][i], z[g][i]).</summary>
		public unsafe void SetDisplayedData(double[][] x, double[][] y, double[][] z)
		{
			Module1.SetScatterData(plotObj, x, y, z);
		}

		public Ellipse3DPlotRegion GetEllipse(int index)
		{
			return ellipses[index];
		}

		public unsafe void AddEllipse(Ellipse3DPlotRegion ellipse)
		{
			ellipses.Add(ellipse);
			RecoloringRegion region = ToRecoloringRegion(ellipse);
			Module1.AddGatingEllipse(plotObj, &region);
		}

		public unsafe void SetEllipse(int index, Ellipse3DPlotRegion ellipse)
		{
			// The list is written first, so an index out of range throws here, before the native
			// plot is touched.
			ellipses[index] = ellipse;
			RecoloringRegion region = ToRecoloringRegion(ellipse);
			Module1.SetGatingEllipse(plotObj, index, &region);
		}

		public unsafe void SetEllipseList(List<Ellipse3DPlotRegion> newEllipses)
		{
			// The list is copied so that later changes to the caller's list do not reach the
			// panel; the native ellipses are then cleared and rebuilt in the same order.
			ellipses = new List<Ellipse3DPlotRegion>(newEllipses);
			Module1.ClearGatingEllipses(plotObj);
			foreach (Ellipse3DPlotRegion ellipse in ellipses)
			{
				RecoloringRegion region = ToRecoloringRegion(ellipse);
				Module1.AddGatingEllipse(plotObj, &region);
			}
		}

		private static RecoloringRegion ToRecoloringRegion(Ellipse3DPlotRegion ellipse)
		{
			RecoloringRegion region = new RecoloringRegion();
			region.x = ellipse.Ellipse.Position.X; region.y = ellipse.Ellipse.Position.Y; region.z = ellipse.Ellipse.Position.Z;
			region.sx = ellipse.Ellipse.Scale.X; region.sy = ellipse.Ellipse.Scale.Y; region.sz = ellipse.Ellipse.Scale.Z;
			// ToArgb packs alpha, red, green and blue into an int, and the cast keeps those bits;
			// for example, opaque red gives -65536, which becomes 0xFFFF0000.
			region.color = (uint)ellipse.Color.ToArgb();
			return region;
		}

		private static Ellipse3DPlotRegion InstanceToEllipse3DPlotRegion(RecoloringRegion region)
		{
			// Undoes ToRecoloringRegion: the uint colour is cast back to the same int bits before
			// Color.FromArgb reads them.
			return new Ellipse3DPlotRegion(new Point3F(region.x, region.y, region.z), new Point3F(region.sx, region.sy, region.sz), Color.FromArgb((int)region.color));
		}
	}
}
