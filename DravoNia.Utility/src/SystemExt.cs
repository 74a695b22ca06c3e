using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace DravoNia.Utility
{
    /// <summary>
    /// Extension methods for null checks, wrapping values into arrays and property change arguments.
    /// </summary>
    public static class SystemExt
    {
        
        /// <summary>
		/// Throws an error if 'this' is null.
		/// </summary>
		public static void ThrowIfNull<T>(this T obj, string name)
            where T : class
        {
            // Throws with the given parameter name so the exception points at the caller's
            // argument.
            if (obj == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        /// <summary>
        /// Throws an error if 'this' is null.
        /// </summary>
        public static void ThrowIfNull<T>(this T obj)
            where T : class
        {
            if (obj == null)
            {
                throw new ArgumentNullException();
            }
        }

        /// <summary>
        /// Checks if this is not null and all otherRefs are not null.
        /// </summary>
        public static bool And<T>(this T firstRef, params object[] otherRefs)
            where T : class
        {
            // Returns false for a null first reference before looking at the rest; with no other
            // references, only the first one counts.
            if (ReferenceEquals(firstRef, null))
            {
                return false;
            }
            // Calling with a null array itself throws, since Length is read without a check.
            for (int i = 0 ; i < otherRefs.Length ; i++)
            {
                if (ReferenceEquals(otherRefs[i], null))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks if this is not null or any of otherRefs is not null.
        /// </summary>
        public static bool Or<T>(this T firstRef, params object[] otherRefs)
            where T : class
        {
            // A non-null first reference short-circuits; with no others and a null first, the
            // result is false.
            if (!ReferenceEquals(firstRef, null))
            {
                return true;
            }
            for (int i = 0 ; i < otherRefs.Length ; i++)
            {
                if (!ReferenceEquals(otherRefs[i], null))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Wraps 'this' with an array that contains only 'this'.
        /// </summary>
        /// <example>
        /// int i = 1
        /// i.Wrap() contains i only
        /// </example>
        public static T[] Wrap<T>(this T obj)
        {
            return new T[] { obj };
        }

        /// <summary>
        /// Puts 'this' in front of otherObjs; for example 1.WrapWith(2, 3) gives {1, 2, 3}.
        /// </summary>
        public static T[] WrapWith<T>(this T obj, params T[] otherObjs)
        {
            return ArrayUtil.Insert<T>(otherObjs, 0, obj);
        }

        public static bool IsReset(this PropertyChangingEventArgs e)
        {
            return PropertyChangedBase.IsReset(e.PropertyName);
        }

        public static bool PropertyNameMatches(this PropertyChangingEventArgs e, string name)
        {
            // A reset event, with a null or empty name, matches every property name.
            return e.IsReset() || e.PropertyName == name;
        }

        public static bool PropertyNameMatchesAny(this PropertyChangingEventArgs e, params string[] names)
        {
            // A reset matches all names, so listeners refresh everything they track.
            return e.IsReset() || CollUtil.In<string>(e.PropertyName, names);
        }

        public static bool IsReset(this PropertyChangedEventArgs e)
        {
            return PropertyChangedBase.IsReset(e.PropertyName);
        }

        public static bool PropertyNameMatches(this PropertyChangedEventArgs e, string name)
        {
            return e.IsReset() || e.PropertyName == name;
        }

        public static bool PropertyNameMatchesAny(this PropertyChangedEventArgs e, params string[] names)
        {
            return e.IsReset() || CollUtil.In<string>(e.PropertyName, names);
        }
    } //End of Extension Class
}
