/*
 * Builds and frees the native region of an outline on a given training image. The outline's points
 * and closed flag go to the native constructor.
 */
namespace DRAREMEX.PixelClassifierWrapper
{
    public unsafe partial class Region
    {
        private void Allocate(FENDEVO.SVPolygon outline, int imageIndex)
        {
            // Without an outline, the native region has no points, is not closed, and still
            // records the image index.
            wrappedData = outline == null
                ? DRAREMEX.PixelClassifierToolCLI.Utility.New_Region(null, false, imageIndex)
                : DRAREMEX.PixelClassifierToolCLI.Utility.New_Region(outline.Points, outline.IsClosed, imageIndex);
            ownsNativeData = true;
            isDisposed = false;
        }

        /// <summary>
        /// Frees native memory only when owned, but always nulls the pointer and marks the wrapper
        /// disposed.
        /// </summary>
        private void InternalReleaseUnmanagedMemory()
        {
            if (wrappedData != null && ownsNativeData)
            {
                DRAREMEX.PixelClassifierToolCLI.Utility.Delete_Region(wrappedData);
                DRAREMEX.PixelClassifierToolCLI.Utility.delete(wrappedData);
            }
            wrappedData = null;
            isDisposed = true;
        }
    }
}
