/*
 * Starts the preview with Prism and Unity: it builds a catalog holding PreviewModule, then
 * resolves MainWindow from the container as the shell.
 */
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.UnityExtensions;
using ValbeVio.Presentation.Modules;
using System.Windows.Forms.Integration;
using System.Windows;


namespace ValbeVio.Presentation.Presenters
{
    public class PreviewBootstrapper : UnityBootstrapper
    {
        public MainWindow MainWin { get; private set; }

        protected override DependencyObject CreateShell()
        {
            MainWin = Container.TryResolve<MainWindow>();
            // Lets the WPF window receive keyboard input while a Windows Forms message loop is
            // running.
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

            // The cast holds because Prism calls CreateModuleCatalog before this method, and it
            // creates a plain ModuleCatalog when none is set.
            ModuleCatalog catalog = (ModuleCatalog)ModuleCatalog;
            catalog.AddModule(typeof(PreviewModule));
        }

        protected override IModuleCatalog CreateModuleCatalog()
        {
            if (ModuleCatalog == null)
                ModuleCatalog = new ModuleCatalog();

            return ModuleCatalog;
        }
    }
}
