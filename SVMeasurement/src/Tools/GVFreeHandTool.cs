using System;
using System.Drawing;
using System.Windows.Input;
using ValbeVio.MainGUI.Interfaces;
using ValbeVio.SVMeasurement.ViewModels;
using DravoNia.Imaging.Enums;
using ValbeVio.SVMeasurement.Objects;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Utility;
using DravoNia.Imaging;
using DravoNia.Utility;

namespace ValbeVio.SVMeasurement.Tools
{
    /// <summary>
    /// States: a left click while FinishedComposing starts a path. A second left click adds a point
    /// and moves to PickingEndPoint, where further clicks are ignored. A double click ends the path
    /// and returns to FinishedComposing.
    /// </summary>
    internal class GVFreeHandTool : GVMeasurementTool
    {
        public GVFreeHandTool(MeasurementToolGroup group) : base(group)
        {
        }

        #region Properties

        public override string Name
        {
            get { return "GV FreehandAnnotationTool"; }
        }

        public FreehandAnnotationViewModel AnnotationViewModel
        {
            // A null _annotationViewModel yields null here. Any other type that is not a
            // FreehandAnnotationViewModel throws on the cast.
            get { return (FreehandAnnotationViewModel)_annotationViewModel; }
        }
        #endregion

        #region Methods

        #region Mouse Events

        protected override IAnnotationViewModel CreateAnnotationViewModel(int time, string featureName, MeasurementType measurementType, Color fillColor)
        {
            // Each annotation gets its own model carrying the feature's colour, name and
            // measurement type, and TFrame is set to the given time.
            var newAnnotationViewModel = new GVFreehandAnnotationViewModel(new GVFreehandAnnotation() { FillColor = fillColor, AssoicatedFeatureName = featureName, MeasurementType = measurementType });
            newAnnotationViewModel.TFrame = time;
            return newAnnotationViewModel;
        }

        /// <summary>
        /// Callback when occurred mouse down event, could be affected by Mouse Button Left and current state of tools
        /// </summary>
        private void startComposing()
        {
            // No path is started while the FOV animates, so the state stays FinishedComposing.
            if (IsFovAnimating) return;

            downLocale = gallery.GetView(mouseLocation.X, mouseLocation.Y, false,
              false);

            // When GetView returns -1, the tool stays idle and the state is not advanced.
            if (downLocale == -1)
                return;

            if (AnnotationViewModel == null)
                return;

            removeMatchingAnnotation();

            // SetFrame must run before MapToFov, so that Locale, which is used here and by the
            // same-view checks later, is the clicked view. Points are cleared before the first
            // point is added.
            AnnotationViewModel.SetFrame(gallery.T, gallery.Z, downLocale);
            AnnotationViewModel.RemoveAllPoints();
            AnnotationViewModel.AddPoint(gallery.MapToFov(mouseDownLocation,
                AnnotationViewModel.Locale));
            AnnotationViewModel.IsEditing = true;
            AnnotationViewModel.PixelResolution = gallery.ActiveFov.BaseRes;

            currentState = CompositionState.StartedComposing;
        }

        /// <summary>
        /// Helper method for adding a new point to <see cref="FreehandAnnotationViewModel"/> model storage
        /// </summary>
        private void addRegionPoint()
        {
            // A point in another view is dropped without notice, so the path stays within a single
            // FOV.
            downLocale = gallery.GetView(mouseLocation.X, mouseLocation.Y, false,
              false);
            //Only add new point if point is within the same FOV
            if (AnnotationViewModel != null && downLocale == AnnotationViewModel.Locale)
            {
                AnnotationViewModel.AddPoint(gallery.MapToFov(mouseLocation,
                    AnnotationViewModel.Locale));
                gallery.Refresh();
            }

        }
        #endregion

        protected override void reset()
        {
        }

        /// <summary>
        /// Perform actions based on current <see cref="GVFreeHandTool"/> state and mouse left button event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(PointerEventArgs e)
        {
            base.OnMouseDown(e);

            // Only the left button changes state.
            if (e.Button != System.Windows.Forms.MouseButtons.Left)
                return;

            switch (currentState)
            {
                case CompositionState.FinishedComposing:
                    {
                        startComposing();
                        break;
                    }
                case CompositionState.StartedComposing:
                    {
                        addRegionPoint();
                        currentState = CompositionState.PickingEndPoint;
                        break;
                    }
                case CompositionState.PickingEndPoint:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Every drag event attempts to add a point, and the same-view check in addRegionPoint is
        /// the only filter.
        /// </summary>
        protected override void OnMouseDrag(PointerEventArgs e, float xwOffset, float ywOffset)
        {
            addRegionPoint();
        }

        /// <summary>
        /// Double click to finish <see cref="GVFreeHandTool"/>
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDoubleClick(PointerEventArgs e)
        {
            // The state returns to FinishedComposing even when the double click lands in another
            // view. In that case no final point is added and no region is created.
            downLocale = gallery.GetView(mouseLocation.X, mouseLocation.Y, false,
              false);
            //Drop last point if mouse double click occur on another FOV
            if (AnnotationViewModel != null && AnnotationViewModel.Locale == downLocale)
            {
                // Add a region if the point count is greater than 1.  This also adds
                // the final point - which is from the first mouse-down
                AnnotationViewModel.AddPoint(gallery.MapToFov(mouseLocation,
                    AnnotationViewModel.Locale));
                AnnotationViewModel.Finish();
                // A NaN measurement means Finish produced no usable value, so nothing is added.
                if (!double.IsNaN(AnnotationViewModel.Measurement))
                {
                    AddRegion(AnnotationViewModel);
                }
            }

            // Reset flags
            currentState = CompositionState.FinishedComposing;
        }


        #endregion
    }
}
