namespace DravoNia.Imaging.Interfaces
{
    /// <summary>An image plane stack as seen by code that must not depend on Image itself.</summary>
    public interface IImage
    {
    }
}
