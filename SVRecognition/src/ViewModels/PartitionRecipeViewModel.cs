using ValbeVio.SVRecognition.Partition;

namespace ValbeVio.SVRecognition.ViewModels
{
    /// <summary>
    /// Wraps a partition recipe for the recipe views; the state saved at construction (or by
    /// SaveState) is a copy of the recipe that RevertState copies back.
    /// </summary>
    public class PartitionRecipeViewModel : ValbeVio.Presentation.ViewModels.RecipeViewModelBase
    {
        private NewPartitionRecipe recipeModel;
        private NewPartitionRecipe savedRecipe;

        public PartitionRecipeViewModel(NewPartitionRecipe model)
        {
            recipeModel = model;
            SaveState();
        }

        public override DravoNia.Recipe.IRecipe RecipeModel
        {
            get { return recipeModel; }
        }

        public override void SaveState()
        {
            savedRecipe = recipeModel.Clone() as NewPartitionRecipe;
        }

        public override void RevertState()
        {
            recipeModel.CopyFrom(savedRecipe);
        }
    }
}
