namespace DravoNia.Utility.Enums
{
    /// <summary>The radio buttons of a viewing frame's toolbar that switch the pointer mode.</summary>
    public enum RFrameRadioButtonType
    {
        Selection,
        Magnify
    }
}
