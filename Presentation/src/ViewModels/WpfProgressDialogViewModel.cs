/*
 * The view model behind a progress dialog. It subscribes to a job controller's progress and
 * description events in its constructor and copies the controller's two bar values and current
 * description into bindable properties. Derived strings provide percent labels and an "n / total"
 * FOV counter. Setting IsAborted flags the controller and locks the action text on the aborting
 * message.
 */
using System;
using System.ComponentModel;
using DravoNia.Utility;
using DravoNia.Utility.Job;
using System.Windows;

namespace ValbeVio.Presentation.ViewModels
{
    public class WpfProgressDialogViewModel : ViewModelBase
    {
        #region Constructor
        public WpfProgressDialogViewModel(int fCount, int rCount, ProgressJobController jCont)
        {
            recipeCount = rCount;
            FovCount = fCount;
            controller = jCont;

            // The subscriptions are made here, so the dialog follows the controller from
            // construction onward.
            controller.ProgressFinished += UpdateProgressFinished;
            controller.ProgressChanged += UpdateProgressChanged;
            controller.DescriptionChanged += UpdateDescriptionChanged;
        }

        void UpdateDescriptionChanged(object sender, PropertyChangedEventArgs e)
        {
            string newDescription = controller.GetCurrentDescription();
            // An empty description keeps the previous text, so the label never goes blank between
            // steps.
            CurrentActionText = newDescription != string.Empty ? newDescription : CurrentActionText;
        }
        #endregion

        #region Methods
        public void UpdateProgressFinished(object sender, EventArgs e)
        {
        }

        public void UpdateProgressChanged(object sender, EventArgs e)
        {
            // The controller's bottom bar maps to recipe progress and its top bar maps to overall
            // FOV progress.
            RecipeProgress = controller.BottomBarProgress;
            TotalFovProgress = controller.TopBarProgress;
            string newDescription = controller.GetCurrentDescription();
            CurrentActionText = newDescription != string.Empty ? newDescription : CurrentActionText;
        }

        #endregion

        #region Propeties


        public ProgressJobController Controller
        {
            get { return controller; }
        }


        public int FovCount
        {
            get { return fovCount; }
            set
            {
                if (fovCount != value)
                {
                    fovCount = value;
                    // ShowTopBar depends on FovCount, so it is notified with it.
                    OnPropertyChanged("FovCount", "ShowTopBar");
                }
            }
        }

        public bool ShowTopBar
        {
            get
            {
                // The top bar appears only when there is more than one FOV.
                return FovCount > 1;
            }
        }

        private const string ABORTING_TEXT = "Aborting";
        private int recipeCount;
        public bool IsAborted
        {
            get
            {
                return isAborted;
            }
            set
            {
                if (isAborted != value)
                {
                    isAborted = value;
                    controller.IsAborted = true;
                    // This goes through the CurrentActionText setter and becomes "Aborting
                    // processing....". Because that text contains ABORTING_TEXT, the setter
                    // rejects every later update.
                    CurrentActionText = "Aborting processing.";
                    OnPropertyChanged("IsAborted");
                }
            }
        }

        public double RecipeProgress
        {
            get
            {
                return recipeProgress;
            }
            private set
            {
                if (recipeProgress != value)
                {
                    // The modulus is just above 1, so any value up to and including 1.0 passes
                    // through unchanged. Larger values wrap; for example, 1.5 becomes about
                    // 0.49999999999.
                    recipeProgress = value % 1.00000000001;
                    OnPropertyChanged("RecipeProgress", "RecipeProgressPercent");
                }
            }
        }

        public double TotalFovProgress
        {
            get
            {
                return totalFovProgress;
            }
            private set
            {
                if (totalFovProgress != value)
                {
                    totalFovProgress = value;
                    OnPropertyChanged("TotalFovProgress", "FovProgressPercent", "FovProgressOverTotal");
                }
            }
        }

        public string FovProgressPercent
        {
            // Rounds to two decimals before scaling, so 0.754 becomes 0.75 and displays as "75%".
            get { return (Math.Round(TotalFovProgress, 2) * 100).ToString() + "%"; }
        }

        public string FovProgressOverTotal
        {
            // With FovCount 4 and progress 0.6, Floor(2.4) + 1 gives "3 / 4". At progress 1.0 the
            // result 5 is capped to "4 / 4".
            get { return string.Format("{0} / {1}", Math.Min(Math.Floor(TotalFovProgress * FovCount) + 1, FovCount), FovCount); }
        }

        public string RecipeProgressPercent
        {
            get { return (Math.Round(RecipeProgress, 2) * 100).ToString() + "%"; }
        }

        public string CurrentActionText
        {
            get
            {
                return currentActionText;
            }
            set
            {
                // Once the current text contains "Aborting", every later update is ignored. Any
                // other non-empty value gets "..." appended, and an empty value stays empty.
                if (currentActionText != value && !currentActionText.Contains(ABORTING_TEXT))
                {
                    currentActionText = string.Format(value != string.Empty ? "{0}..." : "", value);
                    OnPropertyChanged("CurrentActionText");
                }
            }
        }
        
        private int fovCount;
        private double recipeProgress;
        private double totalFovProgress;
        private bool isAborted;
        private ProgressJobController controller;
        /// <summary>
        /// Starts as an empty string so that the Contains check in the setter never runs on null.
        /// </summary>
        private string currentActionText = "";

        #endregion
    }
}
