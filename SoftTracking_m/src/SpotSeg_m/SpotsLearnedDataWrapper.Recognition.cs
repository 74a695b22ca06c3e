// Members of the spots learned-data wrapper that SVRecognition's spots segmentation calls: the reset
// (ISegmentationRecipe.ResetLearnedData; the block goes back to its defaults) and the second want size
// its parameter panel edits.
namespace SpotSeg_m
{
    public partial class SpotsLearnedDataWrapper
    {
        /// <summary>Spots data has one algorithm, so the type is not kept.</summary>
        public unsafe void ResetLearnedData(int algType)
        {
            Module1.SetDefaultSpotsLearnedData(learnedData);
        }

        public unsafe int WantSizeP2
        {
            get { return learnedData->wantSizeP2; }
            set { learnedData->wantSizeP2 = value; }
        }
    }
}
