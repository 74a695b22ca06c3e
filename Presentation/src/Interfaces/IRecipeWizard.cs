/*
 * Two type-keyed registries of creator delegates. One builds a view model for each registered
 * recipe type, and its creator also receives a factory for sub-recipe view models. The other
 * builds a Windows Forms wizard for a view model type from wizard arguments, and can report
 * whether a wizard is registered for a given view model.
 */
using System.Windows.Forms;

namespace ValbeVio.Presentation.Interfaces
{
    public delegate IRecipeViewModel RecipeViewModelInstantiator(DravoNia.Recipe.IRecipe recipe, IRecipeViewModelFactory subRecipeViewModelCreator);

    public interface IRecipeViewModelFactory
    {
        void RegisterType<RecipeType>(RecipeViewModelInstantiator viewModelCreator)
            where RecipeType : DravoNia.Recipe.IRecipe;

        IRecipeViewModel CreateViewModel(DravoNia.Recipe.IRecipe recipeModel);
    }

    public delegate Form WizardInstantiator(IRecipeViewModel recipe, WizardArgs args);

    public interface IWizardFactory
    {
        void RegisterType<RecipeType>(WizardInstantiator wizardLauncher)
            where RecipeType : IRecipeViewModel;

        bool IsWizardViewRegistered(IRecipeViewModel recipeModel);

        Form CreateWizard(IRecipeViewModel recipeModel, WizardArgs args);
    }
}
