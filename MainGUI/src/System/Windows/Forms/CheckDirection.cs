namespace System.Windows.Forms
{
    /// <summary>
    /// Directions in which a check state is propagated.
    /// </summary>
    [Serializable]
    [Flags]
    internal enum CheckDirection
    {
        /// <summary>
        /// Upwards and Downwards combine; All is their union, 0x03.
        /// </summary>
        None     = 0x00,
        Upwards  = 0x01,
        Downwards = 0x02,
        All = 0x03
    }
}
