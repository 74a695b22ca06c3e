/*
 * Lets the user draw an angle from three points in a gallery view and keeps it as an annotation.
 * One view model holds the angle being drawn. Mouse down creates it in the view under the pointer
 * and sets its current point, mouse move drags that point while editing, and mouse up moves on to
 * the next point. Once the view model reports it is finished, the angle is added through AddRegion
 * if its measurement is a number. The view model is then cleared, so the next click starts a new
 * angle.
 */
using System;

using DravoNia.Modeling.Documentation;
using System.Windows.Forms;
using DravoNia.Imaging;
using DravoNia.Utility;
using ValbeVio.SVMeasurement.Undo;
using ValbeVio.SVMeasurement.ViewModels;
using System.Drawing;
using ValbeVio.MainGUI;
using DravoNia.Modeling;

namespace ValbeVio.SVMeasurement.Tools
{
    [Hotkey(ConsoleKey.Delete, 0, "Deletes all selected annotations.", "Recognition Frame")]
    [Hotkey(ConsoleKey.Delete, ConsoleModifiers.Control | ConsoleModifiers.Shift, "Deletes all annotations.", "Recognition Frame")]
    [Hotkey(ConsoleKey.F7, 0, "Switch to angle tool", "Recognition Frame")]
    [Documentation("Angle Tool",
                Category = "Tools,Measurement Tools",
                Summary = @"
This is used to draw and measure angles in the current image.

Toolbar Icon: [[File:Angle Tool Icon.png]]

[[File:Angle Tool Example.png]]",
                Actions = @"
*Creating an angle:
*# Left click on a point to mark the end of the initial ray
*# Left click again to mark the center of the angle
*# Left click again to mark the end of the 2nd ray, and finishing creating the region
*Created angles will appear and can be selected in the [[Annotations Panel]].

*Context menu: [[File:Measurement Tool Context Menu.png]]
*#Right click the gallery will bring up a context menu.
*#Clicking on the ""Delete All"" button in the context menu will delete all annotations.",
                Misc=@"

*Creation and deletion has undo/redo support.")]

    class AngleTool : MeasurementTool
    {
        private const string ANGLE_TOOL_ICON = "[[File:Angle Tool Icon.png]]";
        private const string ANGLE_TOOL_EXAMPLE = "[[File:Angle Tool Example.png]]";

        public override string Name { get { return "AngleCaliperTool"; } }
        protected override ContextMenu ToolContextMenu { get { return measurementMenu; } }
        private AngleAnnotationViewModel regionViewModel;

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

        private ContextMenu measurementMenu;

        /// <summary>
        /// Registers itself with the group, builds its context menu and starts with an empty view
        /// model. reset clears the view model to null, and the next accepted mouse down creates a
        /// new one.
        /// </summary>
        public AngleTool(MeasurementToolGroup group)
        {
            group.AddTool(this);
            measurementMenu = createContextMenu();
            regionViewModel = new AngleAnnotationViewModel();
        }
        
        [Spec(2601)]
        protected override bool DrawLocal(int locale, Graphics g, RectangleF clip, int z, int t, float scale)
        {
            // The angle in progress is drawn only in the view it belongs to. The result is true
            // only if both this drawing and the base drawing return true.
            bool b = true;
            if (regionViewModel != null && regionViewModel.Locale == locale)
            {
                b &= DrawSingleAnnotation(regionViewModel, locale, g, clip, z, t, scale);
            }

            b &= base.DrawLocal(locale, g, clip, z, t, scale);

            return b;
        }

        protected override void reset()
        {
            regionViewModel = null;
        }

        [Spec(2599)]
        protected override void OnMouseDown(PointerEventArgs e)
        {
            base.OnMouseDown(e);

            // Middle-button presses and presses while the field is animating are ignored.
            if (e.Button == MouseButtons.Middle || IsFovAnimating)
            {
                return;
            }
            
            // A left click starts or continues an angle. Once an angle is in progress, any other
            // non-middle button also places a point.
            if (e.Button == MouseButtons.Left || regionViewModel != null)
            {
                int v = gallery.GetView(mouseLocation.X, mouseLocation.Y, false, false);
                // -1 means the pointer is not over a view.
                if (v == -1)
                {
                    return;
                }
                
                if (regionViewModel == null)
                {
                    // A new angle takes its frame (T, Z), its view and its pixel resolution from
                    // the gallery at the moment of the first click.
                    regionViewModel = new AngleAnnotationViewModel();
                    regionViewModel.IsEditing = true;
                    regionViewModel.PixelResolution = gallery.ActiveFov.BaseRes;
                    regionViewModel.SetFrame(gallery.T, gallery.Z, v);
                }

                // Clicks in a view other than the angle's own are ignored.
                if (v == regionViewModel.Locale)
                {
                    PointF p = gallery.MapToFov(mouseLocation, v);
                
                    p = setRegionPoint(p);
                }
            }
        }

        private PointF setRegionPoint(PointF locationInFov)
        {
            // Points that map to NaN leave the angle and the display unchanged; the input point is
            // returned as given.
            if (!DrawUtil.IsNaPoint(locationInFov))
            {
                // Segment 0 sets MidPoint, 1 sets EndPoint, and any other value sets StartPoint.
                switch (regionViewModel.Segment)
                {
                    case 0: regionViewModel.MidPoint = locationInFov;
                        break;
                    case 1: regionViewModel.EndPoint = locationInFov;
                        break;
                    default: regionViewModel.StartPoint = locationInFov;
                        break;
                }

                gallery.Invalidate();
            }
            return locationInFov;
        }

        protected override void OnMouseMove(PointerEventArgs e, float xwOffset, float ywOffset)
        {
            base.OnMouseMove(e, xwOffset, ywOffset);
            int v = gallery.GetView(mouseLocation.X, mouseLocation.Y, false, false);
            // Moving updates the current point only while editing and only over the angle's own
            // view.
            if (regionViewModel != null && regionViewModel.IsEditing &&  regionViewModel.Locale == v)
            {
                PointF p = gallery.MapToFov(mouseLocation, v);
                p = setRegionPoint(p);
            }
        }

        protected override void OnMouseUp(PointerEventArgs e)
        {
            base.OnMouseUp(e);
            
            int v = gallery.GetView(mouseLocation.X, mouseLocation.Y, false, false);
            if (regionViewModel == null)
            {
                return;
            }

            // Advances on every release, even over another view. If the finishing release is over
            // another view, the angle is neither committed nor cleared.
            regionViewModel.NextPoint();

            if (regionViewModel.IsFinished && regionViewModel.Locale == v)
            {
                PointF p = gallery.MapToFov(mouseLocation, v);
                if (!DrawUtil.IsNaPoint(p))
                {
                    regionViewModel.EndPoint = p;
                }

                regionViewModel.IsEditing = false;

                // An angle whose measurement is NaN is dropped with only a repaint.
                if (!double.IsNaN(regionViewModel.Annotation.Measurement))
                {
                    AddRegion(regionViewModel);
                }
                else
                {
                    gallery.Invalidate();
                }

                regionViewModel = null;
            }
        }
    }
}
