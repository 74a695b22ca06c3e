using System;
using DravoNia.Imaging.Interfaces;
using DravoNia.Utility;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;

namespace ValbeVio.MainGUI.Model.GalleryViewer
{
    /// <summary>
    /// A measurement annotation of one frame as the gallery viewer lists it: name, drawing type,
    /// measurement type and colour taken from the annotation region.
    /// </summary>
    public class GVMeasurementModel : GVMeasurementTimelessModel, IGVMeasurementModel
    {
        public GVMeasurementModel(IMeasurementAnnotationRegion annotation, int t)
            : base(annotation.MeasurementAnnotationName, annotation.MeasurementDrawingType, annotation.MeasurementType, annotation.FillColor)
        {
            AnnotationRegion = annotation;
            T = t;
        }

        public int T { get; private set; }

        public IMeasurementAnnotationRegion AnnotationRegion { get; private set; }

        /// <summary>
        /// Raised to ask for the measurement to be extended over more frames (the int: frame count).
        /// </summary>
        public event EventHandler<EventArg<int>> RequestExtention;

        /// <summary>
        /// Takes the name, measurement type and colour of the annotation again after it changed.
        /// </summary>
        public void UpdateMeasurement()
        {
            MeasurementName = AnnotationRegion.MeasurementAnnotationName;
            MeasurementType = AnnotationRegion.MeasurementType;
            FillColor = AnnotationRegion.FillColor;
        }
    }
}
