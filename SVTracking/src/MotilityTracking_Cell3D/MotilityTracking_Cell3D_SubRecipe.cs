/*
 * Holds the settings for a 3D cell motility tracking step and turns them into the parameter
 * wrapper the tracking code runs on. The settings are the input channel and mask indices, object
 * size limits, search range, peak detection values and connectivity thresholds. CreateWrappedData
 * copies the tracking values into a new wrapper and fills in the rest with fixed values. Clone
 * gives an independent copy that still shares the same parent recipe. For serialization, the
 * parent link is dropped and every other field is optional, so older saved data still loads.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using System.Windows;

using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Imaging;

using ValbeVio.SVTracking.Recipes;
using ValbeVio.SVMeasurement.Recipes;
using FENDEVO;
using ValbeVio.RalnoTec.Recipes;
using ValbeVio.SVTracking.Data;
using ValbeVio.Presentation.ViewModels;
using ValbeVio.SVMeasurement.Data;
using System.Runtime.Serialization;

using ValbeVio.SVTracking.SoftTracking;

namespace ValbeVio.SVTracking.MotilityTracking_Cell3D
{
    [Serializable]
    [ModelValue()]
    public class MotilityTracking_Cell3D_SubRecipe : ITrackingSubRecipe
    {

        #region Protected Fields

        /// <summary>
        /// Not serialized, so this is null after loading until ParentRecipe is assigned again.
        /// </summary>
        [NonSerialized]
        protected TrackingChannelSubRecipe parentRecipe;
        /// <summary>
        /// Stays null until the MeasurementConfig getter first reads it, and Clone copies it only
        /// when it is set.
        /// </summary>
        [OptionalField]
        protected TrackingMeasurementTemplate measurementConfig = null;
        [OptionalField]
        protected bool parameterized = false;
        #endregion

        #region Public Fields
        /// <summary>
        /// These channel and mask indices are copied by Clone but are not put into the wrapper by
        /// CreateWrappedData.
        /// </summary>
        [OptionalField]
        public int confidenceImage_channelIndex = 1;
        [OptionalField]
        public int originalImage_channelIndex = 0;
        [OptionalField]
        public int backgroundMask_channelIndex = 1;
        [OptionalField]
        public int backgroundMask_maskIndex = 0;
        [OptionalField]
        public int partitionMask_channelIndex = 0;
        [OptionalField]
        public int partitionMask_maskIndex = 0;

        [OptionalField]
        public int minimumObjectSize = 5000;
        [OptionalField]
        public int maximumObjectSize = 500000;
        [OptionalField]
        public int maxSearchRange = 30;
        [OptionalField]
        public int minTrackLength = 4;
        [OptionalField]
        public int peakSeperationDistance = 8;
        [OptionalField]
        public int minimumPeakIntensity = 5;
        [OptionalField]
        public int lowerConnectivityThreshold = 3;
        [OptionalField]
        public int upperConnectivityThreshold = 5;

        /// <summary>
        /// Of these three, only singleChannel reaches the wrapper, as detectContacts;
        /// referenceDirection and crossChannel are only copied by Clone.
        /// </summary>
        [OptionalField]
        public int referenceDirection = 0;
        [OptionalField]
        public bool singleChannel = false;
        [OptionalField]
        public bool crossChannel = false;
        [OptionalField]
        public bool filterByMaximumCellSize = false;

        #endregion

        #region ITrackingSubRecipe Member

        public bool IsActive
        {
            get
            {
                return true;
            }
        }

        public bool Parameterized
        {
            get
            {
                return parameterized;
            }
            set
            {
                parameterized = value;
            }
        }
        public IModel ParentRecipe
        {
            get
            {
                return parentRecipe;
            }
            set
            {
                // The hard cast throws InvalidCastException for any value that is not a
                // TrackingChannelSubRecipe, while null passes through.
                parentRecipe = (TrackingChannelSubRecipe)value;
            }
        }

        public bool Ready
        {
            get
            {
                return true;
            }
        }

        public ArrayList LearnedImages
        {
            get
            {
                // Returns a new empty list on each read, so anything added to it is lost.
                return new ArrayList();
            }
        }

        public ArrayList LearnedTrajectories
        {
            get
            {
                return new ArrayList();
            }
            set
            {
                // The assigned value is thrown away.
                return;
            }
        }

        public TrackingMeasurementTemplate MeasurementConfig
        {
            get
            {
                // The first read stores the default config, so later reads return that same
                // instance.
                if (measurementConfig == null)
                {
                    measurementConfig = ValbeVio.SVMeasurement.Recipes.TrackingMeasurementCalculator.GetDefaultMeasurementConfig();
                }
                return measurementConfig;
            }
            set
            {
                measurementConfig = value;
            }
        }
        /// <summary>
        /// Builds a new wrapper on each call, so later changes to this recipe do not reach wrappers
        /// made earlier.
        /// </summary>
        public MotilityTracking3D_common.MotilityTracking3D_ParamsWrapper CreateWrappedData()
        {
            MotilityTracking3D_common.MotilityTracking3D_ParamsWrapper wr = new MotilityTracking3D_common.MotilityTracking3D_ParamsWrapper();
            wr.minimumCellSize = minimumObjectSize;
            wr.maximumCellSize = maximumObjectSize;
            wr.searchRange = maxSearchRange;
            wr.minimumTrackLength = minTrackLength;
            wr.peakSeperationDistance = peakSeperationDistance;
            wr.minimumPeakIntensity = minimumPeakIntensity;
            wr.lowerConnectivityThreshold = lowerConnectivityThreshold;
            wr.upperConnectivityThreshold = upperConnectivityThreshold;
            wr.detectContacts = singleChannel;
            wr.filterByMaximumCellSize = filterByMaximumCellSize;

            // These four values are fixed here and no recipe field can change them.
            wr.stabilityFrames = 0;
            wr.maxGreyLevel = 255;
            wr.zAxisScaling = (double)1;

            wr.allowLineageSplits = false;

            return wr;

        }
        /// <summary>
        /// The parent is shared by reference, while the measurement config is copied through its
        /// own Clone. parameterized is not copied, so the clone reports Parameterized as false.
        /// </summary>
        public ISubRecipe Clone()
        {
            MotilityTracking_Cell3D_SubRecipe clone = new MotilityTracking_Cell3D_SubRecipe();
            clone.parentRecipe = this.parentRecipe;



            if (this.measurementConfig != null)
            {
                clone.measurementConfig = this.measurementConfig.Clone();
            }

            clone.backgroundMask_channelIndex = this.backgroundMask_channelIndex;
            clone.backgroundMask_maskIndex = this.backgroundMask_maskIndex;

            clone.partitionMask_channelIndex = this.partitionMask_channelIndex;
            clone.partitionMask_maskIndex = this.partitionMask_maskIndex;

            clone.confidenceImage_channelIndex = this.confidenceImage_channelIndex;
            clone.originalImage_channelIndex = this.originalImage_channelIndex;

            clone.minimumObjectSize = this.minimumObjectSize;
            clone.maximumObjectSize = this.maximumObjectSize;
            clone.maxSearchRange = this.maxSearchRange;
            clone.minTrackLength = this.minTrackLength;
            clone.peakSeperationDistance = this.peakSeperationDistance;
            clone.minimumPeakIntensity = this.minimumPeakIntensity;
            clone.lowerConnectivityThreshold = this.lowerConnectivityThreshold;
            clone.upperConnectivityThreshold = this.upperConnectivityThreshold;
            clone.filterByMaximumCellSize = this.filterByMaximumCellSize;

            clone.referenceDirection = this.referenceDirection;
            clone.singleChannel = this.singleChannel;
            clone.crossChannel = this.crossChannel;

            return clone;
        }




        #endregion
        /// <summary>
        /// Runs before the stored values are applied, so the field keeps false only when the stream
        /// does not contain it. Formatter deserialization runs no field initializers, so any other
        /// optional field missing from the stream gets 0 or false, not the defaults written above.
        /// </summary>
        [OnDeserializing]
        internal void OnDeserializing(StreamingContext context)
        {
            filterByMaximumCellSize = false;
        }
    }
}
