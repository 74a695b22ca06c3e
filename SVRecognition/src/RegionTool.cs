/*
 * Lets users draw, select, pan, delete and animate polygonal regions over the fields of a
 * FieldGallery. Init builds one FieldGroup per gallery item, or a VolumeFieldGroup in MIP view. A
 * mouse press starts a composition, dragging reshapes it according to Mode, and releasing finishes
 * it and raises RegionCreated, which also records an undo entry through RegionToolActions.
 * FieldGroup reads and writes the region list stored on its field through ImagingUtility, either
 * field-wide or keyed by channel, mask, z and t. VolumeFieldGroup keeps RegionDrawing3D objects
 * that hold one drawing per orthogonal viewport, and a WinForms timer advances dash animation
 * while the tool is on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Imaging;
using DravoNia.Utility;

using ValbeVio.SVRecognition.SoftMatching;
using ValbeVio.MainGUI;
using DravoNia.Modeling.Documentation;


namespace ValbeVio.SVRecognition
{
    /// <summary>
    /// Provides functionality for creating and manipulating various polygonal regions. Regions are grouped in FieldGroups,
    /// so that only regions that are on one field of an image can be manipulated. Regions appear over the fields they
    /// correspond to in a FieldGallery.
    /// 
    /// RegionTool allows various operations on the defined regions, such as deletion and selection.
    /// 
    /// Regions have a very graphical and interactive feel.  Users can draw regions directly on the FieldGallery window.  They can
    /// select a region with a left-click and resize the region by dragging the region corners.
    /// 
    /// When creating a new region, the RegionType enumeration determines the shape of the shape of the polygon that will be drawn.  
    /// In the FieldGallery, holding down the left mouse button will grow a region along with the mouse cursor.  Releasing the mouse 
    /// button will finish the region.
    /// 
    /// Volume regions function in much the same way.  However, while they appear to be a single graphical object, volume regions
    /// are actually a collection of three RegionDrawings, each of which appear in one of the three possible orthoganol MIPs.
    /// </summary>
    [Spec( 539 )]
    public abstract class RegionTool : AFieldDrawingsControllerEditable<RegionTool.FieldGroup, DrawingBase>, IGalleryTool
    {
        /// <summary>
        /// Template points captured when a circle composition starts. ScaleCircle reads its length
        /// and coordinates from here, so StartComposition in Circle mode must set it before any
        /// drag scales the circle.
        /// </summary>
        PointF[] unitCircle;
        /// <summary>
        /// Client-space point of the last pan step. NaPoint means no pan is running; each drag step
        /// scrolls by the difference to the cursor and then moves this point.
        /// </summary>
        private Point downRef = DrawUtil.NaPoint;
        /// <summary>
        /// Anchor in field coordinates where the current composition began; NaPointF while nothing
        /// is being drawn.
        /// </summary>
        private PointF p1 = DrawUtil.NaPointF;
        //Operational State
        private bool displayOnly;
        /// <summary>
        /// Group the current composition was added to. Drag updates apply only while the pointer is
        /// over this group's field.
        /// </summary>
        protected FieldGroup startGroup;
        /// <summary>
        /// Region being drawn, non-null only between StartComposition and FinishComposition or
        /// AbortComposition. Mouse, cursor and key handlers test it to tell drawing apart from
        /// idle.
        /// </summary>
        private RegionDrawing composed;
        /// <summary>
        /// Created lazily by animate on the first start and reused after that.
        /// </summary>
        private System.Windows.Forms.Timer animationTimer;
        private bool animationOn = false;
        private bool animateSelected = true;
        /// <summary>
        /// Milliseconds between animation ticks; the AnimationUpdateInterval setter keeps it at 1
        /// or more.
        /// </summary>
        private int animationInterval = 100;
        /// <summary>
        /// Viewport the composition started in. It stays Full in plane view, and in MIP view drag
        /// points that fall in another viewport are ignored.
        /// </summary>
        private Viewports currentViewport;
        protected Color color = Color.White;
        /// <summary>
        /// Created in the constructor; handles undo and redo records and keeps selection in step
        /// with this tool.
        /// </summary>
        private RegionToolActions actions;

        /// <summary>
        /// Chooses between the field-wide region list and the per channel, mask, z and t list. The
        /// value is handed to FieldGroups only when Init creates them, so a change shows after the
        /// next Init.
        /// </summary>
        protected bool useFieldGlobalRegions = true;

        /// <summary>
        /// Event fired when a non-processing region has been created.
        /// </summary>
        public event EventHandler<DrawingEventArgs> RegionCreated;
        public event EventHandler RegionsChanged;
        public event EventHandler<DrawingEventArgs> RegionsDeleted;

        /// <summary>
        /// Integer cast to the soft-matching want or don't-want region type when W or D is pressed.
        /// </summary>
        private int currentlyVisibleTypeLevel = 1;

        /// <summary>
        /// Gets or sets the CurrentlyVisible Type for manual scoring
        /// </summary>
        public int CurrentlyVisibleTypeLevel
        {
            get { return currentlyVisibleTypeLevel; }
            set { currentlyVisibleTypeLevel = value; }
        }

        /// <summary>
        /// Raises RegionCreated, then commits an undo record that adds the new region to the group
        /// of the active field.
        /// </summary>
        private void OnRegionCreated(DrawingEventArgs e)
        {
            EventHandler<DrawingEventArgs> h = RegionCreated;
            if (h != null)
                h(this, e);

            // Keeps drawings[ActiveFovIndex] in range. For example an index of -1, or 3 with only
            // 2 groups, skips the undo record, but the event has already been raised.
            if (gallery != null && drawings.Count > 0 && gallery.ActiveFovIndex >= 0 && drawings.Count > gallery.ActiveFovIndex)
            {
                var fg = drawings[gallery.ActiveFovIndex];
                var args = new RegionUndoRedoArgs();
                FillOutRegionArgs(args, fg);

                args.regionsToAdd.Add(e.Drawing as RegionDrawingBase);
                actions.OnCommit(args);
            }
        }

        /// <summary>
        /// Stamps the field and the gallery model's T, Z, C and M onto the args so undo and redo
        /// target the same region list. If the model is null, those members keep their defaults.
        /// </summary>
        private void FillOutRegionArgs(RegionUndoRedoArgs args, FieldGroup fg)
        {
            args.Field = fg.Fov;
            if (gallery.Model != null)
            {
                args.T = gallery.Model.T;
                args.Z = gallery.Model.Z;
                args.Chan = gallery.Model.C;
                args.MaskIndex = gallery.Model.M;
            }

            args.useFieldGlobalRegions = useFieldGlobalRegions;
        }

        public virtual void OnRegionsChanged(object sender, EventArgs e)
        {
            EventHandler h = RegionsChanged;
            if (h != null)
                h(sender, e);
        }

        public bool EnableMiniMapInput { get { return false; } }


        /// <summary>
        /// Gathers the selected regions of every group while they still exist, so DeleteSelected
        /// must call this before it removes them.
        /// </summary>
        public void OnRegionsDeleted(object sender, EventArgs e)
        {
            EventHandler<DrawingEventArgs> h = RegionsDeleted;
            List<IDrawing> eventObjs = new List<IDrawing>();
            foreach (var fg in drawings)
            {
                // Each entry is cast to RegionDrawingBase as it is enumerated.
                foreach (RegionDrawingBase dbase in fg.List)
                {
                    if (dbase.Selected) eventObjs.Add(dbase);
                }
            }

            DrawingEventArgs sargs = new DrawingEventArgs(eventObjs);

            if (h != null)
                h(sender, sargs);
        }


        /// <summary>
        /// Turning on makes this the gallery's active tool, rebuilds the groups, sets the cursor
        /// and starts animation. Turning off stops animation and clears. Setting the current value
        /// returns early, so Init is not repeated.
        /// </summary>
        public bool Active
        {
            get { return InputEnabled; }
            set
            {
                if (InputEnabled == value)
                    return;
                InputEnabled  = value;

                if (value)
                {
                    gallery.ActiveTool = this;
                    this.Init();
                    gallery.Cursor = hitGroup == null ? Cursors.Default : Cursors.Cross;
                    AnimateOn = true;
                }
                else
                {
                    AnimateOn = false;
                    Clear();
                    // Another tool may have become active meanwhile, so the gallery is released
                    // only if it still points here.
                    if (gallery.ActiveTool == this)
                        gallery.ActiveTool = null;
                }
            }
        }

        public bool UseFieldGlobalRegions
        {
            get { return useFieldGlobalRegions; }
            set { useFieldGlobalRegions = value; }
        }

        public virtual Color DefaultColor
        {
            get { return color; }
            set { color = value; }
        }

        /// <summary>
        /// In display-only mode a left drag pans instead of drawing. Setting true stops animation
        /// and setting false starts it, and either way ClearState drops any composition and pan.
        /// </summary>
        public bool DisplayOnly
        {
            get { return displayOnly; }
            set
            {
                displayOnly = value;
                AnimateOn = !value;
                ClearState();
            }
        }

        /// <summary>
        /// Drawings are painted only while the tool takes input, whatever the base flag holds.
        /// </summary>
        public override bool EnableDraw
        {
            get
            {
                return InputEnabled && base.EnableDraw;
            }

            set
            {
                base.EnableDraw = value;
            }
        }

        public bool AnimateWhenSelected
        {
            get { return animateSelected; }
            set { animateSelected = value; }
        }

        public bool AnimateOn
        {
            get { return animationOn; }
            set
            {
                animationOn = value;
                animate(value);
            }
        }

        public RegionToolActions Actions
        {
            get
            {
                return actions;
            }
        }

        /// <summary>
        /// Values below 1 are raised to 1, so 0 or -5 become 1. A timer that already exists takes
        /// the new interval at once.
        /// </summary>
        public int AnimationUpdateInterval
        {
            get { return animationInterval; }
            set
            {
                animationInterval = Math.Max(value, 1);
                if (animationTimer != null)
                    animationTimer.Interval = animationInterval;
            }
        }

        /// <summary>
        /// Returns all regions (including inactive regions) from the FOV that is currently selected in the gallery.
        /// </summary>
        public RegionDrawing[] AllRegions
        {
            get
            {
                // An active index of -1, or one past the last group, yields an empty array rather
                // than an exception.
                int index = gallery.ActiveFovIndex; 
                List<RegionDrawing> rl = new List<RegionDrawing>();
                if (index >= 0 && index < drawings.Count)
                {
                    foreach (IDrawing ov in drawings[index].List)
                    {
                        // In MIP view the group list holds RegionDrawing3D objects, and the type
                        // test filters them out here.
                        if (ov is RegionDrawing) rl.Add((RegionDrawing)ov);
                    }
                }
                return rl.ToArray();
            }
        }

        /// <summary>
        /// Returns all active regions (those marked as currentlySelected) from the FOV that is currently selected in the gallery.
        /// </summary>
        public RegionDrawing[] ActiveRegions
        {
            get
            {
                List<RegionDrawing> rl = new List<RegionDrawing>();
                foreach (RegionDrawing r in AllRegions)
                {
                    if (r != null && r.Selected)
                    {
                        rl.Add(r);
                    }
                }
                return rl.ToArray();
            }
        }

        /// <summary>
        /// The volume counterpart of AllRegions: it reads the active field's group and keeps only
        /// RegionDrawing3D entries.
        /// </summary>
        public RegionDrawing3D[] AllVolumeRegions
        {
            get
            {
                int index = gallery.ActiveFovIndex;
                List<RegionDrawing3D> rl = new List<RegionDrawing3D>();
                if (index >= 0 && index < drawings.Count)
                {
                    foreach (IDrawing ov in drawings[index].List)
                    {
                        if (ov is RegionDrawing3D) rl.Add((RegionDrawing3D)ov);
                    }
                }
                return rl.ToArray();
            }
        }

        public RegionDrawing3D[] ActiveVolumeRegions
        {
            get
            {
                List<RegionDrawing3D> rl = new List<RegionDrawing3D>();
                foreach (RegionDrawing3D r in AllVolumeRegions)
                {
                    if (r != null && r.Selected)
                    {
                        rl.Add(r);
                    }
                }
                return rl.ToArray();
            }
        }

        /// <summary>
        /// Input starts disabled, so the tool ignores the mouse until Active is set true. It
        /// subscribes to the actions' SelectionChanged so selections made there, such as by undo,
        /// reach the tool.
        /// </summary>
        public RegionTool(string name) : base(name)
        {
            InputEnabled = false;

            actions = new RegionToolActions(this);
            actions.SelectionChanged += SelectionChanged;
        }

        /// <summary>
        /// Re-selects the region the actions object reports as last selected; does nothing when
        /// that is null.
        /// </summary>
        private void SelectionChanged(object sender, EventArgs e)
        {
            var r = actions.GetLastSelected();
            if (r == null) return;
            setSelection(r, true);
        }

        /// <summary>
        /// A null gallery throws ArgumentNullException. Subscribing to ViewStateChanged makes every
        /// plane/MIP switch run Init, so the group types match the view.
        /// </summary>
        public override void Link(FieldGallery gallery)
        {
            if (gallery == null) throw new ArgumentNullException();
            this.gallery = gallery;
            Control = gallery;
            base.Link(gallery);
            gallery.ViewStateChanged += gallery_ViewStateChanged;
        }

        void gallery_ViewStateChanged(object sender, EventArgs e)
        {
            Init();
        }

        /// <summary>
        /// Clear discards every group, then one group is created per gallery item, with the type
        /// chosen by view state. Activation, view switches and DeleteSelected all depend on this
        /// rebuild.
        /// </summary>
        public override void Init()
        {
            Clear();
            if (gallery.ViewState == ImageController.ViewMode.Mip)
            {
                foreach (Field field in gallery.Items)
                {
                    Add(new VolumeFieldGroup(field));
                }
            }
            else
            {
                foreach (Field field in gallery.Items)
                {
                    Add(new FieldGroup(field,useFieldGlobalRegions));
                }
            }
        }

        /// <summary>
        /// Adds the specified field group to the list if it is not already present.
        /// </summary>
        public override bool Add(FieldGroup drawing)
        {
            // The base returns false for a group that is already present. Detaching before
            // attaching leaves exactly one CollectionChanged subscription even if the same group
            // is added again after removal.
            bool ret = base.Add(drawing);
            if (!ret)
                return ret;

            drawing.CollectionChanged -= drawing_CollectionChanged;
            drawing.CollectionChanged += drawing_CollectionChanged;
            return true;
        }

        /// <summary>
        /// Removes the specified field group from the list if it is present.
        /// </summary>
        public override bool Remove(FieldGroup drawing)
        {
            bool ret = base.Remove(drawing);
            if (!ret)
                return ret;

            drawing.CollectionChanged -= drawing_CollectionChanged;
            return true;
        }

        /// <summary>
        /// Removes the event handlers this controller's drawings when it is shut down.
        /// </summary>
        protected override void Cleanup()
        {
            // Dropping RegionCreated subscribers keeps listeners from being called or kept alive
            // after shutdown.
            base.Cleanup();
            RegionCreated = null;
        }

        /// <summary>
        /// Ignores the control passed in and always listens on the linked gallery; before Link it
        /// does nothing.
        /// </summary>
        protected override void BeginListeningInputs(Control control)
        {
            if (gallery == null)
                return;

            base.BeginListeningInputs(gallery);

            gallery.MousedFovChanged += HandleMousedFovChanged;
        }

        protected override void StopListeningInputs(Control control)
        {
            if (gallery == null)
                return;

            base.StopListeningInputs(gallery);

            gallery.MousedFovChanged -= HandleMousedFovChanged;
        }

        protected override void CommitConfigInternal()
        {
           
        }

        /// <summary>
        /// Maps the field to its view index. Any index outside the group list, such as -1 for a
        /// field not shown, gives an empty array.
        /// </summary>
        public RegionDrawing[] GetRegionsForFov(Field fov)
        {

            int index = gallery.GetViewIndex(fov);
            if (index < 0 || index >= List.Count)
                return new RegionDrawing[0];
            List<RegionDrawing> rl = new List<RegionDrawing>();
            FieldGroup fg = List[index];
            // Each entry is cast to RegionDrawing as it is enumerated.
            foreach (RegionDrawing r in fg.List)
            {
                if (r != null)
                {
                    rl.Add(r);
                }
            }
            return rl.ToArray();
        }
        
        
        /// <summary>
        /// A 2D region is removed from every group because its owner is not tracked, and edit
        /// handles are cleared if it was the one being edited.
        /// </summary>
        public void RemoveRegion(RegionDrawingBase region)
        {
            if (region is RegionDrawing)
            {
                foreach (FieldGroup fg in drawings)
                {
                    fg.Remove((RegionDrawing)region);
                    if (CurrentlySelectedIDrawing == region)
                    {
                        DeselectCurrentEditPoly();
                    }
                }
            }
            else
            {
                foreach (VolumeFieldGroup fg in drawings)
                {
                    fg.Remove((RegionDrawing3D)region);
                }
            }
        }

        /// <summary>
        /// The order matters. The event is raised while the selected regions still exist, then edit
        /// handles are dropped. For each group the selected regions are recorded before the group
        /// deletes them, and one undo entry per group is committed. Finally the groups are rebuilt
        /// and the gallery repaints.
        /// </summary>
        public void DeleteSelected()
        {
            OnRegionsDeleted(this, EventArgs.Empty);

            DeselectCurrentEditPoly();
            RegionUndoRedoArgs args;
            
            foreach (FieldGroup fg in drawings)
            {
                args = new RegionUndoRedoArgs();
                foreach (RegionDrawingBase r in fg.List)
                {
                    if (r.Selected)
                    {
                        args.regionsToRemove.Add(r);
                    }
                }

                fg.DeleteSelected();
                FillOutRegionArgs(args, fg);
                actions.OnCommit(args);
            }

            
            // Rebuilding the groups makes their displayed lists match the shortened stored region
            // lists.
            Init();
            
   
            Refresh();
        }

        public void ClearSelected()
        {
            DeselectCurrentEditPoly();
            foreach (FieldGroup fg in drawings)
            {
                fg.ClearSelected();
            }
        }

        /// <summary>
        /// Starts the process of creating a new region
        /// </summary>
        private void StartComposition()
        {
            // Any unfinished composition is discarded first, so at most one is in progress.
            AbortComposition();
            if (hitGroup == null) return;
            // Converts the press point from gallery space into field coordinates; this becomes the
            // anchor p1.
            p1 = gallery.MapToFov(mouseLocation);

            currentViewport = getViewportAt(p1);
            // In MIP view a press outside all three viewports yields Full, and no composition
            // starts.
            if (gallery.ViewState == ImageController.ViewMode.Mip && 
                currentViewport == Viewports.Full) return;

            startGroup = hitGroup;

            if (Mode == RegionType.Line)
            {
                // A line starts with two equal points so each drag step only has to replace the
                // endpoint.
                composed = new RegionDrawing(Mode, new PointF[] { p1, p1 });
            }
            else if (Mode == RegionType.Circle)
            {
                // The template is kept for ScaleCircle, while a second copy shifted to p1 becomes
                // a radius-1 circle around the press point until dragging scales it.
                unitCircle = CreateUnitCircle(); // Create the circle at 1,1 radius to scale later.
                PointF[] newPoints = CreateUnitCircle();
                for (int i = 0; i < newPoints.Length; i++)
                {
                    newPoints[i].X += p1.X;
                    newPoints[i].Y += p1.Y;
                }
                composed = new RegionDrawing(Mode, newPoints);
            }
            else
            {
                // Other modes start from a single point that dragging extends.
                composed = new RegionDrawing(Mode, new PointF[] { p1 });
                // Polygons and polylines stay open while being drawn; FinishComposition closes a
                // polygon.
                if (Mode == RegionType.Poly || Mode == RegionType.PolyLine || Mode == RegionType.Circle)
                {
                    composed.Closed = false;
                }
            }
            composed.DashColor = DefaultColor;
            // In plane view the drawing joins the 2D list. In MIP view it fills the current
            // viewport's slot of the group's 3D region.
            if (gallery.ViewState == ImageController.ViewMode.Plane)
                startGroup.Add(composed);
            else
                ((VolumeFieldGroup)startGroup).Add(composed, currentViewport);
            this.Focused = true;
        }

        /// <summary>
        /// Aborts the process of creating a new region, deleting the current selection from the startGroup.
        /// </summary>
        public void AbortComposition()
        {
            // The drawing is removed from its group before Dispose, so the group never keeps a
            // disposed drawing. When nothing is being composed, nothing happens.
            if (composed != null)
            {
                if (startGroup != null)
                {
                    startGroup.Remove(composed);
                    startGroup = null;
                }
                Refresh();
                
                composed.Dispose();
                composed = null;
                p1 = DrawUtil.NaPointF;
            }
        }

        /// <summary>
        /// Finishes the process of creating a new region.
        /// </summary>
        private void FinishComposition()
        {
            // A polygon is simplified, loops are removed and it is closed. A polygon or polyline
            // that then fails IsValid is discarded. Lines, rectangles and circles are kept without
            // validation.
            if (composed != null)
            {
                if (Mode == RegionType.Poly)
                {
                        composed.Shape.ReduceVertices();
                        composed.Shape.RemoveLoops(true);
                
                    composed.Closed = true;
                    if (!composed.IsValid)
                    {
                        AbortComposition();
                        return;
                    }
                }
                else if (Mode == RegionType.PolyLine)
                {
                    composed.Closed = false;
                    if (!composed.IsValid)
                    {
                        AbortComposition();
                        return;
                    }
                }

                // Deselect all existing regions on the field of view before adding a new one
                foreach (RegionDrawing rd2 in ActiveRegions)
                {
                    rd2.Selected = false;
                }

                // The new region becomes the edit selection, and the actions object is told about
                // it.
                setSelection(composed, true);

                RegionDrawing newRegion = composed;
                // composed is cleared before the event is raised, so handlers see the tool idle
                // and a later Abort cannot dispose the finished region.
                composed = null;
                p1 = DrawUtil.NaPointF;

                // Full is the plane-view case. Any other viewport places the drawing into the
                // matching slot of the volume group's 3D region.
                if (currentViewport != Viewports.Full)
                {
                    intersect3DRegion(newRegion, currentViewport);
                }
                Refresh();
                OnRegionCreated(new DrawingEventArgs(newRegion));
            }
        }

        /// <summary>
        /// startGroup must be a VolumeFieldGroup here. That holds because a viewport other than
        /// Full only arises in MIP view, where Init creates volume groups.
        /// </summary>
        private void intersect3DRegion(RegionDrawing composed, Viewports viewport)
        {
            VolumeFieldGroup vfg = startGroup as VolumeFieldGroup;
            vfg.Add(composed, viewport);
        }

        /// <summary>
        /// Tests the XY, XZ and YZ viewports in that order, and the first hit wins. Plane view or a
        /// miss returns Full. The field view comes from hitGroup, so a group must be under the
        /// pointer.
        /// </summary>
        private Viewports getViewportAt(PointF p)
        {
            Viewports viewport = Viewports.Full;
            if (gallery.ViewState == ImageController.ViewMode.Mip)
            {
                MultiPortVolumeView mpu = Gallery.GetFieldView(Gallery.GetViewIndex(hitGroup.Fov))
                    as MultiPortVolumeView;
                PointF? tempP;
                if (mpu.HitTestXY(p, out tempP))
                {
                    viewport = Viewports.XY;  // XY
                }
                else if (mpu.HitTestXZ(p, out tempP))
                {
                    viewport = Viewports.XZ; // XZ
                }
                else if (mpu.HitTestYZ(p, out tempP))
                {
                    viewport = Viewports.YZ; // YZ
                }



            }

            return viewport;
        }

        protected override void ClearState()
        {
            // The base state is reset first, then any composition is aborted, any pan ends and the
            // cursor returns to default.
            base.ClearState(); AbortComposition();

            downRef = DrawUtil.NaPoint;

            if (gallery != null)
                gallery.Cursor = Cursors.Default;
        }

        private void animate(bool on)
        {
            if (on)
            {
                if (animationTimer == null)
                {
                    animationTimer = new System.Windows.Forms.Timer();
                    animationTimer.Tick += HandleAnimationTick;
                }
                animationTimer.Interval = animationInterval;
                animationTimer.Start();
            }
            else
            {
                if (animationTimer != null) animationTimer.Stop();
            }
        }


        /// <summary>
        /// BeginUpdate and EndUpdate bracket the loop so the gallery redraws once, not once per
        /// region.
        /// </summary>
        public void DeselectAll()
        {
            gallery.BeginUpdate();
            DeselectCurrentEditPoly();
            foreach (FieldGroup fg in drawings)
            {
                foreach (RegionDrawing r in fg.List)
                {
                    r.Selected = false;
                }
            }
            gallery.EndUpdate();
        }

        private void DeselectCurrentEditPoly()
        {
            ClearEditSelection();
        }

        #region IGalleryTool Members
        void IGalleryTool.Clear()
        {
            Clear();
        }

        /// <summary>
        /// Passes the index map straight to Reorder so groups follow the gallery's new item order.
        /// </summary>
        void IGalleryTool.UpdateForReorder(int[] map)
        {
            this.Reorder(map);
        }
        
        /// <summary>
        /// Create a list of points arranged in a unit circle.
        /// </summary>
        public PointF[] CreateUnitCircle()
        {
            // Builds 360 points from the cosine and sine of i times a fixed step, so each lies at
            // distance 1 from the origin. Each call returns a new array.
            int length = 360;
            PointF[] unitCircle = new PointF[length];

            for (int i = 0; i < length; i++)
            {
                unitCircle[i] = new PointF((float)Math.Cos(i * 0.017453292f), (float)Math.Sin(i * 0.017453292f));
            }
            return unitCircle;
        }

        /// <summary>
        /// Scale a circle based on a center point and a new radius.
        /// </summary>
        public void ScaleCircle(PointF[] circle, PointF center, float newRadius)
        {
            // The loop length comes from the template, so circle needs at least that many points.
            // For example template point (1,0), radius 5 and center (10,20) give (15,20).
            for (int i = 0; i < unitCircle.Length; i++)
            {
                circle[i] = unitCircle[i];
                circle[i].X = (circle[i].X * newRadius) + center.X;
                circle[i].Y = (circle[i].Y * newRadius) + center.Y;
            }
        }

        #endregion
        #region Private Methods
        
        /// <summary>
        /// Shows a cross over a field and the default cursor when the index is -1. The cursor is
        /// left alone while drawing or in display-only mode.
        /// </summary>
        private void HandleMousedFovChanged(object sender, IndexChangedEventArgs e)
        {
            if (InputEnabled && !displayOnly && composed == null)
            {
                gallery.Cursor = e.Index == -1 ? Cursors.Default : Cursors.Cross;
            }
        }

        protected override void OnInnerDrawingEnter(PointerEventArgs e)
        {
            if (displayOnly) return;
            base.OnInnerDrawingEnter(e);
            if (composed == null)
            {
                // A hand cursor signals a region that can be selected, but only when no
                // composition is running.
                gallery.Cursor = Cursors.Hand;
            }
        }

        protected override void OnInnerDrawingLeave(PointerEventArgs e)
        {
            if (displayOnly) return;
            base.OnInnerDrawingLeave(e);
            gallery.Cursor = hitGroup == null ? Cursors.Default : Cursors.Cross;
        }

        /// <summary>
        /// The base handles grip dragging first. After that, the right button or display-only mode
        /// begins a pan, a left press on empty space starts a composition, and a left press on a
        /// region selects it by modifier keys.
        /// </summary>
        protected override void OnMouseDown(PointerEventArgs e)
        {
            base.OnMouseDown(e);
            if (GripIsSelected)
                return;

            CurrentlySelectedLocale = gallery.GetView(mouseLocation.X, mouseLocation.Y, false, false);
            // right mouse button scroll
            if (downRef.IsNaPoint() && (displayOnly || e.Button == MouseButtons.Right))
            {
                // A pan starts only if the cursor is inside the client area and the gallery has
                // items. The NaPoint test keeps a second press from restarting a pan that is
                // already running.
                Point downPt = gallery.PointToClient(Cursor.Position);
                if (gallery.ClientRectangle.Contains(downPt) && gallery.ItemCount > 0)
                {
                    downRef = downPt;
                    gallery.Cursor = GalleryToolUIBase.GrabOffCursor;
                }
                return;
            }

            

            // only allow if 1 hit group and it is this group
            if (e.Button != MouseButtons.Left || hitGroup == null || displayOnly) return;
            // LastHit holds the drawing under the pointer; it is null when that drawing is not a
            // RegionDrawing.
            RegionDrawing dOver = hitGroup.LastHit as RegionDrawing;

            // start new region creation
            if (innerhit == -1 || dOver == null)
            {
                ClearEditSelection();

                StartComposition();
                return;
            }

            // Ctrl+Left toggles selection
            if (Control.ModifierKeys == Keys.Control)
            {
                setSelection(dOver, !dOver.Selected);
            }
            // Shift+Left selects regardless of current state
            else if (Control.ModifierKeys == Keys.Shift)
            {
                setSelection(dOver, true);
            }
            // Left click just selects
            else
            {
                // A plain click drops every other selection first, so only the clicked region
                // stays selected.
                ClearSelected();
                setSelection(dOver, true);
            }

            Invalidate();
            this.Focused = true;
        }

        /// <summary>
        /// Turning on attaches edit handles and marks the region selected. Turning off clears
        /// handles only if this region holds them. The handler is detached around UpdateSelection
        /// so the actions' SelectionChanged does not call back into this method.
        /// </summary>
        protected void setSelection(RegionDrawing overlay, bool on)
        {
            if (on)
            {
                SetEditSelection(overlay.Poly, overlay);
                overlay.Selected = true;
            }
            else
            {
                if (CurrentlySelectedIDrawing == overlay)
                    ClearEditSelection();
                overlay.Selected = false;
            }

            // prevent double-selection of region
            actions.SelectionChanged -= SelectionChanged;

            // notify actions that selection has changed internally
            List<RegionDrawing> selectedRegions = new List<RegionDrawing>();
            selectedRegions.Add(overlay);
            actions.UpdateSelection(selectedRegions);
            actions.SelectionChanged += SelectionChanged;
        }

        /// <summary>
        /// The base moves any edit selection, and then this returns. Otherwise a running pan
        /// scrolls, and any other drag ends the pan and reshapes the composition.
        /// </summary>
        protected override void OnMouseDrag(PointerEventArgs e, float xOffset, float yOffset)
        {
            base.OnMouseDrag(e, xOffset, yOffset);

            if (CurrentlySelectedPolyDrawing != null)
                return;

            if (!downRef.IsNaPoint() && (displayOnly || e.Button == MouseButtons.Right))
            {
                // get the screen offset from the downRef
                Point downPt = gallery.PointToClient(Cursor.Position);


                // scroll the gallery according to the offset
                gallery.ScrollBy(downRef.X - downPt.X, downRef.Y - downPt.Y);

                downRef = downPt;
                return;
            }

            // A drag outside panning ends any pan, so a later right press starts fresh.
            downRef = DrawUtil.NaPoint;

            // only monitor mouse if drag-composition is in process
            if (displayOnly || composed == null || p1.IsNaPoint() || startGroup == null || CurrentFov != startGroup.Fov)
                return;
            PointF p2 = gallery.MapToFov(mouseLocation);
            // Points off the field, or in another viewport, are dropped so the shape stays within
            // its starting viewport.
            if (p2.IsNaPoint() || getViewportAt(p2) != currentViewport) return;

            // update the end of the region
            switch (Mode)
            {
                case RegionType.Line:
                    composed.Shape.Points = new PointF[] { p1, p2 };
                    break;
                case RegionType.Rectangle:
                    // The two corners are framed into a rectangle and turned into its outline
                    // path.
                    composed.Shape.Points = DrawUtil.GetPath(DrawUtil.Frame(p1, p2));
                    break;
                case RegionType.Circle:
                    // The radius is the distance from anchor to pointer; for example p1 (0,0) and
                    // p2 (3,4) give radius 5. The points are rescaled in place and assigned back
                    // so the shape updates.
                    PointF[] newPt = composed.Shape.Points;

                    ScaleCircle(newPt, p1, (float)DrawUtil.GetDist(p1, p2)); // Scale the default shape.
                    
                    composed.Shape.Points = newPt;
                    break;
                default:
                    // Polygon, polyline and any other mode append every drag point;
                    // FinishComposition later reduces a polygon's vertices.
                    composed.Shape.Add(p2);
                    break;
            }
            Refresh();
        }

        protected override void OnMouseUp(PointerEventArgs e)
        {
            base.OnMouseUp(e);

            if (CurrentlySelectedPolyDrawing != null)
                return;

            // stop panning with mouse
            downRef = DrawUtil.NaPoint;

            if (displayOnly)
            {
                gallery.Cursor = Cursors.Default;
                return;

            }
                

            // This does nothing when no composition exists, so plain clicks and selection clicks
            // pass through.
            FinishComposition();
            
            gallery.Cursor = hitGroup == null ? Cursors.Default : Cursors.Cross;
        }

        /// <summary>
        /// In display-only mode only Ctrl+D works, and it leaves that mode. Otherwise Escape
        /// aborts, Delete or Backspace aborts a composition or deletes the selection, W, D and B
        /// assign soft-matching types through the parent FieldViewer, and Ctrl with D, A, Z or Y
        /// deselects, selects all, undoes or redoes.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (displayOnly)
            {
                if (e.Control && e.KeyCode == Keys.D)
                {
                    DisplayOnly = false;
                }
                return;
            }

            if (e.KeyCode == Keys.Escape)
            {
                AbortComposition();
            }
            else if (e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back)
            {
                if (composed != null)
                {
                    AbortComposition();
                }
                else
                {
                    DeleteSelected();
                }
            }
            else if (e.KeyCode == Keys.W)
            {

                // The level integer is cast straight into the want enumeration.
                SoftMatching.SoftMatching.AssignRegionType(
                    (SoftMatchingMultiWantRegionType)currentlyVisibleTypeLevel, true, gallery.Parent as FieldViewer);
               
            }
           
            else if (e.KeyCode == Keys.D)
            {
                // Clears Selected only on the hovered field's regions. The exact-type test skips
                // subclasses, and neither edit handles nor the actions object are updated.
                if (e.Control)
                {
                    if (hitGroup != null)
                    {
                        foreach (DrawingBase db in hitGroup.List)
                        {
                            if (db.GetType() == typeof(RegionDrawing))
                            {
                                ((RegionDrawing)db).Selected = false;
                            }
                        }
                    }
                }
                else
                {

                    SoftMatching.SoftMatching.AssignRegionType(
                        (SoftMatchingMultiDontWantRegionType)currentlyVisibleTypeLevel, true, gallery.Parent as FieldViewer);

                }
                
            }
            else if (e.KeyCode == Keys.B)
            {

                SoftMatching.SoftMatching.AssignRegionType(
                    SoftMatchingRegionType.Background, true, gallery.Parent as FieldViewer);
               
            }
            else if (e.KeyCode == Keys.A && e.Control)
            {
                if (hitGroup == null) return;
                foreach (DrawingBase db in hitGroup.List)
                {
                    // Exact-type test: only plain RegionDrawing entries of the hovered field are
                    // selected; subclasses are skipped.
                    if (db.GetType() == typeof(RegionDrawing))
                    {
                        ((RegionDrawing)db).Selected = true;
                    }
                       
                }
            }
            else if (e.KeyCode == Keys.Z && e.Control)
            {
                actions.Undo(); 
            }
            else if (e.KeyCode == Keys.Y && e.Control)
            {
                actions.Redo(); 
            }
        }

        /// <summary>
        /// Advances dashes on selected regions or on all regions, depending on AnimateWhenSelected,
        /// and repaints only when some group reports a change.
        /// </summary>
        private void HandleAnimationTick(object sender, EventArgs e)
        {
            bool changed = false;
            if (animateSelected)
            {
                foreach (FieldGroup fg in drawings)
                {
                    changed |= fg.AnimateSelected();
                }
            }
            else
            {
                foreach (FieldGroup fg in drawings)
                {
                    changed |= fg.Animate();
                }
            }
            if (changed) Refresh();
        }

        public void drawing_CollectionChanged(object sender, EventArgs e)
        {
            // Forwards any group's collection change as a single RegionsChanged from the tool.
            OnRegionsChanged(this, new EventArgs());
        }

        #endregion

        #region IGalleryTool Members


        bool IGalleryTool.CheckVisible(int b)
        {
            // Forwards the visibility check to the base implementation unchanged.
            return base.CheckVisible(b);
            
        }

        string IGalleryTool.Name
        {
            get { return Name; }
        }

        #endregion

      
        /// <summary>
        /// Returns the region type to use for this tool.  The type of shape this tool will draw.
        /// </summary>
        public abstract RegionType Mode { get; }

        /**********************************************
         * Internal Class Grouping
         * *******************************************/
        /*
         * This is the default field group for 2d regions.
         * */
        public class FieldGroup : AFieldDrawingsGroup<DrawingBase>
        {
            public SelectionEventHandler selectionChanged;

            /// <summary>
            /// Cached gallery configuration. Starting at -1 makes the first UpdateConfig report a
            /// change, so the first EnsureInit loads the list.
            /// </summary>
            private int chan = -1;
            private int mask = -1;
            private int z = -1;
            private int t = -1;

            protected bool useFieldGlobalRegions = true;
            
            /// <summary>
            /// Regions belong to the field's stored list and must outlive the group, so the group
            /// does not dispose them.
            /// </summary>
            public FieldGroup(Field fov) : base(fov){
                DisposeDrawings = false;
                visible = true;
            }

            public FieldGroup(Field fov, bool useFieldGlobalRegions): this(fov)
            {
                this.useFieldGlobalRegions = useFieldGlobalRegions;
            }

            /// <summary>
            /// Without a gallery the defaults are channel 0, mask -1, z 0 and t 0. A channel or
            /// mask past the field's count becomes -1; for example with 3 channels, C=3 becomes -1.
            /// </summary>
            private void GetGalleryConfig(out int C, out int M, out int Z, out int T)
            {
                C = 0;
                M = -1;
                Z = 0;
                T = 0;
                FieldGallery g = Gallery;
                if (g != null)
                {
                    Z = g.Z;
                    T = g.T;
                    g.GetChanMask(out C, out M);
                    if (C >= fov.Channels.Count)
                        C = -1;
                    if (M >= fov.Masks.Count)
                        M = -1;
                }
            }

            /// <summary>
            /// Returns true when any of channel, mask, z or t differs from the cache, and stores
            /// the new values.
            /// </summary>
            private bool UpdateConfig()
            {
                int C, Z, T, M;
                GetGalleryConfig(out C, out M, out Z, out T);
                if (chan != C || mask != M || z != Z || t != T)
                {
                    chan = C;
                    mask = M;
                    z = Z;
                    t = T;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Rebuilds the displayed list when the configuration changed or it was never built.
            /// When regions are not field-wide, this loads the list for the new plane or channel.
            /// </summary>
            protected override DrawingList<DrawingBase> EnsureInit()
            {
                if (UpdateConfig() || list == null)
                {
                    if (innerlist != null)
                        innerlist.Clear();
                    Init(false);
                }
                return list;
            }

            public override void Init()
            {
                Init(true);
            }
            
            /// <summary>
            /// Init() refreshes the configuration first. EnsureInit passes false because it has
            /// just run UpdateConfig.
            /// </summary>
            public void Init(bool updateConfig)
            {
                if (updateConfig)
                    UpdateConfig();
                base.Init();
            }

            /// <summary>
            /// Reads without creating a stored list and revives disposed regions. If any revival
            /// throws, the whole list is emptied so the group shows nothing rather than part of it.
            /// </summary>
            protected override void InitInternal(List<DrawingBase> overlays)
            {
                ArrayList rl = GetRegions(false, true);
                if (rl == null) return;
                RegionDrawing o;

                foreach (object r in rl)
                {
                    o = r as RegionDrawing;
                    if (o != null)
                    {
                        if (o.IsDisposed)
                        {
                            try
                            {
                                o.Resurrect();
                            }
                            catch (Exception e)
                            {
                                LogMessenger.Default.DebugWithData("Unable to reconstitute disposed regions:", new object[] { e });
                                overlays.Clear();
                                return;
                            }
                        }
                        overlays.Add(o);
                    }
                }
            }

            public int Chan { get { return chan; } }
            public int Mask { get { return mask; } }
            public int Z { get { return z; } }
            public int T { get { return t; } }

            /// <summary>
            /// EnsureInit runs first so the displayed list matches the current plane. create=true
            /// makes the field hold a list, and the region goes into both the stored and the
            /// displayed list.
            /// </summary>
            public virtual void Add(RegionDrawing r)
            {
                EnsureInit();
                ArrayList rlist = GetRegions(true, true);
                if (rlist == null) return;
                rlist.Add(r);
                innerlist.Add(r);
                OnCollectionChanged();
            }

            /// <summary>
            /// Passes create=false, so when the field has no list nothing happens and no event is
            /// raised.
            /// </summary>
            public virtual void Remove(RegionDrawing r)
            {
                ArrayList rlist = GetRegions(false, true);
                if (rlist == null) return;
                rlist.Remove(r);
                innerlist.Remove(r);
                OnCollectionChanged();
            }

            public virtual void ClearSelected()
            {
                EnsureInit();
                RegionDrawingBase rdb;
                foreach (IDrawing o in innerlist)
                {
                    if (o is RegionDrawingBase)
                    {
                        rdb = o as RegionDrawingBase;
                        rdb.Selected = false ; 
                    }
                }
            }

            /// <summary>
            /// Selects the field-wide list or the list keyed by the cached chan, mask, z and t,
            /// which hold the values from the last UpdateConfig.
            /// </summary>
            private ArrayList GetRegions(bool create, bool update)
            {
                ArrayList rl;
                if (useFieldGlobalRegions)
                    rl = ImagingUtility.GetRegions(fov, create, update);
                else
                    rl = ImagingUtility.GetRegions(fov, Chan, Mask, Z, T, create, update);
                return rl;
            }

            /// <summary>
            /// Advances every region's dashes and returns true if the group held at least one
            /// region.
            /// </summary>
            public bool Animate()
            {
                EnsureInit();
                bool changed = false;
                RegionDrawingBase rdb;

                foreach (IDrawing o in innerlist)
                {
                    if (o is RegionDrawingBase)
                    {
                        rdb = o as RegionDrawingBase;
                        rdb.AdvanceDashes();
                        changed = true;
                    }
                }
                return changed;
            }

            /// <summary>
            /// Advances only selected regions and returns true if at least one was selected.
            /// </summary>
            public bool AnimateSelected()
            {
                EnsureInit();
                bool changed = false;
                RegionDrawingBase rdb;

                foreach (IDrawing o in innerlist)
                {
                    if (o is RegionDrawingBase)
                    {
                        rdb = o as RegionDrawingBase;
                        if (rdb.Selected)
                        {
                            rdb.AdvanceDashes();
                            changed = true;
                        }
                    }
                }
                return changed;
            }

            /// <summary>
            /// Rebuilds the stored list with only unselected regions. Only when something was
            /// removed does it clear the group's drawings and raise CollectionChanged. Without a
            /// gallery or a stored list it does nothing.
            /// </summary>
            public virtual void DeleteSelected()
            {
                FieldGallery g = this.Gallery;
                if (g == null) return;
                ArrayList regions = GetRegions(false, true);
                if (regions == null) return;
						
                ArrayList newregions = new ArrayList();
                List<RegionDrawingBase> delRegions = new List<RegionDrawingBase>();
                // Each stored entry is cast to RegionDrawing as it is enumerated.
                foreach (RegionDrawing r in regions)
                {
                    if (!r.Selected)
                    {
                        newregions.Add(r);
                    }
                    else
                    {
                        delRegions.Add(r);
                    }
                }

                if (newregions.Count < regions.Count)
                {
                    regions.Clear();
                    regions.AddRange(newregions);
                    Clear();
                    OnCollectionChanged();
                }
            }

            public override RectangleF GetBounds(int z, int t, float scale)
            {
                // Bounds come from the field's view in the gallery at the given z, t and scale.
                AFieldView view = Gallery.GetFieldView(Gallery.GetViewIndex(fov));
                return view.GetBounds(z, t, scale);
            }

            #region CollectionChanged Event
            public event EventHandler CollectionChanged;
            /// <summary>
            /// Raised after stored regions are added, removed or deleted; RegionTool relays it as
            /// RegionsChanged.
            /// </summary>
            public virtual void OnCollectionChanged()
            {
                EventHandler h = CollectionChanged;
                if (h != null)
                    h(this, new EventArgs());
            }
            #endregion
       
        }

        /// <summary>
        /// Holds RegionDrawing3D volume regions for MIP view. curSelection is the 3D region that
        /// receives newly drawn drawings, one per viewport slot.
        /// </summary>
        public class VolumeFieldGroup : FieldGroup
        {
            /// <summary>
            /// Volume regions for this field's channel, mask and t, fetched in InitInternal and
            /// kept in step with the displayed list.
            /// </summary>
            private ArrayList drawing3DList;
            private RegionDrawing3D curSelection;
            private RegionDrawing xyDrawing;
            private RegionDrawing yzDrawing;
            private RegionDrawing xzDrawing;

            public VolumeFieldGroup(Field fov) : base(fov)
            {

            }


            public override void Add(RegionDrawing r)
            {
                // A bare drawing has no viewport slot, so the viewport overload is required.
                throw new InvalidOperationException("Must call Add(RegionDrawing, Viewports) to add a RegionDrawing to a VolumeFieldGroup");
            }

            /// <summary>
            /// Creates a 3D region when none is current, then stores r in the slot of the given
            /// viewport, replacing any drawing already there. Full matches no case, so nothing is
            /// stored.
            /// </summary>
            public void Add(RegionDrawing r, Viewports view)
            {
                if (curSelection == null)
                {
                    curSelection = CreateRegionDrawing3D();
                    curSelection.Selected = true;
                }

                switch (view)
                {
                    case Viewports.XY:
                        curSelection.DrawingXY = r;
                        break;

                    case Viewports.YZ:
                        curSelection.DrawingYZ = r;
                        break;
                    case Viewports.XZ:
                        curSelection.DrawingXZ = r;
                        break;
                }
            
            }

            /// <summary>
            /// Clears whichever slot of the current 3D region holds r. A drawing held by no slot
            /// only has its selection handler detached.
            /// </summary>
            public override void Remove(RegionDrawing r)
            {
                if (curSelection != null && curSelection.DrawingXY == r)
                {
                    Remove(Viewports.XY);
                }
                else if (curSelection != null && curSelection.DrawingYZ == r)
                {
                    Remove(Viewports.YZ);
                }
                else if (curSelection != null && curSelection.DrawingXZ == r)
                {
                    Remove(Viewports.XZ);
                }

                r.HasSelectionChanged -= OnGroupObjectSelectionChanged;

            }

            /// <summary>
            /// Only the first matching flag is cleared, in XY, YZ, XZ order. Once all three slots
            /// are empty, the 3D region is removed and a later Add starts a new one.
            /// </summary>
            public void Remove(Viewports views)
            {
                if ((views & Viewports.XY) == Viewports.XY)
                {

                    curSelection.DrawingXY = null;
                }
                else if ((views & Viewports.YZ) == Viewports.YZ)
                {

                    curSelection.DrawingYZ = null;
                }
                else if ((views & Viewports.XZ) == Viewports.XZ)
                {

                    curSelection.DrawingXZ = null;
                }
                if (curSelection.DrawingXY == null && curSelection.DrawingYZ == null && curSelection.DrawingXZ == null)
                {
                    Remove(curSelection);
                    curSelection = null;
                }
            }


            /// <summary>
            /// Removing before adding keeps exactly one entry in each list and one handler
            /// subscription, and moves the region to the end.
            /// </summary>
            public void Add(RegionDrawing3D r)
            {
                innerlist.Remove(r);
                innerlist.Add(r);
                drawing3DList.Remove(r);
                drawing3DList.Add(r);
                OnCollectionChanged();
                r.HasSelectionChanged += OnGroupObjectSelectionChanged;
            }

            public void Remove(RegionDrawing3D r)
            {
                innerlist.Remove(r);
                drawing3DList.Remove(r);
                r.HasSelectionChanged -= OnGroupObjectSelectionChanged;
                OnCollectionChanged();
            }

            public RegionDrawing3D GetSelection()
            {
                return curSelection;
            }

            /// <summary>
            /// Returns null outside MIP view. Bounds are copied from the three viewports, and the
            /// new region is added and marked selected.
            /// </summary>
            public RegionDrawing3D CreateRegionDrawing3D()
            {
                if (Gallery.ViewState != ImageController.ViewMode.Mip) return null;
                MultiPortVolumeView mpu = Gallery.GetFieldView(Gallery.GetViewIndex(fov))
                    as MultiPortVolumeView;

                RegionDrawing3D r3d = new RegionDrawing3D();
                r3d.BoundsXY = mpu.GetXYBounds();
                r3d.BoundsYZ = mpu.GetYZBounds();
                r3d.BoundsXZ = mpu.GetXZBounds();

                r3d.Selected = true;
                Add(r3d);
                OnCollectionChanged();
                return r3d;
            }

            /// <summary>
            /// Loads volume regions by channel, mask and t, without z. The last selected one found
            /// becomes curSelection.
            /// </summary>
            protected override void InitInternal(List<DrawingBase> overlays)
            {
                drawing3DList = ImagingUtility.GetVolumeRegions(fov, Chan, Mask,  T);
                foreach (object obj in drawing3DList)
                {
                    overlays.Add((DrawingBase)obj);
                    if (((RegionDrawing3D)obj).Selected == true)
                        curSelection = (RegionDrawing3D)obj;
                }
            }

            /// <summary>
            /// Besides deselecting every drawing, it drops curSelection, so the next drawing starts
            /// a new 3D region.
            /// </summary>
            public override void ClearSelected()
            {
                EnsureInit();
                RegionDrawingBase rdb;
                foreach (IDrawing o in innerlist)
                {
                    if (o is RegionDrawingBase)
                    {
                        rdb = o as RegionDrawingBase;
                        rdb.Selected = false;
                    }
                }
                if (curSelection != null)
                {
                    curSelection.Selected = false;
                    curSelection = null;
                    
                }
                xyDrawing = null;
                yzDrawing = null;
                xzDrawing = null;

            }

            /// <summary>
            /// Keeps only unselected volume regions and clears the group if any were removed.
            /// Without a gallery or a region list it does nothing.
            /// </summary>
            public override void DeleteSelected()
            {
                FieldGallery g = this.Gallery;
                if (g == null) return;
                ArrayList regions = ImagingUtility.GetVolumeRegions(fov, Chan, Mask,  T);
                if (regions == null) return;


                ArrayList newregions = new ArrayList();
                foreach (RegionDrawing3D r in regions)
                {
                    if (!r.Selected)
                    {
                        newregions.Add(r);
                    }
                }

                if (newregions.Count < regions.Count)
                {
                    regions.Clear();
                    regions.AddRange(newregions);
                    Clear();
                    OnCollectionChanged();
                }
            }

            /// <summary>
            /// When the current 3D region is deselected from outside, ClearSelected drops it so
            /// later drawings start a new one. It acts only when a controller is set.
            /// </summary>
            private void OnGroupObjectSelectionChanged(object sender, EventArgs e)
            {
                RegionDrawing3D testSelection = sender as RegionDrawing3D;
                if (controller != null && testSelection != null && curSelection == testSelection)
                {
                    if (testSelection.Selected == false)
                    {
                        ClearSelected();
                    }
                }
            }
        }
    }
}
