/*
 * Windows Forms control that lays a list of items out in a grid of equal cells, then scrolls,
 * zooms and paints them. Subclasses supply each item's unscaled size, a cache key per tile and the
 * drawing calls. Populate fills the item list and the item-to-position dictionary, and Relayout
 * then runs LayoutGrid (cell size, grid shape, margins and item locations in unscaled units),
 * LayoutScrollControls (scrollbar visibility and ranges) and, with tile caching on, UpdateTiling.
 * Draw either blits one cached tile straight to the screen or builds background, tiles and
 * overlays in a back buffer and copies that out. BeginUpdate/EndUpdate and BeginScroll/EndScroll
 * are nesting counters that hold back repaints and events until the outermost End call, so every
 * Begin needs a matching End.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// T values are keys in the index dictionary, so they need usable equality and hashing. K is
    /// whatever GetCacheKey returns for a tile number and keys the tile cache.
    /// </summary>
    public abstract class AGallery<T, K> : Control, IBatchUpdater, ICustomRefresher
    {
        /// <summary>
        /// Shared by all galleries; ZoomToExact writes its debug line here.
        /// </summary>
        protected static LogMessenger Msg = new LogMessenger("Gallery");

        /// <summary>
        /// Static, so it applies to every gallery; Draw and InitTile copy it into each Graphics
        /// they use. Tiles already cached keep the old rendering until the cache is cleared.
        /// </summary>
        internal static bool Smoothing = true;
        /// <summary>
        /// Static, like Smoothing, and applied to every Graphics that Draw and InitTile set up.
        /// </summary>
        internal static InterpolationMode Interpolation = InterpolationMode.NearestNeighbor;

        /// <summary>
        /// Raised from OnScaleFactorChanged, which holds it back while an update batch is open.
        /// </summary>
        public event EventHandler ScaleFactorChanged;

        /// <summary>
        /// Raised from OnGridChanged after the DX camera reset and a refresh; it is held back while
        /// updating.
        /// </summary>
        public event EventHandler GridChanged;

        /// <summary>
        /// Raised with null event args after each real repaint in Refresh. It is not raised when
        /// Refresh falls back to Invalidate.
        /// </summary>
        public event EventHandler Refreshed;

        private bool _isScrollEnabled;

        /// <summary>
        /// When true, Draw clears the back buffer to transparent instead of painting the gallery
        /// background behind the items.
        /// </summary>
        public bool DXViewer
        {
            get
            {
                return isDXViewer;
            }
            set
            {
                isDXViewer = value;
            }
        }

        /// <summary>
        /// BeginScroll sets the backing field and the outermost EndScroll clears it, so during a
        /// scroll batch this reads true whatever was last assigned.
        /// </summary>
        public bool LockDownDXCamera
        {
            get
            {
                return lockDownDXCamera;
            }
            set
            {
                lockDownDXCamera = value;
            }
        }

        /// <summary>
        /// Set in Dispose's finally block so that a second Dispose call returns at once.
        /// </summary>
        protected bool disposed;

        /// <summary>
        /// Largest scaled item width and height over all items, recomputed by each LayoutGrid.
        /// </summary>
        protected Size sqsz;
        /// <summary>
        /// sqsz plus EffectivePadding on both sides; every item sits centred in one cell of this
        /// size.
        /// </summary>
        protected Size cell;
        /// <summary>
        /// Total pixel size of the laid-out gallery, grid plus both margins; scrollbar ranges and
        /// tiling are based on it.
        /// </summary>
        protected Size sz;
        /// <summary>
        /// Columns by rows of the current layout. Written through GridSize so that a change raises
        /// GridChanged.
        /// </summary>
        protected Size grid;

        /// <summary>
        /// Item order is the cell order, row-major: item i sits in column i % grid.Width and row i
        /// / grid.Width.
        /// </summary>
        protected List<T> items;
        /// <summary>
        /// Reverse lookup from item to its position in items; filled together with items in
        /// Populate.
        /// </summary>
        protected Dictionary<T, int> index;

        /// <summary>
        /// Top-left of each item in unscaled units. Multiply by scale to get gallery pixels.
        /// </summary>
        protected List<PointF> locations;

        /// <summary>
        /// Current zoom, in gallery pixels per unscaled unit.
        /// </summary>
        protected float scale;
        /// <summary>
        /// Plain control that fills the square between the two scrollbars when both are shown.
        /// </summary>
        protected Control corner;
        protected HScrollBar hs;
        protected VScrollBar vs;
        /// <summary>
        /// Set by InvalidateScroll; EndScroll(update: false) invalidates only when this is set.
        /// </summary>
        protected bool scrollChanged;
        /// <summary>
        /// Nesting depth of BeginScroll calls; InvalidateScroll and EndScroll do their work only at
        /// depth zero.
        /// </summary>
        protected int suspendScroll;
        /// <summary>
        /// Marks a ScaleFactorChanged held back during an update batch, so OnFinalEndUpdate can
        /// raise it.
        /// </summary>
        protected bool scaleChanged;
        /// <summary>
        /// Marks a GridChanged held back during an update batch, so OnFinalEndUpdate can raise it.
        /// </summary>
        protected bool gridChanged;
        /// <summary>
        /// Nesting depth of BeginUpdate. While it is above zero, Draw paints nothing, Refresh only
        /// invalidates and events are deferred.
        /// </summary>
        protected int updating;
        /// <summary>
        /// Size at the last handled resize. OnSizeChanged compares against it after a minimize so
        /// that restoring the same size skips a relayout.
        /// </summary>
        protected Size lastSize;
        protected bool minimized;

        /// <summary>
        /// Pre-rendered background. It is rebuilt in place and only grows, so it may be larger than
        /// the control.
        /// </summary>
        protected Bitmap bg;

        protected Bitmap bgImage;
        protected Rectangle bgImageRect;
        protected bool tileBg;
        protected Color backColor1;
        protected Color backColor2;
        protected LinearGradientMode gradient;
        /// <summary>
        /// Solid fill used when both back colours match. It stays null for black, and readers fall
        /// back to Brushes.Black.
        /// </summary>
        protected SolidBrush bgBrush;

        /// <summary>
        /// When false, a gallery with a single item gets no outer margin.
        /// </summary>
        protected bool marginWhenOne;
        protected Size minMargin;
        /// <summary>
        /// Margin set by LayoutGrid: at least minMargin (or zero), widened to centre a grid that is
        /// smaller than the view.
        /// </summary>
        protected Size EffectiveMargin;
        /// <summary>
        /// Off-screen surface that Draw composes into; GetBackBuffer only ever grows it.
        /// </summary>
        protected Bitmap backbuffer;

        /// <summary>
        /// When true, padding is truncated to a whole pixel count. With the default 0.02 that gives
        /// 0 pixels.
        /// </summary>
        public bool invariantPadding;
        /// <summary>
        /// Fraction of the mean item edge used as padding per side, unless invariantPadding is set.
        /// ViewPadding applies it to the control size instead.
        /// </summary>
        protected float padding;
        protected Size EffectivePadding;

        /// <summary>
        /// When true, LayoutGrid fits as many columns as the available width allows, in place of a
        /// near-square or custom shape.
        /// </summary>
        protected bool reflowMode;
        /// <summary>
        /// Shape chosen by FitGrid(Size). Only its width is used, and only outside reflow mode with
        /// more than one item.
        /// </summary>
        protected Size customGrid;

        /// <summary>
        /// Largest tile edge; UpdateTiling splits each axis by this same 500.
        /// </summary>
        protected const float MAXTILEDIM = 500f;

        /// <summary>
        /// Rendered tile bitmaps keyed by GetCacheKey. They are dropped by ClearCache and by any
        /// RefreshPixels call.
        /// </summary>
        protected Cache<K, TileEntry> tiles;

        /// <summary>
        /// Pixel size of one tile. It stays (-1, -1) until UpdateTiling first runs.
        /// </summary>
        protected Size tsz;
        /// <summary>
        /// Number of tiles across and down, used to turn row and column into a tile number.
        /// </summary>
        protected Size tgrid;

        protected bool tileCacheEnabled = false;

        /// <summary>
        /// Set on resize so that the next UpdateTiling clears the cache before new tile sizes take
        /// effect.
        /// </summary>
        protected bool dumpCacheAtNextTiling = false;

        /// <summary>
        /// While true, GetTile still renders missing tiles but does not store them, so each paint
        /// renders them again.
        /// </summary>
        public bool CacheWriteSuspended = false;

        /// <summary>
        /// When true, ZoomTo(float, int, int) and everything routed through it, the ScaleFactor
        /// setter included, leave the scale alone; only ZoomToExact still zooms.
        /// </summary>
        public bool ZoomToExactOnly = false;

        /// <summary>
        /// When true, ZoomTo(int, bool) changes the scale without the relayout and scroll that
        /// UpdateScroll would do.
        /// </summary>
        public bool SuppressScrollOnZoom = false;

        protected bool isDXViewer = false;

        private bool lockDownDXCamera = false;

        /// <summary>
        /// ZoomTo(Rectangle) caps its computed scale at this same 700.
        /// </summary>
        protected const float MIN_SCALE = 700f;

        /// <summary>
        /// Item remembered by ZoomTo(int, bool) for UpdateScroll; -1 means none.
        /// </summary>
        protected int scrolltoIndex;

        /// <summary>
        /// Unscaled size of item i. LayoutGrid multiplies it by the scale, and ZoomTo uses it to
        /// fit one item.
        /// </summary>
        protected abstract SizeF GetSize(int item);

        /// <summary>
        /// Maps a tile number (row * tgrid.Width + col) to its cache key.
        /// </summary>
        protected abstract K GetCacheKey(int tile);

        /// <summary>
        /// True when item i has content drawn by DrawNonCacheable; that forces Draw off its
        /// single-tile fast path.
        /// </summary>
        protected abstract bool CheckNonCacheablesVisible(int i);

        /// <summary>
        /// Draws item index in gallery pixel coordinates. Returning false marks the item as not yet
        /// drawable, so it is drawn again directly on each paint instead of being trusted from a
        /// tile.
        /// </summary>
        protected abstract bool DrawCacheable(int index, Graphics g, RectangleF wclip, float targetScale);

        /// <summary>
        /// Draws the per-paint overlay of item index on top of cached tiles. Its return value is
        /// not used here.
        /// </summary>
        protected abstract bool DrawNonCacheable(int index, Graphics g, RectangleF wclip, float targetScale);

        public int ItemCount
        {
            get
            {
                return items.Count;
            }
        }

        public List<T> Items
        {
            get
            {
                // Returns a copy, so changing the result leaves the gallery unchanged.
                return new List<T>(items);
            }
        }

        public float ScaleFactor
        {
            get
            {
                return scale;
            }
            set
            {
                // Kept between 0.01 and 20. The value then goes through ZoomTo, which anchors on
                // the view centre and rounds: 3.4 becomes 3.
                value = MathUtil.Clamp(value, 0.01f, 20f);
                if (ScaleFactor != value)
                {
                    ZoomTo(value);
                }
            }
        }

        public bool ScrollVisible
        {
            get
            {
                // True when either scrollbar is visible.
                if (!hs.Visible)
                {
                    return vs.Visible;
                }
                return true;
            }
        }

        public bool HideScroll
        {
            get
            {
                // Judged only by whether the vertical bar is still a child control.
                return !Controls.Contains(vs);
            }
            set
            {
                if (value)
                {
                    Controls.Remove(vs);
                    Controls.Remove(hs);
                    Controls.Remove(corner);
                }
                else if (HideScroll)
                {
                    // Re-adds the bars only when they were removed, so the collection does not get
                    // them twice.
                    Controls.AddRange(new Control[3]
                    {
                        vs,
                        hs,
                        corner
                    });
                }
            }
        }

        public int ScrollX
        {
            get
            {
                // Reads 0 while the horizontal bar is hidden, whatever its stored Value.
                if (!hs.Visible)
                {
                    return 0;
                }
                return hs.Value;
            }
            set
            {
                // Ignored while the bar is hidden or has no range.
                if (hs.Visible && hs.Maximum > 0)
                {
                    // Maximum + 1 - LargeChange is the last value a user can reach on a WinForms
                    // bar. With Maximum 999 and LargeChange 400 the range is 0..600.
                    value = MathUtil.Clamp(value, 0, hs.Maximum + 1 - hs.LargeChange);
                    if (hs.Value != value)
                    {
                        hs.Value = value;
                        InvalidateScroll();
                        // Only an actual change invalidates and moves the DX camera.
                        UpdateDXCamera(bTransition: true);
                    }
                }
            }
        }

        public int ScrollY
        {
            get
            {
                // Reads 0 while the vertical bar is hidden.
                if (!vs.Visible)
                {
                    return 0;
                }
                return vs.Value;
            }
            set
            {
                if (vs.Visible && vs.Maximum > 0)
                {
                    // Same clamp as ScrollX: at most Maximum + 1 - LargeChange.
                    value = MathUtil.Clamp(value, 0, vs.Maximum + 1 - vs.LargeChange);
                    if (vs.Value != value)
                    {
                        vs.Value = value;
                        InvalidateScroll();
                        UpdateDXCamera(bTransition: true);
                    }
                }
            }
        }

        /// <summary>
        /// Scroll offset in gallery pixels; (0, 0) when neither bar is visible.
        /// </summary>
        public Point ScrollLoc => new Point(ScrollX, ScrollY);

        public Rectangle ClipArea
        {
            get
            {
                // Visible part of the gallery in gallery pixels: it starts at the scroll offset
                // and is reduced by any visible bar.
                Rectangle result = new Rectangle(ScrollX, ScrollY, Width, Height);
                if (vs.Visible)
                {
                    result.Width -= vs.Width;
                }
                if (hs.Visible)
                {
                    result.Height -= hs.Height;
                }
                return result;
            }
        }

        public Color BackColor1
        {
            get
            {
                return backColor1;
            }
            set
            {
                if (value != backColor1)
                {
                    backColor1 = value;
                    // Rebuilds the background bitmap or brush and repaints. Same-colour
                    // assignments are skipped.
                    ResetBackground(invalidate: true);
                }
            }
        }

        public Color BackColor2
        {
            get
            {
                return backColor2;
            }
            set
            {
                if (value != backColor2)
                {
                    backColor2 = value;
                    ResetBackground(invalidate: true);
                }
            }
        }

        public LinearGradientMode Gradient
        {
            get
            {
                return gradient;
            }
            set
            {
                if (value != gradient)
                {
                    gradient = value;
                    ResetBackground(invalidate: true);
                }
            }
        }

        public Bitmap BGImage
        {
            get
            {
                return bgImage;
            }
            set
            {
                // The control disposes whatever image is held here when it is disposed.
                bgImage = value;
                ResetBackground(invalidate: true);
            }
        }

        public Rectangle BGImageRect
        {
            get
            {
                return bgImageRect;
            }
            set
            {
                bgImageRect = value;
                // An empty rectangle draws the image at its natural size at the origin when it is
                // not tiled.
                ResetBackground(invalidate: true);
            }
        }

        public bool TileBG
        {
            get
            {
                return tileBg;
            }
            set
            {
                // Chooses between filling with the image as a texture and drawing it once over the
                // colour background.
                tileBg = value;
                ResetBackground(invalidate: true);
            }
        }

        /// <summary>
        /// Largest scaled item size, without padding.
        /// </summary>
        public Size ItemSize => sqsz;

        /// <summary>
        /// Per-side pixel padding from the last layout.
        /// </summary>
        public Size ItemPadding => EffectivePadding;

        public Size GalleryMargin
        {
            get
            {
                return minMargin;
            }
            set
            {
                minMargin = value;
                // Relays out at the current scale so the new margin takes effect at once.
                Relayout(scale);
            }
        }

        public Size TotalGallerySize
        {
            get
            {
                return sz;
            }
        }

        public bool GalleryMarginWhenOne
        {
            get
            {
                return marginWhenOne;
            }
            set
            {
                marginWhenOne = value;
                // Relays out at once, since a single item's margin may switch between zero and
                // minMargin.
                Relayout(scale);
            }
        }

        public bool CacheEnabled
        {
            get
            {
                return tileCacheEnabled;
            }
            set
            {
                // Both enabling and disabling clear cached tiles and repaint.
                tileCacheEnabled = value;
                RefreshPixels();
            }
        }

        public int Updating => updating;

        public Size GridSize
        {
            get
            {
                return grid;
            }
            // Private: only LayoutGrid and Clear change the grid, and a real change raises
            // GridChanged.
            private set
            {
                if (value != grid)
                {
                    grid = value;
                    OnGridChanged();
                }
            }
        }

        public AGallery()
        {
            // Fields start empty, so nothing is laid out until Populate and a Parent allow
            // Relayout.
            _isScrollEnabled = true;
            items = new List<T>();
            index = new Dictionary<T, int>();
            locations = new List<PointF>();
            scale = 1f;
            sqsz = Size.Empty;
            cell = Size.Empty;
            sz = Size.Empty;
            grid = Size.Empty;
            corner = new Control();
            hs = new HScrollBar();
            vs = new VScrollBar();
            lastSize = Size.Empty;
            bgImageRect = Rectangle.Empty;
            tileBg = true;
            backColor1 = Color.FromArgb(90, 90, 90);
            backColor2 = Color.Black;
            gradient = LinearGradientMode.ForwardDiagonal;
            minMargin = new Size(10, 10);
            padding = 0.02f;
            customGrid = Size.Empty;
            tiles = new Cache<K, TileEntry>();
            // The -1 tile size marks that UpdateTiling has not run yet.
            tsz = new Size(-1, -1);
            tgrid = new Size(-1, -1);
            scrolltoIndex = -1;
            // Cache budgets are counted in cost units. UpdateTiling later sets the per-tile cost
            // to tile bytes / 1000, for example 1000 for a 500x500 tile.
            tiles.MaxTotalCost = 100000;
            tiles.TargetTotalCost = 60000;
            tiles.DefaultCostPolicy = Cache<K, TileEntry>.DefaultCosts.Fixed; tiles.DefaultCost = 1;
            tiles.DisposeRemoved = true;
            // User scrolling goes through ScrollX/ScrollY, so it gets the same clamping,
            // invalidation and camera update as code-driven scrolling.
            hs.Scroll += delegate(object sender, ScrollEventArgs e)
            {
                ScrollX = e.NewValue;
            };
            vs.Scroll += delegate(object sender, ScrollEventArgs e)
            {
                ScrollY = e.NewValue;
            };
            // vs, hs and corner are children of the control; HideScroll removes and re-adds them.
            Controls.AddRange(new Control[3]
            {
                vs,
                hs,
                corner
            });
            if (ScaleFactorChanged != null)
            {
                ScaleFactorChanged(this, EventArgs.Empty);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Ensures a second Dispose does nothing.
            if (disposed)
            {
                return;
            }
            try
            {
                // Owned bitmaps and the brush are released only on explicit disposal, not from a
                // finalizer.
                if (disposing)
                {
                    if (backbuffer != null)
                    {
                        backbuffer.Dispose();
                    }
                    if (bg != null)
                    {
                        bg.Dispose();
                    }
                    if (bgBrush != null)
                    {
                        bgBrush.Dispose();
                    }
                    if (tiles != null)
                    {
                        tiles.Clear();
                    }
                    if (bgImage != null)
                    {
                        bgImage.Dispose();
                    }
                }
            }
            finally
            {
                // In finally so that base disposal and the disposed flag happen even if a resource
                // throws.
                base.Dispose(disposing);
                disposed = true;
            }
        }

        /// <summary>
        /// Empties items, index and tiles, then sets an empty grid, which raises GridChanged. It
        /// does not relay out.
        /// </summary>
        public virtual void Clear()
        {
            index.Clear();
            items.Clear();
            ClearCache();
            GridSize = Size.Empty;
        }

        protected void Populate(T item)
        {
            Populate(new T[1]
            {
                item
            });
        }

        /// <summary>
        /// Replaces the whole item set. Null entries are skipped, and each kept item's position is
        /// the dictionary count at the moment it is added.
        /// </summary>
        protected virtual void Populate(IEnumerable<T> list)
        {
            if (items.Count > 0)
            {
                Clear();
            }
            foreach (T item in list)
            {
                if (item != null)
                {
                    items.Add(item);
                    index[item] = index.Count;
                }
            }
            // Inside an update batch no layout happens here, so the caller must call Relayout
            // before EndUpdate.
            if (updating == 0)
            {
                Relayout();
            }
        }

        public int IndexOf(T item)
        {
            // Returns -1 for null or unknown items, unlike ScrollTo(T) and ZoomTo(T, bool), which
            // index the dictionary directly.
            if (item != null && index.ContainsKey(item))
            {
                return index[item];
            }
            return -1;
        }

        public int[] IndexesOf(IList<T> items)
        {
            // A null list gives null; unknown entries give -1 in their slot.
            if (items == null)
            {
                return null;
            }
            int[] result = new int[items.Count];
            for (int i = 0; i < items.Count; i++)
            {
                result[i] = IndexOf(items[i]);
            }
            return result;
        }

        /// <summary>
        /// Item top-left in unscaled units, or DrawUtil.NaPointF when the index is out of range.
        /// </summary>
        public PointF GetOffset(int index)
        {
            if (index >= 0 && index < locations.Count)
            {
                return locations[index];
            }
            return DrawUtil.NaPointF;
        }

        public PointF GetOffset(T item)
        {
            if (!index.ContainsKey(item))
            {
                return DrawUtil.NaPointF;
            }
            return GetOffset(index[item]);
        }

        public void RefreshPixels()
        {
            RefreshPixels(layout: false, scale);
        }

        public void RefreshPixels(bool layout)
        {
            RefreshPixels(layout, scale);
        }

        public void RefreshPixels(float targetScale)
        {
            RefreshPixels(layout: false, targetScale);
        }

        /// <summary>
        /// Every overload drops all cached tiles first; with layout true the grid is recomputed at
        /// targetScale before the repaint.
        /// </summary>
        public void RefreshPixels(bool layout, float targetScale)
        {
            ClearCache();
            if (layout)
            {
                Relayout(refresh: true, targetScale);
            }
            else
            {
                Refresh();
            }
        }

        protected void Relayout(bool refresh = true)
        {
            Relayout(refresh, scale);
        }

        protected void Relayout(float targetScale)
        {
            Relayout(refresh: true, targetScale);
        }

        /// <summary>
        /// Does nothing until the control has a Parent. The work runs inside an update batch, so
        /// events raised during layout are deferred and EndUpdate(refresh) repaints once and
        /// flushes them.
        /// </summary>
        protected void Relayout(bool refresh, float targetScale)
        {
            if (Parent != null)
            {
                Size oldSize = sz;
                BeginUpdate();
                try
                {
                    LayoutGrid(targetScale);
                    LayoutScrollControls();
                    // Tiles are resized only when the total gallery size changed; otherwise the
                    // existing tile grid stays valid.
                    if (tileCacheEnabled && sz != oldSize)
                    {
                        UpdateTiling();
                    }
                }
                finally
                {
                    EndUpdate(refresh);
                }
            }
        }

        /// <summary>
        /// Padding from the control size, for example 800 x 0.02 = 16 pixels across.
        /// </summary>
        protected Size ViewPadding => new Size((int)Math.Round((float)Width * padding, 0), (int)Math.Round((float)Height * padding, 0));

        /// <summary>
        /// Picks a grid shape by column count (useWidth) or by a target row count. Example with 10
        /// items in 4 columns (4x3): a target of 5 rows steps columns down 3 (3x4), then 2 (2x5)
        /// and stops; a target of 2 rows steps up to 5 columns (5x2).
        /// </summary>
        public void FitGrid(Size shape, bool useWidth = true)
        {
            if (ItemCount == 0)
            {
                return;
            }
            int columns = shape.Width;
            int height = shape.Height;
            Size currentShape = FitGrid(grid.Width);
            if (useWidth)
            {
                shape = FitGrid(columns);
            }
            else if (height != currentShape.Height)
            {
                columns = currentShape.Width;
                // More rows are needed: drop columns until the row target is met or one column is
                // left.
                if (height > currentShape.Height)
                {
                    do
                    {
                        shape = FitGrid(columns = columns - 1);
                        if (shape.Height >= height)
                        {
                            break;
                        }
                    }
                    while (shape.Width > 1);
                }
                else
                {
                    // Fewer rows are needed: add columns until rows fit the target or a single row
                    // remains.
                    do
                    {
                        shape = FitGrid(columns = columns + 1);
                    }
                    while (shape.Height > height && shape.Height > 1);
                }
            }
            // Any change becomes the custom grid and forces a relayout with fresh tiles. Otherwise
            // GridChanged is raised anyway so listeners still hear back.
            if (shape != currentShape || grid != currentShape)
            {
                customGrid = shape;
                RefreshPixels(layout: true);
            }
            else
            {
                OnGridChanged();
            }
        }

        /// <summary>
        /// Columns are kept between 1 and the item count (at least 1), rows by ceiling division.
        /// With 10 items, w = 4 gives 4x3 and w = 0 gives 1x10; with no items the shape is 1x1.
        /// </summary>
        private Size FitGrid(int w)
        {
            w = MathUtil.Clamp(w, 1, Math.Max(ItemCount, 1));
            return new Size(w, Math.Max(MathUtil.DivUp(ItemCount, w), 1));
        }

        /// <summary>
        /// Computes cell size, grid shape, margins, total size sz and each item's location for
        /// targetScale. The bar reservations here mirror the visibility tests in
        /// LayoutScrollControls.
        /// </summary>
        protected virtual void LayoutGrid(float targetScale)
        {
            locations.Clear();
            sqsz = Size.Empty;
            List<Size> sizes = new List<Size>();
            for (int i = 0; i < items.Count; i++)
            {
                // Sizes are rounded outward so a scaled item never spills past its cell.
                sizes.Add(DrawUtil.Scale(GetSize(i), targetScale, Rounding.Expand));
                sqsz.Width = Math.Max(sqsz.Width, sizes[i].Width);
                sqsz.Height = Math.Max(sqsz.Height, sizes[i].Height);
            }
            int num = (int)padding;
            if (!invariantPadding)
            {
                // Padding scales with the mean item edge: for sqsz 200x100 and padding 0.02,
                // round(0.02 x 300 / 2) = 3 pixels per side, at least 1.
                num = Math.Max(1, (int)Math.Round(padding * (float)(sqsz.Width + sqsz.Height) / 2f));
            }
            EffectivePadding = new Size(num, num);
            cell = new Size(sqsz.Width + 2 * EffectivePadding.Width, sqsz.Height + 2 * EffectivePadding.Height);
            // With no items this keeps the previous width; FitGrid still yields at least 1x1.
            Size gridShape = FitGrid(grid.Width);
            Size outerMargin = marginWhenOne || items.Count > 1 ? minMargin : Size.Empty;
            Size avail = Size;
            Size gridExtent;
            if (reflowMode)
            {
                // Room for a vertical bar is reserved when one cell is taller than the usable
                // height, or when the total cell area exceeds the usable area.
                if (cell.Height > avail.Height - 2 * outerMargin.Height || cell.Width * cell.Height * items.Count > (avail.Width - 2 * outerMargin.Width) * (avail.Height - 2 * outerMargin.Height))
                {
                    avail.Width -= vs.Width;
                }
                // As many whole cells as fit across, between 1 and the item count.
                num = Math.Max(1, Math.Min(items.Count, avail.Width / cell.Width));
                gridShape = FitGrid(num);
                gridExtent = new Size(cell.Width * gridShape.Width, cell.Height * gridShape.Height);
            }
            else
            {
                if (items.Count > 0)
                {
                    if (!customGrid.IsEmpty && items.Count > 1)
                    {
                        gridShape = FitGrid(customGrid.Width);
                    }
                    else
                    {
                        // Near-square shape: ceil(sqrt(n)) columns, with one extra when n is
                        // exactly that plus one. For n = 3 that gives 3x1 instead of 2x2, and for
                        // n = 10 it gives 4x3.
                        num = (int)Math.Ceiling(Math.Sqrt(items.Count));
                        if (items.Count == num + 1)
                        {
                            num++;
                        }
                        gridShape = FitGrid(num);
                    }
                }
                gridExtent = new Size(cell.Width * gridShape.Width, cell.Height * gridShape.Height);
                // A grid taller than the usable height reserves room for a vertical bar.
                if (gridExtent.Height > avail.Height - 2 * outerMargin.Height)
                {
                    avail.Width -= vs.Width;
                }
            }
            // A grid that is too wide reserves the horizontal bar. That loss of height can then
            // require the vertical bar as well, unless it was already reserved.
            if (gridExtent.Width > avail.Width - 2 * outerMargin.Width)
            {
                avail.Height -= hs.Height;
                if (avail.Width == Width && gridExtent.Height > avail.Height - 2 * outerMargin.Height)
                {
                    avail.Width -= vs.Width;
                }
            }
            // Any leftover space goes into the margin to centre the grid. For an available width
            // of 1000, a grid 600 wide and a minimum of 10, the margin is 200 on each side.
            Size margin = (EffectiveMargin = new Size(Math.Max(outerMargin.Width, (avail.Width - gridExtent.Width) / 2), Math.Max(outerMargin.Height, (avail.Height - gridExtent.Height) / 2)));
            sz = gridExtent + new Size(2 * margin.Width, 2 * margin.Height);
            Point cellOrigin = new Point(margin.Width, margin.Height);
            int itemIndex = 0;
            int j;
            for (j = 0; j < gridShape.Height; j++)
            {
                int k;
                for (k = 0; k < gridShape.Width && itemIndex < items.Count; k++)
                {
                    // Each item is centred in its cell, so cells with smaller items have equal
                    // gaps on both sides.
                    Point centering = new Point((int)Math.Round((float)(cell.Width - sizes[itemIndex].Width) / 2f), (int)Math.Round((float)(cell.Height - sizes[itemIndex].Height) / 2f));
                    // Stored in unscaled units by dividing by the scale field.
                    locations.Add(DrawUtil.ScaleBack(new PointF(cellOrigin.X + centering.X, cellOrigin.Y + centering.Y), scale));
                    cellOrigin.X += cell.Width;
                    itemIndex++;
                }
                cellOrigin.X = margin.Width;
                cellOrigin.Y += cell.Height;
            }
            // Assigned last so that any GridChanged sees the finished locations and sizes.
            GridSize = gridShape;
        }

        /// <summary>
        /// Shows bars only where content overflows, sets their ranges from sz, then puts back the
        /// previous scroll position, clamped to the new range.
        /// </summary>
        protected virtual void LayoutScrollControls()
        {
            int scrollX = ScrollX;
            int scrollY = ScrollY;
            hs.Visible = false;
            vs.Visible = false;
            corner.Visible = false;
            // Below 17 pixels either way, all bars stay hidden.
            if (ClientRectangle.Width >= 17 && ClientRectangle.Height >= 17)
            {
                hs.SetBounds(0, ClientRectangle.Height - hs.Height, ClientRectangle.Width - vs.Width, hs.Height);
                vs.SetBounds(ClientRectangle.Right - vs.Width, 0, vs.Width, ClientRectangle.Height - hs.Height);
                corner.Size = new Size(vs.Width, hs.Height);
                corner.Location = new Point(vs.Left, hs.Top);
                Size margin = EffectiveMargin;
                // One margin and one padding are left out, so a trailing margin alone does not
                // force a scrollbar.
                Size extent = new Size(sz.Width - (EffectivePadding.Width + margin.Width), sz.Height - (EffectivePadding.Height + margin.Height));
                if (base.Width < extent.Width)
                {
                    hs.Visible = true;
                    // A horizontal bar takes height, so the vertical test uses the reduced height.
                    // If that test fails, the horizontal bar grows into the corner space.
                    if (base.Height - hs.Height < extent.Height)
                    {
                        vs.Visible = true;
                        corner.Visible = true;
                    }
                    else
                    {
                        hs.Width += corner.Width;
                    }
                }
                else if (base.Height < extent.Height)
                {
                    vs.Visible = true;
                    // Same check the other way: a vertical bar narrows the view, which may call
                    // for the horizontal bar too.
                    if (base.Width - vs.Width < extent.Width)
                    {
                        hs.Visible = true;
                        corner.Visible = true;
                    }
                    else
                    {
                        vs.Height += corner.Height;
                    }
                }
                // From scale 2 up, an arrow click moves round(scale) pixels, capped at 20 (scale
                // 3.6 moves 4); below 2 it moves 1.
                hs.SmallChange = (vs.SmallChange = ((!(scale >= 2f)) ? 1 : Math.Min((int)Math.Round(scale), 20)));
                hs.LargeChange = hs.Width;
                vs.LargeChange = vs.Height;
                // Maximum is at least one page, so the bar stays valid when content is smaller
                // than the view.
                hs.Maximum = Math.Max(sz.Width - 1, hs.LargeChange);
                vs.Maximum = Math.Max(sz.Height - 1, vs.LargeChange);
                // Restored inside a scroll batch with update false, so this only invalidates and
                // never forces a repaint during layout.
                BeginScroll();
                try
                {
                    ScrollX = scrollX;
                    ScrollY = scrollY;
                }
                finally
                {
                    EndScroll(update: false);
                }
            }
        }

        protected void BeginScroll()
        {
            // Also locks the DX camera until the matching outermost EndScroll.
            suspendScroll++;
            lockDownDXCamera = true;
        }

        protected void EndScroll()
        {
            EndScroll(update: true);
        }

        protected void EndScroll(bool update)
        {
            // Only the outermost EndScroll acts; extra calls at depth zero do nothing. Then the
            // camera moves once for the whole batch.
            if (suspendScroll != 0 && --suspendScroll == 0)
            {
                lockDownDXCamera = false;
                UpdateDXCamera(bTransition: true);
                if (update)
                {
                    // update true repaints at once; update false only invalidates, and only if the
                    // scroll position changed.
                    Refresh();
                }
                else if (scrollChanged)
                {
                    Invalidate();
                }
            }
        }

        protected void InvalidateScroll()
        {
            // Inside a scroll batch the flag is kept for EndScroll to act on, so repaints are not
            // sent one per axis.
            scrollChanged = true;
            if (suspendScroll == 0)
            {
                Invalidate();
            }
        }

        public void ScrollTo(T item)
        {
            // An unknown item throws KeyNotFoundException from the dictionary.
            ScrollTo(index[item]);
        }

        /// <summary>
        /// Scrolls so the item's cell, padding included, meets the top-left of the view.
        /// Out-of-range indexes are ignored.
        /// </summary>
        public void ScrollTo(int index)
        {
            if (index >= 0 && index < items.Count)
            {
                int width = EffectivePadding.Width;
                int height = EffectivePadding.Height;
                ScrollTo(locations[index], new Point(-width, -height));
            }
        }

        public void ScrollToCenter(T item, PointF itemOffset)
        {
            ScrollToCenter(index[item], itemOffset);
        }

        /// <summary>
        /// itemOffset is in unscaled units relative to the item's top-left; that point is placed at
        /// the centre of the display rectangle.
        /// </summary>
        public void ScrollToCenter(int index, PointF itemOffset)
        {
            if (index >= 0 && index < items.Count)
            {
                ScrollTo(DrawUtil.Add(locations[index], itemOffset.X, itemOffset.Y), new Point(-DisplayRectangle.Width / 2, -DisplayRectangle.Height / 2));
            }
        }

        /// <summary>
        /// worldPos is in unscaled units and offset in pixels, added after scaling and rounding.
        /// </summary>
        protected void ScrollTo(PointF worldPos, Point offset)
        {
            Point point = DrawUtil.Round(DrawUtil.Scale(worldPos, scale));
            ScrollTo(point.X + offset.X, point.Y + offset.Y);
        }

        public void ScrollTo(int x, int y)
        {
            // Both axes change in one batch, so there is a single camera move and repaint.
            BeginScroll();
            try
            {
                ScrollX = x;
                ScrollY = y;
            }
            finally
            {
                EndScroll();
            }
        }

        public void ScrollBy(int dx, int dy)
        {
            // Does nothing for a zero move, or when no bar is shown to scroll.
            if (dx == 0 && dy == 0)
            {
                return;
            }
            if (!ScrollVisible)
            {
                return;
            }
            BeginScroll();
            try
            {
                ScrollX += dx;
                ScrollY += dy;
            }
            finally
            {
                EndScroll();
            }
        }

        public void ZoomTo(float scale)
        {
            scale = MathUtil.Clamp(scale, 0.01f, 20f);
            // Anchors the zoom at the middle of the bars' lengths, which is about the centre of
            // the view.
            ZoomTo(scale, hs.Width / 2, vs.Height / 2);
        }

        public void ZoomTo(float value, int x, int y)
        {
            value = MathUtil.Clamp(value, 0.01f, 20f);
            if (!ZoomToExactOnly)
            {
                // Above 1 the scale is rounded: above 2 to a whole number (2.6 becomes 3),
                // otherwise to three decimals (1.23456 becomes 1.235). Values at or below 1 stay
                // as they are.
                if (value > 1f)
                {
                    value = (float)Math.Round(value, (value > 2f) ? 0 : 3);
                }
                ZoomToInternal(value, x, y);
            }
        }

        public void ZoomToExact(float value, int x, int y)
        {
            value = MathUtil.Clamp(value, 0.01f, 20f);
            Msg.Debug("ZoomToExact: {0}", value);
            ZoomToInternal(value, x, y);
        }

        /// <summary>
        /// Zooms so that the content under control point (x, y) stays under that point. The item
        /// under the point serves as a reference, because item locations are stored unscaled.
        /// </summary>
        private void ZoomToInternal(float value, int x, int y)
        {
            value = MathUtil.Clamp(value, 0.01f, 20f);
            if (value == scale)
            {
                return;
            }
            Size margin = EffectiveMargin;
            // Point in grid pixels, margins removed, kept inside the grid so it maps to a real
            // cell.
            Point pos = new Point(Math.Min(x + ScrollX - margin.Width, sz.Width - 2 * margin.Width - EffectivePadding.Width - 1), Math.Min(y + ScrollY - margin.Height, sz.Height - 2 * margin.Height - EffectivePadding.Height - 1));
            int view = Math.Max(0, pos.Y / cell.Height) * grid.Width + Math.Max(0, pos.X / cell.Width);
            // The point falls in an empty cell of the last row: the index is recomputed from the
            // bottom row and, if still past the end, becomes the last item.
            if (view >= items.Count)
            {
                if (grid.Width == 0)
                {
                    return;
                }
                int dx = pos.X - items.Count % grid.Width * cell.Width;
                int dy = pos.Y - grid.Height * cell.Height;
                if (dy <= dx)
                {
                    view = (pos.Y - dy - 1) / cell.Height * grid.Width + pos.X / cell.Width;
                }
                if (view >= items.Count)
                {
                    view = items.Count - 1;
                }
            }
            if (view < 0)
            {
                return;
            }
            // Anchor offset from the reference item's top-left, in unscaled units, taken at the
            // old scale.
            PointF add = DrawUtil.Add(DrawUtil.ScaleBack(DrawUtil.Add(pos, margin.Width, margin.Height), scale), 0f - locations[view].X, 0f - locations[view].Y);
            SizeF mouseOffset = new SizeF(-x, -y);
            scale = value;
            // The layout and the following scroll share one scroll batch, so EndScroll repaints
            // once at the new position.
            BeginScroll();
            Relayout(refresh: false, scale);
            mouseOffset = DrawUtil.ScaleBack(mouseOffset, scale);
            add = DrawUtil.Add(add, mouseOffset);
            // New scroll = item location x new scale + anchor offset x new scale - x. Example: x =
            // 100, old scale 1, item at 50, anchor at 100; at scale 2 the scroll is 100 + 100 -
            // 100 = 100, so unscaled point 100 stays at screen pixel 100.
            ScrollTo(locations[view], DrawUtil.Round(DrawUtil.Scale(add, scale)));
            EndScroll();
            OnScaleFactorChanged();
        }

        /// <summary>
        /// Zooms so rect, in control pixels, fills the view, anchored on its centre. Example: scale
        /// 1, control 800x600, rect 200x300 gives min(4, 2) = 2.
        /// </summary>
        public void ZoomTo(Rectangle rect)
        {
            if (rect.Width != 0 && rect.Height != 0 && cell.Height != 0 && cell.Width != 0)
            {
                float newScale = Math.Min(scale * (float)Width / (float)rect.Width, scale * (float)Height / (float)rect.Height);
                newScale = Math.Min(newScale, 700f);
                if (newScale != 0f)
                {
                    Size effectivePadding = EffectivePadding;
                    // Padding reads zero while the zoom runs, and the earlier value is put back
                    // afterwards.
                    EffectivePadding = new Size(0, 0);
                    ZoomTo(newScale, rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
                    EffectivePadding = effectivePadding;
                }
            }
        }

        public void ZoomTo(T item, bool exactFit)
        {
            ZoomTo(index[item], exactFit);
        }

        /// <summary>
        /// Sets scale so the item fits the view whole (exactFit) or fills it, leaving GetFitPadding
        /// space. Example: 600x400 available and item 300x100 give 2 when fitting and 4 when
        /// filling.
        /// </summary>
        public void ZoomTo(int index, bool exactFit)
        {
            if (index >= 0 && index < items.Count && Width != 0 && Height != 0)
            {
                Size fitPadding = GetFitPadding(index, !exactFit);
                Size avail = new Size(Width - fitPadding.Width, Height - fitPadding.Height);
                SizeF itemSize = GetSize(index);
                if (itemSize.IsEmpty)
                {
                    // An empty item size gives scale 1 instead of dividing by zero.
                    scale = 1f;
                }
                else if (exactFit)
                {
                    scale = Math.Min((float)avail.Width / itemSize.Width, (float)avail.Height / itemSize.Height);
                }
                else
                {
                    scale = Math.Max((float)avail.Width / itemSize.Width, (float)avail.Height / itemSize.Height);
                }
                // Remembered so that a later UpdateScroll can relay out and scroll to it.
                scrolltoIndex = index;
                if (!SuppressScrollOnZoom)
                {
                    // With SuppressScrollOnZoom set, no layout happens here and the caller must
                    // relay out.
                    UpdateScroll();
                }
                OnScaleFactorChanged();
            }
        }

        /// <summary>
        /// Pixels to keep free around one item when fitting it: view padding on both sides, margins
        /// where the item is first or last, and bar widths when includeScroll or when several items
        /// are shown.
        /// </summary>
        internal Size GetFitPadding(int index, bool includeScroll)
        {
            Size margin = marginWhenOne || items.Count > 1 ? minMargin : Size.Empty;
            int padWidth = margin.Width + ViewPadding.Width * 2;
            int padHeight = ViewPadding.Height * 2;
            if (items.Count > 1)
            {
                padWidth += vs.Width;
                padWidth += ViewPadding.Width;
                padHeight += ViewPadding.Height;
                if (includeScroll)
                {
                    padHeight += hs.Height;
                }
            }
            else if (includeScroll)
            {
                padWidth += vs.Width;
                padHeight += hs.Height;
            }
            // The first and the last item each add a vertical margin; a single item is both and
            // gets two.
            if (index == 0)
            {
                padHeight += margin.Height;
            }
            if (index == items.Count - 1)
            {
                padHeight += margin.Height;
            }
            return new Size(padWidth, padHeight);
        }

        /// <summary>
        /// Fits the whole grid into the view using the largest item size and the current GridSize.
        /// With zero or one item it falls back to fitting item 0 exactly.
        /// </summary>
        public void ZoomToAll(bool exactFit = true)
        {
            if (items.Count <= 1)
            {
                ZoomTo(0, exactFit: true);
                return;
            }
            Size padSum = Size.Empty;
            SizeF maxSize = GetSize(0);
            for (int i = 1; i < items.Count; i++)
            {
                padSum += GetFitPadding(i, !exactFit);
                SizeF itemSize = GetSize(i);
                maxSize.Width = Math.Max(maxSize.Width, itemSize.Width);
                maxSize.Height = Math.Max(maxSize.Height, itemSize.Height);
            }
            scale = -1f;
            int width = GridSize.Width;
            int height = GridSize.Height;
            // Example: Width 1000, minMargin 10, padding 0.02 and 3 columns give 2 x (10 + 60) =
            // 140 pixels kept free, so scaleX = 860 / (3 x widest item).
            int marginWidth = 2 * (minMargin.Width + (int)Math.Round((float)Width * (double)(invariantPadding ? EffectivePadding.Width : padding) * (float)width));
            int marginHeight = 2 * (minMargin.Height + (int)Math.Round((float)Height * (double)(invariantPadding ? EffectivePadding.Height : padding) * (float)height));
            float scaleX = (float)(Width - marginWidth) / (maxSize.Width * (float)width);
            float scaleY = (float)(Height - marginHeight) / (maxSize.Height * (float)height);
            // Relayout then applies the scale, and the event follows.
            scale = (exactFit ? Math.Min(scaleX, scaleY) : Math.Max(scaleX, scaleY));
            Relayout();
            OnScaleFactorChanged();
        }

        /// <summary>
        /// Splits sz into tiles of at most 500 pixels per side. An axis that fits inside the
        /// control stays one tile. Example: sz width 1200 in an 800-wide control gives
        /// ceil(1200/500) = 3 tiles of 400.
        /// </summary>
        protected void UpdateTiling()
        {
            if (sz.Width != 0 && sz.Height != 0)
            {
                tsz = new Size((sz.Width <= Width) ? sz.Width : ((int)Math.Ceiling((float)sz.Width / (float)Math.Ceiling((float)sz.Width / 500f))), (sz.Height <= Height) ? sz.Height : ((int)Math.Ceiling((float)sz.Height / (float)Math.Ceiling((float)sz.Height / 500f))));
                tgrid = new Size(Math.Max(1, (int)Math.Ceiling((float)sz.Width / (float)tsz.Width)), Math.Max(1, (int)Math.Ceiling((float)sz.Height / (float)tsz.Height)));
                if (dumpCacheAtNextTiling)
                {
                    ClearCache();
                    dumpCacheAtNextTiling = false;
                }
                // Cost is tile bytes / 1000 at 4 bytes per pixel, matching the budget units set in
                // the constructor.
                tiles.DefaultCost = tsz.Width * tsz.Height * 4 / 1000;
            }
        }

        /// <summary>
        /// Virtual so subclasses can drop their own cached data too.
        /// </summary>
        public virtual void ClearCache()
        {
            tiles.Clear();
        }

        protected void ResetBackground(bool invalidate)
        {
            ResetBackground(Width, Height);
            if (invalidate)
            {
                Invalidate();
            }
        }

        /// <summary>
        /// Matching colours without an image need no bitmap: the brush is kept (none for black) and
        /// bg is disposed, so DrawBackground fills instead. Every other case renders into bg.
        /// </summary>
        protected void ResetBackground(int width, int height)
        {
            if (backColor1.Equals(backColor2))
            {
                if (bgBrush == null)
                {
                    if (!backColor1.Equals(Color.Black))
                    {
                        bgBrush = new SolidBrush(backColor1);
                    }
                }
                else
                {
                    bgBrush.Color = backColor1;
                }
                if (bgImage == null)
                {
                    if (bg != null)
                    {
                        bg.Dispose();
                        bg = null;
                    }
                    return;
                }
            }
            // A zero-sized control keeps the current bitmap untouched.
            if (width != 0 && height != 0)
            {
                if (bg == null)
                {
                    bg = new Bitmap(width, height, PixelFormat.Format32bppPArgb);
                }
                else if (bg.Width < width || bg.Height < height)
                {
                    Size size = bg.Size;
                    bg.Dispose();
                    bg = new Bitmap(Math.Max(size.Width, width), Math.Max(size.Height, height), PixelFormat.Format32bppPArgb);
                }
                Rectangle rectangle = new Rectangle(0, 0, bg.Width, bg.Height);
                if (bgImage == null)
                {
                    using (Graphics graphics = Graphics.FromImage(bg))
                    {
                        LinearGradientBrush linearGradientBrush = new LinearGradientBrush(rectangle, backColor1, backColor2, gradient);
                        graphics.FillRectangle(linearGradientBrush, rectangle);
                        linearGradientBrush.Dispose();
                    }
                }
                else if (tileBg)
                {
                    using (Graphics graphics2 = Graphics.FromImage(bg))
                    {
                        // Tiled image over the whole bitmap with a black outline.
                        TextureBrush textureBrush = new TextureBrush(bgImage);
                        Pen pen = new Pen(Color.Black);
                        graphics2.FillRectangle(textureBrush, rectangle);
                        graphics2.DrawRectangle(pen, rectangle);
                        pen.Dispose();
                        textureBrush.Dispose();
                    }
                }
                else
                {
                    using (Graphics graphics = Graphics.FromImage(bg))
                    {
                        if (backColor1.Equals(backColor2))
                        {
                            graphics.FillRectangle(bgBrush ?? Brushes.Black, rectangle);
                        }
                        else
                        {
                            LinearGradientBrush brush = new LinearGradientBrush(rectangle, backColor1, backColor2, gradient);
                            graphics.FillRectangle(brush, rectangle);
                            brush.Dispose();
                        }
                        // A single image drawn over the colour fill, stretched into bgImageRect
                        // when one is set.
                        if (!bgImageRect.IsEmpty)
                        {
                            graphics.DrawImage(bgImage, bgImageRect);
                        }
                        else
                        {
                            graphics.DrawImage(bgImage, Point.Empty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// bnds is the tile in gallery pixels and subclip its overlap with clip. Indexes of items a
        /// tile could not draw are merged into noContent without duplicates, so the caller can draw
        /// them directly on top.
        /// </summary>
        protected Bitmap GetTile(int row, int col, Rectangle clip, out Rectangle bnds, out Rectangle subclip, ref List<int> noContent)
        {
            bnds = new Rectangle(col * tsz.Width, row * tsz.Height, tsz.Width, tsz.Height);
            subclip = Rectangle.Intersect(bnds, clip);
            K tile = GetCacheKey(row * tgrid.Width + col);
            TileEntry tileEntry = tiles[tile];
            if (tileEntry != null)
            {
                if (tileEntry.missingContent != null)
                {
                    if (noContent == null)
                    {
                        noContent = new List<int>();
                    }
                    for (int i = 0; i < tileEntry.missingContent.Length; i++)
                    {
                        if (noContent.IndexOf(tileEntry.missingContent[i]) == -1)
                        {
                            noContent.Add(tileEntry.missingContent[i]);
                        }
                    }
                }
                return tileEntry.bitmap;
            }
            // Rendered on a miss and stored unless CacheWriteSuspended is set, in which case the
            // bitmap is returned without being cached.
            tileEntry = InitTile(bnds, ref noContent);
            if (!CacheWriteSuspended)
            {
                tiles[tile] = tileEntry;
            }
            return tileEntry.bitmap;
        }

        /// <summary>
        /// Renders every cell that overlaps bnds into a new tile-sized bitmap. Items whose
        /// DrawCacheable returns false go both to the caller's list and to the tile's own list, so
        /// later cache hits still report them.
        /// </summary>
        protected TileEntry InitTile(Rectangle bnds, ref List<int> noContent)
        {
            Bitmap bitmap = new Bitmap(bnds.Width, bnds.Height, PixelFormat.Format32bppPArgb);
            List<int> tileNoContent = null;
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.PixelOffsetMode = PixelOffsetMode.Half;
                graphics.InterpolationMode = Interpolation;
                graphics.SmoothingMode = (Smoothing ? SmoothingMode.AntiAlias : SmoothingMode.None);
                Size margin = EffectiveMargin;
                // Cell range touching the tile, kept inside the grid; the - 1 makes the right and
                // bottom edges exclusive.
                int col0 = MathUtil.Clamp((bnds.X - margin.Width) / cell.Width, 0, grid.Width - 1);
                int col1 = MathUtil.Clamp((bnds.Right - margin.Width - 1) / cell.Width, 0, grid.Width - 1);
                int row0 = MathUtil.Clamp((bnds.Y - margin.Height) / cell.Height, 0, grid.Height - 1);
                int row1 = MathUtil.Clamp((bnds.Bottom - margin.Height - 1) / cell.Height, 0, grid.Height - 1);
                // Clearing is skipped only when the tile lies wholly inside one item's image,
                // which covers every pixel.
                if (col0 != col1 || row0 != row1 || !GetImgBounds(row0 * grid.Width + col0).Contains(bnds))
                {
                    graphics.FillRectangle(Brushes.Transparent, 0, 0, bnds.Width, bnds.Height);
                }
                // Shifted so that items drawing at gallery coordinates land inside the tile.
                graphics.TranslateTransform(-bnds.X, -bnds.Y, MatrixOrder.Append);
                RectangleF wclip = DrawUtil.ScaleBack(bnds, scale);
                for (int i = row0; i <= row1; i++)
                {
                    int view = i * grid.Width + col0;
                    for (int j = col0; j <= col1; j++)
                    {
                        // Cells past the last item in the final row are empty.
                        if (view >= items.Count)
                        {
                            break;
                        }
                        if (!DrawCacheable(view, graphics, wclip, scale))
                        {
                            if (noContent == null)
                            {
                                noContent = new List<int>();
                            }
                            if (noContent.IndexOf(view) == -1)
                            {
                                noContent.Add(view);
                            }
                            if (tileNoContent == null)
                            {
                                tileNoContent = new List<int>();
                            }
                            tileNoContent.Add(view);
                        }
                        view++;
                    }
                }
            }
            return new TileEntry(bitmap, (tileNoContent == null) ? null : tileNoContent.ToArray());
        }

        /// <summary>
        /// Reused across paints and only grows. New buffers are made transparent before use.
        /// </summary>
        protected Bitmap GetBackBuffer(int width, int height)
        {
            if (backbuffer == null)
            {
                backbuffer = new Bitmap(width, height, PixelFormat.Format32bppPArgb);
                backbuffer.MakeTransparent();
            }
            else if (backbuffer.Width < width || backbuffer.Height < height)
            {
                Size size = backbuffer.Size;
                backbuffer.Dispose();
                backbuffer = new Bitmap(Math.Max(size.Width, width), Math.Max(size.Height, height), PixelFormat.Format32bppPArgb);
                backbuffer.MakeTransparent();
            }
            return backbuffer;
        }

        /// <summary>
        /// Samples the background at the same position it is drawn to.
        /// </summary>
        protected void DrawBackground(Graphics g, int x, int y, int width, int height)
        {
            DrawBackground(g, x, y, width, height, x, y);
        }

        /// <summary>
        /// srcX and srcY choose where in bg to sample, so Draw can keep the background fixed to the
        /// view while content scrolls.
        /// </summary>
        protected void DrawBackground(Graphics g, int x, int y, int width, int height, int srcX, int srcY)
        {
            if (bg != null)
            {
                DrawUtil.Blit(g, new Rectangle(x, y, width, height), bg, srcX, srcY);
            }
            else
            {
                g.FillRectangle(bgBrush ?? Brushes.Black, x, y, width, height);
            }
        }

        /// <summary>
        /// Left empty so no base erase runs first; Draw paints the clip itself.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Draw(e.Graphics, e.ClipRectangle);
        }

        /// <summary>
        /// Draws at the current scale, tile size and scroll offset. Returns false while updating or
        /// for an empty clip.
        /// </summary>
        public bool Draw(Graphics cxg, Rectangle cxclip)
        {
            return Draw(cxg, cxclip, scale, tsz, ScrollLoc, isPreview: false);
        }

        /// <summary>
        /// cxclip is in control pixels and start is the scroll offset. With isPreview, targetScale
        /// may differ from scale and size bounds the drawn area.
        /// </summary>
        protected bool Draw(Graphics cxg, Rectangle cxclip, float targetScale, Size size, Point start, bool isPreview)
        {
            if (updating > 0 || cxclip.Width == 0 || cxclip.Height == 0)
            {
                return false;
            }
            // Clip in gallery pixels, and wclip the same area in unscaled units for the draw
            // callbacks.
            Rectangle rectangle = DrawUtil.Add(cxclip, start.X, start.Y);
            RectangleF wclip = DrawUtil.ScaleBack(rectangle, targetScale);
            // No items, or a clip past the content, gets background only.
            if (items.Count == 0 || rectangle.X >= (isPreview ? (size.Width + start.X) : sz.Width) || rectangle.Y >= (isPreview ? (size.Height + start.Y) : sz.Height))
            {
                DrawBackground(cxg, cxclip.X, cxclip.Y, cxclip.Width, cxclip.Height);
                return true;
            }
            cxg.PixelOffsetMode = PixelOffsetMode.Half;
            cxg.InterpolationMode = Interpolation;
            cxg.SmoothingMode = (Smoothing ? SmoothingMode.AntiAlias : SmoothingMode.None);
            int right = 0;
            int bottom = 0;
            if (!isPreview)
            {
                // Inclusive last pixel of the clip inside the content.
                right = Math.Min(rectangle.Right, sz.Width) - 1;
                bottom = Math.Min(rectangle.Bottom, sz.Height) - 1;
            }
            else
            {
                right = Math.Min(rectangle.Right, (int)((float)sz.Width * (targetScale / scale))) - 1;
                bottom = Math.Min(rectangle.Bottom, (int)((float)sz.Height * (targetScale / scale))) - 1;
            }
            Size margin = EffectiveMargin;
            // Range of grid cells the clip touches, kept inside the grid.
            int vx0 = MathUtil.Clamp((rectangle.X - margin.Width) / cell.Width, 0, grid.Width - 1);
            int vx1 = MathUtil.Clamp((right - margin.Width) / cell.Width, 0, grid.Width - 1);
            int vy0 = MathUtil.Clamp((rectangle.Y - margin.Height) / cell.Height, 0, grid.Height - 1);
            int vy1 = MathUtil.Clamp((bottom - margin.Height) / cell.Height, 0, grid.Height - 1);
            int view = vy0 * grid.Width + vx0;
            int tileCol0;
            int tileCol1;
            int tileRow0;
            int tileRow1;
            if (isPreview)
            {
                // Both factors reduce to targetScale / scale; they stretch the tile range to cover
                // the preview size.
                double previewScaleX = (double)(tgrid.Width * tsz.Width) * (double)(targetScale / scale) / (double)(tgrid.Width * tsz.Width);
                double previewScaleY = (double)(tgrid.Height * tsz.Height) * (double)(targetScale / scale) / (double)(tgrid.Height * tsz.Height);
                tileCol1 = (int)((double)right / (double)tsz.Width * previewScaleX);
                tileCol0 = ((tileCol1 > previewScaleX) ? ((int)(tileCol1 - previewScaleX)) : 0);
                if ((double)tileCol1 <= previewScaleX)
                {
                    tileCol1 = (int)(previewScaleX + 1.0);
                }
                tileRow1 = (int)((double)bottom / (double)tsz.Height * previewScaleY);
                tileRow0 = ((tileRow1 > previewScaleY) ? ((int)(tileRow1 - previewScaleY)) : 0);
                if ((double)tileRow1 <= previewScaleY)
                {
                    tileRow1 = (int)(previewScaleY + 1.0);
                }
            }
            else
            {
                // Normal case: tile row and column ranges by integer division of the clip edges.
                tileCol0 = rectangle.X / tsz.Width;
                tileCol1 = right / tsz.Width;
                tileRow0 = rectangle.Y / tsz.Height;
                tileRow1 = bottom / tsz.Height;
            }
            // True when the clip lies inside one item's image, so no background or neighbouring
            // cells show.
            bool insideImg = vx0 == vx1 && vy0 == vy1 && GetImgBounds(view).Contains(rectangle) && !isPreview;
            bool singleTile = !tileCacheEnabled || (tileCol0 == tileCol1 && tileRow0 == tileRow1);
            Rectangle bnds;
            Rectangle subclip;
            List<int> noContent = null;
            // Fast path: one image, one tile (or cache off) and no overlay content, so the result
            // goes straight to the screen without the back buffer.
            if (insideImg && singleTile && !CheckNonCacheablesVisible(view))
            {
                if (tileCacheEnabled)
                {
                    Bitmap tile = GetTile(tileRow0, tileCol0, rectangle, out bnds, out subclip, ref noContent);
                    DrawUtil.Blit(cxg, cxclip, tile, subclip.X - bnds.X, subclip.Y - bnds.Y);
                    if (noContent != null)
                    {
                        // An item the tile could not draw is drawn directly, shifted by the scroll
                        // offset into gallery coordinates.
                        cxg.TranslateTransform(-ScrollX, -ScrollY);
                        DrawCacheable(view, cxg, wclip, targetScale);
                    }
                }
                else
                {
                    cxg.TranslateTransform(-ScrollX, -ScrollY);
                    DrawCacheable(view, cxg, wclip, targetScale);
                }
            }
            else
            {
                // General path: compose in the back buffer at gallery coordinates, then copy once
                // to the screen.
                Graphics graphics = Graphics.FromImage(GetBackBuffer(rectangle.Width, rectangle.Height));
                try
                {
                    graphics.PixelOffsetMode = PixelOffsetMode.Half;
                    graphics.InterpolationMode = Interpolation;
                    graphics.SmoothingMode = (Smoothing ? SmoothingMode.AntiAlias : SmoothingMode.None);
                    graphics.TranslateTransform(-rectangle.X, -rectangle.Y, MatrixOrder.Append);
                    if (!insideImg)
                    {
                        if (isPreview)
                        {
                            graphics.FillRectangle(bgBrush ?? Brushes.LightGray, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
                        }
                        else if (DXViewer)
                        {
                            graphics.Clear(Color.Transparent);
                        }
                        else
                        {
                            // Background is sampled at the screen clip position, so it stays fixed
                            // while content scrolls.
                            DrawBackground(graphics, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, cxclip.X, cxclip.Y);
                        }
                    }
                    if (!isPreview)
                    {
                        OnBeforeDraw(vx0, vx1, vy0, vy1, graphics, rectangle, insideImg);
                    }
                    if (tileCacheEnabled)
                    {
                        for (int i = tileRow0; i <= tileRow1; i++)
                        {
                            for (int j = tileCol0; j <= tileCol1; j++)
                            {
                                Bitmap tile2 = GetTile(i, j, rectangle, out bnds, out subclip, ref noContent);
                                DrawUtil.Blit(graphics, subclip, tile2, subclip.X - bnds.X, subclip.Y - bnds.Y);
                            }
                        }
                        // Items missing from tiles are drawn over the blitted tiles.
                        if (noContent != null)
                        {
                            for (int k = 0; k < noContent.Count; k++)
                            {
                                DrawCacheable(noContent[k], graphics, wclip, targetScale);
                            }
                        }
                    }
                    // With the cache on, only overlays are drawn per cell; without it each item is
                    // drawn fully in cell order, breaking at the end of the items.
                    if (tileCacheEnabled)
                    {
                        for (int i = vy0; i <= vy1; i++)
                        {
                            for (int j = vx0; j <= vx1; j++)
                            {
                                view = i * grid.Width + j;
                                if (view < items.Count)
                                {
                                    DrawNonCacheable(view, graphics, wclip, targetScale);
                                    continue;
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        for (int i = vy0; i <= vy1; i++)
                        {
                            for (int j = vx0; j <= vx1; j++)
                            {
                                view = i * grid.Width + j;
                                if (view < items.Count)
                                {
                                    DrawCacheable(view, graphics, wclip, targetScale);
                                    DrawNonCacheable(view, graphics, wclip, targetScale);
                                    continue;
                                }
                                break;
                            }
                        }
                    }
                    // Runs for previews too, unlike OnBeforeDraw.
                    OnPostDraw(vx0, vx1, vy0, vy1, graphics, rectangle, insideImg);
                    DrawUtil.Blit(cxg, cxclip, backbuffer);
                }
                finally
                {
                    if (graphics != null)
                    {
                        graphics.Dispose();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Hook run before items are drawn, with the inclusive cell range and g in gallery pixel
        /// coordinates.
        /// </summary>
        protected virtual void OnBeforeDraw(int vx0, int vx1, int vy0, int vy1, Graphics g, Rectangle clip, bool insideImg)
        {
        }

        /// <summary>
        /// Hook run after all items are drawn and before the buffer reaches the screen.
        /// </summary>
        protected virtual void OnPostDraw(int vx0, int vx1, int vy0, int vy1, Graphics g, Rectangle clip, bool insideImg)
        {
        }

        /// <summary>
        /// Each call needs one EndUpdate; nested batches stay open until the outermost one ends.
        /// </summary>
        public void BeginUpdate()
        {
            updating++;
        }

        public bool EndUpdate()
        {
            return EndUpdate(refresh: true);
        }

        /// <summary>
        /// Returns true when no batch is left open. Extra calls keep the count at zero and still
        /// refresh and flush.
        /// </summary>
        public bool EndUpdate(bool refresh)
        {
            if (updating > 0)
            {
                updating--;
            }
            if (updating == 0)
            {
                if (refresh)
                {
                    Refresh();
                }
                // Releases deferred scale and grid events, or discards them when refresh is false.
                OnFinalEndUpdate(refresh);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Completes a ZoomTo(int, bool): relays out at the new scale and scrolls to the remembered
        /// item in one batch with one repaint. The index is not reset, so another call scrolls
        /// there again.
        /// </summary>
        public void UpdateScroll()
        {
            if (scrolltoIndex >= 0 && scrolltoIndex < index.Count)
            {
                BeginUpdate();
                BeginScroll();
                Relayout(refresh: false, scale);
                ScrollTo(scrolltoIndex);
                EndScroll();
                EndUpdate(refresh: true);
            }
        }

        /// <summary>
        /// notify true raises deferred events; false drops them without raising.
        /// </summary>
        protected virtual void OnFinalEndUpdate(bool notify)
        {
            if (notify)
            {
                if (scaleChanged)
                {
                    OnScaleFactorChanged();
                }
                if (gridChanged)
                {
                    OnGridChanged();
                }
            }
            else
            {
                scaleChanged = false;
                gridChanged = false;
            }
        }

        /// <summary>
        /// Hides the base Update so no synchronous paint happens during a batch.
        /// </summary>
        public new void Update()
        {
            if (updating == 0)
            {
                base.Update();
            }
        }

        /// <summary>
        /// Called off the UI thread, the repaint is marshalled through Invoke; Refreshed is raised
        /// on the calling thread afterwards. During a batch it only invalidates.
        /// </summary>
        public new void Refresh()
        {
            if (updating == 0)
            {
                if (InvokeRequired)
                {
                    Invoke(new Proc(base.Refresh));
                }
                else
                {
                    base.Refresh();
                }

                if (Refreshed != null)
                {
                    Refreshed(this, null);
                }
            }
            else
            {
                Invalidate();
            }
        }

        /// <summary>
        /// Item at the centre of the visible area.
        /// </summary>
        public int GetCenteredView(bool includePadding = true, bool nearest = true)
        {
            Rectangle clipArea = ClipArea;
            return GetView(clipArea.Width / 2, clipArea.Height / 2, includePadding, nearest);
        }

        public int GetView(int x, int y, bool includePadding, bool nearest)
        {
            return GetView(ref x, ref y, includePadding, nearest);
        }

        /// <summary>
        /// x, y go in as control pixels. They come back as grid pixels or, without includePadding,
        /// as the kept position inside the cell. nearest false returns -1 outside the grid, in
        /// empty cells or in padding; nearest true snaps to the closest item.
        /// </summary>
        public int GetView(ref int x, ref int y, bool includePadding, bool nearest)
        {
            if (items.Count == 0)
            {
                return -1;
            }
            Size margin = EffectiveMargin;
            x = x + (ScrollX - margin.Width);
            y = y + (ScrollY - margin.Height);
            // Kept within the grid area, margins removed.
            int cx = MathUtil.Clamp(x, 0, sz.Width - margin.Width * 2 - 1);
            int cy = MathUtil.Clamp(y, 0, sz.Height - margin.Height * 2 - 1);
            if (!nearest && (x != cx || y != cy))
            {
                return -1;
            }
            x = cx;
            y = cy;
            int view = y / cell.Height * grid.Width + x / cell.Width;
            cx = x % cell.Width;
            cy = y % cell.Height;
            if (view >= items.Count)
            {
                if (!nearest)
                {
                    return -1;
                }
                // An empty cell in the last row: a point nearer the cell's left than its top steps
                // to the cell on the left, otherwise to the cell above. Example: in-cell (20, 60)
                // steps left.
                if (cx <= cy)
                {
                    x = x - cx - 1;
                    cx = cell.Width - 1;
                }
                else
                {
                    y = y - cy - 1;
                    cy = cell.Height - 1;
                }
                view = y / cell.Height * grid.Width + x / cell.Width;
            }
            if (includePadding)
            {
                return view;
            }
            x = EffectivePadding.Width;
            y = EffectivePadding.Height;
            // The in-cell position must lie within padding..cell - padding - 1; Math.Max keeps the
            // range valid when padding exceeds half a cell.
            x = MathUtil.Clamp(cx, x, Math.Max(cell.Width - x - 1, x));
            y = MathUtil.Clamp(cy, y, Math.Max(cell.Height - y - 1, y));
            if (!nearest && (x != cx || y != cy))
            {
                return -1;
            }
            return view;
        }

        /// <summary>
        /// Full gallery rectangle with margins true, otherwise only the grid area inside them, in
        /// gallery pixels.
        /// </summary>
        public Rectangle GetBounds(bool margins)
        {
            if (margins)
            {
                return new Rectangle(Point.Empty, sz);
            }
            Size margin = EffectiveMargin;
            return new Rectangle(margin.Width, margin.Height, sz.Width - 2 * margin.Width, sz.Height - 2 * margin.Height);
        }

        /// <summary>
        /// Row-major cell rectangle in gallery pixels; with grid width 4, view 6 is column 2, row
        /// 1. An empty grid gives Rectangle.Empty.
        /// </summary>
        public Rectangle GetCellBounds(int view)
        {
            if (grid.IsEmpty)
            {
                return Rectangle.Empty;
            }
            Size margin = EffectiveMargin;
            return new Rectangle(view % grid.Width * cell.Width + margin.Width, view / grid.Width * cell.Height + margin.Height, cell.Width, cell.Height);
        }

        /// <summary>
        /// A positive inset shrinks every side by that many pixels.
        /// </summary>
        protected Rectangle GetCellBounds(int view, int inset)
        {
            return Rectangle.Inflate(GetCellBounds(view), -inset, -inset);
        }

        protected RectangleF GetCellBounds(int view, float inset)
        {
            return RectangleF.Inflate(GetCellBounds(view), (0f - inset), (0f - inset));
        }

        public Rectangle GetImgBounds(int i)
        {
            return GetImgBounds(i, scale);
        }

        /// <summary>
        /// The item is centred in its cell, so the gap from the cell origin to the item's scaled
        /// location is removed on every side. The result is rounded outward.
        /// </summary>
        public Rectangle GetImgBounds(int i, float targetScale)
        {
            if (i < 0 || i >= items.Count)
            {
                return Rectangle.Empty;
            }
            Rectangle cellBounds = GetCellBounds(i);
            float insetX = (locations[i].X * targetScale - (float)cellBounds.X);
            float insetY = (locations[i].Y * targetScale - (float)cellBounds.Y);
            return DrawUtil.RoundOut(RectangleF.Inflate(cellBounds, 0f - insetX, 0f - insetY));
        }

        public bool IsVisible(int i)
        {
            // True when any part of the item's image overlaps the visible area.
            return GetImgBounds(i).IntersectsWith(ClipArea);
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            // Scrollbars are laid out again each time the control is shown.
            if (!Disposing && Visible)
            {
                LayoutScrollControls();
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            // Hidden controls skip resize work.
            if (!Visible)
            {
                return;
            }
            // An empty size or a minimized main form only marks the gallery as minimized. After
            // restore, relayout runs only if the size actually changed.
            if (!(Size == Size.Empty) && (MainForm.Instance == null || MainForm.Instance.WindowState != FormWindowState.Minimized))
            {
                if (!minimized || Size != lastSize)
                {
                    ResetBackground(invalidate: false);
                    // Tiles sized for the old view are dropped when the next UpdateTiling runs.
                    dumpCacheAtNextTiling = true;
                    Relayout();
                    Rectangle clientRectangle = ClientRectangle;
                    ResizeDXViewer(clientRectangle.Width, clientRectangle.Height);
                    UpdateDXCamera(bTransition: false);
                }
                lastSize = Size;
                minimized = false;
            }
            else
            {
                minimized = true;
            }
        }

        /// <summary>
        /// During a batch only the flag is set, and OnFinalEndUpdate raises the event later.
        /// </summary>
        protected virtual void OnScaleFactorChanged()
        {
            if (updating > 0)
            {
                scaleChanged = true;
                return;
            }
            scaleChanged = false;
            EventHandler handler = ScaleFactorChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected virtual void OnGridChanged()
        {
            if (updating > 0)
            {
                gridChanged = true;
                return;
            }
            gridChanged = false;
            // A grid change resets the DX view and repaints before listeners are told.
            UpdateDXCamera(bTransition: true, bResetView: true);
            Refresh();
            EventHandler handler = GridChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Empty here; called after scrolls, grid changes and resizes. bResetView is set on grid
        /// changes.
        /// </summary>
        public virtual void UpdateDXCamera(bool bTransition, bool bResetView = false)
        {
        }

        /// <summary>
        /// Empty here; called from OnSizeChanged with the new client size.
        /// </summary>
        public virtual void ResizeDXViewer(int width, int height)
        {
        }

        void ICustomRefresher.Invalidate()
        {
            Invalidate();
        }

        /// <summary>
        /// A cached tile bitmap plus the indexes of items it failed to draw; missingContent is null
        /// when every item was drawn.
        /// </summary>
        public class TileEntry : IDisposable
        {
            public Bitmap bitmap;

            public int[] missingContent;

            public TileEntry(Bitmap b, int[] indexes)
            {
                bitmap = b;
                missingContent = indexes;
            }

            /// <summary>
            /// Disposes only the bitmap.
            /// </summary>
            public void Dispose()
            {
                if (bitmap != null)
                {
                    bitmap.Dispose();
                }
            }
        }
    }
}
