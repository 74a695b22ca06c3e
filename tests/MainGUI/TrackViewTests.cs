/*
 * Builds a field with one head feature set to lineage-only display. It then checks that a hidden
 * TrackView of that feature gives a region whose IsEmpty is true against a Graphics over a 4x4
 * bitmap.
 */
using System.Drawing;
using DravoNia.Imaging;
using ValbeVio.MainGUI.Views.Imaging;
using Xunit;

namespace ValbeVio.Tests.MainGUI
{
	/// <summary>A track drawn over the image.</summary>
	public class TrackViewTests
	{
		[Fact]
		public void HiddenTrackCoversNoRegion()
		{
			MainWindow.Get();
			var field = new Field();
			var head = new Feature { Field = field, XY = new Point(1, 1) };
			field.Objects.Add(head);
			head.Tags[TrackView.TrajectoryDisplayModeTag] = (int)TrackView.TrajectoryOverlayMode_e.Lineage; // lineage only, no track line
			using (var view = new TrackView(head) { Hidden = true })
			using (var g = Graphics.FromImage(new Bitmap(4, 4)))
				Assert.True(view.GetRegion(0, 0, 1f).IsEmpty(g));
		}
	}
}
