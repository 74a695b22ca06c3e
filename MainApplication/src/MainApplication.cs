using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;
using MainGUI = ValbeVio.MainGUI;
using SVInterface = ValbeVio.SVInterface;

using License;
using ValbeVio.LicenseControl;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Utility;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI;
using DravoNia.Utility.Job;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Presentation.Views;
using ValbeVio.Presentation.ViewModels;
using ValbeVio.MainGUI.Controls;

namespace ValbeVio.MainApplication
{
    public class MainApplication
    {
        #region Constructor
        static MainApplication ()
        {
        }

        public MainApplication()
        {

        }
        #endregion

        #region Exit Codes
        public enum ExitCode {
            ConfigurationError = -9,
            ActivationError = -8,
            LicenseError = -2,
            GeneralError = -1,
            Normal = 0,
            /// <summary>
            /// Normal but shortcircuited because of a help request
            /// </summary>
            HelpCmd = 1,

            /// <summary>
            /// Normal but shortcircuited because of an existing process
            /// </summary>
            AlreadyRunning = 8,

            /// <summary>
            /// Normal termination in response to user command
            /// </summary>
            ExitCmd = 9
        }
        #endregion

        /// <summary>
        /// The Application wide logging facility.
        /// </summary>
        internal static LogMessenger Msg;

        /// <summary>
        /// The command line Args from the Application startup
        /// </summary>
        private static string[] Args;

        /// <summary>
        /// Instance used to permit only one instance and
        /// to implement interprocess procedure calls
        /// </summary>
        private static FirstInstanceActivator fia;

        /// <summary>
        /// The list of well-known DravoNia Cell modules we want
        /// to load into the application
        /// </summary>
        private static string[] modules;

        /// <summary>
        /// The list of flags to indicate if modules are enabled
        /// </summary>
        private static System.Collections.BitArray enabled;

        private static bool Protected
        {
            get
            {
                return !MainGUI.GlobalInfo.BinPath.StartsWith(
                    @"c:\products\ValbeVio", true, null)
                    && !MainGUI.GlobalInfo.BinPath.StartsWith(
                    @"c:\windows\system32", true, null);
            }
        }

        #region Main method
        [STAThread]
        public static void Main(string[] args)
        {
            Main(AppDomain.CurrentDomain.BaseDirectory,
                Process.GetCurrentProcess().ProcessName,
                Assembly.GetEntryAssembly().GetName().Version,
                args
            );
        }

        /// <summary>
        /// Convenience method for test to bypass GUI launch
        /// </summary>
        [STAThread]
        public static void SilentApplicationInit( string baseDirectory, string[] args=null ) 
        {
            string[] iargs = args ?? new string[]{};
            string[] nargs = new string[iargs.Length + 1];
            Array.Copy(iargs, nargs, iargs.Length);
            nargs[iargs.Length] = "-nogui";

            Main(baseDirectory, "Test Process Name", new System.Version(0,0), nargs);
        }

        // These commandline components *must* be parsed before logging is initialized
        private static bool LOG_CONFIG = false;
        private static bool UNIQUE_LOGFILE_NAME = false;

        [STAThread]
        public static void Main(string appPath, string appName, System.Version appVer, string[] args)
        {
            Application.EnableVisualStyles();

            MainGUI.GlobalInfo.ProductConfiguration = MainGUI.ProductConfig.Advanced;
            MainGUI.GlobalInfo.ProductBranding = MainGUI.ProductBranding.Core;

            MainGUI.GlobalInfo.StartTime = DateTime.Now;
            MainGUI.GlobalInfo.BinPath = AppDomain.CurrentDomain.BaseDirectory;
            MainGUI.GlobalInfo.AppPath = appPath;
            MainGUI.GlobalInfo.AppName = appName;
            MainGUI.GlobalInfo.AppVersion = appVer;

            Thread.CurrentThread.Name = "UI Thread";

            LOG_CONFIG = -1 != Array.IndexOf(args, "-logconfig");
            string arg;

            if( LOG_CONFIG ) {
                Console.WriteLine(">>>               CWD = " + Environment.CurrentDirectory);
                Console.WriteLine(">>>    CurrentProcess = " + Process.GetCurrentProcess().ProcessName);
                Console.WriteLine(">>>     BaseDirectory = " + AppDomain.CurrentDomain.BaseDirectory);
                Assembly entry = Assembly.GetEntryAssembly();
                Console.WriteLine(">>>     EntryAssembly = " + (entry == null ? "NULL" : entry.FullName));
                Console.WriteLine(">>> ExecutingAssembly = " + Assembly.GetExecutingAssembly().FullName);
                Console.WriteLine("\n>>> {0} {1} ({2})\n", appName, appVer, appPath);
            }

            MainGUI.GlobalInfo.ProductCompany = "DravoNia LLC";
            MainGUI.GlobalInfo.ProductCopyright = "Copyright ©1999 DravoNia LLC";

            // Instantiate new LicenseControl
            if (SVNetReactorLicenseControl.Active)
                new SVNetReactorLicenseControl();
            else if (MainGUI.GlobalInfo.ProductConfiguration == MainGUI.ProductConfig.Basic)
                new SVCellQuantLicenseControl();
            else if (MainGUI.GlobalInfo.ProductConfiguration == MainGUI.ProductConfig.Advanced)
                new SVHaspLicenseControl();
            else
                new SVCellQuantLicenseControl();
            
         
            object[] attr = null;

            // Get Application Info
            attr = Assembly.GetExecutingAssembly().GetCustomAttributes(
                typeof(AssemblyCompanyAttribute), false);
            if (attr.Length > 0)
            {
                MainGUI.GlobalInfo.ProductCompany = ((AssemblyCompanyAttribute)attr[0]).Company;
            }

            attr = Assembly.GetExecutingAssembly().GetCustomAttributes(
                typeof(AssemblyCopyrightAttribute), false);
            if (attr.Length > 0)
            {
                MainGUI.GlobalInfo.ProductCopyright = ((AssemblyCopyrightAttribute)attr[0]).Copyright;
            }

            GlobalInfo.Globalize();

            // Initialize memory limits, which affect memory status reporting and the image cache
            //
            MainGUI.GlobalInfo.ActivityMemLimit = 2000000000;
            MainGUI.GlobalInfo.MaxImageDimension = 27000;
            MainGUI.GlobalInfo.MaxImageDepth = 25;
            MainGUI.GlobalInfo.MaxImageSpan = 1000;
            MainGUI.GlobalInfo.MaxImageChannels = 4;
            MainGUI.GlobalInfo.MaxImagesPerList = 50;

            MainGUI.GlobalInfo.MaxRecipeSupportedImageDimension = 6000;

            if (MainGUI.Settings.Is64Bit || MainGUI.Settings.IsSupportLicensed)
            {
                MainGUI.GlobalInfo.MaxRecipeSupportedImageDimension = 27000;
            }
            GlobalInfo.Globalize();

            // Check Environment runtime version, terminate if below supported version
            string desc;
            if (Environment.Version.Major < 2 ||
                (Environment.Version.Major == 2 && Environment.Version.Revision < 1000))
            {
                desc = string.Format("This version of {0} requires MS .NET Runtime 2.0 SP 1 or later.",
                    MainGUI.GlobalInfo.ProductName);
                desc += string.Format("  Please contact {0} for upgrading instructions.", MainGUI.GlobalInfo.ProductCompany);
                Console.WriteLine(desc);
                MessageBox.Show(desc, "Incompatible Runtime", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                Exit(ExitCode.GeneralError);
            }

            // Setup logging

            string errorMessage;

            InitLogging();

            do
            {
                // *** Licensing Checks ***
                // Check for valid base license
                errorMessage = null;
                try
                {
                    if (SVLicenseControl.Instance.Check(SVLicenseControl.BaseConfigurationFeature))
                    {
                        errorMessage = null;
                        break;
                    }
                    errorMessage = "No valid license detected!";
                }

                // Indicates there was some problem with the license API
                catch (Exception e)
                {
                    errorMessage = string.Format("Exception encountered trying to verify license: {0}",
                            e.Message);
                }
                
                // Failing the license check
                string title = String.Format("{0} {1}", MainGUI.GlobalInfo.ProductName, MainGUI.GlobalInfo.AppVersion);
                Console.WriteLine(title);
                Console.WriteLine(errorMessage);

                if (LOG_CONFIG)
                {
                    Console.WriteLine("\n" + PrettyPrinter.FormatStatics(
                        typeof(MainGUI.GlobalInfo)));

                    Console.WriteLine("\n" + PrettyPrinter.FormatStatics(
                            typeof(License.Status),
                            BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy | BindingFlags.GetProperty,
                            delegate(string name) { return (name != "License"); },
                            4));
                }
                // Prompt notice that BASE license check has failed if advanced app
                if (SVLicenseControl.Instance is SVHaspLicenseControl)
                {
                    errorMessage += " Please insert a valid HASP and click Retry to continue.";
                    DialogResult result = SplashForm.Instance.ShowSplashPrompt(errorMessage, DialogResult.Retry, DialogResult.Cancel,
                        "Retry", "Exit", true);
                    if (result == DialogResult.Retry)
                    {
                        continue;
                    }
                    else if (result == DialogResult.Cancel)
                    {
                        SplashForm.Instance.HideSplash();
                    }
                }
                else
                {
                    MainForm.ShowSplash(errorMessage, -1, true, true);
                }
                Exit(ExitCode.LicenseError);
            } while (SVLicenseControl.Instance is SVHaspLicenseControl);

            // Poll for valid license every 10 seconds in case usb is removed.
            if (SVLicenseControl.Instance is SVHaspLicenseControl)
            {
                System.Windows.Forms.Timer pollTimer = new System.Windows.Forms.Timer();
                pollTimer.Interval = 10000;
                pollTimer.Tick += (o, e) =>
                {
                    while (!SVLicenseControl.Instance.Check(SVLicenseControl.BaseConfigurationFeature))
                    {
                        pollTimer.Stop();
                        string msg = "Unable to detect HASP. Please re-insert the HASP and click Retry to continue.";
                        DialogResult result = SplashForm.Instance.ShowSplashPrompt(msg, DialogResult.Retry, DialogResult.Cancel,
                            "Retry", "Exit", true);
                        if (result != DialogResult.Retry)
                        {
                            Exit(ExitCode.LicenseError);
                        }
                    }
                    pollTimer.Start();
                };
                pollTimer.Start();
            }


            fia = new FirstInstanceActivator(
                MainGUI.GlobalInfo.MutexString);

            bool silent = false;
            bool iprecovery = false; // Flag to indicate whether to load the last recipes when starting the services
            // Check command line args for GUI suppression and other keywords
            //
            for (int ix = 0; ix < args.Length; ix++)
            {
                arg = args[ix];

                if (arg == "/?" || arg.EndsWith("-help"))
                {
                    Console.WriteLine(HelpText);
                    Exit(ExitCode.HelpCmd);
                    // Never returns
                }

                if (arg == "-exit" || arg == "exitnow")
                {
                    DravoNia.Utility.ConfigurationManager.Instance.Apply(
                          new ConfigKey("General: ConfirmExit"), false);
                    MainGUI.MainForm.Instance.Close();
                    // May not return instantaneously, so we can just continue
                }

                else if ("-nogui".Equals(arg))
                {
                    DravoNia.Utility.ConfigurationManager.Instance.SuppressSaving = true;
                    MainGUI.Settings.ReloadLastRecipes = false;
                    MainGUI.Settings.SuppressReloadLastRecipes = true;

                    MainGUI.Settings.ConfirmExit = false;
                    silent = true;
                }

                // If true then any prior step does not veto the reload this time
                else if ("-iprecovery".Equals(arg))
                {
                    MainGUI.Settings.ReloadLastRecipes = true;
                    MainGUI.Settings.SuppressReloadLastRecipes = false;
                    iprecovery = true;
                    MainGUI.Settings.SplashScreenEnabled = false;
                    // Don't start a new file 
                    // since we don't want log gap but want to show the error.
                    Logger.AlwaysStartNewFile = false;
                }
            }

            if( MainGUI.Settings.SplashScreenEnabled && !silent ) {
                // We don't show splash in the basic configuration
                if (MainGUI.GlobalInfo.ProductConfiguration != MainGUI.ProductConfig.Basic)
                {
                    MainGUI.MainForm.ShowSplash(null, 2100, true, false);
                    MainGUI.Controls.SplashForm.Instance.CloseEvent += new CancelEventHandler(CancelEventHandler);
                }
            }

            bool alreadyRunning = false;
            try
            {
                if (!iprecovery) alreadyRunning = fia.Activate(args);
            }
            catch (System.Runtime.Remoting.RemotingException e)
            {
                Console.WriteLine(e);
                Exit(ExitCode.ActivationError);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Exit(ExitCode.ActivationError);
            }

            if (alreadyRunning)
            {
                // Check for help request
                for (int ix = 0; ix < args.Length; ix++)
                {
                    arg = args[ix];

                    if (arg == "/?" || arg.EndsWith("-help"))
                    {
                        Console.WriteLine(HelpText);
                        Environment.Exit((int)ExitCode.HelpCmd);
                        // Never returns
                    }
                }

                Exit(ExitCode.AlreadyRunning);
            }

            if (MainGUI.GlobalInfo.ProductConfiguration == MainGUI.ProductConfig.Basic) {
                MainGUI.MainForm.IsMdiMode = false;
            }

            Args = args;
            Environment.CurrentDirectory = MainGUI.GlobalInfo.AppPath;

            FileUtil.TryDeleteAll(MainGUI.GlobalInfo.TmpPath);

            MainGUI.MainForm mi = null;
            try
            {
                mi = new MainGUI.MainForm();
                mi.Closing += new CancelEventHandler(HandleMainFormClosing);

                if (MainGUI.GlobalInfo.ProductConfiguration == MainGUI.ProductConfig.Basic ||
                    MainGUI.GlobalInfo.ProductConfiguration == MainGUI.ProductConfig.Core ||
                    silent)
                {
                    MainGUI.MainForm.IsMdiMode = false;
                    MainGUI.Settings.ReloadLastFOVs = false;

                }

                if( silent ) {
                    // Forces error messages without suppressing error dialogs
                    SVInterface.SVInterface.PromptForStitchParams = false;
                }

                if ((MainGUI.GlobalInfo.ProductConfiguration != MainGUI.ProductConfig.Basic) )
                {
                    if( silent ) MainGUI.Settings.ReloadLastRecipes = false;
                }


                Msg.Info("Initializing...");
                mi.Initialize();

                IJobController jobController;

                if (MainGUI.GlobalInfo.ProductConfiguration == MainGUI.ProductConfig.Basic
                    || silent)
                {
                    jobController = new DravoNia.Utility.DummyJobController();
                }
                else
                {
                    jobController = new ProgressJobController();
                    MainGUI.GlobalOperations.CreateAndLinkProgressDialog(
                        (ProgressJobController)jobController, 1, 1, "Initializing");
                }
                
                using (IJob job = jobController.StartJob(4, "Initializing"))
                {
                    try
                    {
                        if (fia.Register(mi.AppForm, ProcessCommandLineCrossContext))
                        {
                            Msg.Debug("Registered " + fia.Uri);
                        }
                    }
                    catch
                    {
                        // Not fatal if this fails
                    }
                    job.Advance();


                    // Loading of recipe manager modules
                    //
                    LoadModules();
                    job.Advance();

                    // Add Recipe UI Factory
                    IRecipeViewModelFactory recipeViewModelFactory = CreateRecipeViewModelFactory(ModuleManager.Instance);
                    RecipeViewFactory recipeViewFactory = CreateRecipeViewFactory(ModuleManager.Instance);
                    mi.ViewModelFactory = recipeViewModelFactory;
                    mi.ViewFactory = recipeViewFactory;

                    mi.InitMainMenu();
                    ModuleManager.Instance.RegisterApplicator(ApplicationStateModel.RecipeApplier);

                    job.Advance();

                    if( MainGUI.GlobalInfo.ProductConfiguration != MainGUI.ProductConfig.Basic 
                    && MainGUI.Settings.ReloadLastRecipes ) {
                        if( MainGUI.Settings.SuppressReloadLastRecipes == null 
                            || !MainGUI.Settings.SuppressReloadLastRecipes.Value ) {
                            MainGUI.Modules.CoreModule.Instance.ReloadRecipes(jobController);
                        }
                    }

                    // Done after recipe loading to be sure any recipes under management
                    // are associated with the right project...
                    if (MainGUI.MainForm.IsMdiMode)
                    {
                        if (MainGUI.GlobalInfo.ProductConfiguration != MainGUI.ProductConfig.Basic) 
                        {
                            if (MainGUI.MainForm.IsMdiMode)
                                mi.RestoreFormLocation();
                        }
                        // mi is already visible in SDI mode
                        mi.Show();
                    }

                    job.Advance();
                }
                AppDomain.CurrentDomain.AppendPrivatePath(MainGUI.GlobalInfo.LibPath);
            }
            catch (Exception e)
            {
                try
                {
                    Msg.Debug(e);
                    if (LOG_CONFIG)
                    {
                        Msg.Debug("\n" + PrettyPrinter.FormatStatics(typeof(MainGUI.GlobalInfo)));
                    }
                    MessageBox.Show("Unable to complete initialization. (\"" + e.Message + "\")", "Error", 
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch
                {
                    // Well we tried... logging may not be initialized yet
                }

                if( mi != null ) mi.Close();

                Exit(ExitCode.GeneralError);
            }
            
            if (modules.Length == 0)
            {
                Msg.Error("Unable to load any modules. Exiting.");
                mi.Close();
                Exit(ExitCode.GeneralError);
            }

            System.Windows.Forms.Application.ThreadException += (o, e) =>
                OnUnhandledError(e.Exception);

            Dispatcher.CurrentDispatcher.UnhandledException +=
                (o, e) =>
                {
                    OnUnhandledError(e.Exception, e.Dispatcher.HasShutdownStarted);
                    e.Handled = true;
                };

            Application.Idle += HandleApplicationIdle;

            try
            {
                mi.AllowVisible = !silent;
                if (MainGUI.GlobalInfo.ProductConfiguration == MainGUI.ProductConfig.Basic)
                {
                    System.Windows.Forms.Application.Run();
                }
                else
                {
                    System.Windows.Forms.Application.Run(mi.AppForm);
                }
                Logger.Dispose();
            }
            catch (Exception e)
            {
                // Indicates an unrecoverable exception in the application
                OnUnhandledError(e, true);
                Exit(ExitCode.GeneralError);
            }
        }

        /// <summary>
        /// Keeps the splash screen open until the main form has been shown.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public static void CancelEventHandler(object sender, CancelEventArgs args)
        {
            // Only get here if MainForm has not been shown.
            if (MainGUI.MainForm.Instance == null || !MainGUI.MainForm.Instance.Visible)
            {
                args.Cancel = MainGUI.MainForm.Instance != null;
                if (args.Cancel)
                    MainGUI.MainForm.Instance.Shown += Instance_Shown;
            }
            else
            {
                MainGUI.MainForm.Instance.Shown -= Instance_Shown;
            }
        }

        /// <summary>
        /// Closes the splash form once the main form has been shown.
        /// This event is connected within the CancelEventHandler delegate.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void Instance_Shown(object sender, EventArgs e)
        {
            MainGUI.Controls.SplashForm.Instance.Close();
        }

        /// <summary>
        /// Create a recipe viewmodel factory from the loaded modules.
        /// </summary>
        /// <param name="manager"></param>
        /// <returns></returns>
        public static IRecipeViewModelFactory CreateRecipeViewModelFactory(ModuleManager manager) 
        {
            RecipeViewModelFactory viewModelFactory = new RecipeViewModelFactory();
            
            foreach (SVModule module in manager.Modules)
            {
                module.RegisterRecipeViewModels(viewModelFactory);
            }
            return viewModelFactory;
        }

        public static RecipeViewFactory CreateRecipeViewFactory(ModuleManager manager)
        {
            RecipeViewFactory recipeViewFactory = new RecipeViewFactory();
            foreach (SVModule module in manager.Modules)
            {
                module.RegisterRecipeViews(recipeViewFactory);
            }
            return recipeViewFactory;
        }

        /// <summary>
        /// Encapsulate logging setup
        /// </summary>
        private static void InitLogging()
        {
            try
            {
                string datestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                string logname = UNIQUE_LOGFILE_NAME ?
                    string.Format("{0}_{1}", MainGUI.GlobalInfo.AppName, datestamp) :
                    MainGUI.GlobalInfo.AppName;

                // It's ok to do this without reseting the wirings because the Msg is not used before this
                LogMessenger.Default = new LogMessenger("");

                Logger.Reinit();
                Logger.LogFilePath = Path.Combine(MainGUI.GlobalInfo.ConfigPath, logname + ".log");

                ConfigurationManager settings = new ConfigurationManager(
                    Path.Combine(MainGUI.GlobalInfo.ConfigPath, "settings.xml"));
                MainGUI.Settings.SplashScreenEnabled = settings.ShowSplash;
                
                if (! settings.LoadedExisting)
                {
                    Logger.FileLogging = true;
                }

                new Logger.LogConfigurator();
                Msg = new LogMessenger(MainGUI.GlobalInfo.ProductName);

                LogPreamble();
            }
            catch (Exception e)
            {
                try
                {
                    if( Msg == null) {
                        Console.WriteLine(e);
                        if (LOG_CONFIG)
                        {
                            Console.WriteLine("\n" + PrettyPrinter.FormatStatics(typeof(MainGUI.GlobalInfo)));
                        }
                    }
                    else {
                        Msg.Debug(e);
                        if (LOG_CONFIG)
                        {
                            Msg.Debug("\n" + PrettyPrinter.FormatStatics(typeof(MainGUI.GlobalInfo)));
                        }
                    }
                    MessageBox.Show("Unable to complete initialization. (\"" + e.Message + "\")", "Error", 
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch
                {
                    // Well we tried... logging may not be initialized yet
                }
                Exit(ExitCode.GeneralError);
            }
        }

        /// <summary>
        /// Encapsulate output of some useful info to log
        /// </summary>
        private static void LogPreamble()
        {
            try
            {
                if (Environment.UserDomainName == Environment.MachineName)
                {
                    Msg.Debug("{0} {1}", Environment.MachineName, Environment.UserName);
                }
                else
                {
                    Msg.Debug("{0} {1} {2}",
                        Environment.UserDomainName,
                        Environment.MachineName,
                        Environment.UserName);
                }
            }
            catch (Exception e)
            {
                Msg.Debug("<{0}>", e.Message);
            }

            LogExeInfo();

            if( LOG_CONFIG ) {
               Msg.Debug("\n" + PrettyPrinter.FormatStatics(typeof(MainGUI.GlobalInfo)) + "\n");
               LogLibInfo(DravoNia.Utility.Level.Debug);
            }
        }

        /// <summary>
        /// Log information about the current execution environment
        /// </summary>
        internal static void LogExeInfo()
        {
            string cpu = null;
            int ram = -1;
            double diskspace = double.NaN;
            double diskfree = double.NaN;

            try
            {
                // Log some support information used to provide feedback on installation and hardware issues
                ConnectionOptions con = new ConnectionOptions();

                ManagementScope scope = new ManagementScope(@"\\localhost\root\cimv2", con);
                string q = @"select Name,Architecture from Win32_Processor";
                ManagementObjectSearcher objectSearcher = new ManagementObjectSearcher(
                    scope, new ObjectQuery(q));

                objectSearcher.Options.ReturnImmediately = false;
                objectSearcher.Options.Rewindable = false;

                foreach (ManagementObject obj in objectSearcher.Get())
                {
                    object o = obj.GetPropertyValue("Name");
                    if (o != null)
                    {
                        cpu = CleanCPU(o.ToString());
                        o = obj.GetPropertyValue("Architecture");
                        if (o != null && ((ushort)o) == 9 && cpu != "" && !cpu.Contains("64"))
                        {
                            cpu = "x64 " + cpu;
                        }
                    }
                }

                q = @"select TotalPhysicalMemory from Win32_ComputerSystem";

                objectSearcher = new ManagementObjectSearcher(
                    scope, new ObjectQuery(q));

                objectSearcher.Options.ReturnImmediately = false;
                objectSearcher.Options.Rewindable = false;

                foreach (ManagementObject obj in objectSearcher.Get())
                {
                    object o = obj.GetPropertyValue("TotalPhysicalMemory");
                    if (o != null)
                    {
                        ram = (int)(((ulong)o) / (1024 * 1024));
                        MainGUI.GlobalInfo.TotalPhysicalMemoryMB = ram;
                        break;
                    }
                }

                q = @"select Size,FreeSpace from Win32_LogicalDisk where DriveType=3";

                objectSearcher = new ManagementObjectSearcher(
                    scope, new ObjectQuery(q));

                objectSearcher.Options.ReturnImmediately = false;
                objectSearcher.Options.Rewindable = false;

                foreach (ManagementObject obj in objectSearcher.Get())
                {
                    diskspace = ((ulong)obj["Size"]) / (1024.0 * 1024 * 1024);
                    diskfree = ((ulong)obj["FreeSpace"]) / (1024.0 * 1024 * 1024);
                    break;
                }
            }
            catch (Exception e)
            {
                Msg.Debug("<{0}>", e.Message);
            }

            try
            {
                if (!double.IsNaN(diskspace) && !double.IsNaN(diskfree))
                {
                    Msg.Debug("{0} | {1} MB RAM | {2} GB Disk ({3} GB Free)", cpu, ram,
                        (int)Math.Round(diskspace), (int)Math.Round(diskfree));
                }
                else
                {
                    Msg.Debug("{0} | {1} MB RAM", cpu, ram);
                }
            }
            catch (Exception e)
            {
                Msg.Debug("<{0}>", e.Message);
            }

            Assembly mscorlib = typeof(object).Assembly;
            
            try
            {                
                Msg.Debug("{0} {1}",
                          mscorlib.GetName().ProcessorArchitecture.ToString().ToLower(),
                          System.Environment.OSVersion);
            }
            catch (Exception e)
            {
                Msg.Debug("<{0}>", e.Message);
            }

            try
            {
                string AppCompany = ((AssemblyCompanyAttribute)mscorlib.GetCustomAttributes(
                                typeof(AssemblyCompanyAttribute), false)[0]).Company;

                Msg.Debug("{0} .NET Runtime {1}",
                          AppCompany == "Microsoft Corporation" ? "Microsoft" : AppCompany,
                          Environment.Version);
            }
            catch (Exception e)
            {
                Msg.Debug("<{0}>", e.Message);
            }

            try
            {
                string buildType =
#if DEBUG
                "Debug";
#elif TEST
                "Test";
#elif RELEASE
                "Release";
#else
                "Unknown";
#endif

                Msg.Debug("{0} {1} {2} {3}",
                          GlobalInfo.ProductName, GlobalInfo.ProductVersionTextLong,
                          buildType != "Unknown" ? buildType : "",
                          GlobalInfo.BuildDate);
            }
            catch (Exception e)
            {
                Msg.Debug("<{0}>", e.Message);
            }
        }

        private static string CleanCPU(string cpu)
        {
            return (string.Join(
                " ",
                cpu.Replace("Intel", "")
                    .Replace("AMD", "")
                    .Replace("X2 Dual Core Processor", "X2")
                    .Replace("(R)", "")
                    .Replace("(TM)", "")
                    .Replace("(tm)", "")
                    .Replace("CPU ", "")
                    .Replace(".00", "")
                    .Replace("@ ", "")
                    .Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)
            ));
        }

        internal static void LogLibInfo(DravoNia.Utility.Level loglevel)
        {
            List<string> names = AppDomain.CurrentDomain.GetAssemblies().Select(
                assem =>
                {
                    AssemblyName name = assem.GetName();
                    return string.Format("{0} {1}\n", name.Name, name.Version);
                }).ToList();

            names.Sort();

            StringBuilder buf = new StringBuilder("Loaded assemblies:\n\n");

            for (int ix = 0; ix < names.Count; ix++)
            {
                buf.Append(names[ix]);
            }


            Msg.Log(loglevel, buf);
        }

        /// <summary>
        /// Get a list of modules we are licensed to execute
        /// </summary>
        private static string[] GetLicensedModules()
        {
            string[] mods = new string[0];

            if (MainGUI.GlobalInfo.ProductConfiguration == MainGUI.ProductConfig.Basic)
            {
                string[] basicModules = {
                                     // Prerequisites for init
                                     "SVInterface", 
                                     
                                     // Core Module
                                     "RalnoTec",

                                     // Advanced Modules
                                     "SVEnhancement", "SVRecognition", "SVMeasurement",
                                     "SVTracking", "SVEventDetection", "SVAnalysis", "CyriRex",
                                     "SVRecipeExecutor", "TelmeRen" };

                mods = basicModules;
            }

            else
            {
                List<string> free = new List<string>(); 
                // Combine common licensed modules with free modules
                if (MainGUI.Settings.IsSupportLicensed)
                {
                    free.AddRange(new string[] {
                                     // Prerequisites for init
                                     "SVInterface", 
                                     
                                     // Core Module
                                     "RalnoTec",

                                     // Advanced Modules
                                     "SVEnhancement", "SVRecognition", "SVMeasurement", "SytaLor",
                                     "SVTracking", "SVEventDetection", "SVAnalysis", "CyriRex",
                                     "SVRecipeExecutor", "TelmeRen" });
                }
                else
                {
                    free.AddRange(new string[] {
                                     // Core Module
                                     "RalnoTec" });

                    // Prerequisites for init
                    free.AddRange(new string[] {
                                    "SVInterface", 

                                     // Free Advanced Modules
                                    "SVEnhancement", "SVRecognition", "SVMeasurement", 
                                    "SVAnalysis", "SVRecipeExecutor", "TelmeRen" });

                    if (SVLicenseControl.Instance.Check(SVLicenseControl.TrackingFeature))
                    {
                        free.AddRange(new string[] { "SVTracking" });
                    }

                    if (SVLicenseControl.Instance.Check(SVLicenseControl.DecisionFeature))
                    {
                        free.AddRange(new string[] { "CyriRex" });
                    }
                }
                mods = free.ToArray();
            }

            if (MainGUI.GlobalInfo.ProductConfiguration == MainGUI.ProductConfig.Advanced
                    && MainGUI.Settings.IsSupportLicensed)
            {
                mods = new List<string>(mods) { "SVBioStationCT" }.ToArray();
            }
            mods = new List<string>(mods) { "ZenreRo" }.ToArray();
            return mods;
        }

        private static int LoadModules()
        {
            AppDomain.CurrentDomain.ClearPrivatePath();

            if (modules == null || modules.Length == 0)
            {
                modules = GetLicensedModules();
                enabled = new BitArray(modules.Length, true);
            }

            List<string> loadedMods = new List<string>(modules.Length);

            if( !Directory.Exists(MainGUI.GlobalInfo.AppPath)) {
                Msg.Error("Unable to locate an application base path.");
            }
            else {
                for (int ix = 0; ix < modules.Length; ix++)
                {
                    if (enabled[ix])
                    {
                        try
                        {
                            LoadModule(modules[ix]);
                            loadedMods.Add(modules[ix]);
                        }
                        catch (ApplicationException e)
                        {
                            Msg.ErrorWithData(e.Message, e);
                        }
                        catch (Exception e)
                        {
                            Msg.ErrorWithData("Unable to load " + modules[ix], e);
                        }
                    }
                }

                
            }

            modules = loadedMods.ToArray();
            return loadedMods.Count;
        }

        [Conditional("DEBUG")]
        private static void LoadTestModule()
        {
            try
            {
                if (MainGUI.GlobalInfo.DevMode &&
                    File.Exists(@"C:\products\ValbeVio\src\MainApplication\bin\x64\Release\TestModule\TestModule.dll"))
                {
                    MainApplication.LoadModule("TestModule");
                }
            }
            catch
            {

            }
        }

        public static void LoadModule(string module)
        {
            module = Path.GetFileNameWithoutExtension(module);
            string modpath = string.Format("{0}{1}{2}{1}.dll",
                MainGUI.GlobalInfo.AppPath, module, Path.DirectorySeparatorChar);

            if (!File.Exists(modpath))
            {
                modpath = MainGUI.GlobalInfo.AppPath + module + ".dll";
            
                if (!File.Exists(modpath))
                {
                    throw new ApplicationException("Couldn't find " + module + ".dll");
                }
            }
                 
            Assembly modasm;
            try
            {
                if (modpath.Contains("SVInterface.dll")) 
                {
                    modasm = Assembly.GetAssembly(typeof(SVInterface.SVInterface));
                } 
                else 
                {   
                    modasm = Assembly.LoadFrom(modpath);
                }
            }
            catch (BadImageFormatException e)
            {
                throw new ApplicationException("Could not load assembly " + modpath, e);
            }

            AppDomain.CurrentDomain.AppendPrivatePath(module + Path.DirectorySeparatorChar);

            Type[] types;

            try
            {
                types = modasm.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                Msg.DebugWithData(module + " GetTypes() exceptions:", e.LoaderExceptions);

                throw new ApplicationException("Unable to load " + module + "'s types");
            }

            if (types == null)
            {
                throw new ApplicationException(modpath + " contains no types.");
            }

            Type owner = null;

            foreach (Type type in types)
            {
                if (type.Name.EndsWith(module))
                {
                    owner = type;
                    break;
                }
            }

            if (owner == null)
            {
                Msg.DebugWithData(modpath + " types:", types);
                throw new ApplicationException(modpath +
                    " does not contain a type matching the assembly name.");
            }
            else if (!owner.BaseType.Equals(typeof(MainGUI.Modules.SVModule)))
            {
                throw new ApplicationException(string.Format(
                    "{0} does not contain an {1} module type.",
                    modpath, MainGUI.GlobalInfo.ProductName));
            }

            try
            {
                Activator.CreateInstance(owner);
            }
            catch (TargetInvocationException e)
            {
                throw new ApplicationException("Could not activate " + module, e.InnerException);
            }
        }

        /// <summary>
        /// Encapsulate exit termination, just in case we have to do something
        /// on application shutdown
        /// </summary>
        private static void Exit(ExitCode code)
        {
            Logger.Dispose();
            Environment.Exit((int)code);
        }

        /// <summary>
        /// Must add this once for every Idle action that should only
        /// occur on top of the background processessing loop and only
        /// occur once.
        /// </summary>
        private static void HandleApplicationIdle(object sender, EventArgs e)
        {
            Application.Idle -= HandleApplicationIdle;

            foreach( SVModule module in ModuleManager.Instance.Modules ) {
                try {
                    module.AppLoaded();
                }
                catch( Exception x ) {
                    Msg.DebugWithData("Module " + module.GetType().Name 
                        + " setup failed:", x);
                }
            }

            ProcessCommandLine(Args);

            if(MainGUI.MainForm.Instance.AppForm != null) 
            {
                MainGUI.MainForm.Instance.AppForm.BringToFront();
            }

            Msg.Info("Ready.");
        }

        private static void HandleMainFormClosing(object sender, CancelEventArgs e)
        {
            if (fia != null)
            {
                fia.Dispose();
            }
        }

        /// <summary>
        /// Designed to log the cause of any unexpected exceptions, plus
        /// shows a user-friendly error dialog.
        /// </summary>
        public static void OnUnhandledError(Exception x, bool terminating = false)
        {
            terminating |= Environment.HasShutdownStarted;

            string info;

            if( x is OutOfMemoryException ) {
                info = "There is not enough memory available to continue.";
            }
            else if (MainGUI.MainForm.IsWithinUserContext(x)) {
                info = x.Message;

                if (terminating) {
                    info += "\n\nThe application must close.";
                }
            }
            else if (terminating) {
                info = MainGUI.GlobalInfo.UnexpectedErrorMessageTerminal;
            }
            else {
                info = MainGUI.GlobalInfo.UnexpectedErrorMessage;
            }

            Console.WriteLine("Last Win32 status: " + Runtime.LastInteropError + "\n");
            Console.WriteLine(x);
            Console.WriteLine("\n" + info);

            if (terminating == false && Msg != null)
            {
                Msg.Error(info);
            }
            else
            {
                if (Msg != null)
                {
                    Msg.Debug("Last Win32 status: " + Runtime.LastInteropError + "\n");
                    Msg.Debug(x);
                    Msg.Debug("\n" + info);
                }

                MessageBox.Show(info, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }


        /// <summary>
        /// Text to display for a /? cmd line request
        /// </summary>
        public static string HelpText
        {
            get
            {
                return @"
" + MainGUI.GlobalInfo.AppName +
@" [-exit | -exitnow]

" + MainGUI.GlobalInfo.AppName + @" [FILELIST] [-info] [-dev] [-activate] [--select:ITEM]
" +
"".PadLeft(MainGUI.GlobalInfo.AppName.Length) +
@" [--release:ITEM] [--remove:ITEM] [--run[merge]:ITEMLIST]


    FILELIST  A whitespace separated list of file paths to load.

    GLOB      A wildcard path spec that does simple * and ? matching.

    ITEM      A path to load or the name of an already loaded item.

    ITEMLIST  A | separated list of ITEM's.  You must use quotes around
              the entire list if it contains more than one item or if
              any item contains whitespace.


    -exit           Requests " +
    MainGUI.GlobalInfo.AppName + @" to exit.

    -exitnow        Forces " +
    MainGUI.GlobalInfo.AppName + @" to exit.

    -exitafter" + "\t\t" + @" Exits " + MainGUI.GlobalInfo.AppName + @" after applying the command line options.

    -info           Prints information about program internals.

    -dev            Forces DLL loading from development paths.

    -activate       Activates the " +
    MainGUI.GlobalInfo.AppName + @" window.

    -save:""folder""Saves recipe execution to the output folder.

    -addrecipename  Appends the recipe name to the executed FOVs.

    --select:ITEM   Selects an item.

    --release:GLOB  Releases matching file handles associated with loaded images.

    --remove:ITEM   Removes an item from " + MainGUI.GlobalInfo.AppName + @".

    --run[-remove]:ITEMLIST|--runlist[-remove]:ITEMLIST

                    Applies a recipe to an optional list of items.
                    The recipe must be the first item in the list.

                    If --runlist then the second item (following recipe) must be the
                    path of a file containing a list of images to be processed.
                    If -remove is specified then images will be removed after processing.
                    Use the runmerge variant to combine all processed
                    FOV items into a single time series FOV.
    --ageLog:ITEM   Requests " + MainGUI.GlobalInfo.AppName + @" to age the logfile to the file
                    specified by ITEM, or a file with default name if ITEM is """".

";
            }
        }

        #region Process Command Line
        /// <summary>
        /// Called when another invocation of the application reuses the UI message pump
        /// </summary>
        /// <param name="args">
        /// Standard command line arguments, except passed for other process
        /// </param>
        public static void ProcessCommandLineCrossContext(string[] args)
        {
            if (MainGUI.MainForm.Instance == null)
            {
                return;
            }
            Form f = MainGUI.MainForm.Instance.AppForm;
            
            if (f.InvokeRequired)
            {
                f.Invoke(new OtherInstanceCallback(ProcessCommandLineCrossContext), new object[] { args });
            }
            else
            {
                ProcessCommandLine(args);
            }
        }

        /// <summary>
        /// Parses the command line for headless execution.
        ///
        /// --license: loads each listed recipe, binds it to the license ID given as the last
        /// item and saves it beside the original with a "_licensed" suffix.
        /// <code>
        ///     ValbeVio.exe --license:"RecipePath|LicenseID"
        /// </code>
        /// 
        /// </summary>
        /// <param name="args"></param>
        /// <returns>The list of loaded Images or FOVs resulting from the process work scheduled</returns>
        public static IModel[] ProcessCommandLine( string[] args )
        {
            if( ArrayUtil.IsNullOrEmpty( args ) ) {
                // Reset cursor to default
                Cursor.Current = Cursors.Default;

                return null;
            }

            List<string> procdcl = new List<string>();
            List<string> itemlist = new List<string>();

            for( int ix = 0; ix < args.Length; ix++ ) {
                string arg = args[ix];

                if( (arg.EndsWith("help") || arg == "/?")) {
                    Console.WriteLine( HelpText );
                    return null;
                }

                if( arg == "-exitnow" ) {
                    Application.Exit();
                    return null;
                }

                if (arg.StartsWith("-save:"))
                {
                    string path = arg.Substring("-save:".Length);
                    DravoNia.Utility.ConfigurationManager.Instance.Apply(
                                        new ConfigKey("SVInterface: AutoSaveResultCfgKey"), true);
                    DravoNia.Utility.ConfigurationManager.Instance.Apply(
                                        new ConfigKey("SVInterface: AutoSavePathCfgKey"), path);
                    DravoNia.Utility.ConfigurationManager.Instance.Apply(
                                        new ConfigKey("SVInterface: AutoSaveFOVCfgKey"), true);
                }

                if (arg == "-excel")
                {
                    DravoNia.Utility.ConfigurationManager.Instance.Apply(
                                        new ConfigKey("SVInterface: AutoSavePrintToExcelCfgKey"), true);
                }

                if( arg == "-exit" ) {
                    if (MainGUI.GlobalInfo.ProductConfiguration == MainGUI.ProductConfig.Basic)
                    {
                        MainGUI.MainForm.Instance.AppForm.Close();
                    }
                    else
                    {
                        DialogResult result = MessageBox.Show(
                            string.Format("Exit {0}?",
                            MainGUI.GlobalInfo.ProductName), "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                        if (result == DialogResult.Yes)
                            Application.Exit();
                    }
                    return null;
                }
                else if( arg.StartsWith("-") ) {
                    procdcl.Add(arg);
                }
                else {
                    itemlist.Add(arg);
                }
            }
            
            if( MainGUI.MainForm.Instance == null ) {
                // May have to wait...
                return null;
            }

            IModel[] images = null;

            bool exitAfter = false;  // Only set to true if user requested, even on exception

            // Options parsing
            //
            for (int i = 0; i < procdcl.Count; i++)
            {
                if (procdcl[i] == "-exitafter")
                    exitAfter = true;
            }

            List<Field> fovs = new List<Field>(
                ArrayUtil.GetElementsOfType<Field>(images));

            IRecipe recipe = null;
            bool activate = false;

            for (int ix = 0; ix < procdcl.Count; ix++) {
                string arg = procdcl[ix];

                if (arg == "-info") {
                    PrintInfo();
                }
                else if( arg.StartsWith( "--run" ) && !arg.StartsWith( "--runmerge:" ) ) {
                    try {
                        string[] parts = arg.Split(':');
                        bool removeAfter = parts[0].Contains("-remove");
                        bool isRunList = parts[0].Contains("--runlist");
                        string[] paths = arg.Substring(parts[0].Length + 1).Split('|');

                        // Load the recipe, falling back to the selected one
                        recipe = ObjectManager.Instance.FindOrLoad(paths[0]) as IRecipe;
                        if (recipe == null) {
                            recipe = MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.SelectedObject as IRecipe;
                        }
                        if (recipe == null) {
                            Msg.Error("Failed to load recipe from first argument: {0}", paths[0]);
                            throw new Exception();
                        }

                        // The second item names a file listing the images to process
                        if (isRunList && paths.Length > 1) {
                            List<string> listed = new List<string>();
                            listed.Add(paths[0]);
                            listed.AddRange(FileUtil.ReadLines(paths[1]));
                            paths = listed.ToArray();
                        }

                        if (recipe != null && paths.Length > 1) {
                            for (int i = 1; i < paths.Length; i++) {
                                IModel item = ObjectManager.Instance.FindOrLoad(paths[i]);
                                if (item != null) {
                                    if (MainGUI.Settings.MultiLoadDisplayMode != MultiLoadDisplay.ShowFirstOnly) {
                                        MainGUI.ViewManager.Instance.Display(item, ErrorPolicy.Log);
                                    }

                                    Field[] fields = null;
                                    if (item is FieldList) {
                                        fields = ((FieldList)item).Fields.ToArray();
                                    }
                                    else if (item is Field) {
                                        fields = new Field[] { (Field)item };
                                    }

                                    if (!ArrayUtil.IsNullOrEmpty(fields)) {
                                        MainGUI.GlobalOperations.ApplyRecipeByOwner(recipe, fields);
                                    }
                                    Msg.Info("Applied recipe {0} to field {1}", recipe.Name, item.Name);

                                    if (removeAfter) {
                                        ObjectManager.Instance.Remove(item);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e) {
                        Msg.ErrorWithData("Unable to apply recipe from command line (" + e.Message + ")", e);
                    }

                    // Update last view
                    try {
                        if (recipe != null && fovs.Count > 0) {
                            List<MainGUI.Views.IView> views = new List<MainGUI.Views.IView>();

                            foreach (Field fov in fovs) {
                                MainGUI.Views.IView view = MainGUI.ViewManager.Instance.GetTopView(fov);
                                if (view != null) {
                                    views.Add(view);
                                }
                            }

                            foreach (MainGUI.Views.IView view in views) {
                                view.UpdateView();
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                else if( arg.StartsWith( "--runmerge:" ) ) {
                    try {
                        string[] paths = arg.Substring("--runmerge:".Length).Split('|');

                        // Load the recipe
                        recipe = ObjectManager.Instance.FindOrLoad(paths[0]) as IRecipe;

                        // We ignored the setting because we want at most one fov for a series of images.
                        MultiLoadDisplay displayMode = MainGUI.Settings.MultiLoadDisplayMode;
                        MainGUI.Settings.MultiLoadDisplayMode = MultiLoadDisplay.ShowFirstOnly;

                        Field resultFov = ObjectManager.Instance.FindOrLoad(paths[1]) as Field;
                        fovs.Clear();

                        for (int i = 2; i < paths.Length; i++) {
                            Field f = ObjectManager.Instance.Load(paths[i]) as Field;
                            if(f != null) {
                                fovs.Add(f);
                            }
                        }

                        if (recipe != null && resultFov != null && fovs.Count > 0) {
                            foreach (Field f in fovs) {
                                // Apply the recipe
                                SVModule.ApplyByOwner(recipe, new Field[] { f },
                                                      false, new DummyJobController(), null);

                                // Merge its result in
                                MainGUI.Views.Imaging.RecognitionFrame.MergeFov(resultFov, f, resultFov.BaseSpan, new DummyJobController(), false);
                                // Remove it
                                ObjectManager.Instance.Remove(f);

                                MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.SelectedObject = resultFov;
                                MainForm.Instance.SVCellObjectExplorer.EnsureLastSelectedVisible();
                            }

                            // fovs must contain only the result FOV
                            fovs.Clear();
                            fovs.Add(resultFov);
                        }
                        else {
                            MessageBox.Show(string.Format("recipe is {0} and fovs is {1} and f is {2}",
                                (recipe == null ? "nothing" : recipe.Name
                                ), fovs.Count > 0 ? fovs[0].Name : "nothing", resultFov));
                        }

                        // Done processing, so restore the user-defined display setting
                        MainGUI.Settings.MultiLoadDisplayMode = displayMode;
                    }
                    catch (Exception e) {
                        Msg.ErrorWithData("Unable to apply recipe from command line (" + e.Message + ")", e);
                    }

                    // Update last view
                    try {
                        if (recipe != null && fovs.Count > 0) {
                            List<MainGUI.Views.IView> views = new List<MainGUI.Views.IView>();

                            foreach (Field fov in fovs) {
                                MainGUI.Views.IView view = MainGUI.ViewManager.Instance.GetTopView(fov);
                                if (view != null) {
                                    views.Add(view);
                                }
                            }

                            foreach (MainGUI.Views.IView view in views) {
                                view.UpdateView();

                                if (view is MainGUI.Views.Imaging.RecognitionFrame) {
                                    MainGUI.Views.Imaging.RecognitionFrame runFrame = (MainGUI.Views.Imaging.RecognitionFrame)view;
                                    runFrame.T = (int)runFrame.ActiveFov.Extent.Span - 1;
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                else if( arg.StartsWith( "--select:" ) ) {
                    IModel item = ObjectManager.Instance.Find( arg.Substring("--select:".Length) );
                    if(item is Field) {
                        MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.SelectedObject = item;
                        MainForm.Instance.SVCellObjectExplorer.EnsureLastSelectedVisible();
                    } else if( item is IRecipe ) {
                        MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.SelectedObject = item;
                        MainForm.Instance.SVCellObjectExplorer.EnsureLastSelectedVisible();
                    }
                }
                else if( arg.StartsWith( "--release:" ) ) {
                    FrameManager.Default.Release( 
                        arg.Substring( "--release:".Length ) );
                }
                else if( arg.StartsWith( "--remove:" ) ) {
                    IModel imageOrFov = ObjectManager.Instance.Find(
                        arg.Substring("--remove:".Length));
            
                    if (imageOrFov != null) {
                        ObjectManager.Instance.Remove( imageOrFov);
                    }
                }
                else if( arg == "-activate" ) {
                    activate = true;
                }
                else if (arg.StartsWith("--ageLog:"))
                {
                    string fn = arg.Substring("--ageLog:".Length);
                    Logger.AgeLogFile(fn);
                }
                else if (arg.StartsWith("--license:"))
                {
                    try
                    {
                        string[] args2 = arg.Substring("--license:".Length).Split('|');
                        string license = null;
                        if (args2.Length > 1)
                        {
                            license = args2[args2.Length - 1];
                        }
                        
                        // Load the recipe
                        for (int i = 0; i < args2.Length - 1; i++)
                        {
                            string recipePath = args2[i];
                            recipe = ObjectManager.Instance.FindOrLoad(recipePath) as IRecipe;
                            if (recipe != null)
                            {
                                recipe.LicenseID = license;
                                var savePath = string.Format("{0}_licensed.{1}", 
                                    Path.Combine(Path.GetDirectoryName(recipePath), Path.GetFileNameWithoutExtension(recipePath)),
                                    Path.GetExtension(recipePath));
                                MainGUI.Modules.CoreModule.Instance.Save(new IModel[] { recipe }, savePath);
                                Msg.Note("Saved recipe to {0}", savePath);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Msg.ErrorWithData("Unable to apply recipe from command line (" + e.Message + ")", e);
                    }
                }
                else {
                    // Give installed modules a chance to handle the request.
                    foreach (MainGUI.Modules.SVModule module in
                                MainGUI.Modules.ModuleManager.Instance.Modules) {
                        if (module.HandleCommandLineArg(procdcl[ix])) {
                            break;
                        }
                    }
                }
            }
            

            // Don't erase the last selected to denote command line activity.
            //
            if (activate)
            {
                if (MainGUI.MainForm.IsMdiMode)
                {
                    Activate(MainGUI.MainForm.Instance);
                }
                else
                {
                    IModel imageOrFov = null;

                    if (fovs.Count > 0)
                    {
                        imageOrFov = fovs[0];
                    }
                    else if (images != null && images.Length > 0)
                    {
                        imageOrFov = images[0];
                    }

                    MainGUI.Views.IView view = MainGUI.ViewManager.Instance.GetTopView(
                        imageOrFov);

                    if (view != null)
                    {
                        Activate(view.ContainerForm);
                    }
                    else
                    {
                        Activate(MainGUI.MainForm.Instance.AppForm);
                    }
                }
            }

            // Reset cursor to default
            Cursor.Current = Cursors.Default;

            if (exitAfter)
            {
                DravoNia.Utility.ConfigurationManager.Instance.Apply(
                      new ConfigKey("General: ConfirmExit"), false);
                MainGUI.MainForm.Instance.Close();
            }

            return images;
        }

        private static void Activate(Form f)
        {
            if (f == null)
            {
                return;
            }

            f.Activate();
            f.Visible = true;

            if (f.WindowState == FormWindowState.Minimized)
            {
                f.WindowState = FormWindowState.Normal;
            }
        }

        private static void PrintInfo()
        {
            Console.WriteLine();
            Msg.Info(PrettyPrinter.FormatStatics(typeof(MainGUI.GlobalInfo),
                BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy));
            LogLibInfo(DravoNia.Utility.Level.Info);
        }
        #endregion
    }
#endregion
}
