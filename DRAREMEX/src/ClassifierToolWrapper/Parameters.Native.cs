/*
 * Makes each new Parameters wrap a freshly created native parameter block.
 */
namespace DRAREMEX.ClassifierToolWrapper
{
    unsafe public partial class Parameters
    {
        public Parameters()
        {
            wrappedData = ClassifierToolCLI.Utility.New_Parameters();
        }
    }
}
