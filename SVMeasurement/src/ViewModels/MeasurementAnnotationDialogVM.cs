/*
 * A dialog view model that lets the user pick a drawing shape, a measurement type allowed for that
 * shape, a name and a colour, then close with OK or Cancel. Changing the drawing type rebuilds the
 * list of allowed measurement types and, when the current type is not in it, switches to the first
 * allowed one. Setting a measurement type overwrites the name with that enum member's text. Both
 * commands set IsCanceled first and then raise RequestClosed, so whoever owns the dialog can close
 * it and read the result.
 */
using System;

using System.Linq;
using DravoNia.Utility;
using GalaSoft.MvvmLight.Command;
using ValbeVio.MainGUI.Utility.WPF;
using DravoNia.Imaging.Enums;
using System.Windows.Media;

namespace ValbeVio.SVMeasurement.ViewModels
{
    public class MeasurementAnnotationDialogVM : ViewModelBase, IRequestCloseViewModel
    {
        #region ctor
        public MeasurementAnnotationDialogVM()
        {
            setupCommands();
        }
        #endregion ctor

        #region Properties

        #region MeasurementValueTypes
        public const string MeasurementValueTypesPropertyName = "MeasurementTypes";
        /// <summary>
        /// Built fresh on every get. Rectangle gives five choices with Custom first, circle gives
        /// five with DistributionDensity first, line gives only Length, and any other drawing type
        /// gives an empty array. The first entry is the fallback that the SelectedDrawingType
        /// setter picks.
        /// </summary>
        public MeasurementType[] MeasurementTypes
        {
            get
            {
                switch (SelectedDrawingType)
                {
                    case MeasurementDrawingType.RectangleAnnotationRegion:
                        return new MeasurementType[] 
                        { MeasurementType.Custom, MeasurementType.Area, 
                            MeasurementType.AverageIntensity, 
                            MeasurementType.MaxIntensity, MeasurementType.MinIntensity };
                    case MeasurementDrawingType.CircleAnnotationRegion:
                        return new MeasurementType[] 
                        { MeasurementType.DistributionDensity, MeasurementType.Area, 
                            MeasurementType.AverageIntensity, 
                            MeasurementType.MaxIntensity, MeasurementType.MinIntensity };
                    case MeasurementDrawingType.LineAnnotationRegion:
                        return new MeasurementType[] 
                        { MeasurementType.Length };
                    default:
                        return new MeasurementType[0];
                }
            }
        } 
        #endregion MeasurementValueTypes

        #region DrawingValueTypes
        public const string DrawingTypePropertyName = "DrawingType";
        MeasurementDrawingType _selectedSelectedDrawingType;
        public MeasurementDrawingType SelectedDrawingType
        {
            get { return _selectedSelectedDrawingType; }
            // Both notifications go out before the measurement type is reconciled, so a bound list
            // shows the new choices first. For example, going from Rectangle with Area selected to
            // Line makes the list {Length}, where Area is missing, so the type becomes Length and
            // the name becomes "Length".
            set
            {
                if (_selectedSelectedDrawingType == value)
                {
                    return;
                }

                _selectedSelectedDrawingType = value;
                OnPropertyChanged(DrawingTypePropertyName);
                OnPropertyChanged(MeasurementValueTypesPropertyName);

                // An empty list, from a drawing type outside the three handled ones, leaves the
                // measurement type and name untouched.
                if (DravoNia.Utility.ArrayUtil.IsNullOrEmpty(MeasurementTypes))
                {
                    return;
                }

                // The type is still valid, so it is only re-announced. A bound selector whose item
                // source was just replaced can then pick it up again.
                if (MeasurementTypes.Contains(SelectedMeasurementType))
                {
                    OnPropertyChanged(SelectedMeasurementTypePropertyName);
                    return;
                }

                SelectedMeasurementType = MeasurementTypes.First();
            }
        } 
        #endregion DrawingValueTypes

        #region SelectedMeasurementType
        public const string SelectedMeasurementTypePropertyName = "SelectedMeasurementType";
        MeasurementType _selectedMeasurementType;
        public MeasurementType SelectedMeasurementType
        {
            get { return _selectedMeasurementType; }
            set
            {
                if (_selectedMeasurementType == value)
                {
                    return;
                }

                _selectedMeasurementType = value;
                OnPropertyChanged(SelectedMeasurementTypePropertyName);
                // Any name the user typed is replaced here. Set the type before the name if both
                // must be kept.
                MeasurementName = _selectedMeasurementType.ToString();
            }
        } 
        #endregion SelectedMeasurementType

        #region MeasurementName
        public const string MeasurementNamePropertyName = "MeasurementName";
        /// <summary>
        /// The name stays at this value until a measurement type different from the field's initial
        /// value is assigned, because an equal value returns early.
        /// </summary>
        private const string _defaultName = "Unititled";
        private string _measurementName = _defaultName;
        public string MeasurementName
        {
            get
            {
                return _measurementName;
            }
            set
            {
                if (_measurementName == value) return;

                _measurementName = value;
                OnPropertyChanged(MeasurementNamePropertyName);
            }
        } 
        #endregion MeasurementName

        #region ToolColors
        public const string SelectedColorPropertyName = "SelectedColor";
        Color _selectedColor = Colors.LightSeaGreen;
        public Color SelectedColor
        {
            set
            {
                if (_selectedColor == value)
                {
                    return;
                }

                _selectedColor = value;
                OnPropertyChanged(SelectedColorPropertyName);
            }
            get { return _selectedColor; }
        } 
        #endregion ToolColors

        /// <summary>
        /// This is false until Cancel runs. Each command sets it before raising RequestClosed, so
        /// handlers see the final value.
        /// </summary>
        public bool IsCanceled { get; private set; }

        #endregion Properties

        #region Command
        /// <summary>
        /// Runs from the constructor, so both commands exist before any view binds to them.
        /// </summary>
        void setupCommands()
        {
            CancelCmd = new RelayCommand(() =>
                {
                    IsCanceled = true;
                    RequestClose();
                });

            OkCmd = new RelayCommand(() =>
                {
                    IsCanceled = false;
                    RequestClose();
                });
        }

        public RelayCommand CancelCmd { get; private set; }

        public RelayCommand OkCmd { get; private set; }
        #endregion Command

        #region IRequestCloseViewModel Members

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        public void RequestClose()
        {
            if (RequestClosed != null)
            {
                RequestClosed(this, EventArgs.Empty);
            }
        }

        public event EventHandler RequestClosed;

        #endregion
    }
}
