namespace DravoNia.Utility.Enums
{
    /// <summary>The toggle buttons of a viewing frame's toolbar (keys of its on/off event tables).</summary>
    public enum RFrameToggleButtonType
    {
        ToggleOverlays,
        AllObjects,
        ActiveChannelMask
    }
}
