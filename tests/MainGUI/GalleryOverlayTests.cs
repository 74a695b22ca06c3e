using System;
using System.Drawing;
using DravoNia.Imaging;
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
    }
}
