namespace ValbeVio.SVEventDetection.Controls
{
    /// <summary>
    /// Event Detection measures. EventDetection can operate only on quantifiable elements; since
    /// event detection can occur only on the acquisition pipeline and the simulation block, this
    /// restricts the number of choices for measurements
    /// </summary>
    public enum EventDetectionMeasures
    {
        /// <summary>
        /// Member order fixes the underlying values 0, 1 and 2; reordering changes any stored or
        /// cast value.
        /// </summary>
        PixelCount,
        PixelSum,
        ObjectCount
    }
}
