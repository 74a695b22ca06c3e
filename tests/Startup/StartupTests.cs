// What MainApplication.Main does after its licence check (which the licence stand-ins refuse), on the
// program's own classes: the module list the refused licence leaves, and the unexpected-error report.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using DravoNia.Utility;
using ValbeVio.LicenseControl;
using ValbeVio.MainGUI;
using Xunit;
using App = ValbeVio.MainApplication.MainApplication;

namespace ValbeVio.Tests.Startup
{
    public class StartupTests
    {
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
