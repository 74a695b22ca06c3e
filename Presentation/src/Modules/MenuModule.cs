using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Prism.Regions;

namespace ValbeVio.Presentation.Modules
{
    /// <summary>
    /// Notice this module needs a region manager passed to it. This should be referring to MainRegion
    /// </summary>
    public class MenuModule : IModule
    {

        private readonly IRegionManager manager;

        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Unity supplies both arguments when Prism creates the module.
        /// </summary>
        public MenuModule(IUnityContainer container, IRegionManager regionManager)
        {

            // Assign reference to container on the instance
            this.Container = container;

            // Assign reference to  regionManager on the instance
            this.manager = regionManager;

        }
        /// <summary>Launch method for MenuModule</summary>
        /// <remarks>Not Used</remarks>
        public void Initialize()
        {


        }
    }
}
