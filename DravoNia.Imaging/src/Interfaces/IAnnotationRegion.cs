using DravoNia.Utility;

namespace DravoNia.Imaging.Interfaces
{
    /// <summary>An annotation drawn on a field at one Z/T position.</summary>
    public interface IAnnotationRegion
    {
        int T { get; set; }
        int Z { get; set; }
        /// <summary>Degree of the measured value (length, area...), for scaling by the resolution.</summary>
        DegreeInfo Degree { get; }
        double Measurement { get; }
        FourRes PixelResolution { get; set; }
        IAnnotationRegion Clone();
    }
}
