using System;
using System.Drawing;
using System.Linq;
using DravoNia.Utility;
using DravoNia.Modeling;
using DravoNia.Utility.Values;
using SVRowWiseImageProcessor = FENDEVO.SVRowWiseImageProcessor;

namespace DravoNia.Imaging.Processors
{
	public partial class FendevoRowWiseProcessor : OperatorBound
	{
		// Operator Groups

		[OpGroup(Name = "Image", Description = "Image Operations")]
		public string ImageGroup = "Image";

		/// <summary>
		/// The Name attribute is what is displayed, while the field value is the group key. For
		/// some groups these differ, for example "Distance Transform" versus "DistTransform", so
		/// references must use the field value.
		/// </summary>
		[OpGroup(Name = "Geometric", Description = "Geometric Operations")]
		public string GeometricGroup = "Geometric";

		[OpGroup(Name = "Arithmetic", Description = "Arithmetic Operations")]
		public string ArithmeticGroup = "Arithmetic";

		[OpGroup(Name = "Bitwise", Description = "Bitwise Operations")]
		public string BitwiseGroup = "Bitwise";

		[OpGroup(Name = "Comparison", Description = "Comparison Operations")]
		public string ComparisonGroup = "Comparison";

		[OpGroup(Name = "Distance Transform", Description = "Distance Transform Operations")]
		public string DistTransformGroup = "DistTransform";

		[OpGroup(Name = "Filtering", Description = "Filtering Operations")]
		public string FilteringGroup = "Filtering";

		[OpGroup(Name = "Logical", Description = "Logical Operations")]
		public string LogicalGroup = "Logical";

		[OpGroup(Name = "Morphological", Description = "Morphological Operations")]
		public string MorphologicalGroup = "Morphological";

		[OpGroup(Name = "Noise", Description = "Noise Operations")]
		public string NoiseGroup = "Noise";

		[OpGroup(Name = "Normalization", Description = "Normalization Operations")]
		public string NormalizationGroup = "Normalization";


		/// <summary>
		/// The engine is shared across all instances and threads through this static field, so
		/// every operator call goes through the same SVRowWiseImageProcessor object.
		/// </summary>
		protected static SVRowWiseImageProcessor ip = new SVRowWiseImageProcessor();
		
		internal static LogMessenger Msg = new LogMessenger("FendevoRowWiseProcessor");

        /// <summary>
        /// Default instance of image processing engine.
        /// </summary>
        public static FendevoRowWiseProcessor Default = new FendevoRowWiseProcessor();

        #region Display Operators 

        /// <summary>
        /// ExcludeChannelRGB - Used to exclude channel from being shown in RGB channel mode.
        /// Assumes there are more than at least 2 channels.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="channelIndex"></param>
        [Operator("{4A5D1E54-625E-4CE0-ACCC-2BC2698A2A95}",
            Name = "Exclude Channel from RGB",
            IterateDims = "",
            Group = "DisplaySettings",
            SupportOnly = true)]
        public void ExcludeChannelRGB(
            [Input(DisplayName = "Field")] Field input,
            [Input(DisplayName = "Channel Index", 
                MinValueEquation = "0-1", MaxValueEquation = "20")] int channelIndex)
        {
        }

        /// <summary>
        /// ToggleMaskOn - Used to show the selected mask channel.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="channelIndex"></param>
        /// <param name="maskIndex"></param>
        [Operator("{5E6694D9-6815-421C-BCD1-4DDE8374CE0A}",
            Name = "Toggle Mask On",
            IterateDims = "",
            Group = "DisplaySettings",
            SupportOnly = true)]
        public void ToggleMaskOn(
            [Input(DisplayName = "Field")] Field input,
            [Input(DisplayName = "Channel Index",
                MinValueEquation = "0-1", MaxValueEquation = "20")] int channelIndex,
            [Input(DisplayName = "Mask Index",
                MinValueEquation = "0-1", MaxValueEquation = "20")] int maskIndex)
        {
        }

        /// <summary>
        /// ToggleMaskOff - Used to hide the selected mask channel,
        /// assuming other masks within the channel are also set to hidden.
        /// If none of the masks are set to show, images in the channel will be shown.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="channelIndex"></param>
        /// <param name="maskIndex"></param>
        [Operator("{36BCEF59-78DC-4843-816B-D9037752D94D}",
            Name = "Toggle Mask Off",
            IterateDims = "",
            Group = "DisplaySettings",
            SupportOnly = true)]
        public void ToggleMaskOff(
            [Input(DisplayName = "Field")] Field input,
            [Input(DisplayName = "Channel Index",
                MinValueEquation = "0-1", MaxValueEquation = "20")] int channelIndex,
            [Input(DisplayName = "Mask Index",
                MinValueEquation = "0-1", MaxValueEquation = "20")] int maskIndex)
        {
        }

        /// <summary>
        /// ShowMaskLabels - Used to show the label assigned to the selected mask index.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="channelIndex"></param>
        /// <param name="maskIndex"></param>
        [Operator("{BDB4809F-BFCD-42E8-8E2D-9C32B943FA03}",
            Name = "Show Mask Labels",
            IterateDims = "",
            Group = "DisplaySettings",
            SupportOnly = true)]
        public void ShowMaskLabels(
            [Input(DisplayName = "Field")] Field input,
            [Input(DisplayName = "Channel Index",
                MinValueEquation = "0-1", MaxValueEquation = "20")] int channelIndex,
            [Input(DisplayName = "Mask Index",
                MinValueEquation = "0-1", MaxValueEquation = "20")] int maskIndex)
        {
        }

        /// <summary>
        /// HideMaskLabels - Used to hide the label assigned to the selected mask index.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="channelIndex"></param>
        /// <param name="maskIndex"></param>
        [Operator("{28A7F998-41C8-4636-81F1-EA32847C2E1C}",
            Name = "Hide Mask Labels",
            IterateDims = "",
            Group = "DisplaySettings",
            SupportOnly = true)]
        public void HideMaskLabels(
            [Input(DisplayName = "Field")] Field input,
            [Input(DisplayName = "Channel Index",
                MinValueEquation = "0-1", MaxValueEquation = "20")] int channelIndex,
            [Input(DisplayName = "Mask Index",
                MinValueEquation = "0-1", MaxValueEquation = "20")] int maskIndex)
        {
        }

        /// <summary>
        /// MoveMaskToTop - Used to move the mask within the same channel to be rendered
        /// at top of visualization stack.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="channelIndex"></param>
        /// <param name="maskIndex"></param>
        [Operator("{F860C1CB-FDAD-4358-8E12-F64F0936564C}",
            Name = "Move Mask to Top",
            IterateDims = "",
            Group = "DisplaySettings",
            SupportOnly = true)]
        public void MoveMaskToTop(
            [Input(DisplayName = "Field")] Field input,
            [Input(DisplayName = "Channel Index",
                MinValueEquation = "0-1", MaxValueEquation = "20")] int channelIndex,
            [Input(DisplayName = "Mask Index",
                MinValueEquation = "0-1", MaxValueEquation = "20")] int maskIndex)
        {
        }

        #endregion

        #region Variable Operators (Begin)

        /// <summary>
        /// AssignVariable
        /// </summary>
        /// <param name="variableName">Name of the variable to assign.</param>
        /// <param name="type">Type of the variable to assign.</param>
        /// <param name="value">Value that is assigned to the variable.</param>
        [Operator("C27272D9-8AB0-4EDE-A6E7-52B36140E91F",
            Name = "Assign Variable",
			Group = "Variables",
			Ignore = false,
            SupportOnly = true)]
        public void AssignVariable(
            ref string variableName,
            UserVariable.UserVariableType type,
            ref string value)
        {
            // Do error checking on input and return back defaults.
            PerformVariableErrorChecking(ref variableName, type, ref value);
        }

        /// <summary>
        /// AcquireVariable
        /// </summary>
        /// <param name="variableName">Name of the variable that will be assigned to.</param>
        /// <param name="expectedType">Type of the variable to be acquired.</param>
        /// <param name="enforceType">Whether or not to force-cast the acquisition target to the expected type.</param>
        /// <param name="placeholderValue">Value to use in the event acquisition target does not exist or is different type.</param>
        [Operator("C27272D9-8AB0-4EDE-A6E7-52B36140E920",
            Name = "Acquire Variable",
			Group = "Variables",
			Ignore = false,
            SupportOnly = true)]
        public void AcquireVariable(
            ref string variableName,
            UserVariable.UserVariableType expectedType,
            bool enforceType,
            ref string placeholderValue)
        {
            // The placeholder is validated just like an assigned value, so an invalid placeholder
            // also turns the variable name into VARIABLE_ERROR.
            PerformVariableErrorChecking(ref variableName, expectedType, ref placeholderValue);
        }

        /// <summary>
        /// PerformVariableErrorChecking
        /// </summary>
        /// <param name="variableName">Name of the variable.</param>
        /// <param name="type">Type of the variable.</param>
        /// <param name="value">Initial or placeholder value.</param>
        private void PerformVariableErrorChecking(
            ref string variableName,
            UserVariable.UserVariableType type,
            ref string value)
        {
            // Perform common error checking on variable name.
            if (FormulaUtil.IsBracketed(variableName))
            {
                // A bracketed name skips the constrained-name check entirely, so after the
                // brackets are removed the name may contain spaces or symbols that an unbracketed
                // name could not.
                variableName = FormulaUtil.RemoveNameBrackets(variableName);
            }
            else if (!FormulaUtil.IsConstrainedVariableName(variableName))
            {
                // Validation stops here for an invalid name. The type-specific value checks below
                // never run, and the value is replaced with "0" whatever was passed in.
                Msg.Error("Invalid variable name. Name must either be surrounded by " +
                "square brackets \"[ ]\", or must start with a letter or underscore and " +
                "contain only alphanumeric characters and underscores.");
                // VARIABLE_ERROR and the value "0" are written back through the ref parameters, so
                // the caller's own variables change as well as the result that is returned.
                variableName = VARIABLE_ERROR;
                value = "0";
                return;
            }

            // These locals are working storage for the type-specific branches. formatNoMath_ is
            // passed by ref, so it must be definitely assigned before the first call.
            string formatNoMath_ = null;
            bool boolValueBool_;
            float fValue_;

            // Perform value checking depending on type.
            switch (type)
            {
                // The three checks run in order from strongest to weakest. A full computation wins
                // first, then formatting without evaluation. Syntax validity is only a last gate,
                // and when it passes, the value is kept exactly as entered.
                case UserVariable.UserVariableType.Expression:
                    // Compute the value if it is parsable; overwrite old value if this is the case.
                    // Otherwise, at least ensure that the entry's syntax is valid; or else return error.
                    if (FormulaUtil.TryParseAndCompute(value, out formatNoMath_, null))
                    {
                        // Successful calculation; overwrite.
                        value = formatNoMath_;
                    }
                    else if (FormulaUtil.TryFormatNoMath(value, out formatNoMath_))
                    {
                        // Formatted successfully; overwrite.
                        value = formatNoMath_;
                    }
                    else if (!FormulaUtil.IsSyntaxValid(value))
                    {
                        // Both the name and the value are overwritten only when nothing parses,
                        // computes or passes the syntax check. Callers can therefore detect
                        // failure by comparing the name to VARIABLE_ERROR, because the value "0"
                        // alone is indistinguishable from a real zero.
                        variableName = VARIABLE_ERROR;
                        value = "0";
                        Msg.Error("Invalid variable expression.");
                    }
                    // Types without a case in this switch leave the value untouched; only the name
                    // normalisation above applies to them.
                    break;
                // Any tuple input is discarded and replaced by "0", so no tuple value entered here
                // ever survives validation.
                case UserVariable.UserVariableType.FieldMeasure:
                    value = "0"; // Must be default for tuple for now.
                    break;
                // A bool check is attempted first so that "True" and "False" are accepted as they
                // are. The float parse runs only afterwards, which means text such as "1" or "0.0"
                // is treated as numeric truthiness.
                case UserVariable.UserVariableType.Boolean:
                    // Allow bool or float; integer range; bool integer value stored
                    // even if parsed from float.
                    if (bool.TryParse(value, out boolValueBool_))
                    {
                        // Rewriting through ToString normalises the casing, so "true" or "TRUE" is
                        // stored as "True".
                        value = boolValueBool_.ToString();
                    }
                    else if (float.TryParse(value, out fValue_))
                    {
                        // Math.Round uses banker's rounding (round half to even), so 0.5 and -0.5
                        // both round to 0 and become False, while 1.5 rounds to 2 and becomes
                        // True. Any value in the open range (-0.5, 0.5) also ends up False.
                        fValue_ = (float)Math.Round(fValue_);
                        if (fValue_ == 0f)
                        {
                            boolValueBool_ = false;
                        }
                        else
                        {
                            boolValueBool_ = true;
                        }
                        // The stored text is always bool.ToString(), either "True" or "False", so
                        // a numeric input such as "3.7" is replaced by "True" rather than being
                        // kept as a number.
                        value = boolValueBool_.ToString();
                    }
                    else
                    {
                        // Input that is neither a bool nor a float, including an empty string,
                        // lands here. It is reported as an error and given the same fallback name
                        // and value as an invalid name.
                        variableName = VARIABLE_ERROR;
                        value = "0";
                        Msg.Error("Invalid boolean value.");
                    }
                    break;
            }
        }

        #endregion
    }
}
