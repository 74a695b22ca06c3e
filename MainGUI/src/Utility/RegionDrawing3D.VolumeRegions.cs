/*
 * Burns a list of 3-D regions into a row-wise image stack. Each region's three view shapes are
 * shifted into view-local coordinates and wrapped as SVPolygons, with their frames clamped to the
 * stack's width, height and slice count. The stack is then cleared and each region is drawn as a
 * volume from its three polygons. In the finally block, every polygon created is disposed, even if
 * drawing throws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using FENDEVO;

namespace ValbeVio.MainGUI.Utility
{
	public partial class RegionDrawing3D
	{
		#region Public methods
		/// <summary>
		/// Handler that the Selected setter invokes after a selection change.
		/// </summary>
		public override EventHandler HasSelectionChanged {
			get { return hasSelectionChanged; }
			set { hasSelectionChanged=value; }
		}

		internal static void DrawVolumeRegions(IList<RegionDrawing3D> regions, SVRowWiseImageStack imgs, bool labelled)  {
			DrawVolumeRegions(regions, imgs, labelled, -1);
		}

		internal static void DrawVolumeRegions(IList<RegionDrawing3D> regions, SVRowWiseImageStack imgs, bool labelled, int valOverride)  {
			// A null or empty list returns before the image check, so no exception is thrown in
			// that case.
			if (regions==null || regions.Count==0) return;
			if (imgs==null || !imgs.IsAllocated) throw new ArgumentException("Destination image is null or unallocated.");

			SVPolygon[][] polys=new SVPolygon[regions.Count][];

			// Convert to DravoNia polygons
			for (int i=0; i<polys.Length; i++)  {
				SVPolygon sp1=new SVPolygon(regions[i].GetViewAlignedXYShape().Points);

				// Clamps the XY frame to the image plane: X to the width, Y to the height. For
				// example, an X1 of 600 in a 512-wide stack becomes 511.
				sp1.X0 = Math.Max(sp1.X0, 0);
				sp1.Y0 = Math.Max(sp1.Y0, 0);
				sp1.X1 = Math.Min(sp1.X1, imgs.Width-1);
				sp1.Y1 = Math.Min(sp1.Y1, imgs.Height-1);
				sp1.Label = (labelled ? (i+1) : 0);


				SVPolygon sp2=new SVPolygon(regions[i].GetViewAlignedYZShape().Points);

				sp2.X0 = Math.Max(sp2.X0, 0);
				sp2.Y0 = Math.Max(sp2.Y0, 0);
				// In the YZ view the x axis runs through the slices, so X1 is clamped to
				// NumImages-1.
				sp2.X1 = Math.Min(sp2.X1, imgs.NumImages-1);
				sp2.Y1 = Math.Min(sp2.Y1, imgs.Height-1);
				sp2.Label = (labelled ? (i+1) : 0);


				SVPolygon sp3=new SVPolygon(regions[i].GetViewAlignedXZShape().Points);

				sp3.X0 = Math.Max(sp3.X0, 0);
				sp3.Y0 = Math.Max(sp3.Y0, 0);
				sp3.X1 = Math.Min(sp3.X1, imgs.Width-1);
				sp3.Y1 = Math.Min(sp3.Y1, imgs.NumImages-1);
				sp3.Label = (labelled ? (i+1) : 0);


				polys[i]=new SVPolygon[3];
				polys[i][0]=sp1;
				polys[i][1]=sp2;
				polys[i][2]=sp3;
			}


			try {
				// Zero out region
				imgs.Clear(0);

				// Draw polygons into volume
				for (var i=0; i<polys.Length; i++)  {
					RegionDrawing3D rd=regions[i];
					// -1 means no override, so -1 itself can never be used as a fill value.
					int val=1;
					if (valOverride!=-1)
						val=valOverride;

					bool donutCut=false;
					// Only the XY drawing's region type decides the cut flag, and that one value
					// is passed for both flag parameters.
					switch(rd.DrawingXY.RegionType)  {
						case RegionType.Freehand:
						case RegionType.Rectangle:
						case RegionType.Ellipse:
							donutCut=true;
							break;
					}

					SVRowWiseImageProcessor.Default.DrawVolumePolygon(
						polys[i][0],
						polys[i][1],
						polys[i][2],
						imgs, donutCut, donutCut, val
					);
				}
			} finally  {
				for (var i=0; i<polys.Length; i++)
					for (var j=0; j<3; j++)
						polys[i][j].Dispose();
			}
		}
		#endregion
	}
}
