/*
 * A Prism module that keeps the Unity container and region manager it is built with.
 */
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Prism.Modularity;
using ValbeVio.Presentation.Commands;

namespace ValbeVio.Presentation.Modules
{
    public class TeachingModule : IModule
    {
        public IUnityContainer Container { get; set; }

        private readonly IRegionManager manager;

        public TeachingModule(IUnityContainer container, IRegionManager regionManager)
        {
            Container = container;
            this.manager = regionManager;
        }

        #region IModule Members

        /// <summary>
        /// Prism calls this when the module loads; it is empty, so loading adds no views or
        /// registrations.
        /// </summary>
        public void Initialize()
        {

        }

        #endregion
    }
}
