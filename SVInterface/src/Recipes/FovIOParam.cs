namespace ValbeVio.SVInterface.Recipes
{
    /// <summary>
    /// Keys of the settings an import or export recipe keeps in its channel tables
    /// (FovIORecipe indexers): recipe-wide ones under "RecipeGlobal", the rest per channel and mask.
    /// </summary>
    public enum FovIOParam
    {
        /// <summary>"FOV", "T", "Z" or "3D".</summary>
        ListType,
        IsAllChannelsMasks,
        IsUseFolderName,
        ReverseOrder,
        RootPath,
        IsRelativePath,
        /// <summary>The recipe run after loading, or null.</summary>
        ActionRecipe,
        /// <summary>{ Z/T order index, dimension } for "3D" loading.</summary>
        DataFor3D,
        /// <summary>ArrayList of PathEx, per channel and mask.</summary>
        UserSpecifiedPaths,
        Name,
        ApplyToAllTFrames
    }
}
