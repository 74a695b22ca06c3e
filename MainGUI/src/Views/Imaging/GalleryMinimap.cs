using System;
using System.Drawing;

namespace ValbeVio.MainGUI.Views.Imaging
{
    /// <summary>
    /// Small overview drawn in a corner of a gallery: the whole context as a box with the visible
    /// camera rectangle inside it. Written from the gallery's callers.
    /// </summary>
    public class GalleryMinimap
    {
        private readonly IMiniMapContext context;

        public int MaxSide = 120;
        public int Margin = 8;

        public GalleryMinimap(IMiniMapContext context)
        {
            this.context = context;
        }

        /// <summary>Where the minimap is drawn on a control of the given client size.</summary>
        public Rectangle Bounds { get; private set; }

        public bool ContainsPoint(Point p)
        {
            return Bounds.Contains(p);
        }

        private float Scale
        {
            get
            {
                Size ext = context.ContextExtent;
                return ext.Width <= 0 || ext.Height <= 0 ? 0f : Math.Min((float)MaxSide / ext.Width, (float)MaxSide / ext.Height);
            }
        }

        /// <summary>Lays the minimap out at the bottom right of the client area and draws it.</summary>
        public void Draw(Graphics g, Rectangle client)
        {
            float s = Scale;
            if (s <= 0f)
            {
                Bounds = Rectangle.Empty;
                return;
            }
            Size ext = context.ContextExtent;
            int w = Math.Max(1, (int)(ext.Width * s)), h = Math.Max(1, (int)(ext.Height * s));
            Bounds = new Rectangle(client.Right - w - Margin, client.Bottom - h - Margin, w, h);
            using (Brush bg = new SolidBrush(Color.FromArgb(128, Color.Black)))
                g.FillRectangle(bg, Bounds);
            g.DrawRectangle(Pens.Gray, Bounds);
            Point cam = context.CameraTopLeft;
            Size view = context.CameraViewExtent;
            g.DrawRectangle(Pens.Yellow, Bounds.X + cam.X * s, Bounds.Y + cam.Y * s, view.Width * s, view.Height * s);
        }

        /// <summary>Centres the camera on the context point under a minimap point.</summary>
        public void MoveCamera(Point p)
        {
            float s = Scale;
            if (s <= 0f || !ContainsPoint(p))
                return;
            Size view = context.CameraViewExtent;
            context.CameraTopLeft = new Point((int)((p.X - Bounds.X) / s) - view.Width / 2, (int)((p.Y - Bounds.Y) / s) - view.Height / 2);
            context.Invalidate();
        }
    }
}
