/*
 * Holds process-wide application state in static members. These cover trial licensing counters and
 * an expiry check, saved time and distance scale values and units, the recipe manager's tree list,
 * the recipe apply range and apply-to-all flag, a set of recipe display modifications, and shared
 * service objects. The service objects are created once in the static constructor before any
 * member is first used. Callers raise the CQ field loading events through the two Push methods,
 * which forward to whatever handlers are attached. The apply range setter notifies subscribers
 * only on an actual change, while the apply-to-all setter also mirrors its value into the main
 * form's ZTM controls.
 */
namespace ValbeVio.MainGUI
{
    using DevComponents.DotNetBar;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;
    using ValbeVio.MainGUI.Controls;
    using ValbeVio.MainGUI.Controls.RecipeManager;
    using ValbeVio.MainGUI.ViewModels;
    using DravoNia.Imaging;
    using DravoNia.Imaging.Controls;
    using DravoNia.Recipe;
    using DravoNia.Recipe.Interface;

    /// <summary>
    /// Each static attribute of this class is used to synchronize the current state of the application.
    /// </summary>
    public static class ApplicationStateModel
    {
        public enum TrialTypes { NumberOfLaunches, TrialExpDate, None }

        /// <summary>
        /// Read as a launch count under NumberOfLaunches and as a number of days under
        /// TrialExpDate; see IsTrialPeriodExpired.
        /// </summary>
        public const int TrialLength = 30;
        /// <summary>
        /// Only consulted when CurrentTrialType is TrialExpDate.
        /// </summary>
        public static DateTime TrialStartingDate;
        public static int CurrentTrialLaunchNumber = 0;
        public static TrialTypes CurrentTrialType = TrialTypes.None;

        public static event EventHandler CQFieldsLoading;
        public static event EventHandler CQFieldsLoaded;

        private static bool isLicensed = false;
        public static double SavedTValue = 1, SavedXyValue = 1, SavedZValue = 1;
        public static TimeUnit SavedTimeUnit = TimeUnit.Second;
        public static DistanceUnit SavedDistanceUnit = DistanceUnit.Micron;
        private static bool isTrialPeriodSetup = false;
        private static bool isBioCTIncrementalMode = false;
        
        private static ObservableCollection<RecipeTreeViewItem> recipeManagerRecipeList;
        private static ZTRange recipeApplyRange = ZTRange.Infinite;

        private static event StaticModelEventHandler recipeApplyRangeChanged;
        private static bool applyRecipeToAll = false;

        /// <summary>
        /// Starts as an empty set, and the property setter replaces null with a new empty set, so
        /// readers never get null back.
        /// </summary>
        private static HashSet<RecipeDisplayModification> recipeDisplayModifications = new HashSet<RecipeDisplayModification>();
		private static SVActionController actionController = new SVActionController();

		public static bool IsLicensed
        {
            get { return isLicensed; }
            set { isLicensed = value; }
        }        

        public static bool IsTrialPeriodSetup
        {
            get { return isTrialPeriodSetup; }
            set { isTrialPeriodSetup = value; }
        }

        public static bool IsBioCTIncrementalMode
        {
            get { return isBioCTIncrementalMode; }
            set { isBioCTIncrementalMode = value; }
        }
        
        /// <summary>
        /// Runs once before the first use of any static member; the three service properties have
        /// private setters, and this is the only place shown that assigns them.
        /// </summary>
        static ApplicationStateModel()
        {
            RecipeApplier = new ValbeVio.MainGUI.Utility.RecipeApplicator();            
            RecipeConverter = new DravoNia.Recipe.RecipeConverter();

			ViewModelManager = new ViewModelManager();
        }

        /// <summary>
        /// Invokes the handlers with the caller's own sender and args, and does nothing when no
        /// handler is attached; PushCQFieldsLoaded below works the same way.
        /// </summary>
        public static void PushCQFieldsLoading(object sender, EventArgs e)
        {
            if (CQFieldsLoading != null)
                CQFieldsLoading(sender, e);
        }

        public static void PushCQFieldsLoaded(object sender, EventArgs e)
        {
            if (CQFieldsLoaded != null)
                CQFieldsLoaded(sender, e);
        }

        /// <summary>
        /// With the default type None, the trial counts as expired until a type is chosen. Under
        /// NumberOfLaunches, launch 30 is still allowed and launch 31 is expired. Under
        /// TrialExpDate, a trial started at 09:00 on day 0 expires just after 09:00 on day 30.
        /// </summary>
        public static bool IsTrialPeriodExpired
        {
            get
            {
                switch (CurrentTrialType)
                {
                    case TrialTypes.NumberOfLaunches:
                        return CurrentTrialLaunchNumber > TrialLength;
                    case TrialTypes.TrialExpDate:
						return DateTime.Now > ApplicationStateModel.TrialStartingDate.AddDays(TrialLength);
                    default:
                        return true;
                }
            }
        }

        public static ObservableCollection<RecipeTreeViewItem> RecipeManagerRecipeList
        {
            get { return recipeManagerRecipeList; }
            set { recipeManagerRecipeList = value; }
        }

        /// <summary>
        /// Depth-first pre-order walk: each item is followed by all of its descendants, collected
        /// by recursing into Children. For example, A with children B (which has child C) and D
        /// yields A, B, C, D. Empty input gives an empty list.
        /// </summary>
        public static List<RecipeTreeViewItem> FlattenSet(IEnumerable<RecipeTreeViewItem> topSet)
        {
            List<RecipeTreeViewItem> retVal = new List<RecipeTreeViewItem>();
            foreach (RecipeTreeViewItem item in topSet)
            {
                retVal.Add(item);
                retVal.AddRange(FlattenSet(item.Children));
            }

            return retVal;
        }
        /// <summary>
        /// The custom accessors keep the delegate in a private field, so only this class can raise
        /// the event while others can still subscribe.
        /// </summary>
        public static event StaticModelEventHandler RecipeApplyRangeChanged
        {
            add { recipeApplyRangeChanged += value; }
            remove { recipeApplyRangeChanged -= value; }
        }      

        public static ZTRange RecipeApplyRange
        {
            get
            {
                return recipeApplyRange;
            }
            set
            {
                // Assigning a range equal to the current one, by ZTRange's != operator, neither
                // stores it nor raises RecipeApplyRangeChanged.
                if (recipeApplyRange != value)
                {
                    recipeApplyRange = value;
                    if (recipeApplyRangeChanged != null)
                        recipeApplyRangeChanged();
                }
            }
        }

        public static bool ApplyRecipeToAll
        {
            get
            {                
                return applyRecipeToAll;
            }
            set
            {
                // The stored flag changes unconditionally, even when the UI below cannot be
                // updated.
                applyRecipeToAll = value;

                if (MainForm.Instance != null)
                {
                    if (MainForm.Instance.SVCellObjectExplorer != null)
                    {
                        if (MainForm.Instance.SVCellObjectExplorer.ZTMControls != null)
                        {
                            // The control is written only when its value differs, and not at all
                            // when InvokeRequired is true. In that case the control keeps its old
                            // value while this flag holds the new one.
                            if (value != MainForm.Instance.SVCellObjectExplorer.ZTMControls.ApplyAll)
                            {
                                if (!MainForm.Instance.SVCellObjectExplorer.ZTMControls.InvokeRequired)
                                {
                                    MainForm.Instance.SVCellObjectExplorer.ZTMControls.ApplyAll = value;
                                }
                            }
                        }
                    }
                }
            }
        }

        public enum RecipeDisplayModification{ActiveChannel, ChannelRGBIncludes, MaskVisibilities, MaskColorByLabels, MaskDrawOrder, SuppressApplyUserFieldView, LockCurrentView}

        public static HashSet<RecipeDisplayModification> RecipeDisplayModifications
        {
            get { return recipeDisplayModifications; }
            set
            {
                // Assigning the instance already held is ignored, and null becomes a new empty
                // set.
                if (value != recipeDisplayModifications)
                {
                    if (value == null)
                        recipeDisplayModifications = new HashSet<RecipeDisplayModification>();
                    else
                        recipeDisplayModifications = value;
                }
            }
        }
        
		public static SVActionController ActionController
		{
			get { return actionController; }
		}

        public static DravoNia.Recipe.Interface.IRecipeApplicator RecipeApplier { get; private set; }
        public static ValbeVio.MainGUI.ViewModels.ViewModelManager ViewModelManager { get; private set; }

        public static RecipeConverter RecipeConverter { get; private set; }
        public static Action<string> WizardStringHack { get; set; }


    }     
}
