/*
 * Holds the user's kymograph sampling choices as bindable properties: two integer settings kept
 * inside fixed bounds, four on/off switches, and two read-only strings that show the allowed
 * ranges. Each setter stores the new value and calls OnPropertyChanged with the matching PROP_
 * name only when the value actually changes, so assigning the same value again raises nothing. The
 * integer setters clamp before that comparison, so an out-of-range entry that clamps to the
 * current value is dropped with no notification.
 */
using DravoNia.Utility;

namespace ValbeVio.MainGUI.ViewModels
{
    public class KymographSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Bounds and start value for NumSamples; its setter clamps into MIN..MAX, and
        /// SampleRangeString prints these same two numbers.
        /// </summary>
        public const int MIN_NUM_SAMPLES = 4;
        public const int MAX_NUM_SAMPLES = 400;
        public const int DEFAULT_NUM_SAMPLES = 60;

        /// <summary>
        /// Bounds and start value for SampleWidth, used by its setter and by WidthRangeString in
        /// the same way.
        /// </summary>
        public const int MIN_SAMPLE_WIDTH = 1;
        public const int MAX_SAMPLE_WIDTH = 10;
        public const int DEFAULT_SAMPLE_WIDTH = 3;

        /// <summary>
        /// Each name equals the property whose setter passes it to OnPropertyChanged, so a renamed
        /// property needs its constant renamed as well.
        /// </summary>
        public const string PROP_MULTI_CHAN = "MultiChannel";
        public const string PROP_INTENSITY_ONLY = "IntensityOnly";
        public const string PROP_NUM_SAMPLES = "NumSamples";
        public const string PROP_SAMPLE_WIDTH = "SampleWidth";
        public const string PROP_SAMPLE_INTERP = "SampleInterpolation";
        public const string PROP_SMOOTH_T = "UseTSmoothing";

        private bool multiChannel = true;
        private bool intensityOnly = false;
        private int numSamples = DEFAULT_NUM_SAMPLES;
        private int sampleWidth = DEFAULT_SAMPLE_WIDTH;
        private bool sampleInterpolation = false;
        private bool useTSmooth = false;

        public bool MultiChannel
        {
            get
            {
                return multiChannel;
            }
            set
            {
                if (multiChannel != value)
                {
                    multiChannel = value;
                    this.OnPropertyChanged(PROP_MULTI_CHAN);
                }
            }
        }

        public bool IntensityOnly
        {
            get
            {
                return intensityOnly;
            }
            set
            {
                if (intensityOnly != value)
                {
                    intensityOnly = value;
                    this.OnPropertyChanged(PROP_INTENSITY_ONLY);
                }
            }
        }

        public int NumSamples
        {
            get
            {
                return numSamples;
            }
            set
            {
                // Clamps into 4..400 before comparing: 2 becomes 4, 1000 becomes 400, and 60 stays
                // 60.
                if (value < MIN_NUM_SAMPLES)
                {
                    value = MIN_NUM_SAMPLES;
                }
                else if (value > MAX_NUM_SAMPLES)
                {
                    value = MAX_NUM_SAMPLES;
                }

                // Runs after clamping, so with 400 stored, setting 1000 clamps to 400 and sends no
                // notification.
                if (numSamples != value)
                {
                    numSamples = value;
                    this.OnPropertyChanged(PROP_NUM_SAMPLES);
                }
            }
        }

        public string SampleRangeString
        {
            get
            {
                // Rebuilt from the constants on each read, giving "(4 - 400)".
                return "(" + MIN_NUM_SAMPLES + " - " + MAX_NUM_SAMPLES + ")";
            }
            private set
            {
                // Ignore. Property shouldn't be directly set.
            }
        }

        public int SampleWidth
        {
            get
            {
                return sampleWidth;
            }
            set
            {
                // Same clamping as NumSamples, here into 1..10: 0 becomes 1 and 15 becomes 10.
                if (value < MIN_SAMPLE_WIDTH)
                {
                    value = MIN_SAMPLE_WIDTH;
                }
                else if (value > MAX_SAMPLE_WIDTH)
                {
                    value = MAX_SAMPLE_WIDTH;
                }

                if (sampleWidth != value)
                {
                    sampleWidth = value;
                    this.OnPropertyChanged(PROP_SAMPLE_WIDTH);
                }
            }
        }

        public string WidthRangeString
        {
            get
            {
                // Gives "(1 - 10)" from the width constants.
                return "(" + MIN_SAMPLE_WIDTH + " - " + MAX_SAMPLE_WIDTH + ")";
            }
            private set
            {
                // Ignore. Property shouldn't be directly set.
            }
        }

        public bool SampleInterpolation
        {
            get
            {
                return sampleInterpolation;
            }
            set
            {
                if (sampleInterpolation != value)
                {
                    sampleInterpolation = value;
                    this.OnPropertyChanged(PROP_SAMPLE_INTERP);
                }
            }
        }

        public bool UseTSmoothing
        {
            get
            {
                return useTSmooth;
            }
            set
            {
                if (useTSmooth != value)
                {
                    useTSmooth = value;
                    this.OnPropertyChanged(PROP_SMOOTH_T);
                }
            }
        }
    }
}
