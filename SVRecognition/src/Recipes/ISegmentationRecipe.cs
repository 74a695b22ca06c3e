/*
 * Declares a revertible segmentation recipe: it links to a parent recognition channel sub-recipe,
 * reports whether it is active, ready and parameterized, and keeps learned images whose soft
 * matching sample data can be fetched per image, removed, or reset by an integer algorithm type.
 */
using System.Collections;
using DravoNia.Recipe;
using DravoNia.Imaging.Processors;
using ValbeVio.SVRecognition.PreProcessing;

using DravoNia.Modeling;
using DravoNia.Imaging;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI;
using ValbeVio.SVRecognition;
using ValbeVio.SVRecognition.SoftMatching;


namespace ValbeVio.SVRecognition.Recipes
{
    public interface ISegmentationRecipe : IRevertible
    {
        bool IsActive { get; }

        RecognitionChannelSubRecipe ParentRecipe { get; set; }

        bool Ready { get; }

        ArrayList LearnedImages { get; }

        bool Parameterized { get; set; }

        SoftMatchingLearnDataSample GetLearnedSampleData(IModel learnedImage);

        void ResetLearnedData(int algType);
        void RemoveLearnedImage(IModel learnedImage);

        ISegmentationRecipe Clone();
    }
}
