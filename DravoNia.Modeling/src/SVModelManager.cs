/*
 * Builds, by reflection over a single Type, a record of how that type takes part in the object
 * model, and defines an event payload that carries model objects. Assigning TypeInfo.Type
 * classifies the type from its ModelAttribute, its ModelValueAttribute and whether it implements
 * IModel, and derives the display Name and Plural. For object and value types only, it then
 * indexes public instance properties marked with relation or property attributes into Members,
 * Relations and Properties. Any inconsistency found during classification or the scan throws
 * ObjectModelException, leaving the instance partly filled. GetRelations later filters the
 * relation index by kind.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;

#endregion

namespace DravoNia.Modeling
{
    /// <summary>
    /// Equality and hashing depend only on the stored Type. Two instances built for the same Type
    /// are equal even if Name, NextSuffix or the dictionaries differ.
    /// </summary>
    [Serializable]
    public class TypeInfo
    {
        /// <summary>
        /// Starts at 1; Equals and GetHashCode ignore it, so changing it never affects hashed
        /// lookups.
        /// </summary>
        public int NextSuffix = 1;

        //********************************
        //  EQUALITY OVERRIDES
        //********************************
        public override bool Equals(object obj)
        {
            // If parameter is null return false.
            if (object.ReferenceEquals(obj, null))
            {
                return false;
            }

            // If parameter is same as this then they are trivially equal.
            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }

            // Compares only the stored Type fields. Two instances that never had a Type assigned
            // are equal because both fields are null.
            return obj is TypeInfo ? type == ((TypeInfo)obj).type : false;  
        }

        /// <summary>
        /// Returns the hash code of the underlying Type.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Kept consistent with Equals: the Type's hash, or 0 when none is set. Because Type is
            // settable, it must not be reassigned while the instance is a key in a hashed
            // collection, or lookups will miss it.
            return (type == null ? 0 : type.GetHashCode());
        }

        //********************************
        //  PROPERTIES
        //********************************
        #region Properties
        private string name;
        public string Name
        {
            get
            {
                return name;
            }
            // "Cell" gives Name "Cell" and Plural "Cells". "Mouse, Mice" gives "Mouse" and "Mice",
            // with only the plural part trimmed. "Sheep," gives Plural "Sheep" because an empty
            // plural falls back to the singular. Any parts after the second comma are ignored.
            set
            {
                if (value == null)
                {
                    // Null clears both names, which makes ToString fall back to plain "TypeInfo".
                    name = Plural = null;
                    return;
                }
                string[] split = value.Split(',');
                if (split.Length == 1)
                {
                    name = value;
                    Plural = value + "s";
                }
                else if (split.Length > 1)
                {
                    name = split[0];
                    split[1] = split[1].Trim();
                    Plural = split[1].Length == 0 ? split[0] : split[1];
                }
                else
                {
                    throw new ArgumentException("Name must be a word, a phrase, or comma-separated singular and plural versions of a word or phrase.");
                }
            }
        }

        /// <summary>
        /// Normally filled by the Name setter. A value assigned directly is overwritten the next
        /// time Name or Type is set.
        /// </summary>
        public string Plural;

		public string Description = "";

        /// <summary>
        /// Holds the enum default until Type is assigned.
        /// </summary>
        public ModelTypeStatus Status;

        /// <summary>
        /// Keyed by CLR property name, not by the attribute's Name. Holds every property that
        /// carries either modeling attribute, and is null unless Type classified the type as Object
        /// or Value.
        /// </summary>
        public Dictionary<string, PropertyInfo> Members;

        public Dictionary<string, ModelPropertyAttribute> Properties;

        public Dictionary<string, ModelRelationAttribute> Relations;

        private Type type;

        public Type Type 
        {
            get { return type; }
            set
            {
                // A null assignment is ignored, so the previous Type and every field derived from
                // it remain.
                if (value == null) return;
                type = value;
                // Name and Plural are first derived from the CLR name, for example "Cell" and
                // "Cells"; a Name given on the attribute below replaces both.
                Name = value.Name;
                #region Classify type
                // IModel itself is the root of the model; it is not scanned for members.
                if (value == typeof(IModel))
                {
                    Status = ModelTypeStatus.ObjectRoot;
                    return;
                }
                // Inherit is false, so a ModelAttribute on a base class does not make a derived
                // type an Object; each model type needs its own attribute.
                object[] attributes = value.GetCustomAttributes(typeof(ModelAttribute), false);
                if (attributes.Length == 1)
                {
                    // GetInterface matches by the simple name "IModel", so the check passes for
                    // any implemented interface with that name.
                    if (value.GetInterface("IModel") == null)
                    {
                        throw new ObjectModelException("ModelAttribute type " + value.Name + " does not implement IModel");
                    }
                    Status = ModelTypeStatus.Object;
                    ModelAttribute typeAttribute = (ModelAttribute)attributes[0];
                    if (typeAttribute.Name != null)
                    {
                        Name = typeAttribute.Name;
                    }
                    Description = typeAttribute.Description;
                }
                else
                {
                    // Implementing IModel without exactly one ModelAttribute is rejected, so every
                    // IModel type must be classified as Object.
                    if (value.GetInterface("IModel") != null)
                    {
                        throw new ObjectModelException("IModel type " + value.Name + " does not declare a ModelAttribute");
                    }
                    attributes = value.GetCustomAttributes(typeof(ModelValueAttribute), false);
                    if (attributes.Length == 1)
                    {
                        Status = ModelTypeStatus.Value;
                        ModelValueAttribute valueAttribute = (ModelValueAttribute)attributes[0];
                        if (valueAttribute.Name != null)
                        {
                            Name = valueAttribute.Name;
                        }
                        Description = valueAttribute.Description;
                    }
                    else if (value.IsInterface)
                    {
                        // Interfaces other than IModel that carry no model attribute are treated
                        // as roots outside the model.
                        Status = ModelTypeStatus.NonModelRoot;
                    }
                    else
                    {
                        Status = ModelTypeStatus.NonModel;
                    }
                }
                #endregion
                #region Import properties and relations
                // For the other statuses the three dictionaries are never created and stay null.
                if (Status != ModelTypeStatus.Value && Status != ModelTypeStatus.Object)
                {
                    return;
                }
                Members = new Dictionary<string, PropertyInfo>();
                Properties = new Dictionary<string, ModelPropertyAttribute>();
                Relations = new Dictionary<string, ModelRelationAttribute>();
                // Maps each tag (the attribute's Name, or the property name when none is given) to
                // the property that claimed it. This rejects two properties exposing the same tag
                // across both attribute kinds.
                Dictionary<string, string> declared = new Dictionary<string, string>();
                // Only public instance properties are scanned; static or non-public properties are
                // skipped even if they carry modeling attributes.
                PropertyInfo[] props = value.GetProperties(BindingFlags.Public | BindingFlags.Instance);
                string tag;
                foreach (PropertyInfo prop in props)
                {
                    attributes = prop.GetCustomAttributes(typeof(ModelRelationAttribute), true);
                    #region Handle ModelRelationAttribute
                    if (attributes.Length == 1)
                    {
                        // Relations are allowed only on Object types; a Value type that declares
                        // one throws.
                        if (Status != ModelTypeStatus.Object)
                        {
                            throw new ObjectModelException("Non-IModel type " + value.Name + " declares a ModelRelationAttribute");
                        }
                        ModelRelationAttribute relation = (ModelRelationAttribute)attributes[0];
                        tag = relation.Name ?? prop.Name;
                        // For example, if properties A and B are both tagged "Parent", A is
                        // recorded first and B then throws, naming "Parent", the type and A.
                        if (declared.ContainsKey(tag))
                        {
                            throw new ObjectModelException(string.Format("\"{0}\" is already declared on {1} ({2})", tag, value, declared[tag]));
                        }
                        declared[tag] = prop.Name;
                        Members[prop.Name] = prop;
                        #region Infer ToType
                        Type toType = prop.PropertyType;
                        // For OneToMany and ManyToMany the target is the element type: Cell[] and
                        // List<Cell> both give Cell. A property that is neither an array nor
                        // generic takes the attribute's ToMany type instead. A generic with two
                        // arguments keeps its own type. For every other kind, the property type
                        // itself is the target.
                        if (relation.Kind == Relation.OneToMany || relation.Kind == Relation.ManyToMany)
                        {
                            if (toType.IsArray) toType = toType.GetElementType();
                            else if (toType.IsGenericType)
                            {
                                Type[] genericArgs = toType.GetGenericArguments();
                                if (genericArgs.Length == 1)
                                {
                                    toType = genericArgs[0];
                                }
                            }
                            else toType = relation.ToMany;
                        }
                        #endregion
                        // A null target, as when ToMany is unset, falls into the exception branch.
                        if (toType != null && toType.GetInterface("IModel") != null)
                        {
                            Relations[prop.Name] = relation;
                        }
                        else
                        {
                            throw new ObjectModelException(String.Format(
                                "ModelRelationAttribute property {0} {1}.{2} does not specify an IModel type {3} relation.",
                                prop.PropertyType, value.Name, prop.Name, relation.Kind));
                        }
                    }
                    else if (attributes.Length > 1)
                    {
                        throw new ObjectModelException("Cannot declare more than one modeling attribute on a property.");
                    }
                    #endregion
                    // A property with both attribute kinds is checked again here; if both resolve
                    // to the same tag, the second declaration throws.
                    attributes = prop.GetCustomAttributes(typeof(ModelPropertyAttribute), true);
                    #region Handle ModelPropertyAttribute
                    if (attributes.Length == 1)
                    {
                        if (Status == ModelTypeStatus.NonModel)
                        {
                            throw new ObjectModelException("Non-Model type " + value.Name + " declares a ModelPropertyAttribute");
                        }
                        ModelPropertyAttribute property = (ModelPropertyAttribute)attributes[0];
                        tag = property.Name ?? prop.Name;
                        if (declared.ContainsKey(tag))
                        {
                            throw new ObjectModelException(string.Format("\"{0}\" is already declared on {1} ({2})", tag, value, declared[tag]));
                        }
                        declared[tag] = prop.Name;
                        Members[prop.Name] = prop;
                        Type propertyType = prop.PropertyType;
                        // Model-typed values are rejected for plain properties; only
                        // ModelRelationAttribute accepts IModel types.
                        if (propertyType.GetInterface("IModel") != null)
                        {
                            throw new ObjectModelException("ModelPropertyAttribute property " + propertyType.Name + " " + value.Name + "." + prop.Name + " is of type IModel");
                        }
                        Properties[prop.Name] = property;
                    }
                    else if (attributes.Length > 1)
                    {
                        throw new ObjectModelException("Cannot declare more than one modeling attribute on a property.");
                    }
                    #endregion
                }
                #endregion
            }
        }
        #endregion
        //********************************
        //  CONSTRUCTORS
        //********************************

        /// <summary>
        /// Specifies that object is IModel abstract base class.
        /// </summary>
        public TypeInfo()
        {}

        /// <summary>
        /// Specify type-specific information for IModel derived class.
        /// </summary>
        /// <param name="type"></param>
        public TypeInfo(Type type)
        {
            // Runs the full classification through the Type setter, so this constructor can throw
            // ObjectModelException.
            Type = type;
        }
		
        public override string ToString()
        {
            // Gives, for example, TypeInfo: "Cells" followed by the type's full name.
            return (Type == null || Plural == null) ? "TypeInfo" :
                string.Format("TypeInfo: \"{0}\" {1}", Plural, Type.FullName);
        }

        /// <summary>
        /// Gets a dictionary of the relations on a given type, filtered by the the specified relationship kind.
        /// </summary>
        public Dictionary<string, ModelRelationAttribute> GetRelations(Relation kind)
        {
            // Returns a new dictionary, so callers can modify it without touching Relations.
            // Relations exists only after an Object or Value type has been assigned; otherwise
            // enumeration throws NullReferenceException.
            Dictionary<string, ModelRelationAttribute> result = new Dictionary<string, ModelRelationAttribute>();
            foreach (KeyValuePair<string, ModelRelationAttribute> kvp in Relations)
            {
                if (kvp.Value.Kind == kind)
                {
                    result.Add(kvp.Key, kvp.Value);
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Event data carrying a set of IModel objects.
    /// </summary>
    public class ObjectsEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the caller's array reference without copying, so later changes to that array show
        /// through Objects.
        /// </summary>
        private IModel[] objects;
        public IModel[] Objects
        {
            [DebuggerStepThrough]
            get { return objects; }
        }

        /// <summary>
        /// DebuggerStepThrough makes the debugger step over this constructor and the getter.
        /// </summary>
        [DebuggerStepThrough]
        public ObjectsEventArgs(IModel[] objects)
        {
            this.objects = objects;
        }
    }
}
