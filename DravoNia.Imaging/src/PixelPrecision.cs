namespace DravoNia.Imaging
{
    /// <summary>
    /// Bits per pixel of an image (the values Image.Precision holds).
    /// </summary>
    public static class PixelPrecision
    {
        public const int Precision8Bits = 8;
        public const int Precision16Bits = 16;
    }
}
