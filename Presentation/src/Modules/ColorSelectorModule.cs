/*
 * A Prism module that keeps the Unity container and region manager it is given at construction.
 * Its Initialize step registers nothing.
 */
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;

namespace ValbeVio.Presentation.Modules
{
    public class ColorSelectorModule : IModule
    {
        private readonly IRegionManager manager;
        public IUnityContainer Container { get; set; }

        public ColorSelectorModule(IUnityContainer container, IRegionManager regionManager)
        {
            this.Container = container;
            this.manager = regionManager;
        }

        public void Initialize() { }
    }
}
