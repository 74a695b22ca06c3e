using System.Drawing;
using DravoNia.Imaging.Enums;

namespace DravoNia.Imaging.Interfaces
{
    /// <summary>An annotation that measures something (a length, an angle) on a field, named and linked to a feature.</summary>
    public interface IMeasurementAnnotationRegion : IAnnotationRegion
    {
        string AssoicatedFeatureName { get; set; }
        string MeasurementAnnotationName { get; set; }
        MeasurementDrawingType MeasurementDrawingType { get; }
        MeasurementType MeasurementType { get; set; }
        Color FillColor { get; set; }
    }
}
