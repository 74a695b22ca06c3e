using ValbeVio.MainGUI.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DravoNia.Utility;
using DravoNia.Imaging;
using System.Windows;
using System.Linq.Expressions;
using static ValbeVio.MainGUI.Settings;
using DravoNia.Utility.Serialization;

namespace ValbeVio.MainGUI.ViewModels
{
    /// <summary>
    /// Edits distance and time units and scales for all fields of a viewer or for a single field,
    /// and writes them back on CommitChanges.
    /// </summary>
    public class CalibrationPropertiesViewModel : ViewModelBase
    {
        #region Data Members
            /// <summary>
            /// Gets the available units for x,y,z units as list of <see cref="DistanceUnit"/>.
            /// </summary>
            private ObservableCollection<DistanceUnit> xyUnits;

            /// <summary>
            /// Gets the selected units for x,y,z.
            /// </summary>
            private DistanceUnit selectedDistanceUnit;

            /// <summary>
            /// Gets the available time units.
            /// </summary>
            private ObservableCollection<TimeUnit> timeUnits;

            /// <summary>
            /// Gets the selected time unit.
            /// </summary>
            private TimeUnit selectedTimeUnit;

            /// <summary>
            /// Gets the scale value in relation to the base xy resolution i.e. 1.0 microns per pixel.
            /// </summary>
            private double xyScaleValue = 1.0;

            /// <summary>
            /// Gets the scale value in relation to the base z resolution i.e. 1.0 microns per pixel.
            /// </summary>
            private double zScaleValue = 1.0;

            /// <summary>
            /// Gets the scale value in relation to the time resolution i.e. 1.0 milli-seconds per frame/pixel.
            /// </summary>
            private double timeScaleValue = 1.0;

            /// <summary>
            /// The field being edited.
            /// </summary>
            private FieldViewerViewModel dataModel;
            /// <summary>
            /// Only one of dataModel and fieldToEdit is set, depending on the constructor;
            /// CommitChanges writes to whichever it is.
            /// </summary>
            private Field fieldToEdit;

            /// <summary>
            /// The saved values
            /// </summary>
            private List<FourRes> SavedValues;

            /// <summary>
            /// Distance units that should not be shown.
            /// </summary>
            private DistanceUnit[] NonShownUnits = new DistanceUnit[] { DistanceUnit.Pixel, DistanceUnit.Scan, DistanceUnit.Tile, DistanceUnit.Time };
        #endregion

        #region Constructors
            /// <summary>
            /// Initializes a new instance of the <see cref="CalibrationPropertiesViewModel"/> class.
            /// </summary>
            public CalibrationPropertiesViewModel(FieldViewerViewModel vm)
            {
                dataModel = vm;

                SavedValues = new List<FourRes>();
                // Stores each field's base resolution when the dialog opens.
                foreach (var f in dataModel.FieldSource.List.Fields)
                {
                    SavedValues.Add(f.BaseRes);
                }

                // Populate available xy units
                xyUnits = new ObservableCollection<DistanceUnit>();
                foreach (DistanceUnit d in Enum.GetValues(typeof(DistanceUnit)))
                {
                    if (!NonShownUnits.Contains(d))
                    {
                        xyUnits.Add(d);
                    }
                }

                // Populate available time units
                timeUnits = new ObservableCollection<TimeUnit>();
                foreach (TimeUnit t in Enum.GetValues(typeof(TimeUnit)))
                {
                    timeUnits.Add(t);
                }

                // The first field's values fill the dialog; a viewer with no fields keeps the 1.0
                // defaults.
                UpdateCurrentlySelectedItemsAndValues(dataModel);
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="CalibrationPropertiesViewModel"/> class.
            /// </summary>
            public CalibrationPropertiesViewModel(Field field)
            {
                this.dataModel = null;
                this.fieldToEdit = field;

                // This list stays empty for a single field.
                SavedValues = new List<FourRes>();

                // Populate available xy units
                xyUnits = new ObservableCollection<DistanceUnit>();
                foreach (DistanceUnit d in Enum.GetValues(typeof(DistanceUnit)))
                {
                    if (!NonShownUnits.Contains(d))
                    {
                        xyUnits.Add(d);
                    }
                }

                // Populate available time units
                timeUnits = new ObservableCollection<TimeUnit>();
                foreach (TimeUnit t in Enum.GetValues(typeof(TimeUnit)))
                {
                    timeUnits.Add(t);
                }

                UpdateCurrentlySelectedItemsAndValues();
            }
        #endregion

        #region Properties (Exposed as UX DataBound Values)
            /// <summary>
            /// Gets or sets the XyUnits.
            /// </summary>
            public ObservableCollection<DistanceUnit> XyUnits
            {
                get { return xyUnits; }
                set { xyUnits = value; }
            }

            /// <summary>
            /// Gets or sets the TimeUnits.
            /// </summary>
            public ObservableCollection<TimeUnit> TimeUnits
            {
                get { return timeUnits; }
                set { timeUnits = value; }
            }

            /// <summary>
            /// Gets a value indicating whether [time up down enabled].
            /// </summary>
            public Boolean TimeValueUpDownEnabled
            {
                // With Frames the time scale is fixed at 1.0, so its control is disabled.
                get { return selectedTimeUnit != TimeUnit.Frames; }
            }

            /// <summary>
            /// Gets a value indicating whether [distance up down enabled].
            /// </summary>
            public Boolean DistanceValueUpDownEnabled
            {
                // With Pixel the xy scale is fixed at 1.0, so its control is disabled.
                get { return selectedDistanceUnit != DistanceUnit.Pixel; }
            }

            /// <summary>
            /// Gets or sets a value indicating whether or not to show this dialog box when the map/bead analysis windows open.
            /// </summary>
            public Boolean ShowOnLoad
            {
                // Reads and writes shared settings, so the change reaches every dialog that uses
                // them.
                get { return Settings.ShowCalibrationOnLoad; }
                set
                {
                    if (Settings.ShowCalibrationOnLoad != value)
                    {
                        Settings.ShowCalibrationOnLoad = value;
                        OnPropertyChanged("ShowOnLoad");
                    }
                }
            }

            /// <summary>
            /// Gets or sets a value indicating whether to save the settings across user sessions.
            /// </summary>
            public Boolean SaveSettings
            {
                get { return Settings.SaveCalibratedSettings; }
                set
                {
                    if (Settings.SaveCalibratedSettings != value)
                    {
                        Settings.SaveCalibratedSettings = value;
                        OnPropertyChanged("SaveSettings");
                    }
                }
            }

            /// <summary>
            /// Gets or sets the time scale value.
            /// </summary>
            public double TimeScaleValue
            {
                get { return timeScaleValue; }
                set
                {
                    if (this.timeScaleValue != value)
                    {
                        this.timeScaleValue = value;
                        OnPropertyChanged("TimeScaleValue");
                    }
                }
            }

            /// <summary>
            /// Gets or sets the z scale value.
            /// </summary>
            public double ZScaleValue
            {
                get
                {
                    return this.zScaleValue;
                }
                set
                {
                    // Changes at or below double.Epsilon do not count, so no notification is
                    // raised for them.
                    if (Math.Abs(value - this.zScaleValue) > double.Epsilon)
                    {
                        this.zScaleValue = value;
                        OnPropertyChanged("ZScaleValue");
                    }
                }
            }

            /// <summary>
            /// Gets or sets the xy scale value.
            /// </summary>
            public double XyScaleValue
            {
                get
                {
                    return this.xyScaleValue;
                }
                set
                {
                    if (this.xyScaleValue != value)
                    {
                        this.xyScaleValue = value;
                        OnPropertyChanged("XyScaleValue");
                    }
                }
            }

            /// <summary>
            /// Gets or sets the selected distance unit.
            /// </summary>
            public DistanceUnit SelectedDistanceUnit
            {
                get
                {
                    return this.selectedDistanceUnit;
                }
                set
                {
                    if (selectedDistanceUnit != value)
                    {
                        this.selectedDistanceUnit = value;
                        // The scale is reset before the notifications below so the bound scale box
                        // updates too.
                        if (this.selectedDistanceUnit == DistanceUnit.Pixel)
                        {
                            // If the selected distance unit is pixels
                            // force the scale values to 1.0

                            XyScaleValue = 1.0;
                        }

                        // Update the bindings
                        OnPropertyChanged("SelectedDistanceUnit");
                        OnPropertyChanged("DistanceValueUpDownEnabled");
                    }
                }
            }

            /// <summary>
            /// Gets or sets the selected time unit.
            /// </summary>
            public TimeUnit SelectedTimeUnit
            {
                get
                {
                    return this.selectedTimeUnit;
                }
                set
                {
                    if (selectedTimeUnit != value)
                    {
                        this.selectedTimeUnit = value;
                        // The time scale is reset to 1.0 before the notifications below, as with
                        // pixels for distance.
                        if (selectedTimeUnit == TimeUnit.Frames)
                        {
                            // If the selected time unit is frames
                            // force the scale value to 1.0
                            TimeScaleValue = 1.0;
                        }

                        // Update the bindings
                        OnPropertyChanged("SelectedTimeUnit");
                        OnPropertyChanged("TimeValueUpDownEnabled");
                    }
                }
            }
        #endregion

        #region Methods
            /// <summary>
            /// Update the values of the currently selected variables.
            /// </summary>
            private void UpdateCurrentlySelectedItemsAndValues(FieldViewerViewModel vm)
            {
                if (vm.FieldSource.List.Fields.Count > 0)
                {
                    FourRes checkRes = vm.FieldSource.List.Fields[0].BaseRes;
                    // Scales are set before their units, so a Pixel or Frames unit then overrides
                    // the loaded scale with 1.0.
                    XyScaleValue = checkRes.XRes;
                    SelectedDistanceUnit = checkRes.XYUnit;
                    ZScaleValue = checkRes.ZRes;
                    TimeScaleValue = checkRes.TRes;
                    SelectedTimeUnit = checkRes.TUnit;
                }
            }

            /// <summary>
            /// Update the values of the currently selected variables.
            /// </summary>
            private void UpdateCurrentlySelectedItemsAndValues()
            {
                // Without a field the dialog keeps its 1.0 defaults.
                if (fieldToEdit != null)
                {
                    FourRes checkRes = fieldToEdit.BaseRes;
                    XyScaleValue = checkRes.XRes;
                    SelectedDistanceUnit = checkRes.XYUnit;
                    ZScaleValue = checkRes.ZRes;
                    TimeScaleValue = checkRes.TRes;
                    SelectedTimeUnit = checkRes.TUnit;
                }
            }

            /// <summary>
            /// Pushes current local variables, the values shown by the viewer, etc., to the
            /// data models, fields, etc.
            /// </summary>
            private void PushCurrentAllValuesToFields()
            {
                if (dataModel != null)
                {
                    // In viewer mode the values go through the viewer's properties rather than
                    // being written into the fields directly.
                    dataModel.TimeUnitScale = TimeScaleValue;
                    dataModel.XYUnitScale = XyScaleValue;
                    dataModel.ZUnitScale = ZScaleValue;
                    dataModel.XYUnit = SelectedDistanceUnit;
                    dataModel.TimeUnit = SelectedTimeUnit;
                }
                else
                {
                    // X and Y share the xy scale; the second unit is always Pixel.
                    fieldToEdit.BaseRes = new FourRes(XyScaleValue, XyScaleValue, ZScaleValue, TimeScaleValue,
                                                   SelectedDistanceUnit, DistanceUnit.Pixel, SelectedTimeUnit);
                }

                // Values are kept for later sessions only when SaveSettings is on.
                if (SaveSettings)
                {
                    SaveSettingsToApplicationStateModel();
                }
            }

            /// <summary>
            /// Saves the settings to application state model.
            /// </summary>
            private void SaveSettingsToApplicationStateModel()
            {
                ApplicationStateModel.SavedTValue = TimeScaleValue;
                ApplicationStateModel.SavedTimeUnit = SelectedTimeUnit;
                ApplicationStateModel.SavedXyValue = XyScaleValue;
                ApplicationStateModel.SavedDistanceUnit = SelectedDistanceUnit;
                ApplicationStateModel.SavedZValue = ZScaleValue;
            }

            /// <summary>
            /// Commits the changes.
            /// </summary>
            public void CommitChanges()
            {
                // Nothing is written back until this is called, so closing the dialog without it
                // leaves fields unchanged.
                PushCurrentAllValuesToFields();
            }
        #endregion
    }
}
