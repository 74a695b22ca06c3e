/*
 * Renders one field as three linked orthogonal slices: XY in the upper left, YZ to its right and
 * XZ beneath it. A crosshair marks a shared cursor (position.X, position.Y, Z), and four scroll
 * bars sit in the gaps between the ports. UpdatePortBounds turns the effective channel size, zoom
 * and a splitter ratio into the three port rectangles and places the scroll bars. OnPaint then
 * converts the scroll values into per-port displacements and hands each port to PaintView, which
 * draws a bitmap, the mask overlay, tracks and the reticle. Frame indices arrive through Sync from
 * an IFrameCursor guide and flow back to it through the Channel, Z, T and M setters, while
 * SwitchToFov rebuilds the per-port overlays whenever the field changes. Mouse presses and drags
 * move the cursor in the pressed port, and wheel events and drops are deferred to
 * Application.Idle.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Utility;
using SVCell.Recipe;
using ValbeVio.MainGUI.Dialogs;
using Image = DravoNia.Imaging.Image;
using ValbeVio.MainGUI.ViewModels;

namespace ValbeVio.MainGUI.Views.Imaging
{
    /// <summary>
    /// Displays multi port view.
    /// </summary>
    public class MultiPortViewer : Control, IFrameSynced
    {
        
        internal LogMessenger Msg = new LogMessenger("controller"); // logger object
        /// <summary>
        /// Control-space rectangle of the whole three-port layout, centred by UpdatePortBounds; it
        /// can extend past the control edges, and PointToClient measures from its origin.
        /// </summary>
        private RectangleF bounds = RectangleF.Empty; // bounds of FieldView
        /// <summary>
        /// The part of bounds that lies inside the control; RestrictSplitterPosition clamps the
        /// splitter against its rounded-out size.
        /// </summary>
        private RectangleF clippedBounds = RectangleF.Empty; // bounds of FieldView not including splitters

        private RectangleF xyBounds = RectangleF.Empty; // XY port bounds
        private RectangleF xzBounds = RectangleF.Empty; // XZ port bounds
        private RectangleF yzBounds = RectangleF.Empty; // YZ port bounds
        
        /// <summary>
        /// Cursor column and row in field pixels; together with Z it fixes the slice each port
        /// shows and where each reticle crosses. SwitchToFov centres it on every field change.
        /// </summary>
        private Point position = new Point(0, 0); // point of intersect between XY and YZ port
        /// <summary>
        /// Splitter location as a fraction of the layout size, set by ResetSplitters;
        /// UpdatePortBounds multiplies it by the visible region size to get splitterPosition.
        /// </summary>
        private PointF splitterRatio = new PointF(0f, 0f);
        /// <summary>
        /// Ports sit one padding either side of this point, leaving a gap of 2*padding between
        /// neighbours for the scroll bars.
        /// </summary>
        private Point splitterPosition = new Point(0, 0); // splitter position relative to bounds rect

        /// <summary>
        /// False when no field is active; SwitchToFov then substitutes an empty Field so extent
        /// reads keep working, and OnPaint stops after drawing the background.
        /// </summary>
        private bool fovValid = true;

        // Interpolation controls the way pixels are drawn when field is shown larger than actual size
        internal const InterpolationMode Interpolation = InterpolationMode.NearestNeighbor;
        internal const bool Smoothing = true;

        /// <summary>
        /// Optional tiled background; Dispose releases it, so a bitmap assigned here is disposed
        /// along with the control.
        /// </summary>
        public Bitmap BGImage { get; set; }

        private Pen recticlePen = new Pen(Brushes.BurlyWood);
        private SolidBrush bgBrush = new SolidBrush(Color.GhostWhite);

        /// <summary>
        /// Half the scroll bar thickness; each bar is 2*padding thick, exactly the gap
        /// UpdatePortBounds leaves between adjacent ports.
        /// </summary>
        private int padding;

        /// <summary>
        /// One set of mask and track overlays per port, rebuilt by SwitchToFov and re-initialised
        /// on pixel changes; each is disposed before it is replaced.
        /// </summary>
        private ViewParameters viewParamsXY;
        private ViewParameters viewParamsXZ;
        private ViewParameters viewParamsYZ;

        private DisplayModel model;
        private FieldViewerViewModel viewModel;
        private Field fov;

        /// <summary>
        /// Set by one z scroll bar handler just before it copies its value to the other bar, so the
        /// other bar's handler returns early instead of copying back.
        /// </summary>
        private bool ignoreNextValueChanged;
        private ScrollBar xScrollBar;
        private ScrollBar yScrollBar;
        private ScrollBar zHorizScrollBar;
        private ScrollBar zVertScrollBar;

        // Current mouse viewport
        private Viewports curMouseViewport;

        private MultiPortViewer()
        {
        }

        /// <summary>
        /// Initialize reads model.ActiveFov and subscribes to both objects straight away, so
        /// neither argument may be null.
        /// </summary>
        public MultiPortViewer(DisplayModel model, FieldViewerViewModel viewModel)
            : this()
        {
            this.model = model;
            this.viewModel = viewModel;
            Initialize();
        }

        private void Initialize()
        {
            // A newly constructed Control has zero size, so the UpdatePortBounds call inside
            // returns on its Width check before it can touch the scroll bars created further down.
            SwitchToFov(model.ActiveFov);
            // The background is drawn inside OnPaint (OnPaintBackground is empty) into a double
            // buffer, so each frame is composed in one pass off screen.
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

            // With an odd system height such as 17, padding is 8 and the bars below are 16 thick.
            padding = SystemInformation.HorizontalScrollBarHeight / 2;

            BGImage = null;

            model.FieldsChanged += new DisplayModelChangedHandler(FieldsChanged);
            // EqChanged repaints synchronously with Refresh, whereas the other model events below
            // only Invalidate.
            model.EqChanged += ((DisplayModel m, int f, int c) => { Refresh(); });
            model.TrackModelParameterChanged += new DisplayModelChangedHandler(TrackModelParameterChanged);
            model.ShowFeaturesChanged += new DisplayModelChangedHandler(ShowFeaturesChanged);
            model.ImageSubstitutionChanged += new DisplayModelChangedHandler(ImageSubstitutionChanged);
            model.MaskDisplayModelChanged += new DisplayModelChangedHandler(MaskDisplayModelChanged);

            // Hook up events
            viewModel.PropertyChanged += new PropertyChangedEventHandler(viewModel_PropertyChanged);

            // The four bars are child controls laid over the gaps between ports; their position,
            // range and enabled state are set only in UpdatePortBounds, and OnPaint reads their
            // values as pan offsets.
            xScrollBar = new HScrollBar();
            xScrollBar.Height = padding * 2;
            Controls.Add(xScrollBar);
            xScrollBar.ValueChanged += new EventHandler(xScrollBar_ValueChanged);

            yScrollBar = new VScrollBar();
            yScrollBar.Width = padding * 2;
            Controls.Add(yScrollBar);
            yScrollBar.ValueChanged += new EventHandler(yScrollBar_ValueChanged);

            zHorizScrollBar = new HScrollBar();
            zHorizScrollBar.Height = padding * 2;
            Controls.Add(zHorizScrollBar);
            zHorizScrollBar.ValueChanged += new EventHandler(zHorizScrollBar_ValueChanged);

            zVertScrollBar = new VScrollBar();
            zVertScrollBar.Width = padding * 2;
            Controls.Add(zVertScrollBar);
            zVertScrollBar.ValueChanged += new EventHandler(zVertScrollBar_ValueChanged);
        }

        /// <summary>
        /// Only two properties matter: a zoom change relays out the ports while keeping the
        /// splitter ratio, and IsLutOn needs only a synchronous repaint. Any other property name is
        /// ignored.
        /// </summary>
        private void viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            FieldViewerViewModel model = sender as FieldViewerViewModel;
            if (model == null)
                return;
            switch (e.PropertyName)
            {
                case "Zoom":
                    ZoomChanged(model);
                    break;
                case "IsLutOn":
                    Refresh();
                    break;
            }
        }

        /// <summary>
        /// The disposed flag makes a second call a no-op; base.Dispose and the flag sit in finally
        /// so they run even if releasing a view parameter set throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposed)
                return;
            try
            {
                if (disposing)
                {
                    if (BGImage != null)
                        BGImage.Dispose();
                    if (bgBrush != null)
                        bgBrush.Dispose();
                    if (viewParamsXY != null)
                        viewParamsXY.Dispose();
                    if (viewParamsYZ != null)
                        viewParamsYZ.Dispose();
                    if (viewParamsXZ != null)
                        viewParamsXZ.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
                disposed = true;
            }
        }

        /// <summary>
        /// Frame cursor that Sync reads and that the index setters and the mouse wheel write; the
        /// setter only stores the reference and does not trigger a sync.
        /// </summary>
        private IFrameCursor guide; // Syncing guide
        public IFrameCursor Guide { [DebuggerStepThrough] get { return guide; } set { if (guide != value) { guide = value; } } }

        /// <summary>
        /// Local copies of the guide's channel, z, time and mask indices; Sync writes these fields
        /// directly, so incoming values are not pushed back to the guide.
        /// </summary>
        private int c, z, t, m; // IndexCursor coordinates

        /// <summary>
        /// A channel change pushes the index to the guide and recomputes the splitter ratio for the
        /// new channel, but the ports are not relaid out until the next UpdatePortBounds call.
        /// </summary>
        public int Channel { get { return c; } set { if (c != value) { c = value; if (guide != null) guide.C = c; ResetSplitters(); Invalidate(); } } }
        /// <summary>
        /// Z and T changes push to the guide and relay out the ports; Z is also written when the
        /// cursor is dragged in the XZ or YZ port.
        /// </summary>
        public int Z { get { return z; } set { if (value != z) { z = value; if (guide != null) guide.Z = z; UpdatePortBounds(); Invalidate(); } } }
        public int T { get { return t; } set { if (value != t) { t = value; if (guide != null) guide.T = t; UpdatePortBounds(); Invalidate(); } } }
        /// <summary>
        /// A mask change goes through SwitchToFov, which recentres the cursor and builds new
        /// overlays, and then lays out again.
        /// </summary>
        public int M { get { return m; } set { if (value != m) { m = value; if (guide != null) guide.M = m; SwitchToFov(model.ActiveFov); UpdatePortBounds(); } } }

        /// <summary>
        /// Any change to the model's fields re-reads the active field, which recreates the overlays
        /// and recentres the cursor.
        /// </summary>
        private void FieldsChanged(DisplayModel model)
        {
            SwitchToFov(model.ActiveFov);
            UpdatePortBounds();
        }

        /// <summary>
        /// Pulls the indices from the guide and refreshes according to which dimensions changed. A
        /// Field change wins outright, because SwitchToFov rebuilds everything and the other checks
        /// are skipped. Channel, Mask and Pixels are tested independently, so several can apply in
        /// one call.
        /// </summary>
        public void Sync(FrameDims dims, SeekContext context)
        {
            if (guide == null) return;
            // Copied before any refresh because GetSize, ResetSplitters and ViewParameters.Init
            // all read the current channel.
            c = guide.C; z = guide.Z; t = guide.T; m = guide.M; 

            // frame changed
            if ((dims & FrameDims.Field) == FrameDims.Field)
            {
                SwitchToFov(model.ActiveFov);
                return;
            }
            // channel or mask changed
            if ((dims & FrameDims.Channel) == FrameDims.Channel || (dims & FrameDims.Mask) == FrameDims.Mask)
            {
                UpdatePortBounds();
            }
            // pixels or data changed
            if ((dims & FrameDims.Pixels) == FrameDims.Pixels)
            {
                // A pixel change keeps the field but reloads each port's overlays for the current
                // channel and recomputes the splitter ratio before repainting.
                if (viewParamsXY != null)
                    viewParamsXY.Init();
                if (viewParamsXZ != null)
                    viewParamsXZ.Init();
                if (viewParamsYZ != null)
                    viewParamsYZ.Init();
                ResetSplitters();
                Invalidate();
            }
        }

        /// <summary>
        /// The zoom itself is read from the view model inside UpdatePortBounds; the parameter only
        /// identifies the source.
        /// </summary>
        private void ZoomChanged(FieldViewerViewModel model)
        {
            UpdatePortBounds();
        }

        /// <summary>
        /// Makes the given field the displayed one and rebuilds the per-port state from it. The
        /// field must be assigned first, because ViewParameters.Init reads viewer.fov and viewer.c.
        /// Old overlays are disposed before their replacements are created.
        /// </summary>
        private void SwitchToFov(Field fov)
        {
            this.fov = fov;
            if (this.fov == null)
            {
                this.fov = new Field();
                fovValid = false;
            }
            else
            {
                fovValid = true;
            }
            // Dispose of existing viewer ViewParameters
            if (viewParamsXY != null)
                viewParamsXY.Dispose();
            if (viewParamsXZ != null)
                viewParamsXZ.Dispose();
            if (viewParamsYZ != null)
                viewParamsYZ.Dispose();

            // Each set is built for its port's axis pair, which fixes how its mask view and track
            // views project the field into two dimensions.
            viewParamsXY = new ViewParameters(this, Viewports.XY);
            viewParamsXY.Init();
            viewParamsXZ = new ViewParameters(this, Viewports.XZ);
            viewParamsXZ.Init();
            viewParamsYZ = new ViewParameters(this, Viewports.YZ);
            viewParamsYZ.Init();

            // center the cursor and the splitters
            position.X = this.fov.Extent.GetWidthCount() / 2;
            // Integer halving: a field 511 rows tall centres the cursor on row 255, and the X line
            // above does the same with the width.
            position.Y = this.fov.Extent.GetHeightCount() / 2;
            // The ratio is computed first, because UpdatePortBounds multiplies it by the region
            // size.
            ResetSplitters();
            UpdatePortBounds();
        }

        protected void DrawBackground(Graphics g, int x, int y, int width, int height)
        {
            DrawBackground(g, x, y, width, height, x, y);
        }

        /// <summary>
        /// Tiles BGImage with a black outline when one is set; otherwise fills with bgBrush, or
        /// black when the brush is null.
        /// </summary>
        protected void DrawBackground(Graphics g, int x, int y, int width, int height, int srcX, int srcY)
        {
            if (BGImage != null)
            {
                using (TextureBrush brush = new TextureBrush(BGImage))
                {
                    using (Pen pen = new Pen(Color.Black))
                    {
                        Rectangle r = new Rectangle(x, y, width, height);
                        g.FillRectangle(brush, r);
                        g.DrawRectangle(pen, r);
                    }
                }
            }
            else
            {
                g.FillRectangle(bgBrush != null ? bgBrush : Brushes.Black, x, y, width, height);
            }
        }

        /// <summary>
        /// Left empty because OnPaint fills the clip rectangle itself, so the default erase would
        /// only add a second pass.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }

        /// <summary>
        /// Data captured when a drag enters, kept until the deferred drop handler passes it to the
        /// main form; MainForm.Instance holds the same values.
        /// </summary>
        string[] dragFormats = null;
        object dragData = null;

        /// <summary>
        /// File drops are taken only while no CommonFileDialog is visible; text drops pass through
        /// MainForm.ExtractPath and fall back to the raw text when that returns null. Copy is
        /// offered only when something was captured; otherwise Effect is left as it was.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs e)
        {
            dragFormats = null;
            dragData = null;
            if (e.Data.GetDataPresent(DataFormats.FileDrop) && CommonFileDialog.VisibleDialog == null)
            {
                MainForm.Instance.dragData = dragData = e.Data.GetData(DataFormats.FileDrop);
            }
            else if (e.Data.GetDataPresent(System.Windows.Forms.DataFormats.Text))
            {
                MainForm.Instance.dragData = dragData = 
                    MainForm.ExtractPath(e.Data.GetData(DataFormats.Text) as string) ?? e.Data.GetData(DataFormats.Text);
            }
            if (dragData != null)
            {
                e.Effect = DragDropEffects.Copy;
                dragFormats = e.Data.GetFormats();
                MainForm.Instance.dragFormats = e.Data.GetFormats();
            }
        }

        /// <summary>
        /// Stores the args and finishes the drop on the next idle, so the drag-and-drop callback
        /// returns before the main form processes the data.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            dndArgs = drgevent;
            // UI may not be updated so okay to waiting until idle
            Application.Idle += HandleIdleAfterDragDrop;
        }

        private DragEventArgs dndArgs;

        /// <summary>
        /// Unsubscribes first so it runs once per drop. Both the local and the MainForm copies are
        /// cleared after AcceptDrop, so a later drag starts empty. The base handler, and with it
        /// the DragDrop event, runs last and runs even when nothing was captured.
        /// </summary>
        private void HandleIdleAfterDragDrop(object sender, EventArgs e)
        {
            Application.Idle -= HandleIdleAfterDragDrop;
            if (dragData != null)
            {
                MainForm.Instance.AcceptDrop(dragData);
                dragData = null;
                dragFormats = null;

                MainForm.Instance.dragData = null;
                MainForm.Instance.dragFormats = null;
            }
            base.OnDragDrop(dndArgs);
        }

        /// <summary>
        /// Paints one port. It clips to the part of the port inside the paint clip, maps that area
        /// into field coordinates using the port's displacement and scale, and renders the
        /// overlapping source rectangle. It then adds the mask overlay, the tracks when shown, and
        /// the reticle. It returns false when no bitmap could be produced, and the original clip is
        /// restored in finally, including on the early returns.
        /// </summary>
        protected bool PaintView(PaintEventArgs e, Image chan,
            Viewports vp, Rectangle clip, float scale, bool blank)
        {
            bool success = true;
            Bitmap b = null;
            Graphics g = e.Graphics;

            // gets informations about port it is trying to paint 

            RectangleF portBounds = GetViewportBounds(vp);
            Point portCursorPos = GetViewportCursorPos(vp);
            Point portDisplacement = GetViewportDisplacement(vp);
            Size portFovSize = GetViewportFovSize(vp);
            ViewParameters portViewParams = GetViewParameters(vp);
            RectangleF portRecBoundaries = GetViewportRectangle(portViewParams.Viewport);

            // Example: a port at (8,8,400,300) and a paint clip of (0,0,200,600) give
            // (8,8,192,300), so only that area is repainted.
            RectangleF clippedBounds = RectangleF.Intersect(clip, portBounds);
            Region origClip = g.Clip;
            g.SetClip(clippedBounds);

            try
            {
                // Rectangle that represents area available for bitmap 
                RectangleF view = new RectangleF(portDisplacement, DrawUtil.Scale(clippedBounds.Size, 1 / scale));

                // create rectangle that fits data within dimension of viewport
                Rectangle src = DrawUtil.RoundOut(view);
                Axis horz, vert;
                portViewParams.Viewport.GetAxis(out horz, out vert);
                // The view rectangle is the visible area in field pixels: its origin is the
                // displacement and its size is the clipped screen size divided by scale, so
                // 192x300 screen pixels at zoom 2 cover 96x150 field pixels. Rounding it out and
                // intersecting it with the port's field size keeps the request inside the data.
                src.Intersect(new Rectangle(Point.Empty, portFovSize));

                // as long as rectangle has area render and paint bitmap
                if (src.Width != 0 && src.Height != 0)
                {
                    // When the visible area misses the data nothing is drawn, not even the
                    // reticle. A set blank flag paints a black bitmap of the clipped size instead
                    // of image data.
                    if (blank)
                    {
                        Rectangle r = DrawUtil.RoundOut(clippedBounds);
                        b = ImageUtil.MakeBitmap(Color.Black, r.Width, r.Height);
                    }
                    else
                    { 
                        try
                        {
                            // A negative channel renders from the whole field with the field's
                            // mappings at the cursor's x and y; a non-negative one goes through
                            // GetBitmapExtended with the effective channel image.
                            if (Channel < 0)
                            {
                                Size size = DrawUtil.Scale(view.Size, scale, Rounding.Out);
                                // This early return still restores the graphics clip through the
                                // finally block.
                                if (size.Width == 0 || size.Height == 0)
                                    return false;
                                b = ImageVis.ToBitmap(fov, z, t, position.X, position.Y, horz, vert, src, size, model.GetMappings(fov, false), OnMissing.ReturnNull);
                            }
                            else
                            {
                                b = GetBitmapExtended(fov, chan, position.X, position.Y, Z, T, horz, vert, Channel, scale, src);
                            }
                        }
                        catch (Exception x)
                        {
                            Msg.Debug(x);
                            // Render exceptions are logged at debug level and reported as a failed
                            // paint; the clip is still restored by finally.
                            return false;
                        }
                    }
                    // Passing scale 1 makes DrawBitmap place the bitmap at the clipped area's
                    // top-left without the offset. A null bitmap draws the no-image placeholder
                    // and clears success, and the bitmap is disposed right after drawing.
                    success &= DrawBitmap(g, b, clippedBounds, portBounds, new PointF(src.X - view.X, src.Y - view.Y), 1);
                    if (b != null)
                        b.Dispose();
                    // The mask overlay receives the clipped area and the port's data origin, both
                    // converted back to field units by dividing by scale.
                    portViewParams.MaskView.Draw(g, DrawUtil.Scale(clippedBounds, 1 / scale), position.X, position.Y, Z, T, scale, DrawUtil.ScaleBack(portRecBoundaries.Location, scale));

                    if (model.ShowFeatures)
                    {
                        DrawTracks(g, portViewParams, Z, T, scale);
                    }

                    // The cursor is made port-relative by subtracting the displacement;
                    // DrawReticle scales it and skips any line that falls outside the port.
                    DrawReticle(g, DrawUtil.RoundOut(portBounds), 
                        new Point(portCursorPos.X - portDisplacement.X, portCursorPos.Y - portDisplacement.Y),
                        scale);
                }
            }
            finally
            {
                g.Clip = origClip;
            }
            return success;
        }

        /// <summary>
        /// Draws the port's track overlays in field coordinates. Both transforms are prepended, so
        /// a track point is first scaled by zoom and then shifted to where field (0,0) sits on
        /// screen. Example: point (10,20), zoom 2 and origin (30,5) draw at (50,45). The container
        /// restores the transform and render modes afterwards.
        /// </summary>
        private void DrawTracks(Graphics g, ViewParameters vparams, int z, int t, float scale)
        {
            RectangleF portrectBounds = GetViewportRectangle(vparams.Viewport);

            GraphicsContainer cont = g.BeginContainer();

            g.TranslateTransform(portrectBounds.X, portrectBounds.Y,
                MatrixOrder.Prepend);

            g.ScaleTransform(scale, scale, MatrixOrder.Prepend);

            RectangleF view = new RectangleF(new PointF(0, 0), GetViewportFovSize(vparams.Viewport));
            g.InterpolationMode = InterpolationMode.NearestNeighbor; // for rendering masks
            g.SmoothingMode = SmoothingMode.AntiAlias; // for rendering tracks
            // With ShowSelectedOnly set only selected tracks are drawn; otherwise every overlay of
            // the port is drawn.
            if (model.TrackModel.ShowSelectedOnly)
            {
                foreach (TrackView p in vparams.TrackViews)
                {
                    if (p.Selected)
                        p.Draw(g, view, Z, T, scale);
                }
            }
            else
            {
                foreach (TrackView p in vparams.TrackViews)
                {
                    p.Draw(g, view, Z, T, scale);
                }
            }

            g.EndContainer(cont);
        }

        /// <summary>
        /// Any value other than the three ports, including None, throws ArgumentException.
        /// </summary>
        private ViewParameters GetViewParameters(Viewports vp)
        {
            switch (vp)
            {
                case Viewports.XY:
                    return viewParamsXY;
                case Viewports.XZ:
                    return viewParamsXZ;
                case Viewports.YZ:
                    return viewParamsYZ;
                default:
                    throw new ArgumentException("vp must be XY, XZ, or YZ in GetViewParameters");
            }
        }

        /// <summary>
        /// Field size in pixels along the port's horizontal and vertical axes: XZ shows depth as
        /// rows and YZ shows depth as columns.
        /// </summary>
        private Size GetViewportFovSize(Viewports vp)
        {
            switch (vp)
            {
                case Viewports.XY:
                    return new Size(fov.Extent.GetWidthCount(), fov.Extent.GetHeightCount());
                case Viewports.XZ:
                    return new Size(fov.Extent.GetWidthCount(), fov.Extent.GetDepthCount());
                case Viewports.YZ:
                    return new Size(fov.Extent.GetDepthCount(), fov.Extent.GetHeightCount());
                default:
                    throw new ArgumentException("vp must be XY, XZ, or YZ in GetViewportDisplacement");
            }
        }

        /// <summary>
        /// Size of the viewport in screen points
        /// </summary>
        private RectangleF GetViewportRectangle(Viewports vp)
        {
            // The returned location is where field pixel (0,0) lands on screen: the port's
            // top-left moved back by displacement times zoom. Example: port left 420, displacement
            // 10 and zoom 2 give x = 400.
            RectangleF portBounds = GetViewportBounds(vp);
            Point portDisplacement = GetViewportDisplacement(vp);
            Size portFovSize =  GetViewportFovSize(vp);
            DrawUtil.Scale(portFovSize, (double)viewModel.Zoom);
            return new RectangleF(
                new PointF(portBounds.Left - portDisplacement.X * viewModel.Zoom, portBounds.Top - portDisplacement.Y * viewModel.Zoom),
                portFovSize);
        }

        /// <summary>
        /// Pan offsets in field pixels as last computed in OnPaint; depth comes from the two z
        /// bars, one for each port that shows it.
        /// </summary>
        private Point GetViewportDisplacement(Viewports vp)
        {
            switch (vp)
            {
                case Viewports.XY:
                    return new Point(dispX, dispY);
                case Viewports.XZ:
                    return new Point(dispX, dispZVert);
                case Viewports.YZ:
                    return new Point(dispZHoriz, dispY);
                default:
                    throw new ArgumentException("vp must be XY, XZ, or YZ in GetViewportDisplacement");
            }
        }

        /// <summary>
        /// Cursor in port axes: XZ uses Z as the row and YZ uses Z as the column, matching
        /// GetViewportFovSize.
        /// </summary>
        private Point GetViewportCursorPos(Viewports vp)
        {
            switch (vp)
            {
                case Viewports.XY:
                    return new Point(position.X, position.Y);
                case Viewports.XZ:
                    return new Point(position.X, Z);
                case Viewports.YZ:
                    return new Point(Z, position.Y);
                default:
                    throw new ArgumentException("vp must be XY, XZ, or YZ in GetViewportCursorPos");
            }
        }

        private RectangleF GetViewportBounds(Viewports vp)
        {
            switch (vp)
            {
                case Viewports.XY:
                    return xyBounds;
                case Viewports.XZ:
                    return xzBounds;
                case Viewports.YZ:
                    return yzBounds;
                default:
                    throw new ArgumentException("vp must be XY, XZ, or YZ in GetViewportBounds");
            }
        }

        /// <summary>
        /// Fills the background over the clip; for a valid field it then recomputes the four pan
        /// offsets from the scroll bars and paints the three ports.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!Visible)
                return;
            // A zero-area clip leaves nothing to draw.
            if (e.ClipRectangle.Width == 0 || e.ClipRectangle.Height == 0)
                return;

            float scale = viewModel.Zoom;

            Rectangle rect = e.ClipRectangle;
            Graphics g = e.Graphics;
            // Half-pixel offset with nearest-neighbour keeps zoomed pixels as sharp blocks aligned
            // to screen pixels.
            g.PixelOffsetMode = PixelOffsetMode.Half;
            g.InterpolationMode = InterpolationMode.NearestNeighbor;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // Filled one pixel wider and taller than the clip rectangle.
            DrawBackground(g, rect.X, rect.Y, rect.Width + 1, rect.Height + 1);

            if (!fovValid) return;

            bool ignorePlurality = true;
            // The flag returned by the model is passed to every PaintView call as its blank
            // argument.
            Image chan = model.GetEffectiveChannel(fov, Channel, out ignorePlurality);
            Size3 channelSize = model.GetEffectiveChannelSize();
            // Each offset maps the bar value onto 0..(data extent minus the visible extent in
            // field pixels). Example: width 512, a 256-wide port and zoom 1 give
            // (256/512)*(512-256) = 128 at value 256. The largest value a user can reach, 513,
            // gives 256, which brings the right edge of the image into view.
            dispX = (int)((float)xScrollBar.Value / (float)channelSize.Width * (channelSize.Width - xyBounds.Width / scale));
            dispY = (int)((float)yScrollBar.Value / (float)channelSize.Height * (channelSize.Height - xyBounds.Height / scale));
            dispZHoriz = (int)((float)zHorizScrollBar.Value / (float)channelSize.Depth * (channelSize.Depth - yzBounds.Width / scale));
            dispZVert = (int)((float)zVertScrollBar.Value / (float)channelSize.Depth * (channelSize.Depth - xzBounds.Height / scale));

            // The non-short-circuit & paints all three ports even after one of them fails.
            bool success = PaintView(e, chan, Viewports.XY, rect, scale, ignorePlurality)
                   & PaintView(e, chan, Viewports.YZ, rect, scale, ignorePlurality)
                   & PaintView(e, chan, Viewports.XZ, rect, scale, ignorePlurality);

            base.OnPaint(e);
        }
        
        /// <summary>
        /// Renders the src rectangle of one channel plane at src size times scale. It returns null
        /// for an out-of-range z or t, a field without channels, an empty scaled size, or a null
        /// channel with non-negative c.
        /// </summary>
        private Bitmap GetBitmap(Field field, Image chan, int z, int t, int c, float scale, Rectangle src)
        {
            if (chan != null && (z < 0 || z >= chan.Depth || t < 0 || t >= chan.Span)
                || fov.Channels.Count == 0)
                return null;
            Size size = DrawUtil.Scale(src.Size, scale, Rounding.Out);
            if (size.Width == 0 || size.Height == 0)
                return null;
            if (chan == null)
            {
                if (c < 0)
                    return ImageVis.ToBitmap(fov, z, t, src, size, model.GetMappings(field, false), OnMissing.ReturnNull);
                else
                    return null;
            }
            return ImageVis.ToBitmap(chan, z, t, src, size, model.GetMapping(field, c, false),
                OnMissing.ReturnNull);
        }

        /// <summary>
        /// Draws crosshair around cursor.
        /// </summary>
        private void DrawReticle(Graphics g, Rectangle border, Point center, double scale)
        {
            // point cursor within bounds

            // split into two
            if (center.X * scale >= 0 && center.X * scale <= border.Width)
            {
                // The vertical line is drawn only when the scaled cursor column lies within the
                // port width. Example: cursor 100, displacement 60 and zoom 2 put it 80 pixels
                // from the left, so it is drawn when the port is at least 80 wide.
                g.DrawLine(recticlePen, new Point((int)((border.Left + center.X * scale)), border.Top),
                    new Point((int)((border.Left + center.X * scale)), border.Bottom));
            }
            // The horizontal line uses the same test against the port height.
            if (center.Y * scale >= 0 && center.Y * scale <= border.Height)
            {
                g.DrawLine(recticlePen, new Point(border.Left, (int)((border.Top + center.Y * scale))), 
                    new Point(border.Right, (int)((border.Top + center.Y * scale))));
            }
        }

        /// <summary>
        /// Renders a slice through chan along rightAxis and upAxis at cursor x, y, z, t. The result
        /// covers src at src size times scale and uses a lookup table built from the model's
        /// mapping for channel c. The renderer depends on scale: resampled above 1, downsampled
        /// below 1, unscaled at exactly 1.
        /// </summary>
        protected Bitmap GetBitmapExtended(Field field, Image chan, int x, int y, int z, int t, 
            Axis rightAxis, Axis upAxis, int c, float scale, Rectangle src)
        {
            // Parsed as (chan not null and plane out of range) or (field has no channels), so a
            // null chan skips the range test.
            if (chan != null && (z < 0 || z >= chan.Depth || t < 0 || t >= chan.Span)
                || field.Channels.Count == 0)
                return null;
            Size size = DrawUtil.Scale(src.Size, scale, Rounding.Out);
            if (size.Width == 0 || size.Height == 0)
                return null;
            // Without a channel image only the composite case, c below zero, produces a bitmap.
            if (chan == null)
            {
                if (c < 0)
                    return ImageVis.ToBitmap(field, z, t, src, size, model.GetMappings(field, false), OnMissing.ReturnNull);
                else
                    return null;
            }
            // An empty channel, or an empty block at this z and t, yields null, which the caller
            // shows as no image.
            if (chan.IsEmpty || chan.IsEmptyBlock(z, t))
                return null;

            int totalCells;
            bool singleRun;
            byte[] lut = ImageVis.GetLut(chan, z, t, model.GetMapping(field, c, false), true, out totalCells, out singleRun);

            // When GetLut reports a single run, the result is solid black at the requested size.
            if (singleRun)
            {
                return ImageUtil.MakeBitmap(Color.Black, size.Width, size.Height);
            }

            int dimensionA = chan.GetAxisExtent(rightAxis);
            int dimensionB = chan.GetAxisExtent(upAxis);

            // src is clamped to the channel's extent on each axis and the output size is
            // recomputed; for example, src 300 wide on an axis 256 long becomes 256 wide.
            if (dimensionA < src.Width || dimensionB < src.Height)
            {
                src.Size = new Size(Math.Min(src.Width, dimensionA), Math.Min(src.Height, dimensionB));
                size = DrawUtil.Scale(src.Size, scale, Rounding.Out);
            }

            Bitmap bitmap = new Bitmap(size.Width, size.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            bool success = false;
            if (scale > 1f)
            {
                success = ImageVis.RenderResampledExtended(chan, x, y, z, t, rightAxis, upAxis, src, lut, bitmap);
            }
            else if (scale < 1f)
            {
                success = ImageVis.RenderDownsampledExtended(chan, x, y, z, t, rightAxis, upAxis, src, lut, bitmap);
            }
            else
            {
                success = ImageVis.RenderUnscaledExtended(chan, x, y, z, t, rightAxis, upAxis, src, lut, bitmap);
            }
            // A failed render disposes the bitmap before returning null.
            if (!success)
            {
                bitmap.Dispose();
                return null;
            }
            return bitmap;
        }
        
        /// <summary>
        /// Tests the ports in XY, XZ, YZ order, and the first hit becomes the drag port and moves
        /// the cursor to the pressed pixel. A press outside every port sets None, so later moves
        /// are ignored. coords holds the result of the last HitTest call, which is null when none
        /// hit.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // decide which port was clicked in and try updating the cursor for that port
            PointF? coords = null;

            if (HitTest(Viewports.XY, e.Location, out coords))
            {
                curMouseViewport = Viewports.XY;
            }
            else if (HitTest(Viewports.XZ, e.Location, out coords))
            {
                curMouseViewport = Viewports.XZ;
            }
            else if (HitTest(Viewports.YZ, e.Location, out coords))
            {
                curMouseViewport = Viewports.YZ;
            }
            else
            {
                curMouseViewport = Viewports.None;
            }

            if (coords != null) 
            {
                // Update cursor
                UpdateCurMouseViewport((PointF)coords);
            }
        }

        /// <summary>
        /// Updates current mouse viewport/cursor location
        /// </summary>
        /// <param name="point"></param>
        private void UpdateCurMouseViewport(PointF point)
        {
            // Update cursor
            switch (curMouseViewport)
            {
                // XY presses set both column and row; Refresh repaints at once, so the reticle
                // follows a drag.
                case Viewports.XY:
                    position.X = DrawUtil.Round(point.X);
                    position.Y = DrawUtil.Round(point.Y);
                    Refresh();
                    break;
                // The XZ row is depth, so it goes through the Z setter, which updates the guide
                // and relays out the ports.
                case Viewports.XZ:
                    position.X = DrawUtil.Round(point.X);
                    Z = DrawUtil.Round(point.Y);
                    Refresh();
                    break;
                // The YZ column is depth and its row is the field row.
                case Viewports.YZ:
                    position.Y = DrawUtil.Round(point.Y);
                    Z = DrawUtil.Round(point.X);
                    Refresh();
                    break;
            }
        }

        /// <summary>
        /// Releasing any button ends drag tracking.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            curMouseViewport = Viewports.None;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Update cursor if mouse was first clicked in a vport that is being tracked
            if (curMouseViewport != Viewports.None)
            {
                PointF? coords = null;
                // Only the pressed port is tested, so moving outside it yields null coords and
                // leaves the cursor where it was.
                HitTest(curMouseViewport, e.Location, out coords);
                if (coords != null)
                {
                    UpdateCurMouseViewport((PointF)coords); 
                }
            }
        }

        /// <summary>
        /// Keeps both depth bars on the same value. When the values differ, the copy raises the
        /// other bar's ValueChanged, which sees the flag, clears it and returns.
        /// </summary>
        void zVertScrollBar_ValueChanged(object sender, EventArgs e)
        {
            if (ignoreNextValueChanged)
            {
                ignoreNextValueChanged = false;
                return;
            }
            ignoreNextValueChanged = true;
            zHorizScrollBar.Value = zVertScrollBar.Value;
            Invalidate();
        }

        void zHorizScrollBar_ValueChanged(object sender, EventArgs e)
        {
            if (ignoreNextValueChanged)
            {
                ignoreNextValueChanged = false;
                return;
            }
            ignoreNextValueChanged = true;
            zVertScrollBar.Value = zHorizScrollBar.Value;
            Invalidate();
        }

        /// <summary>
        /// Panning needs only a repaint, because OnPaint reads the bar values.
        /// </summary>
        void yScrollBar_ValueChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        void xScrollBar_ValueChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        /// <summary>
        /// Converts a control point into coordinates relative to the layout rectangle bounds.
        /// </summary>
        protected PointF PointToClient(PointF p)
        {
            PointF result = p;
            result.X -= bounds.X;
            result.Y -= bounds.Y;
            return result;
        }

        /// <summary>
        /// Layout in field pixels rather than screen pixels: XY sits at the origin, and the YZ and
        /// XZ offsets below place the other ports past the image width or height plus padding.
        /// </summary>
        public Rectangle GetXYBounds()
        {
            return new Rectangle(Point.Empty, fov.BaseGrid);
        }

        public Rectangle GetYZBounds()
        {
            int x, y;
            GetYZOffset(out x, out y);
            return new Rectangle(x, y, fov.Extent.GetDepthCount(), fov.Extent.GetHeightCount());
        }

        public Rectangle GetXZBounds()
        {
            int x, y;
            GetXZOffset(out x, out y);
            return new Rectangle(x, y, fov.Extent.GetWidthCount(), fov.Extent.GetDepthCount());
        }

        protected void GetXZOffset(out int x, out int y)
        {
            x = 0;
            // Without an active field the XZ area starts just one padding down.
            if (model.ActiveFov == null)
                y = padding;
            else
                // y = image height + padding
                y = fov.Extent.GetHeightCount() + padding;
        }

        protected void GetYZOffset(out int x, out int y)
        {
            // x = image width + padding
            x = fov.Extent.GetWidthCount() + padding;
            y = 0;
        }

        /// <summary>
        /// Maps a control point into the port's field coordinates by inverting PaintView's mapping:
        /// subtract the port origin, divide by zoom, add the displacement. Example: x = 150 in a
        /// port starting at 50 with zoom 2 and displacement 10 gives 60. Fails with null coords
        /// when the point is outside the port or the result is outside the port's field size.
        /// </summary>
        public bool HitTest(Viewports vp, PointF p, out PointF? coords)
        {
            if (model.ActiveFov == null)
            {
                coords = null;
                return false;
            }

            RectangleF portBounds = GetViewportBounds(vp);
            Point portDisplacement = GetViewportDisplacement(vp);
            Size portFovSize = GetViewportFovSize(vp);

            PointF c = new PointF(
                (p.X - portBounds.Left) / viewModel.Zoom + portDisplacement.X,
                (p.Y - portBounds.Top) / viewModel.Zoom + portDisplacement.Y);

            if (!DrawUtil.Contains(portBounds, p) ||
                c.X < 0 || c.X >= portFovSize.Width ||
                c.Y < 0 || c.Y >= portFovSize.Height)
            {
                coords = null;
                return false;
            }
            coords = c;
            return true;
        }

        /// <summary>
        /// Unlike HitTest, these per-port variants skip the port rectangle test and bound the
        /// result by the current channel image's dimensions instead of the field extent; the
        /// channel is fetched by index and cast to Image.
        /// </summary>
        public bool HitTestXY(PointF p, out PointF? coords)
        {
            if (model.ActiveFov == null)
            {
                coords = null;
                return false;
            }

            Image image = (Image)model.ActiveFov.Channels[Channel];
            PointF point = new PointF(
                (p.X - xyBounds.Left) / viewModel.Zoom + dispX,
                (p.Y - xyBounds.Top) / viewModel.Zoom + dispY);
            if (point.X < 0 || point.X >= image.Width || point.Y < 0 || point.Y >= image.Height)
            {
                coords = null;
                return false;
            }
            coords = point;
            return true;
        }

        public bool HitTestXZ(PointF p, out PointF? coords)
        {
            if (model.ActiveFov == null)
            {
                coords = null;
                return false;
            }

            Image image = (Image)model.ActiveFov.Channels[Channel];
            PointF point = new PointF(
                (p.X - xzBounds.Left) / viewModel.Zoom + dispX,
                (p.Y - xzBounds.Top) / viewModel.Zoom + dispZVert);
            if (point.X < 0 || point.X >= image.Width || point.Y < 0 || point.Y >= image.Depth)
            {
                coords = null;
                return false;
            }
            coords = point;
            return true;
        }

        public bool HitTestYZ(PointF p, out PointF? coords)
        {
            if (model.ActiveFov == null)
            {
                coords = null;
                return false;
            }

            Image image = (Image)model.ActiveFov.Channels[Channel];
            PointF point = new PointF(
                (p.X - yzBounds.Left) / viewModel.Zoom + dispZHoriz,
                (p.Y - yzBounds.Top) / viewModel.Zoom + dispY);
            if (point.X < 0 || point.X >= image.Depth || point.Y < 0 || point.Y >= image.Height)
            {
                coords = null;
                return false;
            }
            coords = point;
            return true;
        }

        /// <summary>
        /// Draws bmp unscaled at the clip origin, shifted by offset only when scale exceeds 1, with
        /// both multiplied by scale and rounded. A null bitmap draws the no-image placeholder over
        /// the clip instead and returns false.
        /// </summary>
        protected bool DrawBitmap(Graphics g, Bitmap bmp, RectangleF clip, RectangleF bounds, PointF offset, float scale)
        {
            if (bmp == null)
            {
                ImageVis.DrawNoImage(g, DrawUtil.Scale(clip, scale), DrawUtil.Scale(bounds, scale), Font, false);
                ImageVis.DrawNoImage(g, DrawUtil.Scale(clip, scale), DrawUtil.Scale(bounds, scale), Font, false);
                ImageVis.DrawNoImage(g, DrawUtil.Scale(clip, scale), DrawUtil.Scale(bounds, scale), Font, false);
                return false;
            }

            if (scale > 1)
            {
                g.DrawImageUnscaled(bmp,
                    (int)Math.Round((clip.X + offset.X) * scale),
                    (int)Math.Round((clip.Y + offset.Y) * scale));
            }
            else
            {
                g.DrawImageUnscaled(bmp,
                    (int)Math.Round(clip.X * scale),
                    (int)Math.Round(clip.Y * scale));
            }
            return true;
        }

        /// <summary>
        /// Recomputes the layout: centres a rectangle of GetSize in the control and keeps the part
        /// inside it, places the splitter from splitterRatio and clamps it, then cuts the three
        /// ports and positions the scroll bars. Nothing happens when no field is active or the
        /// control has no area.
        /// </summary>
        private void UpdatePortBounds()
        {
            // if there are no fields to draw
            if (model.ActiveFov == null || Width <= 0 || Height <= 0)
                return;

            // get minimum size of bitmap given the displayport zoom ratio
            Size size = GetSize(Channel);
            // Example with zoom 1, a 400x300x50 channel and padding 8: the layout is 466x366. In a
            // control that fits it, the splitter clamps to (408,308), XY is 400x300, YZ starts 416
            // right and is 50 wide, and XZ starts 316 down and is 50 tall.
            Size3 channelSize = model.GetEffectiveChannelSize();
            int x = Width - size.Width;
            int y = Height - size.Height;
            // Integer halving; a layout larger than the control gives a negative offset, and the
            // intersection below then clips it.
            PointF offset = new PointF(x / 2, y / 2);
            // define rectangle that contains field
            bounds = Visible ? new RectangleF(offset, size) : DrawUtil.NaRectF;
            // define rectangle intersection that covers bounds and does not exceed display boundaries
            RectangleF regionBoundsRect = DrawUtil.Intersect(bounds, new Rectangle(0, 0, Width, Height));
            clippedBounds = DrawUtil.Intersect(bounds, new Rectangle(0, 0, Width, Height));

            // The splitter scales with the visible region, so shrinking the control moves it
            // proportionally before the clamp below.
            splitterPosition = new Point(
                (int)(regionBoundsRect.Width * splitterRatio.X),
                (int)(regionBoundsRect.Height * splitterRatio.Y));

            RestrictSplitterPosition(DrawUtil.RoundOut(clippedBounds).Size);

            // Each port keeps one padding on its side of the splitter; when the control is hidden,
            // all three ports become DrawUtil.NaRectF.
            xyBounds = Visible ?
                new RectangleF(regionBoundsRect.Location,
                    new SizeF(splitterPosition.X - padding, splitterPosition.Y - padding)) :
                DrawUtil.NaRectF;

            xzBounds = Visible ?
                new RectangleF(regionBoundsRect.X, regionBoundsRect.Y + splitterPosition.Y + padding,
                    splitterPosition.X - padding, regionBoundsRect.Height - splitterPosition.Y - padding) :
                DrawUtil.NaRectF;

            yzBounds = Visible ?
                new RectangleF(regionBoundsRect.X + splitterPosition.X + padding, regionBoundsRect.Y,
                    regionBoundsRect.Width - splitterPosition.X - padding, splitterPosition.Y - padding) :
                DrawUtil.NaRectF;

            double scale = viewModel.Zoom;

            // Place scrollbars along edges of bitmap and check if scrollbar visibility needs to be true. This should be automatically done.

            xScrollBar.Location = new Point((int)Math.Max(xyBounds.Left, 0), (int)xyBounds.Bottom);
            // The bar lies along XY's bottom edge, inside the gap above XZ, and spans XY's width.
            xScrollBar.Width = (int)xyBounds.Width;
            // With LargeChange equal to the bar length, the largest value a user can reach is
            // Maximum - LargeChange + 1, one past the channel width, which OnPaint maps to the far
            // edge of the image.
            xScrollBar.Maximum = channelSize.Width + xScrollBar.Width; // Maximum should be set to image width + height of bitmap
            // The small step is a twentieth of Maximum, at least 1.
            xScrollBar.SmallChange = Math.Max(xScrollBar.Maximum / 20, 1);
            xScrollBar.LargeChange = xScrollBar.Width;

            // Enabled only when the zoomed image is more than one pixel wider than the port.
            xScrollBar.Enabled = (channelSize.Width * scale - 1) > xyBounds.Width;

            yScrollBar.Location = new Point((int)xyBounds.Right, (int)Math.Max(xyBounds.Top, 0));
            yScrollBar.Height = (int)xyBounds.Height;
            yScrollBar.Maximum = channelSize.Height + yScrollBar.Height;
            yScrollBar.SmallChange = Math.Max(yScrollBar.Maximum / 20, 1);
            yScrollBar.LargeChange = yScrollBar.Height;

            yScrollBar.Enabled = (channelSize.Height * scale - 1) > yScrollBar.Height;

            zHorizScrollBar.Location = new Point((int)Math.Max(yzBounds.Left, 0), (int)yzBounds.Bottom);//scrollbar z axis
            zHorizScrollBar.Width = (int)yzBounds.Width;
            // Both depth bars range over the depth, but their lengths differ, so their Maximum
            // values can differ while their values are kept equal.
            zHorizScrollBar.Maximum = channelSize.Depth + zHorizScrollBar.Width;
            zHorizScrollBar.SmallChange = Math.Max(zHorizScrollBar.Maximum / 20, 1);
            zHorizScrollBar.LargeChange = zHorizScrollBar.Width;
            zHorizScrollBar.Enabled = (channelSize.Depth * scale - 1) > yzBounds.Width;
            zVertScrollBar.Location = new Point((int)xzBounds.Right, (int)Math.Max(xzBounds.Top, 0));//scrollbar z axis
            zVertScrollBar.Height = (int)xzBounds.Height;
            zVertScrollBar.Maximum = channelSize.Depth + zVertScrollBar.Height;
            zVertScrollBar.SmallChange = Math.Max(zVertScrollBar.Maximum / 20, 1);
            zVertScrollBar.LargeChange = zVertScrollBar.Height;

            zVertScrollBar.Enabled = (channelSize.Depth * scale - 1) > xzBounds.Height;

            // Invalidate rather than Refresh, so the repaint is deferred to the next paint cycle.
            Invalidate();
        }

        /// <summary>
        /// Clamps splitterPosition to minWidth ± maxWidth horizontally, and likewise vertically.
        /// minWidth is where the split sits when XY shows the whole zoomed width. maxWidth is how
        /// much of the layout the control cuts off, less one. Example: a 466 layout in a 300 clip
        /// gives 408 ± 165.
        /// </summary>
        private void RestrictSplitterPosition(Size clippedRegionSize)
        {
            Size clipped = clippedRegionSize;
            Size3 channelSize = model.GetEffectiveChannelSize();
            // Minimum size of the port of a particular dimension in region space
            int minWidth = (int)(channelSize.Width * viewModel.Zoom + padding);
            // Max dimension of a port of a particular dimension
            int maxWidth = (int)(channelSize.Width * viewModel.Zoom + padding * 2 + channelSize.Depth * viewModel.Zoom -
                clipped.Width);
            // Keeping a zero range at zero pins a fully visible layout exactly at minWidth;
            // decrementing it to -1 would force minWidth - 1 instead.
            if (maxWidth != 0)
                maxWidth--;
            int minHeight = (int)(channelSize.Height * viewModel.Zoom + padding);
            int maxHeight = (int)(channelSize.Height * viewModel.Zoom + padding * 2 + channelSize.Depth * viewModel.Zoom -
                clipped.Height);
            if (maxHeight != 0)
                maxHeight--;

            splitterPosition.X = Math.Min(minWidth + maxWidth, Math.Max(minWidth - maxWidth, splitterPosition.X));
            splitterPosition.Y = Math.Min(minHeight + maxHeight, Math.Max(minHeight - maxHeight, splitterPosition.Y));
        }

        /// <summary>
        /// Puts the splitter one padding past the zoomed image width and height, as fractions of
        /// the layout size. Example: zoom 1, 400x300x50 and padding 8 give ratios 408/466 and
        /// 308/366.
        /// </summary>
        private void ResetSplitters()
        {
            Size size = GetSize(Channel);
            Size3 channelSize = model.GetEffectiveChannelSize();
            splitterRatio.X = (float)(channelSize.Width * viewModel.Zoom + padding) / size.Width;
            splitterRatio.Y = (float)(channelSize.Height * viewModel.Zoom + padding) / size.Height;
        }

        /// <summary>
        /// Layout size: the zoomed width and height, each plus the zoomed depth and two paddings,
        /// so XY, a gap and a depth port fit along each axis. Without an active field or channels
        /// it is 100x100.
        /// </summary>
        private Size GetSize(int c)
        {
            if (model.ActiveFov == null || model.ActiveFov.Channels.Count == 0)
                return new Size(100, 100);

            Size3 chansize = model.GetEffectiveChannelSize();
            Size size = new Size(chansize.Width,chansize.Height);
            Size dim = DrawUtil.Scale(size, (double)viewModel.Zoom);
            dim.Width += (int)(chansize.Depth * viewModel.Zoom + padding * 2);
            dim.Height += (int)(chansize.Depth * viewModel.Zoom + padding * 2);
            return dim;
        }

        /// <summary>
        /// Substitution, feature visibility and mask display changes need only a repaint.
        /// </summary>
        private void ImageSubstitutionChanged(DisplayModel model)
        {
            Invalidate();
        }

        private void ShowFeaturesChanged(DisplayModel model)
        {
            Invalidate();
        }

        private void MaskDisplayModelChanged(DisplayModel model)
        {
            Invalidate();
        }

        /// <summary>
        /// Track display settings are reapplied to the existing overlays without rebuilding them.
        /// </summary>
        private void TrackModelParameterChanged(DisplayModel model)
        {
            if(viewParamsXY != null)
                viewParamsXY.Update();
            if (viewParamsXZ != null)
                viewParamsXZ.Update();
            if (viewParamsYZ != null)
                viewParamsYZ.Update();
            Invalidate();
        }

        /// <summary>
        /// Resizing relays out the ports with the kept splitter ratio.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            UpdatePortBounds();
        }

        /// <summary>
        /// Overlay state for one port: a mask view and track views projected onto that port's axes.
        /// The viewer owns it and disposes it before replacing it.
        /// </summary>
        protected class ViewParameters : IDisposable
        {

            public List<TrackView> TrackViews { get; set; }
            public MultiPortMaskView MaskView { get { return maskView; } }

            //view so that we know which view the parameters are supposed to be using
            public Viewports Viewport { get; set; }

            private MultiPortViewer viewer;
            private bool disposed;

            private MultiPortMaskView maskView;

            private const bool TRACK_USE_LABEL = true;
            private const int TRACK_VISIBLE_WINDOW = -1;
            private const float TRACK_OPACITY = 1f;
            private const bool TRACK_SHOW_WHEN_ACTIVE = true;
            private const Int32 HIDE_ANCHORS = 0;
            private const bool TRACK_FADE = false;
            private const Int32 TRACK_SHOW_LOCATION_MAP = 0;
            private const bool TRACK_SHOW_GATED_ONLY = false;
            private const bool TRACK_SHOW_THIN_TRACK = false;
            private const bool TRACK_SHOW_MIN_MAX = false;


            public ViewParameters(MultiPortViewer viewer, Viewports vp)
            {
                TrackViews = new List<TrackView>();
                this.viewer = viewer;
                Viewport = vp;
            }

            /// <summary>
            /// Disposes every track view and the mask view only once; the flag is set in finally.
            /// </summary>
            public void Dispose()
            {
                if (disposed) { return; }
                try
                {
                    foreach (TrackView tv in TrackViews)
                    {
                        tv.Dispose();
                    }
                    TrackViews.Clear();
                    if (maskView != null)
                        maskView.Dispose();
                }
                finally
                {
                    disposed = true;
                }
            }

            //initialize view parameters (appearance of the field), for all channels of the field
            public void Init()
            {
                // Rebuilds the overlays from the viewer's current field and channel; old mask and
                // track views are disposed first.
                Axis horz, vert;
                Viewport.GetAxis(out horz, out vert);
                if (maskView != null)
                    maskView.Dispose();
                maskView = new MultiPortMaskView(viewer.fov, viewer.model.MaskModel, horz, vert);

                foreach (TrackView tv in TrackViews)
                {
                    tv.Dispose();
                }
                TrackViews.Clear();

                // Search order for the trajectory list: the viewer's channel with mask -1; then,
                // if that channel index exists, each mask from -1; then every channel from -1 with
                // each of its masks. Each loop stops at the first non-empty list.
                int c = viewer.c;
                int m = -1;
                List<Feature> trajectories = ImagingUtility.GetChannelMaskTagObject(viewer.fov, c, m, "Trajectories") as List<Feature>;
                //search for trajectories, if not found, keep searching through mask
                if (trajectories == null && c < viewer.fov.Channels.Count)
                {
                    for (m=-1; m < ImagingUtility.GetMasks(viewer.fov, c).Length; m++)
                    {
                        trajectories = ImagingUtility.GetChannelMaskTagObject(viewer.fov, c, m, "Trajectories") as List<Feature>;
                        if (trajectories != null && trajectories.Count > 0)
                            break;
                    }
                }

                //If trajectories not found, search through the other channels
                if (trajectories == null)
                {
                    // This pass runs only when the earlier lookups returned null; an empty list
                    // left by them skips it, and Init then returns without tracks.
                    for (c = -1; c < viewer.fov.Channels.Count; c++)
                    {
                        for (m = -1; m < ImagingUtility.GetMasks(viewer.fov, c).Length; m++)
                        {
                            trajectories = ImagingUtility.GetChannelMaskTagObject(viewer.fov, c, m, "Trajectories") as List<Feature>;
                            if (trajectories != null  && trajectories.Count > 0)
                                break;
                        }
                        if (trajectories != null && trajectories.Count > 0)
                            break;
                    }
                }
                
                if (trajectories == null || trajectories.Count == 0)
                {
                    return;
                }
                    

                foreach (Feature track in trajectories)
                {
                    // Skips null entries and features that ObjectManager does not contain.
                    if (track == null || !ObjectManager.Instance.Contains(track))
                        continue;
                    TrackView tv = new TrackView(track);
                    tv.HorizontalAxis = horz;
                    tv.VerticalAxis = vert;
                    UpdateTrackView(tv);
                    // Each view is registered with ViewManager and kept in TrackViews, which
                    // Dispose and the next Init release.
                    ViewManager.Instance.Register(tv);
                    TrackViews.Add(tv);
                }
            }

            /// <summary>
            /// Copies the tracking model's display settings inside BeginUpdate and EndUpdate;
            /// EndUpdate is in finally, so the overlay leaves update mode even if a setter throws.
            /// </summary>
            private void UpdateTrackView(TrackView overlay)
            {
                TrackingDisplayModel model = viewer.model.TrackModel;
                overlay.BeginUpdate();
                try
                {
                    overlay.UseLabelColor = model.EnableLabeling;
                    overlay.VisibleWindow = model.VisibleTrackLength;
                    overlay.Opacity = model.Opacity;
                    overlay.ShowOnlyWhenActive = model.ShowActiveOnly;
                    overlay.HideAnchors = model.HideAnchors;
                    overlay.ColoringMode = model.ColoringMode;
                    overlay.FadeOut = model.FadeOut;
                    overlay.ShowLocationMap = model.ShowLocationMap;
                    overlay.ShowGatedOnly = model.ShowGatedOnly;
                    overlay.ShowThinTrack = model.ShowThinTrack;
                    // Inverted, because the model stores a hide flag while the view stores a show
                    // flag.
                    overlay.ShowMinimaMaxima = !model.HideMinimaMaxima;
                }
                finally
                {
                    overlay.EndUpdate(true);
                }
            }

            /// <summary>
            /// Reapplies the current settings to every existing view without recreating any.
            /// </summary>
            internal void Update()
            {
                foreach (TrackView tv in TrackViews)
                {
                    UpdateTrackView(tv);
                }
            }
        }

        /// <summary>
        /// Top-left field pixel shown in each port, recomputed from the scroll bars at every paint,
        /// so hit tests between paints use the last values. dispZHoriz pans YZ and dispZVert pans
        /// XZ.
        /// </summary>
        private int dispX, dispY, dispZHoriz, dispZVert;

        private bool disposed;

        /// <summary>
        /// At most one wheel event is pending; the stored args and modifier keys are read on the
        /// next idle.
        /// </summary>
        private MouseEventArgs wheelArgs = null;
        private Keys wheelModifiers;
        /// <summary>
        /// Zero deltas, and wheel events that arrive while one is pending, are dropped. Removing
        /// the idle handler before adding it keeps it subscribed only once.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (e.Delta == 0)
                return;
            if (wheelArgs != null)
                return;
            wheelArgs = e;
            // Modifiers are captured now, since they may change before the idle handler runs.
            wheelModifiers = Control.ModifierKeys;
            Application.Idle -= HandleIdleAfterMouseWheel;
            Application.Idle += HandleIdleAfterMouseWheel;
        }

        private void HandleIdleAfterMouseWheel(object sender, EventArgs e)
        {
            Application.Idle -= HandleIdleAfterMouseWheel;
            // Exact matches only: Shift alone steps time and Control alone steps depth. Any other
            // combination, or none, zooms when the pointer is inside the control. Steps are
            // written to the guide, clamped to the valid range, and only when more than one plane
            // exists.
            if (wheelModifiers == Keys.Shift)
            {
                int spans = fov.Extent.GetSpanCount();
                if (spans > 1)
                {
                    if (wheelArgs.Delta > 0)
                    {
                        guide.T = Math.Min(spans - 1, guide.T + 1);
                    }
                    else
                    {
                        guide.T = Math.Max(0, guide.T - 1);
                    }
                }
            }
            else if (wheelModifiers == Keys.Control)
            {
                // Example: 10 slices with guide.Z at 9 and the wheel rolled up gives min(9, 10),
                // so Z stays 9.
                int slices = fov.Extent.GetDepthCount();
                if (slices > 1)
                {
                    if (wheelArgs.Delta > 0)
                    {
                        guide.Z = Math.Min(slices - 1, guide.Z + 1);
                    }
                    else
                    {
                        guide.Z = Math.Max(0, guide.Z - 1);
                    }
                }
            }
            else if (ClientRectangle.Contains(wheelArgs.Location))
            {
                if (wheelArgs.Delta > 0)
                {
                    viewModel.ZoomIn();
                }
                else
                {
                    viewModel.ZoomOut();
                }
            }
            // Cleared last so the next wheel event can be queued.
            wheelArgs = null;
        }

    }
}
