/*
 * Builds operator descriptions from a bindings class by reflection. Each public instance method
 * declared on that class with exactly one Operator attribute becomes an operator whose pins mirror
 * its return value and parameters. ExtractGroups first fills two shared static tables from OpGroup
 * and OpCategory marks on the class's public fields, and Create then looks up each operator's
 * group and category there by name. Only the declaring type's assembly-qualified name and the
 * method name are stored, and a subclass such as RemotingProxyOperator uses them to resolve the
 * real method at invoke time. ExtractOp returns one operator by ID, and ExtractOps returns all of
 * them.
 */
using System;
using System.Collections;
using System.Reflection;
using DravoNia.Utility;
using DravoNia.Modeling.Documentation;



namespace DravoNia.Modeling
{
    [Serializable]
    public abstract class ProxyOperator : OperatorBase
    {
        /// <summary>
        /// Assembly-qualified name of the class declaring the bound method. Together with
        /// bindingMethod, it is all a subclass has to locate the method again.
        /// </summary>
        protected string bindingType;
        protected string bindingMethod;

        public string BindingType
        {
            get { return bindingType; }
            set { bindingType = value; }
        }
        public string BindingMethod
        {
            get { return bindingMethod; }
            set { bindingMethod = value; }
        }

        /// <summary>
        /// Shared across every bindings class processed, with OpGroup and OpCategory attributes
        /// keyed by their Name. A later class using the same name replaces the earlier entry. Both
        /// tables stay null until ExtractGroups first runs.
        /// </summary>
        protected static Hashtable opGroups;
        protected static Hashtable opCategories;

        public static Hashtable OpGroups
        {
            get { return opGroups; }
        }
        public static Hashtable OpCategories
        {
            get { return opCategories; }
        }        

        public ProxyOperator()
        { }
        /// <summary>
        /// Takes the binding names from the method. Group and its description come from a Group
        /// attribute on the declaring class, inherited ones included, only when exactly one is
        /// found; otherwise Group is not set here.
        /// </summary>
        public ProxyOperator(MethodInfo bindingMethod)
        {
            bindingType = bindingMethod.DeclaringType.AssemblyQualifiedName;
            this.bindingMethod = bindingMethod.Name;

            object[] classAttrs = bindingMethod.DeclaringType.GetCustomAttributes(typeof(GroupAttribute), true);
            if (classAttrs.Length == 1)
            {
                GroupAttribute groupAttr = (GroupAttribute)classAttrs[0];
                this.Group = groupAttr.Name;
                this.GroupDescription = groupAttr.Description;
            }

        }

        public static void ExtractGroups(Type bindings)
        {
            // Both tables are created together, on first use or whenever either one is null.
            if (opGroups == null || opCategories == null)
            {
                opGroups = new Hashtable();
                opCategories = new Hashtable();
            }

            if (opGroups.Contains(bindings))
                return;

            // Only public instance fields declared on this very type are scanned. For each field,
            // the first OpGroup and the first OpCategory attribute are stored under their Name,
            // replacing any entry already held under that name.
            FieldInfo[] fields = bindings.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public);
            for (int i = 0; i < fields.Length; i++)
            {
                object[] attrs = fields[i].GetCustomAttributes(typeof(OpGroupAttribute), true);
                OpGroupAttribute opGroupAttr;
                if (attrs.Length > 0 && attrs[0] is OpGroupAttribute)
                {
                    opGroupAttr = (OpGroupAttribute)attrs[0];
                    opGroups[opGroupAttr.Name] = opGroupAttr;
                }
                attrs = fields[i].GetCustomAttributes(typeof(OpCategoryAttribute), true);
                if (attrs.Length > 0 && attrs[0] is OpCategoryAttribute)
                {
                    OpCategoryAttribute opCategoryAttr = (OpCategoryAttribute)attrs[0];
                    opCategories[opCategoryAttr.Name] = opCategoryAttr;
                }
            }
        }
        /// <summary>
        /// Walks the methods in reflection order and builds only the first one whose single
        /// Operator attribute has the given ID, or returns null if none matches. opType must be a
        /// ProxyOperator subclass with a public parameterless constructor, because Create makes it
        /// through Activator.
        /// </summary>
        public static ProxyOperator ExtractOp(Type opType, Guid id, Type bindings)
        {
            ExtractGroups(bindings);
            MethodInfo[] methods = bindings.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public);
            for (int i = 0; i < methods.Length; i++)
            {
                object[] attrs = methods[i].GetCustomAttributes(typeof(OperatorAttribute), true);
                object[] helpAttrs = methods[i].GetCustomAttributes(typeof(HelpAttribute), true);
                // A method with no Operator attribute, or with more than one, is skipped.
                if (attrs.Length == 1)
                {
                    OperatorAttribute oa = (OperatorAttribute)attrs[0];
                    HelpAttribute helpAttribute = null;
                    if (helpAttrs.Length > 0)
                    {
                        helpAttribute = (HelpAttribute)helpAttrs[0];
                    }
                    if (oa.ID == id)
                        return Create(opType, methods[i], oa, helpAttribute);
                }

            }
            return null;
        }
        /// <summary>
        /// Builds one operator per method with exactly one Operator attribute. If reading a
        /// method's attributes or its Create call throws, the message goes to the console and that
        /// method is left out. The array can therefore be shorter than the number of marked
        /// methods, and it is empty, not null, when none qualify.
        /// </summary>
        public static ProxyOperator[] ExtractOps(Type opType, Type bindings)
        {
            ExtractGroups(bindings);
            ArrayList list = new ArrayList();
            MethodInfo[] methods = bindings.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public);
            for (int i = 0; i < methods.Length; i++)
            {
                try
                {
                    object[] attrs = methods[i].GetCustomAttributes(typeof(OperatorAttribute), true);
                    object[] helpAttrs = methods[i].GetCustomAttributes(typeof(HelpAttribute), true);
                    if (attrs.Length == 1)
                    {
                        HelpAttribute helpAttribute = null;
                        if(helpAttrs.Length>0)
                            helpAttribute = (HelpAttribute) helpAttrs[0];

                        list.Add(Create(opType, methods[i], (OperatorAttribute)attrs[0], helpAttribute));
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("ExtractOps: " + ex.Message);
                }
            }
            return (ProxyOperator[])list.ToArray(typeof(ProxyOperator));
        }
        /// <summary>
        /// Copies the Operator attribute's settings onto a new opType instance, fills group and
        /// category from the shared tables, and then derives pins from the method signature.
        /// </summary>
        protected static ProxyOperator Create(Type opType, MethodInfo mi, OperatorAttribute oa, HelpAttribute helpAttribute)
        {
            ProxyOperator op = (ProxyOperator)Activator.CreateInstance(opType);

            op.ID = oa.ID;
            op.Name = oa.Name;
            op.SubName = oa.SubName;
            op.Description = oa.Description;
            op.IconName = oa.IconName;
            op.Ignore = oa.Ignore;
            op.IterateDims = oa.IterateDims;
            op.SupportOnly = oa.SupportOnly;
            op.ClearCache = oa.ClearCache;
            op.NoInPlace = oa.NoInPlace;
            op.Deterministic = oa.Deterministic;
            op.BindingType = mi.DeclaringType.AssemblyQualifiedName;
            op.BindingMethod = mi.Name;
            if (helpAttribute != null)
            {
                op.HelpLink = helpAttribute.HelpLocation;
            }
            
            // Tags are parsed only when the attribute supplies them; otherwise tags is not
            // assigned here.
            if (oa.Tags != null)
                op.tags = StringUtil.ParsePropsTable(oa.Tags, (char)0x0C);

            OpGroupAttribute opGroupAttr = null;
            // A group named on the attribute but missing from the OpGroup table still keeps its
            // name, with an empty description. An operator with no group is put under Misc.
            if (oa.Group != null)
            {
                opGroupAttr = opGroups[oa.Group] as OpGroupAttribute;
                if (opGroupAttr == null)
                {
                    opGroupAttr = new OpGroupAttribute(oa.Group, "");
                }
                op.Group = opGroupAttr.Name;
                op.GroupDescription = opGroupAttr.Description;
            }
            else
            {
                op.Group = "Misc";
                op.GroupDescription = "Miscellaneous Operations";
            }
            OpCategoryAttribute opCategoryAttr = null;
            // Categories follow the same lookup, except that an absent category becomes two empty
            // strings instead of a default name.
            if (oa.Category != null)
            {
                opCategoryAttr = opCategories[oa.Category] as OpCategoryAttribute;
                if (opCategoryAttr == null)
                {
                    opCategoryAttr = new OpCategoryAttribute(oa.Category,"");
                }
                op.Category = opCategoryAttr.Name;
                op.CategoryDescription = opCategoryAttr.Description;
            }
            else
            {
                op.Category = "";
                op.CategoryDescription = "";
            }

            // A non-void return becomes an unnamed output at position -1, which
            // RemotingProxyOperator.Invoke fills from the return value instead of a parameter
            // slot.
            if (mi.ReturnType != typeof(void))
                op.AddOutput("", mi.ReturnType, -1);

            ParameterInfo[] parms = mi.GetParameters();
            OperatorPin pin = null;
            object[] pinAttrs = null;
            bool inout = false;
            // Each pin's position is its parameter index. Trace for M(int a, ref int b, out int
            // c): a gives one input pin. b gives an input pin also flagged Output, plus a separate
            // output pin also flagged Input. c, being out with no Input attribute, gives only an
            // output pin.
            for (int i = 0; i < parms.Length; i++)
            {
                pinAttrs = parms[i].GetCustomAttributes(typeof(InputAttribute), true);
                if (pinAttrs.Length > 0)
                {
                    pin = CopyInputToPin(op, parms, pin, pinAttrs, i);
                    inout = true;
                }
                else if (!parms[i].IsOut)
                {
                    pin = op.AddInput(parms[i].Name, parms[i].ParameterType, i);
                    inout = true;
                }
                if (parms[i].IsOut || parms[i].ParameterType.IsByRef)
                {
                    if (inout)
                        pin.DeclaredAs |= OperatorPinTypes.Output;
                    pinAttrs = parms[i].GetCustomAttributes(typeof(OutputAttribute), true);
                    if (pinAttrs.Length > 0)
                    {
                        pin = op.AddOutput(((OutputAttribute)pinAttrs[0]).Name ?? parms[i].Name, parms[i].ParameterType, i);
                        pin.Description = ((OutputAttribute)pinAttrs[0]).Description;
                    }
                    else
                    {
                        pin = op.AddOutput(parms[i].Name, parms[i].ParameterType, i);
                    }
                    if (inout)
                        pin.DeclaredAs |= OperatorPinTypes.Input;
                }
                else
                {
                    // An Output attribute is allowed only on out or ref parameters. On a plain
                    // parameter Create throws ObjectModelException, which ExtractOps catches and
                    // logs, dropping that operator.
                    pinAttrs = parms[i].GetCustomAttributes(typeof(OutputAttribute), true);
                    if (pinAttrs.Length > 0)
                    {
                        throw new ObjectModelException("ProxyOperator method has a Modeling Output parameter that is not marked a CLR Out parameter");
                    }
                }
                // Reset so that the next parameter's cross-flagging depends only on whether it got
                // its own input pin.
                inout = false;
            }

            return op;
        }

        /// <summary>
        /// Adds an input pin named by the Input attribute, or by the parameter when that Name is
        /// null. It then copies display, range, default, equation, alias, annotation and depth
        /// settings. The pin argument is overwritten, and only the new pin is returned.
        /// </summary>
        private static OperatorPin CopyInputToPin(ProxyOperator op, ParameterInfo[] parms, OperatorPin pin, object[] pinAttrs, int i)
        {
            InputAttribute inputPin = ((InputAttribute)pinAttrs[0]);
            
            // Create the pin
            pin = op.AddInput(inputPin.Name ?? parms[i].Name, parms[i].ParameterType, i);

            //Update its fields
            pin.DisplayName = inputPin.DisplayName;
            pin.Description = inputPin.Description;
            pin.MinValue = inputPin.MinValue;
            pin.MaxValue = inputPin.MaxValue;
            pin.DefaultValue = inputPin.DefaultValue;
            pin.MinValueEquation = inputPin.MinValueEquation;
            pin.MaxValueEquation = inputPin.MaxValueEquation;
            pin.DefaultValueEquation = inputPin.DefaultValueEquation;
            pin.AliasRestriction = inputPin.AliasRestriction;
            pin.Annotation = inputPin.Annotation;
            pin.IgnoreDepth = inputPin.IgnoreDepth;
            return pin;
        }
    }
}
