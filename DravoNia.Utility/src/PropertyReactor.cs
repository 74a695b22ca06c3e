/*
 * Stores property values by name and, each time a property change is raised, runs the methods that
 * trigger attributes bind to that property, so dependent properties are recomputed. The
 * constructor uses reflection to scan the runtime type's methods once per instance. It checks each
 * method against its parameters and attributes and keeps the ones that pass as an ordered trigger
 * list; a method that fails a check is skipped without error. Subclass properties read and write
 * through GetValue and SetValue, and their change notice reaches OnPropertyChanged, which passes
 * each changed name, or a reset, to the matching triggers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DravoNia.Utility
{
    public abstract class PropertyReactor : PropertyChangedBase
    {
        public const string Arrow = "->";
        public const string MethodPrefix = "Calc";

        /// <summary>
        /// Triggers that passed the constructor's checks, in the order they were found;
        /// OnPropertyChanged walks this list for every changed name.
        /// </summary>
        private readonly TriggerMethodAttribute[] Triggers;
        /// <summary>
        /// Backing values keyed by property name; a name stays absent until it is first set to a
        /// value different from default(T).
        /// </summary>
        private readonly Dictionary<string, object> Store = new Dictionary<string, object>();

        /// <summary>
        /// Returns default(T) for a name never set; a property must be read with the same T it was
        /// stored with, because unboxing a stored value type needs the exact type.
        /// </summary>
        protected internal T GetValue<T>([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            object value;
            return Store.TryGetValue(name, out value) ? (T)value : default;
        }

        protected internal void SetValue<T>(T val, [System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            // Comparing against GetValue means that setting an unset int property to 0 matches the
            // default 0, so nothing is stored and no change is raised.
            var oldval = GetValue<T>(name);
            if (!object.Equals(val, oldval))
            {
                Store[name] = val;
                OnPropertyChanged(name);
            }
        }

        protected override void OnPropertyChanged(params string[] propertyNames)
        {
            base.OnPropertyChanged(propertyNames);
            if (PropertyChangedEnabled)
            {
                // Scoped with notifyAlwaysReset: false while triggers run. A trigger that sets a target
                // property re-enters this method, so cascades follow one change to the next.
                using (PropertyChangedScope(notifyAlwaysReset: false))
                {
                    // A reset runs every trigger with ResetKey without asking IsMatch, so every
                    // dependent value is recomputed.
                    if (PropertyChangedBase.IsReset(propertyNames))
                    {
                        foreach (TriggerMethodAttribute trigger in Triggers)
                        {
                            trigger.Invoke(this, PropertyChangedBase.ResetKey);
                        }
                    }
                    else
                    {
                        // Each changed name is offered to the triggers in list order, so a trigger
                        // that matches two names in one call runs twice.
                        foreach (string changedName in propertyNames)
                        {
                            foreach (TriggerMethodAttribute trigger in Triggers)
                            {
                                if (trigger.IsMatch(changedName))
                                {
                                    trigger.Invoke(this, changedName);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the condition does not hold, so each check reads as "if Failed,
        /// continue" and the method or attribute being checked is skipped.
        /// </summary>
        private static bool Failed(bool condition, string message = null)
        {
            if (!condition)
            {
                return true;
            }
            return false;
        }

        public PropertyReactor()
        {
            var triggers = new System.Collections.ArrayList();
            const BindingFlags BindingFlags = BindingFlags.Instance | BindingFlags.Public;
            // Property names come from public instance properties, while trigger methods come from
            // non-public instance and static methods, so a public method is never scanned.
            PropertyInfo[] properties = GetType().GetProperties(BindingFlags).ToArray();
            foreach (MethodInfo method in GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static))
            {
                ParameterInfo[] parms = method.GetParameters();
                // matchIndex is the position of the parameter marked MatchArg, or -1 when there is
                // none; that parameter may not be an out parameter.
                int matchIndex = Array.FindIndex(parms, i => TypeUtil.GetCustomAttribute<MatchArgAttribute>(i) != null);
                if (Failed(matchIndex == -1 || !parms[matchIndex].IsOut, "Match input cannot be an output."))
                {
                    continue;
                }

                TriggerAttribute[] attributes = TypeUtil.GetCustomAttributes<TriggerAttribute>(method).ToArray();
                // The implicit form is a single attribute with no sources or targets on a static
                // method whose name starts with MethodPrefix, and its bindings come from parameter
                // names. Any other attributed method takes the explicit branch. An implicit
                // candidate that fails a check is skipped, not retried as explicit.
                if (attributes.Length == 1 && attributes[0].Sources.Length == 0 && attributes[0].Targets.Length == 0
                    && method.IsStatic && method.Name.StartsWith(MethodPrefix))  // Implicit.
                {
                    var sources = new List<string>();
                    var targets = new List<string>();

                    foreach (ParameterInfo parm in parms)
                    {
                        if (parm.Position == matchIndex)
                        {
                            continue;
                        }
                        // Binding ignores case and leading or trailing underscores, so parameters
                        // named price_ or _PRICE both bind to Price.
                        int propIndex = Array.FindIndex(properties, i => i.Name.ToUpper() == parm.Name.ToUpper().Trim('_'));
                        if (propIndex == -1)
                        {
                            // An unbound parameter stops the scan; the length checks below then
                            // reject the method, because the counts no longer cover every
                            // parameter.
                            break;
                        }
                        if (parm.IsOut)
                        {
                            targets.Add(properties[propIndex].Name);
                        }
                        else
                        {
                            sources.Add(properties[propIndex].Name);
                        }
                    }

                    if (Failed(sources.Count > 0, "Implicit trigger methods must specify source properties via input parameters."))
                    {
                        continue;
                    }
                    // For example, static int CalcTotal(int price, int qty) on a type with Price,
                    // Qty and Total gives sources Price and Qty and target Total.
                    if (method.ReturnType != typeof(void)) // (Source, Match) -> (Target)
                    {
                        if (Failed(targets.Count == 0, "Trigger methods can have a return value or out parameters but not both."))
                        {
                            continue;
                        }
                        if (Failed(parms.Length == sources.Count + (matchIndex == -1 ? 0 : 1), "Implicit trigger methods with a return value can have source and match parameters only."))
                        {
                            continue;
                        }
                        // The target comes from the method name after MethodPrefix with
                        // underscores trimmed, compared with exact case, unlike parameter binding.
                        string targetName = method.Name.Substring(MethodPrefix.Length).Trim('_');
                        int targetIndex = Array.FindIndex(properties, i => i.Name == targetName);
                        if (Failed(targetIndex != -1, "Implicit trigger method name must end with the name of the target property."))
                        {
                            continue;
                        }
                        targets.Add(properties[targetIndex].Name);
                    }
                    else // (Source, Match) -> (Target, Target)
                    {
                        // Every parameter other than the match parameter must have bound to a
                        // property.
                        if (Failed(parms.Length == sources.Count + targets.Count + (matchIndex == -1 ? 0 : 1), "Implicit trigger methods can have source, target, and match parameters only."))
                        {
                            continue;
                        }
                        // With no out parameter, targets.Count is 0 and FindIndex returns -1,
                        // which never equals parms.Length, so a void implicit method needs at
                        // least one out parameter.
                        if (Failed(Array.FindIndex(parms, i => i.IsOut) == parms.Length - targets.Count, "Trigger method out parameters must be grouped at the end."))
                        {
                            continue;
                        }
                    }
                    // An implicit trigger gets a new attribute that carries the derived method,
                    // match position, sources and targets.
                    triggers.Add(new TriggerAttribute(new string[0])
                    {
                        Site = method,
                        MatchArg = matchIndex,
                        Sources = sources.ToArray(),
                        Targets = targets.ToArray(),
                    });
                }
                else if (attributes.Length > 0)// Explicit.
                {
                    // parmCount and outCount are the source and target counts that each attribute
                    // on this method must declare.
                    int parmCount = 0, outCount = 0;

                    if (method.IsStatic)
                    {
                        if (method.ReturnType != typeof(void))
                        {
                            if (Failed(!parms.Any(i => i.IsOut), "Trigger methods can have a return value or out parameters but not both."))
                            {
                                continue;
                            }
                            // The return value counts as the single target.
                            parmCount = parms.Length - (matchIndex == -1 ? 0 : 1);
                            outCount = 1;
                        }
                        else
                        {
                            parmCount = parms.Count(i => !i.IsOut) - (matchIndex == -1 ? 0 : 1);
                            outCount = parms.Count(i => i.IsOut);
                            // As in the implicit case, a static void trigger with no out
                            // parameters fails here, because -1 never equals parms.Length.
                            if (Failed(Array.FindIndex(parms, i => i.IsOut) == parms.Length - outCount, "Trigger method out parameters must be grouped at the end."))
                            {
                                continue;
                            }
                        }
                    }
                    else // Attributes decides number of parameters required.
                    {
                        // Only a MatchArg parameter is allowed, and outCount stays 0, so the
                        // attributes of an instance trigger must list no targets.
                        if (Failed(method.ReturnType == typeof(void) && parms.Length == (matchIndex == -1 ? 0 : 1), "Trigger instance methods must not have any parameters besides a MatchArg parameter."))
                        {
                            continue;
                        }
                    }

                    foreach (TriggerAttribute attribute in attributes)
                    {
                        // The source count is not checked for instance methods; each attribute is
                        // checked on its own, so a mismatched attribute drops only itself.
                        if (Failed(attribute.Sources.Length == parmCount || !method.IsStatic, "Source count mismatch between trigger method and attribute."))
                        {
                            continue;
                        }
                        if (Failed(attribute.Targets.Length == outCount, "Target count mismatch between trigger method and attribute."))
                        {
                            continue;
                        }
                        // The attribute object itself is kept and filled in with this method and
                        // the match position.
                        attribute.Site = method;
                        attribute.MatchArg = matchIndex;
                        triggers.Add(attribute);
                    }
                }
            }
            // The trigger list is fixed here, so every new instance repeats this reflection scan.
            Triggers = triggers.Cast<TriggerMethodAttribute>().ToArray();
        }
    }
}
