/*
 * Encodes and decodes the embedded blob codecs of the TIFF container in memory and checks what
 * comes back. Volume objects should keep their fields and voxel stack, a one-bit mask chunk should
 * yield the plane asked for, and annotation blocks should restore only the program's own
 * annotation types. Label subsets should be built even when the template defines no labels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using DravoNia.Imaging;
using DravoNia.Imaging.Codecs.Embedded;
using DravoNia.Imaging.Interfaces;
using ValbeVio.SVMeasurement.Objects;
using FENDEVO;
using Xunit;

namespace ValbeVio.Tests.Codecs
{
	/// <summary>Blob codecs of the TIFF container that the field round trip does not reach.</summary>
	public class EmbeddedTests
	{
		[Fact]
		public void VolumeObjectsRoundTrip()
		{
			// Two 5-by-3 planes; only the first carries voxels, at index 0 (x 0, y 0) and index 7
			// (x 2, y 1).
			var stack = new SVImageStack(2);
			var voxels = new byte[5 * 3];
			voxels[0] = voxels[7] = 200;
			stack.SetImage(new SVImage(voxels, 5, 3), 0);
			stack.SetImage(new SVImage(new byte[5 * 3], 5, 3), 1);
			var vol = new VolumeObject(stack, Color.FromArgb(128, 10, 20, 30)) { ID = Guid.NewGuid(), X = 4, Y = 6, Z = 1, MaskID = Guid.NewGuid() };

			var ms = new MemoryStream();
			Volumes.Encode(ms, new[] { vol });
			// Encode leaves the stream at its end, so it is rewound before Decode reads it.
			ms.Position = 0;
			var back = Volumes.Decode(ms)[0];

			Assert.Equal(new object[] { vol.ID, 4, 6, 1, vol.MaskID, vol.Color }, new object[] { back.ID, back.X, back.Y, back.Z, back.MaskID, back.Color });
			Assert.Equal(2, back.Stack.NumImages);
			var data = new byte[15];
			System.Runtime.InteropServices.Marshal.Copy(back.Stack.GetImage(0).GetDataPtr(), data, 0, 15);
			// The decoded first plane is expected to hold 255 where the input held 200 and 0
			// elsewhere, so only which voxels were set survives, not their value.
			Assert.Equal(new byte[] { 255, 0, 0, 0, 0, 0, 0, 255, 0, 0, 0, 0, 0, 0, 0 }, data);
		}

		[Fact]
		public void OneBitMaskChunkReadsTheAskedPlane()
		{
			var chunk = new MaskChunk { Bits = 1, Compression = MaskCompression.NoCompression, Size = 8, RawSize = 8 };
			chunk.Set4D(0, 2, 0, 2, 0, 2, 0, 1);
			var dst = new byte[4];
			// Reading plane 1 of the eight raw bytes should report 4 bytes and return the last
			// four (0, 1, 1, 0), not the first four (1, 0, 0, 1).
			Assert.Equal(4, chunk.Read2D(new MemoryStream(new byte[] { 1, 0, 0, 1, 0, 1, 1, 0 }), chunk.Bounds, 1, 0, dst, chunk.Bounds));
			Assert.Equal(new byte[] { 0, 1, 1, 0 }, dst);
		}

		[Fact]
		public void AnnotationBlocksReadBackTheProgramsAnnotationsAndNoOtherType()
		{
			var line = new GVLineAnnotation { Start = new PointF(1, 2), End = new PointF(4, 6), MeasurementAnnotationName = "L1", FillColor = Color.Red, MeasurementType = DravoNia.Imaging.Enums.MeasurementType.Distance };
			var back = Annotations.Decode(Annotations.Encode(new List<IAnnotationRegion> { line, new AngleAnnotation() }));
			Assert.Equal(new[] { typeof(GVLineAnnotation), typeof(AngleAnnotation) }, back.ConvertAll(a => a.GetType()));
			// The line runs from (1, 2) to (4, 6), so its measurement is the hypotenuse of 3 and
			// 4, which is 5.
			Assert.Equal(5.0, back[0].Measurement, 6);

			var measured = Annotations.Decode(Annotations.Encode(new List<IMeasurementAnnotationRegion> { line }));
			Assert.Equal("L1", ((GVLineAnnotation)Assert.Single(measured)).MeasurementAnnotationName);

			var other = new MemoryStream();
			new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(other, new System.Text.StringBuilder("note"));
			// A binary-formatted object of another type, here a StringBuilder, must make Decode
			// throw rather than return it.
			Assert.Throws<SerializationException>(() => Annotations.Decode(other.ToArray()));
		}

		[Fact]
		public void SubsetsOfALabelTemplateWithoutLabelsHoldEveryLabelledObject()
		{
			var obj = new Feature();
			var lm = new ObjectLabelManager { LabelTmpl = new LabelTemplate() };
			lm.LabelTable[obj] = new ObjectLabel("A", Color.Red);
			var subset = Assert.Single(DravoNia.Imaging.Codecs.Embedded.Rois.BuildSubsets(lm, new[] { obj }, "Manual"));
			Assert.Equal("A", subset.Name);
			Assert.Same(obj, Assert.Single(subset.Objects));
		}
	}
}
