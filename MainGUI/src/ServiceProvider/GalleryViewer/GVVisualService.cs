/*
 * Renders gallery thumbnails for tracked objects by cutting a square region around each object out
 * of a FieldGallery and drawing chosen render layers into a bitmap, optionally marking the
 * object's position with a small circle. Init stores the gallery, the mask/channel controller and
 * a frame index, builds the shared circle path and subscribes to display, mask and channel
 * changes, all funneled into one VisualChanged event; Cleanup removes those subscriptions.
 * GetRegion is the common geometry step: GetBitmapSrc, AddCenterCircle and ZoomToModel all take
 * their rectangle from it, so bitmaps, marks and zoom stay aligned. It also relays tool selection
 * and track annotations to the gallery.
 */
using System;
using System.Drawing;

using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Linq;


using ValbeVio.MainGUI.Views.Imaging;

using ValbeVio.MainGUI.ViewModels.UIViewModels;

using DravoNia.Imaging;
using DravoNia.Utility;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using ValbeVio.MainGUI.Enums.GalleryViewer;
using DravoNia.Imaging.Utility;

using Size = System.Drawing.Size;

namespace ValbeVio.MainGUI.ServiceProvider.GalleryViewer
{
    public class GVVisualService : GVServiceBase, IGVVisualService, ICleanupObject
    {
        #region Private Fields
        /// <summary>
        /// Diameter of the center-marker circle in path units; GetSizeScaling also divides by it.
        /// </summary>
        private const float dia = 4f;
        private FieldGallery _fieldGallery;
        private ChannelMaskDisplayController _channelMaskDisplayController;
        /// <summary>
        /// Index passed as the first argument to FieldGallery.Draw and GetOffset; set by Init, zero
        /// by default.
        /// </summary>
        private int _m;
        private ToolViewModel _toolVM;
        /// <summary>
        /// Shared marker path, built by UpdateGraphicsPath and reused by every AddCenterCircle
        /// call.
        /// </summary>
        private GraphicsPath graphicsPath;
        #endregion Private Fields

        #region Constructors
        public GVVisualService()
        {
        }
        #endregion Constructors

        #region Supportive Methods

        /// <summary>
        /// Both references must be non-null. Calling Init again adds the event handlers a second
        /// time, since setupCLQVisual does not unsubscribe first.
        /// </summary>
        public void Init(FieldGallery fieldGallery, ChannelMaskDisplayController channelMaskDisplayController, int mFrame = 0)
        {
            if (fieldGallery == null) throw new ArgumentNullException("fieldGallery");
            if (channelMaskDisplayController == null) throw new ArgumentNullException("channelMaskDisplayController");

            _fieldGallery = fieldGallery;

        

            _m = mFrame;
            _channelMaskDisplayController = channelMaskDisplayController;

            UpdateGraphicsPath();

            setupCLQVisual();

        }

        /// <summary>
        /// Relies on Init having set both fields; called before Init it would dereference null.
        /// </summary>
        public override void Cleanup()
        {
            cleanupCLQVisualEvts();
            base.Cleanup();
        }

        private void setupCLQVisual()
        {
            _fieldGallery.ViewModel.DisplayModel.EqChanged +=
                HandleDisplayModelEqChanged;
            _channelMaskDisplayController.MaskPropertyChanged +=
                HandleMaskPropertyChanged;
            _channelMaskDisplayController.ChannelPropertyChanged +=
                HandleChannelPropertyChanged;
        }



        private void cleanupCLQVisualEvts()
        {
            _fieldGallery.ViewModel.DisplayModel.EqChanged -= HandleDisplayModelEqChanged;
            _channelMaskDisplayController.MaskPropertyChanged -= HandleMaskPropertyChanged;
            _channelMaskDisplayController.ChannelPropertyChanged -=
                HandleChannelPropertyChanged;
        }

        public void HandleMaskPropertyChanged(object sender, ChannelMaskEventArgs e)
        {
            // Only these four option names count as visual changes; any other mask property change
            // is ignored. Equals is called on OptString, so it must not be null.
            if (e.OptString.Equals("IsShowing") ||
                e.OptString.Equals("MaskColor") ||
                e.OptString.Equals("Transparency") ||
                e.OptString.Equals("ColorByLabel")
                )
            {
                onVisualChanged();
            }

        }

        public void HandleChannelPropertyChanged(object sender, ChannelMaskEventArgs e)
        {
            // Same filter for channel properties: color, RGB inclusion and the bright-field flag.
            if (e.OptString.Equals("ChannelColor") ||
                e.OptString.Equals("IncludeInRGB") ||
                e.OptString.Equals("IsBrightField")
                )
            {
                onVisualChanged();
            }
        }

        /// <summary>
        /// Every EqChanged notification raises VisualChanged, whatever the field of view or
        /// channel.
        /// </summary>
        public void HandleDisplayModelEqChanged(DisplayModel model, int fov, int channel)
        {
            onVisualChanged();
        }

        private void onVisualChanged()
        {
            if (VisualChanged != null)
            {
                VisualChanged(this, EventArgs.Empty);
            }
        }

        public ToolViewModel GetGalleryTool(UIItemID itemID)
        {
            var tool = _fieldGallery.ViewModel.ToolBar.GetTool(itemID);

            return tool;
        }

        /// <summary>
        /// Clears the gallery's active tool first, then looks up the toolbar tool; if none matches,
        /// ActiveToolVm becomes null and nothing is activated. The setter raises GalleryToolChanged
        /// only when the tool differs.
        /// </summary>
        public void SetGalleryTool(UIItemID itemID)
        {
            _fieldGallery.ActiveTool = null;
            ActiveToolVm = _fieldGallery.ViewModel.ToolBar.GetTool(itemID);

            if (ActiveToolVm != null) ActiveToolVm.IsActive = true;
        }

        /// <summary>
        /// Each call wraps the same FieldGallery control in a new WindowsFormsHost for WPF layout.
        /// </summary>
        public WindowsFormsHost GetFieldView()
        {
            var fHost = new WindowsFormsHost() { Child = _fieldGallery };

            return fHost;
        }
        #endregion Supportive Methods

        #region Public Methods

        /// <summary>
        /// Looks only at the first tracks view and toggles the bounding box of the first TrackView
        /// whose model equals feature.Src; with no views or no match it does nothing.
        /// </summary>
        public void ToggleHighlight(bool state, IGVData feature)
        {
            if (_fieldGallery.TracksController.FieldTrackViews.Count == 0) return;
            FieldTracksView view = _fieldGallery.TracksController.FieldTrackViews.First();
            if (view == null) return;
            IEnumerable<TrackView> list =
                view.List.Where(t => object.Equals(t.Model, feature.Src));
            IList<TrackView> flist = list as IList<TrackView> ?? list.ToList();
            if (flist.Any())
            {
                flist.First().ShowBoundingBox = state;
            }
        }


        /// <summary>
        /// Reuses the path object across calls by resetting it. The -2 offsets are half of dia, so
        /// the circle is centered on the origin; the two values must change together.
        /// </summary>
        protected void UpdateGraphicsPath()
        {
            if (graphicsPath == null)
            {
                graphicsPath = new GraphicsPath();
            }

            else
            {
                graphicsPath.Reset();
            }

            graphicsPath.AddEllipse(-2.0f, -2.0f, dia, dia);
        }

        /// <summary>
        /// Draws a translucent ring in the object's color, filled black, at the object's trajectory
        /// point for TFrame. Region and scale are computed as in GetBitmapSrc for the same
        /// ScaleMode, so the mark lands on the matching pixel of that bitmap; ActualSize keeps
        /// scale at 1.
        /// </summary>
        public void AddCenterCircle(Bitmap bmp, IGVBasicModel targetModel, int verticlePadding = 0, int horizeontalPadding = 0, ScaleMode sMode = ScaleMode.ActualSize)
        {
            RectangleF region = new RectangleF();

            float scale = 1.0f;
            switch (sMode)
            {
                case ScaleMode.FitToWindow:

                    region = GetRegion(targetModel.SrcObject, targetModel.TFrame, verticlePadding, horizeontalPadding, (float)targetModel.ZoomLv);

                    double scaleWidth = (double)targetModel.DisplaySize / region.Width;
                    double scaleHieght = (double)targetModel.DisplaySize / region.Height;
                    scale = (float)Math.Min(scaleWidth, scaleHieght);
                    break;

                case ScaleMode.ActualSize:

                    double widthPadding = (double)targetModel.DisplaySize - targetModel.SrcObject.FeatureSize.Width;
                    double heightPadding = (double)targetModel.DisplaySize - targetModel.SrcObject.FeatureSize.Height;
                    region = GetRegion(targetModel.SrcObject, targetModel.TFrame, verticlePadding + (int)heightPadding, horizeontalPadding + (int)widthPadding, (float)targetModel.ZoomLv);

                    break;


            }

            // The range check runs before the bitmap is touched, so a TFrame outside FirstFrame to
            // LastFrame leaves bmp unchanged.
            if (targetModel.TFrame < targetModel.SrcObject.FirstFrame || targetModel.TFrame > targetModel.SrcObject.LastFrame) return;
            var tpoint = targetModel.SrcObject.GetTrajectoryPointAt(targetModel.TFrame).Location;
            float x = (float)tpoint.X;
            float y = (float)tpoint.Y;

            using (Graphics g = Graphics.FromImage(bmp))
            {
                // Net effect of the transforms below: the offset terms cancel, and a path point r
                // lands at ((x, y) + r * sizeScaling - region origin) * scale in bitmap pixels.
                // Example: scale 10 gives sizeScaling 0.1, so the path's -2 to 2 span becomes -0.2
                // to 0.2 field units, 4 pixels across, centered on the point.
                var offset = _fieldGallery.GetOffset(_m);

                DrawUtil.Add(region, offset.X, offset.Y);

                g.TranslateTransform(-offset.X * scale, -offset.Y * scale, MatrixOrder.Prepend);
                g.TranslateTransform(-region.X * scale, -region.Y * scale, MatrixOrder.Append);

                var gphsState = g.BeginContainer();
                g.ScaleTransform(scale, scale, MatrixOrder.Prepend);
                g.TranslateTransform(offset.X, offset.Y, MatrixOrder.Prepend);
                g.InterpolationMode = InterpolationMode.NearestNeighbor;


                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.CompositingQuality = CompositingQuality.HighSpeed;
                g.PixelOffsetMode = PixelOffsetMode.HighSpeed;
                g.InterpolationMode = InterpolationMode.Low;
                var sizeScaling = GetSizeScaling(scale);


                // Both are prepended, so the path is first scaled by sizeScaling and then moved to
                // the trajectory point.
                g.TranslateTransform(x, y, MatrixOrder.Prepend);
                g.ScaleTransform(sizeScaling, sizeScaling, MatrixOrder.Prepend);

                // Pen width is divided by sizeScaling because the transform scales the pen along
                // with the path; alpha 125 makes the ring partly transparent.
                using (Pen pen = new Pen(Color.FromArgb(125, targetModel.SrcObject.Color), GetPenWidth(scale) / sizeScaling))
                {
                    g.DrawPath(pen, graphicsPath);
                }

                // The fill comes after the outline, so it covers the inner half of the stroke and
                // only the outer part keeps the object's color.
                using (SolidBrush brush = new SolidBrush(Color.Black))
                {
                    g.FillPath(brush, graphicsPath);
                }

                float rsizeScaling = 1.0f / sizeScaling;
                g.ScaleTransform(rsizeScaling, rsizeScaling, MatrixOrder.Prepend);
                g.TranslateTransform(-x, -y, MatrixOrder.Prepend);
                g.EndContainer(gphsState);
            }

        }

        /// <summary>
        /// Yields an on-screen diameter of dia * max(0.1 * scale, 1): at scale 5, max(0.5, 1) / 5 =
        /// 0.2, drawing 4 pixels; at scale 20, max(2, 1) / 20 = 0.1, drawing 8 pixels. Markers stay
        /// at dia pixels up to scale 10 and grow with zoom beyond it.
        /// </summary>
        protected float GetSizeScaling(float scale)
        {


            return Math.Max(0.4f * scale / (dia), 1.0f) / scale;
        }

        /// <summary>
        /// Dividing by scale expresses the width in pre-scale units, the space the path is drawn
        /// in.
        /// </summary>
        protected float GetPenWidth(float scale)
        {
            return DrawUtil.Constrain(1.0f, 0.4f * scale, float.NaN) / scale;
        }


        /// <summary>
        /// Computes a square rectangle in field coordinates around obj at frame t, grown by
        /// zoomLevel and padding. Its corner comes from the outline's first point, from the
        /// outline's smallest X and Y for one-frame confocal features, or from the trajectory point
        /// at t for trajectories, and is used as the returned rectangle's location.
        /// </summary>
        private static RectangleF GetRegion(IGVData obj, int t, int verticlePadding = 0, int horziontalPadding = 0, float zoomLevel = 1.0f)
        {


            SizeF size = obj.FeatureSize;

            PointF rectCenter = obj.GetOutline().First();

            // confocal features do a strange thing where
            // GetOutline().First() is not the upper, leftmost point of the bounding rectangle
            // unlike brightfield features, so we handle that detail here

            if (obj.Src is ConfocalFeature && obj.Src.ConfocalType == ConfocalType.OneFrame)
            {
                double minX = Double.MaxValue, minY = Double.MaxValue,
                       maxX = -1,          maxY = -1;

                foreach (var point in obj.GetOutline())
                {
                    if (point.X > maxX)
                        maxX = point.X;
                    if (point.X < minX)
                        minX = point.X;
                    if (point.Y > maxY)
                        maxY = point.Y;
                    if (point.Y < minY)
                        minY = point.Y;
                }

                rectCenter = new PointF((float)minX, (float)minY);
            }

            if (obj.IsTrajectory)
            {
                // Clamps t into FirstFrame to LastFrame, so a frame outside the track uses the
                // nearest end point.
                t = Math.Min(obj.LastFrame, Math.Max(t, obj.FirstFrame));
                var tpoint = obj.GetTrajectoryPointAt(t);
                if (tpoint != null)
                {
                    var outline = tpoint.GetOutline();
                    rectCenter = outline.First();
                    size = tpoint.FeatureSize;
                }
            }

            // Squares the box by growing the shorter side to the longer one and moving the corner
            // back by half the difference, keeping the center: 10 wide by 6 high at (100, 50)
            // becomes 10 by 10 at (100, 48).
            if (size.Height > size.Width)
            {
                var dDim = size.Height - size.Width;
                size.Width = size.Height;
                rectCenter.X -= dDim / 2.0f;
            }
            else if (size.Width > size.Height)
            {
                var dDim = size.Width - size.Height;
                size.Height = size.Width;
                rectCenter.Y -= dDim / 2.0f;
            }

            var dimensionX = (size.Width);
            var dimensionY = (size.Height);
            // Adds one unit per side, multiplies by zoomLevel, then adds padding; the corner moves
            // back by half the growth so the center stays put. Continuing the example with zoom 1
            // and horizontal padding 4: 15 by 11 at (97.5, 47.5).
            size = new SizeF((dimensionX + 1) * zoomLevel + horziontalPadding, (dimensionY + 1) * zoomLevel + verticlePadding);

            rectCenter.X += (dimensionX - size.Width) / 2;
            rectCenter.Y += (dimensionY - size.Height) / 2;

            return new RectangleF(rectCenter, size);
        }

        /// <summary>
        /// Each point is center plus radius times the cosine and sine of i times the constant
        /// below, for i from 0 to 359.
        /// </summary>
        public static PointF[] CreateUnitCircle(PointF center, float radius)
        {
            PointF[] points = new PointF[360];

            for (int i = 0; i < points.Length; i++)
            {
                points[i] = new PointF(
                    (float)(Math.Cos(i * 0.017453292f)) * radius + center.X
                    ,
                    (float)(Math.Sin(i * 0.017453292f)) * radius + center.Y
                    );
            }
            return points;
        }

        /// <summary>
        /// Count of GetBitmapSrc calls shared by all instances.
        /// </summary>
        public static int Count;


        /// <summary>
        /// Returns the thumbnail, or null for an unknown mode or any exception, which is logged as
        /// a warning. sz receives the unscaled region size truncated to ints and stays (0, 0) in
        /// the default case. FitToWindow draws all five layers scaled to DisplaySize; ActualSize
        /// draws only intensities and masks at scale 1.
        /// </summary>
        public Bitmap GetBitmapSrc(IGVBasicModel targetModel, out Size sz, int verticlePadding = 0, int horizeontalPadding = 0, ScaleMode sMode = ScaleMode.FitToWindow)
        {
            sz = new Size(0, 0);
            try
            {
                Count++;
                Console.WriteLine("Fetched Bitmap " + Count + " Times");

                RectangleF region = new RectangleF(0, 0, 0, 0);
                
                switch (sMode)
                {
                    case ScaleMode.FitToWindow:
                        region = GetRegion(targetModel.SrcObject, targetModel.TFrame, verticlePadding, horizeontalPadding, (float)targetModel.ZoomLv);
                        sz = new Size((int)region.Width, (int)region.Height);
                        // Example: DisplaySize 110 with an 11 by 15 region gives 10 and about
                        // 7.33; the smaller is used so the whole region fits.
                        double scaleWidth = (double)targetModel.DisplaySize / region.Width;
                        double scaleHieght = (double)targetModel.DisplaySize / region.Height;
                        float scale = (float)Math.Min(scaleWidth, scaleHieght);
                        return CreateBmp(_m, targetModel.TFrame, 0, region,
                                  new[]
                                    {
                                        RenderLayers.Intensities,
                                        RenderLayers.Masks,
                                        RenderLayers.Objects,
                                        RenderLayers.Overlays,
                                        RenderLayers.Tools,
                                    },
                                    _fieldGallery, scale);


                    case ScaleMode.ActualSize:
                        // Padding uses the raw FeatureSize, before GetRegion squares it: a 10 by 6
                        // feature with DisplaySize 100 gives paddings 90 and 94 and, at zoom 1, a
                        // 101 by 105 region.
                        double width = (double)targetModel.DisplaySize - targetModel.SrcObject.FeatureSize.Width;
                        double height = (double)targetModel.DisplaySize - targetModel.SrcObject.FeatureSize.Height;
                        region = GetRegion(targetModel.SrcObject, targetModel.TFrame, verticlePadding + (int)height, horizeontalPadding + (int)width, (float)targetModel.ZoomLv);
                        sz = new Size((int)region.Width, (int)region.Height);
                        return CreateBmp(_m, targetModel.TFrame, 0, region,
                                      new[]
                                    {
                                        RenderLayers.Intensities,
                                        RenderLayers.Masks,
                                            
                                    },
                                        _fieldGallery);


                    default:
                        return null;
                }

            }

            catch (Exception e)
            {
                LogMessenger
                    .Default
                    .Warning("Error occured when trying to draw bitmap for GalleryViewer. " + e.Message);

                return null;

            }
        }

        /// <summary>
        /// The bitmap is the region size times scale, truncated; each layer is drawn in turn onto
        /// the same snapshot, in the order given.
        /// </summary>
        private static Bitmap CreateBmp(int m, int t, int z, RectangleF drawingRegion, IEnumerable<RenderLayers> renderLayers, FieldGallery fg, float scale = 1.0f)
        {
            Bitmap snapshot = new Bitmap((int)(drawingRegion.Width * scale), (int)(drawingRegion.Height * scale), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            foreach (RenderLayers renderLayer in renderLayers)
            {
                fg.Draw(m, drawingRegion, z, t, scale, renderLayer, OnMissing.ReturnNull, snapshot);
            }
            return snapshot;

        }
        #endregion Public Methods

        #region Methods
        #endregion Methods

        // attempt to get related annotation for target model
        // if targetModel or its source is null it returns empty string
        public string GetAnnotation(IGVData targetModel)
        {
            // Annotations are keyed by the trajectory head's label, so targets sharing a head
            // share one annotation.
            if (targetModel != null && targetModel.Src != null)
            {
                var fea = targetModel.Src.TrajectoryHead;
                return _fieldGallery.ActiveFov.GetTrackAnnotation(fea.Label);
            }
            return string.Empty;
        }

        public ToolViewModel ActiveToolVm
        {
            get { return _toolVM; }

            set
            {
                // Assigning the current tool again raises no event.
                if (_toolVM == value)
                    return;
                _toolVM = value;
                if (GalleryToolChanged != null)
                    GalleryToolChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Stores the annotation under the trajectory head's label, then asks a recognition frame's
        /// data control to reconfigure; the product configuration picks the frame, and the refresh
        /// is skipped when it is null or not a RecognitionFrame.
        /// </summary>
        public void AddAnnotation(IGVData targetModel, string annotation)
        {
            if (targetModel == null || targetModel.Src == null)
                return;
            var fea = targetModel.Src.TrajectoryHead;
            _fieldGallery.ActiveFov.AddTrackAnnotation(fea.Label, annotation);

            var frame = GlobalInfo.ProductConfiguration == ProductConfig.CellQuant ? MainForm.Instance.AppForm as RecognitionFrame : MainForm.Instance.ActiveRecognitionFrame;
                
            if (frame != null)
                frame.DataControl.Reconfigure();
        }

        /// <summary>
        /// Uses the same square region as the thumbnails, so the zoomed view matches the thumbnail
        /// region for the same padding.
        /// </summary>
        public void ZoomToModel(IGVModel model, int vertPadding, int horizPadding)
        {
            var region = GetRegion(model.SrcObject, model.TFrame, vertPadding, horizPadding, (float)model.ZoomLv);
            _fieldGallery.ViewModel.ZoomToRectangle(new Rect(region.X, region.Y, region.Width, region.Height));
        }

        #region Event Handlers
        public event EventHandler VisualChanged;
        public event EventHandler GalleryToolChanged;
        #endregion Event Handlers
    }
}
