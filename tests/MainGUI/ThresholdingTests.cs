using System.Drawing;
using Image = DravoNia.Imaging.Image;
using ValbeVio.MainGUI.Examination.Thresholding;
using Xunit;

namespace ValbeVio.Tests.MainGUI
{
	/// <summary>The threshold mask written into a mask image.</summary>
	public class ThresholdingTests
	{
		/// <summary>A 16-bit mask gets "on" (65535) exactly over the ROI, here the right half of an 8 x 2 frame.</summary>
		[Fact]
		public void MaskOf16BitTargetCoversTheRoi()
		{
			MainWindow.Get();
			var src = new Image(null, 8, 2, 1, 1, 8);
			src.SetPixels(0, 0, new byte[] { 200, 200, 200, 200, 200, 200, 200, 200, 200, 200, 200, 200, 200, 200, 200, 200 });
			var dst = new Image(null, 8, 2, 1, 1, 16);
			var thr = new ThresholdParams { ThresholdMode = ThresholdMode.Direct, ThresholdType = ThresholdType.Range, ThresholdScale = ThresholdScale.Absolute, LowerThreshold = 100, UpperThreshold = 255 };

			Assert.True(Thresholding.Render(src, new Thresholding.SimpleOp(0, 0, thr), new Rectangle(4, 0, 4, 2), dst, false));

			byte[] mask = dst.GetPixels(0, 0);
			for (int x = 0; x < 8; x++)
				Assert.Equal(x < 4 ? 0 : 65535, mask[2 * x] | mask[2 * x + 1] << 8);
		}
	}
}
