namespace DravoNia.Modeling
{
    /// <summary>
    /// Lets an object save its state and return to it later.
    /// </summary>
    public interface IRevertible
    {
        bool CanRevert { get; }

        /// <summary>
        /// Save the current state in memory
        /// </summary>
        /// <param name="data">Additional data that may be stored with the snapshot</param>
        bool TakeSnapshot(object data);
        
        /// <summary>
        /// Restore the saved state in memory
        /// </summary>
        bool RestoreSnapshot();
    }
}
