using System.Drawing;
using System.Windows.Forms;
using DravoNia.Utility;
using ValbeVio.MainGUI.Utility;
using Xunit;

namespace ValbeVio.Tests.MainGUI
{
	/// <summary>A drawing's update blocks repaint its controller once the outermost block closes.</summary>
	public class DrawingBaseTests
	{
		private sealed class CountingController : IController
		{
			public int Invalidations;
			public LogMessenger Log { get { return null; } }
			public bool AddDrawing(IDrawing drawing) { return true; }
			public bool RemoveDrawing(IDrawing drawing) { return true; }
			public void Invalidate(RectangleF area) { Invalidations++; }
			public void Invalidate() { Invalidations++; }
			public void Update() { }
			public void Refresh() { }
			public Control FindHost() { return null; }
			public Form FindForm() { return null; }
		}

		/// <summary>
		/// Hiding a drawing and fading another inside an update block that holds a nested block still
		/// repaints when the outer block closes.
		/// </summary>
		[Fact]
		public void ChangeBeforeNestedBlockIsRepaintedWhenOuterBlockEnds()
		{
			foreach (bool hide in new[] { true, false })
			{
				var controller = new CountingController();
				var drawing = new RegionDrawing(RegionType.Rectangle, new[] { new PointF(0, 0), new PointF(4, 0), new PointF(4, 4), new PointF(0, 4) });
				drawing.Controller = controller;

				drawing.BeginUpdate();
				if (hide)
					drawing.Visible = false;
				else
					drawing.Opacity = 0.5f;
				drawing.BeginUpdate();
				drawing.EndUpdate(false);
				Assert.Equal(0, controller.Invalidations);
				drawing.EndUpdate(false);

				Assert.Equal(1, controller.Invalidations);
			}
		}
	}
}
