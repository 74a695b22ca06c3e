/*
 * Backs an integer slider for one operator pin: Value writes through to the base class's stored
 * value, and MinValue and MaxValue give the slider's scale. Limits set in the pin's metadata take
 * priority over the constraint-derived limits that updateConstraints stores in the backing fields.
 */
using System;
using System.Linq;

using DravoNia.Modeling.Documentation;
using DravoNia.Modeling;

namespace ValbeVio.SVEnhancement.ViewModels.ParameterViewModels
{
    [Spec(559)]
    class IntegerParameterViewModel : ParameterViewModelBase
    {
        public const string MinValueKey = "MinValue";
        public const string MaxValueKey = "MaxValue";
        public const string ValueKey = "Value";
        private int minValue;
        private int maxValue;
        private int intValue;

        /// <summary>
        /// Represents the lower limit of the range of values an IntegerSlider will 
        /// show on its scale.
        /// </summary>
        public int MinValue
        {
            get
            {
                // Metadata wins only when HasMinimum is set and Min parses as an int, e.g. Min
                // "10" gives 10; an unparsable Min such as "1e3" falls back to the stored field.
                // MaxValue below follows the same rule.
                int parsedMin = minValue;
                if (MetaData.HasMinimum && int.TryParse(MetaData.Min, out parsedMin))
                {
                    return parsedMin;
                }
                return minValue;
            }
            private set
            {
                if (minValue != value)
                {
                    minValue = value;
                    OnPropertyChanged(MinValueKey);
                }
            }
        }

        /// <summary>
        /// Represents the upper limit of the range of values an IntegerSlider will 
        /// show on its scale.
        /// </summary>
        public int MaxValue
        {
            get
            {
                int parsedMax = maxValue;
                if (MetaData.HasMaximum && int.TryParse(MetaData.Max, out parsedMax))
                {
                    return parsedMax;
                }
                return maxValue;
            }
            set
            {
                if (maxValue != value)
                {
                    maxValue = value;
                    OnPropertyChanged(MaxValueKey);
                }
            }
        }

        /// <summary>
        /// The value within a MinValue to MaxValue range selected by the user.
        /// </summary>
        public int Value
        {
            get
            {
                return intValue;
            }
            set
            {
                if (intValue != value)
                {
                    intValue = value;
                    // Writing through keeps the operation's stored operand in step with the
                    // slider.
                    StoredValue = intValue; // Hash Table
                    OnCacheDependentPropertyChanged(ValueKey);
                }
            }
        }
        
        public IntegerParameterViewModel(OperatorPin opPin, FendevoOp operation, InputAttribute parameterConstraints) : base(opPin, operation, parameterConstraints)
        {
            // StoredValue must be a boxed int here, or the unboxing cast throws.
            Value = (int)StoredValue;
        }

        /// <summary>
        /// Limits that come from metadata are left to the getters; otherwise the constraint's
        /// limits are stored, with the maximum raised to the current Value so the value stays on
        /// the scale. Example: constraint MinValue 5 and MaxValue 3 with Value 0 give Min 5 and Max
        /// 3, and Max is then forced to 6. When both limits come from metadata, that assignment
        /// changes only the backing field, which the getter ignores.
        /// </summary>
        protected override void updateConstraints(InputAttribute constraint)
        {
            if (!MetaData.HasMaximum)
            {
                MaxValue = (int)Math.Max(constraint.MaxValue, Value);
            }

            if (!MetaData.HasMinimum)
            {
                MinValue = (int)constraint.MinValue;
            }
            
            if (MaxValue <= MinValue)
            {
                MaxValue = MinValue + 1;
            }
            // Raised even when the setters saw no change, so bindings reread limits that come from
            // metadata.
            OnPropertyChanged(MinValueKey, MaxValueKey);
        }

        public override void Revert()
        {
            // originalValue must also be a boxed int; going through Value updates the stored
            // operand and raises the notification.
            Value = (int)originalValue;
        }

    }
}
