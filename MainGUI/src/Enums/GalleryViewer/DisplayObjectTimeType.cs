namespace ValbeVio.MainGUI.Enums.GalleryViewer
{
    /// <summary>
    /// Which frame an object is displayed at.
    /// </summary>
    public enum DisplayObjectTimeType
    {
        /// <summary>
        /// The object is displayed at the time its trajectory first appeared.
        /// </summary>
        First_Frame,

        /// <summary>
        /// The object is displayed at the middle of its trajectory.
        /// </summary>
        Middle_Frame,

        /// <summary>
        /// The object is displayed at the time its trajectory last appeared.
        /// </summary>
        Last_Frame,

        /// <summary>
        /// The object is displayed at the event frame specified.
        /// </summary>
        Event_Frame,

        /// <summary>
        /// The object is displayed at the current frame.
        /// </summary>
        Current_Frame
    }
}
