using System.Drawing;
using System.Drawing.Imaging;
using DravoNia.Imaging;
using Image = DravoNia.Imaging.Image;

namespace ValbeVio.MainGUI.Views.Imaging
{
    /// <summary>
    /// The mask view of one port of the multi-port viewer: draws the masks of the plane spanned by
    /// its two axes through the point (x, y, z, t).
    /// </summary>
    public class MultiPortMaskView : MaskView
    {
        private readonly Axis horz, vert;
        private int planeX, planeY;
        private PointF location;

        public MultiPortMaskView(Field fov, MaskDisplayModel model, Axis horz, Axis vert)
            : base(fov, model)
        {
            this.horz = horz;
            this.vert = vert;
        }

        /// <summary>Draws the plane through (x, y, z, t) with the port's origin at location.</summary>
        public bool Draw(Graphics g, RectangleF clip, int x, int y, int z, int t, float scale, PointF location)
        {
            planeX = x;
            planeY = y;
            this.location = location;
            return Draw(g, clip, z, t, scale);
        }

        public override PointF Location
        {
            get { return location; }
        }

        protected override Bitmap GetBitmap(Image mask, int z, int t, Rectangle roi, Size dst, int[] argbLut, OnMissing fallback)
        {
            if (horz == Axis.X && vert == Axis.Y)
                return base.GetBitmap(mask, z, t, roi, dst, argbLut, fallback);
            var output = new Bitmap(dst.Width, dst.Height, PixelFormat.Format32bppArgb);
            bool found;
            if (dst.Width == roi.Width && dst.Height == roi.Height)
                found = ImageVis.RenderMaskUnscaledExtended(mask, planeX, planeY, z, t, horz, vert, roi, argbLut, output);
            else if (dst.Width > roi.Width || dst.Height > roi.Height)
                found = ImageVis.RenderMaskResampledExtended(mask, planeX, planeY, z, t, horz, vert, roi, argbLut, output);
            else
                found = ImageVis.RenderMaskDownsampledExtended(mask, planeX, planeY, z, t, horz, vert, roi, argbLut, output);
            if (!found && fallback == OnMissing.ReturnNull)
            {
                output.Dispose();
                return null;
            }
            return output;
        }
    }
}
