/*
 * Builds an operator's pins from an external function description. The constructor copies the
 * function's identity, then walks its inputs and then its outputs, and passes each entry to addArg
 * with a running position. addArg maps the type name to a CLR type and reads the name, display
 * name, numeric range and default from JObject entries. It then creates an input or output pin.
 * Enum inputs then go through SetupEnumNameInDescription, which replaces the pin name with the
 * first quoted value in its text.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using DravoNia.Imaging;
using DravoNia.Modeling;
using Newtonsoft.Json.Linq;

#endregion Using Directives

namespace ValbeVio.SVEnhancement.ExternalFunctions.Operators
{
    /// <summary>
    /// This class represents an external operator.
    /// </summary>
    public abstract class ExternalOperator : StatelessOperator
    {
        /// <summary>
        /// Limits applied to numeric pins whose entry is not a JObject, or whose range is left at
        /// Double.MinValue or Double.MaxValue, the defaults the UserFIDParam constructor sets.
        /// </summary>
        private static readonly float DEFAULT_OPERATOR_MAX_VALUE = 1000f;
        private static readonly float DEFAULT_OPERATOR_MIN_VALUE = -1000f;
        private string path = string.Empty;

        /// <summary>
        /// This is a enum value of the argtype function.
        /// </summary>
        private enum ArgType
        {
            Input,
            Output
        }

        /// <summary>
        /// Initializes an instance of the <see cref="ExternalOperator"/> class.</summary>
        /// <param name="fn">The fn param is the instance of External Function.</param>
        public ExternalOperator(ExternalFunction fn)
        {
            path = fn.Path;
            id = fn.ID;
            name = fn.Name;
            category = fn.Category;
            path = fn.Path;
            
            // One counter serves inputs and outputs, so outputs continue after the last input: two
            // inputs and one output get positions 0, 1 and 2.
            int pos = 0;
            UserDefined = true;

            foreach (var nameOfType in fn.Inputs.Keys)
            {
                foreach (object obj in fn.Inputs[nameOfType])
                {
                    // The type name is passed as both nameOfType and varName, so every pin's
                    // variable name is its type name, such as "int" or "image".
                    addArg(nameOfType, obj, nameOfType, ArgType.Input, pos++);
                }
            }

            foreach (var nameOfType in fn.Outputs.Keys)
            {
                foreach (object obj in fn.Outputs[nameOfType])
                {
                    addArg(nameOfType, obj, nameOfType, ArgType.Output, pos++);
                }
            }
        }

        /// <summary>
        /// This method is used to add the argument to External operator.
        /// </summary>
        /// <param name="nameOfType">The nameOfType param is the input type name.</param>
        /// <param name="obj">The obj param is the external operator object.</param>
        /// <param name="varName">The varName param is the variable name.</param>
        /// <param name="argType">The argType param is the external operator parameter type.</param>
        /// <param name="pos">The pos param is the external operator position.</param>
        private void addArg(string nameOfType, object obj, string varName, ArgType argType, int pos)
        {
            Type type = null;
            string name;
            string displayName;

            double lowerLimit;
            double upperLimit;
            double defaultValue;

            // An unknown type name leaves type null and no pin is made, but the caller has already
            // advanced pos, so the positions that follow keep a gap.
            switch (nameOfType)
            {
                case "bool":
                    type = typeof(bool);
                    break;
                case "int":
                    type = typeof(int);
                    break;
                case "float":
                    type = typeof(float);
                    break;
                case "double":
                    type = typeof(double);
                    break;
                case "enum":
                    type = typeof(List<string>); // It is handled by SetupEnumNameInDescription
                    break;
                case "image":
                    // Output images use the by-ref Image type, whose runtime name "Image&" is what
                    // UserFunctionOperator.Invoke matches to collect output images.
                    if (argType == ArgType.Output)
                    {
                        type = typeof(Image).MakeByRefType();
                    }
                    else
                    {
                        type = typeof(Image);
                    }
                    break;
            }
            if (type == null)
                return;

            // A plain entry such as a string uses its own text as the name, and a JObject's "name"
            // field overrides it.
            name = obj.ToString();
            if (obj is JObject && (obj as JObject)["name"] != null)
            {
                name = (obj as JObject)["name"].Value<string>();
            }
             
            displayName = null ;
            if (obj is JObject && (obj as JObject)["displayname"] != null)
            {
                displayName = (obj as JObject)["displayname"].Value<string>();
            }

            lowerLimit = DEFAULT_OPERATOR_MIN_VALUE;
            upperLimit = DEFAULT_OPERATOR_MAX_VALUE;
            // NaN marks "no default", so the pin's DefaultValue is left untouched unless the entry
            // supplies one.
            defaultValue = double.NaN;
            // Only numeric entries given as JObjects read a range, and such entries are expected
            // to carry both rangeMin and rangeMax.
            if (type == typeof(double) || type == typeof(float) || type == typeof(int))
            {
                if (obj is JObject)
                {
                    JObject jobj = obj as JObject;
                    lowerLimit = jobj["rangeMin"].Value<double>();
                    upperLimit = jobj["rangeMax"].Value<double>();
                    // Double.MinValue and Double.MaxValue act as "unbounded" markers and are
                    // narrowed to the ±1000 defaults.
                    if (lowerLimit == Double.MinValue)
                        lowerLimit = DEFAULT_OPERATOR_MIN_VALUE;
                    if (upperLimit == Double.MaxValue)
                        upperLimit = DEFAULT_OPERATOR_MAX_VALUE;

                    if (jobj["defaultValue"] != null)
                    {
                        defaultValue = jobj["defaultValue"].Value<double>();
                        // A default is clamped into the range: with rangeMin 0, rangeMax 10 and
                        // defaultValue 15, the pin default becomes 10.
                        if (defaultValue < lowerLimit)
                            defaultValue = lowerLimit;
                        if (defaultValue > upperLimit)
                            defaultValue = upperLimit;
                    }
                }
            }

            OperatorPin pin = null;
            switch (argType)
            {
                case ArgType.Input:
                    pin = AddInput(varName, type, pos);
                    pin.Name = name;
                    pin.DisplayName = displayName; 
                    pin.MaxValue = upperLimit;
                    pin.MinValue = lowerLimit;
                    if (!double.IsNaN(defaultValue))
                    {
                        pin.DefaultValue = defaultValue;
                    }
                    if (nameOfType == "enum")
                        SetupEnumNameInDescription(pin);

                    break;
                case ArgType.Output:
                    // Output pins are built directly, tagged with this operator's id and added to
                    // the same inputs collection, where Invoke finds them by IsOutput. They get no
                    // limits or default.
                    pin = new DravoNia.Modeling.OperatorPin(OperatorPinTypes.Output, this.name, type, pos);
                    pin.Op = id;
                    inputs.Add(pin);
                    pin.Name = name;
                    pin.DisplayName = displayName;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Gets the path.
        /// </summary>
        public string Path
        {
            get { return path; }
            set
            {
                path = value;
            }
        }

        /// <summary>
        /// This method is used to setup enum name in description.
        /// </summary>
        /// <param name="pin">The pin is the instance of operator pin.</param>
        private void SetupEnumNameInDescription(OperatorPin pin)
        {
            // Only pins created from "enum" entries have the List<string> type.
            if (pin.Type != typeof(List<string>))
                return;

            // The full text is kept in ObjectStringRepresentation before Name is rewritten. For
            // "{\r\n  \"Low\",\r\n  \"High\"\r\n}", the brace pieces are stripped, the split at
            // '\r' gives two lines, and the quoted values Low and High are collected, so the name
            // becomes Low.
            pin.ObjectStringRepresentation = pin.Name;

            string result = pin.ObjectStringRepresentation;

            result = result.Replace("{\r\n ", "");
            result = result.Replace("\r\n}", "");

            List<string> list = new List<string>();
            string[] arr = result.Split('\r');
            for (int i = 0; i < arr.Length; i++)
            {
                int start = arr[i].IndexOf('"', 0);
                // On a line with one quote or none, the second IndexOf returns -1, so length is
                // negative and the check below skips that line.
                int length = arr[i].IndexOf('"', start + 1) - start - 1;

                if (start >= 0 && length > 0)
                {
                    list.Add(arr[i].Substring(start + 1, length));
                }
            }

            // If no quoted value is found, the pin keeps its original name.
            if (list.Count > 0)
            {
                pin.Name = list[0];
            }
        }
    }
}
