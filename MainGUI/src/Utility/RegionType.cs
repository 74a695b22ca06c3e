namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// Represents the region drawing types.
    /// </summary>
    public enum RegionType
    {
        /// <summary>
        /// Represents a freehand region.
        /// </summary>
        Freehand,

        /// <summary>
        /// Represents a rectangle region.
        /// </summary>
        Rectangle,

        /// <summary>
        /// Represents an elliptical region.
        /// </summary>
        Ellipse,

        /// <summary>
        /// Represents a line region.
        /// </summary>
        Line,

		/// <summary>
		/// Represents a freehand line.
		/// </summary>
		FreehandLine,

        /// <summary>
        /// Represents a circle region.
        /// </summary>
        Circle,

        // Names SVRecognition uses for the shapes above, and filled shapes (drawn filled into masks).
        Rect = Rectangle, HLine = Line, Poly = Freehand, Polygon = Freehand, PolyLine = FreehandLine, InnerCircle = Circle,
        Filled, RectangleFilled, CircleFilled
    }
}
