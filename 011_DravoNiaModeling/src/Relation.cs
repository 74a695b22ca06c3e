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
        ManyToMany
    }

    #endregion
}
