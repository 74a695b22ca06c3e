/*
 * Allocate gives a pixel class a new native class of that name, owned by this wrapper.
 */
namespace DRAREMEX.PixelClassifierWrapper
{
    public unsafe partial class Class
    {
        private void Allocate(string name)
        {
            wrappedData = DRAREMEX.PixelClassifierToolCLI.Utility.New_Class(name);
            ownsNativeData = true;
            isDisposed = false;
        }
    }
}
