namespace DravoNia.Utility.Values
{
    /// <summary>
    /// Who may see a recipe or parameter, ordered from hidden to everything. -1 (Hide) hides the
    /// recipe itself; REPORT_HIDDEN is 0, and anything above it counts as advanced for a parameter.
    /// </summary>
    public enum ParameterVisibility
    {
        Hide = -1,
        None = 0,
        REPORT_HIDDEN = 0,
        Primary = 1,
        Default = 2,
        Advanced = 3,
        ALWAYS_VISIBLE = 3,
        FullByPriority = 4,
        All = 5,
    }
}
