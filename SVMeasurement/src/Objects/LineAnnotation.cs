/*
 * Stores a straight line between two points as an annotation whose Measurement is the distance
 * DrawUtil.GetDist gives between them. That distance is cached in length. It is recomputed when
 * Start, End or PixelResolution is assigned, and again after deserialization because the cached
 * field is not serialized.
 */
using System;
using System.Drawing;
using DravoNia.Imaging;
using DravoNia.Imaging.Interfaces;
using DravoNia.Imaging.Objects;
using DravoNia.Utility;

namespace ValbeVio.SVMeasurement.Objects
{
    [Serializable]
    public class LineAnnotation : AnnotationRegionBase
    {
        PointF start, end;
        /// <summary>
        /// Excluded from serialization, so OnDeserialized must rebuild it from start and end.
        /// </summary>
        [NonSerialized] double length;

        public LineAnnotation() {}
        /// <summary>
        /// The cached length is copied as is; it already matches the copied points.
        /// </summary>
        public LineAnnotation(LineAnnotation toCopy) : base(toCopy)
        {
            start = toCopy.start;
            end = toCopy.end;
            length = toCopy.length;
            resolution = toCopy.resolution.Clone();
        }

        [System.Runtime.Serialization.OnDeserialized]
        void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            updateMeasurement();
        }

        /// <summary>
        /// The starting point for the line, in oject space. Updates the measurement.
        /// </summary>
        public PointF Start
        {
            get { return start; }
            set
            {
                // Assigning the same point again skips the recomputation.
                if (start != value)
                {
                    start = value;
                    updateMeasurement();
                }
            }
        }
        
        /// <summary>
        /// The end point for the line, in object space. Updates the measurement.
        /// </summary>
        public PointF End
        {
            get { return end; }
            set
            {
                if (end != value)
                {
                    end = value;
                    updateMeasurement();
                }
            }
        }

        public override DegreeInfo Degree
        {
            get { return DegreeInfo.Scalar; }
        }

        /// <summary>
        /// Returns the cached value, so reading it does no computation.
        /// </summary>
        public override double Measurement
        {
            get { return length; }
        }

        public override FourRes PixelResolution
        {
            get
            {
                return resolution;
            }
            set
            {
                resolution = value;
                updateMeasurement();
            }
        }

        //Recalculates the Measurement double following changes in the points and ImageResolution.
        void updateMeasurement()
        {
            length = DrawUtil.GetDist(start, end);
        }

        public override IAnnotationRegion Clone()
        {
            return new LineAnnotation(this);
        }
    }
}
