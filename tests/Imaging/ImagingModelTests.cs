/*
 * Exercises the imaging model the way the loaders, mask labelling, undo saves, cropping and the
 * downsample and swap operators use it. Each test builds a small Field from synthetic planes made
 * by Plane, runs one operation and checks sizes, pixels, objects or logged notes. Tests that write
 * files use a directory unique to the test instance, which Dispose removes. Global state
 * (DataManager statistics and Logger verbosity and handlers) is either cleared within a test, as
 * part of what it checks, or restored in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using DravoNia.Imaging;
using DravoNia.Imaging.Codecs;
using DravoNia.Modeling;
using DravoNia.Utility;
using FENDEVO;
using ValbeVio.RalnoTec;
using ValbeVio.Tests.Codecs;
using Xunit;
using Image = DravoNia.Imaging.Image;

namespace ValbeVio.Tests.Imaging
{
	/// <summary>The imaging model as the loaders, labelling, editing and the image operators use it.</summary>
	public class ImagingModelTests : IDisposable
	{
		/// <summary>
		/// A new GUID per instance gives each test its own directory, since xUnit creates a new
		/// test class instance for every test.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "model-" + Guid.NewGuid().ToString("N"));

		public ImagingModelTests() { Directory.CreateDirectory(dir); }
		/// <summary>
		/// Cleanup errors are swallowed so that a failed delete does not fail the test.
		/// </summary>
		public void Dispose() { try { Directory.Delete(dir, true); } catch { } }

		/// <summary>
		/// Builds a single-plane, 8-bit, w×h image whose byte at index i is pixel(i), for i from 0
		/// to w·h − 1.
		/// </summary>
		static Image Plane(Field field, int w, int h, Func<int, byte> pixel)
		{
			var img = new Image(field, w, h, 1, 1, 8) { ID = Guid.NewGuid() };
			img.SetPixels(0, 0, Enumerable.Range(0, w * h).Select(pixel).ToArray());
			return img;
		}

		[Fact]
		public void ObjectsAndImagesKnowTheFieldTheyAreMadeIn()
		{
			var field = new Field();
			Assert.Same(field, new Image(field, 2, 2, 1, 1, 8).Field);
			Assert.Same(field, new Feature(field, null, new RectangleF(0, 0, 1, 1)).Field);
		}

		[Fact]
		public void ObjectsMadeFromAMaskSaveAndLoadAsObjects()
		{
			Field f = DraremexTiffTests.MakeField(16, 12);
			SVConnComponentsResult cc = null;
			SVRowWiseImage labels = null;
			// The labelling fills cc and labels, and ConvertMaskToROIs needs both, including
			// cc.NumCC as the component count. The two calls must therefore run in this order.
			MaskConversion.LabelObjectMask((Image)f.Masks[0], 0, 0, ref cc, ref labels);
			Feature[] made = MaskConversion.ConvertMaskToROIs((Image)f.Masks[0], (Image)f.Channels[0], labels, cc.NumCC, false, true, true, 0, 0);
			// The Area value is attached to the object through its sample ID, so the save has to
			// write it out.
			DataManager.Instance.AddStat("Area", DataManager.Instance.AcquireSampleID(made[0]), 10.0);

			string path = Path.Combine(dir, "objects.tif");
			MultiSaveOp.Encode(f, path, false, 0, false, true, new DummyModelManager(), new DummyJobController());
			// Clearing the DataManager between save and load means the Area read at 201 can only
			// have come from the file.
			DataManager.Instance.Clear();
			Subset[] subsets;
			Field back = MultiLoadOp.Load(path, new DummyModelManager(), false, true, true, out subsets, new DummyJobController()).Fields[0];

			Feature obj = Assert.Single(back.Objects);
			Assert.Equal(FeatureType.Object, obj.Type);
			Assert.Equal(10.0, obj.Extent.Width);
			Assert.Equal(10.0, DataManager.Instance.GetValue("Area", obj));
		}

		[Fact]
		public void PointsTypedByTheTrackersAreTrajectories()
		{
			// SVTracking.createFeatureAt types its points MANUAL, SoftTracking's Marker.
			var field = new Field();
			// The two points are typed MANUAL and Marker rather than Trajectory, and their
			// Predecessor/Successor links still make them one trajectory headed by p0.
			var p0 = new Feature(field, null, new RectangleF(1, 1, 3, 3)) { Type = FeatureType.MANUAL };
			var p1 = new Feature(field, null, new RectangleF(4, 1, 3, 3)) { Type = FeatureType.Marker, Predecessor = p0, T = 1 };
			p0.Successor = p1;
			field.AddObject(p0);
			field.AddObject(p1);
			Assert.Same(p0, Assert.Single(field.GetTrajectories()));
		}

		[Fact]
		public void ObjectsFromAMaskGetTheBoxesOfTheirLabels()
		{
			// In this 5×3 mask, label 1 is the two pixels at the top left (2 wide, 1 high). Label
			// 2 is the block in columns 3–4 and rows 1–2 (2×2).
			var mask = new SVImage(new byte[] {
				1, 1, 0, 0, 0,
				0, 0, 0, 1, 1,
				0, 0, 0, 1, 1 }, 5, 3);
			Feature[] objs = ImagingUtility.ExtractObjectsFromImage(mask, 0, 0);
			Assert.Equal(new[] { 1, 2 }, objs.Select(o => o.Label));
			Assert.Equal(new[] { 2.0, 2.0 }, objs.Select(o => o.Extent.Width));
			Assert.Equal(new[] { 1.0, 2.0 }, objs.Select(o => o.Extent.Height));
			// 3.5 is the midpoint of columns 3 and 4, which label 2 covers.
			Assert.Equal(3.5, objs[1].Location.X);
		}

		[Fact]
		public void MaskEditIsUndoneAndRedoneByItsSaves()
		{
			using (var scope = new FrameManagerConfigScope())
			{
				// 1 << 20 is 1,048,576.
				scope.Active.SaveLimit = 1 << 20;
				Image mask = Plane(null, 2, 2, i => 0);
				// MaskEditActions: a save before the edit (undo) and one after it (redo).
				ISaveToken before = mask.FrameSet.Save(true);
				mask.SetPixels(0, 0, new byte[] { 255, 255, 0, 0 });
				ISaveToken after = mask.FrameSet.Save(true);

				// Restoring the earlier save brings back the zeros. Restoring the later one at 245
				// then reapplies the edit.
				Assert.True(mask.FrameSet.RestoreNearestExisting(before.Saved));
				Assert.Equal(new byte[4], mask.GetPixels(0, 0, false));
				Assert.True(mask.FrameSet.RestoreNearestExisting(after.Saved));
				Assert.Equal(new byte[] { 255, 255, 0, 0 }, mask.GetPixels(0, 0, false));
			}
		}

		[Fact]
		public void ExtentIsThatOfTheImagesTheImporterAdds()
		{
			// FovImporterExporter adds to the lists and compares each next image with field.Extent.
			var field = new Field();
			// The plane is added to Channels directly rather than through AddChannel, and the
			// field's Extent still takes its 8×6 size.
			field.Channels.Add(Plane(field, 8, 6, i => 1));
			Assert.Equal(8.0, field.Extent.Width);
			Assert.Equal(6.0, field.Extent.Height);
		}

		[Fact]
		public void FieldMatchedToATemplateWithFewerChannelsKeepsAsMany()
		{
			// RecognitionFrame matches a field to a template field this way.
			var template = new Field();
			template.AddChannel(Plane(template, 4, 3, i => 0));
			var target = new Field();
			// The lambda runs inside Plane's ToArray, before the loop moves on, so each plane gets
			// the current c (0 to 3).
			for (int c = 0; c < 4; c++)
				target.AddChannel(Plane(target, 4, 3, i => (byte)c));

			// The target starts with four channels and the template has one, so matching cuts the
			// target down to one.
			ImagingUtility.ConfigureFieldToMatch(target, template);

			Assert.Single(target.Channels);
		}

		[Fact]
		public void CropToAnAreaKeepsOnlyTheObjectsInIt()
		{
			var field = new Field();
			field.AddChannel(Plane(field, 8, 6, i => (byte)i));
			field.AddObject(new Feature(field, null, new RectangleF(4, 3, 2, 2)) { Label = 1 });
			field.AddObject(new Feature(field, null, new RectangleF(0, 0, 1, 1)) { Label = 2 });

			// RoiTool's crop.
			Field crop = field.Crop(ZTRange.Infinite, new Rectangle(3, 2, 5, 4), true);

			Feature kept = Assert.Single(crop.Objects);
			Assert.Equal(1, kept.Label);
			// Object positions become relative to the crop, so (4,3) minus the corner (3,2) gives
			// (1,1).
			Assert.Equal(new Point(1, 1), kept.XY);
		}

		[Fact]
		public void RestoreAfterAnInPlaceDownsampleBringsBackEveryImage()
		{
			var field = new Field();
			var chan = new Image(field, 8, 6, 1, 1, 16) { ID = Guid.NewGuid() };
			// A 16-bit 8×6 image holds 48 pixels at 2 bytes each, which is 96 bytes.
			chan.SetPixels(0, 0, Enumerable.Range(0, 96).Select(i => (byte)(i + 1)).ToArray());
			field.AddChannel(chan);
			Image mask = field.CreateDefaultMask(0);
			mask.SetPixels(0, 0, Enumerable.Range(0, 48).Select(i => (byte)(i < 10 ? 255 : 0)).ToArray());
			field.AddMask(mask, 0);
			byte[] chanPixels = chan.GetPixels(0, 0, false), maskPixels = mask.GetPixels(0, 0, false);

			var ops = new RalnoTecOps();
			// An in-place 50% downsample halves 8×6 to 4×3, and the field's mask follows the
			// channel.
			ops.DownsamplePercent(ref chan, 50, 50, true, true);
			Assert.Equal(new Size(4, 3), mask.Size);
			ops.DownsamplePercent(ref chan, 50, 50, true, true);
			Assert.Equal(2, mask.Width);
			// Upsample after two downsamples must bring back both the size and the exact bytes of
			// the channel and the mask.
			ops.Upsample(chan, true);

			Assert.Equal(new Size(8, 6), chan.Size);
			Assert.Equal(new Size(8, 6), mask.Size);
			Assert.Equal(chanPixels, chan.GetPixels(0, 0, false));
			Assert.Equal(maskPixels, mask.GetPixels(0, 0, false));

			// This downsample also passes false in the last argument. Only the channel is checked,
			// for exact restoration again.
			ops.DownsamplePercent(ref chan, 50, 50, true, false);
			Assert.Equal(new Size(4, 3), chan.Size);
			ops.Upsample(chan, false);
			Assert.Equal(new Size(8, 6), chan.Size);
			Assert.Equal(chanPixels, chan.GetPixels(0, 0, false));

			ops.Downsample(chan, 4, 3, true, false);
			Assert.Equal(new Size(4, 3), chan.Size);
			ops.Upsample(chan, false);
			Assert.Equal(new Size(8, 6), chan.Size);
			Assert.Equal(chanPixels, chan.GetPixels(0, 0, false));
		}

		[Fact]
		public void SwapZTSwapsTheFieldsImages()
		{
			var field = new Field();
			var chan = new Image(field, 2, 2, 3, 1, 8) { ID = Guid.NewGuid() };
			for (int z = 0; z < 3; z++) chan.SetPixels(z, 0, new byte[] { (byte)z, 0, 0, 0 });
			field.AddChannel(chan);

			// The channel's three z planes become three time frames, and the field's BaseSpan and
			// Extent.Span follow.
			new RalnoTecOps().SwapZT(chan);

			Assert.Equal(1, chan.Depth);
			Assert.Equal(3, chan.Span);
			Assert.Equal(3, field.BaseSpan);
			Assert.Equal(3.0, field.Extent.Span);
			// The plane written as z=2 is read back at frame index 2.
			Assert.Equal(2, chan.GetPixel(0, 0, 0, 2));
		}

		[Fact]
		public void LoadingAPlainImageLogsNoAnnotationError()
		{
			string path = Path.Combine(dir, "grey.png");
			using (var bmp = new Bitmap(4, 3, PixelFormat.Format24bppRgb)) bmp.Save(path, ImageFormat.Png);
			var notes = new List<string>();
			EventHandler<LogMessageEventArgs> onNote = (s, e) => notes.Add(e.Message);
			Level old = Logger.BaseVerbosity;
			// Logger is static, so the verbosity is lowered to let notes reach the handler. Both
			// the verbosity and the subscription are restored in finally.
			Logger.BaseVerbosity = Level.Note;
			Logger.Note += onNote;
			try
			{
				Subset[] subsets;
				Assert.Single(MultiLoadOp.Load(path, new DummyModelManager(), false, true, true, out subsets, new DummyJobController()).Fields);
			}
			finally { Logger.Note -= onNote; Logger.BaseVerbosity = old; }
			Assert.DoesNotContain(notes, n => n.Contains("annotation"));
		}
	}
}
