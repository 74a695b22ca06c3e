/*
 * Saves a two-channel field with a mask and one object as ICS through MultiSaveOp, loads it back
 * through MultiLoadOp, and checks that channels, mask and object extent survive.
 */
using System;
using System.IO;
using System.Linq;
using DravoNia.Imaging;
using DravoNia.Imaging.Codecs;
using DravoNia.Modeling;
using DravoNia.Utility;
using Xunit;

namespace ValbeVio.Tests.Codecs
{
	public class DraremexIcsTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "codecs-" + Guid.NewGuid().ToString("N"));

		public DraremexIcsTests() { Directory.CreateDirectory(dir); }
		public void Dispose() { try { Directory.Delete(dir, true); } catch { } }

		[Fact]
		public void IcsSaveAndLoadThroughTheOperators()
		{
			var f = DraremexTiffTests.MakeField(8, 6);
			f.AddObject(new Feature(f, null, new System.Drawing.RectangleF(0, 0, 4, 3)) { Type = FeatureType.Object });
			string path = Path.Combine(dir, "field.ics");
			MultiSaveOp.Encode(f, path, false, 0, false, true, new DummyModelManager(), new DummyJobController());
			// Saving an .ics file must also write a companion .ids file next to it.
			Assert.True(File.Exists(Path.ChangeExtension(path, "ids")));

			Subset[] subsets;
			var back = MultiLoadOp.Load(path, new DummyModelManager(), false, true, true, out subsets, new DummyJobController()).Fields[0];
			Assert.Equal(2, back.Channels.Count);
			for (int c = 0; c < 2; c++)
				Assert.Equal(((Image)f.Channels[c]).GetPixels(0, 0, false), ((Image)back.Channels[c]).GetPixels(0, 0, false));
			Assert.Equal(1, back.Masks.Count);
			Assert.Equal(((Image)f.Masks[0]).GetPixels(0, 0, false), ((Image)back.Masks[0]).GetPixels(0, 0, false));
			// The object was added with width 4, so it must come back with that extent.
			Assert.Equal(4.0, back.Objects.Single().Extent.Width);
		}
	}
}
