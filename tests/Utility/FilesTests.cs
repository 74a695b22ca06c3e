/*
 * Writes settings, colour scales and tables to a temporary folder and reads them back, checking
 * that each survives the round trip, plus two checks that use no files, a tone-map table and a
 * centred rectangle. The constructor creates the folder and Dispose deletes it.
 */
using System;
using System.Drawing;
using System.IO;
using DravoNia.Utility;
using Xunit;

namespace ValbeVio.Tests.Utility
{
	/// <summary>Settings, colour scales and tables written to files and read back.</summary>
	public class FilesTests : IDisposable
	{
		/// <summary>
		/// A GUID makes the folder name unique, and xUnit builds one instance per test, so tests
		/// never share files.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "utiltests-" + Guid.NewGuid().ToString("N"));

		public FilesTests() { Directory.CreateDirectory(dir); }
		public void Dispose() { try { Directory.Delete(dir, true); } catch { } }

		[Fact]
		public void SettingsAreSavedAndReloaded()
		{
			string path = Path.Combine(dir, "settings.cfg");
			var cm = new ConfigurationManager(path);
			Assert.False(cm.LoadedExisting);
			int changed = 0;
			// Summing the e.Settings lengths counts changed keys however the batch between
			// BeginUpdate and EndUpdate is reported, so two applied keys give 2.
			cm.SettingsChanged += (s, e) => changed += e.Settings.Length;
			cm.BeginUpdate();
			cm.Apply(new ConfigKey("General", "SplashScreenEnabled"), false);
			// This single-string key is expected to reach the same setting that is later looked up
			// by section and name given separately.
			cm.Apply(new ConfigKey("General: StoragePath"), "/data");
			cm.EndUpdate();
			Assert.Equal(2, changed);

			var again = new ConfigurationManager(path);
			Assert.True(again.LoadedExisting);
			Assert.False(again.ShowSplash);
			Assert.Equal("/data", again.Lookup(new ConfigKey("General", "StoragePath")));
		}

		[Fact]
		public void UnreadableSettingsFileFallsBackToDefaults()
		{
			string path = Path.Combine(dir, "broken.cfg");
			File.WriteAllText(path, "not a settings file");
			var cm = new ConfigurationManager(path);
			Assert.False(cm.LoadedExisting);
			Assert.Null(cm.Lookup(new ConfigKey("General", "StoragePath")));
		}

		[Fact]
		public void ColorScaleRoundTripsThroughALutFile()
		{
			string path = Path.Combine(dir, "bluered.lut");
			var scale = new ColorScale("BlueRed", Color.Blue, Color.Red);
			ColorScale.Save(path, scale);
			Assert.Equal(257, File.ReadAllLines(path).Length);

			ColorScale loaded = ColorScale.Load(path);
			ColorScale.GetLuts(scale, 255, out byte[] r0, out byte[] g0, out byte[] b0);
			ColorScale.GetLuts(loaded, 255, out byte[] r1, out byte[] g1, out byte[] b1);
			Assert.Equal(r0, r1);
			Assert.Equal(g0, g1);
			Assert.Equal(b0, b1);
			Assert.Equal(255, b1[0]);
			Assert.Equal(255, r1[255]);
		}

		[Fact]
		public void ToneMapRisesFromTheEndOfAFlatFirstSegment()
		{
			// Read as pairs (0,0), (100,0), (200,200), the expected values stay 0 up to 100 and
			// then rise linearly, so 150 maps halfway, to 100.
			var map = new[] { 0, 0, 100, 0, 200, 200 };
			byte[] lut = ImageUtil.GetLut(map, 255, false);
			ushort[] lut16 = ImageUtil.GetLut16(map, 255, false);
			Assert.Equal(0, lut[100]);
			Assert.Equal(100, lut[150]);
			Assert.Equal(200, lut[200]);
			Assert.Equal(0, lut16[100]);
			Assert.Equal(100, lut16[150]);
		}

		[Fact]
		public void RectangleAroundAPointFIsCentredOnIt()
		{
			// Centre (10,10) with width 4 and height 6 gives left 10−2=8 and top 10−3=7.
			Assert.Equal(new RectangleF(8, 7, 4, 6), DrawUtil.CreateRectAroundCenter(new PointF(10, 10), 4f, 6f));
		}

		[Fact]
		public void UnknownColorFileGivesNoScale()
		{
			string path = Path.Combine(dir, "empty.lut");
			File.WriteAllBytes(path, new byte[0]);
			Assert.Null(ColorScale.Load(path));
		}

		[Fact]
		public void TableIsWrittenAsCsvAndReadBack()
		{
			string path = Path.Combine(dir, "table.csv");
			var table = new object[,] { { "name", "value" }, { "a,b", 1.5 }, { "say \"hi\"", null } };
			TableUtil.WriteCsv(table, path);
			// Cells are joined by ", ", a cell holding a comma is quoted, embedded quotes are
			// doubled, and null is written as nothing.
			Assert.Equal(new[] { "name, value", "\"a,b\", 1.5", "\"say \"\"hi\"\"\", " }, File.ReadAllLines(path));

			string tsv = Path.Combine(dir, "table.tsv");
			// The blank line is dropped, leaving 3 rows, the quoted tab stays inside one cell, and
			// the short row "4" gets an empty second cell.
			File.WriteAllText(tsv, "x\ty\n\n1\t\"2\t3\"\n4\n");
			string[,] read = TableUtil.ReadCsv(tsv);
			Assert.Equal(3, read.GetLength(0));
			Assert.Equal("2\t3", read[1, 1]);
			Assert.Equal("", read[2, 1]);
		}
	}
}
