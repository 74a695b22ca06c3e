using System;
using System.Linq;
using System.Reflection;

namespace DravoNia.Utility
{
    /// <summary>
    /// Marks a method that reacts to changes of properties.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    public abstract class TriggerMethodAttribute : Attribute
    {
        public MethodInfo Site;

        /// <summary>
        /// Index of the parameter that receives the matched name, or -1 when none.
        /// </summary>
        public int MatchArg = -1;

        public abstract bool IsMatch(string name);

        public abstract void Invoke(PropertyReactor obj, string matched);
    }

    /// <summary>
    /// Marks the parameter that receives the name of the matched property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class MatchArgAttribute : Attribute
    {
    }

    /// <summary>
    /// Calls the method with the values of the source properties when one of them changes
    /// and writes the results to the target properties.
    /// </summary>
    /// <example>
    /// [Trigger("A, B -> C")] or [Trigger("A", "B", "->", "C")]
    /// </example>
    public class TriggerAttribute : TriggerMethodAttribute
    {
        public string[] Sources = new string[0];

        public string[] Targets = new string[0];

        public TriggerAttribute(params string[] spec)
        {
            if (spec.Length == 0)
            {
                return;
            }
            // One string containing whitespace is parsed as compact syntax; for example "A, B ->
            // C" gives Sources {A, B} and Targets {C}.
            if (spec.Length == 1 && spec[0].Any(char.IsWhiteSpace))
            {
                var compact = string.Join("", spec[0].Split());
                // Splitting at '>' and trimming '-' or '=' accepts both "->" and "=>" arrows.
                var parts = compact.Split('>');
                this.Sources = parts[0].Trim('-', '=').Split(',');
                if (parts.Length > 1)
                {
                    this.Targets = parts[parts.Length - 1].Split(',');
                }
                return;
            }
            int arrow = Array.IndexOf(spec, "->");
            // Without an arrow, or with one at the end, every element including a trailing "->"
            // becomes a source.
            if (arrow == -1 || arrow == spec.Length - 1)
            {
                this.Sources = spec;
                return;
            }
            this.Sources = spec.Take(arrow).ToArray();
            this.Targets = spec.Skip(arrow + 1).ToArray();
        }

        public override bool IsMatch(string name)
        {
            // A reset always matches; otherwise a name matches if it is a source, or if there are
            // no sources, and it is not one of the targets, so writing a target cannot retrigger
            // the method.
            return PropertyChangedBase.IsReset(name)
                || (this.Sources.Length == 0 || Array.IndexOf(this.Sources, name) != -1)
                    && Array.IndexOf(this.Targets, name) == -1;
        }

        public override void Invoke(PropertyReactor obj, string matched)
        {
            if (this.Targets.Length == 0)
            {
                // Without targets the method is called on obj and gets only the matched name, when
                // that is its first parameter.
                this.Site.Invoke(obj, this.MatchArg == 0 ? new object[] { matched } : null);
                return;
            }
            var args = this.Sources.Select(name => obj.GetValue<object>(name)).ToList();
            if (this.MatchArg >= 0)
            {
                args.Insert(this.MatchArg, matched);
            }
            if (this.Targets.Length == 1)
            {
                // With targets the method is invoked with a null instance, so it must be static.
                var result = this.Site.Invoke(null, args.ToArray());
                obj.SetValue<object>(result, this.Targets[0]);
                return;
            }
            // the remaining parameters receive the results
            var allArgs = args.Concat(new object[this.Targets.Length]).ToArray();
            this.Site.Invoke(null, allArgs);
            for (int i = 0 ; i < this.Targets.Length ; i++)
            {
                obj.SetValue<object>(allArgs[args.Count + i], this.Targets[i]);
            }
        }
    }
}
