/*
 * A two-click line-measurement tool for the image gallery. The first left press in a view records
 * the start point and moves the tool from FinishedComposing to StartedComposing. The end point
 * then follows the pointer while it stays in that same view. A second press moves the tool to
 * PickingEndPoint, and the release of that press fixes the end point and commits the line. The
 * tool returns to FinishedComposing even when the line is not added.
 */
using System;
using ValbeVio.SVMeasurement.Objects;
using DravoNia.Imaging;
using ValbeVio.MainGUI.Views.Imaging;
using System.Windows.Forms;
using ValbeVio.SVMeasurement.ViewModels;
using ValbeVio.MainGUI.Interfaces;
using ValbeVio.SVMeasurement.Annotations;

using PointF = System.Drawing.PointF;
using Point = System.Drawing.Point;
using Pen = System.Drawing.Pen;
using Color = System.Drawing.Color;
using Region = System.Drawing.Region;
using DravoNia.Measurement.FeatureCalculation;
using ValbeVio.SVMeasurement.MeasurementOperations;

namespace ValbeVio.SVMeasurement.Tools
{
    class GVCaliperTool : GVMeasurementTool
    {
        public GVCaliperTool(MeasurementToolGroup group)
            : base(group)
        {
        }

        public LineAnnotationViewModel AnnotationViewModel
        {
            get { return (LineAnnotationViewModel)_annotationViewModel; }
        }

         public override string Name
        {
            get { return "GV Line Tool"; }
        }


        protected override IAnnotationViewModel CreateAnnotationViewModel(int time, string featureName, DravoNia.Imaging.Enums.MeasurementType measurementType, Color fillColor)
        {
            // The new annotation carries the feature name, measurement type and fill colour, and
            // TFrame stores the time frame passed in.
            GVLineAnnotationViewModel model = new GVLineAnnotationViewModel(new GVLineAnnotation() { AssoicatedFeatureName = featureName, MeasurementType = measurementType, FillColor = fillColor });
            model.TFrame = time;
            return model;
        }

        protected override void reset()
        {
            // Returning to FinishedComposing means the next left press starts a fresh line rather
            // than continuing one.
            currentState = CompositionState.FinishedComposing;
        }

        void startComposing()
        {
            // Presses are ignored while the field of view animates or when no view lies under the
            // pointer (GetView returns -1).
            if (IsFovAnimating) return;

            downLocale = gallery.GetView(mouseLocation.X, mouseLocation.Y, false, false);

            if (downLocale == -1)
            {
                return;
            }

            if (AnnotationViewModel == null)
            {
                return;
            }

            removeMatchingAnnotation();
            // The start point is mapped from the press location into the coordinates of the view
            // under the pointer. The current T and Z frame, the view index and the base resolution
            // of the active field of view are recorded with it.
            AnnotationViewModel.Start = gallery.MapToFov(mouseDownLocation, downLocale);
            AnnotationViewModel.SetFrame(gallery.T, gallery.Z, downLocale);
            AnnotationViewModel.PixelResolution = gallery.ActiveFov.BaseRes;

            currentState = CompositionState.StartedComposing;
        }
        protected override void OnMouseDown(DravoNia.Utility.PointerEventArgs e)
        {
            base.OnMouseDown(e);

            if (e.Button != System.Windows.Forms.MouseButtons.Left)
                return;

            switch (currentState)
            {
                case CompositionState.FinishedComposing:
                    startComposing();
                    break;

                // The release that follows the first press finds StartedComposing and is ignored
                // by OnMouseUp. Only a second press reaches PickingEndPoint, so only its release
                // commits.
                case CompositionState.StartedComposing:
                    goto case CompositionState.PickingEndPoint;

                case CompositionState.PickingEndPoint:
                    currentState = CompositionState.PickingEndPoint;
                    break;

                default:
                    return;
            }
        }

        protected override void OnMouseMove(DravoNia.Utility.PointerEventArgs e, float xwOffset, float ywOffset)
        {
            // The end point is updated only while the pointer is over the view that holds the
            // start point; elsewhere it stays at its last position.
            if (currentState != CompositionState.FinishedComposing
                && AnnotationViewModel.Locale == gallery.GetView(mouseLocation.X, mouseLocation.Y, false, false))
            {
                AnnotationViewModel.End = gallery.MapToFov(mouseLocation, AnnotationViewModel.Locale);
                gallery.Refresh();

            }
        }

        protected override void OnMouseUp(DravoNia.Utility.PointerEventArgs e)
        {
            base.OnMouseUp(e);

            // Commits only from PickingEndPoint and only when the release happens over the start
            // point's view.
            if (currentState != CompositionState.PickingEndPoint ||
                AnnotationViewModel.Locale != gallery.GetView(mouseLocation.X, mouseLocation.Y, false, false))
            {
                return;
            }

            AnnotationViewModel.End = gallery.MapToFov(mouseLocation, AnnotationViewModel.Locale);

            // A NaN measurement means the line is discarded, but the state still resets below.
            if (!double.IsNaN(AnnotationViewModel.Annotation.Measurement))
            {
                // Random.Next(100) gives an identifier from 0 to 99.
                Random random = new Random();
                int randomNumber = random.Next(100);
                AnnotationViewModel.Identifier = randomNumber;
                AddRegion(AnnotationViewModel);
            }

            currentState = CompositionState.FinishedComposing;

        }
    }
}
