/*
 * Exposes read-only input tag, output tag, operation string and filter size.
 */
namespace ValbeVio.SVRecognition.PreProcessing
{
    public interface IPreProcessingOpRecipe
    {
        string InputTag { get; }
        string OutputTag { get; }
        string OpString { get; }
        float FilterSize { get; }

    }
}
