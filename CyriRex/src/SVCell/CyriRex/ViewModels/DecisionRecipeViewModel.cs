/*
 * Adapts a DecisionRecipe to the recipe view-model base: the recipe is exposed as RecipeModel, and
 * saving or reverting state calls the recipe's snapshot methods.
 */
using SVCell.CyriRex.Recipes;
using DravoNia.Imaging;
using DravoNia.Mining;
using DravoNia.Modeling;
using DravoNia.Recipe;

namespace SVCell.CyriRex.ViewModels
{
	public class DecisionRecipeViewModel : ValbeVio.Presentation.ViewModels.RecipeViewModelBase
	{
		private DecisionRecipe recipe;

		public override IRecipe RecipeModel
		{
			get { return this.recipe; }
		}

		public DecisionRecipeViewModel(DecisionRecipe recipeModel)
		{
			this.recipe = recipeModel;
			// Both flags are switched off for every instance, whatever recipe is passed in.
			this.IsModifiable = false;
			this.IsWizardUpdateable = false;
		}

		public override void SaveState()
		{
			this.recipe.TakeSnapshot(null);
		}

		public override void RevertState()
		{
			this.recipe.RestoreSnapshot();
		}
	}
}
