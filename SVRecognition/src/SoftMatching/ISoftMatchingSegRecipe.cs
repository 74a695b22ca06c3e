/*
 * Declares soft matching learning: an image model with want, don't-want and background region
 * lists yields sample data, which can later be fetched or removed by that model.
 */
using System.Collections;
using DravoNia.Modeling;

namespace ValbeVio.SVRecognition.SoftMatching
{
    interface ISoftMatchingSegRecipe
    {
        ArrayList LearnedImages { get; }

        SoftMatchingLearnDataSample AddLearnedImage(IModel learnedImage,
            ArrayList wantRegions, ArrayList dontwantRegions, ArrayList backgroundRegions);

        void RemoveLearnedImage(IModel learnedImage);

        SoftMatchingLearnDataSample GetLearnedSampleData(IModel learnedImage);
    }
}
