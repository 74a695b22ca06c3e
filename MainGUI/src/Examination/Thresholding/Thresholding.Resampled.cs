using System;
using System.Drawing;
using System.Drawing.Imaging;
using Image = DravoNia.Imaging.Image;

namespace ValbeVio.MainGUI.Examination.Thresholding
{
	public static partial class Thresholding
	{
		/// <summary>
		/// Paints the thresholded pixels of roi into dstRoi of dst, scaled: each destination pixel
		/// takes the source pixel its centre falls on (rows through RenderResampledRow).
		/// </summary>
		private unsafe static bool RenderResampled(Image src, IThresholdOp op, Rectangle roi, Bitmap dst, Rectangle dstRoi, Color color)
		{
			dstRoi.Intersect(new Rectangle(0, 0, dst.Width, dst.Height));
			if (roi.Width < 1 || roi.Height < 1 || dstRoi.Width < 1 || dstRoi.Height < 1)
				return false;

			int c = color.ToArgb();
			// Source X of each destination column, increasing, as RenderResampledRow expects.
			int[] xs = new int[dstRoi.Width];
			for (int i = 0; i < xs.Length; i++)
				xs[i] = roi.X + (int)((i + 0.5) * roi.Width / dstRoi.Width);

			byte[] rle = src.RowBased ? null : Threshold(src, op, -1);
			if (!src.RowBased && (rle == null || rle.Length < 4))
				return false;

			var locker = dst.LockBits(dstRoi, ImageLockMode.WriteOnly, dst.PixelFormat);
			int dstStride = Math.Abs(locker.Stride) / 4;
			var pDst = (int*)locker.Scan0.ToPointer();
			Image.BatchRwScope batchScope = src.RowBased ? new Image.BatchRwScope(src, false) : null;
			try
			{
				fixed (int* pX = xs)
				for (int j = 0; j < dstRoi.Height; j++)
				{
					int row = roi.Y + (int)((j + 0.5) * roi.Height / dstRoi.Height);
					if (src.RowBased)
					{
						fixed (byte* pRle = Threshold(src, op, row))
							RenderResampledRow(0, pRle, pDst, pX, pX + xs.Length, c);
					}
					else
					{
						fixed (byte* pRle = rle)
							RenderResampledRow(row, pRle, pDst, pX, pX + xs.Length, c);
					}
					pDst += dstStride;
				}
				return true;
			}
			finally
			{
				dst.UnlockBits(locker);
				if (batchScope != null)
					batchScope.Dispose();
			}
		}
	}
}
