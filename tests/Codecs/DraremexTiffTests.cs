/*
 * Round-trips fields through the program's TIFF container and the generic save and load operators,
 * then compares what comes back. MakeField and Ramp build a small two-channel field with one mask;
 * the BioCt and ICS tests reuse them. DataManager is cleared between saving and loading, so
 * measurements checked afterwards can only come from the file. Other tests cover calibration
 * written under a comma-decimal culture and compressed images.
 */
using System;
using System.IO;
using System.Linq;
using DravoNia.Imaging;
using DravoNia.Imaging.Codecs;
using DravoNia.Imaging.Readers;
using DravoNia.Modeling;
using DravoNia.Utility;
using Xunit;

namespace ValbeVio.Tests.Codecs
{
	/// <summary>The program's own TIFF container: a field with its analysis results saved and opened again.</summary>
	public class DraremexTiffTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "codecs-" + Guid.NewGuid().ToString("N"));

		public DraremexTiffTests() { Directory.CreateDirectory(dir); }
		public void Dispose() { try { Directory.Delete(dir, true); } catch { } }

		/// <summary>
		/// Byte i is i * seed + seed, wrapped to 0–255. For example, seed 3 gives 3, 6, 9, and i =
		/// 85 gives 258, stored as 2. Different seeds give channels whose pixels differ.
		/// </summary>
		internal static byte[] Ramp(int n, int seed)
		{
			var b = new byte[n];
			for (int i = 0; i < n; i++) b[i] = (byte)(i * seed + seed);
			return b;
		}

		/// <summary>
		/// Channel c holds Ramp with seed c + 1. The mask marks its first 10 pixels with 255 and
		/// leaves the rest 0, so a round trip that loses or shifts pixels shows up in the
		/// comparison.
		/// </summary>
		internal static Field MakeField(int w, int h)
		{
			var f = new Field();
			for (int c = 0; c < 2; c++)
			{
				var chan = new Image(f, w, h, 1, 1, 8) { Name = "C" + c, ID = Guid.NewGuid() };
				chan.SetPixels(0, 0, Ramp(w * h, c + 1));
				f.AddChannel(chan);
			}
			var mask = f.CreateDefaultMask(0);
			var bits = new byte[w * h];
			for (int i = 0; i < 10; i++) bits[i] = 255;
			mask.SetPixels(0, 0, bits);
			f.AddMask(mask, 0);
			return f;
		}

		[Fact]
		public void FieldWithMaskObjectsMeasurementsAndTrackComesBack()
		{
			int w = 16, h = 12;
			var f = MakeField(w, h);
			var obj = new Feature(f, null, new System.Drawing.RectangleF(2, 3, 4, 5)) { Type = FeatureType.Object, Name = "cell" };
			f.AddObject(obj);
			DataManager.Instance.AddStat("Area", DataManager.Instance.AcquireSampleID(obj), 20.0);

			// A two-point trajectory linked both ways through Predecessor and Successor; only the
			// head p0 is added to the field, so p1 must be saved by following the link.
			var p0 = new Feature(f, null, new System.Drawing.RectangleF(1, 1, 2, 2)) { Type = FeatureType.Trajectory };
			var p1 = new Feature(f, null, new System.Drawing.RectangleF(5, 6, 2, 2)) { Type = FeatureType.Trajectory, Predecessor = p0 };
			p0.Successor = p1;
			f.AddObject(p0);
			DataManager.Instance.AddStat("Cell Count", DataManager.Instance.AcquireSampleID(f), 1.0);

			string path = Path.Combine(dir, "field.tif");
			using (var writer = new TiffWriter(path))
				DraremexTiff.Write(f, writer, false, 0, false, true, true, true, true, new DummyModelManager(), new DummyJobController());

			// Clears every measurement, so the values asserted below must have been read back from
			// the file.
			DataManager.Instance.Clear();
			var back = DraremexTiff.Load(path, new DummyModelManager(), new DummyJobController(), false).Fov;
			Assert.Equal(2, back.Channels.Count);
			Assert.Equal(((Image)f.Channels[1]).GetPixels(0, 0, false), ((Image)back.Channels[1]).GetPixels(0, 0, false));
			Assert.Equal(1, back.Masks.Count);
			Assert.Equal(((Image)f.Masks[0]).GetPixels(0, 0, false), ((Image)back.Masks[0]).GetPixels(0, 0, false));

			var cell = back.Objects.Single(o => !o.IsTrajectory);
			Assert.Equal(new System.Drawing.RectangleF(2, 3, 4, 5), new System.Drawing.RectangleF((float)cell.Location.X, (float)cell.Location.Y, (float)cell.Extent.Width, (float)cell.Extent.Height));
			Assert.Equal(20.0, DataManager.Instance.GetValue("Area", cell));
			Assert.Equal(1.0, DataManager.Instance.GetValue("Cell Count", back));
			// The head's successor must be p1, whose rectangle starts at x = 5.
			var head = back.GetTrajectories().Single(t => t.IsTrajectoryHead);
			Assert.Equal(5.0, head.Successor.Location.X);
		}

		[Fact]
		public void CellObjectWithMeasurementSavesAndComesBack()
		{
			var f = MakeField(16, 12);
			// One Object and one Cell, each with its own Area, check that the type of each feature
			// and its measurement are kept apart on the way back.
			var plain = new Feature(f, null, new System.Drawing.RectangleF(8, 1, 3, 3)) { Type = FeatureType.Object, Name = "plain" };
			f.AddObject(plain);
			DataManager.Instance.AddStat("Area", DataManager.Instance.AcquireSampleID(plain), 9.0);
			var cell = new Feature(f, null, new System.Drawing.RectangleF(2, 3, 4, 5)) { Type = FeatureType.Cell, Name = "cell" };
			f.AddObject(cell);
			DataManager.Instance.AddStat("Area", DataManager.Instance.AcquireSampleID(cell), 20.0);

			string path = Path.Combine(dir, "cells.tif");
			MultiSaveOp.Encode(f, path, false, 0, false, true, new DummyModelManager(), new DummyJobController());
			DataManager.Instance.Clear();
			Subset[] subsets;
			var back = MultiLoadOp.Load(path, new DummyModelManager(), false, true, true, out subsets, new DummyJobController()).Fields[0];

			Assert.Equal(2, back.Objects.Count);
			Assert.Equal(9.0, DataManager.Instance.GetValue("Area", back.Objects.Single(o => o.Type == FeatureType.Object)));
			Assert.Equal(20.0, DataManager.Instance.GetValue("Area", back.Objects.Single(o => o.Type == FeatureType.Cell)));
		}

		[Fact]
		public void CalibrationSavedOnACommaLocaleIsStandardOmeAndComesBack()
		{
			var f = MakeField(16, 12);
			f.SetBaseRes(DistanceUnit.Micron, 0.5, 0.25);
			string path = Path.Combine(dir, "calibrated.tif");
			// Switches to German, which writes 0.5 as "0,5", and restores the old culture in
			// finally even if saving or loading throws.
			var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			Field back;
			try
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
				using (var writer = new TiffWriter(path))
					DraremexTiff.Write(f, writer, false, 0, false, true, true, false, false, new DummyModelManager(), new DummyJobController());
				back = DraremexTiff.Load(path, new DummyModelManager(), new DummyJobController(), false).Fov;
			}
			finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }

			// Code page 28591 maps each byte to one character, so the file can be searched as
			// text; the sizes must be written with a dot whatever the culture.
			Assert.Contains("PhysicalSizeX=\"0.5\" PhysicalSizeY=\"0.25\"", System.Text.Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(path)));
			Assert.Equal(new[] { 0.5, 0.25 }, new[] { back.BaseRes.XRes, back.BaseRes.YRes });
		}

		[Fact]
		public void CompressedImagesComeBack()
		{
			var f = MakeField(16, 12);
			string path = Path.Combine(dir, "packed.tif");
			// Saves with compression switched on; the loaded channels must still match the
			// originals byte for byte.
			MultiSaveOp.Encode(f, path, true, 1, false, true, new DummyModelManager(), new DummyJobController());

			Subset[] subsets;
			var back = MultiLoadOp.Load(path, new DummyModelManager(), false, true, true, out subsets, new DummyJobController()).Fields[0];
			for (int c = 0; c < 2; c++)
				Assert.Equal(((Image)f.Channels[c]).GetPixels(0, 0, false), ((Image)back.Channels[c]).GetPixels(0, 0, false));
		}
	}
}
