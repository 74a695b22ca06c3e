// Stands in for Prism 4's Microsoft.Practices.Prism.Regions: the region manager the modules receive.
// The program's modules only keep it; no region is named in its views.
namespace Microsoft.Practices.Prism.Regions
{
    public interface IRegionManager { }

    public class RegionManager : IRegionManager { }
}
