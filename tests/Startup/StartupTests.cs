// What MainApplication.Main does after its licence check (which the licence stand-ins refuse), on the
// program's own classes: the main window, Initialize, the modules of the output folder, the recipe view
// model factory, the main menu and the applicator; and one command-line option.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DravoNia.Utility;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.Modules;
using Xunit;
using App = ValbeVio.MainApplication.MainApplication;

namespace ValbeVio.Tests.Startup
{
    public class StartupTests
    {
        // GetLicensedModules' names (Advanced configuration with support licensed, the widest list).
        static readonly string[] ModuleNames = { "SVInterface", "RalnoTec", "SVEnhancement", "SVRecognition",
            "SVMeasurement", "SytaLor", "SVTracking", "SVEventDetection", "SVAnalysis", "CyriRex",
            "SVRecipeExecutor", "TelmeRen", "SVBioStationCT", "ZenreRo" };

        static MainForm form;
        static readonly List<string> loaded = new List<string>();
        static readonly Dictionary<string, Exception> needWpf = new Dictionary<string, Exception>();

        /// <summary>
        /// Main's steps after the licence check, once per test run. Modules whose activation needs
        /// WPF (Mono has none) are kept aside with their error; every other failure fails the test.
        /// </summary>
        static MainForm Start()
        {
            if (form != null) return form;
            string outDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..")) + Path.DirectorySeparatorChar;
            GlobalInfo.ProductConfiguration = ProductConfig.Advanced;
            GlobalInfo.ProductBranding = ProductBranding.Core;
            GlobalInfo.BinPath = outDir;
            GlobalInfo.AppPath = outDir;
            GlobalInfo.AppName = "ValbeVio";
            GlobalInfo.AppVersion = new Version(0, 0);
            GlobalInfo.Globalize();
            string config = Path.Combine(Path.GetTempPath(), "ValbeVioStartupTest");
            Directory.CreateDirectory(config);
            new ConfigurationManager(Path.Combine(config, "settings.xml")).SuppressSaving = true;
            typeof(App).GetField("Msg", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, new LogMessenger(GlobalInfo.ProductName));
            Settings.ReloadLastRecipes = false;

            form = new MainForm();
            form.Initialize();
            foreach (string name in ModuleNames)
            {
                if (!File.Exists(outDir + name + ".dll") && !File.Exists(Path.Combine(outDir + name, name + ".dll")))
                    continue;
                try
                {
                    App.LoadModule(name);
                    loaded.Add(name);
                }
                catch (ApplicationException x) when (NeedsWpf(x))
                {
                    needWpf[name] = x;
                }
            }
            form.ViewModelFactory = App.CreateRecipeViewModelFactory(ModuleManager.Instance);
            // App.CreateRecipeViewFactory builds a WPF DataTemplateSelector (RecipeViewFactory): not under Mono.
            form.InitMainMenu();
            ModuleManager.Instance.RegisterApplicator(ApplicationStateModel.RecipeApplier);
            return form;
        }

        static bool NeedsWpf(Exception x)
        {
            for (; x != null; x = x.InnerException)
            {
                string text = (x as FileNotFoundException)?.FileName ?? x.Message;
                if (text != null && (text.Contains("PresentationFramework") || text.Contains("PresentationCore")
                    || text.Contains("WindowsFormsIntegration")))
                    return true;
            }
            return false;
        }

        [Fact]
        public void MainWindowStartsWithMenusAndModulesAndCloses()
        {
            MainForm mi = Start();

            Assert.Same(mi, MainForm.Instance);
            Assert.Contains(ModuleManager.Instance.Modules.Cast<SVModule>(), m => m is CoreModule);
            foreach (string name in loaded)
                Assert.Contains(ModuleManager.Instance.Modules.Cast<SVModule>(), m => m.GetType().Name.EndsWith(name));
            Assert.NotNull(ToolBarAndMenuManager.Instance.MainMenuBar.Items["FileMenu"]);
            Assert.NotNull(mi.ViewModelFactory);

            mi.Close();
            mi.Dispose();
            Assert.True(mi.IsDisposed);
        }

        [Fact]
        public void InfoOptionLogsTheLoadedAssemblies()
        {
            Start();
            List<string> infos = new List<string>();
            EventHandler<LogMessageEventArgs> listen = (s, e) => infos.Add(e.Formatted ?? e.Message);
            Logger.Info += listen;
            try
            {
                App.ProcessCommandLine(new[] { "-info" });
            }
            finally
            {
                Logger.Info -= listen;
            }
            Assert.Contains(infos, m => m.Contains("Loaded assemblies") && m.Contains("MainApplication"));
        }
    }
}
