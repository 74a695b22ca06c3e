namespace DravoNia.Modeling
{
    #region Enumeration Types

    /// <summary>
    /// How many items sit on each side of a link.
    /// </summary>
    public enum Relation
    {
        OneToOne = 0,
        ManyToOne,
        OneToMany,
        ManyToMany,
        // Names the recipes give to their sub-recipe arrays: each is one parent to many parts.
        Child = OneToMany,
        HasMany = OneToMany,
        IsPartOf = OneToMany,
        Ownership = OneToMany,
        Dependent = OneToMany,
        CONSTITUENTS = OneToMany,
    }

    #endregion
}
