namespace ValbeVio.SVRecognition.Partition
{
    /// <summary>
    /// Marks the partition procedure recipe.
    /// </summary>
    public interface INewPartitionRecipe
    {
    }
}
