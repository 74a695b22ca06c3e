/*
 * OffsetInfo describes a position offset anchored to the first, last or current position of a
 * range, given as a numeric Value or a Variable name. Map resolves it to a coordinate. Equals and
 * GetHashCode compare by name when a variable is set, and by value when none is.
 */
using System;

namespace DravoNia.Imaging
{
    [Serializable]
    public class OffsetInfo : ICloneable
    {
        /// <summary>
        /// In Map, any Type other than First or Last anchors to the current position.
        /// </summary>
        public OffsetType Type = OffsetType.Current;
        public double Value;
        /// <summary>
        /// Empty means the offset is given by Value rather than by a named variable.
        /// </summary>
        public string Variable = String.Empty;

        public static OffsetInfo Empty
        {
            get
            {
                // A new instance is built on each get, so changing the returned object does not
                // affect later callers.
                return new OffsetInfo
                {
                    Type = OffsetType.Current,
                    Value = 0,
                    Variable = String.Empty
                };
            }
        }

        /// <summary>
        /// Resolves with current position 0 (as the single-frame callers pass) and a scale of 1.
        /// </summary>
        public double Map(double first, double last)
        {
            return Map(first, last, 0);
        }

        public double Map(double first, double last, double current)
        {
            return Map(first, last, current, 1);
        }

        public double Map(double first, double last, double current, int scale)
        {
            // Example: Type Last, Value 2, scale 3 and last 10 gives 10 + 6 = 16.
            double offset = scale * Value;
            switch (Type)
            {
                case OffsetType.First:
                    return first + offset;

                case OffsetType.Last:
                    return last + offset;

                default:
                    return current + offset;
            }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null)) return false;
            if (!(obj is OffsetInfo)) return false;
            var o = (OffsetInfo)obj;
            var ok = false;
            if (o.Type == Type)
            {
                // If only one side has a variable, ok stays false, even when the two Values match.
                if (Variable != String.Empty && o.Variable != String.Empty)
                    ok = o.Variable == Variable;
                else if (Variable == String.Empty && o.Variable == String.Empty)
                    ok = o.Value == Value;
            }
            return ok;
        }

        /// <summary>
        /// Value is left out of the hash when Variable is set, since Equals then compares only the
        /// names.
        /// </summary>
        public override int GetHashCode()
        {
            if (Variable != String.Empty)
                return Type.GetHashCode() ^ Variable.GetHashCode();
            return Type.GetHashCode() ^ Value.GetHashCode() ^ Variable.GetHashCode();
        }

        public string ToExportString()
        {
            // For example, Type First with Value 2 and no variable exports as "First,2".
            return Type.ToString() + ',' + (string.IsNullOrEmpty(Variable) ? Value.ToString() : Variable);
        }

        public object Clone()
        {
            return new OffsetInfo
            {
                Type = Type,
                Value = Value,
                Variable = Variable
            };
        }
    }
}
