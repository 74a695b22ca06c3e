/*
 * A recipe view model for a collection, exposing its collection model, top-level recipes, a
 * flattened recipe list and an application progress value.
 */
using System.Collections.ObjectModel;

namespace ValbeVio.Presentation.Interfaces
{
    public interface IRecipeCollectionViewModel : IRecipeViewModel
    {
        DravoNia.Recipe.IRecipeCollection CollectionModel { get; }

        ObservableCollection<IRecipeViewModel> FlattenedRecipeViews { get; }

        ObservableCollection<IRecipeViewModel> TopLevelRecipes { get; }

        float ApplicationProgress { get; }
    }
}
