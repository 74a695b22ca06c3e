namespace DravoNia.Imaging.Readers
{
    /// <summary>Where a field or image was loaded from, and the reader that serves it.</summary>
    public interface ILoadInfo
    {
        ImageReader GetReader();
        ImageReader GetReader(int p, int c);
    }
}
