namespace ValbeVio.LicenseControl
{
    /// <summary>
    /// How a licence control obtains its licence.
    /// </summary>
    public enum LicenseMethod
    {
        Undefined,
        Hasp,
        Software,
    }
}
