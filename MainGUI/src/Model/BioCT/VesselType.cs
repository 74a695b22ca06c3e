namespace ValbeVio.MainGUI.Model.BioCT
{
    /// <summary>
    /// Represents the types of vessel supported.
    /// </summary>
    public enum VesselType
    {
        /// <summary>
        /// Represents an empty dish or a slide.
        /// </summary>
        Dish,

        /// <summary>
        /// Represents a vessel with wells.
        /// </summary>
        Well,

        /// <summary>
        /// Represents a flask.
        /// </summary>
        Flask,

        /// <summary>
        /// Represents a well plate.
        /// </summary>
        Plate
    }
}
