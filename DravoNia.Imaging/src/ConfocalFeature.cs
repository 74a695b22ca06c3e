using System;
using System.Collections.Generic;
using System.Drawing;

using DravoNia.Modeling;
using DravoNia.Utility;

namespace DravoNia.Imaging
{
    /// <summary>
    /// I inherit from feature so that I get the Tags and the GUID. I have to do this since I should just add
    /// some additional properties to features, not break the whole stack of inheritance.
    /// </summary>
    [Serializable, Model(Name = "Confocal Feature")]
    public class ConfocalFeature : Feature
    {
        /// <summary>
        /// Raw outline points taken from the polygon passed to the constructor; GetOutline does not
        /// return them.
        /// </summary>
        protected PointF[] outline;

        /// <summary>
        /// Always reports true regardless of the setter; the setter only updates the base value,
        /// which this getter never reads.
        /// </summary>
        public override bool IsFixedT
        {
            get { return true; }
            set { base.IsFixedT = value; }
        }

        /// <summary>
        /// Always reports true regardless of the setter; assigning still updates the base value but
        /// does not change what this getter returns.
        /// </summary>
        public override bool IsFixedZ
        {
            get { return true; }
            set { base.IsFixedZ = value; }
        }

        public override bool IsInheritedFeature
        {
            get
            {
                return true;
            }
        }

        public override bool IsLineFeature
        {
            get
            {
                return false;
            }
        }

        public override bool IsDotFeature
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Skeleton of the feature's shape, if any. If a feature has a skeleton, it implies a meaningful distance transform across
        /// the feature, onto a skeleton associated with the feature.
        /// The Z coordinate of each point is ignored; to get a full distance profile, do multiple Z slices.
        /// </summary>
        protected Point3F[] skeleton;

        /// <summary>
        /// Radius of shapes around the skeleton. Each radius corresponds one-to-one with a point in the Skeleton property.
        /// </summary>
        protected float[] skeletonRadii;

        public Point3F[] Skeleton
        {
            get { return skeleton; }
        }

        public float[] Radii
        {
            get { return skeletonRadii; }
        }

        /// <summary>
        /// Each access returns a new empty dictionary, so entries added by callers are discarded;
        /// subclasses override to supply real values.
        /// </summary>
        public virtual Dictionary<string, double> Measurements
        {
            get { return new Dictionary<string, double>(); }
        }

        /// <summary>
        /// Returns any measurements used for machine learning that are derived from the 2D shape of this feature. The default
        /// is to return an empty set, since not all features have a 2D shape, but if you've got one you can derive these from.
        /// </summary>
        public virtual Dictionary<string, double> Measurements2D
        {
            get { return new Dictionary<string, double>(); }
        }

        /// <summary>
        /// Returns any measurements that are specific to the Feature if it was used in Structured Illumination.
        /// </summary>
        public virtual Dictionary<string, double> MeasurementsSIM
        {
            get { return new Dictionary<string, double>();}
        }

        /// <summary>
        /// Parameterless constructor sets only the feature type, leaving outline, skeleton and
        /// radii null.
        /// </summary>
        public ConfocalFeature() : base()
        {
            Type = FeatureType.ConfocalFeature;
        }

        /// <summary>
        /// Dereferences outline.Points, so a null polygon throws; the points array is stored as
        /// given, without copying.
        /// </summary>
        public ConfocalFeature(Field featureField, RectangleF bound, FENDEVO.SVPolygon outline) : base(featureField, null, bound)
        {
            this.outline = outline.Points;
            Type = FeatureType.ConfocalFeature;
        }

        /// <summary>
        /// Returns a single (-1, -1) point rather than the stored outline, so callers get one
        /// sentinel point instead of a shape.
        /// </summary>
        public override PointF[] GetOutline()
        {
          return new PointF[] { new PointF(-1, -1) };
        }
    }
}
