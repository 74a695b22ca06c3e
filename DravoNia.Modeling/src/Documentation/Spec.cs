namespace DravoNia.Modeling.Documentation
{
    /// <summary>
    /// Numbers of requirement areas that SpecAttribute links code to.
    /// </summary>
    public static class Spec
    {
        public const int LabelManager = 1000;
    }
}
