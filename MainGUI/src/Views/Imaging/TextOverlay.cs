/*
 * Lays out and draws one outlined text label on a gallery image. Layout must run before Draw: it
 * sizes the label box as the text plus margins, places it at the zoomed position or by alignment,
 * and records where the text goes. Draw paints only if the last layout succeeded.
 */
using System.Drawing;
using System.Drawing.Imaging;
using DravoNia.Imaging;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Views.Imaging
{
    public class TextOverlay : IGalleryOverlay
    {
        public string Text = "";

        public virtual void Dispose()
        {
        }

        public Font Font { get; set; }

        public int Margin { get; set; }

        #region Layout / Paint

        public Point PositionUnscaled { get; set; }

        public bool StayVisible { get; set; }

        public ContentAlignment Alignment { get; set; }

        protected Point textPos;

        public virtual void Update(Field fov, DravoNia.Imaging.Image image, int z, int t)
        {
        }

        public virtual Rectangle Layout(Graphics g, Rectangle viewPort, float zoom, bool skipExtremeSizes)
        {
            // Reset first, so a rejected layout leaves Draw with nothing to paint.
            textPos = DrawUtil.NaPoint;
            Size margin = OverlayLayer.GetMargin(Margin, viewPort.Size);
            Size size = DrawUtil.Add(OverlayLayer.MeasureText(g, Font, Text), margin.Width * 2, margin.Height * 2);
            Point pos = OverlayLayer.Align(Point.Round(DrawUtil.Scale(PositionUnscaled, zoom)), StayVisible, Alignment, viewPort, size);
            var res = new Rectangle(pos, size);
            if (skipExtremeSizes && !OverlayLayer.IsSizeOk(viewPort, res))
                return Rectangle.Empty;
            // Example: margin 10 x 10, text 40 x 15 and pos (100, 50) give a 60 x 35 box with the
            // text at (110, 60).
            textPos = DrawUtil.Add(pos, margin);
            return res;
        }

        public virtual void Draw(Graphics g)
        {
            if (DrawUtil.IsNaPoint(textPos)) return;
            OverlayLayer.DrawText(g, Font, Text, textPos.X, textPos.Y);
        }

        public virtual Rectangle LayoutAndDrawClipped(Graphics g, Rectangle viewPort, float zoom, bool skipExtremeSizes)
        {
            var layout = Layout(g, viewPort, zoom, skipExtremeSizes);
            if (!layout.IsEmpty)
            {
                // Clipping to the viewport stops a label that overhangs its edge from drawing
                // outside it; the clip is cleared afterwards.
                g.SetClip(viewPort);
                Draw(g);
                g.ResetClip();
            }
            return layout;
        }

        #endregion
    }
}
