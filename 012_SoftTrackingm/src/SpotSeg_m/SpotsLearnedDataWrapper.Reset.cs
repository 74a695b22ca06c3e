// The spots learned-data wrapper's reset, which SVRecognition's segmentation recipes call
// (ISegmentationRecipe.ResetLearnedData): the block goes back to its defaults.
namespace SpotSeg_m
{
    public partial class SpotsLearnedDataWrapper
    {
        /// <summary>Spots data has one algorithm, so the type is not kept.</summary>
        public unsafe void ResetLearnedData(int algType)
        {
            Module1.SetDefaultSpotsLearnedData(learnedData);
        }
    }
}
