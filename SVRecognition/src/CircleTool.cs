/*
 * Lets the user draw, pick, delete, copy and paste circles over the views of a gallery. Each
 * circle is stored in a list keyed by the index of the gallery view it belongs to. A left press
 * without Ctrl starts a composition: a zero-radius circle is added at the pressed point, dragging
 * moves its radial point, and releasing the button finishes it and raises CircleCreated. Ctrl plus
 * a right click opens a menu whose handlers all act at the last mouse-down location. Copy and
 * Paste use a static clipboard that every instance of the tool shares.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Imaging;
using DravoNia.Utility;

namespace ValbeVio.SVRecognition
{
    public sealed class CircleTool : GalleryToolUIBase
    {
        /// <summary>
        /// Radial points nearer than this to the center, in field coordinates, are ignored both
        /// while dragging and on release, so the previous radial point stays in place.
        /// </summary>
        const float MIN_CIRCLE_RADIUS = 0.1f;

        private EventHandler<DrawingEventArgs> circleCreated = null;
        public event EventHandler<DrawingEventArgs> CircleCreated
        {
            // The explicit accessors keep handlers in the private delegate that OnCircleCreated
            // invokes.
            add { circleCreated = (EventHandler<DrawingEventArgs>)Delegate.Combine(circleCreated, value); }
            remove { circleCreated = (EventHandler<DrawingEventArgs>)Delegate.Remove(circleCreated, value); }
        }

        public override string Name { get { return "Circle"; } }

        public CircleDrawing ComposedDrawing { get { return composed; } }
        /// <summary>
        /// A composition is in progress exactly while centerPoint holds a real point rather than
        /// DrawUtil.NaPointF.
        /// </summary>
        private bool Composing { get { return !DrawUtil.IsNaPoint(centerPoint); } }

        /// <summary>
        /// When true, starting a new circle first disposes every circle in every view.
        /// </summary>
        public bool OneAtATime = false;

        /// <summary>
        /// Circles per gallery view index; a view with no key has no circles.
        /// </summary>
        private Dictionary<int, List<CircleDrawing>> locals = new Dictionary<int, List<CircleDrawing>>();
        /// <summary>
        /// View index under the last mouse press, or -1 when the press was outside every view; the
        /// circle being composed is added to and removed from this view's list.
        /// </summary>
        private int downLocale = -1;
        private Rectangle downLocaleBounds = Rectangle.Empty;
        private CircleDrawing downCircle = null; // the circle that was mouse downed on
        private Rectangle downCircleRect = Rectangle.Empty; // bounding box info for downCircle at time of mouse down
        /// <summary>
        /// The circle being drawn; it sits in locals from the start of the composition so it is
        /// painted during the drag.
        /// </summary>
        private CircleDrawing composed = null;
        private bool composeGlobal = false;
        private PointF centerPoint = DrawUtil.NaPointF;
        private PointF radialPoint = DrawUtil.NaPointF;

        /// <summary>
        /// Static, so a circle copied in one CircleTool can be pasted through another.
        /// </summary>
        private static CircleDrawing ClipBoardCircle = null;

        private ContextMenuStrip contextMenu;
        /// <summary>
        /// Set on every menu close to whether the keyboard closed it.
        /// </summary>
        private bool menuEscaped;

        /// <summary>
        /// Menu item positions are fixed as 0 label, 1 separator, 2 Delete, 3 Copy, 4 Paste;
        /// OnMouseClick enables items by these indices, so inserting an item shifts them.
        /// </summary>
        public CircleTool()
        {
            contextMenu = new ContextMenuStrip();
            contextMenu.ShowCheckMargin = false;
            contextMenu.ShowImageMargin = false;
            contextMenu.AutoClose = true;
            var menuLabel = new ToolStripLabel("Circle");
            menuLabel.Font = new Font(menuLabel.Font, FontStyle.Bold);
            contextMenu.Items.Add(menuLabel);
            contextMenu.Items.Add(new ToolStripSeparator());
            contextMenu.Items.Add(new ToolStripMenuItem("Delete", null, HandleDeleteRoi));
            contextMenu.Items.Add(new ToolStripMenuItem("Copy", null, HandleCopyRoi));
            contextMenu.Items.Add(new ToolStripMenuItem("Paste", null, HandlePasteRoi));
            contextMenu.Closing += (sender, e) =>  menuEscaped = e.CloseReason == ToolStripDropDownCloseReason.Keyboard;
        }

        private List<CircleDrawing> GetDrawings(Field fov)
        {
            return GetDrawings(gallery.IndexOf(fov));
        }

        private List<CircleDrawing> GetDrawings(int locale)
        {
            var list = new List<CircleDrawing>();
            // Returns a new list, so callers can iterate it while locals changes.
            if (locals.ContainsKey(locale))
                foreach (CircleDrawing d in locals[locale])
                    list.Add(d);
            return list;
        }

        /// <summary>
        /// Hit test: among circles whose bounding box contains the point, picks the one whose
        /// nearest box edge is closest to it, so inner boxes tend to win.
        /// </summary>
        private CircleDrawing GetDrawing(Point screenLoc)
        {
            int index = gallery.GetView(screenLoc.X, screenLoc.Y, false, false);
            if (index < 0) return null;

            PointF relPoint = gallery.MapToFov(screenLoc, index);
            Point pos = relPoint.Round();

            List<CircleDrawing> indexedDrawings = GetDrawings(index);

            int winner = -1;
            int minDist = int.MaxValue;
            for (int i = 0; i < indexedDrawings.Count; i++)
            {
                Rectangle r = indexedDrawings[i].BoundingBox;
                if (r.Contains(pos))
                {
                    // Example at pos (10,50): box (0,0,100,100) gives min(10,90,50,50)=10, while
                    // box (5,40,20,20) gives min(5,15,10,10)=5, so the smaller box wins; on a tie
                    // the earlier circle in the list is kept.
                    int dist = Math.Min(Math.Min(pos.X - r.X, r.Right - pos.X), Math.Min(pos.Y - r.Y, r.Bottom - pos.Y));
                    if (dist < minDist)
                    {
                        winner = i;
                        minDist = dist;
                    }
                }
            }
            // Null when the point is outside every view or no box contains it.
            if (winner < 0) return null;

            return indexedDrawings[winner];
        }

        public CircleDrawing[] GetRois(int locale)
        {
            // Gives new CircleDrawing objects built from the stored ones, or an empty array for a
            // view without circles.
            return Array.ConvertAll<CircleDrawing, CircleDrawing>(GetDrawings(locale).ToArray(), r => new CircleDrawing(r));
        }

        public override void Init()
        {
        }

        protected override void Cleanup()
        {
            base.Cleanup();
            contextMenu.DisposeAndDetach();
        }

        public override void Clear()
        {
            // ClearState runs first so any circle being composed is removed through
            // AbortComposition before the remaining circles are disposed.
            ClearState();
            ClearDrawings();
        }

        private void ClearDrawings()
        {
            foreach (var kvp in locals)
                foreach (CircleDrawing r in kvp.Value)
                    r.Dispose();
            locals.Clear();
            gallery.Refresh();
        }

        protected override void ClearState()
        {
            base.ClearState();
            AbortComposition();
            if (gallery != null)
                gallery.Cursor = Cursors.Default;
        }

        public override void UpdateForReorder(int[] map)
        {
            // The composition is tracked under downLocale, an old index, so it is cleared before
            // the indices change.
            ClearState();
            var newLocals = new Dictionary<int, List<CircleDrawing>>();
            // map[i] is the old index of new position i; for example {2,0,1} moves old view 2's
            // circles to 0, old 0 to 1 and old 1 to 2, and old indices that map never names are
            // not kept.
            for (int i = 0; i < map.Length; i++)
            {
                if (locals.ContainsKey(map[i]))
                    newLocals[i] = locals[map[i]];
            }
            this.locals = newLocals;
        }

        protected override bool DrawLocal(int locale, Graphics g, RectangleF clip, int z, int t, float scale)
        {
            bool refresh = false;
            if (locals.ContainsKey(locale))
            {
                for (int j = 0; j < locals[locale].Count; j++)
                    refresh |= locals[locale][j].Draw(g, clip, z, t, scale);
            }
            return refresh;
        }

        public override bool CheckVisible(int locale)
        {
            return locals.ContainsKey(locale) && locals[locale].Count > 0;
        }

        private void Add(CircleDrawing r, int locale, bool global)
        {
            if (locals.ContainsKey(locale))
                locals[locale].Remove(r);    // prevent dupes

            if (!locals.ContainsKey(locale))
                locals[locale] = new List<CircleDrawing>();
            locals[locale].Add(r);
            gallery.Refresh();
        }

        /// <summary>
        /// A null roi is ignored; the roi is disposed even when the view's list does not hold it.
        /// </summary>
        private void Remove(CircleDrawing roi, int locale)
        {
            if (roi ==  null) return;

            if (locals.ContainsKey(locale))
                locals[locale].Remove(roi);
            roi.Dispose();
        }

        private void StartComposition()
        {
            // Ends any pending composition and applies OneAtATime before the new circle is placed.
            AbortComposition();
            if (OneAtATime) ClearDrawings();

            // A press outside every view leaves no composition, so Composing stays false.
            if (downLocale < 0)
            {
                centerPoint = DrawUtil.NaPointF;
                return;
            }

            centerPoint = gallery.MapToFov(mouseLocation, downLocale);
            composed = new CircleDrawing(true);
            composed.CenterPoint = centerPoint;
            // Center and radial points are equal, so the circle starts with zero radius and grows
            // as OnMouseDrag moves the radial point.
            composed.RadialPoint = centerPoint;
            composeGlobal = KeyInfo.IsKeyDown(Keys.ShiftKey);
            Add(composed, downLocale, composeGlobal);
            Focused = true;
        }

        public void AbortComposition()
        {
            if (!Composing) return;

            // Removes and disposes the preview circle from the list of downLocale.
            Remove(composed, downLocale);
            composed = null;
            centerPoint = DrawUtil.NaPointF;

            gallery.Refresh();
        }

        private void FinishComposition()
        {
            if (composed == null) return;
            // An empty circle is discarded instead of being reported.
            if (composed.IsEmpty)
            {
                AbortComposition();
                return;
            }

            radialPoint = gallery.MapToFov(mouseLocation, downLocale);
            // The release point replaces the radial point only if it maps into the view and lies
            // at least MIN_CIRCLE_RADIUS from the center; otherwise the last drag value stays.
            if (!DrawUtil.IsNaPoint(radialPoint) && DrawUtil.GetDist(centerPoint, radialPoint) >= MIN_CIRCLE_RADIUS)
                composed.RadialPoint = radialPoint;
            centerPoint = DrawUtil.NaPointF;
            // The finished circle stays in locals; only the composition state is reset.
            OnCircleCreated(new DrawingEventArgs(composed));
            composed = null;
        }

        private void OnCircleCreated(DrawingEventArgs e)
        {
            // The first circle created while the clipboard is empty becomes the clipboard, so
            // Paste is available before any Copy.
            if (ClipBoardCircle == null && e.Drawing is CircleDrawing)
                ClipBoardCircle = e.Drawing as CircleDrawing;
            if (circleCreated != null) circleCreated(this, e);
        }

        private void UpdateCursor()
        {
        }

        protected override void OnMouseMove(PointerEventArgs e, float xwOffset, float ywOffset)
        {
            UpdateCursor();
        }

        protected override void OnMouseDown(PointerEventArgs e)
        {
            downLocale = gallery.GetView(mouseLocation.X, mouseLocation.Y, true, true);
            // Rectangle at the origin sized to the pressed view's BaseGrid, or empty when no view
            // was hit.
            downLocaleBounds = downLocale < 0 ? Rectangle.Empty : new Rectangle(Point.Empty, gallery.Items[downLocale].BaseGrid);

            if (e.Button == MouseButtons.Left)
            {
                // Ctrl plus a left press picks an existing circle instead of starting a new one,
                // and records its bounding box at that moment.
                if ((Control.ModifierKeys & Keys.Control) == 0)
                    StartComposition();
                else
                {
                    downCircle = GetDrawing(mouseLocation);
                    if (downCircle != null)
                        downCircleRect = downCircle.BoundingBox;
                }
            }
        }

        protected override void OnMouseDrag(PointerEventArgs e, float xOffset, float yOffset)
        {
            if (Composing)
            {
                var ptest = gallery.MapToFov(mouseLocation, downLocale);

                // Positions outside the view or too near the center leave the radius unchanged.
                if (DrawUtil.IsNaPoint(ptest) || DrawUtil.GetDist(centerPoint, ptest) < MIN_CIRCLE_RADIUS)
                    return;

                composed.RadialPoint = ptest;
				
			}
			gallery.Refresh();
		}

		protected override void OnMouseUp(PointerEventArgs e)
		{
            if (e.Button == MouseButtons.Left)
            {
                FinishComposition();
                // Runs even when FinishComposition returned early, so Composing is false after
                // every left release.
                centerPoint = DrawUtil.NaPointF;
            }
		}

		protected override void OnMouseClick(PointerEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				// The menu opens only for Ctrl plus a right click and only when it is not already
				// showing.
				if (!contextMenu.Visible && (Control.ModifierKeys & Keys.Control) != 0)
				{
                    // Delete and Copy need a circle under the press point, and Paste needs a
                    // clipboard circle.
                    bool deleteItemStatus = GetDrawing(mouseDownLocation) != null;
                    contextMenu.Items[2].Enabled = deleteItemStatus;
                    contextMenu.Items[3].Enabled = deleteItemStatus;
                    contextMenu.Items[4].Enabled = ClipBoardCircle != null;
                    contextMenu.Show(gallery, mouseDownLocation);
				}
			}
		}

        private void HandleDeleteRoi(object sender, EventArgs e)
		{
			ToolStripMenuItem item = sender as ToolStripMenuItem;
			// Acts only when invoked from a menu item.
			if (item == null) return;

            // Uses the same mouse-down point and view lookup as GetDrawing, so the circle found
            // there is removed from the list of the view it was found in.
            Remove(GetDrawing(mouseDownLocation), gallery.GetView(mouseDownLocation.X, mouseDownLocation.Y, false, false));

            gallery.Refresh();
        }

        private void HandleCopyRoi(object sender, EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            if (item == null) return;

            CircleDrawing gotcha = GetDrawing(mouseDownLocation);
            // Stores the same instance, not a copy; when nothing is under the point the clipboard
            // becomes null and Paste is disabled on the next menu.
            ClipBoardCircle = gotcha == null ? null : (CircleDrawing)gotcha;
        }

        private void HandlePasteRoi(object sender, EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            if (item == null) return;

            if (ClipBoardCircle == null) return;

            int locale = gallery.GetView(mouseDownLocation.X, mouseDownLocation.Y, false, false);
            if (locale < 0) return;

            // Pastes a new circle built from the clipboard one and centers it on the press point
            // rounded to whole units.
            CircleDrawing circle = new CircleDrawing(ClipBoardCircle);
            circle.CenterPoint = gallery.MapToFov(mouseDownLocation, locale).Round();

            Add(circle, locale, KeyInfo.IsKeyDown(Keys.Shift));
        }
    }
}
