using System;
using System.Drawing;
using System.IO;
using System.Reflection;

using DravoNia.Imaging;
using DravoNia.Utility;
using Image = System.Drawing.Image;

namespace ValbeVio.MainGUI
{
    /// <summary>
    /// Read-only view of the application information, handed to views that take it as a
    /// dependency.
    /// </summary>
    public interface IGlobalInfo
    {
    }

    /// <summary>
    /// Application wide information: product, application, folders and memory limits. The start-up
    /// code sets the product and application values, then Globalize derives the rest from them.
    /// </summary>
    public class GlobalInfo : IGlobalInfo
    {
        #region Product
        public static ProductConfig ProductConfiguration = ProductConfig.Advanced;
        public static ProductBranding ProductBranding = ProductBranding.Core;
        public static string ProductName;
        public static string ProductCompany;
        public static string ProductCopyright;
        public static string ProductVersionText;
        public static string ProductVersionTextLong;
        public static string ProductBuildNumberText;
        public static DateTime BuildDate;
        #endregion

        #region Application
        public static DateTime StartTime = DateTime.Now;
        public static string AppName;
        public static Version AppVersion = new Version(0, 0);
        public static string MutexString;
        public static bool DevMode;
        public static Icon AppIcon;
        public static Icon FrameIcon;
        public static Image AppImage;
        #endregion

        #region Paths
        public static string BinPath;
        public static string AppPath;
        public static string LibPath;
        public static string ConfigPath;
        public static string TmpPath;
        public static string UserPath;
        public static string AllUserPath;
        public static string StoragePath;
        public static string HelpFilePath;
        public static string UserPluginDLLPath;
        public static string ImageJFunctionDefinitionPath;
        #endregion

        #region Limits
        /// <summary>
        /// Memory use (bytes) above which memory hungry activities are refused; 0 or less turns the
        /// check off.
        /// </summary>
        public static long ActivityMemLimit;
        public static int MaxImageDimension;
        public static int MaxImageDepth;
        public static int MaxImageSpan;
        public static int MaxImageChannels;
        public static int MaxImagesPerList;
        public static int MaxRecipeSupportedImageDimension;
        public static int TotalPhysicalMemoryMB;
        #endregion

        #region Display
        public static bool SHOW_UNFINISHED = false;
        public static bool RGBTabFirst = false;
        public static ViewMode DefaultViewMode = ViewMode.Default;
        #endregion

        public static string UnexpectedErrorMessage =
            "An unexpected error occurred. Details are written to the log file.";
        public static string UnexpectedErrorMessageTerminal =
            "An unexpected error occurred and the application must close. Details are written to the log file.";

        private static readonly LogMessenger Msg = new LogMessenger("GlobalInfo");

        /// <summary>
        /// Derives names, version texts and folders from the values set at start-up. Called again
        /// after those values change; a storage path chosen earlier (or loaded from the settings)
        /// is kept.
        /// </summary>
        public static void Globalize()
        {
            if (string.IsNullOrEmpty(AppPath))
                AppPath = AppDomain.CurrentDomain.BaseDirectory;
            if (string.IsNullOrEmpty(BinPath))
                BinPath = AppPath;
            if (string.IsNullOrEmpty(AppName))
                AppName = Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);
            if (AppVersion == null)
                AppVersion = new Version(0, 0);

            Assembly entry = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            object[] attr = entry.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            ProductName = attr.Length > 0 && !string.IsNullOrEmpty(((AssemblyProductAttribute)attr[0]).Product)
                ? ((AssemblyProductAttribute)attr[0]).Product
                : AppName;
            if (string.IsNullOrEmpty(ProductCompany))
                ProductCompany = ProductName;

            ProductVersionText = string.Format("{0}.{1:00}", AppVersion.Major, AppVersion.Minor);
            ProductBuildNumberText = AppVersion.Build < 0 ? "0" : AppVersion.Build.ToString();
            ProductVersionTextLong = AppVersion.ToString();
            try
            {
                BuildDate = File.GetLastWriteTime(entry.Location);
            }
            catch (Exception)
            {
                BuildDate = StartTime;
            }

            MutexString = string.Format("{0}-{1}-{2}", ProductCompany, ProductName, ProductVersionText)
                .Replace(Path.DirectorySeparatorChar, '_').Replace(' ', '_');
            DevMode = System.Diagnostics.Debugger.IsAttached;

            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string commonData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            LibPath = Path.Combine(AppPath, "lib");
            ConfigPath = Path.Combine(Path.Combine(appData, ProductCompany), ProductName);
            AllUserPath = Path.Combine(Path.Combine(commonData, ProductCompany), ProductName);
            UserPath = Path.Combine(documents, ProductName);
            TmpPath = Path.Combine(Path.GetTempPath(), AppName + "_tmp");
            if (string.IsNullOrEmpty(StoragePath))
                StoragePath = Path.Combine(ConfigPath, "Storage");
            HelpFilePath = Path.Combine(Path.Combine(AppPath, "Help"), "index.html");
            UserPluginDLLPath = Path.Combine(UserPath, "Plugins");
            ImageJFunctionDefinitionPath = Path.Combine(UserPath, "ImageJ Functions");

            Msg.Try(() => Directory.CreateDirectory(ConfigPath));

            if (AppIcon == null)
            {
                Msg.Try(() => AppIcon = Icon.ExtractAssociatedIcon(entry.Location));
            }
            if (FrameIcon == null)
                FrameIcon = AppIcon;
            if (AppImage == null && AppIcon != null)
                AppImage = AppIcon.ToBitmap();
        }

        /// <summary>
        /// The information as an IGlobalInfo for views that take it as a dependency.
        /// </summary>
        public static IGlobalInfo GetIGlobalInfo()
        {
            return new GlobalInfo();
        }

        /// <summary>
        /// Message shown when memory is too scarce for an operation, e.g. "to load the file".
        /// </summary>
        public static string GetLowMemMessage(string purpose)
        {
            return string.Format(
                "There is not enough memory available {0}. Close some images or data and try again.",
                purpose);
        }

        /// <summary>
        /// Logs the memory estimate carried by a LowMemoryException.
        /// </summary>
        public static void PrintMemEstimate(LogMessenger log, string activity, LowMemoryException x)
        {
            PrintMemEstimate(log, activity, x.OperationCostEstimate, x.ObservedMemoryUsage);
        }

        /// <summary>
        /// Logs how much memory an activity is estimated to need beside the current use and the
        /// limit.
        /// </summary>
        public static void PrintMemEstimate(LogMessenger log, string activity, long estimate, long currentUsage)
        {
            (log ?? Msg).Debug("Memory for {0}: estimate {1} MB, in use {2} MB, limit {3} MB",
                activity, estimate / (1024 * 1024), currentUsage / (1024 * 1024),
                ActivityMemLimit / (1024 * 1024));
        }

        /// <summary>
        /// Logs the current and peak memory use of the process.
        /// </summary>
        public static void PrintMemUsage(LogMessenger log, string activity)
        {
            (log ?? Msg).Debug("{0}: memory in use {1} MB (peak {2} MB)",
                activity, Runtime.GetCurrentMemoryUsageMB(), Runtime.GetPeakMemoryUsageMB());
        }
    }
}
