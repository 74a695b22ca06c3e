/*
 * Draws a straight, measured line in one gallery view through a three-state click sequence. A left
 * press in FinishedComposing creates the line view model at the press point and moves to
 * StartedComposing, and mouse moves then drag the end point. A second left press moves to
 * PickingEndPoint; the next release over the same view sets the end, adds the line if its
 * measurement is a number, and returns to FinishedComposing. DrawLocal paints the unfinished line
 * over the base annotations, and reset drops it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DravoNia.Imaging;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Controllers;
using ValbeVio.SVMeasurement.ViewModels;
using DevComponents.DotNetBar;
using ValbeVio.MainGUI.Utility.WPF;

namespace ValbeVio.SVMeasurement.Tools
{
    [Documentation("Caliper Tool",
    Category = "Tools,Measurement Tools",
    Summary = "\r\nThis tool is used to draw a straight line with its length measured." +
    "\r\n\r\nToolbar Icon: [[File:Caliper Tool Icon.png]]" +
    "\r\n\r\n[[File:Caliper Tool Example.png]]",
    Actions=
@"
*Creating a line:
*# Left click on a point of the gallery to mark the beginning of a line.
*# Left click on a point of the gallery to mark the finishing point of a line.
*Created lines will appear and can be selected in the [[Annotations Panel]].

*Context menu: [[File:Measurement Tool Context Menu.png]]
*#Right click the gallery will bring up a context menu.
*#Clicking on the ""Delete All"" button in the context menu will delete all annotations.",
    Misc=
@"
*Creation and deletion has undo/redo support.
*Zero length lines will not be added.")]
    [Hotkey(ConsoleKey.F7, default(ConsoleModifiers), "Switch to caliper tool", "Recognition Frame")]
    [Hotkey(ConsoleKey.Delete, ConsoleModifiers.Control | ConsoleModifiers.Shift, "Deletes all annotations.", "Recognition Frame")]
    [Hotkey(ConsoleKey.Delete, default(ConsoleModifiers), "Deletes all selected annotations.", "Recognition Frame")]
    class CaliperTool : MeasurementTool
    {
        private const string CALIPER_TOOL_ICON ="[[File:Caliper Tool Icon.png]]";
        private const string CALIPER_TOOL_EXAMPLE="[[File:Caliper Tool Example.png]]";

        private LineAnnotationViewModel regionViewModel;
        private ContextMenu measurementMenu;
        /// <summary>
        /// Index of the gallery view under the first press; the line's frame and the field whose
        /// display unit the line uses both come from it.
        /// </summary>
        private int downLocale;

        public override string Name
        {
            get
            {
                return "CaliperTool";
            }
        }
        
        protected override ContextMenu ToolContextMenu { 
            get{
                return this.measurementMenu;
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

        /// <summary>
        /// Composition stage. Any state other than FinishedComposing implies regionViewModel is
        /// set, because startComposing changes the state only after creating the view model.
        /// </summary>
        private CompositionState currentState = CompositionState.FinishedComposing;

        public CaliperTool(MeasurementToolGroup group)
        {
            group.AddTool(this);
            this.measurementMenu = createContextMenu();

        }

        /// <summary>
        /// Does nothing while the field of view animates or when no view is under the pointer
        /// (GetView returns -1). The state then stays FinishedComposing, so the next press tries
        /// again.
        /// </summary>
        private void startComposing()
        {
            if (this.IsFovAnimating)
                return;
            this.downLocale = this.gallery.GetView(this.mouseLocation.X, this.mouseLocation.Y, false, false);
            if (downLocale == -1)
                return;
            this.regionViewModel = new LineAnnotationViewModel();
            this.regionViewModel.Start = this.gallery.MapToFov(this.mouseDownLocation, downLocale);
            this.regionViewModel.SetFrame(this.gallery.T, this.gallery.Z, downLocale);
            this.regionViewModel.PixelResolution = this.gallery.ActiveFov.BaseRes;
            // If the field at that index is not a FieldViewModel, the line keeps its default
            // display unit.
            FieldViewModel vm = this.ToolGroup.ViewModel.Fields[downLocale] as FieldViewModel;
            if (vm != null)
            {
                this.regionViewModel.DisplayUnit = vm.DisplayUnit;
            }
            currentState = CompositionState.StartedComposing;
        }

        protected override bool DrawLocal(int locale, Graphics g, RectangleF clip, int z, int t, float scale)
        {
            bool drawn = true;
            // The unfinished line is drawn only in its own view; the result is true only if both
            // it and the base drawing report true.
            if (this.regionViewModel != null && this.regionViewModel.Locale == locale)
            {
                drawn &= this.DrawSingleAnnotation(this.regionViewModel, locale, g, clip, z, t, scale);
            }
            drawn &= base.DrawLocal(locale, g, clip, z, t, scale);
            return drawn;
        }

        /// <summary>
        /// Dropping the view model and returning to FinishedComposing abandons any line in
        /// progress.
        /// </summary>
        protected override void reset()
        {
            this.regionViewModel = null;
            this.currentState = CompositionState.FinishedComposing;
        }

        [Spec(2604)]
        protected override void OnMouseDown(PointerEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left)
            {
                // The first press starts a line, and the second only arms the end-point pick,
                // which completes on release. A press while already in PickingEndPoint does
                // nothing.
                if (currentState == CompositionState.FinishedComposing)
                {
                    this.startComposing();
                    return;
                }
                else if (currentState == CompositionState.StartedComposing)
                {
                    currentState = CompositionState.PickingEndPoint;
                    return;
                }

            }
        }
        protected override void OnMouseMove(PointerEventArgs e, float xwOffset, float ywOffset)
        {
            // Moves over any other view are ignored, so the end point always comes from the line's
            // own view.
            if (currentState != CompositionState.FinishedComposing)
            {
                int locale = this.gallery.GetView(this.mouseLocation.X, this.mouseLocation.Y, false, false);
                if (this.regionViewModel.Locale == locale)
                {
                    this.regionViewModel.End = this.gallery.MapToFov(this.mouseLocation, this.regionViewModel.Locale);
                    this.gallery.Refresh();
                }
            }
        }

        protected override void OnMouseUp(PointerEventArgs e)
        {
            base.OnMouseUp(e);
            if (currentState == CompositionState.PickingEndPoint)
            {
                int locale = this.gallery.GetView(this.mouseLocation.X, this.mouseLocation.Y, false, false);
                // A release over another view leaves the state at PickingEndPoint; a later release
                // back over the line's view completes the line.
                if (this.regionViewModel.Locale == locale)
                {
                    this.regionViewModel.End = this.gallery.MapToFov(this.mouseLocation, this.regionViewModel.Locale);
                    // A line whose measurement is NaN is discarded instead of added; either way,
                    // composition ends here.
                    if (!double.IsNaN(this.regionViewModel.Annotation.Measurement))
                    {
                        this.AddRegion(this.regionViewModel);
                    }
                    this.regionViewModel = null;
                    currentState = CompositionState.FinishedComposing;
                }
            }

        }

        

    }
}
