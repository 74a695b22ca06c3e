namespace DravoNia.Utility
{
    /// <summary>
    /// A yes/no setting with a third, undecided state (MainGUI's advanced settings tag their radio
    /// buttons with it).
    /// </summary>
    public enum Tristate
    {
        False,
        Neither,
        True
    }
}
