/*
 * Edits an integer range parameter as separate lower and upper values, plus the bounds a control
 * may use. Each change to either end builds a new range, writes it to StoredValue and raises a
 * cache-dependent notification, while bound changes raise only a plain property notification. The
 * constructor reads the stored range and then derives the bounds from the input constraints.
 */
using System.Linq;
using System.Windows.Interop;
using ValbeVio.MainGUI;
using ValbeVio.SVEnhancement.Views;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Presentation.ViewModels;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Utility;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ValbeVio.SVEnhancement.ViewModels.ParameterViewModels
{
    internal class RangeParameterViewModel : ParameterViewModelBase
    {
        //Constructor--------------------------------------------------------------------------------
        
        /// <summary>
        /// Initializes a new instance of the <see cref="RangeParameterViewModel"/> class.
        /// </summary>
        /// <param name="opPin">The operator pin.</param>
        /// <param name="operation">The operation.</param>
        /// <param name="parameterConstraints">The parameter constraints.</param>
        public RangeParameterViewModel(OperatorPin opPin, FendevoOp operation, InputAttribute parameterConstraints)
            : base(opPin, operation, parameterConstraints)
        {
            // StoredValue must hold a Range<int> or null, and the bounds computed next depend on
            // which.
            innerRange = (Range<int>)StoredValue;
            updateConstraints(parameterConstraints);
        }

        //Fields--------------------------------------------------------------------------------

        public const string LowerValueKey = "LowerValue";
        public const string UpperValueKey = "UpperValue";
        public const string MinValueKey = "MinValue";
        public const string MaxValueKey = "MaxValue";

        private Range<int> innerRange;
        /// <summary>
        /// Editing bounds, set here only through updateConstraints; they can be wider than the
        /// constraint when the stored range lies outside it.
        /// </summary>
        private int minValue;
        private int maxValue;

        //Public Properties--------------------------------------------------------------------------

        public int LowerValue
        {
            get { return innerRange.Min; }
            set
            {
                if (innerRange.Min != value)
                {
                    // The range is replaced with a new one that keeps the current upper end.
                    innerRange = new Range<int>(value, UpperValue);
                    StoredValue = innerRange;
                    OnCacheDependentPropertyChanged(LowerValueKey);
                }
            }
        }

        public int UpperValue
        {
            get { return innerRange.Max; }
            set
            {
                if (innerRange.Max != value)
                {
                    innerRange = new Range<int>(LowerValue, value);
                    StoredValue = innerRange;
                    OnCacheDependentPropertyChanged(UpperValueKey);
                }
            }
        }

        public int MinValue
        {
            get { return minValue; }
            set
            {
                if (minValue != value)
                {
                    minValue = value;
                    OnPropertyChanged(MinValueKey);
                }
            }
        }

        public int MaxValue
        {
            get { return maxValue; }
            set
            {
                if (maxValue != value)
                {
                    maxValue = value;
                    OnPropertyChanged(MaxValueKey);
                }
            }
        }

        //Public Methods--------------------------------------------------------------------------------

        public override void Revert()
        {
            // Sets the lower end first and then the upper end, each as a separate change. For
            // example, reverting from 5..10 to 2..8 passes through 2..10 and then 2..8.
            Range<int> newValue = (Range<int>)originalValue;
            this.LowerValue = newValue.Min;
            this.UpperValue = newValue.Max;
        }

        //Protected Methods--------------------------------------------------------------------------------


        protected override void updateConstraints(InputAttribute constraint)
        {
            // Without a stored range the bounds come straight from the constraint.
            if (innerRange == null)
            {
                MinValue = (int)constraint.MinValue;
                MaxValue = (int)constraint.MaxValue;
            }
            else
            {
                // With a range the bounds widen to contain it: constraint 0..100 with range 5..120
                // gives MinValue 0 and MaxValue 120.
                MinValue = Math.Min(LowerValue, (int)constraint.MinValue);
                MaxValue = Math.Max(UpperValue, (int)constraint.MaxValue);
            }
        }
    }
}
