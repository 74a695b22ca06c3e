/*
 * A WPF panel that shows and edits the track display settings held by a RecognitionFrame. init
 * copies the frame's settings into the controls, and the event handlers write user changes back to
 * the frame. The slider and the visible-length combo are kept in step. A slider value at its
 * maximum means window size -1 ("All"), and one at its minimum means 0 ("Current"). Assigning a
 * frame, through the constructor or DataModel, runs init and subscribes to two static events that
 * refresh the panel. Dispose removes those subscriptions and commits the gallery's tracks
 * controller to XML.
 */
using System;
using Action = System.Action;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Imaging;
using ValbeVio.MainGUI.Views;

using DravoNia.Recipe;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using ValbeVio.MainGUI.Modules;
using DravoNia.Utility;

namespace ValbeVio.SVAnalysis.Controls
{
    /// <summary>
    /// Interaction logic for TrackDisplayOptions.xaml
    /// </summary>
    [SpecAttribute(70)]
    [SpecAttribute(71)]
    public partial class TrackDisplayOptions : UserControl, IFloatingEditor, IDisposable
    {
        /// <summary>
        /// Every handler and init step reads or writes this frame. The parameterless constructor
        /// leaves it null until DataModel is assigned.
        /// </summary>
        private RecognitionFrame rframe;
        private bool initialized = false;

        /// <summary>
        /// A map entry's position in this list is the value stored in TrajectoryShowLocationMap
        /// through SelectedIndex.
        /// </summary>
        private static readonly string[] LocationMapItems = new string[] { "None", "First", "Last", "Gated" };
        /// <summary>
        /// These are the slider's snap points, in ascending order. Only those below the gallery's
        /// MaxSpan are used. The visible-length combo lists "Current", then those values, then
        /// "All", so combo index i from 1 up maps to CommonTickValues[i-1].
        /// </summary>
        private static readonly double[] CommonTickValues =
        {
            1, 2, 3, 4, 5,
            10, 20, 50, 100, 200, 400, 800, 1600, 3200, 6400, 12800
        };

        #region Constructors

        public TrackDisplayOptions()
        {
            InitializeComponent();
            this.hookupEvents(true);
        }

        /// <summary>
        /// The frame is stored before init runs, because init reads every setting from it.
        /// </summary>
        public TrackDisplayOptions(RecognitionFrame rf)
        {
            rframe = rf;
            InitializeComponent();
            this.init();

            hookupFieldChange(rf);
        }
        #endregion

        /// <summary>
        /// The frame is subscribed only when it and its Viewer are both non-null. With no viewer,
        /// the panel does not refresh on field loads or recipe application.
        /// </summary>
        void hookupFieldChange(RecognitionFrame rf)
        {
            if (rf != null && rf.Viewer != null)
            {
                // The handler is removed before it is added, so repeated calls, such as each
                // DataModel assignment, leave only one subscription. These are static events, so
                // the subscription is removed in Dispose.
                ApplicationStateModel.CQFieldsLoaded -= ApplicationStateModel_CQFieldsLoaded;
                ApplicationStateModel.CQFieldsLoaded += ApplicationStateModel_CQFieldsLoaded;

                SVModule.AfterApplyRecipeToField -= SVInterface_AfterApplyRecipeToField;
                SVModule.AfterApplyRecipeToField += SVInterface_AfterApplyRecipeToField;
            }
        }

        void SVInterface_AfterApplyRecipeToField(object sender, EventArgs e)
        {
            // The static event may be raised on another thread. Invoke runs the checkbox setup
            // synchronously on the UI thread, because it touches controls.
            if (!this.Dispatcher.CheckAccess())
                this.Dispatcher.Invoke(new Action(initCheckboxShowPolar));
            else
                initCheckboxShowPolar();
        }

        void ApplicationStateModel_CQFieldsLoaded(object sender, EventArgs e)
        {
            // A size of -1 makes init put the slider at its maximum, so a newly loaded set of
            // fields starts showing whole tracks.
            if (rframe != null)
                rframe.TrajectoryWindowSize = -1;   // reset trajectory size

            init();     // update global GUI from new RF
        }

        /// <summary>
        /// Structures to display a category of measure
        /// </summary>
        public void init()
        {
            // The handlers are detached first so that setting slider values and combo selections
            // here does not write back into the frame. Without this, raising the slider's Maximum
            // would fire ValueChanged, and the frame's window size would be overwritten before it
            // is read.
            hookupEvents(false);
            initTrackVisibilitySlider();
            refreshThicknessRectStyles();
            refreshAnchorStyles();
            refreshFadeStyles();
            initCheckboxShowTracks();
            initCheckboxGatedOnly();
            initCheckboxLinkLineage();
            initCheckboxShowPolar();
            initComboBoxShowContacts();
            initAndSetLocationMap();
            initComboBoxColoring();
            initialized = true;
            hookupEvents(true);
        }
        /// <summary>
        /// The selected index is taken as the enum's numeric value. This matches the list only when
        /// the enum values run 0, 1, 2… in order.
        /// </summary>
        private void initComboBoxShowContacts()
        {
            ComboBox_ShowContacts.ItemsSource = Enum.GetValues(typeof(ContactDisplayShape));
            ComboBox_ShowContacts.SelectedIndex = (int)rframe.TrajectoryShowContactsShape;
        }
        /// <summary>
        /// only the first four coloring modes are offered for the MC configuration
        /// </summary>
        private void initComboBoxColoring()
        {
            // Under MC the four entries are added only on the first init, because init runs again
            // on each field load or DataModel assignment. If the stored coloring is 4 or higher,
            // it is reset to ByRandom so the index stays inside the list. For example, a stored 5
            // gives Count 4 <= 5, so the coloring becomes ByRandom.
            if (GlobalInfo.ProductConfiguration == ProductConfig.MC)
            {
                if (ComboBox_Coloring.Items.Count == 0)
                {
                    ComboBox_Coloring.Items.Add(TrackColoringMode.ByDirection);
                    ComboBox_Coloring.Items.Add(TrackColoringMode.ByLocalMeanSpeed);
                    ComboBox_Coloring.Items.Add(TrackColoringMode.ByFullTrackMeanSpeed);
                    ComboBox_Coloring.Items.Add(TrackColoringMode.ByRandom);
                    // some stale rf from single BPAE
                    if (ComboBox_Coloring.Items.Count <= (int)rframe.TrajectoryColoring)
                        rframe.TrajectoryColoring = TrackColoringMode.ByRandom;
                }
            }
            else
            {
                ComboBox_Coloring.ItemsSource = Enum.GetValues(typeof(TrackColoringMode));
            }
            ComboBox_Coloring.SelectedIndex = (int)rframe.TrajectoryColoring;
        }


        private void initCheckboxShowTracks()
        {
            CheckboxShowTracksOutsideOfTimeframe.IsChecked = rframe.TrajectoryShowAll;
        }

        private void initCheckboxGatedOnly()
        {
            checkBox_ShowOnlyGated.IsChecked = rframe.TrajectoryShowGatedOnly;
        }

        private void initCheckboxLinkLineage()
        {
            CheckBox_LinkLineageSelection.IsChecked = rframe.TrajectoryLinkLineageSelection;
        }

        private void initCheckboxShowPolar()
        {
            // The box is shown only with a support licence. It is enabled only when polar extrema
            // measures exist, and it is checked when the frame does not hide minima and maxima.
            Checkbox_ShowPolarCoordinates.Visibility = (Settings.IsSupportLicensed ? 
                Visibility.Visible : Visibility.Hidden);

            // find first valid trajectory to see if polar measures are enabled.
            bool enabled = false;
            Field fi = rframe.ActiveFov;
            if (fi != null)
            { 
                // Only this single head's measure names are searched. With no active field or no
                // head, the box stays disabled.
                Feature trackHead = fi.GetArbitraryTrajectoryHead();
                if (trackHead != null)
                {
                    var mnames = DataManager.Instance.GetAllMeasures(trackHead);
                    foreach (var mname in mnames)
                    {
                        if (mname.Contains("Polar Local Max Radii") ||
                            mname.Contains("Polar Local Min Radii"))
                        {
                            enabled = true;
                            break;
                        }
                    }
                }
            }
            Checkbox_ShowPolarCoordinates.IsEnabled = enabled;
            Checkbox_ShowPolarCoordinates.IsChecked = !rframe.TrajectoryHideMinamaMaxima;
        }

        private void initTrackVisibilitySlider()
        {
            // the slider covers: 1, 2, 3, 4, 5, 10, 20, 50, 100, 200, 400, 800, 1600, 3200, 6400, 12800

            Slider s = TrackVisibilityLength;

            // Maximum is set before Value, because Value must lie in the slider's range. Stored
            // sizes map as follows: -1 puts the slider at Maximum, 0 at Minimum, and any other
            // value is used as it is.
            s.Maximum = rframe.Gallery.MaxSpan;
            s.Minimum = 0;

            if (rframe.TrajectoryWindowSize == -1)
                s.Value = s.Maximum; // all
            else if (rframe.TrajectoryWindowSize == 0)
                s.Value = s.Minimum; // current
            else
                s.Value = rframe.TrajectoryWindowSize;

            //compute common intermediate values
            DoubleCollection tickValues = new DoubleCollection();
            // Only ticks strictly below Maximum are kept. For example, a MaxSpan of 60 keeps 1
            // through 50, eight values, and the maximum itself is reached through "All".
            for (int i = 0; i < CommonTickValues.Length; ++i)
            {
                if (CommonTickValues[i] < s.Maximum)
                    tickValues.Add(CommonTickValues[i]);
            }

            s.Ticks = tickValues;
            s.IsSnapToTickEnabled = true;

            // also add the values to the combo
            ComboBox_VisibleLength.Items.Clear();

            // current:  0
            ComboBox_VisibleLength.Items.Add("Current"); 

            // The values are added as doubles so that UpdateVisibilityWindowLabel can select them
            // by setting SelectedItem to the slider's double value.
            foreach (double v in tickValues)
            {
                double vv = (double)v;
                ComboBox_VisibleLength.Items.Add(vv);
            }

            // all: max
            ComboBox_VisibleLength.Items.Add("All");

            // The combo was just refilled and has no entry selected, so this call leaves the
            // slider alone. The label update then picks the combo entry that matches the slider.
            UpdateComboBoxVisibleLength();

            UpdateVisibilityWindowLabel();
        }

        /// <summary>
        /// Only these six handlers are toggled here. Calls should alternate between on and off,
        /// because two on calls in a row would attach each handler twice.
        /// </summary>
        public void hookupEvents(bool on)
        {

            if (on)
            {
                ComboBox_VisibleLength.SelectionChanged += this.ComboBox_VisibleLength_SelectionChanged;
                TrackVisibilityLength.ValueChanged += this.TrackVisibilityLength_ValueChanged;
                ComboBox_ShowContacts.SelectionChanged += this.ComboBox_ShowContacts_SelectionChanged;
                ComboBox_Coloring.SelectionChanged += this.ComboBox_Coloring_SelectionChanged;
                Checkbox_ShowPolarCoordinates.Checked += this.Checkbox_ShowPolarCoordinates_Checked;
                Checkbox_ShowPolarCoordinates.Unchecked += this.Checkbox_ShowPolarCoordinates_Unchecked;
            }
            else
            {
                ComboBox_VisibleLength.SelectionChanged -= this.ComboBox_VisibleLength_SelectionChanged;
                TrackVisibilityLength.ValueChanged -= this.TrackVisibilityLength_ValueChanged;
                ComboBox_ShowContacts.SelectionChanged -= this.ComboBox_ShowContacts_SelectionChanged;
                ComboBox_Coloring.SelectionChanged -= this.ComboBox_Coloring_SelectionChanged;
                Checkbox_ShowPolarCoordinates.Checked -= this.Checkbox_ShowPolarCoordinates_Checked;
                Checkbox_ShowPolarCoordinates.Unchecked -= this.Checkbox_ShowPolarCoordinates_Unchecked;
            }
        }

        private void initAndSetLocationMap()
        {
            if (ComboBox_Coloring.Items.Count == 0)
            {
                // Under MC the "Gated" entry is left out, so valid stored indices there are 0 to
                // 2.
                for (int i = 0; i < LocationMapItems.Length; i++)
                    if (!(GlobalInfo.ProductConfiguration == ProductConfig.MC && LocationMapItems[i].ToString().StartsWith("Gated")))
                        ComboBox_LocationMap.Items.Add(LocationMapItems[i]);
            }

            // The stored value is used directly as the index into the filtered list.
            if (rframe.TrajectoryShowLocationMap == 0)
                ComboBox_LocationMap.SelectedIndex = 0;
            else
                ComboBox_LocationMap.SelectedIndex = rframe.TrajectoryShowLocationMap;
        }

        #region Appearance setters
        /// <summary>
        /// The selected thickness is shown by swapping the selected and unselected rectangle styles
        /// from the control's resources.
        /// </summary>
        private void refreshThicknessRectStyles()
        {
            if (rframe.ShowThinTrack)
            {
                ThickTrack.Style = (Style)Resources["UnselectedRectangle"];
                ThinTrack.Style = (Style)Resources["SelectedRectangle"];
            }
            else
            {
                ThickTrack.Style = (Style)Resources["SelectedRectangle"];
                ThinTrack.Style = (Style)Resources["UnselectedRectangle"];
            }
        }

        private void refreshAnchorStyles()
        {
            // reset image styles to be unselected
            BorderAnchorHidden.Style = (Style)Resources["BorderUnselected"];
            BorderAnchorsActive.Style = (Style)Resources["BorderUnselected"];
            BorderAnchorsVisible.Style = (Style)Resources["BorderUnselected"];

            // All three borders are reset first, so only the active mode ends up highlighted. A
            // value outside these three cases leaves none of them selected.
            switch (rframe.TrajectoryHideAnchors)
            {
                case TrackingAnchorDisplayMode.Hide:
                    BorderAnchorHidden.Style = (Style)Resources["BorderSelected"];
                    break;
                case TrackingAnchorDisplayMode.Active:
                    BorderAnchorsActive.Style = (Style)Resources["BorderSelected"];
                    break;
                case TrackingAnchorDisplayMode.Show:
                    BorderAnchorsVisible.Style = (Style)Resources["BorderSelected"];
                    break;
            }
        }

        /// <summary>
        /// One of the two borders is always selected, following the boolean fade flag.
        /// </summary>
        private void refreshFadeStyles()
        {
            // reset image styles to be unselected
            BorderSolidTrack.Style = (Style)Resources["BorderUnselected"];
            BorderFadedTrack.Style = (Style)Resources["BorderUnselected"];

            if (rframe.TrajectoryFadeOut)
                BorderFadedTrack.Style = (Style)Resources["BorderSelected"];
            else
                BorderSolidTrack.Style = (Style)Resources["BorderSelected"];
        }

        #endregion

        private void ThickTrack_MouseDown(object sender, MouseButtonEventArgs e)
        {
            rframe.ShowThinTrack = false;
            refreshThicknessRectStyles();
        }

        private void ThinTrack_MouseDown(object sender, MouseButtonEventArgs e)
        {
            rframe.ShowThinTrack = true;
            refreshThicknessRectStyles();
        }

        private void CheckboxShowTracksOutsideOfTimeframe_Checked(object sender, RoutedEventArgs e)
        {
            rframe.TrajectoryShowAll = true;
        }

        private void CheckboxShowTracksOutsideOfTimeframe_Unchecked(object sender, RoutedEventArgs e)
        {
            rframe.TrajectoryShowAll = false;
        }

        private void ImageAnchorHidden_MouseDown(object sender, MouseButtonEventArgs e)
        {
            rframe.TrajectoryHideAnchors = TrackingAnchorDisplayMode.Hide;
            refreshAnchorStyles();
        }

        private void ImageAnchorsActive_MouseDown(object sender, MouseButtonEventArgs e)
        {
            rframe.TrajectoryHideAnchors = TrackingAnchorDisplayMode.Active;
            refreshAnchorStyles();
        }

        private void ImageAnchorsVisible_MouseDown(object sender, MouseButtonEventArgs e)
        {
            rframe.TrajectoryHideAnchors = TrackingAnchorDisplayMode.Show;
            refreshAnchorStyles();
        }

        private void button_visibleLength_All_Click(object sender, RoutedEventArgs e)
        {
            // The update is called directly because ValueChanged does not fire when the slider is
            // already at this value, and the frame still needs the size written.
            TrackVisibilityLength.Value = TrackVisibilityLength.Maximum;
            UpdateTrackVisibiltyBasedOnSlider();
        }

        private void button_visibleLength_1_Click(object sender, RoutedEventArgs e)
        {
            TrackVisibilityLength.Value = 1;
            UpdateTrackVisibiltyBasedOnSlider();
        }

        private void ComboBox_LocationMap_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The frame is written only when the index differs from the stored value.
            if (rframe.TrajectoryShowLocationMap != ComboBox_LocationMap.SelectedIndex)
                rframe.TrajectoryShowLocationMap = ComboBox_LocationMap.SelectedIndex;
        }

        private void ComboBox_Coloring_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The index becomes the enum value. Under MC, the four listed modes therefore match
            // only if they are the enum's first four values, as the summary of
            // initComboBoxColoring states.
            if ((int)rframe.TrajectoryColoring != ComboBox_Coloring.SelectedIndex)
                rframe.TrajectoryColoring = (TrackColoringMode)ComboBox_Coloring.SelectedIndex;
        }

        private void ComboBox_ShowContacts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((int)rframe.TrajectoryShowContactsShape != ComboBox_ShowContacts.SelectedIndex)
                rframe.TrajectoryShowContactsShape = (ContactDisplayShape)ComboBox_ShowContacts.SelectedIndex;
        }

        /// <summary>
        /// Moving the slider updates the frame, the label and the combo selection. The resulting
        /// combo SelectionChanged calls UpdateComboBoxVisibleLength, which finds the slider already
        /// matching and stops there.
        /// </summary>
        private void TrackVisibilityLength_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateTrackVisibiltyBasedOnSlider();
            UpdateVisibilityWindowLabel();
        }

        private void ComboBox_VisibleLength_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateComboBoxVisibleLength();
        }

        /// <summary>
        /// Handlers are detached and the tracks controller's state is committed to XML. The static
        /// event subscriptions are removed.
        /// </summary>
        public void Dispose()
        {
            // Control handlers are detached first, then the static events are released so the
            // disposed panel no longer refreshes. The tracks controller is committed only when a
            // frame and a gallery exist.
            hookupEvents(false);
            ApplicationStateModel.CQFieldsLoaded -= ApplicationStateModel_CQFieldsLoaded;
            SVModule.AfterApplyRecipeToField -= SVInterface_AfterApplyRecipeToField;

            if (rframe != null && rframe.Gallery != null)
            {
                rframe.Gallery.TracksController.commitToXML();
            }
        }

        #region Helper methods

        private void UpdateTrackVisibiltyBasedOnSlider()
        {
            // For example, with Maximum 60, a value of 60 stores -1, 0 stores 0, and 20 stores 20.
            // Snapping keeps values on whole ticks, so the int cast does not lose any part of the
            // value.
            if (TrackVisibilityLength.Value == TrackVisibilityLength.Maximum)
                rframe.TrajectoryWindowSize = -1;
            else if (TrackVisibilityLength.Value == TrackVisibilityLength.Minimum)
                rframe.TrajectoryWindowSize = 0;
            else
                rframe.TrajectoryWindowSize = (int)TrackVisibilityLength.Value;
        }

        private void UpdateVisibilityWindowLabel()
        {
            if (TrackVisibilityLength.Value == TrackVisibilityLength.Maximum)
            {
                label_VisibleLength.Content = "Track Visibility: All";
                // The last combo entry is "All" and index 0 is "Current", matching how
                // initTrackVisibilitySlider fills the list.
                ComboBox_VisibleLength.SelectedIndex = ComboBox_VisibleLength.Items.Count - 1;
            }
            else if (TrackVisibilityLength.Value == TrackVisibilityLength.Minimum)
            {
                label_VisibleLength.Content = "Track Visibility: Current";
                ComboBox_VisibleLength.SelectedIndex = 0;
            }
            else
            {
                label_VisibleLength.Content = "Track Visibility: " + TrackVisibilityLength.Value.ToString();
                ComboBox_VisibleLength.SelectedItem = TrackVisibilityLength.Value;
            }
        }

        private void UpdateComboBoxVisibleLength()
        {
            // Nothing is done when no entry is selected, or when the selection already matches the
            // slider. This keeps the slider and combo from updating each other in a loop. The
            // index bound keeps the array access in range. With MaxSpan 60, "All" is index 9, and
            // CommonTickValues[8] = 100 does not equal 60. The first check then fails, and the
            // "All" test that follows handles it.
            if (ComboBox_VisibleLength.SelectedIndex == -1 ||
                (ComboBox_VisibleLength.SelectedIndex != 0 && ComboBox_VisibleLength.SelectedIndex <= CommonTickValues.Length && TrackVisibilityLength.Value == CommonTickValues[ComboBox_VisibleLength.SelectedIndex - 1]) ||
                (ComboBox_VisibleLength.SelectedIndex == ComboBox_VisibleLength.Items.Count - 1 && TrackVisibilityLength.Value == TrackVisibilityLength.Maximum))
            { }
            else if (ComboBox_VisibleLength.SelectedIndex == ComboBox_VisibleLength.Items.Count - 1)
                TrackVisibilityLength.Value = TrackVisibilityLength.Maximum;
            else if (ComboBox_VisibleLength.SelectedIndex == 0)
                TrackVisibilityLength.Value = TrackVisibilityLength.Minimum;
            else
                TrackVisibilityLength.Value = CommonTickValues[ComboBox_VisibleLength.SelectedIndex - 1];
        }
        #endregion

        private void ComboBox_VisibleLength_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hovering gives the combo keyboard focus. The other three MouseEnter handlers do the
            // same for their own combos.
            ComboBox_VisibleLength.Focus();
        }

        private void ComboBox_Coloring_MouseEnter(object sender, MouseEventArgs e)
        {
            ComboBox_Coloring.Focus();
        }

        private void ComboBox_LocationMap_MouseEnter(object sender, MouseEventArgs e)
        {
            ComboBox_LocationMap.Focus();
        }

        private void ComboBox_ShowContacts_MouseEnter(object sender, MouseEventArgs e)
        {
            ComboBox_ShowContacts.Focus();
        }

        private void checkBox_ShowOnlyGated_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked is read, not assumed, so the Checked and Unchecked handlers share the same
            // body.
            rframe.TrajectoryShowGatedOnly = checkBox_ShowOnlyGated.IsChecked.Value;
        }

        private void checkBox_ShowOnlyGated_Unchecked(object sender, RoutedEventArgs e)
        {
            rframe.TrajectoryShowGatedOnly = checkBox_ShowOnlyGated.IsChecked.Value;
        }

        private void ImageSolidTrack_MouseDown(object sender, MouseButtonEventArgs e)
        {
            rframe.TrajectoryFadeOut = false;
            refreshFadeStyles();
        }

        private void ImageFadedTrack_MouseDown(object sender, MouseButtonEventArgs e)
        {
            rframe.TrajectoryFadeOut = true;
            refreshFadeStyles();
        }

        private void CheckBox_LinkLineageSelection_Checked(object sender, RoutedEventArgs e)
        {
            rframe.TrajectoryLinkLineageSelection = CheckBox_LinkLineageSelection.IsChecked.Value;
        }

        private void CheckBox_LinkLineageSelection_Unchecked(object sender, RoutedEventArgs e)
        {
            rframe.TrajectoryLinkLineageSelection = CheckBox_LinkLineageSelection.IsChecked.Value;
        }

        private void Checkbox_ShowPolarCoordinates_Unchecked(object sender, RoutedEventArgs e)
        {
            // The flag is inverted: a checked box means extrema are shown, so Hide is false.
            rframe.TrajectoryHideMinamaMaxima = !Checkbox_ShowPolarCoordinates.IsChecked.Value;
        }

        private void Checkbox_ShowPolarCoordinates_Checked(object sender, RoutedEventArgs e)
        {
            rframe.TrajectoryHideMinamaMaxima = !Checkbox_ShowPolarCoordinates.IsChecked.Value;
        }


        /// <summary>
        /// The root grid MainGrid is exposed to callers.
        /// </summary>
        public Grid BaseGrid { get { return MainGrid; } }


        /// <summary>
        /// The frame must be assigned before init reads it. hookupFieldChange removes each handler
        /// before adding it, so assigning the frame several times leaves a single subscription per
        /// event.
        /// </summary>
        public RecognitionFrame DataModel
        {
            get
            {
                return rframe;
            }
            set
            {
                rframe = value;
                this.init();
                hookupFieldChange(rframe);
            }
        }
    }
}
