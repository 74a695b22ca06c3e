/*
 * Tests for the image readers and writers on files written into a temporary directory unique to
 * each test instance: TIFF pages (LZW, uncompressed, truncated, with an altered compression tag,
 * with embedded data blocks), ICS/IDS stacks, a PIC header built by hand, raw bytes, PNG, .nd2
 * containers written with a BinaryWriter, multi-file series through FsImageReader, and OME-XML
 * extraction, display options and layer typing. Most tests write a file, open it with
 * ImagingUtility.Load, which picks the reader type, and compare reader.Info and GetFrame with the
 * bytes written. xUnit makes a new instance per test, so the constructor creates the directory and
 * Dispose deletes it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using DravoNia.Imaging;
using DravoNia.Imaging.Interfaces;
using DravoNia.Imaging.Readers;
using DravoNia.Utility;
using Xunit;

namespace ValbeVio.Tests.Imaging
{
	/// <summary>The image readers and writers, on files the tests write.</summary>
	public class ReaderTests : IDisposable
	{
		/// <summary>
		/// A GUID in the name keeps each instance's files apart from every other run's.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "imgtests-" + Guid.NewGuid().ToString("N"));

		public ReaderTests() { Directory.CreateDirectory(dir); }
		/// <summary>
		/// Deletion errors are swallowed so a file still held open cannot fail a test that has
		/// already finished.
		/// </summary>
		public void Dispose() { try { Directory.Delete(dir, true); } catch { } }

		static byte[] Noise(int n, int seed)
		{
			var r = new Random(seed);
			var b = new byte[n];
			r.NextBytes(b);
			// The same seed always gives the same bytes; the first third is then overwritten with
			// runs of 64 equal bytes each, so compressed pages get both repetitive and random
			// input.
			for (int i = 0; i < n / 3; i++) b[i] = (byte)(i / 64);   // some runs, some noise
			return b;
		}

		/// <summary>
		/// Writes the file header, then each page as a w by h 16-bit page, so each page must hold
		/// w*h*2 bytes.
		/// </summary>
		string WriteTiff(string name, byte[][] pages, int w, int h, TiffCompression compression)
		{
			string path = Path.Combine(dir, name);
			using (var writer = new TiffWriter(path) { DefaultCompression = compression })
			{
				writer.WriteFileHeader();
				foreach (var p in pages) writer.WritePage(p, null, w, h, 1, 16, null);
			}
			return path;
		}

		[Fact]
		public void Tiff16BitLzwPagesReadBackUnchanged()
		{
			int w = 64, h = 48;
			var pages = new[] { Noise(w * h * 2, 1), Noise(w * h * 2, 2), Noise(w * h * 2, 3) };
			string path = WriteTiff("lzw.tif", pages, w, h, TiffCompression.Lzw);

			using (ImageReader reader = ImagingUtility.Load(path))
			{
				Assert.IsType<TiffReader>(reader);
				Assert.Equal(w, reader.Info.Width);
				Assert.Equal(h, reader.Info.Height);
				Assert.Equal(16, reader.Info.Precision);
				// The reader may present the three pages as Z planes or as time points; Depth*Span
				// is 3 either way, and the loop picks the index by whether Depth exceeds 1.
				Assert.Equal(3, reader.Info.Depth * reader.Info.Span);
				for (int i = 0; i < 3; i++)
					Assert.Equal(pages[i], reader.GetFrame(reader.Info.Depth > 1 ? i : 0, reader.Info.Depth > 1 ? 0 : i, 0));
			}
		}

		[Fact]
		public void CropOfALargeLzwFrameTakesTheRowsAtItsOffset()
		{
			// 2900 x 2900 at 16 bits is over 16 MiB, so Crop reads the frame strip by strip.
			int w = 2900, h = 2900, rowBytes = w * 2;
			var page = new byte[rowBytes * h];
			// Every byte of row r is r % 251, so a crop's bytes show which row they came from.
			for (int i = 0; i < page.Length; i++) page[i] = (byte)(i / rowBytes % 251);
			string path = WriteTiff("large.tif", new[] { page }, w, h, TiffCompression.Lzw);

			using (ImageReader reader = ImagingUtility.Load(path))
			{
				// At 16 bits a 4 by 3 crop is 24 bytes, 8 per row, so byte i comes from row 2000 +
				// i/8; for example byte 8 is row 2001, value 2001 % 251 = 244.
				byte[] crop = reader.Crop(new Rectangle(10, 2000, 4, 3), 0, 0, 0);
				Assert.Equal(3 * 4 * 2, crop.Length);
				for (int i = 0; i < crop.Length; i++) Assert.Equal((2000 + i / 8) % 251, crop[i]);
			}
		}

		[Fact]
		public void IcsIdsRoundTrip()
		{
			// Two Z planes of 5 by 4 16-bit pixels, 40 bytes each; planes[0][z] should read back
			// as GetFrame(z, 0, 0).
			var meta = new ImageMetaData(5, 4, 2, 1, 1, 16);
			var planes = new byte[][][] { new[] { Noise(40, 4), Noise(40, 5) } };
			string ics = Path.Combine(dir, "stack.ics"), ids = Path.Combine(dir, "stack.ids");
			using (var icsStream = File.Create(ics))
			using (var idsStream = File.Create(ids))
				IcsWriter.WriteIcsIds(icsStream, idsStream, ics, new RawImageReader(planes, meta));

			// Only the .ics path is loaded; the pixel data is found in the .ids file written
			// beside it.
			using (ImageReader reader = ImagingUtility.Load(ics))
			{
				Assert.IsType<IcsReader>(reader);
				Assert.Equal(new[] { 5, 4, 2, 1, 16 }, new[] { reader.Info.Width, reader.Info.Height, reader.Info.Depth, reader.Info.Span, reader.Info.Precision });
				Assert.Equal(planes[0][0], reader.GetFrame(0, 0, 0));
				Assert.Equal(planes[0][1], reader.GetFrame(1, 0, 0));
			}
		}

		[Fact]
		public void BioRadPicIsRead()
		{
			int w = 6, h = 5, depth = 2;
			// Width, height and plane count are written as 16-bit values at offsets 0, 2 and 4, in
			// the machine's byte order.
			var header = new byte[76];
			BitConverter.GetBytes((short)w).CopyTo(header, 0);
			BitConverter.GetBytes((short)h).CopyTo(header, 2);
			BitConverter.GetBytes((short)depth).CopyTo(header, 4);
			BitConverter.GetBytes((short)1).CopyTo(header, 14);       // byte format: 8 bit
			BitConverter.GetBytes((short)12345).CopyTo(header, 54);   // file id
			// The planes follow the 76-byte header back to back, so plane 1 starts at byte w*h =
			// 30 of data.
			var data = Noise(w * h * depth, 6);
			string path = Path.Combine(dir, "cells.pic");
			using (var f = File.Create(path)) { f.Write(header, 0, 76); f.Write(data, 0, data.Length); }

			using (ImageReader reader = ImagingUtility.Load(path))
			{
				Assert.IsType<BioRadReader>(reader);
				Assert.Equal(new[] { w, h, depth, 8 }, new[] { reader.Info.Width, reader.Info.Height, reader.Info.Depth, reader.Info.Precision });
				Assert.Equal(data.AsSpanCopy(w * h, w * h), reader.GetFrame(1, 0, 0));
			}
		}

		[Fact]
		public void RawFileIsReadBySize()
		{
			// 65536 bytes with no header; the reader takes 256 by 256 from the file size alone.
			var data = Noise(256 * 256, 7);
			string path = Path.Combine(dir, "plane.raw");
			File.WriteAllBytes(path, data);
			using (ImageReader reader = ImagingUtility.Load(path))
			{
				Assert.Equal(256, reader.Info.Width);
				Assert.Equal(256, reader.Info.Height);
				Assert.Equal(data, reader.GetFrame(0, 0, 0));
			}
		}

		[Fact]
		public void PngIsReadThroughImagingUtility()
		{
			string path = Path.Combine(dir, "grey.png");
			using (var bmp = new Bitmap(4, 3, PixelFormat.Format24bppRgb))
			{
				// Each pixel is the grey 20*(y*4+x), from 0 to 220, so one grey byte per pixel in
				// row order gives 20*i at index i.
				for (int y = 0; y < 3; y++) for (int x = 0; x < 4; x++) { int g = 20 * (y * 4 + x); bmp.SetPixel(x, y, Color.FromArgb(g, g, g)); }
				bmp.Save(path, ImageFormat.Png);
			}
			using (ImageReader reader = ImagingUtility.Load(path))
			{
				Assert.Equal(4, reader.Info.Width);
				Assert.Equal(3, reader.Info.Height);
				byte[] plane = reader.GetFrame(0, 0, 0);
				for (int i = 0; i < 12; i++) Assert.Equal(20 * i, plane[i]);
			}
		}

		[Fact]
		public void TruncatedTiffFailsToRead()
		{
			int w = 32, h = 32;
			string path = WriteTiff("cut.tif", new[] { Noise(w * h * 2, 8) }, w, h, TiffCompression.None);
			var bytes = File.ReadAllBytes(path);
			// Only the first 100 bytes are kept, far fewer than the 2048 bytes of pixel data; Load
			// and GetFrame both sit inside the lambda, so either may throw.
			File.WriteAllBytes(path, bytes.AsSpanCopy(0, 100));
			Assert.ThrowsAny<Exception>(() =>
			{
				using (ImageReader reader = ImagingUtility.Load(path)) reader.GetFrame(0, 0, 0);
			});
		}

		[Fact]
		public void UnsupportedTiffCompressionIsRefused()
		{
			int w = 16, h = 16;
			string path = WriteTiff("lz4.tif", new[] { Noise(w * h * 2, 9) }, w, h, TiffCompression.None);
			var b = File.ReadAllBytes(path);
			// little-endian classic TIFF: set the Compression entry (tag 259) of the first directory to LZ4
			int ifd = BitConverter.ToInt32(b, 4), n = BitConverter.ToUInt16(b, ifd);
			for (int i = 0; i < n; i++)
				if (BitConverter.ToUInt16(b, ifd + 2 + 12 * i) == 259)
					BitConverter.GetBytes((ushort)TiffCompression.LZ4).CopyTo(b, ifd + 2 + 12 * i + 8);
			File.WriteAllBytes(path, b);
			// Load still succeeds; the unsupported compression surfaces only when a frame is
			// decoded, as ApplicationException.
			using (ImageReader reader = ImagingUtility.Load(path))
				Assert.Throws<ApplicationException>(() => reader.GetFrame(0, 0, 0));
		}

		[Fact]
		public void EmbeddedDataReadsTheProgramsOwnBlocksAndBindsNoOtherType()
		{
			int w = 8, h = 8;
			var gate = new Subset { Name = "gate", Objects = new HashSet<Feature>(), GatingRegion = new[] { new PointF(1, 2) } };
			var subsets = new MemoryStream();
			TypeUtil.Serialize(new[] { gate }, subsets);
			var line = new ValbeVio.SVMeasurement.Objects.GVLineAnnotation { MeasurementAnnotationName = "L1", FillColor = Color.Red };
			var other = new MemoryStream();
			// A StringBuilder, written in binary under the ANNOTATIONS tag, is not one of the
			// program's own types, so reading it back has to throw SerializationException.
			TypeUtil.Serialize(new System.Text.StringBuilder("note"), other, SerializationMethod.Binary);
			string path = Path.Combine(dir, "embedded.tif");
			using (var writer = new TiffWriter(path))
			{
				writer.WriteFileHeader();
				writer.WritePage(Noise(w * h * 2, 10), null, w, h, 1, 16, new[] {
					new TagEntry(TiffTag.SUBSETS, subsets.ToArray()),
					new TagEntry(TiffTag.MEASUREANNOTATIONS, DravoNia.Imaging.Codecs.Embedded.Annotations.Encode(new List<IMeasurementAnnotationRegion> { line })),
					new TagEntry(TiffTag.ANNOTATIONS, other.ToArray()) });
			}

			using (var reader = (TiffReader)ImagingUtility.Load(path))
			{
				// GetEmbeddedData returns the object stored under a tag: an array of Subset for
				// SUBSETS and a list of annotation regions for MEASUREANNOTATIONS.
				var back = Assert.Single((Subset[])reader.GetEmbeddedData(TiffTag.SUBSETS));
				Assert.Equal(new object[] { "gate", new PointF(1, 2) }, new object[] { back.Name, back.GatingRegion[0] });
				var annotation = Assert.Single((List<IMeasurementAnnotationRegion>)reader.GetEmbeddedData(TiffTag.MEASUREANNOTATIONS));
				Assert.Equal(new object[] { "L1", Color.Red }, new object[] { annotation.MeasurementAnnotationName, annotation.FillColor });
				Assert.Throws<SerializationException>(() => reader.GetEmbeddedData(TiffTag.ANNOTATIONS));
			}
		}

		[Fact]
		public void Nd2CustomDataReadsTheProgramsTagBlockAndBindsNoOtherType()
		{
			var tagBlock = new MemoryStream();
			TypeUtil.Serialize(new[] { "sheet 1", ImagingUtility.EncodeTags(new Hashtable { { "Stain", "DAPI" } }) }, tagBlock);   // as DraremexNd2.WriteTags
			var dataSets = new MemoryStream();
			// The Hashtable holds a StringBuilder, so this block is expected to yield no Data
			// entry.
			TypeUtil.Serialize(new[] { new Hashtable { { "note", new System.Text.StringBuilder("x") } } }, dataSets);
			// Rewound to its start before EncodeLzma reads it.
			dataSets.Position = 0;
			string path = Path.Combine(dir, "tags.nd2");
			using (var w = new BinaryWriter(File.Create(path)))   // the LimNd2 stand-in's container: one 4x1 8-bit page, two custom data tags
			{
				w.Write("LIMND2-STANDIN-1");
				foreach (int i in new[] { 4, 1, 1, 1, 8, 0, 0, 0, 0, 1, 1, 4, 0, -1, 2 }) w.Write(i);
				// BinaryWriter gives each string a length prefix; each block is its name, an int
				// length, then its bytes.
				w.Write("tag_block"); w.Write((int)tagBlock.Length); w.Write(tagBlock.ToArray());
				// The data sets are LZMA-compressed, then Base64-encoded, then written as UTF-16
				// bytes.
				byte[] cds = System.Text.Encoding.Unicode.GetBytes(Convert.ToBase64String(((MemoryStream)StreamUtil.EncodeLzma(dataSets)).ToArray()));
				w.Write("DRAREMEX: Data Sets"); w.Write(cds.Length); w.Write(cds); w.Write(0);
			}

			using (var reader = new TalridorReader(path))
			{
				// The tag block gives the sheet name and layer 0's Stain tag, while the data-sets
				// block gives no Data entry.
				Assert.Equal(new[] { "sheet 1" }, reader.Info.FovTagSheets);
				Assert.Equal("DAPI", reader.Info.LayerTags[0]["Stain"]);
				Assert.False(reader.EmbeddedData.ContainsKey("Data"));
			}
		}

		[Fact]
		public void PathsReorderFromARotatedOrderAndLeaveTheCallersOrder()
		{
			// Twelve paths for 2 Z, 3 T and 2 C, each named by its z, t and c digits: old has T
			// varying fastest, then C, then Z; want has Z fastest, then T, then C. For example
			// "120" (z 1, t 2, c 0) sits at old index 2+3*(0+2*1) = 8 and want index 1+2*(2+3*0) =
			// 5.
			string[] old = new string[12], want = new string[12];
			for (int z = 0; z < 2; z++) for (int t = 0; t < 3; t++) for (int c = 0; c < 2; c++)
				old[t + 3 * (c + 2 * z)] = want[z + 2 * (t + 3 * c)] = "" + z + t + c;   // XYTCZ to XYZTC
			// Checked afterwards to be unchanged, so Reorder must not write into the caller's
			// order array.
			int[] newOrder = { 0, 1, 2 };
			Assert.Equal(want, FsImageReader.Reorder(old, FsImageReader.GetOrderMapping("XYTCZ"), newOrder, 2, 3, 2));
			Assert.Equal(new[] { 0, 1, 2 }, newOrder);
		}

		[Fact]
		public void TwoFilesOfFourZPlanesReadAsTwoTimePoints()
		{
			var meta = new ImageMetaData(2, 2, 4, 1, 1, 8);
			var paths = new[] { Path.Combine(dir, "t0.ics"), Path.Combine(dir, "t1.ics") };
			// File f holds planes Noise(4, 10f + z), so the second file's Z plane 2 is Noise(4,
			// 12).
			for (int f = 0; f < 2; f++)
				using (var ics = File.Create(paths[f]))
				using (var ids = File.Create(Path.ChangeExtension(paths[f], ".ids")))
					IcsWriter.WriteIcsIds(ics, ids, paths[f], new RawImageReader(new[] { new[] { Noise(4, 10 * f), Noise(4, 10 * f + 1), Noise(4, 10 * f + 2), Noise(4, 10 * f + 3) } }, meta));

			// Order XYZTC with 4, 2 and 1 reads each file as one time point of four Z planes;
			// GetFrame(2, 1, 0) is Z 2 of the second file, which matches a fresh Noise(4, 12)
			// because Noise is fixed by its seed.
			using (var reader = new FsImageReader(paths, "XYZTC", 4, 2, 1))
				Assert.Equal(Noise(4, 12), reader.GetFrame(2, 1, 0));
		}

		[Fact]
		public void OmeBinDataIsExtractedToTheFilesTheXmlNames()
		{
			string input = Path.Combine(dir, "in.ome"), output = Path.Combine(dir, "out.ome");
			File.WriteAllText(input, "<OME><Image Name=\"cells\"><Pixels SizeX=\"2\" SizeY=\"2\" PixelType=\"uint8\" DimensionOrder=\"XYZTC\">"
				+ "<BinData>" + Convert.ToBase64String(new byte[] { 1, 2, 3, 4 }) + "</BinData></Pixels></Image></OME>");
			// The output XML gets a BinaryFile element whose FileName names a file beside the
			// output holding the decoded bytes.
			OmeXmlReader.ExtractBinData(input, output);

			// Matched by local name, so the lookup works whether or not the output XML uses a
			// namespace.
			var file = System.Xml.Linq.XDocument.Load(output).Root.Descendants().First(e => e.Name.LocalName == "BinaryFile");
			Assert.Equal(new byte[] { 1, 2, 3, 4 }, File.ReadAllBytes(Path.Combine(dir, (string)file.Attribute("FileName"))));
		}

		[Fact]
		public void OmeDoublePlaneIsExtractedWhole()
		{
			string input = Path.Combine(dir, "in.ome"), output = Path.Combine(dir, "out.ome");
			// Two doubles, 16 bytes, so the 8-byte samples must be extracted whole.
			byte[] plane = BitConverter.GetBytes(1.5).Concat(BitConverter.GetBytes(-2.25)).ToArray();
			File.WriteAllText(input, "<OME><Image Name=\"cells\"><Pixels SizeX=\"2\" SizeY=\"1\" PixelType=\"double\" DimensionOrder=\"XYZTC\">"
				+ "<BinData>" + Convert.ToBase64String(plane) + "</BinData></Pixels></Image></OME>");
			OmeXmlReader.ExtractBinData(input, output);

			var file = System.Xml.Linq.XDocument.Load(output).Root.Descendants().First(e => e.Name.LocalName == "BinaryFile");
			Assert.Equal(plane, File.ReadAllBytes(Path.Combine(dir, (string)file.Attribute("FileName"))));
		}

		[Fact]
		public void OnePlaneIsNotSavedOverAFileOfSeveralZPlanes()
		{
			var pages = new[] { Noise(8, 1), Noise(8, 2) };
			// Both files hold the same two Z planes, so the reader sees 2 Z planes at each of 2
			// time points.
			var paths = new[] { WriteTiff("t0.tif", pages, 2, 2, TiffCompression.None), WriteTiff("t1.tif", pages, 2, 2, TiffCompression.None) };
			using (var reader = new FsImageReader(paths, "XYZTC", 2, 2, 1))
			{
				// Writing one plane over a file of several Z planes throws
				// InvalidOperationException, and that file's plane 1 still reads back as written.
				Assert.Throws<InvalidOperationException>(() => reader.SetFrame(0, 1, 0, new byte[8]));
				Assert.Equal(pages[1], reader.GetFrame(1, 1, 0));
			}
		}

		[Fact]
		public void OmeDisplayOptionsLeaveOutAnOutputWithNoChannel()
		{
			// The last output is -1, leaving it with no channel; the second output shows channel 1
			// with black level 20 and white level 220.
			var mix = new DisplayMix(new[] { new[] { 10, 0, 200, 255 }, new[] { 20, 0, 220, 255 } }, 0, 1, -1);
			string xml = ((OmeXmlReader)Activator.CreateInstance(typeof(OmeXmlReader), true)).WriteDisplayOptions(mix, "");   // its constructor is private
			Assert.Contains("<GreenChannel ChannelNumber=\"1\" BlackLevel=\"20\" WhiteLevel=\"220\" />", xml);
			Assert.DoesNotContain("BlueChannel", xml);
		}

		[Fact]
		public void OmeImageNamedWithTheMasksSuffixIsAMaskLayer()
		{
			var info = new ImageMetaData(2, 2, 1, 8);
			// An image whose name ends in " (Masks)" becomes a layer of type 1 and is not counted
			// as a channel.
			OmeXmlReader.LoadTiffData("<OME><Image Name=\"a.nd2 - b (Masks)\"><Pixels SizeX=\"2\" SizeY=\"2\" SizeC=\"1\"><TiffData IFD=\"0\"/></Pixels></Image></OME>", info);
			Assert.Equal(new[] { 1 }, info.LayerTypes);
			Assert.Equal(0, info.Channels);
		}

		[Fact]
		public void Nd2WriterForANewFileTakesItsTemplateFromTheListsSourceFile()
		{
			string src = Path.Combine(dir, "src.nd2"), dst = Path.Combine(dir, "new.nd2");
			using (var w = new BinaryWriter(File.Create(src)))   // the LimNd2 stand-in's container: one 4x1 8-bit page, no custom data
			{
				w.Write("LIMND2-STANDIN-1");
				foreach (int i in new[] { 4, 1, 1, 1, 8, 0, 0, 0, 0, 1, 1, 4, 0, -1, 0, 0 }) w.Write(i);
			}
			var field = new Field { Name = "fov", BasePrecision = 8 };
			field.AddChannel(new DravoNia.Imaging.Image(field, 4, 1, 1, 1, 8) { Name = "DAPI" });
			var flist = new FieldList(field);
			// The list's Uri tag names the source file, which the writer for a new file opens as
			// its template reader.
			flist.Tags["Uri"] = src;
			using (var writer = new TalridorWriter(dst, flist))
				Assert.Equal(new[] { src }, writer.TemplateReader.Connections);
			// The destination file exists once the writer has been disposed.
			Assert.True(File.Exists(dst));
		}
	}

	static class ArrayExt
	{
		/// <summary>
		/// Copies count bytes from start into a new array; Buffer.BlockCopy throws if that range
		/// runs past the end of a.
		/// </summary>
		public static byte[] AsSpanCopy(this byte[] a, int start, int count) { var r = new byte[count]; Buffer.BlockCopy(a, start, r, 0, count); return r; }
	}
}
