using System.Drawing;
using System.Drawing.Imaging;
using DravoNia.Imaging;
using ValbeVio.MainGUI.Examination.Magnifier;
using ValbeVio.MainGUI.Views.Imaging;
using Xunit;

namespace ValbeVio.Tests.MainGUI
{
	/// <summary>Rendering of image planes into display bitmaps.</summary>
	public class ImageVisTests
	{
		/// <summary>
		/// A 2×2 plane enlarged into a 4×4 bitmap and shrunk into a 1×1 bitmap: every destination pixel is written
		/// (the bitmap's own size is what the rendering fills).
		/// </summary>
		[Fact]
		public void ResampledFrameFillsTheWholeBitmap()
		{
			byte[][][] pixels = { new[] { new byte[] { 10, 20, 30, 40 } } };
			var roi = new Rectangle(0, 0, 2, 2);
			using (var dst = new Bitmap(4, 4, PixelFormat.Format32bppArgb))
			{
				Assert.True(ImageVis.RenderResampledFrameExtended(pixels, 2, 2, 0, 0, 0, 0, Axis.X, Axis.Y, roi, null, dst));
				Assert.Equal(Color.FromArgb(255, 10, 10, 10), dst.GetPixel(0, 0));
				Assert.Equal(Color.FromArgb(255, 40, 40, 40), dst.GetPixel(3, 3));
			}
			using (var dst = new Bitmap(1, 1, PixelFormat.Format32bppArgb))
			{
				Assert.True(ImageVis.RenderResampledFrameExtended(pixels, 2, 2, 0, 0, 0, 0, Axis.X, Axis.Y, roi, null, dst));
				Assert.Equal(Color.FromArgb(255, 10, 10, 10), dst.GetPixel(0, 0));
			}
		}

		/// <summary>A 4×2 plane shrunk into a 2×2 bitmap takes every other column.</summary>
		[Fact]
		public void WideFrameIntoSquareBitmapTakesItsOwnColumns()
		{
			byte[][][] pixels = { new[] { new byte[] { 10, 20, 30, 40, 50, 60, 70, 80 } } };
			using (var dst = new Bitmap(2, 2, PixelFormat.Format32bppArgb))
			{
				Assert.True(ImageVis.RenderResampledFrameExtended(pixels, 4, 2, 0, 0, 0, 0, Axis.X, Axis.Y, new Rectangle(0, 0, 4, 2), null, dst));
				Assert.Equal(Color.FromArgb(255, 30, 30, 30), dst.GetPixel(1, 0));
				Assert.Equal(Color.FromArgb(255, 70, 70, 70), dst.GetPixel(1, 1));
			}
		}

		/// <summary>A 16-bit plane (little-endian, as stored) through a LUT: 0x0102 looks up entry 0x0102.</summary>
		[Fact]
		public void SixteenBitFrameThroughLutTakesTheStoredValue()
		{
			byte[][][] pixels = { new[] { new byte[] { 0x02, 0x01 } } };
			var lut = new byte[65536];
			lut[0x0102] = 200;
			using (var dst = new Bitmap(1, 1, PixelFormat.Format32bppArgb))
			{
				Assert.True(ImageVis.RenderResampledFrameExtended(pixels, 1, 1, 0, 0, 0, 0, Axis.X, Axis.Y, new Rectangle(0, 0, 1, 1), lut, dst));
				Assert.Equal(Color.FromArgb(255, 200, 200, 200), dst.GetPixel(0, 0));
			}
		}

		/// <summary>A field shown red, turned to grey by intensity (the mean of R, G and B) for tracking.</summary>
		[Fact]
		public void CombinedGrayscaleTakesTheAskedMethod()
		{
			var field = new Field { Name = "fov", BasePrecision = 8, ID = System.Guid.NewGuid() };
			for (int c = 0; c < 3; c++)
			{
				var chan = new DravoNia.Imaging.Image(field, 1, 1, 1, 1, 8) { ID = System.Guid.NewGuid() };
				chan.SetPixels(0, 0, new byte[] { (byte)(c == 0 ? 90 : 0) });
				field.AddChannel(chan);
			}
			DravoNia.Imaging.Image gray = ImageVis.GetCombinedGrayscaleImage(field, DravoNia.Utility.GrayscaleMethod.Intensity);
			Assert.Equal(30, gray.GetPixels(0, 0, true)[0]);
		}

		/// <summary>A view shown at the given scale that hands the magnifier a new 4×4 image each time.</summary>
		private class Magnifiable : IMagnifiable
		{
			public float ScaleFactor { get; set; }
			public Bitmap Last;
			public bool PointInMagnifyRegion(Point screenPoint) { return true; }
			public Bitmap GetMagnifyImage(Rectangle screenRect, ref Rectangle actual) { actual = screenRect; return Last = new Bitmap(4, 4); }
			public Bitmap GetMagnifyImageUnscaled(Point screenPoint, Size imageSize, ref Rectangle actual) { return Last = new Bitmap(4, 4); }
		}

		/// <summary>The magnifier draws the view's image at the view's scale and below a third of it.</summary>
		[Fact]
		public void MagnifierDrawsTheViewsImageAtAnyScale()
		{
			using (var panel = new MagnifierPanel { Size = new Size(200, 200) })
			{
				panel.MagnifyAtCursor(new Magnifiable { ScaleFactor = 1 });
				panel.MagnifyAtCursor(new Magnifiable { ScaleFactor = 0.1f });
			}
		}

		/// <summary>The image a view hands the magnifier below a third of its scale is released once drawn, as at any other scale.</summary>
		[Fact]
		public void MagnifierReleasesTheUnscaledImage()
		{
			var view = new Magnifiable { ScaleFactor = 0.1f };
			using (var panel = new MagnifierPanel { Size = new Size(200, 200) })
				panel.MagnifyAtCursor(view);
			Assert.Throws<System.ArgumentException>(() => view.Last.Width);
		}
	}
}
