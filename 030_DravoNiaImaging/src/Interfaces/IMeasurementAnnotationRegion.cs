namespace DravoNia.Imaging.Interfaces
{
    /// <summary>An annotation that measures something (a length, an angle) on a field.</summary>
    public interface IMeasurementAnnotationRegion : IAnnotationRegion
    {
    }
}
