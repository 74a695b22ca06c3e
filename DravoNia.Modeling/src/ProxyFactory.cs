/*
 * Creates and caches one instance per type and model-manager name for classes deriving directly
 * from OperatorBound, assigning the manager to each new instance; the cache is a static Hashtable
 * shared by every factory.
 */
using System;
using System.Collections;

namespace DravoNia.Modeling
{
    public class ProxyFactory
    {
        private IModelManager manager;

        public ProxyFactory(IModelManager manager)
        {
            this.manager = manager;
        }

        public object Get(string typeName)
        {
            return Get(typeName, manager);
        }

        public static object Get(Type t, IModelManager manager)
        {
            if (t == null) throw new ArgumentNullException();

            // The key is the assembly-qualified type name plus the manager's Name, or "<<NULL>>"
            // when there is no manager, so two managers with equal names share instances.
            string name = manager == null ? "<<NULL>>" : manager.Name;
            object obj = pool[t.AssemblyQualifiedName + name];
            if (obj != null) return obj;

            // Only direct subclasses qualify; a type two levels below OperatorBound yields null
            // and is not cached.
            if (t.BaseType == typeof(OperatorBound)) {
                obj = Activator.CreateInstance(t);
                ((OperatorBound) obj).ModelManager = manager;
            }

            if (obj != null) pool[t.AssemblyQualifiedName + name] = obj;
            return obj;
        }

        public static object Get(string typeName, IModelManager manager)
        {
            if (typeName == null) throw new ArgumentNullException();

            string name = manager == null ? "<<NULL>>" : manager.Name;
            // The key uses the name exactly as given, so a short name and an assembly-qualified
            // name for one type make separate entries.
            object obj = pool[typeName + name];
            if (obj != null) return obj;
            
            Type t = Type.GetType(typeName);
            if (t != null && t.BaseType == typeof(OperatorBound)) {
                obj = Activator.CreateInstance(t);
                ((OperatorBound) obj).ModelManager = manager;
            }
            
            if (obj != null) pool[typeName + name] = obj;
            return obj;
        }

        #region Members

        private static Hashtable pool = new Hashtable();

        #endregion
    }
}
