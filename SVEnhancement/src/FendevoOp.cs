/*
 * Wraps one configured operator step: an IOperator, a Hashtable of its operand values keyed by pin
 * name, per-pin flags saying which operands are parameterized, and per-pin display metadata.
 * Constructors fill defaults from the operator's input pins, and GetParameter creates any missing
 * value on first read. ToString and ToExportString walk the same input pins to render those
 * values, for display or as recipe text. The operator reference is not serialized, so
 * deserialization looks it up again by ID before rebuilding metadata and finishing the Hashtable.
 * updateFormat turns int[] image values into FendevoImageOperand, which InputIsOutput and
 * OutputImage rely on.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using DravoNia.Utility;
using Values = DravoNia.Utility.Values;
using DravoNia.Modeling;
using DravoNia.Imaging;
using ValbeVio.SVEnhancement.DataModels;
using DravoNia.Imaging.Processors;

namespace ValbeVio.SVEnhancement
{
    // If you ever need to serialize FendevoOp instances, 
    // FendevoOp will need a custom serialization binder just to serialize the IOperator reference;
    // That is why it is [Serializable] but the IOperator field has a [NonSerialized] attribute.
    [Serializable]
    public class FendevoOp : ICloneable, IFormattable
    {
        #region Constants 
        /// <summary>
        /// A format string whose first non-blank character is this returns the full ToString text
        /// with parameter values; the hide flag below returns only op.Name.
        /// </summary>
        public const char FORMAT_FLAG_SHOW_PARAMS = '+';
        public const char FORMAT_FLAG_HIDE_PARAMS = '-';
        #endregion

        /// <summary>
        /// OnDeserializedMethod restores this through SVEnhancement.Instance.GetOp using ID, so ID
        /// must stay in step with op.ID.
        /// </summary>
        [NonSerialized]
        public IOperator op;
        public Guid ID;
        /// <summary>
        /// Operand values keyed by pin name, plus extra keys such as "type", "TRangeFilter" and
        /// "variableName" read by the properties below; Equals compares this table entry by entry.
        /// </summary>
        private Hashtable operandsInfo;
        public bool Parameterized;
        /// <summary>
        /// Maps pin name to a boxed bool; null after the IOperator-only constructor, in which case
        /// IsParameterized reports false and SetParameterized cannot be used.
        /// </summary>
        public Hashtable parametizedOperands;
        /// <summary>
        /// Marked optional so streams without it still deserialize; OnDeserializedMethod rebuilds
        /// it with empty metadata when it arrives null.
        /// </summary>
        [OptionalField]
        private Dictionary<string, ParameterMetaData> pinToMetaData;
        
        public string DisplayedOpName
        {
            get
            {
                if (op == null)
                {
                    return "<undefined>";
                }

                // Example: Name "Blur" with SubName "Gaussian" gives "Blur Gaussian"; SubName
                // "Blur Fast" already contains the name and is used as is; an empty SubName gives
                // just "Blur".
                string displayedName = String.IsNullOrEmpty(op.SubName) ?
                op.Name :
                op.SubName.Contains(op.Name) ?
                op.SubName :
                String.Format("{0} {1}", op.Name, op.SubName);

                return displayedName;
            }
        }
        public Hashtable OperandsInfo
        {
            get
            {
                return operandsInfo;
            }
            private set
            {
                operandsInfo = value;
            }
        }
        public bool IsVariableValue
        {
            get
            {
                // Requires OperandsInfo to be non-null; true only when a "type" entry holds a
                // UserVariableType value.
                return OperandsInfo.ContainsKey("type") && OperandsInfo["type"] is Values.UserVariable.UserVariableType;
            }
        }
        /// <summary>
        /// Holds up to two OffsetInfo filters, index 0 for the start and index 1 for the end, as
        /// GetRangeSubset reads them. The getter yields null when no "TRangeFilter" entry exists,
        /// because a Hashtable indexer returns null for a missing key; the setter needs
        /// OperandsInfo to be non-null.
        /// </summary>
        public OffsetInfo[] TRangeSubset
        {
            get 
            {
                if (OperandsInfo != null)
                {
                    return ((OffsetInfo[])OperandsInfo["TRangeFilter"]);
                }
                else
                {
                    return null;
                }
            }
            set { OperandsInfo["TRangeFilter"] = value; }
        }

        #region Copy constructor
        /// <summary>
        /// Builds an independent copy: keys and values that implement ICloneable are cloned, others
        /// are shared, and each ParameterMetaData is copied through its own copy constructor, while
        /// op is shared by reference. toCopy must have non-null OperandsInfo and pinToMetaData; a
        /// null parametizedOperands becomes an empty table here.
        /// </summary>
        public FendevoOp(FendevoOp toCopy)
        {   // Copy constructor: All variables need to be copied
            this.op = toCopy.op;

            this.ID = toCopy.ID;
            this.Parameterized = toCopy.Parameterized;

            OperandsInfo = new Hashtable();
            foreach (object origKey in toCopy.OperandsInfo.Keys)
            {
                object key = origKey is ICloneable ? (origKey as ICloneable).Clone() : origKey;

                object origValue = toCopy.OperandsInfo[origKey];
                object value = origValue is ICloneable ? (origValue as ICloneable).Clone() : origValue;

                OperandsInfo.Add(key, value);
            }

            parametizedOperands = new Hashtable();
            if (toCopy.parametizedOperands != null)
            {
                foreach (object origKey in toCopy.parametizedOperands.Keys)
                {
                    object key = origKey is ICloneable ? (origKey as ICloneable).Clone() : origKey;

                    object origValue = toCopy.parametizedOperands[origKey];
                    object value = origValue is ICloneable ? (origValue as ICloneable).Clone() : origValue;

                    parametizedOperands.Add(key, value);
                }
            }

            pinToMetaData = new Dictionary<string, ParameterMetaData>(toCopy.pinToMetaData.Count);
            foreach (string pinName in toCopy.pinToMetaData.Keys)
            {
                pinToMetaData[pinName] = new ParameterMetaData(toCopy.pinToMetaData[pinName]);
            }

        }
        #endregion

        #region Constructors

        /// <summary>
        /// Stores only the operator, its ID and an empty operand table; parametizedOperands stays
        /// null, so SetParameterized must not be called on objects built this way.
        /// </summary>
        public FendevoOp(IOperator op)
        {
            this.op = op;

            ID = op.ID;

            OperandsInfo = new Hashtable();
            Parameterized = false;
            parametizedOperands = null;         
            pinToMetaData = initParameterMetaData(op);
        }

        /// <summary>
        /// Runs the single-operator constructor first, then gives each input pin a default value
        /// and a false parameterized flag. Pins whose TypeName is in the default table get the
        /// generator's value, built from the pin's parsed InputAttribute; enum pins get the first
        /// element of Enum.GetValues, the member with the smallest underlying value; any other pin
        /// is left empty and is filled later by GetParameter.
        /// </summary>
        public FendevoOp(IOperator op, Field model) : this(op)
        {
            var defaultGenerator = getDefaultGenerator();
            
            parametizedOperands = new Hashtable();
            // Replaces the metadata built by the chained constructor; the loop then adds one fresh
            // entry per input pin, so the result has the same keys.
            pinToMetaData = new Dictionary<string, ParameterMetaData>();

            foreach (OperatorPin pin in op.Inputs)
            {
                InputAttribute constraint = SVEnhancement.ParseParameterConstraints(op, pin, model.ChannelsAndMasks);
                if (defaultGenerator.ContainsKey(pin.TypeName))
                {
                    SetParameter(pin, defaultGenerator[pin.TypeName](constraint, pin));
                }
                else if (pin.Type.IsEnum)
                {                    
                    SetParameter(pin, Enum.GetValues(pin.Type).GetValue(0));
                }

                SetParameterized(pin, false);

                pinToMetaData[pin.Name] = new ParameterMetaData();
            }
        }
       
        /// <summary>
        /// Keyed by Type.Name. Numeric defaults come from the constraint's DefaultValue, with NaN
        /// meaning none: a DefaultValue of 2.7 gives 2 for an int pin because the cast truncates,
        /// and NaN gives 0.
        /// </summary>
        private Dictionary<string, Func<InputAttribute, OperatorPin, object>> getDefaultGenerator()
        {
            Dictionary<string, Func<InputAttribute, OperatorPin, object>> defaultGenerator;
            defaultGenerator = new Dictionary<string, Func<InputAttribute, OperatorPin, object>>();

            defaultGenerator[typeof(int).Name] = (InputAttribute input, OperatorPin pin) => { return double.IsNaN(input.DefaultValue) ? 0 : (int)input.DefaultValue; };
            defaultGenerator[typeof(float).Name] = (InputAttribute input, OperatorPin pin) => { return double.IsNaN(input.DefaultValue) ? 0f : (float)input.DefaultValue; };
            defaultGenerator[typeof(bool).Name] = (InputAttribute input, OperatorPin pin) => { return false; };
            defaultGenerator[typeof(Range<int>).Name] = (InputAttribute input, OperatorPin pin) => { return new Range<int>(0, 0); };
            defaultGenerator[typeof(Range<float>).Name] = (InputAttribute input, OperatorPin pin) => { return new Range<float>(0f, 0f); };
            defaultGenerator[typeof(string).Name] = (InputAttribute input, OperatorPin pin) => { return string.Empty; };
            defaultGenerator[typeof(Image).Name] = (InputAttribute input, OperatorPin pin) => { return new FendevoImageOperand(); };
            // A by-ref type's Name carries a trailing '&', so ref Image pins need their own entry.
            defaultGenerator[typeof(Image).MakeByRefType().Name] = (InputAttribute input, OperatorPin pin) => { return new FendevoImageOperand(); };
        
            return defaultGenerator;
        }

        /// <summary>
        /// Iterates the inputs of the op field, so op must be assigned before this runs; both
        /// callers set it first.
        /// </summary>
        private Dictionary<string, ParameterMetaData> initParameterMetaData(IOperator operation)
        {
            Dictionary<string, ParameterMetaData> pinToMetaData;
            pinToMetaData = new Dictionary<string, ParameterMetaData>(op.Inputs.Count);
            foreach (OperatorPin pin in op.Inputs)
            {
                pinToMetaData[pin.Name] = new ParameterMetaData();
            }

            return pinToMetaData;
        }
        #endregion

        #region Methods
        /// <summary>
        /// A missing table or a missing pin both count as not parameterized; otherwise the stored
        /// boxed bool is unboxed.
        /// </summary>
        public bool IsParameterized(OperatorPin pin)
        {
            if (parametizedOperands == null)
            {
                return false;
            }
            else if ( !parametizedOperands.ContainsKey(pin.Name) )
            {
                return false;
            }
            else
            {
                return (bool)parametizedOperands[pin.Name];
            }
        }

        /// <summary>
        /// Requires parametizedOperands to be non-null; the Field constructor and the copy
        /// constructor create it.
        /// </summary>
        public void SetParameterized(OperatorPin pin, bool isParameterized)
        {
            parametizedOperands[pin.Name] = isParameterized;
        }

        /// <summary>
        /// Starts from the full range firstT..lastT and lets each present filter map its end
        /// through OffsetInfo.Map, with the full range as context; the result is cast to int. With
        /// no TRangeFilter entry the outputs equal the inputs, and a non-null array must have at
        /// least two elements.
        /// </summary>
        public void GetRangeSubset(int firstT, int lastT, out int startT, out int endT)
        {
            startT = firstT;
            endT = lastT;

            if (TRangeSubset == null)
            {
                return;
            }

            // filter start
            if (TRangeSubset[0] != null)
            {
                startT = (int)TRangeSubset[0].Map(firstT, lastT, startT);
            }

            // filter end
            if (TRangeSubset[1] != null)
            {
                endT = (int)TRangeSubset[1].Map(firstT, lastT, endT);
            }
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            // Null becomes empty and whitespace is trimmed, so " -" hides parameters just like
            // "-"; any other first character falls back to the full text.
            format = (format == null) ? "" : format.Trim();

            if (format.Length > 0)
            {
                if (format[0] == FORMAT_FLAG_SHOW_PARAMS) return ToString(); // Legacy version: use + to show parameter values.
                else if (format[0] == FORMAT_FLAG_HIDE_PARAMS)
                { // use - to hide parameter values
                    // Uses op.Name rather than DisplayedOpName, so the sub-name is left out as
                    // well; op must be non-null on this path.
                    return op.Name;
                }
            }
            return ToString();
        }

        public override string ToString()
        {
            return ToString(null);
        }

        /// <summary>
        /// Renders DisplayedOpName followed by one token per input pin inside parentheses, joined
        /// by StringUtil.FormatList. Strings are quoted, images become a name or a channel/mask
        /// label, numbers, enums and booleans print as is, ranges use ToCompactString, and anything
        /// else prints "null". Because GetParameter stores defaults, rendering can add entries to
        /// OperandsInfo and so change its count for OperandsInfoEquals.
        /// </summary>
        public string ToString(Field field) 
        {
            if (op == null || OperandsInfo == null)
            {
                return base.ToString();
            }

            List<string> tokens = new List<string>();
            foreach (OperatorPin pin in op.Inputs)
            {
                object value = GetParameter(pin);

                // A null comes from a Field pin or an explicitly stored null; Field pins are left
                // out of the text entirely.
                if (value == null)
                {
                    if (pin.Type != typeof(Field))
                    {
                        tokens.Add("null");
                    }
                    continue;
                }

                if (value is string)
                {
                    tokens.Add("'" + value + "'");
                    continue;
                }

                // The FullName of a by-ref type ends in '&'; trimming it lets ref pins match the
                // plain type names below.
                string pinTypeName = pin.Type.FullName.Trim('&');
                if (pinTypeName == typeof(Image).ToString())
                {
                    if (value is FendevoImageOperand)
                    {
                        FendevoImageOperand wrap = value as FendevoImageOperand;
                        int channelIndex = wrap.ChannelIndex;
                        int maskIndex = wrap.MaskIndex;
                        string token = "Unnamed";
                        Image image = null;

                        // With a field, the label is the image's name when one resolves: a mask
                        // index of 0 or more looks up that mask, otherwise a valid channel index
                        // looks up the channel, and a negative or out-of-range channel is labelled
                        // "Combined". A lookup that yields no image, or an image with a blank
                        // name, keeps the label "Unnamed".
                        if (field != null)
                        {
                            if (maskIndex >= 0)
                            {
                                image = field.GetMask(channelIndex, maskIndex);
                            }
                            else if (channelIndex >= 0 && field.Channels.Count > channelIndex)
                            {
                                image = field.Channels[channelIndex] as Image;
                            }
                            else
                            {
                                token = "Combined";
                            }

                            if (image != null && !String.IsNullOrWhiteSpace(image.Name))
                            {
                                token = image.Name;
                            }
                            tokens.Add(token);
                        }
                        else
                        {
                            // Without a field the indices are printed: channel 1 with mask 2 gives
                            // "Mask 1:2", and channel 1 with mask -1 gives "Channel 1".
                            if (maskIndex >= 0)
                            {
                                tokens.Add(String.Format("Mask {0}:{1}", channelIndex, maskIndex));
                            }
                            else
                            {
                                tokens.Add(String.Format("Channel {0}", channelIndex));
                            }
                        }                   

                        

                    }
                    // Image pins whose value is not a FendevoImageOperand add no token, so the list
                    // can be shorter than the pin count.
                    continue;
                }

                if (pinTypeName == typeof(int).ToString() && value is int)
                {
                    tokens.Add(value.ToString());
                    continue;
                }

                if (pinTypeName == typeof(float).ToString() && value is float)
                {
                    tokens.Add(value.ToString());
                    continue;
                }

                // A prefix test, so every generic Range type matches; a value of none of the three
                // handled element types prints "null".
                if (pinTypeName.StartsWith("DravoNia.Utility.Range"))
                {
                    if (value is Range<int>)
                    {
                        tokens.Add((value as Range<int>).ToCompactString());
                        continue;
                    }
                    if (value is Range<float>)
                    {
                        tokens.Add((value as Range<float>).ToCompactString());
                        continue;
                    }
                    if (value is Range<double>)
                    {
                        tokens.Add((value as Range<double>).ToCompactString());
                        continue;
                    }

                    tokens.Add("null");
                    continue;
                }

                if (pin.Type.IsEnum)
                {
                    tokens.Add(value.ToString());
                    continue;
                }

                if (pinTypeName == typeof(Boolean).ToString() && value is Boolean)
                {
                    tokens.Add(value.ToString());
                    continue;
                }

                tokens.Add("null");
            }

            return String.Format("{0}({1})", DisplayedOpName, StringUtil.FormatList(tokens));
        }

        /// <summary>
        /// Writes recipe text: a line with DisplayedOpName and a commented label, a line with the
        /// parameter count, then one line per parameter. Parameter lines go into a separate buffer
        /// because the count line comes first but is only known after the loop. Each parameter line
        /// is an optional "*" for a parameterized pin, the pin name, a type tag and the value,
        /// separated by RecipeBase.DELIMITER; a null non-Field value is written as a bare "null"
        /// line.
        /// </summary>
        public string ToExportString(Field field)
        {
            string delim = DravoNia.Recipe.RecipeBase.DELIMITER;
            string commentChar = DravoNia.Recipe.RecipeBase.COMMENT_CHAR;
            if (op == null || OperandsInfo == null)
            {
                return base.ToString();
            }
            StringBuilder builder = new StringBuilder();
            builder.Append(DisplayedOpName);
            builder.AppendLine(delim + commentChar + "Operation name");
            // buffer the string builder, because the param number is required to record

            int paramNum = 0;
            StringBuilder paraBuilder = new StringBuilder();
            foreach (OperatorPin pin in op.Inputs)
            {
                object value = GetParameter(pin);

                if (value == null)
                {
                    if (pin.Type != typeof(Field))
                    {
                        // This "null" line is counted in paramNum like any other parameter line.
                        paramNum++;
                        paraBuilder.AppendLine("null");
                    }
                    continue;
                }
                else
                {
                    paramNum++;
                }

                // Example: a parameterized int pin named Size holding 5 becomes "*Size", then the
                // delimiter, "Integer", the delimiter and "5".
                paraBuilder.Append(IsParameterized(pin) ? "*" : "");
                paraBuilder.Append(pin.Name);
                if (value is string)
                {
                    paraBuilder.Append(delim + "String");
                    paraBuilder.AppendLine(delim + value);
                    continue;
                }

                string pinTypeName = pin.Type.FullName.Trim('&');
                if (pinTypeName == typeof(Image).ToString())
                {
                    paraBuilder.Append(delim + "Image");
                    if (!(value is FendevoImageOperand))
                    {
                        paraBuilder.AppendLine(delim + "null");
                        continue;
                    }

                    FendevoImageOperand ImageValue = value as FendevoImageOperand;

                    paraBuilder.AppendLine(delim + ImageValue.ToExportString());

                    continue;
                }

                if (pinTypeName == typeof(int).ToString() && value is int)
                {
                    paraBuilder.Append(delim + "Integer");
                    paraBuilder.AppendLine(delim + value.ToString());
                    continue;
                }

                if (pinTypeName == typeof(float).ToString() && value is float)
                {
                    paraBuilder.Append(delim + "Decimal");
                    paraBuilder.AppendLine(delim + value.ToString());
                    continue;
                }

                if (pinTypeName.StartsWith("DravoNia.Utility.Range"))
                {
                    paraBuilder.Append(delim + "Range");
                    // Casting to the non-generic Range lets one branch write Min and Max for any
                    // element type, separated by the delimiter; a value that is not a Range writes
                    // "null".
                    var rangeValue = value as Range;
                    paraBuilder.AppendLine(delim + (rangeValue != null ? (rangeValue.Min.ToString() + delim + rangeValue.Max.ToString()) : ("null")));
                    continue;
                }

                if (pin.Type.IsEnum)
                {
                    paraBuilder.Append(delim + "Enum");
                    paraBuilder.AppendLine(delim + value.ToString());
                    continue;
                }

                if (pinTypeName == typeof(Boolean).ToString() && value is Boolean)
                {
                    paraBuilder.Append(delim + "Boolean");
                    paraBuilder.AppendLine(delim + value.ToString());
                    continue;
                }

                // A value whose runtime type does not match its pin type also lands here, and it
                // still counts toward paramNum.
                paraBuilder.AppendLine(delim + "Unrecognized parameter type");
            }

            builder.Append(paramNum.ToString());
            builder.AppendLine(delim + commentChar + "Number of parameters");
            builder.Append(paraBuilder);
            return builder.ToString();
        }

        /// <summary>
        /// Order matters: op must be looked up from ID before initParameterMetaData reads
        /// op.Inputs, and the Hashtable's own OnDeserialization must run before its entries can be
        /// used, since a Hashtable rebuilds its contents in that callback.
        /// </summary>
        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            op = SVEnhancement.Instance.GetOp(ID);

            if (pinToMetaData == null)
            {
                pinToMetaData = initParameterMetaData(op);
            }
                // OnSerializable on OperandsInfo hash. This will take care of the boxed value instances!
            OperandsInfo.OnDeserialization(this);
        }

        [Conditional("DEBUG")]
        private void testParameters()
        {
        }

        /// <summary>
        /// Converts older image parameters stored as int[] {channel, mask} into FendevoImageOperand;
        /// run it before anything expects the new form.
        /// </summary>
        public void updateFormat()
        {

            // patch old image parameters where boxed an int[] rather than a FendevoImageOperand.
            if (op == null)
            {
                return;
            }

            foreach (OperatorPin pin in op.Inputs)
            {
                string pinTypeName = pin.Type.FullName.Trim('&');
                if (pinTypeName != typeof(Image).ToString())
                    continue;

                // Skips pins with no entry, since the indexer returns null for a missing key, as
                // well as pins already holding another type. Example: int[] {2, -1} becomes
                // ChannelIndex 2 and MaskIndex -1.
                if (OperandsInfo[pin.Name] == null || !(OperandsInfo[pin.Name] is int[]))
                    continue;

                FendevoImageOperand wrap = new FendevoImageOperand();
                int [] arrayWrap = (int [])OperandsInfo[pin.Name];
                wrap.ChannelIndex = arrayWrap[0];
                wrap.MaskIndex = arrayWrap[1];
                OperandsInfo[pin.Name] = wrap;
            }
        }

        /// <summary>
        /// True for the same instance. Otherwise needs the same Parameterized flag, the same
        /// IOperator reference and equal OperandsInfo tables, or both tables null. ID,
        /// parametizedOperands and metadata are not compared, and otherOp must be non-null because
        /// its members are read directly.
        /// </summary>
        public virtual bool Equals(FendevoOp otherOp)
        {
            bool isEqual;
            if (this == otherOp)
            {
                return true;
            }

            isEqual = (Parameterized == otherOp.Parameterized);
            if (isEqual && op == otherOp.op)
            {

                if (otherOp.OperandsInfo == null && OperandsInfo == null)
                {
                    isEqual = true;
                }
                else if (otherOp.OperandsInfo == null || OperandsInfo == null)
                {
                    isEqual = false;
                }
                else
                {
                    isEqual = OperandsInfoEquals(otherOp.OperandsInfo);
                }
            }
            else
            {
                isEqual = false;
            }

            return isEqual;
        }

        /// <summary>
        /// Compares this operator's ID with the other wrapper's ID field, so the result does not
        /// depend on IOperator reference identity; a null other wrapper or a null other operator
        /// gives false.
        /// </summary>
        public virtual bool SameOperation(FendevoOp otherOp)
        {
            if (otherOp == null || otherOp.op == null)
            {
                return false;
            }

            return (op.ID == otherOp.ID);
        }

        /// <summary>
        /// Needs equal counts and, for every key here, the same key there with an
        /// object.Equals-equal value, or two FendevoImageOperand values equal by their typed
        /// Equals. Because the counts match and every key here is found there, the two key sets are
        /// identical.
        /// </summary>
        public virtual bool OperandsInfoEquals(Hashtable otherInfo)
        {
            // Shortcut if sizes are different
            if (OperandsInfo.Keys.Count != otherInfo.Keys.Count)
            {
                return false;
            }

            foreach (object param in OperandsInfo.Keys)
            {
                bool bothContainSameParam = otherInfo.Contains(param);

                // Null values are compared without calling Equals on them.
                if (!bothContainSameParam ||
                    !object.Equals(otherInfo[param], OperandsInfo[param]))
                {
                    if (OperandsInfo[param] is FendevoImageOperand && otherInfo[param] is FendevoImageOperand)
                    {
                        if ((OperandsInfo[param] as FendevoImageOperand).Equals(otherInfo[param] as FendevoImageOperand))
                        {
                            continue;
                        }
                    }
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Maps each output pin to its string value, skipping values that are not strings and the
        /// literal text n\a (the C# literal escapes the backslash). Requires op to be non-null.
        /// </summary>
        public virtual Hashtable GetOutputVariables()
        {
            Hashtable variables = new Hashtable();              
            foreach (OperatorPin pin in op.Outputs)
            {
                string outputName = pin.Name;
                if (OperandsInfo[outputName] is string)
                {
                    string outputInfo = OperandsInfo[outputName] as string;
                    // condition: outputInfo is not empty and not n\a
                    if (!outputInfo.Equals("n\\a"))
                    {
                        variables.Add(pin, OperandsInfo[outputName]);
                    }
                }
            }
            return variables;
        }

        public IEnumerable<string> GetDefinedVariables()
        {
            List<string> varNames = new List<string>();
            // Only these two operator names yield a name, read from the "variableName" entry; a
            // missing entry adds null, and every other operator returns an empty list.
            if (op.Name == "Assign Variable" || op.Name == "Acquire Variable")
            {
                // this is the only operation we count on. others are generated
                string varName = (string)OperandsInfo["variableName"];
                varNames.Add(varName);
            }
            return varNames;

        }

        /// <summary>
        /// A stored string marks a variable reference, except on pins typed List&lt;string&gt;.
        /// </summary>
        public bool IsVariable(OperatorPin pin)
        {
            return OperandsInfo[pin.Name] is string
                   && pin.Type != typeof(List<string>);
        }

        /// <summary>
        /// True when an image pin flagged IsOutput refers to the same channel and mask as a
        /// non-output image pin; only op.Inputs is scanned, so output images are input pins marked
        /// IsOutput. The nested loops stop at the first match, leaving result false, and the return
        /// negates it. With no output images or no input images, result stays true and the property
        /// returns false.
        /// </summary>
        public bool InputIsOutput
        {
            get
            {

                List<ChannelMaskPair> inputs = new List<ChannelMaskPair>();
                List<ChannelMaskPair> outputs = new List<ChannelMaskPair>();

                foreach (OperatorPin pin in op.Inputs)
                {
                    string pinTypeName = pin.Type.FullName.Trim('&');

                    if (pinTypeName.Equals(typeof(Image).ToString()))
                    {
                        // Every image pin must hold a FendevoImageOperand, or wrap is null and the
                        // next line throws; call updateFormat first for older data.
                        FendevoImageOperand wrap = OperandsInfo[pin.Name] as FendevoImageOperand;
                        ChannelMaskPair pair = new ChannelMaskPair(wrap.ChannelIndex, wrap.MaskIndex);

                        if (pin.IsOutput)
                        {
                            outputs.Add(pair);
                        }
                        else
                        {
                            inputs.Add(pair);
                        }
                    }
                }

                bool result = true;

                for (int i = 0; i < outputs.Count && result != false; i++)
                {
                    for (int j = 0; j < inputs.Count && result != false; j++)
                    {
                        result = inputs[j].Channel != outputs[i].Channel || inputs[j].Mask != outputs[i].Mask;
                    }
                }

                return !result;
            }
        }

        /// <summary>
        /// Returns the channel/mask pair of the first image pin flagged IsOutput. With none flagged
        /// the loop runs to the end and returns the last image pin's pair, and with no image pins
        /// it returns null. Every image pin must hold a FendevoImageOperand, or the read of wrap
        /// throws.
        /// </summary>
        public ChannelMaskPair OutputImage
        {
            get
            {
                ChannelMaskPair imageOutput = null;

                foreach (OperatorPin pin in op.Inputs)
                {
                    string pinTypeName = pin.Type.FullName.Trim('&');

                    if (pinTypeName.Equals(typeof(Image).ToString()))
                    {
                        FendevoImageOperand wrap = OperandsInfo[pin.Name] as FendevoImageOperand;
                        imageOutput = new ChannelMaskPair(wrap.ChannelIndex, wrap.MaskIndex);

                        if(pin.IsOutput)
                            break;
                    }
                }

                return imageOutput;
            }
        }
        #endregion

        #region Parameter Management
        /// <summary>
        /// Deep copy through the copy constructor, so the operand tables and the metadata are not
        /// shared with the original.
        /// </summary>
        public object Clone()
        {
            return new FendevoOp(this);
        }

        /// <summary>
        /// Missing metadata is created on demand and kept, so later calls return the same instance;
        /// the debug log records each such addition.
        /// </summary>
        public ParameterMetaData GetMetaData(OperatorPin pin)
        {
            if (!pinToMetaData.ContainsKey(pin.Name))
            {
                pinToMetaData.Add(pin.Name, new ParameterMetaData());

                LogMessenger.Default.Debug("Adding default value for pin {0} where the type is {1}",
                    pin.Name, pin.Type.Name);
            }

            return pinToMetaData[pin.Name];
        }

        /// <summary>
        /// Only key presence counts, so a Field pin stored as null is not empty.
        /// </summary>
        public bool IsParameterEmpty(OperatorPin pin)
        {
            return !OperandsInfo.ContainsKey(pin.Name);
        }

        /// <summary>
        /// A missing value is created once and stored: an empty string for String, null for Field,
        /// and otherwise Activator.CreateInstance. That call needs a public parameterless
        /// constructor for reference types and gives the zero value for value types such as int or
        /// bool. Later calls return the same stored object.
        /// </summary>
        public object GetParameter(OperatorPin pin)
        {
            // Lazy instantiate default values.
            if (IsParameterEmpty(pin))
            {
                if (pin.SimpleType == typeof(String))
                {
                    OperandsInfo[pin.Name] = string.Empty;
                }
                else if (pin.SimpleType == typeof(Field))
                {
                    OperandsInfo[pin.Name] = null;
                }
                else
                {
                    OperandsInfo[pin.Name] = Activator.CreateInstance(pin.SimpleType);
                }
            }

            return OperandsInfo[pin.Name];
        }

        /// <summary>
        /// Stores the value as given, with no check against the pin type, so the renderers test
        /// runtime types before formatting.
        /// </summary>
        public void SetParameter(OperatorPin pin, object value)
        {
            OperandsInfo[pin.Name] = value;
        }
        #endregion
    }
}
