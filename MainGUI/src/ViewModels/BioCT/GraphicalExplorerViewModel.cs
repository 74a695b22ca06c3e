/*
 * Lays out a sample's fields and its dish on a 2D display. Setting Sample clears the field list
 * and computes a data range that covers the dish and every field bounding box. It then wraps each
 * sample field in a display item and gives each item the current scale, offset and magnification
 * match. The display-size and range setters recompute one uniform scale from the width, and
 * updateScaledItems reapplies it to the items and to the dish rectangle. Selecting a field sets
 * the selected magnification, which marks every field of that magnification, and Hover maps
 * control coordinates back into sample coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DravoNia.Utility;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.ComponentModel;
using System.Collections.Concurrent;

namespace ValbeVio.MainGUI.ViewModels.BioCT
{
    public class GraphicalExplorerViewModel : ViewModelBase
    {
        /// <summary>
        /// Property names passed to OnPropertyChanged, one for each bindable property below.
        /// </summary>
        public const string FieldSourceKey = "FieldSource";
        public const string MaxXkey = "MaxX";
        public const string MaxYKey = "MaxY";
        public const string MinXKey = "MinX";
        public const string MinYKey = "MinY";
        public const string DisplayHeightKey = "DisplayHeight";
        public const string DisplayWidthKey = "DisplayWidth";
        public const string SelectedMagnficationKey = "SelectedMagnfication";
        public const string HoveredXKey = "HoveredX";
        public const string HoveredYKey = "HoveredY";
        public const string DishXKey = "DishX";
        public const string DishYKey = "DishY";
        public const string DishWidthKey = "DishWidth";
        public const string DishHeightKey = "DishHeight";
        public const string SampleKey = "Sample";

        /// <summary>
        /// Mutable backing list of display items; it is exposed to bindings only through
        /// readonlyFields, which wraps it in the constructor.
        /// </summary>
        private ObservableCollection<GraphicalExplorerFieldViewModel> fields;
        private ReadOnlyObservableCollection<GraphicalExplorerFieldViewModel> readonlyFields;

        private ReadOnlyObservableCollection<SampleFieldViewModel> fieldSource;

        /// <summary>
        /// The range starts inverted (maximum below minimum) and holds no real extent until a
        /// sample is assigned.
        /// </summary>
        private float maxX = -int.MaxValue;
        private float maxY = -int.MaxValue;
        private float minX = int.MaxValue;
        private float minY = int.MaxValue;

        private double displayHeight;
        private double displayWidth;

        /// <summary>
        /// Display units per sample unit; scaleY is always copied from scaleX, so both axes share
        /// one scale.
        /// </summary>
        private double scaleX;
        private double scaleY;

        private int selectedMagnification;

        private double hoveredX;
        private double hoveredY;

        private float dishX;
        private float dishY; 
        private float dishWidth;
        private float dishHeight;

        private BioSampleViewModel sample;

        public ReadOnlyObservableCollection<GraphicalExplorerFieldViewModel> Fields { get { return readonlyFields; } }

        public ReadOnlyObservableCollection<SampleFieldViewModel> FieldSource
        {
            get { return fieldSource; }
            private set
            {
                // Unsubscribes from the old source before switching, so change events from a
                // source that is no longer shown stop reaching this view model.
                if(fieldSource != value)
                {
                    if (fieldSource != null)
                        ((System.Collections.Specialized.INotifyCollectionChanged)fieldSource).CollectionChanged -= fieldSourceCollectionChanged;

                    fieldSource = value;
                    replaceFields(value, fields);

                    if (fieldSource != null)
                        ((System.Collections.Specialized.INotifyCollectionChanged)fieldSource).CollectionChanged += fieldSourceCollectionChanged;

                    OnPropertyChanged(FieldSourceKey);
                }
            }
        }

        public BioSampleViewModel Sample
        {
            get { return sample; }
            set
            {
                if(sample != value)
                {
                    sample = value;

                    // Switching through an empty source first empties the field list, so no item
                    // from the previous sample remains while the range is being recomputed.
                    FieldSource = new ReadOnlyObservableCollection<SampleFieldViewModel>(new ObservableCollection<SampleFieldViewModel>());

                    if(sample != null)
                    {
                        // The range starts as the dish square, centred on zero, and is then
                        // widened to take in every field's bounding box; Top is the smaller Y and
                        // Bottom the larger.
                        MaxX = sample.DishDiameter / 2;
                        MinX = -sample.DishDiameter / 2;
                        MaxY = sample.DishDiameter / 2;
                        MinY = -sample.DishDiameter / 2;

                        foreach(var item in sample.Fields)
                        {
                            var bb = item.BoundingBox;
                            MaxX = (float)Math.Max(bb.Right, MaxX);
                            MinX = (float)Math.Min(bb.Left, MinX);
                            MaxY = (float)Math.Max(bb.Bottom, MaxY);
                            MinY = (float)Math.Min(bb.Top, MinY);
                        }

                        FieldSource = sample.Fields;

                        updateScaledItems();
                    }
                    else
                    {
                        // With no sample there is nothing to scale, so the dish gets a placeholder
                        // size of 1 by 1.
                        DishWidth = 1;
                        DishHeight = 1;
                    }

                    OnPropertyChanged(SampleKey);
                }
            }
        }

        /// <summary>
        /// Reapplies the current scale and offset to every display item, then places the dish in
        /// display units. For example, with dish diameter 100, MinX -60, MaxX 50 and DisplayWidth
        /// 220, scaleX is 2, so DishWidth is 200 and DishX is (-50 + 60) * 2 = 20.
        /// </summary>
        private void updateScaledItems()
        {
            foreach (var item in Fields)
            {
                updateFieldDisplays(item);
            }
            if (sample == null)
                return;
            DishWidth = sample.DishDiameter * (float)scaleX;
            DishHeight = sample.DishDiameter * (float)scaleY;
            DishX = (-sample.DishDiameter / 2 - MinX) * (float)scaleX;
            DishY = (-sample.DishDiameter / 2 - MinY) * (float)scaleY;

        }

        #region Range Variables
        public float MaxX
        {
            get { return maxX; }
            private set
            {
                if(maxX != value)
                {
                    maxX = value;
                    updateXScale();
                    OnPropertyChanged(MaxXkey);
                }
            }
        }

        public float MaxY
        {
            get { return maxY; }
            private set
            {
                if(maxY != value)
                {
                    maxY = value;
                    updateYScale();
                    OnPropertyChanged(MaxYKey);
                }
            }
        }

        public float MinX
        {
            get { return minX; }
            set
            {
                if (minX != value)
                {
                    minX = value;
                    updateXScale();
                    OnPropertyChanged(MinXKey);
                }
            }
        }

        public float MinY
        {
            get { return minY; }
            set
            {
                if (minY != value)
                {
                    minY = value;
                    updateYScale();
                    OnPropertyChanged(MinYKey);
                }
            }
        }

        private float RangeX { get { return MaxX - MinX; } }
        private float RangeY { get { return MaxY - MinY; } }

        #endregion

        #region Display Variables

        /// <summary>
        /// Changing the height recomputes the scale and refreshes the items and the dish, but
        /// because scaleY copies scaleX the result depends only on the width.
        /// </summary>
        public double DisplayHeight
        {
            get { return displayHeight; }
            set
            {
                if(displayHeight != value)
                {
                    displayHeight = value;
                    updateYScale();
                    OnPropertyChanged(DisplayHeightKey);
                    updateScaledItems();
                }
            }
        }

        public double DisplayWidth
        {
            get { return displayWidth; }
            set
            {
                if(displayWidth != value)
                {
                    displayWidth = value;
                    updateXScale();
                    OnPropertyChanged(DisplayWidthKey);
                    updateScaledItems();
                }
            }
        }

        #endregion

        #region Field Display Variables

        public int SelectedMagnfication
        {
            get { return selectedMagnification; }
            private set
            {
                // Each field whose magnification equals the new value is flagged as matching, and
                // every other field is cleared; -1 clears the flag on every field with a
                // non-negative magnification.
                if(selectedMagnification != value)
                {
                    selectedMagnification = value;
                    OnPropertyChanged(SelectedMagnficationKey);

                    // propogate changes down to fields
                    foreach (var item in fields)
                        item.MatchesMagnficationGroup = item.Field.Magnification == selectedMagnification;
                }
            }
        }

        #endregion


        public double HoveredX
        {
            get { return hoveredX; }
            private set
            {
                if(hoveredX != value)
                {
                    hoveredX = value;
                    OnPropertyChanged(HoveredXKey);
                }
            }
        }

        public double HoveredY
        {
            get { return hoveredY; }
            private set
            {
                if (hoveredY != value)
                {
                    hoveredY = value;
                    OnPropertyChanged(HoveredYKey);
                }
            }
        }

        #region Sample Dish

        public float DishX
        {
            get { return dishX; }
            set
            {
                if(dishX != value)
                {
                    dishX = value;
                    OnPropertyChanged(DishXKey);
                }
            }
        }

        public float DishY
        {
            get { return dishY; }
            set
            {
                if(dishY != value)
                {
                    dishY = value;
                    OnPropertyChanged(DishYKey);
                }
            }
        }

        public float DishWidth
        {
            get { return dishWidth; }
            set
            {
                if (dishWidth != value)
                {
                    dishWidth = value;
                    OnPropertyChanged(DishWidthKey);
                }
            }
        }

        public float DishHeight
        {
            get { return dishHeight; }
            set
            {
                if (dishHeight != value)
                {
                    dishHeight = value;
                    OnPropertyChanged(DishHeightKey);
                }
            }
        }

        #endregion
        public GraphicalExplorerViewModel()
        {
            fields = new ObservableCollection<GraphicalExplorerFieldViewModel>();
            readonlyFields = new ReadOnlyObservableCollection<GraphicalExplorerFieldViewModel>(fields);
        }

        /// <summary>
        /// Maps the full X range onto the display width; a zero range gives an infinite scale under
        /// double division.
        /// </summary>
        private void updateXScale()
        {
            scaleX = DisplayWidth / (maxX - MinX);
            updateYScale();
        }

        private void updateYScale()
        {
            scaleY = scaleX;
        }

        private void linkField(GraphicalExplorerFieldViewModel field)
        {
            field.PropertyChanged += field_PropertyChanged;
        }

        private void unlinkField(GraphicalExplorerFieldViewModel field)
        {
            field.PropertyChanged -= field_PropertyChanged;
        }

        /// <summary>
        /// Gives the item the shared scale and the range minimum as its offset, so sample
        /// coordinate MinX lands at display position 0.
        /// </summary>
        private void updateFieldDisplays(GraphicalExplorerFieldViewModel field)
        {
            field.ScaleX = scaleX;
            field.ScaleY = scaleY;
            field.OffsetX = minX;
            field.OffsetY = minY;
            field.MatchesMagnficationGroup = field.Field.Magnification == SelectedMagnfication; 
        }

        /// <summary>
        /// Rebuilds the display items for a new source. The capacity is read from fieldSource, so
        /// the caller must assign the new source before calling. When several source fields are
        /// selected, the last one's magnification wins.
        /// </summary>
        private void replaceFields(IEnumerable<SampleFieldViewModel> replacingFields, ICollection<GraphicalExplorerFieldViewModel> toReplace)
        {
            foreach (var item in toReplace)
                unlinkField(item);
            
            toReplace.Clear();

            SelectedMagnfication = -1;

            // Items are staged in a separate list because the SelectedMagnfication setter only
            // updates items already in the collection; adding them afterwards lets
            // updateFieldDisplays judge each one against the final selection.
            var temp = new List<GraphicalExplorerFieldViewModel>(fieldSource.Count);
            foreach (var item in replacingFields)
            {
                var toAdd = new GraphicalExplorerFieldViewModel(item);
                linkField(toAdd);
                temp.Add(toAdd);

                if (item.IsSelected)
                    SelectedMagnfication = item.Magnification;
            }

            foreach (var item in temp)
            {
                updateFieldDisplays(item);
                toReplace.Add(item);
            }
        }

        /// <summary>
        /// Converts a pointer position on a control of the given size into sample coordinates, with
        /// Y flipped so that the top edge maps to MaxY. For example, with MinY -50, MaxY 50 and
        /// height 100, y = 0 translates to -50, and HoveredY = 50 - (-50 + 50) = 50.
        /// </summary>
        public void Hover(double x, double y, double width, double height)
        {
            var hoveredPoint = TranslateControlCoordinates(x, y, width, height);
            HoveredX = hoveredPoint.X;
            HoveredY = MaxY - (hoveredPoint.Y - MinY);
        }

        public Point TranslateControlCoordinates(double x, double y, double width, double height)
        {
            return new Point()
            {
                X = translatePoint(x, width, RangeX, MinX),
                Y = translatePoint(y, height, RangeY, MinY)
            };
        }

        /// <summary>
        /// Linear map from a screen position to the range: for a 200 px control with range 110 and
        /// minimum -60, position 100 gives 100 / 200 * 110 - 60 = -5.
        /// </summary>
        private double translatePoint(double screenPosition, double displayLength, double range, double min)
        {
            return (screenPosition / displayLength * range) + min;
        }

        private void fieldSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Selecting a field makes its magnification the current one, which re-flags every field.
        /// Deselecting a field leaves the current magnification as it is.
        /// </summary>
        void field_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var field = sender as GraphicalExplorerFieldViewModel;
            switch(e.PropertyName)
            {
                case "IsSelected":
                    if (field.IsSelected)
                        SelectedMagnfication = field.Field.Magnification;
                    break;

                default:
                    break;
            }
        }
    }
}
