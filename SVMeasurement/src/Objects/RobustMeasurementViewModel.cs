/*
 * Holds the settings of a robust measurement for a view: an enhancement type, three radii and two
 * percentiles. Switches choose ring ratio, percentile ratio, and trim mean versus percentile. Each
 * setter that changes a value raises a change notification named by one of the key constants. The
 * numeric setters first clamp the value. They may then push a neighbouring value through its own
 * setter, which keeps inner ≤ middle ≤ outer and lower ≤ upper. Description and FullDescription
 * build display text from the current values on every read.
 */
using System;
using System.Windows;
using DravoNia.Imaging;
using DravoNia.Utility;


namespace ValbeVio.SVMeasurement.Objects
{
    public class RobustMeasurementViewModel : ViewModelBase
    {
        #region Public Constants
        /// <summary>
        /// Each key matches its property's name and is the string passed to OnPropertyChanged.
        /// </summary>
        public const string NameKey = "Name";
        public const string EnhancementKey = "Enhancement";
        public const string InnerRadiusKey = "InnerRadius";
        public const string MiddleRadiusKey = "MiddleRadius";
        public const string OuterRadiusKey = "OuterRadius";
        public const string UseRingRatioKey = "UseRingRatio";
        public const string MeasurementTypeKey = "MeasurementType";
        public const string UseTrimMeanKey = "UseTrimMean";
        public const string UsePercentileKey = "UsePercentile";
        public const string UpperPercentileKey = "UpperPercentile";
        public const string LowerPercentileKey = "LowerPercentile";
        public const string UsePercentileRatioKey = "UsePercentileRatio";
        #endregion Public Constants
        #region Constants
        /// <summary>
        /// Percentiles are fractions clamped to 0..1 and radii are clamped to 0..5. Both limits are
        /// ints compared against float values.
        /// </summary>
        private const int MAX_PERCENTILE = 1;
        private const int MAX_RADIUS = 5;
        #endregion Constants
        #region Public Enums

        public enum RobustEnhancement : int
        {
            Original,
            StandardDeviation,
            BrightEdge,
            DarkEdge,
            BrightSpot,
            DarkSpot
        }

        public enum MeasureType : int
        {
            Percentile,
            TrimMean
        }

        #endregion Public Enums
        #region Protected Fields
        /// <summary>
        /// The defaults already satisfy the ordering the setters enforce: radii 0.25 ≤ 0.75 ≤ 0.95
        /// and percentiles 0.05 ≤ 0.95.
        /// </summary>
        protected string name = "Robust Measure";
        protected RobustEnhancement enhancement;
        protected float innerRadius = 0.25f;
        protected float middleRadius = 0.75f;
        protected float outerRadius = 0.95f;
        protected bool useRingRatio = true;
        protected bool useTrimMean = false;
        protected float upperPercentile = 0.95f;
        protected float lowerPercentile = 0.05f;
        protected bool usePercentileRatio = true;
        #endregion Protected Fields
        #region Public Properties

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged(NameKey);
                }
            }
        }

        /// <summary>
        /// Example: BrightEdge, inner radius 0.25 and upper percentile 0.95 give "BrE     InR: 0.25
        /// UpP: 0.95".
        /// </summary>
        public string Description
        {
            get
            {
                string description = String.Format("{0}     InR: {1:0.00}     UpP: {2:0.00}",
                    EnhancementAbbreviation, InnerRadius, UpperPercentile);
                return description;
            }
            private set
            {
            }
        }

        public string FullDescription
        {
            get
            {
                // The middle and outer radius lines appear only when UseRingRatio is on, and the
                // lower percentile line only when UsePercentileRatio is on.
                string Rings = UseRingRatio ? String.Format(
                    "\nMiddle Radius: {0:0.00}\nOuter Radius: {1:0.00}",
                    MiddleRadius, OuterRadius) : String.Empty;

                string description = String.Format(
                    "Enhancement: {0}\nInner Radius: {1:0.00}{2}\nUpper Percentile: {3:0.00}",
                    Enhancement,InnerRadius,Rings,UpperPercentile);

                if (UsePercentileRatio)
                    description = String.Format("{0}\nLower Percentile: {1:0.00}",
                        description, LowerPercentile);

                return description;
            }
            private set
            {
            }
        }

        public string EnhancementAbbreviation
        {
            get
            {
                // An enum value outside the six cases leaves this empty.
                string abbrev = string.Empty;
                switch (Enhancement)
                {
                    case RobustEnhancement.Original:
                        abbrev = "Org";
                        break;
                    case RobustEnhancement.BrightEdge:
                        abbrev = "BrE";
                        break;
                    case RobustEnhancement.DarkEdge:
                        abbrev = "DaE";
                        break;
                    case RobustEnhancement.BrightSpot:
                        abbrev = "BrS";
                        break;
                    case RobustEnhancement.DarkSpot:
                        abbrev = "DaS";
                        break;
                    case RobustEnhancement.StandardDeviation:
                        abbrev = "StD";
                        break;
                }
                return abbrev;
            }
            private set
            {
            }
        }

        public RobustEnhancement Enhancement
        {
            get
            {
                return enhancement;
            }
            set
            {
                if (enhancement != value)
                {
                    enhancement = value;
                    OnPropertyChanged(EnhancementKey);
                }
            }
        }

        public float InnerRadius
        {
            get
            {
                return innerRadius;
            }
            set
            {
                // Example: setting 6 clamps to 5. Since 5 > middle 0.75, MiddleRadius is set to 5.
                // That in turn sets OuterRadius to 5, because 5 > 0.95. Then middle and inner are
                // stored, so all three end at 5 and each raises its notification.
                if (value < 0)
                    value = 0;
                else if (value > MAX_RADIUS)
                    value = MAX_RADIUS;
                if (innerRadius != value)
                {
                    if (value > MiddleRadius)
                    MiddleRadius = value;
                    innerRadius = value;
                    OnPropertyChanged(InnerRadiusKey);
                }
            }
        }

        public float MiddleRadius
        {
            get
            {
                return middleRadius;
            }
            set
            {
                if (value < 0)
                    value = 0;
                else if (value > MAX_RADIUS)
                    value = MAX_RADIUS;
                // Only one neighbour moves. Example: 0.1 with inner 0.25 pulls InnerRadius down to
                // 0.1 and then stores middle 0.1. A value above the outer radius pushes
                // OuterRadius up instead.
                if (middleRadius != value)
                {
                    if (value > OuterRadius)
                        OuterRadius = value;
                    else if (value < InnerRadius)
                        InnerRadius = value;

                    middleRadius = value;
                    OnPropertyChanged(MiddleRadiusKey);
                }
            }
        }

        public float OuterRadius
        {
            get
            {
                return outerRadius;
            }
            set
            {
                if (value < 0)
                    value = 0;
                else if (value > MAX_RADIUS)
                    value = MAX_RADIUS;
                if (outerRadius != value)
                {
                    // Example: 0.5 with middle 0.75 pulls MiddleRadius down to 0.5. That passes
                    // the inner check because 0.5 ≥ 0.25, and then outer is stored as 0.5.
                    if (value < MiddleRadius)
                        MiddleRadius = value;
                    outerRadius = value;
                    OnPropertyChanged(OuterRadiusKey);
                }
            }
        }
        
        public bool UseRingRatio
        {
            get
            {
                return useRingRatio;
            }
            set
            {
                if (useRingRatio != value)
                {
                    useRingRatio = value;
                    OnPropertyChanged(UseRingRatioKey);
                }
            }
        }

        /// <summary>
        /// Has no field of its own; it is derived from UseTrimMean, and the setter only flips
        /// UseTrimMean when the type actually changes.
        /// </summary>
        public MeasureType MeasurementType
        {
            get
            {
                if (UseTrimMean) return MeasureType.TrimMean;
                else return MeasureType.Percentile;
            }
            set
            {
                if (value != MeasurementType) UseTrimMean = (value == MeasureType.TrimMean);
            }
        }

        public bool UseTrimMean
        {
            get
            {
                return useTrimMean;
            }
            set
            {
                // UsePercentile and MeasurementType are both derived from this flag, so one change
                // raises all three notifications.
                if (useTrimMean != value)
                {
                    useTrimMean = value;
                    OnPropertyChanged(UseTrimMeanKey);
                    OnPropertyChanged(UsePercentileKey);
                    OnPropertyChanged(MeasurementTypeKey);
                }
            }
        }

        public bool UsePercentile
        {
            get
            {
                return !UseTrimMean;
            }
            set
            {
                // Stores the inverse into UseTrimMean, which raises the notifications.
                UseTrimMean = !value;
            }
        }

        public float UpperPercentile
        {
            get
            {
                return upperPercentile;
            }
            set
            {
                if (value < 0)
                    value = 0;
                else if (value > MAX_PERCENTILE)
                    value = MAX_PERCENTILE;
                // Example: 0.02 with lower 0.05 first pulls LowerPercentile down to 0.02. Lower's
                // own check against the old upper of 0.95 passes, and then upper is stored as
                // 0.02.
                if (upperPercentile != value)
                {
                    if (value < LowerPercentile)
                        LowerPercentile = value;
                    upperPercentile = value;
                    OnPropertyChanged(UpperPercentileKey);
                }
            }
        }

        public float LowerPercentile
        {
            get
            {
                return lowerPercentile;
            }
            set
            {
                if (value < 0)
                    value = 0;
                else if (value > MAX_PERCENTILE)
                    value = MAX_PERCENTILE;
                // Mirror of UpperPercentile: a value above the upper percentile raises
                // UpperPercentile to match before lower is stored.
                if (lowerPercentile != value)
                {
                    if (value > UpperPercentile)
                        UpperPercentile = value;
                    lowerPercentile = value;
                    OnPropertyChanged(LowerPercentileKey);
                }
            }
        }

        public bool UsePercentileRatio
        {
            get
            {
                return usePercentileRatio;
            }
            set
            {
                if (usePercentileRatio != value)
                {
                    usePercentileRatio = value;
                    OnPropertyChanged(UsePercentileRatioKey);
                }
            }
        }

        #endregion Public Properties
    }
}
