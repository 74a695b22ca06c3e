/*
 * A gallery tool for drawing outline shapes over a field's mask and then applying them as
 * additions to or removals from that mask. Mouse and key handlers on the gallery build an
 * in-progress overlay according to the draw mode. Finishing a shape hands it to CommitAddShape,
 * which submits an undoable action through the application's action controller. maskActions shares
 * maskManager, where overlays are stored and read back by mask ID, Z and T for drawing,
 * hit-testing, selection and the context menu. Setting Active to true hooks the handlers, shows
 * the mask and docks a side panel; setting it false tears these down and remeasures the frames.
 * Live tracking commands arrive through TrackModel_MaskEditCommandInvoked and are built into 3D or
 * image-processing shapes that go through the same action path.
 */
namespace ValbeVio.RalnoTec.Tools.MaskEditTool
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Linq;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.IO;

    using ValbeVio.MainGUI.Views.Imaging;
    using ValbeVio.MainGUI.Utility;
    using ValbeVio.MainGUI.ViewModels;
    using ValbeVio.SVMeasurement.WizardRecipes;

    using DravoNia.Modeling.Documentation;
    using DravoNia.Imaging;
    using DravoNia.Imaging.Model.Mask;
    using DravoNia.Utility.Job;
    using DravoNia.Utility;
    using DravoNia.Modeling;
    using DravoNia.Recipe;
    using Common;
    using ValbeVio.RalnoTec.Util;

    using Image = DravoNia.Imaging.Image;

    [Hotkey(ConsoleKey.C, 0, "Switch to closed shape tool (Default)", "MaskEditTool")]
    [Hotkey(ConsoleKey.P, 0, "Switch to Polygon tool", "MaskEditTool")]
    [Hotkey(ConsoleKey.I, 0, "Switch to Line tool.", "MaskEditTool")]
    [Hotkey(ConsoleKey.F, 0, "Switch to Free Form Line tool.", "MaskEditTool")]
    [Hotkey(ConsoleKey.S, 0, "Copy selected to next Timeframe..", "MaskEditTool")]
    [Hotkey(ConsoleKey.A, 0, "Copy all to next Timeframe.", "MaskEditTool")]
    [Spec(DevelopmentSpec.SPEC_468)]
    [Spec(DevelopmentSpec.SPEC_459)]
    [Spec(DevelopmentSpec.SPEC_461)]
    [Documentation("MaskEditTool",
Summary = @"
Allows the user to add or subtract from a mask. The mask region edited is specific to Timeframe, Z Plane, and channel. Basic use: Draw a region, right click to add or remove the region.
		
[[File:maskEditZymoView.png|500px|border|Right Click Context Menu]]
				
",
Actions = @"

First, a user must draw mask edit shapes to manipulate the image.  Once these are drawn, they can be moved, resized, and rotated. Then the user can add/remove from the underlying mask.

{| class=""wikitable""
|+ align=""top"" |''Shape Drawing Modes''
|-
! scope=""col""| Mode
! scope=""col""| How to draw
|-
! scope=""row""| Freeform Shape
| Left click and drag to draw a shape. Letting up on the mouse will automatically complete and create the shape.
|-			  
! scope=""row""| Polygon
| Left click to place each point. Pressing enter or double clicking will confirm and create the shape.
|-
! scope=""row""| Line
| Left click to place two points. The shape will be added after these points are placed.
|-	
|}

(Available on the right side panel, as well as [Hotkeys])

Once a shape has been drawn, it can be modified in the following ways:

[[File:maskEditShapeSelected.png|border|Shape Drawing Modes]]

Click on a shape to get the edit bounds, and resize/rotate overlay to show up.  Scrolling over the squares/grips will show which direction they will 

{| class=""wikitable""
|+ align=""top"" |''Resize/Rotate/Move Actions. A shape must be selected to do these:''
|-
! scope=""col""| Action
! scope=""col""| User Input(s)
! scope=""col""| Post conditions
|-
! scope=""row""| Move
| Click and drag on the shape itself.
| The shape is moved with the mouse as it is dragged within the image.
|-
! scope=""row""| Resize
| Click and drag the squares around the overlay.
| The shape is resized by the mouse dragging.
|-
! scope=""row""| Rotate
| Click and drag on the circle above the shape
| The shape is rotated by the mouse dragging.
|-	
|}

Once the shape is in the proper position, the following actions can take place:

{| class=""wikitable""
|+ align=""top"" |''Mask Edit Actions''
|-
! scope=""col""| Action
! scope=""col""| User Input(s)
! scope=""col""| Effects Areas
! scope=""col""| Post conditions
|-
! scope=""row""| Add Mask Region
| Right click on a drawn shape and click 'Add'
| Image View
| The drawn mask shape appears as a mask on the current image.
|-			  
! scope=""row""| Remove Mask Region
| Right click on a drawn shape and click 'Remove'
| Image View
| The drawn mask shape is removed from the mask area.
|-
! scope=""row""| Copy Selected to Next Timeframe
| Click 'Copy Selected to Next Timeframe' or press key 'S'.
| Mask Edit Overlay Drawings
| The selected drawn shape is copied to the next timeframe.
|-
! scope=""row""| Copy All to Next Timeframe
| Click 'Copy All to Next Timeframe' or press key 'A'.
| Mask Edit Overlay Drawings
| All of the currently drawn shapes are copied to the next timeframe.
|-
|}

== Right Side Panel ==

The right side panel's behavior is to synchronize selection between the image view.  The user can select drawn shapes, toggle through drawing modes, and copy shapes from it.

[[File:maskEditShapeDrawingModes.PNG|border|Shape Drawing Modes]]


{| class=""wikitable""
|+ align=""top"" |''Panel Grid Actions''
|-
! scope=""col""| Action
! scope=""col""| User Input(s)
! scope=""col""| Effects Areas
! scope=""col""| Post conditions
|-
! scope=""row""| Click on Drawn region (Blue)
| Left mouse click on a drawn shape row.
| Mask Edit Tool Selection
| The drawn mask shape is selected, in it's matched up light blue color and is editable (move, resize, rotate etc).
|-			  
! scope=""row""| Click on Added/Removed region (Red/Green)
| Left mouse click on a added/removed shape row.
| Mask Edit Tool Selection
| The added/removed mask shape is selected and highlighted in green/red, but is not editable (move, resize, rotate etc).
|-		
|}

",
        Misc = "",
        Category = "Tools")]
    public class MaskEditTool : GalleryToolEditDrawing, IDisposable
    {
        #region Members
        // Created in init with maskManager and the gallery; it supplies the undo/redo history, the
        // edited-timeframe list and the commit, undo/redo, selection and visibility events this
        // tool subscribes to or raises.
        private MaskEditActions maskActions;
        // Every shape started by CreateMaskShape is appended here; the list is only emptied by
        // ReinitState.
        private List<MaskEditShape> maskShapes = new List<MaskEditShape>();
        // The shape being drawn right now, or null when no drawing is in progress; most mouse
        // handlers test it to decide whether a click starts a shape or extends one.
        private MaskEditOverlay currentOverlay;
        // Stays set after the shape is committed, so Escape can still remove the most recent shape
        // while its operation is Drawn.
        private MaskEditOverlay lastOverlayCreated;
        // Set to the overlay hit by the latest right-click, just before the context menu opens.
        private MaskEditOverlay currentRightClickedOverlay;
        // Replaced on every DrawLocalExposed and isAHit call with the overlays stored for the
        // active mask at the current Z and T; may be null when none are stored.
        private List<MaskEditOverlay> currentMaskOverlays = new List<MaskEditOverlay>();

        // Shared with maskActions; ReinitState replaces it and passes the new instance to
        // maskActions so both keep pointing to the same store.
        public SevenDimManager<MaskEditOverlay> maskManager = new SevenDimManager<MaskEditOverlay>();


        // Chooses how mouse events build a shape: click-per-vertex Polygon, two-click Line, or
        // drag-based FreeFormPolygon and FreeFormLine.
        private MaskEditDrawMode drawMode;

        // Built on the first right-click hit and reused afterwards.
        private ContextMenuStrip shapeContextMenu;

        // Backing field for CachedRF; setupHandlers and OnMouseDownExposed overwrite it with the
        // gallery's own form.
        private RecognitionFrame cachedRFRef;

        // Created each time the tool is activated inside a RecognitionFrame; HandleKeyPress
        // ignores keys while it is null.
        private MaskEditPanel panel;

        // Guards init so gallery and action events are not subscribed twice; setupHandlers clears
        // it when handlers are removed.
        private bool handlersSetup;
        #endregion

        #region Line Members

        // Field-coordinate ends of the line being drawn; the line is stored as a rectangle around
        // these two points, inflated by lineWidth.
        PointF startLinePoint = PointF.Empty;
        PointF endLinePoint = PointF.Empty;
        // Thickness passed to MaskEditUtil.inflatedRect, so a line becomes a thin closed polygon
        // rather than a zero-area segment.
        private float lineWidth = 1.5f;

        #endregion
        #region Constructor
        public MaskEditTool()
        {
            // init runs before the hooks below, so maskActions exists before ReinitState can be
            // reached through them.
            init();

            // set up this handler so while mask edit tool active we do something
            if (CachedRF != null)
            {
                // Remove-then-add keeps this instance from holding the handler twice; closing the
                // frame reuses the CQ-loaded handler to purge all edit state.
                CachedRF.FormClosing -= ApplicationStateModel_CQItemsLoaded;
                CachedRF.FormClosing += ApplicationStateModel_CQItemsLoaded;
            }

            // Loading new CQ fields resets the tool through ReinitState, so overlays and history
            // from before the load are dropped.
            MainGUI.ApplicationStateModel.CQFieldsLoaded -= ApplicationStateModel_CQItemsLoaded;
            MainGUI.ApplicationStateModel.CQFieldsLoaded += ApplicationStateModel_CQItemsLoaded;
        }

        public MaskEditTool(FieldGallery inputGallery)
        {
            // The gallery is stored before init so setupHandlers and MaskEditActions receive it;
            // the hooks that follow match the parameterless constructor.
            gallery = inputGallery;
            init();

            // set up this handler so while mask edit tool active we do something
            if (CachedRF != null)
            {
                CachedRF.FormClosing -= ApplicationStateModel_CQItemsLoaded;
                CachedRF.FormClosing += ApplicationStateModel_CQItemsLoaded;
            }

            MainGUI.ApplicationStateModel.CQFieldsLoaded -= ApplicationStateModel_CQItemsLoaded;
            MainGUI.ApplicationStateModel.CQFieldsLoaded += ApplicationStateModel_CQItemsLoaded;
        }
        #endregion
        #region Dispose
        void IDisposable.Dispose()
        {
            // Handlers are removed before base.Dispose so no gallery or frame event reaches this
            // tool while it is being torn down.
            MainGUI.ApplicationStateModel.CQFieldsLoaded -= ApplicationStateModel_CQItemsLoaded;
            setupHandlers(false);
            base.Dispose();
        }
        #endregion
        #region Init
        public override void Init()
        {
            init();
        }

        private void init()
        {
            // setupHandlers returns early without setting handlersSetup when gallery is null, so a
            // later Init with a gallery in place subscribes then.
            if (!handlersSetup)
            {
                setupHandlers(true);

            }

            // Reusing the existing MaskEditActions keeps its undo/redo history and timeframe list
            // across re-activation; only its gallery is refreshed.
            if (maskActions == null)
            {
                maskActions = new MaskEditActions(maskManager, gallery);
            }
            else
            {
                maskActions.setGallery(gallery);
            }

        }
        #endregion
        #region CheckVisibility
        public override bool CheckVisible(int locale)
        {
            // The tool is reported visible exactly while input is enabled, that is while it is
            // active.
            return inputEnabled;
        }
        #endregion

        public RecognitionFrame CachedRF
        {
            get
            {
                // Resolved lazily from the main form's active frame, and only once a gallery
                // exists; an explicit set or setupHandlers can replace it with the gallery's own
                // form.
                if (cachedRFRef == null && gallery != null)
                {
                    cachedRFRef = MainGUI.MainForm.Instance.ActiveRecognitionFrame;
                }
                return cachedRFRef;
            }
            set { cachedRFRef = value; }
        }

        #region EnableMiniMapInput
        public override bool EnableMiniMapInput
        {
            // The minimap never forwards input to this tool.
            get { return false; }
        }
        #endregion

        public override bool Active
        {
            get { return InputEnabled; }
            set
            {
                // do not do setup again (includes this if)
                if (value == base.InputEnabled) return;
                // InputEnabled is set first so handlers and DrawLocalExposed already see the new
                // state during the setup or teardown below.
                base.InputEnabled = value;


                if (value)
                {
                    // Activation makes this the gallery's tool, shows a cross cursor, reruns Init
                    // in case the gallery changed, and turns the active mask on so there is
                    // something to edit.
                    gallery.ActiveTool = this;
                    gallery.Cursor = System.Windows.Forms.Cursors.Cross;
                    Init();
                    TurnActiveMaskOnForEditing();
                    // Live tracking is only told about mask edit mode when licensed; its
                    // MaskEditCommandInvoked event feeds TrackModel_MaskEditCommandInvoked, and
                    // the same condition unsubscribes it on deactivation.
                    if (MainGUI.Settings.IsSupportLicensed && gallery != null && gallery.Model != null)
                    {
                        // Live track needs to be informed we have entered mask edit mode
                        gallery.Model.TrackModel.InMaskEditMode = true;
                        gallery.Model.TrackModel.MaskEditCommandInvoked += TrackModel_MaskEditCommandInvoked;
                    }
                    // The frame is re-resolved from the gallery's own form, replacing any frame
                    // cached from the main form.
                    CachedRF = gallery.FindForm() as RecognitionFrame;
                    if (CachedRF != null)
                    {
                        // A new panel is created on each activation; it is docked only when the
                        // frame's gallery is visible.
                        panel = new MaskEditPanel(this);

                        if (CachedRF.Gallery.Visible)
                        {
                            CachedRF.BeginUpdate();

                            CachedRF.AddCornerControl("Mask Edit Tool", panel, -1, RecognitionFrame.CornerControl.UpperRight);

                            // force a reinit of corner control measure order.
                            var upperLeftWasVisible = (CachedRF.VisibleCornerControl == RecognitionFrame.CornerControl.UpperLeft) ? true : false;
                            // The visible corner ends where it started when that was UpperLeft;
                            // from any other corner it ends as UpperRight, which shows the new
                            // panel.
                            CachedRF.VisibleCornerControl = RecognitionFrame.CornerControl.UpperRight;
                            if (upperLeftWasVisible)
                            {
                                CachedRF.VisibleCornerControl = RecognitionFrame.CornerControl.UpperLeft;
                            }

                            CachedRF.EndUpdate();
                        }
                    }
                }
                else
                {
                    // remove ourselves from the panel
                    if (CachedRF == null) { return; }

                    // HACK: Reexamine if we have proc guid to even mask edit. Since we show up first lets select orientation
                    if (CachedRF.MaskProcedureGuid.Equals(Guid.Empty))
                    {
                        // When the frame has no mask procedure, the first WizardMeasurementRecipe
                        // found becomes it, so RemeasureFrames below has a procedure to use; with
                        // none found the GUID stays empty.
                        List<Tuple<string, IRecipe>> procedures = MainGUI.FieldManagement.GetRecipesInProcedures<WizardMeasurementRecipe>(true);
                        if (procedures.Count > 0) { CachedRF.MaskProcedureGuid = procedures[0].Item2.ID; }
                    }

                    // Teardown order: disable input, reset the cursor, clear selection and
                    // history, then release the gallery's active tool only if it is still this
                    // one.
                    inputEnabled = false;
                    gallery.Cursor = System.Windows.Forms.Cursors.Default;
                    Clear();
                    clearHistory();

                    if (gallery.ActiveTool == this)
                    {
                        gallery.ActiveTool = null;
                    }

                    if (CachedRF != null)
                    {
                        CachedRF.RemoveCornerControl(RecognitionFrame.CornerControl.UpperRight);

                        // HACK: Force recalculation on reloaded masks at the controller level. 
                        // If no one asked for recalculation, there will be no FOV's recalculated! 
                        MaskEditUtil.RemeasureFrames(this, CachedRF.MaskProcedureGuid);
                    }

                    // The panel is not disposed here; only its event hookups are released, and a
                    // fresh panel is made on the next activation.
                    if (panel != null)
                    {
                        panel.HookupEvents(false);
                    }

                    // Gallery, action and frame handlers are dropped last, which also clears
                    // handlersSetup so the next Init subscribes again.
                    setupHandlers(false);
                    
                    if (MainGUI.Settings.IsSupportLicensed && gallery != null && gallery.Model != null)
                    {
                        // notify live track exit edit mode
                        gallery.Model.TrackModel.InMaskEditMode = false;
                        gallery.Model.TrackModel.MaskEditCommandInvoked -= TrackModel_MaskEditCommandInvoked;
                    }
                }
            }
        }

        #region TrackModel_MaskEditCommandInvoked
        private void TrackModel_MaskEditCommandInvoked(MaskEditCommandArgs inputMaskCmdArgs)
        {
            // The active mask is switched on first; the return value is ignored and the
            // missing-mask case is caught below by the ActiveChannelMask check.
            TurnActiveMaskOnForEditing();

            MaskEditUndoRedoArgs undoRedoArgs = new MaskEditUndoRedoArgs();

            // The command's shape and operation codes are cast straight to EditShape3DType and
            // EditShapeState; the overlay starts as a shape3D shape and some cases below change
            // its type.
            var shapeType = (EditShape3DType)inputMaskCmdArgs.shape;
            var opType = (EditShapeState)inputMaskCmdArgs.op;

            MaskEditOverlay overlay = new MaskEditOverlay();
            overlay.Shape = new MaskEditShape();
            overlay.Shape.ShapeType = EditShapeType.shape3D;

            switch (shapeType)
            {
                case EditShape3DType.Sphere:
                    // Sphere and cube stacks are built around the command centre with half the
                    // width and half the height as extents; Z is then the lowest plane, e.g. z 10
                    // and height 6 give Z 7.
                    overlay.Shape.PolyStack = MaskEditUtil.CreateSphereStack(inputMaskCmdArgs.x, inputMaskCmdArgs.y, inputMaskCmdArgs.z, inputMaskCmdArgs.width / 2f, inputMaskCmdArgs.height / 2f);
                    overlay.Shape.Z = (int)(inputMaskCmdArgs.z - inputMaskCmdArgs.height / 2f);
                    break;
                case EditShape3DType.Cube:
                    overlay.Shape.PolyStack = MaskEditUtil.CreateCubeStack(inputMaskCmdArgs.x, inputMaskCmdArgs.y, inputMaskCmdArgs.z, inputMaskCmdArgs.width / 2f, inputMaskCmdArgs.height / 2f);
                    overlay.Shape.Z = (int)(inputMaskCmdArgs.z - inputMaskCmdArgs.height / 2f);
                    break;
                case EditShape3DType.Plane:
                    // create a new set of these as a wiggly
                    var baseDepth = gallery.ActiveFov.BaseDepth;
                    var outputZ = 0;
                    var outputPoints = new Point3F[inputMaskCmdArgs.points.Length];
                    for (int i = 0; i < inputMaskCmdArgs.points.Length; i++)
                    {
                        outputPoints[i] = inputMaskCmdArgs.points[i];
                        outputPoints[i].Z = baseDepth - outputPoints[i].Z;
                    }

                    overlay.Shape.ShapeType = EditShapeType.imageProcessingOperationPlane;
                    overlay.Shape.IpPoints = outputPoints.ToList();
                    overlay.Shape.Z = outputZ;
                    break;
                // Whole-mask dilate/erode carries only a width, truncated to an int, e.g. 2.7
                // becomes 2.
                case EditShape3DType.DilateErodeWholeMask:
                    overlay.Shape.ShapeType = EditShapeType.imageProcessingOperation;
                    overlay.Shape.Width = (int)inputMaskCmdArgs.width;
                    break;
                // The selected-objects variant also carries the sample IDs of the objects to
                // change.
                case EditShape3DType.DilateErodeSelectedObjects:
                    overlay.Shape.ShapeType = EditShapeType.imageProcessingOperationSelectedObjects;
                    overlay.Shape.Width = (int)inputMaskCmdArgs.width;
                    overlay.Shape.SelectedSampleIDs = inputMaskCmdArgs.sampleIDs;
                    break;
            }

            var srv = gallery.ActiveChannel;
            var img = gallery.ActiveChannelMask;
            // With no active channel mask nothing is submitted and the overlay built above is
            // discarded.
            if (img == null) { return; }
            var mask = ImagingUtility.GetMask(CachedRF.ActiveFov, gallery.ActiveChannelMask.Channel, gallery.ActiveChannelMask.Mask);
            overlay.Shape.MaskID = mask.ID;
            // The frame's timeframe is preferred over the gallery's when a frame is known.
            overlay.Shape.T = (CachedRF != null) ? CachedRF.T : gallery.T;
            // The overlay is queued before its operation and field ID are set; those assignments
            // still reach it because MaskEditOverlay is a reference type and the args hold the
            // same object.
            undoRedoArgs.shapesToAdd.Add(overlay);

            overlay.Shape.Operation = opType;
            overlay.Shape.FieldID = gallery.ActiveFov.ID;



            // Submitting through the action controller puts the tracking edit in the same
            // undo/redo stream as edits made with the mouse.
            MaskEditSVAction mceaa = new MaskEditSVAction(this, undoRedoArgs);
            MainGUI.ApplicationStateModel.ActionController.DoAction(mceaa);
        }
        #endregion

        #region Properties
        public FieldGallery Gallery
        {
            get { return gallery; }
        }

        public bool ShiftIsDown
        {
            // Reads the live keyboard state rather than an event's modifiers, so it reflects Shift
            // at the moment of the call.
            get { return (Control.ModifierKeys & Keys.Shift) != 0; }
        }

        public override string Name
        {
            get { return "MaskEditTool"; }
        }

        public List<EditedTimeframe> EditedTimeframes
        {
            // Forwards to maskActions, so init must have run first.
            get { return maskActions.EditedTimeframes; }
        }

        public MaskEditDrawMode DrawMode
        {
            get { return drawMode; }
            set { drawMode = value; }
        }

        public List<MaskEditOverlay> CurrentMaskOverlays
        {
            get { return currentMaskOverlays; }
            set { currentMaskOverlays = value; }
        }

        public MaskEditActions MaskActions
        {
            get { return maskActions; }
            set { maskActions = value; }
        }

        public float LineWidth
        {
            get { return lineWidth; }
            set { lineWidth = value; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Makes sure the active mask is shown so it can be edited. Returns false when there is no mask to edit.
        /// </summary>
        /// <returns></returns>
        private bool TurnActiveMaskOnForEditing()
        {
            if (CachedRF != null)
            {
                // Returns true at once when the current mask is already shown and the gallery has
                // an active channel mask; otherwise an existing mask is shown, and the tabs are
                // refreshed when the mask tab is not active.
                Image mask = ImagingUtility.GetMask(CachedRF.ActiveFov, CachedRF.Viewer.ActiveChannelIndex, CachedRF.Viewer.ActiveMaskIndex);
                if (CachedRF.Viewer.Model.MaskModel.CurrentMaskOn && CachedRF.Gallery.ActiveChannelMask != null)
                {
                    return true;
                }

                if (mask != null)
                {
                    CachedRF.Viewer.ShowMask(CachedRF.Viewer.ActiveChannelIndex, CachedRF.Viewer.ActiveMaskIndex, true);
                    if (!CachedRF.Viewer.SelectedMaskTabActive)
                    {
                        CachedRF.Viewer.UpdateTabs();
                    }
                    return true;
                }
            }

            return false;
        }

        private bool AddAndShowMask()
        {
            if (CachedRF != null)
            {
                // true -> show all masks for the channels
                // true -> show this mask now
                int maskIndex = 0;
                // The index AcquireMask writes is not used, and the method returns false on every
                // path; OnMouseDownExposed ignores the result and returns, so editing starts on a
                // later click.
                CachedRF.Viewer.AcquireMask(out maskIndex, true, true);
            }

            return false;
        }

        /// <summary>
        /// Used so this tool can be "something" in the standalone paths where it was not necessarily in an MV prior.
        /// </summary>
        /// <param name="inputGallery"></param>
        public void SetGallery(FieldGallery inputGallery)
        {
            // Requires init to have created maskActions; the gallery is passed on so both work on
            // the same gallery.
            gallery = inputGallery;
            maskActions.setGallery(inputGallery);
        }

        /// <summary>
        /// Clears the undo/redo history of the mask edits.
        /// </summary>
        public void clearHistory() {
            // Delegates to maskActions; the teardown in Active and ReinitState both empty the
            // history this way.
            maskActions.clearHistory();
        }

        #region Draw
        /// <summary>
        /// Invocation of DrawLocalExposed with the expectation of being exposed at the base class.  this is what the galleries are expecting.
        /// 
        /// This calls base.draw to allow other draw actions in other classes that might inherit this class in the future.
        /// </summary>
        /// <param name="locale"></param>
        /// <param name="g"></param>
        /// <param name="clip"></param>
        /// <param name="z"></param>
        /// <param name="t"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        protected override bool DrawLocal(int locale, Graphics g, RectangleF clip, int z, int t, float scale)
        {
            // note the this call should likely be before the base call if 
            // we find ourselves wanting to draw something in this tool behind another view.
            bool returnValue = this.DrawLocalExposed(locale, g, clip, z, t, scale);

            // the rest of these drawing will be for the handles above the shape being edited.
            returnValue |= base.DrawLocal(locale, g, clip, z, t, scale);

            // True when either this tool or the base drew something.
            return returnValue;
        }

        /// <summary>
        /// Prior to bad threading changes, draw local was handled by an overridden function, which required an accessor like the following self call.
        /// </summary>
        /// <example>
        /// MaskEditTool met = <get reference to mask edit tool>;
        /// met.DrawLocalExposed(<args>);
        /// </example>
        /// <param name="locale"></param>
        /// <param name="g"></param>
        /// <param name="clip"></param>
        /// <param name="z"></param>
        /// <param name="t"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        public bool DrawLocalExposed(int locale, Graphics g, RectangleF clip, int z, int t, float scale)
        {
            // Nothing is drawn while inactive or with no active channel mask, and false is
            // returned.
            if (!inputEnabled || gallery == null || gallery.ActiveChannelMask == null)
            {
                return false;
            }

            // The mask is resolved for the field shown at this locale, so each view in the gallery
            // draws the overlays of its own field's mask.
            Field f = gallery.GetFieldView(locale).Fov;
            Image img = ImagingUtility.GetMask(f, gallery.ActiveChannel, gallery.ActiveChannelMask.Mask);

            if (img == null) { return false; }

            if (currentOverlay != null)
            {
                // The in-progress shape is drawn first, beneath the stored overlays.
                currentOverlay.Draw(g, clip, z, t, scale, img.ID);
            }

            // Only overlays stored for this mask at the view's own Z and T are fetched.
            currentMaskOverlays = maskManager.GetObjectsAtZTM(img.ID, z, t);

            if (currentMaskOverlays == null)
            {
                // Selection is cleared only for the locale that owns it, so drawing another view
                // with no overlays does not drop it.
                if (CurrentlySelectedLocale == locale)
                {
                    setSelection(null, false);
                }
                return false; // needed to return false for recalc mask and rt refresh of object count
            }

            // Visibility is reset on every draw, so applied Add/Delete shapes are hidden again as
            // soon as they are deselected.
            refreshOverlayVisibility(currentMaskOverlays);

            bool foundSelected = false;
            foreach (MaskEditOverlay olay in currentMaskOverlays)
            {
                olay.Draw(g, clip, z, t, scale, img.ID);

                if (olay == CurrentlySelectedIDrawing)
                {
                    foundSelected = true;
                }
            }

            // If the selected drawing was not among this view's overlays, e.g. after Z or T
            // changed, the selection is dropped.
            if (!foundSelected && CurrentlySelectedLocale == locale)
            {
                setSelection(null, false);
            }
            return true;
        }

        private void refreshOverlayVisibility(List<MaskEditOverlay> overlaysToDraw) {
            // IF: the shape is an added or removed restore the draw internal flag to hide added/removed shapes
            // ELSE: continue displaying those shapes
            foreach (MaskEditOverlay olay in overlaysToDraw) {
                // Applied Add and Delete shapes are hidden; Drawn shapes keep whatever Visible
                // value they had.
                if (olay.Shape.Operation == EditShapeState.Add || olay.Shape.Operation == EditShapeState.Delete) {
                    olay.Visible = false;
                }

                // The selected overlay is shown whatever its operation, which is how a panel
                // selection of an added or removed shape becomes visible.
                if (CurrentlySelectedIDrawing == olay) {
                    olay.Visible = true;
                }
            }
        }
        #endregion

        public void switchEditingMode(MaskEditDrawMode mode)
        {
            // Unlike the hotkeys in HandleKeyDown, this does not call panel.refreshDrawMode.
            drawMode = mode;
        }

        public void setupHandlers(bool add)
        {
            // With no gallery there is nothing to hook, and handlersSetup is left as it was.
            if (gallery == null)
            {
                return;
            }

            if (add)
            {
                // maskActions must already exist here because its CommitChange and CommitUndoRedo
                // events are subscribed below.
                gallery.MouseUp += new MouseEventHandler(HandleMouseUp);
                gallery.MouseMove += new MouseEventHandler(HandleMouseMove);
                gallery.KeyDown += new KeyEventHandler(HandleKeyDown);
                gallery.KeyPress += new KeyPressEventHandler(HandleKeyPress);
                gallery.DoubleClick += new EventHandler(HandleDoubleClick);
                maskActions.CommitChange += new MaskCommitHandler(HandleMaskEditCommit);
                maskActions.CommitUndoRedo += new MaskCommitHandler(HandleMaskUndoRedo);
                RecognitionFrame rf;
                // The frame cache is refreshed to the gallery's own form before frame events are
                // hooked.
                rf = gallery.FindForm() as RecognitionFrame;
                cachedRFRef = rf;
                if (CachedRF != null)
                {
                    CachedRF.Viewer.LastClickedTabItemChanged += HandleChannelMixChanged;
                    CachedRF.FormClosing += CachedRF_FormClosing;
                    MainGUI.ApplicationStateModel.CQFieldsLoaded += ApplicationStateModel_CQItemsLoaded;
                }


                handlersSetup = true;
            }
            else
            {
                // Fresh delegate instances still remove the earlier subscriptions because
                // delegates compare equal by target and method.
                maskActions.CommitUndoRedo -= new MaskCommitHandler(HandleMaskUndoRedo);
                maskActions.CommitChange -= new MaskCommitHandler(HandleMaskEditCommit);
                gallery.MouseUp -= new MouseEventHandler(HandleMouseUp);
                gallery.MouseMove -= new MouseEventHandler(HandleMouseMove);
                gallery.KeyDown -= new KeyEventHandler(HandleKeyDown);
                gallery.KeyPress -= new KeyPressEventHandler(HandleKeyPress);
                gallery.DoubleClick -= new EventHandler(HandleDoubleClick);
                if (CachedRF != null)
                {
                    CachedRF.Viewer.LastClickedTabItemChanged -= HandleChannelMixChanged;
                    CachedRF.FormClosing -= CachedRF_FormClosing;
                    MainGUI.ApplicationStateModel.CQFieldsLoaded -= ApplicationStateModel_CQItemsLoaded;
                }


                handlersSetup = false;
            }
        }

        void ApplicationStateModel_CQItemsLoaded(object sender, EventArgs e)
        {
            // Fired by CQ field loads and, through the constructors' FormClosing hook, by frame
            // closing; both purge all edit state.
            ReinitState();
        }

        // Hooked to the frame's FormClosing in setupHandlers; resets the same way as a CQ load.
        void CachedRF_FormClosing(object sender, FormClosingEventArgs e)
        {
            ReinitState();
        }

        private void ReinitState()
        {
            // PURGE EVERYTHING
            maskActions.clearHistory();
            // History, drawn shapes and the overlay store are all dropped; a new SevenDimManager
            // replaces the old one and maskActions is pointed at it so both keep sharing one
            // store.
            maskShapes.Clear();
            if (currentMaskOverlays != null) { currentMaskOverlays.Clear(); }
            maskManager = new SevenDimManager<MaskEditOverlay>();
            maskActions.Manager = maskManager;

            // Any in-progress or last-created overlay is forgotten, and drawing restarts in
            // FreeFormPolygon with no line ends.
            currentOverlay = null;
            lastOverlayCreated = null;
            drawMode = MaskEditDrawMode.FreeFormPolygon;
            startLinePoint = PointF.Empty;
            endLinePoint = PointF.Empty;
        }

        #region Handlers
        private void HandleKeyPress(Object sender, KeyPressEventArgs e)
        {
            // Copies need the panel because its AllFramesCopy flag decides between next-T and
            // all-timeframe copies.
            if (!InputEnabled || gallery == null || panel == null) { return; }
            switch (e.KeyChar)
            {
                case 'A':
                case 'a':
                    CopyAllOverlaysToNextT(panel.AllFramesCopy);
                    break;
                case 'S':
                case 's':
                    CopySelectedShapeToNextFrame(panel.AllFramesCopy);
                    break;
            }
        }

        #region Copy Drawings Methods
        public void CopyAllOverlaysToNextT(bool allFrames)
        {
            // Nothing happens on the last timeframe, e.g. with MaxSpan 5 and T 4; this check also
            // applies when copying to all timeframes.
            if (gallery.T + 1 >= gallery.MaxSpan) { return; }

            string confirmPrompt = allFrames ? "Copy all of the edited shapes to all other timeframes?" : "Copy all of the edited shapes to the next T?";
            DialogResult res = MessageBox.Show(confirmPrompt, "Confirm Copy", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (res == DialogResult.Yes)
            {
                // Only overlays of the active mask at the gallery's current Z and T are copied.
                Image mask = ImagingUtility.GetMask(gallery.ActiveFov, gallery.ActiveChannelMask.Channel, gallery.ActiveChannelMask.Mask);
                List<MaskEditOverlay> overlaysOnCurrentT = maskManager.GetObjectsAtZTM(mask.ID, gallery.Z, gallery.T);

                CopyShapesToOtherZT(overlaysOnCurrentT, allFrames);
            }
        }

        public void CopySelectedShapeToNextFrame(bool allFrames)
        {
            // Needs a selection; only CurrentlySelectedIDrawing is copied even when several shapes
            // are selected.
            if (gallery.T + 1 >= gallery.MaxSpan || CurrentlySelectedIDrawing == null) { return; }

            string confirmPrompt = allFrames ? "Copy the selected edited shape to all other timeframes?" : "Copy the selected edited shape to  to the next T?";
            DialogResult res = MessageBox.Show(confirmPrompt, "Confirm Copy", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (res == DialogResult.Yes)
            {
                MaskEditOverlay temp = this.CurrentlySelectedIDrawing as MaskEditOverlay;
                List<MaskEditOverlay> overlaysOnCurrentT = new List<MaskEditOverlay>();
                overlaysOnCurrentT.Add(temp);

                CopyShapesToOtherZT(overlaysOnCurrentT, allFrames);
            }
        }

        private void CopyShapesToOtherZT(List<MaskEditOverlay> overlaysOnCurrentT, bool copyToAllTimeframes)
        {
            List<MaskEditOverlay> addToTChanged = new List<MaskEditOverlay>();  // add shapes to undo/redo

            // GetObjectsAtZTM can yield null when nothing is stored, and then nothing is copied.
            if (overlaysOnCurrentT == null) { return; }

            // Copy them to all the timeframes
            if (copyToAllTimeframes)
            {
                // Every (t, z) of the field except the source's own gets a clone, e.g. Span 3 and
                // Depth 2 give 6 cells and 5 clones per shape.
                foreach (MaskEditOverlay olay in overlaysOnCurrentT)
                {
                    for (int t = 0; t < gallery.ActiveFov.Extent.Span; t++)
                    {
                        for (int z = 0; z < gallery.ActiveFov.Extent.Depth; z++)
                        {
                            if (olay.T != t || olay.Z != z)
                            {
                                MaskEditOverlay moved;
                                moved = olay.Clone();
                                moved.Shape.T = t;
                                moved.Shape.Z = z;
                                // Clones are reset to Drawn, so a copied applied shape arrives as
                                // an editable outline, not as a mask change.
                                moved.Shape.Operation = EditShapeState.Drawn;
                                addToTChanged.Add(moved);
                            }

                        }
                    }
                }
            }
            else
            {
                // copy them to one after this timeframe and move on
                foreach (MaskEditOverlay olay in overlaysOnCurrentT)
                {
                    MaskEditOverlay moved;
                    moved = olay.Clone();
                    // A next-T copy keeps its Z and moves one timeframe on.
                    moved.Shape.T = moved.Shape.T + 1;
                    moved.Shape.Operation = EditShapeState.Drawn;
                    addToTChanged.Add(moved);
                }
            }

            // Finalize saving off our data.
            foreach (MaskEditOverlay olay in addToTChanged)
            {
                // Clones go straight into maskManager, not through the action controller, so no
                // undo entry is created for them.
                maskManager.Add(olay);
            }
        }
        #endregion

        [Spec(DevelopmentSpec.SPEC_474)]
        private void HandleDoubleClick(object sender, EventArgs e)
        {
            // Only an in-progress shape reacts to a double click.
            if (!InputEnabled || gallery == null || currentOverlay == null) { return; }

            if (DrawMode == MaskEditDrawMode.Polygon)
            {
                // This Pop plus the Pop in EndCurrentOverlay removes two trailing vertices before
                // the polygon is closed and, if more than one vertex remains, committed.
                currentOverlay.Shape.Poly.Pop();
                EndCurrentOverlay();
            }
        }

        public void HandleKeyDown(object sender, KeyEventArgs e)
        {
            if (!InputEnabled || gallery == null) { return; }
            var modifiers = Control.ModifierKeys;

            switch (e.KeyCode)
            {
                case Keys.Escape:
                    // Escape removes the last created shape directly from maskManager while it is
                    // still a Drawn outline; otherwise it finishes the current shape as
                    // EndCurrentOverlay does for the draw mode.
                    if (lastOverlayCreated != null && lastOverlayCreated.Shape.Operation == EditShapeState.Drawn)
                    {
                        maskManager.Remove(lastOverlayCreated);
                        gallery.Invalidate();
                    }
                    else
                    {
                        EndCurrentOverlay();
                    }
                    break;

                case Keys.Return: // Enter:
                    // Enter only finishes polygons; the other modes finish on mouse events.
                    if (DrawMode == MaskEditDrawMode.Polygon)
                    {
                        EndCurrentOverlay();
                    }

                    break;
                case Keys.I:
                    // Each letter switches the draw mode and updates the panel's mode display when
                    // the panel exists; a shape already in progress is then handled by the new
                    // mode's rules.
                    drawMode = MaskEditDrawMode.Line;
                    if (panel != null)
                        panel.refreshDrawMode();
                    break;
                case Keys.P:
                    drawMode = MaskEditDrawMode.Polygon;
                    if (panel != null)
                        panel.refreshDrawMode();
                    break;
                case Keys.C:  // closed
                    drawMode = MaskEditDrawMode.FreeFormPolygon;
                    if (panel != null)
                        panel.refreshDrawMode();
                    break;
                case Keys.F:
                    drawMode = MaskEditDrawMode.FreeFormLine;
                    if (panel != null)
                        panel.refreshDrawMode();
                    break;
			}
        }

        #region Right Press
        protected override void OnMouseClick(PointerEventArgs e)
        {

        }
        #endregion
        #region OnMouseDown
        // The base handles grips and dragging first, then this tool's selection and drawing logic
        // runs.
        protected override void OnMouseDown(PointerEventArgs e)
        {
            base.OnMouseDown(e);
            OnMouseDownExposed(e);


        }

        [Spec(DevelopmentSpec.SPEC_472)]
        [Spec(DevelopmentSpec.SPEC_484)]
        [Spec(DevelopmentSpec.SPEC_486)]
        [Spec(DevelopmentSpec.SPEC_485)]
        [Spec(DevelopmentSpec.SPEC_473)]
        [Spec(DevelopmentSpec.SPEC_480)]
        [Spec(DevelopmentSpec.SPEC_481)]
        public void OnMouseDownExposed(PointerEventArgs e)
        {
            // The view is found from the base mouseLocation, not from e.Location; -1 means the
            // pointer is outside every view.
            int item = ((AGallery<Field, ImageKey>)gallery).GetView(mouseLocation.X, mouseLocation.Y, false, false);
            if (item == -1) { return; } // not in the gallery currently
            Field newlyClickedFovAtLocation = gallery.GetFieldView(item).Fov;

            // Clicking a field that is not selected selects it alone; ScrollToSelected is turned
            // off meanwhile and restored afterwards.
            if (!gallery.SelectedFovs.Contains(newlyClickedFovAtLocation))
            {
                // if multiple fields were selected, the scrollable-ness of the gallery forced us to nav to it. Shift key does not work here.
                bool scrollsel = gallery.ScrollToSelected;
                gallery.ScrollToSelected = false;
                gallery.SelectedFovs = new Field[] { newlyClickedFovAtLocation };
                // If the cached frame does not list this field, the cache is refreshed from the
                // gallery's form before the selection is pushed to it.
                if (!cachedRFRef.FList.Contains(newlyClickedFovAtLocation))
                {
                    RecognitionFrame rf;
                    rf = gallery.FindForm() as RecognitionFrame;
                    cachedRFRef = rf;
                }
                CachedRF.SelectedFovs = gallery.SelectedFovs;
                gallery.ScrollToSelected = scrollsel;
            }

            // All later tests and shapes use field coordinates.
            PointF p1 = gallery.MapToFov(e.Location);

            // Get out if nothing to do
            // We want the ops relative to the fov, and observed objects masks may be huge, so we need the size of the actual fov, not the field view.
            if (!isWithinCurrentGalleryBounds(p1)) { return; }
            // A selected grip belongs to the base resize/rotate handling, so no hit-testing or
            // drawing starts.
            if (!base.InputEnabled || p1.IsEmpty || GripIsSelected) { return; }

            // An ActiveChannel of -1 is refused with the RGB message.
            if (gallery.ActiveChannel == -1)
            {
                MainGUI.MainForm.ShowMessageBox("Cannot edit RGB channel Masks.", "Cannot Edit", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                return;
            }

            // When no mask can be shown the user may add one, but this click ends here either way.
            if (!TurnActiveMaskOnForEditing())
            {
                DialogResult res = MainGUI.MainForm.ShowMessageBox("Do you wish to add a mask to edit?", "No mask available", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);

                if (res == DialogResult.Yes)
                {
					AddAndShowMask();
				}

                return;
            }

            if (gallery.ActiveChannelMask == null) { return; }

            // Once we know there is a mask active, allow us to edit it. 
            Image mask = ImagingUtility.GetMask(gallery.ActiveFov, gallery.ActiveChannelMask.Channel, gallery.ActiveChannelMask.Mask);

            // See if we did hit an existing shape and select it
            MaskEditOverlay overlayAtHit = isAHit(e);
            // A hit on a stored overlay selects it rather than starting a new shape.
            if (overlayAtHit != null)
            {
                // alreadySelected keeps a click on an already selected shape from replacing a
                // multi-selection.
                bool alreadySelected = false;
                foreach (EditPolyDrawing ep in CurrentlySelectedPolyDrawings)
                {
                    if (ep.drawing == overlayAtHit)
                    {
                        alreadySelected = true;
                        break;
                    }
                }

                // Screw down, because we may need to still drag around these polys
                if (e.Button == MouseButtons.Right)
                {
                    // A right-click on an unselected shape selects it first, Shift extending the
                    // selection, so the menu actions apply to it.
                    currentRightClickedOverlay = overlayAtHit;

                    if (!alreadySelected)
                    {
                        setSelection(overlayAtHit, ShiftIsDown);
                    }

                    openShapeContextMenu(e.Location);
                }
                else if (e.Button == MouseButtons.Left && !alreadySelected)
                {
                    // A left-click on an already selected shape changes nothing here.
                    setSelection(overlayAtHit, ShiftIsDown);
                }
            }
            else
            {
                // no hit, so, clear user check box select state
                setSelection(null, false);

                // bail out if we're not left clicking
                if (e.Button != MouseButtons.Left) { return; }

                // creates mask shape only
                if (currentOverlay == null)
                {
                    // A new shape starts with this click's point, in the field of the clicked
                    // view.
                    CreateMaskShape(p1, item);

                    if (drawMode == MaskEditDrawMode.Line)
                    {
                        // A line starts as a zero-length segment inflated by lineWidth into a
                        // closed rectangle; mouse moves stretch it and the next click commits it.
                        startLinePoint = p1;
                        endLinePoint = p1;
                        currentOverlay.Shape.Poly.Points = MaskEditUtil.inflatedRect(p1, p1, lineWidth);
                        currentOverlay.Shape.Poly.Closed = true;
                        currentOverlay.Shape.Poly.UpdateFromPoints();
                    }
                    return;
                }
                // user is in the midst of drawing a shape: 
                else
                {
					switch (drawMode)
					{
						case MaskEditDrawMode.Polygon:
                        // Polygon mode adds a vertex per click; the trailing hover vertex is then
                        // moved by HandleMouseMove.
                        AppendPointToOverlay(p1);
                        gallery.Invalidate();
							break;
						case MaskEditDrawMode.Line:
                        // A second click in line mode fixes the end, commits the line and clears
                        // currentOverlay so the next click starts a new one.
                        endLinePoint = p1;
                        currentOverlay.Shape.Poly.Points = MaskEditUtil.inflatedRect(startLinePoint, p1, lineWidth);
                        currentOverlay.Shape.Poly.UpdateFromPoints();
                        CommitAddShape(currentOverlay);
                        currentOverlay = null;
                        gallery.Invalidate();
							break;
						// Freeform modes add points only while dragging, so a press during one
						// does nothing here.
						default:
							break;
					}
				}


            }
        }
        #endregion

        private bool isWithinCurrentGalleryBounds(PointF point) {
            // As in OnMouseDownExposed, the view is chosen from mouseLocation, while the point
            // tested is the one passed in.
            int item = ((AGallery<Field, ImageKey>)gallery).GetView(mouseLocation.X, mouseLocation.Y, false, false);
            if (item == -1) {
                return false;
            }
        	Field newlyClickedFovAtLocation = gallery.GetFieldView(item).Fov;
            // The canvas is the field's active size from the origin, e.g. 512 by 512 rejects (600,
            // 10) and accepts (20, 10).
            RectangleF canvas = new RectangleF(new PointF(0, 0), gallery.GetActiveSize(newlyClickedFovAtLocation));
        	if (!DrawUtil.Within(point, canvas)) {
        		return false;
        	} else {
        		return true;
        	}

        }

        #region OnMouseMove
        private void HandleMouseMove(Object sender, MouseEventArgs e)
        {
            if (!base.InputEnabled || gallery == null) { return; }

            // Moves are tracked whether or not a button is held.
            PointF p2 = gallery.MapToFov(e.Location);

			switch (drawMode) {
				case MaskEditDrawMode.Polygon:
                // Polygon mode replaces the trailing vertex with the cursor, giving a rubber-band
                // edge to the pointer.
                AppendPopLastPoint(p2);
					break;
				case MaskEditDrawMode.Line:
                // endLinePoint is updated even with no line in progress; the rectangle is rebuilt
                // only while a line is being drawn.
                endLinePoint = p2;
                if (currentOverlay == null || p2.IsNaPoint()) { return; }
                currentOverlay.Shape.Poly.Points = MaskEditUtil.inflatedRect(startLinePoint, endLinePoint, lineWidth);
                currentOverlay.Shape.Poly.UpdateFromPoints();
                gallery.Invalidate();
					break;
				default:
					break;
			}
        }
        #endregion
        #region OnMouseUp
        [Spec(DevelopmentSpec.SPEC_478)]
        [Spec(DevelopmentSpec.SPEC_469)]
        private void HandleMouseUp(Object sender, MouseEventArgs e)
        {
            if (!base.InputEnabled || currentOverlay == null)
            {
                return;
            }

			switch (drawMode) {
				case MaskEditDrawMode.Polygon:
					// Polygon and Line shapes finish from clicks and keys, not from releasing the
					// button.
					break;
				case MaskEditDrawMode.FreeFormPolygon:
                // A freeform polygon with fewer than two points is dropped instead of committed.
                if (currentOverlay.Shape.Poly.Points.Count() < 2) {
					// there were not enough points to do anything meaningful
					maskManager.Remove(currentOverlay);
					currentOverlay = null;
					} else {
						// we have the shape we want, commit the polygon
						currentOverlay.Shape.Poly.Closed = true;
						CommitAddShape(currentOverlay);
						currentOverlay = null;
					gallery.Invalidate();
					}
					break;
				case MaskEditDrawMode.Line:
					break;
				case MaskEditDrawMode.FreeFormLine:
                // A freeform line is committed open on release.
                CommitAddShape(currentOverlay);
                currentOverlay = null;
                gallery.Invalidate();
                    
					break;
				default:
					break;
			}
        }
        #endregion
        #region OnMouseDrag
        protected override void OnMouseDrag(PointerEventArgs e, float xOffset, float yOffset)
        {
            OnMouseDragExposed(e, xOffset, yOffset);

        }

        [Spec(DevelopmentSpec.SPEC_477)]
        public void OnMouseDragExposed(PointerEventArgs e, float xOffset, float yOffset)
        {
            // The base drag runs first, so selected shapes are moved or resized even when no new
            // shape is being drawn.
            base.OnMouseDrag(e, xOffset, yOffset);

            if (!base.InputEnabled || currentOverlay == null) { return; }

            PointF p2 = gallery.MapToFov(e.Location);

            // Points outside the field's canvas are skipped, not clamped, so the stroke continues
            // when the pointer comes back.
            if (!isWithinCurrentGalleryBounds(p2)) {
                return;
            }

			switch (drawMode) {
				case MaskEditDrawMode.FreeFormPolygon:
				case MaskEditDrawMode.FreeFormLine:
                // Only the freeform modes grow a shape while dragging.
                AppendPointToOverlay(p2);
					break;
				default:
					break;
			}


        }
        #endregion
        #region Handle Commit and Undo Redo
        // Commit and undo/redo events from maskActions only trigger a repaint here.
        private void HandleMaskEditCommit(object sender, MaskEditUndoRedoArgs e)
        {
            gallery.Invalidate();
        }

		private void HandleMaskUndoRedo(object sender, MaskEditUndoRedoArgs e)
        {
			gallery.Invalidate();
        }

        // A change of the viewer's tab clears the selection and then raises CommitVisibleChanged
        // with empty args, reporting that no shapes are selected.
        private void HandleChannelMixChanged(object sender, EventArgs e)
        {
            // need some way to pass through that selection cleared came from commit visibility to 
            // not perform clear operations.  Cannot do (sender != this) because invocation happens in base

            setSelection(null, false);
			// ok, this was cleared because of a drag, send it up as no shapes selected.
            if (maskActions.CommitVisibleChanged != null)
            {
                maskActions.CommitVisibleChanged.Invoke(this, new MaskEditVisibleShapeArgs());
            }
        } 
        #endregion

        #region Context Menu Events
        #region CM Events
        private void HandleRemoveFromMask(Object sender, EventArgs e)
        {
            RemoveSelectedFromMask();
        }

        private void HandleRemoveDrawing(Object sender, EventArgs e)
        {
            RemoveSelectedDrawings();
        }

        private void HandleAddToMask(Object sender, EventArgs e)
        {
            AddSelectedToMask();
        }
        #endregion
        #region Full Methods
        [Spec(DevelopmentSpec.SPEC_462)]
        public void AddSelectedToMask()
        {
            // With nothing selected no action is submitted.
            if (CurrentlySelectedPolyDrawings == null || CurrentlySelectedPolyDrawings.Count == 0) { return; }

            // Ok create the add case so we can process this and be cool in undo/redo
            MaskEditUndoRedoArgs undoRedoArgs = new MaskEditUndoRedoArgs();
            undoRedoArgs.type = MaskEditActionType.MaskAdd;

            // Each selected shape is swapped for an Add clone within one action: the clone goes in
            // shapesToAdd and the original in shapesToRemove.
            foreach (EditPolyDrawing poly in CurrentlySelectedPolyDrawings)
            {
                MaskEditOverlay overlay = (poly.drawing as MaskEditOverlay).Clone();
                overlay.Shape.Operation = EditShapeState.Add;
                undoRedoArgs.shapesToAdd.Add(overlay);
                undoRedoArgs.shapesToRemove.Add(poly.drawing as MaskEditOverlay);
            }

            MaskEditSVAction mceaa = new MaskEditSVAction(this, undoRedoArgs);
            MainGUI.ApplicationStateModel.ActionController.DoAction(mceaa);
        }

        [Spec(DevelopmentSpec.SPEC_463)]
        public void RemoveSelectedFromMask()
        {
            if (CurrentlySelectedPolyDrawings == null || CurrentlySelectedPolyDrawings.Count == 0) { return; }

            // Ok create the remove case so we can process this and be cool in undo/redo
            MaskEditUndoRedoArgs undoRedoArgs = new MaskEditUndoRedoArgs();
            // The same swap as AddSelectedToMask, with Delete clones.
            undoRedoArgs.type = MaskEditActionType.MaskRemove;

            foreach (EditPolyDrawing poly in CurrentlySelectedPolyDrawings)
            {
                MaskEditOverlay overlay = (poly.drawing as MaskEditOverlay).Clone();
                overlay.Shape.Operation = EditShapeState.Delete;
                undoRedoArgs.shapesToAdd.Add(overlay);
                undoRedoArgs.shapesToRemove.Add(poly.drawing as MaskEditOverlay);
            }

            MaskEditSVAction mceaa = new MaskEditSVAction(this, undoRedoArgs);
            MainGUI.ApplicationStateModel.ActionController.DoAction(mceaa);
        }

        public void RemoveSelectedDrawings()
        {
            if (CurrentlySelectedPolyDrawings == null || CurrentlySelectedPolyDrawings.Count == 0) { return; }

            // Ok create the remove case so we can process this and be cool in undo/redo
            MaskEditUndoRedoArgs undoRedoArgs = new MaskEditUndoRedoArgs();
            // Only removes the selected shapes; no clones are queued.
            undoRedoArgs.type = MaskEditActionType.MaskDrawnRemove;

            foreach (EditPolyDrawing poly in CurrentlySelectedPolyDrawings)
            {
                undoRedoArgs.shapesToRemove.Add(poly.drawing as MaskEditOverlay);
            }

            MaskEditSVAction mceaa = new MaskEditSVAction(this, undoRedoArgs);
            MainGUI.ApplicationStateModel.ActionController.DoAction(mceaa);
        }
        #endregion
        #endregion

        /// <summary>
        /// Opens the context menu for the selected shape.
        /// </summary>
        /// <param name="controlLoc"></param>
        [Spec(DevelopmentSpec.SPEC_487)]
        [Spec(DevelopmentSpec.SPEC_490)]
        [Spec(DevelopmentSpec.SPEC_488)]
        [Spec(DevelopmentSpec.SPEC_489)]
        public void openShapeContextMenu(Point controlLoc)
        {
            // The menu is built once and reused; items are wired by position, so their order must
            // stay Add, Remove, Cancel.
            if (shapeContextMenu == null)
            {
                shapeContextMenu = new ContextMenuStrip();
                shapeContextMenu.Items.Add("Add To Mask");
                shapeContextMenu.Items.Add("Remove from Mask");

                shapeContextMenu.Items.Add("Cancel");

                shapeContextMenu.Items[0].Click += HandleAddToMask;
                shapeContextMenu.Items[1].Click += HandleRemoveFromMask;
                // The Cancel item runs HandleRemoveDrawing, which removes the selected drawn
                // shapes through an action.
                shapeContextMenu.Items[2].Click += HandleRemoveDrawing;
            }

            shapeContextMenu.Show(gallery, controlLoc);
        }
        #endregion

        #region Hit Test
        public MaskEditOverlay isAHit(PointerEventArgs args)
        {
            // Hit-testing uses the mask of the view under mouseLocation but the gallery's current
            // Z and T, and refreshes currentMaskOverlays as a side effect.
            int item = ((AGallery<Field, ImageKey>)gallery).GetView(mouseLocation.X, mouseLocation.Y, false, false);
            if (item == -1) { return null; } // not in the gallery currently
            if (gallery.ActiveChannelMask == null) { return null; }

            Field field = gallery.GetFieldView(item).Fov;
            Image mask = ImagingUtility.GetMask(field, gallery.ActiveChannelMask.Channel, gallery.ActiveChannelMask.Mask);
            if (mask != null)
            {
                currentMaskOverlays = maskManager.GetObjectsAtZTM(mask.ID, gallery.Z, gallery.T);
                if (currentMaskOverlays == null) { return null; }

                for (int i = 0; i < currentMaskOverlays.Count; i++)
                {
                    // The tolerance is MinimumMouseTarget divided by WorldScale, e.g. 8 at
                    // WorldScale 2 gives 4; the first overlay in list order that passes is
                    // returned.
                    if (currentMaskOverlays[i].HitTest(gallery.MapToFov(args.Location), args.Z, args.T, args.WorldScale, MainGUI.Settings.MinimumMouseTarget / args.WorldScale))
                    {
                        return currentMaskOverlays[i];
                    }
                }
            }

            return null;
        }
        #endregion


        #region Drawing
        #region Create New Shape
        /// <summary>
        /// Inits the newest Model Poly and Mask Edit Overlay for bottom drawing of the shape
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="locale"></param>
        private void CreateMaskShape(PointF p1, int locale)
        {
            Field f = gallery.GetFieldView(locale).Fov;
            Image img = ImagingUtility.GetMask(f, gallery.ActiveChannelMask.Channel, gallery.ActiveChannelMask.Mask);
            // Without a mask image nothing is created and currentOverlay stays as it was.
            if (img == null) { return; }

            MaskEditShape new_one = new MaskEditShape();
            new_one.MaskID = img.ID;
            new_one.FieldID = f.ID;
            // The shape is bound to the mask, the field, and the gallery's current T and Z, which
            // are the keys the overlay is later looked up by.
            new_one.T = gallery.T;
            new_one.Z = gallery.Z;
            new_one.AddPoint(p1);

            maskShapes.Add(new_one);

            currentOverlay = new MaskEditOverlay();
            currentOverlay.Shape = new_one;
            // lastOverlayCreated lets Escape remove this shape even after it has been committed.
            lastOverlayCreated = currentOverlay;

            gallery.Invalidate();

        }
        #endregion
        #region Append Point

        /// <summary>
        /// Draws a poly shape outline when in drawing mode, called by mouse draggging event
        /// </summary>
        /// <param name="p2"></param>
        private void AppendPointToOverlay(PointF p2)
        {
            // NaPoint positions from mapping are ignored.
            if (currentOverlay == null || p2.IsNaPoint())
            {
                return;
            }

            currentOverlay.Shape.AddPointForce(p2);
            gallery.Invalidate();
        }

        private void AppendPopLastPoint(PointF p2)
        {
            if (currentOverlay == null || p2.IsNaPoint())
            {
                return;
            }

            // The first vertex is never popped, e.g. [A] becomes [A, P], and a move to Q turns [A,
            // P] into [A, Q].
            if (currentOverlay.Shape.Poly.Points.Count() > 1)
            {
                currentOverlay.Shape.Poly.Pop();
            }

            currentOverlay.Shape.AddPointForce(p2);
            gallery.Invalidate();
        }

        #endregion
        #region Cancel Point
        private void EndCurrentOverlay()
        {
            if (currentOverlay == null)
            {
                return;
            }

			// What ending means depends on the mode; FreeFormLine and any other mode leave
			// currentOverlay in place.
			switch (drawMode)
			{
				case MaskEditDrawMode.FreeFormPolygon:
					currentOverlay.Shape.Poly.Closed = true;
					// The drawn shape is committed before currentOverlay is cleared.
					CommitAddShape(currentOverlay);
					currentOverlay = null;
                gallery.Invalidate();
					break;
				case MaskEditDrawMode.Polygon:
					currentOverlay.Shape.Poly.Closed = true;
					currentOverlay.Shape.Poly.Pop(); // constantly moving hover point at end of poly, need to remove this

					// After the hover vertex is removed, a polygon needs more than one point to be
					// committed; otherwise it is dropped without notice.
					if (currentOverlay.Shape.Poly.Points.Length > 1)
					{
						CommitAddShape(currentOverlay);
					}

					currentOverlay = null;
                gallery.Invalidate();
					break;
				case MaskEditDrawMode.Line:
                // Ending a line early abandons it rather than committing it.
                maskManager.Remove(currentOverlay);
                currentOverlay = null;
                gallery.Invalidate();
					
                    
					break;
				default:
					break;
			}
        }
        #endregion
        #region Commit Shape
        [Spec(DevelopmentSpec.SPEC_476)]
        [Spec(DevelopmentSpec.SPEC_478)]
        [Spec(DevelopmentSpec.SPEC_482)]
        [Spec(DevelopmentSpec.SPEC_470)]
        [Spec(DevelopmentSpec.SPEC_475)]
        [Spec(DevelopmentSpec.SPEC_471)]
        [Spec(DevelopmentSpec.SPEC_483)]
        [Spec(DevelopmentSpec.SPEC_479)]
        public void CommitAddShape(MaskEditOverlay overlayToCommit)
        {
            // The overlay goes into shapesToAdd of a MaskDrawnAdd action, so the new outline can
            // be undone.
            MaskEditUndoRedoArgs undoRedoArgs = new MaskEditUndoRedoArgs();
            undoRedoArgs.type = MaskEditActionType.MaskDrawnAdd;
            undoRedoArgs.shapesToAdd.Add(overlayToCommit);
            MaskEditSVAction mceaa = new MaskEditSVAction(this, undoRedoArgs);
            MainGUI.ApplicationStateModel.ActionController.DoAction(mceaa);

            // Shape was added so clear selction, otherwise there is weird redraw issue that could be caused if mouse lifted up off of that shape
            setSelection(null, false);
        }
        #endregion
        #endregion

        #region Selection and Deselection
        // sets selection with clear of previous selections unless shift is held
        private void setSelection(MaskEditOverlay overlay, bool add)
        {
            // no change in selection, bail
            if (CurrentlySelectedIDrawing == overlay) { return; }

            List<MaskEditOverlay> selectedShapes = new List<MaskEditOverlay>();
            // Returns early when overlay is already the primary selection, including null when
            // nothing is selected; otherwise the result is raised through CommitSelection so
            // listeners follow image-view clicks.
            MaskEditSelectionArgs args = setSelectionInternal(overlay, add);
            if (maskActions.CommitSelection != null)
            {
                maskActions.CommitSelection(this, args);
            }

            gallery.Invalidate();
        }

        // this sets selection without clearing other selection, should be used with shift add
        public void SetSelection(MaskEditOverlay overlay, bool add)
        {
            // Unlike setSelection, this raises no CommitSelection event and runs even when the
            // overlay is already selected; add decides whether the existing selection is kept.
            setSelectionInternal(overlay, add);
            gallery.Invalidate();
        }

        // same as the set selection that takes an overlay, except it takes a list
        public void SetSelectionList(List<MaskEditOverlay> overlay, bool add)
        {
            // The list form; like SetSelection it raises no CommitSelection event.
            setSelectionInternalList(overlay, add);
            gallery.Invalidate();
        }

        private MaskEditSelectionArgs setSelectionInternal(MaskEditOverlay overlay, bool add)
        {
            if (overlay == null)
            {
                // A null overlay is passed on as a null list, which clears the selection.
                return setSelectionInternalList(null, add);
            }

            List<MaskEditOverlay> ovOverlay = new List<MaskEditOverlay>();
            ovOverlay.Add(overlay);

            return setSelectionInternalList(ovOverlay, add);
        }

        private MaskEditSelectionArgs setSelectionInternalList(List<MaskEditOverlay> inputOverlays, bool add)
        {
            MaskEditSelectionArgs eventObscurer = new MaskEditSelectionArgs();

            // A null, empty or null-containing list clears the whole selection.
            if (inputOverlays == null || inputOverlays.Count == 0 || inputOverlays.Contains(null))
            {
                ClearEditSelection(true);
            }
            else
            {
                MaskEditOverlay overlay = inputOverlays.First();
                // CurrentlySelectedLocale comes from the first overlay's field alone.
                CurrentlySelectedLocale = gallery.GetViewIndex(overlay.Shape.FieldID);

                List<Polygon> polys = new List<Polygon>();
                List<IDrawing> idrawings = new List<IDrawing>();
                
                bool selectedShapesContainEditableShapes = false;
                foreach (MaskEditOverlay eachOverlay in inputOverlays)
                {
                    polys.Add(eachOverlay.Shape.Poly);
                    idrawings.Add(eachOverlay);
                    // The flag turns true once any overlay is not Drawn, that is an applied Add or
                    // Delete; IsCurrentPolyEditable is its negation, so [Drawn, Add] is not
                    // editable while [Drawn, Drawn] is.
                    selectedShapesContainEditableShapes = selectedShapesContainEditableShapes || !(eachOverlay.Shape.Operation == EditShapeState.Drawn);
                }

                if (add)
                {
                    AddEditSelection(polys, idrawings);
                }
                else
                {
                    SetEditSelection(polys, idrawings);
                }

                IsCurrentPolyEditable = !selectedShapesContainEditableShapes;

                // notify change to panel so it can create a selection based off of shapes selected
                foreach (EditPolyDrawing ep in CurrentlySelectedPolyDrawings)
                {
                    // The returned args list the whole selection after the change, so with add
                    // true they also include shapes selected earlier.
                    eventObscurer.selectedShapes.Add(ep.drawing as MaskEditOverlay);
                }
            }

            return eventObscurer;
        }

        #endregion
        #endregion
    }
}
