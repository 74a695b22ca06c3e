using System;
using System.Collections.Generic;
using System.Drawing;
using ValbeVio.MainGUI.Utility;
using ValbeVio.SVMeasurement;
using DravoNia.Imaging;
using DravoNia.Imaging.Interfaces;
using DravoNia.Imaging.Objects;
using DravoNia.Utility;

namespace ValbeVio.SVMeasurement.Objects
{
    /// <summary>
    /// Freehand polygon whose measurement is its enclosed area, counted as a squared unit.
    /// </summary>
    [Serializable]
    public class FreehandAnnotation : AnnotationRegionBase
    {
        protected List<PointF> regionPoints;

        public FreehandAnnotation()
        {
            regionPoints = new List<PointF>();
            resolution=new FourRes();
        }
        public FreehandAnnotation(FreehandAnnotation toCopy) : base(toCopy)
        {
            // A source without a point list leaves the copy without one too.
            if (toCopy.regionPoints != null)
            {
                regionPoints = new List<PointF>(toCopy.regionPoints.Count);
                foreach (PointF p in toCopy.regionPoints)
                {
                    regionPoints.Add(p);
                }
            }
            resolution = toCopy.resolution.Clone();
        }
        #region IAnnotationRegion Members

        public override DegreeInfo Degree
        {
            get { return DegreeInfo.Square; }
        }

        public override double Measurement
        {
            get
            {
            //Get the polygon to regionPoint to get its area
                Polygon poly = new Polygon(regionPoints.ToArray());
                return poly.GetArea();
            }
        }

        /// <summary>
        /// Puts a point into the set of points that are part of the real polygon
        /// </summary>
        /// <param name="nextPoint">the point to be included</param>
        public void AddPoint(PointF nextPoint)
        {
            regionPoints.Add(nextPoint); 
        }

        /// <summary>
        /// returns how many points are in the polygon
        /// </summary>
        public int PointCount
        {
            get { return regionPoints.Count; }
        }

        public PointF[] Points 
        {
            get { return regionPoints.ToArray(); }
            // Setting Points stores a copy of the array; later changes to that array do not reach
            // the region.
            set { regionPoints = new List<PointF>(value); }  
        }

        /// <summary>
        /// Set the points of the polygon overlay
        /// </summary>
        /// <param name="points">The new points</param>
        public void SetPoints(PointF[] points)
        {
            // Replaces the points in the existing list; a null array throws once the list has been
            // cleared.
            regionPoints.Clear();
            regionPoints.AddRange(points);
        }

        public override IAnnotationRegion Clone()
        {
            return new FreehandAnnotation(this);
        }

        #endregion IAnnotationRegion Members

    }
}
