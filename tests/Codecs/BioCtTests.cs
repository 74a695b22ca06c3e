/*
 * Checks the BioCt experiment importers against experiments the tests write to a private temporary
 * folder. Each test builds TIFF frames with Tiff and the ramp data from DraremexTiffTests, writes
 * a micro.csv listing them, and loads it through LoadCsv or LoadZip. It then checks how frames,
 * channels, names and the csv's measurement columns come back. The last two tests check the errors
 * for a missing frame file and for broken JSON.
 */
using System;
using System.IO;
using DravoNia.Imaging;
using DravoNia.Imaging.Codecs;
using DravoNia.Imaging.Readers;
using DravoNia.Utility;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace ValbeVio.Tests.Codecs
{
	/// <summary>Experiment imports: a micro.csv folder, and the same experiment inside nested zips.</summary>
	public class BioCtTests : IDisposable
	{
		/// <summary>
		/// A fresh GUID per test instance gives each test its own folder, so tests running side by
		/// side do not share files.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "codecs-" + Guid.NewGuid().ToString("N"));
		const int W = 6, H = 4;

		public BioCtTests() { Directory.CreateDirectory(dir); }
		/// <summary>
		/// Errors are swallowed so a file still held open cannot fail the test during cleanup.
		/// </summary>
		public void Dispose() { try { Directory.Delete(dir, true); } catch { } }

		/// <summary>
		/// Writes the pixels as one W by H page into memory; ToArray runs after the writer is
		/// disposed, so anything it writes on closing is in the returned bytes.
		/// </summary>
		static byte[] Tiff(byte[] pixels)
		{
			var ms = new MemoryStream();
			using (var writer = new TiffWriter(ms, false))
			{
				writer.WriteFileHeader();
				writer.WritePage(pixels, null, W, H, 1, 8, null);
			}
			return ms.ToArray();
		}

		/// <summary>
		/// Two frames 30 seconds apart with Area values 5 and 7; prefix goes before each file name
		/// so callers can point the rows at a subfolder.
		/// </summary>
		static string MicroCsv(string prefix)
		{
			return "File Name,Time Stamp,Area\n" +
				prefix + "a.tif,24-01-02_10:00:00,5\n" +
				prefix + "b.tif,24-01-02_10:00:30,7\n";
		}

		/// <summary>
		/// The two frames may come back stacked either as depth or as span, so only Depth * Span =
		/// 2 is required (2×1 or 1×2). The second frame, ramp seed 3 (3, 6, 9…), is read at index 1
		/// of whichever dimension exceeds 1. The Area column must become the series 5, 7.
		/// </summary>
		static void AssertExperiment(Field fov)
		{
			var img = (Image)fov.Channels[0];
			Assert.Equal(1, fov.Channels.Count);
			Assert.Equal(2, img.Depth * img.Span);
			Assert.Equal(DraremexTiffTests.Ramp(W * H, 3), img.Depth > 1 ? img.GetPixels(1, 0, false) : img.GetPixels(0, 1, false));
			Assert.Equal(new double[] { 5, 7 }, DataManager.Instance.GetSeries("Area", fov));
		}

		[Fact]
		public void MicroCsvFolderImports()
		{
			string exp = Path.Combine(dir, "exp1");
			Directory.CreateDirectory(exp);
			File.WriteAllBytes(Path.Combine(exp, "a.tif"), Tiff(DraremexTiffTests.Ramp(W * H, 2)));
			File.WriteAllBytes(Path.Combine(exp, "b.tif"), Tiff(DraremexTiffTests.Ramp(W * H, 3)));
			File.WriteAllText(Path.Combine(exp, "micro.csv"), MicroCsv(""));

			var list = BioCt.LoadCsv(Path.Combine(exp, "micro.csv"), StitchAlignment.User, false, false, true, null, null, null, new DummyJobController());
			// The field takes its name from the experiment folder.
			Assert.Equal("exp1", list.Fields[0].Name);
			AssertExperiment(list.Fields[0]);
		}

		[Fact]
		public void ChannelFoldersImport()
		{
			string exp = Path.Combine(dir, "exp3");
			Directory.CreateDirectory(Path.Combine(exp, "CH1"));
			Directory.CreateDirectory(Path.Combine(exp, "CH2"));
			File.WriteAllBytes(Path.Combine(exp, "CH1", "a.tif"), Tiff(DraremexTiffTests.Ramp(W * H, 2)));
			File.WriteAllBytes(Path.Combine(exp, "CH2", "b.tif"), Tiff(DraremexTiffTests.Ramp(W * H, 3)));
			// Both rows share one time stamp but lie in different folders, so they are expected to
			// become two channels of one frame, named after the folders.
			File.WriteAllText(Path.Combine(exp, "micro.csv"), "File Name,Time Stamp\nCH1/a.tif,24-01-02_10:00:00\nCH2/b.tif,24-01-02_10:00:00\n");

			var fov = BioCt.LoadCsv(Path.Combine(exp, "micro.csv"), StitchAlignment.User, false, false, true, null, null, null, new DummyJobController()).Fields[0];
			Assert.Equal(new[] { "CH1", "CH2" }, fov.ChannelNames);
			// Channel 1 must hold b.tif's pixels, the ramp with seed 3.
			Assert.Equal(DraremexTiffTests.Ramp(W * H, 3), ((Image)fov.Channels[1]).GetPixels(0, 0, false));
		}

		/// <summary>
		/// The outer zip holds only zipfiles.txt, which names exp1 and data.zip. data.zip itself is
		/// written beside the outer zip in the temporary folder, with the experiment under exp1/.
		/// </summary>
		[Fact]
		public void NestedZipImports()
		{
			string data = Path.Combine(dir, "data.zip");
			using (var zip = ZipFile.Create(data))
			{
				zip.BeginUpdate();
				zip.Add(new BytesSource(System.Text.Encoding.ASCII.GetBytes(MicroCsv(""))), "exp1/micro.csv");
				zip.Add(new BytesSource(Tiff(DraremexTiffTests.Ramp(W * H, 2))), "exp1/a.tif");
				zip.Add(new BytesSource(Tiff(DraremexTiffTests.Ramp(W * H, 3))), "exp1/b.tif");
				zip.CommitUpdate();
			}
			string outer = Path.Combine(dir, "scan_01.zip");
			using (var zip = ZipFile.Create(outer))
			{
				zip.BeginUpdate();
				zip.Add(new BytesSource(System.Text.Encoding.ASCII.GetBytes("exp1 data.zip\n")), "zipfiles.txt");
				zip.CommitUpdate();
			}

			var list = BioCt.LoadZip(outer, false, false, true, new DummyJobController());
			// The list is expected to be named "scan", the outer file name up to its underscore.
			Assert.Equal("scan", list.Name);
			AssertExperiment(list.Fields[0]);
		}

		[Fact]
		public void MissingFrameFileStopsTheImport()
		{
			// Only a.tif is written while micro.csv lists two frames, so the import must fail and
			// report that 1 of the 2 files was found.
			string exp = Path.Combine(dir, "exp2");
			Directory.CreateDirectory(exp);
			File.WriteAllBytes(Path.Combine(exp, "a.tif"), Tiff(DraremexTiffTests.Ramp(W * H, 2)));
			File.WriteAllText(Path.Combine(exp, "micro.csv"), MicroCsv(""));

			var ex = Assert.Throws<DravoNiaException>(() => BioCt.LoadCsv(Path.Combine(exp, "micro.csv"), StitchAlignment.User, false, false, true, null, null, null, new DummyJobController()));
			Assert.Contains("1 out of 2", ex.Message);
		}

		[Fact]
		public void BadJsonIsRefused()
		{
			string path = Path.Combine(dir, "experiment.json");
			// The two members have no comma between them, so the JSON cannot be parsed.
			File.WriteAllText(path, "{\"ExpName\": \"x\" \"Index\": 0}");
			var ex = Assert.Throws<DravoNiaException>(() => BioCt.LoadJson(path, false));
			// The parser's JsonException must be kept as the inner exception of the program's own
			// error.
			Assert.IsAssignableFrom<Newtonsoft.Json.JsonException>(ex.InnerException);
		}

		/// <summary>
		/// Lets SharpZipLib add an in-memory byte array as a zip entry; each GetSource call returns
		/// a new stream positioned at the start of the same bytes.
		/// </summary>
		class BytesSource : IStaticDataSource
		{
			readonly byte[] bytes;
			public BytesSource(byte[] bytes) { this.bytes = bytes; }
			public Stream GetSource() { return new MemoryStream(bytes); }
		}
	}
}
