/*
 * Edits one formula-valued operator parameter, keeping the text in Expression in step with the
 * stored parameter value and restoring the original formula when the text is blanked. Formulas
 * whose original text mentions bit depth or pixel resolution are overridable. When a field source
 * with fields arrives and IsModified is not set, the first channel of the first field is measured
 * and the formula is evaluated with that number. The result is shown in OverrideValue without
 * rewriting the expression, while setting OverrideValue directly does write it back as the new
 * expression. Bounds come from the pin's metadata.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DravoNia.Modeling;
using DravoNia.Utility;

namespace ValbeVio.SVEnhancement.ViewModels.ParameterViewModels
{
    internal class VariableParameterViewModel : ParameterViewModelBase
    {
        private string expression;
        /// <summary>
        /// Shows "0" until overrideHack computes a value or the override is set directly.
        /// </summary>
        private string overrideValue = "0";
        private OperatorPin variableNamePin;
        /// <summary>
        /// The defaults of 65535 and 0 stay unless the pin's metadata gives bounds that parse as
        /// numbers.
        /// </summary>
        private double max = 65535d;
        private double min;

        public const string ExpressionKey = "Expression";
        public const string MaxKey = "Max";
        public const string MinKey = "Min";
        public const string OverrideValueKey = "OverrideValue";

        /// <summary>
        /// Matched against the lower-cased original formula, so "BitDepth" and "BITDEPTH" both
        /// count; the same strings are the variable names bound when the formula is evaluated.
        /// </summary>
        private const string BitDepthKeyHack = "bitdepth";
        private const string PixelResolutionKeyHack = "pixelresolution";

        public VariableParameterViewModel(OperatorPin pin, FendevoOp operation, InputAttribute constraint) : base(pin, operation, constraint)
        {
            // This goes through the setter, so a blank stored value that differs from the original
            // formula is reverted here; IsOverridable is still false at this point, so that revert
            // computes no override.
            Expression = (string) StoredValue;

            string originalLower = OriginalExpression.ToLower();
            // For an original formula of "BitDepth - 4", the lower-cased text contains "bitdepth",
            // so the parameter becomes overridable.
            IsOverridable = originalLower.Contains(BitDepthKeyHack) || originalLower.Contains(PixelResolutionKeyHack);

            // Only the first input named "variableName" is kept; if there is none, the field stays
            // null.
            foreach (OperatorPin inputPin in operation.op.Inputs)
            {
                if (inputPin.Name == "variableName")
                {
                    variableNamePin = inputPin;
                    break;
                }
            }

            {
                var metaData = operation.GetMetaData(pin);
                {
                    double value;
                    // TryParse follows the current culture, and null or unparsable text leaves the
                    // previous bound in place.
                    if (double.TryParse(metaData.ExpressionMax, out value))
                        Max = value;

                    if (double.TryParse(metaData.ExpressionMin, out value))
                        Min = value;
                }
            }
        }

        public override string ParameterName
        {
            get
            {
                // Falls back to the name read from the variableName pin when the metadata has no
                // display name.
                if(!string.IsNullOrEmpty(MetaData.DisplayName))
                    return MetaData.DisplayName;

                return VariableKey;
            }
        }

        public string VariableKey
        {
            get { return (string) operation.GetParameter(variableNamePin); }
        }

        public string Expression
        {
            get { return expression; }
            set
            {
                // The second condition stops recursion: Revert assigns the original formula, which
                // fails this test even when it is blank itself, so that assignment is stored
                // normally.
                if (string.IsNullOrWhiteSpace(value) && value != OriginalExpression)
                {
                    //if the value gets changed to nothing, restores the value to the default value.
                    Revert();
                    return;
                }

                // The value is stored and the change raised only when the text differs, so
                // assigning the same formula again triggers no cache-dependent update.
                if (expression != value)
                {
                    expression = value;
                    StoredValue = expression;
                    OnCacheDependentPropertyChanged(ExpressionKey);
                }
            }
        }

        private string OriginalExpression
        {
            get { return (string) originalValue; }
        }

        public bool IsOverridable { get; private set; }

        public string OverrideValue
        {
            get { return overrideValue; }
            set { updateOverrideValue(value, true); }
        }

        /// <summary>
        /// writeBack separates the two callers: the public setter passes true, so a typed override
        /// becomes the expression, while overrideHack passes false, so a computed value only
        /// updates the display.
        /// </summary>
        private void updateOverrideValue(string value, bool writeBack)
        {
            if (overrideValue != value)
            {
                overrideValue = value;
                OnPropertyChanged(OverrideValueKey);
                if (writeBack)
                    Expression = value;
            }
        }

        /// <summary>
        /// Counts as a binding dependency only when FindVariableNames finds no variable in the
        /// current formula.
        /// </summary>
        public override bool IsBindingDependency
        {
            get
            {
                //the expression may not be calculated correctly if someone modifies a literal number that is evaluated in the expression.
                return FormulaUtil.FindVariableNames(Expression).Count == 0;
            }
        }

        public double Max
        {
            get { return max; }
            private set
            {
                if (max != value)
                {
                    max = value;
                    OnPropertyChanged(MaxKey);
                }
            }
        }

        public double Min
        {
            get { return min; }
            private set
            {
                if (min != value)
                {
                    min = value;
                    OnPropertyChanged(MinKey);
                }
            }
        }
        
        protected override void OnFieldSourceChanged(ValbeVio.Presentation.Interfaces.IFieldListSource newSource)
        {
            base.OnFieldSourceChanged(newSource);
            overrideHack(newSource);
        }

        /// <summary>
        /// Runs only when there are fields to measure and IsModified is not set. Bit depth is
        /// checked first, so a formula naming both variables binds only bitdepth.
        /// </summary>
        private void overrideHack(ValbeVio.Presentation.Interfaces.IFieldListSource newSource)
        {
            //special case - if the BitDepth formula is a value, we will override.
            if (IsOverridable && newSource.HasFields && !IsModified)
            {
                Hashtable table = new Hashtable();
                string lower = OriginalExpression.ToLower();
                if (lower.Contains(BitDepthKeyHack))
                {
                    int value = 0;
                    // Only the first channel of the first field is measured, and the result
                    // arrives in value through the ref parameter.
                    DravoNia.Imaging.Processors.FendevoRowWiseProcessor.Default.GetImageBitDepth(newSource.List.Fields[0].Channels[0], ref value);
                    table.Add(BitDepthKeyHack, value);
                }
                else if (lower.Contains(PixelResolutionKeyHack))
                {
                    float value = 0;
                    DravoNia.Imaging.Processors.FendevoRowWiseProcessor.Default.GetImageXYResolution(newSource.List.Fields[0].Channels[0], ref value);
                    table.Add(PixelResolutionKeyHack, value);
                }
                string computed;
                // The lower-cased formula is evaluated with the table as its variables; if
                // evaluation fails, the previous override value stays.
                if (FormulaUtil.TryParseAndCompute(lower, out computed, table))
                {
                    //update override
                    updateOverrideValue(computed, false);
                }
            }
        }

        protected override void updateConstraints(InputAttribute constraint)
        {
            //sets should not affect variables.
        }

        /// <summary>
        /// The formula is restored first so that overrideHack then works from it, recomputing the
        /// override from the current field source when the formula is overridable.
        /// </summary>
        public override void Revert()
        {
            Expression = OriginalExpression;
            overrideHack(FieldSource);
        }
    }
}
