/*
 * Declares an AlgPartitionWrapper whose public parameterless constructor does nothing.
 */
namespace AlgPartition_m
{
    public partial class AlgPartitionWrapper
    {
        public AlgPartitionWrapper()
        {
        }
    }
}
