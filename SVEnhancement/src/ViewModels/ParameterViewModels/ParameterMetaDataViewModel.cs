/*
 * Exposes one parameter's metadata for editing: every property reads and writes the wrapped
 * ParameterMetaData directly. Each setter raises notifications only when the value actually
 * changes, and derived pairs are notified together. As a result, HasMaximum and HasMinimum refresh
 * whenever the expression strings change, and the reverse.
 */
using System;

using ValbeVio.SVEnhancement.DataModels;
using ValbeVio.SVEnhancement.ViewModels;
using DravoNia.Utility;
using Values = DravoNia.Utility.Values;

namespace ValbeVio.SVEnhancement.ViewModels.ParameterViewModels
{
    public class ParameterMetaDataViewModel : ViewModelBase
    {
        #region Property keys
        public const string DisplayNameKey = "DisplayName";
        public const string AnnotationKey = "Annotation";
        public const string IsAdvancedKey = "IsAdvanced";
        public const string VisibilityLevelKey = "VisibilityLevel";
        public const string HasMaximumKey = "HasMaximum";
        public const string MaxKey = "Max";
        public const string HasMinimumKey = "HasMinimum";
        public const string MinKey = "Min";
        #endregion

        private ParameterMetaData model;

        public string DisplayName
        {
            get
            {
                return model.DisplayName;
            }
            set
            {
                if (model.DisplayName != value)
                {
                    model.DisplayName = value;
                    OnPropertyChanged(DisplayNameKey);
                }
            }
        }

        public string Annotation
        {
            get
            {
                return model.Annotation;
            }
            set
            {
                if (model.Annotation != value)
                {
                    model.Annotation = value;
                    OnPropertyChanged(AnnotationKey);
                }
            }
        }
        
        /// <summary>
        /// Reads true for any visibility level above REPORT_HIDDEN. Setting true stores
        /// ALWAYS_VISIBLE and false stores REPORT_HIDDEN, but only when whether the level's integer
        /// value is above zero differs from the requested flag; IsAdvanced and VisibilityLevel are
        /// then both notified.
        /// </summary>
        public bool IsAdvanced
        {
            get 
            {
                return (int)model.VisibilityLevel > (int)Values.ParameterVisibility.REPORT_HIDDEN;
            }
            set
            {
                Values.ParameterVisibility newVisibility = value ?
                Values.ParameterVisibility.ALWAYS_VISIBLE : Values.ParameterVisibility.REPORT_HIDDEN;

                if ((((int)model.VisibilityLevel) > 0) != value)
                {
                    model.VisibilityLevel = newVisibility;
                    OnPropertyChanged(IsAdvancedKey, VisibilityLevelKey);
                }
            }
        } 

        public Values.ParameterVisibility VisibilityLevel
        {
            get
            {
                return model.VisibilityLevel;
            }
        }

        /// <summary>
        /// Derived from Max: true whenever the expression holds non-whitespace text. Setting true
        /// on an empty maximum writes ushort.MaxValue, "65535", as a placeholder; setting false
        /// clears the expression; setting the current state does nothing.
        /// </summary>
        public bool HasMaximum 
        {
            get
            {
                return !String.IsNullOrWhiteSpace(Max);
            }
            set
            {
                if (value != HasMaximum)
                {
                    model.ExpressionMax = value ? ushort.MaxValue.ToString() : String.Empty;
                    OnPropertyChanged(HasMaximumKey, MaxKey);
                }
            }
        }

        /// <summary>
        /// The displayed maximum for the parameter. If HasMaximum = true, this property
        /// may return an empty string, meaning the maximum has not been set.
        /// </summary>
        public string Max
        {
            get
            {
                return model.ExpressionMax;
            }
            set
            {
                // A plain string comparison, so any text change, even in whitespace only, is
                // stored and notified together with HasMaximum.
                if (model.ExpressionMax != value)
                {
                    model.ExpressionMax = value;
                    OnPropertyChanged(MaxKey, HasMaximumKey);
                }
            }
        }

        /// <summary>
        /// Mirrors HasMaximum using UInt16.MinValue, so turning it on writes "0" and turning it off
        /// clears the expression.
        /// </summary>
        public bool HasMinimum
        {
            get
            {
                return !String.IsNullOrWhiteSpace(Min);
            }
            set
            {
                if (value != HasMinimum)
                {
                    model.ExpressionMin = value ? UInt16.MinValue.ToString() : String.Empty;
                    OnPropertyChanged(HasMinimumKey, MinKey);
                }
            }
        }

        /// <summary>
        /// The displayed minimum for the parameter. If HasMinimum = true, this property
        /// may return an empty string, meaning the minimum has not been set.
        /// </summary>
        public string Min
        {
            get
            {
                return model.ExpressionMin;
            }
            set
            {
                if (model.ExpressionMin != value)
                {
                    model.ExpressionMin = value;
                    OnPropertyChanged(MinKey, HasMinimumKey);
                }
            }
        }
        
        /// <summary>
        /// data must be non-null, since every property dereferences it; edits go straight into this
        /// shared object.
        /// </summary>
        public ParameterMetaDataViewModel(ParameterMetaData data)
        {
            model = data;
        }
    }
}
