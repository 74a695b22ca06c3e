/*
 * Writes mask-edit overlays into a field's mask with MaskEditUtil.CreateMaskFromOverlays, then
 * reads single pixels back. Each test builds a field with one 8-bit channel and a mask attached at
 * index 0, and the overlay names its target mask by MaskID. The final bool picks the direction:
 * true sets the shape's pixels to 255, and false clears them to 0. Square gives a closed
 * four-corner polygon, while the grow overlay names selected objects by sample ID and sets a
 * width.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using DravoNia.Imaging;
using ValbeVio.RalnoTec.Tools.MaskEditTool;
using Image = DravoNia.Imaging.Image;
using Xunit;

namespace ValbeVio.Tests.RalnoTec
{
    /// <summary>Shapes drawn with the mask edit tool written into the field's mask (add, then remove).</summary>
    public class MaskEditTests
    {
        /// <summary>
        /// The square runs from (from, from) to (to, to) and carries the target mask's ID. For
        /// example, 1 to 5 covers pixel (2, 2) but not (6, 6).
        /// </summary>
        static MaskEditOverlay Square(Guid maskID, float from, float to)
        {
            var overlay = new MaskEditOverlay { Shape = new MaskEditShape { MaskID = maskID } };
            overlay.Shape.Poly.Points = new[] { new PointF(from, from), new PointF(to, from), new PointF(to, to), new PointF(from, to) };
            overlay.Shape.Poly.Closed = true;
            return overlay;
        }

        [Fact]
        public void DrawnShapeIsAddedToThenCutFromTheMask()
        {
            var field = new Field();
            var channel = new Image(field, 8, 8, 1, 1, 8) { Name = "C0", ID = Guid.NewGuid() };
            field.AddChannel(channel);
            var mask = new Image(field, 8, 8, 1, 1, 8) { Name = "M0", ID = Guid.NewGuid() };
            field.AddMask(mask, 0);

            MaskEditUtil.CreateMaskFromOverlays(new List<MaskEditOverlay> { Square(mask.ID, 1, 5) }, field, 0, true);
            Assert.Equal(255, mask.GetPixel(2, 2, 0, 0));
            Assert.Equal(0, mask.GetPixel(6, 6, 0, 0));

            // This removal uses the smaller square, 1 to 3. Pixel (2, 2) lies inside both squares
            // and is cleared. Pixel (4, 4) lies only inside the first square and keeps the 255
            // from the add pass.
            MaskEditUtil.CreateMaskFromOverlays(new List<MaskEditOverlay> { Square(mask.ID, 1, 3) }, field, 0, false);
            Assert.Equal(0, mask.GetPixel(2, 2, 0, 0));
            Assert.Equal(255, mask.GetPixel(4, 4, 0, 0));
        }

        [Fact]
        public void ShapeOfAnUnknownMaskChangesNothing()
        {
            var field = new Field();
            var mask = new Image(field, 4, 4, 1, 1, 8) { Name = "M0", ID = Guid.NewGuid() };
            field.AddChannel(new Image(field, 4, 4, 1, 1, 8) { Name = "C0", ID = Guid.NewGuid() });
            field.AddMask(mask, 0);

            // A fresh Guid matches no mask in the field, so the square over 0 to 3 leaves pixel
            // (1, 1) at its initial 0.
            MaskEditUtil.CreateMaskFromOverlays(new List<MaskEditOverlay> { Square(Guid.NewGuid(), 0, 3) }, field, 0, true);
            Assert.Equal(0, mask.GetPixel(1, 1, 0, 0));
        }

        /// <summary>
        /// Touching objects 1 (x 1-2) and 2 (x 3-4) on one row of an 8x1 mask; object 1 is selected in the tracking view and
        /// grown by one pixel: it takes x 0, object 2 keeps its pixels and does not grow to x 5.
        /// </summary>
        [Fact]
        public void GrowingSelectedObjectsGrowsOnlyThoseIntoTheBackground()
        {
            var field = new Field();
            field.AddChannel(new Image(field, 8, 1, 1, 1, 8) { Name = "C0", ID = Guid.NewGuid() });
            var mask = new Image(field, 8, 1, 1, 1, 8) { Name = "M0", ID = Guid.NewGuid() };
            field.AddMask(mask, 0);
            var objects = new List<Feature>();
            foreach (int label in new[] { 1, 2 })
            {
                // With label * 2 - 1 and width 2, object 1 spans x 1 to 2 and object 2 spans x 3
                // to 4. The two SetPixel calls below write each label into the mask at the same
                // columns.
                var f = new Feature(field, null, new RectangleF(label * 2 - 1, 0, 2, 1)) { Type = FeatureType.Object, Label = label };
                f.Tags["Mask"] = mask;
                field.AddObject(f);
                objects.Add(f);
                mask.SetPixel(0, 0, label * 2 - 1, 0, label);
                mask.SetPixel(0, 0, label * 2, 0, label);
            }
            // The width is 1 and only object 1's sample ID is selected, so the grow step touches
            // object 1 alone.
            var grow = new MaskEditOverlay { Shape = new MaskEditShape { MaskID = mask.ID, ShapeType = EditShapeType.imageProcessingOperationSelectedObjects,
                Width = 1, SelectedSampleIDs = new List<int> { objects[0].SampleID } } };

            MaskEditUtil.CreateMaskFromOverlays(new List<MaskEditOverlay> { grow }, field, 0, true);
            var row = new int[8];
            for (int x = 0; x < 8; x++)
                row[x] = mask.GetPixel(x, 0, 0, 0);
            // The trace runs as follows. Object 1 grows left into the background pixel at x 0. Its
            // right neighbour, x 3, already belongs to object 2 and is kept. Object 2 is not
            // selected, so x 5 stays 0.
            Assert.Equal(new[] { 1, 1, 1, 2, 2, 0, 0, 0 }, row);
        }
    }
}
