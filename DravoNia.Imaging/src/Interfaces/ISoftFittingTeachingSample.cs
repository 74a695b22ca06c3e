namespace DravoNia.Imaging.Interfaces
{
    /// <summary>A teaching sample as listed by the presentation layer (implemented in SVRecognition).</summary>
    public interface ISoftFittingTeachingSample
    {
    }
}
