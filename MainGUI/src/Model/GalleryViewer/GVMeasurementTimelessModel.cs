/*
 * Holds the time-independent description of a measurement tool as bindable properties: its name,
 * drawing type, measurement type and fill color. Each property raises a change notification only
 * when its value actually changes. The read-only Name combines drawing type and measurement name
 * and drives display, equality and hashing. Two models are equal when name, both types and color
 * all match.
 */
using DravoNia.Imaging.Enums;
using System;
using System.Linq;
using Color = System.Drawing.Color;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;

namespace ValbeVio.MainGUI.Model.GalleryViewer
{
    /// <summary>
    /// This class stores the information common to all results for a given measurement type; the information
    /// stored here is "time-less"
    /// </summary>
    public class GVMeasurementTimelessModel : ModelBase, IGVMeasurementTimelessModel
    {
        public GVMeasurementTimelessModel()
        {
            MeasurementName = string.Empty;
        }

        public GVMeasurementTimelessModel(string measurementName, MeasurementDrawingType measurementDrawingType, MeasurementType measurementType, Color color)
        {
            MeasurementName = measurementName;
            MeasurementDrawingType = measurementDrawingType;
            MeasurementType = measurementType;
            FillColor = color;
        }

        #region Property

        public const string FillColorPropertyName = "FillColor";
        private Color _fillColor;
        public Color FillColor
        {
            get { return _fillColor; }
            set
            {
                // The equality check suppresses a notification when the same color is set again,
                // and the other setters follow the same pattern.
                if (_fillColor == value) return;
                _fillColor = value;
                NotifyPropertyChanged(FillColorPropertyName);
            }
        }

        public const string MeasurementNamePropertyName = "MeasurementName";
        private string _measurementName = "";
        public string MeasurementName
        {
            get { return _measurementName; }
            set
            {
                if (_measurementName == value) return;
                _measurementName = value;
                NotifyPropertyChanged(MeasurementNamePropertyName);
            }
        }

        public const string MeasurementDrawingTypePropertyName = "MeasurementDrawingType";
        private MeasurementDrawingType _MeasurementDrawingType; 
        public MeasurementDrawingType MeasurementDrawingType
        {
            get { return _MeasurementDrawingType; }
            set
            {
                if (_MeasurementDrawingType == value) return;
                _MeasurementDrawingType = value;
                NotifyPropertyChanged(MeasurementDrawingTypePropertyName);
            }
        }

        public const string MeasurementValueTypePropertyName = "MeasurementType";
        private MeasurementType _measurementType; 
        public MeasurementType MeasurementType
        {
            get { return _measurementType; }
            set
            {
                if (_measurementType == value) return;
                _measurementType = value;
                NotifyPropertyChanged(MeasurementValueTypePropertyName);
            }
        }

        /// <summary>
        /// Built on each read, so a drawing type printed as D with measurement name "A" gives "D
        /// Tool: A". No change notification is raised for Name itself.
        /// </summary>
        public string Name { get { return string.Format("{0} Tool: {1}", MeasurementDrawingType, MeasurementName); } }
        #endregion

        #region Functions

        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            // An object of another type becomes null here, so the private overload returns false
            // for it.
            var other = obj as GVMeasurementTimelessModel;
            return Equals(other);
        }

        private bool Equals(GVMeasurementTimelessModel other)
        {
            if (other != null && other.Name.Equals(Name)
                && other.MeasurementDrawingType.Equals(MeasurementDrawingType)
                && other.MeasurementType.Equals(MeasurementType))
                return other.FillColor.Equals(FillColor);

            return false;
        }

        public override int GetHashCode()
        {
            // Sums the character codes of Name, then XORs the sum with its length: "Ab" gives 65 +
            // 98 = 163, and 163 ^ 2 = 161. Only Name feeds the hash, which keeps it consistent
            // with Equals because equal models share a Name. Changing the drawing type or
            // measurement name changes the hash of a model already stored in a hashed collection.
            int hash = Name.Aggregate(0, (current, character) => current + character);
            return hash ^ Name.Length;
        }


        #endregion
    }
}
