namespace DravoNia.Modeling
{
    /// <summary>
    /// A delegate to provide duplicate policy for individual model objects with ID conflict.
    /// </summary>
    public delegate DuplicatePolicy ModelDuplicatePolicyQuery(IModel first, IModel second);
}
