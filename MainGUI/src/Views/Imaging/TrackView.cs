/*
 * Builds and draws the on-image overlay for one tracked Feature: the path of its trajectory up to
 * the current time, a marker vertex at the current point, and optional extras such as lineage
 * links, multi-probe outlines and polar minima/maxima spokes. The constructor stores the feature
 * and its truncated Z/T, and Init calls UpdatePolygons, which turns the successor chain into a
 * list of colored Polygon segments plus the focus vertex. HitTest, GetRegion and GetBounds first
 * call SetZT, so the polygons match the queried time before they are tested. Draw reapplies line
 * and cover styles on every paint, because selection can change without a rebuild. The polygons
 * list, the focus vertex, the minima/maxima polygons and the per-time-point color table are shared
 * state that UpdatePolygons, CapSegment and UpdateActiveVertex rebuild together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using DravoNia.Utility.Extensions;
using DravoNia.Modeling.Tasking;
using ValbeVio.MainGUI.Utility;
using DravoNia.Imaging.UI;

namespace ValbeVio.MainGUI.Views.Imaging
{
	/// <summary>
	/// Every property setter below first compares with the current value. While an update batch is
	/// open (updating &gt; 0), the setter only marks the view invalidated; outside a batch, most
	/// setters leave the redraw to the next UpdatePolygons or Draw.
	/// </summary>
	[Spec(45)]
	public sealed class TrackView : DrawingBase, IView
	{
        /// <summary>
        /// Trajectory and Lineage are single bits tested against the integer stored under
        /// TrajectoryDisplayModeTag, and All sets both bits. ShowLocationMap reuses the values 1
        /// and 2 and also accepts a literal 3.
        /// </summary>
        public enum TrajectoryOverlayMode_e { Trajectory = 1, Lineage = 2, All = 255 };

        /// <summary>
        /// Equals 2π/360, about 0.01745, so an angle of 90 becomes π/2 before Math.Cos and
        /// Math.Sin.
        /// </summary>
        private const float CONVERT_DEGREES_TO_RADIANS = (float)(2 * Math.PI) / 360f;
        /// <summary>
        /// MinimumCover and MinimumLineCover choose among these cover values by thin mode, window
        /// size and location-map mode.
        /// </summary>
        private const float MINIMUM_COVER = 0.4f;
        private const float MINIMUM_COVER_THIN = 0.1f;
        private const float MINIMUM_COVER_WINDOWSIZE_1 = 2.0f;
        private const float MINIMUM_COVER_LOCATION_MAP = 3.0f;
        /// <summary>
        /// DEFAULT_ANCHOR_SIZE_THIN also serves as the pen width in thin mode (LineWidth) and as
        /// the focus line cover.
        /// </summary>
        private const float DEFUALT_ANCHOR_SIZE = 1.0f;
        private const float DEFAULT_ANCHOR_SIZE_THIN = 0.2f;
        private const int FOCUS_WIDTH_LOCATION_MAP = 5;
        /// <summary>
        /// Selected tracks multiply covers and widths by this factor. For example, a thick line
        /// cover of 0.4 becomes 0.6.
        /// </summary>
        private const float SELECTED_SIZE_INCREASE = 1.5f;
        /// <summary>
        /// These widths feed the shared BaseStyleThin and BaseStyleThick anchor styles set up in
        /// the static constructor.
        /// </summary>
        private const int VERTEX_WIDTH_FOR_ANCHORS_THIN = 3;
        private const int VERTEX_WIDTH_FOR_ANCHORS = 6;
        
        /// <summary>
        /// These static pens are shared by every view and are assigned to the maxima and minima
        /// spoke polygons rather than copied.
        /// </summary>
        static readonly Pen MINIMA_COLOR = new Pen( Color.Blue, 3 );
        static readonly Pen MAXIMA_COLOR = new Pen( Color.Red, 3);
        /// <summary>
        /// These are format strings whose {0} is the extremum index, so index 2 gives "Polar Local
        /// Max Radius 2". The 3D lookup also appends a unit suffix to radius names and " (deg)" to
        /// angle names.
        /// </summary>
        static readonly String MAX_RADIUS_MEASUREMENT_NAME = "Polar Local Max Radius {0}";
        static readonly String MAX_ANGLE_MEASUREMENT_NAME = "Polar Local Max Angle {0}";
        static readonly String MIN_RADIUS_MEASUREMENT_NAME = "Polar Local Min Radius {0}";
        static readonly String MIN_ANGLE_MEASUREMENT_NAME = "Polar Local Min Angle {0}";

        /// <summary>
        /// Rebuilt from the feature outline at the end of each UpdatePolygons, and replaced in Draw
        /// by a box around the current trajectory point when ShowBoundingBox is set.
        /// </summary>
        Polygon boundingBox = null;

		/// <summary>
		/// Its Tags drive the display mode, gating, location-map position, multi-probe list and
		/// learned marker radius.
		/// </summary>
		Feature obj = null;
		/// <summary>
		/// Holds one polygon per colored track segment plus any extra overlays. Cleanup sets it to
		/// null, and Init recreates it on Resurrect.
		/// </summary>
		List<Polygon> polygons = null;
        private List<int> selectedTimePoints = new List<int>();
        Color color = Color.Red;
        Color labelColor = Color.Empty;
        bool useLabelColor = false;
        float labelColorOpacity;
        
        /// <summary>
        /// The t value is the time the overlay is built for. Every scope and window test compares
        /// trajectory times against it.
        /// </summary>
        int z, t;
        Axis vertical = Axis.Y;
        bool visibleOnlyWhenSelected = false;
        bool hidden = false;
        TrackingAnchorDisplayMode hideAnchors = TrackingAnchorDisplayMode.None;
        Axis horizontal = Axis.X;
 
		/// <summary>
		/// Holds the raw value from VisibleWindow. RefreshWindow turns it into the effective window
		/// below.
		/// </summary>
		int externalWindow = 1;
		/// <summary>
		/// Effective window: a negative value turns off scope and window filtering in the node
		/// walk; 0 never remains here, because RefreshWindow maps it to t + 1; a positive value
		/// keeps only nodes later than t - window.
		/// </summary>
		int window = 1;
        bool showDefaultCurrentVertex = true;
        
        /// <summary>
        /// Set to 0 for the normal track, 1 for a marker at the trajectory head, 2 for a marker at
        /// the tail, and 3 for a marker at the LocMapX/LocMapY tag position.
        /// </summary>
        int showLocationMap = 0;
                
        public static Color[] TrackingStateColors = new Color[] { 
            Color.Red, Color.LimeGreen, Color.Yellow, Color.Yellow, Color.Yellow, Color.Purple, Color.Purple, 
            Color.Aqua, Color.Aqua, Color.Aqua, Color.Orange, Color.Orange, Color.Red,
            Color.Red, Color.Red, Color.Red, Color.LightCoral, Color.Plum, Color.Plum,
            Color.Red, Color.Red};

        public static string TrajectoryDisplayModeTag = "TrajectoryDisplayModeTag";

        public static bool ShowLinkToChildren = false;
        /// <summary>
        /// These two static styles are shared by all track views. CapSegment overwrites their Color
        /// on every segment, so they carry whatever color was set last.
        /// </summary>
        public static Vertex BaseStyleThick;
	    public static Vertex BaseStyleThin;
        /// <summary>
        /// Marks the current time point. UpdateActiveVertex creates it or moves it, and
        /// UpdatePolygons and Cleanup dispose it.
        /// </summary>
        Vertex focus = null;
        TrackColoringMode coloring;
        float opacity = 1.0f;
        bool showThinTrack = false;
        bool fadeOut = false;
        bool showOnlyWhenActive= false;
        bool showGatedOnly = false;
        bool showMinimaMaxima = false;
        /// <summary>
        /// Each holds center-to-tip pairs of points, one spoke per polar extremum, drawn behind the
        /// track.
        /// </summary>
        Polygon minima = null;
        Polygon maxima = null;
        /// <summary>
        /// Pushed into the pens of the polygons that exist when DashOffset is set.
        /// </summary>
        int dashOffset;

        public Feature Feature { get { return this.obj; } }
        public bool ShowBoundingBox { set; get; }

		/// <summary>
		/// The setter casts to Feature, so a model of any other type throws InvalidCastException.
		/// It rebuilds the view but does not update z or t.
		/// </summary>
		public IModel Model
		{
			get { return obj; }
			set
			{
				if (value != obj)
				{
					obj = (Feature)value;
					UpdateView();
				}
			}
		}
		/// <summary>
		/// The value takes effect only on unselected tracks, when UpdatePolygonStyle runs at the
		/// next Draw.
		/// </summary>
		public override float Opacity {
            get { return opacity; }
            set
            {
                if (Opacity != value)
                {
                    opacity = value;
                    if (updating > 0)
                        invalidated = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets a flag indicating to use the labeling color
        /// instead of the colors assigned internally to the track objects.
        /// </summary>
        public bool UseLabelColor { get { return useLabelColor; } set { useLabelColor = value; } }

        /// <summary>
        /// Gets or sets the opacity of the labeling colors when UseLabelColor is set.
        /// </summary>
        public float LabelColorOpacity { get { return labelColorOpacity; } set { labelColorOpacity = value; } }

        public Color Color
        {
            get
            {
                return color;
            }
            set
            {
                if (!color.Equals(value))
                {
                    color = value;
                    if (updating > 0)
                        invalidated = true;
                }
            }
        }

		public int T { get { return t; } }
		public int Z { get { return z; } }

        public Axis HorizontalAxis
        {
            get { return horizontal; }
            set
            {
                if (horizontal != value)
                {
                    horizontal = value;
                    if (updating > 0)
                        invalidated = true;
                }
            }
        }

        public Axis VerticalAxis
        {
            get { return vertical; }
            set
            {
                if (vertical != value)
                {
                    vertical = value;
                    if (updating > 0)
                        invalidated = true;
                }
            }
        }
        /// <summary>
        /// Pen width of 0.2 in thin mode and 4 otherwise. UpdatePolygonStyle applies it to every
        /// polygon on each draw.
        /// </summary>
        public float LineWidth { get { return showThinTrack ? TrackView.DEFAULT_ANCHOR_SIZE_THIN : 4; } }
        /// <summary>
        /// The location map gets a larger marker (5 thin, 10 thick) than the plain track (1 thin, 6
        /// thick).
        /// </summary>
        public int FocusWidth    
        {   get 
            {
                if (ShowLocationMap > 0)
                    return showThinTrack ? FOCUS_WIDTH_LOCATION_MAP : 10;
                return showThinTrack ? 1 : 6; 
            }
        }
        public float MinimumLineCover
        {
            get { return showThinTrack ? TrackView.MINIMUM_COVER_THIN : TrackView.MINIMUM_COVER; }
        }
        /// <summary>
        /// Precedence runs location map first, then window == 1, then thin mode. For example,
        /// window 1 returns 2.0 whether or not the track is thin.
        /// </summary>
        public float MinimumCover
        {
            get 
            {
                if (ShowLocationMap > 0)
                    return (showThinTrack ? MINIMUM_COVER_LOCATION_MAP : 6.0f);
                if (window == 1)
                    return TrackView.MINIMUM_COVER_WINDOWSIZE_1;                
                else
                    if (showThinTrack)
                        return TrackView.MINIMUM_COVER_THIN;
                    else
                        return TrackView.MINIMUM_COVER;
            }
        }
        /// <summary>
        /// Used as the anchor cover of each capped segment and of the selected-time-point circles.
        /// </summary>
        public float MinimumAnchorSize
        {
            get
            {
                return (showThinTrack ? TrackView.DEFAULT_ANCHOR_SIZE_THIN :TrackView.DEFUALT_ANCHOR_SIZE);
            }            
        }


		public Color LabelColor
		{
			get { return labelColor; }
			set
			{
				if (!labelColor.Equals(value))
				{
					labelColor = value;
					if (updating > 0)
						invalidated = true;
				}
			}
		}

		/// <summary>
		/// Selection is not stored here. It is read from and written to the object explorer tree,
		/// and the getter returns false when there is no feature.
		/// </summary>
		public bool Selected
		{
			get { return obj == null ? false : MainForm.Instance.SVCellObjectExplorer.OthersTreeView.IsSelectedQuick(obj); }
			set
			{
				if(Selected != value && Model != null)
				{
					MainForm.Instance.SVCellObjectExplorer.SetSelected(this.Model, value);
					if (updating > 0)
						invalidated = true;

					UpdateView();        
				}
			}
		}
		
		public bool VisibleOnlyWhenSelected
		{
			get
			{
				return visibleOnlyWhenSelected;
			}
			set
			{
				if (visibleOnlyWhenSelected != value)
				{
					visibleOnlyWhenSelected = value;
					if (updating > 0)
						invalidated = true;
				}
			}
		}
		
		/// <summary>
		/// UpdatePolygons leaves the list empty when the gated filter rejects the feature or the
		/// view is hidden. The view then reports invisible, so HitTest, GetRegion and GetBounds
		/// return their empty results.
		/// </summary>
		public override bool Visible
		{
			// The view needs polygons and must not be hidden; then it is visible when selected
			// or when VisibleOnlyWhenSelected is off.
			get { return base.Visible && polygons != null && polygons.Count > 0 && polygons[0] != null && !hidden && (Selected || !VisibleOnlyWhenSelected); }
			set { base.Visible = value; }
		}

		/// <summary>
		/// Rebuilds the polygons on every set, even when the value is unchanged.
		/// </summary>
		public bool Hidden
		{
			get { return hidden; }
			set 
			{ 
				hidden = value;
                if (updating > 0)
                    invalidated = true;
                UpdateView();
            }
		}

        /// <summary>
        /// With no tag it returns true. Otherwise the tag must hold a boxed int: 1 gives false,
        /// while 2 or 255 give true.
        /// </summary>
        public bool DisplayLineage
        {
            get
            {
                if (this.obj == null || this.obj.Tags == null || !this.obj.Tags.Contains(TrajectoryDisplayModeTag))
                    return true;

                int val = (int)this.obj.Tags[TrajectoryDisplayModeTag];
                return (val & (int)TrajectoryOverlayMode_e.Lineage) != 0;
            }
        }

		System.Windows.Forms.Form IView.ContainerForm
		{ get { return controller != null ? controller.FindForm() : null; } }
		
		
      
        /// <summary>
        /// Gets whether the track should be shown.
        /// </summary>
        public bool ShowTrack
        {
            get
            {
                // With no tag the trajectory is shown. For example, a tag value of 2 (lineage
                // only) returns false, and 1 or 255 return true.
                if (this.obj == null || this.obj.Tags == null || !this.obj.Tags.Contains(TrajectoryDisplayModeTag))
                    return true;

                int val = (int)this.obj.Tags[TrajectoryDisplayModeTag];
                return (val & (int)TrajectoryOverlayMode_e.Trajectory) != 0;
            }
        }

        /// <summary>
        /// Gets whether the lineage should be shown.
        /// </summary>
        public bool ShowLineage
        {
            get
            {
                // Reads the same bit as DisplayLineage: 2 or 255 show the lineage links, and 1
                // hides them.
                if (this.obj == null || this.obj.Tags == null || !this.obj.Tags.Contains(TrajectoryDisplayModeTag))
                    return true;
                int val = (int)this.obj.Tags[TrajectoryDisplayModeTag];
                return (val & (int)TrajectoryOverlayMode_e.Lineage) != 0;
            }
        }


        public TrackingAnchorDisplayMode HideAnchors
        {
            get { return hideAnchors; }
            set
            {
                if (hideAnchors != value)
                {
                    hideAnchors = value;
                    if (updating > 0)
                        invalidated = true;
                }
            }
        }

        public bool ShowDefaultCurrentVertex
        {
            get { return showDefaultCurrentVertex; }
            set
            {
                if (showDefaultCurrentVertex != value)
                {
                    showDefaultCurrentVertex = value;
                    if (updating > 0)
                        invalidated = true;
                }
            }
        }
        /// <summary>
        /// Recomputes the effective window at once, but the polygons keep their old contents until
        /// the next UpdatePolygons.
        /// </summary>
        public int VisibleWindow
        {
            get { return externalWindow; }
            set
            {
                if (value != externalWindow)
                {
                    externalWindow = value;
                    RefreshWindow();
                    if (updating > 0)
                        invalidated = true;
                }
            }
        }


        public TrackColoringMode ColoringMode
        {
            get { return coloring; }
            set
            {
                if (value != coloring)
                {
                    coloring = value;
                    if (updating > 0)
                        invalidated = true;
                }
            }
        }

        public bool ShowThinTrack
        {
            get { return showThinTrack; }
            set
            {
                if (value != showThinTrack)
                {
                    showThinTrack = value;
                    if (updating > 0)
                        invalidated = true;
                }
            }
        }
        public bool FadeOut
        {
            get { return fadeOut; }
            set
            {
                if (value != fadeOut)
                {
                    fadeOut = value;
                    if (updating > 0)
                        invalidated = true;
                }
            }
        }

        /// <summary>
        /// Only the pens of the current polygons receive the new offset. Entries with a null
        /// polygon or pen are skipped.
        /// </summary>
        public int DashOffset
        {
            get { return dashOffset; }
            set
            {
                if (value != dashOffset)
                {
                    dashOffset = value;
                    for (int i = 0; i < polygons.Count; i++)
                        if (polygons[i] != null && polygons[i].Pen != null)
                            polygons[i].Pen.DashOffset = dashOffset;

                    if (updating > 0)
                        invalidated = true;
                }
            }
        }

        public bool ShowOnlyWhenActive
        {
            get { return showOnlyWhenActive; }
            set
            {
                if (value != showOnlyWhenActive)
                {
                    showOnlyWhenActive = value;
                    if (updating > 0)
                        invalidated = true;
                }
            }
        }

        /// <summary>
        /// UpdatePolygons interprets the values 1, 2 and 3. Any other positive value still enlarges
        /// the focus and covers, while the track is drawn normally.
        /// </summary>
        public int ShowLocationMap
        {
            get { return this.showLocationMap; }
            set 
            {
                if (value != showLocationMap)
                {
                    showLocationMap = value;
                    if (updating > 0)
                        invalidated = true;
                }
            }
        }

        public bool ShowGatedOnly
        {
            get { return showGatedOnly; }
            set
            {
                if (value != showGatedOnly)
                {
                    showGatedOnly = value;
                    if (updating > 0)
                        invalidated = true;
                }
            }
        }

        public bool ShowMinimaMaxima
        {
            get { return showMinimaMaxima; }
            set
            {
                if (value != showMinimaMaxima)
                {
                    showMinimaMaxima = value;
                    if (updating > 0)
                        invalidated = true;
                }
            }
        }

        //Z,T to color map
        Hashtable trackPtColors = null;
        /// <summary>
        /// Maps an int time index to a boxed Color and is created on first access. Removing a key
        /// means "no label color" for that time point.
        /// </summary>
        public Hashtable TrackPtColors
        {
            get 
            {
                if (trackPtColors == null)
                    trackPtColors = new Hashtable();
                return trackPtColors;
            }
        }


	    /// <summary>
	    /// Only stored and exposed here; nothing in this class reads the list.
	    /// </summary>
	    public List<int> SelectedTimePoints
	    {
	        get { return this.selectedTimePoints; }
	        set { this.selectedTimePoints = value; }
	    }



        /// <summary>
        /// Z and T are truncated from the feature location, so T 3.7 becomes 3; a null feature
        /// gives 0 and 0.
        /// </summary>
        public TrackView(Feature obj)
		{
			this.obj = obj;
			z = obj == null ? 0 : (int)obj.Location.Z;
			t = obj == null ? 0 : (int)obj.Location.T;
            
			Init();
		}

		/// <summary>
		/// Recreates the polygon list before filling it, since Cleanup leaves it null.
		/// </summary>
		void Init()
		{
			polygons = new List<Polygon>();
			UpdatePolygons();
		}

        /// <summary>
        /// Both shared styles use unfilled square anchors with a minimum cover of 2.0. The thick
        /// style has width 6 and line cover 0.2; the thin style has width 3 and line cover 0.05.
        /// </summary>
        static TrackView()
        {
            BaseStyleThick = new Vertex();
            BaseStyleThick.AnchorStyle = AnchorStyle.Square;
            BaseStyleThick.Fill = false;

            BaseStyleThick.Width = TrackView.VERTEX_WIDTH_FOR_ANCHORS;
            BaseStyleThick.MinimumLineCover = 0.2f;
            BaseStyleThick.MinimumCover = TrackView.MINIMUM_COVER_WINDOWSIZE_1;

            BaseStyleThin = new Vertex();
            BaseStyleThin.AnchorStyle = AnchorStyle.Square;
            BaseStyleThin.Fill = false;
            BaseStyleThin.Width = TrackView.VERTEX_WIDTH_FOR_ANCHORS_THIN;
            BaseStyleThin.MinimumLineCover = 0.05f;
            BaseStyleThin.MinimumCover = TrackView.MINIMUM_COVER_WINDOWSIZE_1;
        }

		#region IView Members

		void IView.Close()
		{
			Dispose();
		}

		#endregion

        /// <summary>
        /// The finally block runs the base cleanup even if disposing a polygon throws. The null
        /// list then signals Resurrect to rebuild.
        /// </summary>
        protected override void  Cleanup()
		{
			try
			{
			    if(polygons != null)
				{
					foreach(Polygon polygon in polygons)
						polygon.Dispose();
					polygons = null;
				}

                if (focus != null)
                    focus.Dispose();
            }
			finally
			{
				base.Cleanup();
			}
		}

		/// <summary>
		/// Does nothing for a live view. Otherwise it recreates the polygon list that Cleanup
		/// cleared, then restores the base state.
		/// </summary>
		public override void Resurrect()
		{
			if (!IsDisposed) return;

			Init();
			base.Resurrect();
		}

        /// <summary>
        /// For example, externalWindow 0 with t = 4 gives window 5, so the filter T &lt;= t -
        /// window (T &lt;= -1) skips nothing and the whole history up to t is shown. externalWindow
        /// 3 with t = 10 skips T &lt;= 7 and shows 8 to 10.
        /// </summary>
        protected void RefreshWindow()
        {
            if (externalWindow == 0)
                window = t + 1;
            else
                window = externalWindow;
        }
        /// <summary>
        /// Only a change of t rebuilds the polygons, because their geometry does not depend on z.
        /// The z value is just stored.
        /// </summary>
        public void SetZT(int z, int t, bool refresh)
        {
            if (this.t != t)
            {
                this.t = t;
                RefreshWindow();
                UpdateView(refresh);
            }
            this.z = z;
        }
        public void UpdateView() {UpdateView(true);}
		/// <summary>
		/// Passing false rebuilds the geometry without invalidating the controls, which is how the
		/// hit and bounds queries use it.
		/// </summary>
		public void UpdateView(bool refresh)
		{
            UpdatePolygons();
            if(refresh)
				UpdateControls();
		}

		public void UpdateModel()
		{
		}

		/// <summary>
		/// Syncing the time first makes the test run against the polygons for the queried t.
		/// Segments are tried in order, and the focus vertex last.
		/// </summary>
		public override bool HitTest(PointF pt, int z, int t, float scale, float minTarget)
		{
			SetZT(z, t, false);
			if (!Visible) return false;

			for (int i = 0; i < polygons.Count; i++)
				if (polygons[i].HitTest(pt, scale, minTarget)) return true;
			return focus != null && focus.HitTest(pt, z, t, scale, minTarget);
		}

		/// <summary>
		/// Indexing polygons[0] depends on Visible, which has already checked that the list is
		/// non-empty and its first entry is not null.
		/// </summary>
		public override Region GetRegion(int z, int t, float scale)
		{
			SetZT(z, t, false);
			if (!Visible)
			{
				Region vis = new Region();
				vis.MakeEmpty();
				return vis;
			}

			Region rgn = polygons[0].GetRegion(z, t, scale);
			for (int i = 1; i < polygons.Count; i++)
				rgn.Union(polygons[i].GetRegion(z, t, scale));
			if (focus != null)
				rgn.Union(focus.GetRegion(z, t, scale));
			return rgn;
		}


		/// <summary>
		/// Starts from the "no rectangle" value and widens it with each polygon's bounds, then the
		/// focus bounds.
		/// </summary>
		public override RectangleF GetBounds(int z, int t, float scale)
		{
			SetZT(z, t, false);
			if (!Visible)
				return DrawUtil.NaRectF;
				
			RectangleF rect = DrawUtil.NaRectF;
			for (int i = 0; i < polygons.Count; i++)
				rect = DrawUtil.Frame(rect, polygons[i].GetBounds(scale));
			if (focus != null)
				rect = DrawUtil.Frame(rect, focus.GetBounds(scale));
			return rect;
		}

		/// <summary>
		/// GetBounds both syncs t and rejects draws outside the clip. The style pass runs before
		/// any painting, so selection changes show without a rebuild.
		/// </summary>
		public override bool Draw(Graphics g, RectangleF clip, int z, int t, float scale)
		{			
			if (!clip.IntersectsWith(GetBounds(z, t, scale))) return false;

            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighSpeed;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Low;

            UpdatePolygonStyle();

            // Max min are drawn first so they are behind track lines
            if (maxima != null) maxima.Draw(g, clip, z, t, scale);
            if (minima != null) minima.Draw(g, clip, z, t, scale);

            for (int i = 0; i < polygons.Count; i++)
				polygons[i].Draw(g, clip, z, t, scale);
			
            if (focus != null)
				focus.Draw(g, clip, scale);

            // Clamps the field t into the track's time range before the lookup. For example, with
            // a range of 5 to 20, a t of 25 becomes 20.
            if (ShowBoundingBox )
            {
                ZTRange trackRange = obj.GetTrackRange();
                Range reqTrange = trackRange.T;
                if ( t < reqTrange.Min )
                    t = reqTrange.Min;
                else if ( t > reqTrange.Max )
                   t = reqTrange.Max;

                RectangleF boundingRect = obj.GetTrajectoryPointAt(t).GetBoundingBox();
                boundingBox = new Polygon(boundingRect) { Color = Color.Red, Closed = true };
                boundingBox.Draw(g, clip, z, t, scale);                
            }

			return true;
		}

        /// <summary>
        /// During a batch nothing happens. Otherwise it rebuilds, then invalidates the controller
        /// over the bounds computed at z 0, t 0 and scale 1.
        /// </summary>
        public override void InvalidateControls()
        {
            if (updating > 0)
                return;
            UpdatePolygons();
            if (controller != null)
                controller.Invalidate(GetBounds(0, 0, 1.0f));
        }

        public override void InvalidateControls(RectangleF area)
        { 
            if (updating > 0) return;
			UpdatePolygons();
			if (controller != null)
				controller.Invalidate(area);
		}



        ////////////////////////////////////////////////////////////////////////////
        // End of public methods
        ////////////////////////////////////////////////////////////////////////////

        protected bool isDescendantInScope(Feature node)
        {
            // Recurses through Child1 and Child2 and is true when any descendant's trajectory
            // spans t. For example, a child with head T 10 and tail T 15 and t = 12 returns true.
            // The recursion depth equals the lineage depth.
            if (node == null)
                return false;
            if ((node.Child1 != null && node.Child1.TrajectoryHeadCached.Location.T <= t && node.Child1.TrajectoryTail.Location.T >= t) ||
                (node.Child2 != null && node.Child2.TrajectoryHeadCached.Location.T <= t && node.Child2.TrajectoryTail.Location.T >= t))
                return true;
            return isDescendantInScope(node.Child1) || isDescendantInScope(node.Child2);
        }

        /// <summary>
        /// True when node.Location.T &lt;= t &lt;= T of the last trajectory point that has an XY
        /// location.
        /// </summary>
        protected bool isNodeInScope(Feature node)
        {
            // Walks back from the cached tail past points without XY. For example, if the tail at
            // T 12 has none but T 9 has one, the upper bound becomes 9.
            Feature head = node.TrajectoryTailCached; // last point
            while (head != null && DrawUtil.IsNaPoint(head.XYLocation)) // features with no lineage
                head = head.Predecessor;

            // With a node at T 3, a last XY point at T 9 and t = 6, the node is in scope without
            // the descendant search.
            if (node.Location.T <= t && head != null && head.Location.T >= t)
                return true;
            // This is a large-scale search over the entire tree
            // so it only should be invoked when the user explicitly
            // wants to see a lineage
            return DisplayLineage && isDescendantInScope(node);
        }

        /// <summary>
        /// Checks only the ancestors through the Parent chain, never the node itself, and stops at
        /// the first selected ancestor.
        /// </summary>
        protected bool isNodeTreeSelected(Feature node)
        {
            if (node == null)
                return false;
            if (node.Parent != null && MainForm.Instance.SVCellObjectExplorer.IsSelected(node.Parent))
                return true;
            return isNodeTreeSelected(node.Parent);
        }

        #region private methods
		/// <summary>
		/// Rebuilds all geometry for the current t: the old focus and polygons are disposed, and
		/// the minima/maxima are dropped. It then fills the list by mode, and an empty list makes
		/// the view invisible.
		/// </summary>
		void UpdatePolygons()
		{
			// While disposed or inside a batch, the previous polygons and focus stay as they are.
			if (IsDisposed || updating > 0) 
                return;
			if (focus != null)
			{
				focus.Dispose();
				focus = null;
			}
			foreach (Polygon p in polygons)
				p.Dispose();

			polygons.Clear();

            if (minima != null) minima = null;
            if (maxima != null) maxima = null;
            
            // add multi-purpose viewer overlay
            Polygon polyMulti;
            FeatureOverlay2 foL; FeatureOverlay2 foR;
            double theDistance;
            double multiY;

            // A feature without a "Gated" tag in gated-only mode leaves the list empty, so Visible
            // turns false.
            if (showGatedOnly && !obj.Tags.Contains("Gated"))
                return;

            if (this.hidden)
                return;

            // Each location-map mode adds one empty polygon so Visible stays true, and lets the
            // focus vertex carry the visible marker.
            if (ShowLocationMap > 0)
            {
                if (ShowLocationMap == (int)TrajectoryOverlayMode_e.Trajectory)
                {
                    polygons.Add(new Polygon());
                    PointF start = new PointF((float)this.obj.TrajectoryHeadCached.Location.X, (float)this.obj.TrajectoryHeadCached.Location.Y);
                    UpdateActiveVertex(start, this.obj.TrajectoryHeadCached);
                    return;
                }
                if (ShowLocationMap == (int)TrajectoryOverlayMode_e.Lineage)
                {
                    polygons.Add(new Polygon());
                    PointF end = new PointF((float)this.obj.TrajectoryTail.Location.X, (float)this.obj.TrajectoryTail.Location.Y);
                    UpdateActiveVertex(end, this.obj.TrajectoryTail);
                    return;
                }
                // A LocMapX below zero means no marker. LocMapY is read only when X is at least 0,
                // and both tags must hold boxed doubles.
                if (ShowLocationMap == 3)
                {
                    if (this.obj.Tags.Contains("LocMapX"))
                    {
                        theDistance = (double)this.obj.Tags["LocMapX"];
                        if (theDistance >= 0)
                        {
                            multiY = (double)this.obj.Tags["LocMapY"];

                            polygons.Add(new Polygon());
                            UpdateActiveVertex( new PointF((float)theDistance, (float)multiY), this.obj);
                        }
                    }
                    return;
                }
            }

            // An empty placeholder keeps the view counted as visible while nothing is drawn.
            if (!this.ShowTrack)
            {
                polygons.Add(new Polygon());
                return;
            }
            
            // When there is no tail with XY, or the feature is out of scope with windowing on (or
            // showOnlyWhenActive), only the placeholder is added and no focus is placed.
            Feature tailWithXY = this.obj.TrajectoryTailWithXY; 
            if (tailWithXY == null || (!isNodeInScope(this.obj) && (this.window > -1 || showOnlyWhenActive)) )
            {
                polygons.Add(new Polygon());
                return;
            }
            
            // note:loop from head to tail is the reverse direction of object chain
            
            // skip until reach down to the window
            Feature node = this.obj;

            Polygon poly = null;
            List<PointF> points = new List<PointF>();
            PointF fpt;
			// Walks the successor chain from the feature. With windowing on, it stops at the first
			// node out of scope and skips nodes at or before t - window; for example, window 3 and
			// t = 10 skip T 7 and keep T 8.
			while (node != null)
			{
				if (window > -1)
				{
					if (!isNodeInScope(node)) break;
					if (window > 0 && node.Location.T <= t - window)
					{
						node = node.Successor;
						continue;
					}
				}
				// This writes the computed color back onto the model node, not just onto the
				// overlay.
				node.Color = GetSegmentColor(node);

				fpt = new PointF(node.GetCoordinateFloat(HorizontalAxis),
					node.GetCoordinateFloat(VerticalAxis));
				if (DrawUtil.IsNaPoint(fpt))
				{
					node = node.Successor;
					continue;
				}

				// A segment is closed at the current time, or for nodes other than the first one
				// at the end of the chain, after every point under Constant, Label or Surv
				// coloring, or where the next node's tracking state differs.
				points.Add(fpt);

                // this is where we end a polygon for the point state change possiblity, or at the end of the current view
                if (node.Location.T == t || ( node != this.obj && (node.Successor == null || coloring == TrackColoringMode.Constant || coloring == TrackColoringMode.Label || coloring == TrackColoringMode.Surv || node.Successor.TrackingState != node.TrackingState)))
                    CapSegment(points, node);

				// Stops at the last node with XY, so later nodes without coordinates are never
				// visited.
				if (node == tailWithXY) break;

                node = node.Successor;
			}
            // Caps the remaining points with the tail. A single leftover point adds nothing once
            // another segment exists.
            CapSegment( points, tailWithXY);

            // Fading needs at least 2 lines in total across all segments.
            if (FadeOut)
            {
                int numLines = 0;
                for (int i = 0; i < this.polygons.Count; i++)
                    numLines += this.polygons[i].LineCount;
                if( numLines > 1)
                {
                    // For example, with 4 lines start is 0.25 and fix is 0.2. After each polygon,
                    // start grows by (its LineCount + 1) × 0.2.
                    float start = (float)1.0f/numLines;
                    float fix = (float)1.0f/(numLines+1);
                    for( int i = 0; i < this.polygons.Count; i++)
                    {
                        this.polygons[i].SetWholeFade(start, fix);
                        start += (this.polygons[i].LineCount+1) * fix;
                    }
                }
            }
            // Joins each probe's position at t. If any probe lacks a point or has no XY, the whole
            // outline is dropped. With at least 3 lines, a green polygon through the line
            // midpoints is added as well.
            if (this.obj.Tags["multiProbeList"] is ArrayList)
            {
                polyMulti = new Polygon();
                bool add = true;
                foreach (Feature fsMulti in this.obj.Tags["multiProbeList"] as ArrayList)
                {
                    node = fsMulti.GetTrajectoryPointAt(this.t);
                    if (node == null || DrawUtil.IsNaPoint(node.CachedXYLocation))
                    {
                        add = false;
                        break;
                    }
                    polyMulti.Add(node.CachedXYLocation);
                }
                if (add)
                {
                    polygons.Add(polyMulti);
                    if (polyMulti.LineCount >= 3)
                    {
                        Polygon polyMultiText = new Polygon();
                        polyMultiText.Color = Color.Green;
                        foreach (Line line in polyMulti.GetLines())
                            polyMultiText.Add(line.MidPoint);
                        polygons.Add(polyMultiText);
                    }
                }
            }

            
            // Features whose field has depth greater than 1 use the physical-unit centroid lookup;
            // the others use the trajectory point.
            if (this.ShowMinimaMaxima)
            {
                if (this.obj.Field.BaseDepth > 1)
                    UpdateMinimaMaxima3D();
                else
                    UpdateMinimaMaxima();
            }
            // A negative window links the tail to the head's children in white. A positive window
            // links them only when Child1 starts at the current T, colored by each child's top
            // overlay fill. A window of 0 adds no links.
            if (this.ShowLineage)
            {                
                if (window < 0 )
                {
                    if (this.obj.TrajectoryHeadCached.Child1 != null)
                    {
                        poly = new Polygon();
                        poly.Points = new PointF[] { obj.TrajectoryTail.LastXYLocation, this.obj.TrajectoryHeadCached.Child1.LastXYLocation };
                        poly.Color = Color.White;
                        polygons.Add(poly);
                    }
                    if (this.obj.TrajectoryHeadCached.Child2 != null)
                    {
                        poly = new Polygon();
                        poly.Points = new PointF[] { obj.TrajectoryTail.LastXYLocation, this.obj.TrajectoryHeadCached.Child2.LastXYLocation };
                        poly.Color = Color.White;
                        polygons.Add(poly);
                    }
                }
                else if (window > 0 && this.obj.Child1 != null && this.obj.Child1.T == T ) 
                {
                    // The fill color is used only when the top view is a FeatureOverlay2 with a
                    // non-empty fill; otherwise the link is white.
                    if (this.obj.Child1 != null)
                    {
                        poly = new Polygon();
                        poly.Points = new PointF[] { obj.TrajectoryTail.LastXYLocation, this.obj.Child1.LastXYLocation };
                        foL = ViewManager.Instance.GetTopView(this.obj.Child1) as FeatureOverlay2;
                        // Make child of the overlay color
                        poly.Color = ((foL != null ) && (!foL.FillColor.IsEmpty))? foL.FillColor : Color.White;
                        polygons.Add(poly);
                    }
                    if (this.obj.Child2 != null)
                    {
                        poly = new Polygon();
                        poly.Points = new PointF[] { obj.TrajectoryTail.LastXYLocation, this.obj.Child2.LastXYLocation };
                        foR = ViewManager.Instance.GetTopView(this.obj.Child2) as FeatureOverlay2;
                        // Make child of the overlay color
                        poly.Color = ((foR != null) && (!foR.FillColor.IsEmpty))? foR.FillColor : Color.White; 
                        polygons.Add(poly);
                    }
                }
            }

            // Runs a second pass with the same scope and window rules, adding a half-opaque circle
            // at every selected time point. Unlike the first pass, it does not stop at the tail
            // with XY.
            node = this.obj;
            while (node != null)
            {
                if (window > -1)
                {
                    if (!isNodeInScope(node))
                        break;
                    if (window > 0 && node.Location.T <= t - window)
                    {
                        node = node.Successor;
                        continue;
                    }
                }
                PointF pointF = new PointF(node.GetCoordinateFloat(HorizontalAxis), node.GetCoordinateFloat(VerticalAxis));
                if (DrawUtil.IsNaPoint(pointF))
                {
                    node = node.Successor;
                    continue;
                }
                if (node.Selected)
                {
                    Polygon item = new Polygon();
                    PointF pointF2 = new PointF(pointF.X, pointF.Y);
                    item.Points = new PointF[]
				    {
					    pointF2
				    };
                    item.AnchorsStyle = AnchorStyle.Circle;
                    item.MinimumAnchorCover = MinimumAnchorSize;
                    item.FillOpacity = 0.5f;
                    item.Opacity = 0.5f;
                    polygons.Add(item);
                }
                node = node.Successor;
            }
            // Rebuilt on every pass, even when ShowBoundingBox is off.
            this.boundingBox = new Polygon(obj.GetOutline())
            {
                Color = Color.LightGreen
                ,
                Closed = true
            };
		}

        private void UpdateMinimaMaxima()
        {
            // Measurements are keyed by the sample of the trajectory head and read at the current
            // T.
            int sampleId = DataManager.Instance.GetSampleID(obj.TrajectoryHeadCached);
            double[] maxminCount = DataManager.Instance.GetValuesAt( new string[] { "Polar Local Max Radii", "Polar Local Min Radii" }, sampleId,0.0, 0, T );
            // Counts are rounded to the nearest integer, so 2.9999 becomes 3.
            int numMax = (int)(maxminCount[0]+.5);
            int numMin = (int)(maxminCount[1]+.5);
            PointF pt;
            
            if (numMax + numMin > 0)
            {
                // Names are interleaved as radius, then angle. For 2 maxima and 1 minimum the
                // order is MaxR0, MaxA0, MaxR1, MaxA1, MinR0, MinA0.
                List<string> names = new List<string>((numMin + numMin) * 2);
                for (int i = 0; i < numMax; i++)
                {
                    names.Add(String.Format(TrackView.MAX_RADIUS_MEASUREMENT_NAME, i) );
                    names.Add(String.Format(TrackView.MAX_ANGLE_MEASUREMENT_NAME, i));
                }
                for (int i = 0; i < numMin; i++)
                {
                    names.Add(String.Format(TrackView.MIN_RADIUS_MEASUREMENT_NAME, i));
                    names.Add(String.Format(TrackView.MIN_ANGLE_MEASUREMENT_NAME, i));
                }
                double[] maxmin = DataManager.Instance.GetValuesAt(names, sampleId, 0, T);
                pt = obj.GetTrajectoryPointAt( T ).XYLocation;
                maxima = new Polygon();
                maxima.Pen = MAXIMA_COLOR;
                int j;
                // Each pair becomes a spoke from the center. For example, r 5 at 90 degrees ends
                // near (pt.X, pt.Y + 5). Adding center then tip produces alternating points.
                for ( j = 0; j + 1 < numMax * 2; j += 2)
                {
                    double r = maxmin[j];
                    double deg = maxmin[j + 1] * CONVERT_DEGREES_TO_RADIANS;
                    PointF tempP = new PointF(((float)(r * Math.Cos(deg))) + pt.X,
                        ((float)(r * Math.Sin(deg))) + pt.Y);
                    maxima.Add(pt);
                    maxima.Add(tempP);
                }
              
                minima = new Polygon();
                minima.Pen = MINIMA_COLOR;
                // Continues from the index where the maxima stopped, so the minima consume the
                // rest of the values.
                for (; j + 1 < maxmin.Length; j += 2)
                {
                    double r = maxmin[j];
                    double deg = maxmin[j + 1] * CONVERT_DEGREES_TO_RADIANS;
                    PointF tempP = new PointF(((float)(r * Math.Cos(deg))) + pt.X,
                        ((float)(r * Math.Sin(deg))) + pt.Y);
                    minima.Add(pt);
                    minima.Add(tempP);
                }
            }
            
        }

        private void UpdateMinimaMaxima3D()
        {
            int sampleId = DataManager.Instance.GetSampleID(obj.TrajectoryHeadCached);
            // Unlike the 2D path, the counts come from the "(cnt)" measurements.
            double[] maxminCount = DataManager.Instance.GetValuesAt(new string[] { "Polar Local Max Radii (cnt)", "Polar Local Min Radii (cnt)" }, sampleId, 0.0, 0, T);
            int numMax = (int)(maxminCount[0] + .5);
            int numMin = (int)(maxminCount[1] + .5);
            PointF pt;
            if ( numMax + numMin > 0)
            {
                List<string> names = new List<string>((numMin + numMin) * 2);
                // The suffix is appended only when the field has an XY unit; without one the
                // measurement names stay bare.
                string suffix = "";
                if (obj.Field.BaseRes.XYUnit != DistanceUnit.None)
                    suffix = " (" + FourRes.Abbreviate(obj.Field.BaseRes.XYUnit) + ")";
                double[] centroidXY = DataManager.Instance.GetValuesAt(new string[] { "Polar Centroid X " + suffix, "Polar Centroid Y " + suffix }, sampleId, 0.0, 0, T);
                string nameMeas = "";
                for (int i = 0; i < numMax; i++)
                {
                    nameMeas = String.Format(TrackView.MAX_RADIUS_MEASUREMENT_NAME, i);
                    nameMeas = nameMeas + suffix;
                    names.Add(nameMeas); // slice max radii likely to be physical
                    nameMeas = String.Format(TrackView.MAX_ANGLE_MEASUREMENT_NAME, i);
                    nameMeas = nameMeas + " (deg)";
                    names.Add(nameMeas);
                }
                for (int i = 0; i < numMin; i++)
                {
                    nameMeas = String.Format(TrackView.MIN_RADIUS_MEASUREMENT_NAME, i);
                    nameMeas = nameMeas + suffix;
                    names.Add(nameMeas); // slice min radii likely to be physical
                    nameMeas = String.Format(TrackView.MIN_ANGLE_MEASUREMENT_NAME, i);
                    nameMeas = nameMeas + " (deg)";
                    names.Add(nameMeas);
                }
                // The X resolution converts physical values to pixels on both axes.
                double pixelSize = obj.Field.BaseRes.XRes;
                double[] maxmin = DataManager.Instance.GetValuesAt(names, sampleId, 0, T);
                // For example, a centroid X of 12.0 with XRes 0.5 gives 24 pixels; radii below are
                // divided the same way.
                pt = new PointF( (float) (centroidXY[0]/pixelSize) , (float) (centroidXY[1]/pixelSize));
                maxima = new Polygon();
                maxima.Pen = MAXIMA_COLOR;
                int j;
                for (j = 0; j + 1 < numMax * 2; j += 2)
                {
                    double r = maxmin[j]/pixelSize;
                    double deg = maxmin[j + 1] * CONVERT_DEGREES_TO_RADIANS;
                    PointF tempP = new PointF(((float)(r * Math.Cos(deg))) + pt.X,
                        ((float)(r * Math.Sin(deg))) + pt.Y);
                    maxima.Add(pt);
                    maxima.Add(tempP);
                }

                minima = new Polygon();
                minima.Pen = MINIMA_COLOR;
                for (; j + 1 < maxmin.Length; j += 2)
                {
                    double r = maxmin[j]/pixelSize;
                    double deg = maxmin[j + 1] * CONVERT_DEGREES_TO_RADIANS;
                    PointF tempP = new PointF(((float)(r * Math.Cos(deg))) + pt.X,
                        ((float)(r * Math.Sin(deg))) + pt.Y);
                    minima.Add(pt);
                    minima.Add(tempP);
                }
            }
        }
		
		/// <summary>
		/// Turns the collected points into one colored segment ending at the given node and may
		/// place the focus there. It then keeps only the last point so the next segment starts
		/// where this one ended.
		/// </summary>
		private void CapSegment(List<PointF> points, Feature end)
		{
			// A lone point that continues an earlier segment would only repeat that segment's end,
			// so it is skipped. A lone point as the first entry still produces a polygon.
			if (points.Count == 0 || (points.Count == 1 && polygons.Count > 0)) return;

			// A null end falls back to the feature itself for coloring and the time check.
			if (end == null) end = obj;

			Polygon poly = new Polygon();
			poly.Points = points.ToArray();
			poly.Color = GetSegmentColor(end);

			// In StartDisplay mode the shared base style is recolored to this segment and assigned
			// as the segment's vertex style.
			if(hideAnchors == TrackingAnchorDisplayMode.StartDisplay)//StartDisplay
			{
                TrackView.BaseStyleThin.Color = poly.Color;
                TrackView.BaseStyleThick.Color = poly.Color;
                Vertex baseStye = showThinTrack ? TrackView.BaseStyleThin : TrackView.BaseStyleThick;
                if (Selected)
                {
                    poly.VertexStyle.MinimumCover *= TrackView.SELECTED_SIZE_INCREASE;
                    poly.VertexStyle.MinimumLineCover *= TrackView.SELECTED_SIZE_INCREASE;
                    poly.VertexStyle.Width = (int)(poly.VertexStyle.Width * TrackView.SELECTED_SIZE_INCREASE);
                }
                poly.VertexStyle = baseStye;
				// Hiding the first vertex of every segment after the first avoids a second anchor
				// on the joint with the previous segment.
				if (polygons.Count > 0 && poly.LineCount > 0)
					poly.Vertices[0].Visible = false;
				// At the current time, the segment's own last anchor is hidden and the focus
				// vertex is placed at its location instead.
				if (end.Location.T == t)
				{
					Vertex vertex = poly.Vertices[poly.Vertices.Length - 1];
					vertex.Visible = false;

                    UpdateActiveVertex(vertex.Location, end);			
				}
			}
			else if (end.Location.T == t)
				UpdateActiveVertex(points[points.Count - 1], end);

            poly.MinimumAnchorCover = MinimumAnchorSize;
            
			polygons.Add(poly);
			// For example, points [a, b, c] become [c], which becomes the first point of the next
			// segment.
			points.RemoveRange(0, points.Count-1);
		}

		/// <summary>
		/// Reapplies line and cover styles to all polygons on every draw. Vertex covers use
		/// Math.Max, so they only grow and never shrink.
		/// </summary>
		private void UpdatePolygonStyle()
		{
			// Selected tracks are drawn fully opaque with covers raised by 1.5, so a thick line
			// cover of 0.4 becomes 0.6.
			if(obj != null && Selected)
			{
				for(int i=0; i<polygons.Count; i++)
				{
					Polygon poly = polygons[i];
					poly.Closed = false;
					poly.Pen.Width = LineWidth;
					poly.Opacity = 1.0f;
					// White polygons are lineage links and keep their color. Other polygons take a
					// lighter shade of the head's color.
					if (coloring == TrackColoringMode.StateUnmatched)
						if (poly.Color != Color.White)
							poly.Color = ControlPaint.Light(Feature.TrajectoryHeadCached.Color);
					poly.MinimumLineCover = MinimumLineCover * TrackView.SELECTED_SIZE_INCREASE;

					foreach(Vertex vertex in poly.Vertices)
						vertex.MinimumCover = Math.Max(vertex.MinimumCover, MinimumCover * TrackView.SELECTED_SIZE_INCREASE);       
				}		
			}
			else
			{
				// Unselected tracks take the view's Opacity and the unscaled covers.
				for(int i = 0; i < polygons.Count; i++)
				{
					Polygon poly = polygons[i];
					poly.Closed = false;
					poly.Pen.Width = LineWidth;
					poly.MinimumLineCover = MinimumLineCover;
					poly.Opacity = Opacity;
					foreach(Vertex vertex in poly.Vertices)
						vertex.MinimumCover = Math.Max(vertex.MinimumCover, MinimumCover);
				}
			}
		}

		/// <summary>
		/// Each block below can override the values set before it, in this order: base look,
		/// learned radius, location map or label color, selection cover, gated diamond, and finally
		/// CurrentOnly.
		/// </summary>
		private void UpdateActiveVertex(PointF loc, Feature current)
		{
			// Reuses the existing focus unless it is missing or disposed, so repeated calls in one
			// rebuild only move it.
			if (focus == null || focus.IsDisposed) focus = new Vertex(loc); else focus.Location = loc;
			focus.AnchorStyle = AnchorStyle.Circle;
			focus.Width = FocusWidth;
            // The marker width is twice the tag value, which must be a boxed int. For example, 7
            // gives a width of 14.
            if (!ShowDefaultCurrentVertex && this.Model.Tags.Contains("SoftTrackLearnedRadius"))
            {
                focus.Width = 2 * (int)this.Model.Tags["SoftTrackLearnedRadius"];
            }
			focus.MinimumCover = MinimumCover;
            focus.MinimumLineCover = (showThinTrack ? DEFAULT_ANCHOR_SIZE_THIN : 0.5f);
            focus.Opacity = 0.5f;
            // Lime marks the current point only with the default marker and a window other than 1;
            // otherwise the segment color is used.
            focus.Color = (ShowDefaultCurrentVertex && window != 1) ?  System.Drawing.Color.Lime : GetSegmentColor(current); // initial state
			focus.FillColor = Color.Empty;
			focus.Fill = false;
            // The location map uses a filled, 0.8-opaque marker in the segment color.
            if (this.ShowLocationMap > 0)
            {
                focus.Fill = true;
                focus.Color = GetSegmentColor(current);
                focus.FillColor = focus.Color;
                focus.Opacity = 0.8f;
                focus.Width = this.FocusWidth;
            }
            else if (useLabelColor)
            {
                focus.FillColor = this.GetTrackPtColor( (int)(current.Location.T) );
                
                if ( !focus.FillColor.IsEmpty )
                {
                    focus.Fill = true;
                    focus.Color = focus.FillColor;
                    focus.Opacity = 0.5f;
                }
                else
                {
                    focus.FillColor = Color.LightGray;
                    focus.Color = Color.LightGray;
                }
            }
			
			// The covers below are set only for the location map, filled or selected markers, or
			// thin tracks; otherwise the cover stays at the value set earlier.
			focus.Selected = Selected;
            if (this.ShowLocationMap > 0)
            {
                focus.MinimumCover = MinimumCover;
            }
            else if (focus.Fill || focus.Selected)
            {
                focus.MinimumCover = MinimumCover;
            }
            else if(showThinTrack )
            {
                focus.MinimumCover =  MinimumCover;
            } // otherwise don't bother covering 95% of our overlay before-hand

			// The "Gated" tag holds the time index, and only at that T does the marker become an
			// orange filled diamond with cover 5.
			if (showGatedOnly && obj.Tags.Contains("Gated") && T == (int)obj.Tags["Gated"] )
			{
				focus.AnchorStyle = AnchorStyle.Diamond;
				focus.Fill = true;
				focus.Color = Color.Orange;
				focus.FillColor = focus.Color;
				focus.Opacity = 0.9f;
				focus.MinimumCover = 5.0f;
			}
			
			// In CurrentOnly mode, window 1 keeps the marker with its cover, while any other
			// window hides it by setting opacity to 0.
			if(ShowLocationMap == 0 && hideAnchors == TrackingAnchorDisplayMode.CurrentOnly)
			{
				if(window == 1)
					focus.MinimumCover = MinimumCover;
				else
					focus.Opacity = 0;
			}
		}

        /// <summary>
        /// The result depends on both the node and the current coloring mode.
        /// </summary>
        public Color GetSegmentColor(Feature obj)
        {
            return DravoNia.Imaging.TrackColoring.GetSegmentColor(obj, coloring);
        }

        /// <summary>
        /// Does nothing when there is no feature or the field's decision label manager has no
        /// labels.
        /// </summary>
        public void AutoUpdateTrackPtColors()
        {            
            //assume highest-level parent has correct colors,
            // might not apply color if track is not a parent node
            if (this.Feature == null)
                return;
            ObjectLabelManager manager = DataManager.Instance.GetDecisionLabelManager(this.Feature.Field);
            if (manager == null || manager.LabelTable.Count <= 0)
                return;
            Feature parent = this.Feature.TrajectoryHeadCached;
            Feature head;
            ObjectLabel label;
            // For ungated labeling, each time point gets its own label color, or is cleared when
            // it has no label. Every call refreshes the controls, once per point.
            if (manager.Type == LabelingType.Ungated)
            {
                for (head = parent; head != null;
                    head = head.Successor)
                {
                    label = manager.GetLabel(head);
                    if ( label == null )
                        SetTrackPtColor( (int)head.Location.T, Color.Empty );
                    else
                        SetTrackPtColor( (int)head.Location.T, label.Color); 
                }
                return;
            }
            
            // For other labeling types, the head's label colors the whole trajectory, or clears it
            // when the head has no label.
            ObjectLabel firstLabel = manager.GetLabel(parent);
            SetTrajectoryColor(  firstLabel == null ? Color.Empty : firstLabel.Color );
            return; 
        }

        /// <summary>
        /// Sets the color of every time point of the trajectory,
        /// or clears those colors when the given color is empty.
        /// </summary>
        /// <param name="color">the trajectory color;</param>
        public void SetTrajectoryColor(Color color)
        {
            // Does nothing when there is no feature.
            if (this.Feature == null)
                return;

            // The range is inclusive: a head at T 4 and a tail at T 9 give 6 entries.
            int head = (int)this.Feature.TrajectoryHeadCached.Location.T;
            int tail = (int)this.Feature.TrajectoryTail.Location.T;
            
            if (color.IsEmpty)
            {
                for (int i = head; i <= tail; i++)
                    this.TrackPtColors.Remove(i);
            }
            else
            {
                for (int i = head; i <= tail; i++)
                    this.TrackPtColors[i] = color;
            }
            RefreshControls();
        }


        /// <summary>
        /// An empty color for a time that has no entry is stored as Color.Empty, which reads back
        /// the same as no entry.
        /// </summary>
        public void SetTrackPtColor(int tIdx, Color color)
        {
            if (color.IsEmpty  && TrackPtColors.ContainsKey(tIdx) )
                TrackPtColors.Remove(tIdx);
            else
                TrackPtColors[tIdx] = color;
                
            RefreshControls();
        }
   
        /// <summary>
        /// Gets the track color at a given time, or Color.Empty if none.
        /// </summary>
        private Color GetTrackPtColor(int tIdx)
        {
            if (TrackPtColors == null)
                return Color.Empty;

            // Unboxes the stored Color; a missing time index yields Color.Empty.
            if (TrackPtColors.ContainsKey(tIdx))
                return (Color)TrackPtColors[tIdx];
            else
                return Color.Empty;
        }

        /// <summary>
        /// Clears every per-time color and rebuilds the polygons, without the RefreshControls call
        /// the setters make.
        /// </summary>
        public void ResetTrackPtColors()
        {
            TrackPtColors.Clear();
            UpdatePolygons();
        }

        // Since the knowledge of how to look up an overlay color is defined in the UI side,
        // it is here that we look up that behavior
        public static Color LookupFeatureColor(Feature feat)
        {
            // The template is read from the trajectory head's tags, so every point of a track
            // shares one template; without a template the result is Color.Empty.
            LabelTemplateEx template = feat.TrajectoryHeadCached.Tags["Label Template"] as LabelTemplateEx;
            if (template == null) return Color.Empty;  // if no template stored as a tag, do not color.
            DataManager.PreventLookupNextAccess();
            double val = DataManager.Instance.GetValue(template.MeasureName, feat);
            // With the "tempLabelTemplate~" tag, the measured value is first mapped through the
            // template. A NaN result then yields Color.Empty instead of a lookup.
            if (feat.TrajectoryHeadCached.Tags.Contains("tempLabelTemplate~"))
                val = template.LookupValue(val);
            if (double.IsNaN(val)) return Color.Empty; // if color could not be found return none.
            return template.LookupColor(val);
        }

        #endregion
    }
}
