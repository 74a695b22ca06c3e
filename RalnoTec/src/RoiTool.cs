/*
 * Lets the user draw, select, move, resize, copy, paste, delete and crop rectangular regions on
 * the images of a gallery. ROIs live in two stores: one list drawn on every view and a dictionary
 * of per-view lists keyed by view index, which GetDrawings merges for hit testing, drawing and the
 * public GetRois queries. A left press on empty space starts a composition, drags grow it clipped
 * to that view, and release keeps it or drops it if empty. A press on an existing ROI instead
 * selects it for the base class's grip editing. A right click opens a context menu whose items are
 * enabled by index from the hit test and the shared clipboard rectangle, and Shift during a
 * composition moves the new ROI between the global and per-view stores.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using System.Windows.Forms;

using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;

using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Utility;
using ValbeVio.RalnoTec.Controls;

namespace ValbeVio.RalnoTec
{
    [Documentation("RoiTool", Summary = @"
The ROI (Region of Interest) tool allows the user to specify a region of the image.  This specified region can be used for cropping and copying the image data.
				
", Actions = @"

== Draw ROI ==

To draw a ROI, click in an open space and drag to specify a rectangular region. 

[[File:RoiTool_Create.png|border|Creating a ROI]]


== Move & Resize ROI ==

The user can modify selected shapes by clicking and dragging on the specified grips (smaller squares in the blue bounding box).

[[File:RoiTool_Selected.png|border|ROI selected resizable bounds]]

== Context Menu Operations ==

Right clicking on within the image (on or off of a ROI) will bring up the context menu with various operations.

From here you can copy, delete, and bring up ROI properties.

[[File:RoiTool_ContextMenu.png|border|ROI selected resizable bounds]]


=== ROI Properties Menu ===

Properties are brought up through the right click context menu.  From here you can specify the top left corner and size of the ROI.

[[File:RoiTool_Properties.png|border|ROI selected resizable bounds]]


== Operations Summary ==

{| class=""wikitable""
|+ align=""top"" |''ROI Operation Summary''
|-
! scope=""col""| Operation
! scope=""col""| How to execute
! scope=""col""| Expected Result
|-
! scope=""row""| Create ROI
| Left click and drag on an open space to to draw a shape.
| The shape is created, and is selected.
|-
! scope=""row""| Delete ROI
| Select a shape and press the Delete key. Right click and press the context menu button 'Delete'. 
| The selected shape is deleted and removed.
|-
! scope=""row""| Select ROI
| Left click on or inside a shape.
| The shape is selected, designated by the resizing bounds.
|-
! scope=""row""| Copy ROI
| Right click on a ROI, select the context menu button and click 'Copy ROI'. Selecting a shape and clicking control C will also copy a shape.
| The shape will be the next ROI used when pasting.
|-
! scope=""row""| Copy Image
| Right click on a ROI click the context menu button 'Copy Image'.
| Copies the underlying intensity image as a bitmap format for other applications to consume/paste into.
|-	
! scope=""row""| Paste ROI
| Right click on an open space and select the context menu button and click 'Paste ROI' or 'Paste ROI at same point'.
| The shape is copied at the right clicked location for 'Paste ROI' or copied at the same location for 'Paste ROI at same point'.
|-	
! scope=""row""| Move ROI
| Select a ROI. Left click and drag to move the shape. A move crosshair should show up when hovering over selected shapes.
| The ROI moves with the mouse while holding down left click.
|-
! scope=""row""| Resize ROI
| Select a ROI. Left click and drag the grips to move the shape. A move crosshair should show up when hovering over grips shapes.
| The ROI resizes in the specified direction.
|-			  
|}

", Misc = "", Category = "Tools")]
    [Spec(365)]
    [Spec(366)]
    [Hotkey(ConsoleKey.C, ConsoleModifiers.Control, "Copy Selected ROI", "RoiTool")]
    [Hotkey(ConsoleKey.V, ConsoleModifiers.Control, "Paste Copied ROI", "RoiTool")]
    [Hotkey(ConsoleKey.Delete, 0, "Delete Selected ROI", "RoiTool")]
    [Hotkey(ConsoleKey.Escape, 0, "Delete All ROIs", "RoiTool")]
    [Spec(367)]
    [Spec(368)]
    [Spec(369)]
    [Spec(370)]
    [Spec(371)]
    [Spec(372)]
    public sealed class RoiTool : GalleryToolEditDrawing
    {
        // CopyROIToClipboard renders with this mask, so the copied bitmap gets every layer except
        // the Tools layer.
        public static readonly RenderLayers ALL_RENDER_LAYERS_EXCEPT_TOOL = RenderLayers.All & ~RenderLayers.Tools;

        // Static, so one copied rectangle is shared by every RoiTool instance. Rectangle.Empty
        // means nothing is copied: PasteROI then returns early and both paste menu items are
        // disabled.
        private static Rectangle ClipboardRoi = Rectangle.Empty;

        // ROI hit by the last press, or the one just created or pasted. Delete, properties and
        // image copy act on it. Null means the press hit empty space, which is what lets a left
        // press start a composition and the release finish it.
        private RoiDrawing downRoi;
        // Drawing currently being dragged out. It stays referenced after FinishComposition and is
        // exposed through ComposedDrawing.
        private RoiDrawing composed;
        // Whether the composed drawing sits in globals rather than the pressed view's list. Shift
        // toggles it through Add.
        private bool composeGlobal;
        private ContextMenuStrip contextMenu;
        // Set when the context menu closes by keyboard, so the Escape key-up that closed it does
        // not go on to clear every ROI in OnKeyUp.
        private bool menuEscaped;

        public event EventHandler<DrawingEventArgs> RoiCreated;
        // When true, StartComposition disposes all existing ROIs before a new one is drawn.
        public bool OneAtATime;

        public override string Name { get { return "Rois"; } }

        public RoiDrawing ComposedDrawing { get { return composed; } }

        // p1 holds the NaN sentinel except between StartComposition and finish or abort.
        private bool Composing { get { return !DrawUtil.IsNaPoint(p1); } }

        // ROIs shown on every view; GetDrawings lists them before the per-view ones.
        List<RoiDrawing> globals = new List<RoiDrawing>();
        // Per-view ROIs keyed by gallery view index. UpdateForReorder rekeys them when views move.
        Dictionary<int, List<RoiDrawing>> locals = new Dictionary<int, List<RoiDrawing>>();

        // View index under the last press, or -1 when the press hit no view.
        int downLocale = -1;
        // Image-space bounds of the pressed view's base grid. Composed rectangles are clipped to
        // it.
        Rectangle downLocaleBounds = Rectangle.Empty;
        Rectangle downRoiRect = Rectangle.Empty;

        // Composition anchor in image coordinates.
        PointF p1 = DrawUtil.NaPointF;

        // Evaluated once per instance. When true, the Crop item becomes item 9 of the menu.
        bool allowCropping = GlobalInfo.ProductConfiguration != ProductConfig.VisualInspection || Settings.IsSupportLicensed;

        // Item order is a contract: OnMouseClick enables items by index, with 0 the title, 1 the
        // separator and 2 through 9 the actions in the order added. Note that "Paste ROI" pastes
        // at the copied location, while "Paste ROI at cursor" pastes at the press point.
        public RoiTool()
        {
            contextMenu = new ContextMenuStrip();
            contextMenu.ShowCheckMargin = false;
            contextMenu.ShowImageMargin = false;
            contextMenu.AutoClose = true;

            ToolStripLabel title = new ToolStripLabel("ROI");
            title.Font = new Font(title.Font, FontStyle.Bold);
            contextMenu.Items.Add(title);
            contextMenu.Items.Add(new ToolStripSeparator());
            contextMenu.Items.Add(new ToolStripMenuItem("Copy Image", null, HandleCopyRoiToClipboard));
            contextMenu.Items.Add(new ToolStripMenuItem("Copy Image Snapshot", null, HandleCopyRoiToClipboardZoomed));
            contextMenu.Items.Add(new ToolStripMenuItem("Copy ROI", null, HandleCopyRoi));
            contextMenu.Items.Add(new ToolStripMenuItem("Paste ROI", null, HandlePasteRoiAtTheSamePoint));
            contextMenu.Items.Add(new ToolStripMenuItem("Paste ROI at cursor", null, HandlePasteRoi));
            contextMenu.Items.Add(new ToolStripMenuItem("Delete ROI", null, HandleDeleteRoi));
            contextMenu.Items.Add(new ToolStripMenuItem("ROI Properties", null, HandleRoiProperties));
            if (allowCropping)
                contextMenu.Items.Add(new ToolStripMenuItem("Crop ROI", null, HandleCrop));

            AllowRotate = false;
            ForceMoveCursorInsidePoly = true;

            // CloseReason Keyboard covers closing the menu with Escape, which OnKeyUp must then
            // ignore once.
            contextMenu.Closing += (sender, e) => menuEscaped = e.CloseReason == ToolStripDropDownCloseReason.Keyboard;

            MinNumberOfPoints = 4;
        }

        #region context menu functions

        // Crops every selected non-null field of the owning RecognitionFrame to the ROI under the
        // last press, and returns at once if the tool is not hosted in such a form. The same press
        // point is hit-tested for each field, so all crops use one rectangle. Each crop drops two
        // tags and is named from "<name>_Crop", made unique by ObjectManager. One result is
        // registered and maybe displayed. Several are registered, grouped in a named FieldList,
        // and displayed as a list, all, or first depending on settings. No results does nothing.
        [Spec(388)]
        private void HandleCrop(object sender, EventArgs e)
        {
            Form parent = (senderControl != null) ? senderControl.FindForm() : null;
            var preImageForm = parent as RecognitionFrame;
            if (preImageForm == null)
                return;

            List<Field> fovs = new List<Field>();
            foreach (Field fov in preImageForm.SelectedFovs)
            {
                if (fov == null)
                    continue;

                RoiDrawing rois = GetDrawing(mouseDownLocation);
                if (rois == null)
                    continue;

                Rectangle r = rois.ROI;
                // ZTRange.Infinite keeps every Z and T plane; only the XY extent is cut to the
                // ROI.
                Field field = fov.Crop(ZTRange.Infinite, r, true);
                field.Tags.Remove("Recipe Apply Range");
                field.Tags.Remove("Display Prefs~");
                string croppedName = string.Format("{0}_Crop", fov.Name);
                field.Name = ObjectManager.Instance.GetValidName(croppedName, field.GetType(), string.Empty);
                fovs.Add(field);
            }
            if (fovs.Count == 1)
            {
                ObjectManager.Instance.Update(fovs[0]);
                if (MainGUI.Settings.MultiLoadDisplayMode == MultiLoadDisplay.AllImages || MainGUI.Settings.MultiLoadDisplayMode == MultiLoadDisplay.FirstImage)
                    ViewManager.Instance.Display(fovs[0]);
            }
            else if (fovs.Count > 1)
            {
                foreach (Field field in fovs)
                    ObjectManager.Instance.Update(field);
                FieldList list = new FieldList(fovs);
                ObjectManager.Instance.AssignName(list);
                if (MainGUI.Settings.LoadMultipleImagesAsList)
                {
                    ObjectManager.Instance.Update(list);
                    ViewManager.Instance.Display(list);
                }
                else if (MainGUI.Settings.MultiLoadDisplayMode == MultiLoadDisplay.AllImages)
                    ViewManager.Instance.Display(fovs);
                else if (MainGUI.Settings.MultiLoadDisplayMode == MultiLoadDisplay.FirstImage)
                    ViewManager.Instance.Display(fovs[0]);
            }
        }

        #endregion

        protected override void StopListeningInputs(Control control)
        {
            base.StopListeningInputs(control);
            // Drops the grip selection so no edit handles stay active once the tool stops
            // receiving input.
            ClearEditSelection(true);
        }

        // Maps the field to its gallery index. An index with no local list yields only the global
        // ROIs.
        private List<RoiDrawing> GetDrawings(Field fov)
        {
            return GetDrawings(gallery.IndexOf(fov));
        }

        // Builds a fresh list on each call, so callers may iterate it while the stores change.
        // Globals come first, which matters for ties in GetDrawing.
        private List<RoiDrawing> GetDrawings(int locale)
        {
            List<RoiDrawing> drawings = new List<RoiDrawing>();
            foreach (RoiDrawing r in globals)
                drawings.Add(r);
            if (locals.ContainsKey(locale))
                foreach (RoiDrawing r in locals[locale])
                    drawings.Add(r);
            return drawings;
        }

        // Hit-tests a screen point and returns the containing ROI whose nearest edge is closest to
        // the point, so a small ROI nested inside a larger one wins. For example, at image point
        // (10,10), ROI (0,0,100,100) scores min(10,90,10,90)=10 and ROI (8,8,10,10) scores
        // min(2,8,2,8)=2, so the inner one is chosen. On equal scores the earlier entry wins
        // because the comparison is strict. Returns null off-view or when no ROI contains the
        // point.
        private RoiDrawing GetDrawing(Point screenLoc)
        {
            int locale = gallery.GetView(screenLoc.X, screenLoc.Y, false, false);
            if (locale < 0)
                return null;
            PointF imagePt = gallery.MapToFov(screenLoc, locale);
            Point loc = DrawUtil.Round(imagePt);

            List<RoiDrawing> list = GetDrawings(locale);
            int best_i = -1, best_d = int.MaxValue;
            for (int i = 0; i < list.Count; i++)
            {
                Rectangle r = list[i].ROI;
                if (r.Contains(loc))
                {
                    // Rectangle.Contains excludes the right and bottom edges, so every term here
                    // is at least zero.
                    int d = Math.Min(Math.Min(loc.X - r.X, r.Right - loc.X), Math.Min(loc.Y - r.Y, r.Bottom - loc.Y));
                    if (d < best_d)
                    {
                        best_i = i;
                        best_d = d;
                    }
                }
            }
            if (best_i < 0)
                return null;
            return list[best_i];
        }

        /// <summary>
        /// Retrieve the lisg of ROIs for the particular fov
        /// </summary>
        /// <param name="fov">The fov we want the rois of</param>
        /// <returns>A list of rectangles which describe the ROIs specified by the user</returns>
        public Rectangle[] GetRois(Field fov)
        {
            // Rectangles are in the field's image coordinates, the same space as RoiDrawing.ROI.
            return Array.ConvertAll<RoiDrawing, Rectangle>(GetDrawings(fov).ToArray(), r => r.ROI);
        }

        public Rectangle[] GetRois(int locale)
        {
            return Array.ConvertAll<RoiDrawing, Rectangle>(GetDrawings(locale).ToArray(), r => r.ROI);
        }

        public override void Init()
        {
            //nothing to do
        }

        protected override void Cleanup()
        {
            base.Cleanup();
            SystemEventsLeakFixer.DisposeAndDetach(contextMenu); // a context menu is associated with the static class SystemEvents
        }

        public override void Clear()
        {
            // State goes first so any half-drawn ROI is aborted before all drawings are disposed.
            ClearState();
            ClearDrawings();
        }

        // Disposes every ROI, so drawings handed out through RoiCreated or ComposedDrawing are
        // disposed as well.
        private void ClearDrawings()
        {
            foreach (RoiDrawing r in globals)
                r.Dispose();
            globals.Clear();

            foreach (KeyValuePair<int, List<RoiDrawing>> pair in locals)
                foreach (RoiDrawing r in pair.Value)
                    r.Dispose();
            locals.Clear();

            gallery.Refresh();
        }

        protected override void ClearState()
        {
            base.ClearState();

            // Removes and disposes an unfinished composition before the selection is cleared.
            AbortComposition();
            downRoi = null;
            if (editDrawing != null)
                ClearEditSelection(true);

            if (gallery != null)
                gallery.Cursor = Cursors.Default;
        }

        // map[i] is the old index of the view now at i. With map {2,0,1}, the list of old view 2
        // becomes view 0's, old 0 becomes 1's and old 1 becomes 2's. Lists whose old index is
        // absent from map are dropped from the dictionary, and globals are unaffected.
        public override void UpdateForReorder(int[] map)
        {
            ClearState();
            Dictionary<int, List<RoiDrawing>> newlocals = new Dictionary<int, List<RoiDrawing>>();
            for (int i = 0; i < map.Length; i++)
            {
                if (locals.ContainsKey(map[i]))
                    newlocals[i] = locals[map[i]];
            }
            locals = newlocals;
        }

        // Globals are painted first and locals over them, then the base draws selection grips on
        // top. The result reports whether any ROI drew; the base's return value is ignored.
        protected override bool DrawLocal(int locale, Graphics g, RectangleF clip, int z, int t, float scale)
        {
            bool drawn = false;
            for (int i = 0; i < globals.Count; i++)
                drawn |= globals[i].Draw(g, clip, z, t, scale);

            if (locals.ContainsKey(locale))
                for (int i = 0; i < locals[locale].Count; i++)
                    drawn |= locals[locale][i].Draw(g, clip, z, t, scale);
            base.DrawLocal(locale, g, clip, z, t, scale);
            return drawn;
        }

        public override bool CheckVisible(int locale)
        {
            return globals.Count > 0 || (locals.ContainsKey(locale) && locals[locale].Count > 0);
        }

        // Removes the drawing from globals and from this locale's list before adding it, so
        // repeated calls move it between stores without duplicating it. The Shift handling relies
        // on this. A copy held under a different locale is not removed.
        public void Add(RoiDrawing r, int locale, bool global)
        {
            globals.Remove(r);
            if (locals.ContainsKey(locale))
                locals[locale].Remove(r);

            if (global)
                globals.Add(r);
            else
            {
                if (!locals.ContainsKey(locale))
                    locals[locale] = new List<RoiDrawing>();
                locals[locale].Add(r);
            }
            gallery.Refresh();
        }

        private void Remove(RoiDrawing roi, int locale)
        {
            if (roi == null)
                return;

            // Clears the edit selection first so the grips never reference a disposed drawing.
            DeselectROI();

            globals.Remove(roi);
            if (locals.ContainsKey(locale))
                locals[locale].Remove(roi);

            roi.Dispose();
        }

        private void StartComposition()
        {
            AbortComposition();
            if (OneAtATime)
                ClearDrawings();

            // A press outside every view leaves p1 at NaN, so Composing stays false and drag and
            // release do nothing.
            if (downLocale < 0)
            {
                p1 = DrawUtil.NaPointF;
                return;
            }

            p1 = gallery.MapToFov(mouseLocation, downLocale);
            // Added while still empty, so it is drawn as the user drags. Shift held at the press
            // makes it global.
            composed = new RoiDrawing(true);
            composeGlobal = KeyInfo.IsKeyDown(Keys.ShiftKey);
            Add(composed, downLocale, composeGlobal);
            Focused = true;
        }

        public void AbortComposition()
        {
            if (!Composing)
                return;
            Remove(composed, downLocale);
            composed = null;
            p1 = DrawUtil.NaPointF;
            gallery.Refresh();
        }

        private void FinishComposition()
        {
            if (composed == null)
                return;
            // A press and release with no drag of at least one image pixel leaves the ROI empty,
            // and it is discarded.
            if (composed.IsEmpty)
            {
                AbortComposition();
                return;
            }

            p1 = DrawUtil.NaPointF;

            OnRoiCreated(new DrawingEventArgs(composed));
        }

        private void OnRoiCreated(DrawingEventArgs e)
        {
            // The first ROI created while nothing is copied seeds the clipboard, so paste works
            // without an explicit copy.
            if (ClipboardRoi.IsEmpty)
                ClipboardRoi = ((RoiDrawing)e.Drawing).ROI;
            downRoi = e.Drawing as RoiDrawing;
            SelectROI();

            if (RoiCreated != null)
                RoiCreated.Invoke(this, e);
        }

        private void UpdateCursor()
        {
            // While a drawing is selected and the cursor is not the cross, the base class owns the
            // cursor, such as the move cursor over grips.
            if (gallery.Cursor != Cursors.Cross && CurrentlySelectedPolyDrawing != null)
                return;

            if (GetDrawing(mouseLocation) != null)
                gallery.Cursor = Cursors.Hand;
            else if (gallery.MousedView != -1)
                gallery.Cursor = Cursors.Cross;
            else
                gallery.Cursor = Cursors.Default;
        }

		protected override void OnMouseMove(PointerEventArgs e, float xwOffset, float ywOffset)
		{
			base.OnMouseMove(e, xwOffset, ywOffset);
		}

        protected override void OnMouseDown(PointerEventArgs e)
        {
            base.OnMouseDown(e);

            // Presses on a grip are left entirely to the base class's resize handling.
            if (GripIsSelected)
                return;

            downLocale = gallery.GetView(mouseLocation.X, mouseLocation.Y, true, true);
            CurrentlySelectedLocale = downLocale;
            // Bounds start at the origin with the view's base grid size, which puts them in the
            // same image space as the mapped points.
            downLocaleBounds = downLocale < 0 ? Rectangle.Empty : new Rectangle(Point.Empty, gallery.Items[downLocale].BaseGrid);

            // Commits any move or resize the base class applied to the selected polygon back into
            // its ROI rectangle before hit testing reads ROI.
            RoiDrawing downDrawing = CurrentlySelectedPolyDrawing == null ? null : CurrentlySelectedPolyDrawing.drawing as RoiDrawing;
            if (downDrawing != null)
                downDrawing.UpdateRoiFromPoly();

            DoMouseDownSelection();

            // Only a left press on empty space composes; a right press there just deselects ahead
            // of the context menu.
            if (e.Button == MouseButtons.Left && downRoi == null)
                StartComposition();
        }

        private void DoMouseDownSelection()
        {
            downRoi = GetDrawing(mouseLocation);

            if (downRoi == null)
                DeselectROI();
            else
            {
                downRoiRect = downRoi.ROI;
                SelectROI();
            }
        }

        private void SelectROI()
        {
            if (downRoi != null)
                SetEditSelection(downRoi.Poly, downRoi);
        }

        private void DeselectROI()
        {
            ClearEditSelection(true);
        }

        #region click context menu functions

        // Locates the view from the last press point, so the Delete key acts on the ROI chosen by
        // the last click. A global ROI is removed from globals whatever view is found.
        [Spec(381)]
        private void DeleteROI()
        {
            if (downRoi == null)
                return;

            Remove(downRoi, gallery.GetView(mouseDownLocation.X, mouseDownLocation.Y, false, false));
            gallery.Refresh();
        }

        // Reads the current grip selection rather than the downRoi field, which this local
        // shadows. With nothing selected the clipboard is emptied, which disables both paste
        // items.
        [Spec(376)]
        private void CopyROI()
        {
            RoiDrawing downRoi = CurrentlySelectedPolyDrawing == null ? null : CurrentlySelectedPolyDrawing.drawing as RoiDrawing;
            if (downRoi != null)
                downRoi.UpdateRoiFromPoly();
            ClipboardRoi = downRoi == null ? Rectangle.Empty : downRoi.ROI;
        }

        [Spec(382)]
        private void PromptROIProperties()
        {
            if (downRoi != null)
            {
                // Limits span the active field's extent, truncated to whole pixels. The ROI
                // changes only when the dialog returns OK, and is then reselected so the grips
                // match the new rectangle.
                Rectangle limits = new Rectangle(new Point(0, 0), new Size((int)gallery.ActiveFov.Extent.Width, (int)gallery.ActiveFov.Extent.Height));
                ROIProperties rProps = new ROIProperties(limits, downRoi.ROI);
                rProps.ShowDialog(MainForm.Instance);
                if (rProps.DialogResult == DialogResult.OK)
                {
                    downRoi.ROI = rProps.modifiedRect;
                    SetEditSelection(downRoi.Poly, downRoi);
                    gallery.Refresh();
                }
            }
        }

        // Renders the ROI's area of the view under the cursor into a bitmap. Without zoom it uses
        // image resolution: a 100x50 ROI gives a 100x50 bitmap. With zoom the size is multiplied
        // by the gallery scale factor and clamped to at least one pixel: 100x50 at 2.5 gives
        // 250x125, and at 0.005 it gives 1x1.
        [Spec(374)]
        [Spec(375)]
        private void CopyROIToClipboard(bool zoomRes = false)
        {
            if (downRoi != null && gallery.ActiveFov != null)
            {
                int locale = gallery.GetView(mouseLocation.X, mouseLocation.Y, false, false);
                Bitmap bmp = null;
                if (zoomRes)
                {
                    Rectangle r = downRoi.ROI;
                    bmp = new Bitmap(Math.Max(1, (int)(r.Width * gallery.ScaleFactor)), Math.Max(1, (int)(downRoi.ROI.Height * gallery.ScaleFactor)));
                    gallery.Draw(locale, downRoi.ROI, gallery.Z, gallery.T, gallery.ScaleFactor, ALL_RENDER_LAYERS_EXCEPT_TOOL, OnMissing.DrawSpecial, bmp);
                }
                else
                {
                    Rectangle r = downRoi.ROI;
                    bmp = new Bitmap(r.Width, downRoi.ROI.Height);
                    gallery.Draw(locale, downRoi.ROI, gallery.Z, gallery.T, 1, ALL_RENDER_LAYERS_EXCEPT_TOOL, OnMissing.DrawSpecial, bmp);
                }
                // Passing true asks Windows to keep the bitmap on the clipboard after the
                // application exits.
                Clipboard.SetDataObject(bmp, true);
            }
        }

        [Spec(378)]
        [Spec(380)]
        [Spec(377)]
        [Spec(379)]
        private void PasteROI(bool samePoint = false)
        {
            // Creates a ROI from the clipboard rectangle on the view under the last press. Either
            // the original location is kept, or the top-left corner moves to the press point. The
            // result is clipped to the view's grid: clipboard (10,10,50,40) pasted at image point
            // (480,300) on a 512x512 grid becomes (480,300,32,40). A rectangle entirely outside
            // becomes empty. Holding Shift makes the pasted ROI global.
            if (ClipboardRoi.IsEmpty)
                return;
            int locale = gallery.GetView(mouseDownLocation.X, mouseDownLocation.Y, false, false);

            if (locale < 0)
                return;

            Rectangle rect = ClipboardRoi;
            if (!samePoint)
                rect.Location = DrawUtil.Round(gallery.MapToFov(mouseDownLocation, locale));
            rect.Intersect(new Rectangle(Point.Empty, gallery.Items[locale].BaseGrid));

            RoiDrawing drawing = new RoiDrawing(rect, true);
            Add(drawing, locale, KeyInfo.IsKeyDown(Keys.Shift));
            downRoi = drawing;
            SelectROI();
        }

        #endregion

		// Press-point grip drags are ignored here and left to the base class.
		protected override void OnMouseDrag(PointerEventArgs e, float xOffset, float yOffset)
        {
            base.OnMouseDrag(e, xOffset, yOffset);

            if (GripIsSelected)
                return;

            if (Composing)
            {
                PointF p2 = gallery.MapToFov(mouseLocation, downLocale);
                // Skips points outside the view and moves under one pixel, so a jittery click does
                // not create a sliver.
                if (DrawUtil.IsNaPoint(p2) || DrawUtil.GetDist(p1, p2) < 1)
                    return;

                // Frame spans both points in either drag direction. RoundOut widens it to whole
                // pixels, and the result is clipped to the pressed view.
                composed.ROI = Rectangle.Intersect(DrawUtil.RoundOut(DrawUtil.Frame(p1, p2)), downLocaleBounds);
            }
            else if (downRoi != null && CurrentlySelectedIDrawing != null)
            {
                // Keeps the base selection pointing at downRoi and its current polygon while the
                // base drags it.
                CurrentlySelectedPolyDrawing.drawing = downRoi;
                CurrentlySelectedPolyDrawing.poly = downRoi.Poly;
            }

            if (CurrentlySelectedIDrawing == null)
                gallery.Refresh();
        }

        protected override void OnMouseUp(PointerEventArgs e)
        {
            base.OnMouseUp(e);
            // Mirrors OnMouseDown: only a left release that followed a press on empty space can
            // finish a composition.
            if (e.Button == MouseButtons.Left && downRoi == null)
                FinishComposition();
        }

        [Spec(370)]
        [Spec(372)]
        [Spec(373)]
        [Spec(371)]
        protected override void OnMouseClick(PointerEventArgs e)
        {
            base.OnMouseClick(e);
            // Enables items by constructor index: 2 to 4 are the image and ROI copy items, 5 and 6
            // the paste items, 7 delete, 8 properties and 9 crop when present. Ignored while the
            // menu is already open.
            if (e.Button == MouseButtons.Right && !contextMenu.Visible)
            {
                bool hasRoi = GetDrawing(mouseDownLocation) != null;
                contextMenu.Items[2].Enabled = hasRoi;
                contextMenu.Items[3].Enabled = hasRoi;
                contextMenu.Items[4].Enabled = hasRoi;
                contextMenu.Items[5].Enabled = !ClipboardRoi.IsEmpty;
                contextMenu.Items[6].Enabled = !ClipboardRoi.IsEmpty;
                contextMenu.Items[7].Enabled = hasRoi;
                contextMenu.Items[8].Enabled = hasRoi;
                if (allowCropping)
                    contextMenu.Items[9].Enabled = hasRoi;
                contextMenu.Show(gallery, mouseDownLocation);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            UpdateCursor();

            // Control.ModifierKeys reads the live keyboard state, not the modifiers carried in
            // this event.
            bool ctrl = (Control.ModifierKeys & Keys.Control) == Keys.Control;

            // Pressing Shift mid-composition moves the new ROI into globals; OnKeyUp moves it back
            // on release.
            if (Composing && e.KeyCode == Keys.ShiftKey)
            {
                composeGlobal = true;
                Add(composed, downLocale, composeGlobal);
				e.Handled = true;
            }
            else switch (e.KeyCode)
            {
                // C and V are marked handled even without Ctrl, so the plain keys stop here.
                case Keys.C:
                    if (ctrl)
                        CopyROI();
					e.Handled = true;
                    break;
                case Keys.V:
                    if (ctrl)
                        PasteROI(false);
					e.Handled = true;
                    break;
                case Keys.Delete:
                    DeleteROI();
		            e.Handled = true;
                    break;
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            UpdateCursor();
            if (Composing && e.KeyCode == Keys.ShiftKey)
            {
                composeGlobal = false;
                Add(composed, downLocale, composeGlobal);
            }
            else if (e.KeyCode == Keys.Escape)
            {
                // The first Escape after the menu closed by keyboard only clears the flag.
                // Otherwise, with the menu hidden, Escape removes every ROI.
                if (menuEscaped)
                    menuEscaped = false;
                else if (!contextMenu.Visible)
                {
                    AbortComposition();
                    Clear();
                    Init();
                }
            }
        }

        #region Context Menu Events

        // Each menu handler ignores senders that are not menu items, then calls the matching
        // action, which reads the press state recorded when the menu opened.
        [Spec(381)]
        private void HandleDeleteRoi(object sender, EventArgs e)
        {
            ToolStripMenuItem deleteMenuItem = sender as ToolStripMenuItem;
            if (deleteMenuItem == null)
                return;

            DeleteROI();
        }

        [Spec(382)]
        private void HandleRoiProperties(object sender, EventArgs e)
        {
            ToolStripMenuItem propertiesMenuItem = sender as ToolStripMenuItem;
            if (propertiesMenuItem == null)
                return;

            PromptROIProperties();
        }

        [Spec(375)]
        private void HandleCopyRoiToClipboardZoomed(object sender, EventArgs e)
        {
            ToolStripMenuItem copyPhotoMenuItem = sender as ToolStripMenuItem;
            if (copyPhotoMenuItem == null)
                return;

            CopyROIToClipboard(true);
        }


        [Spec(374)]
        private void HandleCopyRoiToClipboard(object sender, EventArgs e)
        {
            ToolStripMenuItem copyPhotoMenuItem = sender as ToolStripMenuItem;
            if (copyPhotoMenuItem == null)
                return;

            CopyROIToClipboard(false);
        }

        [Spec(376)]
        private void HandleCopyRoi(object sender, EventArgs e)
        {
            ToolStripMenuItem copyROIMenuItem = sender as ToolStripMenuItem;
            if (copyROIMenuItem == null)
                return;

            CopyROI();
        }

        [Spec(377)]
        private void HandlePasteRoi(object sender, EventArgs e)
        {
            ToolStripMenuItem pasteROIMenuItem = sender as ToolStripMenuItem;
            if (pasteROIMenuItem == null)
                return;

            PasteROI(false);
        }

        [Spec(379)]
        private void HandlePasteRoiAtTheSamePoint(object sender, EventArgs e)
        {
            ToolStripMenuItem pasteAtSamePointMenuItem = sender as ToolStripMenuItem;
            if (pasteAtSamePointMenuItem == null)
                return;

            PasteROI(true);
        }

        #endregion
    }
}
