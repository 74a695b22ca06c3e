using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Utility
{
    public abstract class AGallery<T, K> : Control, IBatchUpdater, ICustomRefresher
    {
        protected static LogMessenger Msg = new LogMessenger("Gallery");

        internal static bool Smoothing = true;
        internal static InterpolationMode Interpolation = InterpolationMode.NearestNeighbor;

        public event EventHandler ScaleFactorChanged;

        public event EventHandler GridChanged;

        public event EventHandler Refreshed;

        private bool _isScrollEnabled;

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

        protected bool disposed;

        protected Size sqsz;
        protected Size cell;
        protected Size sz;
        protected Size grid;

        protected List<T> items;
        protected Dictionary<T, int> index;

        protected List<PointF> locations;

        protected float scale;
        protected Control corner;
        protected HScrollBar hs;
        protected VScrollBar vs;
        protected bool scrollChanged;
        protected int suspendScroll;
        protected bool scaleChanged;
        protected bool gridChanged;
        protected int updating;
        protected Size lastSize;
        protected bool minimized;

        protected Bitmap bg;

        protected Bitmap bgImage;
        protected Rectangle bgImageRect;
        protected bool tileBg;
        protected Color backColor1;
        protected Color backColor2;
        protected LinearGradientMode gradient;
        protected SolidBrush bgBrush;

        protected bool marginWhenOne;
        protected Size minMargin;
        protected Size EffectiveMargin;
        protected Bitmap backbuffer;

        public bool invariantPadding;
        protected float padding;
        protected Size EffectivePadding;

        protected bool reflowMode;
        protected Size customGrid;

        protected const float MAXTILEDIM = 500f;

        protected Cache<K, TileEntry> tiles;

        protected Size tsz;
        protected Size tgrid;

        protected bool tileCacheEnabled = false;

        protected bool dumpCacheAtNextTiling = false;

        public bool CacheWriteSuspended = false;

        public bool ZoomToExactOnly = false;

        public bool SuppressScrollOnZoom = false;

        protected bool isDXViewer = false;

        private bool lockDownDXCamera = false;

        protected const float MIN_SCALE = 700f;

        protected int scrolltoIndex;

        protected abstract SizeF GetSize(int item);

        protected abstract K GetCacheKey(int tile);

        protected abstract bool CheckNonCacheablesVisible(int i);

        protected abstract bool DrawCacheable(int index, Graphics g, RectangleF wclip, float targetScale);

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
                if (!hs.Visible)
                {
                    return 0;
                }
                return hs.Value;
            }
            set
            {
                if (hs.Visible && hs.Maximum > 0)
                {
                    value = MathUtil.Clamp(value, 0, hs.Maximum + 1 - hs.LargeChange);
                    if (hs.Value != value)
                    {
                        hs.Value = value;
                        InvalidateScroll();
                        UpdateDXCamera(bTransition: true);
                    }
                }
            }
        }

        public int ScrollY
        {
            get
            {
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

        public Point ScrollLoc => new Point(ScrollX, ScrollY);

        public Rectangle ClipArea
        {
            get
            {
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
                tileBg = value;
                ResetBackground(invalidate: true);
            }
        }

        public Size ItemSize => sqsz;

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
            tsz = new Size(-1, -1);
            tgrid = new Size(-1, -1);
            scrolltoIndex = -1;
            tiles.MaxTotalCost = 100000;
            tiles.TargetTotalCost = 60000;
            tiles.DefaultCostPolicy = Cache<K, TileEntry>.DefaultCosts.Fixed; tiles.DefaultCost = 1;
            tiles.DisposeRemoved = true;
            hs.Scroll += delegate(object sender, ScrollEventArgs e)
            {
                ScrollX = e.NewValue;
            };
            vs.Scroll += delegate(object sender, ScrollEventArgs e)
            {
                ScrollY = e.NewValue;
            };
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
            if (disposed)
            {
                return;
            }
            try
            {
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
                base.Dispose(disposing);
                disposed = true;
            }
        }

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
            if (updating == 0)
            {
                Relayout();
            }
        }

        public int IndexOf(T item)
        {
            if (item != null && index.ContainsKey(item))
            {
                return index[item];
            }
            return -1;
        }

        public int[] IndexesOf(IList<T> items)
        {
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

        protected void Relayout(bool refresh, float targetScale)
        {
            if (Parent != null)
            {
                Size a = sz;
                BeginUpdate();
                try
                {
                    LayoutGrid(targetScale);
                    LayoutScrollControls();
                    if (tileCacheEnabled && sz != a)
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

        protected Size ViewPadding => new Size((int)Math.Round((float)(double)Width * padding, 0), (int)Math.Round((float)(double)Height * padding, 0));

        public void FitGrid(Size shape, bool useWidth = true)
        {
            if (ItemCount == 0)
            {
                return;
            }
            int num = shape.Width;
            int height = shape.Height;
            Size size = FitGrid(grid.Width);
            if (useWidth)
            {
                shape = FitGrid(num);
            }
            else if (height != size.Height)
            {
                num = size.Width;
                if (height > size.Height)
                {
                    do
                    {
                        shape = FitGrid(num = num - 1);
                        if (shape.Height >= height)
                        {
                            break;
                        }
                    }
                    while (shape.Width > 1);
                }
                else
                {
                    do
                    {
                        shape = FitGrid(num = num + 1);
                    }
                    while (shape.Height > height && shape.Height > 1);
                }
            }
            if (shape != size || grid != size)
            {
                customGrid = shape;
                RefreshPixels(layout: true);
            }
            else
            {
                OnGridChanged();
            }
        }

        private Size FitGrid(int w)
        {
            w = MathUtil.Clamp(w, 1, Math.Max(ItemCount, 1));
            return new Size(w, Math.Max(MathUtil.DivUp(ItemCount, w), 1));
        }

        protected virtual void LayoutGrid(float targetScale)
        {
            locations.Clear();
            sqsz = Size.Empty;
            List<Size> list = new List<Size>();
            for (int i = 0; i < items.Count; i++)
            {
                list.Add(DrawUtil.Scale(GetSize(i), targetScale, Rounding.Expand));
                sqsz.Width = Math.Max(sqsz.Width, list[i].Width);
                sqsz.Height = Math.Max(sqsz.Height, list[i].Height);
            }
            int num = (int)padding;
            if (!invariantPadding)
            {
                num = Math.Max(1, (int)Math.Round(padding * (float)(sqsz.Width + sqsz.Height) / 2f));
            }
            EffectivePadding = new Size(num, num);
            cell = new Size(sqsz.Width + 2 * EffectivePadding.Width, sqsz.Height + 2 * EffectivePadding.Height);
            Size size = FitGrid(grid.Width);
            Size size2 = marginWhenOne || items.Count > 1 ? minMargin : Size.Empty;
            Size a = Size;
            Size size3;
            if (reflowMode)
            {
                if (cell.Height > a.Height - 2 * size2.Height || cell.Width * cell.Height * items.Count > (a.Width - 2 * size2.Width) * (a.Height - 2 * size2.Height))
                {
                    a.Width -= vs.Width;
                }
                num = Math.Max(1, Math.Min(items.Count, a.Width / cell.Width));
                size = FitGrid(num);
                size3 = new Size(cell.Width * size.Width, cell.Height * size.Height);
            }
            else
            {
                if (items.Count > 0)
                {
                    if (!customGrid.IsEmpty && items.Count > 1)
                    {
                        size = FitGrid(customGrid.Width);
                    }
                    else
                    {
                        num = (int)Math.Ceiling(Math.Sqrt(items.Count));
                        if (items.Count == num + 1)
                        {
                            num++;
                        }
                        size = FitGrid(num);
                    }
                }
                size3 = new Size(cell.Width * size.Width, cell.Height * size.Height);
                if (size3.Height > a.Height - 2 * size2.Height)
                {
                    a.Width -= vs.Width;
                }
            }
            if (size3.Width > a.Width - 2 * size2.Width)
            {
                a.Height -= hs.Height;
                if (a.Width == Width && size3.Height > a.Height - 2 * size2.Height)
                {
                    a.Width -= vs.Width;
                }
            }
            Size margin = (EffectiveMargin = new Size(Math.Max(size2.Width, (a.Width - size3.Width) / 2), Math.Max(size2.Height, (a.Height - size3.Height) / 2)));
            sz = size3 + new Size(2 * margin.Width, 2 * margin.Height);
            Point point = new Point(margin.Width, margin.Height);
            int num2 = 0;
            int j;
            for (j = 0; j < size.Height; j++)
            {
                int k;
                for (k = 0; k < size.Width && num2 < items.Count; k++)
                {
                    Point point2 = new Point((int)Math.Round((float)(cell.Width - list[num2].Width) / 2f), (int)Math.Round((float)(cell.Height - list[num2].Height) / 2f));
                    locations.Add(DrawUtil.ScaleBack(new PointF(point.X + point2.X, point.Y + point2.Y), scale));
                    point.X += cell.Width;
                    num2++;
                }
                point.X = margin.Width;
                point.Y += cell.Height;
            }
            GridSize = size;
        }

        protected virtual void LayoutScrollControls()
        {
            int scrollX = ScrollX;
            int scrollY = ScrollY;
            hs.Visible = false;
            vs.Visible = false;
            corner.Visible = false;
            if (ClientRectangle.Width >= 17 && ClientRectangle.Height >= 17)
            {
                hs.SetBounds(0, ClientRectangle.Height - hs.Height, ClientRectangle.Width - vs.Width, hs.Height);
                vs.SetBounds(ClientRectangle.Right - vs.Width, 0, vs.Width, ClientRectangle.Height - hs.Height);
                corner.Size = new Size(vs.Width, hs.Height);
                corner.Location = new Point(vs.Left, hs.Top);
                Size size = EffectiveMargin;
                Size size2 = new Size(sz.Width - (EffectivePadding.Width + size.Width), sz.Height - (EffectivePadding.Height + size.Height));
                if (base.Width < size2.Width)
                {
                    hs.Visible = true;
                    if (base.Height - hs.Height < size2.Height)
                    {
                        vs.Visible = true;
                        corner.Visible = true;
                    }
                    else
                    {
                        hs.Width += corner.Width;
                    }
                }
                else if (base.Height < size2.Height)
                {
                    vs.Visible = true;
                    if (base.Width - vs.Width < size2.Width)
                    {
                        hs.Visible = true;
                        corner.Visible = true;
                    }
                    else
                    {
                        vs.Height += corner.Height;
                    }
                }
                hs.SmallChange = (vs.SmallChange = ((!(scale >= 2f)) ? 1 : Math.Min((int)Math.Round(scale), 20)));
                hs.LargeChange = hs.Width;
                vs.LargeChange = vs.Height;
                hs.Maximum = Math.Max(sz.Width - 1, hs.LargeChange);
                vs.Maximum = Math.Max(sz.Height - 1, vs.LargeChange);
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
            suspendScroll++;
            lockDownDXCamera = true;
        }

        protected void EndScroll()
        {
            EndScroll(update: true);
        }

        protected void EndScroll(bool update)
        {
            if (suspendScroll != 0 && --suspendScroll == 0)
            {
                lockDownDXCamera = false;
                UpdateDXCamera(bTransition: true);
                if (update)
                {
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
            scrollChanged = true;
            if (suspendScroll == 0)
            {
                Invalidate();
            }
        }

        public void ScrollTo(T item)
        {
            ScrollTo(index[item]);
        }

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

        public void ScrollToCenter(int index, PointF itemOffset)
        {
            if (index >= 0 && index < items.Count)
            {
                ScrollTo(DrawUtil.Add(locations[index], itemOffset.X, itemOffset.Y), new Point(-DisplayRectangle.Width / 2, -DisplayRectangle.Height / 2));
            }
        }

        protected void ScrollTo(PointF worldPos, Point offset)
        {
            Point point = DrawUtil.Round(DrawUtil.Scale(worldPos, scale));
            ScrollTo(point.X + offset.X, point.Y + offset.Y);
        }

        public void ScrollTo(int x, int y)
        {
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
            ZoomTo(scale, hs.Width / 2, vs.Height / 2);
        }

        public void ZoomTo(float value, int x, int y)
        {
            value = MathUtil.Clamp(value, 0.01f, 20f);
            if (!ZoomToExactOnly)
            {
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

        private void ZoomToInternal(float value, int x, int y)
        {
            value = MathUtil.Clamp(value, 0.01f, 20f);
            if (value == scale)
            {
                return;
            }
            Size size = EffectiveMargin;
            Point point = new Point(Math.Min(x + ScrollX - size.Width, sz.Width - 2 * size.Width - EffectivePadding.Width - 1), Math.Min(y + ScrollY - size.Height, sz.Height - 2 * size.Height - EffectivePadding.Height - 1));
            int num = Math.Max(0, point.Y / cell.Height) * grid.Width + Math.Max(0, point.X / cell.Width);
            if (num >= items.Count)
            {
                if (grid.Width == 0)
                {
                    return;
                }
                int num2 = point.X - items.Count % grid.Width * cell.Width;
                int num3 = point.Y - grid.Height * cell.Height;
                if (num3 <= num2)
                {
                    num = (point.Y - num3 - 1) / cell.Height * grid.Width + point.X / cell.Width;
                }
                if (num >= items.Count)
                {
                    num = items.Count - 1;
                }
            }
            if (num < 0)
            {
                return;
            }
            PointF add = DrawUtil.Add(DrawUtil.ScaleBack(DrawUtil.Add(point, size.Width, size.Height), scale), 0f - locations[num].X, 0f - locations[num].Y);
            SizeF sizeF = new SizeF(-x, -y);
            scale = value;
            BeginScroll();
            Relayout(refresh: false, scale);
            sizeF = DrawUtil.ScaleBack(sizeF, scale);
            add = DrawUtil.Add(add, sizeF);
            ScrollTo(locations[num], DrawUtil.Round(DrawUtil.Scale(add, scale)));
            EndScroll();
            OnScaleFactorChanged();
        }

        public void ZoomTo(Rectangle rect)
        {
            if (rect.Width != 0 && rect.Height != 0 && cell.Height != 0 && cell.Width != 0)
            {
                float num = Math.Min(scale * (float)Width / (float)rect.Width, scale * (float)Height / (float)rect.Height);
                num = Math.Min(num, 700f);
                if (num != 0f)
                {
                    Size effectivePadding = EffectivePadding;
                    EffectivePadding = new Size(0, 0);
                    ZoomTo(num, rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
                    EffectivePadding = effectivePadding;
                }
            }
        }

        public void ZoomTo(T item, bool exactFit)
        {
            ZoomTo(index[item], exactFit);
        }

        public void ZoomTo(int index, bool exactFit)
        {
            if (index >= 0 && index < items.Count && Width != 0 && Height != 0)
            {
                Size fitPadding = GetFitPadding(index, !exactFit);
                Size size = new Size(Width - fitPadding.Width, Height - fitPadding.Height);
                SizeF size2 = GetSize(index);
                if (size2.IsEmpty)
                {
                    scale = 1f;
                }
                else if (exactFit)
                {
                    scale = Math.Min((float)size.Width / size2.Width, (float)size.Height / size2.Height);
                }
                else
                {
                    scale = Math.Max((float)size.Width / size2.Width, (float)size.Height / size2.Height);
                }
                scrolltoIndex = index;
                if (!SuppressScrollOnZoom)
                {
                    UpdateScroll();
                }
                OnScaleFactorChanged();
            }
        }

        internal Size GetFitPadding(int index, bool includeScroll)
        {
            Size size = marginWhenOne || items.Count > 1 ? minMargin : Size.Empty;
            int num = size.Width + ViewPadding.Width * 2;
            Size size2;
            int num2 = (size2 = ViewPadding).Height * 2;
            if (items.Count > 1)
            {
                num += vs.Width;
                num += ViewPadding.Width;
                num2 += ViewPadding.Height;
                if (includeScroll)
                {
                    num2 += hs.Height;
                }
            }
            else if (includeScroll)
            {
                num += vs.Width;
                num2 += hs.Height;
            }
            if (index == 0)
            {
                num2 += size.Height;
            }
            if (index == items.Count - 1)
            {
                num2 += size.Height;
            }
            return new Size(num, num2);
        }

        public void ZoomToAll(bool exactFit = true)
        {
            if (items.Count <= 1)
            {
                ZoomTo(0, exactFit: true);
                return;
            }
            Size size = Size.Empty;
            SizeF size2 = GetSize(0);
            for (int i = 1; i < items.Count; i++)
            {
                size += GetFitPadding(i, !exactFit);
                SizeF size3 = GetSize(i);
                size2.Width = Math.Max(size2.Width, size3.Width);
                size2.Height = Math.Max(size2.Height, size3.Height);
            }
            scale = -1f;
            int width = GridSize.Width;
            int height = GridSize.Height;
            int num = 2 * (minMargin.Width + (int)Math.Round((float)(double)Width * (double)(invariantPadding ? EffectivePadding.Width : padding) * (float)width));
            int num2 = 2 * (minMargin.Height + (int)Math.Round((float)(double)Height * (double)(invariantPadding ? EffectivePadding.Height : padding) * (float)height));
            float num3 = (float)(Width - num) / (size2.Width * (float)width);
            float num4 = (float)(Height - num2) / (size2.Height * (float)height);
            scale = (exactFit ? Math.Min(num3, num4) : Math.Max(num3, num4));
            Relayout();
            OnScaleFactorChanged();
        }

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
                tiles.DefaultCost = tsz.Width * tsz.Height * 4 / 1000;
            }
        }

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
                        ((IDisposable)linearGradientBrush).Dispose();
                    }
                }
                else if (tileBg)
                {
                    using (Graphics graphics2 = Graphics.FromImage(bg))
                    {
                        TextureBrush textureBrush = new TextureBrush(bgImage);
                        Pen pen = new Pen(Color.Black);
                        graphics2.FillRectangle(textureBrush, rectangle);
                        graphics2.DrawRectangle(pen, rectangle);
                        ((IDisposable)pen).Dispose();
                        ((IDisposable)textureBrush).Dispose();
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
                            LinearGradientBrush graphics3 = new LinearGradientBrush(rectangle, backColor1, backColor2, gradient);
                            graphics.FillRectangle(graphics3, rectangle);
                            ((IDisposable)graphics3).Dispose();
                        }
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
            tileEntry = InitTile(bnds, ref noContent);
            if (!CacheWriteSuspended)
            {
                tiles[tile] = tileEntry;
            }
            return tileEntry.bitmap;
        }

        protected TileEntry InitTile(Rectangle bnds, ref List<int> noContent)
        {
            Bitmap bitmap = new Bitmap(bnds.Width, bnds.Height, PixelFormat.Format32bppPArgb);
            List<int> list = null;
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.PixelOffsetMode = PixelOffsetMode.Half;
                graphics.InterpolationMode = Interpolation;
                graphics.SmoothingMode = (Smoothing ? SmoothingMode.AntiAlias : SmoothingMode.None);
                Size margin = EffectiveMargin;
                int val = MathUtil.Clamp((bnds.X - margin.Width) / cell.Width, 0, grid.Width - 1);
                int val2 = MathUtil.Clamp((bnds.Right - margin.Width - 1) / cell.Width, 0, grid.Width - 1);
                int val3 = MathUtil.Clamp((bnds.Y - margin.Height) / cell.Height, 0, grid.Height - 1);
                int num = MathUtil.Clamp((bnds.Bottom - margin.Height - 1) / cell.Height, 0, grid.Height - 1);
                if (val != val2 || val3 != num || !GetImgBounds(val3 * grid.Width + val).Contains(bnds))
                {
                    graphics.FillRectangle(Brushes.Transparent, 0, 0, bnds.Width, bnds.Height);
                }
                graphics.TranslateTransform(-bnds.X, -bnds.Y, MatrixOrder.Append);
                RectangleF wclip = DrawUtil.ScaleBack(bnds, scale);
                for (int i = val3; i <= num; i++)
                {
                    int num2 = i * grid.Width + val;
                    for (int j = val; j <= val2; j++)
                    {
                        if (num2 >= items.Count)
                        {
                            break;
                        }
                        if (!DrawCacheable(num2, graphics, wclip, scale))
                        {
                            if (noContent == null)
                            {
                                noContent = new List<int>();
                            }
                            if (noContent.IndexOf(num2) == -1)
                            {
                                noContent.Add(num2);
                            }
                            if (list == null)
                            {
                                list = new List<int>();
                            }
                            list.Add(num2);
                        }
                        num2++;
                    }
                }
            }
            return new TileEntry(bitmap, (list == null) ? null : list.ToArray());
        }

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

        protected void DrawBackground(Graphics g, int x, int y, int width, int height)
        {
            DrawBackground(g, x, y, width, height, x, y);
        }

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

        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Draw(e.Graphics, e.ClipRectangle);
        }

        public bool Draw(Graphics cxg, Rectangle cxclip)
        {
            return Draw(cxg, cxclip, scale, tsz, ScrollLoc, isPreview: false);
        }

        protected bool Draw(Graphics cxg, Rectangle cxclip, float targetScale, Size size, Point start, bool isPreview)
        {
            if (updating > 0 || cxclip.Width == 0 || cxclip.Height == 0)
            {
                return false;
            }
            Rectangle rectangle = DrawUtil.Add(cxclip, start.X, start.Y);
            RectangleF wclip = DrawUtil.ScaleBack(rectangle, targetScale);
            if (items.Count == 0 || rectangle.X >= (isPreview ? (size.Width + start.X) : sz.Width) || rectangle.Y >= (isPreview ? (size.Height + start.Y) : sz.Height))
            {
                DrawBackground(cxg, cxclip.X, cxclip.Y, cxclip.Width, cxclip.Height);
                return true;
            }
            cxg.PixelOffsetMode = PixelOffsetMode.Half;
            cxg.InterpolationMode = Interpolation;
            cxg.SmoothingMode = (Smoothing ? SmoothingMode.AntiAlias : SmoothingMode.None);
            int num = 0;
            int num2 = 0;
            if (!isPreview)
            {
                num = Math.Min(rectangle.Right, sz.Width) - 1;
                num2 = Math.Min(rectangle.Bottom, sz.Height) - 1;
            }
            else
            {
                num = Math.Min(rectangle.Right, (int)((float)sz.Width * (targetScale / scale))) - 1;
                num2 = Math.Min(rectangle.Bottom, (int)((float)sz.Height * (targetScale / scale))) - 1;
            }
            Size margin = EffectiveMargin;
            int num3 = MathUtil.Clamp((rectangle.X - margin.Width) / cell.Width, 0, grid.Width - 1);
            int num4 = MathUtil.Clamp((num - margin.Width) / cell.Width, 0, grid.Width - 1);
            int num5 = MathUtil.Clamp((rectangle.Y - margin.Height) / cell.Height, 0, grid.Height - 1);
            int num6 = MathUtil.Clamp((num2 - margin.Height) / cell.Height, 0, grid.Height - 1);
            int num7 = num5 * grid.Width + num3;
            int num10;
            int num11;
            int num12;
            int num13;
            if (isPreview)
            {
                double num8 = (double)(tgrid.Width * tsz.Width) * (double)(targetScale / scale) / (double)(tgrid.Width * tsz.Width);
                double num9 = (double)(tgrid.Height * tsz.Height) * (double)(targetScale / scale) / (double)(tgrid.Height * tsz.Height);
                num11 = (int)((double)num / (double)tsz.Width * num8);
                num10 = ((num11 > num8) ? ((int)(num11 - num8)) : 0);
                if ((double)num11 <= num8)
                {
                    num11 = (int)(num8 + 1.0);
                }
                num13 = (int)((double)num2 / (double)tsz.Height * num9);
                num12 = ((num13 > num9) ? ((int)(num13 - num9)) : 0);
                if ((double)num13 <= num9)
                {
                    num13 = (int)(num9 + 1.0);
                }
            }
            else
            {
                num10 = rectangle.X / tsz.Width;
                num11 = num / tsz.Width;
                num12 = rectangle.Y / tsz.Height;
                num13 = num2 / tsz.Height;
            }
            bool flag = num3 == num4 && num5 == num6 && GetImgBounds(num7).Contains(rectangle) && !isPreview;
            bool flag2 = !tileCacheEnabled || (num10 == num11 && num12 == num13);
            Rectangle bnds;
            Rectangle subclip;
            List<int> noContent = null;
            if (flag && flag2 && !CheckNonCacheablesVisible(num7))
            {
                if (tileCacheEnabled)
                {
                    Bitmap tile = GetTile(num12, num10, rectangle, out bnds, out subclip, ref noContent);
                    DrawUtil.Blit(cxg, cxclip, tile, subclip.X - bnds.X, subclip.Y - bnds.Y);
                    if (noContent != null)
                    {
                        cxg.TranslateTransform(-ScrollX, -ScrollY);
                        DrawCacheable(num7, cxg, wclip, targetScale);
                    }
                }
                else
                {
                    cxg.TranslateTransform(-ScrollX, -ScrollY);
                    DrawCacheable(num7, cxg, wclip, targetScale);
                }
            }
            else
            {
                Graphics graphics = Graphics.FromImage(GetBackBuffer(rectangle.Width, rectangle.Height));
                try
                {
                    graphics.PixelOffsetMode = PixelOffsetMode.Half;
                    graphics.InterpolationMode = Interpolation;
                    graphics.SmoothingMode = (Smoothing ? SmoothingMode.AntiAlias : SmoothingMode.None);
                    graphics.TranslateTransform(-rectangle.X, -rectangle.Y, MatrixOrder.Append);
                    if (!flag)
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
                            DrawBackground(graphics, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, cxclip.X, cxclip.Y);
                        }
                    }
                    if (!isPreview)
                    {
                        OnBeforeDraw(num3, num4, num5, num6, graphics, rectangle, flag);
                    }
                    if (tileCacheEnabled)
                    {
                        for (int i = num12; i <= num13; i++)
                        {
                            for (int j = num10; j <= num11; j++)
                            {
                                Bitmap tile2 = GetTile(i, j, rectangle, out bnds, out subclip, ref noContent);
                                DrawUtil.Blit(graphics, subclip, tile2, subclip.X - bnds.X, subclip.Y - bnds.Y);
                            }
                        }
                        if (noContent != null)
                        {
                            for (int k = 0; k < noContent.Count; k++)
                            {
                                DrawCacheable(noContent[k], graphics, wclip, targetScale);
                            }
                        }
                    }
                    if (tileCacheEnabled)
                    {
                        for (int i = num5; i <= num6; i++)
                        {
                            for (int j = num3; j <= num4; j++)
                            {
                                num7 = i * grid.Width + j;
                                if (num7 < items.Count)
                                {
                                    DrawNonCacheable(num7, graphics, wclip, targetScale);
                                    continue;
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        for (int i = num5; i <= num6; i++)
                        {
                            for (int j = num3; j <= num4; j++)
                            {
                                num7 = i * grid.Width + j;
                                if (num7 < items.Count)
                                {
                                    DrawCacheable(num7, graphics, wclip, targetScale);
                                    DrawNonCacheable(num7, graphics, wclip, targetScale);
                                    continue;
                                }
                                break;
                            }
                        }
                    }
                    OnPostDraw(num3, num4, num5, num6, graphics, rectangle, flag);
                    DrawUtil.Blit(cxg, cxclip, backbuffer);
                }
                finally
                {
                    if (graphics != null)
                    {
                        ((IDisposable)graphics).Dispose();
                    }
                }
            }
            return true;
        }

        protected virtual void OnBeforeDraw(int vx0, int vx1, int vy0, int vy1, Graphics g, Rectangle clip, bool insideImg)
        {
        }

        protected virtual void OnPostDraw(int vx0, int vx1, int vy0, int vy1, Graphics g, Rectangle clip, bool insideImg)
        {
        }

        public void BeginUpdate()
        {
            updating++;
        }

        public bool EndUpdate()
        {
            return EndUpdate(refresh: true);
        }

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
                OnFinalEndUpdate(refresh);
                return true;
            }
            return false;
        }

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

        public new void Update()
        {
            if (updating == 0)
            {
                base.Update();
            }
        }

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

        public int GetCenteredView(bool includePadding = true, bool nearest = true)
        {
            Rectangle clipArea = ClipArea;
            return GetView(clipArea.Width / 2, clipArea.Height / 2, includePadding, nearest);
        }

        public int GetView(int x, int y, bool includePadding, bool nearest)
        {
            return GetView(ref x, ref y, includePadding, nearest);
        }

        public int GetView(ref int x, ref int y, bool includePadding, bool nearest)
        {
            if (items.Count == 0)
            {
                return -1;
            }
            Size size = EffectiveMargin;
            x = x + (ScrollX - size.Width);
            y = y + (ScrollY - size.Height);
            int num = MathUtil.Clamp(x, 0, sz.Width - size.Width * 2 - 1);
            int num2 = MathUtil.Clamp(y, 0, sz.Height - size.Height * 2 - 1);
            if (!nearest && (x != num || y != num2))
            {
                return -1;
            }
            x = num;
            y = num2;
            int num3 = y / cell.Height * grid.Width + x / cell.Width;
            num = x % cell.Width;
            num2 = y % cell.Height;
            if (num3 >= items.Count)
            {
                if (!nearest)
                {
                    return -1;
                }
                if (num <= num2)
                {
                    x = x - num - 1;
                    num = cell.Width - 1;
                }
                else
                {
                    y = y - num2 - 1;
                    num2 = cell.Height - 1;
                }
                num3 = y / cell.Height * grid.Width + x / cell.Width;
            }
            if (includePadding)
            {
                return num3;
            }
            x = EffectivePadding.Width;
            y = EffectivePadding.Height;
            x = MathUtil.Clamp(num, x, Math.Max(cell.Width - x - 1, x));
            y = MathUtil.Clamp(num2, y, Math.Max(cell.Height - y - 1, y));
            if (!nearest && (x != num || y != num2))
            {
                return -1;
            }
            return num3;
        }

        public Rectangle GetBounds(bool margins)
        {
            if (margins)
            {
                return new Rectangle(Point.Empty, sz);
            }
            Size size = EffectiveMargin;
            return new Rectangle(size.Width, size.Height, sz.Width - 2 * size.Width, sz.Height - 2 * size.Height);
        }

        public Rectangle GetCellBounds(int view)
        {
            if (grid.IsEmpty)
            {
                return Rectangle.Empty;
            }
            Size size = EffectiveMargin;
            return new Rectangle(view % grid.Width * cell.Width + size.Width, view / grid.Width * cell.Height + size.Height, cell.Width, cell.Height);
        }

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

        public Rectangle GetImgBounds(int i, float targetScale)
        {
            if (i < 0 || i >= items.Count)
            {
                return Rectangle.Empty;
            }
            Rectangle cellBounds = GetCellBounds(i);
            float num = (locations[i].X * targetScale - (float)cellBounds.X);
            float num2 = (locations[i].Y * targetScale - (float)cellBounds.Y);
            return DrawUtil.RoundOut(RectangleF.Inflate(cellBounds, 0f - num, 0f - num2));
        }

        public bool IsVisible(int i)
        {
            return GetImgBounds(i).IntersectsWith(ClipArea);
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            if (!Disposing && Visible)
            {
                LayoutScrollControls();
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            if (!Visible)
            {
                return;
            }
            if (!(Size == Size.Empty) && (MainForm.Instance == null || MainForm.Instance.WindowState != FormWindowState.Minimized))
            {
                if (!minimized || Size != lastSize)
                {
                    ResetBackground(invalidate: false);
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
            UpdateDXCamera(bTransition: true, bResetView: true);
            Refresh();
            EventHandler handler = GridChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public virtual void UpdateDXCamera(bool bTransition, bool bResetView = false)
        {
        }

        public virtual void ResizeDXViewer(int width, int height)
        {
        }

        void ICustomRefresher.Invalidate()
        {
            Invalidate();
        }

        public class TileEntry : IDisposable
        {
            public Bitmap bitmap;

            public int[] missingContent;

            public TileEntry(Bitmap b, int[] indexes)
            {
                bitmap = b;
                missingContent = indexes;
            }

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
