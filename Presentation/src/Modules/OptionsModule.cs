/*
 * A Prism module that receives the Unity container and the region manager by constructor injection
 * and keeps them in a public property and a private field.
 */
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;

namespace ValbeVio.Presentation.Modules
{
    public class OptionsModule : IModule
    {
        private readonly IRegionManager manager;

        public IUnityContainer Container { get; set; }
        
        public OptionsModule(IUnityContainer container, IRegionManager regionManager)
        {
            this.Container = container;
            this.manager = regionManager;
        }

        public void Initialize()
        {
        }
    }
}
