/*
 * Edits a float operator parameter. Value is kept in step with the value stored on the operation,
 * and a MinValue/MaxValue range is derived from the input constraints. The base constructor
 * applies the constraints through updateConstraints before Value is read from storage, so this
 * constructor widens MaxValue again to cover the loaded value. Each change to Value is written
 * through to StoredValue and raises the cache-dependent notification.
 */
namespace ValbeVio.SVEnhancement.ViewModels.ParameterViewModels
{
    using System;
    using System.Linq;
    using DravoNia.Modeling;
    using DravoNia.Modeling.Documentation;

    [Spec(559)]
    class FloatParameterViewModel : ParameterViewModelBase
    {
        public const string MinValueKey = "MinValue";
        public const string MaxValueKey = "MaxValue";
        public const string ValueKey = "Value";

        private float minValue;
        private float maxValue;
        private float floatValue;

        public FloatParameterViewModel(OperatorPin opPin, FendevoOp operation, InputAttribute parameterConstraints)
            : base(opPin, operation, parameterConstraints)
        {
            // This is an unboxing cast, so the operation must hold a boxed float for this pin; any
            // other boxed type throws InvalidCastException.
            this.Value = (float)this.StoredValue;
            this.MaxValue = Math.Max(this.MaxValue, this.Value);
        }

        public float MinValue
        {
            get
            {
                return this.minValue;
            }
            private set
            {
                if ((float)this.minValue != value)
                {
                    this.minValue = value;
                    base.OnPropertyChanged(new string[]
                    {
                        ViewModels.ParameterViewModels.FloatParameterViewModel.MinValueKey
                    });
                }
            }
        }

        public float MaxValue
        {
            get
            {
                return this.maxValue;
            }
            set
            {
                if ((float)this.maxValue != value)
                {
                    this.maxValue = value;
                    base.OnPropertyChanged(new string[]
                    {
                        ViewModels.ParameterViewModels.FloatParameterViewModel.MaxValueKey
                    });
                }
            }
        }

        public float Value
        {
            get
            {
                return this.floatValue;
            }
            set
            {
                if ((float)this.floatValue != value)
                {
                    this.floatValue = value;
                   // Writing StoredValue pushes the value into the operation and announces
                   // StoredValue and IsModified. The next call announces Value and IsModified
                   // again and fires CacheDependentPropertyChanged.
                   this.StoredValue = this.floatValue;
                   this.OnCacheDependentPropertyChanged(ViewModels.ParameterViewModels.FloatParameterViewModel.ValueKey);
                }
            }
        }

        protected override void updateConstraints(InputAttribute constraint)
        {
            // The maximum is widened so the current value is never out of range. For example, a
            // constraint maximum of 10 with a value of 12 gives a maximum of 12. This runs from
            // the base constructor before Value is assigned, so the constructor widens it again.
            this.MaxValue = (float)Math.Max(constraint.MaxValue, (double)this.Value);
            this.MinValue = (float)constraint.MinValue;
            // Keeps the range non-empty. For min 5, max 3 and value 0, MaxValue first becomes 3
            // and then 5 + 1 = 6. Equal bounds are also widened by one.
            if ((float)this.MaxValue <= (float)this.MinValue)
           {
               this.MaxValue = (float)this.MinValue + 1f;
           }
           // Both bounds are announced here whether or not the setters above saw a change.
           base.OnPropertyChanged(new string[]
           {
               ViewModels.ParameterViewModels.FloatParameterViewModel.MinValueKey,
               ViewModels.ParameterViewModels.FloatParameterViewModel.MaxValueKey
           });
        }

        /// <summary>
        /// Going through the Value setter writes the original back to the operation and raises the
        /// usual notices. The unboxing cast requires originalValue to be a float.
        /// </summary>
        public override void Revert()
        {
            this.Value = (float)this.originalValue;
        }
    }
}
