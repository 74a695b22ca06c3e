namespace DravoNia.Modeling.Documentation
{
    /// <summary>
    /// Numbers of product areas that SpecAttribute links code to (018's track plot lines name one).
    /// </summary>
    public static class SpecID
    {
        public const int VideoMotilityTracking = 2001;
    }
}
