/*
 * Draws a list of fields of view as tiles of a scrolling, zoomable gallery built on AGallery,
 * whose items, offsets, scale and scrolling it uses. Each tile is drawn in layers: images and
 * masks go through the cacheable pass, keyed by tile, z, t, channel and scale, while thresholding,
 * objects, tracks, the active overlay and the tools are drawn uncached on top. Z, T, channel and
 * active field are kept in step with an optional frame cursor, Guide: the setters push values to
 * it and Sync pulls them from it. Selection, active field, moused field, tool and minimap changes
 * raise events. ReInit rebuilds the controllers whenever the display model's fields change and
 * copies the selection from the linked view model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DravoNia.Imaging;
using DravoNia.Utility;
using Image = DravoNia.Imaging.Image;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.Examination.Thresholding;
using ValbeVio.MainGUI.Interfaces;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.ViewModels;

namespace ValbeVio.MainGUI.Views.Imaging
{
    /// <summary>
    /// Gallery of fields of view: lays the fields of a list out in a grid and draws each one
    /// through its controllers (images, masks, objects, tracks) and the gallery tools. The view
    /// state (active field, z/t cursor, masks, substitution) is kept in the display model.
    /// Written from its callers.
    /// </summary>
    public class FieldGallery : AGallery<Field, ImageKey>, IFrameSynced, IScaleableControl, IThreshold, IMiniMapContext
    {
        protected readonly IToolBarAndMenuManager tbamm;
        protected readonly IGlobalInfo globalInfo;
        protected readonly DisplayModel model;

        protected ImageController imageController;
        protected MaskController maskController;
        protected FieldObjectsController objectsController;
        protected FieldTracksController tracksController;

        /// <summary>
        /// Tools in the order they were added; drawing and the visibility checks walk them in this
        /// order, and Dispose disposes every one.
        /// </summary>
        protected readonly List<IGalleryTool> tools = new List<IGalleryTool>();
        protected IGalleryTool activeTool;
        protected IDrawing activeOverlay;

        /// <summary>
        /// Selected gallery positions. The getters filter out any position outside the items, and
        /// SelectFovs adds only valid ones.
        /// </summary>
        protected readonly HashSet<int> selected = new HashSet<int>();
        /// <summary>
        /// -1 means no field is active.
        /// </summary>
        protected int activeFovIndex = -1;
        /// <summary>
        /// -1 while the mouse is over no field.
        /// </summary>
        protected int mousedView = -1;
        /// <summary>
        /// -1 shows the composite of all channels; a value of 0 or more is a channel index of the
        /// fields.
        /// </summary>
        protected int channel = -1;

        /// <summary>
        /// The z/t plane drawn in every tile; reads from the guide are clamped to 0 or more.
        /// </summary>
        protected int z, t;
        private IFrameCursor guide;
        private readonly ThresholdLayer threshold;

        private bool minimapOn;
        private readonly GalleryMinimap minimap;
        private ChannelMaskPair topMask;

        public event EventHandler<IndexChangedEventArgs> ActiveFovChanged;
        public event EventHandler<IndexSelectionEventArgs> SelectedFovsChanged;
        public event EventHandler MinimapStateChanged;
        public event EventHandler<IndexChangedEventArgs> MousedFovChanged;
        public event EventHandler ViewStateChanged;
        public event EventHandler<MouseEventArgs> HandleMousePreview;

        /// <summary>
        /// MinimapEnabled gates both switching the minimap on and showing it.
        /// </summary>
        public bool MinimapEnabled = true;
        public bool MetaOverlayOn = false;
        public bool ScaleOverlayOn = false;
        public bool PaintEnabled = true;
        public VolumeRender.DXRender DXRender;
        public bool IsHandlingWheelEvent { get; protected set; }
        /// <summary>
        /// When true, adding fields to the selection scrolls to the lowest added position.
        /// </summary>
        public bool ScrollToSelected = true;
        public bool MaskDrawEnabled = true;

        public FieldViewerViewModel ViewModel { get; set; }

        public FieldGallery(IToolBarAndMenuManager tbamm, IGlobalInfo globalInfo, DisplayModel model)
        {
            this.tbamm = tbamm;
            this.globalInfo = globalInfo;
            this.model = model;
            imageController = new ImageController(this);
            maskController = new MaskController(model, this);
            objectsController = new FieldObjectsController(this);
            tracksController = new FieldTracksController(model.TrackModel, this);
            threshold = new ThresholdLayer(this);
            minimap = new GalleryMinimap(this);
            // A change of threshold parameters drops the cached threshold renders before
            // repainting, so old thresholds are not reused.
            threshold.state.ThresholdParamsChanged += delegate { threshold.ClearCache(); Invalidate(); };
            // Any change of the display model's fields repopulates the gallery with the model's
            // current list.
            model.FieldsChanged += delegate { ReInit(model.Fields); };
        }

        protected override void Dispose(bool disposing)
        {
            // The tools are disposed only on an explicit Dispose, and only the first time, going
            // by the disposed flag.
            if (disposing && !disposed)
            {
                foreach (IGalleryTool tool in tools)
                    tool.Dispose();
                tools.Clear();
            }
            base.Dispose(disposing);
        }

        #region Model state

        public DisplayModel Model { get { return model; } }
        public IFrameCursor Guide
        {
            get { return guide; }
            set
            {
                // Adopts the guide's z and t, with negative values read as 0. It does not repaint,
                // and does not take the guide's field or channel; Sync does that.
                guide = value;
                if (guide != null)
                {
                    z = Math.Max(0, guide.Z);
                    t = Math.Max(0, guide.T);
                }
            }
        }

        public int Z
        {
            get { return z; }
            // The value is stored as given. It goes to the guide with this gallery as source, then
            // the view repaints; T works the same way.
            set { if (z != value) { z = value; if (guide != null) guide.Set(FrameDims.Z, value, this); Invalidate(); } }
        }

        public int T
        {
            get { return t; }
            set { if (t != value) { t = value; if (guide != null) guide.Set(FrameDims.T, value, this); Invalidate(); } }
        }

        /// <summary>Takes the z/t plane, channel and field from the guide.</summary>
        public void Sync(FrameDims dims, SeekContext context)
        {
            // Without a guide there is nothing to sync from.
            if (guide == null)
                return;
            z = Math.Max(0, guide.Z);
            t = Math.Max(0, guide.T);
            // The field is taken only when the Field flag is set and guide.M is a valid position.
            // toGuide is false so the value is not written back to the guide it came from.
            if ((dims & FrameDims.Field) == FrameDims.Field && guide.M >= 0 && guide.M < items.Count)
                SetActiveFov(guide.M, false);
            // A pixel change rebuilds the rendered images; any other change only repaints.
            if ((dims & FrameDims.Pixels) == FrameDims.Pixels)
                RefreshPixels();
            else
                Invalidate();
        }

        public ImageController ImageController { get { return imageController; } }
        public MaskController MaskController { get { return maskController; } }
        public FieldObjectsController ObjectsController { get { return objectsController; } }
        public FieldTracksController TracksController { get { return tracksController; } }

        public int ActiveFovIndex
        {
            get { return activeFovIndex; }
            set { SetActiveFov(value, true); }
        }

        private void SetActiveFov(int value, bool toGuide)
        {
            // Any out-of-range value collapses to -1. Example: 5 with three items gives -1, which
            // clears the active field.
            if (value < -1 || value >= items.Count)
                value = -1;
            if (value == activeFovIndex)
                return;
            int old = activeFovIndex;
            activeFovIndex = value;
            // The guide's M is the field position that the display model's ActiveFov reads.
            if (toGuide && guide != null && value >= 0)
                guide.Set(guide.Z, guide.T, guide.C, value, this);
            // The event carries the old and the new position, either of which may be -1.
            ActiveFovChanged?.Invoke(this, new IndexChangedEventArgs(old, value));
            Invalidate();
        }

        public Field ActiveFov
        {
            get { return activeFovIndex >= 0 && activeFovIndex < items.Count ? items[activeFovIndex] : null; }
            set { ActiveFovIndex = IndexOf(value); }
        }

        public Field MousedFov
        {
            get { return mousedView >= 0 && mousedView < items.Count ? items[mousedView] : null; }
        }

        /// <summary>The gallery position under the mouse, -1 when none.</summary>
        public int MousedView { get { return mousedView; } }

        /// <summary>The channel shown, -1 for the composite of all channels.</summary>
        public int ActiveChannel
        {
            get { return channel; }
            set { SetChannel(value); }
        }

        public void SetChannel(int c)
        {
            // Setting the shown channel again does nothing. Otherwise the guide keeps its z, t and
            // field and takes the new channel, and the pixels are rebuilt.
            if (c == channel)
                return;
            channel = c;
            if (guide != null)
                guide.Set(guide.Z, guide.T, c, guide.M, this);
            RefreshPixels();
        }

        /// <summary>Zooms to fit the union of the drawings' bounds (drawings without bounds are skipped; SVTracking's track editor zooms to tracks).</summary>
        public void ZoomTo(List<IDrawing> drawings)
        {
            RectangleF union = RectangleF.Empty;
            // Drawings that are not DrawingBase, or whose bounds are empty, are skipped; nothing
            // zooms when no bounds remain.
            foreach (DrawingBase d in drawings.OfType<DrawingBase>())
            {
                RectangleF b = d.GetBounds();
                if (!b.IsEmpty) union = union.IsEmpty ? b : RectangleF.Union(union, b);
            }
            if (!union.IsEmpty) ZoomTo(Rectangle.Round(union));
        }

        /// <summary>The channel and mask shown as the active mask (null when none); RalnoTec's mask edit tool edits it.</summary>
        public ChannelMaskPair ActiveChannelMask
        {
            get { return model.ActiveChannelMask; }
        }

        public void GetChanMask(out int chan, out int mask)
        {
            chan = channel;
            ChannelMaskPair pair = model.ActiveChannelMask;
            // mask is -1 when the display model has no active pair, while chan is the shown
            // channel, which may itself be -1.
            mask = pair == null ? -1 : pair.Mask;
        }

        public Field[] SelectedFovs
        {
            // Fields in ascending gallery order, whatever order they were selected in.
            get { return selected.Where(i => i >= 0 && i < items.Count).OrderBy(i => i).Select(i => items[i]).ToArray(); }
            // A null or empty value selects every field.
            set { SelectFovs(value == null || value.Length == 0 ? Enumerable.Range(0, items.Count) : value.Select(IndexOf), true); }
        }

        public int[] SelectedFovIndexes
        {
            get { return selected.Where(i => i >= 0 && i < items.Count).OrderBy(i => i).ToArray(); }
        }

        public void SelectFovs(IEnumerable<int> indexes, bool clear)
        {
            // With clear the new set starts empty, otherwise from the current selection, so clear
            // false can only add. Positions outside the items are skipped.
            HashSet<int> next = new HashSet<int>(clear ? Enumerable.Empty<int>() : selected);
            foreach (int i in indexes)
                if (i >= 0 && i < items.Count)
                    next.Add(i);
            // The differences are taken before selected is overwritten, so the event reports
            // exactly what changed.
            var added = new HashSet<int>(next.Except(selected));
            var removed = new HashSet<int>(selected.Except(next));
            selected.Clear();
            selected.UnionWith(next);
            // An unchanged selection raises no event and does not repaint.
            if (added.Count > 0 || removed.Count > 0)
            {
                // The active field follows the selection when it leaves it.
                if (selected.Count > 0 && !selected.Contains(activeFovIndex))
                    ActiveFovIndex = selected.Min();
                // Example: selection {1} with SelectFovs([4, 2], false) adds {2, 4}. The active
                // field 1 stays because it is still selected, and the view scrolls to 2.
                if (ScrollToSelected && added.Count > 0)
                    ScrollTo(added.Min());
                SelectedFovsChanged?.Invoke(this, new IndexSelectionEventArgs(added, removed));
                Invalidate();
            }
        }

        public void ClearSelected()
        {
            // Clearing the selection leaves the active field as it is, because the follow-up runs
            // only while something is selected.
            SelectFovs(new int[0], true);
        }

        public bool ShowFeatures
        {
            get { return model.ShowFeatures; }
            set { model.ShowFeatures = value; }
        }

        public KeyValuePair<string, ChannelMaskPair> ImageSubstitution
        {
            get { return model.ImageSubstitution; }
            // Each of these setters writes the display model and then rebuilds the pixels, so the
            // tiles show the new masks or substitution at once.
            set { model.ImageSubstitution = value; RefreshPixels(); }
        }

        public List<ChannelMaskPair> MaskLayers
        {
            get { return model.MaskModel.Layers; }
            set { model.MaskModel.Layers = value; RefreshPixels(); }
        }

        public bool MaskLayersOn
        {
            get { return model.MaskModel.LayersOn; }
            set { model.MaskModel.LayersOn = value; RefreshPixels(); }
        }

        public List<ChannelMaskPair> MaskOverrides
        {
            get { return model.MaskModel.Overrides; }
            set { model.MaskModel.Overrides = value; RefreshPixels(); }
        }

        /// <summary>The channel/mask pair drawn on top of the other mask layers.</summary>
        public ChannelMaskPair TopMask
        {
            get { return topMask; }
            set { topMask = value; RefreshPixels(); }
        }

        public IDrawing ActiveOverlay
        {
            get { return activeOverlay; }
            set { activeOverlay = value; Invalidate(); }
        }

        public bool MinimapOn
        {
            get { return minimapOn; }
            set
            {
                // Switching on is ignored while MinimapEnabled is false; switching off is always
                // taken.
                if (minimapOn == value || (value && !MinimapEnabled))
                    return;
                minimapOn = value;
                MinimapStateChanged?.Invoke(this, EventArgs.Empty);
                Invalidate();
            }
        }

        public GalleryMinimap Minimap { get { return minimap; } }

        /// <summary>The minimap shows when it is on and the gallery does not fit the window.</summary>
        public bool MinimapDisplayed { get { return minimapOn && MinimapEnabled && ScrollVisible; } }

        /// <summary>
        /// The minimap sees the whole gallery as its context, the scroll position as its camera
        /// corner and the clip area as the camera's extent; moving the camera scrolls the gallery.
        /// </summary>
        Size IMiniMapContext.ContextExtent { get { return TotalGallerySize; } }
        Point IMiniMapContext.CameraTopLeft { get { return ScrollLoc; } set { ScrollTo(value.X, value.Y); } }
        Size IMiniMapContext.CameraViewExtent { get { return ClipArea.Size; } }
        void IMiniMapContext.Invalidate() { Invalidate(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The loop runs only while one of the two overlays is on.
            for (int i = 0; i < items.Count && (MetaOverlayOn || ScaleOverlayOn); i++)
            {
                PointF offset = GetOffset(i);
                Size size = GetActiveSize(items[i]);
                // Tile rectangle on screen: world offset times scale minus scroll, clipped to the
                // client area. Example: offset (100, 0), 50 by 50 pixels, scale 2, ScrollX 150
                // gives x 50 and width 100.
                Rectangle view = DrawUtil.IsNaPoint(offset) ? Rectangle.Empty : Rectangle.Intersect(ClientRectangle, Rectangle.Round(
                    new RectangleF(offset.X * scale - ScrollX, offset.Y * scale - ScrollY, size.Width * scale, size.Height * scale)));
                // Tiles without a position, or off screen, get no overlays.
                if (view.IsEmpty)
                    continue;
                if (MetaOverlayOn)
                    DrawMetaOverlay(i, scale, e.Graphics, view);
                if (ScaleOverlayOn)
                    DrawScaleOverlay(i, scale, e.Graphics, view);
            }
            // The minimap is drawn last so it sits above the tiles and their overlays.
            if (MinimapDisplayed)
                minimap.Draw(e.Graphics, new Rectangle(Point.Empty, ClipArea.Size));
        }

        /// <summary>Extent of the active field.</summary>
        public FourSpace Extent
        {
            get { Field f = ActiveFov; return f == null ? FourSpace.Empty : f.Extent; }
        }

        /// <summary>Largest extent of all fields in each dimension.</summary>
        public FourSpace MaxExtent
        {
            get
            {
                // Each maximum is taken on its own, so width and depth may come from different
                // fields; an empty gallery gives all zeros.
                double w = 0, h = 0, d = 0, s = 0;
                foreach (Field f in items)
                {
                    FourSpace e = f.Extent;
                    w = Math.Max(w, e.Width); h = Math.Max(h, e.Height);
                    d = Math.Max(d, e.Depth); s = Math.Max(s, e.Span);
                }
                return new FourSpace(w, h, d, s);
            }
        }

        public int MaxDepth { get { return items.Count == 0 ? 0 : items.Max(f => f.Depth); } }
        public int MaxSpan { get { return items.Count == 0 ? 0 : items.Max(f => f.Span); } }

        public OverlayImageDrawingSettings GetMaskSettings(Field fov, int chanIndex, int maskIndex)
        {
            return ImageVis.GetChannelMaskOverlaySettings(fov, chanIndex, maskIndex);
        }

        public Image GetEffectiveChannel(Field fov, int c, out bool blank)
        {
            return model.GetEffectiveChannel(fov, c, out blank);
        }

        #endregion

        #region Thresholding (the gallery's threshold overlay)

        public ThresholdMode ThresholdMode { get { return threshold.state.ThresholdMode; } set { threshold.state.ThresholdMode = value; } }
        public ThresholdType ThresholdType { get { return threshold.state.ThresholdType; } set { threshold.state.ThresholdType = value; } }
        public ThresholdScale ThresholdScale { get { return threshold.state.ThresholdScale; } set { threshold.state.ThresholdScale = value; } }
        public double LowerThreshold { get { return threshold.state.LowerThreshold; } set { threshold.state.LowerThreshold = value; } }
        public double UpperThreshold { get { return threshold.state.UpperThreshold; } set { threshold.state.UpperThreshold = value; } }
        public int AdaptiveKernelSize { get { return threshold.state.AdaptiveKernelSize; } set { threshold.state.AdaptiveKernelSize = value; } }
        public int HomotopicKernelSize { get { return threshold.state.HomotopicKernelSize; } set { threshold.state.HomotopicKernelSize = value; } }
        public int HomotopicMinimum { get { return threshold.state.HomotopicMinimum; } set { threshold.state.HomotopicMinimum = value; } }
        public bool HomotopicInverted { get { return threshold.state.HomotopicInverted; } set { threshold.state.HomotopicInverted = value; } }
        public bool ExcludeZero { get { return threshold.state.ExcludeZero; } set { threshold.state.ExcludeZero = value; } }
        public bool ThresholdOn { get { return threshold.state.ThresholdOn; } set { threshold.state.ThresholdOn = value; } }
        public bool AllowThreshold { get { return threshold.state.AllowThreshold; } }
        public double LowerThresholdLimit { get { return threshold.state.LowerThresholdLimit; } set { threshold.state.LowerThresholdLimit = value; } }
        public double UpperThresholdLimit { get { return threshold.state.UpperThresholdLimit; } set { threshold.state.UpperThresholdLimit = value; } }
        public bool ProtectLower { get { return threshold.state.ProtectLower; } set { threshold.state.ProtectLower = value; } }
        public int IntensityRange { get { return threshold.state.IntensityRange; } set { threshold.state.IntensityRange = value; } }

        public event EventHandler ThresholdParamsChanged
        {
            add { threshold.state.ThresholdParamsChanged += value; }
            remove { threshold.state.ThresholdParamsChanged -= value; }
        }

        /// <summary>
        /// Writes the threshold of the active field's shown channel into a mask image, inside the
        /// given rectangles (whole image when null), for one plane or, with t or z below 0, for
        /// every time point or depth.
        /// </summary>
        public void SaveActiveThreshold(Image mask, IList<Rectangle> rois, int t, int z)
        {
            Field fov = ActiveFov;
            if (fov == null || mask == null)
                return;
            bool blank;
            // The source is the image the display model gives for the active field and shown
            // channel; the channel may be -1.
            Image src = GetEffectiveChannel(fov, channel, out blank);
            if (src == null)
                return;
            // Example: t = -1 on a field with Span 5 renders t 0 to 4, while t = 3 renders only t
            // 3; z uses Depth the same way.
            int t0 = t < 0 ? 0 : t, t1 = t < 0 ? fov.Span - 1 : t;
            int z0 = z < 0 ? 0 : z, z1 = z < 0 ? fov.Depth - 1 : z;
            for (int ti = t0; ti <= t1; ti++)
                for (int zi = z0; zi <= z1; zi++)
                    Thresholding.Render(this, src, zi, ti, rois, mask, false);
        }

        #endregion

        #region Population

        /// <summary>Shows the fields of the given list, rebuilding every controller.</summary>
        public void ReInit(IEnumerable<Field> fields)
        {
            // The population happens inside BeginUpdate and EndUpdate, and the pixels are rebuilt
            // once at the end.
            BeginUpdate();
            // The active field is remembered as an object, so it stays active if it is still in
            // the new list, wherever it now sits.
            Field active = ActiveFov;
            selected.Clear();
            Populate(fields ?? new Field[0]);
            // Resetting to -1 makes the following assignment a real change, so ActiveFovChanged
            // fires even when the same position is chosen again.
            activeFovIndex = -1;
            // The controllers are set up after Populate so they see the new items. The tools are
            // cleared but kept.
            InitControllers();
            // Falls back to the first field, or -1 when the list is empty.
            ActiveFovIndex = active != null && IndexOf(active) >= 0 ? IndexOf(active) : (items.Count > 0 ? 0 : -1);
            // The selection follows the view model's.
            if (ViewModel != null)
                SelectFovs(ViewModel.SelectedFields.Select(f => IndexOf(f.Field)), true);
            EndUpdate(false);
            RefreshPixels(true);
        }

        public void ReInit(FieldList list)
        {
            // A null list shows no fields.
            ReInit(list == null ? null : list.Fields);
        }

        protected void InitControllers()
        {
            imageController.Init();
            maskController.Init();
            objectsController.Init();
            tracksController.Init();
            foreach (IGalleryTool tool in tools)
                tool.Clear();
        }

        /// <summary>Reorders the fields: map[i] is the old position of the field now at i.</summary>
        public void Reorder(int[] map)
        {
            // Ignored unless the map has one entry per position; it is read as a permutation of
            // the old positions.
            if (map == null || map.Length != items.Count)
                return;
            Field active = ActiveFov;
            var old = new List<Field>(items);
            var oldSel = new HashSet<int>(selected);
            items.Clear();
            // The field-to-position index is rebuilt together with items, so IndexOf matches the
            // new order.
            index.Clear();
            selected.Clear();
            // Example: map [2, 0, 1] puts old field 2 at 0, old 0 at 1 and old 1 at 2; an old
            // selection {0} becomes {1}.
            for (int i = 0; i < map.Length; i++)
            {
                items.Add(old[map[i]]);
                index[old[map[i]]] = i;
                if (oldSel.Contains(map[i]))
                    selected.Add(i);
            }
            // The same map goes to every controller and tool.
            imageController.Reorder(map);
            maskController.Reorder(map);
            objectsController.Reorder(map);
            tracksController.Reorder(map);
            foreach (IGalleryTool tool in tools)
                tool.UpdateForReorder(map);
            // The active field is restored by identity, without raising ActiveFovChanged.
            activeFovIndex = IndexOf(active);
            RefreshPixels(true);
        }

        public void UpdateForChannelInsertion(Field field, int channelIndex)
        {
            // An insertion at or before the shown channel moves it up by one so the same channel
            // stays shown. Example: channel 2 with an insertion at 1 becomes 3. The composite -1
            // stays as long as channelIndex is not negative.
            if (channel >= channelIndex)
                channel++;
            RefreshPixels();
        }

        public void UpdateForChannelRemoval(Field field, int channelIndex)
        {
            // Removing the shown channel, or leaving it outside the field's channels, falls back
            // to the composite. A later channel moves down: 3 becomes 2 when channel 1 is removed.
            if (channel == channelIndex || channel >= field.Channels.Count)
                channel = -1;
            else if (channel > channelIndex)
                channel--;
            RefreshPixels();
        }

        public void UpdateForMaskInsertion(int fovMaskIndex, OverlayImageDrawingSettings settings)
        {
            // The mask controller is rebuilt as a whole rather than per index; removal and
            // ReInitMasks do the same.
            maskController.Init();
            RefreshPixels();
        }

        public void UpdateForMaskRemoval(int[] fovMaskIndexes)
        {
            maskController.Init();
            RefreshPixels();
        }

        public void ReInitMasks()
        {
            maskController.Init();
            RefreshPixels();
        }

        /// <summary>Shows the object outlines when on (the fields have objects) and hides them when off.</summary>
        public void ToggleObjectBoundaryHack(bool on)
        {
            ShowFeatures = on;
            Refresh();
        }

        public ImageController.ViewMode ViewState
        {
            get { return imageController.ViewState; }
            set
            {
                // ViewStateChanged fires before the pixels are rebuilt.
                imageController.ViewState = value;
                ViewStateChanged?.Invoke(this, EventArgs.Empty);
                RefreshPixels(true);
            }
        }

        public void UpdateMetadata()
        {
            Invalidate();
        }

        #endregion

        #region Tools

        public IGalleryTool ActiveTool
        {
            get { return activeTool; }
            set
            {
                // Setting the current tool again does nothing and raises no event.
                if (activeTool == value)
                    return;
                IGalleryTool old = activeTool;
                activeTool = value;
                // The old tool is switched off only if it is still active. The new tool is added
                // if it is unknown, but not switched on here; SetActiveTool does that.
                if (old != null && old.Active)
                    old.Active = false;
                if (value != null && !tools.Contains(value))
                    AddTool(value);
                Invalidate();
                if (ActiveToolChanged != null)
                    ActiveToolChanged(this, EventArgs.Empty);
            }
        }

        public IGalleryTool GetTool(string name)
        {
            // The first tool with that name; null when none has it.
            return tools.FirstOrDefault(t => t.Name == name);
        }

        /// <summary>The gallery's tool of type T, or null (SVMeasurement and RalnoTec find their tools so).</summary>
        public T GetTool<T>() where T : class, IGalleryTool
        {
            return tools.OfType<T>().FirstOrDefault();
        }

        /// <summary>The tool bar set of the gallery's view model.</summary>
        public ToolBarSetViewModel ToolBar
        {
            get { return ViewModel == null ? null : ViewModel.ToolBar; }
        }

        /// <summary>Raised when ActiveTool changes.</summary>
        public event EventHandler ActiveToolChanged;

        public void AddTool(IGalleryTool tool)
        {
            // Null and duplicates are ignored. Link comes before Init, so a tool is attached to
            // this gallery when it sets itself up.
            if (tool == null || tools.Contains(tool))
                return;
            tools.Add(tool);
            tool.Link(this);
            tool.Init();
        }

        /// <summary>Adds the pointer and every gallery tool the loaded modules provide.</summary>
        public void AddAllKnownTools()
        {
            // The pointer is added only when no tool already has the name DefaultPointer.
            if (GetTool("DefaultPointer") == null)
                AddTool(new PointerTool());
            // Without a module manager only the pointer is added.
            if (ModuleManager.Instance == null)
                return;
            foreach (SVModule module in ModuleManager.Instance.Modules)
            {
                IList plugins = module.GetPlugins(typeof(IGalleryTool));
                if (plugins == null)
                    continue;
                foreach (object o in plugins)
                {
                    IGalleryTool tool = o as IGalleryTool;
                    // A plugin whose name is already taken is disposed, so only the first tool of
                    // each name stays.
                    if (tool != null && GetTool(tool.Name) == null)
                        AddTool(tool);
                    else if (tool != null)
                        tool.Dispose();
                }
            }
        }

        /// <summary>Switches the first tool of type T on or off; it is created when missing.</summary>
        public IGalleryTool SetActiveTool<T>(bool active) where T : class, IGalleryTool
        {
            IGalleryTool tool = tools.OfType<T>().FirstOrDefault();
            // Switching off a tool that does not exist creates nothing and returns null.
            if (tool == null)
            {
                if (!active)
                    return null;
                // The tool is created through its parameterless constructor.
                tool = (IGalleryTool)Activator.CreateInstance(typeof(T));
                AddTool(tool);
            }
            tool.Active = active;
            if (active)
                ActiveTool = tool;
            else if (activeTool == tool)
                activeTool = null;
            return tool;
        }

        public void UpdateTools()
        {
            // Init runs again on every tool, then the gallery repaints.
            foreach (IGalleryTool tool in tools)
                tool.Init();
            Invalidate();
        }

        /// <summary>Turns the overlays of every view on or off.</summary>
        public void SetViewOverlaysState(bool on)
        {
            // Both switches write the display model; MaskLayersOn also rebuilds the pixels.
            MaskLayersOn = on;
            ShowFeatures = on;
        }

        /// <summary>Brings the overlay states in line with the model (masks off when none are shown).</summary>
        public void SynchOverlayButtonStates()
        {
            // This only switches the masks off; it never switches them on.
            if (MaskLayersOn && !model.MaskModel.AnyLayerVisible)
                MaskLayersOn = false;
        }

        #endregion

        #region Geometry

        public AFieldView GetFieldView(int view)
        {
            if (view < 0 || view >= items.Count)
                return null;
            return imageController.GetView(items[view]);
        }

        /// <summary>Pixel size of a field at its active channel.</summary>
        public Size GetActiveSize(AFieldView view)
        {
            return GetActiveSize(view == null ? null : view.Fov);
        }

        public Size GetActiveSize(Field fov)
        {
            // A field that is not in this gallery has no size.
            if (fov == null || IndexOf(fov) < 0)
                return Size.Empty;
            try
            {
                // A valid channel gives that channel's size; the composite, or a channel the field
                // lacks, gives the field's overall size.
                return channel >= 0 && channel < fov.Channels.Count ? imageController.GetSize(fov, channel) : imageController.GetSize(fov);
            }
            catch (KeyNotFoundException)
            {
                // The field has no image view yet (controllers not initialised, or not shown in this view state).
                return new Size((int)fov.Extent.Width, (int)fov.Extent.Height);
            }
        }

        /// <summary>Maps a control point to pixel coordinates of the field at a gallery position.</summary>
        public PointF MapToFov(PointF p, int view)
        {
            PointF offset = GetOffset(view);
            if (DrawUtil.IsNaPoint(offset))
                return DrawUtil.NaPointF;
            // Inverse of the screen mapping in OnPaint. Example: p.X 50, ScrollX 150, scale 2,
            // offset.X 100 gives (50 + 150) / 2 - 100 = 0, the field's left edge.
            return new PointF((p.X + ScrollX) / scale - offset.X, (p.Y + ScrollY) / scale - offset.Y);
        }

        public PointF MapToFov(Point p, int view)
        {
            return MapToFov(new PointF(p.X, p.Y), view);
        }

        /// <summary>Maps a control point to pixel coordinates of the field under it.</summary>
        public PointF MapToFov(Point p)
        {
            return MapToFov(new PointF(p.X, p.Y), GetView(p.X, p.Y, true, false));
        }

        /// <summary>As MapToFov, clamped to the field's pixel bounds.</summary>
        public PointF MapToFovClamp(PointF p, int view)
        {
            PointF q = MapToFov(p, view);
            if (DrawUtil.IsNaPoint(q))
                return q;
            Size size = GetActiveSize(view >= 0 && view < items.Count ? items[view] : null);
            // Clamped to 0 through size - 1 on each axis; a field of size zero clamps to 0.
            return new PointF(MathUtil.Clamp(q.X, 0f, Math.Max(0, size.Width - 1)), MathUtil.Clamp(q.Y, 0f, Math.Max(0, size.Height - 1)));
        }

        public PointF MapToFovClamp(Point p, int view)
        {
            return MapToFovClamp(new PointF(p.X, p.Y), view);
        }

        /// <summary>Collects, per gallery position, the part of a control rectangle that falls on the field (field pixels).</summary>
        public void GetClips(Rectangle rect, Dictionary<int, RectangleF> clips)
        {
            clips.Clear();
            // The control rectangle is moved into scaled world coordinates by adding the scroll
            // position.
            Rectangle world = new Rectangle(rect.X + ScrollX, rect.Y + ScrollY, rect.Width, rect.Height);
            for (int i = 0; i < items.Count; i++)
            {
                Rectangle img = GetImgBounds(i);
                Rectangle hit = Rectangle.Intersect(img, world);
                if (hit.Width <= 0 || hit.Height <= 0)
                    continue;
                PointF offset = GetOffset(i);
                // The overlap goes back to field pixels by dividing by scale and subtracting the
                // tile offset. Only positions the rectangle touches get an entry.
                clips[i] = new RectangleF(hit.X / scale - offset.X, hit.Y / scale - offset.Y, hit.Width / scale, hit.Height / scale);
            }
        }

        public int GetViewIndex(Field fov)
        {
            return IndexOf(fov);
        }

        /// <summary>Gallery position of the field with the given ID, -1 when none.</summary>
        public int GetViewIndex(Guid fieldID)
        {
            // The first field with that ID, found by a linear search.
            return items.FindIndex(f => f.ID == fieldID);
        }

        public void ZoomBestFit()
        {
            ZoomToAll(true);
        }

        public void ZoomFitToWindow()
        {
            // Fits the active field, or the first one when none is active.
            ZoomTo(activeFovIndex >= 0 ? activeFovIndex : 0, true);
        }

        /// <summary>
        /// The scale before each ZoomToFOVRect call with saveLevel; each ZoomToPreviousLevel pops
        /// one level, and does nothing once the stack is empty.
        /// </summary>
        private readonly Stack<float> zoomHistory = new Stack<float>();

        public void ZoomToPreviousLevel()
        {
            if (zoomHistory.Count > 0)
                ScaleFactor = zoomHistory.Pop();
        }

        /// <summary>
        /// Zooms so that a rectangle in pixel coordinates of the field at a gallery position fills
        /// the window; with saveLevel the scale before is kept for ZoomToPreviousLevel.
        /// </summary>
        public void ZoomToFOVRect(RectangleF rect, bool saveLevel, int view)
        {
            PointF offset = GetOffset(view);
            // Positions without an offset, or rectangles with no area, are ignored and no level is
            // saved.
            if (DrawUtil.IsNaPoint(offset) || rect.Width <= 0 || rect.Height <= 0)
                return;
            if (saveLevel)
                zoomHistory.Push(scale);
            // Field pixels to control coordinates, (offset + rect) times scale minus scroll, the
            // same mapping OnPaint uses for tiles.
            ZoomTo(Rectangle.Round(new RectangleF((offset.X + rect.X) * scale - ScrollX, (offset.Y + rect.Y) * scale - ScrollY,
                rect.Width * scale, rect.Height * scale)));
        }

        /// <summary>Zooms to the bounding box of the selected objects of the active field.</summary>
        public void ZoomToSelectedObjects()
        {
            Field fov = ActiveFov;
            if (fov == null)
                return;
            RectangleF box = RectangleF.Empty;
            foreach (Feature f in fov.Objects)
            {
                if (!f.Selected)
                    continue;
                RectangleF b = f.GetBestBoundingBox();
                // The union of the boxes of the selected objects; with none selected the box stays
                // empty and nothing zooms.
                box = box.IsEmpty ? b : RectangleF.Union(box, b);
            }
            if (box.IsEmpty)
                return;
            // The level before is saved, so ZoomToPreviousLevel undoes this zoom.
            ZoomToFOVRect(box, true, activeFovIndex);
        }

        #endregion

        #region Drawing

        public override void ClearCache()
        {
            base.ClearCache();
            if (threshold != null)
                threshold.ClearCache();
        }

        protected override SizeF GetSize(int item)
        {
            return GetActiveSize(items[item]);
        }

        protected override ImageKey GetCacheKey(int tile)
        {
            // Z, T, channel and scale are part of the key, so changing any of them selects other
            // cached tiles.
            return new ImageKey(tile, Z, T, channel, scale);
        }

        /// <summary>
        /// A tile needs the uncached pass when it shows objects, tracks or any tool; an active
        /// overlay makes every tile need it.
        /// </summary>
        protected override bool CheckNonCacheablesVisible(int i)
        {
            if (objectsController.CheckVisible(i) || tracksController.CheckVisible(i))
                return true;
            foreach (IGalleryTool tool in tools)
                if (tool.CheckVisible(i))
                    return true;
            return activeOverlay != null;
        }

        protected override bool DrawCacheable(int index, Graphics g, RectangleF wclip, float targetScale)
        {
            // The cacheable pass draws only intensities and masks; the uncached pass below draws
            // every other layer.
            return Draw(index, g, wclip, Z, T, targetScale, RenderLayers.Intensities | RenderLayers.Masks, OnMissing.ReturnBlank);
        }

        protected override bool DrawNonCacheable(int index, Graphics g, RectangleF wclip, float targetScale)
        {
            return Draw(index, g, wclip, Z, T, targetScale, RenderLayers.All & ~(RenderLayers.Intensities | RenderLayers.Masks), OnMissing.ReturnBlank);
        }

        /// <summary>Draws the chosen layers of one gallery position.</summary>
        protected bool Draw(int index, Graphics g, RectangleF clip, int z, int t, float targetScale, RenderLayers layers, OnMissing fallback)
        {
            // Nothing is drawn while painting is off or for a position outside the items.
            if (!PaintEnabled || index < 0 || index >= items.Count)
                return false;
            bool drawn = false;
            if ((layers & RenderLayers.Intensities) != 0 && imageController.CheckVisible(index))
                drawn |= imageController.Draw(index, g, clip, z, t, channel, targetScale, fallback);
            if ((layers & RenderLayers.Masks) != 0 && MaskDrawEnabled && maskController.CheckVisible(index))
                drawn |= maskController.Draw(index, g, clip, z, t, targetScale, MaskLayersOn ? MaskLayers : MaskOverrides, topMask);
            // Thresholding depends only on ThresholdOn, with no visibility check per tile.
            if ((layers & RenderLayers.Thresholding) != 0 && ThresholdOn)
                drawn |= threshold.Draw(index, items[index], g, clip, z, t, targetScale);
            // Objects and tracks both depend on ShowFeatures.
            if ((layers & RenderLayers.Objects) != 0 && ShowFeatures && objectsController.CheckVisible(index))
                drawn |= objectsController.Draw(index, g, clip, z, t, targetScale);
            if ((layers & RenderLayers.Tracks) != 0 && ShowFeatures && tracksController.CheckVisible(index))
                drawn |= tracksController.Draw(index, g, clip, z, t, targetScale);
            if ((layers & RenderLayers.Overlays) != 0 && activeOverlay != null)
                drawn |= activeOverlay.Draw(g, clip, z, t, targetScale);
            if ((layers & RenderLayers.Tools) != 0)
                foreach (IGalleryTool tool in tools)
                    if (tool.CheckVisible(index))
                        drawn |= tool.Draw(index, g, clip, z, t, targetScale);
            // True when any layer reported drawing.
            return drawn;
        }

        /// <summary>Renders one gallery position at its own pixel size times the given scale.</summary>
        public Bitmap Draw(int index, int z, int t, float targetScale, RenderLayers layers, OnMissing fallback)
        {
            if (index < 0 || index >= items.Count)
                return null;
            Size size = GetActiveSize(items[index]);
            // The bitmap is at least 1 by 1. Example: a 101 by 50 field at scale 0.5 gives 51 by
            // 25.
            Bitmap bmp = new Bitmap(Math.Max(1, (int)Math.Ceiling(size.Width * targetScale)), Math.Max(1, (int)Math.Ceiling(size.Height * targetScale)));
            Draw(index, new RectangleF(0, 0, size.Width, size.Height), z, t, targetScale, layers, fallback, bmp);
            return bmp;
        }

        /// <summary>
        /// Draws the given layers of a region (pixels of the field) of one gallery position into
        /// a bitmap, the region's corner at the bitmap's origin.
        /// </summary>
        public bool Draw(int index, RectangleF region, int z, int t, float targetScale, RenderLayers layers, OnMissing fallback, Bitmap target)
        {
            if (index < 0 || index >= items.Count || target == null)
                return false;
            PointF offset = GetOffset(index);
            // The region moves to world coordinates by adding the tile offset, since the layer
            // drawing works in the gallery's frame.
            RectangleF clip = new RectangleF(offset.X + region.X, offset.Y + region.Y, region.Width, region.Height);
            using (Graphics g = Graphics.FromImage(target))
            {
                g.InterpolationMode = Interpolation;
                // Moves the region's corner to the bitmap origin. Example: offset (100, 0), region
                // at (10, 10), scale 2 gives a translation of (-220, -20).
                g.TranslateTransform(-clip.X * targetScale, -clip.Y * targetScale);
                return Draw(index, g, clip, z, t, targetScale, layers, fallback);
            }
        }

        /// <summary>Draws the field's metadata text at the top left of the visible area.</summary>
        public void DrawMetaOverlay(int view, float targetScale, Graphics g, Rectangle viewable)
        {
            if (view < 0 || view >= items.Count)
                return;
            Field f = items[view];
            // Z and T are shown from 1. Example: Z 0 on a field of depth 5 reads "Z:1/5". Every
            // tile shows the gallery's own Z and T.
            string text = f.Name + "  Z:" + (Z + 1) + "/" + f.Depth + "  T:" + (T + 1) + "/" + f.Span;
            using (Font font = new Font(FontFamily.GenericSansSerif, 9f))
                g.DrawString(text, font, Brushes.White, viewable.X + 4, viewable.Y + 4);
        }

        /// <summary>
        /// Draws a scale bar at the bottom left: a power of ten of the field's XY unit (from its resolution), 10 to 100
        /// pixels long at the given scale, labelled with its length.
        /// </summary>
        public void DrawScaleOverlay(int view, float targetScale, Graphics g, Rectangle viewable)
        {
            if (view < 0 || view >= items.Count)
                return;
            FourRes res = items[view].Units;
            double perPixel = res.XRes > 0 ? res.XRes : 1;
            // The largest power of ten not above 100 screen pixels' worth of units. Example: scale
            // 2, XRes 0.5 gives 25, so length 10 and a bar of 10 / 0.5 * 2 = 40 pixels. An XRes of
            // zero or less is taken as 1.
            double length = Math.Pow(10, Math.Floor(Math.Log10(100 / targetScale * perPixel)));
            float len = (float)(length / perPixel * targetScale);
            // The bar sits 12 pixels above the bottom of the visible tile, with its label 18
            // pixels above the bar.
            float y = viewable.Bottom - 12;
            using (Pen pen = new Pen(Color.White, 3f))
                g.DrawLine(pen, viewable.X + 8, y, viewable.X + 8 + len, y);
            using (Font font = new Font(FontFamily.GenericSansSerif, 9f))
                g.DrawString(length + " " + FourRes.Abbreviate(res.XYUnit), font, Brushes.White, viewable.X + 8, y - 18);
        }

        #endregion

        #region Mouse

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // The moused view is updated before the preview handlers and the base handling run, so
            // they see the current field.
            SetMousedView(GetView(e.X, e.Y, false, false));
            HandleMousePreview?.Invoke(this, e);
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            SetMousedView(-1);
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A click inside the shown minimap only moves the camera and is not passed on to the
            // base handling.
            if (MinimapDisplayed && minimap.ContainsPoint(e.Location))
            {
                minimap.MoveCamera(e.Location);
                return;
            }
            base.OnMouseDown(e);
        }

        private void SetMousedView(int view)
        {
            // The event fires only on a real change, including the change to -1 when the mouse
            // leaves.
            if (view == mousedView)
                return;
            int old = mousedView;
            mousedView = view;
            MousedFovChanged?.Invoke(this, new IndexChangedEventArgs(old, view));
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // The flag is true only during the base wheel handling, and finally resets it even if
            // that throws.
            IsHandlingWheelEvent = true;
            try
            {
                base.OnMouseWheel(e);
            }
            finally
            {
                IsHandlingWheelEvent = false;
            }
        }

        #endregion
    }
}
