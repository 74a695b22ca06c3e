namespace DravoNia.Utility.Enums
{
    /// <summary>The push buttons of a viewing frame's toolbar (keys of its button event table).</summary>
    public enum RFrameButtonType
    {
        FindMasks,
        MaskClear,
        Triangulation,
        FlipAll
    }
}
