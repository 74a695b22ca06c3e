/*
 * A Prism Unity bootstrapper that resolves MainWindow from the container as the shell and
 * registers OptionsModule in a module catalog that it creates itself.
 */
using Microsoft.Practices.Prism.UnityExtensions;
using Microsoft.Practices.Prism.Modularity;
using ValbeVio.Presentation.Modules;
using System.Windows;
using System.Windows.Forms.Integration;

namespace ValbeVio.Presentation.Presenters
{
    public class OptionsBootstrapper : UnityBootstrapper
    {
        #region Properties

        public MainWindow MainWin { get; private set; }

        #endregion

        #region Methods

        protected override DependencyObject CreateShell()
        {
            MainWin = this.Container.TryResolve<MainWindow>();
            // Lets the WPF window receive keyboard input while a Windows Forms message loop hosts
            // it.
            ElementHost.EnableModelessKeyboardInterop(MainWin);

            return MainWin;
        }

        protected override void InitializeShell()
        {
            base.InitializeShell();
        }

        protected override void ConfigureModuleCatalog()
        {
            base.ConfigureModuleCatalog();
            // The cast depends on CreateModuleCatalog below returning a concrete ModuleCatalog.
            ModuleCatalog moduleCatalog = this.ModuleCatalog as ModuleCatalog;
            moduleCatalog.AddModule(typeof(OptionsModule));
        }

        protected override IModuleCatalog CreateModuleCatalog()
        {
            // An existing catalog is reused, so calling this again does not throw away modules
            // that were already added.
            if (this.ModuleCatalog == null)
            {
                this.ModuleCatalog = new ModuleCatalog();
            }

            return this.ModuleCatalog;
        }

        #endregion

    }
}
