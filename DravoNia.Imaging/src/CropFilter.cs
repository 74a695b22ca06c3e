using System;
using System.Collections.Generic;
using System.Drawing;
using DravoNia.Utility;

namespace DravoNia.Imaging
{
	/// <summary>
	/// Crops a fixed rectangle out of each frame of its source binding, producing frames of
	/// Roi.Width by Roi.Height one-byte elements.
	/// </summary>
	internal class CropFilter : IFrameBindingFilter
	{
		internal FrameBinding Source;
		internal Rectangle Roi;

		internal CropFilter(FrameBinding source, Rectangle roi)
		{
			Source = source;
			Roi = roi;
		}

		public StoreInfo DependencyStore
		{
			get { return Source.File; }
			set { throw new InvalidOperationException(); }
		}

		public FrameBinding DependencyFrame
		{
			get { return Source; }
			set { Source = value; }
		}

		public bool IsFast
		{
			get { return Source.IsFast; }
		}

		public void Connect(FrameBinding sink)
		{
			Source.AddSink(sink);
		}

		public void Disconnect(FrameBinding sink)
		{
			Source.RemoveSink(sink);
		}

		public byte[] ReadFrame()
		{
			byte[] result;
			if (TryBypass(out result))
				return result;

			// Slow path: copies the crop row by row out of the shared frame buffer of the source.
			var cache = Source.Site.Info.Manager.Buffer;
			using (var buf = cache.GetBuffer(Source))
			{
				int n = 0;
				// One byte per pixel is assumed here; for a 10x4 region the result holds 40 bytes.
				result = new byte[Roi.Width * Roi.Height];
				foreach (var data in buf.ReadMinRows(Roi.Y, Roi.Bottom))
				{
					if (data == null)
						break;

					// Rows too short to contain the crop are counted but left as zeros, so they
					// still advance the output row.
					if (data.Length < Roi.X + Roi.Width)
					{
						++n;
						continue;
					}

					// Guards against the source yielding more rows than the crop height.
					if ((n + 1) * Roi.Width > result.Length)
						break;

					Buffer.BlockCopy(data, Roi.X, result, n++ * Roi.Width, Roi.Width);
				}

				// A partial read, with fewer than Roi.Height rows, returns null rather than a
				// frame with missing rows.
				return n < Roi.Height ? null : result;
			}
		}

		/// <summary>
		/// Start and end are relative to the crop; they are shifted by Roi.Y into source row
		/// numbers.
		/// </summary>
		public IEnumerable<byte[]> ReadRows(int start, int end)
		{
			var cache = Source.Site.Info.Manager.Buffer;
			using (var srcBuf = cache.GetBuffer(Source))
				foreach (var srcData in srcBuf.ReadMinRows(Roi.Y + start, Roi.Y + end))
				{
					if (srcData == null)
					{
						// Null source rows are passed through as null so callers can tell a
						// missing row from an empty one.
						yield return null;
						continue;
					}

					byte[] dstData = new byte[Roi.Width];
					// Rows too short to contain the crop are left as zeros, as in ReadFrame.
					if (srcData.Length >= Roi.X + Roi.Width)
						Buffer.BlockCopy(srcData, Roi.X, dstData, 0, dstData.Length);
					yield return dstData;
				}
		}
		
		//This method checks to see if the specified frame can be derived from an underlying
		//ImportFilter and ImageReaderFrameStore by using the
		//Crop method on the original readers with more efficient image region decoding.
		private bool TryBypass(out byte[] data)
		{
			data = null;

			// Nested crops are collapsed by adding each parent's offset, so a crop at (5,5) inside
			// a crop at (10,10) reads from (15,15) of the import.
			var roi = Roi;
			FrameBinding seg = Source;
			while (seg != null)
			{
				var crop = seg.Filter as CropFilter;
				var import = seg.Filter as ImportFilter;
				IFrameStore store;

				if (crop != null)
				{
					roi.Offset(crop.Roi.Location);
					seg = crop.Source;
				}
				else if (import != null && import.File.TryGetStore(out store))
				{
					try
					{
						int id, fr;
						var irfs = store as ImageReaderFrameStore;
						if (irfs != null && irfs.ReaderDecode(import.Address, out id, out fr))
						{
							//Get the byte data from the reader with the adjusted ROI and plane address
							var r = irfs.Reader;
							// The region is widened from pixels to bytes using the layer precision
							// rounded up to whole bytes, so 12-bit data counts as 2 bytes per
							// pixel.
							roi = ImageUtil.FromBytes(roi, MathUtil.DivUp(r.Info.GetPrecision(irfs.ReaderLayer), 8));
							data = r.Crop(roi, id, fr, irfs.ReaderLayer);
							return true;
						}
					}
					catch { }
					return false;
				}
				else
					return false;
			}

			return false;
		}
	}
}
