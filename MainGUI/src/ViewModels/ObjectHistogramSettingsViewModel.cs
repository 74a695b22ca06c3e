/*
 * Holds the settings for an object histogram. They cover how radial bands are formed (fixed count,
 * fixed width or custom), the band count and width within fixed bounds, whether bands stay
 * synchronized, how values are normalized, and whether export writes bins or full data. Each
 * choice group is stored as one enum or bool and exposed as several bool properties, so exactly
 * one flag in a group reads true. Band changes raise RadialBandSettingsChanged, synchronization
 * changes raise SynchronizedChanged, normalization changes raise GeneralSettingsChanged, and
 * export changes raise only property changes.
 */
using System;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.ViewModels
{
    public class ObjectHistogramSettingsViewModel : ViewModelBase
    {
        public event EventHandler GeneralSettingsChanged;


        #region Band Settings

        public event EventHandler SynchronizedChanged;

        public event EventHandler RadialBandSettingsChanged;

        /// <summary>
        /// FixedCount is the first member, so bandMode starts as FixedCount without being assigned.
        /// It is also the mode that clearing any band flag falls back to.
        /// </summary>
        protected enum BandMode { FixedCount, FixedWidth, CustomBand }

        public const string ModeFixedCountKey = "ModeFixedCount";
        public const string ModeFixedWidthKey = "ModeFixedWidth";
        public const string ModeCustomBandsKey = "ModeCustomBands";
        protected BandMode bandMode;


        public const string NumBandsKey = "NumBands";
        public const int MinNumBands = 1;
        public const int MaxNumBands = 10;
        protected int _NumBands = 2;
        public int NumBands
        {
            get { return _NumBands; }
            set
            {
                // Equal or out-of-range values are dropped silently. From 2, setting 11 or 0
                // leaves 2 and raises nothing.
                if (_NumBands != value && value >= MinNumBands && value <= MaxNumBands)
                {
                    _NumBands = value;
                    this.OnPropertyChanged(NumBandsKey);
                    NotifyUpdateBandSettings();
                }
            }
        }


        public const string BandWidthKey = "BandWidth";
        public const int MinBandWidth = 1;
        public const int MaxBandWidth = 250;
        protected int _BandWidth = 10;
        public int BandWidth
        {
            get { return _BandWidth; }
            set
            {
                // The same rule applies here within 1 to 250. Setting 300 keeps the old width and
                // raises no notification.
                if (_BandWidth != value && value >= MinBandWidth && value <= MaxBandWidth)
                {
                    _BandWidth = value;
                    this.OnPropertyChanged(BandWidthKey);
                    NotifyUpdateBandSettings();
                }
            }
        }

        protected bool _ModeFixedWidth;
        public bool ModeFixedCount
        {
            get { return bandMode == BandMode.FixedCount; }
            set
            {
                // Turning a mode on raises the new mode's key and the old mode's key, so both
                // bound flags refresh. Turning it off falls back to FixedCount. Clearing
                // ModeFixedCount itself leaves the mode as FixedCount, yet
                // RadialBandSettingsChanged still fires.
                if (ModeFixedCount != value)
                {
                    if (value)
                    {
                        BandMode oldMode = bandMode;
                        bandMode = BandMode.FixedCount;
                        NotifyModeChanged(bandMode);
                        NotifyModeChanged(oldMode);
                    }
                    else
                    {
                        ResetBandMode();
                    }
                    NotifyUpdateBandSettings();
                }
            }
        }

        protected bool _ModeFixedCount = true;
        public bool ModeFixedWidth
        {
            get { return bandMode == BandMode.FixedWidth; }
            set
            {
                // For example, from FixedCount, setting true gives FixedWidth and raises
                // ModeFixedWidth and then ModeFixedCount. Setting it false again resets to
                // FixedCount through ResetBandMode.
                if (ModeFixedWidth != value)
                {
                    if (value)
                    {
                        BandMode oldMode = bandMode;
                        bandMode = BandMode.FixedWidth;
                        NotifyModeChanged(bandMode);
                        NotifyModeChanged(oldMode);
                    }
                    else
                    {
                        ResetBandMode();
                    }
                    NotifyUpdateBandSettings();
                }
            }
        }

        protected bool _ModeCustomBands;
        public bool ModeCustomBands
        {
            get { return bandMode == BandMode.CustomBand; }
            set
            {
                // Follows the same steps as ModeFixedWidth, for the custom band mode.
                if (ModeCustomBands != value)
                {
                    if (value)
                    {
                        BandMode oldMode = bandMode;
                        bandMode = BandMode.CustomBand;
                        NotifyModeChanged(bandMode);
                        NotifyModeChanged(oldMode);
                    }
                    else
                    {
                        ResetBandMode();
                    }
                    NotifyUpdateBandSettings();
                }
            }
        }

        public const string SynchronizedKey = "Synchronized";
        protected bool _Synchronized = true;
        public bool Synchronized
        {
            get
            {
                return _Synchronized;
            }
            set
            {
                // Defaults to true. A change raises SynchronizedChanged, not the band event.
                if (_Synchronized != value)
                {
                    _Synchronized = value;
                    this.OnPropertyChanged(SynchronizedKey);
                    NotifyUpdateSynchronized();
                }
            }
        }


        #endregion

        #region General Settings

        /// <summary>
        /// Three bools share this one enum, which starts at TotalLineValue. Clearing
        /// NormalizeModeTotal selects PeakLineValue, and clearing either of the other two selects
        /// TotalLineValue.
        /// </summary>
        public enum NormalizationMode { PeakLineValue, TotalLineValue, TotalObjectValue}

        public const string NormalizeModeTotalKey = "NormalizeModeTotal";
        public const string NormalizeModePeakKey = "NormalizeModePeak";
        public const string NormalizeModeObjectKey = "NormalizeModeObject";
        protected NormalizationMode normalization = NormalizationMode.TotalLineValue;
        public bool NormalizeModeTotal
        {
            get { return normalization == NormalizationMode.TotalLineValue; }
            set 
            {
                // All three keys are raised because any change flips two of the bools, and
                // GeneralSettingsChanged follows.
                if (this.NormalizeModeTotal != value)
                {
                    if (value)
                    {
                        this.normalization = NormalizationMode.TotalLineValue;
                    }
                    else
                    {
                        this.normalization = NormalizationMode.PeakLineValue;
                    }
                    this.OnPropertyChanged(
                        NormalizeModeTotalKey, 
                        NormalizeModePeakKey,
                        NormalizeModeObjectKey);

                    NotifyUpdateGeneralSettings();
                    
                }
            }
        }

        public bool NormalizeModePeak
        {
            get { return normalization == NormalizationMode.PeakLineValue; }
            set 
            {
                if (this.NormalizeModePeak != value)
                {
                    if (value)
                    {
                        this.normalization = NormalizationMode.PeakLineValue;
                    }
                    else
                    {
                        // Clearing Peak while it is set moves to TotalLineValue.
                        this.normalization = NormalizationMode.TotalLineValue;
                    }
                    this.OnPropertyChanged(
                        NormalizeModeTotalKey,
                        NormalizeModePeakKey,
                        NormalizeModeObjectKey);
                    
                    NotifyUpdateGeneralSettings();
                }
            }
        }

        public bool NormalizeModeObject
        {
            get { return normalization == NormalizationMode.TotalObjectValue; }
            set
            {
                if (this.NormalizeModeObject != value)
                {
                    if (value)
                    {
                        this.normalization = NormalizationMode.TotalObjectValue;
                    }
                    else
                    {
                        // Clearing Object moves to TotalLineValue, whatever mode was set before
                        // Object.
                        this.normalization = NormalizationMode.TotalLineValue;
                    }
                    this.OnPropertyChanged(
                        NormalizeModeTotalKey,
                        NormalizeModePeakKey,
                        NormalizeModeObjectKey);

                    NotifyUpdateGeneralSettings();
                }
            }
        }

        public const string ExportModeBinsKey = "ExportModeBins";
        public const string ExportModeFullKey = "ExportModeFull";
        protected bool _ExportModeBins = true;
        public bool ExportModeBins
        {
            get
            {
                return _ExportModeBins;
            }
            set
            {
                // Both export keys are raised because ExportModeFull is derived from this field.
                // No settings event fires.
                if (_ExportModeBins != value)
                {
                    _ExportModeBins = value;
                    this.OnPropertyChanged(
                        ExportModeBinsKey, 
                        ExportModeFullKey);
                }
            }
        }

        public bool ExportModeFull
        {
            get
            {
                return !ExportModeBins;
            }
            set
            {
                // Writes the inverse into ExportModeBins, which performs the change check and
                // raises both keys.
                ExportModeBins = !value;
            }
        }

        #endregion

        private void ResetBandMode()
        {
            // When the mode is already FixedCount nothing is raised. Otherwise the mode switches
            // to FixedCount and raises ModeFixedCount and the previous mode's key.
            if (bandMode != BandMode.FixedCount)
            {
                BandMode oldMode = bandMode;

                bandMode = BandMode.FixedCount;

                this.OnPropertyChanged(ModeFixedCountKey);
                NotifyModeChanged(oldMode);
            }
        }

        private void NotifyModeChanged(BandMode mode)
        {
            // Maps a mode to its property key, so both the newly selected flag and the deselected
            // one can be refreshed.
            switch (mode)
            {
                case BandMode.FixedCount:
                    this.OnPropertyChanged(ModeFixedCountKey);
                    break;
                case BandMode.FixedWidth:
                    this.OnPropertyChanged(ModeFixedWidthKey);
                    break;
                case BandMode.CustomBand:
                    this.OnPropertyChanged(ModeCustomBandsKey);
                    break;
            }
        }

        #region Notifications

        protected void NotifyUpdateBandSettings()
        {
            // The event is null when there are no subscribers, and the other two raisers use the
            // same check.
            if (this.RadialBandSettingsChanged != null)
            {
                RadialBandSettingsChanged(this, EventArgs.Empty);
            }
        }

        protected void NotifyUpdateSynchronized()
        {
            if (this.SynchronizedChanged != null)
            {
                SynchronizedChanged(this, EventArgs.Empty);
            }
        }

        protected void NotifyUpdateGeneralSettings()
        {
            if (this.GeneralSettingsChanged != null)
            {
                GeneralSettingsChanged(this, EventArgs.Empty);
            }
        }

        #endregion

    }
}
