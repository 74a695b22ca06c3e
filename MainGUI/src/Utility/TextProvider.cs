namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// The text provider is used to populate comboboxes with
    /// dynamically-defined strings (i.e. that may change over 
    /// time within the same lifecycle of the host).
    /// </summary>
    public delegate string TextProvider();
}
