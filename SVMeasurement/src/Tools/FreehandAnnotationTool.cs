/*
 * Builds a freehand annotation from pointer points in one gallery view. Whether regionViewModel is
 * null is the only composition state. A left press with no region starts one at the press point,
 * and later presses and drags add points while the pointer stays over the same view. A double
 * click adds a last point, finishes the region and adds it if its measurement is a number.
 * DrawLocal paints the region being composed over the base annotations, and reset discards it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DravoNia.Imaging;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.SVMeasurement.ViewModels;
using ValbeVio.MainGUI.Controllers;
using ValbeVio.MainGUI.Utility.WPF;

namespace ValbeVio.SVMeasurement.Tools
{
    [Documentation("Freehand Annotation Tool",
    Category = "Tools,Measurement Tools",
    Summary = "\r\nThis tool is used to draw free hand annotations for which the area will be measured." +
    "\r\n\r\nToolbar Icon: [[File:Freehand Annotation Tool Icon.png]]" +
    "\r\n\r\n[[File:Freehand Annotation Tool Example.png]]",
    Actions=
@"
*Creating an annotation
*# Left click to start composing a free hand region.
*# Left click or drag Left click to extend region.
*# Double Left click to finish composing.
*Created freehand annotations will appear and can be selected in the [[Annotations Panel]].

*Context menu: [[File:Measurement Tool Context Menu.png]]
*#Right click the gallery will bring up a context menu.
*#Clicking on the ""Delete All"" button in the context menu will delete all annotations.",
    Misc=
@"

*Creation and deletion has undo/redo support.")]
    [Hotkey(ConsoleKey.F7, default(ConsoleModifiers), "Switch to free hand annotation tool", "Recognition Frame")]
    [Hotkey(ConsoleKey.Delete, ConsoleModifiers.Control | ConsoleModifiers.Shift, "Deletes all annotations.", "Recognition Frame")]
    [Hotkey(ConsoleKey.Delete, default(ConsoleModifiers), "Deletes all selected annotations.", "Recognition Frame")]
    class FreehandAnnotationTool : MeasurementTool
    {
        // for documenting the icon used.
        private const string FREEHAND_ANNOTATION_TOOL_ICON="[[File:Freehand Annotation Tool Icon.png]]";
        private const string FREEHAND_ANNOTATION_TOOL_EXAMPLE="[[File:Freehand Annotation Tool Example.png]]";

        /// <summary>
        /// Region being composed, or null when none is; the press, drag and double-click handlers
        /// branch on this.
        /// </summary>
        private FreehandAnnotationViewModel regionViewModel;
        private ContextMenu contextMenu;

        protected override ContextMenu ToolContextMenu
        {
            get { return this.contextMenu; }
        }
        public override string Name
        {
            get
            {
                return "GV FreeHand Tool";
            }
        }
        public override bool Active
        {
            get
            {
                return base.Active;
            }
            set
            {
               
                base.Active = value;
            }
        }
        public FreehandAnnotationTool(MeasurementToolGroup group)
        {
            group.AddTool(this);
            this.contextMenu = createContextMenu();

        }

        protected override bool DrawLocal(int locale, Graphics g, RectangleF clip, int z, int t, float scale)
        {
            bool drawn = true;
            // The region in progress is drawn only in its own view; drawn stays true only if every
            // drawing call returns true.
            if (this.regionViewModel != null && this.regionViewModel.Locale == locale)
            {
                drawn &= this.DrawSingleAnnotation(regionViewModel, locale, g, clip, z, t, scale);
            }
            drawn &= base.DrawLocal(locale, g, clip, z, t, scale);
            return drawn;
        }

        /// <summary>
        /// Skipped while the field of view animates or when no view is under the pointer, so
        /// regionViewModel stays null and the next press tries again. Otherwise, the view found
        /// here fixes the region's frame, and the first point is mapped from the press location.
        /// </summary>
        private void startComposing()
        {
            if (this.IsFovAnimating)
                return;
            int locale = this.gallery.GetView(this.mouseLocation.X, this.mouseLocation.Y, false, false);
            if (locale == -1)
                return;
            this.regionViewModel = new FreehandAnnotationViewModel();
            this.regionViewModel.SetFrame(this.gallery.T, this.gallery.Z, locale);
            this.regionViewModel.AddPoint(gallery.MapToFov(this.mouseDownLocation, regionViewModel.Locale));
            this.regionViewModel.IsEditing = true;
            this.regionViewModel.PixelResolution = this.gallery.ActiveFov.BaseRes;
        }

        /// <summary>
        /// Ignores points when nothing is being composed or when the pointer has left the starting
        /// view, so every point lies in that view.
        /// </summary>
        private void addRegionPoint()
        {
            int locale = this.gallery.GetView(this.mouseLocation.X, this.mouseLocation.Y, false, false);
            if (this.regionViewModel != null && locale == this.regionViewModel.Locale)
            {
                this.regionViewModel.AddPoint(this.gallery.MapToFov(this.mouseLocation, this.regionViewModel.Locale));
                this.gallery.Refresh();
            }
        }

        /// <summary>
        /// Clearing the view model abandons the region; because null means idle, no separate state
        /// needs resetting.
        /// </summary>
        protected override void reset()
        {
            this.regionViewModel = null;
        }

        protected override void OnMouseDown(PointerEventArgs e)
        {
            base.OnMouseDown(e);
            // A left press starts a region when none exists and otherwise adds a point at the
            // pointer.
            if (e.Button == MouseButtons.Left)
            {
                if (this.regionViewModel == null)
                {
                    this.startComposing();
                }
                else
                {
                    this.addRegionPoint();
                }
                
            }
        }
        
        [Spec(2602)]
        protected override void OnMouseDrag(PointerEventArgs e, float xwOffset, float ywOffset)
        {
            // Dragging before a region has started adds nothing, since addRegionPoint needs a view
            // model.
            this.addRegionPoint();
        }

        [Spec(2603)]
        protected override void OnMouseDoubleClick(PointerEventArgs e)
        {
            int locale = this.gallery.GetView(this.mouseLocation.X, this.mouseLocation.Y, false, false);
            // A double click over another view leaves the region open; only a double click over
            // its own view finishes it.
            if (this.regionViewModel != null && this.regionViewModel.Locale == locale)
            {
                this.regionViewModel.AddPoint(this.gallery.MapToFov(this.mouseLocation, this.regionViewModel.Locale));
                this.regionViewModel.Finish();
                // A region whose measurement is NaN is discarded. The view model is cleared either
                // way, so the next press starts a new region.
                if (!double.IsNaN(this.regionViewModel.Measurement))
                {
                    this.AddRegion(this.regionViewModel);
                }
                this.regionViewModel = null;
            }
        }

    }
}
