/*
 * Gives fluorescent segmentation recipes the same view model behavior as the base segmentation
 * view model, passing the model straight through.
 */
using ValbeVio.Presentation.Interfaces;
using ValbeVio.SVRecognition.ViewModels;
namespace ValbeVio.SVRecognition.ViewModels
{
    public class FluorescentSegmentationRecipeViewModel : SegmentationRecipeViewModel
    {
        public FluorescentSegmentationRecipeViewModel(ValbeVio.SVRecognition.DataModels.FluorescentSegmentationRecipe recipeModel)
            : base(recipeModel)
        {
        }
    }
}
