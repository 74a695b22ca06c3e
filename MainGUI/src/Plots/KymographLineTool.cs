/*
 * Lets the user draw a line on one field of view in an image gallery. A left press starts the line
 * in the view under the pointer. Dragging appends points, or with Shift held collapses the line to
 * a straight segment from its start. Release ends the stroke and raises LineDrawingFinished.
 * Points are mapped into that field's coordinates with MapToFov, and drags that stray into another
 * view add nothing. DrawLocal paints the stroke only while ShouldDraw is true, and GetLine and
 * GetFOV hand the result to callers.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using ValbeVio.MainGUI.Plots;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;

using DravoNia.Imaging;
using DravoNia.Shared;
using DravoNia.Utility;
using ValbeVio.MainGUI.Views;

namespace ValbeVio.MainGUI.Plots
{
    public class KymographLineTool : GalleryToolUIBase
    {
        /// <summary>
        /// An open polygon in field coordinates. It is null until a press lands inside a view, and
        /// again after ClearLine.
        /// </summary>
        protected Polygon line;
        protected Pen linePen;

        /// <summary>
        /// Gates painting. It is toggled through ShouldDraw so the gallery repaints on a change.
        /// </summary>
        protected bool shouldDraw = false;

        /// <summary>
        /// True from a press that started a line until the next left release. Drags are ignored
        /// while it is false.
        /// </summary>
        protected bool drawing = false;

        /// <summary>
        /// The gallery index of the view the line belongs to. It is -1 until the first press inside
        /// a view.
        /// </summary>
        protected int currentLocale = -1;

        public event EventHandler ActiveChanged;

        public event EventHandler LineDrawingFinished;

        public override string Name
        {
            get
            {
                return "KymographLineTool";
            }
        }

        /// <summary>
        /// ShouldDraw, ClearLine, GetFOV and the mouse handlers all dereference gallery, so this
        /// reports whether they can run.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return gallery != null;
            }
        }

        public override bool Active
        {
            get
            {
                return base.Active;
            }
            set
            {
                // The old value is read before the base setter runs, so ActiveChanged fires only
                // on a real change and not on a repeated assignment.
                bool oldActive = Active;
                base.Active = value;

                if (oldActive != value && ActiveChanged != null)
                {
                    ActiveChanged(this, EventArgs.Empty);
                }
            }
        }

        public bool ShouldDraw
        {
            get
            {
                return shouldDraw;
            }

            set
            {
                // The gallery repaints only when the value changes.
                if (shouldDraw != value)
                {
                    shouldDraw = value;
                    
                        gallery.Refresh();
                    
                }
            }
        }

        public KymographLineTool()
            : base()
        {
            // Alpha 120 of 255 makes the 6-pixel dotted stroke translucent over the image. The
            // round start and arrow end show which way the line was drawn.
            linePen = new Pen(Color.FromArgb(120, Color.AliceBlue), 6);
            linePen.EndCap = LineCap.ArrowAnchor;
            linePen.StartCap = LineCap.Round;
            linePen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
        }

        public void ClearLine()
        {
            base.Clear();
            line = null;

            gallery.Refresh();
        }

        public Polygon GetLine()
        {
            if (line != null)
            {
                // Hands out the result of Clone instead of the held field, or null when nothing
                // has been drawn.
                return (Polygon)line.Clone();
            }
            else
            {
                return null;
            }
        }

        public Field GetFOV()
        {
            Field obj = null;
            // Returns null when no line was started (-1) or when the index is past the gallery's
            // current item count.
            if (currentLocale >= 0 && currentLocale < gallery.ItemCount)
            {
                obj = gallery.Items[currentLocale];
            }

            return obj;
        }

        #region Spatial Selection

        private void StartComposing()
        {
            // The view is found from the current pointer, but the first point comes from the press
            // location. A press outside every view gives -1 and leaves drawing false, so later
            // drags do nothing.
            int locale = gallery.GetView(mouseLocation.X, mouseLocation.Y, false, false);

            if (locale == -1) return;

            currentLocale = locale;

            line = new Polygon();
            line.Closed = false;
            line.Pen = linePen;

            line.Add(gallery.MapToFov(mouseDownLocation, locale));

            drawing = true;
        }


        private void AddRegionPoint()
        {
            int locale = gallery.GetView(mouseLocation.X, mouseLocation.Y, false, false);

            // Points are added only while the pointer stays over the view the line started in.
            if (line != null && locale == currentLocale)
            {
                PointF p1 = gallery.MapToFov(mouseLocation, locale);

                line.Add(p1);

                gallery.Refresh();
            }
        }

        private void SetStraightEndPoint()
        {
            int locale = gallery.GetView(mouseLocation.X, mouseLocation.Y, false, false);

            // Rebuilds the line from its first point and the pointer, dropping any freehand
            // points. A later drag without Shift appends to this two-point line.
            if (line != null && line.Points.Length > 0 && locale == currentLocale)
            {
                PointF start = line.Points[0];
                PointF end = gallery.MapToFov(mouseLocation, locale);

                line = new Polygon();
                line.Closed = false;
                line.Pen = linePen;

                line.Add(start);
                line.Add(end);

                gallery.Refresh();
            }
        }
        #endregion

        protected override bool DrawLocal(int locale, Graphics g, RectangleF clip, int z, int t, float scale)
        {
            if (line != null && ShouldDraw)
            {
                line.Draw(g, clip, z, t, scale);
            }

            return true;
        }

        #region Mouse Events

        protected override void OnMouseDown(PointerEventArgs e)
        {
            base.OnMouseDown(e);

            if (e.Button == MouseButtons.Left)
            {
                StartComposing();
            }
        }

        protected override void OnMouseDrag(PointerEventArgs e, float xwOffset, float ywOffset)
        {
            base.OnMouseDrag(e, xwOffset, ywOffset);

            if (e.Button == MouseButtons.Left && drawing)
            {
                // Either Shift key code counts.
                if (DravoNia.Utility.KeyInfo.IsKeyDown(Keys.ShiftKey) || DravoNia.Utility.KeyInfo.IsKeyDown(Keys.Shift))
                {
                    SetStraightEndPoint();
                }
                else
                {
                    AddRegionPoint();
                }
            }
        }

        protected override void OnMouseUp(PointerEventArgs e)
        {
            base.OnMouseUp(e);

            if (e.Button == MouseButtons.Left)
            {
                // Ends the stroke but keeps the line, so GetLine still returns it. The event fires
                // on every left release, including one that never started a line.
                drawing = false;

                if (LineDrawingFinished != null)
                {
                    LineDrawingFinished(this, EventArgs.Empty);
                }
            }
        }
        #endregion

        public override void Init()
        {
            //do nothing
        }

        public override bool CheckVisible(int locale)
        {
            // Reports every view as visible.
            return true;
        }
    }
}
