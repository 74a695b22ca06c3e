using System;
using System.Drawing;
using DravoNia.Imaging;
using DravoNia.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using Image = DravoNia.Imaging.Image;
using Xunit;

namespace ValbeVio.Tests.MainGUI
{
    /// <summary>The image window gallery's scale overlay, as printing and burning draw it.</summary>
    public class GalleryOverlayTests
    {
        /// <summary>
        /// A field of 0.5 µm pixels drawn at scale 1: the bar is 10 µm, 20 pixels long (plus the pen's round-off).
        /// </summary>
        [Fact]
        public void ScaleBarFollowsTheFieldsResolution()
        {
            var field = new Field { Name = "Cells" };
            field.AddChannel(new Image(field, 200, 60, 1, 1, 8) { Name = "C0", ID = Guid.NewGuid() });
            field.SetBaseRes(DistanceUnit.Micrometers, 0.5, 0.5);
            using (var gallery = new FieldGallery(null, null, new DisplayModel()))
            using (var bmp = new Bitmap(200, 60))
            {
                gallery.ReInit(new[] { field });
                using (Graphics g = Graphics.FromImage(bmp))
                    gallery.DrawScaleOverlay(0, 1, g, new Rectangle(0, 0, 200, 60));
                int lit = 0;
                for (int x = 0; x < 200; x++)
                    if (bmp.GetPixel(x, 48).A != 0)
                        lit++;
                Assert.InRange(lit, 20, 22);
            }
        }

        /// <summary>
        /// An object whose slice holds a small part first and its larger outline second: editing the
        /// outline drawn for it writes back to that outline and leaves the small part where it was.
        /// </summary>
        [Fact]
        public void EditedOutlineIsWrittenBackToItsOwnComponent()
        {
            MainWindow.Get();
            var small = new Outline(new[] { new PointD(0, 0), new PointD(2, 0), new PointD(0, 2) });
            var large = new Outline(new[] { new PointD(10, 10), new PointD(20, 10), new PointD(20, 20), new PointD(10, 20), new PointD(5, 15) });
            var feature = new Feature();
            feature.SetSlice(new Cluster(new FourCoord(5, 5, 0, 0), small, large));
            var overlay = new FeatureOverlay2(feature);

            overlay.GetOuterShape().Points = new[] { new PointF(16, 16), new PointF(26, 16), new PointF(26, 26), new PointF(16, 26) };
            overlay.UpdateModel();

            Cluster slice = feature.GetSlice(0, 0);
            Assert.Equal(new[] { new PointF(5, 5), new PointF(7, 5), new PointF(5, 7) }, slice.GetPoints(0));
            Assert.Equal(new PointF(16, 16), slice.GetPoints(1)[0]);
        }
    }
}
