/*
 * Builds small fields with one channel plus objects, copies them, and checks that the copies are
 * correctly linked. Clone returns two maps: idmap takes an original ID to the copy's ID, and
 * objmap takes that copy ID to the copied model. Chaining them as objmap[idmap[id]] therefore
 * finds the copy of any original. Crop is checked twice: when given a list of sample IDs it keeps
 * only those objects, and when given a time range it shifts a trajectory's frames so they start at
 * the range start.
 */
using System;
using System.Collections.Generic;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using DravoNia.Imaging;
using DravoNia.Modeling;
using Xunit;

namespace ValbeVio.Tests.Imaging
{
	/// <summary>Copying a field for "copy fields": the id maps that carry measurements over to the copy.</summary>
	public class FieldCopyTests
	{
		[Fact]
		public void CopyMapsFieldChannelAndObjectsToTheirCopies()
		{
			var field = new Field { Name = "fov", BasePrecision = 8, ID = Guid.NewGuid() };
			var chan = new Image(field, 4, 3, 1, 1, 8) { ID = Guid.NewGuid() };
			// A 4×3 plane at 8 bits holds 12 bytes.
			chan.SetPixels(0, 0, new byte[12]);
			field.AddChannel(chan);
			var obj = new Feature { Field = field, XY = new Point(1, 1), ID = Guid.NewGuid() };
			field.Objects.Add(obj);

			Dictionary<Guid, Guid> idmap;
			Dictionary<Guid, IModel> objmap;
			// The copy's own Field, channel and objects must all be reachable through the two out
			// maps.
			Field copy = field.Clone(ZTRange.Infinite, false, new Rectangle(0, 0, 4, 3), true, true, true, true, true, true, out idmap, out objmap, null);

			// Assert.Same checks reference identity, so the entry found in the map must be the
			// very object that Clone returned.
			Assert.Same(copy, objmap[idmap[field.ID]]);
			Assert.Same(copy.GetChannel(0), objmap[idmap[chan.ID]]);
			var objCopy = (Feature)objmap[idmap[obj.ID]];
			// The copied object must point at the copy, not at the original field.
			Assert.Same(copy, objCopy.Field);
			Assert.Contains(objCopy, copy.Objects);
		}

		[Fact]
		public void CropBySampleIdsKeepsOnlyThoseObjects()
		{
			var field = new Field { Name = "fov", BasePrecision = 8, ID = Guid.NewGuid() };
			var chan = new Image(field, 4, 3, 1, 1, 8) { ID = Guid.NewGuid() };
			chan.SetPixels(0, 0, new byte[12]);
			field.AddChannel(chan);
			var kept = new Feature { Field = field, XY = new Point(1, 1), ID = Guid.NewGuid() };
			field.Objects.Add(kept);
			field.Objects.Add(new Feature { Field = field, XY = new Point(2, 2), ID = Guid.NewGuid() });

			// An empty rectangle is used here, so the list of sample IDs decides what survives.
			// Only kept's ID is listed, so the second object is dropped.
			Field copy = field.Crop(ZTRange.Infinite, Rectangle.Empty, true, new List<int> { kept.SampleID });

			var only = Assert.Single(copy.Objects);
			Assert.Equal(kept.XY, only.XY);
		}

		[Fact]
		public void CopyKeepsATrackThatMissesAFrame()
		{
			// A track found at T=0, lost at T=1 and found again at T=2.
			var field = new Field { Name = "fov", BasePrecision = 8, ID = Guid.NewGuid() };
			// The fifth argument is the number of time frames, so the field has frames T=0, 1 and
			// 2.
			field.AddChannel(new Image(field, 4, 3, 1, 3, 8) { ID = Guid.NewGuid() });
			var p0 = new Feature(field, null, new System.Drawing.RectangleF(0, 0, 1, 1)) { Type = FeatureType.Trajectory };
			// p0 keeps the default T, which the assertion at 131 shows is 0. p2 is linked to it
			// across the empty frame T=1.
			var p2 = new Feature(field, null, new System.Drawing.RectangleF(2, 1, 1, 1)) { Type = FeatureType.Trajectory, Predecessor = p0, T = 2 };
			p0.Successor = p2;
			field.AddObject(p0);
			field.AddObject(p2);

			// Over the infinite range, the gap does not split the track. It stays one trajectory
			// with T 0 followed by T 2.
			Feature head = Assert.Single(field.Crop(ZTRange.Infinite, true).GetTrajectories());
			Assert.Equal(new[] { 0, 2 }, new[] { head.T, head.Successor.T });

			// From T=1 on, the copy starts with the point of T=2, which is T=1 of the copy.
			head = Assert.Single(field.Crop(new ZTRange(1, 2), true).GetTrajectories());
			// Cropping to frames 1–2 drops p0 at T=0. It also shifts times by the range start, so
			// p2's T=2 becomes 2 − 1 = 1, and the new head has nothing after it.
			Assert.Equal(1, head.T);
			Assert.Null(head.Successor);
		}
	}
}
