// Stands in for Prism 4's Microsoft.Practices.Prism.UnityExtensions: the bootstrapper that runs the start-up
// sequence on a Unity container, and the TryResolve helper. Written from the callers.
using System;
using System.Windows;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Logging;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;

namespace Microsoft.Practices.Prism.UnityExtensions
{
    public abstract class UnityBootstrapper : Bootstrapper
    {
        private bool useDefaultConfiguration = true;

        public IUnityContainer Container { get; protected set; }

        /// <summary>Logger, module catalog, container, shell, then the catalogued modules.</summary>
        public override void Run(bool runWithDefaultConfiguration)
        {
            // Prism 4 also configures the service locator, region adapters, region behaviours and
            // exception types before creating the shell, and sets the region manager on it; this
            // stub skips all of these.
            useDefaultConfiguration = runWithDefaultConfiguration;
            Logger = CreateLogger();
            if (Logger == null) throw new InvalidOperationException("The ILoggerFacade is required and cannot be null.");
            ModuleCatalog = CreateModuleCatalog();
            if (ModuleCatalog == null) throw new InvalidOperationException("The IModuleCatalog is required and cannot be null in order to initialize the modules.");
            ConfigureModuleCatalog();
            Container = CreateContainer();
            if (Container == null) throw new InvalidOperationException("The IUnityContainer is required and cannot be null.");
            ConfigureContainer();
            Shell = CreateShell();
            if (Shell != null) InitializeShell();
            if (Container.IsRegistered(typeof(IModuleManager), null)) InitializeModules();
        }

        protected virtual IUnityContainer CreateContainer() { return new UnityContainer(); }

        protected virtual void ConfigureContainer()
        {
            Container.RegisterInstance<ILoggerFacade>(Logger);
            Container.RegisterInstance(ModuleCatalog);
            if (!useDefaultConfiguration) return;
            // Prism registers its default services with RegisterTypeIfMissing, keeping earlier
            // mappings; this stub overwrites them.
            Container.RegisterInstance<IModuleManager>(new ModuleManager(ModuleCatalog, t => Container.Resolve(t)));
            Container.RegisterType<IRegionManager, RegionManager>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
        }

        protected override void InitializeModules()
        {
            Container.Resolve<IModuleManager>().Run();
        }
    }

    public static class UnityContainerHelper
    {
        /// <summary>Resolves T, or gives null when it cannot be built.</summary>
        public static T TryResolve<T>(this IUnityContainer container) where T : class
        {
            return (T)TryResolve(container, typeof(T));
        }

        public static object TryResolve(this IUnityContainer container, Type typeToResolve)
        {
            try
            {
                return container.Resolve(typeToResolve, null);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
