/*
 * Names the states a recipe-apply view can show.
 */
namespace ValbeVio.Presentation.ViewModels
{
    /// <summary>
    /// None equals NotApplied (0) and Dirty equals Modified (3).
    /// </summary>
    public enum RecipeApplyViewState { NotApplied, Applied, InProgress, Modified, None = NotApplied, Dirty = Modified }
}
