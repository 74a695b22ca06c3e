/*
 * Builds recipe view models through creator delegates registered per concrete recipe type.
 * CreateViewModel looks up the recipe's exact runtime type and passes the recipe and this factory
 * to the matching creator. When nothing matches, or the recipe is null, it returns a plain wrapper
 * that cannot be modified.
 */
using System;
using System.Collections.Generic;
using ValbeVio.Presentation.Interfaces;
using DravoNia.Recipe;

namespace ValbeVio.Presentation.ViewModels
{
    public class RecipeViewModelFactory : IRecipeViewModelFactory
    {
        /// <summary>
        /// The fallback view model. It only exposes the recipe, so saving and reverting state have
        /// nothing to do.
        /// </summary>
        private class PlainRecipeViewModel : RecipeViewModelBase
        {
            public override IRecipe RecipeModel
            {
                get
                {
                    return plainRecipe;
                }
            }

            private IRecipe plainRecipe;

            public PlainRecipeViewModel(IRecipe recipe)
            {
                this.plainRecipe = recipe;
                // Marks the wrapper as read-only and excludes it from wizard updates.
                IsWizardUpdateable = false;
                IsModifiable = false;
            }

            public override void SaveState()
            {
                // No Actual State Besides Mapping Parameters
            }

            public override void RevertState()
            {
                // No Actual State Besides Mapping Parameters
            }
        }

        private Dictionary<Type, RecipeViewModelInstantiator> viewModelMap = new Dictionary<Type, RecipeViewModelInstantiator>();

        public void RegisterType<RecipeType>(RecipeViewModelInstantiator viewModelCreator) where RecipeType : IRecipe
        {
            // Dictionary.Add throws if the same recipe type is registered twice.
            this.viewModelMap.Add(typeof(RecipeType), viewModelCreator);
        }

        public IRecipeViewModel CreateViewModel(IRecipe recipeModel)
        {
            // Matches only the exact runtime type, so a subclass of a registered recipe type falls
            // through to the plain wrapper.
            if (recipeModel!=null && viewModelMap.ContainsKey(recipeModel.GetType()))
                return viewModelMap[recipeModel.GetType()](recipeModel, this);

            return new PlainRecipeViewModel(recipeModel);
        }
    }
}
