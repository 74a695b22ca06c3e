using System;
using System.Windows;
using DravoNia.Utility;
using DravoNia.Utility.Values;

namespace ValbeVio.Presentation.ViewModels
{
    /// <summary>
    /// A representation of every option item that is contained within the
    /// application.  This includes items that may not be relevant for a particular
    /// procedure.
    /// </summary>
    public class WizardDisplaySettingsViewModel : ViewModelBase
    {
        #region Constants
        /// <summary>
        /// (String) The key for the ViewLevel property.
        /// </summary>
        public const String ViewLevelKey = "ViewLevel";
        /// <summary>
        /// (String) The key for the IsAdvancedView property.
        /// </summary>
        public const String IsAdvancedViewKey = "IsAdvancedView";
        /// <summary>
        /// (String) The key for the Minimum property.
        /// </summary>
        public const String MinimumKey = "Minimum";
        /// <summary>
        /// (String) The key for the Maximum property.
        /// </summary>
        public const String MaximumKey = "Maximum";
        /// <summary>
        /// (String) The key for the HasOptions property.
        /// </summary>
        public const String HasOptionsKey = "HasOptions";
        /// <summary>
        /// (String) The key for the HasViews property.
        /// </summary>
        public const String HasViewsKey = "HasViews";

        #endregion
        #region Instances
        #region Private Instances
        /// <summary>
        /// (ParameterVisibility) The value that tells us who can view (or interact with) this
        /// item.
        /// </summary>
        private ParameterVisibility viewLevel;
        /// <summary>
        /// (ParameterVisibility) The value that tells us who the minimum observer is.  This allows
        /// us to know what level of user is needed.
        /// </summary>
        private ParameterVisibility minimum = ParameterVisibility.Advanced;
        /// <summary>
        /// (ParameterVisibility) The value that tells us who the maximum observer is.  This allows
        /// us to know what level of user is needed.
        /// </summary>
        private ParameterVisibility maximum = ParameterVisibility.None;
        /// <summary>
        /// (bool) Determines whether or not there are any options, which 
        /// would mean that you need to display the view settings control.
        /// </summary>
        private bool hasOptions = false;
        #endregion
        #endregion

        #region Public Interface
        #region Public Properties
        /// <summary>
        /// (ParameterVisibility) The currently enabled view level.  Any change will be 
        /// instantly reflected by any element that is bound.
        /// </summary>
        public ParameterVisibility ViewLevel
        {
            get { return this.viewLevel; }
            set
            {
                if (this.viewLevel != value)
                {
                    this.viewLevel = value;
                    this.OnPropertyChanged(ViewLevelKey);
                }
            }
        }
        /// <summary>
        /// (bool) A boolean (as opposed to a bitmask) that lets us know
        /// if the advanced settings are currently visible.
        /// </summary>
        public bool IsAdvancedView
        {
            // Anything above Default counts as advanced, so levels past Advanced also read true.
            get { return ((int)this.viewLevel > (int)ParameterVisibility.Default); }
            set
            {
                if (this.IsAdvancedView != value)
                {
                    // Setting true gives Advanced and false gives Default, replacing any finer
                    // level set before.
                    this.ViewLevel = (value)
                        ? ParameterVisibility.Advanced
                        : ParameterVisibility.Default;
                    // ViewLevel has already raised its own change, so this adds the notice for the
                    // derived flag.
                    this.OnPropertyChanged(WizardDisplaySettingsViewModel.IsAdvancedViewKey);
                }
            }
        }
        /// <summary>
        /// (ParameterVisibility) The minimum view level that is available.  This
        /// can be used to determine if there are any options in a procedure.
        /// </summary>
        public ParameterVisibility Minimum
        {
            get { return this.minimum; }
            private set
            {
                if (this.minimum != value)
                {
                    this.minimum = value;
                    this.OnPropertyChanged(WizardDisplaySettingsViewModel.MinimumKey);
                }
            }
        }
        /// <summary>
        /// (ParameterVisibility) The maximum view level that is available.  This can
        /// be used to determine if there are any options in a procedure.
        /// </summary>
        public ParameterVisibility Maximum
        {
            get { return this.maximum; }
            private set
            {
                if (this.maximum != value)
                {
                    this.maximum = value;
                    this.OnPropertyChanged(WizardDisplaySettingsViewModel.MaximumKey);
                }
            }
        }
        /// <summary>
        /// (bool) Determines whether or not there are any options, which 
        /// would mean that you need to display the view settings control.
        /// </summary>
        public bool HasOptions
        {
            get { return this.hasOptions; }
            private set
            {
                if (this.hasOptions != value)
                {
                    this.hasOptions = value;
                    this.OnPropertyChanged(WizardDisplaySettingsViewModel.HasOptionsKey);
                }
            }
        }
        /// <summary>
        /// (bool) Determines whether or not there are any 
        /// visible elements in this procedure.
        /// </summary>
        public bool HasViews
        {
            // Maximum starts at None, so this stays false until RegisterView records a level above
            // None.
            get { return (this.minimum <= this.maximum && this.Maximum > ParameterVisibility.None); }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Registers a new visibility Value with this instance.  If
        /// the value is a new minimum or maximum, the accompanying
        /// property is changed and the event is fired.
        /// </summary>
        /// <param name="visibility">(ParameterVisibility) The limit to 
        /// test.</param>
        public void RegisterView(ParameterVisibility visibility)
        {
            // Minimum starts at Advanced and Maximum at None, so registrations widen the range
            // from there. For example, registering only Default lowers Minimum to Default and
            // raises Maximum to Default.
            if (this.Minimum > visibility) { this.Minimum = visibility; }
            if (this.Maximum < visibility) { this.Maximum = visibility; }
            // Sets the property, so a HasOptions change is raised when it differs. Options need two
            // distinct levels: registering only Default leaves Minimum equal to Maximum, so the
            // result is false.
            this.HasOptions = (this.Minimum != this.Maximum && this.Maximum != ParameterVisibility.None);
        }
        /// <summary>
        /// Tests to see if the passed value is within the scope defined by 
        /// this instance.
        /// </summary>
        /// <param name="visibility">The visibility value to test.</param>
        /// <returns>Whether or not the value is within the scope of this 
        /// object.</returns>
        public bool IsVisible(ParameterVisibility visibility)
        {
            // A level shows only if it is above None and no higher than both the registered
            // maximum and the current view level.
            return (this.HasViews && visibility > ParameterVisibility.None
                && visibility <= this.Maximum && visibility <= this.ViewLevel);
        }
        #endregion
        #endregion
    }
}
