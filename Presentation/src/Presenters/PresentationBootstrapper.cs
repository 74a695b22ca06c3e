/*
 * A Prism bootstrapper backed by a Unity container. It resolves MainWindow from the container and
 * uses it as the shell, then registers MenuModule in a code-built module catalog. Prism's Run
 * calls CreateModuleCatalog before ConfigureModuleCatalog, and that order is why the cast in the
 * configure step succeeds.
 */
using System.Windows.Forms.Integration;
using Microsoft.Practices.Prism.UnityExtensions;
using ValbeVio.Presentation.Modules;
using System.Windows;
using Microsoft.Practices.Prism.Modularity;

namespace ValbeVio.Presentation.Presenters
{
    public class PresentationBootstrapper : UnityBootstrapper
    {
        public MainWindow MainWin { get; private set; }

        protected override DependencyObject CreateShell()
        {
            MainWin = Container.TryResolve<MainWindow>();
            // Lets a WPF window opened from a Windows Forms message loop receive keyboard input
            // correctly while it is modeless.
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
            // The cast depends on CreateModuleCatalog having produced a concrete ModuleCatalog.
            // Another IModuleCatalog implementation would make it throw.
            ModuleCatalog catalog = (ModuleCatalog)ModuleCatalog;
            catalog.AddModule(typeof(MenuModule));
        }

        protected override IModuleCatalog CreateModuleCatalog()
        {
            // Creates a catalog only when none exists, so a catalog assigned before Run is reused.
            if (ModuleCatalog == null)
                ModuleCatalog = new ModuleCatalog();
            return ModuleCatalog;
        }
    }
}
