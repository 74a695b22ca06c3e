namespace DravoNia.Utility
{
    /// <summary>
    /// A control that gathers changes between BeginUpdate and EndUpdate and refreshes once at the end.
    /// </summary>
    public interface IBatchUpdater
    {
        void BeginUpdate();

        /// <summary>
        /// Ends one BeginUpdate; true when this ended the outermost one.
        /// </summary>
        bool EndUpdate();
    }
}
