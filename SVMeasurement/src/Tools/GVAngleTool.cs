/*
 * Lets the user place a three-point angle measurement on a gallery view by pressing, dragging and
 * releasing the mouse, with each press–release pair setting one point. It works on the view model
 * that the base tool's PrepRegion selects, reached here through AnnotationViewModel. A press
 * removes that annotation from its field so it can be edited again, and a drag moves the point
 * picked by the view model's Segment. A release advances to the next point. Once the view model
 * reports it is finished, the release stores the last point and hands the result to AddRegion, but
 * only if the measurement is a number.
 */
using System.Drawing;
using System.Windows.Forms;
using ValbeVio.SVMeasurement.ViewModels;
using DravoNia.Imaging.Enums;
using DravoNia.Utility;
using ValbeVio.MainGUI.Interfaces;
using ValbeVio.SVMeasurement.Objects;

namespace ValbeVio.SVMeasurement.Tools
{
    class GVAngleTool : GVMeasurementTool
    {
        public GVAngleTool(MeasurementToolGroup group)
            : base(group)
        {
        }

        public override string Name
        {
            get { return "GV AngleCaliperTool"; }
        }


        /// <summary>
        /// The direct cast throws an InvalidCastException if _annotationViewModel holds another
        /// view model type; a null field passes through as null.
        /// </summary>
        public AngleAnnotationViewModel AnnotationViewModel
        {
            get
            {
                return (AngleAnnotationViewModel)_annotationViewModel;
            }
        }

        /// <summary>
        /// Gives the base tool's PrepRegion its angle-specific view model, stamped with the frame
        /// time, feature name, measurement type and fill colour it matches on later.
        /// </summary>
        protected override IAnnotationViewModel CreateAnnotationViewModel(int time, string featureName, MeasurementType measurementType, Color fillColor)
        {
            var vm = new GVAngleAnnotationViewModel(new GVAngleAnnotation()
            {
                AssoicatedFeatureName = featureName,
                MeasurementType = measurementType,
                FillColor = fillColor
            });

            vm.TFrame = time;
            return vm;
        }

        protected override void OnMouseDown(PointerEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Middle || this.IsFovAnimating)
                return;

            if (e.Button != MouseButtons.Left && AnnotationViewModel == null)
                return;

            // GetView returns -1 when the pointer is over no view, and the press is then ignored.
            downLocale = gallery.GetView(mouseLocation.X, mouseLocation.Y, false, false);
            if (downLocale == -1)
                return;

            if (AnnotationViewModel == null)
                return;

            //remove matchingAnnotation
            removeMatchingAnnotation();

            // Setting StartedComposing makes the base DrawLocal draw this annotation directly
            // while it is out of its field's list.
            currentState = CompositionState.StartedComposing;
            this.AnnotationViewModel.IsEditing = true;
            AnnotationViewModel.SetFrame(gallery.T, gallery.Z, downLocale);
            // SetFrame may leave the view model bound to another locale, and a point mapped from a
            // different view would use the wrong coordinates.
            if (downLocale != AnnotationViewModel.Locale) return;
            var locationInFOV = gallery.MapToFov(mouseLocation, downLocale);
            setRegionPoint(locationInFOV);
        }

        /// <summary>
        /// Segment 0 writes MidPoint, 1 writes EndPoint, and any other value writes StartPoint. A
        /// NaN point mapped from outside the field of view is dropped, so the previous value stays.
        /// </summary>
        void setRegionPoint(PointF locationInFov)
        {
            if (AnnotationViewModel == null)
                return;

            if (locationInFov.IsNaPoint())
                return;

            switch (AnnotationViewModel.Segment)
            {
                case 0:
                    this.AnnotationViewModel.MidPoint = locationInFov;
                    break;
                case 1:
                    this.AnnotationViewModel.EndPoint = locationInFov;
                    break;
                default:
                    this.AnnotationViewModel.StartPoint = locationInFov;
                    break;
            }
            gallery.Invalidate();
        }

        protected override void OnMouseMove(PointerEventArgs e, float xwOffset, float ywOffset)
        {
            base.OnMouseMove(e, xwOffset, ywOffset);
            // downLocale is recomputed on every move, so dragging into another view stops updating
            // the point until the pointer returns.
            downLocale = gallery.GetView(mouseLocation.X, mouseLocation.Y, false, false);

            if (AnnotationViewModel == null || !this.AnnotationViewModel.IsEditing || this.AnnotationViewModel.Locale != downLocale)
                return;

            var locationInFov = gallery.MapToFov(mouseLocation, downLocale);
            setRegionPoint(locationInFov);
        }

        protected override void OnMouseUp(PointerEventArgs e)
        {
            base.OnMouseUp(e);
            downLocale = gallery.GetView(mouseLocation.X, mouseLocation.Y, false, false);
            if (AnnotationViewModel == null) return;

            // NextPoint runs on every release, so each press–release pair uses up one point
            // whether or not composing finishes.
            AnnotationViewModel.NextPoint();
            if (!AnnotationViewModel.IsFinished || AnnotationViewModel.Locale != downLocale) return;

            var locationInFov = gallery.MapToFov(mouseLocation, downLocale);
            if (!locationInFov.IsNaPoint()) 
                AnnotationViewModel.EndPoint = locationInFov;
            AnnotationViewModel.IsEditing = false;
            // A NaN measurement is not added to the field; the state stays StartedComposing, so
            // DrawLocal keeps drawing the unfinished shape after the invalidate.
            if (!double.IsNaN(AnnotationViewModel.Annotation.Measurement))
            {
                AddRegion(AnnotationViewModel);
                currentState = CompositionState.FinishedComposing;
            }
            else
                gallery.Invalidate();
        }
    }
}
