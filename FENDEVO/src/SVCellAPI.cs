// Constants of the native image API: pixel bit depths, as image precisions hold them.
public static class SVCellAPI
{
    public static class BitDepth
    {
        public const int Uint8 = 8;
    }
}
