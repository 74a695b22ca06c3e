/*
 * Models a derived measurement for a measurement wizard. Its value comes either from an operation
 * type applied to one or two input measurements or from an equation string.
 * WizardDerivedMeasurement holds the operation, unit settings and up to two
 * InputMeasurementForDerived references. Its constructor decides which inputs to build from
 * NumOfRequiredInputMeasurements, which reads the equation string, so the equation must be set
 * first. Input references copy names and indices from a single measurement and its list, group and
 * category parents. Setting Parent fills mask indices still at -1 from the config's matching
 * category, and DecodeOpType maps operations to recipe operand functions.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using DravoNia.Recipe;

namespace ValbeVio.SVMeasurement.WizardRecipes
{
    [Serializable]   
    public class WizardDerivedMeasurement:ICloneable
    {
        protected string name = string.Empty;
        /// <summary>
        /// Marked optional so serialized data without it still loads; a missing value may come back
        /// null, which NumOfRequiredInputMeasurements treats like empty through IsNullOrEmpty.
        /// </summary>
        [OptionalField]
        private string equationString = string.Empty;
        protected DerivedMeasurementOperationType operationType;
        protected InputMeasurementForDerived measurement1;
        protected InputMeasurementForDerived measurement2;
        protected bool isSelected;

        protected WizardMeasurementUnitType unitType;
        protected int unitDegree = 1;
        protected string unitName = string.Empty;

        /// <summary>
        /// Neither Clone nor Reconfigure copies this, so a copy has no parent until one is
        /// assigned.
        /// </summary>
        private WizardMeasurementConfig parent;

        public WizardMeasurementConfig Parent
        {
            get { return parent; }
            set
            {
                parent = value;
                // Assigning a config immediately backfills mask indices on both inputs from the
                // category with the same name.
                UpdateCategoryInfo();
            }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string EquationString
        {
            get { return equationString; }
            set { equationString = value; }
        }

        public DerivedMeasurementOperationType OperationType
        {
            get { return operationType; }
            set { operationType = value; }
        }

        public OperandFunction OperationTypeDecoded
        {
            get { return DecodeOpType(operationType); }
        }

        public InputMeasurementForDerived Measurement1
        {
            get { return measurement1; }
            set { measurement1 = value; }
        }

        public InputMeasurementForDerived Measurement2
        {
            get { return measurement2; }
            set { measurement2 = value; }
        }


        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; }
        }

        public WizardMeasurementUnitType UnitType
        {
            get { return unitType; }
            set { unitType = value; }
        }

        public int UnitDegree
        {
            get { return unitDegree; }
            set { unitDegree = value; }
        }

        public string UnitName
        {
            get { return unitName; }
            set { unitName = value; }
        }

        /// <summary>
        /// A non-empty equation always needs two inputs, whatever the operation type. Otherwise
        /// None needs zero, the unary Log, Log10 and Abs need one, and every other operation needs
        /// two. For example, an empty equation with Abs gives 1.
        /// </summary>
        public int NumOfRequiredInputMeasurements
        {
            get
            {
                int numOfInput = 2;
                if (!string.IsNullOrEmpty(EquationString))
                    return numOfInput;

                if (operationType == DerivedMeasurementOperationType.None)
                    numOfInput = 0;
                else if (operationType == DerivedMeasurementOperationType.Log ||
                         operationType == DerivedMeasurementOperationType.Log10 ||
                         operationType == DerivedMeasurementOperationType.Abs)
                    numOfInput = 1;

                return numOfInput;
            }
        }

        public WizardDerivedMeasurement()
        {
        }

        //ctor
        public WizardDerivedMeasurement(DerivedMeasurementOperationType opType, WizardSingleMeasurement meas1, DerivedInputMeasurementType type1,
                                        WizardSingleMeasurement meas2, DerivedInputMeasurementType type2, string equation = "")
        {
            // The equation and operation type must be stored before the switch, because
            // NumOfRequiredInputMeasurements reads both to choose the case.
            EquationString = equation;
            operationType = opType;
            switch (NumOfRequiredInputMeasurements)
            {
                // Reached only for operation None with no equation; the passed measurements are
                // ignored and not marked selected.
                case 0:
                    {
                        measurement1 = null;
                        measurement2 = null;
                        break;
                    }
                case 1:
                    {
                        // meas1 must be non-null here, since it is marked selected before being
                        // converted.
                        meas1.IsSelected = true;
                        measurement1 = GetInputMeasurementForDerived(meas1,type1);
                        measurement2 = null;
                        break;
                    }
                case 2:
                    {
                        // Both source measurements are flagged as selected so they stay part of
                        // the wizard's chosen measurements.
                        meas1.IsSelected = true;
                        measurement1 = GetInputMeasurementForDerived(meas1,type1);
                        meas2.IsSelected = true;
                        measurement2 = GetInputMeasurementForDerived(meas2,type2);
                        break;
                    }
                default:
                    {
                        measurement1 = null;
                        measurement2 = null;
                        break;
                    }
            }
            operationType = opType;
        }

        /// <summary>
        /// Fills the reference in two passes. It first copies names straight from the measurement,
        /// then overrides the group and category names with those found by walking up its parents.
        /// With no parent list, ListName stays empty and all three indices stay at -1.
        /// </summary>
        private static InputMeasurementForDerived GetInputMeasurementForDerived(WizardSingleMeasurement meas, DerivedInputMeasurementType type)
        {
            if (meas == null)
                return null;

            InputMeasurementForDerived inputMeas = new InputMeasurementForDerived();
            inputMeas.Type = type;
            inputMeas.MeasurementName = meas.Name;
            inputMeas.GroupName = meas.GroupName;
            inputMeas.CategoryName = meas.CategoryName;
            inputMeas.MeasurementFeatureType = meas.Feature;

            WizardMeasurementList list = meas.Parent;
            if (list != null)
            {
                inputMeas.ListName = list.ListType;

                WizardMeasurementGroup group = list.Parent;
                if (group != null)
                {
                    inputMeas.ChannelIndex = group.ChannelIndex;
                    // The group's type replaces the group name copied from the measurement above.
                    inputMeas.GroupName = group.GroupType;
                    WizardMeasurementCategory cat = group.Parent;
                    if (cat != null)
                    {
                        inputMeas.CategoryName = cat.CategoryName;
                        //mask index concept changed. euqals with MaskChannelIndex now. History : frequency image -> mask index
                        inputMeas.MaskIndex = cat.MaskIndex;   
                        inputMeas.MaskChannelIndex = cat.MaskChannelIndex;
                    }
                }
            }
            return inputMeas;
        }

        /// <summary>
        /// Also public so callers can refill indices after inputs change while the parent stays the
        /// same.
        /// </summary>
        public void UpdateCategoryInfo()
        {
            SetCategoryInfo(measurement1, parent);
            SetCategoryInfo(measurement2, parent);
        }

        /// <summary>
        /// Only fills indices still at the -1 sentinel and leaves set ones alone. For example, an
        /// input with MaskIndex 3 and MaskChannelIndex -1, matched to a category with 5 and 2, ends
        /// with 3 and 2. Nothing happens for a null input, a null category name or a null config.
        /// </summary>
        private static void SetCategoryInfo(InputMeasurementForDerived input, WizardMeasurementConfig config)
        {
            if(input == null || input.CategoryName == null || config == null)
                return;

            foreach (var cat in config.Categories)
            {
                if (cat.CategoryName == input.CategoryName)
                {
                    if (input.MaskIndex == -1)
                        input.MaskIndex = cat.MaskIndex;

                    if (input.MaskChannelIndex == -1)
                        input.MaskChannelIndex = cat.MaskChannelIndex;
                    // Only the first category with a matching name is used.
                    break;
                }
            }
        }

        public object Clone()
        {

            // Built with the parameterless constructor, so no source measurement is touched or
            // marked selected. Inputs are cloned rather than shared, so later edits to one
            // object's inputs do not affect the other.
            WizardDerivedMeasurement clone = new WizardDerivedMeasurement();
            clone.operationType = operationType;
            clone.name = name;
            clone.measurement1 = measurement1 == null ? null : measurement1.Clone() as InputMeasurementForDerived;
            clone.measurement2 = measurement2 == null ? null : measurement2.Clone() as InputMeasurementForDerived;
            clone.unitType = unitType;
            clone.unitDegree = unitDegree;
            clone.unitName = unitName;
            clone.IsSelected = isSelected;
            clone.equationString = equationString;
            return clone;
        }

        /// <summary>
        /// Copies every setting of the other measurement into this instance in place, with fresh
        /// input copies. It keeps this object's own parent and does not rerun UpdateCategoryInfo.
        /// </summary>
        public void Reconfigure(WizardDerivedMeasurement otherDerivedMeasurement)
        {
            operationType = otherDerivedMeasurement.OperationType;
            name = otherDerivedMeasurement.Name;
            measurement1 = otherDerivedMeasurement.Measurement1 == null ? null : otherDerivedMeasurement.Measurement1.Clone() as InputMeasurementForDerived;
            measurement2 = otherDerivedMeasurement.Measurement2 == null ? null : otherDerivedMeasurement.Measurement2.Clone() as InputMeasurementForDerived;
            unitType = otherDerivedMeasurement.UnitType;
            unitDegree = otherDerivedMeasurement.UnitDegree;
            unitName = otherDerivedMeasurement.UnitName;
            isSelected = otherDerivedMeasurement.IsSelected;
            equationString = otherDerivedMeasurement.EquationString;
        }

        /// <summary>
        /// Any operation type not listed maps to OnePass.
        /// </summary>
        public static OperandFunction DecodeOpType(DerivedMeasurementOperationType op)
        {
                switch (op)
                {
                    case DerivedMeasurementOperationType.None: return OperandFunction.Null;
                    case DerivedMeasurementOperationType.Sum: return OperandFunction.Add;
                    case DerivedMeasurementOperationType.Product: return OperandFunction.Multiply;
                    case DerivedMeasurementOperationType.Ratio: return OperandFunction.Divide;
                    case DerivedMeasurementOperationType.ReverseRatio: return OperandFunction.ReverseDivide;
                    case DerivedMeasurementOperationType.Difference: return OperandFunction.Subtract;
                    case DerivedMeasurementOperationType.ReverseDifference: return OperandFunction.ReverseSubtract;
                    case DerivedMeasurementOperationType.AbsDifference: return OperandFunction.AbsSubtract;
                    case DerivedMeasurementOperationType.Max: return OperandFunction.SelectMax;
                    case DerivedMeasurementOperationType.Min: return OperandFunction.SelectMin;
                    case DerivedMeasurementOperationType.Mean: return OperandFunction.AverageOfTwo;
                    case DerivedMeasurementOperationType.Log : return OperandFunction.Ln;
                    case DerivedMeasurementOperationType.Log10: return OperandFunction.Log10;
                    case DerivedMeasurementOperationType.Abs: return OperandFunction.Abs;
                    default: return OperandFunction.OnePass;
                }
        }

        /// <summary>
        /// Produces one line: the name, then both inputs in their ToString form, then the
        /// operation. A null input concatenates as an empty field, so a unary Abs on input G.C.M
        /// becomes name, G.C.M, an empty field and Abs, separated by the recipe delimiter.
        /// </summary>
        public string ToExportString()
        {
            string delim = DravoNia.Recipe.RecipeBase.DELIMITER;

            StringBuilder sb = new StringBuilder();

            sb.Append(Name);            // 0. name of the measurement

            sb.Append(delim + Measurement1 + delim + Measurement2);     // 1&2 sources of derived measurements

            // None is written as Expression, since an operation type of None together with an
            // equation string means the value comes from the equation.
            sb.Append(delim + ((OperationType != DerivedMeasurementOperationType.None) ? OperationType.ToString() : "Expression"));

            sb.AppendLine();

            return sb.ToString();
        }
    }

    /// <summary>
    /// Identifies a source measurement by category, group, list and measurement names plus mask and
    /// channel indices. A value of -1 in an index means it is not yet known.
    /// </summary>
    [Serializable]
    public class InputMeasurementForDerived : ICloneable
    {
        public InputMeasurementForDerived()
        { }

        public InputMeasurementForDerived(string category, string group, string list, string measurement, string featureMeasureType, int mskIdx, int mskChIdx, int chIdx, DerivedInputMeasurementType type = DerivedInputMeasurementType.Value)
        {
            MeasurementFeatureType = featureMeasureType;
            CategoryName = category;
            GroupName = group;
            ListName = list;
            MeasurementName = measurement;
            MaskIndex = mskIdx;
            MaskChannelIndex = mskChIdx;
            ChannelIndex = chIdx;
            Type = type;
        }

        /// <summary>
        /// Optional so older serialized data without an input type still loads; OnDeserializing
        /// supplies the default in that case.
        /// </summary>
        [OptionalField]
        public DerivedInputMeasurementType Type = DerivedInputMeasurementType.Value;

        public string CategoryName = string.Empty;
        public string GroupName = string.Empty;
        public string ListName = string.Empty;
        public string MeasurementName = string.Empty;

        //To distinguish derived source measurements of the same meausrement name get a list
        //e.g.) Brightness.R, Brightness.R^2 (OK) Brightness.R, Brightness.R (X)
        //As measurement name of brightness is same, we must distinguish different input names
        [OptionalField]
        public string MeasurementFeatureType = string.Empty;

        /// <summary>
        /// The -1 default is the sentinel that SetCategoryInfo checks before backfilling from the
        /// config.
        /// </summary>
        public int MaskIndex = -1;
        public int MaskChannelIndex = -1;
        public int ChannelIndex = -1;

        //ICloneable method
        public object Clone()
        {
            // Every field is a string, int or enum, so this field-by-field copy shares no mutable
            // state with the source.
            InputMeasurementForDerived clone = new InputMeasurementForDerived();
            clone.CategoryName = this.CategoryName;
            clone.MeasurementFeatureType = this.MeasurementFeatureType;
            clone.GroupName = this.GroupName;
            clone.ListName = this.ListName;
            clone.MeasurementName = this.MeasurementName;
            clone.MaskIndex = this.MaskIndex;
            clone.MaskChannelIndex = this.MaskChannelIndex;
            clone.ChannelIndex = this.ChannelIndex;
            clone.Type = this.Type;

            return clone;
        }
        
        /// <summary>
        /// Uses the plain measurement name, so two inputs differing only by feature type print the
        /// same; ToExportString relies on this form.
        /// </summary>
        public override string ToString()
        {
            string output;
            output = GroupName + "." + CategoryName + "." + MeasurementName;
            return output;
        }
        
        /// <summary>
        /// Swaps in the feature type when it is set. For group G, category C, measurement M and
        /// feature F this gives G.C.F; with an empty feature it gives G.C.M.
        /// </summary>
        public string ToInternalString()
        {
            string output;
            output = GroupName + "." + CategoryName + "." + ((MeasurementFeatureType != null && MeasurementFeatureType != string.Empty) ? MeasurementFeatureType : MeasurementName);
            return output;
        }

        /// <summary>
        /// Runs before stored fields are read, and field initializers do not run during this kind
        /// of deserialization. Data that holds Type overwrites this value, while older data keeps
        /// Value instead of the enum's zero value.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext sc)
        {
            Type = DerivedInputMeasurementType.Value; // for backward compatibility
        }  
    }
}
