using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// Draws a bitmap over the field through a 256-entry colour remap table (grey value i maps to
    /// remapTable[i].NewColor); zeroIsTransparent makes value 0 see-through.
    /// </summary>
    public class OverlayImageDrawing : DrawingBase
    {
        protected Bitmap image;
        protected Color color = Color.Empty;
        protected bool zeroIsTransparent = false;
        protected ColorMap[] remapTable = new ColorMap[256];

        public OverlayImageDrawing()
        {
            ResetColorMap();
        }

        public OverlayImageDrawing(Bitmap image) : this()
        {
            this.image = image;
            UpdateColorMap();
        }

        protected void ResetColorMap()
        {
            for (int i = 0; i < remapTable.Length; i++)
            {
                if (remapTable[i] == null) remapTable[i] = new ColorMap();
                remapTable[i].OldColor = Color.FromArgb(i, i, i);
                remapTable[i].NewColor = Color.FromArgb(i, i, i);
            }
        }

        /// <summary>Grey values keep their grey (or the set colour at their intensity); 0 is clear when zeroIsTransparent.</summary>
        protected virtual void UpdateColorMap()
        {
            if (updating > 0 || image == null)
                return;
            ResetColorMap();
            for (int i = 0; i < 256; i++)
            {
                Color c = color.IsEmpty ? Color.FromArgb(i, i, i) : Color.FromArgb(color.R * i / 255, color.G * i / 255, color.B * i / 255);
                remapTable[i].NewColor = Color.FromArgb(i == 0 && zeroIsTransparent ? 0 : 255, c);
            }
        }

        /// <summary>The bitmap drawn.</summary>
        public Bitmap Image
        {
            get { return image; }
        }

        /// <summary>Size of the bitmap (empty without one).</summary>
        public Size Size
        {
            get { return image == null ? Size.Empty : image.Size; }
        }

        public override bool Draw(Graphics g, RectangleF clip, int z, int t, float scale)
        {
            return image != null && Draw(g, Rectangle.Round(new RectangleF(0, 0, image.Width * scale, image.Height * scale)));
        }

        /// <summary>Draws the whole bitmap into dst (SVMeasurement's configuration panels draw their mask so).</summary>
        public bool Draw(Graphics g, Rectangle dst)
        {
            if (!Visible || image == null)
                return false;
            using (ImageAttributes attr = new ImageAttributes())
            {
                attr.SetRemapTable(remapTable);
                if (Opacity < 1f)
                {
                    ColorMatrix cm = new ColorMatrix { Matrix33 = Opacity };
                    attr.SetColorMatrix(cm);
                }
                g.DrawImage(image, dst, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attr);
            }
            return true;
        }

        public override RectangleF GetBounds(int z, int t, float scale)
        {
            return image == null ? RectangleF.Empty : new RectangleF(0, 0, image.Width * scale, image.Height * scale);
        }
    }
}
