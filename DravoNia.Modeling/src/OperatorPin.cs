/*
 * Describes one input or output slot of an operator. Its identity (operator Guid, position and
 * declared pin type) is the only basis for equality, hashing and ordering. The parameter type is
 * kept as a name, and a TypeInfo is resolved from it lazily and cached. The degree is packed into
 * a single char that holds either a symbol or a tuple count. Numeric limits and defaults can be
 * overridden by equation strings. Link chains, which are not serialized, are followed by Resolve.
 * Later-added fields are marked OptionalField so older serialized data still loads.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.Serialization;

namespace DravoNia.Modeling
{
	[Serializable]
    public sealed class OperatorPin : IComparable
    {
        /// <summary>
        /// Declared pin kind. IsInput and IsOutput test its bits, and Undeclared is its zero-like
        /// state.
        /// </summary>
        private OperatorPinTypes pin;
        [OptionalField]
        private AliasRestriction aliasRestriction;
        [OptionalField]
        private bool ignoreDepth;

        /// <summary>
        /// Not serialized, so after deserialization it is rebuilt from typeName on the first
        /// TypeInfo read.
        /// </summary>
        [NonSerialized]
        private TypeInfo typeInfo;

        [NonSerialized] // alias cannot cross app-domains
        public OperatorPin Link;

        public Guid   Op             { get { return op; } set { op = value; } }
        public String Name           { get { return name; } set { name = value; } }
        public String DisplayName    { get { return displayname; } set { displayname = value; } }
        public String Description    { get { return description; } set { description = value; } }
        /// <summary>
        /// The numeric limits and default start as NaN, and the equation strings start empty.
        /// </summary>
        [OptionalField]
        private double minValue = Double.NaN;
        [OptionalField]
        private double maxValue = Double.NaN;
        [OptionalField]
        private double defaultValue = Double.NaN;
        [OptionalField]
        private string minValueEquation = "";
        [OptionalField]
        private string maxValueEquation = "";
        [OptionalField]
        private string defaultValueEquation = "";
        [OptionalField]
        private string annotation = "";
        [OptionalField]
        private string objectStringRepresentation = "";
        public string ObjectStringRepresentation { get { return objectStringRepresentation; } set { objectStringRepresentation = value; } }
        public double MinValue { get { return minValue; } set { minValue = value; } }
        public double MaxValue { get { return maxValue; } set { maxValue = value; } }
        public double DefaultValue { get { return defaultValue; } set { defaultValue = value; } }
        /// <summary>
        /// If nonempty, overrides the MinValue.
        /// </summary>
        public string MinValueEquation { get { return minValueEquation; } set { minValueEquation = value; } }
        /// <summary>
        /// If nonempty, overrides the MaxValue.
        /// </summary>
        public string MaxValueEquation { get { return maxValueEquation; } set { maxValueEquation = value; } }
        /// <summary>
        /// If nonempty, overrides the DefaultValue.
        /// </summary>
        public string DefaultValueEquation { get { return defaultValueEquation; } set { defaultValueEquation = value; } }
        /// <summary>
        /// Defines how GUI components that allow selection of models should handle the parameter.
        /// E.g. This allows the parameter to be linked to a model that matches criteria defined by this..
        /// </summary>
        public AliasRestriction AliasRestriction { get { return aliasRestriction; } set { aliasRestriction = value; } }
        /// <summary>
        /// Can be used to annotate the pin with additional information which can have various uses.
        /// </summary>
        public string Annotation { get { return annotation; } set { annotation = value; } }
        /// <summary>
        /// Can be used to ignore depth restrictions for aliases.
        /// </summary>
        public bool IgnoreDepth { get { return ignoreDepth; } set { ignoreDepth = value; } }
        /// <summary>
        /// Maps the degree char to the enum: '.' One, '*' ZeroOrMore, '+' OneOrMore, '?' ZeroOrOne.
        /// Any other char, including '\0' or a stored tuple count, reads back as Tuple.
        /// </summary>
        public OperatorPinDegree Degree
        {
            get
            {
                switch (degree)
                {
                    case '.': return OperatorPinDegree.One;
                    case '*': return OperatorPinDegree.ZeroOrMore;
                    case '+': return OperatorPinDegree.OneOrMore;
                    case '?': return OperatorPinDegree.ZeroOrOne;
                    default:  return OperatorPinDegree.Tuple;
                }
            }
            set
            {
                switch (value)
                {
                    case OperatorPinDegree.One:         degree = '.'; break;
                    case OperatorPinDegree.ZeroOrMore:  degree = '*'; break;
                    case OperatorPinDegree.OneOrMore:   degree = '+'; break;
                    case OperatorPinDegree.ZeroOrOne:   degree = '?'; break;
                    default:                            degree = '\0'; break;
                }
            }
        }
        public int TupleCount
        {
            get { return degree; }
            set
            {
                if (value >= 42)
                    throw new ArgumentException("In a strange twist of fate, tuple count is limited to less than 42.  Just use OneOrMore and check the count within the operator body.");
                degree = (char)value;
            }
        }
        /// <summary>
        /// Gives the symbol itself for fixed degrees, such as "+", or "x" plus the count for
        /// tuples.
        /// </summary>
        public String DegreeString
        {
            get
            {
                return Degree == OperatorPinDegree.Tuple
                    ? "x" + TupleCount
                    : degree.ToString();
            }
        }

        public int Position
        {
            get { return position; }
            set { position = value; }
        }
        public OperatorPinTypes DeclaredAs 
        { 
            get { return pin; }
            set { pin = value; }
        }

        /// <summary>
        /// Both can be true when DeclaredAs has both the Input and Output bits set.
        /// </summary>
        public bool IsInput     { get { return (pin & OperatorPinTypes.Input) != 0; } }
        public bool IsOutput    { get { return (pin & OperatorPinTypes.Output) != 0; } }
        public bool IsUndeclared{ get { return pin==OperatorPinTypes.Undeclared; } }

        /// <summary>
        /// A Position of -1 is what the binding sink treats as the method's return value.
        /// </summary>
        private Guid op = Guid.Empty;
        private String name = "";
        private String displayname = "";
        private String description = "";
        private char degree = '.';
        private String typeName = "";
        private int position = -1;

        /// <summary>
        /// Changing the name drops the cached TypeInfo so it is resolved again. Reading gives the
        /// resolved type's short name, or the stored text when it does not resolve.
        /// </summary>
        public String TypeName
        {
            set
            {
                if (value != typeName)
                {
                    typeInfo = null;
                    typeName = value;
                }
            }
            // The short name, as display and default lookups expect, once the stored name resolves.
            get { return Type != null ? Type.Name : typeName; }
        }
        /// <summary>
        /// Resolves typeName with Type.GetType on first use. If building the TypeInfo throws, the
        /// cache stays null and the next read tries again.
        /// </summary>
        public TypeInfo TypeInfo
        {
            get
            {
                if (typeInfo == null)
                {
                    try
                    {
                        typeInfo = new TypeInfo(Type.GetType(typeName));
                    }
                    catch
                    {
                    }
                }
                return typeInfo;
            }
            // Setting also rewrites typeName from the type, so a later re-resolution finds the
            // same type.
            set
            {
                if (value != typeInfo)
                {
                    typeInfo = value;
                    // Stores the assembly-qualified name so the getter can resolve it with
                    // Type.GetType.
                    typeName = typeInfo.Type.AssemblyQualifiedName ?? typeInfo.Type.Name;
                }
            }
        }
        /// <summary>
        /// Null whenever the TypeInfo cannot be resolved.
        /// </summary>
        public Type Type
        {
            get
            {
                if (this.TypeInfo == null)
                    return null;
                return this.TypeInfo.Type;
            }
            set
            {
                this.TypeInfo = new TypeInfo(value);
            }
        }
        /// <summary>
        /// Strips a by-ref wrapper, so String&amp; gives String.
        /// </summary>
        public Type SimpleType
        {
            get
            {
                return Type.IsByRef ? Type.GetElementType() : Type;
            }
        }

        public OperatorPin() { }
        public OperatorPin(OperatorPinTypes pin, String name, Type type, int position)
        {
            this.pin = pin;
            this.name = name;
            this.Type = type;
            this.position = position;
        }

        /// <summary>
        /// Follows Link to the last pin in the chain. After 1000 hops it throws, which also stops a
        /// cycle.
        /// </summary>
        public OperatorPin Resolve()
        {
            int count = 1000;         // sanity check to prevent infinite loop
            OperatorPin ret = this;
            // link cannot cross AppDomains, so we create a copy 
            // at each domain boundary (hence the possibility of repeating)
            while (ret.Link!=null)
            {
                ret = ret.Link; 
                if (--count==0)
                    throw new ObjectModelException("Corrupt operator network detected");
            }
            return ret;
        }

        /// <summary>
        /// Orders by operator Guid, then position, then pin type, matching Equals. Null or non-pin
        /// arguments throw rather than sorting.
        /// </summary>
        public int CompareTo(Object obj)
        {
            OperatorPin pin = obj as OperatorPin;
            if (pin == null)
                throw new ArgumentException("Cannot compare OperatorPin to " + (obj == null ? "null" : obj.GetType().Name) + ".", "obj");

            if (op == pin.op)
            {
                if (position == pin.position)
                {
                    return this.pin.CompareTo(pin.pin);
                }
                return position.CompareTo(pin.position);
            }
            return op.CompareTo(pin.op);
        }

        /// <summary>
        /// Name, type and metadata are ignored, so two pin objects with the same operator, position
        /// and kind are equal.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (object.ReferenceEquals(obj, null))
                return false;
            if (object.ReferenceEquals(this, obj))
                return true;
            if (!(obj is OperatorPin))
                return false;

            OperatorPin pin = (OperatorPin)obj;
            return pin.op == op && pin.position == position && pin.pin == this.pin;
        }
        /// <summary>
        /// Combines exactly the fields that Equals compares, so equal pins hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return this.op.GetHashCode() ^ this.position ^ (int)this.pin;
        }
        /// <summary>
        /// Renders as type name then pin name, such as "Int32 count".
        /// </summary>
        public override string ToString()
        {
            return TypeInfo.Name + " " + name;
        }

        /// <summary>
        /// Copies the pin's metadata into a new InputAttribute. Op, type, position and degree are
        /// not carried over.
        /// </summary>
        public InputAttribute GetInputAttributes()
        {
            return new InputAttribute { Name = this.Name, DisplayName = this.DisplayName, Description = this.Description,
                MinValue = this.MinValue, MaxValue = this.MaxValue, DefaultValue = this.DefaultValue,
                MinValueEquation = this.MinValueEquation,MaxValueEquation = this.MaxValueEquation, DefaultValueEquation = this.DefaultValueEquation,
                AliasRestriction = this.AliasRestriction, IgnoreDepth = this.IgnoreDepth, Annotation = this.Annotation};
        }

        /// <summary>
        /// Int32 and Boolean go through Convert, and Single is converted to double and then
        /// narrowed. An enum type expects a boxed enum value, and any other value, including a
        /// non-enum, throws at the cast. All other types return the value unchanged.
        /// </summary>
        public object CastToPinType(object parameterValue)
        {
            if(Type.IsEnum)
                return (System.Enum)parameterValue;
            if (Type == typeof(System.Int32))
                return System.Convert.ToInt32(parameterValue);
            if (Type == typeof(System.Single))
                return (float)System.Convert.ToDouble(parameterValue);
            if (Type == typeof(System.Boolean))
                return System.Convert.ToBoolean(parameterValue);
            if (Type == typeof(System.String).MakeByRefType())// string&
                return parameterValue;
            if (Type == typeof(DravoNia.Utility.Range<System.Int32>))
                return parameterValue;
            return parameterValue;
        }
    }
}
