/*
 * Exposes texture features, grouped below under GLCM, to an operator framework as 45 attributed
 * methods: five families (Energy, Entropy, Inertia, Homogony, Correlation), each with five
 * direction operators and four aggregate operators, so 5 × (5 + 4) = 45. No method computes
 * anything itself. Each one passes its MeasurementArguments and the caller's double array
 * unchanged to a like-named method on args.MacroTextureMeasurements, so all working state and
 * results live in that object and in the array. Every operator shares one group string and one
 * category string and is marked SupportOnly. The aggregate operators take their identifiers from
 * public constants instead of inline literals.
 */
using DravoNia.Modeling;

namespace ValbeVio.SVMeasurement.MeasurementOperations
{
    /// <summary>
    /// The class declares only constants and forwarding methods, so an instance holds no
    /// measurement state of its own. Anything else comes from OperatorBound, which this class does
    /// not override or extend.
    /// </summary>
    public class MacroTextureMeasurementOps : OperatorBound
    {
        /// <summary>
        /// Every operator's Group argument refers to this constant, so editing it moves all 45
        /// operators at once. Giving a single operator a different group needs a separate value in
        /// that operator's attribute.
        /// </summary>
        private const string MacroTextureGroup = "Macro Texture Measurements";
        /// <summary>
        /// Like the group, this single value is the Category of every operator in the class. Any
        /// tool that filters or lists operators by category sees all of them under one entry.
        /// </summary>
        private const string MacroTextureCategory = "Texture";

        #region GLCM Features Keys

        /// <summary>
        /// These are identifier strings for the aggregate operators, four per family in the order
        /// Max, Min, Mean, Normal. Each is used as the first argument of one Operator attribute
        /// below. Because they are public const, their values are compiled into any assembly that
        /// references them, so a changed value reaches other assemblies only after those assemblies
        /// are rebuilt. The direction operators have no matching constants; their identifiers exist
        /// only as literals in their own attributes.
        /// </summary>
        public const string EnergyMaxKey = "DCC17711-B7F1-4D09-A606-271BF2F44041";
        public const string EnergyMinKey = "46EC6C78-5E67-4F60-A38A-39D54462D046";
        public const string EnergyMeanKey = "A17257BD-9E20-41F4-9B35-AEB4430C8D40";
        public const string EnergyNormalKey = "58329894-F70E-4B05-9764-71BC38EC44B5";

        /// <summary>
        /// The entropy keys follow the same four-key pattern and feed the EntropyMax, EntropyMin,
        /// EntropyMean and EntropyNormal attributes.
        /// </summary>
        public const string EntropyMaxKey = "159C157F-8E1E-4D7C-8537-AA24BAF4DD6D";
        public const string EntropyMinKey = "5FC1AE1D-2BE4-47B7-882F-790952247A4E";
        public const string EntropyMeanKey = "87C13B78-8EA6-46FD-8FCC-A1710D352BBF";
        public const string EntropyNormalKey = "ED325D08-D3CA-45FE-81EA-C331AFF7F756";

        /// <summary>
        /// The inertia keys feed the four inertia aggregate operators in the same Max, Min, Mean,
        /// Normal order.
        /// </summary>
        public const string InertiaMaxKey = "5EFC9412-FD4A-4A04-BDF1-27B0D4AA58D8";
        public const string InertiaMinKey = "B2510D62-CC8E-4970-9AE1-ACEB4B087436";
        public const string InertiaMeanKey = "4A465FEA-1B35-4BEC-9BF1-06B3585E6F27";
        public const string InertiaNormalKey = "D277BA35-8A75-463B-A593-939672D044B3";

        /// <summary>
        /// Keep the spelling "Homogony" consistent across the constant names, the attribute names
        /// and the forwarded method names. The forwarding calls bind to methods spelled the same
        /// way, so a rename on one side alone stops the code from compiling.
        /// </summary>
        public const string HomogonyMaxKey = "BEC7B284-D2E2-4856-A433-75ED5AF97797";
        public const string HomogonyMinKey = "DD9CDEE6-0625-42C1-8C34-6F3222A9EDBB";
        public const string HomogonyMeanKey = "E478367F-4C24-45BC-8155-C39353C914DC";
        public const string HomogonyNormalKey = "20AC57B1-905F-41C4-AA3A-51F3F73FBDB0";

        /// <summary>
        /// The correlation keys complete the set of twenty aggregate identifiers, four for each of
        /// the five families.
        /// </summary>
        public const string CorrelationMaxKey = "EFB9DFBA-6CA2-4AD1-8BDC-2D1116205473";
        public const string CorrelationMinKey = "112DE069-D3CF-436A-AA55-FF1B912438EF";
        public const string CorrelationMeanKey = "BB1362D9-816E-4879-A11B-0036959E5332";
        public const string CorrelationNormalKey = "25D3D00B-1FC3-417E-8F22-54D428729C5F";

        #endregion

        #region EnergyMeasurements

        /// <summary>
        /// The attribute gives the method a literal identifier, the display name "EnergyEast", and
        /// the shared group and category. The body dereferences args.MacroTextureMeasurements
        /// without a check. A null args or a null MacroTextureMeasurements therefore throws
        /// NullReferenceException here, before the target method runs.
        /// </summary>
        [Operator("d2ab803c-439d-40e0-aed8-ae1881efbfa3", Name = "EnergyEast", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void EnergyEast(MeasurementArguments args, double[] measurements)
        {
            // The whole args object is passed back into the call, not selected fields, so the
            // target method can read anything the caller placed in it. With a void return, any
            // output can only come through measurements or through objects reachable from args.
            args.MacroTextureMeasurements.MeasureEnergyEast(args, measurements);
        }

        /// <summary>
        /// This differs from EnergyEast only in its identifier literal, its display name and the
        /// target method. The forwarding shape is the same, so any change to how arguments are
        /// passed has to be repeated in every operator.
        /// </summary>
        [Operator("8c7da781-3b42-46c7-b037-638ae1ec3897", Name = "Energy2East", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void Energy2East(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureEnergy2East(args, measurements);
        }

        /// <summary>
        /// This direction operator forwards to MeasureEnergySouthEast. The measurements array is
        /// passed by reference, so any value the target method writes is visible to the caller once
        /// this method returns.
        /// </summary>
        [Operator("e11afcba-a614-4fba-bdb4-59b395ef13d8", Name = "EnergySouthEast", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void EnergySouthEast(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureEnergySouthEast(args, measurements);
        }

        [Operator("45de2070-d33a-49cf-a58c-041f5121f6ee", Name = "EnergySouth", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void EnergySouth(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureEnergySouth(args, measurements);
        }

        [Operator("1337569f-10f2-4927-9283-6cef97a7d4c7", Name = "EnergySouthWest", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void EnergySouthWest(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureEnergySouthWest(args, measurements);
        }

        /// <summary>
        /// This is the first aggregate operator. Its identifier comes from EnergyMaxKey, so
        /// renaming the method or its Name property leaves code that refers to the key unaffected,
        /// while changing the key's value changes the registered identifier. Whether the maximum
        /// relies on the direction operators having run first is decided inside MeasureEnergyMax;
        /// this method imposes no call order.
        /// </summary>
        [Operator(EnergyMaxKey, Name = "EnergyMaximum", Group = MacroTextureGroup, Category = MacroTextureCategory,
            SupportOnly = true)]
        public void EnergyMax(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureEnergyMax(args, measurements);
        }

        [Operator(EnergyMinKey, Name = "EnergyMinimum", Group = MacroTextureGroup, Category = MacroTextureCategory,
            SupportOnly = true)]
        public void EnergyMin(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureEnergyMin(args, measurements);
        }

        /// <summary>
        /// This forwards to MeasureEnergyMean with the same args and array the direction operators
        /// receive. Nothing here combines or averages values; any combining happens in the target
        /// method.
        /// </summary>
        [Operator(EnergyMeanKey, Name = "EnergyMean", Group = MacroTextureGroup, Category = MacroTextureCategory,
            SupportOnly = true)]
        public void EnergyMean(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureEnergyMean(args, measurements);
        }

        /// <summary>
        /// The display name "EnergyNormalized" differs from both the method name and the key name.
        /// The attribute's Name string is separate from the C# identifier, so renaming the method
        /// does not change the name the framework shows.
        /// </summary>
        [Operator(EnergyNormalKey, Name = "EnergyNormalized", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void EnergyNormal(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureEnergyNormal(args, measurements);
        }

        #endregion

        #region EntropyMeasurements

        /// <summary>
        /// The entropy family repeats the energy layout: five direction operators with literal
        /// identifiers, then four aggregates keyed by the constants above. A null args or null
        /// MacroTextureMeasurements fails here in the same way as in the energy operators.
        /// </summary>
        [Operator("e9dd7703-6fe8-4469-b0d7-cf5433e09cca", Name = "EntropyEast", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void EntropyEast(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureEntropyEast(args, measurements);
        }

        /// <summary>
        /// This forwards to MeasureEntropy2East. The "2East" naming pattern is the same in all five
        /// families.
        /// </summary>
        [Operator("48031d57-602a-4c7e-80c8-7bc4aed3fda6", Name = "Entropy2East", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void Entropy2East(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureEntropy2East(args, measurements);
        }

        [Operator("f06d6dba-ffb8-498d-b1c4-285152093b9d", Name = "EntropySouthEast", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void EntropySouthEast(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureEntropySouthEast(args, measurements);
        }

        [Operator("83c3109c-b93e-4b10-880e-d8ac443266f2", Name = "EntropySouth", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void EntropySouth(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureEntropySouth(args, measurements);
        }

        [Operator("f11ca72d-2a84-4bdf-9f24-d20c4e97480d", Name = "EntropySouthWest", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void EntropySouthWest(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureEntropySouthWest(args, measurements);
        }

        /// <summary>
        /// This aggregate uses EntropyMaxKey. Its display name, "EntropyMaximum", is not the same
        /// as the method name, which matters for anything that looks operators up by Name.
        /// </summary>
        [Operator(EntropyMaxKey, Name = "EntropyMaximum", Group = MacroTextureGroup, Category = MacroTextureCategory,
            SupportOnly = true)]
        public void EntropyMax(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureEntropyMax(args, measurements);
        }

        [Operator(EntropyMinKey, Name = "EntropyMinimum", Group = MacroTextureGroup, Category = MacroTextureCategory,
            SupportOnly = true)]
        public void EntropyMin(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureEntropyMin(args, measurements);
        }

        [Operator(EntropyMeanKey, Name = "EntropyMean", Group = MacroTextureGroup, Category = MacroTextureCategory,
            SupportOnly = true)]
        public void EntropyMean(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureEntropyMean(args, measurements);
        }

        /// <summary>
        /// "EntropyNormalized" follows the same three-way naming split as the energy normalized
        /// operator: method EntropyNormal, key EntropyNormalKey, display name EntropyNormalized.
        /// </summary>
        [Operator(EntropyNormalKey, Name = "EntropyNormalized", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void EntropyNormal(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureEntropyNormal(args, measurements);
        }

        #endregion

        #region InertiaMeasurements

        /// <summary>
        /// The inertia family starts here with the same nine-operator structure. Each direction
        /// operator passes args through unchanged, so the same MeasurementArguments instance can
        /// serve every family in one run.
        /// </summary>
        [Operator("2cb93fce-fae5-455e-b372-dd02fb9198d0", Name = "InertiaEast", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void InertiaEast(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureInertiaEast(args, measurements);
        }

        [Operator("3b0b0eaa-36ff-46ed-8695-0d3e42a0fd84", Name = "Inertia2East", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void Inertia2East(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureInertia2East(args, measurements);
        }

        [Operator("67a7e11e-d2d9-4f57-b79f-7a09382c3248", Name = "InertiaSouthEast", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void InertiaSouthEast(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureInertiaSouthEast(args, measurements);
        }

        /// <summary>
        /// This forwards to MeasureInertiaSouth. The array argument is not checked here; its
        /// required length, and the handling of a null array, depend entirely on the target method.
        /// </summary>
        [Operator("f272c116-f3c8-4304-8369-ad9890ce5a99", Name = "InertiaSouth", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void InertiaSouth(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureInertiaSouth(args, measurements);
        }

        [Operator("e481a6a5-88f7-4ea6-a0dc-da3b81aad9ac", Name = "InertiaSouthWest", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void InertiaSouthWest(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureInertiaSouthWest(args, measurements);
        }

        /// <summary>
        /// This aggregate uses InertiaMaxKey, keeping the identifier in one place shared with any
        /// code that refers to the constant.
        /// </summary>
        [Operator(InertiaMaxKey, Name = "InertiaMaximum", Group = MacroTextureGroup, Category = MacroTextureCategory,
            SupportOnly = true)]
        public void InertiaMax(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureInertiaMax(args, measurements);
        }

        [Operator(InertiaMinKey, Name = "InertiaMinimum", Group = MacroTextureGroup, Category = MacroTextureCategory,
            SupportOnly = true)]
        public void InertiaMin(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureInertiaMin(args, measurements);
        }

        [Operator(InertiaMeanKey, Name = "InertiaMean", Group = MacroTextureGroup, Category = MacroTextureCategory,
            SupportOnly = true)]
        public void InertiaMean(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureInertiaMean(args, measurements);
        }

        /// <summary>
        /// The normalized inertia operator forwards to MeasureInertiaNormal. No scaling is applied
        /// in this class.
        /// </summary>
        [Operator(InertiaNormalKey, Name = "InertiaNormalized", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void InertiaNormal(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureInertiaNormal(args, measurements);
        }

        #endregion

        #region HomogonyMeasurements

        /// <summary>
        /// The Homogony family starts here. The display names, method names and target methods all
        /// keep the "Homogony" spelling used by the key constants.
        /// </summary>
        [Operator("2f3d0998-4368-4ca0-a9a3-7d71621be91a", Name = "HomogonyEast", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void HomogonyEast(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureHomogonyEast(args, measurements);
        }

        [Operator("5bc6efc2-abd5-490a-8262-9b899bb375f0", Name = "Homogony2East", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void Homogony2East(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureHomogony2East(args, measurements);
        }

        [Operator("9808fe20-4c8a-4ab6-a346-cab21880c56a", Name = "HomogonySouthEast", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void HomogonySouthEast(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureHomogonySouthEast(args, measurements);
        }

        [Operator("36276020-2e32-497c-b450-4eeb3024c789", Name = "HomogonySouth", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void HomogonySouth(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureHomogonySouth(args, measurements);
        }

        [Operator("4d4611fe-e4eb-4a5a-8b09-ba95a9676b17", Name = "HomogonySouthWest", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void HomogonySouthWest(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureHomogonySouthWest(args, measurements);
        }

        /// <summary>
        /// This aggregate uses HomogonyMaxKey. Like every operator in the class, it is marked
        /// SupportOnly.
        /// </summary>
        [Operator(HomogonyMaxKey, Name = "HomogonyMaximum", Group = MacroTextureGroup, Category = MacroTextureCategory,
            SupportOnly = true)]
        public void HomogonyMax(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureHomogonyMax(args, measurements);
        }

        [Operator(HomogonyMinKey, Name = "HomogonyMinimum", Group = MacroTextureGroup, Category = MacroTextureCategory,
            SupportOnly = true)]
        public void HomogonyMin(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureHomogonyMin(args, measurements);
        }

        [Operator(HomogonyMeanKey, Name = "HomogonyMean", Group = MacroTextureGroup, Category = MacroTextureCategory,
            SupportOnly = true)]
        public void HomogonyMean(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureHomogonyMean(args, measurements);
        }

        /// <summary>
        /// This is the last Homogony operator. It forwards to MeasureHomogonyNormal with the same
        /// arguments it received.
        /// </summary>
        [Operator(HomogonyNormalKey, Name = "HomogonyNormalized", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void HomogonyNormal(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureHomogonyNormal(args, measurements);
        }

        #endregion

        #region CorrelationMeasurements

        /// <summary>
        /// The correlation family is the fifth and last. Its nine operators repeat the pattern
        /// exactly, bringing the total to 45 forwarding methods.
        /// </summary>
        [Operator("0ac4a8bc-c3b9-4228-939b-a3750510562b", Name = "CorrelationEast", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void CorrelationEast(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureCorrelationEast(args, measurements);
        }

        [Operator("7947a6f6-dcfd-404d-9b35-82e1a849aeec", Name = "Correlation2East", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void Correlation2East(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureCorrelation2East(args, measurements);
        }

        [Operator("d20ce300-19b6-47c0-b855-2552e977bfb1", Name = "CorrelationSouthEast", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void CorrelationSouthEast(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureCorrelationSouthEast(args, measurements);
        }

        [Operator("eb6b118b-c139-43be-b304-47d33cda3052", Name = "CorrelationSouth", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void CorrelationSouth(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureCorrelationSouth(args, measurements);
        }

        /// <summary>
        /// This is the last direction operator in the class. It forwards to
        /// MeasureCorrelationSouthWest.
        /// </summary>
        [Operator("1f31d4aa-2cae-44ab-b4a2-1497f7e67ec3", Name = "CorrelationSouthWest", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void CorrelationSouthWest(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureCorrelationSouthWest(args, measurements);
        }

        /// <summary>
        /// This aggregate uses CorrelationMaxKey. The Name values of all the aggregate operators
        /// end in Maximum, Minimum, Mean or Normalized.
        /// </summary>
        [Operator(CorrelationMaxKey, Name = "CorrelationMaximum", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void CorrelationMax(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureCorrelationMax(args, measurements);
        }

        [Operator(CorrelationMinKey, Name = "CorrelationMinimum", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void CorrelationMin(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureCorrelationMin(args, measurements);
        }

        [Operator(CorrelationMeanKey, Name = "CorrelationMean", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void CorrelationMean(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureCorrelationMean(args, measurements);
        }

        /// <summary>
        /// This is the final operator. It forwards to MeasureCorrelationNormal and, like the rest,
        /// returns nothing; any result lies in measurements or in state reachable from args after
        /// the call.
        /// </summary>
        [Operator(CorrelationNormalKey, Name = "CorrelationNormalized", Group = MacroTextureGroup,
            Category = MacroTextureCategory, SupportOnly = true)]
        public void CorrelationNormal(MeasurementArguments args, double[] measurements)
        {
            args.MacroTextureMeasurements.MeasureCorrelationNormal(args, measurements);
        }

        #endregion
    }
}
