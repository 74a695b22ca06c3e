namespace DravoNia.Imaging.Interfaces
{
    /// <summary>A learn-data sample as listed by the presentation layer (implemented in SVRecognition).</summary>
    public interface ISoftMatchingLearnDataSample
    {
    }
}
