/*
 * Enumerations naming the wizards, their sub-steps, procedure control kinds, navigation buttons,
 * navigation bar positions and operating modes, plus a small class holding an enhancement wizard's
 * state.
 */
using System.ComponentModel;
using System.Windows.Forms;
using ValbeVio.MainGUI.Commands;

namespace SVCell.TelmeRen
{
    /// <summary>
    /// Represents the different wizards available.
    /// </summary>
    public enum WizardType
    {
        /// <summary>
        /// Each Description attribute carries the display name of its wizard, readable through
        /// System.ComponentModel.
        /// </summary>
        [Description("Application Wizard")]
        Application,
        [Description("Decision Wizard")]
        Decision,
        [Description("Enhancement Wizard")]
        Enhancement,
        [Description("Measurement Wizard")]
        Measurement,
        [Description("Tracking Wizard")]
        Tracking,
        [Description("Partition Wizard")]
        Partition,
        [Description("Segmentation Wizard")]
        Segmentation,
    };

    public enum SubwizardType
    {
        SelectFOV,
        PreProcessing,
        SoftMatching,
        ConfMapEnhancement,
        Thresholding,
        PostProcessing,
        Default,
    }

    /// <summary>
    /// ProcedureControlFactory stores the last requested value and prints its name in header
    /// titles.
    /// </summary>
    public enum ProcedureControlType
    {
        Segmentation,
        Partition,
    }

    public enum ButtonType
    {
        Back,
        Next,
        Cancel,
        Help,
    }

    public enum NavBarType
    {
        FirstPage,
        Default,
        LastPage,
    }

    public enum WizardMode
    {
        StandAlone,
        TeachingMode,
        UpdateMode,
        ReviewOnlyMode,
        EditMode,
        AutoMode,
        ApplicationWizardUpdate,
    };

    /// <summary>
    /// Pairs whether the recipe is new with the mode the wizard runs in.
    /// </summary>
    class EnhancementWizardState
    {
        public bool IsNewRecipe { get; set; } 

        public WizardMode ViewMode { get; set; }
    }

}
