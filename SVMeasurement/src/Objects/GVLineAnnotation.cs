/*
 * Makes a line annotation whose Measurement is either the line's length or a statistic of image
 * pixel values along the line, chosen by MeasurementType. For the image statistics, getImgPixels
 * takes the active recognition frame from MainForm.Instance and reads its active channel image. It
 * walks from Start toward End in unit steps and collects the value of each new pixel it lands on.
 * Measurement then takes the mean, maximum, minimum or standard deviation of that list. Equals and
 * GetHashCode use the same settings: drawing type, both names, measurement type and fill color.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Utility.WPF;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Imaging;
using DravoNia.Imaging.Enums;
using DravoNia.Imaging.Interfaces;
using DravoNia.Utility;

namespace ValbeVio.SVMeasurement.Objects
{
    [Serializable]
    public class GVLineAnnotation : LineAnnotation, IMeasurementAnnotationRegion
    {
        public GVLineAnnotation()
        {
        }

        /// <summary>
        /// The base constructor copies the line geometry; this one copies the measurement settings.
        /// MeasurementDrawingType is not copied because it is fixed.
        /// </summary>
        public GVLineAnnotation(GVLineAnnotation toCopy)
            : base(toCopy)
        {
            FillColor = toCopy.FillColor;
            MeasurementAnnotationName = toCopy.MeasurementAnnotationName;
            AssoicatedFeatureName = toCopy.AssoicatedFeatureName;
            MeasurementType = toCopy.MeasurementType;
            AssoicatedFeatureName = toCopy.AssoicatedFeatureName;
            MeasurementAnnotationName = toCopy.MeasurementAnnotationName;
        }

        public string AssoicatedFeatureName { get; set; }

        public string MeasurementAnnotationName { get; set; }

        /// <summary>
        /// Fixed at ColorFill for every instance, so it has no setter and takes no part in copying.
        /// </summary>
        public MeasurementDrawingType MeasurementDrawingType
        {
            get { return MeasurementDrawingType.ColorFill; }
        }

        public MeasurementType MeasurementType { get; set; }

        public Color FillColor { get; set; }

        #region IMeasurementAnnotationRegion Members

        //IMeasurementAnnotationRegion
        public event EventHandler MeasurementChanged;

        /// <summary>
        /// Distance returns the base class's cached length. Angle and Size throw because a line has
        /// neither, and so does any value not listed. The image modes sample pixels again on every
        /// read, so the result follows whichever frame and channel are active at that moment.
        /// </summary>
        public override double Measurement
        {
            get
            {
                switch (MeasurementType)
                {
                    case MeasurementType.Distance:
                        return base.Measurement;
                    case MeasurementType.Angle:
                        throw new ArgumentOutOfRangeException("Angle is not supported in line tool");
                    case MeasurementType.Size:
                        throw new ArgumentOutOfRangeException("Area is not supported in line tool");
                    case MeasurementType.ImageMean:
                        return getImgPixels().Average();
                    case MeasurementType.ImageMax:
                        return getImgPixels().Max();
                    case MeasurementType.ImageMin:
                        return getImgPixels().Min();
                    case MeasurementType.ImageStd:
                        return getImgPixels().StdDev();
                }
                throw new ArgumentOutOfRangeException("Unexpected type encountered.");
            }
        }

        //Iterates over the image pixels the Line touches for measurement purposes.
        IList<int> getImgPixels()
        {
            // Each early return gives a one-element list holding 0. The statistics in Measurement
            // then read 0 instead of failing on an empty list when there is no frame, no image or
            // a line shorter than one unit.
            RecognitionFrame rf = MainForm.Instance.ActiveRecognitionFrame;
            if (rf == null)
                return new List<int> { 0 };
            //Get the input image
            DravoNia.Imaging.Image input = rf.ActiveFov.Channels[rf.Gallery.ActiveChannel] as DravoNia.Imaging.Image;
            if (input == null)
                return new List<int> { 0 };

            List<int> Ints = new List<int>();

            double dist = DrawUtil.GetDist(Start, End);
            if (dist < 1)
                return new List<int> { 0 };

            // The int cast truncates toward zero rather than rounding, so (2.9, 3.7) becomes pixel
            // (2, 3).
            Point startRounded = new Point((int)Start.X, (int)Start.Y);
            Point endRounded = new Point((int)End.X, (int)End.Y);
            // The start pixel is marked covered and its value is added to the sample.
            List<Point> coveredPoints = new List<Point> { startRounded };
            Ints.Add(input.GetPixel(startRounded.X, startRounded.Y, Z, T));

            // Unit direction vector: step i lands i units along the line from Start.
            float slopeDy = (float)((End.Y - Start.Y) / dist);
            float slopeDx = (float)((End.X - Start.X) / dist);

            int i = 1;
            //Loop over pixels touching line
            while (DrawUtil.GetDist(endRounded, coveredPoints.Last()) > 1)
            {
                Point curPoint = new Point((int)(Start.X + (slopeDx * i)), (int)(Start.Y + (slopeDy * i)));
                // i advances even when the point is skipped, so the walk always moves further
                // along the line.
                i++;
                //Safety against infinite loop
                if (i > 9999)
                    throw new StackOverflowException("Failed to get image pixel values for Line Measurement Tool.");
                //Skip covered points
                if (coveredPoints.ContainsEquivalent(curPoint))
                    continue;
                coveredPoints.Add(curPoint);
                Ints.Add(input.GetPixel(curPoint.X, curPoint.Y, Z, T));
            }
            // The loop stops once the last pixel is within 1 of the end pixel, which usually
            // leaves the end itself unsampled. This adds it unless it was the last one taken.
            if (!coveredPoints.Last().Equals(endRounded))
                Ints.Add(input.GetPixel(endRounded.X, endRounded.Y, Z, T));

            if (Ints.Count > 0)
                return Ints;
            return new List<int> { 0 };
        }

        public override IAnnotationRegion Clone()
        {
            return new GVLineAnnotation(this);
        }

        /// <summary>
        /// Compares against any IMeasurementAnnotationRegion, not only lines. The line's points are
        /// not compared, so two lines in different places with the same settings are equal.
        /// </summary>
        protected bool Equals(IMeasurementAnnotationRegion other)
        {
            if (MeasurementDrawingType == other.MeasurementDrawingType &&
                string.Equals(MeasurementAnnotationName, other.MeasurementAnnotationName) &&
                string.Equals(AssoicatedFeatureName, other.AssoicatedFeatureName) &&
                MeasurementType == other.MeasurementType)
                return FillColor.Equals(other.FillColor);
            return false;
        }

        /// <summary>
        /// Hashes exactly the fields Equals compares, using multiply-by-397 then XOR. A null name
        /// contributes 0.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = (int)MeasurementDrawingType;
            hashCode = (hashCode * 397) ^ (MeasurementAnnotationName != null ? MeasurementAnnotationName.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (AssoicatedFeatureName != null ? AssoicatedFeatureName.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (int)MeasurementType;
            hashCode = (hashCode * 397) ^ FillColor.GetHashCode();
            return hashCode;
        }
        #endregion IMeasurementAnnotationRegion Members
    }
}
