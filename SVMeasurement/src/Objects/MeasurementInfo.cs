/*
 * Describes one measurement by name, display name, kind (series or statistic) and target (object
 * or field), and turns the kind and target into text. ToString joins them, so target Object, type
 * Series and display name "Area" give "(Object Series) Area".
 */
using System;

using DravoNia.Measurement;

namespace ValbeVio.SVMeasurement.Objects
{
    public class MeasurementInfo
    {
        public enum MeasureType { Series, Statistic };
        public enum MeasureTarget { Object, Field };

        /// <summary>
        /// With the parameterless constructor, both names stay empty and type and target keep their
        /// first enum members, Series and Object.
        /// </summary>
        protected string name = string.Empty;
        protected string displayName = string.Empty;
        protected MeasureType type;
        protected MeasureTarget targetType;

        public string Name
        {
            get { return name; }

            set
            {
                // The change check only skips a redundant assignment; nothing else happens on
                // change.
                if (name != value)
                {
                    name = value;
                }
            }
        }

        public string DisplayName
        {
            get { return displayName; }

            set
            {
                if (displayName != value)
                {
                    displayName = value;
                }
            }
        }

        public MeasureType Type
        {
            get { return type; }

            set
            {
                if (type != value)
                {
                    type = value;
                }
            }
        }

        /// <summary>
        /// A value outside the enum, such as one cast from an int, falls to the default case and
        /// yields an empty string.
        /// </summary>
        public string TypeString
        {
            get
            {
                string typeString = string.Empty;
                switch (Type)
                {
                    case MeasureType.Series:
                        typeString = "Series";
                        break;
                    case MeasureType.Statistic:
                        typeString = "Statistic";
                        break;
                    default:
                        break;
                }

                return typeString;
            }

            // The private setter does nothing, so TypeString always follows Type.
            private set { }
        }

        public MeasureTarget TargetType
        {
            get { return targetType; }

            set
            {
                if (targetType != value)
                {
                    targetType = value;
                }
            }
        }

        public string TargetString
        {
            get
            {
                string targetString = string.Empty;
                switch (TargetType)
                {
                    case MeasureTarget.Object:
                        targetString = "Object";
                        break;
                    case MeasureTarget.Field:
                        targetString = "Field";
                        break;
                    default:
                        break;
                }

                return targetString;
            }

            // Also ignored, so TargetString always follows TargetType.
            private set { }
        }

        public MeasurementInfo()
        {
        }

        /// <summary>
        /// Assigns through the properties, so the same change checks apply.
        /// </summary>
        public MeasurementInfo(string name, string displayName, MeasureType type, MeasureTarget target)
        {
            Name = name;
            DisplayName = displayName;
            Type = type;
            TargetType = target;
        }

        public override string ToString()
        {
            return string.Format("({0} {1}) {2}", TargetString, TypeString, DisplayName);
        }
    }
}
