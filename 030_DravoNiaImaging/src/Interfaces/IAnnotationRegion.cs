namespace DravoNia.Imaging.Interfaces
{
    /// <summary>An annotation drawn on a field at one Z/T position.</summary>
    public interface IAnnotationRegion
    {
    }
}
