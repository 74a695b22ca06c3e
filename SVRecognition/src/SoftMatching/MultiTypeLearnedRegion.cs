namespace ValbeVio.SVRecognition.SoftMatching
{
    /// <summary>
    /// Pairs a region with a type for use in multiclass datatypes
    /// </summary>
    public struct MultiTypeLearnedRegion
    {

        /// <summary>
        /// The learned region in a region drawing object
        /// </summary>
        private MainGUI.Utility.RegionDrawing region;

        /// <summary>
        /// The type of the region.  This can be an enum value, as-is common.
        /// </summary>
        private object type;


    }
}
