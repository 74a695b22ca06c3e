/*
 * Stores an angle as three points, a vertex (MidPoint) and one point on each arm (StartPoint,
 * EndPoint), and derives its size in degrees from them. The point properties read and write the
 * same three fields that Measurement uses, so moving any point changes the next Measurement
 * result. Clone goes through the copy constructor, which copies the points and the base
 * resolution.
 */
using System;
using System.Drawing;
using DravoNia.Imaging.Interfaces;
using DravoNia.Imaging.Objects;
using DravoNia.Utility;

namespace ValbeVio.SVMeasurement.Objects
{
    [Serializable]
    public class AngleAnnotation : AnnotationRegionBase
    {
        /// <summary>
        /// Vertex of the angle; both arm lengths in Measurement are taken from this point.
        /// </summary>
        private PointF center;
        private PointF openingRay;
        private PointF closingRay;

        public Color LabelHighlight
        {
            get
            {
                return Color.LightYellow;
            }
        }

        public PointF StartPoint
        {
            get { return openingRay; }
            set { openingRay = value; }
        }

        public PointF MidPoint
        {
            get { return center; }
            set { center = value; }
        }

        public PointF EndPoint
        {
            get { return closingRay; }
            set { closingRay = value; }
        }

        #region Implementation of AMeasureAnnotation

        /// <summary>
        /// Reported as DegreeInfo.None here; Measurement itself returns degrees.
        /// </summary>
        public override DegreeInfo Degree
        {
            get { return DegreeInfo.None; }
        }

        /// <summary>
        /// Measurement = arccos (d(a)^2 + d(b)^2 -d(c)^2)/(2*d(a)*d(b))
        /// where d(a) = distance from opening arm to arc center
        ///       d(b) = distance from closing arm to arc center
        ///       d(c) = distance from opening arm to closing arm
        /// That is, we use cosine law for angle derivation
        /// </summary>
        public override double Measurement
        {
            get
            {
                var dist1 = DrawUtil.GetDist(openingRay, center);
                var dist2 = DrawUtil.GetDist(closingRay, center);
                var dist3 = DrawUtil.GetDist(openingRay, closingRay);
                // For example, start (1,0), vertex (0,0), end (0,1) gives dist1 = 1, dist2 = 1,
                // dist3 = √2, so (1 + 1 − 2) / 2 = 0 and Acos returns π/2; if an arm point
                // coincides with the vertex the division is 0/0 and the result is NaN.
                var arccos = Math.Acos((Math.Pow(dist1, 2) + Math.Pow(dist2, 2) - Math.Pow(dist3, 2)) / (2 * dist1 * dist2));
                // Converts radians to degrees, giving a value from 0 to 180 that does not depend
                // on which arm is StartPoint.
                return arccos * (180 / Math.PI);
            }
        }

        #endregion

        #region Implementation of IAnnotationRegion

        public AngleAnnotation()
        {
        }

        public AngleAnnotation(AngleAnnotation toCopy) : base(toCopy)

        {
            this.center = toCopy.center;
            this.closingRay = toCopy.closingRay;
            this.openingRay = toCopy.openingRay;
            // Takes its own Clone of the base resolution instead of sharing the source's
            // reference.
            this.resolution = toCopy.resolution.Clone();
        }
        public override IAnnotationRegion Clone()
        {
            return new AngleAnnotation(this);
        }

        #endregion
    }
}
