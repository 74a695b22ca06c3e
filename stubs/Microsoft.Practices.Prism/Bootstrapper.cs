// Stands in for Prism 4's Microsoft.Practices.Prism.Bootstrapper: the start-up sequence (logger, module
// catalog, container, shell, modules) that the container-specific bootstrapper fills in.
using System.Windows;
using Microsoft.Practices.Prism.Logging;
using Microsoft.Practices.Prism.Modularity;

namespace Microsoft.Practices.Prism
{
    public abstract class Bootstrapper
    {
        protected ILoggerFacade Logger { get; set; }

        protected IModuleCatalog ModuleCatalog { get; set; }

        protected DependencyObject Shell { get; set; }

        protected virtual ILoggerFacade CreateLogger() { return new TextLogger(); }

        protected virtual IModuleCatalog CreateModuleCatalog() { return new ModuleCatalog(); }

        protected virtual void ConfigureModuleCatalog() { }

        protected abstract DependencyObject CreateShell();

        protected virtual void InitializeShell() { }

        protected virtual void InitializeModules() { }

        public void Run() { Run(true); }

        public abstract void Run(bool runWithDefaultConfiguration);
    }
}
