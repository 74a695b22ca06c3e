namespace ValbeVio.Presentation.Converters
{
    /// <summary>The kinds of displayed image region, by number (RegionTypeToColorConverter).</summary>
    public enum ImageDisplayRegionType
    {
        Nondetected,
        Accepted,
        Rejected,
        Gating,
        External
    }
}
