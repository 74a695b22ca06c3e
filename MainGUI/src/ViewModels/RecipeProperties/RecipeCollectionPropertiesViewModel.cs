/*
 * Wraps a recipe collection for the properties view, passing the incremental-apply flag straight
 * through to the collection and counting the recipes in its flattened form on each read.
 */
namespace ValbeVio.MainGUI.ViewModels.RecipeProperties
{
  using DravoNia.Utility;
  using DravoNia.Recipe;

  public class RecipeCollectionPropertiesViewModel : ViewModelBase
  {
    public const string IsAppliedIncrementallyKey = "IsAppliedIncrementally";

    private IRecipeCollection model;

    public bool IsAppliedIncrementally
    {
      get
      { return model.ApplyIncrementally; }
      set
      {
        // Equal values are skipped so bindings get no change notification when nothing changed.
        if (model.ApplyIncrementally != value)
        {
          model.ApplyIncrementally = value;
          this.OnPropertyChanged(IsAppliedIncrementallyKey);
        }
      }
    }

    public int FlattenedRecipeCount
    {
      get
      {
        return model.Flatten().Length;
      }
    }

    public RecipeCollectionPropertiesViewModel(IRecipeCollection collection)
    {
      this.model = collection;
    }
  }
}
