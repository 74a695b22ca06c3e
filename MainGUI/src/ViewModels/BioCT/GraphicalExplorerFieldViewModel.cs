using System;
using ValbeVio.MainGUI.Model.BioCT;
using DravoNia.Utility;
using System.Windows;
using System.ComponentModel;

namespace ValbeVio.MainGUI.ViewModels.BioCT
{
    /// <summary>
    /// Describes how a field should be displayed.
    /// </summary>
    public class GraphicalExplorerFieldViewModel : ViewModelBase
    {
        #region Keys for properties

        /// <summary>
        /// A marker to catch any property change for the <see cref="DisplayWidth"/> property.
        /// </summary>
        public const string DisplayWidthKey = "DisplayWidth";

        /// <summary>
        /// A marker to catch any property change for the <see cref="DisplayHeight"/> property.
        /// </summary>
        public const string DisplayHeightKey = "DisplayHeight";

        /// <summary>
        /// A marker to catch any property change for the <see cref="DisplayX"/> property.
        /// </summary>
        public const string DisplayXKey = "DisplayX";

        /// <summary>
        /// A marker to catch any property change for the <see cref="DisplayY"/> property.
        /// </summary>
        public const string DisplayYKey = "DisplayY";

        /// <summary>
        /// A marker to catch any property change for the <see cref="ScaleX"/> property.
        /// </summary>
        public const string ScaleXKey = "ScaleX";

        /// <summary>
        /// A marker to catch any property change for the <see cref="ScaleY"/> property.
        /// </summary>
        public const string ScaleYKey = "ScaleY";

        /// <summary>
        /// A marker to catch any property change for the <see cref="OffsetX"/> property.
        /// </summary>
        public const string OffsetXKey = "OffsetX";

        /// <summary>
        /// A marker to catch any property change for the <see cref="OffsetY"/> property.
        /// </summary>
        public const string OffsetYKey = "OffsetY";

        /// <summary>
        /// A marker to catch any property change for the <see cref="IsSelected"/> property.
        /// </summary>
        public const string IsSelectedKey = "IsSelected";

        /// <summary>
        /// A marker to catch any property change for the <see cref="MatchesMagnficationGroup"/> property.
        /// </summary>
        public const string MatchesMagnficationGroupKey = "MatchesMagnficationGroup";

        #endregion

        #region Fields for properties

        /// <summary>
        /// Back store for the <see cref="OffsetX"/> property.
        /// </summary>
        private double offsetX;

        /// <summary>
        /// Back store for the <see cref="OffsetY"/> property.
        /// </summary>
        private double offsetY;

        /// <summary>
        /// Field for the <see cref="MatchesMagnficationGroup"/> property.
        /// </summary>
        private bool matchesMagnficationGroup;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the sample part.
        /// </summary>
        public SampleFieldViewModel Field { get; private set; }

        /// <summary>
        /// Gets the width for the display.
        /// </summary>
        public double DisplayWidth { get { return Math.Max(ScaledWidth, MIN_SIZE); } }
        /// <summary>
        /// A field's bounding box is converted to display units; for example, a width of 200 at
        /// ScaleX 0.03 gives 6, and DisplayWidth raises that to MIN_SIZE 10.
        /// </summary>
        private double ScaledWidth { get { return Field.BoundingBox.Width * ScaleX; } }

        /// <summary>
        /// Gets the height for the display
        /// </summary>
        public double DisplayHeight { get { return Math.Max(ScaledHeight, MIN_SIZE); } }
        private double ScaledHeight { get { return Field.BoundingBox.Height * ScaleY; } }

        /// <summary>
        /// Gets the left-bottom-corner position on the x-axis
        /// </summary>
        public double DisplayX {
            get {
                if (ScaledWidth < MIN_SIZE) {
                    Rect box = Field.BoundingBox;
                    // When a field is enlarged to MIN_SIZE, X is shifted left by the added size so
                    // the right edge stays put; for example, a left of 100, offset 0, scale 0.03
                    // and scaled width 6 gives 3 minus 4, which is -1.
                    return (box.Left - OffsetX) * ScaleX - (MIN_SIZE - ScaledWidth);
                }
                else
                    return (Field.BoundingBox.Left - OffsetX) * ScaleX;
            }
        }
        /// <summary>
        /// Gets the left-bottom-corner position on the y-axis
        /// </summary>
        public double DisplayY {
            get {
                if (ScaledHeight < MIN_SIZE) {
                    Rect box = Field.BoundingBox;
                    // Same idea for Y: the box is shifted by the added height; for example, a
                    // scaled height of 4 shifts it by 6.
                    return (box.Top - OffsetY) * ScaleY - (MIN_SIZE - ScaledHeight);
                }
                else
                    return (Field.BoundingBox.Top - OffsetY) * ScaleY;
            }
        }

        /// <summary>
        /// Gets the minimal Size of the vessel
        /// </summary>
        int MIN_SIZE = 10;

        /// <summary>
        /// The backing field for the ammount of scaling around the x-axis.
        /// </summary>
        private double scaleX = 1;
        /// <summary>
        /// Gets or sets the ammount of scaling around the x-axis.
        /// </summary>
        public double ScaleX { 
            get { return scaleX; }
            set {
                if (scaleX != value) {
                    scaleX = value;
                    // DisplayX and DisplayWidth depend on the scale, so both are notified with it.
                    OnPropertyChanged(ScaleXKey, DisplayXKey, DisplayWidthKey);
                }
            }
        }

        /// <summary>
        /// The backing field for the ammount of scaling around the y-axis.
        /// </summary>
        private double scaleY = 1;
        /// <summary>
        /// Gets or sets the ammount of scaling around the y-axis.
        /// </summary>
        public double ScaleY {
            get { return scaleY; }
            set {
                if (scaleY != value) {
                    scaleY = value;
                    OnPropertyChanged(ScaleYKey, DisplayYKey, DisplayHeightKey);
                }
            }
        }
        /// <summary>
        /// Gets or sets the offset on the X-axis for displaying the item.
        /// </summary>
        public double OffsetX {
            get { return offsetX; }
            set {
                if (offsetX != value) {
                    offsetX = value;
                    // DisplayX depends on OffsetX, so it is notified with it.
                    OnPropertyChanged(OffsetXKey, DisplayXKey);
                }
            }
        }
        /// <summary>
        /// Gets or sets the offset on the Y-axis for displaying the item.
        /// </summary>
        public double OffsetY {
            get { return offsetY; }
            set {
                if (offsetY != value) {
                    offsetY = value;
                    OnPropertyChanged(OffsetYKey, DisplayYKey);
                }
            }
        }

        /// <summary>
        /// Gets or sets the indicator if the item is selected.
        /// </summary>
        public bool IsSelected
        {
            get { return Field.IsSelected; }
            set { Field.IsSelected = value; }
        }

        /// <summary>
        /// Gets the indicator if the item is a full scan element
        /// </summary>
        public bool IsFullScan { get { return Field.IsFullScan; } }

        public bool IsPlateVessel { get { return Field.VesselType == VesselType.Plate; } }

        /// <summary>
        /// Gets or sets the indicator if the size is matching the selected field.
        /// </summary>
        public bool MatchesMagnficationGroup {
            get { return matchesMagnficationGroup; }
            set {
                if (matchesMagnficationGroup != value) {
                    matchesMagnficationGroup = value;
                    OnPropertyChanged(MatchesMagnficationGroupKey);
                }
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new field display view model for the given field
        /// </summary>
        /// <param name="field">The field to be displayed.</param>
        public GraphicalExplorerFieldViewModel(SampleFieldViewModel field) {
            Field = field;
            // Subscribes to the field and never unsubscribes, so the field keeps this view model
            // alive.
            Field.PropertyChanged += Field_PropertyChanged;
        }

        private void Field_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                // IsSelected reads from the field, so changes made on the field are forwarded
                // under this class's own key.
                case SampleFieldViewModel.IsSelectedKey: OnPropertyChanged(IsSelectedKey); break;
            }
        }
        #endregion
    }
}
