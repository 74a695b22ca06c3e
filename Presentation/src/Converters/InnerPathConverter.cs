/*
 * A value converter that follows a dotted member path, such as "A.B", down from the bound object
 * and can write a value back up that path. Convert reads each property or public field in turn and
 * keeps a weak reference to the root. ConvertBack gathers the chain of objects from the root and
 * then writes from the leaf up, feeding each returned object into its parent. For "A.B", it sets v
 * on root.A to get a2, then sets a2 as root's A to get the new root, which it returns.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;

namespace ValbeVio.Presentation.Converters
{
    public class InnerPathConverter : IValueConverter
    {
        /// <summary>
        /// When set and not returning null, this supplies the root for ConvertBack ahead of the
        /// remembered one.
        /// </summary>
        internal Support.InnerBinding RootProvider;
        /// <summary>
        /// Held weakly so the converter does not keep the bound object alive.
        /// </summary>
        private WeakReference LastRoot;

        /// <summary>
        /// When true, any object without a With method is shallow-copied before a member is set, so
        /// the original instance stays unchanged.
        /// </summary>
        public bool GhettoImmutability { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            LastRoot = new WeakReference(value);
            string path = parameter.ToString();
            string[] parts = path.Split('.');
            foreach (string part in parts)
            {
                value = GetValue(value, part);
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string[] parts = parameter.ToString().Split('.');
            object[] stack = new object[parts.Length];
            stack[0] = GetRoot();
            for (int i = 0; i < stack.Length - 1; i++)
            {
                stack[i + 1] = GetValue(stack[i], parts[i]);
            }

            for (int i = stack.Length - 1; i >= 0; i--)
            {
                value = SetValue(stack[i], parts[i], value);
            }

            return LastRoot.Target = value;
        }

        private object GetRoot()
        {
            object obj = RootProvider != null ? RootProvider.GetSourceRoot() : null;
            if (obj == null)
            {
                if (LastRoot != null)
                    obj = LastRoot.Target;
                else
                    return null;
            }

            return obj;
        }

        /// <summary>
        /// Tries a public property first and then a public field of that name.
        /// </summary>
        static object GetValue(object obj, string name)
        {
            Type objType = obj.GetType();
            PropertyInfo prop = objType.GetProperty(name);
            if (prop != null) return prop.GetValue(obj, null);
			FieldInfo field = objType.GetField(name);
            return field.GetValue(obj);
        }

        object SetValue(object obj, string name, object val)
        {
            Type objType = obj.GetType();
            // A method such as WithB(value) is treated as returning the updated object, and its
            // result replaces obj in the chain.
            MethodInfo method = objType.GetMethod("With" + name);
            if (method != null) return method.Invoke(obj, new object[] { val });
            if (GhettoImmutability)
            {
                // MemberwiseClone is protected on Object, so NonPublic and Instance are needed to
                // find it through reflection.
                method = objType.GetMethod("MemberwiseClone", BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
                obj = method.Invoke(obj, null);
            }

            PropertyInfo prop = objType.GetProperty(name);
            if (prop != null)
                prop.SetValue(obj, val, null);
            else
            {
                FieldInfo field = objType.GetField(name);
                field.SetValue(obj, val);
            }
            return obj;
        }
    }
}
