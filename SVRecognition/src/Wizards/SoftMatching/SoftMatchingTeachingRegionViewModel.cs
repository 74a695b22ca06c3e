// File: SoftMatchingTeachingRegionViewModel.cs
//
using ValbeVio.MainGUI.Utility;
using DravoNia.Utility;
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows;
using ValbeVio.SVRecognition.DataModels;

namespace ValbeVio.SVRecognition.Wizards.SoftMatching
{
    /// <summary>
    /// Binds a SoftMatchingTeachingRegion data model to the RegionDrawing that shows it and keeps
    /// the two in step. The constructor subscribes to the drawing's events. A shape change copies
    /// the polygon's points and closed flag into the region, and a selection change raises
    /// IsSelected. The other setters write straight into the region and raise PropertyChanged only
    /// when the new value differs.
    /// </summary>
    public class SoftMatchingTeachingRegionViewModel : ViewModelBase
    {
        SoftMatchingTeachingRegion region;

        RegionDrawing regionDrawing;
       
        public SoftMatchingTeachingRegionViewModel(SoftMatchingTeachingRegion inRegion, RegionDrawing regionDraw)
        {
            region = inRegion;
            regionDrawing = regionDraw;
            // These handlers stay attached to this drawing object. The RegionDrawing setter
            // neither removes nor re-adds them.
            regionDrawing.HasSelectionChanged += new EventHandler(SelectionChanged);
            regionDrawing.ShapeChanged += new EventHandler(regionDrawing_ShapeChanged);
        }

        void regionDrawing_ShapeChanged(object sender, EventArgs e)
        {
            // Writes the region directly rather than through the Points and IsClosed properties,
            // so no PropertyChanged is raised for shape edits.
            region.Points = RegionDrawing.Poly.Points;
            region.IsClosed = regionDrawing.Poly.Closed;
        }

        public void SelectionChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("IsSelected");
        }

        public RegionDrawing RegionDrawing
        {
            get { return regionDrawing; }
            set { regionDrawing = value; }
        }

        
        public bool IsSelected
        {
            get { return this.RegionDrawing.Selected; }
            set
            {
                // No notification is raised here. It arrives through SelectionChanged once the
                // drawing raises HasSelectionChanged.
                if (this.RegionDrawing.Selected != value)
                    this.RegionDrawing.Selected = value;
            }
        }

        public SoftMatchingTeachingRegion Region
        {
            get { return region; }
            set
            {
                if (region != value)
                {
                    region = value;
                    // Only "Region" is raised, even though RegionType, IsClosed and Points now
                    // read from the new region.
                    OnPropertyChanged("Region");
                }
            }
        }

        public SoftMatchingRegionType RegionType
        {
            get { return region.RegionType; }
            set
            {
                if (region.RegionType != value)
                {
                    region.RegionType = value;
                    OnPropertyChanged("RegionType");
                }
            }
        }
        public bool IsClosed
        {
            get { return region.IsClosed; }
            set
            {
                if (region.IsClosed != value)
                {
                    region.IsClosed = value;
                    OnPropertyChanged("IsClosed");
                }
            }
        }
        public PointF[] Points
        {
            get {
                return region.Points;
            }
            set 
            {
                // Arrays are compared by reference. Assigning a new array with the same points
                // still notifies, while changing the existing array in place does not.
                if (region.Points != value)
                {
                    region.Points = value;
                    OnPropertyChanged("Points");
                }
            }
        }
    }
}
