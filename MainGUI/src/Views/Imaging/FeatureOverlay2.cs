/*
 * Draws a Feature's outline for one z/t slice as a list of polygons, and writes edits of the outer
 * polygon back to the feature. UpdatePolygons rebuilds the list from the feature for the current z
 * and t. HitTest, GetRegion and GetBounds call SetZT first, which triggers that rebuild whenever
 * the slice changes. Draw restyles the polygons from selection state, colors and line widths on
 * every call, then draws them. UpdateModel copies the first polygon back into the feature's slice
 * unless BeginModelUpdate calls have suspended it. Most members index the first polygon directly,
 * so the list is expected to be non-empty after each rebuild; Cleanup nulls it and Resurrect
 * recreates it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;

using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;

using ValbeVio.MainGUI.Utility;

namespace ValbeVio.MainGUI.Views.Imaging
{
    /// <summary>
    /// Overlay for Feature object.
    /// </summary>
    [Spec(44), Spec(47)]
    public class FeatureOverlay2 : DrawingBase, IView
    {
        #region Properties

        /// <summary>
        /// May be null; UpdatePolygons then keeps a single empty polygon, and UpdatePolygonStyle
        /// uses the plain color and line width.
        /// </summary>
        protected Feature	obj = null;
		/// <summary>
		/// must not be null
		/// </summary>
		protected List<Polygon>		polygons;

		/// <summary>
		/// Nesting counter for BeginModelUpdate/EndModelUpdate; while it is above zero UpdateModel
		/// does nothing, and UpdateView resets it to zero without writing back.
		/// </summary>
		protected int				suspendModel = 0;

        protected float lineWidth = 1;
        protected float selLineWidth = 3;
        protected Color color = Color.Red;

        /// <summary>
        /// Color.Empty means unset for both colors: Draw then leaves polygons unfilled, and an
        /// empty fill color lets the outline fall back to color.
        /// </summary>
        protected Color labelColor = Color.Empty;
        protected Color fillColor = Color.Empty;

        protected bool useLabelColor = false;
        private FeatureColoringMode featureColoring;

        /// <summary>
        /// Used as the polygons' FillOpacity when Draw fills with the label or fill color
        /// respectively.
        /// </summary>
        protected float labelColorOpacity;
        protected float fillColorOpacity;

		/// <summary>
		/// Slice the polygons currently describe; SetZT rebuilds the polygons when either index
		/// changes.
		/// </summary>
		protected int				z;
		protected int				t;
        protected bool visibleOnlyWhenSelected = false;

        public Feature Feature { get { return obj; } } 

        public FeatureColoringMode FeatureColoring
        {
            get { return featureColoring; }
            set
            {
                // No invalidation here; the mode takes effect the next time Draw restyles through
                // SetFeatureColor.
                if (featureColoring == value) return;
                featureColoring = value;
            }
        }


		public IModel Model
		{
			get { return obj; }
			// The cast throws InvalidCastException for a model that is not a Feature; otherwise
			// the polygons are rebuilt and the controls refreshed at once.
			set { obj = (Feature)value; UpdateView(); }
		}

        public bool Closed
        {
            get { return polygons[0] == null ? false : polygons[0].Closed; }
            set
            {
                if (Closed != value)
                {
                    if (polygons[0] != null) 
						polygons[0].Closed = value;
                    // While an update is in progress (updating above zero) the change only marks
                    // the overlay invalidated.
                    if (updating > 0) invalidated = true;
                }
            }
        }

        /// <summary>
        /// Opacity [0,1]
        /// </summary>
        public override float Opacity
        {
            // Only the first polygon carries opacity; the other components and children keep their
            // own.
            get { return polygons[0] == null ? 1 : polygons[0].Opacity; }
            set
            {
                if (Opacity != value)
                {
                    if (polygons[0] != null)
						polygons[0].Opacity = value; 
                    if (updating > 0) invalidated = true;
                }
            }
        }

        public bool UseLabelColor
        {
            get { return useLabelColor; }
            set { useLabelColor = value; }
        }

        public float LabelColorOpacity
        {
            get { return labelColorOpacity; }
            set { labelColorOpacity = value; }
        }

        public float FillColorOpacity
        {
            get { return fillColorOpacity; }
            set { fillColorOpacity = value; }
        }

        public Color Color
        {
            get { return color; }
            set
            {
                if (!color.Equals(value))
                {
                    color = value;
                    if (updating > 0) invalidated = true;
                }
            }
        }

        /// <summary>
        /// default 1
        /// </summary>
        public float LineWidth
        {
            get { return lineWidth; }
            set
            {
                if (lineWidth != value)
                {
                    lineWidth = value;
                    if (updating > 0) invalidated = true;
                }
            }
        }

        /// <summary>
        /// default 3
        /// </summary>
        public float SelectionLineWidth
        {
            get { return selLineWidth; }
            set
            {
                if (selLineWidth != value)
                {
                    selLineWidth = value;
                    if (updating > 0) invalidated = true;
                }
            }
        }

        /// <summary>
        /// [0, 1]
        /// </summary>
        public float MinimumLineCover
        {
            // Like Opacity, this is read from and written to the first polygon only.
            get { return polygons[0] == null ? 1 : polygons[0].MinimumLineCover; }
            set
            {
                if (MinimumLineCover != value)
                {
                    polygons[0].MinimumLineCover = value;
                    if (updating > 0) invalidated = true;
                }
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
                    if (updating > 0) invalidated = true;
                }
            }
        }

        public Color FillColor
        {
            get { return fillColor; }
            set
            {
                if (!fillColor.Equals(value))
                {
                    fillColor = value;
                    if (updating > 0) invalidated = true;
                }
            }
        }

        public bool Selected
        {
            // Selection is held by the main form's object explorer rather than by this overlay, so
            // each read queries it.
            get { return MainForm.Instance.SVCellObjectExplorer.IsSelected(obj); }
            set
            {
                // With no feature, nothing is selected and the setter changes nothing.
                if (value != Selected && obj != null)
                {
                    MainForm.Instance.SVCellObjectExplorer.SetSelected(obj, value);
                    if (updating > 0) 
						invalidated = true;
                }
            }
        }

		public virtual bool VisibleOnlyWhenSelected
		{
			get { return visibleOnlyWhenSelected; }
			set { 
				if (visibleOnlyWhenSelected != value) {
				    visibleOnlyWhenSelected = value;
				    if (updating > 0) 
						invalidated = true;
				}
			}
		}

        public override bool Visible
        {
            get
            {
                // Also requires a first polygon and, when VisibleOnlyWhenSelected is set, a
                // selected feature; GetBounds and GetRegion return empty results when this is
                // false.
                return base.Visible && polygons != null && polygons.Count > 0 && polygons[0] != null && (Selected || !VisibleOnlyWhenSelected);
            }
            set
            {
                base.Visible = value;
            }
        }

		System.Windows.Forms.Form IView.ContainerForm
		{
			// Returns null when no controller is attached.
			get { return controller == null ? null : controller.FindForm(); }
		}
        #endregion

        #region Constructors

        public FeatureOverlay2(Feature obj)
        {
            this.obj = obj;
            if (obj != null)
            {
                // Truncates the feature's location to int, so the first rebuild shows the slice
                // the feature sits on.
                z = (int)obj.Location.Z;
                t = (int)obj.Location.T;
            }
			Init();
        }

        protected void Init()
        {
            polygons = new List<Polygon>();
			UpdatePolygons();
			// Starts the outer polygon unfilled; Draw later sets the fill from the color settings.
			polygons[0].Fill = null;
			MinimumLineCover = 0.25f; // create margin of 0.5 pixel
        }

		void IView.Close()
		{
			Dispose();
		}

        #endregion

        #region Public Methods

        protected override void Cleanup()
        {
            try
            {
                // Disposes every polygon and nulls the list; the finally block runs base cleanup
                // even if a dispose throws.
                if (polygons != null)
                {
                    foreach (Polygon p in polygons) p.Dispose();
                    polygons = null;
                }
            }
            finally
            {
                base.Cleanup();
            }
        }

		public override void Resurrect()
		{
			// Only a disposed overlay is rebuilt; Init creates a new list in place of the one
			// Cleanup nulled.
			if (!IsDisposed) return;
			Init();
            base.Resurrect();
		}

        public override bool HitTest(PointF pt, int z, int t, float scale, float minTarget)
        {
            // Switches slice without refreshing controls, so a test on another z or t sees that
            // slice's outline; a hit on any polygon counts.
            SetZT(z, t, false);
            for (int i = 0; i < polygons.Count; i++) 
				if (polygons[i].HitTest(pt, scale, minTarget)) return true;
            return false;
        }

        public override System.Drawing.Region GetRegion(int z, int t, float scale)
        {
            SetZT(z, t, false);
            // The region comes from the first polygon only, not from the other components.
            if (Visible) return polygons[0].GetRegion(scale);
            Region empty = new Region();
            empty.MakeEmpty();
            return empty;
        }

        public override RectangleF GetBounds(int z, int t, float scale)
        {
            SetZT(z, t, false);
            // A hidden overlay reports DrawUtil.NaRectF rather than a real rectangle.
            if (!Visible) return DrawUtil.NaRectF;
            if (polygons.Count == 1) return polygons[0].GetBounds(scale);
            RectangleF bounds = DrawUtil.NaRectF;
            // Folds each polygon's bounds into one rectangle with DrawUtil.Frame, starting from
            // NaRectF.
            for (int i = 0; i < polygons.Count; i++) bounds = DrawUtil.Frame(bounds, polygons[i].GetBounds(scale));
            return bounds;
        }

        public override RectangleF GetBounds()
        {
            // Unlike the overload above, this uses the current z and t without switching slice.
            if (!Visible) return DrawUtil.NaRectF;
            if (polygons.Count == 1) return polygons[0].GetBounds();
            RectangleF bounds = DrawUtil.NaRectF;
            for (int i = 0; i < polygons.Count; i++) bounds = DrawUtil.Frame(bounds, polygons[i].GetBounds());
            return bounds;
        }

        protected virtual void UpdatePolygonStyle()
        {
            if (this.obj != null)
            {
                for (int i = 0; i < polygons.Count; i++)
                {
                    Polygon p = polygons[i];
                    // FormerOutFocus features draw dark orange, or lime green with dark orange's
                    // alpha when selected; other features draw lime green with color's alpha when
                    // selected, otherwise the fill color if set, else color.
                    if (obj.ConfocalType == ConfocalType.FormerOutFocus)
                    {
                        p.Color = this.Selected ? Color.FromArgb(Color.DarkOrange.A, Color.LimeGreen) : Color.DarkOrange;
                    }
                    else
                    {
                        p.Color = this.Selected ? Color.FromArgb(color.A, Color.LimeGreen) : fillColor != Color.Empty ? fillColor : color;
                    }

                    // With the defaults, a selected outline is 3 wide and an unselected one 1.
                    p.Pen.Width = this.Selected ? selLineWidth : lineWidth;


                    // SetFeatureColor changes only the color field, and p.Color is already
                    // assigned above, so the new color reaches the polygons on the next restyle.
                    SetFeatureColor(); // Can override color properties with this method.

                }
            }
            else
            {
                for (int i = 0; i < polygons.Count; i++)
                {
                    Polygon p = polygons[i];
                    p.Color = color;
                    p.Pen.Width = lineWidth;
                }
            }
        }

        public void SetFeatureColor()
        {
            // Only an unselected overlay without a fill color is recolored. ByLabel derives the
            // color from the label through DrawUtil.GetRandomColor; any other mode resets it to
            // red. Either way this overwrites a value set through Color.
            if (!Selected && fillColor == Color.Empty)
            {
                if (Feature != null && featureColoring == FeatureColoringMode.ByLabel)
                {
                    this.color = DrawUtil.GetRandomColor(Feature.Label);
                }
                else
                    this.color = Color.Red;
            }
           
        }

		/// <summary>
		/// Render the overlay.
		/// </summary>		
		/// <param name="g">The graphics object.</param>			
		/// <param name="clip">Clipping rectangle.</param>
		/// <returns>true if the overlay is not clipped.</returns>
        public override bool Draw(Graphics g, RectangleF clip, int z, int t, float scale)
        {
            // Nothing is restyled or drawn when the clip misses this slice's bounds; the GetBounds
            // call also switches slice.
            if (!clip.IntersectsWith(GetBounds(z, t, scale))) return false;
            
            UpdatePolygonStyle();


            // The flag selects which pair fills the polygons: label color with LabelColorOpacity,
            // or fill color with FillColorOpacity. Color.Empty in the chosen color leaves the
            // polygons unfilled with zero opacity.
            if (useLabelColor)
            {
                for (int i = 0; i < polygons.Count; i++)
                {
                if(this.labelColor != Color.Empty)
                    {
                    polygons[i].Fill = new SolidBrush(this.labelColor);
                    polygons[i].FillOpacity = this.LabelColorOpacity;
                    }
                else
                    {
                        polygons[i].Fill = null;
                        polygons[i].FillOpacity = 0;
                    }
                }
            }
            else
            {
                for (int i = 0; i < polygons.Count; i++)
                {
                    if (this.fillColor != Color.Empty)
                    {
                        polygons[i].Fill = new SolidBrush(this.fillColor);
                        polygons[i].FillOpacity = this.fillColorOpacity;
                    }
                    else
                    {
                        polygons[i].Fill = null;
                        polygons[i].FillOpacity = 0;
                    }
                }
            }

			bool result = false;
			// The |= operator does not short-circuit, so every polygon is drawn; the result is
			// true if any polygon reported being drawn.
			for (int i = 0; i < polygons.Count; i++) result |= polygons[i].Draw(g, clip, scale);
			return result;
        }


        public void SetZT(int z, int t, bool refresh)
        {
            // Rebuilds only on an actual change, so repeated calls on the same slice keep the
            // current polygons, including unsaved edits.
            if (this.z != z || this.t != t)
            {
                this.z = z;
                this.t = t;
                UpdateView(refresh);
            }
        }

        public void UpdateView()
        {
            UpdateView(true);
        }

        public void UpdateView(bool refresh)
        {
            // Clears the suspension counter without writing back, then replaces the polygons with
            // fresh ones built from the feature.
            if (suspendModel > 0) EscapeModelUpdates(false);
            UpdatePolygons();
            if (refresh) UpdateControls();
        }

		/// <summary>
		/// Transfers slice of overlay outline to slice of boundingbox.
		/// </summary>
        public void UpdateModel()
        {
            // Writes back the current slice, and notifies ObjectManager only if it already holds
            // the feature.
            if (suspendModel > 0 || obj == null) return;
			SetModelPathData(z, t, polygons);
			if (ObjectManager.Instance.Contains(obj))
				ObjectManager.Instance.Update(obj);
        }

        public void BeginModelUpdate()
        {
            suspendModel++;
        }

        public void EndModelUpdate()
        {
            EndModelUpdate(true);
        }

        public void EndModelUpdate(bool update)
        {
            // A call at zero is ignored. Only the outermost End writes back, and only when update
            // is true; for example, two Begins then two Ends write once.
            if (suspendModel == 0) return;
            if (--suspendModel == 0) { 
                if (update) UpdateModel();
            }
        }

        public void EscapeModelUpdates()
        {
            EscapeModelUpdates(true);
        }

        public void EscapeModelUpdates(bool updateView)
        {
            // Drops every nesting level at once, whatever the depth.
            suspendModel = 0;
            if (updateView) UpdateView();
        }

        #endregion

        #region Protected Methods
        /// <summary>
        /// fills polygons array
        /// </summary>
        protected void UpdatePolygons()
        {
			// The order matters: the longest-path component goes first, because index zero is what
			// Opacity, GetRegion, GetOuterShape and SetModelPathData use.
			polygons.Clear();

			// uninitialized default
			if (obj == null)
			{				
				polygons.Add(new Polygon());
            }
			//global bounds
			else if (obj.IsBoundingBox && (obj.IsFixedT || obj.T == t) && (obj.IsFixedZ || obj.Z == z))
			{
                // Reached for a bounding-box feature whose T and Z are fixed or match the current
                // slice; the whole outline becomes one polygon, left open for line features.
                Polygon box = new Polygon(obj.GetOutline());
                box.Closed = !obj.IsLineFeature;
                polygons.Add(box);
            }
			//object slice
			else
			{
				// A feature with nothing on this slice gets one empty polygon, so index zero stays
				// valid.
				Cluster slice = obj.GetSlice(z, t);
				if (slice == null) 
					polygons.Add(new Polygon());
				else
				{
                    // Picks the component with the longest path, and ties keep the earliest:
                    // lengths 4, 9, 9 choose index 1. If every path is empty, index 0 is used.
                    int maxIndex = 0;
                    int maxPath = 0;
                    for(int componetIndex = 0; componetIndex < slice.Components.Length; componetIndex++)
                    {
                        if(slice.Components[componetIndex].Path.Length > maxPath)
                        {
                            maxPath = slice.Components[componetIndex].Path.Length;
                            maxIndex = componetIndex;
                        }
                    }

                    // Every component and child gets the slice location as its offset, which
                    // matches SetModelPathData subtracting the slice origin on write-back.
                    float offsetX = (float)slice.Location.X;
					float offsetY = (float)slice.Location.Y;

                    //weird way to make sure we add the outline 
                    //to my "list" first
                    Polygon outline = new Polygon(slice.Components[maxIndex].GetPoints(offsetX, offsetY));
                    outline.Tag = slice.Components[maxIndex];
                    polygons.Add(outline);

                    // Children of a component follow directly after it in the list.
                    if (slice.Components[maxIndex].Children != null)
                    {
                        for (int i = 0; i < slice.Components[maxIndex].Children.Length; i++)
                        {
                            outline = new Polygon(slice.Components[maxIndex].Children[i].GetPoints(offsetX, offsetY));
                            outline.Tag = slice.Components[maxIndex].Children[i];
                            polygons.Add(outline);
                        }
                    }

                    for (int componetIndex = 0; componetIndex < slice.Components.Length; componetIndex++)
                    {
                        // The remaining components keep their original order, each followed by its
                        // children.
                        if (componetIndex != maxIndex)
                        {
                            outline = new Polygon(slice.Components[componetIndex].GetPoints(offsetX, offsetY));
                            outline.Tag = slice.Components[componetIndex];
                            polygons.Add(outline);
                            if (slice.Components[componetIndex].Children != null)
                            {
                                for (int i = 0; i < slice.Components[componetIndex].Children.Length; i++)
                                {
                                    outline = new Polygon(slice.Components[componetIndex].Children[i].GetPoints(offsetX, offsetY));
                                    outline.Tag = slice.Components[componetIndex].Children[i];
                                    polygons.Add(outline);
                                }
                            }
                        }
                        
                    }
			    }
            }
        }

		/// <summary>
		/// Writes back only polygons[0], as the component with the longest path in the slice. Other
		/// components and children are left untouched.
		/// </summary>
		private void SetModelPathData(int z, int t, List<Polygon> polys)
		{
			if (obj == null) return;
			// Only the first polygon's points are read, so edits to any other polygon are not
			// written back.
			var points = polys[0].Points;
			var rect = DrawUtil.Frame(points);
            // A new or empty slice takes the top-left of the outline's frame as origin; a slice
            // with components keeps its origin. The points are stored relative to the origin. For
            // example, points at (12,7) and (20,15) with origin (12,7) give (0,0) and (8,8).
            float offsetX = rect.X;
			float offsetY = rect.Y;
			var slice = obj.GetSlice(z, t);
			// A feature without this slice gets a new cluster placed at the outline frame's
			// top-left on the current z and t.
			if (slice == null) slice = new Cluster(new FourCoord(offsetX, offsetY, z, t));
			else if (!slice.IsEmpty) { offsetX = (float)slice.Location.X; offsetY = (float)slice.Location.Y; }
			else if ((float)slice.Location.X != offsetX || (float)slice.Location.Y != offsetY)
				slice.Location = new FourCoord(offsetX, offsetY, z, t);
			var outline = new PointD[points.Length];
			for (int i = 0; i < outline.Length; i++) 
				outline[i] = new PointD(points[i].X - offsetX, points[i].Y - offsetY);
			if (slice.IsEmpty) slice.AddComponent(new Outline(outline));
			else
			{
				// Targets the longest-path component by the same rule UpdatePolygons used for
				// index zero, so the edited outline replaces the component it was built from.
				int target = 0;
				int maxPath = 0;
				for (int c = 0; c < slice.Components.Length; c++)
					if (slice.Components[c].Path.Length > maxPath) { maxPath = slice.Components[c].Path.Length; target = c; }
				slice.Components[target].Path = outline;
				slice.Components[target].UpdateBounds();
				slice.UpdateBounds();
			}
			// Stores the changed or new slice back on the feature.
			obj.SetSlice(slice);
		}

		public Polygon GetOuterShape()
		{
			// Returns the longest-path component's polygon, or the single placeholder when the
			// slice has no outline.
			return polygons[0];
		}
		#endregion

        #region Data Members

		protected static LogMessenger Msg = new LogMessenger("FeatureOverlay2");

        #endregion
    }
}
