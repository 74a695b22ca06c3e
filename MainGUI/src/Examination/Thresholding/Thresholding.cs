/*
 * Turns image planes into binary masks by thresholding them into a compact run-length form, then
 * painting the kept runs into mask images or ARGB bitmaps. Process walks fields and their z/t
 * frames, picks an input image and an output mask, and calls Render for each frame. Render chooses
 * an IThresholdOp, asks Threshold for run-length data (the whole image with row -1, or one row for
 * row-based images) and decodes the runs with the RenderUnscaledRow overloads. Threshold finds
 * lower and upper levels with FindBounds, then either scans pixels directly
 * (Threshold8/Threshold16) or, for non-Direct modes, builds a comparison mask with the FENDEVO
 * row-wise processor and encodes it with Encode. Each run-length buffer starts with a 16-bit width
 * and height and one 32-bit end offset per row, followed by each row as alternating counts of
 * skipped and kept pixels.
 */
namespace ValbeVio.MainGUI.Examination.Thresholding
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using System.Drawing;
	using System.Drawing.Imaging;
	using DravoNia.Utility;
	using DravoNia.Imaging;
	using DravoNia.Modeling;
	using DravoNia.Recipe;
	using ValbeVio.MainGUI.Views;
	using ValbeVio.MainGUI.Views.Imaging;
	using FENDEVO;
	using AlgInterface_m;
	using Image = DravoNia.Imaging.Image;

	public static partial class Thresholding
	{
		/// <summary>
		/// Shared logger that Process uses to report a missing input, output or color frame.
		/// </summary>
		internal static LogMessenger Msg = new LogMessenger("Thresholding");

		/// <summary>
		/// Tag keys under which SetInput and SetOutput attach images to a field's channel/mask
		/// pair. Process reads the input tag first and writes the output tag for each field it does
		/// not skip.
		/// </summary>
		public static string ThresholdingInputTag = @"ThresholdingInput~";
		public static string ThresholdingOutputTag = @"ThresholdingOutput~";

		/// <summary>
		/// Thresholds each frame of each field that falls in applyRange, or in the field's whole
		/// range when applyRange is null. Results go into the mask chosen by maskIndex or by the
		/// recipe's output tags. Work runs under a wait cursor and a cancellable job; AbortThrow is
		/// checked once per field and again every fifth frame.
		/// </summary>
		public static void Process(Field[] fields, int channelIndex, int maskIndex, ThresholdParams recipe, ZTRange applyRange, OffsetInfo singleFrameOffset, IList<Rectangle> rois, IJobController jobController)
		{
			// Only fields and recipe are checked. The message names the first missing argument and
			// reports recipe as "thresholdParams".
			if (fields == null || recipe == null)
				throw new ArgumentNullException(fields == null ? "fields" : "thresholdParams");

			// Both scopes are disposed when the loop ends, returns early or throws, which restores
			// the cursor and ends the job.
			using (MainForm.Instance.StartCursor(Cursors.WaitCursor))
			using (var job = jobController.StartJob("Thresholding..."))
				
				foreach (var field in fields)
				{
					// Starts from the field's own z/t range. Intersecting it with applyRange can
					// leave it empty (e.g. field t 0..9 against applyRange t 20..30), and the
					// field is then skipped before any image work.
					var range = ZTRange.GetRange(field);
					if (applyRange != null)
						range = range.GetIntersection(applyRange);

					if (range.IsEmpty)
						continue;

					job.AbortThrow();

					// Input precedence: an image tagged by SetInput comes first, otherwise the raw
					// channel when channelIndex is non-negative. With a negative channelIndex and
					// no tagged input, input stays null and each frame is built from the combined
					// color view below.
					var input = GetInput(field, channelIndex, maskIndex);
					if (input == null && channelIndex >= 0)
					{
						input = ImagingUtility.GetChannel(field, channelIndex);
						if (input == null)
						{
							Msg.Error("Failed to get thresholding input image.");
							continue;
						}
					}

					// Output defaults to the input indices. The recipe can redirect it by holding
					// int values under "OutputChannelIndex~" and "OutputMaskIndex~"; values of any
					// other type fail the is-int checks and are ignored.
					int outputChannelIndex = channelIndex, outputMaskIndex = maskIndex; 
					if (recipe.Tags["OutputChannelIndex~"] is int)
						outputChannelIndex = (int) recipe.Tags["OutputChannelIndex~"];
					if (recipe.Tags["OutputMaskIndex~"] is int)
						outputMaskIndex = (int) recipe.Tags["OutputMaskIndex~"];

					// GetMask takes outputMaskIndex by ref, so SetOutput records whatever index
					// GetMask leaves behind, which may differ from the one requested.
					var output = ImagingUtility.GetMask(field, outputChannelIndex, ref outputMaskIndex, true);
					if (output == null)
					{
						Msg.Error("Failed to get thresholding output image.");
						continue;
					}

					SetOutput(field, outputChannelIndex, outputMaskIndex, output);

					// In single-frame mode only one plane is thresholded. z collapses to
					// Range.FirstIndex, t collapses to the single point that singleFrameOffset
					// maps from the range's t bounds, and the output is marked IsFixedT.
					var zRange = range.Z;
					var tRange = range.T;
					if (singleFrameOffset != null)
					{
						output.IsFixedT = true;
						zRange = Range.FirstIndex;
						tRange = Range.GetPointRange((int) singleFrameOffset.Map(tRange.Min, tRange.Max));
					}

					using (var nestedJob = jobController.StartNestedJob(range.Count, field.Name))
					{
						// Counts frames so that AbortThrow runs after frames 5, 10, 15 and so on,
						// while Advance reports every frame.
						int processed = 0;

						for (int z = zRange.Min; z <= zRange.Max; z += zRange.Interval)
						{
							for (int t = tRange.Min; t <= tRange.Max; t += tRange.Interval)
							{
								// Color path: the frame is rendered as a bitmap of the combined
								// channels and reduced to one grayscale byte per pixel with the
								// viewer's RGB-to-gray method. It is then thresholded through the
								// byte[] overload, which wraps it in a temporary image sized like
								// output.
								if (channelIndex < 0 && input == null)
								{
									using (var colorImage = ImageVis.ToBitmap(field, z, t, OnMissing.ReturnNull))
									{
										// A missing color frame ends the whole Process call, not
										// just this field, so the remaining fields and frames are
										// not processed.
										if (colorImage == null)
										{
											Msg.Error("Error getting combined color image.");
											return; 
										} 
										byte[] data = ImageUtil.GetGrayscale(colorImage, ImageView.RgbGrayscaleMethod); 
										// With overlay false, the first ROI starts from a zeroed
										// buffer instead of the mask's existing pixels.
										Render(recipe, data, z, t, rois, output, false); 
									} 
								}
								else
								{
									Render(recipe, input, z, t, rois, output, false);
								}

								if (++processed % 5 == 0)
									nestedJob.AbortThrow();

								nestedJob.Advance();
							}
						}
					}
				}
		}

		/// <summary>
		/// Attaches an image that Process will threshold in place of the raw channel for this
		/// channel/mask pair.
		/// </summary>
		public static void SetInput(Field field, int channelIndex, int maskIndex, Image input)
		{
			ImagingUtility.SetChannelMaskTagObject(field, channelIndex, maskIndex, ThresholdingInputTag, input, true);
		}

		/// <summary>
		/// The as-cast yields null when the tag holds nothing or something other than an Image;
		/// that null is what makes Process fall back to the channel.
		/// </summary>
		public static Image GetInput(Field field, int channelIndex, int maskIndex)
		{
			return ImagingUtility.GetChannelMaskTagObject(field, channelIndex, maskIndex, ThresholdingInputTag) as Image;
		}

		/// <summary>
		/// Records which Image received the thresholding result for a channel/mask pair. Process
		/// calls this right after obtaining the output mask.
		/// </summary>
		public static void SetOutput(Field field, int channelIndex, int maskIndex, Image output)
		{
			ImagingUtility.SetChannelMaskTagObject(field, channelIndex, maskIndex, ThresholdingOutputTag, output, true);
		}

		public static Image GetOutput(Field field, int channelIndex, int maskIndex)
		{
			return ImagingUtility.GetChannelMaskTagObject(field, channelIndex, maskIndex, ThresholdingOutputTag) as Image;
		}

		/// <summary>
		/// Carries the frame and threshold settings but keeps no results. GetResult always reports
		/// a miss and SetResult discards its input, so every Threshold call made with a SimpleOp
		/// recomputes from pixels.
		/// </summary>
		public class SimpleOp : IThresholdOp
		{
			public int Z { get; set; }
			public int T { get; set; }
			public IThreshold Params { get; set; }

			public SimpleOp(int z, int t, IThreshold thr)
			{
				Z = z;
				T = t;
				Params = thr;
			}

			public bool GetResult(int row, out byte[] rle) { rle = null; return false; }
			public void SetResult(int row, byte[] rle) { }
		}

		/// <summary>
		/// Describes one frame to threshold plus an optional per-row store of results. Row -1
		/// stands for the whole image's buffer, other rows for one-row buffers. Threshold and
		/// ThresholdAdv consult GetResult before computing and pass each buffer they compute to
		/// SetResult.
		/// </summary>
		public interface IThresholdOp
		{
			int Z { get; }
			int T { get; }
			IThreshold Params { get; }

			bool GetResult(int row, out byte[] rle);
			void SetResult(int row, byte[] rle);
		}

		/// <summary>
		/// Wraps raw pixels in a temporary image shaped like dst, with z+1 and t+1 planes so that
		/// plane (z,t) exists, then thresholds it into dst. Bit depth comes from bytes per pixel: a
		/// 512x512 dst with 524288 bytes gives 8*(524288/262144) = 16 bits. A non-null but empty
		/// rois list returns false before anything is allocated.
		/// </summary>
		public static bool Render(IThreshold thr, byte[] pixels, int z, int t, IList<Rectangle> rois, Image dst, bool overlay)
		{
			if (pixels == null || pixels.Length == 0)
				return false;

			if (rois != null && rois.Count == 0)
				return false;

			Image buffer = null;
			try
			{
				buffer = new Image(null, dst.Width, dst.Height, z+1, t+1, 8 * (pixels.Length / (dst.Width * dst.Height)));
				buffer.SetPixels(z, t, pixels);
				return Render(thr, buffer, z, t, rois, dst, overlay);
			}
			finally
			{
				// The temporary image is deleted even when rendering throws.
				if (buffer != null)
					buffer.Delete();
			}
		}

		public static bool Render(IThreshold threshold, Image src, int z, int t, IList<Rectangle> rois, Image dst, bool overlay)
		{
			// A null rois list means the whole source.
			if (rois == null)
				rois = new Rectangle[] { new Rectangle(Point.Empty, src.Size) };

			IThresholdOp op;
			// A GalleryThresholdOp is used when several ROIs share one frame, or when a row-based
			// source is thresholded in a non-Direct mode. In that mode ThresholdAdv computes all
			// rows for each row request and hands every one to SetResult; a SimpleOp would discard
			// them, so the full computation would repeat for each row.
			if (rois.Count > 1 || (src.RowBased && threshold.ThresholdMode != ThresholdMode.Direct))
				op = new GalleryThresholdOp(new ThrMaskKey(0, -1, z, t, 0, ThrKey.From(threshold)));
			else
				op = new SimpleOp(z, t, threshold);

			bool success = false;
			// Every ROI shares the same op. After the first ROI, overlay is forced on so later
			// ROIs add to what earlier ones drew instead of clearing it. The result is true if any
			// ROI rendered.
			for (int i = 0; i < rois.Count; i++)
				success |= Render(src, op, rois[i], dst, overlay || i > 0);

			return success;
		}

		/// <summary>
		/// Bitmap variant for raw pixels: they become a single-plane w x h image of the given
		/// precision, which is thresholded as a whole with a SimpleOp and painted in color into
		/// dstRoi of dst.
		/// </summary>
		public static bool Render(IThreshold thr, byte[] pixels, int w, int h, int precision, Bitmap dst, Rectangle dstRoi, Color color)
		{
			if (pixels == null || pixels.Length == 0)
				return false;

			Image image = null;
			try
			{
				image = new Image(null, w, h, 1, 1, precision);
				image.SetPixels(0, 0, pixels);
				return Render(image, new SimpleOp(0, 0, thr), Rectangle.FromLTRB(0, 0, w, h), dst, dstRoi, color);
			}
			finally
			{
				if (image != null)
					image.Delete();
			}
		}

		public static bool Render(Image src, IThresholdOp op, Rectangle roi, Bitmap dst, Rectangle dstRoi, Color color)
		{
			// A 1:1 copy happens only when the source and destination rectangles have equal width
			// and height; any difference goes through RenderResampled.
			if (roi.Width == dstRoi.Width && roi.Height == dstRoi.Height)
				return RenderUnscaled(src, op, roi, dst, dstRoi.X, dstRoi.Y, color);
			else
				return RenderResampled(src, op, roi, dst, dstRoi, color);
		}

		/// <summary>
		/// Paints one run-length row into a resampled ARGB row. pX walks a rising list of source x
		/// positions, one per destination pixel, up to pXEnd, and dstX is the source position of
		/// the current destination pixel. Skip runs step past positions that fall inside them, and
		/// kept runs write c at positions inside them. Example: pX = {0,2,4,6} with runs (3 skip, 2
		/// keep) passes positions 0 and 2, then position 4 falls in the kept span [3,5), so
		/// destination pixel 2 gets c.
		/// </summary>
		private unsafe static void RenderResampledRow(int row, byte* pSrc, int* pDst, int* pX, int* pXEnd, int c)
		{
			byte* pEnd = GetRowEnd(pSrc, row);
			pSrc = GetRowStart(pSrc, row);

			int r;					// run length
			int srcX = 0;           // X position for the current run at the source (orig space)
			int dstX = *pX;         // X position for the current run at the destination (dst space)

			while (pSrc < pEnd && pX < pXEnd)
			{
				// A count byte of 255 is followed by a 16-bit extension to add; this matches how
				// EncodeRow and Threshold8/16 write long runs.
				r = *pSrc++;
				if (r == 255)
				{
					r += *(ushort*)pSrc; pSrc += 2;
				}
				srcX += r;
				for (; dstX < srcX; dstX = *pX)
				{
					pDst++; pX++;
					if (pX >= pXEnd)
					{
						// Running out of destination positions sets dstX to int.MaxValue, so the
						// keep loop below writes nothing and the outer loop stops.
						dstX = int.MaxValue;
						break;
					}
				}

				r = *pSrc++;
				if (r == 255)
				{
					r += *(ushort*)pSrc; pSrc += 2;
				}
				srcX += r;
				for (; dstX < srcX; dstX = *pX)
				{
					*pDst++ = c; pX++;
					if (pX >= pXEnd)
						break;
				}
			}
		}

		/// <summary>
		/// Paints the kept pixels of roi into the bitmap at (x,y) as color and leaves skipped
		/// pixels as they were. GetClip may adjust roi and the origin together; when it returns
		/// false, nothing is locked or drawn.
		/// </summary>
		private unsafe static bool RenderUnscaled(Image src, IThresholdOp op, Rectangle roi, Bitmap dst, int x, int y, Color color)
		{
			if (!ImageUtil.GetClip(ref roi, src.Width, src.Height, ref x, ref y, dst.Width, dst.Height))
				return false;

			int c = color.ToArgb();

			var locker = dst.LockBits(new Rectangle(x, y, roi.Width, roi.Height), ImageLockMode.WriteOnly, dst.PixelFormat);
			// Pixels are written as 32-bit ARGB ints, so the stride is converted from bytes to
			// ints. The locked area begins at (x,y), so pDst already points at the first roi
			// pixel.
			int dstStride = Math.Abs(locker.Stride)/4;
		    var pDst = (int*)locker.Scan0.ToPointer();

			Image.BatchRwScope batchScope = null;

			try
			{
				if (!src.RowBased)
				{
					// A non-row-based source is thresholded once as a whole. A buffer shorter than
					// 4 bytes lacks even the width/height header, so nothing is drawn.
					byte[] rle = Threshold(src, op, -1);
					if (rle == null || rle.Length < 4)
						return false;
				
					fixed (byte* pRle = rle)
					for (int row = roi.Y; row < roi.Bottom; row++)
					{
						RenderUnscaledRow(row, pRle, pDst, roi.X, roi.Width, c);
						pDst += dstStride;
					}
				}
				else
				{
					// A row-based source is read row by row inside one batch scope. Each Threshold
					// call returns a one-row buffer, so it is decoded as row 0.
					batchScope = new Image.BatchRwScope(src, false);

					for (int row = roi.Y; row < roi.Bottom; row++)
					{
						fixed (byte* pRle = Threshold(src, op, row))
							RenderUnscaledRow(0, pRle, pDst, roi.X, roi.Width, c);

						pDst += dstStride;
					}
				}

				return true;

			}
			finally
			{
				// UnlockBits runs on every exit after LockBits, including the early false return.
				dst.UnlockBits(locker);
				if (batchScope != null)
					batchScope.Dispose();
			}
		}

		/// <summary>
		/// Decodes run-length row "row" and fills with c the kept pixels that land in columns [rx,
		/// rx+rw); pDst starts at column rx. The first loop consumes runs up to rx, and the second
		/// walks the rest with every fill clamped at pDstEnd. Example: rx=10, rw=8 and runs (8
		/// skip, 4 keep, 3 skip, 10 keep) fill columns 10–11, jump pDst to column 15, and cut the
		/// last kept run to columns 15–17.
		/// </summary>
		private unsafe static void RenderUnscaledRow(int row, byte* pSrc, int* pDst, int rx, int rw, int c)
		{
			byte* pEnd = GetRowEnd(pSrc, row);
			pSrc = GetRowStart(pSrc, row);

			int* pDstEnd = pDst + rw;

			int r;					// run length
			int srcX = 0;			// X position for the current run at the source (orig space)
			while (pSrc < pEnd && srcX < rx)
			{
				r = *pSrc++;
				if (r == 255)
				{
					r += *(ushort*)pSrc; pSrc += 2;
				}

				srcX += r;
				if (srcX > rx)
				{
					pDst += (srcX - rx);
					// rx now tracks the column that pDst stands for, so a kept run that starts
					// after rx is filled from its own start.
					rx = srcX;
				}

				r = *pSrc++;
				if (r == 255)
				{
					r += *(ushort*)pSrc; pSrc += 2;
				}

				srcX += r;
				if (srcX > rx)
				{
					r = srcX - rx;
					int* pDstRowEnd = pDst + r;
					pDstRowEnd = pDstRowEnd <= pDstEnd ? pDstRowEnd : pDstEnd;
					for (; pDst < pDstRowEnd; )
						*pDst++ = c;
				}
			}

			while (pSrc < pEnd && pDst < pDstEnd)
			{
				r = *pSrc++;
				if (r == 255)
				{
					r += *(ushort*)pSrc; pSrc += 2;
				}
				// Skipping can move pDst past pDstEnd; the clamp below then gives an empty fill
				// and the loop ends.
				pDst += r;

				r = *pSrc++;
				if (r == 255)
				{
					r += *(ushort*)pSrc; pSrc += 2;
				}

				int* pDstRowEnd = pDst + r;
				pDstRowEnd = pDstRowEnd <= pDstEnd ? pDstRowEnd : pDstEnd;
				for (; pDst < pDstRowEnd; )
					*pDst++ = c;
			}
		}

		/// <summary>
		/// Writes mask plane (op.Z, op.T) of dst, where kept pixels become 255 in 8-bit masks or
		/// 65535 in 16-bit ones. Without overlay, a whole-image source rewrites the entire plane,
		/// so pixels outside roi turn 0, while a row-based source rewrites only the rows inside
		/// roi. With overlay, existing pixels are read back and only kept pixels change.
		/// </summary>
		public unsafe static bool Render(Image src, IThresholdOp op, Rectangle roi, Image dst, bool overlay)
		{
			var bounds = Rectangle.FromLTRB(0, 0, src.Width, src.Height);
			roi.Intersect(bounds); 
			if (roi.IsEmpty) 
				return false;

			// Bytes per destination pixel: 2 for 16-bit masks, 1 for anything else.
			int dstStride = dst.Precision == 16 ? 2 : 1;
			int dstRowStride = dst.Width*dstStride;

			if (!src.RowBased)
			{
				byte[] rle = Threshold(src, op, -1);
				if (rle == null || rle.Length < 4)
					return false;

				// Overlay starts from the plane's current pixels; otherwise a zeroed buffer means
				// every pixel that is not kept becomes 0.
				byte[] dstPixels = overlay ? dst.GetPixels(op.Z, op.T, true) : new byte[dstRowStride*dst.Height];

				fixed (byte* pRle = rle)
				fixed (byte* pDst = dstPixels)
				{
					// For 16-bit targets this byte offset is cast to a ushort pointer, so roi.X is
					// scaled by the bytes per pixel.
					int i = roi.Y*dstRowStride + roi.X*dstStride;

					if (dstStride == 1)
					{
						for (int row = roi.Y; row < roi.Bottom; row++)
						{
							RenderUnscaledRow(row, pRle, pDst + i, roi.X, roi.Width);
							i += dstRowStride;
						}
					}
					else
					{
						for (int row = roi.Y; row < roi.Bottom; row++)
						{
							RenderUnscaledRow(row, pRle, (ushort*) (pDst + i), roi.X, roi.Width);
							i += dstRowStride;
						}
					}
				}

				// The full buffer is written back, including the parts outside roi.
				dst.SetPixels(op.Z, op.T, dstPixels);
			}
			else
			{
				// Batch scopes on both images wrap the per-row reads of the source and the per-row
				// reads and writes of the mask.
				using (new Image.BatchRwScope(src, false))
				using (new Image.BatchRwScope(dst, false))
				{
					for (int row = roi.Y; row < roi.Bottom; row++)
					{
						// Returns a one-row buffer for this row. Because ThresholdAdv passes every
						// row to SetResult, an op that keeps them can answer later rows from
						// GetResult.
						byte[] rle = Threshold(src, op, row);

						// Without overlay each roi row starts from zeros, so the columns of that
						// row outside roi also become 0.
						byte[] dstBuffer = overlay ? dst.GetPixels(row, op.Z, op.T, true) : new byte[dstRowStride];

						fixed (byte* pRle = rle)
						fixed (byte* pDst = dstBuffer)
						{
							if (dstStride == 1)
							{
								RenderUnscaledRow(0, pRle, pDst + roi.X, roi.X, roi.Width);
							}
							else
							{
								RenderUnscaledRow(0, pRle, ((ushort*)pDst + roi.X), roi.X, roi.Width);
							}
						}

						// write out results
						dst.SetPixels(row, op.Z, op.T, dstBuffer);
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Same decoding as the ARGB overload, but writes 255 into an 8-bit mask.
		/// </summary>
		private unsafe static void RenderUnscaledRow(int row, byte* pSrc, byte* pDst, int rx, int rw)
		{
			byte* pEnd = GetRowEnd(pSrc, row);
			pSrc = GetRowStart(pSrc, row);

			byte* pDstEnd = pDst + rw;

			int r;					// run length
			int srcX = 0;			// X position for the current run at the source (orig space)
			while (pSrc < pEnd && srcX < rx)
			{
				r = *pSrc++;
				if (r == 255)
				{
					r += *(ushort*)pSrc; pSrc += 2;
				}

				srcX += r;
				if (srcX > rx)
				{
					pDst += (srcX - rx);
					rx = srcX;
				}

				r = *pSrc++;
				if (r == 255)
				{
					r += *(ushort*)pSrc; pSrc += 2;
				}

				srcX += r;
				if (srcX > rx)
				{
					r = srcX - rx;
					byte* pDstRowEnd = pDst + r;
					pDstRowEnd = pDstRowEnd <= pDstEnd ? pDstRowEnd : pDstEnd;
					for (; pDst < pDstRowEnd; )
						*pDst++ = 255;
				}
			}

			while (pSrc < pEnd && pDst < pDstEnd)
			{
				r = *pSrc++;
				if (r == 255)
				{
					r += *(ushort*)pSrc; pSrc += 2;
				}
				pDst += r;

				r = *pSrc++;
				if (r == 255)
				{
					r += *(ushort*)pSrc; pSrc += 2;
				}

				byte* pDstRowEnd = pDst + r;
				pDstRowEnd = pDstRowEnd <= pDstEnd ? pDstRowEnd : pDstEnd;
				for (; pDst < pDstRowEnd; )
					*pDst++ = 255;
			}
		}


		/// <summary>
		/// 16-bit counterpart that writes ushort.MaxValue; rowStartX and rowWidth play the roles of
		/// rx and rw.
		/// </summary>
		private unsafe static void RenderUnscaledRow(int row, byte* pSrc, ushort* pDst, int rowStartX, int rowWidth)
		{
			byte* pEnd = GetRowEnd(pSrc, row);
			pSrc = GetRowStart(pSrc, row);

			ushort* pDstEnd = pDst + rowWidth;

			int l;					// run length
			int sourceX = 0;            // X position for the current run at the source (orig space)
			while (pSrc < pEnd && sourceX < rowStartX)
			{
				l = *pSrc++;
				if (l == 255)
				{
					l += *(ushort*)pSrc; pSrc += 2;
				}

				sourceX += l;
				if (sourceX > rowStartX)
				{
					pDst += (sourceX - rowStartX);
					rowStartX = sourceX;
				}

				l = *pSrc++;
				if (l == 255)
				{
					l += *(ushort*)pSrc; pSrc += 2;
				}

				sourceX += l;
				if (sourceX > rowStartX)
				{
					l = sourceX - rowStartX;
					ushort* pDstRowEnd = pDst + l;
					pDstRowEnd = pDstRowEnd <= pDstEnd ? pDstRowEnd : pDstEnd;
					for (; pDst < pDstRowEnd; )
						*pDst++ = ushort.MaxValue;
				}
			}

			while (pSrc < pEnd && pDst < pDstEnd)
			{
				l = *pSrc++;
				if (l == 255)
				{
					l += *(ushort*)pSrc; pSrc += 2;
				}
				pDst += l;

				l = *pSrc++;
				if (l == 255)
				{
					l += *(ushort*)pSrc; pSrc += 2;
				}

				ushort* pDstRowEnd = pDst + l;
				pDstRowEnd = pDstRowEnd <= pDstEnd ? pDstRowEnd : pDstEnd;
				for (; pDst < pDstRowEnd; )
					*pDst++ = ushort.MaxValue;
			}
		}

		/// <summary>
		/// Row data follows the 4-byte header and one 32-bit end offset per row, so row 0 begins at
		/// 4 + height*4 and each later row begins where the previous one ended. Example: height 3
		/// puts row 0 at byte 16, and row 2 at the offset stored at byte 8.
		/// </summary>
		private unsafe static byte* GetRowStart(byte* rle, int row)
		{
			if (row == 0)
			{
				int height = *(ushort*)(rle + 2);
				return rle + (4 + height*4);
			}

			return rle + *(int*)(rle + 4 + row*4 - 4);
		}

		/// <summary>
		/// Reads the absolute end offset stored for the row at byte 4 + row*4; a one-row buffer
		/// stores it at byte 4.
		/// </summary>
		private unsafe static byte* GetRowEnd(byte* rle, int row)
		{
			return rle + *(int*)(rle + (4 + row*4));
		}

		
		/// <summary>
		/// Thresholds every sampled frame of confidenceImage within applyRange into thresholdMask,
		/// using one whole-image SimpleOp per frame. Intervals below 1 are raised to 1 so a zero
		/// interval cannot stall the loops; x steps t and y steps z.
		/// </summary>
		public static void WriteThreshold(Image confidenceImage, ThresholdParams param, ZTRange applyRange, Image thresholdMask)
		{
		    var imageRange = confidenceImage.GetIntersection(applyRange);

			int x = Math.Max(1, applyRange.T.Interval);
			int y = Math.Max(1, applyRange.Z.Interval);

            for (int zIndex = imageRange.Z.Min; zIndex <= imageRange.Z.Max; zIndex += y)
            {
                for (int tIndex = imageRange.T.Min; tIndex <= imageRange.T.Max; tIndex += x)
				{
					writeThreshold(confidenceImage, param, zIndex, tIndex, thresholdMask); 
				}
			}
		}

		/// <summary>
		/// Overlay is false, so each plane of thresholdMask is rebuilt. A false result from Render,
		/// such as for a zero-sized image or missing pixel data, becomes an exception.
		/// </summary>
		private static void writeThreshold(Image confidenceImage, ThresholdParams param, int zIndex, int tIndex, Image thresholdMask)
		{
			SimpleOp op = new SimpleOp(zIndex, tIndex, param);
			if(!Render(confidenceImage, op, new Rectangle(Point.Empty, confidenceImage.Size), thresholdMask, false))
				throw new Exception("Error while thresholding");
		}

		/// <summary>
		/// Returns run-length data for the whole image (row -1) or for one row. A result already
		/// held by op comes first, and non-Direct modes go to ThresholdAdv. Direct mode compares
		/// raw pixels against bounds derived from the image's stored pixel statistics for (z,t).
		/// Missing pixel data yields null, which the whole-image callers treat as failure.
		/// </summary>
		private static byte[] Threshold(Image image, IThresholdOp op, int row)
		{
			byte[] rle;
			if (op.GetResult(row, out rle))
				return rle;

			if (op.Params.ThresholdMode != ThresholdMode.Direct)
				return ThresholdAdv(image, op, row);

			byte[] buffer = row == -1 ? image.GetPixels(op.Z, op.T, false) : image.GetPixels(row, op.Z, op.T, false);
			if (buffer == null)
				return null;

			int L, U;
			var stats = DataManager.Instance.GetPixelStats(image); 
			FindBounds(stats, op.Z, op.T, op.Params, out L, out U); 
			// A single row is encoded as a one-row buffer with its own header, which is why
			// callers decode it as row 0.
			Threshold(buffer, image.Width, row == -1 ? image.Height : 1, L, U, ref rle);

			op.SetResult(row, rle);
			return rle;
		}

		/// <summary>
		/// Builds an 8-bit comparison mask, cCompare, with the FENDEVO row-wise processor and
		/// run-length encodes it. Even for a single-row request, the whole frame is converted and
		/// processed.
		/// </summary>
		private static byte[] ThresholdAdv(Image image, IThresholdOp op, int row)
		{
			byte[] rle;
			if (op.GetResult(row, out rle))
				return rle;

			int w = image.Width, h = image.Height;
			var thr = op.Params;

			using (var cSrc = FENDEVOManagedInterface.ConvertToSVRowWiseImage(image, op.Z, op.T))
			using (var cCompare = new SVRowWiseImage(w, h, 8))
			{
				int L, U;

				if (thr.ThresholdMode == ThresholdMode.Adaptive)
				{
					// Adaptive mode removes a local background: the opening and closing with
					// AdaptiveKernelSize are each halved and summed into (open+close)/2, which is
					// subtracted from the source in place. Halving before adding keeps the sum in
					// range; in 8-bit, 200/2 + 240/2 = 220, whereas 200 + 240 would overflow.
					using (var cOpened = new SVRowWiseImage(w, h, cSrc.Precision))
					using (var cClosed = new SVRowWiseImage(w, h, cSrc.Precision))
					{
						SVRowWiseImageProcessor.Default.Open(cSrc, thr.AdaptiveKernelSize, cOpened);
						SVRowWiseImageProcessor.Default.Divide(cOpened, 2, cOpened);
						SVRowWiseImageProcessor.Default.Close(cSrc, thr.AdaptiveKernelSize, cClosed);
						SVRowWiseImageProcessor.Default.Divide(cClosed, 2, cClosed);
						SVRowWiseImageProcessor.Default.Add(cOpened, cClosed, cOpened);
						SVRowWiseImageProcessor.Default.Subtract(cSrc, cOpened, cSrc);
					} 

					// override the stats with the ones we've just calculated
					var stats = new PixelStats(image);
					// The histogram is taken from the corrected image, so percentile and bimodal
					// bounds in FindBounds describe corrected values rather than the stored
					// statistics.
					var hist = new SVHistogram();
					SVRowWiseImageProcessor.Default.Histogram(cSrc, hist, 0, -1, 0f, 1f);
					stats.Assign(op.Z, op.T, hist.GetCounts(), (int)hist.Minimum, (int)hist.Maximum, false);
					FindBounds(stats, op.Z, op.T, thr, out L, out U);
				}
				else
				{
					var stats = DataManager.Instance.GetPixelStats(image);
					FindBounds(stats, op.Z, op.T, thr, out L, out U);
				}

				// check homotopic
				if (thr.ThresholdMode == ThresholdMode.Homotopic)
				{
					// Homotopic mode: EBmin holds pixels at or above L (the wider set) and EBmax
					// those at or above U. AZOIPartition then combines them with 8-adjacency into
					// cCompare. The inverted form negates the source and compares against 255-U
					// and 255-L, so L=50, U=120 gives EBmin at 135 and EBmax at 205.
					using (var EBmin = new SVRowWiseImage())
					using (var EBmax = new SVRowWiseImage())
					{
						if (thr.HomotopicInverted)
						{
							SVRowWiseImageProcessor.Default.PixelNot(cSrc, cSrc);
							SVRowWiseImageProcessor.Default.GreaterThanOrEquals(cSrc, 255 - U, EBmin);
							SVRowWiseImageProcessor.Default.GreaterThanOrEquals(cSrc, 255 - L, EBmax);
						}
						else
						{
							SVRowWiseImageProcessor.Default.GreaterThanOrEquals(cSrc, L, EBmin);
							SVRowWiseImageProcessor.Default.GreaterThanOrEquals(cSrc, U, EBmax);
						}

						// Filter based on minimum
						if (thr.HomotopicMinimum > 0)
						{
							// CCLabel relabels EBmax in place with HomotopicMinimum passed along;
							// a value of zero or less skips this step.
							using (var connComponentsResult = new SVConnComponentsResult())
							{
								SVRowWiseImageProcessor.Default.CCLabel(8, EBmax, EBmax, connComponentsResult, 8, false, false, -1, thr.HomotopicMinimum,
								  -1, -1f, -1f, false, BoundaryObjectsTreatmentType.LeaveIntact);
							}
						}

						const int adjacency = 8;
						if (!SVCellAlgInterfaceWrapper.AZOIPartition(EBmax, EBmin, adjacency, cCompare))
							throw new FENDEVOException("Unable to perform guided partition.");

						// With a kernel above 1, the pixels of EBmin left out by the partition are
						// dilated, EBmax is taken back out of that grown set, and what remains is
						// removed from EBmin. EBmax pixels are therefore never removed by this
						// step.
						if (thr.HomotopicKernelSize > 1)
						{
							using (var candidates = new SVRowWiseImage())
							{
								SVRowWiseImageProcessor.Default.Subtract(EBmin, cCompare, candidates);
								SVRowWiseImageProcessor.Default.Dilate(candidates, thr.HomotopicKernelSize, cCompare);

								SVRowWiseImageProcessor.Default.Subtract(cCompare, EBmax, candidates);
								SVRowWiseImageProcessor.Default.Subtract(EBmin, candidates, cCompare);
							}
						}
					}
				}
				else if (thr.ThresholdMode == ThresholdMode.Projection)
				{
					// Projection mode thresholds a horizontal or vertical 1D profile of the source
					// using the recipe's raw LowerThreshold and UpperThreshold, as absolute values
					// or normalized ones. Any other type or scale throws ArgumentException.
					SV1DProjection projection = new SV1DProjection();
					switch (thr.ThresholdType)
					{
						case ThresholdType.HorizontalProjection:
							SV1DProjection.computeProjection(cSrc, SV1DProjection.SV1DProjectionType.SV_1D_PROJECTION_TYPE_HORIZONTAL, projection);
							break;
						case ThresholdType.VerticalProjection:
							SV1DProjection.computeProjection(cSrc, SV1DProjection.SV1DProjectionType.SV_1D_PROJECTION_TYPE_VERTICAL, projection);
							break;
						default:
							throw new ArgumentException("Projection thresholding must be of type HorizontalProjection or VerticalProjection");
					}

					switch (thr.ThresholdScale)
					{
						case ThresholdScale.Absolute:
							SVRowWiseImageProcessor.Default.ThresholdProjection(projection, (uint)thr.LowerThreshold, (uint)thr.UpperThreshold, cCompare);
							break;
						case ThresholdScale.NormalizedProjection:
							SVRowWiseImageProcessor.Default.NormalizedThresholdProjection(projection, thr.LowerThreshold, thr.UpperThreshold, cCompare);
							break;
						default:
							throw new ArgumentException("Projection thresholding must have a scale of Absoute or Normalized");
					}
				}
				else
				{
					// The remaining modes, Adaptive included, keep pixels between L and U of the
					// source, which is background-corrected in Adaptive mode.
					SVRowWiseImageProcessor.Default.Between(cSrc, L, U, cCompare);
				}

				// compress
				if (row == -1)
				{
					Encode(cCompare, ref rle);
					op.SetResult(row, rle);
					return rle;
				}
				else
				{
					byte[] result = null;
					for (int i = 0; i < h; i++)
					{
						// Resetting rle forces a new array for each row. Encode reuses any buffer
						// large enough, and each earlier row's array has already been passed to
						// SetResult.
						rle = null;
						Encode(cCompare, i, ref rle);
						op.SetResult(i, rle);

						if (i == row)
							result = rle;
					}

					return result;
				}
			}
		}

		/// <summary>
		/// Derives bounds L and U for frame (z,t) from the recipe and the pixel statistics. An
		/// optional bimodal offset is found first, then the scale turns
		/// LowerThreshold/UpperThreshold into levels and the type may reshape the window. Last come
		/// the offset, the clamping and the limit protection, which apply to every scale except
		/// Percentile; Percentile returns early.
		/// </summary>
		private static void FindBounds(PixelStats stats, int z, int t, IThreshold thr, out int L, out int U)
		{
			L = 0;
			U = 0;

			// max starts as the statistics' MaxLevel and limit as the top of the percentile
			// search; the bimodal branch narrows limit to the frame's own maximum.
			int max = stats.MaxLevel;
			int limit = max;
			SVBimodality type = SVBimodality.SV_BIMODALITY_NONE;
			if (thr.ThresholdType == ThresholdType.BimodalOffset)
				type = SVBimodality.SV_BIMODALITY_GENERAL;
			else if (thr.ThresholdType == ThresholdType.DarkBimodalOffset)
				type = SVBimodality.SV_BIMODALITY_DARK;
			else if (thr.ThresholdType == ThresholdType.BrightBimodalOffset)
				type = SVBimodality.SV_BIMODALITY_BRIGHT;

			int bimodalOffset = 0;
			if (type != SVBimodality.SV_BIMODALITY_NONE)
			{
				uint[] hist = stats.GetHistogram(z, t);
				int min = stats.GetMin(z, t);
			    limit = stats.GetMax(z, t);

				int range = limit - min + 1;

				// Up to 4096 levels go to ComputeBimodalThreshold directly, and wider ranges are
				// merged into bins of range/256 levels. Example: min 0 and max 65535 give 256 bins
				// of 256 levels, and an offset of 100 maps back to 0 + 100*256 = 25600. A range of
				// 5000 gives bins of 19 levels and 264 bins, the last one partial.
				if (range < 4097)
				{
					SVImageProcessor.Default.ComputeBimodalThreshold(type, min, limit, hist, ref bimodalOffset);
				}
				else
				{
					int binCount = range / 256;
					int actualHistSize = (range + binCount - 1) / binCount;

					uint[] bimodalHist = new uint[actualHistSize];
					int x = min;
					for (int i = 0; i < actualHistSize; i++)
					{
						for (int j = 0; j < binCount && x <= limit; j++)
							bimodalHist[i] += hist[x++];
					}

					SVImageProcessor.Default.ComputeBimodalThreshold(type, 0, actualHistSize, bimodalHist, ref bimodalOffset);
					bimodalOffset = min + bimodalOffset * binCount;
				}
			}

			switch (thr.ThresholdScale)
			{
				case ThresholdScale.Absolute:
					L = (int)thr.LowerThreshold;
					U = (int)thr.UpperThreshold;
					break;
				case ThresholdScale.Percentile:
					// For BimodalOffset, a non-negative percentile is taken over the levels from
					// the offset up to limit. A negative one counts down from 100 over the levels
					// below the offset, so -10 asks for the 90th percentile of [0 or 1, offset].
					// pt receives the unused first result.
					if (thr.ThresholdType == ThresholdType.BimodalOffset)
					{
						int pt = 0;

						if (thr.UpperThreshold >= 0)
							stats.FindPercentiles(z, t, bimodalOffset, limit, 0, thr.UpperThreshold, ref pt, ref U);
						else
							stats.FindPercentiles(z, t, thr.ExcludeZero ? 1 : 0, bimodalOffset, 0, 100 + thr.UpperThreshold, ref pt, ref U);

						if (thr.LowerThreshold < 0)
							stats.FindPercentiles(z, t, thr.ExcludeZero ? 1 : 0, bimodalOffset, 0, 100 + thr.LowerThreshold, ref pt, ref L);
						else
							stats.FindPercentiles(z, t, bimodalOffset, limit, 0, thr.LowerThreshold, ref pt, ref L);
					}
					else
						stats.FindPercentiles(z, t, thr.ExcludeZero ? 1 : 0, limit, thr.LowerThreshold, thr.UpperThreshold, ref L, ref U);
					// Percentile bounds are final here: the Upper/Lower adjustment, the bimodal
					// offset, the clamping and the protect limits below are all skipped.
					// ExcludeZero starts the search at level 1.
					return;
				case ThresholdScale.DeviceMax:
					// Fractions of the device maximum, e.g. MaxLevel 4095 with LowerThreshold 0.25
					// gives L = 1023.
					L = (int)((max)*thr.LowerThreshold);
					U = (int)((max)*thr.UpperThreshold);
					break;
				case ThresholdScale.ImageMax:
					// Replaces max with the frame's maximum, which then also becomes the Upper
					// fill value and the clamp limit below.
					max = stats.GetMax(z, t);
					L = (int)((max)*thr.LowerThreshold);
					U = (int)((max)*thr.UpperThreshold);
					break;
				case ThresholdScale.Percentage:
					// Percent of the device maximum, e.g. 4095 at 25 gives 1023.
					L = (int)(max * thr.LowerThreshold / 100);
					U = (int)(max * thr.UpperThreshold / 100);
					break;
			}
			// Upper keeps the levels from the lower bound up; Lower keeps those up to it.
			if (thr.ThresholdType == ThresholdType.Upper)
				U = max;
			else if (thr.ThresholdType == ThresholdType.Lower)
			{
				U = L;
				L = 0;
			}

			// Projection bounds take the offset unclamped; other modes add it and clamp against
			// max when max is non-negative.
			if (thr.ThresholdMode == ThresholdMode.Projection)
			{
				L = L + bimodalOffset;
				U = U + bimodalOffset;
			}
			else if(max >= 0)
			{
				L = MathUtil.Clamp(L + bimodalOffset, max);
				U = MathUtil.Clamp(U + bimodalOffset, max);
			}

			// ProtectLower applies LowerThresholdLimit and UpperThresholdLimit to U; otherwise
			// they apply to L. The value is raised to at least the lower limit and then capped at
			// the upper one, and a negative limit is ignored. Example: L=30 with limits 50 and 200
			// becomes 50.
			if (thr.ProtectLower)
			{
				if (thr.LowerThresholdLimit >= 0)
				{
					int val = (int)Math.Max(U, thr.LowerThresholdLimit);
					if (val != U)
						U = val;
				}

				if (thr.UpperThresholdLimit >= 0)
				{
					int val = (int)Math.Min(U, thr.UpperThresholdLimit);
					if (val != U)
						U = val;
				}
			}
			else
			{
				if (thr.LowerThresholdLimit >= 0)
				{
					int val = (int)Math.Max(L, thr.LowerThresholdLimit);
					if (val != L)
						L = val;
				}

				if (thr.UpperThresholdLimit >= 0)
				{
					int val = (int)Math.Min(L, thr.UpperThresholdLimit);
					if (val != L)
						L = val;
				}
			}
		}

		/// <summary>
		/// Encodes nonzero pixels as kept runs. Bytes per pixel come from data.Length/(w*h); 1 or 2
		/// bytes per pixel are encoded, and any other size writes only width and height. Null or
		/// empty data gives the blank encoding.
		/// </summary>
		public unsafe static void Encode(byte[] data, int w, int h, ref byte[] cmp)
		{
			if (data == null || data.Length == 0)
			{
				Encode(w, h, ref cmp);
				return;
			}

			fixed (byte* pData = data)
			{
				Encode(pData, w, h, data.Length / (w * h), ref cmp);
			}
		}

		/// <summary>
		/// The initial size covers the header, two bytes per row and a small margin. EncodeRow
		/// grows cmp as needed and returns the next write position, which is stored as the row's
		/// end offset.
		/// </summary>
		private unsafe static void Encode(byte* pData, int w, int h, int bpp, ref byte[] cmp)
		{
			// make a buffer for the header
			int i = 4 + h * 4; // start after header

			int n = i + h * 2 + 5;
			if (cmp == null || cmp.Length < n)
				cmp = new byte[n];

			// write header
			ByteUtil.Write16(cmp, 0, w);
			ByteUtil.Write16(cmp, 2, h);

			// encode each row
			if (bpp == 1)
			{
				for (int row = 0; row < h; row++)
				{
					i = EncodeRow(pData, pData + w, ref cmp, i); // process row
					ByteUtil.Write32(cmp, 4 + row * 4, i); // write end of row
					pData += w;
				}
			}
			else if (bpp == 2)
			{
				ushort* pDataW = (ushort*)pData;

				for (int row = 0; row < h; row++)
				{
					i = EncodeRow(pDataW, pDataW + w, ref cmp, i); // process row
					ByteUtil.Write32(cmp, 4 + row * 4, i); // write end of row
					pDataW += w;
				}
			}
		}

		/// <summary>
		/// This method takes w and h and creates a blank single run for the image i.e. w x 0.
		/// </summary>
		public static void Encode(int w, int h, ref byte[] cmp)
		{
			// make a buffer for the header
			int i = 4 + h * 4; // start after header (width + height == 4), one line == 4 bytes

			int n = i + h * 2 + 5;
			if (cmp == null || cmp.Length < n)
				cmp = new byte[n];

			// write header
			ByteUtil.Write16(cmp, 0, w);
			ByteUtil.Write16(cmp, 2, h);

			// encode each row
			for (int row = 0; row < h; row++)
			{
				// Each row holds one empty pair (0 skipped, 0 kept), so with h=2 the rows end at
				// bytes 14 and 16.
				cmp[i++] = 0; cmp[i++] = 0;
				ByteUtil.Write32(cmp, 4 + row * 4, i); // write end of row	(width + height + x * 4 (32 bits per x coordinate value) )		
			}
		}

		/// <summary>
		/// This method takes a Row-based image and Encodes it into the RLE format.
		/// </summary>
		public unsafe static void Encode(Image src, int z, int t, ref byte[] cmp)
		{
			// Whole-image sources go through the byte[] overload, and row-based ones are read one
			// row at a time inside a batch scope. Precisions other than 8 or 16 leave only width
			// and height written.
			if (!src.RowBased)
			{
				Encode(src.GetPixels(z, t, false), src.Width, src.Height, ref cmp);
				return;
			}

			int w = src.Width, h = src.Height;

			// make a buffer for the header
			int i = 4 + h * 4; // start after header

			int n = i + h * 2 + 5;
			if (cmp == null || cmp.Length < n)
				cmp = new byte[n];

			// write header
			ByteUtil.Write16(cmp, 0, w);
			ByteUtil.Write16(cmp, 2, h);

			// bulk read
			using (new Image.BatchRwScope(src, false))
			{
				if (src.Precision == 8)
				{
					for (int row = 0; row < h; row++)
					{
						fixed (byte* p = src.GetPixels(row, z, t, true))
							i = EncodeRow(p, p + w, ref cmp, i); // process row
						ByteUtil.Write32(cmp, 4 + row * 4, i); // write end of row			
					}
				}
				else if (src.Precision == 16)
				{
					for (int row = 0; row < h; row++)
					{
						fixed (byte* p = src.GetPixels(row, z, t, true))
						{
							ushort* pW = (ushort*)p;
							i = EncodeRow(pW, pW + w, ref cmp, i); // process row
						}
						ByteUtil.Write32(cmp, 4 + row * 4, i); // write end of row			
					}
				}
			}
		}

		/// <summary>
		/// Reads each row through its data pointer, so the nonzero pixels of a comparison mask
		/// become kept runs.
		/// </summary>
		public unsafe static void Encode(SVRowWiseImage src, ref byte[] cmp)
		{
			int w = src.Width, h = src.Height;

			// make a buffer for the header
			int i = 4 + h * 4; // start after header

			int n = i + h * 2 + 5;
			if (cmp == null || cmp.Length < n)
				cmp = new byte[n];

			// write header
			ByteUtil.Write16(cmp, 0, w);
			ByteUtil.Write16(cmp, 2, h);

			if (src.Precision == 8)
			{
				for (int row = 0; row < h; row++)
				{
					var p = (byte*)src.GetDataPtr(row).ToPointer();
					i = EncodeRow(p, p + w, ref cmp, i); // process row
					ByteUtil.Write32(cmp, 4 + row * 4, i); // write end of row			
				}
			}
			else if (src.Precision == 16)
			{
				for (int row = 0; row < h; row++)
				{
					var p = (ushort*)src.GetDataPtr(row).ToPointer();
					i = EncodeRow(p, p + w, ref cmp, i); // process row
					ByteUtil.Write32(cmp, 4 + row * 4, i); // write end of row			
				}
			}
		}

		/// <summary>
		/// Encodes one row as a buffer of height 1, taking bytes per pixel from the precision (8
		/// bits give 1).
		/// </summary>
		public unsafe static void Encode(SVRowWiseImage src, int row, ref byte[] cmp)
		{
			Encode((byte*)src.GetDataPtr(row).ToPointer(), src.Width, 1, src.Precision / 8, ref cmp);
		}

		/// <summary>
		/// Appends alternating counts of zero and nonzero pixels for one row, starting with a zero
		/// run that may be empty. A count below 255 takes one byte; 255 means 255 plus a following
		/// low-then-high 16-bit extension, written even when it is 0. Example: 0,0,0,5,5,0 gives
		/// 3,2,1,0, and a row beginning with 300 zeros starts 255,45,0.
		/// </summary>
		private unsafe static int EncodeRow(byte* pData, byte* pEnd, ref byte[] cmp, int i)
		{
			for (; pData < pEnd; )
			{
				// Seven free bytes cover the six that one pair can take at most; the buffer grows
				// by half, with a floor of 1000 bytes.
				if (i + 7 >= cmp.Length) // 1 z, 1 count lo, 1 count hi, 1s keep, 1s count lo, 1s count hi, 1s erase
					Array.Resize(ref cmp, Math.Max(1000, cmp.Length * 3 / 2));

				byte* pStart;
				long n;

				pStart = pData;
				for (byte* pEnd2 = pData + byte.MaxValue; (pData < pEnd2) && (pData < pEnd); ++pData)
				{
					if (*pData != 0) break;
				}
				n = pData - pStart;

				cmp[i++] = (byte)n;
				if (n == byte.MaxValue)
				{
					pStart = pData;
					// Runs longer than 255 + 65535 stop here; the opposite run then counts 0 and
					// the next pair continues the long run.
					for (byte* pEnd2 = pData + ushort.MaxValue; (pData < pEnd2) && (pData < pEnd); ++pData)
					{
						if (*pData != 0) break;
					}
					n = pData - pStart;

					cmp[i++] = (byte)(n & byte.MaxValue);
					cmp[i++] = (byte)(n >> 8 & byte.MaxValue);
				}

				pStart = pData;
				for (byte* pEnd2 = pData + byte.MaxValue; (pData < pEnd2) && (pData < pEnd); ++pData)
				{
					if (*pData == 0) break;
				}
				n = pData - pStart;

				cmp[i++] = (byte)n;
				if (n == byte.MaxValue)
				{
					pStart = pData;
					for (byte* pEnd2 = pData + ushort.MaxValue; (pData < pEnd2) && (pData < pEnd); ++pData)
					{
						if (*pData == 0) break;
					}
					n = pData - pStart;

					cmp[i++] = (byte)(n & byte.MaxValue);
					cmp[i++] = (byte)(n >> 8 & byte.MaxValue);
				}
			}
			return i;
		}


		/// <summary>
		/// Same layout for 16-bit pixels; counts are in pixels, not bytes.
		/// </summary>
		private unsafe static int EncodeRow(ushort* pData, ushort* pEnd, ref byte[] cmp, int i)
		{
			for (; pData < pEnd; )
			{
				if (i + 7 >= cmp.Length) // 1 z, 1 count lo, 1 count hi, 1s keep, 1s count lo, 1s count hi, 1s erase
					Array.Resize(ref cmp, Math.Max(1000, cmp.Length * 3 / 2));

				ushort* pStart;
				long n;

				pStart = pData;
				for (ushort* pEnd2 = pData + byte.MaxValue; (pData < pEnd2) && (pData < pEnd); ++pData)
				{
					if (*pData != 0) break;
				}
				n = pData - pStart;

				cmp[i++] = (byte)n;
				if (n == byte.MaxValue)
				{
					pStart = pData;
					for (ushort* pEnd2 = pData + ushort.MaxValue; (pData < pEnd2) && (pData < pEnd); ++pData)
					{
						if (*pData != 0) break;
					}
					n = pData - pStart;

					cmp[i++] = (byte)(n & byte.MaxValue);
					cmp[i++] = (byte)(n >> 8 & byte.MaxValue);
				}

				pStart = pData;
				for (ushort* pEnd2 = pData + byte.MaxValue; (pData < pEnd2) && (pData < pEnd); ++pData)
				{
					if (*pData == 0) break;
				}
				n = pData - pStart;

				cmp[i++] = (byte)n;
				if (n == byte.MaxValue)
				{
					pStart = pData;
					for (ushort* pEnd2 = pData + ushort.MaxValue; (pData < pEnd2) && (pData < pEnd); ++pData)
					{
						if (*pData == 0) break;
					}
					n = pData - pStart;

					cmp[i++] = (byte)(n & byte.MaxValue);
					cmp[i++] = (byte)(n >> 8 & byte.MaxValue);
				}
			}
			return i;
		}

		/// <summary>
		/// Like Encode, except that a pixel is kept when its value lies within [L, U] inclusive
		/// rather than when it is nonzero. The element size follows from the length: w*h bytes
		/// means 8-bit and w*h*2 means 16-bit, and the bounds are cast to that size. Null or empty
		/// data gives one empty pair per row.
		/// </summary>
		public unsafe static void Threshold(byte[] data, int w, int h, int L, int U, ref byte[] cmp)
		{
			// make a buffer for the header
			int i = 4 + h * 4; // start after header

			int n = i + h * 2 + 5;

			if (cmp == null || cmp.Length < n)
				cmp = new byte[n];

			// write header
			ByteUtil.Write16(cmp, 0, w);
			ByteUtil.Write16(cmp, 2, h);

			if (data == null || data.Length == 0)
			{
				for (int row = 0; row < h; row++)
				{
					cmp[i++] = 0; cmp[i++] = 0;
					ByteUtil.Write32(cmp, 4 + row * 4, i); // write end of row			
				}
				return;
			}

			fixed (byte* pData = data)
			{

				// encode each row
				if (data.Length == w * h)
				{
					Threshold8(pData, w, h, (byte)L, (byte)U, ref cmp, i);
				}
				else if (data.Length == w * h * 2)
				{
					Threshold16((ushort*)pData, w, h, (ushort)L, (ushort)U, ref cmp, i);
				}
			}
		}

		/// <summary>
		/// Example: L=10, U=20 and pixels 5,12,30 give the runs 1,1,1,0 (skip 5, keep 12, skip 30,
		/// empty keep). After each row, its end offset goes into the row table.
		/// </summary>
		private unsafe static void Threshold8(byte* pData, int w, int h, byte L, byte U, ref byte[] cmp, int i)
		{
			for (int row = 0; row < h; row++)
			{
				byte* pRowEnd = pData + w;
				for (; pData < pRowEnd; )
				{
					if (i + 7 >= cmp.Length) // 1 z, 1 count lo, 1 count hi, 1s keep, 1s count lo, 1s count hi, 1s erase
						Array.Resize(ref cmp, Math.Max(1000, cmp.Length * 3 / 2));

					byte* pStart;
					long n;

					pStart = pData;
					for (byte* pEnd2 = pData + byte.MaxValue; (pData < pEnd2) && (pData < pRowEnd); ++pData)
					{
						if (*pData >= L && *pData <= U) break;
					}
					n = pData - pStart;

					cmp[i++] = (byte)n;
					if (n == byte.MaxValue)
					{
						pStart = pData;
						for (byte* pEnd2 = pData + ushort.MaxValue; (pData < pEnd2) && (pData < pRowEnd); ++pData)
						{
							if (*pData >= L && *pData <= U) break;
						}
						n = pData - pStart;

						cmp[i++] = (byte)(n & byte.MaxValue);
						cmp[i++] = (byte)(n >> 8 & byte.MaxValue);
					}

					pStart = pData;
					for (byte* pEnd2 = pData + byte.MaxValue; (pData < pEnd2) && (pData < pRowEnd); ++pData)
					{
						if (*pData < L || *pData > U) break;
					}
					n = pData - pStart;

					cmp[i++] = (byte)n;
					if (n == byte.MaxValue)
					{
						pStart = pData;
						for (byte* pEnd2 = pData + ushort.MaxValue; (pData < pEnd2) && (pData < pRowEnd); ++pData)
						{
							if (*pData < L || *pData > U) break;
						}
						n = pData - pStart;

						cmp[i++] = (byte)(n & byte.MaxValue);
						cmp[i++] = (byte)(n >> 8 & byte.MaxValue);
					}
				}

				ByteUtil.Write32(cmp, 4 + row * 4, i); // write end of row	
			}
		}

		/// <summary>
		/// 16-bit twin of Threshold8 with the same run layout and inclusive bounds.
		/// </summary>
		private unsafe static void Threshold16(ushort* pData, int w, int h, ushort L, ushort U, ref byte[] cmp, int i)
		{
			for (int row = 0; row < h; row++)
			{
				ushort* pRowEnd = pData + w;

				for (; pData < pRowEnd; )
				{
					if (i + 7 >= cmp.Length) // 1 z, 1 count lo, 1 count hi, 1s keep, 1s count lo, 1s count hi, 1s erase
						Array.Resize(ref cmp, Math.Max(1000, cmp.Length * 3 / 2));

					ushort* pStart;
					long n;

					pStart = pData;
					for (ushort* pEnd2 = pData + byte.MaxValue; (pData < pEnd2) && (pData < pRowEnd); ++pData)
					{
						if (*pData >= L && *pData <= U) break;
					}
					n = pData - pStart;

					cmp[i++] = (byte)n;
					if (n == byte.MaxValue)
					{
						pStart = pData;
						for (ushort* pEnd2 = pData + ushort.MaxValue; (pData < pEnd2) && (pData < pRowEnd); ++pData)
						{
							if (*pData >= L && *pData <= U) break;
						}
						n = pData - pStart;

						cmp[i++] = (byte)(n & byte.MaxValue);
						cmp[i++] = (byte)(n >> 8 & byte.MaxValue);
					}

					pStart = pData;
					for (ushort* pEnd2 = pData + byte.MaxValue; (pData < pEnd2) && (pData < pRowEnd); ++pData)
					{
						if (*pData < L || *pData > U) break;
					}
					n = pData - pStart;

					cmp[i++] = (byte)n;
					if (n == byte.MaxValue)
					{
						pStart = pData;
						for (ushort* pEnd2 = pData + ushort.MaxValue; (pData < pEnd2) && (pData < pRowEnd); ++pData)
						{
							if (*pData < L || *pData > U) break;
						}
						n = pData - pStart;

						cmp[i++] = (byte)(n & byte.MaxValue);
						cmp[i++] = (byte)(n >> 8 & byte.MaxValue);
					}
				}

				ByteUtil.Write32(cmp, 4 + row * 4, i); // write end of row	
			}
		}
	}
}
