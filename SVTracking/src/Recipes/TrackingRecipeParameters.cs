namespace ValbeVio.SVTracking.Recipes
{
    /// <summary>Keys of the batches of tracking-recipe parameter changes the tracking wizard collects (022); no parameter is named yet.</summary>
    public enum TrackingRecipeIntParameters { }

    public enum TrackingRecipeFloatParameters { }

    public enum TrackingRecipeBoolParameters { }
}
