namespace ValbeVio.MainGUI.ViewModels.BioCT
{
    /// <summary>
    /// Represents the type of completion for a given channel in a field.
    /// </summary>
    public enum ChannelCompletionType
    {
        /// <summary>
        /// Represents a completely missing image channel.
        /// </summary>
        Missing,

        /// <summary>
        /// Represents a partially complete image channel.
        /// </summary>
        Partial,

        /// <summary>
        /// Represents a completely captured image channel.
        /// </summary>
        Complete
    }
}
