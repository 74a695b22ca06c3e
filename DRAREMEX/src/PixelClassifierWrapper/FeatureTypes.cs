namespace DRAREMEX.PixelClassifierWrapper
{
    /// <summary>Per-pixel features a segmenter can compute from its input channels.</summary>
    public enum FeatureTypes
    {
        None = 0,
        Intensity = 1,
        StructureMedian = 2,
        StructureCanny = 3,
        Sobel = 4,
        StructureMinEigenValue = 5
    }
}
