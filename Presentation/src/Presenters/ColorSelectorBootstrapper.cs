/*
 * A Unity bootstrapper that uses MainWindow, resolved from the container, as the shell. It lists
 * ColorSelectorModule in a catalog built in code. Prism runs CreateModuleCatalog before
 * ConfigureModuleCatalog, so the ModuleCatalog cast in the latter relies on the instance created
 * here.
 */
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Logging;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.UnityExtensions;

namespace ValbeVio.Presentation.Presenters
{
    using System.Windows;
    using System.Windows.Forms.Integration;
    using Modules;
    using Support;

    public class ColorSelectorBootstrapper : UnityBootstrapper
    {
        #region Properties

        public MainWindow MainWin { get; private set; }

        #endregion

        #region Protected Methods

        protected override DependencyObject CreateShell()
        {
            this.MainWin = this.Container.TryResolve<MainWindow>();
            // Lets the WPF window receive keyboard input when it runs alongside a Windows Forms
            // message loop.
            ElementHost.EnableModelessKeyboardInterop(MainWin);
            return this.MainWin;
        }

        protected override void InitializeShell()
        {
            base.InitializeShell();
        }

        protected override void ConfigureModuleCatalog()
        {
            base.ConfigureModuleCatalog();
            var catalog = (ModuleCatalog)this.ModuleCatalog;
            catalog.AddModule(typeof(ColorSelectorModule));
        }

        protected override IModuleCatalog CreateModuleCatalog()
        {
            // Reuses an existing catalog, so calling this again does not discard modules already
            // added.
            if (this.ModuleCatalog == null)
                this.ModuleCatalog = new ModuleCatalog();
            return this.ModuleCatalog;
        }

        #endregion
    }
}
