namespace DravoNia.Imaging
{
    public sealed partial class Image
    {
        /// <summary>Pixel precisions (bits per pixel) an image's Precision is compared with and set to.</summary>
        public static class ImagePrecision
        {
            public const int Prec8bits = 8;
            public const int Prec16bits = 16;
        }
    }
}
