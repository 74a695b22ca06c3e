/*
 * Prism Unity bootstrapper that resolves MainWindow from the container as the shell and builds a
 * module catalog holding TeachingModule. Prism calls CreateModuleCatalog before
 * ConfigureModuleCatalog, which is why the cast to ModuleCatalog holds.
 */
using Microsoft.Practices.Unity;
using Microsoft.Practices.Prism.UnityExtensions;
using Microsoft.Practices.Prism.Modularity;
using ValbeVio.Presentation.Modules;
using System.Windows;
using System.Windows.Forms.Integration;

namespace ValbeVio.Presentation.Presenters
{
    public class TeachingBootstrapper : UnityBootstrapper
    {
        public MainWindow MainWin { get; private set; }

        protected override DependencyObject CreateShell()
        {
            MainWin = UnityContainerHelper.TryResolve<MainWindow>(Container);

            // Lets the WPF window receive keyboard input correctly when it is shown from a Windows
            // Forms message loop.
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
            var catalog = (ModuleCatalog)ModuleCatalog;

            catalog.AddModule(typeof(TeachingModule));
        }

        protected override IModuleCatalog CreateModuleCatalog()
        {
            // A catalog that is already assigned is kept.
            if (ModuleCatalog == null)
            ModuleCatalog = new ModuleCatalog();
            return ModuleCatalog;
        }
    }
}
