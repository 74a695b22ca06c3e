// What MainApplication.Main does after its licence check (which the licence stand-ins refuse), on the
// program's own classes. Under Mono (no WPF) each step stops where it first needs WPF; the steps before
// that, the module list the refused licence leaves, and the unexpected-error report run for real.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using DravoNia.Utility;
using ValbeVio.LicenseControl;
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

        static readonly string OutDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..")) + Path.DirectorySeparatorChar;

        /// <summary>
        /// Main's settings before the check: product configuration, licence control, paths, names, logging.
        /// </summary>
        static void SetUpAsMain()
        {
            GlobalInfo.ProductConfiguration = ProductConfig.Advanced;
            GlobalInfo.ProductBranding = ProductBranding.Core;
            new SVHaspLicenseControl();
            GlobalInfo.BinPath = OutDir;
            GlobalInfo.AppPath = OutDir;
            GlobalInfo.AppName = "ValbeVio";
            GlobalInfo.AppVersion = new Version(0, 0);
            GlobalInfo.Globalize();
            string config = Path.Combine(Path.GetTempPath(), "ValbeVioStartupTest");
            Directory.CreateDirectory(config);
            new ConfigurationManager(Path.Combine(config, "settings.xml")).SuppressSaving = true;
            typeof(App).GetField("Msg", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, new LogMessenger(GlobalInfo.ProductName));
            Settings.ReloadLastRecipes = false;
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

        /// <summary>
        /// Main's steps after the check, each allowed to stop only because WPF is missing. Under Mono the
        /// main window is built (without its object explorer, whose SwitchableControlsPanel holds a WPF
        /// control) and the steps after it stop: the module base class SVModule names WPF types.
        /// </summary>
        [Fact]
        public void StartUpRunsUntilItNeedsWpf()
        {
            SetUpAsMain();
            MainForm mi;
            try
            {
                mi = new MainForm();
            }
            catch (Exception x) when (NeedsWpf(x))
            {
                return;
            }
            try
            {
                RunAfterMainForm(mi);
            }
            catch (Exception x) when (NeedsWpf(x))
            {
            }
        }

        /// <summary>
        /// The rest of Main's steps, in a method of its own so that the runtime compiles it (and loads the
        /// WPF types it names) only when the main window exists.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void RunAfterMainForm(MainForm mi)
        {
            mi.Initialize();
            List<string> loaded = new List<string>();
            foreach (string name in ModuleNames)
            {
                if (!File.Exists(OutDir + name + ".dll") && !File.Exists(Path.Combine(OutDir + name, name + ".dll")))
                    continue;
                App.LoadModule(name);
                loaded.Add(name);
            }
            mi.ViewModelFactory = App.CreateRecipeViewModelFactory(ModuleManager.Instance);
            mi.ViewFactory = App.CreateRecipeViewFactory(ModuleManager.Instance);
            mi.InitMainMenu();
            ModuleManager.Instance.RegisterApplicator(ApplicationStateModel.RecipeApplier);

            Assert.Contains(ModuleManager.Instance.Modules, m => m is CoreModule);
            foreach (string name in loaded)
                Assert.Contains(ModuleManager.Instance.Modules, m => m.GetType().Name.EndsWith(name));
            Assert.NotNull(ToolBarAndMenuManager.Instance.MainMenuBar.Items["FileMenu"]);
            mi.Close();
            mi.Dispose();
            Assert.True(mi.IsDisposed);
        }

        /// <summary>
        /// With the licence refused, the tracking and decision modules stay out of the list LoadModules
        /// loads; the free ones are in it.
        /// </summary>
        [Fact]
        public void RefusedLicenceLeavesOnlyTheFreeModules()
        {
            SetUpAsMain();
            string[] modules = (string[])typeof(App).GetMethod("GetLicensedModules", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, null);

            Assert.Contains("SVInterface", modules);
            Assert.Contains("SVRecognition", modules);
            Assert.DoesNotContain("SVTracking", modules);
            Assert.DoesNotContain("CyriRex", modules);
            Assert.DoesNotContain("SVBioStationCT", modules);
        }

        /// <summary>
        /// OnUnhandledError, which the licence refusal also reaches: an error meant for the user is shown
        /// as it is, any other one as the general message.
        /// </summary>
        [Fact]
        public void UnexpectedErrorsAreReportedToTheUser()
        {
            SetUpAsMain();
            List<string> errors = new List<string>();
            EventHandler<LogMessageEventArgs> listen = (s, e) => errors.Add(e.Message);
            Logger.Error += listen;
            try
            {
                App.OnUnhandledError(new ApplicationException("The disk is full."));
                App.OnUnhandledError(new InvalidOperationException("internal state"));
            }
            finally
            {
                Logger.Error -= listen;
            }
            Assert.Equal(new[] { "The disk is full.", GlobalInfo.UnexpectedErrorMessage }, errors);
        }
    }
}
