/*
 * Wraps a ThresholdParams for UI binding. The type, mode and scale setters write to the model,
 * raise PropertyChanged and CacheDependentPropertyChanged, and then recompute the allowed
 * threshold bounds through updateRange. The threshold, kernel-size and zero-pixel setters only
 * write and notify. Bit depth comes from UpdateImageBounds or from the attached TargetImage list's
 * BasePrecision, whose ListChanged event stays subscribed while that source is attached. The
 * constructor routes through DataModel, so the baseline copy and the bounds exist before any other
 * member is used.
 */
using System;
using DravoNia.Utility;
using DravoNia.Modeling.Documentation;
using ValbeVio.MainGUI.Examination.Thresholding;
using ValbeVio.Presentation.Interfaces;
using System.ComponentModel;

namespace ValbeVio.MainGUI.ViewModels
{
    /// <summary>
    /// Exposes ThresholdParams for binding. It remembers a clone as the saved state for IsModified
    /// and Revert, and keeps the threshold bounds tied to bit depth, scale and type.
    /// </summary>
    public class ThresholdParamsViewModel : ViewModelBase, ICacheDependentViewModel
    {
        /// <summary>
        /// Property names shared by RefreshProperties and the change events. IsModifiedKey is
        /// raised after every cache-dependent change, because IsModified has no setter of its own.
        /// </summary>
        public const string DataModelKey = "DataModel";
        public const string IncludeZeroPixelsKey = "IncludeZeroPixels";
        public const string IsModifiedKey = "IsModified";

        protected ThresholdParams model;
        protected IFieldListSource targetImage;
        /// <summary>
        /// The setters write only to model, so this copy keeps the values from the last DataModel
        /// assignment until the next one.
        /// </summary>
        protected ThresholdParams savedParams;

        protected bool _advancedOptionEnabled = true;
        public bool AdvancedOptionEnabled
        {
            get { return _advancedOptionEnabled; }
            set
            {
                if (_advancedOptionEnabled != value)
                {
                    _advancedOptionEnabled = value;
                    // This flag is not stored in the model, so it cannot change IsModified, even
                    // though IsModified is raised here.
                    OnCacheDependentPropertyChanged("AdvancedOptionEnabled");
                }
            }
        }

        public ThresholdParams DataModel
        {
            get { return model; }
            set
            {
                // If the comparison finds the values equal, nothing runs and the existing baseline
                // is kept.
                if (model != value)
                {
                    model = value;
                    // The clone is taken on every new model, so an assignment becomes the new
                    // baseline that IsModified compares against.
                    savedParams = model.Clone();
                    RefreshProperties();
                    // Expanding keeps the new model's thresholds inside the recomputed bounds.
                    updateRange(true);
                }
            }
        }
        #region Threshold type
        public virtual ThresholdType Type
        {
            get { return model.ThresholdType; }
            [SpecAttribute(525)]
            set
            {
                if (model.ThresholdType != value)
                {
                    model.ThresholdType = value;
                    OnCacheDependentPropertyChanged("Type");
                    // Bounds are recomputed without the expand clamp. For example, switching from
                    // BimodalOffset to Range at 16 bits moves the minimum from -65535 to 0, even
                    // if LowerThreshold is below 0.
                    updateRange(false);
                }
            }
        }


        //BE CAREFUL WHEN ADDING ENUMERATIONS  
        public ThresholdType[] ThresholdTypes
        {
            get
            {
                // isBimodal decides the range for each type listed here. Any type not in its
                // switch gets a minimum of 0.
                return new ThresholdType[]{
                    ThresholdType.Range,
                    ThresholdType.BimodalOffset,
                    ThresholdType.BrightBimodalOffset,
                    ThresholdType.DarkBimodalOffset
                };
            }
        }
        #endregion
        #region Thresholding Mode
        public virtual ThresholdMode Mode
        {
            get { return model.ThresholdMode; }
            [SpecAttribute(525)]
            set
            {
                if (model.ThresholdMode != value)
                {
                    model.ThresholdMode = value;
                    OnCacheDependentPropertyChanged("Mode");
                    updateRange(false);
                }
            }
        }

        public virtual ThresholdMode[] ThresholdModes
        {
            // A new array is built on every read, so callers may change it without affecting this
            // view model.
            get { return new ThresholdMode[] { ThresholdMode.Direct, ThresholdMode.Adaptive }; }
        }
        #endregion
        #region Threshold Scale
        public virtual ThresholdScale Scale
        {
            get { return model.ThresholdScale; }
            [SpecAttribute(525)]
            set
            {
                if (model.ThresholdScale != value)
                {
                    model.ThresholdScale = value;
                    OnCacheDependentPropertyChanged("Scale");
                    updateRange(false);
                }
            }
        }


        public ThresholdScale[] ThresholdScales
        {
            get { return new ThresholdScale[] { ThresholdScale.Absolute, ThresholdScale.Percentile }; }
        }
        #endregion
        #region Image bounds
        /// <summary>
        /// The default of 16 gives (1 &lt;&lt; 16) - 1 = 65535, which matches the initial bounds of
        /// -65535 and 65535.
        /// </summary>
        protected int maxBitDepth = 16;
        public int MaxBitDepth
        {
            get { return maxBitDepth; }
            private set
            {
                if (maxBitDepth != value)
                {
                    maxBitDepth = value;
                    // This is a plain notification, so a bit-depth change alone does not raise
                    // IsModified or the cache event.
                    OnPropertyChanged("MaxBitDepth");
                }
            }
        }

        public void UpdateImageBounds(int bitDepth)
        {
            // Bit depth never goes below 8, so the raw maximum is at least 255.
            MaxBitDepth = Math.Max(8, bitDepth);
            updateRange(true);
        }

        #endregion
        #region Lower Threshold
        public virtual double LowerThreshold
        {
            get { return model.LowerThreshold; }
            [SpecAttribute(524)]
            set
            {
                // The value is not checked against LowerThresholdMinimum here, and no range update
                // follows.
                if (model.LowerThreshold != value)
                {
                    model.LowerThreshold = value;
                    OnCacheDependentPropertyChanged("LowerThreshold");
                }
            }
        }

        /// <summary>
        /// This starting value equals the bimodal 16-bit minimum and is replaced by the first
        /// updateRange call.
        /// </summary>
        protected double lowerThresholdMinimum = -65535;
        public virtual double LowerThresholdMinimum
        {
            get { return lowerThresholdMinimum; }
            set
            {
                // The minimum is clamped so it never rises above the current lower threshold,
                // which keeps the value inside its range.
                value = Math.Min(LowerThreshold, value);
                if (lowerThresholdMinimum != value)
                {
                    lowerThresholdMinimum = value;
                    OnPropertyChanged("LowerThresholdMinimum");
                }
            }
        }
        #endregion
        #region Upper Threshold
        public virtual double UpperThreshold
        {
            get { return model.UpperThreshold; }
            [SpecAttribute(524)]
            set
            {
                if (model.UpperThreshold != value)
                {
                    model.UpperThreshold = value;
                    OnCacheDependentPropertyChanged("UpperThreshold");
                }
            }
        }

        /// <summary>
        /// The field is kept under this name and is also written directly by updateRange.
        /// </summary>
        protected double uppderThresholdMaximum = 65535;
        public virtual double UpperThresholdMaximum
        {
            get { return uppderThresholdMaximum; }
            set
            {
                // The maximum is never lowered below the current upper threshold.
                value = Math.Max(UpperThreshold, value);
                if (uppderThresholdMaximum != value)
                {
                    uppderThresholdMaximum = value;
                    OnPropertyChanged("UpperThresholdMaximum");
                }
            }
        }
        #endregion
        #region Adaptive Block Size
        public virtual int AdaptiveKernelSize
        {
            get { return model.AdaptiveKernelSize; }
            set
            {
                // No range update follows, because the kernel size does not affect the threshold
                // bounds.
                if (model.AdaptiveKernelSize != value)
                {
                    model.AdaptiveKernelSize = value;
                    OnCacheDependentPropertyChanged("AdaptiveKernelSize");
                }
            }
        }
        #endregion
        #region Include Zero Pixels
        public virtual bool IncludeZeroPixels
        {
            // This maps to the inverse of ExcludeZero.
            get { return !model.ExcludeZero; }
            set
            {
                // ExcludeZero equal to value means the inverse differs, so this is the change
                // test. For example, IncludeZeroPixels true means ExcludeZero is false; setting
                // false matches, so ExcludeZero becomes true.
                if (model.ExcludeZero == value)
                {
                    model.ExcludeZero = !value;
                    OnCacheDependentPropertyChanged(IncludeZeroPixelsKey);
                }
            }
        }
        #endregion

        /// <summary>
        /// This is computed on each read, so it only reaches bound views when IsModifiedKey is
        /// raised.
        /// </summary>
        public bool IsModified { get { return !model.AreEqual(savedParams); } }

        /// <summary>
        /// model starts null, so this assignment sets the model, takes the baseline clone and
        /// computes the bounds.
        /// </summary>
        public ThresholdParamsViewModel(ThresholdParams dataModel) { DataModel = dataModel; }

        public IFieldListSource TargetImage
        {
            get { return targetImage; }
            set
            {
                if (targetImage != value)
                {
                    // The old source is detached first, so it stops calling imageSourceUpdated
                    // after being replaced.
                    if (targetImage != null) { targetImage.ListChanged -= imageSourceUpdated; }
                    targetImage = value; OnPropertyChanged("TargetImage");
                    // A precision of 0 keeps the previous bit depth.
                    if (targetImage != null && targetImage.List.BasePrecision != 0)
                    { MaxBitDepth = Math.Max(8, targetImage.List.BasePrecision); }
                    updateRange(true);
                    // The handler is attached only after the bounds reflect the new source.
                    if (targetImage != null) { targetImage.ListChanged += imageSourceUpdated; }
                }
            }
        }

        private void imageSourceUpdated(object sender, EventArgs e)
        {
            // A precision of zero or less leaves the bit depth and the bounds unchanged.
            if (targetImage.List.BasePrecision > 0)
            {
                MaxBitDepth = Math.Max(8, targetImage.List.BasePrecision);
                updateRange(true);
            }
        }

        public override void RefreshProperties()
        {
            base.RefreshProperties();
            // All bound properties are re-announced, including IsModified, as after a whole-model
            // swap.
            OnPropertyChanged("LowerThreshold", "LowerThresholdMinimum", "UpperThreshold",
                              "UpperThresholdMaximum", "Type", "Mode", "Scale", "MaxBitDepth", DataModelKey,
                              "AdaptiveKernelSize", IncludeZeroPixelsKey, IsModifiedKey);
        }

        private static bool isPercentile(ThresholdScale scale)
        {
            return scale == ThresholdScale.Percentile;
        }



        private static bool isBimodal(ThresholdType type)
        {
            switch (type)
            {

                // Range, and any type not listed, falls to the default and keeps a minimum of 0.
                case ThresholdType.BimodalOffset:
                case ThresholdType.BrightBimodalOffset:
                case ThresholdType.DarkBimodalOffset:
                    return true;
                default: return false;
            }
        }


        /// <summary>
        /// Example: 12-bit raw gives 0..4095; a bimodal type makes it -4095..4095; percentile gives
        /// 0..100 or -100..100. With expandRange the public setters widen the bounds to include the
        /// current thresholds. Otherwise the fields are set as computed, without that clamp.
        /// </summary>
        protected void updateRange(bool expandRange)
        {
            // For example, 8 bits gives 255 and 12 bits gives 4095.
            int maxValue = (1 << maxBitDepth) - 1;

            // Tight bounds will check this property twice, so default to out of bounds
            LowerThresholdMinimum = int.MinValue;
            // Through the clamping setters, these extremes normally beat the current thresholds,
            // so the old bounds are cleared and announced before the new ones are applied.
            UpperThresholdMaximum = int.MaxValue;

            // Percentile ignores bit depth, so an 8-bit and a 16-bit image both get a maximum of
            // 100.
            int displayMax = isPercentile(Scale) ? 100 : maxValue;
            int displayMin = isBimodal(Type) ? -displayMax : 0;

            if (expandRange)
            {
                // The setters clamp against the thresholds. For example, a LowerThreshold of -10
                // with displayMin 0 leaves the minimum at -10.
                LowerThresholdMinimum = displayMin;
                UpperThresholdMaximum = displayMax;
            }
            else
            {
                // The fields are written directly and announced together, so the thresholds can
                // end up outside the new bounds.
                lowerThresholdMinimum = displayMin;
                uppderThresholdMaximum = displayMax;
                OnPropertyChanged("LowerThresholdMinimum", "UpperThresholdMaximum");
            }
        }

        public void Revert()
        {
            // Before the assignment below, savedParams still holds the baseline from the last
            // DataModel assignment.
            double lowerThresholdSaved = savedParams.LowerThreshold;
            double upperThresholdSaved = savedParams.UpperThreshold;

            // The saved thresholds are read first because this assignment re-clones savedParams
            // and recalculates the range.
            DataModel = savedParams;

            // The range is widened before the values are set, so the saved thresholds fit within
            // the bounds.
            UpperThresholdMaximum = Math.Max(upperThresholdSaved, UpperThresholdMaximum);
            LowerThresholdMinimum = Math.Min(lowerThresholdSaved, LowerThresholdMinimum);

            // After the swap, model is the former baseline object, so these values normally match
            // already and the setters raise nothing.
            LowerThreshold = lowerThresholdSaved;
            UpperThreshold = upperThresholdSaved;

            // Raised once more so cache consumers refresh, even when no threshold setter raised
            // the event.
            if (CacheDependentPropertyChanged != null)
            {
                CacheDependentPropertyChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Order matters: cache listeners run before IsModified is raised, and each change
        /// re-raises IsModified.
        /// </summary>
        protected void OnCacheDependentPropertyChanged(string propertyName)
        {
            // The property's own notification comes first, so a cache listener reading it sees the
            // new value.
            OnPropertyChanged(propertyName);
            if (CacheDependentPropertyChanged != null) { CacheDependentPropertyChanged(this, EventArgs.Empty); }
            OnPropertyChanged(IsModifiedKey);
        }

        /// <summary>
        /// Listeners learn only that something changed; the property name travels in the
        /// PropertyChanged event raised just before.
        /// </summary>
        public event EventHandler CacheDependentPropertyChanged;
    }
}
