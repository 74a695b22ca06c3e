// Stands in for SoftMatching_m.GECoTextureType, the measure the co-occurrence texture filters compute.
namespace SoftMatching_m
{
    public enum GECoTextureType
    {
        Contrast,
        Correlation,
        Energy,
        Entropy,
        Homogeneity
    }
}
