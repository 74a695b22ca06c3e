namespace DravoNia.Modeling.Parameter
{
    /// <summary>
    /// Security levels that a class can carry as its <see cref="Documentation.SpecAttribute"/> ID.
    /// </summary>
    public static class SecurityLevel
    {
        public const int Level1 = 1;
    }
}
