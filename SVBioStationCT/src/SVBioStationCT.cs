/*
 * Watches monthly trigger CSV files for new acquisition entries, loads each entry's image and
 * recipe, applies the recipe as a background task, and writes result images, measurement
 * spreadsheets and signal files. A WinForms timer drives a state machine held in bioCTState, and
 * each tick moves one step: read a line, load the frame, start the recipe, merge into the
 * accumulated FOV, finish and return to Idle. The fields fov, image, recipe, currentTriggerEntry,
 * currentFovKey and the CSV cursor (lastCSVEntry, lastCSVPos) are shared between ticks and the
 * task callbacks. In incremental mode the accumulated FOV is kept between rounds as temp.tif and
 * reloaded for the next entry with the same key. The resume point and mode flag are persisted in
 * configuration so Initialize can continue an interrupted session. Separately, the SVModule
 * batch-apply events create a dated experiment/plate/position folder tree for batch output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using Newtonsoft.Json;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Configuration;
using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.ViewModels.BioCT;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.SVInterface;
using ValbeVio.SVTracking.Recipes;
using DravoNia.Imaging;
using DravoNia.Imaging.Codecs;
using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Utility;
using DravoNia.Utility.Job;

namespace SVBioStationCT
{
	// 020 also declares a top-level namespace SVInterface; the class is meant.
	using SVInterface = ValbeVio.SVInterface.SVInterface;

	public class SVBioStationCT : SVModule
	{
		#region Properties

		/// <summary>
		/// Publishes this object through the static instance field and registers the settings
		/// panel. When either module is enabled, it then removes the recipe list and status files
		/// that an earlier run left in the user folder.
		/// </summary>
		public SVBioStationCT() : base()
        {
            instance = this;

            // Register configuration panel.
            ConfigurationEditor.AddPanel(new BioCTSettingsPanel());

            // Wait until after AddPanel so it will appear even if we don't remove the files.
            if (!BioCTModuleEnabled && !IncrementalModuleEnabled)
                return;

            // Delete old recipe list and status files from prior app instance.
            if (File.Exists(RecipeListPath))
                File.Delete(RecipeListPath);
            if (File.Exists(StatusFilePath))
                File.Delete(StatusFilePath);
        }

		/// <summary>
		/// Instance property that returns the static field, so it gives the most recently
		/// constructed module object.
		/// </summary>
		public SVBioStationCT Instance
		{
			get
			{
				return instance;
			}
		}

		public override string TreeViewIconsName
		{
			get
			{
				return "Brown";
			}
		}

		/// <summary>
		/// Builds ApplicationData\&lt;company&gt;\&lt;product&gt; and creates the folder on every
		/// read if it is missing. The static path fields below call this during type
		/// initialization, so the folder exists before any of those paths is used.
		/// </summary>
		protected static string BioCTUserPath
		{
			get
			{
				string systemPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				string companyPath = Path.Combine(systemPath, BioCTProductCompany);
				string productPath = Path.Combine(companyPath, BioCTProductName);
				if (Directory.Exists(productPath) == false)
					Directory.CreateDirectory(productPath);
				return productPath;
			}
		}

		/// <summary>
		/// Returns the cached path only while that file still exists. Otherwise it rebuilds
		/// Trigger_yyMM.csv for the current month (two-digit year, then two-digit month) inside
		/// TriggerFolderPath and caches it. Setting null therefore makes the next read fall back to
		/// the current month's file.
		/// </summary>
		protected string TriggerFilePath
		{
			get
			{
				// if path has been set and still exists
				if (triggerFilePath != null && File.Exists(triggerFilePath))
					return triggerFilePath;

				string todayFilename = string.Format("Trigger_{0}.csv", DateTime.Today.ToString("yyMM"));
				triggerFilePath = Path.Combine(TriggerFolderPath, todayFilename);
				return triggerFilePath;
			}
			set
			{
				triggerFilePath = value;
			}
		}

		/// <summary>
		/// Reads a bool from configuration and treats a missing value as false. AutoSaveFOV and
		/// AutoSaveMeasures below follow the same pattern.
		/// </summary>
		protected bool SaveMasksAndMeasurements
		{
			get
			{
				object tag = ConfigurationManager.Instance.Lookup(SaveMasksAndMeasurementsCfgKey);
				bool saveMasks = false;
				if (tag != null)
					saveMasks = (bool)tag;
				return saveMasks;
			}
		}

		protected bool AutoSaveFOV
		{
			get
			{
				object tag = ConfigurationManager.Instance.Lookup(AutoSaveFOVCfgKey);
				bool autoSaveFOV = false;
				if (tag != null)
					autoSaveFOV = (bool)tag;
				return autoSaveFOV;
			}
		}

		protected bool AutoSaveMeasures
		{
			get
			{
				object tag = ConfigurationManager.Instance.Lookup(AutoSaveMeasuresCfgKey);
				bool autoSaveMeasures = false;
				if (tag != null)
					autoSaveMeasures = (bool)tag;
				return autoSaveMeasures;
			}
		}

		/// <summary>
		/// The type test means a missing or wrongly typed setting falls back to Print rather than
		/// throwing.
		/// </summary>
		protected PrintToExcelExportFormat ExportExcelFormat
        {
            get
            {
                object tag = ConfigurationManager.Instance.Lookup(SaveMeasureFormatCfgKey);
                PrintToExcelExportFormat format = PrintToExcelExportFormat.Print;
                if (tag is PrintToExcelExportFormat)
                    format = (PrintToExcelExportFormat)tag;
                return format;
            }
        }

		/// <summary>
		/// Root folder for saved result FOVs, spreadsheets and batch output. When nothing is
		/// configured it falls back to the per-user product folder.
		/// </summary>
		protected string AutoSaveFOVPath
		{
			get
			{
				object tag = (object)ConfigurationManager.Instance.Lookup(AutoSavePathCfgKey);
				string autoSavePath = ResultPath;
				if (tag != null)
					autoSavePath = (string)tag;
				return autoSavePath;
			}
		}

		/// <summary>
		/// Root under which temp.tif files are kept between rounds. In full distributed mode this
		/// is the same tree as the results; otherwise it is the application's storage path.
		/// </summary>
		protected string TempFOVPath
		{
			get
			{
				if (isFullDistributedMode)
					return AutoSaveFOVPath;
				return GlobalInfo.StoragePath;
			}
		}

		/// <summary>
		/// Folder that receives the per-frame signal text files written by CreateResults, with the
		/// same fallback as AutoSaveFOVPath.
		/// </summary>
		protected string SignalFolderPath
		{
			get
			{
				object tag = (object)ConfigurationManager.Instance.Lookup(SignalPathCfgKey);
				string signalPath = ResultPath;
				if (tag != null)
					signalPath = (string)tag;
				return signalPath;
			}
		}

		/// <summary>
		/// Folder scanned for Trigger_yyMM.csv files by TriggerFilePath and getNextTriggerFile.
		/// </summary>
		protected string TriggerFolderPath
		{
			get
			{
				object tag = (object)ConfigurationManager.Instance.Lookup(TriggerPathCfgKey);
				string triggerPath = ResultPath;
				if (tag != null)
					triggerPath = (string)tag;
				return triggerPath;
			}
		}

		#endregion

        #region Public members

        public static string BioCTProductCompany = "Bellerio";
        public static string BioCTProductName = "BioStationCT";
		/// <summary>
		/// Static initializers run in textual order, so these paths rely on the company and product
		/// names above being set first. If those two fields were moved below, BioCTUserPath would
		/// pass null to Path.Combine, which throws.
		/// </summary>
		public static string RecipeListPath = Path.Combine(BioCTUserPath, "RecipeList.ini");
		public static string StatusFilePath = Path.Combine(BioCTUserPath, "CLQStatus.txt");

        protected static string TempFilePath = Path.Combine(BioCTUserPath, "TempRecovery");
        /// <summary>
        /// Default root for the autosave, signal and trigger folders when their configuration keys
        /// are unset. It is also the BioCT-mode result location.
        /// </summary>
        protected static string ResultPath = BioCTUserPath;
        protected static SVBioStationCT instance = null;

        /// <summary>
        /// Indicates whether the current instrument supports saving timelapse data.
        /// </summary>
        public static bool TimelapseSupported = true;

        #region Config keys

        /// <summary>
        /// Configuration keys whose values are read and written through ConfigurationManager.Lookup
        /// and Apply.
        /// </summary>
        public static ConfigKey DisplayBioCTMenuCfgKey = new ConfigKey("SVBioStationCT: DisplayBioCTMenu");
        public static ConfigKey DisplayIncrementalMenuCfgKey = new ConfigKey("SVBioStationCT: DisplayIncrementalMenu");
        public static ConfigKey FullScanFineModeCfgKey = new ConfigKey("SVBioStationCT: FullScanFineMode");
        public static ConfigKey SaveMasksAndMeasurementsCfgKey = new ConfigKey("SVBioStationCT: SaveMasksAndMeasurements");
        public static ConfigKey AutoSavePathCfgKey = new ConfigKey("SVBioStationCT: AutoSavePathCfgKey");
        public static ConfigKey SignalPathCfgKey = new ConfigKey("SVBioStationCT: SignalPathCfgKey");
        public static ConfigKey TriggerPathCfgKey = new ConfigKey("SVBioStationCT: TriggerPathCfgKey");
        public static ConfigKey AutoSaveFOVCfgKey = new ConfigKey("SVBioStationCT: AutoSaveFOVCfgKey");
        public static ConfigKey AutoSaveMeasuresCfgKey = new ConfigKey("SVBioStationCT: AutoSaveMeasuresCfgKey");
        public static ConfigKey SaveMeasureFormatCfgKey = new ConfigKey("SVBioStationCT: SaveMeasureFormatCfgKey");
        /// <summary>
        /// The recovery keys. WasInBioCTMode is the flag read at startup. LastTriggerPoint holds a
        /// two-element string[] {trigger file path, last processed line}. LastSavedFOVs is read as
        /// a string[] of FOV paths, and LastLoadedRecipes stores the file paths of loaded recipes.
        /// </summary>
        protected static ConfigKey WasInBioCTModeCfgKey = new ConfigKey("SVBioStationCT: WasInBioCTMode");
        protected static ConfigKey LastTriggerPointCfgKey = new ConfigKey("SVBioStationCT: LastTriggerPoint");
        protected static ConfigKey LastSavedFOVsCfgKey = new ConfigKey("SVBioStationCT: LastSavedFOVs");
        protected static ConfigKey LastLoadedRecipesCfgKey = new ConfigKey("SVBioStationCT: LastLoadedRecipes");

        #endregion

        /// <summary>
        /// Selects in PrintData between a frameless measurement spreadsheet (Print) and a tracking
        /// export (PrintTracks).
        /// </summary>
        public enum PrintToExcelExportFormat
        {
            Print = 0,
            PrintTracks = 1,
        }

        #endregion

        #region Protected members

        /// <summary>
        /// File name stems. temp.tif holds the accumulated FOV between rounds. Results are named
        /// result-&lt;span&gt;.tif and result-&lt;type&gt;-&lt;span&gt;.&lt;ext&gt;.
        /// </summary>
        protected const string FovName = "result";
		protected const string TempName = "temp";

		/// <summary>
		/// Tag names on a Field. FOVKey holds the per-entry key dictionary, and TempDeleteUriKey
		/// holds the temp file to delete once the final round is processed. The Trigger*Key
		/// constants are the dictionary keys, and GetResultSaveDirectory uses them in this order as
		/// folder levels.
		/// </summary>
		protected const string FOVKey = "FovKey";
		protected const string TempDeleteUriKey = "TempDeleteUri~";
		protected const string TriggerSerialIDKey = "SerialID";
		protected const string TriggerExperimentIDKey = "ExperimentID";
		protected const string TriggerPlateIDKey = "PlateID";
		protected const string TriggerSampleIDKey = "SampleID";
		protected const string TriggerFovTypeKey = "FovType";
		protected const string TriggerRecipeNameKey = "RecipeName";

        /// <summary>
        /// This value is both the polling timer interval and the sleep between frame-load retries
        /// in LoadNewFrame.
        /// </summary>
        protected const int RetryLoadWaitTimeMS = 1000;
        /// <summary>
        /// LoadNewFrame makes at most this many load attempts in total, sleeping between them on
        /// the calling thread.
        /// </summary>
        protected const int RetryLoadMaxTries = 60;
        protected const int NumFramesBetweenRestart = 50;

        /// <summary>
        /// Substrings matched against a tile image's grandparent folder name by getTilePosition to
        /// find the first and last tiles of a fullscan.
        /// </summary>
        protected static string firstTileLocation = "x028500y028500";
        protected static string lastTileLocation = "x028500y-28500";

		/// <summary>
		/// Tiles of the fullscan in progress, in arrival order. The previous scan's list is kept
		/// until the last tile of the current scan has been handled, and is then freed.
		/// </summary>
		protected FieldList fullscanList;
		protected FieldList previousFullscanList = null;
		protected string triggerFilePath = null;
		protected System.Windows.Forms.Timer triggerFilePollingTimer;
		/// <summary>
		/// CSV cursor. lastCSVEntry is the text of the most recently consumed trigger line, and
		/// lastCSVPos is its index among the valid lines. getNextEntry tries that index first.
		/// </summary>
		protected string lastCSVEntry;
		protected int lastCSVPos;
		/// <summary>
		/// Key built by ParseTriggerEntry from the current line. It is stamped on loaded fields and
		/// decides which folder, and which temp.tif, an entry belongs to.
		/// </summary>
		protected Dictionary<string, string> currentFovKey = new Dictionary<string, string>();
		/// <summary>
		/// Pairs of (folder holding temp.tif, folder to export to) whose spreadsheet export failed.
		/// SaveResultDataIncremental retries them on later frames, and Tuple's value equality keeps
		/// duplicate pairs out of the set.
		/// </summary>
		protected HashSet<Tuple<string, string>> dataToWrite = new HashSet<Tuple<string, string>>();

		/// <summary>
		/// fov is the accumulated field that results are taken from, and image is the frame just
		/// loaded. For a first frame or a fullscan tile they are the same object, and
		/// HandleApplyRecipeDone relies on that to skip merging.
		/// </summary>
		protected Field fov;
		protected Field image;
		protected IRecipe recipe = null;
		/// <summary>
		/// Halves of the main recipe, built per frame in incremental mode: the steps before the
		/// first tracking recipe, and the steps from it onward.
		/// </summary>
		protected IRecipe preMergeRecipe;
		protected IRecipe postMergeRecipe;
		/// <summary>
		/// True when the current entry started a new FOV. The tick handler uses it to decide
		/// whether the displayed round number needs +1.
		/// </summary>
		protected bool firstFrame;
        protected int roundID;
        /// <summary>
        /// Tracking sub-recipe whose MinimumTrajLength is temporarily forced to 1.
        /// currentMinTrajLength keeps the user's value, which CreateResults restores and reports.
        /// </summary>
        protected TrackingChannelSubRecipe currentTrackingRecipe;

		/// <summary>
		/// Captured again in StartAnalysisMode and restored in StopAnalysisMode.
		/// </summary>
		protected bool origEnforceUniqueNames = ObjectManager.Instance.EnforceUniqueNames;
        protected StitchAlignment savedStitchingMode = CoreModule.StitchingMode;
        protected int currentMinTrajLength = -1;
        /// <summary>
        /// UTC time of the last successful frame load. SaveResultMasks skips masks whose
        /// FrameSet.Modified is not later than this.
        /// </summary>
        protected DateTime lastLoadedTime = DateTime.MinValue;

        protected bool isFullDistributedMode;
        protected string savedTopFolderPath;
        /// <summary>
        /// Maps a "&lt;date&gt;-&lt;experiment&gt;-&lt;plate&gt;" key to its middle output folder
        /// for one batch-apply run. BeforeApplyRecipeList resets it, and AfterApplyRecipeList
        /// writes finished.txt into each of its values.
        /// </summary>
        protected Dictionary<string, string> middleFolderPathsLookup;
        private BatchApplyViewModel batchViewModel;

        internal static LogMessenger Msg = new LogMessenger("SVBioStationCT");

		/// <summary>
		/// Holds the processing mode and raises ModeChanged only when the mode actually changes.
		/// Because this is a struct, handlers receive a boxed copy as sender, not the field itself.
		/// </summary>
		protected struct BioCTModuleState
		{
			public event EventHandler ModeChanged;

			public ProcessingMode CurrentMode
			{
				get
				{
					return currentMode;
				}
				set
				{
					if (currentMode != value)
					{
						currentMode = value;
						if (ModeChanged != null)
							ModeChanged(this, EventArgs.Empty);
					}
				}
			}

            ProcessingMode currentMode;
            /// <summary>
            /// The tick handler checks this first; while it is set, no state advances and no entry
            /// is read.
            /// </summary>
            public bool pauseRequested;
        }
		protected BioCTModuleState bioCTState = new BioCTModuleState();

		/// <summary>
		///  Used only for batch mode.
		/// </summary>
		protected struct BatchTriggerEntry
        {
			/// <summary>
			/// Fields read by CreateResultFile and SaveResultMasks when naming BioCT-mode output.
			/// </summary>
			public string fovID;
			public string fovName;
			public string observationMode;
			public string csvPath;
			public string recipeName;
		}
		protected BatchTriggerEntry currentBatchEntry = new BatchTriggerEntry();
		/// <summary>
		/// Column positions of a batch trigger line.
		/// </summary>
		protected enum BatchTriggerEntryElement
        {
			FovID = 0,
			FovName = 1,
			ObservationMode = 2,
			CSVPath = 3,
			RecipeName = 4,
			NumElements = 5,
		}

        /// <summary>
        /// One parsed trigger line. experimentID is not taken from a column but read from the JSON
        /// file named by jsonPath.
        /// </summary>
        protected struct TriggerEntry
        {
			public string jsonPath;
			public string serialID;
			public string experimentID;
			public string plateID;
			public string sampleID;
			public string fovType;
			public DateTimeOffset timeStamp;
			public string recipeName;
			public bool isFinished;
		}
		protected TriggerEntry currentTriggerEntry = new TriggerEntry();
        /// <summary>
        /// Column indices after splitting a line on tab, comma and quote. NumElements is the
        /// minimum field count a line must have, and extra fields are ignored.
        /// </summary>
        protected enum TriggerEntryElement
        {
            SerialID = 0,
            JsonPath = 1,
            PlateID = 2,
            SampleID = 3,
			FovType = 4,
			TimeStamp = 5,
            RecipeName = 6,
            IsFinished = 7,
            NumElements = 8,
        }

		/// <summary>
		/// Position of a tile within a fullscan. Only First and Last are distinguished by folder
		/// name, and everything else is Middle.
		/// </summary>
		protected enum FullscanTilePosition
		{
			First = 0,
			Middle = 1,
			Last = 2,
		};

		/// <summary>
		/// States of the polling loop. The usual path is Idle, GotNewEntry, LoadingNewFrame,
		/// LoadedNewFrame, then either ProcessingNewFrame or ProcessingPreMerge, ProcessedPreMerge
		/// and ProcessingPostMerge, then ProcessedNewFrame and back to Idle. Error is left only
		/// when StopAnalysisMode resets the mode to Uninitialized.
		/// </summary>
		protected enum ProcessingMode
		{
			Uninitialized = 0,
			Error = 1,
			Idle = 2,
			Recovering = 3,
			GotNewEntry = 4,
			LoadingNewFrame = 5,
            LoadedNewFrame = 6,
			ProcessingNewFrame = 7,
            ProcessedNewFrame = 8,
            AppendedNewFrame = 9,
			FullscanStarted = 10,
			ProcessingPreMerge = 11,
			ProcessedPreMerge = 12,
			ProcessingPostMerge = 13,
		}

        /// <summary>
        /// Cached after the first read, so a configuration change only takes effect for a newly
        /// constructed module.
        /// </summary>
        protected bool? bioCTModuleEnabled = null;
        protected bool BioCTModuleEnabled
        {
	        get
	        {
				if (bioCTModuleEnabled.HasValue)
					return bioCTModuleEnabled.Value;

				object tag = ConfigurationManager.Instance.Lookup(DisplayBioCTMenuCfgKey);
				bool showMenus = false;
				if (tag != null)
					showMenus = (bool)tag;

				bioCTModuleEnabled = showMenus;
				return bioCTModuleEnabled.Value;
	        }
        }

        protected bool? incrementalModuleEnabled = null;
        protected bool IncrementalModuleEnabled
        {
	        get
	        {
				if (incrementalModuleEnabled.HasValue)
					return incrementalModuleEnabled.Value;

				object tag = ConfigurationManager.Instance.Lookup(DisplayBioCTMenuCfgKey);
				bool showMenus = false;
				if (tag != null)
					showMenus = (bool)tag;

				incrementalModuleEnabled = showMenus;
				return incrementalModuleEnabled.Value;
	        }
        }

        /// <summary>
        /// Cached after the first read like the flags above. It selects fullscan tile handling
        /// instead of timelapse accumulation.
        /// </summary>
        protected bool? fullScanFineMode = null;
        protected bool FullScanFineMode
        {
	        get
	        {
				if (fullScanFineMode.HasValue)
					return fullScanFineMode.Value;

				object tag = ConfigurationManager.Instance.Lookup(FullScanFineModeCfgKey);
				bool fsfine = false;
				if (tag != null)
					fsfine = (bool)tag;

				fullScanFineMode = fsfine;
				return fullScanFineMode.Value;
	        }
        }

		/// <summary>
		/// Timestamp used for batch output folder names. MinValue means no batch run has started,
		/// and the per-field and end handlers then do nothing.
		/// </summary>
		protected DateTime startDateTime = DateTime.MinValue;
		protected int numFramesProcessed = 0;

		/// <summary>
		/// Persisted flag that Initialize checks at startup to decide whether to recover the
		/// previous session.
		/// </summary>
		public bool WasInBioCTMode
		{
			get
			{
				object tag = ConfigurationManager.Instance.Lookup(WasInBioCTModeCfgKey);
				bool wasBioCT = false;
				if (tag != null)
					wasBioCT = (bool)tag;
				return wasBioCT;
			}
			set
			{
				ConfigurationManager.Instance.Apply(WasInBioCTModeCfgKey, value);
			}
		}

		private bool isBioCTModeOn = false;
		/// <summary>
		/// Unlike IsIncrementalModeOn, this setter has no equality guard, so every assignment runs
		/// StartAnalysisMode or StopAnalysisMode again and pushes the value to the menu view model.
		/// </summary>
		public bool IsBioCTModeOn
		{
			get
			{
				return isBioCTModeOn;
			}
			set
			{
				isBioCTModeOn = value;
				MainForm.Instance.MainMenuVM.IsBioCTOn = value;

				if (isBioCTModeOn)
					StartAnalysisMode();
				else
					StopAnalysisMode();

				// In case the process closed in the middle, save the recovery-related settings so we can restart after.
				WasInBioCTMode = IsBioCTModeOn;
			}
		}

		private bool isIncrementalModeOn = false;
		/// <summary>
		/// Start or Stop runs only on a real change, but the persisted flag is written on every
		/// assignment. Both mode setters write the same flag, so the last one assigned wins.
		/// </summary>
		public bool IsIncrementalModeOn
		{
			get
			{
				return isIncrementalModeOn;
			}
			set
			{
				if (value != isIncrementalModeOn)
				{
					isIncrementalModeOn = value;
					MainForm.Instance.MainMenuVM.IsIncrementalModeOn = value;

					if (IsIncrementalModeOn)
						StartAnalysisMode();
					else
						StopAnalysisMode();
				}

				// In case the process closed in the middle, save the recovery-related settings so we can restart after.
				WasInBioCTMode = IsIncrementalModeOn;
			}
		}

		/// <summary>
		/// Prepares the application for unattended processing and starts polling. It forces fixed
		/// stitching when the current mode is Default, turns on unique names, sets tiling from the
		/// fullscan setting, republishes the recipe list and resets the per-frame state.
		/// </summary>
		private void StartAnalysisMode()
		{
			savedStitchingMode = CoreModule.StitchingMode;

			// Force stitching mode from the beginning -- we absolutely need it and don't even give the user an option to change it anymore.
			if (savedStitchingMode == StitchAlignment.Default)
				CoreModule.StitchingMode = StitchAlignment.Fixed;
			SVInterface.OverrideStitchingPrompt = true;

			// This is only needed in case there's a mixup with the Analysis trigger file.
			// We want to enforce unique names so that FOVs from the same sample do
			// not accidentally get merged together by the ObjectManager.
			origEnforceUniqueNames = ObjectManager.Instance.EnforceUniqueNames;
			ObjectManager.Instance.EnforceUniqueNames = true;

			Settings.IsTilingMode = FullScanFineMode;

			writeRecipeList();
			roundID = 0;

			// If we're not done recovering, don't re-enter the idle state.
			if (bioCTState.CurrentMode == ProcessingMode.Uninitialized)
				bioCTState.CurrentMode = ProcessingMode.Idle;

			// Only clear the last csv point if we're *not* recovering.
			if (bioCTState.CurrentMode != ProcessingMode.Recovering)
				lastCSVEntry = null;

			// Dropping these references does not remove the objects from ObjectManager; they only
			// stop being used by the state machine.
			fov = null;
			image = null;
			recipe = null;
			firstFrame = false;

			// A System.Windows.Forms.Timer raises Tick on the UI thread, so every state step
			// except the recipe work itself runs there. The timer is created once and reused until
			// StopAnalysisMode discards it.
			if (triggerFilePollingTimer == null)
			{
				triggerFilePollingTimer = new System.Windows.Forms.Timer();
				triggerFilePollingTimer.Interval = RetryLoadWaitTimeMS;
				triggerFilePollingTimer.Tick += triggerFilePollingTimer_Tick;
			}

			triggerFilePollingTimer.Start();

            MainForm.Instance.MainMenuVM.BioStationMessage = "Analysis in progress...";
			RecognitionFrame.IgnoreNonOwnedFOVDelete = true;
		}

		/// <summary>
		/// Undoes StartAnalysisMode: it restores unique names and stitching, stops polling and
		/// clears status text. It deletes the current trigger file and resets the mode to
		/// Uninitialized, so a later start goes to Idle again; this is the only shown way out of
		/// Error.
		/// </summary>
		private void StopAnalysisMode()
		{
			ObjectManager.Instance.EnforceUniqueNames = origEnforceUniqueNames;

			if (triggerFilePollingTimer != null)
			{
				triggerFilePollingTimer.Stop();
				triggerFilePollingTimer = null;
			}

			MainForm.Instance.MainMenuVM.BioStationMessage = null;

			lastCSVEntry = null;
			// After this the file is gone, so lastCSVEntry would have nothing to resume against;
			// it was cleared just above.
			File.Delete(TriggerFilePath);
			bioCTState.CurrentMode = ProcessingMode.Uninitialized;
			// An empty string, not a string[], is stored here, so the "is string[]" test in
			// recoverPreviousSession fails and no FOVs are restored after a clean stop.
			ConfigurationManager.Instance.Apply(LastSavedFOVsCfgKey, "");

			// Restore stitching mode to what it was before we opened this menu.
			CoreModule.StitchingMode = savedStitchingMode;
			SVInterface.OverrideStitchingPrompt = false;

			// Restore status panels to empty when closing.
			MainForm.Instance.SetStatusPanelText(MainForm.Instance.LeftStatusPanel, "");
			MainForm.Instance.SetStatusPanelText(MainForm.Instance.RightStatusPanel, "");

			// Delete the pause context menu item.
			ButtonItem item = ((DotNetBarDesignForm)MainForm.Instance).ContextMenus["DataNodeContextMenu"] as ButtonItem;
			if (item != null)
			{
				BaseItem subItem = ToolBarAndMenuManager.Instance.GetSubItem(item, "BioCTProcessing");
				if (subItem != null)
					item.SubItems.Remove(subItem);
			}

			RecognitionFrame.IgnoreNonOwnedFOVDelete = false;
		}

		/// <summary>
		/// Menu handler that makes the button's checked state the new BioCT mode. Items that are
		/// not ButtonItem are ignored.
		/// </summary>
		protected void OnToggleBioCTMode(BaseItem item)
		{
			ButtonItem bItem = item as ButtonItem;
			if (bItem == null)
				return;

			IsBioCTModeOn = bItem.Checked;
		}

		/// <summary>
		/// Subscribes the object, recipe-apply and tree-view handlers, then resets the state
		/// machine. If the previous run was still active, it recovers that session.
		/// </summary>
		protected override void Initialize()
		{
			ObjectManager.Instance.ObjectsRegistered += Instance_ObjectsUpdated;
			ObjectManager.Instance.ObjectsUpdated += Instance_ObjectsUpdated;
			ObjectManager.Instance.AfterObjectsRemoved += Instance_ObjectsUpdated;
			BeforeApplyRecipeToField += SVModule_BeforeApplyRecipeToField;
			AfterApplyRecipeToField += SVModule_AfterApplyRecipeToField;
			BeforeApplyRecipeList += SVModule_BeforeApplyRecipeList;
			AfterApplyRecipeList += SVModule_AfterApplyRecipeList;
			AfterApplyRecipeListToField += SVModule_AfterApplyRecipeListToField;

			// Customize Fov context menu
			MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.ObjectNodeRightClicked += FovsSubsetsTreeView_ObjectNodeRightClicked;
            bioCTState.CurrentMode = ProcessingMode.Uninitialized;
            bioCTState.pauseRequested = false;
            numFramesProcessed = 0;

            // The mode is set to Recovering before IsIncrementalModeOn starts analysis, so
            // StartAnalysisMode neither moves to Idle nor clears the lastCSVEntry that
            // recoverPreviousSession just restored. Idle is set explicitly afterwards. Recovery
            // always resumes in incremental mode.
            if (WasInBioCTMode)
            {
                bioCTState.CurrentMode = ProcessingMode.Recovering;
                recoverPreviousSession();
                IsIncrementalModeOn = true;
                bioCTState.CurrentMode = ProcessingMode.Idle;
            }
		}

		/// <summary>
		/// Only in BioCT mode is the trigger file deleted and the resume point cleared; in
		/// incremental mode both survive for the next start.
		/// </summary>
		public override bool Close()
		{
			if (IsBioCTModeOn)
			{
				File.Delete(TriggerFilePath);

				// Remove any reference to the file so we do not try to continue from where we left off.
				ConfigurationManager.Instance.Apply(LastTriggerPointCfgKey, "");
			}

			return base.Close();
		}

		/// <summary>
		/// Does nothing unless one of the modules is enabled. Otherwise it hides the BioCT menu,
		/// shows the incremental-mode menu and listens for toggles on the menu view model.
		/// </summary>
		protected override void UpdateModuleMenus(bool dataSpecificItemsOnly)
		{
			if (!BioCTModuleEnabled && !IncrementalModuleEnabled)
				return;

			base.UpdateModuleMenus(dataSpecificItemsOnly);

			MainForm.Instance.MainMenuVM.IsBioCTVisible = false;
			MainForm.Instance.MainMenuVM.IsIncrementalModeVisible = true;

			// The handler is added on every call to this method, so repeated menu updates attach
			// it more than once.
			MainForm.Instance.MainMenuVM.PropertyChanged += MainMenuVM_PropertyChanged;
		}

		/// <summary>
		/// Forwards toggles made in the menu view model to the matching mode property.
		/// </summary>
		private void MainMenuVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsBioCTOn")
				IsBioCTModeOn = MainForm.Instance.MainMenuVM.IsBioCTOn;
			if (e.PropertyName == "IsIncrementalModeOn")
				IsIncrementalModeOn = MainForm.Instance.MainMenuVM.IsIncrementalModeOn;
		}

        /// <summary>
        /// Restores the previous session in two parts. Each saved FOV path is loaded, and its first
        /// field is selected and relabelled with its span as the processed round; paths that load
        /// nothing are counted, and an exception ends the whole FOV step with one error message.
        /// The trigger file and last processed line are then read back from a two-element array.
        /// </summary>
        protected void recoverPreviousSession()
        {
            // Recover FOVs.
            Object obj = ConfigurationManager.Instance.Lookup(LastSavedFOVsCfgKey);
            if (obj != null && obj is string[])
            {
                string[] arr = obj as string[];
                if (ArrayUtil.IsNullOrEmpty(arr))
                {
                    Msg.Debug("Recovery found no saved FOVs");
                }
                else
                {
                    try
                    {
                        int failedRecoveries = 0;
                        foreach (string str in arr)
                        {
                            FieldList loadedFov = ObjectManager.Instance.FindOrLoad(str) as FieldList;
                            Field fovToSelect = null;
                            if (loadedFov != null && loadedFov.Fields.Count > 0)
                            {
                                fovToSelect = loadedFov.Fields[0];
                            }
                            else
                            {
                                ++failedRecoveries;
                                continue;
                            }

                            MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.SelectedObject = fovToSelect;
                            MainForm.Instance.SVCellObjectExplorer.EnsureLastSelectedVisible();
                            if (TimelapseSupported)
                                MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.RenameNode(null, string.Format("{0} (Processed round {1})", fovToSelect.Name, fovToSelect.Extent.Span));
                            else
                                MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.RenameNode(null, string.Format("{0} (Processed image)", fovToSelect.Name));
                        }
                        if (failedRecoveries > 0)
                            Msg.Error(string.Format("Failed to recover {0} FOVs from previous session.", failedRecoveries));
                    }
                    catch
                    {
                        Msg.Error("Failed to recover FOVs from previous session.");
                    }
                }
            }

            // Recover trigger csv.
            triggerFilePath = null;
            lastCSVEntry = null;
            obj = ConfigurationManager.Instance.Lookup(LastTriggerPointCfgKey);
            if (obj != null && obj is string[])
            {
                string[] arr = obj as string[];
                if (arr.Length == 2)
                {
                    // If the old trigger file is gone, the path is cleared and TriggerFilePath
                    // falls back to the current month's file. The saved line is still restored;
                    // when getNextEntry cannot find it there, it starts from that file's first
                    // valid line.
                    if (File.Exists(arr[0]) == false)
                    {
                        Msg.Error("Could not find trigger file from previous session: {0}", arr[0]);
                        TriggerFilePath = null;
                    }
                    else
                    {
                        TriggerFilePath = arr[0];
                    }

                    lastCSVEntry = arr[1];
                    displayAndLog("Recovery: Continuing at trigger entry\n\t{0}", lastCSVEntry);
                }
            }
        }

		/// <summary>
		/// The first right-click on a data node while the persisted flag is set adds a "Pause
		/// processing" item at the top of the context menu. The lookup by name means it is added
		/// only once, and StopAnalysisMode removes it again.
		/// </summary>
		private void FovsSubsetsTreeView_ObjectNodeRightClicked(ObjectTreeView sender, ObjectTreeNode clickedNode)
		{
			if (!WasInBioCTMode)
				return;

			ButtonItem menu = ((DotNetBarDesignForm)MainForm.Instance).ContextMenus["DataNodeContextMenu"] as ButtonItem;
			if (menu != null)
			{
				ButtonItem subItem = ToolBarAndMenuManager.Instance.GetSubItem(menu, "BioCTProcessing") as ButtonItem;
				if (subItem == null)
				{
					subItem = new ButtonItem("BioCTProcessing#Handle:i", "Pause processing");
					subItem.Click += processItem_Click;
					subItem.PopupSide = ePopupSide.Left;

					menu.SubItems.Add(subItem, 0);
                    subItem.Enabled = true;
                }
			}
		}

		/// <summary>
		/// The item's caption is the pause state: a caption starting with "Pause" sets the request
		/// and flips the caption to "Resume processing", and the reverse clears it.
		/// </summary>
		private void processItem_Click(object sender, EventArgs e)
		{
			ButtonItem item = sender as ButtonItem;
			if (item == null)
				return;

			if (item.Text.StartsWith("Pause"))
			{   
				bioCTState.pauseRequested = true;
				item.Text = "Resume processing";
                MainForm.Instance.MainMenuVM.BioStationMessage = "Paused...";
            }
			else
			{
				bioCTState.pauseRequested = false;
				item.Text = "Pause processing";
                MainForm.Instance.MainMenuVM.BioStationMessage = "Analysis in progress...";
            }
		}

        private void RecipesTreeView_DataUpdated(object sender, DataLinkEventArgs e)
        {
            writeRecipeList();
        }

        /// <summary>
        /// Expects the event data to be object[] {recipe, model}. It writes a four-line status
        /// file: "Applying recipe...", the recipe name, the model name, and the first time point of
        /// the recipe's apply range (blank if none).
        /// </summary>
        private void SVModule_BeforeApplyRecipeToField(object sender, System.EventArgs e)
        {
            DravoNia.Utility.DataEventArgs evt = e as DravoNia.Utility.DataEventArgs;
            if (evt == null)
                return;

            object[] tempData = evt.Data as object[];
            if (tempData == null)
                return;

            var recipe = tempData[0] as IRecipe;
            var model = tempData[1] as IModel;
            if (recipe == null || model == null)
                return;

            var toWrite = new StringBuilder();
            toWrite.AppendLine("Applying recipe...");
            toWrite.AppendLine(recipe.Name);
            toWrite.AppendLine(model.Name);
            ZTRange range = recipe.Tags["Recipe Apply Range"] as ZTRange;
            if (range != null)
                toWrite.AppendLine(range.T.Min.ToString());
            else
                toWrite.AppendLine("");

            FileUtil.Write(StatusFilePath, toWrite.ToString());
        }

        /// <summary>
        /// Writes "Idle" followed by three blank lines, so the status file always has the same
        /// four-line layout as the "Applying recipe..." version.
        /// </summary>
        private void SVModule_AfterApplyRecipeToField(object sender, System.EventArgs e)
        {
            DravoNia.Utility.DataEventArgs evt = e as DravoNia.Utility.DataEventArgs;
            if (evt == null)
                return;

            object[] tempData = evt.Data as object[];
            if (tempData == null)
                return;

            var recipe = tempData[0] as IRecipe;
            var model = tempData[1] as IModel;
            if (recipe == null || model == null)
                return;

            var toWrite = new StringBuilder();
            toWrite.AppendLine("Idle");
            toWrite.AppendLine("");
            toWrite.AppendLine("");
            toWrite.AppendLine("");
            FileUtil.Write(StatusFilePath, toWrite.ToString());
        }

        /// <summary>
        /// Shared handler for objects being registered, updated or removed. It rewrites the recipe
        /// list and the saved recipe paths only when at least one affected object is a recipe.
        /// </summary>
        private void Instance_ObjectsUpdated(object sender, ObjectsEventArgs e)
        {
            bool doRecipeListUpdate = false;
            foreach (IModel o in e.Objects)
            {
                IRecipe r = o as IRecipe;
                if (r != null)
                {
                    doRecipeListUpdate = true;
                    break;
                }
            }
            if (doRecipeListUpdate == false)
                return;

            writeRecipeList();
            saveLoadedRecipesList();
        }

        /// <summary>
        /// Writes every object name in the recipes tree, one per line, to RecipeList.ini in the
        /// user folder.
        /// </summary>
        private void writeRecipeList()
        {
            var toWrite = new List<string>();
            foreach (IModel recipe in MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.Objects)
                toWrite.Add(recipe.Name);

            if (Directory.Exists(BioCTUserPath) == false)
                Directory.CreateDirectory(BioCTUserPath);

            FileUtil.WriteList(RecipeListPath, toWrite.ToArray());
        }

        /// <summary>
        /// Collects the "Uri" tag of each top-level recipe and converts it to a file path; recipes
        /// without one are skipped. The list is stored in configuration and in Settings, and
        /// UpdateStore writes it out.
        /// </summary>
        private void saveLoadedRecipesList()
        {
            var toWrite = new List<string>();
            List<IRecipe> allRecipes = MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.GetTopLevelObject<IRecipe>();
            foreach (IRecipe recipe in allRecipes)
            {
                if (allRecipes != null)
                {
                    string uri = recipe.Tags["Uri"] as string;
                    if (uri != null)
                    {
                        uri = FileUtil.UrlToPath(uri);
                        toWrite.Add(uri);
                    }
                }
            }
            ConfigurationManager.Instance.Apply(LastLoadedRecipesCfgKey, toWrite.ToArray());
            Settings.LastLoadedRecipes = toWrite.ToArray();
            ConfigurationManager.Instance.UpdateStore();
        }

        /// <summary>
        /// One step of the state machine per tick. At the 1000 ms interval a timelapse entry takes
        /// at least four ticks without incremental mode and five with it, plus the time spent
        /// loading and applying recipes. LoadingNewFrame is set and left within a single tick.
        /// </summary>
        private void triggerFilePollingTimer_Tick(object sender, EventArgs e)
        {
			if (bioCTState.pauseRequested)
				return;

			if (bioCTState.CurrentMode == ProcessingMode.Recovering)
			{
				displayAndLog("Restoring previous session...");
			}
			else if (bioCTState.CurrentMode == ProcessingMode.Idle)
			{
				// Get the first new line from the csv
				string nextEntry = getNextEntry();
				// The current file has no unread line, so the next month's file is checked.
				// Switching files resets the cursor to its start, and an empty new file leaves the
				// mode at Idle.
				if (nextEntry == null)
				{
					// check for the next csv
					string newTriggerFilePath = getNextTriggerFile();
					if (newTriggerFilePath != null)
					{
						lastCSVEntry = null;
						lastCSVPos = 0;

						TriggerFilePath = newTriggerFilePath;
						nextEntry = getNextEntry();

						if (nextEntry == null)
							return;

                        displayAndLog(string.Format("Detected new trigger file: {0}", newTriggerFilePath));
					}
					else
					{
						return;
					}
				}

				lastCSVEntry = nextEntry;
				bioCTState.CurrentMode = ProcessingMode.GotNewEntry;
			}
			else if (bioCTState.CurrentMode == ProcessingMode.GotNewEntry)
            {
				int start = Environment.TickCount;
                bioCTState.CurrentMode = ProcessingMode.LoadingNewFrame;
                // Loading runs synchronously on the UI thread, including up to RetryLoadMaxTries
                // attempts with sleeps, and any failure inside sets the mode to Error.
                bool success = LoadNewTriggerEntry(FullScanFineMode);
                if (success == true)
				{
					// fov is not yet merged with the new image when it is not a first frame, so
					// one is added. For example, an accumulated span of 3 shows "round 4"; a first
					// frame whose span is 1 shows "round 1".
					roundID = (int)fov.Extent.Span;
					if (firstFrame == false)
						roundID++;

					if (TimelapseSupported == true)
						MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.RenameNode(null, string.Format("{0} (Acquired round {1})", fov.Name, roundID));
					else
						MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.RenameNode(null, string.Format("{0} (Acquired image)", fov.Name));

					bioCTState.CurrentMode = ProcessingMode.LoadedNewFrame;
				}
                else
                {
                    bioCTState.CurrentMode = ProcessingMode.Error;
                }
				Msg.Debug("Timing_LoadingNewFrame {0:N}", ((double)(Environment.TickCount - start)) / 1000);
			}
			else if (bioCTState.CurrentMode == ProcessingMode.LoadingNewFrame)
			{
				// do nothing, still loading
			}
            else if (bioCTState.CurrentMode == ProcessingMode.LoadedNewFrame)
            {
				if (TimelapseSupported == true)
					MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.RenameNode(null, string.Format("{0} (Processing round {1})", fov.Name, roundID));
				else
					MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.RenameNode(null, string.Format("{0} (Processing image)", fov.Name));

				// The node stays locked through processing and is unlocked by
				// doProcessedNewFrameFullscan.
				MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.LockNode(null, true);
				if (IsIncrementalModeOn)
				{
					// Get flat list of recipe IDs from main recipe,
					// find first tracking recipe,
					// split it off and process it separately.
					// This will allow us to set a minimum track length for each round but a larger track length for the whole image.
					var recipeApplyOrder = SVInterface.GetFlatList(recipe);
					var preMerge = new List<IRecipe>();
					List<IRecipe> postMerge = null;
					// The split happens at the first TrackingRecipe in the flattened order. For
					// example [A, B, T, C] gives pre-merge [A, B], applied to the new image alone,
					// and post-merge [T, C], applied to the merged fov. Only the first tracking
					// recipe's minimum trajectory length is overridden.
					foreach (IRecipe r in recipeApplyOrder)
					{
						TrackingRecipe trackingRecipe = r as TrackingRecipe;
						if (trackingRecipe != null && postMerge == null)
						{
							postMerge = new List<IRecipe>();
							postMerge.Add(r);
							currentTrackingRecipe = trackingRecipe.GetSubRecipe();
							if (currentTrackingRecipe != null)
							{
								currentMinTrajLength = currentTrackingRecipe.MinimumTrajLength;
								currentTrackingRecipe.MinimumTrajLength = 1;
							}
						}
						else
						{
							if (postMerge != null)
								postMerge.Add(r);
							else
								preMerge.Add(r);
						}
					}

					preMergeRecipe = null;
					if (preMerge.Count() > 0)
					{
						RecipeList pr = new RecipeList(preMerge);
						preMergeRecipe = pr;
						((IModel)pr).Name = "Pre-merge";
					}

					postMergeRecipe = null;
					if (postMerge != null && postMerge.Count() > 0)
					{
						RecipeList pr = new RecipeList(postMerge);
						postMergeRecipe = pr;
						((IModel)pr).Name = "Post-merge";
					}

					if (preMergeRecipe != null)
					{
						bioCTState.CurrentMode = ProcessingMode.ProcessingPreMerge;
						if (MainForm.Instance.BeginTask(HandleApplyRecipeStart, new object[] { preMergeRecipe, image }, 0, null, HandleApplyRecipeDone) == false)
						{
							// BeginTask returns false if another task is running. The mode goes
							// back to LoadedNewFrame so a later tick tries again.
							if (currentTrackingRecipe != null)
								currentTrackingRecipe.MinimumTrajLength = currentMinTrajLength;
							bioCTState.CurrentMode = ProcessingMode.LoadedNewFrame;
							displayAndLog("Please wait for the current task to be completed before applying the recipe.");
						}
					}
					else
					{
						// With no pre-merge steps, the merge in HandleApplyRecipeDone is not
						// reached, and the next tick goes straight to the post-merge step.
						bioCTState.CurrentMode = ProcessingMode.ProcessedPreMerge;
					}
				}
				else
				{
					// regular processing
					bioCTState.CurrentMode = ProcessingMode.ProcessingNewFrame;
					// Without incremental mode the whole recipe runs once on the loaded image, and
					// HandleApplyRecipeDone finishes the entry.
					if (MainForm.Instance.BeginTask(HandleApplyRecipeStart, new object[] { recipe, image }, 0, null, HandleApplyRecipeDone) == false)
					{
						bioCTState.CurrentMode = ProcessingMode.LoadedNewFrame;
						displayAndLog("Please wait for the current task to be completed before applying the recipe.");
					}
				}
			}
            else if (bioCTState.CurrentMode == ProcessingMode.ProcessingNewFrame)
            {
                // do nothing, still processing
            }
            else if (bioCTState.CurrentMode == ProcessingMode.ProcessedNewFrame)
            {
				// In fullscan mode fov and image are kept through HandleApplyRecipeDone so the
				// tile step can use them. They are cleared here instead.
				if (FullScanFineMode)
				{
					doProcessedNewFrameFullscan();
					fov = null;
					image = null;
				}
                bioCTState.CurrentMode = ProcessingMode.Idle;
            }
			else if (bioCTState.CurrentMode == ProcessingMode.ProcessingPreMerge)
            {
                // do nothing, still processing
            }
			else if (bioCTState.CurrentMode == ProcessingMode.ProcessedPreMerge)
            {
				// This mode should just live for one iteration before going into post-merge processing.
				if (postMergeRecipe != null)
				{
					bioCTState.CurrentMode = ProcessingMode.ProcessingPostMerge;
					// Post-merge steps run on fov, which now holds the merged rounds, not on the
					// new image alone.
					if (MainForm.Instance.BeginTask(HandleApplyRecipeStart, new object[] { postMergeRecipe, fov }, 0, null, HandleApplyRecipeDone) == false)
					{
						bioCTState.CurrentMode = ProcessingMode.ProcessedPreMerge;
						displayAndLog("Please wait for the current task to be completed before applying the recipe.");
					}
				}
				else
                {   // on to the next csv entry
					// No post-merge steps, so results are written straight away.
					// HandleApplyRecipeDone's FinishProcessing is not reached for this entry.
					FinishProcessing(fov, currentTriggerEntry);
                    bioCTState.CurrentMode = ProcessingMode.ProcessedNewFrame;
                }
			}
			else if (bioCTState.CurrentMode == ProcessingMode.Error)
            {
                displayAndLog("Error encountered loading image and recipe.");
            }
        }

		/// <summary>
		/// Fullscan follow-up for one tile. It unlocks the node, saves the resume point and
		/// relabels the node unless masks are being saved. After the last tile it checks that
		/// exactly 16 tiles arrived, reorders them, optionally writes a .list file of their saved
		/// paths, and frees the previous scan.
		/// </summary>
		private void doProcessedNewFrameFullscan()
		{
			MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.LockNode(null, false);

			// Save last csv in case we need to restart.
			ConfigurationManager.Instance.Apply(LastTriggerPointCfgKey, new string[] { TriggerFilePath, lastCSVEntry });
			if (SaveMasksAndMeasurements == false)
			{
				if (TimelapseSupported == true)
				{
					MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.RenameNode(null, string.Format("{0} (Completed round {1})", fov.Name, roundID));
					MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.SetNodeTooltip(null, string.Format("Completed frame {0}", roundID));
				}
				else
				{
					MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.RenameNode(null, string.Format("{0} (Completed image)", fov.Name));
					MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.SetNodeTooltip(null, string.Format("Completed image"));
				}
			}

			FullscanTilePosition position = getTilePosition(image.LoadPath);
			if (position == FullscanTilePosition.Last)
			{
				if (fullscanList.Fields.Count != 16)
				{
					bioCTState.CurrentMode = ProcessingMode.Error;
					return;
				}
				// First reorder fullscanField so it's in raster order.
				Field[] temp = fullscanList.Fields.ToArray();
				// The permutation reverses the first and third rows of four and keeps the second
				// and fourth. It is its own inverse, so the result does not depend on whether
				// Reorder treats the array as source or target indices.
				Field[] fullscanFields = ArrayUtil.Reorder(temp, new int[] {
					3, 2, 1, 0,
					4, 5, 6, 7,
					11, 10, 9, 8,
					12, 13, 14, 15
				});
				FieldList newFieldList = new FieldList(fullscanFields);
				newFieldList.Name = currentTriggerEntry.sampleID;

				if (AutoSaveFOV)
				{
					// Next, collect temp save paths from each fov.
					var savedPaths = new List<string>();
					// Each tile gives one entry, with null where the tile has no "TempUri~" tag.
					// The file is named <sample ID>_<yyyyMMdd_HHmmss>.list in the autosave folder.
					newFieldList.ForEach(f => savedPaths.Add(f.Tags["TempUri~"] != null ? f.Tags["TempUri~"].ToString() : null));
					if (!ArrayUtil.IsNullOrEmpty(savedPaths))
					{
						// Last, save the list of saved paths.
						string date = System.DateTime.Now.ToString("yyyyMMdd_HHmmss");
						string listFilePath = Path.Combine(AutoSaveFOVPath, string.Format("{0}_{1}.list", newFieldList.Name, date));
						FileUtil.WriteList(listFilePath, savedPaths.ToArray());
					}
				}

				// The scan before this one is freed now; the current scan's tiles stay loaded
				// until the next scan's last tile.
				RemoveFovAndCleanup(previousFullscanList);
			}
		}

        /// <summary>
        /// The signature matches BackgroundWorker.DoWork, so the recipe work runs off the UI
        /// thread. The incremental flag in ApplicationStateModel is set only for the duration of
        /// the ApplyRecipe call, and the range is built from the field's BaseSpan and BaseDepth.
        /// </summary>
        private void HandleApplyRecipeStart(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
			int start = Environment.TickCount;
            object[] args = (object[])e.Argument;
            IRecipe rec = args[0] as IRecipe;
			Field field = args[1] as Field;
			ApplicationStateModel.IsBioCTIncrementalMode = IsIncrementalModeOn;
            SVInterface.ApplyRecipe(new IRecipe[] { rec }, new Field[] { field }, new ZTRange(0, field.BaseSpan - 1, field.BaseDepth - 1, field.BaseSpan - 1, 1, 1), false, true, new DummyJobController());
            e.Result = args[1];
			ApplicationStateModel.IsBioCTIncrementalMode = false;
			if (bioCTState.CurrentMode == ProcessingMode.ProcessingPreMerge)
				Msg.Debug("Timing_ProcessPreMerge {0:N}", ((double)(Environment.TickCount - start)) / 1000);
			else if (bioCTState.CurrentMode == ProcessingMode.ProcessingPostMerge)
				Msg.Debug("Timing_ProcessPostMerge {0:N}", ((double)(Environment.TickCount - start)) / 1000);
		}

        /// <summary>
        /// Completion handler for every recipe task, chosen by the mode set before BeginTask. After
        /// pre-merge it appends the new image to the accumulated fov when they are different
        /// objects. After a whole recipe or post-merge it finishes the entry.
        /// </summary>
        private void HandleApplyRecipeDone(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
			// Copying the struct fixes the trigger values used by FinishProcessing at this moment,
			// independent of later changes to currentTriggerEntry.
			TriggerEntry tempCurrentTriggerEntry = currentTriggerEntry;
			if (bioCTState.CurrentMode == ProcessingMode.ProcessingPreMerge)
			{
				int start = Environment.TickCount;
				if (fov != image)
				{
					displayAndLog(string.Format("Appending to {0}", fov.Name));

					// Merge FOVs
					RecognitionFrame.MergeFov(fov, image, fov.BaseSpan, new DummyJobController(), true);
					DataManager.Instance.ApplyTimeStampsToFovCalibration(fov);
					ObjectManager.Instance.Update(fov);

					// Clean up
					RemoveFovAndCleanup(image);
				}

				Msg.Debug("Timing_MergeNewFrame {0:N}", ((double)(Environment.TickCount - start)) / 1000);
				bioCTState.CurrentMode = ProcessingMode.ProcessedPreMerge;
			}
			else
            {
				FinishProcessing(fov, tempCurrentTriggerEntry);
				// The ProcessedPreMerge branch can also call FinishProcessing. Clearing fov makes
				// a second call return at once.
				// In fullscan mode they are cleared after the fullscan step instead.
				if (!FullScanFineMode)
				{
					fov = null;	// Make sure not to re-enter FinishProcessing
					image = null;
				}
				bioCTState.CurrentMode = ProcessingMode.ProcessedNewFrame;
			}
        }

		/// <summary>
		/// Writes results for a processed field, then releases it. Order matters: UpdateDims and
		/// Update give it fresh IDs before CreateResults saves it, and the temp path is read before
		/// the field is removed. The resume point is stored only after results exist, so a crash
		/// before that line reprocesses the entry rather than skipping it. A null field returns at
		/// once.
		/// </summary>
		private void FinishProcessing(Field processedField, TriggerEntry trigger)
		{
			if (processedField == null)
				return;

			// Enforce analysis results to have a new ID. In addition, FieldList.TotalChannels 
			// relies on data from axis, which is apparently not correctly updated at the end of applyRecipes;
			// this function should address that issue too.
			processedField.UpdateDims();

			// Enforce unique IDs.
			ObjectManager.Instance.Update(processedField);

			CreateResults(processedField, trigger);

			int start = Environment.TickCount;
			// An empty string marks that there is no temp file to delete.
			string tempToDeleteUri = string.Empty;
			if (trigger.isFinished && processedField.Tags.Contains(TempDeleteUriKey))
			{
				tempToDeleteUri = processedField.Tags[TempDeleteUriKey].ToString();
			}

            // Get rid of modal dialog boxes
            MainForm.Instance.Refresh();

			// The field is removed even when more rounds follow, because the accumulated state
			// lives on in temp.tif, which SetupNewFrame reloads for the next entry with this key.
			ObjectManager.Instance.Remove(processedField);
			if (trigger.isFinished && tempToDeleteUri != string.Empty)
			{
				File.Delete(tempToDeleteUri);

				CleanTempFolder(tempToDeleteUri);
			}

			// Save last csv in case we need to restart.
			ConfigurationManager.Instance.Apply(LastTriggerPointCfgKey, new string[] { TriggerFilePath, lastCSVEntry });

			numFramesProcessed++;

			Msg.Debug("Timing_Cleanup {0:N}", ((double)(Environment.TickCount - start)) / 1000);
		}

		/// <summary>
		/// In incremental mode it saves the accumulated image and measurements under folders built
		/// from the field's key and writes a signal file for the round. In BioCT mode it saves
		/// masks, measurement CSVs and a JSON summary under a time-based ID, and optionally the
		/// FOV.
		/// </summary>
		protected void CreateResults(Field field, TriggerEntry trigger)
		{
			if (IsIncrementalModeOn)
			{
				// BaseSpan - 1 is written as the round number. For example, a field with BaseSpan
				// 5 from a finished entry yields "number of round" "4" and "isFinished" "true".
				string signalFileBody = string.Format("\"number of round\"\t\"{0}\"\r\n\"isFinished\"\t\"{1}\"", field.BaseSpan - 1, trigger.isFinished ? "true" : "false");
				string imageSignalFileBody = string.Empty;
				int start = Environment.TickCount;
				Dictionary<string, string> fovKey = ExtractFovKey(field);
				if (fovKey != null)
				{
					string resultPath = GetResultSaveDirectory(AutoSaveFOVPath, fovKey);
					string tempSavePath = isFullDistributedMode ? resultPath : GetResultSaveDirectory(GlobalInfo.StoragePath, fovKey);

					if (!Directory.Exists(resultPath))
						Directory.CreateDirectory(resultPath);

					if (tempSavePath != resultPath && !Directory.Exists(tempSavePath))
						Directory.CreateDirectory(tempSavePath);

					string tempSaveFullPath = string.Format(@"{0}\{1}.tif", tempSavePath, TempName);
					string targetSaveFullPath = string.Format(@"{0}\{1}-{2}.tif", resultPath, FovName, field.BaseSpan);
					try
					{
						// On the final round the clone goes straight to result-<span>.tif and
						// temp.tif is only marked for deletion. Earlier rounds overwrite temp.tif
						// and copy it to the result name when autosave is on.
						if (trigger.isFinished)
						{
							if (AutoSaveFOV)
							{
								var fieldToSave = (Field)field.Clone();
								MultiSaveOp.Encode(fieldToSave, targetSaveFullPath, (Settings.DefaultCompression != CompressionType.None), Settings.MaskCompressionLevel, Settings.SaveOldMaskFormat, true, ObjectManager.Instance, new DummyJobController());
							}
							field.Tags[TempDeleteUriKey] = tempSaveFullPath;
						}
						else
						{
							MultiSaveOp.Encode(field, tempSaveFullPath, (Settings.DefaultCompression != CompressionType.None), Settings.MaskCompressionLevel, Settings.SaveOldMaskFormat, true, ObjectManager.Instance, new DummyJobController());
							if (AutoSaveFOV)
								File.Copy(tempSaveFullPath, targetSaveFullPath);
						}
						field.Tags["TempUri~"] = targetSaveFullPath;
						imageSignalFileBody = string.Format("\"result image file path\"\t\"{0}\"\r\n", targetSaveFullPath);
					}
					catch
					{
						// A save failure stops the state machine in Error, and no signal file is
						// written for this frame.
						bioCTState.CurrentMode = ProcessingMode.Error;
						return;
					}
				}
				Msg.Debug("Timing_AutoSaveFOV {0:N}", ((Environment.TickCount - start) / 1000.0));

				if (AutoSaveMeasures)
                {
					start = Environment.TickCount;
                    string exportPath = SaveResultDataIncremental(field, new DummyJobController(), trigger);
                    signalFileBody = string.Format("\"result excel file path\"\t\"{0}\"\r\n{1}", exportPath, signalFileBody);
					Msg.Debug("Timing_AutoSaveMeasures {0:N}", ((Environment.TickCount - start) / 1000.0));
				}

				start = Environment.TickCount;
				// The final body order is: image path line, spreadsheet path line (when measures
				// are saved), round number, isFinished, and then the min track length when it was
				// overridden.
				signalFileBody = string.Format("{0}{1}", imageSignalFileBody, signalFileBody);

				// If we overrode a user-set min track length, add the value to the file.  We will also update the signal file.
				if (currentTrackingRecipe != null)
				{
					signalFileBody = string.Format("{0}\r\n\"min track length\"\t\"{1}\"", signalFileBody, currentMinTrajLength);
					// Restores the user's minimum trajectory length that the tick handler forced
					// to 1.
					currentTrackingRecipe.MinimumTrajLength = currentMinTrajLength;
					currentTrackingRecipe = null;
				}

				// Named <machine>-<yyyyMMddHHmmss>.txt, so two frames finished within the same
				// second get the same name.
				string signalFileName = string.Format("{0}-{1}.txt", Environment.MachineName, System.DateTimeOffset.Now.ToString("yyyyMMddHHmmss"));
				FileUtil.Write(string.Format("{0}//{1}", SignalFolderPath, signalFileName), signalFileBody);
				Msg.Debug("Timing_WriteSignalFile {0:N}", ((Environment.TickCount - start) / 1000.0));

			}
			else if (IsBioCTModeOn)
			{
				// Get unique ID
				var uniqueID = GetUniqueID();

				// BioCT mode puts masks and measurements in ResultPath\Result\<id> and a JSON
				// summary next to that folder.
				if (SaveMasksAndMeasurements)
				{
					// Save masks
					var savePath = Path.Combine(ResultPath, "Result", uniqueID.ToString());
					var masks = SaveResultMasks(field, savePath, false);

					// Save data
					var data = SaveResultDataBatch(field, savePath, false, new DummyJobController());

					// create result file
					CreateResultFile(uniqueID, masks, data, savePath);
				}

                if (AutoSaveFOV)
                {
                    // save result fov
					var savedPaths = new List<string>();
                    var autoSaveId = uniqueID.ToString();
                    string fovSavePath = SVInterface.AutoSaveFOV(null, ref savedPaths, field, AutoSaveFOVPath, autoSaveId, new DummyJobController());
                    field.Tags["TempUri~"] = fovSavePath;
                }
            }
        }

        private void CleanTempFolder(string filePath)
        {
			if (isFullDistributedMode)
				return;
        }

        #region Create result files

        /// <summary>
        /// Returns twelve digits in yyMMddHHmmss order, for example 240102030405 for 03:04:05 on
        /// day 02 of month 01 of year 24; two calls within the same second return the same ID.
        /// </summary>
        protected string GetUniqueID()
        {
            string uniqueID = "";
            DateTime currentTime = DateTime.Now;
            uniqueID += (currentTime.Date.Year % 100).ToString("00");
            uniqueID += currentTime.Date.Month.ToString("00");
            uniqueID += currentTime.Date.Day.ToString("00");
            uniqueID += currentTime.TimeOfDay.Hours.ToString("00");
            uniqueID += currentTime.TimeOfDay.Minutes.ToString("00");
            uniqueID += currentTime.TimeOfDay.Seconds.ToString("00");
            return uniqueID;
        }

        /// <summary>
        /// JSON layout of the BioCT summary file; the attributes set the property names written by
        /// Json.NET.
        /// </summary>
        protected struct ResultTable
        {
            [JsonProperty(PropertyName = "Folder name")]
            public string folderName;
            [JsonProperty(PropertyName = "Sample id")]
            public string sampleID;
            [JsonProperty(PropertyName = "Observation mode")]
            public string observationMode;
            [JsonProperty(PropertyName = "Path to micro.csv")]
            public string microCSV;
            [JsonProperty(PropertyName = "Recipe name")]
            public string recipeName;
            [JsonProperty(PropertyName = "Result masks")]
            public List<string> resultMasks;
            [JsonProperty(PropertyName = "Result data")]
            public List<string> resultData;
        }

        /// <summary>
        /// Fills the summary from currentBatchEntry and writes it as Result_&lt;id&gt;.json in
        /// ResultPath, UTF-8 with a byte order mark.
        /// </summary>
        protected void CreateResultFile(string id, List<string> masks, List<string> data, string folder)
        {
            ResultTable toWrite = new ResultTable();
            toWrite.folderName = folder; 
            toWrite.sampleID = currentBatchEntry.fovID; 
            toWrite.observationMode = currentBatchEntry.observationMode; 
            toWrite.microCSV = currentBatchEntry.csvPath; 
            toWrite.recipeName = currentBatchEntry.recipeName; 

            toWrite.resultMasks = masks;
            toWrite.resultData = data;

            var txtPath = Path.Combine(ResultPath, "Result_" + id + ".json");
            JsonUtil.serializeToJSON_UTF8WithBOM(toWrite, txtPath);
        }

        /// <summary>
        /// Saves each mask as a PNG from the pixels GetPixels returns, skipping masks not modified
        /// since the frame was loaded. For example fovID "F1", channel 0 named "Ch", mask 2 named
        /// "Cells" gives F1_C0M2_Ch_Cells.png. It returns bare file names unless includePath is
        /// set.
        /// </summary>
        protected List<string> SaveResultMasks(Field resultField, string savePath, bool includePath)
        {
            var outputPaths = new List<string>();

            // Make sure folder exist.
            if (Directory.Exists(savePath) == false)
                Directory.CreateDirectory(savePath);

            // Save each mask as image file.
            for (int ch = 0; ch < resultField.Channels.Count; ++ch)
            {
                int numMasksInCh = ImagingUtility.GetMaskCount(resultField, ch);
                for (int maskID = 0; maskID < numMasksInCh; maskID++)
                {
                    var channel = ImagingUtility.GetChannel(resultField, ch);
                    var mask = ImagingUtility.GetMask(resultField, ch, maskID);
					if (mask == null || mask.FrameSet.Modified <= lastLoadedTime)
						continue;
					string filename = string.Format("{0}_C{1}M{2}_{3}_{4}.png", currentBatchEntry.fovID, ch, maskID, channel.Name, mask.Name);
                    var savePathToWrite = Path.Combine(savePath, filename);
                    ImagingUtility.Save(new byte[][] { mask.GetPixels(0, 0, true) }, mask.Width, mask.Height, savePathToWrite, ImageFileFormat.Png);

                    // For now, this isn't used in its current context;
                    // masks are retrieved by other modules under the assumption
                    // that they are in the same folder.
                    if (includePath == true)
                        outputPaths.Add(Path.Combine(savePath, filename));
                    else
                        outputPaths.Add(filename);
                }
            }

            return outputPaths;
        }

        /// <summary>
        /// Exports all measures as CSVs into savePath and returns their names, made into full paths
        /// only when includePath is set.
        /// </summary>
        protected List<string> SaveResultDataBatch(Field resultField, string savePath, bool includePath, IJobController controller)
        {
            if (Directory.Exists(savePath) == false)
                Directory.CreateDirectory(savePath);

            // Export measurements to CSV.
            var outputPaths = FieldCsv.ExportAllMeasuresByTab(resultField, savePath, controller);
            if (includePath == true)
            {
                for (int i = 0; i < outputPaths.Count; ++i)
                    outputPaths[i] = Path.Combine(savePath, outputPaths[i]);
            }

            return outputPaths;
        }

        /// <summary>
        /// Exports this field's measurements, then retries every earlier failed export by reloading
        /// that entry's temp.tif. A failure of the current export is queued only after the retry
        /// loop, so it is not retried in the same call. A field without a key sets Error and
        /// returns an empty path.
        /// </summary>
        protected string SaveResultDataIncremental(Field resultField, IJobController controller, TriggerEntry trigger)
        {
            // The incremental mode file structure is:
            // root\serialID\experimentID\plateID\sampleID\fovType\recipeName
            string savePath = string.Empty;
            string exportPath = string.Empty;
            Dictionary<string, string> fovKey = ExtractFovKey(resultField);
            if (fovKey == null)
            {
                bioCTState.CurrentMode = ProcessingMode.Error;
                return string.Empty;
            }

            savePath = GetResultSaveDirectory(AutoSaveFOVPath, fovKey);
            if (Directory.Exists(savePath) == false)
                Directory.CreateDirectory(savePath);

            bool printSuccess = PrintData(resultField, savePath, controller, out exportPath);
            // Enumerating a copy lets the loop remove pairs from dataToWrite; removing from a
            // HashSet while enumerating it throws InvalidOperationException.
            List<Tuple<string, string>> removeList = new List<Tuple<string, string>>(dataToWrite);
            foreach (Tuple<string, string> pair in removeList)
            {
                // Load temp fov
                Field loadedField = LoadExistingField(string.Format(@"{0}\{1}.tif", pair.Item1, TempName));
                if (loadedField != null)
                {
                    // Writ data to the field
                    string tempString;
                    if (PrintData(loadedField, pair.Item2, controller, out tempString))
                        dataToWrite.Remove(pair);

                    // Clean up
                    ObjectManager.Instance.Remove(loadedField);
                }
            }
            if (printSuccess == false)
            {
                string wrotePath = isFullDistributedMode ? savePath : GetResultSaveDirectory(GlobalInfo.StoragePath, fovKey);
                dataToWrite.Add(new Tuple<string, string>(wrotePath, savePath));
            }
            return exportPath;
        }

        /// <summary>
        /// Picks the type label "tracking" when the field has trajectories, "object" when it has
        /// objects, and "field" otherwise. For example BaseSpan 3 with objects and no trajectories
        /// gives result-object-3.&lt;ext&gt;. Any exception during export returns false with the
        /// path still set.
        /// </summary>
        protected bool PrintData(Field fov, string path, IJobController controller, out string fullFilePath)
        {
            bool success = true;
            fullFilePath = string.Empty;
            try
            {
                string type = fov.HasTrajectories ? "tracking" : fov.Objects.Count > 0 ? "object" : "field";
                fullFilePath = string.Format(@"{0}\{1}-{2}-{3}.{4}", path, FovName, type, fov.BaseSpan, MeasurementExportUtil.ExcelFileExt);

                if (ExportExcelFormat == PrintToExcelExportFormat.PrintTracks)
                {
                    // PrintTracks uses the 3D tracking export when the field has more than one
                    // depth level.
                    if (fov.BaseDepth > 1) 
						ExpDataViewer.Export3DTracking(fov, fullFilePath);
					else
						ExpDataViewer.ExportTracking(fov, fullFilePath);
				}
				else
                    MeasurementExportUtil.ExportSpreadsheetFrameless(fov, fullFilePath);
            }
            catch (Exception)
            {
                success = false;
            }

            return success;
        }
        #endregion

        /// <summary>
        /// This updates everything that could potentially hang onto the FOV
        /// and sets the reference to null.
        /// </summary>
        /// <param name="toRemove">Field to destroy completely.</param>
        protected void RemoveFovAndCleanup(Field toRemove)
        {
            if (toRemove == null)
                return;

            ObjectManager.Instance.Remove(toRemove);
            toRemove.Dispose();
            GC.Collect();
        }

        /// <summary>
        /// Cleans up each member field, then removes the list from ObjectManager; the list object
        /// itself is not disposed.
        /// </summary>
        protected void RemoveFovAndCleanup(FieldList toRemove)
        {
            if (toRemove == null)
                return;

			foreach(var field in toRemove.Fields)
			{
				RemoveFovAndCleanup(field);
			}
			ObjectManager.Instance.Remove(toRemove);
            GC.Collect();
        }

        /// <summary>
        /// Finds the earliest Trigger_yyMM.csv in the trigger folder that is strictly later than
        /// the current file's month. For example, if files for the next month and three months
        /// ahead both exist, the next month wins. It returns null when the current name is not in
        /// that form or no later file exists.
        /// </summary>
        protected string getNextTriggerFile()
        {
			string triggerFilePath = TriggerFilePath;
            if (string.IsNullOrEmpty(triggerFilePath)) 
                return null;

            string prefix = "Trigger_";
            string yearParam = "YY";
            string monthParam = "MM";
            string currentTriggerFilename = System.IO.Path.GetFileNameWithoutExtension(triggerFilePath);
            // "Trigger_" is 8 characters plus 2 for the year and 2 for the month, so the base name
            // must be exactly 12 characters.
            if (currentTriggerFilename.Length != (prefix.Length + yearParam.Length + monthParam.Length))
                return null;

            int? year = null;
            int? month = null;
            try
            {
                year = int.Parse(currentTriggerFilename.Substring(prefix.Length, yearParam.Length));
                month = int.Parse(currentTriggerFilename.Substring(prefix.Length + yearParam.Length, monthParam.Length));
            }
            catch { }

            if (year == null || month == null)
                return null;

            // The two-digit year becomes year 0–99 of DateTime. Months still order correctly as
            // long as all files use the same two-digit scheme.
            DateTime currentTrigger = new DateTime((int)year, (int)month, 1);
            // The search pattern turns into Trigger_????.csv, matching any four characters after
            // the prefix.
            string[] otherTriggerFiles = System.IO.Directory.GetFiles(TriggerFolderPath, string.Format("{0}{1}{2}.csv",
                                                                             prefix, yearParam.Replace('Y', '?'), monthParam.Replace('M', '?')));
            string nextTriggerFile = null;
            DateTime nextTriggerTime = DateTime.MaxValue;
            foreach (string filePath in otherTriggerFiles)
            {
                currentTriggerFilename = System.IO.Path.GetFileNameWithoutExtension(filePath);
                try
                {
                    year = int.Parse(currentTriggerFilename.Substring(prefix.Length, yearParam.Length));
                    month = int.Parse(currentTriggerFilename.Substring(prefix.Length + yearParam.Length, monthParam.Length));
                }
                catch { }

                if (year != null && month != null)
                {
                    DateTime otherTrigger = new DateTime((int)year, (int)month, 1);
                    if (otherTrigger > currentTrigger && otherTrigger < nextTriggerTime)
                    {
                        nextTriggerTime = otherTrigger;
                        nextTriggerFile = filePath;
                    }
                }
            }
            return nextTriggerFile;
        }

        /// <summary>
        /// Rereads the whole trigger file on each poll and keeps only lines that, with quotes
        /// removed, are at least 8 characters long and split into at least 8 fields. It then
        /// returns the line after lastCSVEntry, the first line when there is no cursor or the saved
        /// line is missing, or null when nothing is new.
        /// </summary>
        protected string getNextEntry()
        {
            MainForm.Instance.SetStatusPanelText(MainForm.Instance.LeftStatusPanel, "Polling trigger file...");

            // Check to be sure the file exists
			if (File.Exists(TriggerFilePath) == false)
                return null;

            // Fetch the trigger file
            string[] entries = null;
            try
            {
                bool readSuccess = true;
                entries = FileUtil.ReadList(TriggerFilePath, readSuccess);
				if (ArrayUtil.IsNullOrEmpty(entries))
					return null;
            }
            catch
            {
                return null;
            }

            // Remove any empty or invalid lines.
            var validEntries = new List<string>();
            foreach (var entry in entries)
            {
                if (string.IsNullOrEmpty(entry))
                    continue;
                string formattedEntry = entry.Replace("\"", "");
                if (formattedEntry.Length >= 8)
                {
                    var words = formattedEntry.Split('\t', ',', '"');
                    if (words.Length >= 8)
                    {
                        validEntries.Add(formattedEntry);
                    }
                }
            }
            entries = validEntries.ToArray();

            // If this is the first entry, just return it.
            // No ID was saved so start from the beginning of the list.
            string lastLine = null;
            if (lastCSVEntry == null)
            {
                lastLine = ArrayUtil.First(entries);
                lastCSVPos = 0;
            }
            else
            {
                // Find where we have previously processed to
                var entryList = new List<string>(entries);

                // try cached line pos first, otherwise find
                if (entryList.Count <= lastCSVPos || entryList[lastCSVPos] != lastCSVEntry)
                    lastCSVPos = entryList.IndexOf(lastCSVEntry);

                // Couldn't find it.  Reset.
                if (lastCSVPos < 0)
                {
                    lastLine = ArrayUtil.First(entries);
                    lastCSVPos = 0;
                }
                // No new entries.
                else if (lastCSVPos == entryList.Count - 1)
                {
                    return null;
                }
                else
                {
                    // Increment pos so we start from the right place.
                    lastCSVPos++;
					displayAndLog("Continuing at trigger file entry {0}/{1}", lastCSVPos, entries.Length);

                    // Next line!
                    lastLine = entryList[lastCSVPos];
                }
            }

            if (lastLine == null)
                return null;

            // Remove quotes
            lastLine = lastLine.Trim(new char[] { '"' });

            return lastLine;
        }

        /// <summary>
        /// Maps the fields of lastCSVEntry to currentTriggerEntry and builds currentFovKey. The
        /// entry is finished when the last column parses as an integer greater than 0, so "0" means
        /// more rounds follow. A short line or any parse failure resets both and sets Error.
        /// </summary>
        protected bool ParseTriggerEntry()
        {
            string[] strs = lastCSVEntry.Split('\t', ',', '"');
            if (strs.Length < (int)TriggerEntryElement.NumElements)
            {
                bioCTState.CurrentMode = ProcessingMode.Error;
                return false;
            }

            try
            {
                currentTriggerEntry.jsonPath = strs[(int)TriggerEntryElement.JsonPath];
				currentTriggerEntry.serialID = strs[(int)TriggerEntryElement.SerialID];
				currentTriggerEntry.experimentID = BioCt.GetExperimentID(currentTriggerEntry.jsonPath);  // grab from file instead of sep field since the trigger file table is getting shrunk
                currentTriggerEntry.plateID = strs[(int)TriggerEntryElement.PlateID];
                currentTriggerEntry.sampleID = strs[(int)TriggerEntryElement.SampleID];
                currentTriggerEntry.fovType = strs[(int)TriggerEntryElement.FovType];
                currentTriggerEntry.timeStamp = DateTimeOffset.Parse(strs[(int)TriggerEntryElement.TimeStamp]);
                currentTriggerEntry.recipeName = strs[(int)TriggerEntryElement.RecipeName];
                currentTriggerEntry.isFinished = (int.Parse(strs[(int)TriggerEntryElement.IsFinished]) > 0);

                currentFovKey = new Dictionary<string, string>();
                currentFovKey[TriggerSerialIDKey] = currentTriggerEntry.serialID;
				currentFovKey[TriggerExperimentIDKey] = currentTriggerEntry.experimentID;
				currentFovKey[TriggerPlateIDKey] = currentTriggerEntry.plateID;
                currentFovKey[TriggerSampleIDKey] = currentTriggerEntry.sampleID;
				currentFovKey[TriggerFovTypeKey] = currentTriggerEntry.fovType;
				currentFovKey[TriggerRecipeNameKey] = currentTriggerEntry.recipeName;
			}
            catch
            {
				currentTriggerEntry = new TriggerEntry();
				currentFovKey = new Dictionary<string, string>();
				bioCTState.CurrentMode = ProcessingMode.Error;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs the loading steps in order — parse, find recipe, load frame, attach to a FOV — and
        /// stops at the first failure. Each failing step has already set Error. A non-fullscan
        /// entry starts a new FOV when timelapse is off or no temp.tif exists for its key.
        /// </summary>
        protected bool LoadNewTriggerEntry(bool fullscan)
        {
            if (bioCTState.CurrentMode == ProcessingMode.Error)
                return false;

            if (ParseTriggerEntry() == false)
                return false;

            if (LoadRecipe() == false)
                return false;

            if (LoadNewFrame() == false)
                return false;

			if (fullscan == true)
            {
				if (SetupNewFullscanFrame() == false)
					return false;
            }
            else
            {
                if (TimelapseSupported == false ||
                    IsFirstFrame(TempFOVPath, currentFovKey) == true)
                {
                    SetupNewFirstFrame();
                    MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.SelectedObject = fov;
                    MainForm.Instance.SVCellObjectExplorer.EnsureLastSelectedVisible();
                }
                else
                {
                    if (SetupNewFrame() == false)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The recipe is looked up by name among objects already loaded in the application, so the
        /// trigger's recipe name must match a loaded recipe.
        /// </summary>
        protected bool LoadRecipe()
        {
			recipe = ObjectManager.Instance.Find(currentTriggerEntry.recipeName) as IRecipe;
			if (recipe == null)
            {
                bioCTState.CurrentMode = ProcessingMode.Error;
                return false;
            }

			return true;
		}

        /// <summary>
        /// Returns the accumulated FOV from the entry's temp.tif, or null when no temp file exists
        /// or it fails to load.
        /// </summary>
        protected Field GetExistingField(Dictionary<string, string> fovKey)
        {
            Field fov = null;

			if (!IsFirstFrame(TempFOVPath, fovKey))
            {
				string fovPath = GetResultSaveDirectory(TempFOVPath, fovKey);
				string savePath = string.Format(@"{0}\{1}.tif", fovPath, TempName);
                fov = LoadExistingField(savePath);
            }

			return fov;
		}

		/// <summary>
		/// Loads a saved FOV file with events suppressed and returns its first field. Any exception
		/// during loading yields null.
		/// </summary>
		protected Field LoadExistingField(string path)
		{
            Field fov = null;

			try
			{
				// Disable events so we don't display this loaded FOV
				var oldSuppressEvents = ObjectManager.Instance.SuppressEvents;
				ObjectManager.Instance.SuppressEvents = true;
				var loadedFov = ObjectManager.Instance.Load(path) as FieldList;
				ObjectManager.Instance.SuppressEvents = oldSuppressEvents;
				if (loadedFov != null && loadedFov.Fields.Count > 0)
				{
					fov = loadedFov.Fields[0];
				}
			}
			catch
			{
				fov = null;
			}
			return fov;
		}

        /// <summary>
        /// Builds root\serial\experiment\plate\sample\fovType\recipe. For example root R with SN1,
        /// E1, P1, S1, T1 and RecipeA gives R\SN1\E1\P1\S1\T1\RecipeA. A key missing from the
        /// dictionary throws KeyNotFoundException.
        /// </summary>
        protected static string GetResultSaveDirectory(string rootPath, Dictionary<string, string> fovKey)
		{
			string path = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}\{6}", rootPath,
							fovKey[TriggerSerialIDKey],
                            fovKey[TriggerExperimentIDKey],
							fovKey[TriggerPlateIDKey],
							fovKey[TriggerSampleIDKey],
							fovKey[TriggerFovTypeKey],
							fovKey[TriggerRecipeNameKey]);
			return path;
		}

		/// <summary>
		/// Depends only on whether temp.tif exists. Because FinishProcessing deletes it after the
		/// final round, the next entry with the same key starts a new FOV.
		/// </summary>
		protected static bool IsFirstFrame(string rootPath, Dictionary<string, string> fovKey)
		{
			string path = GetResultSaveDirectory(rootPath, fovKey);
			string tempFile = string.Format(@"{0}\{1}.tif", path, TempName);

			return !File.Exists(tempFile);
		}

		/// <summary>
		/// The key tag may be a Dictionary or a Hashtable; a Hashtable is copied with each value
		/// converted by ToString. Any other type, a missing tag, or a conversion failure yields
		/// null.
		/// </summary>
		protected static Dictionary<string, string> ExtractFovKey(Field fov)
		{
			Dictionary<string, string> result = null;
			if (fov.Tags.Contains(FOVKey))
			{
				if (fov.Tags[FOVKey] is Dictionary<string, string>)
				{
					result = fov.Tags[FOVKey] as Dictionary<string, string>;
				}
				else if (fov.Tags[FOVKey] is System.Collections.Hashtable)
				{
					try
					{
						System.Collections.Hashtable obj = fov.Tags[FOVKey] as System.Collections.Hashtable;
						result = new Dictionary<string, string>();
						foreach (string key in obj.Keys)
							result[key] = obj[key].ToString();
					}
					catch
					{
						result = null;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Loads the frame with retries, imports it, and stamps the entry key on it. On failure it
		/// sets Error and turns events back on before returning false.
		/// </summary>
		protected bool LoadNewFrame()
        {
            displayAndLog("Loading new frame...");

            // if not the first frame, disable events so we don't activate the new frame
			ObjectManager.Instance.SuppressEvents = !IsFirstFrame(TempFOVPath, currentFovKey);

			// sometimes the program tries to load the images before they are ready.  loop until they are ready.
			bool success = TryLoadNewFrame();
			// One attempt runs before the loop, so there are at most RetryLoadMaxTries attempts in
			// total with 59 one-second sleeps, all blocking the UI thread.
			for (int i = 1; !success && i < RetryLoadMaxTries; success = TryLoadNewFrame(), i++)
			{
				Thread.Sleep(RetryLoadWaitTimeMS);
			}

            if (image != null)
            {
				if (image.Tags.Contains("vessel type name"))
					image.Tags.Remove("vessel type name");

				// Load calibration data
                ObjectManager.Instance.Import(image, false);
                //load timestamps: it is mandatory for the image to be loaded in the manager (above) and saved there (below)
                double[] stamps = DataManager.Instance.GetTimeStamps(image, null);
                DataManager.Instance.Remove(image);
                DataManager.Instance.AddTimeStamps(image, stamps);

				image.Tags[FOVKey] = currentFovKey;
			}
			else
            {
                bioCTState.CurrentMode = ProcessingMode.Error;
                ObjectManager.Instance.SuppressEvents = false;
                return false;
            }

            // re-enable events.
            ObjectManager.Instance.SuppressEvents = false;
			lastLoadedTime = DateTime.UtcNow;
			return true;
		}

		/// <summary>
		/// An IOException wrapped in a DravoNiaException is treated as "not ready yet" and returns
		/// false so LoadNewFrame retries; any other DravoNiaException is rethrown.
		/// </summary>
		protected bool TryLoadNewFrame()
		{
			bool success = false;
			try
			{
				image = BioCt.LoadJsonFrame(currentTriggerEntry.jsonPath, currentTriggerEntry.serialID, currentTriggerEntry.plateID, currentTriggerEntry.sampleID, currentTriggerEntry.fovType, currentTriggerEntry.timeStamp, Settings.DelayLoading);
				if (image != null)
					success = true;
			}
			catch (DravoNiaException err)
			{
				if (err.InnerException.GetType() != typeof(IOException))
					throw err;
			}
			return success;
		}

        /// <summary>
        /// The first tile starts a new list and keeps the old one as previousFullscanList. A
        /// non-first tile arriving before any first tile finds no list and sets Error. Tiles are
        /// named by 1-based arrival count, so the third tile of sample S1 is S1_Tile3.
        /// </summary>
        protected bool SetupNewFullscanFrame()
		{
            if (getTilePosition(image.LoadPath) == FullscanTilePosition.First)
            {
                previousFullscanList = fullscanList;
                fullscanList = new FieldList();
            }
            if (fullscanList == null)
			{
				Msg.Error("The image {0} is not a recognized fullscan image name.", currentTriggerEntry.jsonPath);
				bioCTState.CurrentMode = ProcessingMode.Error;
				return false;
			}

			fullscanList.Fields.Add(image);

			fov = image;
			fov.Tags[FOVKey] = currentFovKey;

			// assign tile name
			string fovName = string.Format("{0}_Tile{1}", currentTriggerEntry.sampleID, fullscanList.Fields.Count);
			ObjectManager.Instance.AssignName(fov, fovName);
			ObjectManager.Instance.Import(fov);

			return true;
		}
        
		/// <summary>
		/// Loads the accumulated FOV from temp.tif while image stays the separate new frame; the
		/// two are merged after pre-merge processing.
		/// </summary>
		protected bool SetupNewFrame()
        {
            firstFrame = false;

			fov = GetExistingField(currentFovKey);
			if (fov == null)
			{
				bioCTState.CurrentMode = ProcessingMode.Error;
				return false;
			}

			ObjectManager.Instance.AssignName(fov, currentTriggerEntry.sampleID);

			// Enforce unique IDs.
			ObjectManager.Instance.Update(fov);

			return true;
        }

        /// <summary>
        /// fov and image become the same object, which tells HandleApplyRecipeDone that no merge is
        /// needed.
        /// </summary>
        protected void SetupNewFirstFrame()
        {
            firstFrame = true;

            fov = image;
			ObjectManager.Instance.AssignName(fov, currentTriggerEntry.sampleID);

            ObjectManager.Instance.Import(fov);
        }

        /// <summary>
        /// Inspects the folder two levels above the file. For A\B\C\img.tif, GetParent gives A\B\C
        /// and .Parent gives A\B, so "B" is tested against the tile markers.
        /// </summary>
        protected FullscanTilePosition getTilePosition(string pathString)
        {
            var parent = Directory.GetParent(pathString).Parent.Name;
            if (parent.Contains(firstTileLocation))
            {
                return FullscanTilePosition.First;
            }
            else if (parent.Contains(lastTileLocation))
            {
                return FullscanTilePosition.Last;
            }

            return FullscanTilePosition.Middle;
        }

		private delegate void RefreshBatchViewModelDelegate();

		/// <summary>
		/// Reads the batch view's DataContext, which is why the per-field handler calls this
		/// through Invoke when it is off the UI thread.
		/// </summary>
		private void RefreshBatchViewModel()
		{
			batchViewModel = MainForm.Instance.BioCTBatchApplyView.DataContext as BatchApplyViewModel;
		}

		/// <summary>
		/// Returns the middle folder for "&lt;date&gt;-&lt;experiment&gt;". The result is cached
		/// per experiment and plate for as long as the folder exists. Otherwise the top folder is
		/// scanned for names starting with the experiment key and the highest numeric suffix plus
		/// one is used: with K-0001 and K-0003 present the result is K-0004. The folder is not
		/// created here.
		/// </summary>
		protected string GetMiddleFolderPath(string topFolderPath, Field fieldToSave, string dateString)
        {
            string experimentName = TagUtil.GetStringTag(fieldToSave, "experiment name");
            string recipePlateLabel = BioCTUtil.GetPlateName(fieldToSave);

            string experimentKey = string.Format("{0}-{1}", dateString, experimentName);
            experimentKey = FileUtil.ConvertPathToFileName(experimentKey);
            string experimentKeyWithPlate = string.Format("{0}-{1}", experimentKey, recipePlateLabel);
            experimentKeyWithPlate = FileUtil.ConvertPathToFileName(experimentKeyWithPlate);

            string folderPath = null;
            if (middleFolderPathsLookup.TryGetValue(experimentKeyWithPlate, out folderPath) &&
                Directory.Exists(folderPath))
                return folderPath;

            IEnumerable<string> paths = Directory.EnumerateDirectories(topFolderPath, experimentKey + "*");
            int suffixNum = 0;
            string dirName;
            foreach (string p in paths)
            {
                dirName = Path.GetFileName(p).Replace(experimentKey + '-', "");
                int dirNumber;
                if (int.TryParse(dirName, out dirNumber))
                    suffixNum = Math.Max(dirNumber, suffixNum);
            }

            dirName = string.Format("{0}-{1:0000}", experimentKey, suffixNum + 1);
            folderPath = Path.Combine(topFolderPath, dirName);
            folderPath = FileUtil.FixPath(folderPath);

            middleFolderPathsLookup[experimentKeyWithPlate] = folderPath;

            return folderPath;
        }

        /// <summary>
        /// The bottom folder is POS-&lt;sample position&gt; under the middle folder, which must
        /// already exist.
        /// </summary>
        protected string GetBottomFolderPath(string middleFolderPath, Field fieldToSave)
        {
            if (!Directory.Exists(middleFolderPath))
                throw new Exception(string.Format("Output directory does not exist: {0}", middleFolderPath));

            string posString = "POS";
            string samplePosition = TagUtil.GetStringTag(fieldToSave, "sample position");
            string wellDirName = string.Format("{0}-{1}", posString, samplePosition);

            string folderPath = Path.Combine(middleFolderPath, wellDirName);

            return folderPath;
        }

        /// <summary>
        /// Creates the middle folder on first use, with the recipe saved under Recipe and an empty
        /// _&lt;barcode&gt; marker file. It then creates the well's bottom folder and exports
        /// everything there. An existing bottom folder throws rather than overwriting, and the
        /// method returns true or throws.
        /// </summary>
        protected bool SaveBatchApplyOutput(string topFolderPath, DateTime applyTime, Field currentField, IRecipe recipe)
        {
            string middleFolderPath = GetMiddleFolderPath(topFolderPath, currentField, applyTime.ToString("yyyyMMdd"));
            if (!Directory.Exists(middleFolderPath))
            {
                // A new middle folder was just created because this is the first well with
                // a given experiment name, so make an entry in the top-level folder for it,
                // and write current recipe to it.
                DirectoryInfo middleInfo = Directory.CreateDirectory(middleFolderPath);
                if (middleInfo == null)
                    throw new Exception("Failed to create output folder: " + middleFolderPath);

                string recipeFolderPath = Path.Combine(middleFolderPath, "Recipe");
                DirectoryInfo recipeInfo = Directory.CreateDirectory(recipeFolderPath);
                if (recipeInfo == null)
                    throw new Exception("Failed to create output folder: " + recipeFolderPath);
                string filePath = Path.Combine(recipeFolderPath, FileUtil.ConvertPathToFileName(recipe.Name));
                if (!CoreModule.Instance.Save(new IModel[] { recipe }, ErrorPolicy.Continue, filePath, new ProgressJobController(), false))
                    throw new Exception("Failed to save recipe to folder: " + filePath);

                // Write a blank file whose sole purpose is to set the plate barcode
                // string that corresponds with the output folder.
                string barcode = BioCTUtil.GetPlateName(currentField);
                barcode = FileUtil.ConvertPathToFileName(barcode);
                if (string.IsNullOrWhiteSpace(barcode))
                    throw new Exception("Failed to get platename for FOV " + currentField.Name);

                string platenameFile = Path.Combine(middleFolderPath, string.Format("_{0}", barcode));
                platenameFile = FileUtil.FixPath(platenameFile);
                try
                {
                    System.IO.File.Create(platenameFile);
                }
                catch (Exception)
                {
                    throw new Exception("Failed to write platename file to " + platenameFile);
                }
            }

            // Write images and measurements for this specific well we just processed.
            string bottomFolderPath = GetBottomFolderPath(middleFolderPath, currentField);
            if (Directory.Exists(bottomFolderPath))
                throw new Exception("Bottom output folder already exists: " + bottomFolderPath);
            DirectoryInfo bottomInfo = Directory.CreateDirectory(bottomFolderPath);
            if (bottomInfo == null)
                throw new Exception("Failed to create output folder " + bottomFolderPath);

            string date = applyTime.ToString("yyyy-MM-dd");
            // The colons are quoted so they are written literally, not replaced by the culture's
            // time separator; together with the date this gives an ISO 8601-style stamp with
            // offset.
            string time = applyTime.ToString("HH':'mm':'sszzz");
            BioCTUtil.ExportAll(currentField, string.Format("{0}T{1}", date, time), string.Format("{0}\\", bottomFolderPath));
            return true;
        }

        /**
         * Record what time we start processing, assigning an output data
         * top-level folder, and reset middle-level folder lookup dictionary.
         */
		private void SVModule_BeforeApplyRecipeList(object sender, System.EventArgs e)
		{
			if (!SVInterface.BatchApplyMode)
			{
				savedTopFolderPath = null;
				middleFolderPathsLookup = null;
				startDateTime = DateTime.MinValue;
				return;
			}

            string topFolderPath = AutoSaveFOVPath;
            DirectoryInfo topInfo = Directory.CreateDirectory(topFolderPath);
            if (topInfo == null)
                throw new Exception("Failed to create top-level folder: " + topFolderPath);
            savedTopFolderPath = topFolderPath;
            middleFolderPathsLookup = new Dictionary<string, string>();

            startDateTime = DateTime.Now;
        }

		/// <summary>
		/// Runs after each field of a batch apply, with event data object[] {recipe, field}. The
		/// batch view's output path is used when it exists, otherwise the top folder from the start
		/// of the run. The view model is looked up once and then kept.
		/// </summary>
		private void SVModule_AfterApplyRecipeListToField(object sender, System.EventArgs e)
		{
			if (!SVInterface.BatchApplyMode)
				return;

			if (savedTopFolderPath == null || !Directory.Exists(savedTopFolderPath) ||
				startDateTime == DateTime.MinValue)
			{
				return;
			}

			DataEventArgs dataEventArgs = e as DataEventArgs;
			if (dataEventArgs == null)
				throw new Exception("Unexpected error.");

			object[] tempData = dataEventArgs.Data as object[];
			if (tempData == null)
				throw new Exception("Unexpected error.");

			IRecipe recipe = tempData[0] as IRecipe;
			Field currentField = tempData[1] as Field;
			if (recipe == null || currentField == null)
				throw new Exception("Unexpected error.");

            if (batchViewModel == null)
            {
                if (MainForm.Instance.InvokeRequired)
                {
					RefreshBatchViewModelDelegate f = RefreshBatchViewModel;
					MainForm.Instance.Invoke(f);
				}
                else
                {
                    RefreshBatchViewModel();
                }
            }
            if (batchViewModel != null && Directory.Exists(batchViewModel.OutputPath))
                SaveBatchApplyOutput(batchViewModel.OutputPath, startDateTime, currentField, recipe);
            else
                SaveBatchApplyOutput(savedTopFolderPath, startDateTime, currentField, recipe);
        }

		/// <summary>
		/// Batch mode is switched off first, so it is cleared even when the checks below return
		/// early. Then finished.txt is written into every middle folder used in this run.
		/// </summary>
		private void SVModule_AfterApplyRecipeList(object sender, System.EventArgs e)
		{
			if (!SVInterface.BatchApplyMode)
				return;
			SVInterface.BatchApplyMode = false;

			if (savedTopFolderPath == null || !Directory.Exists(savedTopFolderPath) ||
				middleFolderPathsLookup == null || startDateTime == DateTime.MinValue)
			{
				return;
			}

			DataEventArgs dataEventArgs = e as DataEventArgs;
			if (dataEventArgs == null)
				throw new Exception("Unexpected error.");

			object[] tempData = dataEventArgs.Data as object[];
			if (tempData == null)
				throw new Exception("Unexpected error.");

			IRecipe[] recipes = tempData[0] as IRecipe[];
			Field[] fields = tempData[1] as Field[];
			if (recipes == null || fields == null)
				throw new Exception("Unexpected error.");

			foreach (string middleFolderPath in middleFolderPathsLookup.Values)
			{
				try
				{
					System.IO.File.Create(Path.Combine(middleFolderPath, "finished.txt"));
				}
				catch (Exception)
				{
					throw new Exception("Failed to write finished.txt file at " + middleFolderPath);
				}
			}
		}

		/// <summary>
		/// Formats the message, shows it in the left status panel and writes it to the debug log.
		/// </summary>
		private void displayAndLog(string format, params object[] args)
		{
			var message = string.Format(format, args);
			MainForm.Instance.SetStatusPanelText(MainForm.Instance.LeftStatusPanel, message);
			Msg.Debug(message);
		}

		/// <summary>
		/// Repeatedly loads a fixed file and removes every field it yields; the loop never returns.
		/// </summary>
		private void RunTestFunction()
		{
			while (true)
			{
				DravoNia.Modeling.IModel loaded = ObjectManager.Instance.Load(@"D:/tempout.tif");
				if (loaded is FieldList)
				{
					Field[] fields = (loaded as FieldList).Fields.ToArray();
					foreach (var field in fields)
					{
						RemoveField(field);
					}
				}
				else
				{
					RemoveField(loaded as Field);
				}
				GC.Collect();
			}
		}

		/// <summary>
		/// Removes the field's masks from the Others tree, then the field from the FOV tree,
		/// ObjectManager and DataManager.
		/// </summary>
		private void RemoveField(Field loadedField)
		{
			ObjectTreeView othersTreeView = MainForm.Instance.SVCellObjectExplorer.OthersTreeView;
			foreach (var loadedMask in loadedField.Objects)
			{
				othersTreeView.Remove(loadedMask);
			}

			MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.Remove(loadedField);
			ObjectManager.Instance.Remove(loadedField);
			DataManager.Instance.Remove(loadedField);
		}

        #endregion
	}
}
