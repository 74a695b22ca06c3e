/*
 * Holds a transparent 32-bit ARGB bitmap that images are drawn onto as an overlay. It also
 * supplies static helpers that measure text, draw it with an outline and place it inside a clip
 * rectangle. Setting Size replaces the bitmap and clears it, and Cleanup disposes it when the
 * layer is disposed.
 */
using System.Drawing;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Views.Imaging
{
	public class OverlayLayer : MTDisposableBase
    {
        #region Bitmap Management

        Bitmap overlay;

        /// <summary>
        /// After cleanup the bitmap is null, so the layer must not be drawn on or sized again.
        /// </summary>
        protected override void Cleanup()
        {
            if (overlay != null)
            {
                overlay.Dispose();
                overlay = null;
            }
        }

        public Bitmap Overlay => overlay;

        public Size Size
        {
            get { return overlay.Size; }
            set
            {
                // The new bitmap is allocated before the old one is disposed. Clear then makes it
                // fully transparent, so earlier contents are not kept.
                Bitmap previous = overlay;
                overlay = new Bitmap(value.Width, value.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                if (previous != null)
                    previous.Dispose();
                Clear();
            }
        }

        public OverlayLayer(Size size)
        {
            Size = size;
        }

        #endregion

        # region Rendering

        public void Clear()
        {
            using (Graphics graph = Graphics.FromImage(overlay))
            {
                graph.Clear(Color.Transparent);
            }
        }

        /// <summary>
        /// Draws the image at its own pixel size with its top-left corner at location; the other
        /// overload scales the image to fill the rectangle.
        /// </summary>
        public void DrawOverlay(Bitmap image, Point location)
        {
            using (Graphics graph = Graphics.FromImage(overlay))
            {
                graph.DrawImageUnscaled(image, location);
            }
        }

        public void DrawOverlay(Bitmap image, Rectangle region)
        {
            using (Graphics graph = Graphics.FromImage(overlay))
            {
                graph.DrawImage(image, region);
            }
        }

        #endregion

        #region Helper for LayoutAndDraw()

        public static Size MeasureText(Graphics g, Font font, string text)
        {
            // Rounds the measured size up and adds 2 to each side, matching the widest offset
            // DrawText uses (2 * border, at most 2), e.g. 37.2 x 12.6 becomes 40 x 15.
            return DrawUtil.Add(DrawUtil.Round(g.MeasureString(text, font), Rounding.Ceiling), 2, 2);
        }

        public static void DrawText(Graphics g, Font font, string text, int x, int y)
        {
            Brush foreground = Brushes.Black;
            // The border shrinks as the transform scales up and is capped at 1 unit: at scale 2 it
            // is 0.5, at scale 0.5 it stays 1.
            float border = System.Math.Min(1.0f / DrawUtil.MinScale(g.Transform), 1.0f);
            // Four black copies offset left, right, up and down around (x + border, y + border)
            // form an outline. The white copy drawn last at that centre stays readable on any
            // background.
            g.DrawString(text, font, foreground, x, y + border);
            g.DrawString(text, font, foreground, x + border + border, y + border);
            g.DrawString(text, font, foreground, x + border, y);
            g.DrawString(text, font, foreground, x + border, y + border + border);
            g.DrawString(text, font, Brushes.White, x + border, y + border);
        }

        public static bool IsSizeOk(Rectangle clip, Rectangle content, int factor = 1)
        {
            // factor scales the content before the comparison, e.g. factor 2 needs a clip twice as
            // wide and twice as high.
            return content.Width * factor <= clip.Width && content.Height * factor <= clip.Height;
        }

        public static Point Align(Point position, bool stayVisible, ContentAlignment alignment, Rectangle clip, Size content)
        {
            // An explicit position wins, and with stayVisible it is clamped so the content box
            // lies inside clip. Without a position, the content is placed inside clip by
            // alignment.
            if (!DrawUtil.IsNaPoint(position))
            {
                if (stayVisible)
                {
                    position.X = position.X.Clamp(clip.X, clip.Right - content.Width);
                    position.Y = position.Y.Clamp(clip.Y, clip.Bottom - content.Height);
                }
                return position;
            }
            else return DrawUtil.AlignInside(alignment, content, clip);
        }

        public static Size GetMargin(int defaultMargin, Size visible)
        {
            // Each axis separately falls back to a 5-pixel margin when the visible extent is under
            // 50, e.g. visible 40 x 200 with default 10 gives 5 x 10.
            return new Size(
                visible.Width < 50 ? 5 : defaultMargin,
                visible.Height < 50 ? 5 : defaultMargin
                );
        }

        #endregion
    }
}
