using System;
using System.ComponentModel;

namespace DravoNia.Modeling
{
    /// <summary>
    /// Attaches a Name, Description, and Group identifier to an Operator.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class GroupAttribute : Attribute
    {
        /// <summary>
        /// The Name of the group, suitable for display to the user
        /// </summary>
        public string Name;

        /// <summary>
        /// An English description of the group, suitable for display
        /// to the end user
        /// </summary>
        public string Description = "";
    }

    /// <summary>
    /// Attaches a Name and Description to an Operator category.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class OpCategoryAttribute : Attribute
    {
        /// <summary>
        /// The Name of the category, suitable for display to the user
        /// </summary>
        public string Name;

        /// <summary>
        /// An English description of the category, suitable for display
        /// to the end user
        /// </summary>
        public string Description = "";

        // Default constructor to make property initialization easier.
        public OpCategoryAttribute() { }

        /// <summary>
        /// Name and Description are taken as given, and null is allowed.
        /// </summary>
        public OpCategoryAttribute(string name, string description)
        {
            this.Name = name;
            this.Description = description;
        }
    }

    /// <summary>
    /// Attaches a Name and Description to a static Operator
    /// group instance.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class OpGroupAttribute : Attribute
    {
        /// <summary>
        /// The Name of the group, suitable for display to the user
        /// </summary>
        public string Name;

        /// <summary>
        /// An English description of the group, suitable for display
        /// to the end user
        /// </summary>
        public string Description = "";

        /// <summary>
        /// The name of the icon indicating the group, suitable
        /// for display to the end user
        /// </summary>
        public string IconName = "";

        // Default constructor to make property initialization easier.
        public OpGroupAttribute() { }

        public OpGroupAttribute(string name, string description)
        {
            this.Name = name;
            this.Description = description;
        }

        public OpGroupAttribute(string name, string description, string iconName)
        {
            this.Name = name;
            this.Description = description;
            this.IconName = iconName;
        }
    }

    /// <summary>
    /// Used to annotate <see cref="OperatorBase"/> inputs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InputAttribute : Attribute
    {
        /// <summary>
        /// An English description of the operator's input, suitable for display
        /// to the end user.
        /// </summary>
        public string Description = "";

        /// <summary>
        /// The name of the operator's input.
        /// </summary>
        public string Name;

        /// <summary>
        /// This has no default, so it stays null unless set. Name and DisplayName are separate
        /// values.
        /// </summary>
        public string DisplayName;

        /// <summary>
        /// Constraint on the input values
        /// </summary>
        public double MinValue = double.NaN, MaxValue = double.NaN, DefaultValue = double.NaN;

        /// <summary>
        /// Equation for constraint on the input values, used instead of an explicit value.
        /// </summary>
        public string MinValueEquation = "", MaxValueEquation = "", DefaultValueEquation = "";

        /// <summary>
        /// Annotation for the Input value
        /// </summary>
        public string Annotation = "";

        /// <summary>
        /// If true, do not recurse when automatically resolving documentation links.
        /// </summary>
        public bool IgnoreDepth;

        /// <summary>
        /// If not None, restricts the set of input aliases to which the parameter can be bound when
        /// the operator expression is initially evaluated in the interpreter to determine the dynamic 
        /// outputs.
        /// </summary>
        public AliasRestriction AliasRestriction;
    }

    /// <summary>
    /// Used to annotate <see cref="OperatorBase"/> outputs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class OutputAttribute : Attribute
    {
        /// <summary>
        /// An English description of the operator's output, suitable for display
        /// to the end user.
        /// </summary>
        public string Description = "";

        /// <summary>
        /// The name of the operator's output.
        /// </summary>
        public string Name;
    }

    /// <summary>
    /// Attaches Model API names, a description, and an OperatorBase GUID to a class derived from
    /// the <see cref="OperatorBase"/> class or to a method on its own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class OperatorAttribute : Attribute
    {
        /// <summary>
        /// The GUID (in System.Guid format) that identifies the operator
        /// </summary>
        public Guid ID = Guid.Empty;

        /// <summary>
        /// An English description of the operator, suitable
        /// for display to the end user
        /// </summary>
        public string Description = "";

        /// <summary>
        /// An English name of the operator, suitable
        /// for display to the end user
        /// </summary>
        public string Name;

        /// <summary>
        /// An additional English name of the operator, suitable
        /// for display to the end user
        /// </summary>
        public string SubName;

        /// <summary>
        /// The group identifier
        /// </summary>
        public string Group = "";

        /// <summary>
        /// The category identifier
        /// </summary>
        public string Category = "";

        /// <summary>
        /// Icon name indicating the operator
        /// </summary>
        public string IconName = "";
        
        /// <summary>
        /// Whether or not the module should be ignored in UI lists.
        /// </summary>
        public bool Ignore;

        /// <summary>
        /// Caching behavior flags
        /// </summary>
        public bool Complete = true, Deterministic = true, ClearCache;

        /// <summary>
        /// Definition of parameter-iteration capabilities.
        /// </summary>
        public string IterateDims;

        /// <summary>
        /// An operator tag consisting of a string that characterizes the operator in some manner. (For example, an operator could be tagged as Obsolete or as Superseded with the ID of its replacement.)
        /// </summary>
        public String Tags;

        /// <summary>
        /// True means that an in-place operation is NOT available.  In-place operations do not return an item in the operand list.
        /// </summary>
        public bool NoInPlace;

        /// <summary>
        /// True means that users may not program new expressions referring to the operator, but it can still be invoked via existing expressions.
        /// </summary>
        public bool SupportOnly;

        /// <summary>
        /// new Guid throws FormatException for a malformed string, and the attribute cannot be
        /// built.
        /// </summary>
        public OperatorAttribute(string guid)
        {
            ID = new Guid(guid);
        }

        /// <summary>
        /// Group and Category stay empty strings unless a longer overload sets them.
        /// </summary>
        public OperatorAttribute(string guid, string name, string description)
        {
            ID = new Guid(guid);
            Name = name;
            Description = description;
        }

        public OperatorAttribute(string guid, string name, string description, string iconName)
        {
            ID = new Guid(guid);
            Name = name;
            Description = description;
            IconName = iconName;
        }

        public OperatorAttribute(string guid, string name, string description, bool ignore)
        {
            ID = new Guid(guid);
            Name = name;
            Description = description;
            Ignore = ignore;
        }

        public OperatorAttribute(string guid, string name, string description, string group, bool ignore)
        {
            ID = new Guid(guid);
            Name = name;
            Description = description;
            Group = group;
            Ignore = ignore;
        }

        /// <summary>
        /// This chains to the five-argument overload, so only Category is set here.
        /// </summary>
        public OperatorAttribute(string guid, string name, string description, string group, string category, bool ignore)
            : this(guid, name, description, group, ignore)
        {
            Category = category;
        }

        public OperatorAttribute(string guid, string name, string description, string group, string category, string iterateDims, bool ignore)
        {
            ID = new Guid(guid);
            Name = name;
            Description = description;
            Group = group;
            Category = category;
            IterateDims = iterateDims;
            Ignore = ignore;
        }

        public OperatorAttribute(string guid, string name, string description, string group, string category, string iterateDims, string iconName, bool ignore)
        {
            ID = new Guid(guid);
            Name = name;
            Description = description;
            Group = group;
            Category = category;
            IterateDims = iterateDims;
            IconName = iconName;
            Ignore = ignore;
        }
    }
}
