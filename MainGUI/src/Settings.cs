/*
 * Holds application-wide settings as static fields and properties, which the rest of the program
 * reads and writes directly, and connects them to persistence through two nested Configurator
 * classes: GeneralConfigurator maps a fixed list of key names to individual settings, and
 * CustomConfigurator exposes the free-form CustomSettings table. Licence-dependent flags are not
 * stored; each read asks the licence control again. Methods that change persisted state (Ban,
 * Unban, AskSetCmbPrefs) call Store, which does nothing until a ConfigurationManager instance
 * exists. Two properties raise static change events with a null sender. A Settings instance only
 * serves to hand the static values out through IAppSettings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using DravoNia.Imaging;
using DravoNia.Utility;
using ValbeVio.LicenseControl;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;

namespace ValbeVio.MainGUI
{
    /// <summary>
    /// The settings ObjectManager depends on.
    /// </summary>
    public interface IAppSettings
    {
        /// <summary>
        /// In Settings, the first two members answer through a fresh licence check on every read,
        /// while DelayLoading is a plain field.
        /// </summary>
        bool IsDeveloper { get; }
        bool IsUnrestricted { get; }
        bool DelayLoading { get; }
    }

    /// <summary>
    /// Application wide settings. The user settings are stored by the configuration manager under
    /// "General" (see GeneralConfigurator, created by MainForm); the licence flags are asked of the
    /// licence control and are false whenever it refuses.
    /// </summary>
    public class Settings : IAppSettings
    {
        /// <summary>
        /// Used only by CheckLicense, to log at debug level the exceptions that the licence control
        /// throws.
        /// </summary>
        private static readonly LogMessenger Msg = new LogMessenger("Settings");

        #region Licence
        /// <summary>
        /// Wraps the whole licence call, including the Instance lookup, so any exception is logged
        /// and becomes false; callers therefore see a refused feature rather than an error. Results
        /// are not cached, so each property read below calls the licence control again.
        /// </summary>
        private static bool CheckLicense(string feature)
        {
            try
            {
                return SVLicenseControl.Instance.Check(feature);
            }
            catch (Exception x)
            {
                Msg.Debug(x);
                return false;
            }
        }

        public static bool IsSupportLicensed { get { return CheckLicense(SVLicenseControl.UnrestrictedFeature); } }
        public static bool IsUnrestricted { get { return CheckLicense(SVLicenseControl.UnrestrictedFeature); } }
        public static bool IsDeveloper { get { return CheckLicense(SVLicenseControl.DeveloperFeature); } }
        public static bool IsTrackingLicensed { get { return CheckLicense(SVLicenseControl.TrackingFeature); } }
        /// <summary>
        /// These three are plain fields, not licence checks; of them only AreSecretOptionsEnabled
        /// is persisted, under the key "EnableExtraShortcuts".
        /// </summary>
        public static bool IsXLVersion = false;
        public static bool IsDomainUser = false;
        public static bool AreSecretOptionsEnabled = false;
        #endregion

        /// <summary>
        /// Reports the bitness of the running process, not of the operating system.
        /// </summary>
        public static bool Is64Bit { get { return Environment.Is64BitProcess; } }

        #region Start-up and exit
        public static bool SplashScreenEnabled = true;
        public static bool ConfirmExit = true;
        public static bool ReloadLastRecipes = true;
        /// <summary>
        /// Nullable, and absent from GeneralConfigurator's keys, so it is never stored and starts
        /// as null on each run.
        /// </summary>
        public static bool? SuppressReloadLastRecipes = null;
        public static bool ReloadLastFOVs = true;
        public static string[] LastLoadedRecipes = new string[0];
        public static string LastSelectedRecipe;
        /// <summary>
        /// Persisted by CustomConfigurator under "Custom" rather than by the keyed switch; its keys
        /// are reported to the configuration as strings via ToString.
        /// </summary>
        public static Hashtable CustomSettings = new Hashtable();
        #endregion

        #region Loading and saving
        public static bool DelayLoading = false;
        public static bool LoadSaveObjectsAndData = true;
        public static bool LoadMultipleImagesAsList = false;
        public static bool QuellUppercaseExtensions = false;
        public static bool ForceNameAsFile = false;
        public static bool ShowCalibrationOnLoad = false;
        public static bool SaveCalibratedSettings = false;
        public static bool SaveRecipeLearningHistory = true;
        public static bool PreloadTrainingData = false;
        public static CompressionType DefaultCompression = CompressionType.None;
        public static bool SaveOldMaskFormat = false;
        /// <summary>
        /// Persisted through Convert.ToInt32, so a stored value of another numeric type is still
        /// accepted on load.
        /// </summary>
        public static int MaskCompressionLevel = 1;
        public static bool CloneImagesOnApply = false;
        public static bool AutoSaveStitchedData = false;
        public static bool MultiFrameStitching = false;
        public static bool ReplaceExistingSubset = true;
        public static bool CreateMasksAsImageBitDepth = false;
        public static bool TurboSoftMatchTeaching = false;
        public static string ImageJLocation = "";
        public static string LastLoadedImageExtension = "";
        public static MultiLoadDisplay MultiLoadDisplayMode = MultiLoadDisplay.AllImages;
        #endregion

        #region Display
        /// <summary>
        /// Zoom steps in percent, in ascending order; they are not among the persisted keys.
        /// </summary>
        public static double[] ZoomPcts = new double[] { 10, 25, 50, 75, 100, 150, 200, 400, 800 };
        public static float MinimumMouseTarget = 5;
        public static bool FasterDisplayDefaults = false;
        public static bool LeftMouseDrag = true;
        public static bool PopupLut = true;
        public static bool ColorizeComponentDisplay = true;
        public static bool IsTilingMode = false;
        public static ColorMergeMode CombinedChannelMergeMode = ColorMergeMode.Cutoff;
        public static bool AutoEqIfMissing = true;
        /// <summary>
        /// A combination of AutoEq flags; AskSetCmbPrefs rebuilds it from the four flags it offers.
        /// </summary>
        public static AutoEq AutoEqOptions = AutoEq.IncludeMax | AutoEq.PerChannel;
        public static bool HideExtremeValues = false;
        public static bool ShowChartTooltipInWhitespace = false;
        public static bool Synchronized = false;
        public static bool NormalizeModePeak = false;
        public static bool NormalizeModeTotal = false;
        public static bool NormalizeModeObject = false;
        #endregion

        #region Track display
        public static TrackingAnchorDisplayMode TrackDisplayTrackHideAnchors = TrackingAnchorDisplayMode.ShowAll;
        public static int TrackDisplayVisibleTrackLength = 0;
        public static bool TrackDisplayShowActiveOnly = false;
        /// <summary>
        /// Has no initializer, so it starts at the enum's zero value until the configurator loads a
        /// stored one; the same holds for the two contact display fields below.
        /// </summary>
        public static TrackColoringMode TrackDisplayColoringMode;
        public static bool TrackDisplayShowThinTrack = false;
        public static bool TrackDisplayFadeOut = false;
        public static ContactDisplayMode TrackDisplayShowContactMode;
        public static ContactDisplayShape TrackDisplayShowContactShape;
        public static bool TrackDisplayShowGatedOnly = false;
        #endregion

        #region Recent files
        public static int MaxRecentFiles = 10;
        /// <summary>
        /// Never null once set through RecentFiles, because the setter replaces null with an empty
        /// array.
        /// </summary>
        private static string[] recentFiles = new string[0];

        /// <summary>
        /// Raised after RecentFiles is replaced.
        /// </summary>
        public static event EventHandler RecentFilesChanged;

        public static string[] RecentFiles
        {
            get { return recentFiles; }
            set
            {
                // Null becomes an empty array so readers can enumerate without a null check. The
                // event fires on every assignment, even when the new array holds the same paths,
                // and its sender is null because the property is static.
                recentFiles = value ?? new string[0];
                EventHandler handler = RecentFilesChanged;
                if (handler != null)
                    handler(null, EventArgs.Empty);
            }
        }
        #endregion

        #region BioCT viewer
        private static bool isBioCTViewer = false;

        /// <summary>
        /// Raised when IsBioCTViewer changes value.
        /// </summary>
        public static event EventHandler IsBioCTViewerChanged;

        public static bool IsBioCTViewer
        {
            get { return isBioCTViewer; }
            set
            {
                // Returning early on an unchanged value means that setting the same value twice
                // raises IsBioCTViewerChanged only once.
                if (isBioCTViewer == value)
                    return;
                isBioCTViewer = value;
                EventHandler handler = IsBioCTViewerChanged;
                if (handler != null)
                    handler(null, EventArgs.Empty);
            }
        }
        #endregion

        #region Banned recipe paths
        /// <summary>
        /// Kept free of case-insensitive duplicates by Ban; when settings load, the configurator
        /// replaces it wholesale with a copy of the stored array.
        /// </summary>
        private static List<string> bannedPaths = new List<string>();

        /// <summary>
        /// Recipe files the user unloaded; they are not loaded automatically at start-up.
        /// </summary>
        public static string[] BannedPaths
        {
            // Returns a copy, so callers cannot change the list; changes go through Ban and Unban,
            // which persist them.
            get { return bannedPaths.ToArray(); }
        }

        public static void Ban(string path)
        {
            // The comparison ignores case, so banning "Recipes\a.rcp" after "recipes\A.RCP"
            // changes nothing and skips Store; null or empty paths are ignored too.
            if (string.IsNullOrEmpty(path) || bannedPaths.Contains(path, StringComparer.OrdinalIgnoreCase))
                return;
            bannedPaths.Add(path);
            Store();
        }

        public static void Unban(string path)
        {
            // Removes every entry that matches without regard to case, and stores only when at
            // least one was removed, so unbanning an unknown or null path neither writes the
            // configuration nor throws.
            if (bannedPaths.RemoveAll(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase)) > 0)
                Store();
        }
        #endregion

        /// <summary>
        /// Asks the user for the combined channel display preferences.
        /// </summary>
        public static void AskSetCmbPrefs()
        {
            // The order of the Add calls below fixes the indexes of GetInputs: 0 is the merge
            // mode, 1 the auto-contrast check, and 2 to 5 the four flags in the order of the flags
            // array.
            using (UserInputBox box = new UserInputBox("Combined channel preferences"))
            {
                box.AddEnumPicker("Merge mode", typeof(ColorMergeMode), CombinedChannelMergeMode);
                box.AddCheck("Auto contrast when missing", AutoEqIfMissing);
                AutoEq[] flags = new AutoEq[] { AutoEq.IncludeMax, AutoEq.IncludeMin, AutoEq.PerChannel, AutoEq.Rounded };
                foreach (AutoEq flag in flags)
                    box.AddCheck(flag.ToString(), (AutoEqOptions & flag) == flag);

                // A cancelled dialog returns before any field is assigned and before Store, so the
                // settings stay as they were.
                if (box.ShowDialog(MainForm.Instance) != DialogResult.OK)
                    return;

                string[] inputs = box.GetInputs();
                // Each input comes back as a string and is parsed back to its type; the enum name
                // is turned into a ColorMergeMode by Enum.Parse.
                CombinedChannelMergeMode = (ColorMergeMode)Enum.Parse(typeof(ColorMergeMode), inputs[0]);
                AutoEqIfMissing = bool.Parse(inputs[1]);
                // Starting from None means only the four offered flags survive. For example, with
                // IncludeMax and Rounded ticked, inputs[2] and inputs[5] are true and the result
                // is IncludeMax | Rounded, while any other bit set earlier is dropped.
                AutoEq options = AutoEq.None;
                for (int i = 0; i < flags.Length; i++)
                {
                    if (bool.Parse(inputs[2 + i]))
                        options |= flags[i];
                }
                AutoEqOptions = options;
            }
            // Runs after the box is disposed and only on OK, so the confirmed choices are
            // persisted at once.
            Store();
        }

        /// <summary>
        /// Does nothing before a ConfigurationManager exists, so Ban or Unban called that early
        /// change only the in-memory list.
        /// </summary>
        private static void Store()
        {
            if (ConfigurationManager.Instance != null)
                ConfigurationManager.Instance.UpdateStore();
        }

        #region IAppSettings
        /// <summary>
        /// Explicit implementations let a Settings instance stand for IAppSettings while the values
        /// stay static and shared.
        /// </summary>
        bool IAppSettings.IsDeveloper { get { return IsDeveloper; } }
        bool IAppSettings.IsUnrestricted { get { return IsUnrestricted; } }
        bool IAppSettings.DelayLoading { get { return DelayLoading; } }
        #endregion

        /// <summary>
        /// Stores the user settings under "General", and the free-form CustomSettings under
        /// "Custom". Created once the configuration manager exists.
        /// </summary>
        public class GeneralConfigurator : Configurator
        {
            /// <summary>
            /// Every name here needs a matching case in both the getter and the setter of the
            /// indexer; a listed key without a getter case reads as null, and one without a setter
            /// case is silently ignored on load. Most names equal the field they store, but
            /// "EnableExtraShortcuts" maps to AreSecretOptionsEnabled, and "ActivityMemLimit",
            /// "StoragePath" and "Excel2003Compat" live in GlobalInfo and MeasurementExportUtil.
            /// </summary>
            private static readonly string[] keys = new string[] {
                "SplashScreenEnabled", "ConfirmExit", "ReloadLastRecipes", "ReloadLastFOVs",
                "LastLoadedRecipes", "LastSelectedRecipe", "RecentFiles", "MaxRecentFiles", "BannedPaths",
                "ShowCalibrationOnLoad", "SaveCalibratedSettings", "DelayLoading", "ForceNameAsFile",
                "ActivityMemLimit", "StoragePath", "DefaultCompression", "SaveOldMaskFormat",
                "TurboSoftMatchTeaching", "CreateMasksAsImageBitDepth", "ImageJLocation",
                "HideExtremeValues", "ShowChartTooltipInWhitespace", "Excel2003Compat",
                "FasterDisplayDefaults", "AutoSaveStitchedData", "CloneImagesOnApply",
                "MaskCompressionLevel", "EnableExtraShortcuts", "ReplaceExistingSubset",
                "LoadSaveObjectsAndData", "LoadMultipleImagesAsList", "QuellUppercaseExtensions",
                "MultiLoadDisplayMode", "LastLoadedImageExtension", "LeftMouseDrag", "PopupLut",
                "CombinedChannelMergeMode", "AutoEqIfMissing", "AutoEqOptions",
                "TrackDisplayTrackHideAnchors", "TrackDisplayVisibleTrackLength", "TrackDisplayShowActiveOnly",
                "TrackDisplayColoringMode", "TrackDisplayShowThinTrack", "TrackDisplayFadeOut",
                "TrackDisplayShowContactMode", "TrackDisplayShowContactShape", "TrackDisplayShowGatedOnly"
            };

            /// <summary>
            /// "General" is the section name passed to the Configurator base.
            /// </summary>
            public GeneralConfigurator() : base("General") { }

            public override string[] Keys { get { return keys; } }

            public override object this[string key]
            {
                get
                {
                    switch (key)
                    {
                        case "SplashScreenEnabled": return SplashScreenEnabled;
                        case "ConfirmExit": return ConfirmExit;
                        case "ReloadLastRecipes": return ReloadLastRecipes;
                        case "ReloadLastFOVs": return ReloadLastFOVs;
                        case "LastLoadedRecipes": return LastLoadedRecipes;
                        case "LastSelectedRecipe": return LastSelectedRecipe;
                        // Goes through the property, so the value read is never null.
                        case "RecentFiles": return RecentFiles;
                        case "MaxRecentFiles": return MaxRecentFiles;
                        // Goes through the property, so the stored value is an array copy of the
                        // banned list.
                        case "BannedPaths": return BannedPaths;
                        case "ShowCalibrationOnLoad": return ShowCalibrationOnLoad;
                        case "SaveCalibratedSettings": return SaveCalibratedSettings;
                        case "DelayLoading": return DelayLoading;
                        case "ForceNameAsFile": return ForceNameAsFile;
                        case "ActivityMemLimit": return GlobalInfo.ActivityMemLimit;
                        case "StoragePath": return GlobalInfo.StoragePath;
                        case "DefaultCompression": return DefaultCompression;
                        case "SaveOldMaskFormat": return SaveOldMaskFormat;
                        case "TurboSoftMatchTeaching": return TurboSoftMatchTeaching;
                        case "CreateMasksAsImageBitDepth": return CreateMasksAsImageBitDepth;
                        case "ImageJLocation": return ImageJLocation;
                        case "HideExtremeValues": return HideExtremeValues;
                        case "ShowChartTooltipInWhitespace": return ShowChartTooltipInWhitespace;
                        case "Excel2003Compat": return MeasurementExportUtil.Excel2003Compat;
                        case "FasterDisplayDefaults": return FasterDisplayDefaults;
                        case "AutoSaveStitchedData": return AutoSaveStitchedData;
                        case "CloneImagesOnApply": return CloneImagesOnApply;
                        case "MaskCompressionLevel": return MaskCompressionLevel;
                        case "EnableExtraShortcuts": return AreSecretOptionsEnabled;
                        case "ReplaceExistingSubset": return ReplaceExistingSubset;
                        case "LoadSaveObjectsAndData": return LoadSaveObjectsAndData;
                        case "LoadMultipleImagesAsList": return LoadMultipleImagesAsList;
                        case "QuellUppercaseExtensions": return QuellUppercaseExtensions;
                        case "MultiLoadDisplayMode": return MultiLoadDisplayMode;
                        case "LastLoadedImageExtension": return LastLoadedImageExtension;
                        case "LeftMouseDrag": return LeftMouseDrag;
                        case "PopupLut": return PopupLut;
                        case "CombinedChannelMergeMode": return CombinedChannelMergeMode;
                        case "AutoEqIfMissing": return AutoEqIfMissing;
                        case "AutoEqOptions": return AutoEqOptions;
                        case "TrackDisplayTrackHideAnchors": return TrackDisplayTrackHideAnchors;
                        case "TrackDisplayVisibleTrackLength": return TrackDisplayVisibleTrackLength;
                        case "TrackDisplayShowActiveOnly": return TrackDisplayShowActiveOnly;
                        case "TrackDisplayColoringMode": return TrackDisplayColoringMode;
                        case "TrackDisplayShowThinTrack": return TrackDisplayShowThinTrack;
                        case "TrackDisplayFadeOut": return TrackDisplayFadeOut;
                        case "TrackDisplayShowContactMode": return TrackDisplayShowContactMode;
                        case "TrackDisplayShowContactShape": return TrackDisplayShowContactShape;
                        case "TrackDisplayShowGatedOnly": return TrackDisplayShowGatedOnly;
                    }
                    // Any name that no case handles yields null.
                    return null;
                }
                set
                {
                    // A null value is skipped, so a missing stored entry leaves the field at its
                    // current value, which also means no setting can be reset to null through this
                    // path.
                    if (value == null)
                        return;
                    switch (key)
                    {
                        case "SplashScreenEnabled": SplashScreenEnabled = (bool)value; break;
                        case "ConfirmExit": ConfirmExit = (bool)value; break;
                        case "ReloadLastRecipes": ReloadLastRecipes = (bool)value; break;
                        case "ReloadLastFOVs": ReloadLastFOVs = (bool)value; break;
                        // Direct casts require the stored object to have exactly this type; a
                        // mismatch throws InvalidCastException.
                        case "LastLoadedRecipes": LastLoadedRecipes = (string[])value; break;
                        case "LastSelectedRecipe": LastSelectedRecipe = (string)value; break;
                        // Assigned through the property so that RecentFilesChanged fires and a
                        // null array is normalised.
                        case "RecentFiles": RecentFiles = (string[])value; break;
                        // Convert.ToInt32 accepts any convertible value, for example a boxed long
                        // 10 becomes 10, whereas unboxing with (int) would throw for anything but
                        // a boxed int.
                        case "MaxRecentFiles": MaxRecentFiles = Convert.ToInt32(value); break;
                        // Bypasses Ban, so there is no duplicate check and no Store call while
                        // loading.
                        case "BannedPaths": bannedPaths = new List<string>((string[])value); break;
                        case "ShowCalibrationOnLoad": ShowCalibrationOnLoad = (bool)value; break;
                        case "SaveCalibratedSettings": SaveCalibratedSettings = (bool)value; break;
                        case "DelayLoading": DelayLoading = (bool)value; break;
                        case "ForceNameAsFile": ForceNameAsFile = (bool)value; break;
                        // Uses Convert.ToInt64 for the same tolerance of the stored numeric type.
                        case "ActivityMemLimit": GlobalInfo.ActivityMemLimit = Convert.ToInt64(value); break;
                        case "StoragePath": GlobalInfo.StoragePath = (string)value; break;
                        // Unboxing to an enum succeeds when the boxed value is that enum or its
                        // underlying integer type; any other type throws.
                        case "DefaultCompression": DefaultCompression = (CompressionType)value; break;
                        case "SaveOldMaskFormat": SaveOldMaskFormat = (bool)value; break;
                        case "TurboSoftMatchTeaching": TurboSoftMatchTeaching = (bool)value; break;
                        case "CreateMasksAsImageBitDepth": CreateMasksAsImageBitDepth = (bool)value; break;
                        case "ImageJLocation": ImageJLocation = (string)value; break;
                        case "HideExtremeValues": HideExtremeValues = (bool)value; break;
                        case "ShowChartTooltipInWhitespace": ShowChartTooltipInWhitespace = (bool)value; break;
                        case "Excel2003Compat": MeasurementExportUtil.Excel2003Compat = (bool)value; break;
                        case "FasterDisplayDefaults": FasterDisplayDefaults = (bool)value; break;
                        case "AutoSaveStitchedData": AutoSaveStitchedData = (bool)value; break;
                        case "CloneImagesOnApply": CloneImagesOnApply = (bool)value; break;
                        case "MaskCompressionLevel": MaskCompressionLevel = Convert.ToInt32(value); break;
                        case "EnableExtraShortcuts": AreSecretOptionsEnabled = (bool)value; break;
                        case "ReplaceExistingSubset": ReplaceExistingSubset = (bool)value; break;
                        case "LoadSaveObjectsAndData": LoadSaveObjectsAndData = (bool)value; break;
                        case "LoadMultipleImagesAsList": LoadMultipleImagesAsList = (bool)value; break;
                        case "QuellUppercaseExtensions": QuellUppercaseExtensions = (bool)value; break;
                        case "MultiLoadDisplayMode": MultiLoadDisplayMode = (MultiLoadDisplay)value; break;
                        case "LastLoadedImageExtension": LastLoadedImageExtension = (string)value; break;
                        case "LeftMouseDrag": LeftMouseDrag = (bool)value; break;
                        case "PopupLut": PopupLut = (bool)value; break;
                        case "CombinedChannelMergeMode": CombinedChannelMergeMode = (ColorMergeMode)value; break;
                        case "AutoEqIfMissing": AutoEqIfMissing = (bool)value; break;
                        case "AutoEqOptions": AutoEqOptions = (AutoEq)value; break;
                        case "TrackDisplayTrackHideAnchors": TrackDisplayTrackHideAnchors = (TrackingAnchorDisplayMode)value; break;
                        case "TrackDisplayVisibleTrackLength": TrackDisplayVisibleTrackLength = Convert.ToInt32(value); break;
                        case "TrackDisplayShowActiveOnly": TrackDisplayShowActiveOnly = (bool)value; break;
                        case "TrackDisplayColoringMode": TrackDisplayColoringMode = (TrackColoringMode)value; break;
                        case "TrackDisplayShowThinTrack": TrackDisplayShowThinTrack = (bool)value; break;
                        case "TrackDisplayFadeOut": TrackDisplayFadeOut = (bool)value; break;
                        case "TrackDisplayShowContactMode": TrackDisplayShowContactMode = (ContactDisplayMode)value; break;
                        case "TrackDisplayShowContactShape": TrackDisplayShowContactShape = (ContactDisplayShape)value; break;
                        case "TrackDisplayShowGatedOnly": TrackDisplayShowGatedOnly = (bool)value; break;
                    }
                }
            }
        }

        /// <summary>
        /// Stores Settings.CustomSettings (free-form values such as the explorer width).
        /// </summary>
        public class CustomConfigurator : Configurator
        {
            /// <summary>
            /// "Custom" is the section name passed to the Configurator base.
            /// </summary>
            public CustomConfigurator() : base("Custom") { }

            public override string[] Keys
            {
                // Keys are reported as their ToString forms, because the Hashtable accepts keys of
                // any type.
                get { return CustomSettings.Keys.Cast<object>().Select(k => k.ToString()).ToArray(); }
            }

            public override object this[string key]
            {
                // The Hashtable indexer returns null for an absent key instead of throwing.
                get { return CustomSettings[key]; }
                set { CustomSettings[key] = value; }
            }

            /// <summary>
            /// Merges rather than replaces: each incoming entry adds or overwrites a key, and keys
            /// already in CustomSettings that the incoming table lacks are kept.
            /// </summary>
            public override void ApplyConfig(Hashtable settings)
            {
                foreach (DictionaryEntry entry in settings)
                    CustomSettings[entry.Key] = entry.Value;
            }
        }
    }
}
