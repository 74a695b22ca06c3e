/*
 * Binds one teaching region to the drawn shape that represents it on screen. The constructor
 * subscribes to the drawing's selection and shape events: a shape change copies the polygon's
 * points and closed flag into the region, and a selection change raises IsSelected. Its other
 * properties read and write the region, or the drawing, directly. Both objects must be non-null
 * when passed in, since the constructor subscribes to the drawing at once.
 */
using System;
using DravoNia.Utility;
using DravoNia.Imaging.Objects;
using ValbeVio.MainGUI.Utility;
using System.Drawing;

namespace ValbeVio.SVRecognition.Wizards.PixelClassifier
{
    public class PixelClassifierRegionViewModel : ViewModelBase
    {
        #region Fields
        private TeachingRegion region;
        private RegionDrawing regionDrawing;
        #endregion
        #region Constructor
        public PixelClassifierRegionViewModel(TeachingRegion inRegion, RegionDrawing regionDraw)
        {
            region = inRegion;
            regionDrawing = regionDraw;
            regionDrawing.HasSelectionChanged += new EventHandler(SelectionChanged);
            regionDrawing.ShapeChanged += new EventHandler(regionDrawing_ShapeChanged);
        }

        /// <summary>
        /// Writes the region fields directly, not through the Points and IsClosed setters, so no
        /// PropertyChanged is raised for either after a shape edit.
        /// </summary>
        void regionDrawing_ShapeChanged(object sender, EventArgs e)
        {
            region.Points = RegionDrawing.Poly.Points;
            region.IsClosed = regionDrawing.Poly.Closed;
        }

        
        #endregion
        #region Properties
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
            get
            {
                return (RegionDrawing.Selected);
            }
            // Raises nothing itself; binding updates come from SelectionChanged, when the drawing
            // raises HasSelectionChanged.
            set
            {
                if (RegionDrawing.Selected != value)                
                    RegionDrawing.Selected = value;                
            }
        }

        public TeachingRegion Region
        {
            get { return region; }
            set { if (region != value) { region = value; OnPropertyChanged("Region"); } }
        }

        public bool IsClosed
        {
            get
            {
                return region.IsClosed;
            }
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
            get
            {
                return region.Points;
            }
            set
            {
                // Arrays compare by reference here, so assigning a new array with identical
                // contents still counts as a change and raises PropertyChanged.
                if (region.Points != value)
                {
                    region.Points = value;
                    OnPropertyChanged("Points");
                }
            }
        }
        #endregion
    }
}
