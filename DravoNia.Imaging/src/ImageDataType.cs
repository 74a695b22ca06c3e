namespace DravoNia.Imaging
{
    /// <summary>
    /// Pixel data types by their bits per pixel, as passed to the Image constructors.
    /// </summary>
    public static class ImageDataType
    {
        public const int gray16 = 16;
    }
}
