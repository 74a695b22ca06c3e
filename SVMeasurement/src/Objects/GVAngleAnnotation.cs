/*
 * Extends the angle model with measurement metadata (associated feature name, annotation name,
 * measurement type and fill colour) so it can be handled as an IMeasurementAnnotationRegion. The
 * base constructor copies the geometry and this class copies the metadata. The Clone override
 * keeps that metadata. Equality and hashing both use only the metadata.
 */
using System;
using System.Drawing;
using DravoNia.Imaging.Enums;
using DravoNia.Imaging.Interfaces;

namespace ValbeVio.SVMeasurement.Objects
{
    /// <summary>
    /// Model to serialize and store angle measurements
    /// </summary>
    [Serializable]
    public class GVAngleAnnotation: AngleAnnotation, IMeasurementAnnotationRegion
    {
        /// <summary>
        /// Needed for serialization
        /// </summary>
        public GVAngleAnnotation()
        {
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="toCopy"><see cref="GVAngleAnnotation"/> to copy</param>
        public GVAngleAnnotation(GVAngleAnnotation toCopy) : base(toCopy)
        {
            // The base copy constructor has already copied the three points and resolution, so
            // only the metadata is copied here.
            this.FillColor = toCopy.FillColor;
            this.MeasurementAnnotationName = toCopy.MeasurementAnnotationName;
            this.AssoicatedFeatureName = toCopy.AssoicatedFeatureName;
            this.MeasurementType = toCopy.MeasurementType;
            this.AssoicatedFeatureName = toCopy.AssoicatedFeatureName;
            this.MeasurementAnnotationName = toCopy.MeasurementAnnotationName;
        }

        public string AssoicatedFeatureName { get; set; }
        public string MeasurementAnnotationName { get; set; }
        /// <summary>
        /// Computed on every read and not stored, so every instance reports Annotation.
        /// </summary>
        public MeasurementDrawingType MeasurementDrawingType { get { return MeasurementDrawingType.Annotation; } }

        public MeasurementType MeasurementType { get; set; }
        public Color FillColor { get; set; }
        public override IAnnotationRegion Clone()
        {
            // Overridden so a clone stays a GVAngleAnnotation; the base Clone would build a plain
            // AngleAnnotation without the metadata.
            return new GVAngleAnnotation(this);
        }

        /// <summary>
        /// Compares only metadata, not the points or Measurement, so two angles with different
        /// geometry but the same names, type and colour are equal; other is dereferenced directly
        /// and must not be null.
        /// </summary>
        protected bool Equals(IMeasurementAnnotationRegion other)
        {
            return MeasurementType == other.MeasurementType &&  String.Equals(MeasurementAnnotationName, other.MeasurementAnnotationName) && String.Equals(AssoicatedFeatureName, other.AssoicatedFeatureName) && MeasurementType == other.MeasurementType && FillColor.Equals(other.FillColor);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply-and-xor steps wrap on overflow instead of throwing in a
            // checked build.
            unchecked
            {
                var hashCode = (int)MeasurementType;
                // A null name contributes 0, matching String.Equals, which treats two nulls as
                // equal.
                hashCode = (hashCode*397) ^ (MeasurementAnnotationName != null ? MeasurementAnnotationName.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (AssoicatedFeatureName != null ? AssoicatedFeatureName.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (int)MeasurementType;
                hashCode = (hashCode*397) ^ FillColor.GetHashCode();
                return hashCode;
            }
        }
    }

}
