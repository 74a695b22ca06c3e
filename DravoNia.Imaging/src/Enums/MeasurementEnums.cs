namespace DravoNia.Imaging.Enums
{
    /// <summary>How a measurement annotation is drawn.</summary>
    public enum MeasurementDrawingType { Annotation = 0, LineAnnotationRegion, RectangleAnnotationRegion, CircleAnnotationRegion, Freehand, ColorFill }

    /// <summary>What a measurement annotation measures.</summary>
    public enum MeasurementType
    {
        Custom = 0, Length, Distance, Angle, AngularDistance, Area, Size, Intensity, AverageIntensity, MinIntensity,
        MaxIntensity, MaxInensity = MaxIntensity, Stddev, DistributionDensity, ImageMin, ImageMax, ImageMean, ImageStd
    }
}
