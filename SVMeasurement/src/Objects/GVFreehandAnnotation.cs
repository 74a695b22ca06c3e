/*
 * A serializable freehand annotation region that reports one value chosen by MeasurementType: the
 * base class's area, or pixel-intensity statistics sampled inside the region from the main form's
 * active image. Intensities are gathered row by row across the region's points. The copy
 * constructor and Clone carry over the measurement metadata on top of the base copy, and equality
 * and hashing use that metadata.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using SVCell;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Utility.WPF;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.SVMeasurement;
using DravoNia.Imaging;
using DravoNia.Imaging.Enums;
using DravoNia.Imaging.Interfaces;

namespace ValbeVio.SVMeasurement.Objects {
    [Serializable]
    public class GVFreehandAnnotation : FreehandAnnotation, IMeasurementAnnotationRegion
    {
        #region Constructors

        public GVFreehandAnnotation()
        {
        }

        /// <summary>
        /// The base constructor copies the region itself; the lines below copy this class's
        /// measurement fields.
        /// </summary>
        public GVFreehandAnnotation(GVFreehandAnnotation toCopy)
            : base(toCopy)
        {
            FillColor = toCopy.FillColor;
            MeasurementAnnotationName = toCopy.MeasurementAnnotationName;
            AssoicatedFeatureName = toCopy.AssoicatedFeatureName;
            MeasurementType = toCopy.MeasurementType;
            AssoicatedFeatureName = toCopy.AssoicatedFeatureName;
            MeasurementAnnotationName = toCopy.MeasurementAnnotationName;
        }

        #endregion

        #region Properties

        public string AssoicatedFeatureName { get; set; }
        public string MeasurementAnnotationName { get; set; }

        public MeasurementDrawingType MeasurementDrawingType { get { return MeasurementDrawingType.Freehand; } }
        public MeasurementType MeasurementType { get; set; }

        public Color FillColor { get; set; }

        /// <summary>
        /// Length and Angle throw for freehand regions; the intensity types sample pixels through
        /// getImgPixels.
        /// </summary>
        public override double Measurement
        {
            get
            {
                switch (MeasurementType)
                {
                case MeasurementType.Length:
                    throw new ArgumentOutOfRangeException("Length is not supported in Free hand");
                case MeasurementType.Angle:
                    throw new ArgumentOutOfRangeException("Angle is not supported in Free hand");
                case MeasurementType.Area:
                    return base.Measurement;
                case MeasurementType.AverageIntensity:
                    // getImgPixels never returns an empty list, so Average, Max and Min do not
                    // fail on an empty sequence. With no frame, no image or no points, each of
                    // them gives 0.
                    return getImgPixels().Average();
                case MeasurementType.MaxInensity:
                    return getImgPixels().Max();
                case MeasurementType.MinIntensity:
                    return getImgPixels().Min();
                case MeasurementType.Stddev:
                    return getImgPixels().StdDev();
                default:
                    throw new ArgumentOutOfRangeException("Unexpected type encountered.");
                }
            }
        }

        /// <summary>
        /// Reads the active channel of the active FOV at this annotation's Z and T. Points are
        /// grouped by Y truncated to int, and each row is sampled from its smallest to its largest
        /// X, both ends included. For example, (3.7,10), (5,10) and (8.2,10) give row 10, x 3 to 8,
        /// 6 pixels. Gaps inside a concave outline on one row are included.
        /// </summary>
        private IList<int> getImgPixels()
        {
            RecognitionFrame frame = MainForm.Instance.ActiveRecognitionFrame;
            // With no active frame or image this returns the same single zero used below.
            if (frame == null)
                return new List<int> { 0 };
            var img = frame.ActiveFov.Channels[frame.Gallery.ActiveChannel] as DravoNia.Imaging.Image;
            if(img == null)
                return new List<int> { 0 };
            var o_groups = regionPoints.GroupBy(pt => (int)pt.Y).Select(g => g);
            List<int> pixels = new List<int>();
            foreach (var group in o_groups)
            {
                int x_min = (int)group.Min(x => x.X);
                int x_max = (int)group.Max(x => x.X);
                int yValue = group.Key;

                for (int i = x_min; i <= x_max; i++)
                {
                    pixels.Add(img.GetPixel(i, yValue, Z, T));
                }
            }
            if (pixels.Count == 0)
                return new List<int> { 0 };

            return pixels;
        }
        #endregion

        public override IAnnotationRegion Clone()
        {
            return new GVFreehandAnnotation(this);
        }

        #region Equals
        /// <summary>
        /// Compares measurement metadata and fill color only, not the region's points.
        /// </summary>
        protected bool Equals(IMeasurementAnnotationRegion other)
        {
            return MeasurementType == other.MeasurementType && string.Equals(MeasurementAnnotationName, other.MeasurementAnnotationName) && string.Equals(AssoicatedFeatureName, other.AssoicatedFeatureName) && MeasurementType == other.MeasurementType && FillColor.Equals(other.FillColor);
        }

        public override int GetHashCode()
        {
            // Each step multiplies the running value by 397 and XORs in the next field, and a null
            // name adds 0. Arithmetic wraps on overflow in the default unchecked context. The
            // fields used match those compared in Equals.
            int hashCode = (int)MeasurementType;
            hashCode = (hashCode * 397) ^ (MeasurementAnnotationName != null ? MeasurementAnnotationName.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (AssoicatedFeatureName != null ? AssoicatedFeatureName.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (int)MeasurementType;
            hashCode = (hashCode * 397) ^ FillColor.GetHashCode();
            return hashCode;
        }
        #endregion
    }

}
