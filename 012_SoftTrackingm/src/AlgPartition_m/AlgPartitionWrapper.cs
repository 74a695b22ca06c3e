namespace AlgPartition_m
{
    /// <summary>
    /// Holds no state or methods; constructing it does nothing.
    /// </summary>
    public class AlgPartitionWrapper
    {
        public AlgPartitionWrapper()
        {
        }
    }
}
