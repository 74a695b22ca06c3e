/*
 * Connects a TrackingRecipe to the recipe wizard's view-model base. It exposes the recipe as the
 * model and registers the recipe's visibility whenever display settings are assigned. Saving and
 * reverting wizard state is passed on to the recipe's snapshot methods.
 */
using ValbeVio.Presentation.ViewModels;
using ValbeVio.Presentation.ViewModels.RecipeBox;
using SVCell.Recipes;
using SVCell.SVModeling.Documentation;
using ValbeVio.SVTracking.Recipes;
using ValbeVio.SVTracking.RecipeSettings;
using DravoNia.Modeling.Documentation;
using DravoNia.Recipe;

namespace ValbeVio.SVTracking.ViewModels
{
    [Spec(1577)]
    public class TrackingRecipeViewModel : RecipeViewModelBase
    {
        private TrackingRecipe recipe;
        public override IRecipe RecipeModel
        {
            get { return recipe; }
        }

        public override WizardDisplaySettingsViewModel DisplaySettings
        {
            get { return base.DisplaySettings; }
            set
            {
                // The base value is set first, so the getter below returns the new settings; when
                // they are null, nothing is registered.
                base.DisplaySettings = value;
                if (this.DisplaySettings != null)
                {
                    this.DisplaySettings.RegisterView(this.RecipeModel.Visibility);
                }
            }
        }

        public TrackingRecipeViewModel(TrackingRecipe recipeModel)
        {
            this.recipe = recipeModel;
            // Updateability is read from the recipe once, at construction, and modification is
            // always turned off.
            this.IsWizardUpdateable = recipeModel.IsUpdateable;
            this.IsModifiable = false;
        }

        #region IRecipeWizardStatusSubject Members
        public override void SaveState()
        {
            // Takes a snapshot with a null argument; RevertState restores it through
            // RestoreSnapshot.
            this.recipe.TakeSnapshot(null);
        }

        public override void RevertState()
        {
            this.recipe.RestoreSnapshot();
        }
        #endregion
    }
}
