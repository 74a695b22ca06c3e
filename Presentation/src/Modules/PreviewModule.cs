/*
 * A Prism module that receives the Unity container and region manager through its constructor and
 * keeps both. Its Initialize method is empty, so loading the module registers no types and adds no
 * views.
 */
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using ValbeVio.Presentation.Views.Shared;
using ValbeVio.Presentation.Views.Shared.Scaffs;
using ValbeVio.Presentation.Views.Program.Preview;

namespace ValbeVio.Presentation.Modules
{
    public class PreviewModule : IModule
    {
        private readonly IRegionManager manager;

        public IUnityContainer Container { get; set; }

        public PreviewModule(IUnityContainer container, IRegionManager regionManager)
        {
            this.Container = container;
            this.manager = regionManager;
        }

        public void Initialize()
        {
        }
    }
}
