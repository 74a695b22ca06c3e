namespace DravoNia.Imaging
{
    /// <summary>A holder of per-track annotations (the overall fate of a track), read by label.</summary>
    public interface IObjectAnnotationManager
    {
        bool HasTrackAnnotations { get; }

        string GetTrackAnnotation(int trackLabel);
    }
}
