/*
 * Wraps a Range model with Minimum, Maximum and Interval setters that rebuild the model, and
 * Extent and FrameCount read from it. Setting a bound that crosses the other bound drags the other
 * bound along first.
 */
using System;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.ViewModels
{
    public class RangeViewModel : ViewModelBase
    {
        private Range model;

        public Range Model
        {
            get => model;
            set
            {
                if (model != value)
                {
                    model = value;
                    // Replacing the whole model raises every dependent property at once.
                    OnPropertyChanged(nameof(Model), nameof(Minimum), nameof(Maximum), nameof(Interval), nameof(Extent),
                        nameof(FrameCount));
                }
            }
        }

        public int Minimum
        {
            get => model.Min;
            set
            {
                if (model.Min != value)
                {
                    // Example: range 2..5, set Minimum to 8; Maximum is first raised to 8 (its own
                    // setter keeps Minimum at 2), then the model becomes 8..8.
                    Maximum = Math.Max(Maximum, value);
                    model = new Range(value, Maximum, Interval, false);
                    this.OnPropertyChanged(nameof(Minimum));
                    notifyAllDerivedProperties();
                }
            }
        }

        public int Maximum
        {
            get => model.Max;
            set
            {
                if (model.Max != value)
                {
                    // Mirrors Minimum: on range 4..9, setting Maximum to 1 first lowers Minimum to
                    // 1, then the model becomes 1..1.
                    Minimum = Math.Min(Minimum, value);
                    model = new Range(Minimum, value, Interval, false);
                    this.OnPropertyChanged(nameof(Maximum));
                    notifyAllDerivedProperties();
                }
            }
        }

        public int Extent => model.Extent;

        public int Interval
        {
            get => model.Interval;
            set
            {
                if (model.Interval != value)
                {
                    model = new Range(Minimum, Maximum, value, false);
                    this.OnPropertyChanged(nameof(Interval));
                    notifyAllDerivedProperties();
                }
            }
        }

        private void notifyAllDerivedProperties()
        {
            OnPropertyChanged(nameof(FrameCount), nameof(Extent));
        }

        public int FrameCount => model.Count;

        public RangeViewModel()
        {
            // Starting from Range.Empty keeps the getters from reading an unset model.
            model=Range.Empty;
        }

        public RangeViewModel(Range rangeModel)
        {
            model = rangeModel;
        }
    }
}
