/*
 * Code-behind for a calibration settings control placed directly inside a Window, with the
 * attribute carrying its help text. Each constructor builds a CalibrationPropertiesViewModel, from
 * either a field viewer view model or a Field, and sets it as the DataContext. Apply commits the
 * view model's changes and then closes the parent window. Cancel closes the window without calling
 * CommitChanges.
 */
using System.Windows;
using System.Windows.Controls;
using ValbeVio.MainGUI.ViewModels;
using DravoNia.Imaging;
using DravoNia.Modeling.Documentation;

namespace ValbeVio.MainGUI.Views
{
    /// <summary>
    /// Interaction logic for CalibrationPropertiesViewer.xaml
    /// </summary>
    [DocumentationAttribute("Calibration Settings Dialog", Category = "Controls",
        Summary = "Control that allows the user to manage calibration for the current image.\r\n\r\n" + CALIBRATION_DIALOG_EXAMPLE,
        Actions = "\r\n" +
            "*XY Calibration\r\n" +
            "**Allows the user to set the x and y pixel resolution for the image.\r\n" +
            "**This will be reflected in the charts as well as the RDC.\r\n" +
            "**The available unit settings for XY resolution are the following:\r\n" +
            "***Uncalibration (Pixel)\r\n" +
            "***Nanometers (nm)\r\n" +
            "***MicroMeters (um)\r\n" +
            "***Milimeters (mm)\r\n" +
            "***Centimeters (cm)\r\n" +
            "***Meters (m)\r\n" +
            "***Inches (in)\r\n" +
            "\r\n" +
            "*Time Calibration\r\n" +
            "**Allows the user to set the time resolution for the image.\r\n" +
            "**This will be reflected in the charts as well as the RDC.\r\n" +
            "**The available unit settings for time resolution are the following:\r\n" +
            "***Uncalibrated (Frame)\r\n" +
            "***Microseconds (us)\r\n" +
            "***Miliseconds (ms)\r\n" +
            "***Seconds (s)\r\n" +
            "***Minutes (min)\r\n" +
            "***Hours (h)\r\n" +
            "\r\n" +
            "*Changing the calibration for a field list will edit all images in that field list.\r\n" +
            "\r\n" +
            "*Since the calibration dialog appears on load of an image that does not have calibration, there are two check box options that affect how the dialog appears and what the values are\r\n" +
            "**Save Settings: This setting saves the current values assigned in the calibration dialog, any time an image is loaded (without calibration) the calibration of the current settings will be applied to that image.\r\n" +
            "**Show on Load: This setting turns on and off the act of the dialog being shown on load of an image.\r\n" +
            "\r\n" +
            "*Apply button applies the current calibration values to the image.\r\n" +
            "*Cancel reverts the calibration settings that have been changed since the dialog was opened.\r\n",
        Misc = "\r\n" +
            "*This user control resides in the recognition frame.\r\n" +
            "*It is accessed by pressing the " + CALIBRATION_DIALOG_BUTTON + " from the status bar at the bottom of the frame.")]
    public partial class CalibrationPropertiesViewer : UserControl
    {
        // These constants are spliced into the attribute's Summary and Misc strings, which
        // attribute arguments allow only because they are compile-time constants.
        const string CALIBRATION_DIALOG_EXAMPLE = "[[File:CalibrationSettingsDialog.png]]";
        const string CALIBRATION_DIALOG_BUTTON = "[[File:CalibrationSettingsDialogButton.png]]";
        
        #region properties

        // The as-cast returns null if the DataContext has been replaced by another type.
        public CalibrationPropertiesViewModel ViewModel
        {
            get
            {
                return this.DataContext as CalibrationPropertiesViewModel;
            }
            set
            {
                this.DataContext = value;
            }
        }

        #endregion

        #region constructors

        public CalibrationPropertiesViewer(FieldViewerViewModel vm)
        {
            InitializeComponent();

            // The view model is assigned after the XAML content has been loaded.
            ViewModel = new CalibrationPropertiesViewModel(vm);
        }

        public CalibrationPropertiesViewer(Field field)
        {
            InitializeComponent();

            ViewModel = new CalibrationPropertiesViewModel(field);
        }

        #endregion

        void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            // Changes are committed before the window closes. The cast requires this control to be
            // the direct content of a Window: any other parent type throws InvalidCastException.
            this.ViewModel.CommitChanges();
            ((Window)this.Parent).Close();
        }

        // CommitChanges is not called here; only the window is closed, with the same requirement
        // on the parent.
        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            ((Window)this.Parent).Close();
        }
    }
}
