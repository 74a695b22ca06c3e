/*
 * Tests for the imaging model: pixel statistics and percentiles, a field's channels and masks, the
 * DataManager's per-sample series and stats, culture-independent resolution strings, time-unit
 * conversion, frame-set undo, alias cloning, protected-image reads and feature intersections. Most
 * tests build small 8-bit images with the Plane helper, write known bytes into them and assert on
 * values traced by hand. The culture test puts the thread's culture back in a finally block so
 * later code on that thread keeps its own culture. The undo test sets SaveLimit on a
 * FrameManagerConfigScope's active configuration inside a using block.
 */
using System;
using System.Linq;
using DravoNia.Imaging;
using Xunit;

namespace ValbeVio.Tests.Imaging
{
	/// <summary>The field of view, its images and masks, pixel statistics and the measurement store.</summary>
	public class ModelTests
	{
		/// <summary>
		/// Builds a w by h image with one Z plane, one time point and 8-bit precision for the given
		/// field (null for none), and fills plane Z 0, T 0 from pixels, which should hold w*h
		/// bytes.
		/// </summary>
		static Image Plane(Field field, byte[] pixels, int w, int h)
		{
			var img = new Image(field, w, h, 1, 1, 8);
			img.SetPixels(0, 0, pixels);
			return img;
		}

		[Fact]
		public void PixelStatsOfKnownImage()
		{
			// Eight pixels: min 0, max 200, bin 2 counts the three 2s, and all bins sum to 8.
			var img = Plane(null, new byte[] { 0, 1, 1, 2, 2, 2, 200, 3 }, 4, 2);
			var stats = new PixelStats(img);
			Assert.Equal(0, stats.GetMin());
			Assert.Equal(200, stats.GetMax());
			var hist = stats.GetHistogram();
			Assert.Equal(3UL, hist[2]);
			Assert.Equal(8UL, (ulong)hist.Sum(v => (long)v));
			// With an 8-bit image whose largest value is 200, the guessed device maximum is the
			// full 8-bit 255.
			Assert.Equal(255, DataManager.Instance.GuessDeviceMax(img));
		}

		[Fact]
		public void PercentilesOfAPlaneNotYetWrittenAreFound()
		{
			// Depth 2, but only plane 0 is written, so the statistics must cope with plane 1
			// having no data yet.
			var img = new Image(null, 4, 2, 2, 1, 8);
			img.SetPixels(0, 0, new byte[] { 0, 1, 1, 2, 2, 2, 200, 3 });
			var stats = new PixelStats(img);
			// Both start at -1, outside 0..255, so the range checks fail if FindPercentiles never
			// writes them.
			int lower = -1, upper = -1;
			stats.FindPercentiles(1, 0, 0, 255, 10, 90, ref lower, ref upper);
			Assert.InRange(lower, 0, 255);
			Assert.InRange(upper, lower, 255);
		}

		[Fact]
		public void FieldHoldsChannelAndMaskAsTheLoadersBuildIt()
		{
			var field = new Field { Name = "fov", BasePrecision = 8 };
			var chan = Plane(field, Enumerable.Range(0, 12).Select(i => (byte)i).ToArray(), 4, 3);
			field.AddChannel(chan);
			// The mask is created for channel 0, filled, and only then registered with AddMask.
			Image mask = field.CreateDefaultMask(0);
			mask.SetPixels(0, 0, new byte[] { 0, 1, 1, 0, 0, 1, 0, 0, 0, 0, 0, 1 });
			field.AddMask(mask, 0);
			// Set after the channel was added, the resolution still reaches the channel, whose
			// Units.XRes reads 0.5.
			field.SetBaseRes(DistanceUnit.Micron, 0.5, 0.5);

			Assert.Same(mask, field.GetMask(0, 0));
			Assert.Equal(0, ImagingUtility.GetMaskChannel(field, 0));
			Assert.Equal(new System.Drawing.Size(4, 3), field.BaseGrid);
			Assert.Equal(0.5, chan.Units.XRes);
			Assert.True(field.ContainsPosition(0, 0, 0, 0));

			// The copy has equal channel and mask pixels but its own mask instance.
			Field copy = field.Clone();
			Assert.Equal(chan.GetPixels(0, 0, false), copy.GetChannel(0).GetPixels(0, 0, false));
			Assert.Equal(mask.GetPixels(0, 0, false), copy.GetMask(0, 0).GetPixels(0, 0, false));
			Assert.NotSame(mask, copy.GetMask(0, 0));

			// Removing the only channel also removes its mask, so both lists end empty.
			field.RemoveChannel(0);
			Assert.Empty(field.Channels);
			Assert.Empty(field.Masks);
		}

		[Fact]
		public void SeriesAreMergedPerSampleAndFrame()
		{
			// A fresh DataManager rather than the shared Instance, so measures stored by other
			// tests cannot show up here.
			var dm = new DataManager();
			var owner = new Field();
			int id = dm.AcquireSampleID(owner);
			Assert.Equal(id, dm.AcquireSampleID(owner));
			// Frames 0 and 2 are set; frame 1 is never written and reads back as NaN.
			dm.AddSeries("Area", id, 0, 4.0, false);
			dm.AddSeries("Area", id, 2, 6.0, false);
			dm.AddStat("Count", id, 3);

			Assert.Equal(4.0, dm.GetValueAt("Area", id, 0, 0));
			Assert.Equal(6.0, dm.GetValueAt("Area", id, 0, 2));
			Assert.True(double.IsNaN(dm.GetValueAt("Area", id, 0, 1)));
			Assert.Equal(3.0, dm.GetValue("Count", owner));
			Assert.True(dm.IsSeries("Area"));
			Assert.Equal(new[] { "Area", "Count" }, dm.GetAllMeasures(id, true));

			// Removing the owner drops its id, so GetSampleID gives -1 and the series is gone.
			dm.Remove(owner);
			Assert.Equal(-1, dm.GetSampleID(owner));
			Assert.Null(dm.GetSeries("Area", id));
		}

		[Fact]
		public void ResolutionTagReadsBackUnderADecimalCommaCulture()
		{
			// The field's BaseRes tag is written with ToString and read back with FromString.
			var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			try
			{
				// de-DE writes 0.65 as "0,65", so the round trip shows whether the string form
				// depends on the current culture.
				System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
				var res = new FourRes(0.65, 0.65, 2.5, 1, DistanceUnit.Micron, DistanceUnit.Micron, TimeUnit.Seconds);
				FourRes back = FourRes.FromString(res.ToString());
				Assert.Equal(0.65, back.XRes);
				Assert.Equal(2.5, back.ZRes);
			}
			finally
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void TimeConvertsBetweenTwoUnitsWithoutRounding()
		{
			// Compared to 12 decimal places: 1 microsecond is 1E-6 s and 33.333 ms is 0.033333 s.
			Assert.Equal(1E-6, FourRes.Convert(1, TimeUnit.Microseconds, TimeUnit.Seconds), 12);
			Assert.Equal(0.033333, FourRes.Convert(33.333, TimeUnit.Milliseconds, TimeUnit.Seconds), 12);
		}

		[Fact]
		public void SavedFramesComeBackOnUndo()
		{
			using (var scope = new FrameManagerConfigScope())
			{
				// 1 << 20 is 1 MiB, far more than the 4-byte frame that Save stores.
				scope.Active.SaveLimit = 1 << 20;
				var img = Plane(null, new byte[] { 1, 2, 3, 4 }, 2, 2);
				// Save keeps the pixels 1, 2, 3, 4 before they are overwritten with 9s, and Undo
				// restores them.
				img.FrameSet.Save();
				img.SetPixels(0, 0, new byte[] { 9, 9, 9, 9 });
				Assert.Equal(new byte[] { 9, 9, 9, 9 }, img.GetPixels(0, 0, false));
				Assert.True(img.FrameSet.Undo());
				Assert.Equal(new byte[] { 1, 2, 3, 4 }, img.GetPixels(0, 0, false));
			}
		}

		[Fact]
		public void CloneOfAnAliasSubrangeCopiesTheAliasFrames()
		{
			// Five time points; the first pixel of frame t holds t + 1, giving 1 to 5.
			var img = new Image(null, 2, 1, 1, 5, 8);
			for (int t = 0; t < 5; t++) img.SetPixels(0, t, new byte[] { (byte)(t + 1), 0 });
			Image alias = img.CreateAlias(new ZTRange(0, 4, 2));
			// The clone holds 3 and 5, the source's time points 2 and 4: the alias takes every
			// second time point from 0 to 4, and the clone's range 1..2 counts alias frames, not
			// source frames.
			Image clone = alias.Clone(new ZTRange(1, 2), false);
			Assert.Equal(new[] { 3, 5 }, Enumerable.Range(0, 2).Select(t => (int)clone.GetPixels(0, t, true)[0]));
		}

		[Fact]
		public void MissingFrameOfAProtectedImageReadsAsNullAndItsPixelAsZero()
		{
			// Depth 2 with only plane 0 written: plane 1 has no pixel array, so GetPixels gives
			// null and GetPixel reads 0 there.
			var img = new Image(null, 2, 1, 2, 1, 8) { Protected = true };
			img.SetPixels(0, 0, new byte[] { 1, 2 });
			Assert.Null(img.GetPixels(1, 0, false));
			Assert.Equal(0, img.GetPixel(0, 0, 1, 0));
		}

		[Fact]
		public void IntersectionWithAnObjectTakesTheObjectsZAndT()
		{
			var obj = new Feature(null, null, new System.Drawing.RectangleF(0, 0, 1, 1)) { Z = 2, Depth = 3, T = 1 };
			// Z 2 with depth 3 covers planes 2 to 4 and T 1 covers 1 to 1; these replace the
			// range's Z and T bounds.
			ZTRange r = obj.GetIntersection(new ZTRange(0, 0, 10, 10));
			Assert.Equal(new[] { 2, 4, 1, 1 }, new[] { r.Z.Min, r.Z.Max, r.T.Min, r.T.Max });
		}
	}
}
