using System.Drawing;
using DravoNia.Imaging;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Utility;
using Xunit;
using Image = DravoNia.Imaging.Image;

namespace ValbeVio.Tests.MainGUI
{
	/// <summary>The volume view's crop, MIP and cutting-plane commands take the selected volume region.</summary>
	public class VolumeRegionTests
	{
		private static RegionDrawing Box(float x0, float y0, float x1, float y1)
		{
			return new RegionDrawing(RegionType.Rectangle, new[] { new PointF(x0, y0), new PointF(x1, y0), new PointF(x1, y1), new PointF(x0, y1) });
		}

		private static string Box3(Rectangle3I r)
		{
			return string.Join(" ", r.X, r.Y, r.Z, r.Width, r.Height, r.Depth);
		}

		[Fact]
		public void SelectedVolumeRegionIsWhereItsViewsAgree()
		{
			var fov = new Field();
			fov.AddChannel(new Image(fov, 10, 8, 6, 1, 8) { Name = "C0", ID = System.Guid.NewGuid() });
			Assert.Equal("0 0 0 10 8 6", Box3(GlobalOperations.getVolumeRegionSelection(fov, 0, -1, 0)));

			// Views as the volume view lays them out: XY at the origin, YZ to its right, XZ below it.
			var region = new RegionDrawing3D { BoundsXY = new Rectangle(0, 0, 10, 8), BoundsYZ = new Rectangle(20, 0, 6, 8), BoundsXZ = new Rectangle(0, 20, 10, 6) };
			region.DrawingXY = Box(2, 1, 7, 5);
			region.DrawingYZ = Box(21, 0, 24, 8); // z 1 to 4, all y
			region.Selected = true;
			ImagingUtility.GetVolumeRegions(fov, 0, -1, 0).Add(region);

			Assert.Equal("2 1 1 5 4 3", Box3(GlobalOperations.getVolumeRegionSelection(fov, 0, -1, 0)));
		}
	}
}
