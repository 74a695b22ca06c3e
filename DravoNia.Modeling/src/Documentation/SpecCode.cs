namespace DravoNia.Modeling.Documentation
{
    /// <summary>
    /// Numbered requirement codes for SpecAttribute; S_2587 is requirement 2587.
    /// </summary>
    public static class SpecCode
    {
        public const int S_2587 = 2587;
    }
}
